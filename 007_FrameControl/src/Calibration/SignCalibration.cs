/*
 * Keeps one FaceCalibration per face of the sign, created in face order from the settings. Face
 * numbers index that list: a number not below the count is ignored by AdjustDisplayBoard and gives
 * null from GetFaceCalibrationTable. SaveTables writes every face's table back to back into one
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FrameControl.Calibration
{
    public class SignCalibration
    {
        private List<FaceCalibration> lFaceCalibrationTables;
        private SignSettingsData SignSettings;

        public SignCalibration(SignSettingsData ssd)
        {
            this.lFaceCalibrationTables = new List<FaceCalibration>();
            this.SignSettings = ssd;
            int iCount = this.SignSettings.FaceCount;
            for (int i = 0; i < iCount; i++)
            {
                Face tempFace = this.SignSettings.GetFace(i);
                this.AddFace(tempFace);
            }
        }

        public void AddFace(Face face)
        {
            var s = new FaceCalibration(face);
            lFaceCalibrationTables.Add(s);
        }

        public void AdjustDisplayBoard(int FaceNumber, int BoardX, int BoardY, int Adjustment, CalibrationColorChannels channel)
        {
            if (lFaceCalibrationTables.Count > FaceNumber)
            {
                this.lFaceCalibrationTables[FaceNumber].AdjustBoard(BoardX, BoardY, Adjustment, channel);
            }
        }

        public void SaveTables()
        {
            // A relative path, so the file is created in the current working directory, and an
            // existing file is overwritten.
            String Path = "cal_table.sc";
            Stream stream = null;
            // If the file cannot be created, the error is swallowed and nothing is saved.
            try
            {
                stream = File.Create(Path);
            }
            catch (Exception)
            {
            }
            // Faces are written in list order with no header or separator, so a reader must know
            // each face's size to split the file.
            foreach (FaceCalibration f in this.lFaceCalibrationTables)
            {
                if (stream != null)
                {
                    f.SaveFace(stream);
                }
            }

            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch
                {
                }
            }
        }


        public CalibrationTable GetFaceCalibrationTable(int FaceNumber)
        {
            CalibrationTable Retval = null;
            if (this.lFaceCalibrationTables.Count > FaceNumber)
            {
                Retval = this.lFaceCalibrationTables[FaceNumber].FaceTable;
            }

            return Retval;
        }
    }
}
