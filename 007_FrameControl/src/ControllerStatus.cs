/*
 * Tracks a controller's busy state and lets one thread wait until another reports that the
 * controller pipeline is filled. WaitForFullPipeLine resets the event before raising
 * FillControllerPipeLine, so only a PipeLineHasBeenFilled call made after the request releases the
 * wait.
 */
using System.Threading;

namespace FrameControl
{
    public class ControllerStatus
    {
        private ManualResetEvent mrePipeLineFull = null;

        /// <summary>
        /// Busy until the initial register load completes, and after that whenever feedback or
        /// driver registers are being sent or a config test runs.
        /// </summary>
        public bool Busy
        {
            get
            {
                bool b = false;
                if (!InitialRegisterLoadCompleted)
                {
                    b = true;
                }
                else if (SendingFeedbackRegisters || SendingDriverRegisters || ConfigTestActive)
                {
                    b = true;
                }
                return b;
            }
        }
        public bool SendingFeedbackRegisters
        {
            get;
            set;
        }
        public bool SendingDriverRegisters
        {
            get;
            set;
        }
        public bool ConfigTestActive
        {
            get;
            set;
        }
        public bool InitialRegisterLoadCompleted
        {
            get;
            set;
        }
        public bool FillControllerPipeLine
        {
            get;
            private set;
        }

        public void WaitForFullPipeLine()
        {
            mrePipeLineFull.Reset();
            FillControllerPipeLine = true;
            // Waits at most 5 seconds and ignores whether it timed out, so the caller resumes
            // either way with FillControllerPipeLine still raised.
            mrePipeLineFull.WaitOne(5000);
        }
        public void PipeLineHasBeenFilled()
        {
            FillControllerPipeLine = false;
            mrePipeLineFull.Set();
        }

        public ControllerStatus()
        {
            InitialRegisterLoadCompleted = false;
            mrePipeLineFull = new ManualResetEvent(false);
            mrePipeLineFull.Reset();
        }
    }
}
