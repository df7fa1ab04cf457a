/*
 * Pixel shader effect that adjusts the brightness and contrast of what it is set on, keeping
 * alpha. The shader is the ps_2_0 bytecode in BrightnessContrastEffect.ps, assembled from
 * BrightnessContrastEffect.fx; Brightness goes to register c0 and Contrast to c1.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace CodeImageViewer.Effects
{
    public class BrightnessContrastEffect : ShaderEffect
    {
        /// <summary>
        /// Sampler s0: the content the effect is set on.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(BrightnessContrastEffect), 0);

        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register("Brightness", typeof(float), typeof(BrightnessContrastEffect), new UIPropertyMetadata(0.0f, PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty ContrastProperty = DependencyProperty.Register("Contrast", typeof(float), typeof(BrightnessContrastEffect), new UIPropertyMetadata(1.0f, PixelShaderConstantCallback(1)));

        public BrightnessContrastEffect()
        {
            PixelShader = new PixelShader { UriSource = new Uri("pack://application:,,,/CodeImageViewer;component/src/Effects/BrightnessContrastEffect.ps") };
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(BrightnessProperty);
            UpdateShaderValue(ContrastProperty);
        }

        /// <summary>
        /// Gets or sets the brightness, -1 to 1; 0 leaves the image as it is.
        /// </summary>
        public float Brightness
        {
            get
            {
                return (float)GetValue(BrightnessProperty);
            }

            set
            {
                SetValue(BrightnessProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the contrast, 0 to 2; 1 leaves the image as it is.
        /// </summary>
        public float Contrast
        {
            get
            {
                return (float)GetValue(ContrastProperty);
            }

            set
            {
                SetValue(ContrastProperty, value);
            }
        }
    }
}
