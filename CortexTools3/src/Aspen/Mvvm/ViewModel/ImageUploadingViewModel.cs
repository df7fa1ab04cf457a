namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the image upload.
    /// </summary>
    public class ImageUploadingViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the image view has taken over file opening.
        /// </summary>
        public bool FileUploadOpenIsEnabled { get; set; }

        /// <summary>
        /// Gets the view model an upload runs for; nothing uploads here, so null.
        /// </summary>
        /// <returns>The view model of the running upload, else null.</returns>
        public CodeDeviceViewModel GetCurrentCodeDeviceViewModel()
        {
            return null;
        }
    }
}
