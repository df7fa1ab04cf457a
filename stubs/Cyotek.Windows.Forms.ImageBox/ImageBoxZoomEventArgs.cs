// Stand-in for the Cyotek ImageBox library: the data of a zoom change.
using System;

namespace Cyotek.Windows.Forms
{
    /// <summary>
    /// Data of a zoom change: its direction, who caused it, and the zoom before and after, in percent.
    /// </summary>
    public class ImageBoxZoomEventArgs : EventArgs
    {
        public ImageBoxZoomEventArgs(ImageBoxZoomActions actions, ImageBoxActionSources source, int oldZoom, int newZoom)
        {
            Actions = actions;
            Source = source;
            OldZoom = oldZoom;
            NewZoom = newZoom;
        }

        public ImageBoxZoomActions Actions { get; }

        public ImageBoxActionSources Source { get; }

        public int OldZoom { get; }

        public int NewZoom { get; }
    }
}
