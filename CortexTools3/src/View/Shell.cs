using System.Windows;

namespace CortexTools3.View
{
    /// <summary>
    /// The shell the bootstrapper creates; InitializeShell makes it the main window and shows it.
    /// </summary>
    public class Shell : Window
    {
    }
}
