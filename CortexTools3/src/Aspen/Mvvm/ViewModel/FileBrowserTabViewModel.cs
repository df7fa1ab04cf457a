namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the file browser tab.
    /// </summary>
    public class FileBrowserTabViewModel
    {
        /// <summary>
        /// Gets the view model a browse runs for; nothing browses here, so null.
        /// </summary>
        /// <returns>The view model of the running browse, else null.</returns>
        public CodeDeviceViewModel GetCurrentCodeDeviceViewModel()
        {
            return null;
        }
    }
}
