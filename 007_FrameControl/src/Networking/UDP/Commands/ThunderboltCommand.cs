/*
 * Command codes stored in one byte; UNKOWN is zero, TEST1 to TEST3 follow.
 */
#region Using directives
#endregion


namespace FrameControl.Networking.UDP.Commands
{
    public enum ThunderboltCommand : byte
    {
        UNKOWN = 0x00,
        TEST1 = 0x01, 
        TEST2 = 0x02, 
        TEST3 = 0x03, 
    }
}
