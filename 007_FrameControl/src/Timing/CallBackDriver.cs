/*
 * Factory signature that builds a FrameDriver from base driver settings.
 */
#region Using Directives
#endregion


namespace FrameControl.Timing
{
    public delegate FrameDriver CreateDriverHandle(BaseDriverSettings Settings);
}
