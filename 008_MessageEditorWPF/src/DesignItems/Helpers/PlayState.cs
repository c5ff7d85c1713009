/*
 * Playback states with fixed numeric values, from Uninitialized at 0 to Paused_Temp at 4.
 */
namespace MessageEditor_WPF.DesignItems.Helpers
{
    public enum PlayState
    {
        Uninitialized = 0,
        Stopped = 1,
        Playing = 2,
        Paused = 3,
        Paused_Temp = 4
    }
}
