using System;
using System.Windows;

namespace CortexTools3
{
    /// <summary>
    /// Interaction logic for App.xaml: shows the splash screen, then the main window.
    /// </summary>
    public partial class CortexTools : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Set before MainWindow exists: GetCurrentActiveWindow hooks only while it is set.
            CortexToolsSingleton.Context = this;
            // The constructor runs the conflict check and closes the splash when the user declines or
            // a conflicting program cannot be closed.
            var splash = new SplashScreen(typeof(CortexTools).Assembly, "Images/Splash.png");
            try
            {
                splash.Show(false, TimeSpan.FromSeconds(2));
            }
            catch (InvalidOperationException)
            {
                // Show throws on a window closed before it was shown.
                Shutdown();
                return;
            }

            var main = new MainWindow();
            // Else the splash, the first window created, stays Application.MainWindow.
            MainWindow = main;
            main.Show();
            splash.Show(true, TimeSpan.Zero);
        }
    }
}
