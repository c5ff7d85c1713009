/*
 * Places one display board by board column and row and holds its calibration table. PixelX and
 * PixelY scale the position by the board size, so BoardX 3 on 16-pixel-wide boards gives PixelX
 * 48.
 */
namespace FrameControl.Calibration
{
    public class DisplayBoardCalibration
    {
        public DisplayBoardDef dbDef { get; private set; }
        public CalibrationTable BoardTable { get; set; }
        
        public int BoardX { get; private set; }
        public int BoardY { get; private set; }
        public int PixelX { get { return (this.BoardX * this.dbDef.Width); } }
        public int PixelY { get { return (this.BoardY * this.dbDef.Height); } }

        public DisplayBoardCalibration(DisplayBoardDef board, int BoardXPos, int BoardYPos)
        {
            this.dbDef = board;
            this.BoardTable = new CalibrationTable(this.dbDef.Width, this.dbDef.Height);

            this.BoardX = BoardXPos;
            this.BoardY = BoardYPos;
        }
        /// <summary>
        /// Stores the given table reference, so the caller and this object share one table.
        /// </summary>
        public DisplayBoardCalibration(DisplayBoardDef board, int BoardXPos, int BoardYPos, CalibrationTable boardTable)
        {
            this.dbDef = board;
            this.BoardTable = boardTable;

            this.BoardX = BoardXPos;
            this.BoardY = BoardYPos;
        }

    }
}
