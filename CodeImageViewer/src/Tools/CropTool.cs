/*
 * Tracks a crop selection as a GDI+ rectangle plus stored corner points, draws it while the user
 * drags, and copies the selected pixels out of a System.Drawing bitmap. The base tool calls
 * DrawMethod with the drag points. DrawMethod rebuilds rect from those points and calls
 * CreateImageGeometry, which renders a clip from CreateSelectingGeometry using the stored corners.
 * DrawCrop reads only rect, so a crop copies whatever rect last held, whether it came from a drag,
 * the Rectangle setter or a constructor.
 */
using CodeImageViewer.ImageProcessing;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.Tools
{
    public class CropTool : PrimitiveTool
    {
        /// <summary>
        /// Area copied by DrawCrop, in source bitmap pixels.
        /// </summary>
        private System.Drawing.Rectangle rect;
        private System.Drawing.Rectangle minimap;
        /// <summary>
        /// Top-left and bottom-right corners used by the selection geometry; in this class only the
        /// RectangleF constructor assigns them.
        /// </summary>
        private System.Drawing.Point position; 
        private System.Drawing.Point endPosition; 

        public System.Drawing.Rectangle Rectangle
        {
            get
            {
                return rect;
            }

            set
            {
                rect = value;
            }
        } 
                
        public CropTool()
        {
            // Corner fields stay at (0,0) here, so CreateSelectingGeometry adds nothing until they
            // are set.
            rect = new System.Drawing.Rectangle(0, 0, 100, 100);          
        }
        /// <summary>
        /// Casts truncate toward zero: (10.7, 5.2, 50.9, 20.5) gives X 10, Y 5, Width 50, Height
        /// 20, and endPosition (60, 25).
        /// </summary>
        public CropTool(RectangleF rectF)
        {
            minimap.X = (int)rectF.X;
            minimap.Y = (int)rectF.Y;
            minimap.Height = (int)rectF.Height;
            minimap.Width = (int)rectF.Width;

            rect = minimap;

            position.X = rect.X;
            position.Y = rect.Y;

            endPosition.X = rect.X + rect.Width;
            endPosition.Y = rect.Y + rect.Height;
        }
        public System.Windows.Media.Imaging.BitmapSource CreateCroppedBitmap(System.Windows.Media.Imaging.BitmapSource srcImg)
        {
            // Width and Height are the source's pixel size, so the crop starts at the origin and
            // spans the whole source whatever its resolution.
            var cropArea = new Int32Rect { X = 0, Y = 0, Width = srcImg.PixelWidth, Height = srcImg.PixelHeight };
            return new System.Windows.Media.Imaging.CroppedBitmap(srcImg, cropArea);
        }
        public BitmapSource CreateImageGeometry()
        {
            // The target is endPosition.X by endPosition.Y; the callback only pushes the selection
            // clip and draws nothing.
            return ImageHelper.CreateRenderTarget(endPosition.X, endPosition.Y, (visual, context) => 
            {               
                context.PushClip(this.CreateSelectingGeometry(endPosition).Geometry);                
            }); 
        }

        public GeometryDrawing CreateSelectingGeometry(System.Drawing.Point end)
        {
            var geo = new GeometryDrawing()
            {
                Brush = System.Windows.Media.Brushes.LightBlue,
                Pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, 1)
            };
            var grp = new GeometryGroup();
            // Both start coordinates must be strictly positive, so a selection starting on row or
            // column 0 gives an empty group.
            if (position.X > 0 && position.Y > 0)
            {
                grp.Children.Add(new RectangleGeometry(new Rect(new System.Windows.Point(position.X, position.Y),
                                                     new System.Windows.Point(endPosition.X, endPosition.Y))));
                // Only the size is stored; X and Y are left at 0.
                minimap = new System.Drawing.Rectangle { Width = endPosition.X - position.X, Height = endPosition.Y - position.Y };
            }
            geo.Geometry = grp;
            return geo;

        }


        public System.Drawing.Bitmap DrawCrop(System.Drawing.Bitmap srcImg)
        {            
            int bmpWidth = srcImg.Width;   
            int bmpHeight = srcImg.Height;
           
            // The start is clamped into the bitmap, and a negative Left or Top shortens the span.
            // Example: width 200, Left -10, Width 50 gives x1 0, x2 39, copyWidth 40.
            int x1 = Math.Max(0, Math.Min(bmpWidth - 1, this.rect.Left));
            int y1 = Math.Max(0, Math.Min(bmpHeight - 1, this.rect.Top));
            int x2 = Math.Min(bmpWidth - 1, x1 + this.rect.Width - 1 + (this.rect.Left < 0 ? this.rect.Left : 0));
            int y2 = Math.Min(bmpHeight - 1, y1 + this.rect.Height - 1 + (this.rect.Top < 0 ? this.rect.Top : 0));

            int copyWidth = x2 - x1 + 1;
            int copyHeight = y2 - y1 + 1;

            // 8-bit indexed stays 1 byte per pixel; every other format is locked as 24bpp RGB, 3
            // bytes, with GDI+ converting during LockBits.
            var pxFormat = srcImg.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed ? System.Drawing.Imaging.PixelFormat.Format8bppIndexed : System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            var srcData = srcImg.LockBits(new Rectangle(0, 0, bmpWidth, bmpHeight), ImageLockMode.ReadOnly, pxFormat);
            Bitmap copyImg = new Bitmap(copyWidth, copyHeight, pxFormat);
            // The indexed copy takes the source's colours.
            if (pxFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed) copyImg.Palette = srcImg.Palette;
            var dstData = copyImg.LockBits(new Rectangle(0, 0, copyWidth, copyHeight), ImageLockMode.ReadWrite, pxFormat);

            int srcStride = srcData.Stride;
            int dstStrude = dstData.Stride;
            int bytesPerPixel = srcImg.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed ? 1 : 3;

            unsafe
            {
                // Starts at row y1, column x1 of the source. Each row copies
                // copyWidth*bytesPerPixel bytes, then both pointers advance by their own stride,
                // because padded row widths differ between the bitmaps.
                byte* psrc = (byte*)(srcData.Scan0.ToPointer()) + (y1 * srcStride) + (x1 * bytesPerPixel);
                byte* pdst = (byte*)(dstData.Scan0.ToPointer());
                for (int row = y1; row <= y2; row++)
                {
                    Buffer.MemoryCopy(psrc, pdst, dstStrude, copyWidth * bytesPerPixel);

                    psrc += srcStride;
                    pdst += dstStrude;
                }
            }
            // Both locks must be released before the bitmaps are used again.
            copyImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            return copyImg;
        }

        protected override void DrawMethod(DrawingContext context, System.Windows.Point start, System.Windows.Point end,
            System.Windows.Media.Brush brush, System.Windows.Media.Pen pen)
        {
            var startP = new System.Drawing.Point((int)start.X, (int)start.Y);
            var endP = new System.Drawing.Point((int)end.X, (int)end.Y);
            var swapped = false;
            // Swaps the points when end is right of or below start on either axis. Example: start
            // (50,40), end (120,90) gives startP (120,90) and endP (50,40); rect spans the two
            // corners either way, (50,40,70,50).
            if (start.X < end.X || start.Y < end.Y)
            {
                startP = new System.Drawing.Point((int)end.X, (int)end.Y);
                endP = new System.Drawing.Point((int)start.X, (int)start.Y);
                swapped = true;
            }
            rect = System.Drawing.Rectangle.FromLTRB(Math.Min(startP.X, endP.X), Math.Min(startP.Y, endP.Y), Math.Max(startP.X, endP.X), Math.Max(startP.Y, endP.Y));

            CreateImageGeometry();

            // Both branches draw the same area, because Rect(Point, Point) orders its corners
            // itself.
            if (!swapped)
                context.DrawRectangle(brush, pen, new Rect(start, end));
            else
                context.DrawRectangle(brush, pen, new Rect(end, start));

        }

        public override System.Windows.Media.Imaging.BitmapSource Icon
        {
            get
            {
                // CodeBase is a file URI of the executing assembly; each get builds a new
                // BitmapImage from the icon beside it.
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase),
                   @"EditorIcons\rectangle.png"), UriKind.RelativeOrAbsolute));
            }
        }
    }
}
