/*
 * Reads a scroll control's width once at construction and exposes the last position inside that
 * width as Location.
 */
using System.Windows;
using Cyotek.Windows.Forms;

namespace CodeImageViewer.View
{
    public class HScrollProperties : ScrollProperties
    {
        #region Fields

        private readonly ScrollControl scrollControl;
        private readonly double width;
        private double location;

        #endregion

        #region Constructors

        public HScrollProperties(ScrollControl scrollControl) : base(scrollControl)
        {
            this.scrollControl = scrollControl;
            width = scrollControl.ActualWidth;
            // A width of 300 gives 299; a width of zero or less gives 0.
            location = width > 0 ? width - 1 : 0;
        }

        #endregion

        #region Properties

        public double Location
        {
            get { return location; }
            private set { }
        }

        #endregion
    }
}
