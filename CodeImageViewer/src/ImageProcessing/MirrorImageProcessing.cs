/*
 * Turns the current layer 180 degrees about the image's centre, rendering into a new image of the
 * same whole-pixel size.
 */
using System.Windows;
using CodeImageViewer.Model;
using System.Windows.Media;
using ResourceLibrary.LocalResources;

namespace CodeImageViewer.ImageProcessing
{
  class MirrorImageProcessing : ImageProcessorBase
  {
    /// <summary>
    /// Static, so every instance shares it; successive calls alternate it between 180 and 0.
    /// </summary>
    private static double _rotationFactor;   

        
    public override void Process(EditedImage image)
    {
      var imgSource = image.CurrentLayer.Image;

      var doingRotation = false;
      var rotation = new RotateTransform();

      // Both branches use 180 degrees and differ only in what is left in _rotationFactor: a first
      // call stores 180 and the next resets it to 0.
      if (_rotationFactor == 0)
      {
         rotation.Angle = 180;
      }
      else
      {
        rotation.Angle = 180;
        doingRotation = true;
        _rotationFactor = 0;
      }

      if (doingRotation == false)
        _rotationFactor = rotation.Angle;

      
      // The centre is half the image's size, e.g. 400 by 300 gives 200, 150.
      rotation.CenterX = (image.Width/2);
      rotation.CenterY = (image.Height/2);

      image.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)image.CurrentLayer.Image.Width, (int)image.CurrentLayer.Image.Height, (visual, context) =>
        {
          context.DrawImage(image.CurrentLayer.Image, new Rect(0, 0, image.CurrentLayer.Image.Width, image.CurrentLayer.Image.Height));
          visual.Transform = rotation;
        });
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
        return ResourceLibrary.LocalResources.ImageViewerRes.MenuMirrorImage;
      }
    }
  }
}
