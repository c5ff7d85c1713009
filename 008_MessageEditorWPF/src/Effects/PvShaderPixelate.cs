/*
 * A WPF shader effect whose two size values and input brush are dependency properties tied to
 * registers of one compiled pixel shader. The static constructor registers those properties and
 * loads the shader once, and every instance then uses that shared shader. Each instance pushes its
 * current values when it is built, so the shader gets them before any property changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MessageEditor_WPF.Utilities;

namespace MessageEditor_WPF.Effects
{
    /// <summary>
    /// Shows the input at the sign's own resolution (OriginalWidth x OriginalHeight): each sign
    /// pixel is one flat cell.
    /// </summary>
    public class PvShaderPixelate : ShaderEffect
    {
        /// <summary>
        /// The number of cells across; with the default 1.0 for both sizes, the whole input shows
        /// as a single cell.
        /// </summary>
        public double OriginalWidth
        {
            get { return (double)GetValue(OriginalWidthProperty); }
            set { SetValue(OriginalWidthProperty, value); }
        }

        public double OriginalHeight
        {
            get { return (double)GetValue(OriginalHeightProperty); }
            set { SetValue(OriginalHeightProperty, value); }
        }

        [System.ComponentModel.Browsable(false)]
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        static PvShaderPixelate()
        {
            // OriginalWidth feeds register c0 and OriginalHeight c1.
            OriginalWidthProperty = DependencyProperty.Register("OriginalWidth", typeof(double), typeof(PvShaderPixelate),
                new UIPropertyMetadata(1.0, PixelShaderConstantCallback(0)));
            OriginalHeightProperty = DependencyProperty.Register("OriginalHeight", typeof(double), typeof(PvShaderPixelate),
                new UIPropertyMetadata(1.0, PixelShaderConstantCallback(1)));
            // Input is bound to sampler register s0, which the shader reads as its source image.
            InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(PvShaderPixelate), 0);

            pixelShader = new PixelShader
            {
                UriSource = UriExtensions.Unpack(@"Effects/Shaders/Pixelate.ps")
            };
        }

        public PvShaderPixelate()
        {
            // The values are pushed here because the callbacks run only when a value changes, so
            // the defaults would otherwise never reach the shader.
            PixelShader = pixelShader;
            UpdateShaderValue(OriginalWidthProperty);
            UpdateShaderValue(OriginalHeightProperty);
            UpdateShaderValue(InputProperty);
        }

        public static readonly DependencyProperty OriginalWidthProperty;
        public static readonly DependencyProperty OriginalHeightProperty;
        public static readonly DependencyProperty InputProperty;

        private static PixelShader pixelShader;
    }
}
