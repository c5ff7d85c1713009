/*
 * Wraps a compiled pixel shader as a WPF effect that takes one input brush and one colour
 * constant. The static constructor registers both properties and loads the shader once, and each
 * instance reuses that shared shader and pushes its current values into it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MessageEditor_WPF.Utilities;

namespace MessageEditor_WPF.Effects
{
    public class PvPixelShaderMonochrome : ShaderEffect
    {
        public Color FilterColor
        {
            get
            {
                return (Color)GetValue(FilterColorProperty);
            }
            set
            {
                SetValue(FilterColorProperty, value);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Brush Input
        {
            get
            {
                return (Brush)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }

        static PvPixelShaderMonochrome()
        {
            // Defaults to white; PixelShaderConstantCallback(0) copies every new value into shader
            // constant register c0.
            FilterColorProperty = DependencyProperty.Register("FilterColor",
            typeof(Color), typeof(PvPixelShaderMonochrome),
            new UIPropertyMetadata(Colors.White, PixelShaderConstantCallback(0)));

            InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(PvPixelShaderMonochrome), 0);

            pixelShader = new PixelShader
            {
                UriSource = UriExtensions.Unpack(@"Effects/Shaders/Monochrome.ps")
            };
        }

        public PvPixelShaderMonochrome()
        {
            // Change callbacks fire only when a value changes, so the defaults are pushed into the
            // shader explicitly here.
            PixelShader = pixelShader;
            UpdateShaderValue(FilterColorProperty);
            UpdateShaderValue(InputProperty);
        }

        public static readonly DependencyProperty FilterColorProperty;
        public static readonly DependencyProperty InputProperty;



        private static PixelShader pixelShader;
    }
}
