using System.ComponentModel;
using System.Windows;
using CortexTools3.Services;

namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the main window when it has none of its own.
    /// </summary>
    public class MainWindowViewModel
    {
        public MainWindowViewModel(ModelStateToken stateToken, WpfDialogService dialogService, IInputElement shell, BackgroundWorker worker)
        {
            StateToken = stateToken;
            DialogService = dialogService;
            Shell = shell;
            Worker = worker;
        }

        public ModelStateToken StateToken { get; }

        public WpfDialogService DialogService { get; }

        public IInputElement Shell { get; }

        public BackgroundWorker Worker { get; }
    }
}
