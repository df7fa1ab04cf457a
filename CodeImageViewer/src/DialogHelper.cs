/*
 * Asks the user for an image file to open.
 */
using System.IO;
using Microsoft.Win32;

namespace CodeImageViewer
{
    public static class DialogHelper
    {
        /// <summary>
        /// Returns false, with file null, when the dialog is cancelled.
        /// </summary>
        public static bool ShowOpenFileDialog(out FileInfo file)
        {
            var dialog = new OpenFileDialog()
            {
                Filter = "Image files|*.pgm;*.png;*.bmp;*.jpg;*.jpeg;*.gif;*.tif;*.tiff|All files|*.*"
            };
            file = dialog.ShowDialog() == true ? new FileInfo(dialog.FileName) : null;
            return file != null;
        }
    }
}
