/*
 * Tracks press and release points for both buttons, keeps a selection rectangle in
 * ImageHelper.CurrentImageRECT, and passes left-button input to an internal KaleidoscopeTool.
 * OnMouseDown resets per-gesture state and captures the layer bitmap. OnMouseMove first sends
 * moves past the layer's right or bottom edge through the scroll helpers, which may consume them.
 * It forwards the move and repaints the layer with a hand marker only when mouseHandlingMode is
 * None. The mode starts as Zooming, so SetNoneMouseHandlingMode or HandleEventWithScopeTool must
 * run before any repaint happens.
 */
using CodeImageViewer.ImageProcessing;
using CodeImageViewer.Model;
using CodeImageViewer.Tools;
using CodeImageViewer.ViewModel;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.Tools
{
    public class RenderingDefaultTool : ToolBase
    {
        private const int SCROLLBARWIDTH = 17;
        private const int SCROLLBARHEIGHT = 17;

        /// <summary>
        /// Holds the last move that got past the early returns in OnMouseMove. The scroll helpers
        /// compare it with the new position to tell direction, and they shift its X or Y by one.
        /// </summary>
        private System.Windows.Point previousCoordinates;
        private System.Windows.Point currentMousePosition;
        private System.Windows.Point leftStartPosition;
        private System.Windows.Point leftEndPosition;
        private System.Windows.Point end;
        private System.Windows.Point endW;
        private System.Windows.Point rightEndPosition;
        private System.Windows.Point startW;
        private System.Windows.Point rightStartPosition;
        /// <summary>
        /// Holds the press point of the current gesture. It is null after mouse up until
        /// DrawSelectionFrame fills it from leftStartPosition.
        /// </summary>
        private System.Windows.Point? start;
        private bool dragging;
        private bool cropping;
        private int deltaX;
        private int deltaY;
        private double contentOffsetX;
        private double contentOffsetY;
        private double contentMousePositionX;
        private double contentMousePositionY;
        /// <summary>
        /// Holds the layer bitmap captured at mouse down and is released at mouse up.
        /// </summary>
        private BitmapSource original;

        /// <summary>
        /// OnMouseMove returns before repainting unless this is None.
        /// </summary>
        private MouseHandlingMode mouseHandlingMode = MouseHandlingMode.Zooming;
        private string handPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\move.png");
        private string NameReset = string.Empty;
        private KaleidoscopeTool scopeTool = new KaleidoscopeTool();

        public override void OnMouseDown(CanvasViewModel sender, MouseButtonEventArgs e, System.Windows.Point position)
        {
            // A press made by code without event arguments, as ExpandedMapView's zoom scroller
            // makes, has no buttons to read.
            if (e == null)
            {
                return;
            }

            // Set before the layer check, so a press that returns early still leaves start set.
            start = position;

            // With no current layer, the first layer is selected and the press is consumed.
            // Nothing else runs for this press, so the selection starts on the next one.
            if (sender.EditedImage.CurrentLayer == null)
            {
                if (sender.EditedImage.Layers.Count > 0) sender.EditedImage.CurrentLayer = sender.EditedImage.Layers[0];
                e.Handled = true;
                return;
            }

            original = sender.EditedImage.CurrentLayer.Image;

            // Right is tested first, so a press with both buttons down ends any drag instead of
            // starting one.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                dragging = false;
                cropping = false;
                Mouse.SetCursor(Cursors.Arrow);
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.SetCursor(Cursors.Hand);
                dragging = true;
                cropping = true;
                System.Windows.Point imgPoint;
                // Turns the left press into an image point and a screen point. DrawSelectionFrame
                // then records a frame from start to that screen point, before endW is reset to
                // the raw press position further down.
                GetImageAndScreenPoints(sender, position, out imgPoint, out startW);
                end = imgPoint;
                endW = startW;
                DrawSelectionFrame();
            }

            // Left presses also reach the kaleidoscope tool while the right button is held, even
            // though the right-button branch above ran.
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.ChangedButton == MouseButton.Left))
                scopeTool.OnMouseDown(sender, e, position);

            deltaX = 0;
            deltaY = 0;
            contentOffsetX = 0;
            contentOffsetY = 0;
            contentMousePositionX = position.X;
            contentMousePositionY = position.Y;
            endW = position;

            if (e.ChangedButton == MouseButton.Left)
            {
                leftStartPosition = position;
            }
            else
            {
                rightStartPosition = position;
            }

            currentMousePosition = position;
        }

        public override void OnMouseUp(CanvasViewModel sender, MouseButtonEventArgs e, System.Windows.Point position)
        {
            Mouse.SetCursor(Cursors.Hand);
            if (e.ChangedButton == MouseButton.Left)
            {
                // Ends the drag while start is still set, then builds the expanded map from it. Only
                // a press that took the layer (original) also gave the kaleidoscope tool its start.
                HandleEventWithScopeTool(sender, e, position);
                if (original != null)
                    scopeTool.SetupExpandedMapViewFromLastLayer(sender, position);
                if (sender.Canvases.Count.Equals(0))
                {
                    NameReset = "name reset :" + sender.CurrentCanvas.EditedImage.FullName;
                }

                leftEndPosition = position;
            }
            else
            {
                rightEndPosition = position;
            }


            currentMousePosition = position;
            start = null;

            Mouse.SetCursor(Cursors.Arrow);
            original = null;
            if (e.ChangedButton == MouseButton.Left)
                scopeTool.OnMouseUp(sender, e, position);
        }

        public override void OnMouseMove(CanvasViewModel sender, MouseEventArgs e, System.Windows.Point position)
        {
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                // The else pairs with the inner if. With no current layer, the first layer is
                // chosen; only an image with no layers at all stops here.
                if (sender.EditedImage.CurrentLayer == null)
                    if (sender.EditedImage.Layers.Count > 0)
                        sender.EditedImage.CurrentLayer = sender.EditedImage.Layers[0];
                    else
                        return;

                // A pointer past the layer width, such as X 810 on an 800-wide layer, goes to
                // CounterIntuitiveHorizontalMoveHandled, which uses HandleVerticalScroll. A true
                // result returns before previousCoordinates is updated.
                if (position.X > sender.EditedImage.CurrentLayer.Image.Width)
                    if (CounterIntuitiveHorizontalMoveHandled(sender, e, position)) return;

                if (position.Y > sender.EditedImage.CurrentLayer.Image.Height)
                    if (CounterIntuitiveVerticalMoveHandled(sender, e, position)) return;

                if (sender.EditedImage.CurrentLayer == null)
                    return;

                // Right drags, and any move while the mode is not None, return here. This skips
                // the repaint, the delta update and the previousCoordinates update.
                if ((e.LeftButton == MouseButtonState.Pressed) && (mouseHandlingMode == MouseHandlingMode.None))
                {
                    // A drag pressed outside the canvas has no start; the pointer stands in for it.
                    System.Windows.Point startPosition = start ?? position, endPointFixed = position;
                    FixSizeOfSelection(sender, e, position, ref endPointFixed, ref startPosition);
                }
                else
                    return;

                // The layer is redrawn from itself, then the 16 by 16 hand marker is drawn with
                // its corner at the pointer. Because it comes after PushClip, only the part inside
                // the CreateSelectingGeometry square at the origin appears.
                sender.EditedImage.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)sender.EditedImage.CurrentLayer.Image.Width, (int)sender.EditedImage.CurrentLayer.Image.Height, (visual, context) =>
                {
                    context.DrawImage(sender.EditedImage.CurrentLayer.Image, new Rect(0, 0, sender.EditedImage.CurrentLayer.Image.Width, sender.EditedImage.CurrentLayer.Image.Height));
                    ChangeCursorToHandCursor(sender, e);
                    context.PushClip(CreateSelectingGeometry());
                    context.DrawImage(new BitmapImage(
                           new Uri(handPath, UriKind.RelativeOrAbsolute)),
                           new Rect(position, new System.Windows.Size(16, 16)));

                });

                // Distances truncate toward zero: start (10,10) and pointer (25.7,3.2) give deltaX
                // 15 and deltaY -6.
                if (start.HasValue)
                {
                    deltaX = (int)(position.X - start.Value.X);
                    deltaY = (int)(position.Y - start.Value.Y);
                }
            }
            previousCoordinates = position;
        }

        /// <summary>
        /// Maps a control-space point to image coordinates and back to a screen point, using the
        /// selection rectangle's size as the client area.
        /// </summary>
        internal void GetImageAndScreenPoints(CanvasViewModel sender, System.Windows.Point point, out System.Windows.Point imgPoint, out System.Windows.Point screenPoint)
        {
            ApiHelper.RECT rc = ImageHelper.CurrentImageRECT;

            // An empty or inverted width becomes 0 to 10, and the same goes for height. The
            // corrected rectangle is written back to ImageHelper.CurrentImageRECT for later
            // callers.
            if (rc.Right - rc.Left <= 0)
            {
                rc.Right = 10;
                rc.Left = 0;
            }
            if (rc.Bottom - rc.Top <= 0)
            {
                rc.Bottom = 10;
                rc.Top = 0;
            }

            ImageHelper.CurrentImageRECT = rc;

            var clientRectangle = new System.Windows.Shapes.Rectangle()
            {
                Width = rc.Right - rc.Left,
                Height = rc.Bottom - rc.Top
            };

            // On an axis where the client area is smaller than the zoomed image, the image origin
            // is AutoScrollPosition; otherwise the image is centred. The point is clamped to the
            // zoomed image's pixel range before the origin is removed and the zoom divided out.
            // Example: client 800 wide, image 200 wide at zoom 2 gives scaled width 400 and left
            // 200. X 500 maps to 150, while X 100 clamps to 200 and maps to 0.
            int scaledImageWidth = (int)(sender.EditedImage.Image.Width * sender.EditedImage.Zoom),
                scaledImageHeight = (int)(sender.EditedImage.Image.Height * sender.EditedImage.Zoom),
                left = clientRectangle.Width < scaledImageWidth ? (int)sender.AutoScrollPosition.X : ((int)clientRectangle.Width - scaledImageWidth) / 2,
                top = clientRectangle.Height < scaledImageHeight ? (int)sender.AutoScrollPosition.Y : ((int)clientRectangle.Height - scaledImageHeight) / 2,
                imagePointX = (int)Math.Min(Math.Max(left, point.X), left + scaledImageWidth - 1),
                imagePointY = (int)Math.Min(Math.Max(top, point.Y), top + scaledImageHeight - 1);

            imagePointX = (imagePointX - left) / sender.EditedImage.Zoom;
            imagePointY = (imagePointY - top) / sender.EditedImage.Zoom;

            imgPoint = new System.Windows.Point(imagePointX, imagePointY);

            // The screen point is rebuilt from the clamped image point, so it lies on the image
            // even for input outside it. It is passed to SetRectangeToScreen together with an
            // empty System.Drawing.Rectangle.
            screenPoint = sender.SetRectangeToScreen(new System.Drawing.Rectangle(), new System.Windows.Point(imagePointX * sender.EditedImage.Zoom + left, imagePointY * sender.EditedImage.Zoom + top));
        }

        /// <summary>
        /// Sets the mode to None, which enables forwarding in OnMouseMove, and paints the hand
        /// marker stretched over the selected area.
        /// </summary>
        internal void SetNoneMouseHandlingMode(CanvasViewModel sender, System.Drawing.RectangleF selectedArea)
        {
            System.Windows.Point startSelectedArea = new System.Windows.Point(selectedArea.X, selectedArea.Y);

            mouseHandlingMode = MouseHandlingMode.None;

            // If either side is under 10, both sides become 10, and each corner coordinate above
            // 10 moves back by 10. An area at (25,5) sized 4 by 30 becomes 10 by 10 at (15,5).
            if (selectedArea.Width < 10 || selectedArea.Height < 10)
            {
                startSelectedArea.X -= startSelectedArea.X > 10 ? 10 : 0;
                startSelectedArea.Y -= startSelectedArea.Y > 10 ? 10 : 0;
                selectedArea.Width = 10;
                selectedArea.Height = 10;
            }

            // Drawn through the same clip as in OnMouseMove, so only the part inside the 16 by 16
            // origin square shows. ChangeCursorToHandCursor does not read the null event args.
            sender.EditedImage.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)sender.EditedImage.CurrentLayer.Image.Width, (int)sender.EditedImage.CurrentLayer.Image.Height, (visual, context) =>
            {
                context.DrawImage(sender.EditedImage.CurrentLayer.Image, new Rect(0, 0, sender.EditedImage.CurrentLayer.Image.Width, sender.EditedImage.CurrentLayer.Image.Height));
                ChangeCursorToHandCursor(sender, null);
                context.PushClip(CreateSelectingGeometry());
                context.DrawImage(new BitmapImage(
                    new Uri(handPath, UriKind.RelativeOrAbsolute)),
                    new Rect(startSelectedArea, new System.Windows.Size(selectedArea.Width, selectedArea.Height)));
            });
        }

        /// <summary>
        /// Forwards the move to the kaleidoscope tool and returns a rectangle for it. By default
        /// the rectangle is 10 by 10 at the start, and a selection whose end shares an X or Y with
        /// its start is widened first.
        /// </summary>
        System.Drawing.Rectangle FixSizeOfSelection(CanvasViewModel sender, MouseEventArgs e, System.Windows.Point position, ref System.Windows.Point endPointFixed, ref System.Windows.Point startPosition)
        {
            var _endPointFixed = endPointFixed;

            int minSize = 10;
            System.Drawing.Rectangle rectangeForKaleidoscopeDrawing = new
                System.Drawing.Rectangle(new System.Drawing.Point((int)startPosition.X, (int)startPosition.Y),
                    new System.Drawing.Size(minSize, minSize));

            // In this case the end turns into sizes, with each size below 10 raised to 10. The
            // start moves to 10 above and left of the pointer and replaces the pointer. Example:
            // start (50,50), end (50,80) and pointer (60,90) give a rectangle at (50,80) sized 10
            // by 30. NormalizePoints then leaves start (10,30) and end (50,80) in the ref
            // parameters.
            if (_endPointFixed.X == startPosition.X || _endPointFixed.Y == startPosition.Y)
            {
                _endPointFixed.X = _endPointFixed.X - startPosition.X < minSize ? minSize : _endPointFixed.X - startPosition.X;
                _endPointFixed.Y = _endPointFixed.Y - startPosition.Y < minSize ? minSize : _endPointFixed.Y - startPosition.Y;

                startPosition.X = position.X - minSize;
                startPosition.Y = position.Y - minSize;

                rectangeForKaleidoscopeDrawing = new
                    System.Drawing.Rectangle(new System.Drawing.Point((int)startPosition.X, (int)startPosition.Y),
                        new System.Drawing.Size((int)_endPointFixed.X, (int)_endPointFixed.Y));

                position = startPosition;
            }

            NormalizePoints(ref startPosition, ref _endPointFixed);

            endPointFixed = _endPointFixed;

            scopeTool.OnMouseMove(sender, e, position);

            return rectangeForKaleidoscopeDrawing;
        }

        /// <summary>
        /// Called only after OriginalSource was found to be a RepeatButton. The move is consumed,
        /// and focus moves up, only when the button is exactly 17 high, the SCROLLBARHEIGHT value.
        /// </summary>
        private static bool HandleRepeatButtonHorizontalMove(MouseEventArgs e)
        {
            bool eventHandled = false;
            var repeatButton = e.OriginalSource as RepeatButton;
            var height = repeatButton.ActualHeight;
            var width = repeatButton.ActualWidth;
            var position = e.GetPosition(repeatButton);

            if (height == SCROLLBARHEIGHT)
            {
                repeatButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                eventHandled = true;
            }

            return eventHandled;
        }

        /// <summary>
        /// Same as the horizontal version, but tests for a width of exactly 17, the SCROLLBARWIDTH
        /// value.
        /// </summary>
        private static bool HandleRepeatButtonVerticalMove(MouseEventArgs e)
        {
            bool eventHandled = false;

            var repeatButton = e.OriginalSource as RepeatButton;
            var height = repeatButton.ActualHeight;
            var width = repeatButton.ActualWidth;
            var position = e.GetPosition(repeatButton);

            if (width == SCROLLBARWIDTH)
            {
                repeatButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                eventHandled = true;
            }
            return eventHandled;
        }

        /// <summary>
        /// If a drag is active, it consumes the event and records the frame from start to endW in
        /// ImageHelper.CurrentImageRECT. In every case it clears the flags and sets the mode to
        /// None, which lets later left drags through.
        /// </summary>
        private void HandleEventWithScopeTool(CanvasViewModel sender, MouseButtonEventArgs e, System.Windows.Point position)
        {
            if (dragging)
            {
                dragging = cropping = false;

                e.Handled = true;

                var device = e.StylusDevice;

                DrawSelectionFrame();

                var rc = ImageHelper.CurrentImageRECT;

                System.Windows.Point pt1 = new System.Windows.Point(rc.Left, rc.Top);
                System.Windows.Point pt2 = new System.Windows.Point(rc.Right, rc.Bottom);

                NormalizePoints(ref pt1, ref pt2);

                new System.Drawing.Rectangle((int)pt1.X, (int)pt1.Y, (int)pt2.X - (int)pt1.X + 1, (int)pt2.Y - (int)pt1.Y + 1);
            }

            dragging = false;
            cropping = false;
            mouseHandlingMode = MouseHandlingMode.None;
        }

        /// <summary>
        /// Sorts each axis so pt1 is top-left and pt2 bottom-right: (30,5) and (10,20) become
        /// (10,5) and (30,20). The copies are needed because pt1 is overwritten before pt2 is
        /// computed.
        /// </summary>
        private void NormalizePoints(ref System.Windows.Point pt1, ref System.Windows.Point pt2)
        {
            var tempPoint1 = pt1;
            var tempPoint2 = pt2;
            pt1.X = Math.Min(tempPoint1.X, tempPoint2.X);
            pt1.Y = Math.Min(tempPoint1.Y, tempPoint2.Y);
            pt2.X = Math.Max(tempPoint1.X, tempPoint2.X);
            pt2.Y = Math.Max(tempPoint1.Y, tempPoint2.Y);
        }

        /// <summary>
        /// Stores the frame between start and endW with Right and Bottom one past the larger
        /// coordinates. Start (10,10) and endW (4,30) give Left 4, Top 10, Right 11 and Bottom 31.
        /// A null start is filled from leftStartPosition and stays filled.
        /// </summary>
        private void DrawSelectionFrame()
        {
            if (start == null) start = leftStartPosition;

            System.Windows.Point pt1 = (System.Windows.Point)start;

            System.Windows.Point pt2 = endW;

            NormalizePoints(ref pt1, ref pt2);

            ImageHelper.CurrentImageRECT = new ApiHelper.RECT
            {
                Left = (int)pt1.X,
                Top = (int)pt1.Y,
                Right = (int)pt2.X + 1,
                Bottom = (int)pt2.Y + 1
            };
        }

        /// <summary>
        /// Runs for moves below the bottom edge. If Y did not grow, HandleHorizontalScroll decides,
        /// and the result is true when it marks the event handled. If Y grew, previousCoordinates.Y
        /// drops by one and the result is false.
        /// </summary>
        private bool CounterIntuitiveVerticalMoveHandled(CanvasViewModel sender, MouseEventArgs e, Point position)
        {
            bool eventHandled = false;

            if (previousCoordinates.Y >= position.Y)
            {
                position = HandleHorizontalScroll(sender, e, position);
                if (e.Handled) return true;
            }
            else
            {
                previousCoordinates.Y--;
            }

            return eventHandled;
        }

        /// <summary>
        /// Mirror of the vertical check for moves past the right edge: it compares X and delegates
        /// to HandleVerticalScroll.
        /// </summary>
        private bool CounterIntuitiveHorizontalMoveHandled(CanvasViewModel sender, MouseEventArgs e, Point position)
        {
            bool eventHandled = false;
            if (previousCoordinates.X >= position.X)
            {
                position = HandleVerticalScroll(sender, e, position);
                if (e.Handled) return true;
            }
            else
            {
                previousCoordinates.X--;
            }

            return eventHandled;
        }

        /// <summary>
        /// Reached only when X did not grow. An unchanged X lets the source control decide, while a
        /// smaller X always marks the event handled. previousCoordinates.X rises by one either way.
        /// </summary>
        private System.Windows.Point HandleVerticalScroll(CanvasViewModel sender, MouseEventArgs e, System.Windows.Point position)
        {
            if (previousCoordinates.X == position.X)
            {
                e.Handled = HandleRepaintForVerticalScroll(sender, e);
            }
            else
            {
                e.Handled = true;
            }

            previousCoordinates.X++;
            return position;
        }

        /// <summary>
        /// Mirror for Y: an unchanged Y lets HandleRepaintForHorizontalScroll decide, a smaller Y
        /// is always handled, and previousCoordinates.Y rises by one.
        /// </summary>
        private System.Windows.Point HandleHorizontalScroll(CanvasViewModel sender, MouseEventArgs e, System.Windows.Point position)
        {
            if (previousCoordinates.Y == position.Y)
            {
                e.Handled = HandleRepaintForHorizontalScroll(sender, e);
            }
            else
            {
                e.Handled = true;
            }

            previousCoordinates.Y++;

            return position;
        }

        /// <summary>
        /// A Thumb or RepeatButton source may consume the event. Any other source only refreshes
        /// the ZoomAndPan offsets and is never consumed.
        /// </summary>
        private bool HandleRepaintForHorizontalScroll(CanvasViewModel sender, MouseEventArgs e)
        {
            bool eventHandled = false;

            if (e.OriginalSource is Thumb)
                eventHandled = HandleThumbHorizontalMove(e);
            else if (e.OriginalSource is RepeatButton)
                eventHandled = HandleRepeatButtonHorizontalMove(e);
            else
                GetZoomOrPanInformation(e, "horizontal");

            return eventHandled;
        }

        private bool HandleRepaintForVerticalScroll(CanvasViewModel sender, MouseEventArgs e)
        {
            bool eventHandled = false;

            if (e.OriginalSource is Thumb)
                eventHandled = HandleThumbVerticalMove(e);
            else if (e.OriginalSource is RepeatButton)
                eventHandled = HandleRepeatButtonVerticalMove(e);
            else
                GetZoomOrPanInformation(e, "vertical");

            return eventHandled;
        }

        /// <summary>
        /// Consumes the move when the previous X is greater than the pointer X taken relative to
        /// the thumb, and the thumb is exactly 17 high.
        /// </summary>
        private bool HandleThumbHorizontalMove(MouseEventArgs e)
        {
            bool eventHandled = false;
            var thumb = e.OriginalSource as Thumb;
            var height = thumb.ActualHeight;
            var width = thumb.ActualWidth;
            var position = e.GetPosition(thumb);

            if ((previousCoordinates.X > position.X) && (height == SCROLLBARHEIGHT))
            {
                thumb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                eventHandled = true;
            }

            return eventHandled;
        }

        /// <summary>
        /// Same test on Y, for a thumb exactly 17 wide.
        /// </summary>
        private bool HandleThumbVerticalMove(MouseEventArgs e)
        {
            bool eventHandled = false;
            var thumb = e.OriginalSource as Thumb;
            var height = thumb.ActualHeight;
            var width = thumb.ActualWidth;
            var position = e.GetPosition(thumb);

            if ((previousCoordinates.Y > position.Y) && (width == SCROLLBARWIDTH))
            {
                thumb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                eventHandled = true;
            }

            return eventHandled;
        }

        /// <summary>
        /// Acts only on a ZoomAndPanControl source. An offset strictly between 1 and 2 on the
        /// checked axis snaps to 0, so 1.4 becomes 0 while 1.0 and 2.0 stay. Both offsets and the
        /// last press or release point are then copied into the fields.
        /// </summary>
        private void GetZoomOrPanInformation(MouseEventArgs e, string direction)
        {
            if (!(e.OriginalSource is ZoomAndPan.ZoomAndPanControl))
                return;

            var control = (e.OriginalSource as ZoomAndPan.ZoomAndPanControl);
            if (direction == "vertical")
                if ((control.ContentOffsetX > 1) && (control.ContentOffsetX < 2))
                    control.ContentOffsetX = 0;

            contentOffsetX = control.ContentOffsetX;

            if (direction == "horizontal")
                if ((control.ContentOffsetY > 1) && (control.ContentOffsetY < 2))
                    control.ContentOffsetY = 0;

            contentOffsetY = control.ContentOffsetY;

            contentMousePositionX = currentMousePosition.X;
            contentMousePositionY = currentMousePosition.Y;
        }

        private void ChangeCursorToHandCursor(object sender, MouseEventArgs args)
        {
            Mouse.SetCursor(Cursors.Hand);
        }

        /// <summary>
        /// Returns a group holding a single 16 by 16 square at the origin, used as the clip for the
        /// hand marker. Only the group is returned, not the brush and pen set around it.
        /// </summary>
        private GeometryGroup CreateSelectingGeometry()
        {
            var drawingBrush = new DrawingBrush();
            var geometryDrawing = new GeometryDrawing();

            geometryDrawing.Brush = Brushes.LightBlue;
            geometryDrawing.Pen = new Pen(Brushes.Gray, 1.0);

            var group1 = new GeometryGroup();

            group1.Children.Add(new RectangleGeometry(new Rect(0, 0, 16, 16)));
            geometryDrawing.Geometry = group1;
            drawingBrush.Drawing = geometryDrawing;
            return group1;
        }

        public override BitmapSource Icon
        {
            get
            {
                return new BitmapImage(
                    new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\document.png"), UriKind.RelativeOrAbsolute));
            }
        }
    }
}
