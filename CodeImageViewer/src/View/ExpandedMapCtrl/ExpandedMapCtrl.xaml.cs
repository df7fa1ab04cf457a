/*
 * Opens a fresh copy of the canvas's image in a separate zoomable ImageBox window with a histogram
 * window beside it, then hides, renames and reorders the image's layers as the user zooms, drags
 * and closes windows. The main constructor first deletes queued temporary copies
 * (DeleteTempFilesCollectedForImage), then builds the holder window (CreateWindowWithEditedImage,
 * CreateNewImageBox), then wires the ImageBox events (SetupImageInWindow). WinForms mouse-down and
 * mouse-up store points in mouseLocationStart and mouseLocationEnd, which GetMouseLocation reads
 * to decide whether a drag is big enough to crop. The names "Layer 1", "Image selected histogram"
 * and "Selected region histogram" mark the base layer, the whole-image histogram layer and region
 * layers, and most methods change visibility by these names. holderWnd, histogramWnd,
 * imageFileOpened and timesIntegratedBack are shared by all these steps.
 */
using CodeImageViewer.Model;
using CodeImageViewer.ViewModel;
using Cyotek.Windows.Forms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DrawingImage = System.Drawing.Image;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Padding = System.Windows.Forms.Padding;
using Point = System.Windows.Point;
using CodeImageViewer.View.HistogramCtrl;

namespace CodeImageViewer.View.ExpandedMapCtrl
{
    /// <summary>
    /// Interaction logic for ExpandedMapCtrl.xaml
    /// </summary>
    public partial class ExpandedMapCtrl : UserControl
    {
        /// <summary>
        /// Only loads the XAML. No handlers are attached and no window is opened, so holderWnd
        /// stays null with this constructor.
        /// </summary>
        public ExpandedMapCtrl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Full name of the image shown last. SetupImageInWindow compares it with the current image
        /// to decide whether the new histogram must call CheckForInternalParentDisconnect, and
        /// CreateNewLayerWhenNull copies it into the image's FullName.
        /// </summary>
        internal string imageFileOpened = string.Empty;
        private RoutedUICommand onKeyDownHandler = new RoutedUICommand();
        /// <summary>
        /// Starts as a view model with no image; CreateWindowWithEditedImage and
        /// VScrollMemory_Scroll replace it. CreateNewImageBox reads its current layer's size.
        /// </summary>
        private CanvasViewModel currentCanvas = new CanvasViewModel(null);
        /// <summary>
        /// Refreshed from ImageHelper.GrayPixels() each time the window is set up and each time a
        /// handled selection change occurs.
        /// </summary>
        private byte[] currentImageData = new byte[] { };
        /// <summary>
        /// Exclusive minimum, in pixels, that a drag must exceed in both width and height before
        /// CreateCroppedRectangle runs. A 5x5 drag crops; a 4x10 drag does not.
        /// </summary>
        private const int ICONSIZEDONTRESIZE = 4;
        /// <summary>
        /// Assigned from the shared ImageHelper.GetImagesQueue() in
        /// DeleteTempFilesCollectedForImage, which both deletes files named in it and removes those
        /// names again.
        /// </summary>
        private ConcurrentQueue<string> tempFiles;

        /// <summary>
        /// DataContext must be set before SetupNewImage runs, because SetupImageInWindow and
        /// CreateNewImageBox read it as a CanvasViewModel.
        /// </summary>
        public ExpandedMapCtrl(CanvasViewModel viewModel, Rect locationMiniMap)
        {
            DataContext = viewModel;
            // Only the image's FullName is used here; SetupNewImage opens its own copy from disk
            // rather than showing this instance.
            EditedImage image = viewModel.EditedImage;
            InitializeComponent();
            AttachHandlers();
            SetupNewImage(image.FullName, locationMiniMap);
        }

        static ExpandedMapCtrl()
        {
        }

        /// <summary>
        /// Pads ImageHelper.CurrentImageRECT by 200 in width and 100 in height. For example, a RECT
        /// with Left 10, Top 20, Right 410, Bottom 320 gives a 600x400 rect at (10, 20).
        /// </summary>
        private static void CreateDisplayingRect(out ApiHelper.RECT displayOption, out Rect displayRect)
        {
            displayOption = ImageHelper.CurrentImageRECT;

            int newHeight = displayOption.Bottom - displayOption.Top + 100;
            int newWidth = displayOption.Right - displayOption.Left + 200;
            displayRect = new Rect(displayOption.Left, displayOption.Top, newWidth, newHeight);

            // When the image rectangle has zero height or width, the image tab's client area is
            // used instead, padded by 200 both ways.
            if (displayOption.Bottom == displayOption.Top || displayOption.Right == displayOption.Left)
            {
                displayRect = new Rect();
                ApiHelper.RECT client = ImageHelper.ImageTabClientArea;
                displayRect.Location = new Point(client.Left, client.Top);
                displayRect.Width = client.Right - client.Left + 200;
                displayRect.Height = client.Bottom - client.Top + 200;
            }
        }

        /// <summary>
        /// A scroll on the shared AppViewModel.VScrollMemory marks the canvas as changed and
        /// replays a mouse-down on it (see VScrollMemory_Scroll), until closeButton_Click removes
        /// the handler.
        /// </summary>
        private void AttachHandlers()
        {
            CodeImageViewer.ViewModel.AppViewModel.VScrollMemory.Scroll += VScrollMemory_Scroll;
        }

        /// <summary>
        /// Returns silently when the file is missing. In that case no window or histogram is
        /// created and holderWnd keeps its previous value.
        /// </summary>
        private void SetupNewImage(string fileName, Rect location)
        {
            if (!File.Exists(fileName))
            {
                return;
            }

            FileInfo file = new FileInfo(fileName);

            // The copy's FullName and the original path are the two names that
            // DeleteTempFilesCollectedForImage keeps.
            EditedImage image = ImageHelper.OpenCopy(file, false);

            CanvasViewModel canvas = new CanvasViewModel(image);

            ConcurrentQueue<string> files = ImageHelper.GetImagesQueue();
            var imageSourceName = image.CurrentLayer.Name;

            // The cleanup runs before the window is created, so only the original and the freshly
            // opened copy survive in the temp queue.
            DeleteTempFilesCollectedForImage(fileName, image);

            // Must come before SetupImageInWindow, which dereferences holderWnd and reads the size
            // of its ImageBox image.
            CreateWindowWithEditedImage(file, image, canvas);

            SetupImageInWindow();
        }

        /// <summary>
        /// Deletes every file named in the shared queue except the original and the current copy.
        /// It then takes each deleted name back out of the queue by rotating it. Names whose files
        /// were already gone are collected as well, so they also leave the queue. An exception
        /// stops the deletion loop but is swallowed, and the names collected before it are still
        /// removed.
        /// </summary>
        private void DeleteTempFilesCollectedForImage(string fileName, EditedImage image)
        {
            List<string> temporaryStore = new List<string>();
            try
            {
                tempFiles = ImageHelper.GetImagesQueue();
                foreach (string temp in tempFiles)
                {
                    if (image.FullName.Equals(temp) || temp.Equals(fileName))
                    {
                        continue;
                    }
                    if (File.Exists(temp))
                    {
                        File.Delete(temp);
                    }
                    temporaryStore.Add(temp);
                }
            }
            catch (Exception) { }

            // Removes the collected names from the queue in order. When the front of the queue
            // matches the current name it is dropped. Otherwise it goes back to the tail and the
            // index steps back, so the same name is tried again. For example, with queue [orig, a]
            // and collected [a], orig is rotated to the tail and then a is dropped.
            for (int i = 0; i < temporaryStore.Count; i++)
            {
                string comparisonTempName = temporaryStore[i];
                string frontOfQueue;
                tempFiles.TryDequeue(out frontOfQueue);
                if (frontOfQueue.Equals(comparisonTempName))
                {
                    temporaryStore[i] = "";
                }
                else
                {
                    tempFiles.Enqueue(frontOfQueue);
                    // Undoes the loop increment, so the same collected name is compared against
                    // the next front.
                    i -= 1;
                }
            }
        }

        /// <summary>
        /// The zoom window. HolderWnd_Closing sets it to null and CreateNewImageBox replaces it
        /// with a new one.
        /// </summary>
        private ImageBoxHolderWindow holderWnd;
        /// <summary>
        /// Replaced every time a histogram is shown. The previous one is closed first while it is
        /// still shown.
        /// </summary>
        HistogramCtrl.HistogramCtrl histogramWnd;
        SelectRegionCtrl selRegionWnd;
        /// <summary>
        /// Requires holderWnd to be non-null and its ImageBox to hold an image, since temp.Width is
        /// read. Dragging in Zoom mode zooms into the dragged rectangle, and a click also zooms.
        /// The whole image is selected before AdjustBoxLayoutSelection so the layout is computed
        /// for the full picture.
        /// </summary>
        private void SetupImageInWindow()
        {
            holderWnd.Closing += HolderWnd_Closing;

            ImageBox image = holderWnd.GetImageBox();
            image.SelectionMode = ImageBoxSelectionMode.Zoom;
            image.AllowClickZoom = true;
            DrawingImage temp = image.Image;
            currentImageData = ImageHelper.GrayPixels();

            image.SelectionRegion = new RectangleF(0, 0, temp.Width, temp.Height);
            System.Drawing.Size sizeCheck = image.AutoScrollMinSize;
            image.AdjustBoxLayoutSelection();
            // If either AutoScrollMinSize dimension is unchanged by the adjustment, the window is
            // allowed to size itself to its content.
            if (sizeCheck.Width == image.AutoScrollMinSize.Width || sizeCheck.Height == image.AutoScrollMinSize.Height)
            {
                holderWnd.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            }
            System.Windows.Size checkDesireSize = holderWnd.DesiredSize;

            // The whole-image histogram is sized to the holder window's DesiredSize.
            if (DataContext != null && DataContext is CanvasViewModel)
            {
                // This may be ok to stay here, but consider where we can actually create this...
                CheckForWndOpenToClose(histogramWnd);
                histogramWnd = new HistogramCtrl.HistogramCtrl(DataContext as CanvasViewModel, checkDesireSize, ImageHelper.GrayPixels());
                histogramWnd.Closing += HistogramWnd_Closing;
                string name = (DataContext as CanvasViewModel).EditedImage.FullName;

                // Disconnects when the same file is opened again, or when the static
                // SelectedWrongContent flag is set. The shown code only ever sets that flag to
                // false.
                if( (name == imageFileOpened && !string.IsNullOrEmpty(name)) || SelectedWrongContent)
                {
                    histogramWnd.CheckForInternalParentDisconnect();
                }

                // After Show, the current layer is renamed "Image selected histogram".
                // CycleAllLayersToFindBase, RenameMultipleLayerFound and CreateCroppedRectangle
                // later look for this name.
                histogramWnd.Show();
                (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Name = "Image selected histogram";
            }

            // Recorded after the histogram is built, so a later open of the same file takes the
            // disconnect branch above.
            imageFileOpened = (DataContext as CanvasViewModel).EditedImage.FullName;
            histogramWnd.Title = "Entire Image Selected Histogram";

            // Subscribed before the selection is cleared, so clearing it raises
            // SelectionRegionChanged. The handler only acts when holderWnd is active and enabled.
            image.SelectionRegionChanged += this.ExpandedMap_SelectionRegionChanged;
            // Clears the default selection box that shows up on opening the expanded map
            image.SelectionRegion = new RectangleF(0, 0, 0, 0);
            // The WinForms mouse events of the ImageBox drive the WPF-style drag handlers; each
            // passes null event args on.
            image.MouseDown += this.ExpandedMap_MouseDown;
            image.MouseUp += this.ExpandedMap_MouseUp;
        }

        /// <summary>
        /// Records the image name and lets the close go ahead. It then disconnects the histogram
        /// and collapses this control, without closing the holder window.
        /// </summary>
        private void HistogramWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string name = (DataContext as CanvasViewModel).EditedImage.FullName;
            if (name != string.Empty)
            {
                imageFileOpened = name;
            }
            e.Cancel = false;
            histogramWnd.CheckForInternalParentDisconnect();
            closeButton_Click(this, null);
        }

        /// <summary>
        /// Static, so it is shared by every instance and exposed through SelectedWrongContent. The
        /// selection-change handler resets it to false.
        /// </summary>
        private static bool wrongOperationDetectedNeedsReset = false;
        private void ResetRect()
        {
            isDragging = false;
        }
        /// <summary>
        /// Reset to 0 on every selection change, then incremented once in
        /// HandleExpandedMapSelectedRegionChange and once in
        /// ExpandedMap_SelectionRegionExpandedMapDone. On that path the done handler sees 1 and
        /// leaves 2, so its title reset needs more than 1 on entry.
        /// </summary>
        int timesIntegratedBack = 0;
        
        private void ExpandedMap_SelectionRegionChanged(object sender, EventArgs e)
        {
            timesIntegratedBack = 0;
            wrongOperationDetectedNeedsReset = false;
            if (this.holderWnd != null && holderWnd.IsActive && holderWnd.IsEnabled) // don't mess things up, this gets activated when opened, and when explicitly set somewhere!!!
            {
                HandleExpandedMapSelectedRegionChange();
            }
        }

        /// <summary>
        /// Refreshes currentImageData and counts the change, then calls the done handler with this
        /// as the sender. The title branch there only considers calls whose sender is this.
        /// </summary>
        private void HandleExpandedMapSelectedRegionChange()
        {
            currentImageData = ImageHelper.GrayPixels();
            System.Windows.Size size = holderWnd.DesiredSize;
            if (DataContext != null && DataContext is CanvasViewModel)
            {
                System.Windows.Size newSize = size;
            }
            ResetPaddedRegion(holderWnd.GetImageBox());
            timesIntegratedBack++;
            int dis = timesIntegratedBack;
            ExpandedMap_SelectionRegionExpandedMapDone(this, null);
        }

        /// <summary>
        /// The previous selection region. ResetLayerPaddedRegion compares the new region with it to
        /// tell a zoom out from a repeat of the same zoom, and overwrites it every time.
        /// </summary>
        RectangleF expandedRegion = new RectangleF();
        /// <summary>
        /// Resets the histogram title only for self-sent calls once the counter exceeds 1. It then
        /// publishes the main window's DataContext to ViewModelLocator.PropertiesViewModel when
        /// that context is an ImagePropertiesViewModel.
        /// </summary>
        private void ExpandedMap_SelectionRegionExpandedMapDone(object sender, EventArgs e)
        {
            if (timesIntegratedBack > 1 && sender == this)
            {
                if (histogramWnd != null)
                {
                    histogramWnd.Title = "Entire Image Selected Histogram";
                }
                timesIntegratedBack = 0;
            }
            timesIntegratedBack += 1;
            
            if (DataContext != null && DataContext is CanvasViewModel)
            {
                var holderDataContext = this.DataContext;
                object mainWindowContext = Application.Current.MainWindow.DataContext;
                if (mainWindowContext is ImagePropertiesViewModel)
                {
                    ViewModelLocator.PropertiesViewModel = (mainWindowContext as ImagePropertiesViewModel);
                    CanvasViewModel canvas = ViewModelLocator.CanvasViewModel;
                }
            }
        }

        /// <summary>
        /// Passes through to ResetLayerPaddedRegion only when all four padding sides are 0. The
        /// not-zoomed path there sets the padding to 1, which closes this gate afterwards.
        /// </summary>
        private void ResetPaddedRegion(ImageBox expandedMap)
        {
            System.Windows.Forms.Padding padding = expandedMap.Padding;
            DrawingImage image = expandedMap.Image;
            if (padding.Bottom.Equals(0))
            {
                if (padding.Top.Equals(0))
                {
                    if (padding.Right.Equals(0))
                    {
                        if (padding.Left.Equals(0))
                        {
                            ResetLayerPaddedRegion(expandedMap);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses a 1-pixel tolerance. Take an old region from (10, 10) to (60, 60) and a new one
        /// from (10, 10) to (70, 70). The right and bottom edges grew by more than 1 and left and
        /// top did not shrink by more than 1, so notZoomed is true. An identical region counts as
        /// zoomed. Any other region changes nothing but still becomes the new comparison baseline.
        /// </summary>
        private void ResetLayerPaddedRegion(ImageBox expandedMap)
        {
            int bottom, top, right, left;
            bottom = top = right = left = 1;
            
            RectangleF newRegion = expandedMap.SelectionRegion;
            bool notZoomed = (newRegion.Left > expandedRegion.Left - left) &&
                             (newRegion.Right > expandedRegion.Right + right) &&
                             (newRegion.Top > expandedRegion.Top - top) &&
                             (newRegion.Bottom > expandedRegion.Bottom + bottom);
            bool zoomed = (newRegion.Left == (expandedRegion.Left) &&
                           newRegion.Right == (expandedRegion.Right) &&
                           newRegion.Top == (expandedRegion.Top) &&
                           newRegion.Bottom == (expandedRegion.Bottom));
            // Keeps only visible layers and sets a 1-pixel padding, so ResetPaddedRegion stops
            // calling this until the padding is zero again.
            if (notZoomed)
            {
                SetBaseLayerVisibleOnly();
                expandedMap.Padding = new System.Windows.Forms.Padding(1, 1, 1, 1);
            }
            else if (zoomed)
            {
                SetAllValidLayersVisible();
            }
            expandedRegion = newRegion;
        }

        /// <summary>
        /// Set to the current layer's image when the window is created, and cleared when only the
        /// base layer is kept.
        /// </summary>
        private System.Windows.Media.ImageSource imageSelected = null;
        /// <summary>
        /// Dereferences holderWnd before the null check in the condition, so holderWnd must exist.
        /// CheckForCurrentLayer reopens the histogram and picks the layer. The method stops there
        /// if no layer is found, and otherwise deletes every hidden layer of the chosen image.
        /// </summary>
        private void SetBaseLayerVisibleOnly()
        {
            System.Drawing.Image selectedImage = holderWnd.ImageSelected;
            if (selectedImage == null)
            {
                return;
            }
            imageSelected = null;
            if (DataContext != null && DataContext is CanvasViewModel && holderWnd != null)
            {
                EditedImage newImage;
                // a flag for user control (cannot end up in both wnds)
                ImageLayer currentLayer = CheckForCurrentLayer(selectedImage, out newImage);

                if (currentLayer == null)
                {
                    return;
                }

                DeleteAllNonVisibleLayers(newImage);
            }
        }

        /// <summary>
        /// Makes every layer visible, except that among layers named "Selected region histogram"
        /// only the first stays visible. Closing holderWnd at the end raises HolderWnd_Closing,
        /// which sets visibility again on the DataContext's EditedImage.
        /// </summary>
        private void SetAllValidLayersVisible()
        {
            System.Drawing.Image selectedImage = holderWnd.ImageSelected;
            if (selectedImage == null)
            {
                return;
            }

            if (DataContext != null && DataContext is CanvasViewModel && holderWnd != null)
            {
                EditedImage newImage;
                // a flag for user control (cannot end up in both wnds)
                ImageLayer currentLayer = CheckForCurrentLayer(selectedImage, out newImage);


                if (currentLayer == null)
                {
                    return;
                }

                bool foundImageSelectedHist = false;
                foreach (ImageLayer layer in newImage.Layers)
                {
                    if (layer.Name == "Selected region histogram")
                    {
                        if (foundImageSelectedHist)
                        {
                            layer.Visible = false;
                        }
                        else
                        {
                            layer.Visible = true;
                            foundImageSelectedHist = true;
                        }

                        continue;
                    }

                    layer.Visible = true;
                    // Runs on every non-region layer, so a current layer with the region name ends
                    // hidden unless it is the first such layer and no other-named layer comes
                    // after it.
                    if (currentLayer.Name == "Selected region histogram")
                    {
                        currentLayer.Visible = false;
                    }
                }
                holderWnd.Close();
                return;
            }
        }

        /// <summary>
        /// Reopens the histogram, sized to the selected image's pixel size and titled for region
        /// zooming. It then takes the CurrentCanvas image's current layer, creates one when it is
        /// null, and renames it with SetSelectedRegionName. The chosen image comes back through
        /// newImage, and the layer through the return value.
        /// </summary>
        private ImageLayer CheckForCurrentLayer(DrawingImage selectedImage, out EditedImage newImage)
        {
            // Only the DesiredSize structure is reused; both its dimensions are overwritten with
            // the selected image's pixel size.
            System.Windows.Size originalHolderSize = holderWnd.DesiredSize;
            originalHolderSize.Height = selectedImage.Height;
            originalHolderSize.Width = selectedImage.Width;

            CheckForWndOpenToClose(histogramWnd);
            histogramWnd = new HistogramCtrl.HistogramCtrl(DataContext as CanvasViewModel, originalHolderSize, ImageHelper.GrayPixels());
            histogramWnd.Closing += HistogramWnd_Closing;
            histogramWnd.Title = "Select a Region To Zoom; ";
            histogramWnd.Show();


            newImage = (DataContext as CanvasViewModel).CurrentCanvas.EditedImage;

            ImageLayer currentLayer = (DataContext as CanvasViewModel).CurrentCanvas.EditedImage.CurrentLayer;
            bool noLayerExisted = CreateNewLayerWhenNull(ref newImage, ref currentLayer);
            SetSelectedRegionName(currentLayer);

            // When a layer had to be created, CreateNewLayerWhenNull has already made the last
            // layer current, so this assignment is skipped.
            if (currentLayer != null && !noLayerExisted)
            {
                newImage.CurrentLayer = currentLayer;
            }
            return currentLayer;
        }

        /// <summary>
        /// Used only when the current layer is null. It switches to the CurrentCanvas image and
        /// overwrites its FullName with imageFileOpened. If that image has no layers, it falls back
        /// to the DataContext's EditedImage and hides visible layers other than the base and the
        /// whole-image histogram. The last layer becomes current and the first is returned, so with
        /// 3 layers CurrentLayer is Layers[2] and currentLayer is Layers[0]. The chosen image must
        /// have at least one layer.
        /// </summary>
        private bool CreateNewLayerWhenNull(ref EditedImage newImage, ref ImageLayer currentLayer)
        {
            bool noLayerExisted = (currentLayer == null);
            if (noLayerExisted)
            {
                var temp = newImage.Image;
                newImage = (DataContext as CanvasViewModel).CurrentCanvas.EditedImage;
                newImage.FullName = this.imageFileOpened;


                int totalLayersPrevious = newImage.Layers.Count;
                if (totalLayersPrevious == 0)
                {
                    newImage = (DataContext as CanvasViewModel).EditedImage;
                    totalLayersPrevious = newImage.Layers.Count;
                    foreach (ImageLayer layer in newImage.Layers)
                    {
                        if (layer.Visible && layer.Name != "Layer 1" && layer.Name != "Image selected histogram")
                        {
                            layer.Visible = false;
                        }
                    }
                }
                newImage.CurrentLayer = newImage.Layers[totalLayersPrevious - 1];
                currentLayer = newImage.Layers[0];
            }
            return noLayerExisted;
        }

        /// <summary>
        /// Closes the window while it is shown, whether or not it has focus. HistogramWnd_Closing
        /// is detached first, so replacing a histogram does not collapse this control. Setting the
        /// parameter to null does not change the caller's field.
        /// </summary>
        private void CheckForWndOpenToClose(Window wndToCheck)
        {
            if (wndToCheck != null && wndToCheck.IsVisible)
            {
                wndToCheck.Closing -= HistogramWnd_Closing;
                wndToCheck.Close();
                wndToCheck = null;
            }
        }

        /// <summary>
        /// Always makes the layer visible. Any name other than the base or the whole-image
        /// histogram becomes "Selected region histogram"; for example, "Layer 3" is renamed and
        /// "Layer 1" is not.
        /// </summary>
        private static void SetSelectedRegionName(ImageLayer currentLayer)
        {
            currentLayer.Visible = true;
            if (currentLayer.Name != "Layer 1" && currentLayer.Name != "Image selected histogram")
            {
                currentLayer.Name = "Selected region histogram";
            }
        }

        /// <summary>
        /// Removes each hidden layer by making it current and calling RemoveLayer. The index then
        /// steps back so the slot is checked again. For [visible, hidden, hidden, visible], index 1
        /// is removed twice and then the last visible layer is reached. At least one layer must
        /// remain, because the last one becomes current afterwards and takes the image's FullName
        /// when its own is empty.
        /// </summary>
        private void DeleteAllNonVisibleLayers(EditedImage selectedImage)
        {
            if (selectedImage == null)
            {
                throw new InvalidOperationException();
            }
            for (int index = 0; index < selectedImage.Layers.Count; index++)
            {
                ImageLayer layer = selectedImage.Layers[index];
                if (!layer.Visible)
                {
                    selectedImage.CurrentLayer = selectedImage.Layers[index];
                    selectedImage.RemoveLayer();
                    index--;
                }
            }

            selectedImage.CurrentLayer = selectedImage.Layers[selectedImage.Layers.Count - 1];
            if (selectedImage.CurrentLayer.FullName == string.Empty)
            {
                selectedImage.CurrentLayer.FullName = selectedImage.FullName;
            }
        }

        /// <summary>
        /// Unsubscribes only while the window is still active and enabled, then clears holderWnd in
        /// every case. It hides the current layer when it is not the base and other layers exist.
        /// After that only layers named "Layer 1" stay visible. If no base exists and the current
        /// layer is not the base, SetCurrentBaseLayer makes the last layer current and visible.
        /// </summary>
        private void HolderWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.holderWnd != null && this.holderWnd.IsActive && this.holderWnd.IsEnabled)
            {
                this.holderWnd.Closing -= this.HolderWnd_Closing;
            }

            holderWnd = null;
            if (DataContext != null && DataContext is CanvasViewModel)
            {
                bool foundLayerAtBase = false;
                ImageLayer desiredLayer = (DataContext as CanvasViewModel).EditedImage.CurrentLayer;
                if (desiredLayer != null && desiredLayer.Name != "Layer 1" && (DataContext as CanvasViewModel).EditedImage.Layers.Count > 1)
                {
                    (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Visible = false;
                }

                // Attempting to reset this to the main wnd!!!
                foreach (ImageLayer layer in (DataContext as CanvasViewModel).EditedImage.Layers)
                {
                    if (layer.Name != "Layer 1")
                    {
                        layer.Visible = false;
                    }
                    else
                    {
                        layer.Visible = true;
                        foundLayerAtBase = true;
                    }
                }

                if (desiredLayer?.Name != "Layer 1" && (!foundLayerAtBase))
                {
                    SetCurrentBaseLayer();
                }
            }
        }

        /// <summary>
        /// Adds a layer when there is no current one. The last layer then becomes current and
        /// visible, whether it was just added or already existed.
        /// </summary>
        private void SetCurrentBaseLayer()
        {
            if (DataContext != null && DataContext is CanvasViewModel)
            {
                EditedImage image = (DataContext as CanvasViewModel).EditedImage;
                if ((image.CurrentLayer == null))
                {
                    image.AddLayer();
                }
                image.CurrentLayer = image.Layers[image.Layers.Count - 1];
                image.CurrentLayer.Visible = true;
            }
        }


        /// <summary>
        /// Stores the canvas as currentCanvas, which CreateNewImageBox reads for sizing. The
        /// returned rect is then used to bring the new window into view and activate it.
        /// </summary>
        private CanvasViewModel CreateWindowWithEditedImage(FileInfo file, EditedImage image, CanvasViewModel canvas)
        {
            CreateDisplayingRect(out var displayOption, out var displayRect);

            currentCanvas = canvas;
            imageSelected = canvas.EditedImage.CurrentLayer.Image;

            if (holderWnd == null)
            {
                holderWnd = new ImageBoxHolderWindow();
            }

            if (holderWnd.IsActive && holderWnd.IsEnabled)
            {
                holderWnd.Close();
            }

            displayRect = CreateNewImageBox(file, displayOption, displayRect);

            // CreateNewImageBox has just assigned a new window here, so this branch always runs.
            if (holderWnd != null)
            {
                holderWnd.BringIntoView(displayRect);
                holderWnd.Activate();
            }

            return canvas;
        }

        /// <summary>
        /// Starts from the padded RECT and averages it with the layer image. A 400x300 RECT gives
        /// 600x500, and with an 800x600 image the rect becomes 700x550 for the window constructor.
        /// After that the window itself is set to the image size plus 400 (1200x1000), and the
        /// returned rect to the image size plus 200 (1000x800).
        /// </summary>
        private Rect CreateNewImageBox(FileInfo file, ApiHelper.RECT displayOption, Rect displayRect)
        {
            displayRect.Height = (displayOption.Bottom - displayOption.Top) + 200;
            displayRect.Width = (displayOption.Right - displayOption.Left) + 200;
            if (currentCanvas.EditedImage.CurrentLayer.Image.Height > 0)
            {
                displayRect.Height = (currentCanvas.EditedImage.CurrentLayer.Image.Height + displayRect.Height) / 2;
            }

            if (currentCanvas.EditedImage.CurrentLayer.Image.Width > 0)
            {
                displayRect.Width = (currentCanvas.EditedImage.CurrentLayer.Image.Width + displayRect.Width) / 2;
            }

            bool foundLayerAtBase = false;
            if (holderWnd != null)
            {
                // Close raises HolderWnd_Closing, which nulls holderWnd and hides the non-base
                // layers. The layer repair below and the new window assignment depend on running
                // after it.
                holderWnd.Close();
                var layers = (DataContext as CanvasViewModel).EditedImage.Layers;
                foundLayerAtBase = CycleAllLayersToFindBase(foundLayerAtBase, layers);

                int totalLayers = layers.Count;
                // With several layers and no "Layer 1", the current layer is moved into slot 0 as
                // the base. The layers are scanned again only if that changed the count.
                if (!foundLayerAtBase && (totalLayers > 1))
                {
                    layers = MakeCurrentLayerBase(layers);
                    if (totalLayers != layers.Count)
                    {
                        foundLayerAtBase = CycleAllLayersToFindBase(foundLayerAtBase, layers);
                    }
                }
            }
            // The window is built from the original file path, not from the temporary copy.
            holderWnd = new ImageBoxHolderWindow(file.FullName, displayRect);
            holderWnd.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            if (currentCanvas.EditedImage.CurrentLayer.Image.Height > 0)
            {
                holderWnd.Height = currentCanvas.EditedImage.CurrentLayer.Image.Height + 400;
                displayRect.Height = currentCanvas.EditedImage.CurrentLayer.Image.Height + 200;
            }

            if (currentCanvas.EditedImage.CurrentLayer.Image.Width > 0)
            {
                holderWnd.Width = currentCanvas.EditedImage.CurrentLayer.Image.Width + 400;
                displayRect.Width = currentCanvas.EditedImage.CurrentLayer.Image.Width + 200;
            }
            holderWnd.Show();
            return displayRect;
        }

        /// <summary>
        /// The first "Layer 1" stays visible as the base. Later "Layer 1" layers are hidden and
        /// renamed "Image selected histogram", or "Layer 2" once such a layer has been seen. All
        /// other layers are hidden, and RenameMultipleLayerFound shows the first whole-image
        /// histogram again. For example, [Layer 1, Layer 1, X] leaves the first visible, turns the
        /// second into a hidden whole-image histogram and hides X. A true seed treats every "Layer
        /// 1" as a duplicate.
        /// </summary>
        private static bool CycleAllLayersToFindBase(bool foundLayerAtBase, ObservableCollection<ImageLayer> layers)
        {
            bool foundMultipleImageSelected = false;

            foreach (ImageLayer layer in layers)
            {
                if (layer.Name == "Layer 1")
                {
                    layer.Visible = true;
                    if (foundLayerAtBase)
                    {
                        if (foundMultipleImageSelected)
                        {
                            layer.Name = "Layer 2";
                        }
                        else
                        {
                            layer.Name = "Image selected histogram";
                        }
                        layer.Visible = false;
                    }
                    else
                    {
                        foundLayerAtBase = true;
                    }
                }
                else
                {
                    layer.Visible = false;
                    foundMultipleImageSelected = RenameMultipleLayerFound(foundMultipleImageSelected, layer);
                }
            }

            return foundLayerAtBase;
        }

        /// <summary>
        /// The first whole-image histogram layer is made visible and the flag is set. Later ones
        /// are renamed "Layer 1"; they keep the hidden state the caller just gave them and are not
        /// scanned again in that pass.
        /// </summary>
        private static bool RenameMultipleLayerFound(bool foundMultipleImageSelected, ImageLayer layer)
        {
            if (layer.Name == "Image selected histogram")
            {
                if (!foundMultipleImageSelected)
                {
                    layer.Visible = true;
                    foundMultipleImageSelected = true;
                }
                else
                {
                    layer.Name = "Layer 1";
                }
            }

            return foundMultipleImageSelected;
        }

        /// <summary>
        /// Moves the current layer into slot 0, so the others shift up one, and names slot 0 "Layer
        /// 1". When there is no current layer, a new layer is added and given the slot-0 image.
        /// If that new layer has a FullName, it is named after the file part, so "folder\photo.png"
        /// becomes "photo.png", and made visible.
        /// </summary>
        private ObservableCollection<ImageLayer> MakeCurrentLayerBase(ObservableCollection<ImageLayer> layers)
        {
            layers[0].Visible = true;
            BitmapSource image = layers[0].Image;
            // Uses the current layer's image when one exists, otherwise the old slot-0 image. The
            // value is only used when a new layer has to be added.
            image = (DataContext as CanvasViewModel).EditedImage.CurrentLayer == null ? image : (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Image;

            if ((DataContext as CanvasViewModel).EditedImage.CurrentLayer != null)
            {
                (DataContext as CanvasViewModel).EditedImage.MoveCurrentLayer(0);
            }
            ImageLayer currentLayer = (DataContext as CanvasViewModel).EditedImage.CurrentLayer;
            bool layerCreated = false;
            if (currentLayer == null)
            {
                layerCreated = true;
                (DataContext as CanvasViewModel).EditedImage.AddLayer();
                (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Image = image;
            }

            layers = (DataContext as CanvasViewModel).EditedImage.Layers;
            layers[0].Name = "Layer 1";
            if ((DataContext as CanvasViewModel).EditedImage.CurrentLayer.Name != "Layer 1" & layerCreated)
            {
                if (layerCreated)
                {
                    if ((DataContext as CanvasViewModel).EditedImage.CurrentLayer.FullName != string.Empty)
                    {
                        string fileName = Path.GetFileName((DataContext as CanvasViewModel).EditedImage.CurrentLayer.FullName);
                        (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Name = fileName;
                        (DataContext as CanvasViewModel).EditedImage.CurrentLayer.Visible = true;
                    }
                }
            }

            return layers;
        }

        /// <summary>
        /// Adopts the DataContext as currentCanvas, flags it as changed, and replays a mouse-down
        /// at the origin with null event args.
        /// </summary>
        void VScrollMemory_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            if (this.DataContext is CanvasViewModel)
            {
                currentCanvas = DataContext as CanvasViewModel;
                currentCanvas.IsChanged = true;
                if (currentCanvas != null)
                {
                    currentCanvas.OnMouseDown(this, null, new Point());
                }
            }
        }

        /// <summary>
        /// Collapses this control and stops it following the shared zoom scroller; the holder and
        /// histogram windows stay as they are.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            CodeImageViewer.ViewModel.AppViewModel.VScrollMemory.Scroll -= VScrollMemory_Scroll;
        }

        private void UserControl_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            
        }

        /// <summary>
        /// With several layers and a current layer not named "Layer 2", every layer is made
        /// visible. An "Image selected histogram" layer that directly follows another is renamed
        /// "Layer 1" if it is last, otherwise "Layer N" with N the layer count; region layers do
        /// not break the run. For [Layer 1, ISH, ISH, X] the third becomes "Layer 4". Afterwards
        /// the original current layer is restored and the hidden layers are deleted.
        /// </summary>
        private void CreateCroppedRectangle(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext is CanvasViewModel)
            {
                CanvasViewModel model = DataContext as CanvasViewModel;
                string name = model.EditedImage.CurrentLayer.Name;
                ImageLayer currentLayer = model.EditedImage.CurrentLayer;
                ObservableCollection<ImageLayer> layers = model.EditedImage.Layers;

                bool foundMultipleImageSelected = false;
                if (name != "Layer 2" && layers.Count > 1)
                {
                    int index = 0;
                    foreach (ImageLayer layer in layers)
                    {
                        index++;
                        layer.Visible = true;
                        if (layer.Name == "Selected region histogram")
                        {
                            continue;
                        }
                        else if (layer.Name == "Image selected histogram" & foundMultipleImageSelected)
                        {
                            if (index == layers.Count)
                            {
                                layer.Name = "Layer 1";
                            }
                            else
                            {
                                layer.Name = "Layer " + layers.Count;
                            }
                        }
                        foundMultipleImageSelected = (layer.Name == "Image selected histogram");
                    }
                }
                model.EditedImage.CurrentLayer = currentLayer;
                model.EditedImage.CurrentLayer.Visible = true;
                DeleteAllNonVisibleLayers(model.EditedImage);
            }
        }

        /// <summary>
        /// On the ImageBox path the args are null, so the anchor is copied from mouseLocationStart.
        /// This is the same point that editedImage_MouseDown has just stored.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!isDragging)
            {
                if (e == null)
                {
                    anchorPoint.X = mouseLocationStart.X;
                    anchorPoint.Y = mouseLocationStart.Y;
                }
                isDragging = true;
            }
        }

        private void Image_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        private bool isDragging = false;
        /// <summary>
        /// Ends the drag state set in Image_MouseLeftButtonDown.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
            }
        }

        /// <summary>
        /// The start point is cleared before the end point is stored, so GetMouseLocation returns
        /// the release point. A press at (10, 20) and a release at (60, 80) give a 50x60 drag,
        /// which is large enough to crop.
        /// </summary>
        private void ExpandedMap_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseLocationStart = new Point();
                mouseLocationEnd.X = e.Location.X;
                mouseLocationEnd.Y = e.Location.Y;
                this.editedImage_MouseUp(sender, null);

                this.Image_MouseLeftButtonUp(sender, null);
            }
        }

        /// <summary>
        /// The end point is cleared so that GetMouseLocation returns the press point as the anchor.
        /// </summary>
        private void ExpandedMap_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseLocationStart.X = e.Location.X;
                mouseLocationStart.Y = e.Location.Y;
                mouseLocationEnd = new Point();

                this.editedImage_MouseDown(sender, null);
                this.Image_MouseLeftButtonDown(sender, null);
            }
        }

        // helper methods
        private void editedImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image_MouseMove(sender, e);
        }

        Point anchorPoint;
        Point endPoint;
        /// <summary>
        /// Returns early, without calling base.OnMouseUp, when the drag has zero width or height.
        /// The square root of a square gives the absolute distance truncated to an int. A drag from
        /// (10, 20) to (13, 50) is 3 wide, so no crop happens.
        /// </summary>
        private void editedImage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is ImageBox)
            {
                ImageBox boxSender = sender as ImageBox;

                // Null when nothing is selected, as after a click without a drag.
                DrawingImage selected = boxSender.GetSelectedImage();
                System.Drawing.Bitmap temp = (System.Drawing.Bitmap)selected?.Clone();
                selected?.Dispose();
                temp?.Dispose();

                endPoint = GetMouseLocation(boxSender);

                if ((endPoint.X - anchorPoint.X == 0) || (endPoint.Y - anchorPoint.Y == 0))
                {
                    return;
                }

                int width = (int)Math.Sqrt((endPoint.X - anchorPoint.X) * (endPoint.X - anchorPoint.X));
                int height = (int)Math.Sqrt((endPoint.Y - anchorPoint.Y) * (endPoint.Y - anchorPoint.Y));

                if (width > ICONSIZEDONTRESIZE && height > ICONSIZEDONTRESIZE)
                {
                    CreateCroppedRectangle(sender, null);
                }

                System.Windows.Point dragEnd = GetMouseLocation(boxSender);
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Records the anchor from GetMouseLocation, which returns the press point stored by
        /// ExpandedMap_MouseDown.
        /// </summary>
        private void editedImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is ImageBox)
            {
                ImageBox boxSender = sender as ImageBox;
                anchorPoint = GetMouseLocation(boxSender);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Ignores its argument. It returns the start point unless the start is the default (0, 0),
        /// in which case it returns the end point. Both points are ImageBox client coordinates
        /// taken from WinForms MouseEventArgs.Location.
        /// </summary>
        private System.Windows.Point GetMouseLocation(ImageBox senderBox)
        {
            if (this.mouseLocationStart.Equals(new System.Windows.Point()))
            {
                return this.mouseLocationEnd;
            }
            return this.mouseLocationStart;
        }


        private System.Windows.Point mouseLocationStart = new Point();
        private System.Windows.Point mouseLocationEnd = new Point();

        /// <summary>
        /// Reads the static flag, so every instance sees the same value.
        /// </summary>
        public static bool SelectedWrongContent
        {
            get { return wrongOperationDetectedNeedsReset; }
        }
    }
}
