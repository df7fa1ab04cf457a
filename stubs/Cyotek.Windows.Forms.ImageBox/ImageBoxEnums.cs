// Stand-in for the Cyotek ImageBox library: the enumerations CodeImageViewer names.
namespace Cyotek.Windows.Forms
{
    /// <summary>
    /// What a left-button drag over an <see cref="ImageBox"/> does.
    /// </summary>
    public enum ImageBoxSelectionMode
    {
        /// <summary>The drag selects nothing.</summary>
        None,
        /// <summary>The drag selects a region.</summary>
        Rectangle,
        /// <summary>The drag selects a region, and the box zooms into it on release.</summary>
        Zoom
    }

    /// <summary>
    /// How an image is sized in its view.
    /// </summary>
    public enum ImageBoxSizeMode
    {
        Normal,
        Fit,
        Stretch
    }

    /// <summary>
    /// The frame drawn around an image.
    /// </summary>
    public enum ImageBoxBorderStyle
    {
        None,
        FixedSingle,
        FixedSingleDropShadow
    }

    /// <summary>
    /// The direction of a zoom change.
    /// </summary>
    public enum ImageBoxZoomActions
    {
        None,
        ZoomIn,
        ZoomOut
    }

    /// <summary>
    /// Who caused an action.
    /// </summary>
    public enum ImageBoxActionSources
    {
        Unknown,
        User
    }
}
