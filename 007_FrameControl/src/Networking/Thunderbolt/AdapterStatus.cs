/*
 * Tracks whether the registers, gamma table and calibration table have loaded; all three start
 * false.
 */
namespace FrameControl.Networking.Thunderbolt
{
    public class AdapterStatus
    {
        public bool RegistersLoaded = false;
        public bool GammaTableLoaded = false;
        public bool CalibrationTableLoaded = false;
    }
}
