using System.Xml.Schema;
using System.Xml.Serialization;
using DataEnum;
using FrameControl;


namespace FrameControl
{
    /// <summary>
    /// Display Board contains the pixel data for each of the controllers
    /// </summary>
    public class DisplayBoard
    {
        /// <summary>
        /// Width of the output display
        /// </summary>
        private int iWidth;

        /// <summary>
        /// Height of the output display
        /// </summary>
        private int iHeight;

        /// <summary>
        /// The red chips driving the display
        /// </summary>
        private byte[][] bRed1;

        /// <summary>
        /// The second red chip driving the display not used on MCM454 sized systems
        /// </summary>
        private byte[][] bRed2;


        /// <summary>
        /// The green chips driving the display
        /// </summary>
        private byte[][] bGreen;


        /// <summary>
        /// The blue chips driving the display
        /// </summary>
        private byte[][] bBlue;

        /// <summary>
        /// DisplayBoard Constructor
        /// </summary>
        /// <param name="iNewWidth">Width of the Output Display (in pixels)</param>
        /// <param name="iNewHeight">Height of the Output Display (in pixels)</param>
        public DisplayBoard(int iNewWidth, int iNewHeight)
        {
            // The arrays are indexed [column][row], with one inner array per pixel column.
            int i = 0;
            iWidth = iNewWidth;
            iHeight = iNewHeight;
            bRed1 = new byte[iNewWidth][];
            bRed2 = new byte[iNewWidth][];
            bGreen = new byte[iNewWidth][];
            bBlue = new byte[iNewWidth][];

            while (i < iNewWidth)
            {
                bRed1[i] = new byte[iNewHeight];
                bRed2[i] = new byte[iNewHeight];
                bGreen[i] = new byte[iNewHeight];
                bBlue[i] = new byte[iNewHeight];
                i++;
            }
        }

        /// <summary>
        /// Only the first iWidth bytes are filled, from red channel 1. The rest of the 4 * iWidth
        /// buffer stays zero. iRow must be less than the height, or an IndexOutOfRangeException is
        /// thrown.
        /// </summary>
        public byte[] GetRow(int iRow)
        {
            byte[] rValue = new byte[iWidth * 4];

            for (int i = 0; i < iWidth; i++)
                rValue[i] = bRed1[i][iRow];

            return rValue;
        }

    }
}
