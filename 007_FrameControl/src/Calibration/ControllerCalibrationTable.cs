/*
 * Builds one controller's calibration table from the board tables that lie inside that
 * controller's area. The constructor turns the controller's pixel offset into board coordinates
 * and keeps the boards from the shared list that lie within BoardsWide × BoardsHigh of it. It then
 * registers itself as the controller's Calibration. Every read of CalibrationData pastes those
 * boards' tables again, so an adjustment to a board table shows up on the next read.
 */
using System;
using System.Collections.Generic;

namespace FrameControl.Calibration
{
    public class ControllerCalibrationTable
    {
        private List<DisplayBoardCalibration> lDisplayBoardCalibrationTables;
        DisplayBoardDef dbDef;
        Controller controller;

        CalibrationTable _ControllerTable;

        /// <summary>
        /// Rebuilds on each access; each board overwrites only its own area, and nothing is cleared
        /// first.
        /// </summary>
        private CalibrationTable ControllerTable
        {
            get
            {
                CreateCalibrationTable();
                return _ControllerTable;
            }
        }
        public byte[] CalibrationData
        {
            get
            {
                return this.ControllerTable.RawCalibrationData;
            }
        }

        public String IPAddress
        {
            get
            {
                return this.controller.LoadedIPAddress;
            }
        }

        public ControllerCalibrationTable(Controller DISCard, List<DisplayBoardCalibration> ParentList, DisplayBoardDef board)
        {
            lDisplayBoardCalibrationTables = new List<DisplayBoardCalibration>();

            dbDef = board;

            int CardXPixPos = DISCard.XOffset;
            int CardYPixPos = DISCard.YOffset;

            // Integer division: an XOffset of 64 with boards 32 wide gives board column 2, and the
            // bounds are exclusive, so a card 3 boards wide covers columns 2 to 4.
            int CardXPos = CardXPixPos / dbDef.Width;
            int CardYPos = CardYPixPos / dbDef.Height;

            int RightBound = DISCard.BoardsWide + CardXPos;
            int BottomBound = DISCard.BoardsHigh + CardYPos;

            this.controller = DISCard;

            this._ControllerTable = new CalibrationTable(this.controller.PixelWidth, this.controller.PixelHeight);

            foreach (DisplayBoardCalibration d in ParentList)
            {
                if ((d.BoardX >= CardXPos) && (d.BoardX < RightBound))
                {
                    if ((d.BoardY >= CardYPos) && (d.BoardY < BottomBound))
                    {
                        lDisplayBoardCalibrationTables.Add(d);
                    }
                }
            }

            DISCard.Calibration = this;
        }

        private void CreateCalibrationTable()
        {
            foreach (DisplayBoardCalibration d in this.lDisplayBoardCalibrationTables)
            {
                // Board positions are converted to coordinates local to the controller.
                this._ControllerTable.DrawRectangle(d.PixelX - this.controller.XOffset, d.PixelY - this.controller.YOffset, d.BoardTable);
            }
        }
    }
}
