#region Using directives

using DataEnum;
using FileInterface;
#endregion

namespace FrameControl.Calibration
{
    /// <summary>
    /// These are color channels, raw not mapped
    /// </summary>
    public enum CalibrationColorChannels
    {
        /// <summary>
        /// Values are raw channel indices, so BLUE is 1 and GREEN is 2 despite declaration order.
        /// </summary>
        RED1=0,//Governs frame at 0° rotation in  position 5,3
        GREEN=2,
        BLUE=1,
        RED2=3, //Governs frame at 0° rotation in position 4,8
    }
}
