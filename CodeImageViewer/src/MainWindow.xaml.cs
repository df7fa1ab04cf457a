/*
 * The main window over ViewModelLocator.BaseModel: a menu for opening and closing images, the
 * image processors, the layers palette and the properties window; the toolbox; one tab per canvas
 * with a close button in its header; the shared zoom scroller and the image properties panel. It
 * publishes its handle and the screen area of the image tabs for the code that places other
 * windows, and reports itself to the Watcher when loaded and when closing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using CodeImageViewer.ImageProcessing;
using CodeImageViewer.View;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The only Watcher; it tracks this window by its title.
        /// </summary>
        private readonly Watcher watcher = new Watcher();

        /// <summary>
        /// SwitchModeCommand is executed on the scroller of an ExpandedMapView, which is never
        /// inside this window, so the binding is registered on that class.
        /// </summary>
        static MainWindow()
        {
            CommandManager.RegisterClassCommandBinding(typeof(ExpandedMapView),
                new CommandBinding(AppCommands.SwitchModeCommand, (s, e) => ViewModelLocator.BaseModel.SwitchMode()));
        }

        public MainWindow()
        {
            InitializeComponent();
            // CanvasView and the expanded map views reach this window through the application.
            Application.Current.MainWindow = this;
            // The locator is internal, so the DataContext is set here and not in XAML.
            DataContext = ViewModelLocator.BaseModel;
            zoomHost.Child = AppViewModel.VScrollMemory;
            // OpenFile runs before any layout, so until Loaded records the tab area it is taken
            // from the window size; the window has no position before it is shown.
            ImageHelper.ImageTabClientArea = new ApiHelper.RECT { Right = (int)Width, Bottom = (int)Height };
        }

        /// <summary>
        /// Opens the file given on the command line; App calls it before the window is shown.
        /// </summary>
        public void OpenFile(string path)
        {
            ViewModelLocator.BaseModel.OpenDefaultFile(path);
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // Watcher.FocusWindow attaches to the thread that owns this handle.
            ApiHelper.Handle = new WindowInteropHelper(this).Handle;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RecordImageTabClientArea();
            // The window is already active here, as GetCurrentActiveWindow needs.
            watcher.AddPreviewWindow(Title);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecordImageTabClientArea();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closes every image, the layers palette and the holder window.
            ViewModelLocator.BaseModel.BeforeClosing();
            watcher.CloseWindow(Title);
        }

        /// <summary>
        /// Stores the screen rectangle, in pixels, where the selected tab shows its canvas; the
        /// view models place the holder window from it.
        /// </summary>
        private void RecordImageTabClientArea()
        {
            var area = (FrameworkElement)imageTabs.Template.FindName("PART_SelectedContentHost", imageTabs);
            var topLeft = area.PointToScreen(new Point(0, 0));
            var bottomRight = area.PointToScreen(new Point(area.ActualWidth, area.ActualHeight));
            ImageHelper.ImageTabClientArea = new ApiHelper.RECT
            {
                Left = (int)topLeft.X,
                Top = (int)topLeft.Y,
                Right = (int)bottomRight.X,
                Bottom = (int)bottomRight.Y
            };
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.BaseModel.Open();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.BaseModel.Close(ViewModelLocator.BaseModel.CurrentCanvas);
        }

        /// <summary>
        /// Each processor item carries its processor as DataContext. It runs on the current canvas,
        /// because ProcessImage works on the image of the view model it is called on.
        /// </summary>
        private void Processor_Click(object sender, RoutedEventArgs e)
        {
            var processor = (sender as MenuItem).DataContext as ImageProcessorBase;
            ViewModelLocator.BaseModel.CurrentCanvas.ProcessImage(processor);
        }

        /// <summary>
        /// The palette lists the layers of the view model it is opened from, so it is opened from
        /// the current canvas.
        /// </summary>
        private void Layers_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.BaseModel.CurrentCanvas.UpdateLayersPalette();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            new PropertiesWindow().Show();
        }

        /// <summary>
        /// Clicks of every button inside the tabs bubble here, scroll bar buttons included; only a
        /// canvas's own close button closes that canvas.
        /// </summary>
        private void imageTabs_Click(object sender, RoutedEventArgs e)
        {
            var canvas = ViewModelLocator.BaseModel.Canvases.FirstOrDefault(c => (c as ExpandedMapViewModel)?.CloseButton == e.OriginalSource);
            if (canvas != null)
            {
                ViewModelLocator.BaseModel.Close(canvas);
            }
        }
    }
}
