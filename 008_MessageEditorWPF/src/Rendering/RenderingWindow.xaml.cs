/*
 * Holds the state for rendering one frame of a message. The current frame is drawn in Layout, and
 * a staged next frame in Layout2 for transition blending. The live-data controls of each frame are
 * kept apart from the drawn controls, alongside the hold times to capture and the two transition
 * boundaries. RenderAMFX fills these properties when it builds the window and reads them back
 * while capturing.
 */
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.Effects;
using MessageEditor_WPF.FrameManager;
using MessageEditor_WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MessageEditor_WPF.Rendering
{
    /// <summary>
    /// Interaction logic for RenderingWindow.xaml
    /// </summary>
    public partial class RenderingWindow : Window
    {
        public PvFrameControl CurrentFrame { get; set; }
        public PvFrameControl TransitionFrame { get; set; }
        public List<PvLiveDataControl> liveDataControls { get; protected set; }
        public List<PvLiveDataControl> liveDataControlsTransition { get; protected set; }
        /// <summary>
        /// Filled once per frame from the generated timeline; each entry gives a capture's begin
        /// time and hold time.
        /// </summary>
        public List<FrameHoldTimeHelper> HoldTimes { get; protected set; }

        /// <summary>
        /// End of the incoming transition, and the start of the outgoing one relative to the
        /// current frame's timeline.
        /// </summary>
        public TimeSpan PreviousTransitionEndTime { get; set; }
        public TimeSpan NextTransitionStartTime { get; set; }

        private bool _ismonochrome;
        /// <summary>
        /// Setting true applies one monochrome shader with a white filter color to both panels, and
        /// false removes the effect from both. The setter touches the panels, so it only works
        /// after InitializeComponent has run.
        /// </summary>
        public bool IsMonochrome
        {
            get { return _ismonochrome; }
            set
            {
                _ismonochrome = value;
                if (value)
                {
                    PvPixelShaderMonochrome MonochromeShader = new PvPixelShaderMonochrome()
                    {
                        FilterColor = Colors.White,
                    };
                    Layout.Effect = MonochromeShader;
                    Layout2.Effect = MonochromeShader;
                }
                else
                {
                    Layout.Effect = null;
                    Layout2.Effect = null;
                }
            }
        }

        public RenderingWindow(int MessageSize_Width, int MessageSize_Height, bool IsVirtualPixel)
        {
            InitializeComponent();

            liveDataControls = new List<PvLiveDataControl>();
            liveDataControlsTransition = new List<PvLiveDataControl>();
            HoldTimes = new List<FrameHoldTimeHelper>();

            // The window is twice the message width plus 24 wide and the message height plus 12
            // high, so a 96x32 message gives 216x44.
            Width = MessageSize_Width * 2 + 24;
            Height = MessageSize_Height + 12;

            // Both panels take exactly the message size, so captures from either come out the same
            // size for blending.
            Layout.Width = MessageSize_Width;
            Layout.Height = MessageSize_Height;
            Layout2.Width = MessageSize_Width;
            Layout2.Height = MessageSize_Height;

            Title = "Rendering Window: " + MessageSize_Width + "x" + MessageSize_Height;
        }
    }
}
