/*
 * Replaces the current layer's image with a copy rendered through a grayscale effect, at the same
 * size truncated to whole pixels.
 */
using CodeImageViewer.Effects;
using CodeImageViewer.Model;
using System;
using System.Windows;
using System.Windows.Media.Effects;
using ResourceLibrary.LocalResources;

namespace CodeImageViewer.ImageProcessing
{
  public class GrayscaleProcessor : ImageProcessorBase
  {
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
        return ResourceLibrary.LocalResources.ImageViewerRes.MenuDesaturate;
      }
    }


    /// <summary>
    /// Built on the first Process call and reused for every later call.
    /// </summary>
    Lazy<Effect> effect = new Lazy<Effect>(() => new GrayscaleEffect());

    /// <summary>
    /// Processes the specified image.
    /// </summary>
    /// <param name="image">The image.</param>
    public override void Process(EditedImage image)
    {
      // The callback reads the source image from the layer, which is reassigned only once
      // CreateRenderTarget has returned.
      image.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)image.CurrentLayer.Image.Width, (int)image.CurrentLayer.Image.Height, (visual, context) =>
      {
        visual.Effect = effect.Value;
        context.DrawImage(image.CurrentLayer.Image, new Rect(0, 0, image.CurrentLayer.Image.Width, image.CurrentLayer.Image.Height));
      });
    }
  }
}
