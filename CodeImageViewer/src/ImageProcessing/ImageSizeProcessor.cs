/*
 * Asks for a new size in a dialog and resizes the image only when the dialog returns true.
 */
using System.Windows;
using CodeImageViewer.Model;
using ResourceLibrary.LocalResources;

namespace CodeImageViewer.ImageProcessing
{
  public class ImageSizeProcessor : ImageProcessorBase
  {

    public override void Process(EditedImage image)
    {
      SizeSettings settings = new SizeSettings();

      // X carries the width and Y the height; the answer is read back from the same DataContext.
      settings.DataContext = new Point(image.Width, image.Height);

      if (settings.ShowDialog() == true)
      {
        // The cast throws if the dialog left anything but a Point in DataContext.
        image.Resize((Point)settings.DataContext);
      }
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public override string Name
    {
      get
      {
        return ResourceLibrary.LocalResources.ImageViewerRes.MenuResize;
      }
    }
  }
}
