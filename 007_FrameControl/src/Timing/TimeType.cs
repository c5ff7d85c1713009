/*
 * Time units, each a distinct bit value from 0x0001 to 0x0020.
 */
#region Using directives
#endregion


namespace FrameControl.Timing
{
    public enum TimeType
    {
        Milliseconds = 0x0001,
        Samples = 0x0002,
        Bytes = 0x0004,
        Smpte = 0x0008,
        Midi = 0x0010,
        Ticks = 0x0020
    }
}
