using System.Drawing;
using Communications.CommandSet;
using Communications.TCPCommunications;
using FrameControl.Networking.PelderoconsoleDevelopment.Overlay;
namespace FrameControl.Networking.PelderoconsoleDevelopment.Overlay
{
    /// <summary>
    /// This has the ability to generate an overlay for frame control
    /// </summary>
    public class OverlayGenerater
    {
        static VPBitmap vpDisplayBoard;
        static VPBitmap vpCabinet;
        public OverlayGenerater()
        {

        }
        static OverlayGenerater()
        {
            // 16 by 8 pixels at four bytes each, all 0xFF.
            byte[] ByteArray_DisplayBoard = new byte[16 * 8 * 4];
            int i = 0;
            while (i < ByteArray_DisplayBoard.Length)
            {
                ByteArray_DisplayBoard[i++] = 0xFF;
            }
            // These bitmaps are static and shared by every highlight call, so they must not be
            // changed once built.
            vpDisplayBoard = new VPBitmap(ByteArray_DisplayBoard, 16, 8);

            // 64 by 48 pixels at four bytes each, every byte 0x80.
            byte[] ByteArray_Cabinet = new byte[64 * 48 * 4];
            i = 0;
            while (i < ByteArray_Cabinet.Length)
            {
                ByteArray_Cabinet[i++] = 0x80;
            }
            vpCabinet = new VPBitmap(ByteArray_Cabinet, 64, 48);
        }
        /// <summary>
        /// Draws the display board highlight onto the frame
        /// </summary>
        /// <param name="Pos">'vpFrame' location of top left corner of display board</param>
        /// <param name="vpFrame">'vpFrame' is the parent image used for overlaying</param>
        public static void HighlightDisplayBoard(Point Pos, VPBitmap vpFrame)
        {
            vpFrame.DrawRectangle(Pos.X, Pos.Y, vpDisplayBoard);
        }
        /// <summary>
        /// Draws the cabinet highlight onto the frame
        /// </summary>
        /// <param name="Pos">'vpFrame' location of top left corner of cabinet</param>
        /// <param name="vpFrame">'vpFrame' is the parent image used for overlaying</param>
        public static void HighlightCabinet(Point Pos, VPBitmap vpFrame)
        {
            vpFrame.DrawRectangle(Pos.X, Pos.Y, vpCabinet);
        }
    }
}
