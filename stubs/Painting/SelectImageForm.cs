/*
 * Stand-in for the Painting library's SelectImageForm, written from its callers in CodeImageViewer
 * (View/CanvasView.xaml.cs, through Painting.Shapes.DrawingCanvas): a Windows Forms form that
 * shows a selected area of the canvas's back bitmap, cut out and enlarged.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Painting
{
    /// <summary>
    /// Shows the selected area of the back bitmap enlarged to fill its client area as far as the
    /// area's proportions allow, with each bitmap pixel drawn as a sharp block.
    /// </summary>
    public class SelectImageForm : Form
    {
        private RectangleF selectedArea;

        public SelectImageForm()
        {
            ResizeRedraw = true;
        }

        /// <summary>
        /// The bitmap the areas are cut from, set by the DrawingCanvas that hands out the form.
        /// </summary>
        internal Bitmap BackBitmap { get; set; }

        /// <summary>
        /// Shows the form with the area, given in back bitmap pixels, cut out and enlarged. The form
        /// paints only after this, so an area is always set by then.
        /// </summary>
        public void ShowSelectedArea(RectangleF area)
        {
            selectedArea = area;
            Show();
            Invalidate();
        }

        /// <summary>
        /// Scales the area by the largest factor that still fits the client area. Example: an area
        /// of 100x50 in a client area of 400x400 is drawn 400x200.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            var zoom = System.Math.Min(ClientSize.Width / selectedArea.Width, ClientSize.Height / selectedArea.Height);
            e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            e.Graphics.DrawImage(BackBitmap, new RectangleF(0, 0, selectedArea.Width * zoom, selectedArea.Height * zoom),
                selectedArea, GraphicsUnit.Pixel);
            base.OnPaint(e);
        }
    }
}
