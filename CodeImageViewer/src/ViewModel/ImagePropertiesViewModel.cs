/*
 * Holds the text shown in the image properties panel: a two-entry collection with a heading and a
 * tagged property block, the combined CurrentProperties string, the file name and size, and the
 * panel's colors and visibility. ExpandedMapViewModel writes both collection entries and
 * CurrentProperties on the shared instance. Setting CurrentProperties also resizes the static
 * MaxSize and shows the window.
 */
using CodeImageViewer.ImageProcessing;
using CodeImageViewer.View;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.ViewModel
{
    public class ImagePropertiesViewModel : ToolBase
    {
        /// <summary>
        /// Static, shared by every instance; CurrentProperties sets it to five times the text
        /// length, e.g. 90 characters give 450.
        /// </summary>
        static double sizeMax = 450;
        private static SolidColorBrush backBrush = new SolidColorBrush(Color.FromRgb(255, 255, 230));      // Light yellow background
        private static SolidColorBrush foreBrush = new SolidColorBrush(Color.FromRgb(50, 50, 200));      // Light blue foreground

        private bool visible;
        private bool scrollerInFocus;
        private bool imagePropertiesDisplayed;

        private string currentProperties = string.Empty;
        private string fileName;
        private string fileSize;
        private System.Drawing.Image imageIcon;
        /// <summary>
        /// Both constructors replace slot 1; callers write slots 0 and 1 by index, so any
        /// replacement collection needs at least two entries.
        /// </summary>
        private ObservableCollection<string> displayCollection = new ObservableCollection<string>()
        {
            "Image Properties",
            "\r\n"
        };
        private Color backColor = Color.FromRgb(255, 255, 230);
        private Color foreColor = Color.FromRgb(50, 50, 200);
        System.Windows.Visibility wndVisibility;

        /// <summary>
        /// Starts with placeholder file details; ScrollerInFocus still reads false because the
        /// displayed flag is false.
        /// </summary>
        public ImagePropertiesViewModel()
        {
            displayCollection[1] = "<property></property>";
            fileName = @"C:\temp.jpg";
            fileSize = "0.0 KB";
            scrollerInFocus = true;
            imagePropertiesDisplayed = false;
        }

        public ImagePropertiesViewModel(string imageProperties, FileInfo info)
        {
            // When the properties text is just the file path, the heading is used in its place;
            // info must be non-null.
            if (imageProperties == info.FullName)
            {
                imageProperties = "Image Properties\r\n";
            }
            fileName = info.FullName;
            fileSize = info.Length.ToString();
            displayCollection[1] = "\r\n"
                + imageProperties 
                + "\r\n<fileName>"
                + fileName
                + "</fileName>\r\n<fileSize>"
                + fileSize
                + " bytes</fileSize>";
            // The new collection raises "ImageProperties", CurrentProperties takes the property
            // block, and IsVisible sets both focus flags.
            ImageProperties = new ObservableCollection<string>()
            {
                displayCollection[0],
                displayCollection[1]
            };
            CurrentProperties = displayCollection[1];
            IsVisible = imagePropertiesDisplayed = true;
        }

        public Color BackColor
        {
            get
            {
                return backColor;
            }

            set
            {
                // Also renews the shared BackBrush from the new color and raises BackBrush and
                // BackPen.
                if (value != backColor)
                {
                    backColor = value;
                    backBrush = new SolidColorBrush(value);
                    OnPropertyChanged("BackColor");
                    OnPropertyChanged("BackBrush");
                    OnPropertyChanged("BackPen");
                }
            }
        }

        public Color ForeColor
        {
            get
            {
                return foreColor;
            }

            set
            {
                if (value != foreColor)
                {
                    foreColor = value;
                    OnPropertyChanged("ForeColor");
                    OnPropertyChanged("ForeBrush");
                }
            }
        }

        public SolidColorBrush BackBrush
        {
            get
            {
                return backBrush;
            }
        }

        public SolidColorBrush ForeBrush
        {
            get
            {
                return foreBrush;
            }
        }

        /// <summary>
        /// A new BitmapImage is built on every read from EditorIcons\document.png beside the
        /// executing assembly.
        /// </summary>
        public override BitmapSource Icon => new BitmapImage(new System.Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), @"EditorIcons\document.png"), System.UriKind.RelativeOrAbsolute));

        /// <summary>
        /// Loads the image from fileName's bytes on the first read, so the file is not kept locked;
        /// later reads return it until FullName names another file.
        /// </summary>
        public System.Drawing.Image ImageIcon { get { return imageIcon ?? (imageIcon = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)))); } }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public ObservableCollection<string> ImageProperties
        {
            get => displayCollection;
            set
            {
                displayCollection = value;
                OnPropertyChanged("ImageProperties");
            }
        }
        public string CurrentProperties
        {
            get => currentProperties;

            set
            {
                // A new non-empty value is stored, raises the notification, sets MaxSize and shows
                // the window; the same value again does nothing.
                if (currentProperties != value && !string.IsNullOrEmpty(value))
                {
                    currentProperties = value;
                    OnPropertyChanged("CurrentProperties");
                    MaxSize = currentProperties.Length * 5;
                    WindowVisibility = System.Windows.Visibility.Visible;
                }
                else
                if (string.IsNullOrEmpty(value))
                {
                    // Null or empty resets MaxSize to 0 and stores the two resource message lines
                    // instead, raising "CurrentProperties"; the window ends Visible.
                    currentProperties = string.Empty;
                    MaxSize = 0.0;
                    OnPropertyChanged("MaxSize");
                    WindowVisibility = System.Windows.Visibility.Collapsed;
                    this.currentProperties = ResourceLibrary.LocalResources.ImageViewerRes.DisplayHistogramMsg
                         + System.Environment.NewLine
                         + ResourceLibrary.LocalResources.ImageViewerRes.DisplayHistogramSecondMsg;
                    OnPropertyChanged("CurrentProperties");
                    WindowVisibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public System.Windows.Visibility WindowVisibility
        {
            get
            {
                return wndVisibility;

            }

            internal set
            {
                // Raises the notification only on an actual change, so the Collapsed-then-Visible
                // pair in CurrentProperties raises it twice when the window started Visible.
                if (value != wndVisibility)
                {
                    wndVisibility = value;
                    OnPropertyChanged("WindowVisibility");
                }
            }
        }
        public bool ScrollerInFocus
        {
            // True only when both flags are set; the setter writes the same value to both and
            // raises no notification.
            get => scrollerInFocus && imagePropertiesDisplayed;
            internal set
            {

                imagePropertiesDisplayed = scrollerInFocus
                         = value;
            }
        }

        public bool IsVisible
        {
            get => visible;

            set
            {
                // Forwarded to ScrollerInFocus on every set, even when IsVisible itself is
                // unchanged; "IsVisible" is raised only on change.
                ScrollerInFocus = value;
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        public static double MaxSize { get => sizeMax; set => sizeMax = value; }
        public string FullName
        {
            // For fileName "a.png" and fileSize "2048" this reads "file name : a.png displayed.
            // file size 2048 bytes".
            get => "file name : " + fileName + " displayed. file size " + fileSize + " bytes";
            set
            {
                fileName = value;
                imageIcon = null;
                // The size is refreshed as a byte count only for an existing file; otherwise the
                // previous size is kept.
                if ( File.Exists(fileName) )
                {
                    fileSize = new FileInfo(fileName).Length.ToString();
                }
            }
        }
    }
}
