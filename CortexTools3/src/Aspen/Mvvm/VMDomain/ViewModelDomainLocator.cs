using Aspen.Mvvm.ViewModel;

namespace Aspen.Mvvm.VMDomain
{
    /// <summary>
    /// Holds the one instance of each view model; all are created with the type.
    /// </summary>
    public static class ViewModelDomainLocator
    {
        public static MainMenuViewModel MainMenuViewModel { get; } = new MainMenuViewModel();

        public static ImageViewModel ImageViewModel { get; } = new ImageViewModel();

        public static ImageUploadingViewModel ImageUploadViewModel { get; } = new ImageUploadingViewModel();

        public static FileBrowserTabViewModel FileBrowserViewModel { get; } = new FileBrowserTabViewModel();

        /// <summary>
        /// Gets the start view, the download view.
        /// </summary>
        public static object DefaultViewModel { get; } = CodeDeviceViewModel.DownloadViewModel;
    }
}
