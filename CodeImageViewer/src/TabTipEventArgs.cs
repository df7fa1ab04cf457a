/*
 * Visibility and screen rectangle of the touch keyboard window that Watcher tracks.
 */
using System;

namespace CodeImageViewer
{
    public class TabTipEventArgs : EventArgs
    {
        public bool Visible { get; set; }

        public ApiHelper.RECT Rect { get; set; }
    }
}
