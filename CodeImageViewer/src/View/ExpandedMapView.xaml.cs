/*
 * Opens a fresh copy of the edited image's file in a separate holder window with a zoomable image
 * box, then reacts to selections in that box. Each selection opens a histogram window for the
 * whole image or the selected region and renames, shows, hides or removes layers of the view
 * model's edited image. The constructor runs AttachHandlers, then SetupNewImage, which clears
 * stale temp files, builds the holder through CreateWindowWithEditedImage and CreateNewImageBox,
 * and wires selection and mouse events in SetupImageInWindow. Mouse events from the image box are
 * forwarded to the WPF drag handlers with null arguments, so both surfaces share the same anchor
 * point and selection rectangle, and Go crops the selection into image2. The layer names "Layer
 * 1", "Layer 2", "Image selected histogram" and "Selected region histogram" mark what each layer
 * is for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CodeImageViewer.Model;
using CodeImageViewer.ViewModel;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Image = System.Drawing.Image;
using ScrollEventArgs = System.Windows.Forms.ScrollEventArgs;

namespace CodeImageViewer.View {
    /// <summary>
    /// Interaction logic for ExpandedMapView.xaml
    /// </summary>
    public partial class ExpandedMapView : UserControl {
        #region constants
        /// <summary>
        /// Minimum drag distance per axis before a mouse-up on the image box crops: both the
        /// horizontal and vertical distance must exceed 4, so a drag from (10,10) to (13,30) does
        /// not crop because its horizontal distance is 3.
        /// </summary>
        private const int ICONSIZEDONTRESIZE = 4;
        #endregion
        #region Data members
        /// <summary>
        /// Full name of the image whose histogram was last shown; it is compared in
        /// SetupImageInWindow and written into an edited image's FullName by
        /// CreateNewLayerWhenNull.
        /// </summary>
        internal string imageFileOpened = string.Empty;
        RoutedUICommand onKeyDownHandler = new RoutedUICommand();
        /// <summary>
        /// Replaced in CreateWindowWithEditedImage and on scroll; CreateNewImageBox sizes the
        /// holder window from its current layer image.
        /// </summary>
        CanvasViewModel currentCanvas = new CanvasViewModel(null);
        #region These need access by testing code so no modifiers
        /// <summary>
        /// Refreshed from ImageHelper.GrayPixels() each time the holder window is set up or its
        /// selection changes.
        /// </summary>
        byte[] currentImageData = new byte[0];
        #endregion

        /// <summary>
        /// Static, so shared by every instance: set by CreateCroppedRectangle when a "Selected
        /// region histogram" layer is not the last layer, cleared on every selection change, and
        /// read through SelectedWrongContent.
        /// </summary>
        private static bool wrongOperationDetectedNeedsReset = false;
        ImageSource imageSelected;
        /// <summary>
        /// Stays null until SetupNewImage fetches it from ImageHelper.
        /// </summary>
        ConcurrentQueue<string> tempFiles;
        /// <summary>
        /// The separate window that hosts the image box; most handlers act on it only while it is
        /// both active and enabled, and HolderWnd_Closing sets it back to null.
        /// </summary>
        ImageBoxHolderWindow holderWnd = null;
        HistogramCtrl.HistogramCtrl histogramWnd;
        HistogramCtrl.SelectRegionCtrl selRegionWnd;
        bool isDragging = false;
        /// <summary>
        /// Counts selection-handling passes: ExpandedMap_SelectionRegionChanged resets it to 0,
        /// while HandleExpandedMapSelectedRegionChange and
        /// ExpandedMap_SelectionRegionExpandedMapDone each add one, and a value above 1 switches
        /// which handler listens for selection changes.
        /// </summary>
        int timesIntegratedBack = 0;
        /// <summary>
        /// The last selection region seen, compared with the region after a layout adjustment in
        /// ResetLayerPaddedRegion.
        /// </summary>
        System.Drawing.RectangleF expandedRegion;
        /// <summary>
        /// Press and release positions in image box coordinates, set by the WinForms mouse
        /// handlers; GetMouseLocation picks between them.
        /// </summary>
        Point mouseLocationStart;
        Point mouseLocationEnd;
        /// <summary>
        /// Start and end of the current drag, shared by the WPF rectangle handlers and the image
        /// box forwarding path.
        /// </summary>
        Point anchorPoint;
        Point endPoint;
        #endregion
        #region Constructors
        /// <summary>
        /// Only builds the visual tree; no handlers are attached and no holder window is opened.
        /// </summary>
        public ExpandedMapView() {
            InitializeComponent();
        }
        /// <summary>
        /// DataContext is set first so the later steps can read the view model; Go stays disabled
        /// until a drag ends with a rectangle of non-zero width.
        /// </summary>
        public ExpandedMapView(CanvasViewModel viewModel, Rect locationMiniMap) {
            DataContext = viewModel;
            EditedImage image = viewModel.EditedImage;
            InitializeComponent();
            AttachHandlers();
            //disable go button by default
            Go.IsEnabled = false;
            image2.Source = null;
            SetupNewImage(image.FullName, locationMiniMap);
        }
        #endregion
        #region Methods

        /// <summary>
        /// Builds the holder window's placement from the current image rectangle, padded by 200 in
        /// width and 100 in height: a rectangle with Left 10, Top 20, Right 410 and Bottom 320
        /// gives a Rect at (10,20) that is 600 wide and 400 high. When the image rectangle has zero
        /// height or width, it falls back to the image tab's client area padded by 200 in both
        /// directions.
        /// </summary>
        private static void CreateDisplayingRect(out ApiHelper.RECT displayOption, out Rect displayRect) {
            displayOption = ImageHelper.CurrentImageRECT;
            int h = displayOption.Bottom - displayOption.Top + 100, w = displayOption.Right - displayOption.Left + 200;
            displayRect = new Rect(displayOption.Left, displayOption.Top, w, h);
            if (displayOption.Bottom == displayOption.Top || displayOption.Right == displayOption.Left) {
                displayRect = new Rect();
                ApiHelper.RECT display = ImageHelper.ImageTabClientArea;
                displayRect.Location = new Point(display.Left, display.Top);
                displayRect.Width = display.Right - display.Left + 200;
                displayRect.Height = display.Bottom - display.Top + 200;
            }
        }
        /// <summary>
        /// Handles one non-base layer inside CycleAllLayersToFindBase: the first "Image selected
        /// histogram" layer is made visible and sets the returned flag, and any later layer with
        /// that name is renamed "Layer 1". The caller threads the flag through its loop so the flag
        /// remembers earlier layers.
        /// </summary>
        private static bool RenameMultipleLayerFound(bool foundMultipleImageSelected, ImageLayer layer) {
            if (layer.Name == "Image selected histogram") {
                if (!foundMultipleImageSelected) {
                    layer.Visible = true;
                    foundMultipleImageSelected = true;
                } else {
                    layer.Name = "Layer 1";
                }
            }
            return foundMultipleImageSelected;
        }
        /// <summary>
        /// The three control-level mouse handlers are registered with handledEventsToo set to true,
        /// so they still run when child elements mark the event handled. The grid's left-button
        /// handlers drive the selection rectangle, and scrolling the shared vertical scroll bar
        /// zooms the image box until closeButton_Click removes that handler.
        /// </summary>
        private void AttachHandlers() {
            this.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(editedImage_MouseDown), true);
            this.AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(editedImage_MouseUp), true);
            this.AddHandler(Mouse.MouseMoveEvent, new MouseEventHandler(editedImage_MouseMove), true);
            Gridimage1.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            Gridimage1.MouseMove += Image_MouseMove;
            Gridimage1.MouseLeftButtonUp += Image_MouseLeftButtonUp;
            AppViewModel.VScrollMemory.Scroll += VScrollMemory_Scroll;
        }
        /// <summary>
        /// Returns without doing anything if the file is missing. Otherwise it opens a copy of the
        /// file and removes stale temp files before building the holder window. The window is
        /// configured only if it ended up active and enabled.
        /// </summary>
        private void SetupNewImage(string fileName, Rect location) {
            if (!File.Exists(fileName)) {
                return;
            }
            FileInfo file = new FileInfo(fileName);
            EditedImage image = ImageHelper.OpenCopy(file, false);
            CanvasViewModel viewModel = new CanvasViewModel(image);
            tempFiles = ImageHelper.GetImagesQueue();
            string layerName = image.CurrentLayer.Name;
            DeleteTempFilesCollectedForImage(fileName, image);
            if (holderWnd != null && holderWnd.IsActive && holderWnd.IsEnabled) {
                holderWnd.Close();
                holderWnd = null;
            }
            CreateWindowWithEditedImage(file, image, viewModel);
            if (holderWnd != null && holderWnd.IsActive && holderWnd.IsEnabled) {
                SetupImageInWindow();
            }
        }
        /// <summary>
        /// Deletes every queued temp path that is neither the opened copy nor the source file, then
        /// removes the same paths from the queue. Any exception stops the deletion loop without
        /// reporting it, and only the paths already collected are dequeued.
        /// </summary>
        private void DeleteTempFilesCollectedForImage(string fileName, EditedImage image) {
            List<string> removed = new List<string>();
            try {
                foreach (string temp in tempFiles) {
                    if (!image.FullName.Equals(temp)) {
                        if (!temp.Equals(fileName)) {
                            if (File.Exists(temp)) {
                                File.Delete(temp);
                            }
                            removed.Add(temp);
                        }
                    }
                }
            } catch (Exception) {
            }
            // Removes the collected paths by rotating the queue: the head is dequeued, dropped if
            // it matches the current path, and otherwise enqueued again while the same index is
            // tried once more. With the queue [a, keep, b] and removed [a, b], a is dropped, keep
            // goes to the back, b is dropped, and [keep] remains.
            for (int c = 0; c < removed.Count; c++) {
                string path = removed[c];
                string frontOfQueue;
                tempFiles.TryDequeue(out frontOfQueue);
                if (frontOfQueue.Equals(path)) {
                    removed[c] = "";
                } else {
                    tempFiles.Enqueue(frontOfQueue);
                    c--;
                }
            }
        }
        /// <summary>
        /// Configures the newly shown holder window. It subscribes to its closing and takes its
        /// image box in zoom mode. It then selects the whole image to let the layout adjust, opens
        /// a whole-image histogram, and finally clears the selection and hooks selection and mouse
        /// events.
        /// </summary>
        private void SetupImageInWindow() {
            holderWnd.Closing += HolderWnd_Closing;
            expandedMap = holderWnd.GetImageBox();
            expandedMap.SelectionMode = Cyotek.Windows.Forms.ImageBoxSelectionMode.Zoom;
            expandedMap.AllowClickZoom = true;
            Image img = expandedMap.Image;
            currentImageData = ImageHelper.GrayPixels();
            // The scroll size is captured before and after AdjustBoxLayoutSelection; if either
            // dimension is unchanged, the window sizes itself to its content.
            expandedMap.SelectionRegion = new RectangleF(0, 0, img.Width, img.Height);
            System.Drawing.Size size = expandedMap.AutoScrollMinSize;
            expandedMap.AdjustBoxLayoutSelection();
            if (size.Width == expandedMap.AutoScrollMinSize.Width ||
                size.Height == expandedMap.AutoScrollMinSize.Height) {
                holderWnd.SizeToContent = SizeToContent.WidthAndHeight;
            }
            Size current = holderWnd.DesiredSize;
            if ((DataContext != null && DataContext is CanvasViewModel)) {
                // An open histogram is closed, and the field is then replaced by the new window.
                CheckForWndOpenToClose(histogramWnd);
                histogramWnd = new HistogramCtrl.HistogramCtrl((DataContext as CanvasViewModel), current, ImageHelper.GrayPixels());
                histogramWnd.Closing += HistogramWnd_Closing;
                string imageFilename = (DataContext as CanvasViewModel).EditedImage.FullName;
                // Because && binds tighter than ||, this reads as (same non-empty file as last
                // time) or SelectedWrongContent.
                if (this.imageFileOpened == imageFilename && !String.IsNullOrEmpty(imageFilename) || SelectedWrongContent) {
                    histogramWnd.CheckForInternalParentDisconnect();
                }
                histogramWnd.Show();
                (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Name = "Image selected histogram";
            }
            this.imageFileOpened = (DataContext as CanvasViewModel).EditedImage.FullName;
            histogramWnd.Title = "Entire Image Selected Histogram";
            expandedMap.SelectionRegionChanged += ExpandedMap_SelectionRegionChanged;
            // Set after subscribing, so the handler sees a zero-width region and only restores
            // zoom mode.
            expandedMap.SelectionRegion = new RectangleF(0, 0, 0, 0);
            expandedMap.MouseDown += ExpandedMap_MouseDown;
            expandedMap.MouseUp += ExpandedMap_MouseUp;
        }
        /// <summary>
        /// Records the file name, then detaches the image box handlers so that later selections
        /// open no more histograms. It lets the close proceed and hides this control through the
        /// same path as the Close button. If the image box is already gone, only the name is
        /// recorded.
        /// </summary>
        private void HistogramWnd_Closing(object sender, CancelEventArgs e) {
            string imageFilename = (DataContext as CanvasViewModel).EditedImage.FullName;
            if (imageFilename != string.Empty) {
                imageFileOpened = imageFilename;
            }
            if (expandedMap == null) {
                return;
            }
            expandedMap.SelectionRegionChanged -= ExpandedMap_SelectionRegionChanged;
            expandedMap.MouseDown -= ExpandedMap_MouseDown;
            expandedMap.MouseUp -= ExpandedMap_MouseUp;
            e.Cancel = false;
            histogramWnd.CheckForInternalParentDisconnect();
            closeButton_Click(this, null);
        }
        /// <summary>
        /// Hides the selection rectangle and ends any drag, so the next left-button press sets a
        /// new anchor.
        /// </summary>
        private void ResetRect() {
            selectionRectangle.Visibility = Visibility.Hidden;
            isDragging = false;
        }
        /// <summary>
        /// Every change clears the counter and the static wrong-content flag. Only a region with
        /// non-zero width and height inside an active, enabled holder is processed; anything else,
        /// such as the empty region set at the end of SetupImageInWindow, just puts the box back
        /// into zoom mode.
        /// </summary>
        private void ExpandedMap_SelectionRegionChanged(object sender, EventArgs e) {
            timesIntegratedBack = 0;
            wrongOperationDetectedNeedsReset = false;
            if (holderWnd != null && (holderWnd.IsActive && holderWnd.IsEnabled)) {
                if (expandedMap.SelectionRegion.Width != 0) {
                    if (expandedMap.SelectionRegion.Height != 0) {
                        HandleExpandedMapSelectedRegionChange();
                        return;
                    }
                }
            }
            if (expandedMap != null) {
                expandedMap.SelectionMode = Cyotek.Windows.Forms.ImageBoxSelectionMode.Zoom;
            }
        }
        /// <summary>
        /// Stores the selection in expandedRegion before AdjustBoxLayoutSelection, so
        /// ResetPaddedRegion can compare the adjusted region against it. It then updates the
        /// counter and runs the completion handler directly with this control as sender.
        /// </summary>
        private void HandleExpandedMapSelectedRegionChange() {
            expandedMap = holderWnd.GetImageBox();
            expandedMap.SelectionMode = Cyotek.Windows.Forms.ImageBoxSelectionMode.Zoom;
            expandedMap.AllowClickZoom = true;
            Image img = expandedMap.Image;
            expandedRegion = expandedMap.SelectionRegion;
            currentImageData = ImageHelper.GrayPixels();
            System.Drawing.Size size = expandedMap.AutoScrollMinSize;
            expandedMap.AdjustBoxLayoutSelection();
            if (size.Width == expandedMap.AutoScrollMinSize.Width ||
                size.Height == expandedMap.AutoScrollMinSize.Height) {
                holderWnd.SizeToContent = SizeToContent.WidthAndHeight;
            }
            Size current = holderWnd.DesiredSize;
            if ((DataContext != null && DataContext is CanvasViewModel)) {
                Size parent = current;
            }
            // Only a non-empty stored selection leads to the layer checks.
            if (expandedRegion.Width > 0 && expandedRegion.Height > 0) {
                ResetPaddedRegion(expandedMap);
            }
            timesIntegratedBack++;
            // Once the counter passes 1, selection changes go to the completion handler instead of
            // this chain; on a direct pass from ExpandedMap_SelectionRegionChanged the counter
            // arrives here at 1.
            if (timesIntegratedBack > 1) {
                expandedMap.SelectionRegionChanged += ExpandedMap_SelectionRegionExpandedMapDone;
                expandedMap.SelectionRegionChanged -= ExpandedMap_SelectionRegionChanged;
            }
            ExpandedMap_SelectionRegionExpandedMapDone(this, null);
        }
        /// <summary>
        /// When called with this control as sender after more than one pass, it resets the
        /// histogram title and unsubscribes itself before zeroing the counter. The counter is
        /// always incremented afterwards, so a call that arrives at 1 leaves it at 2. If the main
        /// window's DataContext is an ImagePropertiesViewModel, it is stored in ViewModelLocator.
        /// </summary>
        private void ExpandedMap_SelectionRegionExpandedMapDone(object sender, EventArgs e) {
            if (timesIntegratedBack > 1 && this == sender) {
                if (histogramWnd != null) {
                    histogramWnd.Title = "Entire Image Selected Histogram";
                }
                if (expandedMap != null) {
                    expandedMap.SelectionRegionChanged -= ExpandedMap_SelectionRegionExpandedMapDone;
                }
                timesIntegratedBack = 0;
            }
            timesIntegratedBack++;
            if (this.DataContext != null && this.DataContext is CanvasViewModel) {
                var testCtx = this.DataContext;
                object mainWindowContext = Application.Current.MainWindow.DataContext;
                if (mainWindowContext is ImagePropertiesViewModel) {
                    ViewModelLocator.PropertiesViewModel = mainWindowContext as ImagePropertiesViewModel;
                    var imageEditor = ViewModelLocator.CanvasViewModel;
                }
            }
        }
        /// <summary>
        /// Runs the layer reset only while all four padding sides are zero. ResetLayerPaddedRegion
        /// sets a padding of 1 on its growth branch, so later selections skip this step until the
        /// padding is zero again.
        /// </summary>
        private void ResetPaddedRegion(Cyotek.Windows.Forms.ImageBox expandedMap) {
            Image img = expandedMap.Image;
            System.Windows.Forms.Padding padding = expandedMap.Padding;
            if (padding.Bottom.Equals(0)) {
                if (padding.Top.Equals(0)) {
                    if (padding.Right.Equals(0)) {
                        if (padding.Left.Equals(0)) {
                            ResetLayerPaddedRegion(expandedMap);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Compares the adjusted selection with the stored one using a tolerance of 1 on each side.
        /// With a stored region of (10,10) and size 100x100 (right and bottom 110), an adjusted
        /// region of (10,10) with size 102x102 passes every test (10 &gt; 9, 112 &gt; 111), so only
        /// the base layer stays and the padding becomes 1. An identical region shows all valid
        /// layers instead. The stored region is always updated at the end.
        /// </summary>
        private void ResetLayerPaddedRegion(Cyotek.Windows.Forms.ImageBox expandedMap) {
            int padding = 1;
            int up = padding, right = padding, bottom = padding, left = padding;
            RectangleF newEnlargedRegion = expandedMap.SelectionRegion;
            if (newEnlargedRegion.Left > expandedRegion.Left - left
                && newEnlargedRegion.Right > expandedRegion.Right + right
                && newEnlargedRegion.Top > expandedRegion.Top - up
                && newEnlargedRegion.Bottom > expandedRegion.Bottom + bottom) {
                SetBaseLayerVisibleOnly();
                expandedMap.Padding = new System.Windows.Forms.Padding(padding, padding, padding, padding);
            } else if (newEnlargedRegion == expandedRegion) {
                SetAllValidLayersVisible();
            }
            expandedRegion = newEnlargedRegion;
        }
        /// <summary>
        /// Reads the holder's selected image after asking the box to produce it, and stops if there
        /// is none. CheckForCurrentLayer opens the region histogram and prepares the layer, and
        /// then every hidden layer of the returned image is removed.
        /// </summary>
        private void SetBaseLayerVisibleOnly() {
            expandedMap.GetSelectedImage()?.Dispose();
            Image selectedImage = holderWnd.ImageSelected;
            if (selectedImage == null) {
                return;
            }
            imageSelected = null;
            if ((DataContext != null && DataContext is CanvasViewModel) && holderWnd != null) {
                EditedImage editedImage;
                if (CheckForCurrentLayer(selectedImage, out editedImage) == null) {
                    return;
                }
                DeleteAllNonVisibleLayers(editedImage);
            }
        }
        /// <summary>
        /// Among layers named "Selected region histogram", only the first stays visible, and every
        /// other layer is shown. The current layer is hidden when it carries the region histogram
        /// name. Closing the holder then raises its Closing event, which HolderWnd_Closing handles
        /// when it is subscribed.
        /// </summary>
        private void SetAllValidLayersVisible() {
            Image selectedImage = holderWnd.ImageSelected;
            if (selectedImage == null) {
                return;
            }
            if ((DataContext != null && DataContext is CanvasViewModel) && holderWnd != null) {
                EditedImage image;
                ImageLayer current = CheckForCurrentLayer(selectedImage, out image);
                if (current == null) {
                    return;
                }
                bool foundHistogram = false;
                foreach (ImageLayer layer in image.Layers) {
                    if (layer.Name == "Selected region histogram") {
                        if (!foundHistogram) {
                            layer.Visible = true;
                            foundHistogram = true;
                        } else {
                            layer.Visible = false;
                        }
                    } else {
                        layer.Visible = true;
                        if (current.Name == "Selected region histogram") {
                            current.Visible = false;
                        }
                    }
                }
                holderWnd.Close();
            }
        }
        /// <summary>
        /// The histogram is sized from the selected image's pixel dimensions, and any open
        /// histogram is replaced by one titled "Selected Region Histogram". The edited image and
        /// current layer come from CurrentCanvas and may be replaced by CreateNewLayerWhenNull. The
        /// layer becomes current again only if it already existed. The out image is always
        /// assigned, and callers stop when the returned layer is null.
        /// </summary>
        private ImageLayer CheckForCurrentLayer(Image selectedImage, out EditedImage editedImage) {
            Size size = holderWnd.DesiredSize;
            size.Height = selectedImage.Height;
            size.Width = selectedImage.Width;

            CheckForWndOpenToClose(histogramWnd);
            histogramWnd = new HistogramCtrl.HistogramCtrl((DataContext as CanvasViewModel), size, ImageHelper.GrayPixels());
            histogramWnd.Closing += HistogramWnd_Closing;
            histogramWnd.Title = "Selected Region Histogram";
            histogramWnd.Show();
            editedImage = (DataContext as CanvasViewModel).CurrentCanvas.EditedImage;
            ImageLayer current = (DataContext as CanvasViewModel).CurrentCanvas.EditedImage.CurrentLayer;
            bool emptyLayer = CreateNewLayerWhenNull(ref editedImage, ref current);
            SetSelectedRegionName(current);
            if (current != null && !emptyLayer) {
                editedImage.CurrentLayer = current;
            }
            return current;
        }
        /// <summary>
        /// When no current layer exists, the image is taken from CurrentCanvas and stamped with
        /// imageFileOpened. If it has no layers, the view model's own EditedImage is used instead,
        /// with visible layers hidden except the base and the whole-image histogram. The last layer
        /// becomes current and the first is returned: with 3 layers, Layers[2] is current and
        /// Layers[0] comes back. The result tells the caller whether this replacement happened.
        /// </summary>
        private bool CreateNewLayerWhenNull(ref EditedImage editedImage, ref ImageLayer layer) {
            bool nullLayer = layer == null;
            if (nullLayer) {
                var img = editedImage.Image;
                editedImage = (DataContext as CanvasViewModel).CurrentCanvas.EditedImage;
                editedImage.FullName = imageFileOpened;
                int imagesCount = editedImage.Layers.Count;
                if (imagesCount == 0) {
                    editedImage = (DataContext as CanvasViewModel).EditedImage;
                    imagesCount = editedImage.Layers.Count;
                    foreach (ImageLayer layerCheckToShow in editedImage.Layers) {
                        if (layerCheckToShow.Visible && layerCheckToShow.Name != "Layer 1" && layerCheckToShow.Name != "Image selected histogram") {
                            layerCheckToShow.Visible = false;
                        }
                    }
                }
                editedImage.CurrentLayer = editedImage.Layers[imagesCount - 1];
                layer = editedImage.Layers[0];
            }
            return nullLayer;
        }
        /// <summary>
        /// A window that is still shown gets closed, whether or not it has focus. Its
        /// HistogramWnd_Closing handler is detached first, so replacing a histogram does not end
        /// the selection handling. Setting the parameter to null does not touch the caller's
        /// field, which every caller overwrites right afterwards.
        /// </summary>
        private void CheckForWndOpenToClose(Window wndToCheck) {
            if (wndToCheck != null) {
                if (wndToCheck.IsVisible) {
                    wndToCheck.Closing -= HistogramWnd_Closing;
                    wndToCheck.Close();
                    wndToCheck = null;
                }
            }
        }
        /// <summary>
        /// Always makes the layer visible and renames it to the region histogram name unless it is
        /// the base layer or the whole-image histogram.
        /// </summary>
        private static void SetSelectedRegionName(ImageLayer layer) {
            layer.Visible = true;
            if (layer.Name != "Layer 1" && layer.Name != "Image selected histogram") {
                layer.Name = "Selected region histogram";
            }
        }
        /// <summary>
        /// Throws on null. Hidden layers are removed one at a time by making each one current and
        /// calling RemoveLayer, and the index steps back so the same slot is read again while Count
        /// is read fresh on every pass. The last remaining layer then becomes current and takes the
        /// image's FullName if its own is empty.
        /// </summary>
        private void DeleteAllNonVisibleLayers(EditedImage selectedImage) {
            if (selectedImage == null) {
                throw new InvalidOperationException();
            }
            for (int layerIndex = 0; layerIndex < selectedImage.Layers.Count; layerIndex++) {
                if (!selectedImage.Layers[layerIndex].Visible) {
                    selectedImage.CurrentLayer = selectedImage.Layers[layerIndex];
                    selectedImage.RemoveLayer();
                    layerIndex--;
                }
            }
            selectedImage.CurrentLayer = selectedImage.Layers[selectedImage.Layers.Count - 1];
            if (selectedImage.CurrentLayer.FullName == string.Empty) {
                selectedImage.CurrentLayer.FullName = selectedImage.FullName;
            }
        }
        /// <summary>
        /// Detaches handlers only while the holder is still active and enabled, but always clears
        /// the holder reference. After that, only layers named "Layer 1" stay visible. If the
        /// current layer was not the base and no base exists, a base layer is set up.
        /// </summary>
        private void HolderWnd_Closing(object sender, CancelEventArgs e) {
            if (holderWnd != null && holderWnd.IsActive && holderWnd.IsEnabled) {
                holderWnd.Closing -= HolderWnd_Closing;
                if (expandedMap != null) {
                    expandedMap.SelectionRegionChanged -= ExpandedMap_SelectionRegionChanged;
                }
                expandedMap.MouseDown -= ExpandedMap_MouseDown;
                expandedMap.MouseUp -= ExpandedMap_MouseUp;
                expandedMap = null;
            }
            holderWnd = null;
            if (this.DataContext != null && this.DataContext is CanvasViewModel) {
                ImageLayer selectedLayer = (DataContext as CanvasViewModel).EditedImage.CurrentLayer;
                // The current layer is hidden only when it is not the base and other layers exist,
                // so a single-layer image keeps its only layer visible at this point.
                if (selectedLayer != null && selectedLayer.Name != "Layer 1" && (DataContext as CanvasViewModel).EditedImage.Layers.Count > 1) {
                    (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Visible = false;
                }
                bool foundLayerAtBase = false;
                foreach (ImageLayer layer in (DataContext as CanvasViewModel).EditedImage.Layers) {
                    if (layer.Name != "Layer 1") {
                        layer.Visible = false;
                    } else {
                        layer.Visible = true;
                        foundLayerAtBase = true;
                    }
                }
                if (selectedLayer?.Name != "Layer 1" && !foundLayerAtBase) {
                    SetCurrentBaseLayer();
                }
            }
        }
        /// <summary>
        /// Adds a layer when there is no current one, then makes the last layer current and
        /// visible.
        /// </summary>
        private void SetCurrentBaseLayer() {
            if (this.DataContext != null && this.DataContext is CanvasViewModel) {
                EditedImage image = (DataContext as CanvasViewModel).EditedImage;
                if (image.CurrentLayer == null) {
                    image.AddLayer();
                }
                image.CurrentLayer = image.Layers[image.Layers.Count - 1];
                image.CurrentLayer.Visible = true;
            }
        }
        /// <summary>
        /// Computes the placement, remembers the canvas and its current layer image, and makes sure
        /// a holder exists, closing it if it is active. CreateNewImageBox then replaces the holder
        /// with a new window, which is brought into view and activated. The canvas comes back
        /// unchanged.
        /// </summary>
        private CanvasViewModel CreateWindowWithEditedImage(FileInfo file, EditedImage image, CanvasViewModel canvas) {
            ApiHelper.RECT displayOption;
            Rect displayRect;
            CreateDisplayingRect(out displayOption, out displayRect);
            currentCanvas = canvas;
            imageSelected = canvas.EditedImage.CurrentLayer.Image;
            if (holderWnd == null) {
                holderWnd = new ImageBoxHolderWindow();
            }
            if (holderWnd.IsActive && holderWnd.IsEnabled) {
                holderWnd.Close();
            }
            displayRect = CreateNewImageBox(file, displayOption, displayRect);
            if (holderWnd != null) {
                holderWnd.BringIntoView(displayRect);
                holderWnd.Activate();
            }

            return canvas;
        }
        /// <summary>
        /// The starting size is the image rectangle plus 200 on each axis, averaged with the image
        /// size when that is positive: a rectangle 400 high becomes 600, and an image 1000 high
        /// gives (1000+600)/2 = 800.
        /// </summary>
        private Rect CreateNewImageBox(FileInfo file, ApiHelper.RECT displayOption, Rect displayRect) {
            displayRect.Height = displayOption.Bottom - displayOption.Top + 200;
            displayRect.Width = displayOption.Right - displayOption.Left + 200;
            if (currentCanvas.EditedImage.CurrentLayer.Image.Height > 0) {
                displayRect.Height = (currentCanvas.EditedImage.CurrentLayer.Image.Height + displayRect.Height) / 2;
            }
            if (currentCanvas.EditedImage.CurrentLayer.Image.Width > 0) {
                displayRect.Width = (currentCanvas.EditedImage.CurrentLayer.Image.Width + displayRect.Width) / 2;
            }

            // Before the new holder opens, the layers of the view model's own image (not the
            // opened copy) are normalised to one visible base. MakeCurrentLayerBase runs only when
            // no base was found and there are several layers, and the cycle runs again only if the
            // layer count changed.
            bool foundLayerAtBase = false;
            if (holderWnd != null) {
                holderWnd.Close();

                System.Collections.ObjectModel.ObservableCollection<ImageLayer> layers = (DataContext as CanvasViewModel).EditedImage.Layers;
                foundLayerAtBase = CycleAllLayersToFindBase(foundLayerAtBase, layers);
                int count = layers.Count;
                if (!foundLayerAtBase && count > 1) {
                    layers = MakeCurrentLayerBase(layers);
                    if (count != layers.Count) {
                        foundLayerAtBase = CycleAllLayersToFindBase(foundLayerAtBase, layers);

                    }
                }

            }
            // The new window is 400 larger than the current layer image on each positive axis,
            // while the returned rectangle is 200 larger: a 800x600 image gives a 1200x1000 window
            // and an 1000x800 rectangle.
            holderWnd = new ImageBoxHolderWindow(file.FullName, displayRect);
            holderWnd.WindowStartupLocation = WindowStartupLocation.Manual;
            if (currentCanvas.EditedImage.CurrentLayer.Image.Height > 0) {
                holderWnd.Height = currentCanvas.EditedImage.CurrentLayer.Image.Height + 400;
                displayRect.Height = currentCanvas.EditedImage.CurrentLayer.Image.Height + 200;
            }
            if (currentCanvas.EditedImage.CurrentLayer.Image.Width > 0) {
                holderWnd.Width = currentCanvas.EditedImage.CurrentLayer.Image.Width + 400;
                displayRect.Width = currentCanvas.EditedImage.CurrentLayer.Image.Width + 200;
            }
            holderWnd.Show();
            return displayRect;
        }
        /// <summary>
        /// The first "Layer 1" stays visible as the base, and the passed flag counts as a base
        /// already seen. Later "Layer 1" layers are hidden and renamed "Layer 2" if a whole-image
        /// histogram layer came earlier, otherwise "Image selected histogram". All other layers are
        /// hidden before RenameMultipleLayerFound runs. For example, [Layer 1, Image selected
        /// histogram, Layer 1, Image selected histogram] ends as visible Layer 1, visible
        /// histogram, hidden "Layer 2" and hidden "Layer 1". The return value says whether a base
        /// exists.
        /// </summary>
        private static bool CycleAllLayersToFindBase(bool foundLayerAtBase, System.Collections.ObjectModel.ObservableCollection<ImageLayer> layers) {
            bool foundMultipleImageSelected = false;
            foreach (ImageLayer layer in layers) {
                if (layer.Name == "Layer 1") {
                    layer.Visible = true;
                    if (foundLayerAtBase) {
                        if (foundMultipleImageSelected) {
                            layer.Name = "Layer 2";
                        } else {
                            layer.Name = "Image selected histogram";
                        }
                        layer.Visible = false;
                    } else {
                        foundLayerAtBase = true;
                    }
                } else {
                    layer.Visible = false;
                    foundMultipleImageSelected = RenameMultipleLayerFound(foundMultipleImageSelected, layer);
                }
            }
            return foundLayerAtBase;
        }
        /// <summary>
        /// Shows slot 0, keeps its image (or the current layer's image, if there is a current
        /// layer), and moves the current layer into slot 0. With no current layer, a new layer is
        /// added carrying that image. The layers are then read again and slot 0 is renamed "Layer
        /// 1".
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ImageLayer> MakeCurrentLayerBase(System.Collections.ObjectModel.ObservableCollection<ImageLayer> layers) {
            layers[0].Visible = true;
            System.Windows.Media.Imaging.BitmapSource layer0Image = layers[0].Image;
            layer0Image = (DataContext as CanvasViewModel).EditedImage.CurrentLayer == null ? layer0Image : (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Image;
            if ((DataContext as CanvasViewModel).EditedImage.CurrentLayer != null) {
                (DataContext as CanvasViewModel).EditedImage.MoveCurrentLayer(0);
            }
            ImageLayer curr = (DataContext as CanvasViewModel).EditedImage.CurrentLayer;
            bool layerCreated = false;
            if (curr == null) {
                layerCreated = true;
                (DataContext as CanvasViewModel).EditedImage.AddLayer();
                (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Image = layer0Image;
            }
            layers = (DataContext as CanvasViewModel).EditedImage.Layers;
            layers[0].Name = "Layer 1";
            // The single & evaluates both sides; the rename happens only when a layer had to be
            // added, it is not the base, and it has a path. Path.GetFileName keeps only the last
            // path segment as the new name.
            if ((DataContext as CanvasViewModel).EditedImage.CurrentLayer.Name != "Layer 1"
                & layerCreated) {
                if (layerCreated && (DataContext as CanvasViewModel).EditedImage.CurrentLayer.FullName != string.Empty) {
                    string newName = System.IO.Path.GetFileName((DataContext as CanvasViewModel).EditedImage.CurrentLayer.FullName);
                    (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Name = newName;
                    (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Visible = true;
                }
            }
            return layers;
        }
        /// <summary>
        /// Zooms the image box while it exists; otherwise it marks the DataContext canvas as
        /// changed and passes it a mouse-down at the origin with no event arguments.
        /// </summary>
        private void VScrollMemory_Scroll(object sender, ScrollEventArgs e) {
            if (this.expandedMap != null) {
                this.expandedMap.ZoomIn();
            } else if (this.DataContext is CanvasViewModel) {
                currentCanvas = this.DataContext as CanvasViewModel;
                currentCanvas.IsChanged = true;
                if (currentCanvas != null) {
                    currentCanvas.OnMouseDown(this, null, new Point());
                }
            }
        }
        /// <summary>
        /// Hides this control and stops it following the shared zoom scroller; the holder and
        /// histogram windows are not closed here.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e) {
            this.Visibility = Visibility.Hidden;
            AppViewModel.VScrollMemory.Scroll -= VScrollMemory_Scroll;
        }
        private void UserControl_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e) {
        }

        /// <summary>
        /// Crops the selected region of the displayed image and shows the result.
        /// </summary>
        private void CreateCroppedRectangle(object sender, RoutedEventArgs e) {
            // The crop end is the selection rectangle's size, and a start at or beyond the end on
            // an axis falls back to 0: a start of (50,40) with a 30x20 rectangle becomes the rect
            // (0,0,30,20).
            if (image1.Source != null) {
                mouseLocationEnd.X = selectionRectangle.Width;
                mouseLocationEnd.Y = selectionRectangle.Height;
                if (mouseLocationStart.X >= mouseLocationEnd.X) {
                    mouseLocationStart.X = 0;
                }
                if (mouseLocationStart.Y >= mouseLocationEnd.Y) {
                    mouseLocationStart.Y = 0;
                }
                Rect rect = new Rect(mouseLocationStart, mouseLocationEnd);
                Int32Rect cropArea = new Int32Rect();
                // Converts from control units to source pixels by the ratio of source size to
                // control size: with a source 1000 wide shown in a control 250 wide, X 10 becomes
                // 40.
                cropArea.X = (int)(rect.X * image1.Source.Width / image1.Width);
                cropArea.Y = (int)(rect.Y * image1.Source.Height / image1.Height);
                cropArea.Width = (int)(rect.Width * image1.Source.Width / image1.Width);
                cropArea.Height = (int)(rect.Height * image1.Source.Height / image1.Height);
                // A crop smaller than one pixel shows the whole source instead, provided it is
                // larger than one pixel on each side.
                if (cropArea.Width < 1 || cropArea.Height < 1) {
                    if (image1.Source.Width > 1 && image1.Source.Height > 1) {
                        image2.Source = image1.Source;
                    }
                    return;
                }
                System.Windows.Media.Imaging.BitmapSource croppedBitmap = new System.Windows.Media.Imaging.CroppedBitmap(image1.Source as System.Windows.Media.Imaging.BitmapSource, cropArea);
                image2.Source = croppedBitmap;
                if (DataContext != null && DataContext is CanvasViewModel) {
                    CanvasViewModel contextModel = DataContext as CanvasViewModel;
                    string currentLayerName = contextModel.EditedImage.CurrentLayer.Name;
                    ImageLayer currentLayer = contextModel.EditedImage.CurrentLayer;
                    System.Collections.ObjectModel.ObservableCollection<ImageLayer> layers = contextModel.EditedImage.Layers;
                    bool foundMultipleImageSelected = false;
                    // Runs only when the current layer is not "Layer 2" and there are several
                    // layers. Every layer is made visible, and each "Layer 2" layer receives the
                    // cropped bitmap. A region histogram layer that is not last sets the
                    // wrong-content flag and runs the switch-mode command. A whole-image histogram
                    // layer right after another one is renamed "Layer 1" if it is last, otherwise
                    // "Layer N" where N is the layer count. For [Layer 1, histogram, histogram,
                    // X], the third becomes "Layer 4".
                    if (currentLayerName != "Layer 2" && layers.Count > 1) {
                        int index = 0;
                        foreach (ImageLayer layer in layers) {
                            index++;
                            if (layer.Name == "Layer 2") {
                                layer.Image = croppedBitmap;
                            }
                            layer.Visible = true;
                            if (layer.Name == "Selected region histogram") {
                                if (index < layers.Count) {
                                    wrongOperationDetectedNeedsReset = true;
                                }
                                AppCommands.SwitchModeCommand?.Execute(this, scroller);
                            } else {
                                if (layer.Name == "Image selected histogram" && foundMultipleImageSelected) {
                                    if (index == layers.Count) {
                                        layer.Name = "Layer 1";
                                    } else {
                                        layer.Name = $"Layer {layers.Count}";
                                    }
                                }
                                foundMultipleImageSelected = layer.Name == "Image selected histogram";
                            }
                        }
                    }
                    // The earlier current layer is restored and shown before pruning. After the
                    // loop every layer is visible, so nothing is removed; if the loop was skipped,
                    // hidden layers go. DeleteAllNonVisibleLayers then makes the last layer
                    // current.
                    contextModel.EditedImage.CurrentLayer = currentLayer;
                    contextModel.EditedImage.CurrentLayer.Visible = true;
                    DeleteAllNonVisibleLayers(contextModel.EditedImage);
                }
                // Cleared so the next drag starts from a fresh anchor.
                anchorPoint = new Point();
                endPoint = new Point();
            }
        }

        /// <summary>
        /// Sets the anchor only when no drag is in progress. A null argument means the call was
        /// forwarded from the image box, so the anchor comes from the image box press position
        /// instead of BackPanel coordinates.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (!isDragging) {
                {
                    if (e != null) {
                        
                        anchorPoint.X = e.GetPosition(BackPanel).X;
                        anchorPoint.Y = e.GetPosition(BackPanel).Y;
                    } else {
                        anchorPoint.X = mouseLocationStart.X;
                        anchorPoint.Y = mouseLocationStart.Y;
                    }
                    isDragging = true;
                }

            }
        }
        /// <summary>
        /// Draws the box between the anchor and the pointer whatever the drag direction: an anchor
        /// of (100,80) with the pointer at (60,120) gives left 60, top 80 and a 40x40 size.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e) {
            if (isDragging) {
                double mouseX = e.GetPosition(BackPanel).X;
                double mouseY = e.GetPosition(BackPanel).Y;
                selectionRectangle.SetValue(Canvas.LeftProperty, Math.Min(mouseX, anchorPoint.X));
                selectionRectangle.SetValue(Canvas.TopProperty, Math.Min(mouseY, anchorPoint.Y));
                selectionRectangle.Width = Math.Abs(mouseX - anchorPoint.X);
                selectionRectangle.Height = Math.Abs(mouseY - anchorPoint.Y);
                if (selectionRectangle.Visibility != Visibility.Visible) {
                    selectionRectangle.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Ignores its event argument, which lets the image box path pass null. Go is enabled only
        /// when the rectangle has a width.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (isDragging) {
                isDragging = false;
                if (selectionRectangle.Width > 0) {
                    Go.Visibility = Visibility.Visible;
                    Go.IsEnabled = true;
                }
                if (selectionRectangle.Visibility != Visibility.Visible) {
                    selectionRectangle.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Only the left button counts. Resetting the start to the origin before forwarding makes
        /// GetMouseLocation return the release point. The crop path runs before the drag ends.
        /// </summary>
        private void ExpandedMap_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                mouseLocationStart = new Point();
                mouseLocationEnd.X = e.Location.X;
                mouseLocationEnd.Y = e.Location.Y;
                editedImage_MouseUp(sender, null);
                Image_MouseLeftButtonUp(sender, null);
            }
        }
        /// <summary>
        /// Stores the press point and clears the end, so the anchor set by the forwarded handlers
        /// is the press position in image box coordinates.
        /// </summary>
        private void ExpandedMap_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                mouseLocationStart.X = e.Location.X;
                mouseLocationStart.Y = e.Location.Y;
                mouseLocationEnd = new Point();
                editedImage_MouseDown(sender, null);
                Image_MouseLeftButtonDown(sender, null);
            }
        }
        /// <summary>
        /// Forwards to the rectangle drag handler.
        /// </summary>
        private void editedImage_MouseMove(object sender, MouseEventArgs e) {
            Image_MouseMove(sender, e);
        }
        /// <summary>
        /// Acts only when the sender is the image box, which means the call came through
        /// ExpandedMap_MouseUp. The box's selected image is cloned into image1, and the selection
        /// rectangle takes that image's size, which CreateCroppedRectangle reads as the crop end.
        /// No selected image, or a zero distance on either axis, stops here.
        /// </summary>
        private void editedImage_MouseUp(object sender, MouseButtonEventArgs e) {
            if (sender is Cyotek.Windows.Forms.ImageBox) {
                Cyotek.Windows.Forms.ImageBox senderBox = sender as Cyotek.Windows.Forms.ImageBox;
                // Null when nothing is selected, as after a click without a drag.
                Image selected = senderBox.GetSelectedImage();
                if (selected == null) {
                    return;
                }
                Bitmap image = (Bitmap)selected.Clone();
                selected.Dispose();
                this.image1.Source = CodeImageViewer.View.HistogramCtrl.HistogramCtrl.CreateBitmapSourceFromGdiBitmap(image);
                this.selectionRectangle.Width = image.Width;
                this.selectionRectangle.Height = image.Height;
                image.Dispose();

                endPoint = GetMouseLocation(senderBox);
                if ((endPoint.X - anchorPoint.X) == 0 || (endPoint.Y - anchorPoint.Y) == 0) {
                    return;
                }
                // The square root of the squared difference is the absolute distance: an anchor of
                // (20,20) and an end of (30,26) give 10 and 6, both above 4, so the crop runs.
                int xSqrt = (int)Math.Sqrt((endPoint.X - anchorPoint.X) * (endPoint.X - anchorPoint.X));
                int ySqrt = (int)Math.Sqrt((endPoint.Y - anchorPoint.Y) * (endPoint.Y - anchorPoint.Y));
                if (xSqrt > ICONSIZEDONTRESIZE && ySqrt > ICONSIZEDONTRESIZE) {
                    CreateCroppedRectangle(sender, null);
                }
                GetMouseLocation(senderBox); ;
            }
            base.OnMouseUp(e);
        }
        /// <summary>
        /// For image box presses, the anchor becomes the position GetMouseLocation reports, which
        /// is the press point stored by ExpandedMap_MouseDown.
        /// </summary>
        private void editedImage_MouseDown(object sender, MouseButtonEventArgs e) {
            if (sender is Cyotek.Windows.Forms.ImageBox) {
                Cyotek.Windows.Forms.ImageBox senderBox = sender as Cyotek.Windows.Forms.ImageBox;
                anchorPoint = this.GetMouseLocation(senderBox);
            }
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Ignores its argument and returns the press point unless that point is the origin, in
        /// which case it returns the release point. ExpandedMap_MouseUp resets the press point to
        /// the origin for exactly this reason.
        /// </summary>
        private Point GetMouseLocation(Cyotek.Windows.Forms.ImageBox senderBox) {
            if (mouseLocationStart == new Point()) {
                return mouseLocationEnd;
            }
            return mouseLocationStart;
        }

        /// <summary>
        /// Read in SetupImageInWindow to decide whether the new whole-image histogram calls
        /// CheckForInternalParentDisconnect.
        /// </summary>
        public static bool SelectedWrongContent {
            get {
                return wrongOperationDetectedNeedsReset;
            }
        }
        #endregion
    }
}
