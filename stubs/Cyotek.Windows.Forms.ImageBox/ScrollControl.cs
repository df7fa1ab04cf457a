// Stand-in for the Cyotek ImageBox library: a control with its own scroll bars, the base of ImageBox.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyotek.Windows.Forms
{
    /// <summary>
    /// A control with its own horizontal and vertical scroll bars, which raises Scroll when the
    /// position of either changes. A bare ScrollControl has nothing to scroll: it shows a bar only
    /// when told to always show it.
    /// </summary>
    public class ScrollControl : Control
    {
        internal readonly HScrollBar hScrollBar = new HScrollBar();
        internal readonly VScrollBar vScrollBar = new VScrollBar();
        private bool hScroll;
        private bool vScroll;
        private bool alwaysShowHScroll;
        private bool alwaysShowVScroll;

        public ScrollControl()
        {
            hScrollBar.Visible = false;
            vScrollBar.Visible = false;
            hScrollBar.Scroll += ScrollBar_Scroll;
            vScrollBar.Scroll += ScrollBar_Scroll;
            Controls.Add(hScrollBar);
            Controls.Add(vScrollBar);
            HorizontalScroll = new ScrollProperties(hScrollBar);
            VerticalScroll = new ScrollProperties(vScrollBar);
        }

        /// <summary>
        /// Raised when the position of a bar changes, by the user or by code; OldValue and
        /// NewValue hold the positions before and after.
        /// </summary>
        public event ScrollEventHandler Scroll;

        /// <summary>
        /// Gets whether the horizontal bar shows.
        /// </summary>
        public bool HScroll
        {
            get { return hScroll; }
        }

        /// <summary>
        /// Gets whether the vertical bar shows.
        /// </summary>
        public bool VScroll
        {
            get { return vScroll; }
        }

        public double ActualWidth
        {
            get { return Width; }
        }

        /// <summary>
        /// Gets or sets whether the horizontal bar shows even when there is nothing to scroll; it
        /// is then disabled.
        /// </summary>
        public bool AlwaysShowHScroll
        {
            get { return alwaysShowHScroll; }
            set
            {
                alwaysShowHScroll = value;
                UpdateScrollBars();
            }
        }

        /// <summary>
        /// Gets or sets whether the vertical bar shows even when there is nothing to scroll; it is
        /// then disabled.
        /// </summary>
        public bool AlwaysShowVScroll
        {
            get { return alwaysShowVScroll; }
            set
            {
                alwaysShowVScroll = value;
                UpdateScrollBars();
            }
        }

        public ScrollProperties HorizontalScroll { get; }

        public ScrollProperties VerticalScroll { get; }

        /// <summary>
        /// Gets the client area that the shown bars leave free.
        /// </summary>
        protected Rectangle ViewRectangle
        {
            get
            {
                return new Rectangle(0, 0,
                    Math.Max(ClientSize.Width - (vScroll ? SystemInformation.VerticalScrollBarWidth : 0), 0),
                    Math.Max(ClientSize.Height - (hScroll ? SystemInformation.HorizontalScrollBarHeight : 0), 0));
            }
        }

        /// <summary>
        /// Decides which bars show; here only the ones that always show, with nothing to scroll.
        /// </summary>
        protected virtual void UpdateScrollBars()
        {
            ShowScrollBars(alwaysShowHScroll, alwaysShowVScroll, false, false);
        }

        /// <summary>
        /// Shows or hides each bar, enables it, and places it along the bottom or right edge.
        /// </summary>
        protected void ShowScrollBars(bool showH, bool showV, bool enableH, bool enableV)
        {
            hScroll = showH;
            vScroll = showV;
            hScrollBar.Visible = showH;
            vScrollBar.Visible = showV;
            hScrollBar.Enabled = enableH;
            vScrollBar.Enabled = enableV;

            int height = SystemInformation.HorizontalScrollBarHeight;
            int width = SystemInformation.VerticalScrollBarWidth;
            hScrollBar.SetBounds(0, ClientSize.Height - height, Math.Max(ClientSize.Width - (showV ? width : 0), 0), height);
            vScrollBar.SetBounds(ClientSize.Width - width, 0, width, Math.Max(ClientSize.Height - (showH ? height : 0), 0));
        }

        /// <summary>
        /// Moves a bar to value, kept within the positions its range allows, and raises Scroll
        /// when the position changes.
        /// </summary>
        internal void SetScrollValue(ScrollBar bar, int value)
        {
            value = Math.Max(Math.Min(value, bar.Maximum - bar.LargeChange + 1), bar.Minimum);
            if (value != bar.Value)
            {
                int oldValue = bar.Value;
                bar.Value = value;
                OnScroll(new ScrollEventArgs(ScrollEventType.ThumbPosition, oldValue, value,
                    bar == hScrollBar ? ScrollOrientation.HorizontalScroll : ScrollOrientation.VerticalScroll));
            }
        }

        protected virtual void OnScroll(ScrollEventArgs e)
        {
            Scroll?.Invoke(this, e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBars();
        }

        private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // The bar itself takes the new value only after this handler; it is set first so that
            // handlers read the new position. A scroll that ends where it started is not passed on.
            if (e.NewValue != e.OldValue)
            {
                ((ScrollBar)sender).Value = e.NewValue;
                OnScroll(e);
            }
        }
    }
}
