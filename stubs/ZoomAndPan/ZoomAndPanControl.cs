/*
 * Stand-in for the ZoomAndPan library's ZoomAndPanControl, written from its callers in
 * CodeImageViewer (View/CanvasView.xaml and .xaml.cs, Tools/RenderingDefaultTool.cs): a content
 * control that scales and shifts its content through a render transform and scrolls as the
 * IScrollInfo of an enclosing ScrollViewer with CanContentScroll set. ContentControl's default
 * template presents the content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZoomAndPan
{
    /// <summary>
    /// Shows its content scaled by ContentScale, with the content point (ContentOffsetX,
    /// ContentOffsetY) at its top left corner. The offsets are in content coordinates and are
    /// clamped so that the scaled content never leaves an empty gap at the right or bottom.
    /// Example: content 800 wide, scale 2 and a control 400 wide allow an X offset of 0 to 600.
    /// As IScrollInfo it reports extent, viewport and offsets in scaled pixels.
    /// </summary>
    public class ZoomAndPanControl : ContentControl, IScrollInfo
    {
        /// <summary>
        /// Lowest scale, so that repeated zoom-out steps never reach zero or turn the content over.
        /// </summary>
        private const double MinContentScale = 0.1;
        /// <summary>
        /// Pixels moved by one scroll line.
        /// </summary>
        private const double LineSize = 16;
        private static readonly Duration AnimationDuration = new Duration(TimeSpan.FromSeconds(0.3));

        // Dependency properties, so that the animated methods can animate them.
        private static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register(
            "ContentScale", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnContentScaleChanged, CoerceContentScale));
        private static readonly DependencyProperty ContentOffsetXProperty = DependencyProperty.Register(
            "ContentOffsetX", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, OnContentOffsetChanged, CoerceContentOffsetX));
        private static readonly DependencyProperty ContentOffsetYProperty = DependencyProperty.Register(
            "ContentOffsetY", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, OnContentOffsetChanged, CoerceContentOffsetY));

        /// <summary>
        /// Size of the content before scaling, taken from the last measure.
        /// </summary>
        private Size unScaledExtent;
        /// <summary>
        /// Arranged size of the control, which is the part of the content shown.
        /// </summary>
        private Size viewport;

        public double ContentScale
        {
            get { return (double)GetValue(ContentScaleProperty); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public double ContentOffsetX
        {
            get { return (double)GetValue(ContentOffsetXProperty); }
            set { SetValue(ContentOffsetXProperty, value); }
        }

        public double ContentOffsetY
        {
            get { return (double)GetValue(ContentOffsetYProperty); }
            set { SetValue(ContentOffsetYProperty, value); }
        }

        /// <summary>
        /// Moves the offsets so that the content point lies at the centre of the control.
        /// </summary>
        public void SnapTo(Point contentPoint)
        {
            ContentOffsetX = contentPoint.X - viewport.Width / ContentScale / 2;
            ContentOffsetY = contentPoint.Y - viewport.Height / ContentScale / 2;
        }

        /// <summary>
        /// SnapTo with the move animated.
        /// </summary>
        public void AnimatedSnapTo(Point contentPoint)
        {
            AnimateTo(ContentOffsetXProperty, contentPoint.X - viewport.Width / ContentScale / 2);
            AnimateTo(ContentOffsetYProperty, contentPoint.Y - viewport.Height / ContentScale / 2);
        }

        /// <summary>
        /// Scales the whole content to fit the control and shows it from its top left corner,
        /// animated. Content without a size is left as it is.
        /// </summary>
        public void AnimatedScaleToFit()
        {
            if (unScaledExtent.Width <= 0 || unScaledExtent.Height <= 0)
                return;
            AnimateTo(ContentScaleProperty, Math.Min(viewport.Width / unScaledExtent.Width, viewport.Height / unScaledExtent.Height));
            AnimateTo(ContentOffsetXProperty, 0);
            AnimateTo(ContentOffsetYProperty, 0);
        }

        /// <summary>
        /// Sets the property to its new value at once and animates the shown value from the old
        /// value to the new one; when the animation stops, the set value remains.
        /// </summary>
        private void AnimateTo(DependencyProperty property, double value)
        {
            var from = (double)GetValue(property);
            BeginAnimation(property, null);
            SetValue(property, value);
            var animation = new DoubleAnimation(from, (double)GetValue(property), AnimationDuration)
            {
                FillBehavior = FillBehavior.Stop
            };
            BeginAnimation(property, animation);
        }

        private static object CoerceContentScale(DependencyObject d, object value)
        {
            return Math.Max(MinContentScale, (double)value);
        }

        private static object CoerceContentOffsetX(DependencyObject d, object value)
        {
            var control = (ZoomAndPanControl)d;
            return control.ClampOffset((double)value, control.unScaledExtent.Width, control.viewport.Width);
        }

        private static object CoerceContentOffsetY(DependencyObject d, object value)
        {
            var control = (ZoomAndPanControl)d;
            return control.ClampOffset((double)value, control.unScaledExtent.Height, control.viewport.Height);
        }

        /// <summary>
        /// Keeps an offset between 0 and the content length not shown at the current scale.
        /// </summary>
        private double ClampOffset(double offset, double contentLength, double viewportLength)
        {
            var maximum = Math.Max(0, contentLength - viewportLength / ContentScale);
            return Math.Max(0, Math.Min(offset, maximum));
        }

        private static void OnContentScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ZoomAndPanControl)d;
            // The shown share of the content changes with the scale, and with it the offset range.
            control.CoerceValue(ContentOffsetXProperty);
            control.CoerceValue(ContentOffsetYProperty);
            control.UpdateContentTransform();
        }

        private static void OnContentOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomAndPanControl)d).UpdateContentTransform();
        }

        /// <summary>
        /// Shifts the content by minus the offsets, then scales it, and tells the scroll owner.
        /// Example: scale 2 and offsets (100,50) show the content point (100,50) at (0,0).
        /// </summary>
        private void UpdateContentTransform()
        {
            var content = Content as UIElement;
            if (content != null)
            {
                var scale = ContentScale;
                content.RenderTransform = new MatrixTransform(scale, 0, 0, scale, -ContentOffsetX * scale, -ContentOffsetY * scale);
            }
            if (ScrollOwner != null)
                ScrollOwner.InvalidateScrollInfo();
        }

        /// <summary>
        /// Measures the content at its own size, which is the unscaled extent.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var contentSize = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (contentSize != unScaledExtent)
            {
                unScaledExtent = contentSize;
                OnExtentOrViewportChanged();
            }
            return new Size(Math.Min(constraint.Width, contentSize.Width * ContentScale),
                Math.Min(constraint.Height, contentSize.Height * ContentScale));
        }

        /// <summary>
        /// Places the content at its own size at the top left corner, where the render transform
        /// takes over, and keeps the arranged size as the viewport.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0)
                ((UIElement)GetVisualChild(0)).Arrange(new Rect(unScaledExtent));
            if (arrangeBounds != viewport)
            {
                viewport = arrangeBounds;
                OnExtentOrViewportChanged();
            }
            return arrangeBounds;
        }

        private void OnExtentOrViewportChanged()
        {
            CoerceValue(ContentOffsetXProperty);
            CoerceValue(ContentOffsetYProperty);
            if (ScrollOwner != null)
                ScrollOwner.InvalidateScrollInfo();
        }

        #region IScrollInfo

        public bool CanVerticallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public double ExtentWidth
        {
            get { return unScaledExtent.Width * ContentScale; }
        }

        public double ExtentHeight
        {
            get { return unScaledExtent.Height * ContentScale; }
        }

        public double ViewportWidth
        {
            get { return viewport.Width; }
        }

        public double ViewportHeight
        {
            get { return viewport.Height; }
        }

        public double HorizontalOffset
        {
            get { return ContentOffsetX * ContentScale; }
        }

        public double VerticalOffset
        {
            get { return ContentOffsetY * ContentScale; }
        }

        public ScrollViewer ScrollOwner { get; set; }

        public void SetHorizontalOffset(double offset)
        {
            ContentOffsetX = offset / ContentScale;
        }

        public void SetVerticalOffset(double offset)
        {
            ContentOffsetY = offset / ContentScale;
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - LineSize);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + LineSize);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - LineSize);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + LineSize);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + ViewportHeight);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ViewportWidth);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + ViewportWidth);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - SystemParameters.WheelScrollLines * LineSize);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + SystemParameters.WheelScrollLines * LineSize);
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - SystemParameters.WheelScrollLines * LineSize);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + SystemParameters.WheelScrollLines * LineSize);
        }

        /// <summary>
        /// Scrolls the least distance that shows the rectangle of a visual inside the content, its
        /// top left corner first when it does not fit, and returns the rectangle in this control's
        /// coordinates.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            var content = Content as Visual;
            if (content == null || !content.IsAncestorOf(visual))
                return rectangle;
            var area = visual.TransformToAncestor(content).TransformBounds(rectangle);
            ContentOffsetX = OffsetShowing(ContentOffsetX, viewport.Width / ContentScale, area.Left, area.Right);
            ContentOffsetY = OffsetShowing(ContentOffsetY, viewport.Height / ContentScale, area.Top, area.Bottom);
            return visual.TransformToAncestor(this).TransformBounds(rectangle);
        }

        private static double OffsetShowing(double offset, double shownLength, double start, double end)
        {
            if (end > offset + shownLength)
                offset = end - shownLength;
            return Math.Min(offset, start);
        }

        #endregion
    }
}
