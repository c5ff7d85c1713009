/*
 * Daughter card choices, with NONE as the implicit zero default.
 */
#region Using directives
#endregion


namespace FrameControl.Networking.Thunderbolt.Settings
{
    public enum ThunderboltDaughterCards
    {
        NONE,
        DCFT553S,
        DCFT5M,
    }

}
