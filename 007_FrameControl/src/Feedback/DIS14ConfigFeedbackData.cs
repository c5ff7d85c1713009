/*
 * Allocates one zeroed config buffer for each of eight connectors. Each buffer holds 2 bytes per
 * controller, for 4 controllers per chip, the board's chips per board and the boards on that
 * connector. Example: 2 chips per board gives 16 bytes a board, and a 64×32 connector of 32×16
 * boards holds 4 boards, so its buffer is 64 bytes.
 */
using System.Collections.Generic;

namespace FrameControl.Feedback
{
    public class DIS14ConfigFeedbackData
    {
        List<byte[]> lOutputs;
        DisplayBoardDef dbdef;
        public DIS14ConfigFeedbackData(DIS14Controller controller, DisplayBoardDef board)
        {
            lOutputs = new List<byte[]>();
            dbdef = board;
            for (int i = 0; i < 8; i++)
            {
                DISConnector conn = controller.Hardware.GetConnector(i);

                int ChipsPerBoard = board.ChipsPerBoard;
                int ControllersPerChip = 4;
                int ControllersPerBoard = ChipsPerBoard * ControllersPerChip;
                int ConfigBytesPerController = 2;
                int ConfigBytesPerBoard = ControllersPerBoard * ConfigBytesPerController;

                int BoardsWide = conn.PixelWidth / board.Width;
                int BoardsHigh = conn.PixelHeight / board.Height;

                int size = ConfigBytesPerBoard * BoardsWide * BoardsHigh;

                byte[] data = new byte[size];

                lOutputs.Add(data);
            }
        } 
    }
}
