/*
 * Declares an internal clock-timing struct and enums for controller type and controller role,
 * where role zero is UNKOWN.
 */
using FrameControl.Networking;

using FileInterface;
using FrameControl.Feedback;

using FrameControl.Calibration;

namespace FrameControl
{
    internal struct ClockDef
    {
        public int TPH;
        public int TPL;
        public int TSU;
        public int GClock;
    }

    public enum ControllerType : int
    {
        DIS12 = 0,
        DIS14
    }

    public enum ControllerRole : int
    {
        UNKOWN  = 0,
        DRIVER,
        FEEDBACK
    }
}
