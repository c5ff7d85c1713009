/*
 * Pairs a begin time with an Int32 hold time as plain public fields, both zero by default.
 */
using System;

namespace MessageEditor_WPF.Rendering
{
    public struct FrameHoldTimeHelper
    {
        public TimeSpan BeginTime;
        public Int32 HoldTime;
    }
}
