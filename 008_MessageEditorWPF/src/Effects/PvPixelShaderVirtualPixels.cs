/*
 * Wraps a compiled pixel shader that reads two sampled brushes and four size constants. The static
 * constructor registers the dependency properties, binding each one to a sampler or constant
 * register, and loads the shader once. Every instance shares that shader and, in its constructor,
 * pushes all six current values into it, so the shader has the defaults before any property
 * changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MessageEditor_WPF.Utilities;

namespace MessageEditor_WPF.Effects
{
    public class PvPixelShaderVirtualPixels : ShaderEffect
    {
        /// <summary>
        /// The first two properties map to sampler registers s0 and s1, and the four sizes map to
        /// constant registers c0 to c3 in declaration order.
        /// </summary>
        public static readonly DependencyProperty InputProperty;
        public static readonly DependencyProperty ImageToCorrectProperty;
        public static readonly DependencyProperty SmallWidthProperty;
        public static readonly DependencyProperty SmallHeightProperty;
        public static readonly DependencyProperty LargeWidthProperty;
        public static readonly DependencyProperty LargeHeightProperty;
        /// <summary>
        /// Shared by all instances and created once in the static constructor.
        /// </summary>
        private static PixelShader pixelShader;

        [System.ComponentModel.Browsable(false)]
        public Brush Input
        {
            get
            {
                return (Brush) GetValue(InputProperty);
            }
            set 
            { 
                SetValue(InputProperty, value); 
            }
        }

        /// <summary>
        /// Second sampled brush, bound to register s1. Nothing in this class sets it, so callers
        /// must supply it.
        /// </summary>
        public Brush ImageToCorrect
        {
            get
            {
                return (Brush) GetValue(ImageToCorrectProperty);
            }
            set
            {
                SetValue(ImageToCorrectProperty, value);
            }
        }
        
        public double SmallWidth
        {
            get
            {
                return (double)GetValue(SmallWidthProperty);
            }
            set
            {
                SetValue(SmallWidthProperty, value);
            }
        }

        public double SmallHeight
        {
            get
            {
                return (double)GetValue(SmallHeightProperty);
            }
            set
            {
                SetValue(SmallHeightProperty, value);
            }
        }

        public double LargeWidth
        {
            get
            {
                return (double)GetValue(LargeWidthProperty);
            }
            set
            {
                SetValue(LargeWidthProperty, value);
            }
        }

        public double LargeHeight
        {
            get
            {
                return (double)GetValue(LargeHeightProperty);
            }
            set
            {
                SetValue(LargeHeightProperty, value);
            }
        }
        

        static PvPixelShaderVirtualPixels()
        {
            // Input is sampled bilinearly, while ImageToCorrect keeps the default sampling mode.
            InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(PvPixelShaderVirtualPixels), 0, SamplingMode.Bilinear);
            ImageToCorrectProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("ImageToCorrect", typeof(PvPixelShaderVirtualPixels), 1);
            // By default the large size is exactly twice the small one in each dimension: 192x96
            // against 384x192.
            SmallWidthProperty = DependencyProperty.Register("SmallWidth",
           typeof(double),
           typeof(PvPixelShaderVirtualPixels),
           new UIPropertyMetadata(192d, PixelShaderConstantCallback(0)));

            SmallHeightProperty = DependencyProperty.Register("SmallHeight",
               typeof(double),
               typeof(PvPixelShaderVirtualPixels),
               new UIPropertyMetadata(96d, PixelShaderConstantCallback(1)));

            LargeWidthProperty = DependencyProperty.Register("LargeWidth",
               typeof(double),
               typeof(PvPixelShaderVirtualPixels),
               new UIPropertyMetadata(384d, PixelShaderConstantCallback(2)));

            LargeHeightProperty = DependencyProperty.Register("LargeHeight",
               typeof(double),
               typeof(PvPixelShaderVirtualPixels),
               new UIPropertyMetadata(192d, PixelShaderConstantCallback(3)));
            
            pixelShader = new PixelShader
            {
                UriSource = UriExtensions.Unpack(@"Effects/Shaders/VirtualPixels.ps")
            };
        }

        public PvPixelShaderVirtualPixels()
        {
            // Assigns the shared shader and then forces each registered value through its
            // callback, because the callbacks alone fire only on later changes.
            PixelShader = pixelShader;
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(ImageToCorrectProperty);
            UpdateShaderValue(SmallWidthProperty);
            UpdateShaderValue(SmallHeightProperty);
            UpdateShaderValue(LargeWidthProperty);
            UpdateShaderValue(LargeHeightProperty);
        }
    }
}
