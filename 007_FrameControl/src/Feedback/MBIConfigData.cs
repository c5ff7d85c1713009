/*
 * Wraps a raw config byte array together with its pixel size, board definition and channel
 * settings, and rejects data of the wrong size. The expected length is 8 bytes per chip, times
 * chips per board, times the number of whole boards that fit. A 64×32 area of 32×16 boards with 2
 * chips each therefore needs 64 bytes. ConfigValues holds one integer for each of four channels.
 */
using System;
namespace FrameControl.Feedback
{
    public class MBIConfigData
    {
        private byte[] RawConfigData;

        public int Width { get; private set; }
        public int Height { get; private set; }

        public DisplayBoardDef DisplayDef { get; private set; }
        public ConfigValues MBIConfigSettings { get; private set; }

        public MBIConfigData(byte[] data, int PixelWidth, int PixelHeight, DisplayBoardDef board, ConfigValues values)
        {
            RawConfigData = data;
            Width = PixelWidth;
            Height = PixelHeight;
            DisplayDef = board;
            MBIConfigSettings = values;

            int ChipsPerBoard = board.ChipsPerBoard;
            int ControllersPerChip = 4;
            int ControllersPerBoard = ChipsPerBoard * ControllersPerChip;
            int ConfigBytesPerController = 2;
            int ConfigBytesPerBoard = ControllersPerBoard * ConfigBytesPerController;

            int BoardsWide = PixelWidth / board.Width;
            int BoardsHigh = PixelHeight / board.Height;

            int size = ConfigBytesPerBoard * BoardsWide * BoardsHigh;

            // Throws on any mismatch, so a constructed object always holds data of the expected
            // length.
            if (data.Length != size)
                throw (new System.Exception("Config Data length does not match pixel width and height. Data length: " + data.Length.ToString() + " Pixel width: " + PixelWidth.ToString() + " Pixel height: " + PixelHeight.ToString()));
        }

        public void InsertControllerConfigData(MBIConfigData data, int XPos, int YPos)
        {

        }
    }

    public struct ConfigValues
    {
        private int Red1;
        private int Red2;
        private int Green;
        private int Blue;

        /// <summary>
        /// The array order is Red1, Green, Blue, Red2, unlike the other constructor's parameter
        /// order; a null array, or any length other than 4, gives all zeros.
        /// </summary>
        public ConfigValues(int[] values)
        {
            if (values != null)
            {
                if (values.Length == 4)
                {
                    Red1 = values[0];
                    Green = values[1];
                    Blue = values[2];
                    Red2 = values[3];
                    return;
                }
            }
            Red1 = 0;
            Red2 = 0;
            Green = 0;
            Blue = 0;
        }

        public ConfigValues(int red1, int red2, int green, int blue)
        {
            Red1 = red1;
            Red2 = red2;
            Green = green;
            Blue = blue;
        }
    }
}
