using System;
using System.Drawing;
using System.IO;
using FrameControl;
using Xunit;

namespace Tests.FrameControl
{
    public class VPBitmapTests
    {
        // VPBitmap converts through vpcore's FastConvert (the stubs/vpcore stand-in): the
        // int[] form used by 008's PvVPCoreWrapper and the byte[] form used by the Timing drivers
        // must give the same bytes as MessageBuilder's managed VPIntegrationGammaCorrected.
        [Fact]
        public void NativeConversionMatchesManagedMath()
        {
            const int w = 10, h = 6;
            Random rnd = new Random(7);
            Bitmap bm = new Bitmap(w, h);
            int[] pixels = new int[w * h];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Color.FromArgb(255, rnd.Next(256), rnd.Next(256), rnd.Next(256)).ToArgb();
                bm.SetPixel(i % w, i / w, Color.FromArgb(pixels[i]));
            }
            byte[] managed = new MessageBuilder((Stream)null, w / 2, h / 2, true).VPIntegrationGammaCorrected(bm).GetRawData();

            FrameHelper fh = new FrameHelper(w, h);
            byte[] fromInts = new VPBitmap(pixels, w, h, fh.GetGammaPointer(), fh.GetUnmanagedDataFrame(), fh.GetReverseGammaPointer()).GetRawData();
            byte[] bytes = new byte[pixels.Length * 4];
            Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
            byte[] fromBytes = new VPBitmap(bytes, w, h, fh.GetGammaPointer(), fh.GetUnmanagedDataFrame(), fh.GetReverseGammaPointer()).GetRawData();
            fh.Close();

            Assert.Equal(w / 2 * (h / 2) * 4, managed.Length);
            Assert.Equal(managed, fromInts);
            Assert.Equal(managed, fromBytes);
        }
    }
}
