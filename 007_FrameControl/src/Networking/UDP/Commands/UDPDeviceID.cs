/*
 * Device identifiers stored in one byte, with UNKOWN as zero.
 */
#region Using directives
#endregion

namespace FrameControl.Networking.UDP.Commands
{
    public enum UDPDeviceID:byte
    {
        UNKOWN = 0x00,
        DIS14 =  0x01,
        THUNDERBOLT = 0x02
    }
}
