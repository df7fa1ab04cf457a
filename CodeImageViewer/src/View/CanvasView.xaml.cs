/*
 * Shows the edited image inside a zoom-and-pan control wrapped by a scroll viewer, and turns
 * mouse, wheel, key and outside scroll events into zoom steps, pans, scroll bar moves and
 * selection drags. One field, mouseHandlingMode, works as a state machine shared by every handler:
 * press handlers pick a mode, move handlers act on it, and release handlers finish the gesture and
 * mostly set it back to None. Handlers added to the whole view with handledEventsToo run after the
 * XAML handlers on the zoom control for the same click, and both share origContentMouseDownPoint,
 * start and mouseButtonDown. The scroller, parent grid and zoom control sizes are kept tied to the
 * content size plus one scroll bar thickness. On panning releases a selected rectangle is passed
 * to the current canvas view model and to a select-image form taken from the selection canvas.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CodeImageViewer.Model;
using CodeImageViewer.ViewModel;
using Painting;
using ZoomAndPan;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Drawing.Size;
using ScrollEventArgs = System.Windows.Forms.ScrollEventArgs;

namespace CodeImageViewer.View
{
    public partial class CanvasView
    {
        /// <summary>
        /// Scroll bar thickness in device-independent pixels, used both to size the scroller and to
        /// spot scroll bar parts by their actual width or height. Both constants are 17, so the
        /// places that add the height constant to a width give the same result either way; changing
        /// only one of them would change that.
        /// </summary>
        private const int SCROLLBARWIDTH = 17;
        private const int SCROLLBARHEIGHT = 17;

        /// <summary>
        /// Gesture state read by every handler: press, wheel and move handlers set it, and release
        /// handlers act on it and usually reset it to None.
        /// </summary>
        private MouseHandlingMode mouseHandlingMode;
        /// <summary>
        /// Last pointer position relative to this view, stored by UpdateMousePosition.
        /// </summary>
        private Point mousePointLocation;
        /// <summary>
        /// Pending press point, or null when none is pending. editedImage_MouseDown stores it in
        /// editedImage coordinates, while zoomAndPanControl_MouseDown and CreateSelectedRectangle
        /// store content coordinates; editedImage_MouseUp takes it and clears it.
        /// </summary>
        private Point? start;
        private Point origZoomAndPanControlMouseDownPoint;
        /// <summary>
        /// Anchor in content coordinates. Panning measures movement from it, snapping targets it,
        /// and the scroll bar checks compare against it. Presses, wheel events and
        /// GetZoomingStartValue overwrite it.
        /// </summary>
        private Point origContentMouseDownPoint;
        /// <summary>
        /// Button of the latest press. Release handlers use it to choose between zooming in and
        /// out, and between panning and resetting.
        /// </summary>
        private MouseButton mouseButtonDown;
        /// <summary>
        /// Select-image form from SelectionCanvas. One panning release creates it and the next one
        /// uses it and clears it, so creation and use alternate.
        /// </summary>
        private SelectImageForm imageLab;

        public CanvasView()
        {
            InitializeComponent();
            // Registered with handledEventsToo set to true, so these run for every mouse event in
            // the view even after the zoom control's own handlers have marked it handled. Because
            // the zoom control is the inner element, its XAML handlers run first for the same
            // click.
            AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(editedImage_MouseDown), true);
            AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(editedImage_MouseUp), true);
            AddHandler(Mouse.MouseMoveEvent, new MouseEventHandler(editedImage_MouseMove), true);
            // Each Scroll event from this scroll source becomes one zoom step followed by a snap.
            AppViewModel.VScrollMemory.Scroll += VScrollMemory_Scroll;
        }

        /// <summary>
        /// Sizes the scroller to the content plus 16, the grid one pixel smaller than the scroller
        /// and the zoom control one pixel larger, then scrolls back to the origin. Example: content
        /// 800x600 gives a scroller of 816x616, a grid of 815x615 and a zoom control of 817x617. It
        /// is used as the main window's SizeChanged handler and is also called directly with null
        /// arguments, which works because e is never read.
        /// </summary>
        internal void PropertiesWindowResized(object sender, SizeChangedEventArgs e)
        {
           var contentWidth = content.Width;
           var contentHeight = content.Height;
           scroller.Width = contentWidth + SCROLLBARHEIGHT - 1;
           scroller.Height = contentHeight + SCROLLBARWIDTH - 1;
           var grid = Parent as Grid;
            if (grid != null)
            {
                grid.Width = scroller.Width - 1;
                grid.Height = scroller.Height - 1;
            }
            scroller.ScrollToVerticalOffset(0);
            scroller.ScrollToHorizontalOffset(0);
            var parentContent = content.Parent as ZoomAndPanControl;
            if (parentContent != null)
            {
                parentContent.Width = scroller.Width + 1;
                parentContent.Height = scroller.Height + 1;
            }
        }

        private void VScrollMemory_Scroll(object sender, ScrollEventArgs e)
        {
            // A falling value zooms out. A rising or equal value zooms in.
            if (e.OldValue > e.NewValue)
                HandleZoomOutSnapTo(e);
            else
                HandleZoomInSnapTo(e);
        }

        private void HandleZoomInSnapTo(ScrollEventArgs e)
        {
           // The anchor must be loaded before the zoom so that the snap that follows targets the
           // pending press point.
           GetZoomingStartValue();
           ZoomIn();
           ZoomDoingAnimatedSnapTo(e);
        }

        private void HandleZoomOutSnapTo(ScrollEventArgs e)
        {
            GetZoomingStartValue();
            ZoomOut();
            ZoomDoingAnimatedSnapTo(e);
        }

        private void ZoomDoingAnimatedSnapTo(ScrollEventArgs e)
        {
            // Always snaps to the anchor and ends the zoom mode. For values of 1 or less, or 100
            // or more, it then also animates a scale-to-fit. Example: NewValue 50 returns after
            // the snap; NewValue 100 also fits the content.
            zoomAndPanControl.SnapTo(origContentMouseDownPoint);
            mouseHandlingMode = MouseHandlingMode.None;
            if (e.NewValue > 1 && e.NewValue < 100)
                return;
            zoomAndPanControl.AnimatedScaleToFit();
        }

        private void GetZoomingStartValue()
        {
            // With no pending press the previous anchor is kept. The Zooming mode set here is
            // cleared again by ZoomDoingAnimatedSnapTo.
            if (start != null)
            {
                origContentMouseDownPoint = (Point) start;
            }
            mouseHandlingMode = MouseHandlingMode.Zooming;
        }

        private void OnSent_KeyDownValue(object sender, KeyboardEventArgs e)
        {
        } 
        
        /// <summary>
        /// Runs for every press in the view. It records the press point in image coordinates and
        /// forwards it to the view model. Shift with the left or right button selects panning and
        /// Ctrl selects zooming; Shift wins when both are held. Otherwise a plain left press may be
        /// taken by scroll bar handling. The mouse is captured whenever the resulting mode is not
        /// None, and that mode may have been left over from an earlier event.
        /// </summary>
        private void editedImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var model = DataContext as CanvasViewModel;
            if (model != null)
            {
                start = e.GetPosition(editedImage);
                model.OnMouseDown(this, e, ((Point)start));
            }
            // Must run before the branches below, because it stores the button that the third
            // branch tests.
            SetStartupInformationFocus(e);

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                SetMouseModeToPanelMode();
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                SetMouseModeToZoomingMode();
            }
            else if(mouseButtonDown == MouseButton.Left)
            {
                HandleScrollBarMovementEvent(sender, e);
                // Scroll bar handling marked the click handled, so the method returns before
                // capturing the mouse and the bar keeps its own behaviour.
                if (e.Handled)
                    return;
            }
            
            if (mouseHandlingMode == MouseHandlingMode.None)
                return;
            zoomAndPanControl.CaptureMouse();            
            e.Handled = true; 
        }  

        /// <summary>
        /// Gives the content keyboard focus and sizes the scroller to the content plus 16 and the
        /// grid one pixel smaller. Example: content 800 wide gives a scroller of 816 and a grid of
        /// 815. Only events raised by the zoom control go on to the view-size check.
        /// </summary>
        private void SetStartupInformationFocus(object sender,MouseEventArgs e)
        {
            content.Focus();
            Keyboard.Focus(content);
            scroller.Width = content.Width + 16;
            scroller.Height = content.Height + 16;
            var grid = Parent as Grid;
            if ((grid != null))
            {
                grid.Width = scroller.Width - 1;
                grid.Height = scroller.Height - 1;
            }
            if (sender is ZoomAndPanControl)
                CheckViewSize(e);
        }

        private void SetStartupInformationFocus(MouseButtonEventArgs e)
        {
            content.Focus();
            Keyboard.Focus(content);
            // A null argument leaves the remembered button unchanged.
            if(e!=null)
                mouseButtonDown = e.ChangedButton; 
        }

        private void CheckViewSize(MouseEventArgs e)
        {
            // Both anchors are reset to the current pointer before the offsets are read.
            origZoomAndPanControlMouseDownPoint = e.GetPosition(zoomAndPanControl);
            origContentMouseDownPoint = e.GetPosition(content);
            Vector dragOffset = e.GetPosition(content) - origContentMouseDownPoint;
            zoomAndPanControl.ContentOffsetX -= dragOffset.X;
            zoomAndPanControl.ContentOffsetY -= dragOffset.Y;
            // The image-size pass runs only when both content offsets are exactly zero.
            if (!zoomAndPanControl.ContentOffsetX.Equals(0) || !zoomAndPanControl.ContentOffsetY.Equals(0))
                return;
            RedrawImageSize(e);
        }

        /// <summary>
        /// Returns true only in the first-layout case, when the scroller has no explicit Width or
        /// Height. That branch hooks window resizes, sizes the scroller, grid and bars, caps the
        /// window width and selects panning. Otherwise it re-lays out oversized content, grows the
        /// zoom control to at least the scroller size plus one, sets the mode to None and returns
        /// false. With no main window it marks the event handled and returns false.
        /// </summary>
        private bool RedrawImageSize(MouseEventArgs e)
        {
            // double.Equals treats NaN as equal to NaN, unlike ==, so this detects a Width or
            // Height that was never set.
            var change = scroller.Width.Equals(double.NaN) || scroller.Height.Equals(double.NaN);
            if (Application.Current.MainWindow == null)
            {
                e.Handled = true;
                return false;
            }
            // Lets the main window follow the sizes set below.
            Application.Current.MainWindow.SizeToContent = SizeToContent.WidthAndHeight;
            if (change)
            {
                Application.Current.MainWindow.SizeChanged += PropertiesWindowResized;
                scroller.Width = content.Width + SCROLLBARHEIGHT - 1;
                scroller.Height = content.Height + SCROLLBARWIDTH - 1;
                scroller.InvalidateScrollInfo();
                var grid = Parent as Grid;
                if ((grid != null))
                {
                    grid.Width = scroller.Width - 1;
                    grid.Height = scroller.Height - 1;
                }
                scroller.ScrollToVerticalOffset(0);
                scroller.ScrollToHorizontalOffset(0);
                scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                // Caps the window at 100 pixels wider than it is now. Example: a width of 1000
                // gives a MaxWidth of 1100.
                Application.Current.MainWindow.MaxWidth = Application.Current.MainWindow.Width + 100;
                mouseHandlingMode = MouseHandlingMode.Panning;
                return change;
            }
            var grid1 = Parent as Grid;
            // && binds tighter than ||, so this re-lays out when the width is off the
            // scroller-derived value and wider than the grid, or when the same holds for the
            // height. Example: content 900 wide, scroller 816 and grid 815: 900 differs from 832
            // and exceeds 815, so it resizes.
            if (grid1 != null && ((content.Width != scroller.Width + SCROLLBARHEIGHT - 1) && content.Width > grid1.Width || (content.Height != scroller.Height + SCROLLBARWIDTH - 1) && content.Height > grid1.Height))
            {
             // Null arguments are fine here because PropertiesWindowResized never reads them.
             PropertiesWindowResized(this, null);
             scroller.ScrollToVerticalOffset(0);
             scroller.ScrollToHorizontalOffset(0);
            }
            var parent = content.Parent as ZoomAndPanControl;
            // Both lookups resolve to the same content parent. Width and height are only ever
            // grown here, never shrunk.
            if (parent != null && parent.Width < scroller.Width + 1)
            {
                parent.Width = scroller.Width + 1;
            }
            var zoomAndPanControl = content.Parent as ZoomAndPanControl;
            if (zoomAndPanControl != null && zoomAndPanControl.Height < scroller.Height + 1)
            {
                zoomAndPanControl.Height = scroller.Height + 1;
            }
            mouseHandlingMode = MouseHandlingMode.None;
            return false;
        }

        private void HandleScrollBarMovementEvent(object sender, MouseButtonEventArgs e)
        {
            // Acts only when an earlier move over a thumb or repeat button, or a wheel event,
            // already chose a scroll bar mode. Any other mode falls through untouched.
            if (mouseHandlingMode == MouseHandlingMode.UsingVScrollBar)
                CheckOutVerticalBoundaryControl(sender, e);
            else if (mouseHandlingMode == MouseHandlingMode.UsingHScrollBar)
                CheckOutHorizontalBoundaryControl(sender, e); 
        }

        private void CheckOutHorizontalBoundaryControl(object sender, MouseButtonEventArgs e)
        {
            // A hit on a Shapes.Rectangle goes to the size check. A hit on a Border ends scroll
            // bar handling at once.
            if (e.OriginalSource is Rectangle)
                ScrollerHandleHorizontalScrollBarMovement(sender, e);
            else if (e.OriginalSource is Border)
                HandleBorderControlEvent(sender, e);
        }

        private void CheckOutVerticalBoundaryControl(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Rectangle)
                ScrollerHandleVerticalScrollBarMovement(sender, e);
            else if (e.OriginalSource is Border)
                HandleBorderControlEvent(sender, e);
        }

        private void HandleBorderControlEvent(object sender, MouseButtonEventArgs e)
        {
            // Clearing the mode and marking the event handled makes editedImage_MouseDown return
            // without capturing the mouse.
            mouseHandlingMode = MouseHandlingMode.None;
            ChangeCursorToArrowCursor(sender, e);
            e.Handled = true; 
        }

        private void SetMouseModeToZoomingMode()
        {
            mouseHandlingMode = MouseHandlingMode.Zooming;
        }

        private void SetMouseModeToPanelMode()
        {
            mouseHandlingMode = MouseHandlingMode.Panning;
        }

        private void ScrollerHandleHorizontalScrollBarMovement(object sender, MouseButtonEventArgs e)
        {
            // A rectangle 17 high counts as part of the horizontal bar. It acts only when the
            // rectangle's width differs from the anchor X, and stores that width there. Example: a
            // rectangle 300 wide with anchor X 120 sets anchor X to 300, clears the mode and
            // handles the event; a second click on the same rectangle then changes nothing.
            var height = (e.OriginalSource as Rectangle).ActualHeight;
            var width = (e.OriginalSource as Rectangle).ActualWidth;
            if (height != SCROLLBARWIDTH || width == origContentMouseDownPoint.X)
                return;
            origContentMouseDownPoint.X = width;
            mouseHandlingMode = MouseHandlingMode.None;
            ChangeCursorToArrowCursor(sender, e);
            e.Handled = true;
        }

        private void ScrollerHandleVerticalScrollBarMovement(object sender, MouseButtonEventArgs e)
        {
            // The mirror of the horizontal check: a width of 17 marks the vertical bar.
            var height = (e.OriginalSource as Rectangle).ActualHeight;
            var width = (e.OriginalSource as Rectangle).ActualWidth;
            if (width != SCROLLBARHEIGHT || height == origContentMouseDownPoint.Y)
                return;
            origContentMouseDownPoint.Y = height;
            mouseHandlingMode = MouseHandlingMode.None;
            ChangeCursorToArrowCursor(sender, e);
            e.Handled = true;
        }

        private void ChangeCursorToArrowCursor(object sender, MouseEventArgs args)
        {
            Mouse.SetCursor(Cursors.Arrow);
        }

        private void editedImage_MouseMove(object sender, MouseEventArgs e)
        {
            var model = DataContext as CanvasViewModel;
            if (model != null)
            {
                // Moves over bar thumbs or repeat buttons only switch to a scroll bar mode. A
                // recognised part leaves the event unhandled so the bar keeps working; an
                // unrecognised one marks it handled.
                if (e.OriginalSource is Thumb || e.OriginalSource is RepeatButton)
                {
                    e.Handled = !editedImage_ThumbMovement(sender, e);
                    return;
                }
                // Moves are not forwarded to the view model while zooming.
                if(mouseHandlingMode!=MouseHandlingMode.Zooming)
                    model.OnMouseMove(this, e, e.GetPosition(editedImage));
            }
            if (mouseHandlingMode != MouseHandlingMode.Panning)
                return;
            // The anchor is not updated during the pan: shifting the offset moves the content
            // under the pointer, so the pointer's content position returns to the anchor. Example:
            // anchor (100,50) and pointer (110,45) lower the X offset by 10 and raise the Y offset
            // by 5.
            Vector dragOffset = e.GetPosition(content) - origContentMouseDownPoint;
            zoomAndPanControl.ContentOffsetX -= dragOffset.X;
            zoomAndPanControl.ContentOffsetY -= dragOffset.Y;
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when the part's size identifies its bar. For a thumb, width 17 means
        /// vertical and is checked before height; for a repeat button, height 17 means horizontal
        /// and is checked first. A part matching neither size returns false.
        /// </summary>
        private bool editedImage_ThumbMovement(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Thumb)
            {
                var thumb = e.OriginalSource as Thumb;
                if (thumb.ActualWidth == SCROLLBARWIDTH)
                {
                    HandleVerticalScrollbarEventWithUIControl(thumb, e);
                    return true;
                }
                if (thumb.ActualHeight == SCROLLBARHEIGHT)
                {
                    HandleHorizontalScrollbarEventWithUIControl(thumb, e);
                    return true;
                }
            }
            else if (e.OriginalSource is RepeatButton)
            {
                var repeatButton = e.OriginalSource as RepeatButton;
                if (repeatButton.ActualHeight == SCROLLBARHEIGHT)
                {
                    HandleHorizontalScrollbarEventWithUIControl(repeatButton, e);
                    return true;
                }
                if (repeatButton.ActualWidth == SCROLLBARWIDTH)
                {
                    HandleVerticalScrollbarEventWithUIControl(repeatButton, e);
                    return true;
                }
            }
            return false;
        }

        private void SetHandlingModeToHrzntlScrllBarMode()
        {
            mouseHandlingMode = MouseHandlingMode.UsingHScrollBar;
        }

        private void SetHandlingModeToVrtclScrllBarMode()
        {
            mouseHandlingMode = MouseHandlingMode.UsingVScrollBar;
            
        }

        /// <summary>
        /// Each of these four overloads sets a scroll bar mode and moves keyboard focus up and away
        /// from the bar part, so the next press on the view goes through
        /// HandleScrollBarMovementEvent.
        /// </summary>
        private void HandleVerticalScrollbarEventWithUIControl(RepeatButton repeatControl, MouseEventArgs e)
        {
            e.GetPosition(repeatControl);           
            SetHandlingModeToVrtclScrllBarMode();
            repeatControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
        }

        private void HandleHorizontalScrollbarEventWithUIControl(RepeatButton repeatControl, MouseEventArgs e)
        {
            e.GetPosition(repeatControl);  
            SetHandlingModeToHrzntlScrllBarMode();
            repeatControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
        }

        private void HandleHorizontalScrollbarEventWithUIControl(Thumb thumbControl, MouseEventArgs e)
        {
            e.GetPosition(thumbControl);  
            SetHandlingModeToHrzntlScrllBarMode();
            thumbControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
        }

        private void HandleVerticalScrollbarEventWithUIControl(Thumb thumbControl, MouseEventArgs e)
        {
            e.GetPosition(thumbControl); 
            SetHandlingModeToVrtclScrllBarMode();
            thumbControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
        }

        private void editedImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var mouseDownPoint = new Point();
            var model = DataContext as CanvasViewModel;
             // mouseDownPoint stays (0,0) when no press is pending. The pending point is consumed here
             // either way.
             if (start != null)
            {
                mouseDownPoint = (Point) start;
                start = null;
            }
            // With a view model present and no scroll bar mode, every release forwards to the
            // model, switches to DraggingRectangles and shows the selection canvas. Because of
            // that, the zoom and pan branches below take effect only when DataContext is not a
            // CanvasViewModel.
            if (model != null && mouseHandlingMode != MouseHandlingMode.UsingVScrollBar &&
                mouseHandlingMode != MouseHandlingMode.UsingHScrollBar)
            {
                model.OnMouseUp(this, e, e.GetPosition(editedImage));
                mouseHandlingMode = MouseHandlingMode.DraggingRectangles;
              
                SelectionCanvas.Visible = true;
                SelectionCanvas.Refresh();
                var mousePoint = e.GetPosition(editedImage);
                var p = e.GetPosition(SelectionScroll);
         
                // Location comes from the pointer relative to SelectionScroll, and the size from
                // the pointer relative to the image, both cut to int. Example: pointer (40.7,
                // 30.2) in the image gives a size of 40x30.
                var pointForRect = new System.Drawing.Point
                {
                    X = (int) p.X,
                    Y = (int) p.Y
                };

                Size size = new Size
                {
                    Width = ((int) mousePoint.X),
                    Height = ((int) mousePoint.Y)
                };

                var rect = new System.Drawing.Rectangle
                {
                    Location = pointForRect,
                    Width = size.Width,
                    Height = size.Height,
                };
                SelectionCanvas.RectangleToClient(rect);  
            }
            // Releases in DraggingRectangles mode fit neither inner case, so they only release
            // capture, reset the mode and mark the event handled.
            if (mouseHandlingMode != MouseHandlingMode.None && mouseHandlingMode != MouseHandlingMode.UsingHScrollBar && mouseHandlingMode!= MouseHandlingMode.UsingVScrollBar)
            {
                if (mouseHandlingMode == MouseHandlingMode.Zooming)
                {
                    // Left press zooms in by 0.1; any other button zooms out by 0.1.
                    zoomAndPanControl.ContentScale = mouseButtonDown == MouseButton.Left
                        ? zoomAndPanControl.ContentScale + 0.1
                        : zoomAndPanControl.ContentScale - 0.1;
                }
                else if (mouseHandlingMode == MouseHandlingMode.Panning)
                {
                    if (mouseButtonDown != MouseButton.Left)
                        PanToPosition(e.GetPosition(editedImage));
                    else
                        HandlePanningMovement(mouseDownPoint,e.GetPosition(editedImage));
                }
                zoomAndPanControl.ReleaseMouseCapture();
                mouseHandlingMode = MouseHandlingMode.None;
                e.Handled = true;
            }
            else if (mouseHandlingMode != MouseHandlingMode.None)
            {
                e.Handled = true;
                ControlResetForMousePosition(sender, e);
            }
        } 

        /// <summary>
        /// Uses the pointer relative to the scroller. Vertical mode scrolls up or down; horizontal
        /// mode scrolls left or right. When called from the view's own handler the sender is this
        /// view, and FixCanvasViewPosition resets the mode, so the horizontal check after the
        /// vertical one then returns.
        /// </summary>
        private void ControlResetForMousePosition(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(scroller);
           if(mouseHandlingMode == MouseHandlingMode.UsingVScrollBar)
           {
               if (sender is ZoomAndPanControl)
                   MovementUpOrDown(p, sender as ZoomAndPanControl); 
               else if (sender is CanvasView)
                   p = FixCanvasViewPosition(p);
           }
           if (mouseHandlingMode != MouseHandlingMode.UsingHScrollBar) 
               return;
           if (sender is ZoomAndPanControl)
               MovementLeftOrRight(p, sender as ZoomAndPanControl);
           else if (sender is CanvasView)
               p = FixCanvasViewPosition(e, p);
        }

        /// <summary>
        /// Scrolls to the pointer's Y only when it lies inside the scroller's height. Example: Y
        /// 200 in a scroller 616 high gives a vertical offset of 200. The mode is always reset.
        /// </summary>
        private Point FixCanvasViewPosition(Point position)
        {
            if (scroller.ActualHeight > position.Y)
                scroller.ScrollToVerticalOffset(position.Y);
            mouseHandlingMode = MouseHandlingMode.None;
            return position;
        }

        private Point FixCanvasViewPosition(MouseButtonEventArgs e, Point position)
        {
            if(scroller.ActualWidth > position.X)
            {
                position = e.GetPosition(scroller);
                var parent = this.Parent as Grid;
                // When the grid is narrower than the scroller and the view is in a window, a
                // pointer in the right half ends at an offset equal to the full scroller width,
                // and a pointer in the left half scrolls to its own X. Example: width 816 and X
                // 500, which is past 408, finishes at ScrollToHorizontalOffset(816).
                if (parent != null && (parent.Width < scroller.ActualWidth && null != Window.GetWindow(Parent)))
                {
                    var rectangle = (DataContext as CanvasViewModel).RectangleToScreen;
                    if (scroller.Width > 2 && position.X > scroller.Width/2)
                    {
                        var tempWidth = scroller.Width;
                        scroller.Width = position.X;
                        scroller.ScrollToHorizontalOffset(scroller.Width);
                        scroller.Width = tempWidth;
                        scroller.ScrollToHorizontalOffset(tempWidth);
                    }
                    else
                        scroller.ScrollToHorizontalOffset(position.X);
                }
                else
                    scroller.ScrollToHorizontalOffset(position.X);
            }
            mouseHandlingMode = MouseHandlingMode.None;
            return position;
        }
             
        /// <summary>
        /// The zoom control's own press handler. It runs before editedImage_MouseDown for the same
        /// press, and even when it marks the event handled the view's handler still runs.
        /// </summary>
        private void zoomAndPanControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            content.Focus();
            Keyboard.Focus(content);
            mouseButtonDown = e.ChangedButton;
            this.origZoomAndPanControlMouseDownPoint = e.GetPosition(zoomAndPanControl);
            // Keeps the previous anchor so the new press can be compared with it after the field
            // is overwritten.
            var previousContentMouseDownPoint = this.origContentMouseDownPoint;
            this.origContentMouseDownPoint = e.GetPosition(content);
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                mouseHandlingMode = MouseHandlingMode.Panning;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                mouseHandlingMode = MouseHandlingMode.Zooming;
            }
            else if (mouseButtonDown == MouseButton.Left)
            {
                mouseHandlingMode = MouseHandlingMode.None;
                // A plain left press pans when the content-relative point is at or left of and
                // above the control-relative point in both axes. Example: control (100,80) and
                // content (90,70) select panning.
                if (this.origContentMouseDownPoint.X.CompareTo(this.origZoomAndPanControlMouseDownPoint.X) <= 0 && this.origContentMouseDownPoint.Y.CompareTo(this.origZoomAndPanControlMouseDownPoint.Y) <= 0)
                    mouseHandlingMode = MouseHandlingMode.Panning;
                var p = e.GetPosition(content);
                if (sender is ZoomAndPanControl && mouseHandlingMode != MouseHandlingMode.Panning)
                {
                    // p equals the new anchor, so these tests compare it with the previous anchor.
                    // A change in Y only selects vertical bar mode with p.Y reduced by the old Y;
                    // a change in X only selects horizontal mode. Example: old (50,40) and new
                    // (50,90) scroll vertically with Y 50. A change in both or neither stores a
                    // pending start and pans.
                    if (previousContentMouseDownPoint.Y.CompareTo(p.Y) != 0 && previousContentMouseDownPoint.X.CompareTo(p.X) == 0)
                    {
                        p.Y -= previousContentMouseDownPoint.Y;
                        mouseHandlingMode = MouseHandlingMode.UsingVScrollBar;
                        MovementUpOrDown(p, sender as ZoomAndPanControl);
                    }
                    else if (previousContentMouseDownPoint.X.CompareTo(p.X) != 0 && previousContentMouseDownPoint.Y.CompareTo(p.Y) == 0)
                    {
                        p.X -= previousContentMouseDownPoint.X;
                        mouseHandlingMode = MouseHandlingMode.UsingHScrollBar;
                        MovementLeftOrRight(p, sender as ZoomAndPanControl);
                    }
                    else
                    {
                        start = p;
                        mouseHandlingMode = MouseHandlingMode.Panning;
                    }
                }
            }

            if (mouseHandlingMode == MouseHandlingMode.None)
                return;
            zoomAndPanControl.CaptureMouse();
            // The view-level handler still sees this press despite Handled, because it was
            // registered with handledEventsToo.
            e.Handled = true;            
        }

        /// <summary>
        /// Runs before editedImage_MouseUp, so in most cases the mode is already None when that
        /// handler gets the release.
        /// </summary>
        private void zoomAndPanControl_MouseUp(object sender, MouseButtonEventArgs e)
        { 
            if (mouseHandlingMode != MouseHandlingMode.None)
            {
                if (mouseHandlingMode == MouseHandlingMode.Zooming)
                {
                    if (mouseButtonDown == MouseButton.Left)
                    {
                        var p = e.GetPosition(content);
                        if (sender is ZoomAndPanControl)
                        {
                            var senderControl = sender as ZoomAndPanControl;
                            // A release right of or below the control's actual size clears the
                            // mode, enables manipulation and returns early, skipping the shared
                            // capture release at the end.
                            if (senderControl.ActualWidth < p.X)
                            {
                                mouseHandlingMode = MouseHandlingMode.None;
                                senderControl.IsManipulationEnabled = true;
                                return;
                            }
                            if (senderControl.ActualHeight < p.Y)
                            {
                                mouseHandlingMode = MouseHandlingMode.None;
                                senderControl.IsManipulationEnabled = true;
                                return;
                            }
                        }
                        ZoomIn();
                        zoomAndPanControl.SnapTo(p);
                    }
                    else if (mouseButtonDown == MouseButton.Right)
                    {
                        var p = e.GetPosition(content);
                        ZoomOut();
                        zoomAndPanControl.SnapTo(p);
                    }
                }
                else if (mouseHandlingMode == MouseHandlingMode.Panning)
                {
                    var p = e.GetPosition(content);
                    var mousePoint = p;
                    // The release point is first run through the out-of-control check, then
                    // replaced by the pending start when one exists, while mousePoint keeps the
                    // raw release position.
                    p = CheckForOutCtrlClick(sender, p);
                    if (start != null)
                    {
                        var startValue = (Point) start;
                        p.X = startValue.X;
                        p.Y = startValue.Y;
                    }
                    if (mouseButtonDown == MouseButton.Left)
                        HandlePanningMovement(sender, p, mousePoint);
                    else if (mouseButtonDown == MouseButton.Right)
                        HandleResetMovement(sender, p, mousePoint);
                }
                else if (mouseHandlingMode == MouseHandlingMode.UsingVScrollBar && mouseButtonDown == MouseButton.Left && e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Released)
                {
                    // A left release in vertical bar mode scrolls to a fixed offset of 120,
                    // releases the capture and returns, keeping the mode for the view's handler.
                    scroller.InvalidateScrollInfo();
                    scroller.ScrollToVerticalOffset(120);
                    zoomAndPanControl.ReleaseMouseCapture();
                    e.Handled = true;
                    return;
                }
                zoomAndPanControl.ReleaseMouseCapture();
                mouseHandlingMode = MouseHandlingMode.None;
                e.Handled = true;
            }
        }

        private void HandlePanningMovement(object sender, Point position, Point positionLast)
        {
            // The point is first shifted by the pan overload. The selection work then runs only
            // with an AppViewModel and an edited image that has layers. An existing form is used
            // and then dropped; with no form, a new one is made when the image has a file name.
            position = HandlePanningMovement(position, positionLast);

            if (!(ViewModelLocator.BaseModel is AppViewModel))
                return;
            var currentCanvas = (ViewModelLocator.BaseModel as AppViewModel).CurrentCanvas;
            SelectionCanvas.Visible = true;
            if (currentCanvas.EditedImage == null || currentCanvas.EditedImage.Layers == null)
                return;
            if (imageLab != null)
            {
                // Both calls pass the corners by ref. The first call normalises them, so the
                // second builds the same rectangle from corners that are already sorted.
                currentCanvas.StartSeletionPanel(CreateSelectedRectangle(ref position, ref positionLast));
                ShowImageLabSelectedArea(ref position, ref positionLast);
                if (imageLab != null)
                {
                    imageLab = null;
                    return;
                }
            }
            if (currentCanvas.EditedImage.FullName != string.Empty)
                imageLab = GetImageLabHolder(currentCanvas);
        }

        private void ShowImageLabSelectedArea(ref Point position, ref Point positionLast)
        {
            try
            {
                if (imageLab != null)
                    imageLab.ShowSelectedArea(CreateSelectedRectangle(ref position, ref positionLast));
            }
            catch (Exception)
            {
                // Any failure while showing drops the form, so the caller falls through and builds
                // a fresh one in the same call.
                imageLab = null;
            }
        }

        /// <summary>
        /// Sorts the two corners into top-left and bottom-right, writes them back through ref, and
        /// cuts them to int. Example: (120.6,40) and (20,90.9) give the rectangle 20,40 with size
        /// 100x50 and set start to (20,40). A zero width or height gives a 16x16 box instead,
        /// shifted up-left by 16 when both coordinates exceed 16, and leaves start unchanged.
        /// Example: (30,30) and (30,50) give a box at (14,14).
        /// </summary>
        private RectangleF CreateSelectedRectangle(ref Point position, ref Point positionLast)
        {
            var posn = position;
            var posnLast = positionLast;
            position.X = Math.Min(posn.X, posnLast.X);
            position.Y = Math.Min(posn.Y, posnLast.Y);
            positionLast.X = Math.Max(posn.X, posnLast.X);
            positionLast.Y = Math.Max(posn.Y, posnLast.Y);
            System.Drawing.Point pt1 = new System.Drawing.Point((int)position.X, (int)position.Y);
            System.Drawing.Point pt2 = new System.Drawing.Point((int)positionLast.X, (int)positionLast.Y);
            int width = pt2.X - pt1.X;
            int height = pt2.Y - pt1.Y;
            if (width <= 0 || height <= 0)
            {
                width = 16;
                height = 16;
                if (pt1.X > 16 && pt1.Y > 16)
                {
                    pt1.X = (int)position.X - 16;
                    pt1.Y = (int)position.Y - 16;
                }
                return new RectangleF(pt1, new Size(width, height));
            }
            start = new Point(pt1.X, pt1.Y);
            return new RectangleF(pt1, new Size(width, height));
        }

        /// <summary>
        /// Opens a copy of the edited file, makes it the selection canvas's backup and background
        /// bitmap, clears the properties text, and returns the canvas's form.
        /// </summary>
        private SelectImageForm GetImageLabHolder(CanvasViewModel currentCanvas)
        {
            var originalImage = ImageHelper.OpenCopy(new System.IO.FileInfo(currentCanvas.EditedImage.FullName), true);
            SelectionCanvas.SetBackupFileName(originalImage.FullName);
            SelectionCanvas.SetBackBMP(new Bitmap(originalImage.FullName));
            ViewModelLocator.PropertiesViewModel.CurrentProperties = string.Empty;
            return SelectionCanvas.GetSelectImageForm();
        }

        /// <summary>
        /// A right-button pan release shifts the point, then snaps to it or scrolls to it.
        /// </summary>
        private void HandleResetMovement(object sender, Point position, Point positionLast)
        {
            position = PanToPosition(position);
            HandleMovementOnDrag(sender, position, positionLast);
        }

        private Point HandleMovementOnDrag(object sender, Point position, Point positionLast)
        {
            // A shifted point that differs from the raw point is snapped to. An identical one
            // scrolls horizontally to its X instead, and only for a zoom control sender.
            if (position != positionLast)
                zoomAndPanControl.SnapTo(position);
            else if (sender is ZoomAndPanControl)
                MovementLeftOrRight(position, sender as ZoomAndPanControl);
            return position;
        }

        private Point CheckForOutCtrlClick(object sender, Point position)
        {
            // Only zoom control senders are checked. Other senders get the point back unchanged.
            if (sender is ZoomAndPanControl)
                position = HandleOutOfCtrlClick(sender, position);
            return position;
        }

        private void zoomAndPanControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Same pan step as editedImage_MouseMove: the anchor stays put while the offset
            // follows the pointer.
            if (mouseHandlingMode == MouseHandlingMode.Panning)
            {
                Vector dragOffset = e.GetPosition(content) - origContentMouseDownPoint;
                zoomAndPanControl.ContentOffsetX -= dragOffset.X;
                zoomAndPanControl.ContentOffsetY -= dragOffset.Y;
                e.Handled = true;
                return;
            }
            // An idle hover first runs the focus and size pass under Zooming. UpdateMousePosition
            // then always sets the mode to None, so after any move that is not a pan the mode is
            // None again.
            if (mouseHandlingMode == MouseHandlingMode.None)
            {
                mouseHandlingMode = MouseHandlingMode.Zooming;
                SetStartupInformationFocus(sender, e);
            }

            UpdateMousePosition(sender, e);         
        }

        private void zoomAndPanControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The previous anchor is kept for the Shift pan before the wheel point replaces it.
            Point origPoint = origContentMouseDownPoint;
            var positionAfterWheel = e.GetPosition(content);
            origContentMouseDownPoint = positionAfterWheel;
            // Ctrl and Shift wheel events return without setting Handled, so they keep bubbling to
            // the enclosing scroller.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                HandleCtrlWheelToZoom(e);
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                positionAfterWheel = HandleShiftWheelToPan(e, origPoint, positionAfterWheel);
                return;
            }
            mouseHandlingMode = MouseHandlingMode.UsingVScrollBar;
            if (sender is ZoomAndPanControl)
            {
                positionAfterWheel = HandleOutOfCtrlClick(sender, positionAfterWheel);
                // A zero delta skips the scroll step.
                if (e.Delta > 0 || e.Delta < 0)
                {
                    positionAfterWheel = HandleWheelCtrlClick(sender, e, positionAfterWheel, origPoint);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Works out a new vertical offset from the scroller's current offset and the wheel delta,
        /// then scrolls there. Example for wheel up: offset 300, Delta 120 and position Y 400 give
        /// 180, and never less than 0. Example for wheel down: offset 300 and Delta -120 give 420,
        /// used only when it exceeds position Y.
        /// </summary>
        private Point HandleWheelCtrlClick(object sender, MouseWheelEventArgs e, Point position, Point originalPoint)
        {
            ResetAllScrollbarProperties();
            var p = e.GetPosition(content);
            p.Y += e.Delta;
            var verticalOffset = scroller.ContentVerticalOffset;
            if (e.Delta > 0 && verticalOffset.CompareTo(position.Y) < 0)
            {
                verticalOffset += -e.Delta;
                if (verticalOffset > 0)
                    position.Y = verticalOffset;
                else
                    position.Y = 0;
            }
            else if (e.Delta < 0)
            {
                verticalOffset += -e.Delta;
                if (verticalOffset > position.Y)
                    position.Y = verticalOffset;
            }
            else if (position.Y > e.Delta)
                position.Y += -e.Delta;
            else position.Y = 0;

            position = MovementUpOrDown(position, sender as ZoomAndPanControl);
            // The anchor becomes the wheel point moved down by Delta.
            origContentMouseDownPoint = p;
            return position;
        }

        /// <summary>
        /// Turns off touch panning and makes both bars visible, invalidating scroll info for each.
        /// The mode passes through horizontal and ends in vertical bar mode.
        /// </summary>
        private void ResetAllScrollbarProperties()
        {
            scroller.PanningMode = PanningMode.None;
            mouseHandlingMode = MouseHandlingMode.UsingHScrollBar;
            scroller.InvalidateScrollInfo();
            scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            scroller.PanningMode = PanningMode.None;
            mouseHandlingMode = MouseHandlingMode.UsingVScrollBar;
            scroller.InvalidateScrollInfo();
            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
        }

        /// <summary>
        /// The sender must be a ZoomAndPanControl; both callers check this first. A point past the
        /// control's width selects vertical bar mode, and a point below its height selects
        /// horizontal mode; when both apply, horizontal wins. Scrolling happens only while capture
        /// is within the control and it can scroll that way. Example: width 800 and X 810 select
        /// vertical mode.
        /// </summary>
        private Point HandleOutOfCtrlClick(object sender, Point position)
        {
            var parent = sender as ZoomAndPanControl;
            if (parent.ActualWidth < position.X)
            {
                mouseHandlingMode = MouseHandlingMode.UsingVScrollBar;
                if (parent.IsMouseCaptureWithin && parent.CanVerticallyScroll)
                {
                    parent.VerticalContentAlignment = VerticalAlignment.Center;
                    position = MovementUpOrDown(position, parent);
                }
                origContentMouseDownPoint = position;
            }
            if (parent.ActualHeight < position.Y)
            {
                mouseHandlingMode = MouseHandlingMode.UsingHScrollBar;
                if (parent.IsMouseCaptureWithin && parent.CanHorizontallyScroll)
                {
                    parent.HorizontalContentAlignment = HorizontalAlignment.Center;
                    position = MovementLeftOrRight(position, parent);
                }
                origContentMouseDownPoint = position;
            }
            return position;
        }

        private Point HandleShiftWheelToPan(MouseWheelEventArgs e, Point originalPoint, Point position)
        {
            // Wheel up pans using the delta as the movement size; wheel down shifts right by the
            // delta's absolute value. Example: Delta 120 gives a movement size of 120.
            if (e.Delta > 0)
            {
                position = HandlePanningMovement(originalPoint, position, e.Delta);
            }
            else if (e.Delta < 0)
            {
                position = PanToPosition(position, -e.Delta);
            }
            zoomAndPanControl.AnimatedSnapTo(position);
            mouseHandlingMode = MouseHandlingMode.Zooming;
            return position;
        }

        private void HandleCtrlWheelToZoom(MouseWheelEventArgs e)
        {
            // One 0.1 step per event, whatever the delta's size.
            if (e.Delta > 0)
                ZoomIn();
            else if (e.Delta < 0)
                ZoomOut();
        }

        private void ZoomIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomIn();
        }

        private void ZoomOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomOut();
        }

        /// <summary>
        /// Starts a rectangle drag unless Shift is held or another gesture is active. The rectangle
        /// captures the mouse so its moves keep arriving.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            content.Focus();
            Keyboard.Focus(content);

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                return;

            if (mouseHandlingMode != MouseHandlingMode.None)
                return;

            mouseHandlingMode = MouseHandlingMode.DraggingRectangles;
            origContentMouseDownPoint = e.GetPosition(content);

            Rectangle rectangle = (Rectangle)sender;
            rectangle.CaptureMouse();
            e.Handled = true;
        }

        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseHandlingMode != MouseHandlingMode.DraggingRectangles)
                return;

            mouseHandlingMode = MouseHandlingMode.None;
            Rectangle rectangle = (Rectangle)sender;
            rectangle.ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// Moves the rectangle by the step since the last move and then advances the anchor.
        /// Example: anchor (10,10) and pointer (13,8) add 3 to Left and subtract 2 from Top.
        /// Canvas.Left and Canvas.Top default to NaN, so a rectangle with no set position stays
        /// NaN.
        /// </summary>
        private void Rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseHandlingMode != MouseHandlingMode.DraggingRectangles)
                return;

            Point curContentMousePoint = e.GetPosition(content);
            var dragOffset = curContentMousePoint - origContentMouseDownPoint;
            origContentMouseDownPoint = curContentMousePoint;

            Rectangle senderRect = (Rectangle)sender;
            senderRect.SetValue(Canvas.LeftProperty, ((double)senderRect.GetValue(Canvas.LeftProperty)) + dragOffset.X);
            senderRect.SetValue(Canvas.TopProperty, ((double)senderRect.GetValue(Canvas.TopProperty)) + dragOffset.Y);

            e.Handled = true;
        }

        private Point HandlePanningMovement(Point mouseDownPoint, Point mouseUpPoint, int movementSize = 10)
        {
            zoomAndPanControl.TranslatePoint(mouseDownPoint, content);
            zoomAndPanControl.TranslatePoint(mouseUpPoint, content);

            // An idle mode first zooms in one step and switches to Zooming.
            if (mouseHandlingMode == MouseHandlingMode.None)
            {
                mouseHandlingMode = MouseHandlingMode.Zooming;
                ZoomIn();
            }
            // X values above 10 lose 10, then a movement size above 10 shrinks X further. Example:
            // X 300 and size 120 give 290, then 170. Example: X 100 becomes 90; since 120 is at
            // least 45, halving gives 60, and 90 exceeds 60, so X becomes 61. The size shrinks no
            // further than 2, so an X of 2 or less, or a negative X, loses 2.
            if (mouseUpPoint.X > 10)
                mouseUpPoint.X -= 10;

            if (movementSize.CompareTo(10) > 0)
            {
                if (movementSize >= mouseUpPoint.X/2)
                    while (movementSize > mouseUpPoint.X/2 && movementSize > 2)
                    {
                        var newMovementSize = movementSize/2;
                        if ((newMovementSize >= 2) && (mouseUpPoint.X > newMovementSize))
                        {
                            mouseUpPoint.X = newMovementSize + 1;
                            return mouseUpPoint;
                        }
                        movementSize = newMovementSize + 1;
                    }
                mouseUpPoint.X -= movementSize;
            }
            else if (movementSize.CompareTo(10) == 0)
                mouseHandlingMode = MouseHandlingMode.Panning;
            return mouseUpPoint;
        }

        /// <summary>
        /// Only X moves: it gains 10 when above 10, plus the movement size when that is above 10.
        /// Example: X 200 with size 120 gives 330; with the default size it gives 210. An idle mode
        /// first zooms in one step.
        /// </summary>
        private Point PanToPosition(Point mouseUpPoint, int movementSize = 10)
        {
            zoomAndPanControl.PointFromScreen(mouseUpPoint);
            if (mouseHandlingMode == MouseHandlingMode.None)
            {
                mouseHandlingMode = MouseHandlingMode.Zooming;
                ZoomIn();
            }
            if (mouseUpPoint.X > 10)
                mouseUpPoint.X += 10;
            if(movementSize.CompareTo(10)>0)
                mouseUpPoint.X += movementSize;
            return mouseUpPoint;
        }

        /// <summary>
        /// Uses the point's Y directly as the new vertical offset of the sender, then gives the
        /// owning scroll viewer the sender's resulting offset so its bar stays in step.
        /// PointFromScreen needs the control to be shown on screen.
        /// </summary>
        private Point MovementUpOrDown(Point mouseUpPoint, ZoomAndPanControl senderControl)
        {
            var offset = senderControl.VerticalOffset;
            var mousePoint = zoomAndPanControl.PointFromScreen(mouseUpPoint);
            if (offset >= 0)
            {
                senderControl.SetVerticalOffset(mouseUpPoint.Y);
                senderControl.ScrollOwner.ScrollToVerticalOffset(senderControl.VerticalOffset);
            }
            return mouseUpPoint;
        }

        /// <summary>
        /// Horizontal twin of MovementUpOrDown, using the point's X as the new horizontal offset.
        /// </summary>
        private Point MovementLeftOrRight(Point mousePoint, ZoomAndPanControl senderControl)
        {
            var offset = senderControl.HorizontalOffset;
            var mousePt = zoomAndPanControl.PointFromScreen(mousePoint);
            if (offset >= 0)
            {
                senderControl.SetHorizontalOffset(mousePoint.X);
                senderControl.ScrollOwner.ScrollToHorizontalOffset(senderControl.HorizontalOffset);
            }
            return mousePoint;
        }

        private void ZoomIn()
        {
            // Fixed 0.1 steps; example: scale 1.0 becomes 1.1.
            zoomAndPanControl.ContentScale += .1;
        }

        private void ZoomOut()
        {
            zoomAndPanControl.ContentScale -= .1;
        }

        private void ZoomAndPanControl_OnKeyDown(object sender, KeyEventArgs e)
        {
            // don't handle on anything right now
        }

        /// <summary>
        /// Acts on key release, so holding a key gives a single step instead of auto-repeat.
        /// </summary>
        private void ZoomAndPanControl_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemMinus)
                ZoomOut();
            if (e.Key == Key.OemPlus)
                ZoomIn();
        }

        /// <summary>
        /// Sets a cross cursor, stores the pointer and resets the mode to None. It hides the
        /// selection canvas when that canvas has no size. Otherwise it places the content canvas to
        /// the right of the pointer when there is room, and to the left when there is not. Example:
        /// ActualWidth 1000, pointer X 200, content X 150 and canvas width 300: 800 exceeds 450, so
        /// Left becomes 350. DataContext must be a CanvasViewModel here.
        /// </summary>
        private void UpdateMousePosition(object sender, MouseEventArgs args)
        {
            Mouse.SetCursor(Cursors.Cross);
            Point pointOnZoomAndPan = args.GetPosition(content);
            Point pointOnUserControl = args.GetPosition(this);
            mousePointLocation = pointOnUserControl;
            mouseHandlingMode = MouseHandlingMode.None;
            var width = SelectionCanvas.Width;
            var height = SelectionCanvas.Height;
            if (width == 0 || height == 0)
            {
                SelectionCanvas.Visible = false;
                return;
            }
            if (ActualWidth - pointOnUserControl.X > width + pointOnZoomAndPan.X )
            {
                Canvas.SetLeft(content, pointOnUserControl.X + pointOnZoomAndPan.X);
            }
            else
            {
                Canvas.SetLeft(content, pointOnUserControl.X - pointOnZoomAndPan.X - (width));
            }
            if (ActualHeight - pointOnUserControl.Y > height + pointOnZoomAndPan.Y )
                Canvas.SetTop(content, pointOnUserControl.Y + pointOnZoomAndPan.Y );
            else
            {
                // Unlike the horizontal case, the fallback does not subtract the canvas height.
                Canvas.SetTop(content, pointOnUserControl.Y - pointOnZoomAndPan.Y - (0));
            }
            var newRectangle = new System.Drawing.Rectangle((int)pointOnUserControl.X, (int)pointOnUserControl.Y,
                SCROLLBARWIDTH-1,SCROLLBARHEIGHT-1);
          SelectionCanvas.RectangleToClient(newRectangle);
            var model = DataContext as CanvasViewModel;
            model.CheckSelectionCanvasVisibility();
        }

        private void closeButton_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Leaves the mode at Panning, so the next move over the zoom control pans until a
            // release resets it. With exactly two layers it asks the model to recheck the
            // selection canvas; Layers must not be null.
            mouseHandlingMode = MouseHandlingMode.Panning;
            if (DataContext is CanvasViewModel)
            {
                if((DataContext as CanvasViewModel).EditedImage.Layers.Count.Equals(2))
                    (DataContext as CanvasViewModel).CheckSelectionCanvasVisibility();
            }
        }
    }
}
