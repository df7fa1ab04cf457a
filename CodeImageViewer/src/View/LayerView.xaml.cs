/*
 * Shows a grid holding one empty label; the constructor only loads the markup.
 */
using System.Windows.Controls;

namespace CodeImageViewer.View
{
    #region


    #endregion

    /// <summary>
    ///     Interaction logic for LayerView.xaml
    /// </summary>
    public partial class LayerView : UserControl
    {
        public LayerView()
        {
            InitializeComponent();
        }
    }
}
