/*
 * Splits a face's stored calibration table into one table per display board, row by row, then
 * builds a controller table for each controller from that same board list. The face, its
 * controllers and AdjustBoard all work on the shared board objects, and FaceTable and each
 * controller's data are rebuilt from the board tables on every access. An adjustment therefore
 * shows up the next time either is read. When the settings hold no table, every board starts with
 * a zeroed table.
 */
using System.Collections.Generic;
using System.IO;

namespace FrameControl.Calibration
{
    public class FaceCalibration
    {
        private CalibrationTable _FaceTable;

        public List<DisplayBoardCalibration> lBoardCalibrationTables;
        public List<ControllerCalibrationTable> lControllerCalibrationTables;
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public DisplayBoardDef dbdef { get; private set; }
        /// <summary>
        /// Integer division, so a partial board at the right or bottom edge is not counted and gets
        /// no board table.
        /// </summary>
        public int BoardsWide { get { return this.PixelWidth / this.dbdef.Width; } }
        public int BoardsHigh { get { return this.PixelHeight / this.dbdef.Height; } }
        public CalibrationTable FaceTable {
            get
            {
                CreateCalibrationTable();
                return this._FaceTable;
            } 
        }
        public byte[] CalibrationData
        {
            get
            {
                return this.FaceTable.RawCalibrationData;
            }
        }

        public FaceCalibration(Face face)
        {
            this.lBoardCalibrationTables = new List<DisplayBoardCalibration>();
            this.lControllerCalibrationTables = new List<ControllerCalibrationTable>();
            SignSettingsData ssd = face.SignSettings;

            this.dbdef = ssd.DisplayBoard;
            this.PixelWidth = ssd.PixelWidth;
            this.PixelHeight = ssd.PixelHeight;

            this._FaceTable = new CalibrationTable(ssd.PixelWidth, ssd.PixelHeight);

            int X, Y;
            X = Y = 0;
            CalibrationTable FaceTables = face.SignSettings.aod.bCalibrationTable;
            // X is reset after each row, so boards are added row by row, left to right.
            while (Y < this.BoardsHigh)
            {
                while (X < this.BoardsWide)
                {
                    DisplayBoardCalibration cal = null;
                    if (FaceTables != null)
                    {
                        // Cuts the board's area out of the face table at its pixel origin; for
                        // example, board (2, 1) on 32×16 boards starts at pixel (64, 16).
                        CalibrationTable calTable = FaceTables.GetRectangle(X * this.dbdef.Width, Y * this.dbdef.Height, this.dbdef.Width, this.dbdef.Height);
                        cal = new DisplayBoardCalibration(this.dbdef, X, Y, calTable);
                    }
                    else
                    {
                        cal = new DisplayBoardCalibration(this.dbdef, X, Y);
                    }

                    this.lBoardCalibrationTables.Add(cal);
                    X++;
                }
                X = 0;
                Y++;
            }

            int iCount = face.ControllerCount;
            for (int i = 0; i < iCount; i++)
            {
                Controller tempControl = face.GetController(i);
                this.AddController(tempControl);
            }
        }

        private void AddController(Controller DISCard)
        {
            var cal = new ControllerCalibrationTable(DISCard, this.lBoardCalibrationTables, this.dbdef);
            this.lControllerCalibrationTables.Add(cal);
        }

        /// <summary>
        /// Adjusts only the first board at that position and does nothing when none matches.
        /// </summary>
        public void AdjustBoard(int BoardX, int BoardY, int Adjustment, CalibrationColorChannels channel)
        {
            foreach (DisplayBoardCalibration d in this.lBoardCalibrationTables)
            {
                if ((d.BoardX == BoardX) && (d.BoardY == BoardY))
                {
                    d.BoardTable.AdjustTotalTable(Adjustment, channel);
                    break;
                }
            }
        }

        /// <summary>
        /// Reading CalibrationData rebuilds the face table first; write errors reach the caller.
        /// </summary>
        public void SaveFace(Stream s)
        {
            byte[] data = this.CalibrationData;
            s.Write(data, 0, data.Length);
        }

        private void CreateCalibrationTable()
        {
            foreach (DisplayBoardCalibration d in this.lBoardCalibrationTables)
            {
                this._FaceTable.DrawRectangle(d.PixelX, d.PixelY, d.BoardTable);
            }
        }
    }
}
