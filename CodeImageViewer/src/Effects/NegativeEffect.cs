/*
 * Pixel shader effect that inverts the colours of what it is set on and keeps alpha. The shader
 * is the ps_2_0 bytecode in NegativeEffect.ps, assembled from NegativeEffect.fx.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace CodeImageViewer.Effects
{
    public class NegativeEffect : ShaderEffect
    {
        /// <summary>
        /// Sampler s0: the content the effect is set on.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(NegativeEffect), 0);

        public NegativeEffect()
        {
            PixelShader = new PixelShader { UriSource = new Uri("pack://application:,,,/CodeImageViewer;component/src/Effects/NegativeEffect.ps") };
            UpdateShaderValue(InputProperty);
        }
    }
}
