using System;
using System.Runtime.InteropServices;

namespace FrameControl
{
    public class FrameHelper
    {
        #region Variables
        IntPtr GammTablePTR;
        IntPtr GammaTableReversePTR;

        /// <summary>
        /// Data array for a frame
        /// </summary>
        IntPtr DestByteArrayPtr;

        /// <summary>
        /// Integer array of gamma tables
        /// </summary>
        uint[] iGammaTable;

        /// <summary>
        /// X size of the pannel
        /// </summary>
        int iSignSizeX;

        /// <summary>
        /// Y size of the pannel
        /// </summary>
        int iSignSizeY;

        public byte MaxPhotocellValue;

        public byte MinPhotocellValue;

        /// <summary>
        /// Photocell Appropraite Gamma Table
        /// </summary>
        uint[] PhotocellGammaTable;

        /// <summary>
        /// 8 bit to 16 bit gamma lookup table
        /// </summary>
        public uint[] i8to16GammaTable
        {
            get { return iGammaTable; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Width">Width of the Frame</param>
        /// <param name="Height">Height of the Frame</param>
        public FrameHelper(int Width, int Height)
        {
            iGammaTable = new uint[256];
            iSignSizeX = Width;
            iSignSizeY = Height;

            // Create our tables
            Create16BitGammaTable(2.3);
            Create8BitGammaTable(2.6);

            MaxPhotocellValue = 255;
            MinPhotocellValue = 0;
        }


        /// <summary>
        /// Constructor with all gamma related values, dimming values, etc
        /// </summary>
        /// <param name="Width">Width of the Frame</param>
        /// <param name="Height">Height of the Frame</param>
        /// <param name="GammaCurve">Gamma Curve to use</param>
        /// <param name="DimmerMax">Dimming Max Value</param>
        /// <param name="DimmerMin">Dimming Min Value</param>
        /// <param name="DimmerReportedMax">Dimming Photocell reported max</param>
        /// <param name="DimmerReportedMin">Dimming Photocell reported min</param>
        public FrameHelper(int Width, int Height, double GammaCurve, int DimmerMax, int DimmerMin, int DimmerReportedMax, int DimmerReportedMin)
        {
            iGammaTable = new uint[256];
            iSignSizeX = Width;
            iSignSizeY = Height;

            // Create our tables
            Create16BitGammaTable(GammaCurve);
            double dGammaCorrection = 2.6;
            PhotocellGammaTable = CreatePhotoCellGammaTable(dGammaCorrection, 256, DimmerMin, DimmerMax, DimmerReportedMin, DimmerReportedMax);

            MaxPhotocellValue = (byte)DimmerMax;
            MinPhotocellValue = (byte)DimmerMin;
        }
        #endregion

        #region Create Tables
        /// <summary>
        /// Create our 16 bit Gamma Table
        /// </summary>
        /// <param name="iGamma">Gamma Correction</param>
        private void Create16BitGammaTable(double iGamma)
        {
            // Builds 256 entries mapping 8-bit input to 0..65535: entry i = (i/255)^gamma * 65535,
            // truncated. With gamma 2.3, entry 128 is about 0.2045 * 65535 = 13402. Entry 0 is 0
            // and entry 255 is 65535.
            uint[] upGamma = GammaTable(iGamma, 256, 65535);
            GammTablePTR = CreateUnmanagedArray(upGamma);

            // The managed copy and the unmanaged copy hold the same values. The lookups below and
            // i8to16GammaTable read this array, not the pointer.
            iGammaTable = upGamma;

            // The reverse table has 65536 entries mapping a 16-bit value back to 0..255 with
            // exponent 1/gamma, so it can be indexed directly by any 16-bit value.
            uint[] upGammaReverse = GammaTableReverse(iGamma, 65536, 255);
            GammaTableReversePTR = CreateUnmanagedArray(upGammaReverse);

            //Creat the data depository buffer
            int iSizeOfByteArray = iSignSizeX * iSignSizeY;//don't need the uint, just X*Y
            // One byte per pixel, Width*Height bytes. The block is not zeroed, so callers must
            // fill it before reading.
            DestByteArrayPtr = Marshal.AllocHGlobal(iSizeOfByteArray);            
        }

        /// <summary>
        /// Create our 8 bit Gamma Table
        /// </summary>
        /// <param name="iGamma">Gamma Correction</param>
        private void Create8BitGammaTable(double iGamma)
        {
            // This table is 8-bit to 0..255 rather than 16-bit. The short constructor uses it as
            // the photocell table.
            PhotocellGammaTable = GammaTable(iGamma, 256, 255);
        }

        /// <summary>
        /// Return the pointer to our data buffer
        /// </summary>
        /// <returns></returns>
        public IntPtr GetUnmanagedDataFrame()
        {
            return DestByteArrayPtr;
        }

        /// <summary>
        /// Create an unmanaged memory stream with the specified array
        /// </summary>
        /// <param name="iArray">input array</param>
        /// <returns></returns>
        private IntPtr CreateUnmanagedArray(uint[] iArray)
        {
            // Values are narrowed to int because Marshal.Copy has no uint overload. The 16-bit
            // values used here are far below int.MaxValue, so none change.
            int[] iIntArray = new int[iArray.Length];
            int i = 0;
            while (i < iIntArray.Length)
            {
                iIntArray[i] = (int)iArray[i];
                i++;
            }

            // Four bytes per entry. The block lives until Close frees it.
            IntPtr iReturn = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * iIntArray.Length);
            Marshal.Copy(iIntArray, 0, iReturn, iIntArray.Length);

            return iReturn;
        }

        /// <summary>
        /// Create a gamma table using the supplied correction factor
        /// </summary>
        /// <param name="GammaCurve">input</param>
        /// <param name="SizeOfIn"></param>
        /// <param name="MaxSize"></param>
        /// <returns></returns>
        private uint[] GammaTable(double GammaCurve, int SizeOfIn, int MaxSize)
        {
            uint[] Return = new uint[SizeOfIn];

            double dMaxSize = (double)MaxSize;
            double dCurrent = 0.0;
            int iCounter = 0;
            while (iCounter < Return.Length)
            {
                // The divisor is Length-1, so the last entry is exactly MaxSize. A SizeOfIn of 1
                // divides 0 by 0 and gives NaN.
                dCurrent = Math.Pow((double)iCounter / (double)(Return.Length - 1), GammaCurve);
                Return[iCounter] = (uint)(dCurrent * dMaxSize);
                iCounter++;
            }

            return Return;
        }

        /// <summary>
        /// Create our Photocell Gamma Table
        /// </summary>
        /// <param name="GammaCurve">Gamma Correction</param>
        /// <param name="SizeOfIn">Size Input</param>
        /// <param name="MinOutput">Minimum output</param>
        /// <param name="MaxOutput">Maximum output</param>
        /// <param name="MinPhotoCell">Photocell minimum</param>
        /// <param name="MaxPhotoCell">Photocell maximum</param>
        /// <returns>Gamma Table</returns>
        private uint[] CreatePhotoCellGammaTable(double GammaCurve, int SizeOfIn, int MinOutput, int MaxOutput, int MinPhotoCell, int MaxPhotoCell)
        {
            uint[] Return = new uint[SizeOfIn];

            // The photocell span is MaxPhotoCell-MinPhotoCell entries wide. The curve over it runs
            // from MinOutput to MaxOutput.
            double dMaxSize = (double)(MaxPhotoCell - MinPhotoCell);
            double dMaxOutput = (double)(MaxOutput - MinOutput);
            double dCurrent = 0.0;
            int iCounter = 0;

            // Readings below the reported minimum clamp to MinOutput.
            while (iCounter < MinPhotoCell)
            {
                Return[iCounter++] = (uint)MinOutput;
            }
            int iCounter2 = 0;
            // Example: with MinPhotoCell 20 and MaxPhotoCell 220, indices 20..219 follow the curve
            // and indices from 220 up clamp to MaxOutput. This stays inside the array only while
            // MaxPhotoCell <= SizeOfIn and MinPhotoCell >= 0.
            while (iCounter2 < dMaxSize)
            {
                // The divisor is dMaxSize-1, so the final curved entry reaches MaxOutput exactly.
                dCurrent = Math.Pow((double)iCounter2 / ((double)dMaxSize - 1), GammaCurve);
                double dOut = (dCurrent * dMaxOutput) + MinOutput;

                Return[iCounter++] = (uint)dOut;
                iCounter2++;
            }

            while (iCounter < Return.Length)
            {
                Return[iCounter++] = (uint)MaxOutput;
            }
            return Return;
        }

        /// <summary>
        /// Create a reverse gamma table using the supplied correction factor
        /// </summary>
        /// <param name="GammaCurve">input</param>
        /// <param name="SizeOfIn"></param>
        /// <param name="MaxSize"></param>
        /// <returns></returns>
        private uint[] GammaTableReverse(double GammaCurve, int SizeOfIn, int MaxSize)
        {
            uint[] Return = new uint[SizeOfIn];
            double dMaxSize = (double)MaxSize;
            double dCurrent = 0.0;
            int iCounter = 0;
            while (iCounter < Return.Length)
            {
                // The exponent is 1/gamma, which makes this roughly the inverse of GammaTable.
                // Entry 65535 maps to 255.
                dCurrent = Math.Pow((double)iCounter / (double)(Return.Length - 1), (double)1 / GammaCurve);
                Return[iCounter] = (uint)(dCurrent * dMaxSize);
                iCounter++;
            }
            return Return;
        }
        #endregion

        #region Get Methods
        /// <summary>
        /// Get the Gamma Table pointer
        /// </summary>
        /// <returns></returns>
        public IntPtr GetGammaPointer()
        {
            return GammTablePTR;
        }

        /// <summary>
        /// Return the reverse gamma pointer
        /// </summary>
        /// <returns></returns>
        public IntPtr GetReverseGammaPointer()
        {
            return GammaTableReversePTR;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Free the memory used by the unsafe code
        /// </summary>
        public void Close()
        {
            // The fields are cleared once freed, so a second Close frees nothing.
            IntPtr tmp = GammTablePTR;
            try
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(GammTablePTR);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(DestByteArrayPtr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(GammaTableReversePTR);
                GammTablePTR = DestByteArrayPtr = GammaTableReversePTR = IntPtr.Zero;
            }
            catch (Exception e)
            {

            }
        }
        #endregion

        public uint i8to16GammaLookup(uint i8Bit)
        {
            uint iReturn = 0;
            // i8Bit must be 0..255; the values come from the 0..65535 table.
            iReturn = iGammaTable[i8Bit];

            return iReturn;
        }

        public uint i16to8GammaLookup(uint i16Bit)
        {
            int iReturn = 0;
            // BinarySearch relies on iGammaTable rising monotonically, which holds for positive
            // gamma. On a miss, ~index gives the first entry greater than the value. That is the
            // next higher 8-bit level, or 256 when the value exceeds every entry.
            iReturn = Array.BinarySearch(iGammaTable, i16Bit);
            if (iReturn < 0)
            {
                iReturn = ~iReturn;
            }
            return (uint)iReturn;
        }

        public uint GetPhotocellValue(byte photovalue)
        {
            // With the short constructor this is a plain 8-bit gamma curve from 0..255. With the
            // full constructor it is the clamped dimming curve.
            return PhotocellGammaTable[photovalue];
        }
    }
}
