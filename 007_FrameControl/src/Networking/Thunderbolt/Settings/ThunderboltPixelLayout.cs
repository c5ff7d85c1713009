/*
 * Pixel layout choices, RGB or RGBR, with NONE as zero.
 */
#region Using directives
#endregion


namespace FrameControl.Networking.Thunderbolt.Settings
{
    public enum ThunderboltPixelLayout
    {
        NONE,
        RGB,
        RGBR,
    }
}
