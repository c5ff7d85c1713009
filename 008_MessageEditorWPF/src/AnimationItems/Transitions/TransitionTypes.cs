/*
 * Lists the transition styles a design item can use. Each carries a Description attribute with a
 * readable name, such as "Fade In", that code can read through reflection for display.
 */
using System.ComponentModel;

namespace MessageEditor_WPF.AnimationItems.Transitions
{
    public enum TransitionTypes
    {
        [Description("Bars")]
        Bars,
        [Description("Building Blocks")]
        BuildingBlocks,
        [Description("Circles")]
        Circles,
        [Description("Fade In")]
        FadeIn,
        /// <summary>
        /// None sits in alphabetical order, so its value is 4 (Bars 0, BuildingBlocks 1, Circles 2,
        /// FadeIn 3), and default(TransitionTypes) is Bars.
        /// </summary>
        [Description("None")]
        None,
        [Description("Radar Sweep")]
        RadarSweep,
        [Description("Rain")]
        Rain,
        [Description("Shatter")]
        Shatter,
        [Description("Slide In")]
        SlideIn,
        [Description("Spin")]
        Spin,
        [Description("Window Blinds")]
        WindowBlinds,
        [Description("Zoom In")]
        ZoomIn,
    }
}
