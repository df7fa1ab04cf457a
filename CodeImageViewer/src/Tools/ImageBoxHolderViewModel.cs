/*
 * Base class for view models: it raises PropertyChanged only when a property's stored value
 * actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CodeImageViewer.Tools
{
    public class ImageBoxHolderViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns true and notifies listeners when the value differs, with the calling property's
        /// name filled in automatically; equal values leave the field unchanged and return false.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!object.Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
