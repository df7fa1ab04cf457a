using System.Windows;

namespace CortexTools3.View
{
    /// <summary>
    /// The shell the bootstrapper creates; InitializeShell replaces it with the main window.
    /// </summary>
    public class Shell : Window
    {
    }
}
