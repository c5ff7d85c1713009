/*
 * One bit per face, Face1 through Face8, so numbering starts at 1 unlike FaceNumber; ALLFACES sets
 * all eight bits, 0xFF.
 */
#region Using directives
using System;
#endregion


namespace FrameControl.Networking.Thunderbolt.Settings
{
    [Flags]
    public enum ThunderboltFaces
    {
        None = 0x00,
        Face1 = 0x01,
        Face2 = 0x02,
        Face3 = 0x04,
        Face4 = 0x08,
        Face5 = 0x10,
        Face6 = 0x20,
        Face7 = 0x40,
        Face8 = 0x80,
        ALLFACES = 0xFF,
    }
}
