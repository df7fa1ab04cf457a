/*
 * The gesture a canvas is in between mouse press and release. None is the default, so a field
 * that is never set reads None.
 */
namespace CodeImageViewer
{
    public enum MouseHandlingMode
    {
        None,
        Panning,
        Zooming,
        DraggingRectangles,
        UsingVScrollBar,
        UsingHScrollBar
    }
}
