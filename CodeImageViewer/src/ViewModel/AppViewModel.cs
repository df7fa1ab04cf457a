/*
 * The application's root view model, the main window's DataContext. It starts without an image;
 * the images it opens become its canvases.
 */
namespace CodeImageViewer.ViewModel
{
    internal class AppViewModel : ExpandedMapViewModel
    {
        public AppViewModel() : base(null)
        {
        }
    }
}
