using System.Collections.Generic;

namespace FrameControl
{
    /// <summary>
    /// This class holds all the calibration tables for a particular sign. 
    /// </summary>
    public class SignCalibrationTables
    {
        List<FaceCalibrationTable> AllCalibrationTables;

        int Width;
        int Height;

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="SignWidth"></param>
        /// <param name="SignHeight"></param>
        public SignCalibrationTables(int SignWidth, int SignHeight)
        {
            AllCalibrationTables = new List<FaceCalibrationTable>();

            Width = SignWidth;
            Height = SignHeight;
        }
        /// <summary>
        /// This creates and adds a calibration table according to calculations. 
        /// </summary>
        public void CreateAndAddCalibrationTableForFace()
        {
            // Each call adds another table; nothing limits the count or checks for duplicates.
            FaceCalibrationTable ftb = new FaceCalibrationTable(Width, Height);
            AllCalibrationTables.Add(ftb);
            
        }
        public void Save()
        {

        }
        public void Load()
        {

        }
    }
}
