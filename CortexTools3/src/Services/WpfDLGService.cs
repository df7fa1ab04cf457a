using System.Windows;

namespace CortexTools3.Services
{
    /// <summary>
    /// Dialog service for the dialogs a window owns.
    /// </summary>
    public class WpfDLGService
    {
        public WpfDLGService(Window owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Gets the window that owns the dialogs.
        /// </summary>
        public Window Owner { get; }
    }
}
