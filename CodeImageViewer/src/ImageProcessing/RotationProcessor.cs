/*
 * Rotates the current layer by the step chosen in RotationSettings. Process maps the checked radio
 * button to an angle, and CreateRenderImage renders the layer through that RotateTransform: about
 * the image centre for 180, and into an output of swapped width and height for a quarter turn. The
 * output gets a gray outline.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using CodeImageViewer.Effects;
using CodeImageViewer.Model;
using ResourceLibrary.LocalResources;

namespace CodeImageViewer.ImageProcessing
{
  public class RotationProcessor : ImageProcessorBase
  {
    public override void Process(EditedImage image)
    {
      var settings = new RotationSettings();

      settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      settings.WindowStyle = WindowStyle.ThreeDBorderWindow;
      // Marks the quarter turns, 90 and 270, for which CreateRenderImage swaps the target's sides
      // and recomputes the outline's proportions; 180 leaves it false.
      var quarterTurn = false;

      if (settings.ShowDialog() == true)
      {
        var rotation = new RotateTransform();

        if (settings.rotate90Right.IsChecked == true)
        {
          rotation.Angle = 90;
          quarterTurn = true;
        }
        else if (settings.rotate180.IsChecked == true)
        {
          rotation.Angle = 180;
        }
        else if(settings.rotate90Left.IsChecked == true)
        {
          // Left is written as 270, because RotateTransform turns clockwise for positive angles.
          rotation.Angle = 270;
          quarterTurn = true;
        }
        else
          return;

        // Not reached when No rotation, the default choice, stays checked, so the image is then
        // left unchanged.
        CreateRenderImage(image, rotation, quarterTurn);
      }
    }

    private static void CreateRenderImage(EditedImage image, RotateTransform rotation, bool quarterTurn)
    {
      double Height;
      var Width = image.CurrentLayer.Image.Width;
      Height = image.CurrentLayer.Image.Height;

      if (quarterTurn)
      {
        // Turning about (h/2, h/2) for 90, or (w/2, w/2) for 270, puts the turned layer at the
        // origin of the swapped target below.
        rotation.CenterX = (rotation.Angle == 90 ? Height : Width) / 2;
        rotation.CenterY = rotation.CenterX;
        // For a 400 by 200 layer the ratios are 0.5 and 2, so Width becomes image.Width times 0.5
        // and Height becomes image.Height times 2: 200 by 400 when both sizes agree.
        var hnw_ratio = Height / Width;
        var wnh_ratio = Width / Height;

        if(Width > Height)
        {
          Width = image.Width * hnw_ratio;
          Height = image.Height * wnh_ratio;
        }
        else

        {
          Height = image.Height * wnh_ratio;
          Width = image.Width * hnw_ratio;
        }
      }
      else
      {
        rotation.CenterX = (image.Width / 2);
        rotation.CenterY = (image.Height / 2);
      }

      // A quarter turn swaps the target's width and height; Width and Height above only size the
      // outline, which is drawn at 1.5 times them.
      image.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)(quarterTurn ? image.CurrentLayer.Image.Height : image.CurrentLayer.Image.Width), (int)(quarterTurn ? image.CurrentLayer.Image.Width : image.CurrentLayer.Image.Height), (visual, context) =>
      {
        context.DrawImage(image.CurrentLayer.Image, new Rect(0, 0, image.CurrentLayer.Image.Width, image.CurrentLayer.Image.Height));
        visual.Transform = rotation;
        context.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromRgb(125, 125, 125)), 1), new Rect(0, 0, Width * 1.5, Height * 1.5));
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
        return ResourceLibrary.LocalResources.ImageViewerRes.MenuRotate;
      }
    }
  }
}
