/*
 * Measures single characters and crops rendered glyph bitmaps. PreTrim and TrimFinal both copy the
 * pixels out once with LockBits, unlock the bitmap, then scan that byte copy through GetPixel to
 * find the first and last marked rows or columns. PreTrim narrows an image to its marked columns
 * and keeps the full height; TrimFinal cuts blank rows and keeps the full width. Because GetPixel
 * only accepts tightly packed four-byte pixels, both trimmers throw for any other layout.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace MessageEditor_WPF.Rendering
{
    public static class GlyphExtensions
    {
        /// <summary>
        /// The size comes from MeasureString on a throwaway 64x64 bitmap, so it does not depend on
        /// the bitmap size; callers use it to size the bitmap the character is drawn into.
        /// </summary>
        public static System.Drawing.SizeF GetCharacterSize(this char Character, System.Drawing.Font Font)
        {
            Bitmap image = new Bitmap(64, 64);
            System.Drawing.Graphics graphics = global::System.Drawing.Graphics.FromImage((System.Drawing.Image)image);
            graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
            System.Drawing.SizeF MeasuredString = graphics.MeasureString(Character.ToString(), Font);
            graphics.Dispose();
            image.Dispose();
            return MeasuredString;
        }

        /// <summary>
        /// Pre-trims a bitmap for maximum character squishing
        /// Output no taller than the original
        /// </summary>
        /// <param name="Bitmap"></param>
        /// <returns></returns>
        public static Bitmap PreTrim(this Bitmap Bitmap)
        {
            var CroppedBitmapBounds = new System.Drawing.Rectangle(0, 0, Bitmap.Width, Bitmap.Height);

            var CroppedBitmapData = Bitmap.LockBits(CroppedBitmapBounds,
                ImageLockMode.ReadWrite, Bitmap.PixelFormat);
            var CroppedBitmapPointer = CroppedBitmapData.Scan0;
            // Stride times height includes any row padding; GetPixel later requires this length to
            // equal width * height * 4, so it only succeeds when rows have no padding.
            int CroppedBitmapLength = CroppedBitmapData.Stride * Bitmap.Height;
            var CroppedBitmapDataBytes = new byte[CroppedBitmapLength];

            Marshal.Copy(CroppedBitmapPointer, CroppedBitmapDataBytes, 0, CroppedBitmapLength);

            int BitmapWidth = Bitmap.Width;
            int BitmapHeight = Bitmap.Height;

            // Unlocking right after the copy is possible because every scan below reads the byte
            // copy; the bitmap itself is used again only when it is redrawn at the end.
            Bitmap.UnlockBits(CroppedBitmapData);

            //either get the bounds of last marked pixdl.

            System.Drawing.Point ptTopLeftPixelPoint = new System.Drawing.Point();
            // The top search fills ptTopLeftPixelPoint.Y, but that value is reset to 0 before
            // cropping, so only the left and right searches affect the result.
            System.Drawing.Point ptBottomRightPixelPoint = new System.Drawing.Point();

            int x = 0;
            int y = 0;
            bool breakout = false;

            //Find TLPP

            //find top
            while (y < Bitmap.Height && !breakout)
            {
                // Each search stops at the first marked pixel, where GetPixel's colour has a
                // brightness above zero. The row or column number is recorded before the counters
                // step on once more.
                while (x < Bitmap.Width && !breakout)
                {
                    if (GetPixel(CroppedBitmapDataBytes, BitmapWidth, BitmapHeight, x, y).GetBrightness() > 0f)
                    {
                        breakout = true;
                        ptTopLeftPixelPoint.Y = y;
                    }
                    x++;
                }
                x = 0;
                y++;
            }

            //find left
            x = 0;
            // The left edge is the first column, scanning left to right and top to bottom within
            // each column, that holds a marked pixel.
            y = 0;
            breakout = false;
            while (x < Bitmap.Width && !breakout)
            {
                while (y < Bitmap.Height && !breakout)
                {
                    if (GetPixel(CroppedBitmapDataBytes, BitmapWidth, BitmapHeight, x, y).GetBrightness() > 0f)
                    {
                        breakout = true;
                        ptTopLeftPixelPoint.X = x;
                    }
                    y++;
                }
                y = 0;
                x++;
            }

            // In the bottom and right searches x holds the row and y the column, which is why
            // GetPixel is called with (y, x). Both searches start from the bottom-right corner.
            x = Bitmap.Height - 1;
            y = Bitmap.Width - 1;
            breakout = false;

            //find bottom
            while (x >= 0 && !breakout)
            {
                while (y >= 0 && !breakout)
                {
                    if (GetPixel(CroppedBitmapDataBytes, BitmapWidth, BitmapHeight, y, x).GetBrightness() > 0f)
                    {
                        breakout = true;
                        ptBottomRightPixelPoint.Y = x;
                    }
                    y--;
                }
                y = Bitmap.Width - 1;
                x--;
            }

            x = Bitmap.Height - 1;
            y = Bitmap.Width - 1;
            breakout = false;

            //find right
            while (y >= 0 && !breakout)
            {
                // The right edge is the first column from the right holding a marked pixel; the
                // extra break only leaves the inner loop early, and breakout ends the outer one.
                while (x >= 0 && !breakout)
                {
                    if (GetPixel(CroppedBitmapDataBytes, BitmapWidth, BitmapHeight, y, x).GetBrightness() > 0f)
                    {
                        breakout = true;
                        ptBottomRightPixelPoint.X = y;
                        break;
                    }
                    x--;
                }
                x = Bitmap.Height - 1;
                y--;
            }

            ptTopLeftPixelPoint.Y = 0;

            // For marked columns 3 to 9 the width is 9 - 3 + 1 = 7. If no pixel is marked both
            // edges stay 0 and the result is one pixel wide.
            int width = (ptBottomRightPixelPoint.X - ptTopLeftPixelPoint.X) + 1;
            int height = Bitmap.Height;

            Bitmap finalBitmap = new Bitmap(width, height);

            var g = Graphics.FromImage(finalBitmap);

            // Drawing at a negative x offset moves the leftmost marked column to x = 0, and
            // anything beyond the new width is clipped.
            g.DrawImageUnscaled(Bitmap, -ptTopLeftPixelPoint.X, -ptTopLeftPixelPoint.Y);

            g.Dispose();

            return finalBitmap;
        }

        /// <summary>
        /// Trims final character range string image for correct cropping
        /// </summary>
        /// <param name="Bitmap"></param>
        /// <returns></returns>
        public static Bitmap TrimFinal(this Bitmap Bitmap)
        {
            System.Drawing.Rectangle BmpBounds = new System.Drawing.Rectangle(0, 0, Bitmap.Width, Bitmap.Height);

            System.Drawing.Imaging.BitmapData Data = Bitmap.LockBits(BmpBounds,
                ImageLockMode.ReadWrite, Bitmap.PixelFormat);
            var BitmapPointer = Data.Scan0;
            int BitmapLength = Data.Stride * Bitmap.Height;
            var BitmapBytes = new byte[BitmapLength];

            Marshal.Copy(BitmapPointer, BitmapBytes, 0, BitmapLength);

            int BitmapWidth = Bitmap.Width;
            int BitmapHeight = Bitmap.Height;

            Bitmap.UnlockBits(Data);

            int x = 0;
            int y = 0;
            int bmpTop = 0;
            int bmpBottom = 0;
            bool breakout = false;

            Bitmap FinalBitmap = null;

            // bmpTop becomes the first row, scanning top-down, that holds any marked pixel.
            while (y < BitmapHeight && !breakout) //find Y-start
            {
                while (x < BitmapWidth && !breakout)
                {
                    if (GetPixel(BitmapBytes, BitmapWidth, BitmapHeight, x, y).GetBrightness() > 0.0f)
                    {
                        breakout = true;
                        bmpTop = y;
                    }
                    x++;
                }
                x = 0;
                y++;
            }

            y = Bitmap.Height - 1;
            x = 0;
            breakout = false;
            // Scanning upward from the last row, bmpBottom is set one past the lowest marked row,
            // making it an exclusive bound.
            while (y >= 0 && !breakout) //find Y-end
            {
                while (x < Bitmap.Width && !breakout)
                {
                    if (GetPixel(BitmapBytes, BitmapWidth, BitmapHeight, x, y).GetBrightness() > 0.0f)
                    {
                        breakout = true;
                        bmpBottom = y + 1;
                    }
                    x++;
                }
                x = 0;
                y--;
            }


            // For marked rows 5 to 12, bmpTop is 5 and bmpBottom is 13, so NewHeight is 8.
            int NewHeight = bmpBottom - bmpTop;


            // With no marked pixel both bounds stay 0, NewHeight is 0 and no new bitmap is made.
            if (NewHeight > 0)
            {
                FinalBitmap = new Bitmap(Bitmap.Width, NewHeight);
                var graphics = (Graphics)global::System.Drawing.Graphics.FromImage((System.Drawing.Image)FinalBitmap);
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(Bitmap, 0, -bmpTop);
                graphics.Dispose();
            }
            else
            {
                // The input instance itself is returned, not a copy, so a caller that disposes
                // both the input and the result disposes the same object.
                FinalBitmap = Bitmap;
            }
            return FinalBitmap;
        }

        /// <summary>
        /// Gets a pixel value from a full byte array
        /// </summary>
        /// <param name="BitmapData"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private static System.Drawing.Color GetPixel(byte[] BitmapData, int width, int height, int x, int y)
        {
            // The pixel's four bytes are packed with the first byte highest, and Color.FromArgb
            // reads the top byte as alpha. Because GetBrightness is zero only when red, green and
            // blue are all zero, a pixel counts as marked when any of its last three bytes is
            // nonzero.
            int intValue = 0;

            // A buffer of any other length, such as one with row padding or a non-32-bit format,
            // throws instead of being read.
            if (BitmapData != null && BitmapData.Length == width * height * 4)
            {

                // Index example: width 10, x = 3, y = 2 gives 10 * 4 * 2 + 3 * 4 = 92.
                var RowIndex = (width * 4) * y;
                var columnIndex = (x * 4);
                var valueIndex = RowIndex + columnIndex;
                for (int i = 0; i < 4; i++)
                {
                    intValue += BitmapData[valueIndex++];

                    if (i < 3) //no shift after the last byte
                    {
                        intValue = intValue << 8;
                    }
                }
            }
            else
            {
                throw new Exception("Get Pixel Failed: FontTable");
            }
            return System.Drawing.Color.FromArgb(intValue);

        }

        /// <summary>
        /// The bytes are returned exactly as locked, including any stride padding, in the bitmap's
        /// own pixel format; unlike GetPixel there is no size check.
        /// </summary>
        public static byte[] GetData(this Bitmap Bitmap)
        {
            System.Drawing.Rectangle BmpBounds = new System.Drawing.Rectangle(0, 0, Bitmap.Width, Bitmap.Height);
            BitmapData Data = Bitmap.LockBits(BmpBounds, ImageLockMode.ReadWrite, Bitmap.PixelFormat);
            IntPtr BitmapPointer = Data.Scan0;
            int BitmapLength = Data.Stride * Bitmap.Height;
            var BitmapBytes = new byte[BitmapLength];

            Marshal.Copy(BitmapPointer, BitmapBytes, 0, BitmapLength);
            Bitmap.UnlockBits(Data);
            return BitmapBytes;
        }
    }
}
