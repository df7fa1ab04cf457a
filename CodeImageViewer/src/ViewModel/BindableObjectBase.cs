/*
 * Base of the bindable view models, tools and processors: it raises PropertyChanged for the name
 * a setter passes.
 */
using System.ComponentModel;

namespace CodeImageViewer.ViewModel
{
    public class BindableObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
