/*
 * While a button is held, each move redraws the current layer from its own bitmap and paints the
 * clip of three ellipses from CreateSelectingGeometry, centred on the pointer, with the fore colour
 * for the left button and the back colour for the right. Every move, pressed or not, records the
 * pointer in previousCoordinates.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.Tools
{
    public class BrushTool : ToolBase
    {
        private string handPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\move.png");
        public override void OnMouseMove(ViewModel.CanvasViewModel sender, System.Windows.Input.MouseEventArgs e, System.Windows.Point position)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                sender.EditedImage.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)sender.EditedImage.CurrentLayer.Image.Width, (int)sender.EditedImage.CurrentLayer.Image.Height, (visual, context) =>
                {
                    context.DrawImage(sender.EditedImage.CurrentLayer.Image, new Rect(0, 0, sender.EditedImage.CurrentLayer.Image.Width, sender.EditedImage.CurrentLayer.Image.Height));
                    context.PushTransform(new TranslateTransform(position.X - 50, position.Y - 50));
                    context.PushClip(CreateSelectingGeometry());
                    context.DrawRectangle((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed ? sender.Toolbox.ForePen : sender.Toolbox.BackPen).Brush, null, new Rect(0, 0, 100, 100));
                });
            }
            previousCoordinates = position;
        }

        /// <summary>
        /// Each read loads brush.png from EditorIcons, next to the assembly's CodeBase, into a new
        /// BitmapImage.
        /// </summary>
        public override BitmapSource Icon
        {
            get
            {
                return new BitmapImage(
                    new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\brush.png"), UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Updated by every OnMouseMove call.
        /// </summary>
        private System.Windows.Point previousCoordinates;

        /// <summary>
        /// Builds three touching ellipses, each 25 wide and 50 tall, centred at x 25, 50 and 75 on
        /// y 50. Together they span x 12.5 to 87.5 and y 25 to 75, around (50, 50), which
        /// OnMouseMove moves to the pointer. The brush and pen are set on a GeometryDrawing, but only
        /// the group is returned.
        /// </summary>
        public GeometryGroup CreateSelectingGeometry()
        {
            var geometryDrawing = new GeometryDrawing();

            geometryDrawing.Brush = Brushes.LightBlue;
            geometryDrawing.Pen = new Pen(Brushes.Gray, 1.0);

            var group1 = new GeometryGroup();

            group1.Children.Add(new EllipseGeometry(new Point(25, 50), 12.5, 25));
            group1.Children.Add(new EllipseGeometry(new Point(50, 50), 12.5, 25));
            group1.Children.Add(new EllipseGeometry(new Point(75, 50), 12.5, 25));

            geometryDrawing.Geometry = group1;

            return group1;
        }
    }
}
