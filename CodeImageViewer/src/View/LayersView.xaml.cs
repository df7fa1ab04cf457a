/*
 * Layers palette of one canvas, opened by ExpandedMapViewModel.UpdateLayersPalette with that view
 * model as DataContext. It lists the image's layers with a visibility check box and the name, keeps
 * the selection on the image's current layer, and moves the current layer up or down the list.
 */
using System.Windows;
using System.Windows.Controls;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer.View
{
    /// <summary>
    /// Interaction logic for LayersView.xaml
    /// </summary>
    public partial class LayersView : Window
    {
        public LayersView()
        {
            InitializeComponent();
        }

        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ExpandedMapViewModel).MoveLayerUp();
            UpdateMoveButtons();
        }

        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ExpandedMapViewModel).MoveLayerDown();
            UpdateMoveButtons();
        }

        private void layersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMoveButtons();
        }

        /// <summary>
        /// Up needs a layer before the current one and Down a layer after it; with no current
        /// layer both stay disabled. A move keeps the selection, so it updates the buttons itself.
        /// </summary>
        private void UpdateMoveButtons()
        {
            var model = DataContext as ExpandedMapViewModel;
            var index = model.EditedImage.Layers.IndexOf(model.EditedImage.CurrentLayer);
            upButton.IsEnabled = model.CanMoveLayerUp();
            downButton.IsEnabled = index >= 0 && index < model.EditedImage.Layers.Count - 1;
        }
    }
}
