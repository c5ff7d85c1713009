/*
 * Flags with the Win32 SetWindowPos SWP values, combinable by OR.
 */
#region Using directives
using System;
#endregion


namespace FrameControl.Timing
{
    [Flags()]
    public enum SetWindowPositionFlags : int
    {
        DrawFrame = 0x0020,
        /// <summary>
        /// Aliases DrawFrame's 0x0020; NoReposition and NoCopyBits likewise alias NoOwnerZOrder and
        /// NoActive.
        /// </summary>
        FrameChanged = 0x0020,
        HideWindow = 0x0080,
        NoActive = 0x0010,
        NoMove = 0x0002,
        NoOwnerZOrder = 0x0200,
        NoRedraw = 0x0008,
        NoReposition = 0x0200,
        NoSendChanging = 0x0400,
        NoSize = 0x0001,
        NoZOrder = 0x0004,
        ShowWindow = 0x0040,
        NoCopyBits = 0x0010,
        DeferErase = 0x2000,
        AsyncWindowPosition = 0x4000,
    }
}
