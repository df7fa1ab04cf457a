/*
 * Commands shared between views; MainWindow binds SwitchModeCommand for every ExpandedMapView.
 */
using System.Windows.Input;

namespace CodeImageViewer
{
    public static class AppCommands
    {
        public static readonly RoutedUICommand SwitchModeCommand = new RoutedUICommand("Switch Mode", "SwitchMode", typeof(AppCommands));
    }
}
