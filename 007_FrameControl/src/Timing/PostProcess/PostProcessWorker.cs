/*
 * Callback signature reporting a processed buffer with its work orders.
 */
#region Using directives
#endregion


namespace FrameControl.Timing.PostProcess
{
    public delegate void PostProcessDone(ThunderboltBuffer BufferToProcess, PostProcessWorkOrders WorkOrders);
}
