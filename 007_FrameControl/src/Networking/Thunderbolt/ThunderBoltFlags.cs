/*
 * Bit flags in an int; options combine, e.g. Cal_Bypass|NoFrameCache is 0x0009.
 */
#region Using directives
using System;
#endregion

namespace FrameControl.Networking.Thunderbolt
{
    [Flags]
    public enum ThunderBoltFlags : int
    {
        Cal_Bypass = 0x0001,
        PixelDepth12Bit = 0x0002,
        CurrentGain6Bit = 0x0004,
        NoFrameCache = 0x0008,
    }
}
