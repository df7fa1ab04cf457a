using System.Windows;

namespace CortexTools3.Services
{
    /// <summary>
    /// Dialog service for a window.
    /// </summary>
    public class WpfDialogService
    {
        public WpfDialogService()
        {
        }

        public WpfDialogService(Window owner, string title)
        {
            Owner = owner;
            Title = title;
        }

        /// <summary>
        /// Gets the window that owns the dialogs.
        /// </summary>
        public Window Owner { get; }

        /// <summary>
        /// Gets the title of the dialogs.
        /// </summary>
        public string Title { get; }
    }
}
