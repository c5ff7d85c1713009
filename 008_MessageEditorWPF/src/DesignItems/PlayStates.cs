/*
 * Playback states in this namespace; Null is 0 and so the default, and Scrubbing comes last.
 */
namespace MessageEditor_WPF.DesignItems
{
    public enum PlayStates
    {
        Null,
        Stopped,
        Paused,
        Playing,
        Scrubbing
    }
}
