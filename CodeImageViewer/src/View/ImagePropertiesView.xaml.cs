/*
 * Shows image properties in a list view. When the template is applied and no data context is set
 * yet, it takes the properties view model from the locator and then selects the last item in the
 * list, if the list has any.
 */
using System.Windows.Controls;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer.View
{
    #region


    #endregion

    /// <summary>
    ///     Interaction logic for ImagePropertiesView.xaml
    /// </summary>
    public partial class ImagePropertiesView : UserControl
    {
        public ImagePropertiesView()
        {
            InitializeComponent();
            
        }

        public override void OnApplyTemplate()
        {
            if (DataContext == null)
            {
                DataContext = ViewModelLocator.PropertiesViewModel;
                if (PropertiesView.Items.Count > 0)
                    PropertiesView.SelectedItem = PropertiesView.Items[PropertiesView.Items.Count-1];
            }
        }
    }
}
