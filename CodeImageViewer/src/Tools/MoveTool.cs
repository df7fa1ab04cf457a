/*
 * Drags the current layer. Mouse down captures the press point and the layer bitmap, each move
 * redraws that captured bitmap offset from the press point, and mouse up stops the drag. Every
 * move draws from the bitmap taken at mouse down, so offsets do not add up across moves.
 * CropOutSelectedArea instead replaces the layer image through a CropTool.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.Tools
{
    public class MoveTool : ToolBase
    {
        public override void OnMouseDown(ViewModel.CanvasViewModel sender, System.Windows.Input.MouseButtonEventArgs e, System.Windows.Point position)
        {
            start = position;
            original = sender.EditedImage.CurrentLayer.Image;
        }

        public override void OnMouseMove(ViewModel.CanvasViewModel sender, System.Windows.Input.MouseEventArgs e, System.Windows.Point position)
        {
            if (start.HasValue)
            {
                // The target has the document's size. With a press at (100,100) and the pointer at
                // (130,90), the captured bitmap is drawn at (30,-10).
                sender.EditedImage.CurrentLayer.Image = ImageHelper.CreateRenderTarget(sender.EditedImage.Width, sender.EditedImage.Height, (visual, context) =>
                {
                    int deltaX = (int)(position.X - start.Value.X);
                    int deltaY = (int)(position.Y - start.Value.Y);
                    context.DrawImage(original, new Rect(deltaX, deltaY, sender.EditedImage.Width, sender.EditedImage.Height));
                    ChangeCursorToHandCursor(sender, e);
                });
            }
        }

        public override void OnMouseUp(ViewModel.CanvasViewModel sender, System.Windows.Input.MouseButtonEventArgs e, System.Windows.Point position)
        {
            // Once start is cleared, moves do nothing until the next press.
            start = null;
            Mouse.SetCursor(Cursors.Cross);
        }

        public override BitmapSource Icon
        {
            get
            {
                return new BitmapImage(
                    new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\move.png"), UriKind.RelativeOrAbsolute));
            }
        }

        private System.Windows.Point? start;
        private BitmapSource original;

        private void ChangeCursorToHandCursor(object sender, MouseEventArgs args)
        {
            Mouse.SetCursor(Cursors.Hand);
        }

        private void CropOutSelectedArea(ViewModel.CanvasViewModel sender, System.Drawing.RectangleF selectedArea)
        {
            var cropTool = new CropTool(selectedArea);
            sender.EditedImage.CurrentLayer.Image = cropTool.CreateCroppedBitmap(sender.EditedImage.CurrentLayer.Image);

            sender.EditedImage.CurrentLayer.Image = cropTool.CreateImageGeometry();
        }
    }
}
