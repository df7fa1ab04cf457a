/*
 * Opens image files into canvases and shows the chosen image enlarged in a separate
 * ImageBoxHolderWindow. It keeps the shared properties panel,
 * ViewModelLocator.PropertiesViewModel, filled with each image's properties and file details.
 * OpenDefaultFile and Open build a new ExpandedMapViewModel per image, add it to Canvases and make
 * it CurrentCanvas; the calling instance keeps the holder window, the toolbox and a per-path cache
 * of property text. Each canvas listens to its EditedImage's PropertyChanged events and sets
 * IsChanged on edits. Close handles one canvas, while BeforeClosing followed by CurrentAppClosing
 * closes all images, the holder window and the layers palette.
 */
using CodeImageViewer.Model;
using CodeImageViewer.View;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using CodeImageViewer.ImageProcessing;
using CodeImageViewer.Tools;
using Cyotek.Windows.Forms;

namespace CodeImageViewer.ViewModel
{
    /// <summary>
    /// This view model holds the collection of images. In general, this viewmodel maintains the
    /// editied image and provide support facility for opening, saving, editing and closing image.
    /// </summary>
    internal class ExpandedMapViewModel : CanvasViewModel
    {

        #region RegisterProperties

        /// <summary>
        /// Registered under the name "ImageBoxControl" with the Cyotek ImageBox type, owned by this
        /// class.
        /// </summary>
        public static readonly DependencyProperty ImageBoxVisibilityProperty =
           DependencyProperty.Register("ImageBoxControl",
               typeof(Cyotek.Windows.Forms.ImageBox), typeof(ExpandedMapViewModel));
        #endregion RegisterProperties

        #region ClassMembers

        /// <summary>
        /// The default is a 400 by 200 area at the origin; OpenDefaultFile replaces it before the
        /// holder window is built from it.
        /// </summary>
        private Rect displayRect = new Rect(new System.Windows.Point(0.0, 0.0), new System.Windows.Point(400.0, 200.0));

        /// <summary>
        /// Created with the view model; CreateImageBoxControl replaces it with a window for the
        /// opened file, and CurrentAppClosing closes it and sets it to null.
        /// </summary>
        private Window holderWnd = new ImageBoxHolderWindow();
        /// <summary>
        /// Static, so one 16 by 16 control is shared by every instance and exposed through
        /// VScrollMemory.
        /// </summary>
        internal static VirtualScrollableControl vScroll = new VirtualScrollableControl(new System.Drawing.Rectangle(0, 0, 16, 16));

        private string fileName = string.Empty;
        private string imageProperties = string.Empty;
        /// <summary>
        /// Static: Close writes the full name of the image it closed, or an empty string when the
        /// canvas had no image.
        /// </summary>
        internal static string lastClosedFilePath = string.Empty;
        /// <summary>
        /// Static: CreateImageProperties sets it to the file's full path, and OpenDefaultFile then
        /// overwrites it with the opened image's current layer name.
        /// </summary>
        internal static string currentNamedFilePath = string.Empty;
        /// <summary>
        /// Backs both Name and FullName; Name adds a suffix when read.
        /// </summary>
        private string name = string.Empty;

        private CanvasViewModel currentCanvas = new CanvasViewModel(new EditedImage());
        private ObservableCollection<CanvasViewModel> canvases = new ObservableCollection<CanvasViewModel>();
        private Button closeButton = new Button() { Content = "X" };
        /// <summary>
        /// Cache of the combined property text per file path, written by CreateImageProperties and
        /// read back by SetImageProperties and GetExistingImageProperties.
        /// </summary>
        private Dictionary<string, string> allImageProperties = new Dictionary<string, string>();

        private ObservableCollection<ImagePropertiesViewModel> imageProps = new ObservableCollection<ImagePropertiesViewModel>();
        /// <summary>
        /// The filters offered for the image, in display order; ProcessImage applies whichever one
        /// is passed in.
        /// </summary>
        private ObservableCollection<ImageProcessorBase> imageProcessors = new ObservableCollection<ImageProcessorBase>()
        {
            new ImageSizeProcessor(),
            new RotationProcessor(),
            new NegativeProcessor(),
            new GrayscaleProcessor(),
            new BrightnessContrastProcessor(),
            new MirrorImageProcessing()
        };

        private LayersView layersPalette;
        /// <summary>
        /// Passed to every canvas that OpenDefaultFile or Open creates, so tool and color choices
        /// carry across images.
        /// </summary>
        private ToolboxViewModel toolbox = new ToolboxViewModel()
        {
            BackColor = Colors.White,
            ForeColor = Colors.Black,
            CurrentTool = new ExpandedMapTool()
        };

        /// <summary>
        /// Set to true when the constructor receives an image or when OpenDefaultFile finds a
        /// non-empty image queue; CloseImage clears it and SwitchMode reports it.
        /// </summary>
        bool expandedMapViewShowing = false;
        private EditedImage editedImage;
        private FileInfo file;
        private bool isChanged;
        private bool close;

        /// <summary>
        /// Edited image.
        /// </summary>
        public ImageSource UpdatedImageSource
        {
            get
            {
                // On first read a one-layer EditedImage is created; if no ExpandedMap exists yet,
                // an ImageBox in zoom selection mode is also built, showing Blank.png scaled to
                // fit. The field is assigned directly, so no "EditedImage" notification is raised.
                if (editedImage == null)
                {
                    editedImage = new EditedImage();
                    editedImage.AddLayer();

                    if (Uri.TryCreate("pack://application:,,,/Blank.png", UriKind.Absolute, out var uriResult))
                    {
                        if (ExpandedMap == null)
                        {
                            var imageBox = new Cyotek.Windows.Forms.ImageBox()
                            {
                                SelectionMode = Cyotek.Windows.Forms.ImageBoxSelectionMode.Zoom,
                                AllowClickZoom = true,
                                Image = System.Drawing.Image.FromStream(Application.GetResourceStream(uriResult).Stream)
                            };

                            imageBox.ZoomToFit();
                            ExpandedMap = imageBox;
                        }
                    }
                }
                return editedImage.Image;
            }
            set
            {
                // Only raises the change notification when the value differs from the current
                // image; the value itself is not stored.
                if (value != editedImage.Image)
                {
                    OnPropertyChanged("UpdatedImageSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of image file for the canvas being open and shared between the parent
        /// window of Pgm Editor and Image Box window containing Expanded map view of image.
        /// </summary>
        /// <returns></returns>
        public string FullName
        {
            get
            {
                // Returns the stored name without the suffix that Name appends.
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets or sets the wether the image is closing.
        /// </summary>
        /// <returns></returns>
        public bool Closing
        {
            get { return close; }

            set
            {
                close = value;
            }
        }

        /// <summary>
        /// Contains <see>CodeImageViewer.Model.EditedImage</see>.
        /// </summary>
        public EditedImage EditedImage
        {
            get { return editedImage; }
            // The private setter raises "EditedImage"; Close and CloseImage clear the field
            // directly and so raise no notification.
            private set
            {
                editedImage = value;
                OnPropertyChanged("EditedImage");
            }
        }

        /// <summary>
        /// Contains <see>System.Windows.Controls.Button</see>.
        /// </summary>
        public Button CloseButton
        {
            get { return closeButton; }
            private set
            {
                closeButton = value;
                OnPropertyChanged("CloseButton");
            }
        }

        /// <summary>
        /// Gets or sets the name of the image file.
        /// </summary>
        public string Name
        {
            // Appends two spaces and "X", the same suffix OpenDefaultFile gives layer names.
            get { return name + "  X"; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the file descriptor of the currently editing image.
        /// </summary>
        public FileInfo File
        {
            get { return file; }
            // Also sets Name from the file's short name, raising "Name"; a null value throws after
            // the field is stored and "File" is raised.
            set
            {
                file = value;
                OnPropertyChanged("File");
                Name = value.Name;
            }
        }

        /// <summary>
        /// Gets or sets the edited status of the image.
        /// </summary>
        public bool IsChanged
        {
            get { return isChanged; }
            // Set to true by editedImage_PropertyChanged and reset to false when OpenDefaultFile
            // or Open creates a canvas.
            set
            {
                isChanged = value;
                OnPropertyChanged("IsChanged");
            }
        }

        #region Toolbox

        /// <summary>
        /// Contains the ToolboxViewModel.
        /// </summary>
        public override ToolboxViewModel Toolbox
        {
            get { return toolbox; }
            set
            {
                toolbox = value;
                OnPropertyChanged("Toolbox");
            }
        }

        #endregion Toolbox

        #region ImageProperties

        /// <summary>
        /// Contains the list of Image properties of the editing image.
        /// </summary>
        public override ObservableCollection<ImagePropertiesViewModel> ImageProperties
        {
            get { return imageProps; }
            // Replaces the collection and notifies; CreateImageProperties assigns the field
            // directly and raises the notification itself.
            set
            {
                imageProps = value;
                OnPropertyChanged("ImageProperties");
            }
        }

        #endregion ImageProperties

        #region ImageProcessors

        /// <summary>
        /// Contains list of image processors.
        /// </summary>
        public override ObservableCollection<ImageProcessorBase> ImageProcessors
        {
            get { return imageProcessors; }
            set
            {
                imageProcessors = value;
                OnPropertyChanged("ImageProcessors");
            }
        }

        #endregion ImageProcessors

        #region Canvases

        /// <summary>
        /// Contains the list of canvases (aimed for multiple canvas interface).
        /// </summary>
        public override ObservableCollection<CanvasViewModel> Canvases
        {
            get { return canvases; }
            set
            {
                canvases = value;
                OnPropertyChanged("Canvases");
            }
        }

        /// <summary>
        /// Contains the currently editing canvas.
        /// </summary>
        public override CanvasViewModel CurrentCanvas
        {
            get => currentCanvas;
            set
            {
                currentCanvas = value;
                OnPropertyChanged("CurrentCanvas");
                // A switch to a canvas with an image brings that image's properties into the panel.
                if (value != null && value.EditedImage != null)
                {
                    SetImageProperties(value.EditedImage);
                }
            }
        }

        #endregion Canvases

        /// <summary>
        /// Static accessor over the shared vScroll field.
        /// </summary>
        public static VirtualScrollableControl VScrollMemory { get => vScroll; set => vScroll = value; }

        /// <summary>
        /// Set by OpenDefaultFile to the current layer image of the canvas it opened.
        /// </summary>
        public ImageSource ImageSelected { get; set; }

        /// <summary>
        /// Filled by the UpdatedImageSource getter when it first builds the blank image.
        /// </summary>
        public Cyotek.Windows.Forms.ImageBox ExpandedMap { get; set; }



        #endregion ClassMembers

        public ExpandedMapViewModel(EditedImage editedImage) : base(editedImage)
        {
            EditedImage = editedImage;
            // A null image gets no event subscription and leaves expandedMapViewShowing false.
            if (editedImage != null)
            {
                // Every later edit to the image reaches editedImage_PropertyChanged, which marks
                // the canvas changed; Close and CloseImage remove this handler.
                editedImage.PropertyChanged += editedImage_PropertyChanged;
                expandedMapViewShowing = true;
            }
        }

        #region CreateNewImage

        public override void New()
        {
        }

        #endregion CreateNewImage

        #region SetClosingImage

        /// <summary>
        /// Sets properties for a window which does not own the image box to be closed by Windows when the main window closes.
        /// </summary>
        /// <param name="extraProp">Property of a window that avoids being closed when the main parent window closes.</param>
        /// <returns></returns>
        public override bool SetClosingWindow(Window extraProp)
        {
            return true;
        }

        #endregion SetClosingImage

        #region OpenPgmFile

        public override CanvasViewModel OpenDefaultFile(string defFilePath)
        {
            // False when this instance is the one ViewModelLocator.CanvasViewModel points at. This
            // method sets that reference to this instance near its end. So the first call loads
            // through OpenFileFromExtendedMode and later calls on the same instance load through
            // OpenCopy.
            bool openInExtendedMode = this != ViewModelLocator.CanvasViewModel;
            bool fileExistsOpeningInBox = false;

            // A missing path returns a canvas with no image and changes nothing else.
            if (!System.IO.File.Exists(defFilePath))
            { return new CanvasViewModel(null); }
            var svFile = new FileInfo(defFilePath);
            ImageHelper.Close(svFile);

            // If canvases are already open, the first one becomes current and, when its image has
            // no current layer, gets a new layer loaded from the file. If none are open, this
            // instance itself becomes the first canvas.
            if (Canvases.Count > 0)
            {
                CurrentCanvas = Canvases[0];
                if(CurrentCanvas != null && CurrentCanvas.EditedImage != null && CurrentCanvas.EditedImage.CurrentLayer == null )
                {
                    CurrentCanvas.EditedImage.AddLayer();
                    if (System.IO.File.Exists(defFilePath))
                    {
                        // OpenCopy is tried first, and OpenFileFromExtendedMode is the fallback
                        // when it returns null.
                        var current = ImageHelper.OpenCopy(new FileInfo(defFilePath), false);
                        if(current == null)
                        {
                            current = ImageHelper.OpenFileFromExtendedMode(new FileInfo(defFilePath));
                        }
                        // When both fail, a canvas with no image is returned, as for a failed load
                        // below.
                        if (current == null)
                        {
                            return new CanvasViewModel(null);
                        }
                        CurrentCanvas.EditedImage.CurrentLayer.Image = current.Image;
                        CurrentCanvas.EditedImage.CurrentLayer.Name = "";
                        // The layer is named after the file without its extension plus two spaces
                        // and "X", e.g. "scan.pgm" gives "scan  X".
                        CurrentCanvas.EditedImage.CurrentLayer.Name = Path.GetFileNameWithoutExtension(defFilePath) + "  X";
                    }
                }
            }
            else
            {
                Canvases.Add(this);
                CurrentCanvas = Canvases[0];
            }

            // The window area is the current image rectangle padded by 200 in each dimension. For
            // example, Left 10, Top 20, Right 410, Bottom 320 gives a 600 by 500 rectangle at (10,
            // 20). A zero height or width falls back to the image tab's client area with the same
            // padding.
            var recOpMap = ImageHelper.CurrentImageRECT;
            int height = (recOpMap.Bottom - recOpMap.Top ) + 200;
            int width = (recOpMap.Right - recOpMap.Left ) + 200;
            var rect = new Rect(recOpMap.Left, recOpMap.Top, width, height);
            if (recOpMap.Bottom == recOpMap.Top || recOpMap.Right == recOpMap.Left)
            {
                rect = new Rect();
                var miRec = ImageHelper.ImageTabClientArea;
                rect.Location = new System.Windows.Point(miRec.Left, miRec.Top);
                rect.Width = miRec.Right - miRec.Left + 200;
                rect.Height = miRec.Bottom - miRec.Top + 200;
            }

            var editedImage = openInExtendedMode ? ImageHelper.OpenFileFromExtendedMode(svFile) : ImageHelper.OpenCopy(svFile, false);
            // A failed load returns a canvas with no image, before the new canvas is created or
            // added.
            if(editedImage == null )
            {
                return new CanvasViewModel(editedImage);
            }
            // Properties for the panel and the cache are built only when the file is still on
            // disk; the same flag later decides whether the holder window is shown.
            if (System.IO.File.Exists(svFile.FullName))
            {
                CreateImageProperties(editedImage, svFile);
                fileExistsOpeningInBox = true;
            }
            currentNamedFilePath = editedImage.CurrentLayer.Name;

            // Each opened image gets its own view model that shares this instance's toolbox and
            // the shared properties panel; IsChanged is set last so the canvas starts unmodified.
            var viewModelBox = new ExpandedMapViewModel(editedImage)
            {
                File = svFile,
                Toolbox = toolbox,
                ImageProperties = new ObservableCollection<ImagePropertiesViewModel>() {
                    ViewModelLocator.PropertiesViewModel
                },
                IsChanged = false
            };
            ImageSelected = viewModelBox.EditedImage.CurrentLayer.Image;
            // displayRect is overwritten again by CreateDisplayingRect below, so the holder window
            // is sized from the image tab's client area.
            displayRect = rect;
            if (viewModelBox != null && viewModelBox.File != null)
            {
                ApiHelper.RECT recImage;
                CreateDisplayingRect(out recImage, out displayRect);
                CreateImageBoxControl(fileExistsOpeningInBox, viewModelBox);
                // The holder window is enlarged by 75 in height and 50 in width after it is shown.
                holderWnd.Height += 75;
                holderWnd.Width += 50;
                // Gives the first canvas a layer from the opened file when that canvas has none.
                CanvasAddNewLayer(viewModelBox.File.FullName);

            }
            // Marks this instance as the locator's canvas view model, which switches the load path
            // of the next call (see openInExtendedMode).
            ViewModelLocator.CanvasViewModel = this;
            var images = ImageHelper.GetImagesQueue();
            if (images != null && images.Count > 0 )
            {
                expandedMapViewShowing = true;
            }

            // The new canvas is added and made current only after the holder window step, and is
            // also the return value.
            Canvases.Add(viewModelBox);
            CurrentCanvas = viewModelBox;
            return viewModelBox;
        }
        #endregion OpenPgmFile

        #region OpenImage

        /// <summary>
        /// Opens a selected file with openfile dialog to load the content from the
        /// selected file.
        /// </summary>
        /// <returns>The opened file's full path, or "Closed".</returns>
        public override string Open()
        {
            FileInfo file;
            string fileName = "Closed";
            // A cancelled dialog returns "Closed" with no change.
            if (DialogHelper.ShowOpenFileDialog(out file))
            {
                // A null load also returns "Closed"; otherwise the result is the file's full path
                // when the file exists, and "Closed" when it does not.
                var editedImage = ImageHelper.Open(file);
                if (editedImage == null)
                {
                    return fileName;
                }
                if (System.IO.File.Exists(file.FullName))
                {
                    fileName = file.FullName;
                    // Properties are shown and cached before the canvas is created, so the panel
                    // already describes the image when the canvas becomes current.
                    CreateImageProperties(editedImage, file);
                }
                var viewModelBox = new ExpandedMapViewModel(editedImage)
                {
                    File = file,
                    Toolbox = toolbox,
                    ImageProperties = new ObservableCollection<ImagePropertiesViewModel>() {
                    ViewModelLocator.PropertiesViewModel
                },
                    IsChanged = false
                };
                Canvases.Add(viewModelBox);
                CurrentCanvas = viewModelBox;

            }

            return fileName;
        }

        #endregion OpenImage

        #region CloseImage

        /// <summary>
        /// Closes the active image.
        /// </summary>
        public override void Close(CanvasViewModel canvas)
        {
            // This instance's own image is detached and dropped first, whichever canvas is being
            // closed.
            if (EditedImage != null)
            {
                EditedImage.PropertyChanged -= editedImage_PropertyChanged;
                editedImage = null;
            }
            // Without a canvas the call becomes an Open dialog instead of a close.
            if (canvas == null)
            {
                canvas = this;
                Open();
                return;
            }
            // A false result leaves the canvas open and still in Canvases.
            if (TrySave(canvas) == false)
            {
                return;
            }

            // Cleared first, so it stays empty when the closed canvas had no image.
            lastClosedFilePath = string.Empty;
            if (canvas.EditedImage != null)
            {
                lastClosedFilePath = canvas.EditedImage.FullName;
                canvas.EditedImage.CloseImage();
            }
            Canvases.Remove(canvas);
            // The first remaining canvas becomes current and is flagged as closing; when none
            // remain, the application-closing cleanup runs.
            if (Canvases.Count > 0)
            {
                CurrentCanvas = Canvases[0];
                CurrentCanvas.Closing = true;
            }
            else
            {
                CurrentAppClosing();
            }
        }

        #endregion CloseImage

        #region SaveImage

        /// <summary>
        /// Saves the current image and store to disk.
        /// </summary>
        /// <returns>Whether exceptions were caught or not.</returns>
        public override bool Save()
        {
            return true;
        }

        #endregion SaveImage

        #region SaveAs

        /// <summary>
        /// Saves active document with new name. 
        /// </summary>
        /// <returns>True if document is saved successfully, false otherwise.</returns>
        public override bool SaveAs(string nameOpenAs)
        {
            return false;
        }

        #endregion SaveAs

        #region TrySave

        public override bool TrySave(CanvasViewModel canvas)
        {
            return true;
        }

        #endregion TrySave

        #region CloseApplication

        /// <summary>
        /// Asks before closing if user wants the image to be saved if modified before closing the app.
        /// </summary>
        public override void CurrentAppClosing()
        {
            // The window is activated and brought into view before closing only if it is loaded;
            // the reference is dropped either way, and CreateImageBoxControl makes a new one when
            // needed.
            if (holderWnd != null)
            {
                if (holderWnd.IsLoaded)
                {
                    holderWnd.Activate();
                    holderWnd.BringIntoView();
                    holderWnd.Close();
                }
                holderWnd = null;
            }
            // Clearing CurrentCanvas makes AnyImageExists return false.
            CurrentCanvas = null;
        }

        public override bool BeforeClosing()
        {
            // Every canvas's image is closed, so each canvas in the list must have a non-null
            // EditedImage.
            foreach (CanvasViewModel canvas in canvases)
            {
                canvas.EditedImage.CloseImage();
            }
            // This instance's layer image and image are released next, then the layers palette is
            // closed if open and the holder window is closed by CurrentAppClosing; the result is
            // always true.
            if (EditedImage != null)
            {
                if (EditedImage.CurrentLayer != null)
                {
                    EditedImage.CurrentLayer.Image = null;
                }
                EditedImage = null;
            }
            if (layersPalette != null && layersPalette.IsLoaded)
            {
                layersPalette.Close();
            }
            CurrentAppClosing();
            return true;
        }

        #endregion CloseApplication


        #region MaintainState

        /// <summary>
        /// Finds existing of images to maintian state of the application whether any image exists or not.
        /// </summary>
        /// <returns></returns>
        public override bool AnyImageExists()
        {
            // True until CurrentAppClosing clears CurrentCanvas.
            return CurrentCanvas != null;
        }

        #endregion MaintainState

        #region ImagePropertiesMethods

        public override void CreateImageProperties(EditedImage image, FileInfo fileInfo)
        {
            // A file named "Layer 1" is skipped and leaves the panel unchanged.
            if(fileInfo != null && fileInfo.Name.Equals("Layer 1"))
            {
                return;
            }
            // Slot 0 of the shared panel receives the image's own properties and slot 1 the file
            // text from GetImageFileProperties, so that collection must hold at least two entries.
            ViewModelLocator.PropertiesViewModel.ImageProperties[0] = image.ImageProperties;
            ViewModelLocator.PropertiesViewModel.ImageProperties[1] = GetImageFileProperties(fileInfo);
            currentNamedFilePath = fileInfo.FullName;
            // Setting an empty string makes the panel's setter substitute its two-line resource
            // message. The combined text therefore starts with that message, followed by slot 0
            // and slot 1 in order.
            ViewModelLocator.PropertiesViewModel.CurrentProperties = string.Empty;

            foreach (var prop in ViewModelLocator.PropertiesViewModel.ImageProperties)
            {
                ViewModelLocator.PropertiesViewModel.CurrentProperties += prop;
            }
            // The combined text is cached under the file's full path, replacing any earlier entry
            // for that path.
            allImageProperties[currentNamedFilePath] = ViewModelLocator.PropertiesViewModel.CurrentProperties;
            // This instance's collection becomes a single entry, the shared panel.
            imageProps = new ObservableCollection<ImagePropertiesViewModel>()
            {
                ViewModelLocator.PropertiesViewModel
            };
            OnPropertyChanged("ImageProperties");
        }

        #endregion ImagePropertiesMethods

        #region ImageProcessing

        /// <summary>
        /// Applies image processing method to currently editing image for applying the filter.
        /// </summary>
        /// <param name="processor"> concrete implementation of ImageProcessor class</param>
        public override void ProcessImage(ImageProcessorBase processor)
        {
            // A null processor is ignored; otherwise the filter runs on this instance's own image
            // field, not on CurrentCanvas.
            if (processor != null)
            {
                    processor.Process(editedImage);
            }
        }

        #endregion ImageProcessing

        #region ExpandedMapViewMethods

        private void CanvasAddNewLayer(string defFilePath)
        {
            // Requires at least one canvas, since the first one is made current unconditionally. A
            // layer is loaded only when that canvas's image has no current layer, with OpenCopy
            // first and OpenFileFromExtendedMode as the fallback.
            CurrentCanvas = Canvases[0];
            if (CurrentCanvas != null && CurrentCanvas.EditedImage != null && CurrentCanvas.EditedImage.CurrentLayer == null)
            {
                CurrentCanvas.EditedImage.AddLayer();
                if (System.IO.File.Exists(defFilePath))
                {
                    var current = ImageHelper.OpenCopy(new FileInfo(defFilePath), false);
                    if (current == null)
                    {
                        current = ImageHelper.OpenFileFromExtendedMode(new FileInfo(defFilePath));
                    }
                    CurrentCanvas.EditedImage.CurrentLayer.Image = current.Image;
                    CurrentCanvas.EditedImage.CurrentLayer.Name = "";
                    CurrentCanvas.EditedImage.CurrentLayer.Name = Path.GetFileNameWithoutExtension(defFilePath) + "  X";
                }
            }
        }

        public override void UpdateLayersPalette()
        {
            // Acts as a toggle: an open palette is closed and forgotten; otherwise a message is
            // shown and a new LayersView bound to this view model is opened.
            if (layersPalette != null && layersPalette.IsLoaded)
            {
                layersPalette.Close();
                layersPalette = null;
                return;
            }
            MessageBox.Show("In expanded map view mode the only layer in an image is the current image, which the user can select or deselect to be displayed.");

            layersPalette = new LayersView()
            {
                DataContext = this
            };
            layersPalette.Show();
        }
    #endregion ExpandedMapViewMethods
        #region ImageUtilityMethods
        public override string GetImageFileProperties(FileInfo info)
        {
            // An empty string is returned for a null or missing file.
            if (info == null || !System.IO.File.Exists(info.FullName))
            {
                return string.Empty;
            }
            // The tagged "<fileName>" and "<fileSize>" lines built here are what
            // GetExistingImageProperties later splits cached text on.
            string fileProperties = string.Empty;
            // The size in KB is kept as a decimal, e.g. 1536 bytes gives 1.5 KB and 2048 bytes
            // gives 2 KB. Only an empty file takes the bytes branch, giving "0 bytes".
            var fileSize = info.Length > 0 ? (decimal)info.Length / 1024 : 0;
            if (fileSize <= 0.0m)
            {
                fileProperties += string.Format("<fileName>{0}</fileName>\r\n<fileSize>{1} bytes</fileSize>\r\n", info.FullName, info.Length);
            }
            else
            {
                fileProperties += string.Format("<fileName>{0}</fileName>\r\n<fileSize>{1} KB</fileSize>\r\n", info.FullName, fileSize);
            }
            return fileProperties;
        }
        #endregion ImageUtilityMethods

        #region SwitchingViewMode
        public override bool SwitchMode()
        {
            // True while an image is attached to this view model.
            return expandedMapViewShowing;
        }
        #endregion SwitchingViewMode

        #region ProxyImageDocument
        public void CloseImage()
        {
            // Does nothing when no image is attached; otherwise detaches the change handler, drops
            // the image without notification and clears the expanded-map flag.
            if (EditedImage != null)
            {
                EditedImage.PropertyChanged -= editedImage_PropertyChanged;
                editedImage = null;
                expandedMapViewShowing = false;
            }
        }

        public void MoveLayerUp()
        {
            var index = EditedImage.Layers.IndexOf(EditedImage.CurrentLayer);
            // Moves the current layer one position towards index 0, e.g. from 2 to 1.
            EditedImage.MoveCurrentLayer(--index);
        }

        public void MoveLayerDown()
        {
            var index = EditedImage.Layers.IndexOf(EditedImage.CurrentLayer);
            // Moves the current layer one position towards the end, e.g. from 1 to 2.
            EditedImage.MoveCurrentLayer(++index);
        }

        public bool CanMoveLayerUp()
        {
            // True only when the current layer is past index 0, so an upward move keeps the index
            // at 0 or more.
            return EditedImage.Layers.IndexOf(EditedImage.CurrentLayer) > 0;
        }
        #endregion ProxyImageDocument
        
        #region HelperMethods
        void SetImageProperties(EditedImage image)
        {
            // Only files still on disk are handled. An uncached path builds new properties from a
            // FileInfo made from the image's path. A cached path is reloaded when the panel shows
            // different text.
            if (System.IO.File.Exists(image.FullName) && allImageProperties != null )
            {
                if( !allImageProperties.ContainsKey(image.FullName))
                {
                    CreateImageProperties(image, new FileInfo(image.FullName));
                    return;
                }
                if ( ViewModelLocator.PropertiesViewModel.CurrentProperties != allImageProperties[image.FullName])
                {
                    GetExistingImageProperties(image);
                }
            }
        }

        void GetExistingImageProperties(EditedImage image)
        {
            ViewModelLocator.PropertiesViewModel.CurrentProperties = allImageProperties[image.FullName];
            var currentFileProp = allImageProperties[image.FullName];
            // Text without a "<fileName>" tag is shown as cached and left unchanged. Otherwise it
            // is split at the last "<fileName>", and the image part is cut to start at its last
            // "<property>" and given a heading. For example,
            // "Msg<property>w</property><fileName>a</fileName>" becomes "Image
            // Properties\r\n<property>w</property>" plus "<fileName>a</fileName>".
            if (currentFileProp.Contains("<fileName>"))
            {
                var imageProp = currentFileProp.Substring(0, currentFileProp.LastIndexOf("<fileName>"));
                var fileProp = currentFileProp.Substring(currentFileProp.LastIndexOf("<fileName>"));

                if(imageProp.Contains("<property>"))
                {
                    imageProp = imageProp.Substring(imageProp.LastIndexOf("<property>"));
                    imageProp = "Image Properties\r\n" + imageProp;
                }
                ViewModelLocator.PropertiesViewModel.CurrentProperties = imageProp + fileProp;
                // The trimmed text replaces the cache entry and both panel slots, so a second call
                // finds the same text.
                allImageProperties[image.FullName] = ViewModelLocator.PropertiesViewModel.CurrentProperties;
                ViewModelLocator.PropertiesViewModel.ImageProperties[0] = imageProp;
                ViewModelLocator.PropertiesViewModel.ImageProperties[1] = fileProp;
            }
        }

        private static void CreateDisplayingRect(out ApiHelper.RECT displayOption, out Rect displayRect)
        {
            // displayOption returns the current image rectangle unchanged. The rectangle built
            // from it is then replaced, so displayRect ends as the image tab's client area with
            // 200 added to width and height. For example, Left 0, Right 800, Top 0, Bottom 600
            // gives 1000 by 800.
            displayOption = ImageHelper.CurrentImageRECT;
            int height = (displayOption.Bottom - displayOption.Top) + 100;
            int width = (displayOption.Right - displayOption.Left) + 200;
            displayRect = new Rect(displayOption.Left, displayOption.Top, width, height);
            displayRect = new Rect();
            var miRec = ImageHelper.ImageTabClientArea;
            displayRect.Location = new System.Windows.Point(miRec.Left, miRec.Top);
            displayRect.Width = miRec.Right - miRec.Left + 200;
            displayRect.Height = miRec.Bottom - miRec.Top + 200;
        }

        void CreateImageBoxControl(bool fileExistsOpeningInBox, CanvasViewModel canvas)
        {

            if (holderWnd == null)
            {
                // After CurrentAppClosing has dropped the window, a new one is made and the flag
                // is recomputed from whether this instance has a file.
                fileExistsOpeningInBox = file != null;
                holderWnd = new ImageBoxHolderWindow();
            }
            // A shown holder window is closed before a new one replaces it.
            if (holderWnd.IsLoaded)
            {
                holderWnd.Close();
            }
            if (fileExistsOpeningInBox)
            {
                // The canvas is expected to be an ExpandedMapViewModel with a File; its path and
                // displayRect set up the new window.
                file = (canvas as ExpandedMapViewModel).File;
                holderWnd = new ImageBoxHolderWindow(file.FullName, displayRect);
                holderWnd.Show();
            }
        }

        void editedImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these property names count as edits; any other change notification from the
            // image leaves IsChanged as it is.
            if (e.PropertyName == "Image" ||
                e.PropertyName == "Visible" ||
                e.PropertyName == "Name" ||
                e.PropertyName == "Width" ||
                e.PropertyName == "Height" ||
                e.PropertyName == "ImageProperties")
            {
                IsChanged = true;
            }
        }
        #endregion HelperMethods
    }

}
