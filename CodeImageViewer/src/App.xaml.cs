/*
 * Builds and shows the main window from command-line arguments: an optional second argument names
 * the culture for this thread and for later threads, and the first argument names a file to open
 * before the window is shown.
 */
using System.Windows;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// E.g. arguments "a.png de-DE" set German cultures and open a.png, while "a.png" alone
        /// only opens the file. An unknown culture name makes CultureInfo throw before any window
        /// exists.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 1)
            {
                string culture = e.Args[1];
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
                // Default thread cultures make threads created later use the same culture as the
                // startup thread.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(culture);
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo(culture);
            }

            var mainWindow = new MainWindow();
            if (e.Args.Length != 0)
            {
                mainWindow.OpenFile(e.Args[0]);
            }
            else
            {
                // Without a file the base model becomes the first and current canvas and the
                // locator's canvas, as OpenDefaultFile leaves it at the start with a file.
                ViewModelLocator.BaseModel.Canvases.Add(ViewModelLocator.BaseModel);
                ViewModelLocator.BaseModel.CurrentCanvas = ViewModelLocator.BaseModel;
                ViewModelLocator.CanvasViewModel = ViewModelLocator.BaseModel;
            }
            mainWindow.Show();
        }
    }
}
