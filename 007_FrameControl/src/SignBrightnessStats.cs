using FrameControl.Networking.PelderoconsoleDevelopment;
namespace FrameControl
{
    /// <summary>
    /// This class creates a structure that holds all brightness and color settings and data associated for the sign. 
    /// Makes calls from individual objects that we want to have quick access too
    /// </summary>
    public class SignBrightnessStats
    {
        int[] FaceOutputBrightness;
        int[] FaceRawDimmerValue;

        int[] FaceMaxOutputBrightness;
        int[] FaceMinOutputBrightness;

        int[] FaceMaxReportedDimmerValue;
        int[] FaceMinReportedDimmerValue;

        int FaceCount;

        public SignBrightnessStats(SignSettingsData ssd)
        {

            FaceCount = ssd.FaceCount;
            // Falls back to the second face count when the first one is zero or negative.
            if (!(FaceCount > 0)) FaceCount = ssd.ThunderBoltFaceCount;

            FaceOutputBrightness = new int[FaceCount];
            FaceRawDimmerValue = new int[FaceCount];

            FaceMaxOutputBrightness = new int[FaceCount];
            FaceMinOutputBrightness = new int[FaceCount];

            FaceMaxReportedDimmerValue = new int[FaceCount];
            FaceMinReportedDimmerValue = new int[FaceCount];

            for (int i = 0; i < FaceCount; i++)
            {
                FaceMaxReportedDimmerValue[i] = ssd.aod.DimmerReportedMax;
                FaceMinReportedDimmerValue[i] = ssd.aod.DimmerReportedMin;
                FaceMaxOutputBrightness[i] = ssd.aod.iDimmerMax;
                FaceMinOutputBrightness[i] = ssd.aod.iDimmerMinimum;

                // Each face starts at the minimum dimmer level until live values are set.
                FaceRawDimmerValue[i] = ssd.aod.iDimmerMinimum;
                FaceOutputBrightness[i] = ssd.aod.iDimmerMinimum; ;

            }
        }

        /// <summary>
        /// This sets the brightness param values, its specific to a faceindex. Any Realtime changes will use this method to update values. 
        /// </summary>
        /// <param name="FaceIndex"></param>
        /// <param name="DimmerValue"></param>
        /// <param name="SignOutput"></param>
        public void SetLiveBrightnessValues(int FaceIndex, int DimmerValue, int SignOutput)
        {
            // A FaceIndex at or above FaceCount is ignored, but a negative index throws.
            if (FaceIndex < FaceCount)
            {
                FaceOutputBrightness[FaceIndex] = SignOutput;
                FaceRawDimmerValue[FaceIndex] = DimmerValue;
            }

        }
        /// <summary>
        /// Gets the output brightness values of all faces.
        /// </summary>
        /// <returns></returns>
        public int[] GetAllFaceBrightness()
        {
                // Gives out the internal array, so any change by the caller changes the stored
                // values.
                return FaceOutputBrightness;

        }
        /// <summary>
        /// Returns a dimmer value based on a face inded that will go in the dimmer Value in the database. 
        /// </summary>
        /// <param name="FaceIndex"></param>
        /// <returns></returns>
        public int GetFaceDimmerValue(int FaceIndex)
        {
            int returnValue=0;
            // Returns 0 for an index at or above FaceCount.
            if (FaceIndex < FaceCount)
            {
                returnValue= FaceRawDimmerValue[FaceIndex];
            }
            return returnValue;
        }
    }
}
