/*
 * Lets the user drag a rectangle over the canvas, redraws the current layer on each move with a
 * light-blue selection, copies the layer picture into that selection, and hands the rectangle to a
 * CropTool. OnMouseDown takes a snapshot of the layer image in original and records start.
 * OnMouseMove and OnMouseUp re-render the layer through the private DrawMethod, which draws the
 * rectangle, writes the crop area and updates minimap. The fields start, original,
 * originalImageSize and minimap are shared with the viewport code: ViewSize follows
 * originalImageSize and GetInsideViewPort returns minimap's size, and from these GetImageViewPort,
 * ZoomToFit and AdjustPositionToSize derive offsets, zoom and scroll limits. The two Setup methods
 * cut the layers down to the last one and build an expanded map view or control from the drag
 * size. Zoom changes go through SetZoom, which clamps the value and raises events stored in an
 * EventHandlerList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using CodeImageViewer.ImageEditing;
using CodeImageViewer.ImageProcessing;
using CodeImageViewer.Model;
using CodeImageViewer.View;
using CodeImageViewer.View.ExpandedMapCtrl;
using CodeImageViewer.ViewModel;
using CodeImageViewer.ViewModel.Hitmaps;
using Cyotek.Windows.Forms;
using DockStyle = System.Windows.Forms.DockStyle;

namespace CodeImageViewer.Tools
{

    class KaleidoscopeTool : ToolBase
    {
        /// <summary>
        /// Each OnMouseMove adds one while it redraws and takes it off at its end; AllowPainting is
        /// true only while this is zero, so AdjustLayout does nothing during a move.
        /// </summary>
        private int updateCount = 0;
        private Point previousCoordinates;
        /// <summary>
        /// Drag anchor. Null means no drag is active: OnMouseDown sets it, OnMouseUp clears it, and
        /// SetRectFromViewPort and CreateImageGeometry set it to (0,0). A point with HasValue true
        /// lets the redraw paths call DrawMethod, which reads start.Value.
        /// </summary>
        private Point? start;
        private Point autoScrollPosition;
        /// <summary>
        /// Drag start copied by SetRectFromViewPort; both CreateExpanded overloads read .Value, so
        /// SetRectFromViewPort must run first, as the Setup methods do.
        /// </summary>
        private Point? originalLocation;
        private Point position;
        /// <summary>
        /// A Shapes.Rectangle used only as a width and height holder. GetInsideViewPort returns its
        /// size, so every viewport, zoom and scroll calculation depends on the last value written
        /// here.
        /// </summary>
        private Rectangle minimap;
        /// <summary>
        /// Size of the selection or image; GetImageSize turns it into ViewSize, which the zoom and
        /// viewport code scale.
        /// </summary>
        private Rectangle originalImageSize;
        private ImageSource thumbnailBitmap;
        /// <summary>
        /// Snapshot of the current layer image taken on mouse down. OnMouseMove draws it first on
        /// each frame, so earlier rectangles are wiped. OnMouseUp sets it to null, which makes
        /// ViewSize empty.
        /// </summary>
        private ImageSource original;

        private ImageBoxSizeMode sizeMode = ImageBoxSizeMode.Fit;
        private DockStyle Dock;
        private ExpandedMapView expandedMap;
        private ExpandedMapCtrl expandedCtrl;
        /// <summary>
        /// Path of the tool icon, taken from the directory of the executing assembly's CodeBase;
        /// Icon loads it on every read.
        /// </summary>
        private string documentPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\document.png");
        private ImageLayer selectedEndView;
        private EventHandlerList events = new EventHandlerList();
        private bool autosize = true;
        private int zoom = 100;
        private Size minSize = new Size(16, 16);
        private int dropShadowSize = 3;
        private string fileNameSelected = string.Empty;
        /// <summary>
        /// Written by GetImageViewPort and UpdateSizedPortMeasures and passed to the expanded map
        /// constructors as the mini-map placement.
        /// </summary>
        private Rect LocationMiniMapInMap = new Rect(0, 0, 0, 0);
        /// <summary>
        /// Keys into events; only their object identity matters, and each event kind needs its own
        /// instance.
        /// </summary>
        private static readonly Object _eventSizeModeChanged = new Object();
        private static readonly Object _eventZoomChanged = new Object();
        private static readonly Object _eventZoomed = new Object();

        /// <summary>
        /// Receives the scroll deltas and change notifications raised by the AutoScrollPosition
        /// setter.
        /// </summary>
        VirtualScrollableControl virtualControl =
            new VirtualScrollableControl(
                new System.Drawing.Rectangle()
                {
                    Height = 16,
                    Width = 16
                }
            );
        /// <summary>
        /// Their HScroll and VScroll flags decide whether GetImageViewPort subtracts the border and
        /// centres the image on that axis.
        /// </summary>
        private readonly ScrollControl hscroll = new ScrollControl();
        private readonly ScrollControl vscroll = new ScrollControl();
        private  ImageBoxBorderStyle ImageBorderStyle = ImageBoxBorderStyle.FixedSingle;

        public override void OnMouseDown(CanvasViewModel sender, MouseButtonEventArgs e, Point mouseDownPoint)
        {
            if (sender == null)
            {
                return;
            
            }

            // Taken before any layer is added, so the snapshot is the picture the user pressed on.
            original = sender.EditedImage.CurrentLayer.Image;

            // With exactly one layer, a second layer is added and filled with the snapshot. The
            // counter reaches 2 on the new layer. Every layer is made visible, and the press point
            // is stored in position for CreateImageGeometry.
            if (sender.EditedImage.Layers.Count == 1)
            {
                sender.EditedImage.AddLayer();

                int layerIndexCounter = 0;
                foreach (ImageLayer layer in sender.EditedImage.Layers)
                {
                    layerIndexCounter++;
                    layer.Visible = true;

                    if (layerIndexCounter == 2)
                    {
                        layer.Image = (BitmapSource)original;
                        position = mouseDownPoint;
                    }

                }
            }

            // Set on every press, so each drag begins at the press point even when no layer was
            // added.
            start = mouseDownPoint;


        }
        public BitmapSource CreateImageGeometry()
        {
            // Renders a bitmap that is position.X by position.Y, which is the last press point
            // stored by OnMouseDown. Because start is set to (0,0) inside the callback,
            // CreateSelectingGeometry adds no rectangle and the clip is an empty geometry group.
            return ImageHelper.CreateRenderTarget((int)position.X, (int)position.Y, (visual, context) =>
            {

                start = new Point(0, 0);
                context.PushClip(CreateSelectingGeometry(position).Geometry);

            });
        }
       

        public override void OnMouseMove(CanvasViewModel sender, MouseEventArgs e, Point position)
        {

            // Nothing can be drawn without a current layer.
            if (sender.EditedImage.CurrentLayer == null)
            {
                return;

            }

                updateCount++;

                // Updated on every move to the current layer image size, which ViewSize and the
                // zoom code then read.
                originalImageSize = new Rectangle()
                    {
                        Width = sender.EditedImage.CurrentLayer.Image.Width,
                        Height = sender.EditedImage.CurrentLayer.Image.Height
                    };

            if (start.HasValue)
            {
                // The layer is replaced by a render of the same size. The snapshot is drawn at
                // full size first and the selection on top, so each move shows only the newest
                // rectangle.
                sender.EditedImage.CurrentLayer.Image =
                        ImageHelper.CreateRenderTarget((int)sender.EditedImage.CurrentLayer.Image.Width, (int)sender.EditedImage.CurrentLayer.Image.Height,
                            delegate(DrawingVisual visual, DrawingContext context)
                            {

                                context.DrawImage(original, new Rect(0, 0, sender.EditedImage.CurrentLayer.Image.Width, sender.EditedImage.CurrentLayer.Image.Height));

                                   

                                DrawMethod(context, sender, e, position);

                                

                            });

            }
            else
            {
                // A move with no active drag starts one here, with the layer's snapshot as
                // OnMouseDown takes it, so the next move draws a rectangle from this point.
                start = position;
                original = sender.EditedImage.CurrentLayer.Image;

            }

            updateCount--;
        }

        /// <summary>
        /// Needs start to be set, because SetRectFromViewPort reads start.Value.
        /// </summary>
        public void SetupExpandedMapCtrlFromLastLayer(CanvasViewModel sender, Point mouseDownPoint)
        {
            Rectangle sizedPort = SetRectFromViewPort(sender, mouseDownPoint);
            List<ImageLayer> deletedLayers = new List<ImageLayer>();

            // With more than three layers, the last layer becomes current and layers are removed
            // from the front until one is left. With five layers, the first four go into
            // deletedLayers in their original order.
            if (sender.EditedImage.Layers.Count > 3)
            {
                sender.EditedImage.CurrentLayer = sender.EditedImage.Layers[sender.EditedImage.Layers.Count - 1];

                while (sender.EditedImage.Layers.Count > 1)
                {
                    deletedLayers.Add(sender.EditedImage.Layers[0]);
                    sender.EditedImage.Layers.RemoveAt(0);
                }
            }

            // The returned view model only replaces the local parameter; the caller keeps its own
            // reference.
            sender = CreateExpandedMapCtrl(sender, sizedPort, deletedLayers);
        }

        public void SetupExpandedMapViewFromLastLayer(CanvasViewModel sender, Point mouseDownPoint)
        {
            Rectangle sizedPort = SetRectFromViewPort(sender, mouseDownPoint);
            List<ImageLayer> deletedLayers = new List<ImageLayer>();

            // Same reduction as the control variant: above three layers, only the last one
            // survives and the removed ones are kept in order.
            if (sender.EditedImage.Layers.Count > 3)
            {
                sender.EditedImage.CurrentLayer = sender.EditedImage.Layers[sender.EditedImage.Layers.Count - 1];

                while (sender.EditedImage.Layers.Count > 1)
                {
                    deletedLayers.Add(sender.EditedImage.Layers[0]);
                    sender.EditedImage.Layers.RemoveAt(0);
                }
            }

            // RecreateExpandedMap can add the removed layers back to the global canvas view model.
            sender = RecreateExpandedMap(sender, sizedPort, deletedLayers);
        }

        private Rectangle SetRectFromViewPort(CanvasViewModel vm, Point mouseDownPoint)
        {
            // The square root of a square is the absolute difference, so the size does not depend
            // on drag direction. A drag from (10,40) to (70,20) gives 60 by 20.
            originalImageSize = new Rectangle()
                    {
                        Width = Math.Sqrt((start.Value.X - mouseDownPoint.X) * (start.Value.X - mouseDownPoint.X)),
                        Height = Math.Sqrt((start.Value.Y - mouseDownPoint.Y) * (start.Value.Y - mouseDownPoint.Y))
                    };

            originalLocation = start.Value;

            // Set to (0,0) rather than null, so HasValue checks still pass. Later redraws then
            // anchor at the origin, and CreateSelectingGeometry's positive-coordinate test fails.
            start = new Point(0, 0);

            // The snapshot is refreshed from the current layer, which after the reduction in the
            // Setup methods is the last layer.
            original = vm.EditedImage.CurrentLayer.Image;

            double w = original.Width, h = original.Height;

            ViewSize = new Size(originalImageSize.Width, originalImageSize.Height);
          
            // This also updates LocationMiniMapInMap as a side effect of GetImageViewPort.
            var rect = GetImageViewPort();
                   
            // GetThumbnailSelection copies original into thumbnailBitmap. When that is not null,
            // minimap takes the full image size and the viewport is recomputed from it.
            if (GetThumbnailSelection() != null)
            {
                minimap = new Rectangle()
                    {
                        Width = thumbnailBitmap.Width,
                        Height = thumbnailBitmap.Height
                    };

                rect = GetImageViewPort();

            }
           
            return rect;
        }

        public ImageSource GetThumbnailSelection()
        {
                // The thumbnail is the snapshot itself, not a scaled copy.
                thumbnailBitmap = original;

                // A missing selection size falls back to the full image size, so the comparison
                // below finds nothing larger.
                if (originalImageSize == null)
                {
                    originalImageSize = new Rectangle()
                    {
                        Width = original.Width,
                        Height = original.Height
                    };
                }


           if (thumbnailBitmap != null)
            {


                // When the image exceeds the selection in either dimension, minimap shrinks to the
                // selection and ZoomToFit recomputes Zoom for it. For example, an 800 by 600 image
                // with a 200 by 100 selection.
                if (thumbnailBitmap.Height > originalImageSize.Height || thumbnailBitmap.Width > originalImageSize.Width)
                {
                    minimap = new Rectangle()
                    {
                        Width = originalImageSize.Width,
                        Height = originalImageSize.Height
                    };
                    ZoomToFit(); 
                }
            }

            return thumbnailBitmap;
        }

        private CanvasViewModel CreateExpandedMapCtrl(CanvasViewModel sender, Rectangle sizedPort, List<ImageLayer> deletedLayers)
        {
            // A null result covers two cases. One is when the expanded map view already shows the
            // current layer's file. The other is when the size or location tests in the overload
            // fail.
            expandedCtrl = CreateExpandedMapCtrl(sender, sizedPort.Width, sizedPort.Height);
            if (expandedCtrl == null)
            {
                // The fallback works on the global canvas view model and closes its image before
                // building the control.
                sender = ViewModel.ViewModelLocator.CanvasViewModel;
                sender.EditedImage.CloseImage();

               

                expandedCtrl = new ExpandedMapCtrl(sender, LocationMiniMapInMap);
                // DataContext is set before the handler is attached, so this first assignment does
                // not run ExpandedMap_DataContextChanged.
                expandedCtrl.DataContext = sender;
                expandedCtrl.DataContextChanged += ExpandedMap_DataContextChanged;
                expandedCtrl.OnApplyTemplate();

            }
            return sender;
        }
        private CanvasViewModel RecreateExpandedMap(CanvasViewModel sender, Rectangle sizedPort, List<ImageLayer> deletedLayers)
        {
            // A null result, either from a matching opened file or from a failed size or location
            // test, leads to the fallback below.
            expandedMap = CreateExpandedMapView(sender, sizedPort.Width, sizedPort.Height);
            if (expandedMap == null)
            {
                sender = ViewModel.ViewModelLocator.CanvasViewModel;
                sender.EditedImage.CloseImage();

                // Unlike the control variant, this fallback assigns the expandedMap field, which
                // ExpandedMap_DataContextChanged reads.
                expandedMap = new ExpandedMapView(sender, LocationMiniMapInMap);
                expandedMap.DataContext = sender;
                expandedMap.DataContextChanged += ExpandedMap_DataContextChanged;
                expandedMap.OnApplyTemplate();

                // Removed layers are added back in their original order. The one whose addition
                // brings the count to deletedLayers.Count is renamed "Layer 1" and made current,
                // which is the name GeometryBasedMouseMove looks for. For example, with an empty
                // layer list and four removed layers, that is the fourth.
                foreach (ImageLayer imageLayer in deletedLayers)
                {
                    sender.EditedImage.Layers.Add(imageLayer);
                    if (sender.EditedImage.Layers.Count.Equals(deletedLayers.Count))
                    {
                        imageLayer.Name = "Layer 1";
                        sender.EditedImage.CurrentLayer = imageLayer;
                    }
                }

                var parentWindow = expandedMap.Parent;

            }

            return sender;
        }
        private ExpandedMapCtrl CreateExpandedMapCtrl(CanvasViewModel sender, double width, double height)
        { var miniMapRect = LocationMiniMapInMap;
            var X = miniMapRect.X;
            var Y = miniMapRect.Y;

            var miniMapWidth = miniMapRect.Width;
            var miniMapHeight = miniMapRect.Height;

            // The check uses the expandedMap view field even here; when it already shows the
            // current layer's file, the view is dropped and null is returned.
            if (expandedMap != null)
            {
                var selectedLayer = sender.EditedImage.CurrentLayer;
                var selectedLayerName = selectedLayer.Name;

                string lastImageSelected = expandedMap.imageFileOpened;

                selectedEndView = selectedLayer;
                fileNameSelected = lastImageSelected;

                // Comparison is an ordinal string equality between the view's opened file and the
                // layer's FullName.
                if (lastImageSelected == selectedLayer.FullName)
                {
                    expandedMap = null;
                    return null;
                }
            }

            // Reached only when no match returned early, so the recorded layer and file name are
            // cleared.
            selectedEndView = null;
            fileNameSelected = string.Empty;

            ExpandedMapCtrl expandedMapLocal = null;

            // The control is built only when the requested size and the selection size are both
            // positive and the drag started strictly inside both axes. A drag starting at x = 0
            // gives null and sends the caller to its fallback.
            if ((width > 0 && height > 0) && (originalImageSize.Width > 0 && originalImageSize.Height > 0))
            {
                if (originalLocation.Value.X > 0)
                {
                    if (originalLocation.Value.Y > 0)
                    {
                        expandedMapLocal = new ExpandedMapCtrl(sender, LocationMiniMapInMap);
                        expandedMapLocal.DataContext = sender;
                        expandedMapLocal.DataContextChanged += ExpandedMap_DataContextChanged;
                        expandedMapLocal.OnApplyTemplate();

                        var parent = expandedMapLocal.Parent;
                    }
                }
            }

            return expandedMapLocal;
        }
        private ExpandedMapView CreateExpandedMapView(CanvasViewModel sender, double width, double height)
        {

            var miniMapRect = LocationMiniMapInMap;
            var X = miniMapRect.X;
            var Y = miniMapRect.Y;

            var miniMapWidth = miniMapRect.Width;
            var miniMapHeight = miniMapRect.Height;

            // If the current view already shows the selected layer's file, the view is discarded
            // and null returned, which triggers the caller's fallback.
            if (expandedMap != null)
            {
                var selectedLayer = sender.EditedImage.CurrentLayer; 
                var selectedLayerName = selectedLayer.Name ;

                string lastImageSelected = expandedMap.imageFileOpened;

                selectedEndView = selectedLayer;
                fileNameSelected = lastImageSelected;

                 if(lastImageSelected == selectedLayer.FullName)
                 {
                    expandedMap = null;
                    return null;
                 }
            }

            selectedEndView = null;
            fileNameSelected = string.Empty;

            ExpandedMapView expandedMapLocal = null;

            // The same positivity tests as the control overload: a zero-width selection, or a drag
            // that began on the top or left edge, yields null.
            if ((width > 0 && height > 0) && (originalImageSize.Width > 0 && originalImageSize.Height > 0))
            {
                if (originalLocation.Value.X > 0)
                {
                    if (originalLocation.Value.Y > 0)
                    {
                        expandedMapLocal = new ExpandedMapView(sender, LocationMiniMapInMap);
                        expandedMapLocal.DataContext = sender;
                        expandedMapLocal.DataContextChanged += ExpandedMap_DataContextChanged;
                        expandedMapLocal.OnApplyTemplate();

                        var parent = expandedMapLocal.Parent;
                    }
                }
               

                    }

            return expandedMapLocal;
        }

        private void ExpandedMap_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Reads the expandedMap field whichever control raised the event, so that field must
            // be non-null when a context change arrives.
            var parent = expandedMap.Parent;
            
            if (expandedMap.BackPanel.Children != null)
            {
                expandedMap.BackPanel.Children.Clear();
            }

            // Ensures the global canvas view model has a current layer before the redraw below,
            // which returns early without one.
            if (ViewModel.ViewModelLocator.CanvasViewModel != null && ViewModel.ViewModelLocator.CanvasViewModel.EditedImage.CurrentLayer == null)
            {
                ViewModel.ViewModelLocator.CanvasViewModel.EditedImage.AddLayer();
            }

            // Null event args send DrawMethod down its brush-from-geometry branch, which uses the
            // toolbox fore pen.
            GeometryBasedMouseMove(ViewModel.ViewModelLocator.CanvasViewModel, null, new Point(0, 0));
             
        }

        public override void OnMouseUp(CanvasViewModel sender, MouseButtonEventArgs e, Point position)
        {


            // A final redraw with null event args, so the rectangle is drawn with the fore pen
            // whichever button was released.
            GeometryBasedMouseMove(sender, null, position);
            sender.SetSelectionCanvasVisible();
            // Clearing the snapshot empties ViewSize, so later GetImageViewPort and ZoomToFit
            // calls return early until the next press.
            original = null;
             

            var visibleAreaToDrawMinimap = GetImageViewPort();

            if (originalImageSize == null)
            {
                start = null;
                return;
            }
            else
            {
                // minimap is updated only when the selection is larger than the visible area in
                // both dimensions.
                if(originalImageSize.Height > visibleAreaToDrawMinimap.Height && originalImageSize.Width > visibleAreaToDrawMinimap.Width)
                    UpdateSizedPortMeasures(visibleAreaToDrawMinimap);
            }

            // Ends the drag; later GeometryBasedMouseMove calls redraw the layer without a
            // rectangle.
            start = null;


            thumbnailBitmap = null;

            if (original != null)
            {
                if (thumbnailBitmap == null)
                {


                    thumbnailBitmap = CreateImageGeometry();

                }

                minimap.Height = original.Height;
                minimap.Width = original.Width;

                thumbnailBitmap = ImageHelper.CreateRenderTarget((int)minimap.Height, (int)minimap.Width, (visual, context) =>
                {
                    context.DrawImage(thumbnailBitmap, new Rect(0, 0, minimap.Width, minimap.Height));
                });


            }
        
        }

        private void UpdateSizedPortMeasures(Rectangle sizedPort)
        {
            // A zero viewport dimension falls back to the selection size, one axis at a time.
            minimap.Height = (sizedPort.Height == 0) ? originalImageSize.Height : sizedPort.Height;
            minimap.Width = (sizedPort.Width == 0) ? originalImageSize.Width : sizedPort.Width;

            var originalImageHeight = originalImageSize.Height;
            var originalImageWidth = originalImageSize.Width;

            var locationY = LocationMiniMapInMap.Y;
            var minimapHeight = minimap.Height;

            var locationX = LocationMiniMapInMap.X;
            var minimapWidth = minimap.Width;

            // LocationMiniMapInMap is a field of struct type Rect, so its Height and Width can be
            // assigned in place; the X and Y position is left unchanged.
            LocationMiniMapInMap.Height = originalImageHeight;
            LocationMiniMapInMap.Width = originalImageWidth;
        }


        public void GeometryBasedMouseMove(CanvasViewModel sender, MouseEventArgs e, Point position)
        {
            if (sender.EditedImage.CurrentLayer == null)
            {
                return;
            }

            // Switches the current layer to the layer named "Layer 1". The loop does not stop at
            // the first match, so the last layer with that name wins; if none matches, the current
            // layer stays.
            if (sender.EditedImage.CurrentLayer.Name != "Layer 1")
            {
                foreach (ImageLayer layer in sender.EditedImage.Layers)
                {
                    if (layer.Name.Equals("Layer 1"))
                    {
                        sender.EditedImage.CurrentLayer = layer;
                    }
                }
            }


            // The base drawn here is the layer's present image rather than the snapshot. The
            // rectangle is added on top of whatever the layer already shows, and only while a drag
            // is active.
            sender.EditedImage.CurrentLayer.Image =
                    ImageHelper.CreateRenderTarget((int)sender.EditedImage.CurrentLayer.Image.Width, (int)sender.EditedImage.CurrentLayer.Image.Height,
                    delegate(DrawingVisual visual, DrawingContext context)
                    {

                        context.DrawImage(sender.EditedImage.CurrentLayer.Image,
                            new Rect(0, 0, sender.EditedImage.CurrentLayer.Image.Width, sender.EditedImage.CurrentLayer.Image.Height));

                        if (start.HasValue)
                        {
                            DrawMethod(context, sender, e, position);
                        }
                    });
           

            previousCoordinates = position;
        }

        protected void DrawMethod(DrawingContext context, System.Windows.Point start, System.Windows.Point end, Brush brush, System.Windows.Media.Pen pen)
        {
            // Rect normalises any two corners. Start (10,20) and end (4,50) give X 4, Y 20, width
            // 6, height 30.
            System.Windows.Rect rect = new System.Windows.Rect(start, end);

            // A zero-width or zero-height selection draws nothing and leaves minimap unchanged.
            if (rect.Height == 0 || rect.Width == 0)
            {
                return;
            }

            if (minimap == null)
            {
                minimap = new Rectangle();
            }

            // minimap takes the selection size, so later viewport and scroll calculations use the
            // drawn rectangle.
            minimap.Width = rect.Width;
            minimap.Height = rect.Height;

            context.DrawRectangle(brush, pen, rect);
        }


        public virtual Rectangle GetImageViewPort()
        {
            // An empty ViewSize, meaning no snapshot or no selection size, yields a 0 by 0
            // viewport.
            if (!ViewSize.IsEmpty)
            {

                var r = GetInsideViewPort(true);

                // With neither scroll bar shown, the border is subtracted from both sides. A 200
                // by 100 inner area with FixedSingle becomes 199 by 99, and a non-positive area
                // returns 0 by 0.
                if (!hscroll.HScroll && !vscroll.VScroll)
                {
                    if (r.Width > 0 && r.Height > 0)
                    {
                        r = new Rectangle()
                        {
                            Width = r.Width - GetImageBorderOffset(),
                            Height = r.Height - GetImageBorderOffset()
                        };
                    }
                    else
                    {
                        return new Rectangle()
                        {
                            Height = 0,
                            Width = 0
                        };
                    }
                }

                int width, height;
                Point offset;

                if (SizeMode != ImageBoxSizeMode.Stretch)
                {

                    if (AutoCenter)
                    {

                        int absoluteWidth = 0, absoluteHeight = 0, adjustedWidth = 0, adjustedHeight = 0;

                        // Absolute is the larger of the scaled image and the viewport, and
                        // adjusted is whichever is smaller. The offset is half the leftover after
                        // padding. With a scaled width of 150, a viewport of 199 and padding 1, x
                        // = (199 - 151) / 2 = 24.
                        absoluteWidth = ScaledImageWidth > r.Width ? ScaledImageWidth : (int)r.Width;
                        absoluteHeight = ScaledImageHeight > r.Height ? ScaledImageHeight : (int)r.Height;

                        adjustedWidth = ScaledImageWidth == absoluteWidth ? (int)r.Width : ScaledImageWidth;
                        adjustedHeight = ScaledImageHeight == absoluteHeight ? (int)r.Height : ScaledImageHeight;

                        int x = !hscroll.HScroll ? (int)(absoluteWidth - (adjustedWidth + Padding.Width)) / 2 : 0;
                        int y = !vscroll.VScroll ? (int)(absoluteHeight - (adjustedHeight + Padding.Height)) / 2 : 0;

                        offset = new Point(x, y);
                    }
                    else
                    {
                        offset = new Point(0, 0);
                    }

                    // The visible part is the scaled image minus the scroll offset, capped at the
                    // viewport. The (int) cast drops fractions.
                    width = (int)Math.Min(ScaledImageWidth - Math.Abs(AutoScrollPosition.X), r.Width);
                    height = (int)Math.Min(ScaledImageHeight - Math.Abs(AutoScrollPosition.Y), r.Height);


                    // The visible part sits at the offset. Width 150, height 80 and offset (24,10)
                    // give X 24, Y 10, 150 by 80, which is stored and returned.
                    var miniMapRect = new System.Windows.Rect(offset, new System.Windows.Size(width, height));


                    LocationMiniMapInMap = miniMapRect;


                    return new Rectangle()
                    {
                        Height = miniMapRect.Height,
                        Width = miniMapRect.Width
                    };


                }
                else
                {
                    // In stretch mode the offset is always the origin, so the inner viewport size
                    // r is returned.
                    offset = new System.Windows.Point();
                    width = (int)r.Width;
                    height = (int)r.Height;
                    if (offset != new System.Windows.Point())
                    {
                        double xAxis = ((offset.X + r.Width - width) * (offset.X + r.Width - width));
                        double yAxis = ((offset.Y + r.Height - height) * (offset.Y + r.Height - height));

                        xAxis = xAxis > 0 ? xAxis / 2 : xAxis;
                        yAxis = yAxis > 0 ? yAxis / 2 : yAxis;

                        return new Rectangle()
                        {
                            Width = xAxis,
                            Height = yAxis
                        };
                    }
                    else
                    {
                        return new Rectangle()
                        {
                            Width = width,
                            Height = height
                        };
                    }

                }
            }
            else
            {
                return new Rectangle()
                {
                    Height = 0,
                    Width = 0
                };
            }
        }
        public virtual Point AutoScrollPosition
        {
            get
            {
                return autoScrollPosition;
            }
            set
            {

                // Stored offsets are non-positive: the requested scroll is negated and then
                // clamped by AdjustPositionToSize.
                var pos = AdjustPositionToSize(new Point(-value.X, -value.Y));

                // Nothing happens unless the clamped position changes. The virtual control is
                // scrolled by old minus new, so moving from (0,0) to (-30,0) scrolls by (30,0),
                // and then it is notified.
                if (AutoScrollPosition != pos)
                {
                    System.Drawing.Size diff = new System.Drawing.Size((int)(autoScrollPosition.X - pos.X), (int)(autoScrollPosition.Y - pos.Y));

                    virtualControl.ScrollByOffset(diff);
                    autoScrollPosition = pos;
                    virtualControl.OnAutoScrollPositionChanged(EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// Zooms the image to the biggest size possible while still remaining within the bounds of the control.
        /// </summary>
        public virtual void ZoomToFit()
        {
            // Resets the scroll minimum first. The scale is fitted to the longer side, then cut
            // back if the other side would overflow. ViewSize 400 by 200 in a 200 by 50 area gives
            // 50%; 200 × 0.5 = 100 is more than 50, so the factor becomes 25. The floored value
            // then passes through the Zoom setter's clamp.
            if (!ViewSize.IsEmpty)
            {
                AutoScrollMinSize = Size.Empty;

                double factor;
                Rectangle displayRect = GetInsideViewPort(true);


                if (ViewSize.Width > ViewSize.Height)
                {
                    factor = ((double)displayRect.Width / (double)ViewSize.Width) * 100.0;

                    if (displayRect.Height < ViewSize.Height * factor / 100.0)
                        factor = (double)displayRect.Height / (double)ViewSize.Height * 100.0;
                }
                else
                {
                    factor = ((double)displayRect.Height / (double)ViewSize.Height) * 100.0;

                    if (displayRect.Width < ViewSize.Width * factor / 100.0)
                        factor = (double)displayRect.Width / (double)ViewSize.Width * 100.0;
                }

                Zoom = (int)Math.Round(Math.Floor(factor));
            }
        }
        protected virtual int GetImageBorderOffset()
        {
            int result;

            // FixedSingle gives 1 and FixedSingleDropShadow gives the shadow size plus 1 (4 with
            // the default of 3); any other style gives 0.
            switch (ImageBorderStyle)
            {
                case ImageBoxBorderStyle.FixedSingle:
                    result = 1;
                    break;
                case ImageBoxBorderStyle.FixedSingleDropShadow:
                    result = DropShadowSize + 1;
                    break;
                default:
                    result = 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts a position to one that is based upon the displayed size of the control.
        /// </summary>
        /// <param name="position">The position to convert.</param>
        /// <returns>A <see cref="Point"/> that represents the converted position.</returns>
        protected Point AdjustPositionToSize(Point position)
        {
            // Truncates, then clamps each axis to the range from -(AutoScrollMinSize - minimap) up
            // to 0. With a minimum width of 500 and a minimap width of 200, -350 becomes -300 and
            // 20 becomes 0. If the minimum is smaller than minimap, the lower bound is positive
            // and the later check forces 0.
            int x = (int)position.X, y = (int)position.Y;

            if (x < -(AutoScrollMinSize.Width - minimap.Width))
                x = (int)-(AutoScrollMinSize.Width - minimap.Width);

            if (y < -(AutoScrollMinSize.Height - minimap.Height))
                y = (int)-(AutoScrollMinSize.Height - minimap.Height);

            if (x > 0)
                x = 0;

            if (y > 0)
                y = 0;

            return new Point(x, y);
        }
        protected virtual void AdjustLayout()
        {
            // Runs only while updateCount is zero. AutoSize takes priority; otherwise Normal mode
            // with AutoScroll recomputes the scroll minimum, and every other mode zooms to fit.
            if (AllowPainting)
            {
                if (AutoSize)
                    AdjustSize();

                else
                {
                    switch (SizeMode)
                    {
                        case ImageBoxSizeMode.Normal:
                            if (AutoScroll)
                                AdjustViewPort();
                            break;
                        default:
                            ZoomToFit();
                            break;
                    }
                }
                Invalidate();

            }
        }
        /// <summary>
        /// Empty hook called at the end of AdjustLayout; derived classes can repaint here.
        /// </summary>
        protected virtual void Invalidate()
        {
        }
        protected virtual void AdjustViewPort()
        {


            if (AutoScroll)
            {
                // The scroll minimum is the zoomed image size plus the 1 by 1 padding.
                if (!ViewSize.IsEmpty)
                    AutoScrollMinSize = new Size(ScaledImageWidth + Padding.Width, ScaledImageHeight + Padding.Height);
            }
        }

        protected virtual void AdjustSize()
        {
            // Size takes PreferredSize only when AutoSize is on and Dock is DockStyle.None.
            if (AutoSize && Dock == DockStyle.None)
                Size = PreferredSize;
        }
        /// <summary>
        /// Raises the <see cref="E:ZoomChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> containing the event data.</param>
        protected virtual void OnZoomChanged(EventArgs e)
        {
            // Layout is adjusted before handlers run, so they see the new sizes. The handler list
            // indexer yields null when nothing is registered, and the null-conditional call then
            // skips it.
            AdjustLayout();

            EventHandler handler = (EventHandler)Events[_eventZoomChanged];

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:Zoomed" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:ImageBoxZoomEventArgs" /> that contains the event data.</param>
        protected virtual void OnZoomed(ImageBoxZoomEventArgs e)
        {
            // Raised after ZoomChanged by SetZoom, with the old and new zoom values.
            EventHandler<ImageBoxZoomEventArgs> handler = (EventHandler<ImageBoxZoomEventArgs>)Events[_eventZoomed];

            handler?.Invoke(this, e);
        }

        public DrawingBrush GetBrushUsingGeometry( Point position) 
        {
            // Calling this also sets minimap to the start coordinates through
            // CreateSelectingGeometry.
            System.Windows.Media.GeometryDrawing sel = CreateSelectingGeometry(position);

            // DrawingBrush stretches the drawing over the area it fills by default, so the
            // selection drawing is scaled to whatever rectangle the brush paints.
            System.Windows.Media.DrawingBrush b = new  System.Windows.Media.DrawingBrush();
            
            b.Drawing = sel;

            return b;
        }

        public GeometryDrawing CreateSelectingGeometry(Point end)
        {
            GeometryDrawing dr = new GeometryDrawing();
            dr.Brush = Brushes.LightBlue;
            
            dr.Pen = new System.Windows.Media.Pen(Brushes.Gray, 1);
            GeometryGroup gg = new GeometryGroup();


          
           // A rectangle is added only when start has both coordinates strictly positive;
           // otherwise the group stays empty and the drawing shows nothing.
           if (start != null)
           {
                 if (start.Value.X > 0)
                   {
                        if (start.Value.Y > 0)
                        {
                            gg.Children.Add(new RectangleGeometry(
                                new System.Windows.Rect(start.Value, end)));
                                // minimap receives the start coordinates, not the rectangle size.
                                // Start (30,40) gives 30 by 40 until DrawMethod overwrites it with
                                // the selection size.
                                minimap = new Rectangle()
                                {
                                    Width = start.Value.X,
                                    Height = start.Value.Y
                                };
                        }
                     }              
           }
           
            dr.Geometry = gg;
            return dr;
        }

        private void DrawMethod(DrawingContext context, CanvasViewModel sender, MouseEventArgs e, Point position)
        {
            Brush brush = null;
            System.Windows.Media.Pen pen = null;

            // Null event args come from OnMouseUp and the context-change handler; they use the
            // fore pen. Without a toolbox, the view model's default file is opened and closed and
            // nothing is drawn.
            if (e == null)
            {
               brush = GetBrushUsingGeometry(position);

                   if (sender.Toolbox == null)
                    {
                        sender.OpenDefaultFile(sender.FullName);
                        sender.Open();
                        sender.Close(sender);
                        return;
                    }
                    
                    pen = sender.Toolbox.ForePen;

            }
            else
            {

                // The left button uses the fore pen and the right the back pen. With neither
                // pressed, brush and pen stay null, so DrawRectangle shows nothing, but the crop
                // area and image copy below still happen.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    brush = GetBrushUsingGeometry(position);
                    pen = sender.Toolbox.ForePen;

                
                }
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    brush = GetBrushUsingGeometry(position);

                    pen = sender.Toolbox.BackPen;
                }

            }
            // Reads start.Value, so callers must check start.HasValue first, as OnMouseMove and
            // GeometryBasedMouseMove do.
            Rect rect = new Rect(start.Value, position);

            if(rect.Width == 0 || rect.Height == 0)
            {
                return;
            }

            if(sender.EditedImage.CurrentLayer.Name.Equals("Layer 1") && !UIElement.IsVisibleProperty.IsValidValue(true))
            {
                return;
            }



            // Finds the first CropTool in the toolbox and remembers its index; if there is none,
            // one is appended and its index is the last slot.
            bool hasCrop = false;
            int indx = 0;
            foreach (ICanvasCallback cb in sender.Toolbox.Tools)
            {
                if(cb is CropTool)
                {
                    hasCrop = true;
                    break;
                }
                indx = indx + 1;
            }

            if(!hasCrop)
            {

                sender.Toolbox.Tools.Add(new CropTool());
                indx = sender.Toolbox.Tools.Count - 1;
            }

            (sender.Toolbox.Tools[indx] as CropTool).Rectangle =
            new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width +1, (int)rect.Height+1);

            // Draws the selection rectangle and sets minimap to its size.
            DrawMethod(context, start.Value, position, brush, pen );

            // The layer picture is scaled into the selection rectangle. Because it is drawn after
            // the rectangle, it covers the rectangle's fill.
            context.DrawImage(sender.EditedImage.CurrentLayer.Image, new Rect(start.Value, position));

            // For a hidden layer with this exact name and exactly two layers, the second layer
            // becomes current.
            if(sender.EditedImage.CurrentLayer.Name == "Image selected histogram")
            {
                if(!sender.EditedImage.CurrentLayer.Visible)
                {
                    var x1 = start.Value.X;
                    var y1 = start.Value.Y;
                    var y2 = position.Y;
                    var x2 = position.X;

                     
                    if(sender.EditedImage.Layers.Count == 2)
                    {
                        sender.EditedImage.CurrentLayer = sender.EditedImage.Layers[1];
                    }
                }
            }
            
            previousCoordinates = position;

        }
        public virtual Rectangle GetInsideViewPort(bool includePadding)
        {
            // A missing minimap is replaced by 1 by 1, so the viewport code always has a size to
            // work from.
            if (minimap == null)
            {
                minimap = new Rectangle()
                {
                    Width = 1,
                    Height =1
                };
            }

            // The inner viewport is minimap's size truncated to whole pixels.
            var width = (int)minimap.Width;
            var height = (int)minimap.Height;

            return new Rectangle()
            {
                Height = height,
                Width = width
            };

        }

        public virtual int DropShadowSize
        {
            get
            {
                return dropShadowSize;
            }
            set
            {
                // Stored only when changed; GetImageBorderOffset reads it for the drop-shadow
                // border style.
                if (DropShadowSize != value)
                {
                    dropShadowSize = value;

                }
            }
        }

        /// <summary>
        /// Gets the ideal size of the control, based upon the image view port.
        /// </summary>
        public Size PreferredSize
        {
            // With a snapshot present, this is the image viewport size, which also updates
            // LocationMiniMapInMap. Otherwise it is 16 by 16.
            get
            {
                if (original != null)
                {
                    var img = GetImageViewPort();
                    return new Size()
                    {
                        Height = img.Height,
                        Width = img.Width
                    };
                    
                }
                else
                {
                    return new Size()
                    {
                        Height = 16,
                        Width = 16
                    };
                }
            }
        }

        public virtual ImageBoxSizeMode SizeMode
        {
            get
            {
                return sizeMode;
            }
            set
            {
                // Only a real change runs OnSizeModeChanged, which redoes the layout and then
                // notifies handlers.
                if (SizeMode != value)
                {
                    sizeMode = value;

                    OnSizeModeChanged(EventArgs.Empty);
                }
            }
        }

        protected bool IsAnimating
        {
            get;
            set;
        }

        public bool AutoSize
        {
            get { return autosize; }
            set
            {
                // Changing the flag re-runs AdjustLayout, which returns early while updateCount
                // is non-zero.
                if (autosize != value)
                {
                    autosize = value;
                    AdjustLayout();
                }
            }
        }


        /// <summary>
        ///     Gets or sets the minimum size of the virtual control.
        /// </summary>
        /// <value>
        ///     The size of the the minimum size of the virtual control.
        /// </value>
        public Size AutoScrollMinSize
        {
            // Set to Size.Empty by ZoomToFit and to the padded scaled size by AdjustViewPort;
            // AdjustPositionToSize reads it as the scroll extent.
            get
            {
                return minSize;
            }
            set
            {
                minSize = value;
            }
        }

        public Size Size { get; set; } = new Size(0,0);

        protected System.ComponentModel.EventHandlerList Events
        {
            get
            {
                return events;
            }
        }

        public bool AutoScroll { get; set; } = true;

        public bool AutoCenter { get; private set; } = true;

        public virtual double ZoomFactor
        {
            get
            {
                // A non-positive zoom is reset to 100 through the setter and treated as 1.
                // Otherwise zoom 250 gives 2.5. The setter's clamp to MinZoom keeps this case out
                // unless MinZoom is set to zero or below.
                if (Zoom <= 0)
                {
                    Zoom = 100;
                    return 1;
                }
                else
                {
                    return Zoom / 100.0;
                }
            }
        }

        public virtual int Zoom
        {
            get { return zoom; }
            set
            {
                // A larger value is reported as ZoomIn, and any other value as ZoomOut. SetZoom
                // raises nothing when the clamped value equals the current one.
                SetZoom(value,
                    value > Zoom ? ImageBoxZoomActions.ZoomIn : ImageBoxZoomActions.ZoomOut,
                    ImageBoxActionSources.Unknown);
            }
        }

        public Size ViewSize
        {
            // Follows originalImageSize through GetImageSize; the setter keeps nothing, so
            // assignments have no effect on later reads.
            get { return GetImageSize(); }
            private set { }
        }

        public int MaxZoom { get; set; } = 400;

        public int MinZoom { get; set; } = 1;

        public override BitmapSource Icon
        {
            get
            {
                // A new BitmapImage is created on every read.
                return new BitmapImage(new Uri(documentPath, UriKind.RelativeOrAbsolute));
            }
        }

        protected virtual bool AllowPainting
        {
            get { return updateCount == 0; }
        }

        protected virtual int ScaledImageHeight
        {
            // Convert.ToInt32 rounds to the nearest even integer on halves, so a height of 201 at
            // 50% gives 100.
            get { return (Convert.ToInt32(ViewSize.Height * ZoomFactor)); }
        }

        protected virtual int ScaledImageWidth
        {
            get { return (Convert.ToInt32(ViewSize.Width * ZoomFactor)); }
        }
        private Size GetImageSize()
        {
            Size result;

            // Empty whenever the snapshot is null, as it is after OnMouseUp. A null
            // originalImageSize throws on access, which the catch also turns into Size.Empty.
            if (original != null)
            {
                try
                {
                    var img = originalImageSize;
                    result = new Size(img.Width, img.Height);
                }
                catch
                {
                    result = Size.Empty;
                }
            }
            else
            {
                result = Size.Empty;
            }

            return result;
        }

        /// <summary>
        /// Added to the scroll minimum and subtracted in the centring offset.
        /// </summary>
        private Size Padding = new Size(1, 1);

        private void SetZoom(int value, ImageBoxZoomActions actions, ImageBoxActionSources source)
        {
            int oldValue;

            oldValue = Zoom;

            // Clamps to MinZoom and MaxZoom before comparing, so 500 becomes 400 and 0 becomes 1.
            if (value < MinZoom)
                value = MinZoom;
            else if (value > MaxZoom)
                value = MaxZoom;

            // The old value is captured before the change. Both events fire only on a real change,
            // ZoomChanged first, then Zoomed with the old and new values.
            if (zoom != value)
            {
                zoom = value;

                OnZoomChanged(EventArgs.Empty);
                OnZoomed(new ImageBoxZoomEventArgs(actions, source, oldValue, Zoom));
            }
        }

        private void OnSizeModeChanged(EventArgs e)
        {
            // Layout is redone before handlers are called, so they observe the new mode's sizes.
            AdjustLayout();

            EventHandler handler = (EventHandler)Events[_eventSizeModeChanged];

            handler?.Invoke(this, e);
        }
    }
}
