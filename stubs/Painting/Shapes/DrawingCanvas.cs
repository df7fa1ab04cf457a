/*
 * Stand-in for the Painting library's DrawingCanvas, written from its caller in CodeImageViewer
 * (View/CanvasView.xaml and .xaml.cs, where it is the SelectionCanvas in a WindowsFormsHost): a
 * Windows Forms control that paints a back bitmap and hands out the form showing parts of it.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Painting.Shapes
{
    /// <summary>
    /// Paints its back bitmap at its own size from the top left corner and keeps the name of the
    /// backup file the bitmap was read from.
    /// </summary>
    public class DrawingCanvas : Control
    {
        private Bitmap backBmp;
        private string backupFileName = string.Empty;
        /// <summary>
        /// The canvas's form, made on first request and again after the user has closed it.
        /// </summary>
        private SelectImageForm selectImageForm;

        public void SetBackupFileName(string path)
        {
            backupFileName = path;
        }

        /// <summary>
        /// Takes the bitmap as the back image. The canvas keeps the size its host gives it, so a
        /// canvas the layout leaves without height stays hidden over the zoomable image.
        /// </summary>
        public void SetBackBMP(Bitmap bmp)
        {
            backBmp = bmp;
            Invalidate();
        }

        /// <summary>
        /// Returns the canvas's form, holding the current back bitmap and titled with the backup
        /// file's name.
        /// </summary>
        public SelectImageForm GetSelectImageForm()
        {
            if (selectImageForm == null || selectImageForm.IsDisposed)
                selectImageForm = new SelectImageForm();
            selectImageForm.BackBitmap = backBmp;
            selectImageForm.Text = Path.GetFileName(backupFileName);
            return selectImageForm;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (backBmp != null)
                e.Graphics.DrawImage(backBmp, 0, 0, backBmp.Width, backBmp.Height);
            base.OnPaint(e);
        }
    }
}
