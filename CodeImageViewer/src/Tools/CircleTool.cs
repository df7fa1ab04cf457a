/*
 * Gives PrimitiveTool an ellipse that uses the start point as its centre.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.Tools
{
    public class CircleTool : PrimitiveTool
    {
        protected override void DrawMethod(DrawingContext context, Point start,
        Point end, Brush brush, Pen pen)
        {
            // The radii are the distances to the end point on each axis: start (10,10) and end
            // (40,25) give radii 30 and 15. Math.Abs keeps them positive for drags up or left.
            context.DrawEllipse(brush, pen, start,
            Math.Abs(start.X - end.X), Math.Abs(start.Y - end.Y));
        }

        public override BitmapSource Icon
        {
            get
            {
                return new BitmapImage(
                    new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\circle.png"), UriKind.RelativeOrAbsolute));
            }
        }
    }
}
