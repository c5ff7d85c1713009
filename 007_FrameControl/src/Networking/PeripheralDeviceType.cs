/*
 * Peripheral device kinds: Base is 0, the others implicitly 1 through 4.
 */
#region Using directives
using Communications;
using Communications.TCPCommunications;
#endregion

namespace FrameControl.Networking
{
    public enum PeripheralDeviceType
    {
        Base = 0,
        LM100,
        CPS100,
        COLORCAL,
        PELDEROCONSOLE,
    }
}
