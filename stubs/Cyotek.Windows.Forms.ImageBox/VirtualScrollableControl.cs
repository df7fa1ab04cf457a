// Stand-in for the Cyotek ImageBox library: a scroll control over a virtual area, the base of ImageBox.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyotek.Windows.Forms
{
    /// <summary>
    /// A scroll control with two ways of scrolling. With AutoScroll on, its bars scroll a virtual
    /// area of AutoScrollMinSize and show when that area is larger than the client area. With
    /// AutoScroll off (the default), it is a plain vertical scroll bar over 1..100, starting in the
    /// middle, whose moves its owner reads from Scroll.
    /// </summary>
    public class VirtualScrollableControl : ScrollControl
    {
        private bool autoScroll;
        private Size autoScrollMinSize;

        public VirtualScrollableControl()
        {
            UpdateScrollBars();
            vScrollBar.Value = 50;
        }

        public VirtualScrollableControl(Rectangle bounds) : this()
        {
            Bounds = bounds;
        }

        public bool AutoScroll
        {
            get { return autoScroll; }
            set
            {
                autoScroll = value;
                UpdateScrollBars();
            }
        }

        /// <summary>
        /// Gets or sets the size of the virtual area that the bars scroll.
        /// </summary>
        public Size AutoScrollMinSize
        {
            get { return autoScrollMinSize; }
            set
            {
                autoScrollMinSize = value;
                UpdateScrollBars();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets how far the view is scrolled into the virtual area.
        /// </summary>
        protected Point ScrollPosition
        {
            get { return autoScroll ? new Point(hScrollBar.Value, vScrollBar.Value) : Point.Empty; }
        }

        /// <summary>
        /// Scrolls by offset: positive values move the view right and down.
        /// </summary>
        public void ScrollByOffset(Size offset)
        {
            SetScrollValue(hScrollBar, hScrollBar.Value + offset.Width);
            SetScrollValue(vScrollBar, vScrollBar.Value + offset.Height);
        }

        /// <summary>
        /// Called after the view has scrolled; repaints it.
        /// </summary>
        public virtual void OnAutoScrollPositionChanged(EventArgs e)
        {
            Invalidate();
        }

        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            if (autoScroll)
            {
                OnAutoScrollPositionChanged(EventArgs.Empty);
            }
        }

        protected override void UpdateScrollBars()
        {
            if (!autoScroll)
            {
                SetRange(hScrollBar, 0, 0, 1);
                SetRange(vScrollBar, 1, 100, 1);
                ShowScrollBars(AlwaysShowHScroll, true, false, true);
                return;
            }

            // A bar that shows takes room from the other direction, so each need is worked out
            // again once the other is known.
            int barWidth = SystemInformation.VerticalScrollBarWidth;
            int barHeight = SystemInformation.HorizontalScrollBarHeight;
            bool needH = false, needV = false;
            for (int pass = 0; pass < 2; pass++)
            {
                needH = autoScrollMinSize.Width > ClientSize.Width - (needV || AlwaysShowVScroll ? barWidth : 0);
                needV = autoScrollMinSize.Height > ClientSize.Height - (needH || AlwaysShowHScroll ? barHeight : 0);
            }
            ShowScrollBars(needH || AlwaysShowHScroll, needV || AlwaysShowVScroll, needH, needV);

            // A bar runs over the whole virtual area, and its thumb covers the part in view.
            Rectangle view = ViewRectangle;
            SetRange(hScrollBar, 0, autoScrollMinSize.Width - 1, view.Width);
            SetRange(vScrollBar, 0, autoScrollMinSize.Height - 1, view.Height);
        }

        private void SetRange(ScrollBar bar, int minimum, int maximum, int page)
        {
            bar.Minimum = minimum;
            bar.Maximum = Math.Max(maximum, minimum);
            bar.LargeChange = Math.Max(page, 1);
            bar.SmallChange = Math.Max(page / 10, 1);
            SetScrollValue(bar, bar.Value);
        }
    }
}
