/*
 * Applies a pixel shader effect to gridSmall whose ImageToCorrect is a visual brush of gridLarge.
 * On a button click it renders gridSmall into a bitmap, rearranges the bytes inside each 32-bit
 * word and writes the result to a file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using MessageEditor_WPF.Effects;
using MessageEditor_WPF.Utilities;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace MessageEditor_WPF
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Window1_Loaded);
        }

        void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            var img = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/MessageEditor;component/Artwork/gir.jpg")));
            gridLarge.Background = System.Windows.Media.Brushes.Black;
            // The effect's Input is an empty ImageBrush, and ImageToCorrect is a live VisualBrush
            // of gridLarge, so the effect follows whatever gridLarge renders.
            myEffect = new PvPixelShaderVirtualPixels();
            myEffect.Input = new ImageBrush();
            myEffect.ImageToCorrect = new VisualBrush(gridLarge);
            gridSmall.Effect = myEffect;
        }

        PvPixelShaderVirtualPixels myEffect;

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Bitmap _bmp = CaptureImage.BitmapSource2Bitmap( CaptureImage.GetRenderImageClipped(gridSmall, 1.0) );
            
            gridTest.Background = myEffect.Input;

            System.Drawing.Imaging.BitmapData _bitmapData = _bmp.LockBits(new System.Drawing.Rectangle(0, 0, _bmp.Width, _bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, _bmp.PixelFormat);
            IntPtr ptr = _bitmapData.Scan0;
            int bytes = _bitmapData.Stride * _bmp.Height;
            // The buffer is read as 32-bit words. The array holds stride times height divided by
            // four ints, so any row padding is included and each int packs four bytes.
            int[] rgbValues = new int[bytes / 4];
            System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes / 4);

            for (int count = 0; count < rgbValues.Length; count++)
            {
                rgbValues[count] = ConvertToTaltarenColor(rgbValues[count]);
            }

            // Only the copied array was changed; the bitmap's own pixels stay as captured.
            _bmp.UnlockBits(_bitmapData);

            byte[] outputBytes = new byte[rgbValues.Length * 4];
            // BlockCopy lays the ints back out as bytes in memory order, and the stream writes
            // them raw.
            System.Buffer.BlockCopy(rgbValues, 0, outputBytes, 0, outputBytes.Length);

            System.IO.FileStream outputStream = new System.IO.FileStream("myfile.txt", System.IO.FileMode.OpenOrCreate);
            outputStream.Write(outputBytes, 0, outputBytes.Length);
            outputStream.Close();
        }

        /// <summary>
        /// Keeps bits 8 to 15, moves bits 16 to 23 up to 24 to 31, moves bits 0 to 7 up to 16 to
        /// 23, and drops the top byte. For example, 0x11223344 becomes 0x22443300.
        /// </summary>
        private static int ConvertToTaltarenColor(int i)
        {
            int _i = i;
            UInt32 bb = (UInt32)(_i & 0x00ff0000) << 8;
            UInt32 gg = (UInt32)(_i & 0x0000ff00);
            UInt32 rr = (UInt32)(_i & 0x000000ff) << 16;
            return (int)(bb | gg | rr);
        }

    }
}
