/*
 * Driver chip choices; NONE is zero, the default value.
 */
#region Using directives
#endregion


namespace FrameControl.Networking.Thunderbolt.Settings
{
    public enum ThunderboltDrivers
    {
        NONE,
        MBI_5041,
        TI59482,
    }
}
