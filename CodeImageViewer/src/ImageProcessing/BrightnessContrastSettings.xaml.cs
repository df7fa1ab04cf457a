/*
 * Modal dialog whose sliders bind straight to the processor set as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace CodeImageViewer.ImageProcessing
{
    /// <summary>
    /// Interaction logic for BrightnessContrastSettings.xaml
    /// </summary>
    public partial class BrightnessContrastSettings : Window
    {
        public BrightnessContrastSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reports true to ShowDialog; Cancel needs no handler, since IsCancel makes it return
        /// false.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
