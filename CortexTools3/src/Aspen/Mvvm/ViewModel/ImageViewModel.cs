using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the image view: opens image files in CodeImageViewer.
    /// </summary>
    public class ImageViewModel
    {
        public ImageViewModel()
        {
            OpenFileBrowserCommand = new RelayCommand(OpenFileBrowser);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file browser has been opened for this view.
        /// </summary>
        public bool FileUploadOpenIsEnabled { get; set; }

        /// <summary>
        /// Gets the command that lets the user pick an image and opens it in CodeImageViewer.
        /// </summary>
        public ICommand OpenFileBrowserCommand { get; }

        private static void OpenFileBrowser(object parameter)
        {
            var fileDialog = new OpenFileDialog { Filter = "Images (*.bmp;*.pgm;*.jpg;*.png)|*.bmp;*.pgm;*.jpg;*.png" };
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }

            var viewerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CodeImageViewer.exe");
            if (!File.Exists(viewerPath))
            {
                MessageBox.Show("CodeImageViewer.exe was not found in " + AppDomain.CurrentDomain.BaseDirectory, "CodeImageViewer");
                return;
            }

            // CodeImageViewer opens its first argument and takes the UI culture from the second.
            var cultureName = CultureInfo.CurrentUICulture.Name;
            var arguments = "\"" + fileDialog.FileName + "\"";
            Process.Start(viewerPath, string.IsNullOrEmpty(cultureName) ? arguments : arguments + " " + cultureName);
        }
    }
}
