/*
 * Error kinds; members get implicit values from 0, so Unkown is the default.
 */
#region Using directives
#endregion


namespace FrameControl.Networking.Thunderbolt.Errors
{
    public enum ThunderboltError
    {
        Unkown,
        RegistersNotLoaded,
        GammaTableNotLoaded,
        CalibrationTableNotLoaded,
        CommunicationsError,
    }
}
