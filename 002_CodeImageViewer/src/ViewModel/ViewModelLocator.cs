/*
 * The shared view models: the application model, the properties panel's model and the canvas
 * view model that opened the default file.
 */
namespace CodeImageViewer.ViewModel
{
    internal static class ViewModelLocator
    {
        public static ImagePropertiesViewModel PropertiesViewModel { get; set; } = new ImagePropertiesViewModel();

        public static AppViewModel BaseModel { get; } = new AppViewModel();

        /// <summary>
        /// Null until ExpandedMapViewModel.OpenDefaultFile sets it.
        /// </summary>
        public static CanvasViewModel CanvasViewModel { get; set; }
    }
}
