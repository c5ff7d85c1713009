/*
 * One bit per face, 0 through 7; faces combine with bitwise OR, e.g. Face0|Face2 is 0x05.
 */
#region Using directives
using System;
#endregion


namespace FrameControl.Networking
{
    [Flags]
    public enum FaceNumber
    {
        None = 0,
        Face0 = 0x01,
        Face1 = 0x02,
        Face2 = 0x04,
        Face3 = 0x08,
        Face4 = 0x10,
        Face5 = 0x20,
        Face6 = 0x40,
        Face7 = 0x80,
    }
}
