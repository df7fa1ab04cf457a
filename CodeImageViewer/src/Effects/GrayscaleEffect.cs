/*
 * Pixel shader effect that turns what it is set on to gray, keeping alpha. The shader is the
 * ps_2_0 bytecode in GrayscaleEffect.ps, assembled from GrayscaleEffect.fx.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace CodeImageViewer.Effects
{
    public class GrayscaleEffect : ShaderEffect
    {
        /// <summary>
        /// Sampler s0: the content the effect is set on.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);

        public GrayscaleEffect()
        {
            PixelShader = new PixelShader { UriSource = new Uri("pack://application:,,,/CodeImageViewer;component/src/Effects/GrayscaleEffect.ps") };
            UpdateShaderValue(InputProperty);
        }
    }
}
