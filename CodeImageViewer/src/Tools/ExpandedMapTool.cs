/*
 * On mouse down, stores the current layer's bitmap and the press point. A single-layer image gets
 * one new layer, and every layer is made visible. The second layer in enumeration order then
 * receives the stored bitmap, leaving two layers that hold the same picture.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using CodeImageViewer.ViewModel;
using System.Reflection;
using System.IO;

namespace CodeImageViewer.Tools
{
    class ExpandedMapTool : ToolBase
    {
        private ImageSource original;
        private System.Windows.Point position;
        private System.Windows.Point start;

        public override void OnMouseDown(CanvasViewModel sender, MouseButtonEventArgs e, System.Windows.Point mouseDownPoint)
        {
            // Without a canvas, no field changes.
            if (sender == null)
                return;

            original = sender.EditedImage.CurrentLayer.Image;
            // Later presses on an image that already has two or more layers add nothing and only
            // update start.
            if (sender.EditedImage.Layers.Count == 1)
            {
                sender.EditedImage.AddLayer();
                var i = 0;
                foreach (var layer in sender.EditedImage.Layers)
                {
                    i++;
                    layer.Visible = true;
                    if (i == 2)
                    {
                        layer.Image = (BitmapSource)original;
                        position = mouseDownPoint;
                    }
                }
            }
            start = mouseDownPoint;
        }

        public override BitmapSource Icon
        {
            get
            {
                return new BitmapImage(
                    new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "EditorIcons\\document.png"), UriKind.RelativeOrAbsolute));
            }
        }
    }
}
