/*
 * The drawing step of ImageHelper.CreateRenderTarget: it draws into the context and may set an
 * Effect or Transform on the visual, both of which the render then applies.
 */
using System.Windows.Media;

namespace CodeImageViewer.ImageEditing
{
    public delegate void DrawingCallback(DrawingVisual visual, DrawingContext context);
}
