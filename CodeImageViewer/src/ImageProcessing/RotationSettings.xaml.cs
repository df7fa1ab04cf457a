/*
 * Modal dialog listing the rotation choices; RotationProcessor reads its radio buttons by name
 * after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace CodeImageViewer.ImageProcessing
{
    /// <summary>
    /// Interaction logic for RotationSettings.xaml
    /// </summary>
    public partial class RotationSettings : Window
    {
        public RotationSettings()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
