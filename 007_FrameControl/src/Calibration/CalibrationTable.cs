/*
 * Holds a calibration table of four bytes per pixel, stored row by row, and moves data between
 * tables. DrawRectangle pastes a whole source table into this one at a pixel position.
 * GetRectangle cuts a sub-rectangle into a new table, clipping it against this table's edges.
 * AdjustTotalTable shifts one channel of every pixel, with clamping. SaveTable writes the raw
 * bytes to a stream, and LoadTables reads them back only when the stream length equals width ×
 * height × 4, recording failures in ErrorInTable and ErrorMsg.
 */
using System;
using System.Linq;
using System.IO;

namespace FrameControl.Calibration
{
    public class CalibrationTable
    {
        /// <summary>
        /// Pixel (x, y) starts at byte (x + y × PixelsWide) × 4; LoadTables replaces this array
        /// with the bytes it read.
        /// </summary>
        public byte[] RawCalibrationData;
        int PixelsWide;
        int PixelsHigh;

        public bool ErrorInTable { get; private set; }
        public string ErrorMsg { get; private set; }
        
        public CalibrationTable(int Width, int Height)
        {
            this.PixelsWide = Width;
            this.PixelsHigh = Height;

            RawCalibrationData = new byte[Width * Height * 4];
        }

        /// <summary>
        /// Copies Source row by row so its top-left pixel lands at (x, y), stopping when either the
        /// source rows or this table's rows run out. Example: a 2×2 source at x=3, y=1 in an 8-wide
        /// table copies 8 bytes from index 0 to 44, then 8 bytes from index 8 to 76.
        /// </summary>
        public void DrawRectangle(int x, int y, CalibrationTable Source)
        {
            int sourceH = 0;
            int SrcWidth = Source.PixelsWide * 4;
            int dWidth = PixelsWide * 4;
            int sWidth = Source.PixelsWide * 4;
            
            for (int srcy = y; (sourceH < Source.PixelsHigh) && (srcy < this.PixelsHigh); sourceH++, y++, srcy++)
            {
                int destIdx = (x * 4) + (y * dWidth);
                int SrcIdx = sourceH * sWidth;

                // The only horizontal bound is this length check, which skips a whole row when
                // either array is too short for it rather than trimming the row.
                if ((Source.RawCalibrationData.Length >= (SrcIdx + SrcWidth)) && (this.RawCalibrationData.Length >= (destIdx + SrcWidth)))
                {
                    Array.Copy(Source.RawCalibrationData, SrcIdx, this.RawCalibrationData, destIdx, SrcWidth);
                }
            }
        }
        /// <summary>
        /// Returns a copy of the table that is smaller than the original
        /// </summary>
        /// <param name="x">The x coordinate where the sub rectangle is to start within the parent table</param>
        /// <param name="y">The y coordinate where the sub rectangle is to start within the parent table</param>
        /// <param name="Newwidth">The width of the new table</param>
        /// <param name="Newheight">The height of the new table</param>
        public CalibrationTable GetRectangle(int x, int y, int Newwidth, int Newheight)
        {
            CalibrationTable RetVal = new CalibrationTable(Newwidth, Newheight);

            // Right-edge clip: with this table 10 wide, x=8 and Newwidth 4, based is 2, so only 16
            // − 8 = 8 bytes (two pixels) are copied per row.
            int CopyWidth = Newwidth * 4;

            int based = (x + Newwidth);
            based -= this.PixelsWide;

            if (based > 0)
            {
                CopyWidth -= (based * 4);
            }
            //check the bottom boundary, adjust height if neccessary

            based = (y + Newheight);
            // The bottom clip lowers Newheight, which is now only the loop bound; the returned
            // table keeps the requested size, and any part left unfilled stays zero.
            based -= this.PixelsHigh;

            if (based > 0)
            {
                Newheight -= based;
            }

            int destx = 0;
            // A negative x shifts the copy right in the new table: x=−1 with Newwidth 4 gives
            // destx 4 bytes and CopyWidth 12, read from source column 0.
            if (x < 0)
            {
                destx = (int)Math.Abs(x) * 4;
                CopyWidth -= destx;
                x = 0;
               
            }

            int destY = 0;
            // A negative y starts writing at destination row |y| while reading from source row 0.
            if (y < 0)
            {
                destY = (int)Math.Abs(y);
                y = 0;
            }

            int starty = destY;
            int srcWidth = this.PixelsWide * 4;
            int destWidth = Newwidth * 4;
            int startx = x * 4;
            

            for (; starty < Newheight; starty++, y++)
            {
                int idxSrc = startx + (y * srcWidth);
                int idxdest = (starty * destWidth) + destx;

                // CopyWidth is zero or less when the rectangle lies wholly left or right of this
                // table, and those rows stay zero.
                if (CopyWidth > 0)
                {
                    Array.Copy(this.RawCalibrationData, idxSrc, RetVal.RawCalibrationData, idxdest, CopyWidth);
                }
            }

            return RetVal;
        }

        /// <summary>
        /// Treats the channel's integer value as the byte offset inside each pixel and steps by 4,
        /// clamping each result to 0..255; for example, 250 + 10 gives 255 and 5 − 10 gives 0.
        /// </summary>
        public void AdjustTotalTable(int AdjustValue, CalibrationColorChannels channel)
        {
            for (int c = (int)channel; c < this.RawCalibrationData.Length; c+=4)
            {
                int val = this.RawCalibrationData[c] + AdjustValue;

                if (val < 0)
                {
                    val = 0;
                }
                else if (val > 255)
                {
                    val = 255;
                }

                this.RawCalibrationData[c] = (byte)val;
            }

            // A RED1 adjustment is also applied to RED2 in a second pass.
            if (channel == CalibrationColorChannels.RED1)
            {
                AdjustTotalTable(AdjustValue, CalibrationColorChannels.RED2);
            }

        }

        /// <summary>
        /// Returns false instead of throwing when the write fails; the stream is neither flushed
        /// nor closed here.
        /// </summary>
        public bool SaveTable(Stream s)
        {
            bool bRetVal = false;

            try
            {
                s.Write(this.RawCalibrationData, 0, this.RawCalibrationData.Length);
                bRetVal = true;
               
            }
            catch (Exception)
            {
                bRetVal = false;
            }

            return bRetVal;


        }

        public static CalibrationTable LoadTables(Stream s, int PixelWidth, int PixelHeight)
        {
            CalibrationTable Retval = new CalibrationTable(PixelWidth, PixelHeight);

            long ExpectedStreamLength = Retval.RawCalibrationData.Length;
            // On a length mismatch, the zeroed table is returned with ErrorInTable set.
            if (ExpectedStreamLength == s.Length)
            {
                byte[] rawtable = new byte[s.Length];
                long remain = s.Length;
                bool error = false;
                int idx = 0;
                // Loops because Read may return fewer bytes than requested; the first failure
                // stops the loop.
                while ((remain > 0) && (!error))
                {
                    try
                    {
                        // A zero-byte read ends the loop with an error, because remain would never drop.
                        int read = s.Read(rawtable, idx, (int)remain);
                        if (read == 0)
                        {
                            error = true;
                            Retval.ErrorInTable = true;
                            Retval.ErrorMsg = "Error reading data from stream: unexpected end of stream";
                        }
                        idx += read;
                        remain -= read;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        Retval.ErrorInTable = true;
                        Retval.ErrorMsg = "Error reading data from stream: " + e.Message;
                    }
                    
                }
                // This is assigned even after an error, so a failed load leaves a partly filled
                // array of the expected size.
                Retval.RawCalibrationData = rawtable;
            }
            else
            {
                Retval.ErrorInTable = true;
                Retval.ErrorMsg = "Unable to load table: stream length does not match table size";
            }
            return Retval;
        }
    }
}
