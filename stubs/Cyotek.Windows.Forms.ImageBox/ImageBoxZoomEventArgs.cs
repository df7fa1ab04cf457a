// Stand-in for the Cyotek ImageBox library: the data of a zoom change.
using System;

namespace Cyotek.Windows.Forms
{
    /// <summary>
    /// Data of a zoom change: its direction, who caused it, and the zoom before and after, in percent.
    /// The program only builds it, for an event nothing can subscribe to, so none of it is kept.
    /// </summary>
    public class ImageBoxZoomEventArgs : EventArgs
    {
        public ImageBoxZoomEventArgs(ImageBoxZoomActions actions, ImageBoxActionSources source, int oldZoom, int newZoom)
        {
        }
    }
}
