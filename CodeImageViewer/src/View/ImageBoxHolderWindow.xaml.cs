/*
 * Hosts a Windows Forms image box inside a WPF scroll viewer so an image can be zoomed, scrolled
 * and region-selected. The image comes either from a file through the second constructor and
 * CreateWindowBoxWithEditImage, or from a WPF bitmap through SetImageInControl. After the Loaded
 * event, scroll viewer changes drive window resizing through CheckHeightResize, CheckWidthResize
 * and GetImageViewPort, which hold the window to at most 1000 high and 1300 wide. Before Loaded, a
 * scroll change attaches the mouse handlers instead. Mouse down records the drag start, and mouse
 * up records the end, pads the selection and shows its size in the title. The scroll handler
 * stores the last viewport changes in fields that the location handler later reads.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CodeImageViewer.ViewModel;
using Cyotek.Windows.Forms;

namespace CodeImageViewer.View
{
    #region using statements

    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using System.Windows.Interop;
    using Painting;
    using ResourceLibrary;
    using Application = System.Windows.Application;
    using Button = System.Windows.Controls.Button;
    using MessageBox = System.Windows.Forms.MessageBox;
    using Panel = System.Windows.Controls.Panel;
    using UserControl = System.Windows.Controls.UserControl;
    using Point = System.Drawing.Point;
    using Image = System.Drawing.Image;
    

    #endregion

    /// <summary>
    /// Interaction logic for ImageBoxHolderWindow.xaml
    /// </summary>
    public partial class ImageBoxHolderWindow : Window
    {
        /// <summary>
        /// Both constructors replace this with the image box from the markup, so after construction
        /// it refers to the same control as expandedMap.
        /// </summary>
        private ImageBox holdingValue = new ImageBox();
        /// <summary>
        /// Stays empty when the image came from a bitmap, and in that case mouse up leaves the
        /// title unchanged.
        /// </summary>
        private string originalFileOpened = string.Empty;
        /// <summary>
        /// Set only by the Loaded handler; it decides whether a scroll change resizes the window or
        /// attaches the mouse handlers.
        /// </summary>
        private bool hasLoaded = false;
        private bool hasMouseHandlerAdded;
        private double viewportHeight;
        private double viewportWidth;
        /// <summary>
        /// The last viewport size changes reported by the scroll viewer;
        /// ExpandedMap_LocationChanged reads them to tell growth from shrinking.
        /// </summary>
        private double changeHeight;
        private double changeWidth;
        /// <summary>
        /// The selection region as read on mouse down or mouse up, before the padding adjustment.
        /// </summary>
        private RectangleF regionSelected;        
        /// <summary>
        /// Image box client coordinates of the last mouse up and mouse down, exposed through
        /// SelectedEndPoint and SelectedStartPoint.
        /// </summary>
        private Point endPoint; 
        private Point startPoint;        
        /// <summary>
        /// The inside viewport captured once, after the file constructor has set the final bounds.
        /// </summary>
        private Rectangle initialPortRect;        
        private Image selectedImage;        
        
        /// <summary>
        /// Loads no image, so the caller must supply one through SetImageInControl or
        /// CreateWindowBoxWithEditImage.
        /// </summary>
        public ImageBoxHolderWindow()
        {
            InitializeComponent();            
            expandedMap.AutoSize = true; 
            expandedMap.AllowClickZoom = true;
            expandedMap.AlwaysShowHScroll = true;
            expandedMap.AlwaysShowVScroll = true;
            // Zooming steps only through these six levels, from 7 up to 100.
            expandedMap.ZoomLevels = new ZoomLevelCollection(new[] { 7, 10, 20, 40, 70, 100 });
            holdingValue = expandedMap;               
         }

        /// <summary>
        /// Sizes the image box from wndRect, loads the file into it, fits the window to the box's
        /// image viewport and then subscribes to scroll and location changes.
        /// </summary>
        public ImageBoxHolderWindow(string fileOpened, Rect wndRect)
        {
            InitializeComponent();
            holdingValue = expandedMap;

            expandedMap.Height = (int) wndRect.Height;
            expandedMap.Width = (int) wndRect.Width;


            // These hold the full rectangle size from before the oblong adjustment, and they are
            // the values passed on to CreateWindowBoxWithEditImage.
            int expandedheight = expandedMap.Height;
            int expandedwidth = expandedMap.Width;

            // For an 800 by 400 rectangle the multiplier is 400/800 = 0.5, so the box width
            // becomes (int)(800 - 25) = 775 and widthMultiplier becomes 1.5.
            if (wndRect.Height != wndRect.Width)
            {
                // is an oblong.
                double mulitplier = wndRect.Height < wndRect.Width ? wndRect.Height/wndRect.Width : wndRect.Width/wndRect.Height;
                double heightMultiplier = 1;
                double widthMultiplier = 1;

                if (wndRect.Height < wndRect.Width)
                {
                    // so landscape position -- width should be decreased
                    expandedMap.Width = (int) (wndRect.Width - (50 * mulitplier));
                    widthMultiplier = mulitplier + 1;
                }
                else
                {
                    // so it is portrait position -- height should be decreased
                    expandedMap.Height = (int) (wndRect.Height - (50 * mulitplier));
                    heightMultiplier = mulitplier + 1;
                }

                // The height check grows the window by 75 times widthMultiplier, giving 112.5 in
                // the landscape example, and the width check uses heightMultiplier.
                if (wndRect.Height + 50> Height)
                    Height += (75 * widthMultiplier);

                if (wndRect.Width + 50 > Width)
                    Width += (75 * heightMultiplier);

                Height += 20;
                Width += 10;
            }

            // Sets the window from the sizes captured before the adjustment, giving 810 by 410 for
            // an 800 by 400 rectangle.
            Width = expandedwidth + 10;
            Height = expandedheight + 10;

            originalFileOpened = fileOpened;
            // The box loads a PNG copy of the file, so a PGM loads too; construction fails if the
            // file is missing or is not a readable image.
            CreateWindowBoxWithEditImage(fileOpened,expandedwidth,expandedheight);
            
            IContainer container = expandedMap.Container;                        
            // After zoom to fit, the window takes the size of the image viewport that the box
            // reports.
            Rectangle vp = expandedMap.GetImageViewPort();
            Width = vp.Width;
            Height = vp.Height;
            // Puts the box back at the origin with exactly the rectangle's size, which replaces
            // the extra 20 pixels added in CreateWindowBoxWithEditImage.
            expandedMap.SetBounds(0, 0, (int)wndRect.Width, (int)wndRect.Height);

               
            // The handlers are attached only after the image is loaded and sized, so the setup
            // above raises none of them through these subscriptions.
            scroller.ScrollChanged += Scroller_ScrollChanged;
            expandedMap.LocationChanged += ExpandedMap_LocationChanged;

            expandedMap.BringToFront();
            BringIntoView();
            
            initialPortRect = expandedMap.GetInsideViewPort();
            expandedMap.SelectionMode = ImageBoxSelectionMode.Zoom;
        }
        /// <summary>
        /// Returns the image box hosted by this window.
        /// </summary>
        internal ImageBox GetImageBox()
        {
            return expandedMap;
        }

        /// <summary>
        /// Converts the WPF bitmap, makes the box 10 pixels larger than the image and the window
        /// 200 pixels larger than the box, then fits the zoom; a 640 by 480 image gives a 650 by
        /// 490 box in an 850 by 690 window.
        /// </summary>
        internal void SetImageInControl(BitmapSource imageSource)
        {
            expandedMap.Image = GetBitmap(imageSource);
            expandedMap.Height = expandedMap.Image.Height + 10;
            expandedMap.Width = expandedMap.Image.Width + 10;

            Height = expandedMap.Height + 200;
            Width = expandedMap.Width + 200;
            expandedMap.ZoomToFit();
            expandedMap.BringToFront();
        }
        /// <summary>
        /// Removes the image from the image box and deletes the file, when the file exists.
        /// </summary>
        /// <param name="whichFile">The path of the image file to delete.</param>
        internal void DeleteImage(string whichFile)
        {
            // If the file does not exist, nothing changes and the image stays shown.
            if (File.Exists(whichFile))
            {
                // The box lets go of the image before the file is removed, so it no longer shows
                // the deleted picture.
                expandedMap.Image = null;
                File.Delete(whichFile);
            }
        }

        /// <summary>
        /// Before Loaded, this handler only attaches the mouse handlers; afterwards it adjusts
        /// scroll bars and the window size from the viewport changes.
        /// </summary>
        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The code below will be either or both Image Height and Width increases,
            //  so the Forms.ImageBox needs to be increased as well in same amount
            if (hasLoaded)
            {
                viewportHeight = e.ViewportHeight;
                viewportWidth = e.ViewportWidth;
                changeHeight = e.ViewportHeightChange;
                changeWidth = e.ViewportWidthChange;

                var vsb = scroller.VerticalScrollBarVisibility;
                var hsb = scroller.HorizontalScrollBarVisibility;

                var wfEl = scroller.Content as WindowsFormsHost;
                wfEl.ClipToBounds = true;

                // This branch runs when at most one dimension changed, because either change being
                // zero is enough.
                if (changeHeight == 0 || changeWidth == 0)
                {
                    e.Handled = true;
                    if (changeHeight > 0)
                    {
                        if (vsb != ScrollBarVisibility.Auto)
                            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }

                    // The WPF bar is disabled while the image box's own scroll bar is enabled, so
                    // only one set of bars is active in each direction.
                    scroller.VerticalScrollBarVisibility = expandedMap.VerticalScroll.Enabled
                        ? ScrollBarVisibility.Disabled
                        : ScrollBarVisibility.Auto;

                    if (changeWidth > 0)
                    {
                        if (hsb != ScrollBarVisibility.Auto)
                            scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }                        

                    scroller.HorizontalScrollBarVisibility = expandedMap.HorizontalScroll.Enabled
                        ? ScrollBarVisibility.Disabled
                        : ScrollBarVisibility.Auto;

                    // A height change with the extent equal to the viewport means all content is
                    // visible; otherwise a width change with the whole width visible goes to the
                    // width check.
                    if (changeHeight != 0 && e.ExtentHeight == viewportHeight)
                    {
                        // has no more height, because cannot outgrow the forms.RectangleBox
                        CheckHeightResize(e);
                    }
                    else
                    {
                        if (changeWidth != 0 && e.ExtentWidth == viewportWidth)
                        {
                            // no more width to be added
                            CheckWidthResize(e);
                        }
                    }
                    return;
                }

                // Both dimensions changed, so the window takes the full content extent and
                // GetImageViewPort then applies the size caps.
                Height = e.ExtentHeight;
                Width = e.ExtentWidth;
                GetImageViewPort();
                e.Handled = true;
            }
            else if (!hasMouseHandlerAdded)
            {
                // the window has not loaded yet, so attach the mouse handlers, once
                expandedMap.MouseUp += ExpandedMap_MouseUp;
                expandedMap.MouseDown += ExpandedMap_MouseDown;
                hasMouseHandlerAdded = true;
            }
        }

        /// <summary>
        /// Records the end point and the current image, then widens the selection by the box
        /// padding and shows the new size in the title.
        /// </summary>
        private void ExpandedMap_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Image pic = expandedMap.Image;

            Point location = e.Location;
            RectangleF region = expandedMap.SelectionRegion;
            regionSelected = region;            

            endPoint = location;
            int endpY = endPoint.Y;
            int startpY = startPoint.Y;
            int endpX = endPoint.X;
            int startpX = startPoint.X;
            int distanceY = (endpY - startpY);
            int distanceX = (endpX - startpX);
            selectedImage = pic;            

            RectangleF boundaryRect = new RectangleF(startPoint,
                                                     new SizeF { Width = distanceX, Height = distanceY });
            Padding paddingVaules = expandedMap.Padding;
            // Zero padding counts as 1, so the selection always moves out by at least one pixel.
            int left = paddingVaules.Left == 0 ? 1 : paddingVaules.Left;
            int right = paddingVaules.Right == 0 ? 1 : paddingVaules.Right;
            int top = paddingVaules.Top == 0 ? 1 : paddingVaules.Top;
            int bot = paddingVaules.Bottom == 0 ? 1 : paddingVaules.Bottom;

            // With padding 10 and a region at (50,40) of 100 by 80, the result is at (40,30) and
            // 120 by 100, because width and height grow by the padding on both sides.
            expandedMap.SelectionRegion = new RectangleF
                                              {
                                                  X = region.X - left,
                                                  Y = region.Y - top,
                                                  Height = region.Height + top + bot,
                                                  Width = region.Width + left + right
                                              };

            if (!String.IsNullOrEmpty(originalFileOpened))
                Title = string.Format("Select a Region {0} w ({1}) * h ({2})", Path.GetFileName(originalFileOpened), ((int)expandedMap.SelectionRegion.Width),  ((int)expandedMap.SelectionRegion.Height));            
            
        }

        /// <summary>
        /// Only stores the drag start and the current region; ExpandedMap_MouseUp uses the start
        /// point later.
        /// </summary>
        private void ExpandedMap_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point localPos = e.Location;
            RectangleF region = expandedMap.SelectionRegion;
            regionSelected = region;
            startPoint = localPos;         

        }

        /// <summary>
        /// Shrinks the window by the lost height when the change is negative and the result stays
        /// positive, so an extent of 600 with a change of -50 gives 550; otherwise it applies the
        /// caps in GetImageViewPort.
        /// </summary>
        private void CheckHeightResize(ScrollChangedEventArgs e)
        {
            // get the image's previous height and see if the New is less than old
            if (changeHeight < 0 && (e.ExtentHeight + changeHeight > 0))
            {
                Height = e.ExtentHeight + changeHeight;
                return;
            }

            GetImageViewPort();
        }

        /// <summary>
        /// Works like CheckHeightResize but for width, so an extent of 900 with a change of -100
        /// gives a window 800 wide.
        /// </summary>
        private void CheckWidthResize(ScrollChangedEventArgs e)
        {
            // get the image's previous width and see if the New is less than old
            if (changeWidth < 0 && (e.ExtentWidth + changeWidth > 0))
            {
                Width = e.ExtentWidth + changeWidth;
                return;
            }

            GetImageViewPort();
        }

        /// <summary>
        /// When the window is taller than 1000 or wider than 1300, the window first takes the image
        /// viewport size and then each side is clamped; a viewport of 1400 by 900 becomes 1300 by
        /// 900.
        /// </summary>
        private void GetImageViewPort()
        {
            Rectangle inside = expandedMap.GetImageViewPort();

            Point locationPt = expandedMap.Location;
            double currentHeight = this.Height;
            double currentWidth = this.Width;

            if (expandedMap.Height > this.Height + 100) locationPt.Y = (int) (expandedMap.Height - currentHeight);
            if (expandedMap.Width > this.Width + 100) locationPt.X = (int) (expandedMap.Width - currentWidth);

            if (this.Height > 1000 || this.Width > 1300)
            {
                inside = expandedMap.GetImageViewPort();
                Height = inside.Height;
                Width = inside.Width;

                if (Height > 1000)
                {
                    Height = 1000;
                    // The tab item takes the capped size for a moment and is reset to 0 before the
                    // method returns.
                    CurrentPage.Height = Height;
                    expandedMap.Height = expandedMap.Height;
                    CurrentPage.Height = 0;
                }

                if (Width > 1300)
                {
                    Width = 1300;
                    CurrentPage.Width = Width;
                    expandedMap.Width = expandedMap.Width;
                    CurrentPage.Width = 0;
                }

                CurrentPage.Height = 0;
                CurrentPage.Width = 0;
            }
        }

        /// <summary>
        /// Uses the change stored by the last scroll event: growth lifts the window to 1000 or 1300
        /// when it is smaller, and shrinking clamps it down to them when it is larger, so a height
        /// of 800 with a change of 30 becomes 1000.
        /// </summary>
        private void ExpandedMap_LocationChanged(object sender, EventArgs e)
        {
            int imageWidth = expandedMap.Width;
            int imageHeight = expandedMap.Height;
            Point outsideLocation = expandedMap.Location;

            if (changeHeight > 0)
            {
                // resizing the height ahead
                if (Height < 1000)
                {
                    outsideLocation.Y = outsideLocation.Y + (int) changeHeight;
                    Height = 1000;                    
                }
            }
            else
            {
                if (Height > 1000)
                {
                    Height = 1000;                    
                    outsideLocation.Y = outsideLocation.Y + (int) changeHeight;
                }
            }

            if (changeWidth > 0)
            {
                // resizing the width ahead
                if (Width < 1300)
                {

                    Width = 1300;
                    outsideLocation.X = outsideLocation.X + (int) changeWidth;
                }
            }
            else
            {
                if (Width > 1300)
                {
                    Width = 1300;
                    outsideLocation.X = outsideLocation.X - (int) changeWidth;
                }
            }
        }

        /// <summary>
        ///     Loads a PNG copy of the image file (ImageHelper.OpenCopy), which System.Drawing can
        ///     read even when the file is a PGM, into the image box and sizes the box to the given
        ///     dimensions.
        /// </summary>        
        public void CreateWindowBoxWithEditImage(string editedImageFileName, int width, int height)
        {
            expandedMap.SelectionMode = ImageBoxSelectionMode.Zoom;
            expandedMap.SetBounds(0, 0, width, height);
            expandedMap.Padding = new Padding(10);
            // Read through memory, so the copy is not kept locked and can be deleted.
            expandedMap.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(ImageHelper.OpenCopy(new FileInfo(editedImageFileName), true).FullName)));

            expandedMap.AutoScroll = true;
            expandedMap.Width = width + 20;
            expandedMap.Height = height + 20;

            expandedMap.ZoomToFit();
            expandedMap.BringToFront();
        }

        /// <summary>
        /// After this runs, scroll changes resize the window instead of attaching mouse handlers.
        /// </summary>
        private void ImgeBoxWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            hasLoaded = true;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Allocates a 32-bit premultiplied ARGB bitmap with the source's pixel size, locks it for
        /// writing and copies the whole source into it; the pixels are copied as raw bytes using
        /// the bitmap's stride, so the source needs 32 bits per pixel for the rows to line up.
        /// </summary>
        System.Drawing.Bitmap GetBitmap(BitmapSource source)
        {
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
              source.PixelWidth,
              source.PixelHeight,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
              System.Drawing.Imaging.ImageLockMode.WriteOnly,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the entire source, and the buffer size is height times stride
            // of the locked data.
            source.CopyPixels(
              System.Windows.Int32Rect.Empty,
              data.Scan0,
              data.Height * data.Stride,
              data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>
        /// Values are in image box client coordinates from the last mouse down and mouse up, and
        /// they stay at the origin until the first drag.
        /// </summary>
        public Point SelectedEndPoint
        {
            get { return endPoint; }
            private set { endPoint = value; }
        }

        public Point SelectedStartPoint
        {
            get { return startPoint; }
            private set { startPoint = value; }
        }
        internal Image ImageSelected
        {
            get { return selectedImage; }
            private set { selectedImage = value;}
        }
    }
}
