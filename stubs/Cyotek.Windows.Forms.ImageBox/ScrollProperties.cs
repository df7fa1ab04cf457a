// Stand-in for the Cyotek ImageBox library: the state of one scroll bar of a ScrollControl.
using System.Windows.Forms;

namespace Cyotek.Windows.Forms
{
    /// <summary>
    /// Describes one scroll bar of a <see cref="ScrollControl"/>.
    /// </summary>
    public class ScrollProperties
    {
        private readonly ScrollBar bar;

        /// <summary>
        /// Properties of the container that stand for none of its own bars, so Enabled is false.
        /// </summary>
        protected ScrollProperties(ScrollControl container)
        {
        }

        internal ScrollProperties(ScrollBar bar)
        {
            this.bar = bar;
        }

        /// <summary>
        /// Gets whether the bar is shown and has something to scroll.
        /// </summary>
        public bool Enabled
        {
            get { return bar != null && bar.Enabled; }
        }
    }
}
