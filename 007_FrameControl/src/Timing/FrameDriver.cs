/*
 * Base class for output drivers that pass frames to sign controllers through events. Initialize
 * starts a low-priority live-view thread and then calls the subclass's InitializeDriver.
 * Subclasses push each frame through LoadFrameDatatoControllers or the generic-buffer variant,
 * which copy a frame for any pending live-view or web request before raising the load event. When
 * dynamic power limiting is on, SetPowerLevel sees each frame one call before LoadFrameData does.
 * Pause, Resume, Shutdown and StartDriver run abstract subclass steps, and NativeMethods adds a
 * Win32 call that keeps a form topmost.
 */
using System;
using System.Runtime.InteropServices;

using System.Threading;
using FileInterface;
using FrameControl.Timing.PostProcess;

namespace FrameControl.Timing
{
    public abstract class FrameDriver
    {
        bool bShutdown;

        protected PostProcessWorkOrders WorkOrders;

        public int BufferMaxSize;

        protected ThunderboltBuffer Buffer;

        /// <summary>
        /// Used by subclasses for a pause handshake: the requester sets _WaitingForPause and waits
        /// on the event, and the output side sets _Paused and signals the event once it has
        /// stopped.
        /// </summary>
        protected bool _WaitingForPause;
         protected ManualResetEvent _mreWaitForPause;
        protected bool _Paused;

        protected string _OutputStatus;
        public string OutputStatus { get
        {
            return _OutputStatus;
        } }

        Thread tLiveViewThread;
        ManualResetEvent mreLiveViewDataWaiting;
        ManualResetEvent mreLiveViewWebRequest;
        VPBitmap vpWaitingFrame;
        VPBitmap vpWaitingFrameWebRequest;
        bool LiveViewFrameRequested;
        bool LiveViewWebRequest;

        VPBitmap vpFrameDataStage1;
        #region properties
        protected BaseDriverSettings CurrentSettings;
        #endregion

        #region events

        public event EventHandler SendSync;
        public event EventHandler<FrameEventArgs> LoadFrameData;
        public event EventHandler<FrameEventArgs> LoadFrameDataGenericBuffer;
        public event PostProcessDone FrameDataReady;
        public event EventHandler SetPowerLevel;
        public event EventHandler LiveViewFrameAvailable;

        #endregion

        protected FrameDriver()
        {
            bShutdown = false;
            _OutputStatus = "No Output";
        }

        /// <summary>
        /// CurrentSettings must already be set by the subclass constructor, because the worker
        /// thread started here reads CurrentSettings.ssd straight away.
        /// </summary>
        public void Initialize()
        {
            mreLiveViewDataWaiting = new ManualResetEvent(false);
            mreLiveViewDataWaiting.Reset();

            mreLiveViewWebRequest = new ManualResetEvent(false);
            mreLiveViewWebRequest.Reset();

            _mreWaitForPause = new ManualResetEvent(false);
            _mreWaitForPause.Reset();
            _WaitingForPause = false;

            tLiveViewThread = new Thread(new ParameterizedThreadStart(LiveViewWorker));
            tLiveViewThread.Priority = ThreadPriority.Lowest;
            tLiveViewThread.Start();
            
            InitializeDriver();
        }

        /// <summary>
        /// Forwards at most one captured frame per wake-up, then waits up to 10 seconds;
        /// LoadFrameDatatoControllers and Shutdown set the event to wake it early. The loop ends
        /// when either the sign's shutdown flag or bShutdown is set.
        /// </summary>
        void LiveViewWorker(object o)
        {
            while (!CurrentSettings.ssd.LiveSignSettings.Shutdown && !bShutdown)
            {
                if (vpWaitingFrame != null)
                {
                    VPBitmap tempFrame = vpWaitingFrame;
                    vpWaitingFrame = null;
                    SendFrameForLiveViewWorker(tempFrame);
                }
                mreLiveViewDataWaiting.Reset();
                mreLiveViewDataWaiting.WaitOne(10000);
            }
        }

        protected abstract void PauseDriver();
        protected abstract void ResumeDriver();
        public void Pause(){
            //Execute the sub driver steps for pausing..
            PauseDriver();
        }
        public void Resume()
        {
            ResumeDriver();
            //Execute the subdriver steps for resuming..
        }

        /// <summary>
        /// The next frame loaded is copied for live view, and the flag then clears itself.
        /// </summary>
        public void RequestLiveViewFrame()
        {
            LiveViewFrameRequested = true;
        }

        /// <summary>
        /// Blocks the caller for up to 10 seconds until the next frame load copies a frame. On
        /// timeout it returns whatever the field already holds, which is null if no web request has
        /// been served before.
        /// </summary>
        public VPBitmap GetLiveViewWebRequest()
        {
            mreLiveViewWebRequest.Reset();
            VPBitmap tempframe = null;
            LiveViewWebRequest = true;
            mreLiveViewWebRequest.WaitOne(10000);
            tempframe = vpWaitingFrameWebRequest;
            return tempframe;
        }

        protected void SetHeartBeat(){
            CurrentSettings.ssd.PeripheralManager.TickHeartbeat();
        }

        protected void TransmitSync()
        {
            
            if (SendSync != null)
            {
                SendSync(this, new EventArgs());
            }
        }

        protected void LoadFrameDataToControllersGenericBuffer(VPBuffer frame, FrameEventArgs e)
        {
            // A new live-view copy is taken only after the worker has consumed the previous one.
            if (LiveViewFrameRequested && vpWaitingFrame == null)
            {
                vpWaitingFrame = new VPBitmap(frame.Data);
                LiveViewFrameRequested = false;
                mreLiveViewDataWaiting.Set();
            }
            
            if (LiveViewWebRequest)
            {
                vpWaitingFrameWebRequest = new VPBitmap(frame.Data);
                LiveViewWebRequest = false;
                mreLiveViewWebRequest.Set();
                
            }

            if (LoadFrameDataGenericBuffer != null)
            {
                LoadFrameDataGenericBuffer(frame, e);
            }
        }

        protected void LoadFrameDatatoControllers(VPBitmap frame, FrameEventArgs e)
        {
            // The power level is computed from the incoming frame before anything is sent.
            SetSignPowerLevel(frame);

            if (LiveViewFrameRequested && vpWaitingFrame == null)
            {
                vpWaitingFrame = new VPBitmap(frame);
                LiveViewFrameRequested = false;
                mreLiveViewDataWaiting.Set();
            }

            if (LiveViewWebRequest)
            {
                vpWaitingFrameWebRequest = new VPBitmap(frame);
                LiveViewWebRequest = false;
                mreLiveViewWebRequest.Set();
                
            }

            // With dynamic power limiting, controllers receive the frame staged on the previous
            // call while SetPowerLevel has already seen the current one, so the power setting
            // leads by one frame. On the first such call the staged frame is null.
            if (LoadFrameData != null)
            {
                if (CurrentSettings.ssd.aod.bDynamicPowerLimit)
                {
                    LoadFrameData(vpFrameDataStage1, e);
                }
                else
                {
                    LoadFrameData(frame, e);
                }
            }
            if (CurrentSettings.ssd.aod.bDynamicPowerLimit)
            {
                vpFrameDataStage1 = frame;
            }
            
            
            
            
        }

        void SendFrameForLiveViewWorker(VPBitmap frame) {
            if (LiveViewFrameAvailable != null)
            {
                LiveViewFrameAvailable(frame, new EventArgs());
            }
        }

        protected void SetSignPowerLevel(VPBitmap frame)
        {
            if (CurrentSettings.ssd.aod.bDynamicPowerLimit && frame != null)
            {
                if (SetPowerLevel != null)
                {
                    SetPowerLevel(frame, new EventArgs());
                }
            }
        }

        protected abstract void ShutdownDriver();
        /// <summary>
        /// The flag is set before ShutdownDriver and the event after it, so the live-view worker
        /// wakes and exits instead of waiting out its 10-second timeout.
        /// </summary>
        public void Shutdown()
        {
            //GENERIC shutdown execute
            bShutdown = true;
            ShutdownDriver();
            mreLiveViewDataWaiting.Set();
            //Execute sub driver steps for shutting down..
        }

        protected abstract void InitializeDriver();


        public abstract void StartDriver();
    
    }

    // Summary:
    //     This class exposes the Platform Invoke methods that are not exposed by the
    //     System.Environment class.
    public static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(
        IntPtr hWnd, // Window handle
        int hWndInsertAfter, // Placement-order handle
        int x, // Horizontal position
        int Y, // Vertical position
        int cx, // Width
        int cy, // Height
        uint wFlags // Window positioning flags
        );

        /// <summary>
        /// Passes the form's current bounds so only the z-order changes, placing the window above
        /// non-topmost windows.
        /// </summary>
        public static bool SetWindowTopMost(System.Windows.Forms.Form Window)
        {
            IntPtr hWnd = Window.Handle;
            uint Flags;
            // SWP_NOOWNERZORDER | SWP_SHOWWINDOW
            Flags = 0x0200 | 0x0040;
            // -1 = HWND_TOPMOST
            return NativeMethods.SetWindowPos(hWnd, -1, Window.Left, Window.Top, Window.Width, Window.Height, Flags);
        }
    }
}
