/*
 * Turns a drag into DrawMethod calls. The press keeps its point and the current layer's picture;
 * each move with a button held, and the release, redraw that picture and DrawMethod from the
 * press point to the pointer over it, with the fore pen for the left button and the back pen for
 * the right, so only the latest shape shows.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer.Tools
{
    public abstract class PrimitiveTool : ToolBase
    {
        private Point? start;
        private BitmapSource original;

        protected abstract void DrawMethod(DrawingContext context, Point start, Point end, Brush brush, Pen pen);

        public override void OnMouseDown(CanvasViewModel sender, MouseButtonEventArgs e, Point position)
        {
            start = position;
            original = sender.EditedImage.CurrentLayer.Image;
        }

        public override void OnMouseMove(CanvasViewModel sender, MouseEventArgs e, Point position)
        {
            if (start.HasValue && (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed))
            {
                Draw(sender, position, e.LeftButton == MouseButtonState.Pressed ? sender.Toolbox.ForePen : sender.Toolbox.BackPen);
            }
        }

        public override void OnMouseUp(CanvasViewModel sender, MouseButtonEventArgs e, Point position)
        {
            if (start.HasValue)
            {
                Draw(sender, position, e.ChangedButton == MouseButton.Right ? sender.Toolbox.BackPen : sender.Toolbox.ForePen);
            }
            start = null;
        }

        private void Draw(CanvasViewModel sender, Point position, Pen pen)
        {
            sender.EditedImage.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)original.Width, (int)original.Height, (visual, context) =>
            {
                context.DrawImage(original, new Rect(0, 0, original.Width, original.Height));
                DrawMethod(context, start.Value, position, null, pen);
            });
        }
    }
}
