/*
 * Runs an interactive brightness and contrast adjustment on the current layer of an EditedImage.
 * Process saves the layer's image and resets both values. It then opens a dialog whose sliders
 * bind to Brightness and Contrast, and every setter call re-renders the saved image into the
 * layer. Cancel puts the saved image back.
 */
using CodeImageViewer.Effects;
using CodeImageViewer.Model;
using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ResourceLibrary.LocalResources;

namespace CodeImageViewer.ImageProcessing
{
  public class BrightnessContrastProcessor : ImageProcessorBase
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
        return ResourceLibrary.LocalResources.ImageViewerRes.Brightness_Contrast;
      }
    }


    /// <summary>
    /// Gets or sets the brightness.
    /// </summary>
    /// <value>The brightness.</value>
    public float Brightness
    {
      get
      {
        return effect.Value.Brightness;
      }

      set
      {
        effect.Value.Brightness = value;
        ApplyPreview();
        OnPropertyChanged("Brightness");
      }
    }

    /// <summary>
    /// Gets or sets the contrast.
    /// </summary>
    /// <value>The contrast.</value>
    public float Contrast
    {
      get
      {
        return effect.Value.Contrast;
      }

      set
      {
        effect.Value.Contrast = value;
        ApplyPreview();
        OnPropertyChanged("Contrast");
      }
    }

    /// <summary>
    /// Created on first use and then kept, so the setters change the same instance that
    /// ApplyPreview attaches.
    /// </summary>
    Lazy<BrightnessContrastEffect> effect = new Lazy<BrightnessContrastEffect>(() => new BrightnessContrastEffect());

    private EditedImage editedImage;

    private BitmapSource original;


    /// <summary>
    /// Processes the specified image.
    /// </summary>
    /// <param name="image">The image.</param>
    public override void Process(EditedImage image)
    {
      editedImage = image;

      // These must be set before the resets below, because each setter calls ApplyPreview, which
      // reads editedImage and original.
      original = editedImage.CurrentLayer.Image;
      // 0 and 1 are the midpoints of the dialog's slider ranges, -1 to 1 and 0 to 2.
      Brightness = 0.0f;
      Contrast = 1.0f;

      BrightnessContrastSettings settings = new BrightnessContrastSettings { DataContext = this };

      // Cancel or closing the window gives false; OK keeps the last preview as the result.
      if (settings.ShowDialog() == false)
      {
        editedImage.CurrentLayer.Image = original;
      }
    }

    /// <summary>
    /// Applies the preview.
    /// </summary>
    private void ApplyPreview()
    {
      // Always draws from original rather than the last preview, so adjustments never stack across
      // slider moves; the size comes from the current layer, truncated to whole pixels.
      editedImage.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)editedImage.CurrentLayer.Image.Width, (int)editedImage.CurrentLayer.Image.Height, (visual, context) =>
      {
        visual.Effect = effect.Value;
        context.DrawImage(original, new Rect(0, 0, editedImage.CurrentLayer.Image.Width, editedImage.CurrentLayer.Image.Height));
      });
    }

  }
}
