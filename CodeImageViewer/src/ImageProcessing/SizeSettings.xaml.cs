/*
 * Modal dialog asking for a new image size. ImageSizeProcessor puts the current size in
 * DataContext as a Point (X is the width) and reads the new size back from there after ShowDialog
 * returns true.
 */
using System.Windows;

namespace CodeImageViewer.ImageProcessing
{
    /// <summary>
    /// Interaction logic for SizeSettings.xaml
    /// </summary>
    public partial class SizeSettings : Window
    {
        public SizeSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A boxed Point cannot be written through bindings, so the answer replaces DataContext.
        /// A size that is not a whole number of at least one pixel keeps the dialog open.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(widthValue.Text, out int width) && int.TryParse(heightValue.Text, out int height)
                && width > 0 && height > 0)
            {
                DataContext = new Point(width, height);
                DialogResult = true;
                Close();
            }
        }
    }
}
