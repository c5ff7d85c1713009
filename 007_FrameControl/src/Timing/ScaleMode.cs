/*
 * Scaling choices, with NONE as zero; members take implicit values 0 to 3.
 */
#region Using directives
#endregion


namespace FrameControl.Timing
{
    public enum ScaleMode
    {
        NONE,
        FIT,
        Fill,
        STRETCH,
    }

}
