/*
 * Shows the histogram of an image's 8-bit gray bytes: the chart that Tools.Histogram draws and its
 * mean, standard deviation, median, minimum and maximum. The window shows the file name of the
 * canvas it was opened for and is owned by the main window until CheckForInternalParentDisconnect
 * drops both links. CreateBitmapSourceFromGdiBitmap turns a GDI+ bitmap into a WPF image source,
 * for the chart and for ExpandedMapView's cropped selection.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CodeImageViewer.Tools;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer.View.HistogramCtrl
{
    /// <summary>
    /// Interaction logic for HistogramCtrl.xaml
    /// </summary>
    public partial class HistogramCtrl : Window
    {
        /// <summary>
        /// The window takes the given size; imageData are the gray bytes ImageHelper last read.
        /// </summary>
        public HistogramCtrl(CanvasViewModel vm, Size size, byte[] imageData)
        {
            InitializeComponent();
            DataContext = vm;
            Owner = Application.Current.MainWindow;
            Width = size.Width;
            Height = size.Height;

            var histogram = new Histogram(ref imageData, new Histogram());
            // No bytes give no chart, only zero statistics.
            if (histogram.HistogramBitmap != null)
            {
                histogramImage.Source = CreateBitmapSourceFromGdiBitmap(histogram.HistogramBitmap);
            }
            meanValue.Text = histogram.Mean.ToString("F2");
            stdDevValue.Text = histogram.StdDev.ToString("F2");
            medianValue.Text = histogram.Median.ToString();
            minValue.Text = histogram.Min.ToString();
            maxValue.Text = histogram.Max.ToString();
        }

        /// <summary>
        /// Drops the link to the canvas and to the owning main window, so a histogram that is
        /// replaced or closing no longer follows either.
        /// </summary>
        public void CheckForInternalParentDisconnect()
        {
            DataContext = null;
            Owner = null;
        }

        /// <summary>
        /// Copies the bitmap's pixels, read as 32-bit ARGB, into a new WPF bitmap of the same size
        /// and resolution; the GDI+ bitmap is left unchanged.
        /// </summary>
        public static BitmapSource CreateBitmapSourceFromGdiBitmap(System.Drawing.Bitmap bitmap)
        {
            var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                return BitmapSource.Create(bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution,
                    PixelFormats.Bgra32, null, data.Scan0, data.Stride * bitmap.Height, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
