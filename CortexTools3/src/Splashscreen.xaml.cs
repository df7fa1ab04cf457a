/*
 * Shows a splash window, but first looks for running processes under any of three fixed names and
 * asks the user, one prompt per name found, whether to end them. The constructor runs that check
 * before InitializeComponent, so the window can be closed before its XAML content is loaded. The
 * two-argument constructor chains to it and then replaces the assembly and resource path that Show
 * later hands to the framework splash screen. Show either closes the window or shows it and,
 * depending on a device count, also blocks and shows the framework splash.
 */
using Aspen.Mvvm.Device;
using CortexTools3;
using ResourceLibrary.LocalResources;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace CortexTools3
{
    /// <summary>
    /// Interaction logic for Splashscreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Window message sent to the found window so it can close itself before any kill.
        /// </summary>
        private const int WM_CLOSE = 0x0010;
        [DllImport("user32.dll")]
        static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string className, string windowTitle);
        #region Private Methods

        /// <summary>
        /// These default to the assembly that holds the CortexTools type and an empty resource
        /// path; only the two-argument constructor replaces them.
        /// </summary>
        Assembly assemblyToUse = Assembly.GetAssembly(typeof(CortexTools));
        string locationOfBackground = string.Empty;

        public SplashScreen()
        {

            // Runs before the XAML content is loaded, so a Close from the check acts on a window
            // that has no content yet.
            CheckForConflictApplications();
            this.InitializeComponent();
        }

        public SplashScreen(Assembly resourceAssembly, string resourceLocation)
            : this()
        {
            this.assemblyToUse = resourceAssembly;
            this.locationOfBackground = resourceLocation;
        }

        private void CheckForConflictApplications()
        {
            // Checked in this order; each name with at least one running process gets its own
            // prompt.
            string[] appNames = new string[] { "CortexWedge", "Cortex_Manufacturing", "CortexTools2" };
            string title = ResourceLibrary.Brand.Properties.Resources.WindowTitle;
            // msg is reused across names, so once one Replace has run, the replaced text stays in
            // the message for any later prompt.
            string msg = MainWindowRes.KeyboardServiceWarning;

            foreach (string name in appNames)
            {

                Process[] RunningProcesses = System.Diagnostics.Process.GetProcessesByName(name);
                if (RunningProcesses != null && RunningProcesses.Length > 0)
                {
                    if (name == "Cortex_Manufacturing")
                    {
                        msg = msg.Replace("CortexTools2", "Cortex Manufacturing Software");
                    }
                    else if (name == "CortexWedge")
                    {
                        msg = msg.Replace("CortexTools2", "CortexWedge");
                    }
                    // Yes is the default button; No closes the splash and stops checking the
                    // remaining names.
                    if (MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            foreach (Process proces in RunningProcesses)
                            {
                                // For this name, the window found by class and title gets WM_CLOSE
                                // first; WaitForExit waits up to 2000 ms per pass, and Kill runs
                                // after every pass in which the process is still alive.
                                if (name == "CortexWedge")
                                {
                                    // ask CortexWedge to close itself first, kill it if it does not exit
                                    IntPtr hWnd = FindWindow("CODEKEYBOARDSERVICE", "CortexWedge"); // parent window title
                                    SendMessage(hWnd, WM_CLOSE, 0, 0);
                                    while (!proces.WaitForExit(2000))
                                    {
                                        proces.Kill();
                                    }
                                }
                                else
                                {
                                    // Other names are killed at once without a close request.
                                    proces.Kill();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // may fail due to cancel or may lasck the priviliige to close a specific othre process...
                            MessageBox.Show("There was a problem closing one of the processes that cannot be running parallel to this application, so this application is being forced to close itself down.\n\r\nHere is the error message : " + ex.Message + "\r\n", "Closing CortexTools2");
                            // the closed splash cannot be shown, so the start ends the program
                            this.Close();
                            // Returning skips the remaining names once a failure has been
                            // reported.
                            return;
                        }
                    }
                    else
                    {
                        this.Close();
                        return;
                    }
                }
            }

        }

        #endregion

        #region Public Methods

        #region Show
        /// <summary>
        /// Hides Window.Show rather than overriding it, so only calls made through this type with
        /// this signature reach it.
        /// </summary>
        public new void Show(bool alreadyOpenFinish, TimeSpan waitForTime)
        {
            if (alreadyOpenFinish)
            {
                this.Close();

                GC.Collect(); // reduce application resource usage on closure - resources loaded for spash screen
            }
            else
            {

                base.Show();

                // Runs on the application dispatcher at background priority, with waitForTime as
                // its interval.
                var closingTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
                closingTimer.Interval = waitForTime;
                closingTimer.Start();
                // When the factory reports more than two USB keyboard items, the thread sleeps 1.5
                // s, then shows the framework splash built from the stored assembly and path
                // (autoClose false, topMost true) and fades it out over waitForTime.
                if (new DefaultDeviceFactory().GetFakeItemsCommModeUSBKeyboardCount() > 2)
                {
                    Thread.Sleep(1500);
                    System.Windows.SplashScreen wait = new System.Windows.SplashScreen(this.assemblyToUse, this.locationOfBackground);
                    wait.Show(false, true);
                    wait.Close(TimeSpan.FromMilliseconds(waitForTime.TotalMilliseconds));

                }
            }
        }
        #endregion



        #endregion
    }

}
