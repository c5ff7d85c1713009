/*
 * Declares an empty settings type for the Thunderbolt manager.
 */
using FrameControl.Networking.Thunderbolt.Settings;

namespace FrameControl.Networking.Thunderbolt
{
    public class ThunderboltManagerSettings
    {
    }
}
