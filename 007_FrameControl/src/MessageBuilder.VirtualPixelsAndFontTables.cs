/*
 * Shrinks a frame bitmap by averaging 2x2 blocks through gamma lookups, writes serial byte streams
 * from frames, and saves and loads font tables as nested tags. For the block reduction,
 * VPIntegrationGammaCorrected copies the locked bitmap into an int array and cuts its rows into
 * even-aligned bands. It runs VPWorker on its own thread for each band; each worker passes a
 * nine-pixel neighbourhood to CalcPixel and writes to its own slice of one shared output buffer.
 * The caller waits on each band's event before building the VPBitmap. The font-table writers emit
 * style and size tags before the character list, and the loaders depend on that order because they
 * build the font when the characters tag arrives.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using Communications;
using DataEnum;
using Emailer;
using EvlaRen;
using FileInterface;


namespace FrameControl
{
    public partial class MessageBuilder
    {
        /// <summary>
        /// Builds one output pixel from a 3x3 neighbourhood, with Center at the block's top-left.
        /// Each output channel is the integer mean of four samples expanded by i8to16GammaLookup
        /// and then brought back to 8 bits by i16to8GammaLookup. The four sums draw on different
        /// bytes of different neighbours, so the result is not a plain mean of the block. The
        /// result is packed as A in bits 24-31, then G, then B, with R in bits 0-7.
        /// </summary>
        private uint CalcPixel(uint UpperLeft, uint Top, uint UpperRight, uint Left, uint Center, uint Right, uint BottomLeft, uint Bottom, uint BottomRight)
        {
            //top left
            uint iSUpperLeft = UpperLeft & 0x00FF0000;
            // Bits 16-23 hold the red byte of a 32-bit ARGB value. This byte of UpperLeft, Top,
            // Left and Center feeds the A mean below.
            iSUpperLeft = iSUpperLeft >> (16);

            //top
            uint iSTop = Top & 0x00FF0000;
            iSTop = iSTop >> (16);

            //left
            uint iSLeft = Left & 0x00FF0000;
            iSLeft = iSLeft >> (16);

            //Center
            uint iSCenter = Center & 0x00FF0000;
            iSCenter = iSCenter >> (16);
            // The R mean reuses the bits-16-23 byte of Center, the same byte that also feeds the A
            // mean.
            uint iCenterR = iSCenter;
            uint iCenterG = Center & 0x0000FF00;
            iCenterG = iCenterG >> (8);
            uint iCenterB = Center & 0x000000FF;

            //Right
            uint iSRight = Right & 0x00FF0000;
            iSRight = iSRight >> (16);

            //Bottom
            uint iSBottom = Bottom & 0x00FF0000;
            iSBottom = iSBottom >> (16);

            //BottomRight
            uint iSBottomRight = BottomRight & 0x00FF0000;
            iSBottomRight = iSBottomRight >> (16);

            //BottomLeft
            uint iBottomLeftG = BottomLeft & 0x0000FF00;
            iBottomLeftG = iBottomLeftG >> (8);
            uint iBottomLeftB = BottomLeft & 0x0000FF00;
            iBottomLeftB = iBottomLeftB >> (8);

            //Bottom
            uint iBottomG = Bottom & 0x0000FF00;
            iBottomG = iBottomG >> (8);

            //top
            uint iTopB = Top & 0x000000FF;

            //Upper Right
            uint iSUpperRight = UpperRight & 0x000000FF;

            //Right
            uint iRightB = Right & 0x000000FF;

            //Gamma Calculation
            uint i16_GC = framehelper.i8to16GammaLookup(iCenterR);
            // R is the mean of the bits-16-23 bytes of Center, Right, Bottom and BottomRight,
            // which is the 2x2 block whose top-left is Center.
            uint i16_RC = framehelper.i8to16GammaLookup(iSRight);
            uint i16_BC = framehelper.i8to16GammaLookup(iSBottom);
            uint i16_RBC = framehelper.i8to16GammaLookup(iSBottomRight);
            // Shifting the sum of four 12-bit lookups right by 2 is an integer mean. With 4095 for
            // all four, the sum is 16380 and the mean is 4095, so the value stays in range for
            // i16to8GammaLookup.
            uint iCalcR = (i16_GC + i16_RC + i16_BC + i16_RBC) >> 2;

            // G is taken from four green-byte (bits 8-15) lookups drawn from BottomLeft, Center
            // and Bottom.
            uint i16_BLG = framehelper.i8to16GammaLookup(iBottomLeftG);
            uint i16_BLB = framehelper.i8to16GammaLookup(iBottomLeftB);
            uint i16_TG = framehelper.i8to16GammaLookup(iCenterG);
            uint i16_BG = framehelper.i8to16GammaLookup(iBottomG);
            uint iCalcG = (i16_BLG + i16_BLB + i16_TG + i16_BG) >> 2;

            // B is the mean of the low bytes of Top, Center, UpperRight and Right.
            uint i16_TB = framehelper.i8to16GammaLookup(iTopB);
            uint i16_B = framehelper.i8to16GammaLookup(iCenterB);
            uint i16_RB = framehelper.i8to16GammaLookup(iSUpperRight);
            uint i16_RiB = framehelper.i8to16GammaLookup(iRightB);
            uint iCalcB = (i16_TB + i16_B + i16_RB + i16_RiB) >> 2;

            // A is the mean of the bits-16-23 bytes of UpperLeft, Left, Top and Center, the block
            // up and to the left of Center.
            uint i16_TA = framehelper.i8to16GammaLookup(iSUpperLeft);
            uint i16_LA = framehelper.i8to16GammaLookup(iSLeft);
            uint i16_RA = framehelper.i8to16GammaLookup(iSTop);
            uint i16_CA = framehelper.i8to16GammaLookup(iSCenter);
            uint iCalcA = (i16_TA + i16_LA + i16_RA + i16_CA) >> 2;

            // Each mean goes back through the 16-to-8 lookup before packing. The (byte) casts
            // below keep only the low 8 bits of each result.
            iCalcA = framehelper.i16to8GammaLookup(iCalcA);
            iCalcR = framehelper.i16to8GammaLookup(iCalcR);
            iCalcG = framehelper.i16to8GammaLookup(iCalcG);
            iCalcB = framehelper.i16to8GammaLookup(iCalcB);


            // The packing order is A, G, B, R from high byte to low. For A=0x10, G=0x20, B=0x30
            // and R=0x40, the result is 0x10203040.
            uint iTotalA = (byte)iCalcA;
            iTotalA = iTotalA << 8;
            iTotalA += (byte)iCalcG;
            iTotalA = iTotalA << 8;
            iTotalA += (byte)iCalcB;
            iTotalA = iTotalA << 8;
            iTotalA += (byte)iCalcR;

            return iTotalA;

        }
        /// <summary>
        /// Rewrites each int in place. Bits 0-23 stay as they were, and the top byte is replaced by
        /// the smaller of the bits-16-23 byte and the bits-8-15 byte. A null array is left alone.
        /// </summary>
        private void ConvertToRGBY(int[] iSource, double dYellowPercent)
        {
            if (iSource != null)
            {
                for (int i = 0; i < iSource.Length;i++ )
                {
                    Color cctest = System.Drawing.Color.FromArgb(iSource[i]);

                    int iSource32 = (int)iSource[i];
                    uint iA = (uint)iSource32 & 0x00FF0000;
                    uint iR = (uint)iSource32 & 0x0000FF00;
                    uint iG = (uint)iSource32 & 0x000000FF;
                    iA = iA >> (16);
                    iR = iR >> (8);


                    double dGreenP = 0.0;
                    // For 0x00C86432, bits 16-23 are 0xC8 (200) and bits 8-15 are 0x64 (100), so
                    // 100 becomes the new top byte.
                    uint iBP = Math.Min(iA, iR);

                    // The two bytes are shifted back to their own positions, and the minimum moves
                    // into bits 24-31. For the example above, the stored value is 0x64C86432.
                    iR = iR << 8;
                    iA = iA << 16;
                    iBP = iBP << 24;
                    iSource[i] =(int)( iA+iR+iG+iBP);
                }
            }
        }
        /// <summary>
        /// Same neighbourhood and packing as CalcPixel, except for R. Its R mean reads the top byte
        /// (bits 24-31) of four neighbours, which is the byte ConvertToRGBY fills with its
        /// per-pixel minimum.
        /// </summary>
        private uint CalcPixelYellow(uint UpperLeft, uint Top, uint UpperRight, uint Left, uint Center, uint Right, uint BottomLeft, uint Bottom, uint BottomRight)
        {
            //top left
            uint iSUpperLeft = UpperLeft & 0x00FF0000;
            iSUpperLeft = iSUpperLeft >> (16);

            //top
            uint iSTop = Top & 0x00FF0000;
            iSTop = iSTop >> (16);

            //left
            uint iSLeft = Left & 0x00FF0000;
            iSLeft = iSLeft >> (16);

            //Center
            uint iSCenter = Center & 0x00FF0000;
            iSCenter = iSCenter >> (16);
            // The top byte of Center, Right, Bottom and BottomRight feeds the R mean in this
            // variant.
            uint iCenterR = Center & 0xFF000000;
            iCenterR = iCenterR >> (24);
            uint iCenterG = Center & 0x0000FF00;
            iCenterG = iCenterG >> (8);
            uint iCenterB = Center & 0x000000FF;

            //Right
            uint iSRight = Right & 0x00FF0000;
            iSRight = iSRight >> (16);
            uint iRightR = Right & 0xFF000000;
            iRightR = iRightR >> (24);


            //Bottom
            uint iSBottom = Bottom & 0x00FF0000;
            iSBottom = iSBottom >> (16);
            uint iBottomR = Bottom & 0xFF000000;
            iBottomR = iBottomR >> (24);

            //BottomRight
            uint iSBottomRight = BottomRight & 0x00FF0000;
            iSBottomRight = iSBottomRight >> (16);
            uint iBottomRightR = BottomRight & 0xFF000000;
            iBottomRightR = iBottomRightR >> (24);

            //BottomLeft
            uint iBottomLeftG = BottomLeft & 0x0000FF00;
            iBottomLeftG = iBottomLeftG >> (8);
            uint iBottomLeftB = BottomLeft & 0x0000FF00;
            iBottomLeftB = iBottomLeftB >> (8);

            //Bottom
            uint iBottomG = Bottom & 0x0000FF00;
            iBottomG = iBottomG >> (8);

            //top
            uint iTopB = Top & 0x000000FF;

            //Upper Right
            uint iSUpperRight = UpperRight & 0x000000FF;

            //Right
            uint iRightB = Right & 0x000000FF;

            //Gamma Calculation
            uint i16_RC = framehelper.i8to16GammaLookup(iRightR);
            // R is the mean of the top bytes of Right, Bottom, Center and BottomRight. A, G and B
            // are formed the same way as in CalcPixel.
            uint i16_BC = framehelper.i8to16GammaLookup(iBottomR);
            uint i16_RBC = framehelper.i8to16GammaLookup(iCenterR);
            uint i16_BRC = framehelper.i8to16GammaLookup(iBottomRightR);
            uint iCalcR = (i16_RC + i16_BC + i16_RBC + i16_BRC) >> 2;

            uint i16_BLG = framehelper.i8to16GammaLookup(iBottomLeftG);
            uint i16_BLB = framehelper.i8to16GammaLookup(iBottomLeftB);
            uint i16_TG = framehelper.i8to16GammaLookup(iCenterG);
            uint i16_BG = framehelper.i8to16GammaLookup(iBottomG);
            uint iCalcG = (i16_BLG + i16_BLB + i16_TG + i16_BG) >> 2;

            uint i16_TB = framehelper.i8to16GammaLookup(iTopB);
            uint i16_B = framehelper.i8to16GammaLookup(iCenterB);
            uint i16_RB = framehelper.i8to16GammaLookup(iSUpperRight);
            uint i16_RiB = framehelper.i8to16GammaLookup(iRightB);
            uint iCalcB = (i16_TB + i16_B + i16_RB + i16_RiB) >> 2;

            uint i16_TA = framehelper.i8to16GammaLookup(iSUpperLeft);
            uint i16_LA = framehelper.i8to16GammaLookup(iSLeft);
            uint i16_RA = framehelper.i8to16GammaLookup(iSTop);
            uint i16_CA = framehelper.i8to16GammaLookup(iSCenter);
            uint iCalcA = (i16_TA + i16_LA + i16_RA + i16_CA) >> 2;

            // Converted back to 8 bits and packed A, G, B, R from high byte to low, as in
            // CalcPixel.
            iCalcA = framehelper.i16to8GammaLookup(iCalcA);
            iCalcR = framehelper.i16to8GammaLookup(iCalcR);
            iCalcG = framehelper.i16to8GammaLookup(iCalcG);
            iCalcB = framehelper.i16to8GammaLookup(iCalcB);


            uint iTotalA = (byte)iCalcA;
            iTotalA = iTotalA << 8;
            iTotalA += (byte)iCalcG;
            iTotalA = iTotalA << 8;
            iTotalA += (byte)iCalcB;
            iTotalA = iTotalA << 8;
            iTotalA += (byte)iCalcR;

            return iTotalA;

        }
        /// <summary>
        /// Single-threaded form of the 2x2 gamma-averaging reduction. It walks the source in steps
        /// of two in both directions and writes one 4-byte output pixel per block, in row order.
        /// </summary>
        public VPBitmap VPIntegrationGammaCorrected_old2(Bitmap bmScaled)
        {
            int iThreads = System.Environment.ProcessorCount;

            Rectangle rDestScaled = new Rectangle(0, 0, bmScaled.Width, bmScaled.Height);
            // The bitmap is locked only long enough to copy its bytes into a managed int array.
            // All later reads use the array.
            BitmapData pixelsScaled = bmScaled.LockBits(rDestScaled, ImageLockMode.ReadOnly, bmScaled.PixelFormat);
            IntPtr ptrScaled = pixelsScaled.Scan0;
            // Stride*Height/4 ints are copied. The y*Width+x indexing below needs each row to be
            // exactly Width ints, which holds for 32-bit pixels with no row padding.
            int iLengthScaled = (pixelsScaled.Stride * bmScaled.Height);
            int[] rgbValuesIScaled = new int[iLengthScaled / 4];
            System.Runtime.InteropServices.Marshal.Copy(ptrScaled, rgbValuesIScaled, 0, iLengthScaled / 4);
            bmScaled.UnlockBits(pixelsScaled);

            int iSourceWidth = bmScaled.Width;
            int iSourceHeight = bmScaled.Height;
            int iCurX = 0;
            int iCurY = 0;

            // Integer division floors odd sizes. With a 193x129 source the buffer holds 96*64
            // pixels, and the loops skip a trailing odd row or column to match.
            byte[] bOut = new byte[(bmScaled.Width / 2) * (bmScaled.Height / 2)*4];
            int iOutputCount = 0;
            uint iUpperLeft = 0;
            uint iTop = 0;
            uint iUpperRight = 0;
            uint iLeft = 0;
            uint iCenter = 0;
            uint iRight = 0;
            uint iBottomLeft = 0;
            uint iBottom = 0;
            uint iBottomRight = 0;
            bool bSetTop = false;
            // Both loops require the next row and column to exist, so each step has a full 2x2
            // block at (x,y) to (x+1,y+1).
            while (iCurY + 1 < iSourceHeight)
            {
                while (iCurX + 1 < iSourceWidth)
                {
                    //Calc the current pixel
                    //TL T TR
                    //L  C R
                    //BL B BR
                    int iPixelCurrent = iCurY * iSourceWidth + iCurX;
                    // Flat indexes for the 3x3 neighbourhood around the block's top-left pixel.
                    // The checks below fold indexes that fall outside the image back onto the row
                    // or column of the current pixel.
                    int iPixelT = (iCurY - 1) * iSourceWidth + iCurX;
                    int iPixelB = (iCurY + 1) * iSourceWidth + iCurX;
                    int iPixelTL = iPixelT - 1;
                    int iPixelTR = iPixelT + 1;
                    int iPixelBL = iPixelB - 1;
                    int iPixelBR = iPixelB + 1;
                    int iPixelL = iPixelCurrent - 1;
                    int iPixelR = iPixelCurrent + 1;
                    // On row 0, Top falls before the array start and becomes the current pixel. TL
                    // and TR also go negative there and take the L and R values.
                    if (iPixelT < 0)
                    {
                        iPixelT = iPixelCurrent;
                    }
                    // In column 0 there is no left neighbour, so L, TL and BL all fall back to the
                    // current pixel.
                    if (iCurX == 0)
                    {
                        iPixelL = iPixelCurrent;
                    }
                    if (iPixelTL < 0 || iCurX == 0)
                    {
                        iPixelTL = iPixelL;
                    }
                    if (iCurX == iSourceWidth - 1)
                    {
                        iPixelR = iPixelCurrent;
                    }
                    if (iPixelTR < 0 || iCurX == iSourceWidth - 1)
                    {
                        iPixelTR = iPixelR;
                    }
                    if (iCurY == iSourceHeight - 1)
                    {
                        iPixelB = iPixelCurrent;
                    }
                    if (iCurX == 0 || iCurY == iSourceHeight - 1)
                    {
                        iPixelBL = iPixelL;
                    }
                    if (iCurX == iSourceWidth - 1)
                    {
                        iPixelBR = iPixelR;
                    }

                    // Only the first block of a row loads the left column from the array. Later
                    // blocks reuse the right column of the block before them.
                    if (!bSetTop)
                    {
                        iUpperLeft = (uint)rgbValuesIScaled[iPixelTL];
                        iLeft = (uint)rgbValuesIScaled[iPixelL];
                        iBottomLeft = (uint)rgbValuesIScaled[iPixelBL];
                    }
                    iBottom = (uint)rgbValuesIScaled[iPixelB];
                    iCenter = (uint)rgbValuesIScaled[iPixelCurrent];

                    iTop = (uint)rgbValuesIScaled[iPixelT];
                    iUpperRight = (uint)rgbValuesIScaled[iPixelTR];

                    iRight = (uint)rgbValuesIScaled[iPixelR];
                    iBottomRight = (uint)rgbValuesIScaled[iPixelBR];

                    // Center is always the block's top-left pixel. Its right, bottom and
                    // bottom-right neighbours complete the 2x2 block.
                    uint iNewPixel = CalcPixel(iUpperLeft, iTop, iUpperRight, iLeft, iCenter, iRight, iBottomLeft, iBottom, iBottomRight);
                    // UR here takes bits 16-23, which hold G in CalcPixel's packing. The bytes
                    // written are therefore A, G, B, R in CalcPixel's terms.
                    uint UA = iNewPixel & 0xFF000000;
                    uint UR = iNewPixel & 0x00FF0000;
                    uint UG = iNewPixel & 0x0000FF00;
                    uint UB = iNewPixel & 0x000000FF;
                    UG = UG >> (8);
                    UR = UR >> (16);
                    UA = UA >> (24);

                      // Each output pixel uses 4 bytes. iOutputCount advances by 4 per block and
                      // is never reset, so rows follow each other with no padding.
                      bOut[iOutputCount + 0] = (byte)UA;
                      bOut[iOutputCount + 1] = (byte)UR;
                      bOut[iOutputCount + 2] = (byte)UG;
                      bOut[iOutputCount + 3] = (byte)UB;

                    // Because x moves by two, column x+1 is both this block's right column and the
                    // next block's left column. For example, at x=0 R is column 1, and column 1 is
                    // the L of the block at x=2.
                    iUpperLeft = iUpperRight;
                    iLeft = iRight;
                    iBottomLeft = iBottomRight;
                    bSetTop = true;
                    iOutputCount = iOutputCount + 4;
                    iCurX = iCurX + 2;
                }
                // Starting a new row clears the cache, so the next block reloads its left column.
                bSetTop = false;
                iCurX = 0;
                iCurY = iCurY + 2;
            }
            // The output is half the source size in each direction, floored.
            VPBitmap rbReturn = new VPBitmap(bOut, bmScaled.Width / 2, bmScaled.Height / 2);
            return rbReturn;
        }
        
        /// <summary>
        /// Same reduction as the single-threaded form, split over one thread per processor. Each
        /// thread handles a band of rows, and all threads read the shared source array and write
        /// disjoint parts of one output buffer.
        /// </summary>
        public VPBitmap VPIntegrationGammaCorrected(Bitmap bmScaled)
        {
            

            int iThreads = System.Environment.ProcessorCount;
            
            int x = 0;
            int y = 0;
            Rectangle rDestScaled = new Rectangle(0, 0, bmScaled.Width, bmScaled.Height);
            // Source pixels are copied once into an int array. Every worker shares it and only
            // reads from it.
            BitmapData pixelsScaled = bmScaled.LockBits(rDestScaled, ImageLockMode.ReadOnly, bmScaled.PixelFormat);
            IntPtr ptrScaled = pixelsScaled.Scan0;
            int iLengthScaled = (pixelsScaled.Stride * bmScaled.Height);
            int[] rgbValuesIScaled = new int[iLengthScaled / 4];
            System.Runtime.InteropServices.Marshal.Copy(ptrScaled, rgbValuesIScaled, 0, iLengthScaled / 4);
            bmScaled.UnlockBits(pixelsScaled);

            int iSourceWidth = bmScaled.Width;
            int iSourceHeight = bmScaled.Height;

            byte[] bOut = new byte[(bmScaled.Width / 2) * (bmScaled.Height / 2) * 4];
            // The band height is Height/threads rounded up, then made even. With Height 128 and 6
            // processors, 21.33 rounds up to 22; with 8 processors, 16 is already even.
            double dStep = (double)bmScaled.Height / (double)iThreads;
            int iStep = (int)dStep;
            if (dStep > iStep)
            {
                iStep = iStep + 1;
            }
            // An even band start keeps each band on the global 2-row block grid. VPWorker's output
            // offset depends on StartY/2 being exact.
            if (iStep % 2 != 0)
            {
                iStep = iStep + 1;
            }
            x = 0;
            y = 0;
            VPThreadData[] vpArray = new VPThreadData[iThreads];
            // A band is started while both processors and rows remain. With Height 10 and 8
            // processors the step is 2, so only 5 bands start and the other array slots stay null.
            while (y < iThreads && x < bmScaled.Height)
            {
                VPThreadData vpt = new VPThreadData();
                vpt.Width = bmScaled.Width;
                vpt.Height = bmScaled.Height;
                // The last band is clipped to the bitmap height. For Height 128 and step 22 it
                // covers rows 110 to 128.
                if (bmScaled.Height >= x + iStep)
                {
                    vpt.StopY = x + iStep;
                }
                else
                {
                    vpt.StopY = bmScaled.Height;
                }
                vpt.StartX = 0;
                vpt.StartY = x;
                vpt.StopX = bmScaled.Width;
                // Every band receives the same source array and output buffer. The bands do not
                // overlap because their row ranges are disjoint.
                vpt.rgbValuesI = rgbValuesIScaled;
                vpt.bFinal = bOut;
                // Each band gets its own unsignalled event, which VPWorker sets when its band is
                // done.
                ManualResetEvent mreTest = new ManualResetEvent(false);
                vpt.mreThreadDone = mreTest;
                vpArray[y] = vpt;
                Thread t = new Thread(new ParameterizedThreadStart(VPWorker));
                t.Start(vpt);
                x = x + iStep;
                y++;
            }
            y = 0;
            double dCRC = 0;
            // Waits for the bands in order, so this loop returns only when every started band has
            // signalled. It adds up the dCRC field of each started band.
            while (y < iThreads)
            {
                // Slots for bands that were never started are null and are skipped.
                if (vpArray[y] != null && vpArray[y].mreThreadDone != null)
                {
                    vpArray[y].mreThreadDone.WaitOne();
                    dCRC = dCRC + vpArray[y].dCRC;
                }
                y++;
            }

            // The summed dCRC is passed to VPBitmap together with the half-size output buffer.
            VPBitmap rbReturn = new VPBitmap(bOut, bmScaled.Width / 2, bmScaled.Height / 2,dCRC);
            return rbReturn;
        }
        /// <summary>
        /// Thread body for one band of VPIntegrationGammaCorrected. It runs the same neighbourhood
        /// walk and CalcPixel call as the single-threaded form, limited to rows StartY up to StopY
        /// and columns StartX up to StopX.
        /// </summary>
        private void VPWorker(Object state)
        {
            VPThreadData vpthread = (VPThreadData)state;

            int iSourceHeight = vpthread.Height;
            int iSourceWidth = vpthread.Width;
            int[] ptrSource = vpthread.rgbValuesI;
            byte[] bOut = vpthread.bFinal;

            int iCurX = vpthread.StartX;
            int iCurY = vpthread.StartY;
            // The output offset for the band is (Width/2) pixels * 4 bytes * (StartY/2) rows,
            // which lines up because StartY is even.
            int iOutputCount = ((vpthread.Width / 2) * 4 * (vpthread.StartY / 2));

            uint iUpperLeft = 0;
            uint iTop = 0;
            uint iUpperRight = 0;
            uint iLeft = 0;
            uint iCenter = 0;
            uint iRight = 0;
            uint iBottomLeft = 0;
            uint iBottom = 0;
            uint iBottomRight = 0;
            bool bSetTop = false;
            // Rows advance by two from an even StartY, so the band's last block row is the last
            // even row below StopY that still has a row below it.
            while (iCurY + 1 < iSourceHeight && iCurY < vpthread.StopY)
            {
                while (iCurX + 1 < iSourceWidth && iCurX < vpthread.StopX)
                {
                    //Calc the current pixel
                    //TL T TR
                    //L  C R
                    //BL B BR
                    int iPixelCurrent = iCurY * iSourceWidth + iCurX;
                    // For a band whose StartY is above zero, the Top row belongs to the band
                    // above. It is read from the shared source array, not from that band's output,
                    // so the bands do not wait on each other.
                    int iPixelT = (iCurY - 1) * iSourceWidth + iCurX;
                    int iPixelB = (iCurY + 1) * iSourceWidth + iCurX;
                    int iPixelTL = iPixelT - 1;
                    int iPixelTR = iPixelT + 1;
                    int iPixelBL = iPixelB - 1;
                    int iPixelBR = iPixelB + 1;
                    int iPixelL = iPixelCurrent - 1;
                    int iPixelR = iPixelCurrent + 1;
                    if (iPixelT < 0)
                    {
                        iPixelT = iPixelCurrent;
                    }
                    if (iCurX == 0)
                    {
                        iPixelL = iPixelCurrent;
                    }
                    if (iPixelTL < 0 || iCurX == 0)
                    {
                        iPixelTL = iPixelL;
                    }
                    if (iCurX == iSourceWidth - 1)
                    {
                        iPixelR = iPixelCurrent;
                    }
                    if (iPixelTR < 0 || iCurX == iSourceWidth - 1)
                    {
                        iPixelTR = iPixelR;
                    }
                    if (iCurY == iSourceHeight - 1)
                    {
                        iPixelB = iPixelCurrent;
                    }
                    if (iCurX == 0 || iCurY == iSourceHeight - 1)
                    {
                        iPixelBL = iPixelL;
                    }
                    if (iCurX == iSourceWidth - 1)
                    {
                        iPixelBR = iPixelR;
                    }

                    // The left column is cached the same way as in the single-threaded form and is
                    // reloaded at the start of each row.
                    if (!bSetTop)
                    {
                        iUpperLeft = (uint)ptrSource[iPixelTL];
                        iLeft = (uint)ptrSource[iPixelL];
                        iBottomLeft = (uint)ptrSource[iPixelBL];
                    }
                    iBottom = (uint)ptrSource[iPixelB];
                    iCenter = (uint)ptrSource[iPixelCurrent];

                    iTop = (uint)ptrSource[iPixelT];
                    iUpperRight = (uint)ptrSource[iPixelTR];

                    iRight = (uint)ptrSource[iPixelR];
                    iBottomRight = (uint)ptrSource[iPixelBR];

                    uint iNewPixel = CalcPixel(iUpperLeft, iTop, iUpperRight, iLeft, iCenter, iRight, iBottomLeft, iBottom, iBottomRight);
                    uint UA = iNewPixel & 0xFF000000;
                    uint UR = iNewPixel & 0x00FF0000;
                    uint UG = iNewPixel & 0x0000FF00;
                    uint UB = iNewPixel & 0x000000FF;
                    UG = UG >> (8);
                    UR = UR >> (16);
                    UA = UA >> (24);

                        // Output bytes go only into this band's slice of the shared buffer. The
                        // slice starts at (Width/2)*4*(StartY/2) and grows by 4 per block.
                        bOut[iOutputCount + 0] = (byte)UA;
                        bOut[iOutputCount + 1] = (byte)UR;
                        bOut[iOutputCount + 2] = (byte)UG;
                        bOut[iOutputCount + 3] = (byte)UB;


                    iUpperLeft = iUpperRight;
                    iLeft = iRight;
                    iBottomLeft = iBottomRight;
                    bSetTop = true;
                    iOutputCount = iOutputCount + 4;
                    iCurX = iCurX + 2;
                }
                bSetTop = false;
                // Each row restarts at StartX. With StartX 0 every row writes Width/2 pixels,
                // which keeps iOutputCount in step with the next output row.
                iCurX = vpthread.StartX;
                iCurY = iCurY + 2;
            }
            // The caller's WaitOne for this band returns only after this Set runs.
            vpthread.mreThreadDone.Set();
        }
        /// <summary>
        /// Builds a copy of the staggered bitmap from LoadStaggeredPixels. Each channel of each
        /// pixel is expanded through the 8-to-16 lookup, G and B are halved, and then every channel
        /// is brought back to 8 bits; R and A are not scaled.
        /// </summary>
        public Bitmap StaggeredIntegrationGammaCorrectedBrightRed(Bitmap bmScaled)
        {
            Bitmap bmStaggered = LoadStaggeredPixels(bmScaled);
            Bitmap bmReturn = new Bitmap(bmStaggered.Width, bmStaggered.Height);
            int x = 0;
            int y = 0;
            while (y < bmReturn.Height)
            {
                uint iR;
                uint iG;
                uint iB;
                uint iA;
                uint iTestI = 0;
                uint iRTemp = 0;
                uint iGTemp = 0;
                uint iRBTemp = 0;
                uint iATemp = 0;
                while (x < bmReturn.Width)
                {
                    iR = 0;
                    iG = 0;
                    iB = 0;
                    iA = 0;
                    iTestI = 0;
                    iRTemp = 0;
                    iGTemp = 0;
                    iRBTemp = 0;
                    iATemp = 0;



                    // Pixels are read and written one at a time with GetPixel and SetPixel, in row
                    // order.
                    iTestI = (uint)bmStaggered.GetPixel(x, y).ToArgb();


                    iA = iTestI & 0xFF000000;
                    iR = iTestI & 0x00FF0000;
                    iG = iTestI & 0x0000FF00;
                    iB = iTestI & 0x000000FF;
                    iR = iR >> (16);
                    iG = iG >> (8);
                    iA = iA >> (24);

                    // All four channels, alpha included, go through the same 8-to-16 lookup.
                    iR = framehelper.i8to16GammaLookup(iR);
                    iG = framehelper.i8to16GammaLookup(iG);
                    iB = framehelper.i8to16GammaLookup(iB);
                    iA = framehelper.i8to16GammaLookup(iA);

                    // The temps are reset to zero for every pixel, so each sum holds just this
                    // pixel's expanded value.
                    iRTemp = iRTemp + iR;
                    iGTemp = iGTemp + iG;
                    iRBTemp = iRBTemp + iB;
                    iATemp = iATemp + iA;

                    // G and B are halved in the expanded domain, before the conversion back to 8
                    // bits. R and A pass through unchanged.
                    iGTemp = iGTemp >> 1;

                    iRBTemp = iRBTemp >> 1;

                    // Converting back to 8 bits turns R and A into a round trip through the two
                    // lookups.
                    iRTemp = framehelper.i16to8GammaLookup(iRTemp);
                    iGTemp = framehelper.i16to8GammaLookup(iGTemp);
                    iRBTemp = framehelper.i16to8GammaLookup(iRBTemp);
                    iATemp = framehelper.i16to8GammaLookup(iATemp);

                    // Any i16to8GammaLookup result above 255 makes Color.FromArgb throw.
                    bmReturn.SetPixel(x, y, Color.FromArgb((int)iATemp, (int)iRTemp, (int)iGTemp, (int)iRBTemp));

                    
                    x++;
                }
                x = 0;
                y++;
            }
            
            
            return bmReturn;
        }
        /// <summary>
        /// This function takes a source bitmap with text lines at the bottom and a line for a text insert
        /// and merges the two together simulating an alpha mask with the txt mask
        /// </summary>
        /// <param name="bmSource">Source bitmap containing image and text line</param>
        /// <param name="bmText">Text line that was generated in the text insert portion</param>
        private VPBitmap MergeText(VPBitmap bmSource, VPBitmap bmText)
        {
            // Blends only the area where both bitmaps overlap. Pixels of bmSource outside bmText's
            // width or height keep their source values in the result.
            int x = 0;
            int y = 0;

            VPBitmap bmReturn = new VPBitmap(bmSource);
            int iA;
            int iR;
            int iG;
            int iB;
            uint iSA;
            int iSR;
            int iSG;
            int iSB;
            int intsurf;

            while (y < bmReturn.Height && y < bmText.Height)
            {
                while (x < bmReturn.Width && x < bmText.Width)
                {
                    iA = bmText.GetPixel(x, y).A;
                    iR = bmText.GetPixel(x, y).R;
                    iG = bmText.GetPixel(x, y).G;
                    iB = bmText.GetPixel(x, y).B;

                    // The result pixel is split into its ARGB bytes. iSA is kept unsigned so the
                    // shift brings the top byte down to 0-255 without sign extension.
                    intsurf = bmReturn.GetPixel(x, y).ToArgb();
                    iSA = (uint)(intsurf & unchecked((int)0xFF000000));
                    iSR = intsurf & 0x00FF0000;
                    iSG = intsurf & 0x0000FF00;
                    iSB = intsurf & 0x000000FF;
                    iSR = iSR >> (16);
                    iSG = iSG >> (8);
                    iSA = iSA >> (24);

                    // The text pixel's alpha, scaled to 0.0-1.0, sets how much of the text colour
                    // replaces the source colour.
                    double dAlphaP = (double)iA / 255.0;
                    int iRSend = 0;
                    int iGSend = 0;
                    int iBSend = 0;
                    int iASend = 0;

                    // Alpha 0 leaves the source pixel exactly as it was. Alpha 255 gives exactly
                    // 1.0, so the colour channels take the text values. For alpha 128, source red
                    // 200 and text red 0: 200*(127/255) = 99.6, which truncates to 99.
                    if (dAlphaP > 0.0)
                    {
                        iASend = (int)(iSA * (1.0 - dAlphaP) + iR * dAlphaP);
                        iRSend = (int)(iSR * (1.0 - dAlphaP) + iR * dAlphaP);
                        iGSend = (int)(iSG * (1.0 - dAlphaP) + iG * dAlphaP);
                        iBSend = (int)(iSB * (1.0 - dAlphaP) + iB * dAlphaP);
                    }
                    else
                    {
                        iASend = (int)iSA;
                        iRSend = iSR;
                        iGSend = iSG;
                        iBSend = iSB;
                    }

                    // Channels are truncated toward zero by the (int) casts. They stay within
                    // 0-255 because each is a weighted mix of two bytes.
                    bmReturn.SetPixel(x, y, Color.FromArgb((int)iASend, (int)iRSend, (int)iGSend, (int)iBSend));
                    x++;
                }
                y++;
                x = 0;
            }
            return bmReturn;
        }
        /// <summary>
        /// Flattens the current frame, scales it to 192x128 and writes it as 4-byte pixels (0, R,
        /// G, B). The 96-column left half comes first, then the right half. Within each half, rows
        /// are written in an interleaved order: rows 0, 8, ..., 120, then 1, 9, ..., 121, and so on
        /// up to 7, 15, ..., 127.
        /// </summary>
        public byte[] SerialImageSplitOutput(int iFrame)
        {
            feCurrentFrame.SetSelectedLayer(0);
            Bitmap bmScaled = feCurrentFrame.GetFlattenedImageNoScale();
            
            // The output size is fixed at 192x128 whatever the size of the flattened frame.
            Bitmap bmResized = new Bitmap(bmScaled, 192, 128);
            // 192*128*4 = 98304 bytes. Each half writes 96*128 pixels of 4 bytes, so the two
            // passes fill the buffer exactly.
            byte[] bReturn = new byte[bmResized.Width * bmResized.Height * 4];
            int x = 0;
            int y = 0;
            int iReturnIndex = 0;
            int iAllRowNumber = 0;
            // y never reaches 128 inside this loop. After 120 it wraps to 1, and after row 127
            // iAllRowNumber becomes 8, y stays at 135 and the loop ends.
            while(y<=bmResized.Height)
            {
                while(x < bmResized.Width/2)
                {
                    int iColor = bmResized.GetPixel(x, y).ToArgb();
                    int A = 0;
                    int R = iColor & 0x00FF0000;
                    int G = iColor & 0x0000FF00;
                    int B = iColor & 0x000000FF;
                    R = R >> (16);
                    G = G >> (8);
                    bReturn[iReturnIndex] = (byte)A;
                    iReturnIndex++;
                    bReturn[iReturnIndex] = (byte)R;
                    iReturnIndex++;
                    bReturn[iReturnIndex] = (byte)G;
                    iReturnIndex++;
                    bReturn[iReturnIndex] = (byte)B;
                    iReturnIndex++;
                    x++;
                }
                // Moving down by eight rows visits every eighth row. When y passes the bottom, the
                // next interleave phase starts at row iAllRowNumber.
                y = y + 8;
                if (y >= bmResized.Height)
                {
                    iAllRowNumber++;
                    if (iAllRowNumber < 8)
                    {
                        y = iAllRowNumber;
                    }
                }
                x = 0;
            }
            // The second pass covers columns 96 to 191 in the same interleaved row order. It
            // appends after the left half because iReturnIndex carries over from the first pass.
            x = bmResized.Width / 2;
            y = 0;
            iAllRowNumber = 0;
            while (y < bmResized.Height)
            {
                while (x < bmResized.Width)
                {
                    int iColor = bmResized.GetPixel(x, y).ToArgb();
                    int A = 0;
                    int R = iColor & 0x00FF0000;
                    int G = iColor & 0x0000FF00;
                    int B = iColor & 0x000000FF;
                    R = R >> (16);
                    G = G >> (8);
                    bReturn[iReturnIndex] = (byte)A;
                    iReturnIndex++;
                    bReturn[iReturnIndex] = (byte)R;
                    iReturnIndex++;
                    bReturn[iReturnIndex] = (byte)G;
                    iReturnIndex++;
                    bReturn[iReturnIndex] = (byte)B;
                    iReturnIndex++;
                    x++;
                }
                y = y + 8;
                if (y >= bmResized.Height)
                {
                    iAllRowNumber++;
                    if (iAllRowNumber < 8)
                    {
                        y = iAllRowNumber;
                    }
                }
                x = bmResized.Width / 2;
            }

            // The resized image is written to Test.bmp under the process's current directory on
            // every call.
            bmResized.Save("Test.bmp");
            // Consecutive calls take turns setting one marker byte to 255. The first call sets
            // byte 1 (the R byte of the first pixel), the next call sets byte 5 (the R byte of the
            // second pixel), and the counter returns to 0.
            if (iFrameOutputCounter == 0)
            {
                bReturn[1] = 255;
                iFrameOutputCounter++;
            }
            else
            {
                bReturn[5] = 255;
                iFrameOutputCounter = 0;
            }
            return bReturn;

        }
        /// <summary>
        /// Makes feNewFrame the current frame and stamps it with a new ID.
        /// </summary>
        public void AddFrame(FrameEdit feNewFrame)
        {
            feCurrentFrame = feNewFrame;
            iFrameNumber++;
            // iFrameID is incremented before and after the stamp, so each call uses up two IDs.
            // Starting from 0, the frame gets 1 and the field ends at 2.
            iFrameID++;
            feCurrentFrame.SetFrameID(iFrameID);
            iFrameID++;
        }
        /// <summary>
        /// Stores the outgoing current frame and replaces it with feNewFrame. The outgoing frame is
        /// stamped with the next ID, its content is copied into a new fePrevFrame, and only then is
        /// it disposed. feNewFrame itself gets no ID here.
        /// </summary>
        public void AddFrameOne(FrameEdit feNewFrame)
        {
            bDirtyFrame = true;
            feCurrentFrame.SetFrameID(iFrameID);
            iFrameID++;
            iFrameNumber++;
            iHeaderFrameNumber++;
            // iCurrentFrameNumber is the zero-based position of the frame just stored. After the
            // first call, iHeaderFrameNumber is 1 and iCurrentFrameNumber is 0.
            iCurrentFrameNumber = iHeaderFrameNumber - 1;
            // A previous frame that has not already been disposed is released before a new one is
            // made.
            if (fePrevFrame != null && !fePrevFrame.Disposed)
            {
                fePrevFrame.Dispose();
                fePrevFrame = null;
            }
            // The new previous frame is sized from the sign dimensions and the virtual-pixel flag,
            // and not from the current frame.
            fePrevFrame = new FrameEdit(iSignSizeX, iSignSizeY, bVirtualPixelEnabled);
            fePrevFrame.CopyActiveToPassive(feCurrentFrame);
            // Disposal has to come after CopyActiveToPassive, because that copy reads from
            // feCurrentFrame.
            feCurrentFrame.Dispose();
            feCurrentFrame = feNewFrame;
        }
        /// <summary>
        /// Returns one name per layer of the current frame, in layer index order.
        /// </summary>
        public string[] GetLayerNames()
        {
            int iLayers = feCurrentFrame.GetLayerNum();
            if (iLayers >= 1)
            {
                string[] sreturn = new string[iLayers];
                for (int i = 0; i < iLayers; i++)
                {
                    sreturn[i] = feCurrentFrame.GetlayerName(i);
                }
                return sreturn;
            }
            else
            {
                // If the layer count is zero or less, a one-element array holding "Frame Error" is
                // returned in place of names.
                string[] serror = new string[1] { "Frame Error" };
                return serror;
            }
        }
        /// <summary>
        /// Returns the zero-based position set by AddFrameOne, which is iHeaderFrameNumber minus
        /// one.
        /// </summary>
        public int GetFrameNumber()
        {
            return iCurrentFrameNumber;
        }
        public int GetHeaderFrameNumber()
        {
            return iHeaderFrameNumber;
        }
        /// <summary>
        /// Writes one font table to trGlobal as an ft element. The element holds the font name,
        /// bold, italics and underline as "true" or "false", and the size, followed by a characters
        /// element with value, x (width), y (height) and data for each used character.
        /// </summary>
        private void SaveFontTable(FontTable ftSaveTable, string sID)
        {
            trGlobal.SaveTagRoot("ft", true);
            trGlobal.SaveTag("ftid", ftSaveTable.GetFontName());
            string sSaveCharacters = ftSaveTable.GetUsedCharacters();
            int iCurCharacter = 0;
            if (ftSaveTable.GetFontBold())
            {
                trGlobal.SaveTag("bold", "true");
            }
            else
            {
                trGlobal.SaveTag("bold", "false");
            }
            if (ftSaveTable.GetFontItalics())
            {
                trGlobal.SaveTag("italics", "true");
            }
            else
            {
                trGlobal.SaveTag("italics", "false");
            }
            if (ftSaveTable.GetFont().Underline)
            {
                trGlobal.SaveTag("underline", "true");
            }
            else
            {
                trGlobal.SaveTag("underline", "false");
            }
            // Size and style tags are written before the characters element. The loaders build the
            // font when they reach that element, so tags written after it would not affect the
            // font.
            trGlobal.SaveTag("size", ftSaveTable.GetFontSize().ToString());
            trGlobal.SaveTagRoot("characters", true);
            while (iCurCharacter < sSaveCharacters.Length)
            {
                trGlobal.SaveTagRoot("character", true);
                trGlobal.SaveTag("value", sSaveCharacters[iCurCharacter].ToString());
                // GetStringSize is called once for the width and once for the height of each
                // character.
                trGlobal.SaveTag("x", ftSaveTable.GetStringSize(sSaveCharacters[iCurCharacter].ToString()).Width.ToString());
                trGlobal.SaveTag("y", ftSaveTable.GetStringSize(sSaveCharacters[iCurCharacter].ToString()).Height.ToString());
                trGlobal.SaveTag("data", ftSaveTable.GetByteCharacter(sSaveCharacters[iCurCharacter].ToString()));
                trGlobal.SaveTagRoot("character", false);
                iCurCharacter = iCurCharacter + 1;
            }
            trGlobal.SaveTagRoot("characters", false);
            trGlobal.SaveTagRoot("ft", false);
        }
        /// <summary>
        /// Same layout as the trGlobal overload, but written to the given TagReader, with an extra
        /// ftguid tag after ftid holding the table's ID.
        /// </summary>
        private void SaveFontTable(FontTable ftSaveTable, TagReader tgReader)
        {
            tgReader.SaveTagRoot("ft", true);
            tgReader.SaveTag("ftid", ftSaveTable.GetFontName());
            // The loaders shown do not match ftguid, so it passes through their tag loop without
            // effect.
            tgReader.SaveTag("ftguid", ftSaveTable.GetID().ToString());
            string sSaveCharacters = ftSaveTable.GetUsedCharacters();
            int iCurCharacter = 0;
            if (ftSaveTable.GetFontBold())
            {
                tgReader.SaveTag("bold", "true");
            }
            else
            {
                tgReader.SaveTag("bold", "false");
            }
            if (ftSaveTable.GetFontItalics())
            {
                tgReader.SaveTag("italics", "true");
            }
            else
            {
                tgReader.SaveTag("italics", "false");
            }
            if (ftSaveTable.GetFont().Underline)
            {
                tgReader.SaveTag("underline", "true");
            }
            else
            {
                tgReader.SaveTag("underline", "false");
            }
            tgReader.SaveTag("size", ftSaveTable.GetFontSize().ToString());
            tgReader.SaveTagRoot("characters", true);
            while (iCurCharacter < sSaveCharacters.Length)
            {
                tgReader.SaveTagRoot("character", true);
                tgReader.SaveTag("value", sSaveCharacters[iCurCharacter].ToString());
                tgReader.SaveTag("x", ftSaveTable.GetStringSize(sSaveCharacters[iCurCharacter].ToString()).Width.ToString());
                tgReader.SaveTag("y", ftSaveTable.GetStringSize(sSaveCharacters[iCurCharacter].ToString()).Height.ToString());
                byte[] bgarray = ftSaveTable.GetByteCharacter(sSaveCharacters[iCurCharacter].ToString());
                tgReader.SaveTag("data", bgarray);
                tgReader.SaveTagRoot("character", false);
                iCurCharacter = iCurCharacter + 1;
            }
            tgReader.SaveTagRoot("characters", false);
            tgReader.SaveTagRoot("ft", false);
        }
        /// <summary>
        /// Writes an empty fonttables element to trSaveGlobal, with no tables inside. Returns false
        /// in every case.
        /// </summary>
        public bool SaveFontTablesCached()
        {
            int x = 0;
            bool bReturn = false;
            trSaveGlobal.SaveTagRoot("fonttables", true);
            trSaveGlobal.SaveTagRoot("fonttables", false);
            return bReturn;
        }
        /// <summary>
        /// Writes every non-null table in ftAllTables inside one fonttables element. Returns false
        /// in every case, including when tables were written.
        /// </summary>
        public bool SaveFontTablesCached(TagReader tgSave)
        {
            int x = 0;
            bool bReturn = false;
            tgSave.SaveTagRoot("fonttables", true);
            if (ftAllTables != null)
            {
                while (x < ftAllTables.Length)
                {
                    if (ftAllTables[x] != null)
                    {
                        // Each table is renamed to "<font name>-<array index>" before it is saved.
                        // Null slots still use up an index, so a table at index 3 is named with -3
                        // even if index 2 is null.
                        ftAllTables[x].SetTableName(ftAllTables[x].GetFontName() + "-" + x.ToString());
                        SaveFontTable(ftAllTables[x], tgSave);
                    }
                    x++;
                }
            }
            tgSave.SaveTagRoot("fonttables", false);
            return bReturn;
        }
        /// <summary>
        /// Reads the tags of one ft element from trGlobal and adds the resulting table through
        /// AddFontTable. Reading stops at the closing /ft tag, or when ReturnNextTag returns null.
        /// </summary>
        private void LoadFontTable()
        {
            object[] oNextTag;
            bool bReturn = false;
            bool bExited = false;
            string sValue = "";
            string sCurrentTag;
            string sFontName = "";
            float fSize = 0;
            bool bBold = false;
            bool bItalic = false;
            bool bUnderline = false;

            FontTable ftLocalTable = null;

            while (!bExited)
            {
                oNextTag = trGlobal.ReturnNextTag();

                if (oNextTag != null)
                {
                    sCurrentTag = (string)oNextTag[0];
                    // The /ft check does not match any branch below, so that tag only ends the
                    // loop.
                    if (((string)oNextTag[0]).Equals("/ft"))//exited ft
                    {
                        bExited = true;
                        bReturn = true;
                    }
                    if (sCurrentTag.Equals("ftid"))
                    {
                        sFontName = (string)oNextTag[1];
                    }
                    else if (sCurrentTag.Equals("bold"))
                    {
                        sValue = (string)oNextTag[1];
                        // Only the exact string "true" turns a style on. Any other value leaves it
                        // false.
                        if (sValue.Equals("true"))
                        {
                            bBold = true;
                        }
                    }
                    else if (sCurrentTag.Equals("italics"))
                    {
                        sValue = (string)oNextTag[1];
                        if (sValue.Equals("true"))
                        {
                            bItalic = true;
                        }
                    }
                    else if (sCurrentTag.Equals("underline"))
                    {
                        sValue = (string)oNextTag[1];
                        if (sValue.Equals("true"))
                        {
                            bUnderline = true;
                        }
                    }
                    else if (sCurrentTag.Equals("size"))
                    {
                        fSize = (float)System.Convert.ToDouble((string)oNextTag[1]);
                    }
                    else if (sCurrentTag.Equals("characters"))
                    {
                        System.Drawing.FontStyle fstyle = System.Drawing.FontStyle.Regular;
                        if (bBold)
                        {
                            fstyle = fstyle | System.Drawing.FontStyle.Bold;
                        }
                        if (bItalic)
                        {
                            fstyle = fstyle | System.Drawing.FontStyle.Italic;
                        }
                        if (bUnderline)
                        {
                            fstyle = fstyle | System.Drawing.FontStyle.Underline;
                        }
                        // The font is built from whatever name, style and size tags came before
                        // this point, and LoadCharacters then fills the new table.
                        Font fntLocalFont = GetFont(sFontName, bBold, bItalic, bUnderline, fSize);
                        ftLocalTable = new FontTable(sFontName, fSize, fntLocalFont);

                        LoadCharacters(ftLocalTable);
                    }
                }
                else
                {
                    // If no characters tag was seen before /ft or the end of tags, ftLocalTable is
                    // still null when it reaches AddFontTable.
                    bExited = true;
                    bReturn = false;
                }
            }
            //Now add the font table to the list
            AddFontTable(ftLocalTable, true);
        }
        /// <summary>
        /// Same tag parsing as LoadFontTable, but the table is returned and not added to the list.
        /// </summary>
        private FontTable LoadFontTableWReturn()
        {
            object[] oNextTag;
            bool bReturn = false;
            bool bExited = false;
            string sValue = "";
            string sCurrentTag;
            string sFontName = "";
            float fSize = 0;
            bool bBold = false;
            bool bItalic = false;
            bool bUnderline = false;

            FontTable ftLocalTable = null;

            while (!bExited)
            {
                oNextTag = trGlobal.ReturnNextTag();

                if (oNextTag != null)
                {
                    sCurrentTag = (string)oNextTag[0];
                    if (((string)oNextTag[0]).Equals("/ft"))//exited ft
                    {
                        bExited = true;
                        bReturn = true;
                    }
                    if (sCurrentTag.Equals("ftid"))
                    {
                        sFontName = (string)oNextTag[1];
                    }
                    else if (sCurrentTag.Equals("bold"))
                    {
                        sValue = (string)oNextTag[1];
                        if (sValue.Equals("true"))
                        {
                            bBold = true;
                        }
                    }
                    else if (sCurrentTag.Equals("italics"))
                    {
                        sValue = (string)oNextTag[1];
                        if (sValue.Equals("true"))
                        {
                            bItalic = true;
                        }
                    }
                    else if (sCurrentTag.Equals("underline"))
                    {
                        sValue = (string)oNextTag[1];
                        if (sValue.Equals("true"))
                        {
                            bUnderline = true;
                        }
                    }
                    else if (sCurrentTag.Equals("size"))
                    {
                        fSize = (float)System.Convert.ToDouble((string)oNextTag[1]);
                    }
                    else if (sCurrentTag.Equals("characters"))
                    {
                        System.Drawing.FontStyle fstyle = System.Drawing.FontStyle.Regular;
                        if (bBold)
                        {
                            fstyle = fstyle | System.Drawing.FontStyle.Bold;
                        }
                        if (bItalic)
                        {
                            fstyle = fstyle | System.Drawing.FontStyle.Italic;
                        }
                        if (bUnderline)
                        {
                            fstyle = fstyle | System.Drawing.FontStyle.Underline;
                        }
                        Font fntLocalFont = GetFont(sFontName, bBold, bItalic, bUnderline, fSize);
                        ftLocalTable = new FontTable(sFontName, fSize, fntLocalFont);

                        LoadCharacters(ftLocalTable);
                    }
                }
                else
                {
                    bExited = true;
                    bReturn = false;
                }
            }

            // Returns null if no characters tag was read before /ft or the end of the tags.
            return ftLocalTable;
        }
    }
}
