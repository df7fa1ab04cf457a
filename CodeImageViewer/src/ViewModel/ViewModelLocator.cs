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
        /// Null until ExpandedMapViewModel.OpenDefaultFile, or App at a start without a file, sets it
        /// to the base model.
        /// </summary>
        public static CanvasViewModel CanvasViewModel { get; set; }
    }
}
