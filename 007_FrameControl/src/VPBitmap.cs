/*
 * Holds one frame's colour data as a flat byte array, usually four bytes per pixel in rows of
 * Width*4 with no padding, and moves it between GDI+ bitmaps, int arrays and native memory.
 * Conversion paths lock a Bitmap or copy a managed array into unmanaged memory, call the native
 * FastConvert with the two gamma tables, then copy the caller's destination buffer back into the
 * byte array. Pixel accessors, GetRectangle and DrawRectangle all address the buffer as (x +
 * y*Width)*4, so Width and Height have to match the buffer for them to stay in range. GetBitmap
 * turns the buffer back into a 32bpp ARGB bitmap, and two small classes hold pipeline flags and
 * per-thread work data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using Communications;
using CommandSet = Communications.CommandSet;

namespace FrameControl
{
    /// <summary>
    /// The VPBitmap is the class used for changing colour data to the correct values.
    /// It has an important roll in the processing pipeline, so if something goes wrong the most likely cause is here.  So this class should have a minimum
    /// amount of code.
    /// </summary>
    public class VPBitmap
    {
        /// <summary>
        /// Native entry point in vpcore.dll, called with the cdecl convention. Dest is memory owned
        /// by the caller; every call site here copies bColorData.Length bytes back out of it with
        /// Marshal.Copy, so it must hold at least that many bytes.
        /// </summary>
        [DllImport("vpcore.dll", EntryPoint = "FastConvert", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FastConvert(int width, int height, IntPtr Source, IntPtr Dest, IntPtr iGammaTable, IntPtr iReverseGammaTable);

        // shared
        public int Width, Height;
        /// <summary>
        /// Frame bytes, row-major. Most constructors size it Width*Height*4, but the two native
        /// constructors taking arrays size it width*height.
        /// </summary>
        byte[] bColorData;
        double dCRC;

        /// <summary>
        /// Size in bytes, not pixels; a 10x10 frame gives 400.
        /// </summary>
        public int Length
        {
            get { return (bColorData.Length); }
        }

        /// <summary>
        /// Each read builds a new union object, assigns the byte buffer to its bytes field and
        /// returns its ints field.
        /// </summary>
        public uint[] iColorData
        {
            get 
            {
                ByteToInArrayUnion converter = new ByteToInArrayUnion();
                converter.bytes = bColorData;
                return (converter.ints);
            }
        }


        public VPBitmap(int iNewWidth, int iNewHeight)
        {
            Height = iNewHeight;
            Width = iNewWidth;
            int tmpPointer = Width * 4;
            // Rows are Width*4 bytes with no padding; the new array starts all zero.
            bColorData = new byte[tmpPointer * Height];
        }


        public VPBitmap(Bitmap bmSource, IntPtr iGammaTable, IntPtr DestByteArrayPtr, IntPtr iReverseGammaTable) //height should be FrameHeight*2, width should be FrameWidth/2 in most cases
        {
            // The source bitmap is halved in both directions, so a 640x480 source gives a 320x240
            // frame and a 307200-byte buffer.
            Height = bmSource.Height/2;
            Width = bmSource.Width/2;
            int tmpPointer = Width * 4;
            bColorData = new byte[tmpPointer * Height];

            Rectangle r = new Rectangle(0, 0, bmSource.Width, bmSource.Height);
            // The lock keeps Scan0 valid while the native code reads it; it is released only after
            // the result has been copied back.
            BitmapData bd = bmSource.LockBits(r,ImageLockMode.ReadOnly,bmSource.PixelFormat);
            IntPtr ptr = bd.Scan0;

            // Full source dimensions go to the native call, while only the halved buffer size is
            // copied back from DestByteArrayPtr.
            VPBitmap.FastConvert(bmSource.Width, bmSource.Height, ptr, DestByteArrayPtr, iGammaTable, iReverseGammaTable);
            Marshal.Copy(DestByteArrayPtr, bColorData, 0, bColorData.Length);

            bmSource.UnlockBits(bd);
        }


        public VPBitmap(byte[] bData, int width, int height, IntPtr iGammaTable, IntPtr DestByteArrayPtr, IntPtr iReverseGammaTable)
        {
            // Width and Height stay zero, as in the int[] form.
            bColorData = new byte[width * height];
            // The managed array is copied into unmanaged memory so the native code gets a stable
            // pointer; it is freed once the result is copied back.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte))*bData.Length);
            Marshal.Copy(bData, 0, ptr, bData.Length);

            VPBitmap.FastConvert(width, height, ptr, DestByteArrayPtr, iGammaTable,iReverseGammaTable);
            Marshal.Copy(DestByteArrayPtr, bColorData, 0, bColorData.Length);

            Marshal.FreeHGlobal(ptr);
        }

        public VPBitmap(int[] bData, int width, int height, IntPtr iGammaTable, IntPtr DestByteArrayPtr, IntPtr iReverseGammaTable)
        {
            bColorData = new byte[width * height];

            // Same as the byte form, but the unmanaged block is sized in ints, four bytes each.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * bData.Length);
            Marshal.Copy(bData, 0, ptr, bData.Length);
         
            VPBitmap.FastConvert(width, height, ptr, DestByteArrayPtr, iGammaTable, iReverseGammaTable);
            Marshal.Copy(DestByteArrayPtr, bColorData, 0, bColorData.Length);

            Marshal.FreeHGlobal(ptr);
        }

        public VPBitmap(uint[] bData, int width, int height)
        {
            // Buffer.BlockCopy counts bytes, so a width*height frame needs width*height uint
            // values. If bData is shorter, BlockCopy throws before copying, the catch ignores it,
            // and the buffer stays all zero.
            bColorData = new byte[width * height * 4];
            Width = width;
            Height = height;

            try
            {
                Buffer.BlockCopy(bData, 0, bColorData, 0, bColorData.Length);
            }
            catch (Exception er)
            {
            }
        }

        public VPBitmap(int[] bData, int width, int height)
        {
            // Same as the uint form: too short an array leaves a zeroed buffer instead of an
            // exception.
            bColorData = new byte[width * height * 4];
            Width = width;
            Height = height;

            try
            {
                Buffer.BlockCopy(bData, 0, bColorData, 0, bColorData.Length);
            }
            catch (Exception er)
            {
            }
        }

        /// <summary>
        /// Reads the locked rows as one flat int array. The rows are locked as 32bpp ARGB, so any
        /// source format gives a row stride of Width*4.
        /// </summary>
        public VPBitmap(Bitmap bmSource, bool IncludeAlpha)
        {
            Width = bmSource.Width;
            Height = bmSource.Height;
            int tmpPointer = Width * 4;
            bColorData = new byte[tmpPointer * Height];

            Rectangle r = new Rectangle(0, 0, bmSource.Width, bmSource.Height);
            // Forcing Format32bppArgb makes GDI+ convert any source format, so each locked int
            // holds one pixel as 0xAARRGGBB.
            BitmapData bd = bmSource.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            IntPtr ptr = bd.Scan0;
            int nImageSize = bd.Stride * bmSource.Height;
            int[] rgbValuesI = new int[nImageSize / 4];
            Marshal.Copy(ptr, rgbValuesI, 0, nImageSize / 4);

            byte b = 0;
            byte g = 0;
            byte r1 = 0;
            byte a = 0;

            // i walks bytes in steps of four and j walks source ints one by one. Example:
            // 0x80112233 gives red 0x11, green 0x22, blue 0x33, alpha 0x80.
            for (int i = 0, j = 0; i < bColorData.Length; i += 4, j++)
            {
                uint argb = (uint)(rgbValuesI[j]);
                uint alpha = argb & 0xFF000000;
                uint red = argb & 0xFF0000;
                uint green = argb & 0xFF00;
                uint blue = argb & 0xFF;

                red = red >> 16;
                green = green >> 8;
                alpha = alpha >> 24;

                // The names are crossed: b takes the red value and r1 the blue value, so the
                // stored order is red, green, blue.
                b = (byte)red;
                g = (byte)green;
                r1 = (byte)blue;
                a = (byte)alpha;

                bColorData[i] = b;
                bColorData[i + 1] = g;
                bColorData[i + 2] = r1;
                // The example pixel is stored as 11 22 33 80 with alpha, or as 11 22 33 11
                // without, the red value repeated in the fourth byte.
                if (IncludeAlpha == true)
                {
                    bColorData[i + 3] = a;
                }
                else
                {
                    bColorData[i + 3] = b;
                }
            }

            bmSource.UnlockBits(bd);
        }

        public VPBitmap(int[] iSource, bool IncludeAlpha)
        {
            // Width and Height are not set here, so they stay zero, and pixel access or rectangle
            // copies on this object need them assigned first.
            bColorData = new byte[iSource.Length * 4];

            byte b = 0;
            byte g = 0;
            byte r1 = 0;
            byte a = 0;

            for (int i = 0, j = 0; i < bColorData.Length; i += 4, j++)
            {
                // Same unpacking as the Bitmap constructor: bytes end up red, green, blue, then
                // alpha or red.
                uint argb = (uint)(iSource[j]);
                uint alpha = argb & 0xFF000000;
                uint red = argb & 0xFF0000;
                uint green = argb & 0xFF00;
                uint blue = argb & 0xFF;

                red = red >> 16;
                green = green >> 8;
                alpha = alpha >> 24;

                b = (byte)red;
                g = (byte)green;
                r1 = (byte)blue;
                a = (byte)alpha;

                bColorData[i] = b;
                bColorData[i + 1] = g;
                bColorData[i + 2] = r1;
                if (IncludeAlpha == true)
                {
                    bColorData[i + 3] = a;
                }
                else
                {
                    bColorData[i + 3] = b;
                }
            }
        }


        public VPBitmap(byte[] bSource, int NewWidth, int NewHeight)
        {
            Width = NewWidth;
            Height = NewHeight;
            // The caller's array is kept by reference, not copied, so later changes to either side
            // show in both.
            bColorData = bSource;
        }

        public VPBitmap(byte[] bSource, int NewWidth, int NewHeight, double CRC)
        {
            Width = NewWidth;
            Height = NewHeight;
            bColorData = bSource;
            // The CRC value is only stored with the frame.
            dCRC = CRC;
        }

        public VPBitmap(VPBitmap bmSource)
        {
            Width = bmSource.Width;
            Height = bmSource.Height;
            // A deep copy: the new buffer is independent of the source's.
            bColorData = new byte[Width * Height * 4];
            Array.Copy(bmSource.bColorData, bColorData, bColorData.Length);
        }

        /// <summary>
        /// The buffer is neither resized nor reallocated, so it must already hold Stride*Height
        /// bytes, and the bytes keep the source bitmap's own pixel layout and row padding.
        /// </summary>
        public void LoadFromBitmap(Bitmap bmSource) //loads a 32 bit bitmap by copying its memory as it is
        {
            Width = bmSource.Width;
            Height = bmSource.Height;
            int tmpPointer = Width * 4;

            Rectangle r = new Rectangle(0, 0, bmSource.Width, bmSource.Height);
            BitmapData bd = bmSource.LockBits(r, ImageLockMode.ReadOnly, bmSource.PixelFormat);
            
            IntPtr ptr = bd.Scan0;
            int nImageSize = bd.Stride * bmSource.Height;
            // A 100x50 32bpp source has a stride of 400, so 20000 bytes are copied.
            Marshal.Copy(ptr, bColorData, 0, nImageSize); //copies over the memory

            bmSource.UnlockBits(bd);
        }

        public void LoadFromIntArray(int[] Data)
        {
            try
            {
                // Copies exactly bColorData.Length bytes; a shorter Data array throws before any
                // copying, the catch ignores it, and the buffer keeps its old contents.
                Buffer.BlockCopy(Data, 0, bColorData, 0, bColorData.Length);
            }
            catch (Exception er)
            {
            }
        }


        /// <summary>
        /// Like the Bitmap constructor, but it reuses the existing buffer, so Width and Height are
        /// updated while the byte count copied back stays whatever the buffer already holds.
        /// </summary>
        public void ConvertBitmapToVP(Bitmap bmSource, IntPtr iGammaTable,IntPtr DestByteArrayPtr, IntPtr iReverseGammaTable) //height should be FrameHeight*2, width should be FrameWidth/2 in most cases
        {
            Height = bmSource.Height/2;
            Width = bmSource.Width/2;
            int tmpPointer = Width * 4;

            Rectangle r = new Rectangle(0, 0, bmSource.Width, bmSource.Height);
            BitmapData bd = bmSource.LockBits(r,ImageLockMode.ReadOnly,bmSource.PixelFormat);
            IntPtr ptr = bd.Scan0;

            VPBitmap.FastConvert(bmSource.Width, bmSource.Height, ptr, DestByteArrayPtr, iGammaTable,iReverseGammaTable);
            Marshal.Copy(DestByteArrayPtr, bColorData, 0, bColorData.Length);

            bmSource.UnlockBits(bd);
        }

        public void ConvertIntPtrToVP(IntPtr PtrSource, int SourceWidth, int SourceHeight, IntPtr iGammaTable, IntPtr DestByteArrayPtr, IntPtr iReverseGammaTable)
        {
            // Width and Height are left unchanged; only the buffer contents are replaced.
            VPBitmap.FastConvert(SourceWidth, SourceHeight, PtrSource, DestByteArrayPtr, iGammaTable, iReverseGammaTable);
            Marshal.Copy(DestByteArrayPtr, bColorData, 0, bColorData.Length);
        }

        /// <summary>
        /// Each byte is looked up and becomes two bytes, high byte first, making the output the
        /// input length times two.
        /// </summary>
        public byte[] Get32BitVPBitmap(FrameHelper fh)
        {
            // A 1000-byte frame gives a 2000-byte result.
            byte[] temp32bitBuffer=new byte[bColorData.Length*2]; //times 2 for little endian
            int t = 0;
            uint value = 0;
            for (int i = 0; i < bColorData.Length; ++i)
            {
                // Each colour byte is widened through the helper's lookup, then split with
                // IntBytes so Byte1 goes before Byte0.
                value = fh.i8to16GammaLookup(bColorData[i]);
                
                CommandSet.IntBytes convertedValue = new CommandSet.IntBytes((int)value);
                temp32bitBuffer[t++] = convertedValue.Byte1;
                temp32bitBuffer[t++] = convertedValue.Byte0;
            }
            return(temp32bitBuffer);
        }

        public void SetPixel(int x, int y, Color cNewColor)
        {
            // Byte offset of pixel (x, y); with Width 10, pixel (3, 2) starts at 3*4 + 2*10*4 =
            // 92. No bounds are checked.
            int iPos = x * 4 + y * Width * 4;
            // Stores A, G, B, R at offsets 0 to 3; GetPixel reads the same positions back, so the
            // two round-trip.
            bColorData[iPos + 0] = cNewColor.A;
            bColorData[iPos + 1] = cNewColor.G;
            bColorData[iPos + 2] = cNewColor.B;
            bColorData[iPos + 3] = cNewColor.R;
        }

        public void SetPixel(int x, int y, uint value)
        {
            int iPos = x * 4 + y * Width * 4;
            CommandSet.IntBytes valueBytes = new CommandSet.IntBytes((int)value);
            // IntBytes fields go in reverse, Byte3 first, and GetPixelValue reads them back into
            // the same fields.
            bColorData[iPos + 0] = valueBytes.Byte3;
            bColorData[iPos + 1] = valueBytes.Byte2;
            bColorData[iPos + 2] = valueBytes.Byte1;
            bColorData[iPos + 3] = valueBytes.Byte0;

        }

        public Color GetPixel(int x, int y)
        {
            int iPos = x * 4 + y * Width * 4;
            // Color.FromArgb takes (alpha, red, green, blue), so offset 3 supplies red and offset
            // 0 alpha, matching SetPixel(Color).
            return (Color.FromArgb(bColorData[iPos + 0], bColorData[iPos + 3], bColorData[iPos + 1], bColorData[iPos + 2]));
        }

        public int GetPixelValue(int x, int y)
        {
            int iPos = x * 4 + y * Width * 4;
            CommandSet.IntBytes returnBytes= new CommandSet.IntBytes();
            returnBytes.Byte3 = bColorData[iPos + 0];
            returnBytes.Byte2 = bColorData[iPos + 1];
            returnBytes.Byte1 = bColorData[iPos + 2];
            returnBytes.Byte0 = bColorData[iPos + 3];
            return (returnBytes.Integer);
        }



        public void Dispose()
        {
            // After this, any member that touches the buffer throws a NullReferenceException; the
            // class does not implement IDisposable.
            bColorData = null;
        }

        public void GetRectangle(int x, int y, VPBitmap vpBuffer)
        {
            // The destination's own Width and Height set the size of the area copied.
            VPBitmap vpdst = vpBuffer;
            int rw = vpdst.Width;
            int rh = vpdst.Height;
            int newOffset = rw * 4;
            // Right-edge clip: with this.Width 100, x 90 and rw 20, extra is 10, so each row
            // copies 40 bytes (10 pixels) instead of 80.
            int extra = x + rw;
            extra -= this.Width;
            if (extra > 0)
            {
                newOffset -= extra * 4;
            }

            // The bottom clip shortens the row count by as many rows as fall below this frame.
            extra = y + rh;
            extra -= this.Height;
            if (extra > 0)
            {
                rh -= extra;
            }

            int xOffset = 0;
            // Left-edge clip: the first |x| pixels of each destination row are skipped and the
            // copy reads from source column 0.
            if (x < 0)
            {
                xOffset = Math.Abs(x) * 4;
                newOffset -= xOffset;
                x = 0;
            }

            int yOffset1 = 0;
            // Top-edge clip: destination rows start at |y| while source rows start at 0, so rh
            // minus |y| rows get copied.
            if (y < 0)
            {
                yOffset1 = Math.Abs(y);
                y = 0;
            }

            int yOffset = yOffset1;
            int iSourceOffset = this.Width * 4;
            int iDestOffset = rw * 4;

            int iSrc = x * 4;
            while (yOffset < rh)
            {
                int iSrcPos = iSrc + y * iSourceOffset;
                int iDstPos = yOffset * iDestOffset + xOffset;
                // When the area lies wholly left or right of this frame, newOffset is zero or
                // less, no bytes are copied, and the destination keeps what it had.
                if (newOffset > 0)
                {
                    Array.Copy(bColorData, iSrcPos, vpdst.bColorData, iDstPos, newOffset);
                }

                yOffset++;
                y++;
            }
        }

        /// <summary>
        /// Same clipping as the VPBitmap overload, writing into a caller's array that must hold
        /// width*height*4 bytes; clipped parts of it are left untouched.
        /// </summary>
        public void GetRectangle(int x, int y, int width, int height, byte[] Buffer)
        {
            int rw = width;
            int rh = height;
            int newOffset = rw * 4;
            int extra = x + rw;
            extra -= this.Width;
            if (extra > 0)
            {
                newOffset -= extra * 4;
            }

            extra = y + rh;
            extra -= this.Height;
            if (extra > 0)
            {
                rh -= extra;
            }

            int xOffset = 0;
            if (x < 0)
            {
                xOffset = Math.Abs(x) * 4;
                newOffset -= xOffset;
                x = 0;
            }

            int yOffset1 = 0;
            if (y < 0)
            {
                yOffset1 = Math.Abs(y);
                y = 0;
            }

            int yOffset = yOffset1;
            int iSourceOffset = this.Width * 4;
            int iDestOffset = rw * 4;

            int iSrc = x * 4;
            while (yOffset < rh)
            {
                int iSrcPos = iSrc + y * iSourceOffset;
                int iDstPos = yOffset * iDestOffset + xOffset;
                if (newOffset > 0)
                {
                    Array.Copy(bColorData, iSrcPos, Buffer, iDstPos, newOffset);
                }

                yOffset++;
                y++;
            }
        }

        public VPBitmap GetRectangle(int x, int y, int Newwidth, int Newheight)
        {
            // The new frame starts all zero, so any clipped part of the requested area comes back
            // as zero bytes.
            VPBitmap vpdst = new VPBitmap(Newwidth,Newheight);
            int rw = Newwidth;
            int rh = Newheight;
            int newOffset = rw * 4;
            int extra = x + rw;
            extra -= this.Width; 
            if (extra > 0)
            {
                newOffset -= extra*4;
            }

            extra = y + rh;
            extra -= this.Height; 
            if (extra > 0)
            {
                rh -= extra;
            }

            int xOffset = 0;
            if (x < 0)
            {
                xOffset=Math.Abs(x)*4;
                newOffset -= xOffset;
                x = 0;
            }

            int yOffset1 = 0;
            if (y < 0)
            {
                yOffset1=Math.Abs(y);
                y = 0;
            }

            int yOffset=yOffset1;
            int iSourceOffset = this.Width * 4;
            int iDestOffset = rw * 4;

            int iSrc = x * 4;
            while (yOffset < rh)
            {
                int iSrcPos = iSrc + y * iSourceOffset;
                int iDstPos = yOffset * iDestOffset + xOffset;
                if (newOffset > 0)
                {
                    Array.Copy(bColorData, iSrcPos, vpdst.bColorData, iDstPos, newOffset);
                }

                yOffset++;
                y++;
            }

            return (vpdst);
        }

        /// <summary>
        /// Copies Source row by row into this frame at (x, y). Rows below the bottom edge stop the
        /// loop, and rows overhanging the right edge are clipped there. A row is skipped when it
        /// would run past either buffer. A negative y gives a negative offset and Array.Copy throws.
        /// </summary>
        public void DrawRectangle(int x, int y, VPBitmap Source)
        {
            int iHeight = 0;
            // Bytes per row after clipping at the right edge: this.Width 100, x 90 and
            // Source.Width 20 give min(20, 10)*4 = 40.
            int w = Math.Max(0, Math.Min(Source.Width, this.Width - x)) * 4;
            int iDestStride = this.Width * 4;

            int iSourceStride = Source.Width * 4;
            int actualy=y;
            while (iHeight < Source.Height && actualy < this.Height)
            {
                int nRealDest = x * 4 + y * iDestStride;
                int nRealSource = iHeight * iSourceStride;

                // A row is copied only when it fits inside both buffers.
                if (Source.bColorData.Length >= (nRealSource + w) && this.bColorData.Length >= (nRealDest + w))
                {
                    Array.Copy(Source.bColorData, nRealSource, this.bColorData, nRealDest, w);
                }

                iHeight++;
                y++;
                actualy++;
            }
        }

        public void DrawRectangleWithAlpha(int x, int y, VPBitmap Source)
        {
            uint[] Dest = iColorData;
            uint[] Src = Source.iColorData;

            int iLen = bColorData.Length / 4;
            int SrcLen = Source.bColorData.Length / 4;

            int iHeight = 0;
            int nRealSourceWidth = Source.Width * 4;
            int iDestStride = this.Width * 4;

            int iSourceStride = Source.Width * 4;
            int actualx=x;
            int actualy=y;

                while (iHeight < Source.Height && actualy < this.Height)
                {
                // Source rows above the top edge are skipped, and the offsets still advance with
                // y.
                if (actualy >= 0)
                {
                    int nRealDest = x*4 + y*iDestStride;
                    int nRealSourceHeight = iHeight*iSourceStride;

                    int iWidth = 0;
                    actualx = x;
                    // Columns left of the edge are skipped by moving both offsets and the column
                    // count on by |x| pixels.
                    if (actualx < 0)
                    {
                        nRealSourceHeight += Math.Abs(actualx)*4;
                        nRealDest += Math.Abs(actualx)*4;
                        iWidth = Math.Abs(actualx);

                        actualx = 0;
                    }
                    while (iWidth < Source.Width && actualx < this.Width)
                    {
                        try
                        {
                            uint tmpValue = Src[nRealSourceHeight/4];
                            // A source value of zero counts as transparent and leaves the
                            // destination pixel as it was; any other value replaces it whole.
                            if (tmpValue != 0)
                            {
                                // The write goes through the iColorData property, which builds a
                                // fresh union object on every access.
                                iColorData[nRealDest /4] = (uint)tmpValue;
                            }

                            nRealDest += 4;
                            nRealSourceHeight += 4;
                        }
                        catch
                        {
                        }

                        actualx++;
                        iWidth++;
                    }
                }

                iHeight++;
                actualy++;
                y++;
            }
        }

        public byte[] GetRawData() //can come in useful, but don't overuse it - maybe just for hacks when you absolutley need to get things working
        {
            // Returns the live buffer, not a copy, so changes made through it alter this frame.
            return(bColorData);
        }

        /// <summary>
        /// Returns true when a difference is found: either the lengths differ or a sampled byte
        /// differs.
        /// </summary>
        public bool Identical(VPBitmap Source)
        {
            bool iRet = false;

            int y = 0;
            if (Source.bColorData.Length != this.bColorData.Length)
            {
                iRet = true;
            }
            // Sampling compares four bytes, then skips Length/128 bytes. For 4096 bytes the step
            // is 32, so groups start at 0, 36, 72 and so on, 114 groups in all. Below 128 bytes
            // the step is zero and every byte is compared.
            int samplerate = this.bColorData.Length / 128;
            while ((iRet == false) && (y < this.bColorData.Length - 4))
            {
                for (int i=0;i<4;i++)
                {
                    if (this.bColorData[y] != Source.bColorData[y])
                    {
                        iRet = true;
                    }
                    y++;
                }
                y += samplerate;
            }

            return (iRet);
        }

        /// <summary>
        /// buffer must be at least bColorData.Length bytes, and the length must be a multiple of
        /// four, or indexing runs past the end.
        /// </summary>
        public void ConvertToBGRA32(byte[] buffer)
        {
            for (int i = 0; i < bColorData.Length; )
            {
                // Offsets 0, 1 and 2 are read as red, green and blue and written back as blue,
                // green, red, 255, the in-memory byte order of a Format32bppArgb pixel on
                // little-endian machines.
                byte blue = bColorData[i + 2];
                byte red = bColorData[i + 0];
                byte green = bColorData[i + 1];
                buffer[i + 0] = blue;
                buffer[i + 1] = green;
                buffer[i + 2] = red;
                buffer[i + 3] = 255;

                i += 4;
            }
        }

        /// <summary>
        /// Converts into a separate buffer (swap bytes 0 and 2, alpha 255), so this frame's own
        /// buffer is left as it was. The copy assumes Stride*Height equals the buffer length,
        /// which holds for the default 32bpp ARGB bitmap.
        /// </summary>
        public Bitmap GetBitmap()
        {
            #region Version 5 of this routine, converts to a .Net 32bpp Argb Bitmap
            byte[] bBGRAData = new byte[bColorData.Length];
            ConvertToBGRA32(bBGRAData);

            // A Bitmap made from width and height alone uses Format32bppArgb.
            Bitmap bNew = new Bitmap(Width, Height);
            
            Rectangle r = new Rectangle(0, 0, Width, Height);
            BitmapData bd = bNew.LockBits(r,ImageLockMode.ReadWrite,bNew.PixelFormat);
            IntPtr ptr = bd.Scan0;
            int nImageSize = bd.Stride * bNew.Height;

            Marshal.Copy(bBGRAData, 0, ptr, nImageSize); //copies over the memory
            bNew.UnlockBits(bd);

            return (bNew);
            #endregion
        }
    }

    /// <summary>
    /// Two flags that start false; nothing in this class reads or changes them.
    /// </summary>
    public class VPBufferStatus
    {
        public bool InMainPipeline=false;
        public bool InFreezeCheck=false;

        public VPBufferStatus()
        {
            InMainPipeline = false;
            InFreezeCheck = false;
        }
    }

    /// <summary>
    /// A plain holder for pixel buffers, a region, a ManualResetEvent, a CRC value and a position,
    /// with no behaviour of its own.
    /// </summary>
    class VPThreadData
    {
        public int[] rgbValuesI;
        public byte[] bFinal;
        public int Width, Height;
        public int StartX, StartY, StopX, StopY;
        public ManualResetEvent mreThreadDone;
        public double dCRC;

        public ulong lPosition;
    }
}
