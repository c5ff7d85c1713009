/*
 * Sequential-layout timer capabilities, minimum and maximum period, for native interop, plus
 * one-shot or periodic mode.
 */
#region Using directives
using System.Runtime.InteropServices;
#endregion


namespace FrameControl.Timing
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TimerCaps
    {
        public int periodMin;
        public int periodMax;
    }

    public enum TimerMode
    {
        OneShot,
        Periodic
    }
}
