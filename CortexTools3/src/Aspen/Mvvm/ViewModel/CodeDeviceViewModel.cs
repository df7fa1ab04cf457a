using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Aspen.Mvvm.Domain;
using Aspen.Mvvm.VMDomain;
using CortexTools3.Services;

namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the main window: the readers, the communication interfaces and the current view.
    /// </summary>
    public class CodeDeviceViewModel : INotifyPropertyChanged
    {
        private object currentViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeDeviceViewModel"/> class on the start view and reads the hardware.
        /// </summary>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="dlgService">The dialog service of the owner window.</param>
        public CodeDeviceViewModel(WpfDialogService dialogService, WpfDLGService dlgService)
        {
            DialogService = dialogService;
            DlgService = dlgService;
            CurrentViewModel = ViewModelDomainLocator.DefaultViewModel;
            HardwareDetector.HardwareChanged += HardwareDetector_HardwareChanged;
            new HardwareDetector().UpdateComPorts();
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the main menu view model.
        /// </summary>
        public static MainMenuViewModel MainMenuViewModel => ViewModelDomainLocator.MainMenuViewModel;

        /// <summary>
        /// Gets the download view model, the start view.
        /// </summary>
        public static DownloadViewModel DownloadViewModel { get; } = new DownloadViewModel();

        /// <summary>
        /// Gets a value indicating whether more than one reader is in use.
        /// </summary>
        public static bool MultiReaderMode { get; private set; }

        public WpfDialogService DialogService { get; }

        public WpfDLGService DlgService { get; }

        /// <summary>
        /// Gets or sets the view model shown in the content area.
        /// </summary>
        public object CurrentViewModel
        {
            get => currentViewModel;
            set
            {
                currentViewModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentViewModel)));
            }
        }

        /// <summary>
        /// Gets the current reader.
        /// </summary>
        public CodeDevice CurrentDevice => CurrentDeviceSingleton.Single;

        /// <summary>
        /// Gets the collected readers.
        /// </summary>
        public ObservableCollection<CodeDevice> CodeDeviceList { get; } = new ObservableCollection<CodeDevice>();

        /// <summary>
        /// Gets the communication interfaces found, with or without a reader on them.
        /// </summary>
        public ObservableCollection<string> CodeDeviceCommInterfaceList { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Sets the multi reader mode.
        /// </summary>
        public static void SetMultiReaderMode()
        {
            MultiReaderMode = true;
        }

        private void HardwareDetector_HardwareChanged(object sender, EventArgs e)
        {
            CodeDeviceList.Clear();
            foreach (var device in CodeDeviceFactory.GetDeviceCollection.Values)
            {
                CodeDeviceList.Add(device);
            }

            CodeDeviceCommInterfaceList.Clear();
            foreach (var commInterface in HardwareDetector.CommInterfaces)
            {
                CodeDeviceCommInterfaceList.Add(commInterface);
            }
        }
    }
}
