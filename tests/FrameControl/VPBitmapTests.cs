using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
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

        // A 24-bit photo becomes a frame with all its pixels, and the frame gives the same bitmap
        // each time it is asked.
        [Fact]
        public void BitmapOfAnyFormatComesBackTheSame()
        {
            Bitmap photo = new Bitmap(5, 3, PixelFormat.Format24bppRgb);
            for (int i = 0; i < 15; i++)
                photo.SetPixel(i % 5, i / 5, Color.FromArgb(i * 10, 200 - i, 30));
            VPBitmap vp = new VPBitmap(photo, true);
            Bitmap first = vp.GetBitmap(), second = vp.GetBitmap();
            for (int i = 0; i < 15; i++)
            {
                Assert.Equal(photo.GetPixel(i % 5, i / 5), first.GetPixel(i % 5, i / 5));
                Assert.Equal(photo.GetPixel(i % 5, i / 5), second.GetPixel(i % 5, i / 5));
            }
        }

        // A source overhanging the right edge is clipped, not wrapped onto the next row.
        [Fact]
        public void DrawingPastTheRightEdgeClipsTheRow()
        {
            VPBitmap frame = new VPBitmap(4, 2);
            frame.DrawRectangle(2, 0, new VPBitmap(Enumerable.Repeat((byte)255, 12).ToArray(), 3, 1));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 255, 255, 255, 255, 255, 255, 255, 255 }.Concat(new byte[16]), frame.GetRawData());
        }

        // The 16-bit output holds every byte's gamma value, high byte first.
        [Fact]
        public void SixteenBitOutputLooksUpEveryByte()
        {
            FrameHelper fh = new FrameHelper(2, 2);
            byte[] bytes = { 200, 150, 250, 100 };
            byte[] expected = bytes.SelectMany(b => new[] { (byte)(fh.i8to16GammaLookup(b) >> 8), (byte)fh.i8to16GammaLookup(b) }).ToArray();
            Assert.Equal(expected, new VPBitmap(bytes, 1, 1).Get32BitVPBitmap(fh));
            fh.Close();
        }
    }
}
