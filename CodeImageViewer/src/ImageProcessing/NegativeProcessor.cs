/*
 * Process replaces the current layer's image with a render target of the same size, built by a
 * callback that sets NegativeEffect on the visual and draws the current layer image over the whole
 * area.
 */
using CodeImageViewer.Effects;
using CodeImageViewer.Model;
using ResourceLibrary.LocalResources;
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace CodeImageViewer.ImageProcessing
{
    public class NegativeProcessor : ImageProcessorBase
    {
        /// <summary>
        /// The effect is created on the first Process call and that one instance is reused for
        /// every later call on this processor.
        /// </summary>
        Lazy<Effect> effect = new Lazy<Effect>(() => new NegativeEffect());

        public override void Process(EditedImage image)
        {
            image.CurrentLayer.Image = ImageHelper.CreateRenderTarget((int)image.CurrentLayer.Image.Width, (int)image.CurrentLayer.Image.Height, (visual, context) =>
            {
                visual.Effect = effect.Value;
                context.DrawImage(image.CurrentLayer.Image, new Rect(0, 0, image.CurrentLayer.Image.Width, image.CurrentLayer.Image.Height));
            });
        }

        public override string Name
        {
            get
            {
                return ImageViewerRes.MenuNegative;
            }
        }
    }
}
