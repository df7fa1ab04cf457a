/*
 * Event data of Watcher's remote desktop session change; it carries nothing.
 */
using System;

namespace CodeImageViewer
{
    public class RDPSessionEventArgs : EventArgs
    {
    }
}
