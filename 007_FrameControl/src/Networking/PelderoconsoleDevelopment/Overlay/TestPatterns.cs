#region Using directives
#endregion

namespace FrameControl.Networking.PelderoconsoleDevelopment.Overlay
{
    /// <summary>
    /// NONE and BLACK share 0, so converting 0 to text yields only one name.
    /// </summary>
    public enum TestPatterns : uint  //This maps to the hardware display! Don't change it.
    {
        NONE = 0x00000000,
        BLACK = 0x00000000,
        WHITE_FULL = 0xFFFFFFFF,
        RED_FULL = 0xFF0000FF,
        GREEN_FULL = 0x0000FF00,
        BLUE_FULL = 0x000FF0000,
    }
}
