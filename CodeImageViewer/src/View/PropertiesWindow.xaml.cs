/*
 * Sets up the properties window: the constructor fixes starting widths, the view model is taken
 * from ViewModelLocator after the template is applied, the text box's MaxWidth binding is built on
 * load, and resizes that keep the height grow the window's MaxWidth and resize the text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer.View
{
    /// <summary>
    ///     Interaction logic for PropertiesWindow.xaml
    /// </summary>
    public partial class PropertiesWindow
    {
        public PropertiesWindow()
        {
            InitializeComponent();
            MaxWidth = 475;
            TextBoxWidth = 445;
        }

        public double TextBoxWidth { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DataContext = ViewModelLocator.PropertiesViewModel;
        }

        private void DataBindingMode(string mode)
        {
            var textBoxBinding = new Binding
            {
                Source = this,
                Mode = (BindingMode) Enum.Parse(typeof(BindingMode), mode),
                Path = new PropertyPath("TextBoxWidth"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            textbox1.SetBinding(MaxWidthProperty, textBoxBinding);
        }

        private void PropertiesWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The mode name "Default" is parsed back into BindingMode.Default by DataBindingMode.
            DataBindingMode(BindingMode.Default.ToString());
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizes that change the height leave every width as it is.
            if (e.NewSize.Height == Height)
            {
                MaxWidth += 10;
                // The text box stays 50 narrower than the window; a window 600 wide gives 550.
                TextBoxWidth = Width - 50;
                textbox1.Width = TextBoxWidth;
                textbox1.GetBindingExpression(MaxWidthProperty)?.UpdateTarget();
            }
        }
    }
}
