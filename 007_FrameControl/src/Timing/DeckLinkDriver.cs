/*
 * Captures live video from a DeckLink card and feeds it, frame by frame, to the sign controllers
 * through a pipeline of worker threads. All per-frame state lives in the shared
 * DeckLinkDriverSettings object. Each FrameReady event from the grabber, once every stage reports
 * done, swaps each double-buffered array, pointer, bitmap and helper, then flips two
 * ManualResetEvents to release each worker for one pass. The resize thread takes the grabber's
 * frame and crops or scales it to sign size (doubled with virtual pixelling), the VP thread turns
 * the previous sized frame into virtual-pixel data, and the output thread sends an earlier result
 * to the controllers. InitializeDriver must run before StartDriver, and ShutdownDriver wakes the
 * workers and unpins the buffers.
 */
using FileInterface;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Transitions;

namespace FrameControl.Timing
{
    /// <summary>
    /// Uses _Paused, _WaitingForPause, _mreWaitForPause, _OutputStatus, BufferMaxSize,
    /// CurrentSettings, TransmitSync, LoadFrameDatatoControllers and SetHeartBeat, all inherited
    /// from FrameDriver.
    /// </summary>
    public class DeckLinkDriver : FrameDriver
    {
        #region Static methods
        [DllImport("kernel32.dll")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        /// <summary>
        /// Installs the factory that DeckLinkDriverSettings.CreateDriver invokes through
        /// CreateHandle; until this runs that delegate is null, and CreateDriver throws
        /// NullReferenceException.
        /// </summary>
        public static void RegisterDriver()
        {
            // The cast throws InvalidCastException if the factory is handed any BaseDriverSettings
            // other than DeckLinkDriverSettings.
            DeckLinkDriverSettings.StaticCreateHandle = (BaseDriverSettings settings) =>
            {
                return new DeckLinkDriver((DeckLinkDriverSettings)settings);
            };
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Null until InitializeDriver creates the wrapper; StartDriver and ShutdownDriver use it
        /// after that.
        /// </summary>
        private DeckLink.DeckLinkWrapper VideoGrabber = null;
        private DeckLinkDriverSettings DriverSettings = null;
        /// <summary>
        /// Set only when the wrapper was created without an exception; StartDriver does nothing
        /// while it is false.
        /// </summary>
        bool Initialized = false;
        /// <summary>
        /// Built on the resize thread itself rather than here, and left null in CropCapture mode,
        /// where frames are only cropped.
        /// </summary>
        WPFImageResizer _Resizer;
        // Other variables
        System.Runtime.InteropServices.GCHandle _PinnedSizedData;
        FrameEventArgs FrameArgs = null;
        FrameEventArgs FrameArgsVP = null;
        /// <summary>
        /// Screen-sized bitmap created on the first CropFrame call and reloaded from the source
        /// array on later calls.
        /// </summary>
        VPBitmap _CropBuffer = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Used by the registered factory; the given settings object becomes CurrentSettings, and
        /// the two event-args objects the output thread passes for VP and non-VP frames are made
        /// once here.
        /// </summary>
        public DeckLinkDriver(DeckLinkDriverSettings dSettings)
        {
            DriverSettings = dSettings;
            CurrentSettings = DriverSettings;

            // Quick access, so we don't have to create the eventargs constantly
            FrameArgsVP = FrameEventArgs.DefaultArgs;
            FrameArgs = new FrameEventArgs(2, 1, 0, 2);
        }

        /// <summary>
        /// Builds default DeckLink settings around the given sign data; the capture wrapper is
        /// still created only in InitializeDriver.
        /// </summary>
        public DeckLinkDriver(SignSettingsData settings)
        {
            DriverSettings = new DeckLinkDriverSettings();
            DriverSettings.ssd = settings;
            CurrentSettings = DriverSettings;
            Initialized = false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Allocates every buffer through NewInit, builds three FrameHelpers of equal size and the
        /// two media events, then opens the capture wrapper. Only the wrapper creation is guarded:
        /// a failure there leaves Initialized false and reports the exception message in
        /// _OutputStatus instead of throwing.
        /// </summary>
        override protected void InitializeDriver()
        {
            // Init a receiver for FrameReady events

            // Initialize the helper buffers
            // The live source is either the full screen resolution
            // Or it is the capture resolution.  If this is the case,
            // then we need to be able to have the buffer to the screen
            // resolution so we can resize it into the sign data

            NewInit();

            // With virtual pixelling the helpers work on a frame twice the sign width and height;
            // for example, a 64x32 sign gives 128x64 helpers.
            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
            {
                DriverSettings.framehelper = new FrameHelper((DriverSettings.ssd.PixelWidth * 2), (DriverSettings.ssd.PixelHeight * 2), 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
                DriverSettings.framehelper1 = new FrameHelper((DriverSettings.ssd.PixelWidth * 2), (DriverSettings.ssd.PixelHeight * 2), 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
                DriverSettings.framehelper2 = new FrameHelper((DriverSettings.ssd.PixelWidth * 2), (DriverSettings.ssd.PixelHeight * 2), 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
            }
            else
            {
                DriverSettings.framehelper = new FrameHelper(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight, 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
                DriverSettings.framehelper1 = new FrameHelper(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight, 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
                DriverSettings.framehelper2 = new FrameHelper(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight, 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
            }

            // The dimmer limits are cast to byte, so in an unchecked context a value above 255
            // wraps; for example, 300 becomes 44.
            DriverSettings.framehelper.MaxPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMax;
            DriverSettings.framehelper.MinPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMinimum;

            DriverSettings.framehelper1.MaxPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMax;
            DriverSettings.framehelper1.MinPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMinimum;

            DriverSettings.framehelper2.MaxPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMax;
            DriverSettings.framehelper2.MinPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMinimum;

            // Both events start unsignaled, so each worker blocks on its first WaitOne until the
            // first accepted frame swaps the events and sets one of them.
            DriverSettings.mreWaitForMediaTimer1 = new ManualResetEvent(false);
            DriverSettings.mreWaitForMediaTimer1.Reset();

            DriverSettings.mreWaitForMediaTimer2 = new ManualResetEvent(false);
            DriverSettings.mreWaitForMediaTimer2.Reset();

            try
            {
                // Frames flow only after StartDriver calls StartStream; from then on each
                // FrameReady event runs VideoGrabber_VideoFrameReady1.
                VideoGrabber = new DeckLink.DeckLinkWrapper(DriverSettings.WrapperSettings);
                VideoGrabber.FrameReady += new EventHandler(VideoGrabber_VideoFrameReady1);
                Initialized = true;
                _OutputStatus = "Capture started: " + DeckLink.ReflectionHelpers.Description(DriverSettings.VideoMode);
            }
            catch (Exception ex)
            {
                _OutputStatus = "Could not initialize DeckLink video capture: " + ex.Message;
                Initialized = false;
            }
        }

        /// <summary>
        /// Sizes every buffer from the screen size and the sign size. Live frames hold one int (4
        /// bytes) per screen pixel, so a 1280x720 screen gives 921,600 ints. Sized frames hold 4
        /// bytes per sign pixel: a 64x32 sign gives 8,192 bytes, or 32,768 with VP, because width
        /// and height both double. BufferMaxSize ends as the larger of the live byte count
        /// (3,686,400 here) and the sized byte count.
        /// </summary>
        private void NewInit()
        {
            uint inputFrameSize = (uint)(DriverSettings.ScreenWidth * DriverSettings.ScreenHeight);
            // A zero screen size is raised to one pixel so that the arrays and pinned handles
            // below are never empty.
            if (inputFrameSize == 0)
            {
                inputFrameSize = 1;
            }

            BufferMaxSize = (int)inputFrameSize * 4;

            // Setup a buffer big enough to hold the outout frame
            int maxoutput = (DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight) * 4;

            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
            {
                // Multiplied by 4 because virtual pixelling doubles both width and height.
                maxoutput *= 4;
            }

            // If the buffer is smaller than the sign data, update the buffer
            if (BufferMaxSize < maxoutput)
            {
                BufferMaxSize = maxoutput;
            }

            // The live arrays are pinned so that their addresses stay fixed while pointer-based
            // code uses ptr_LiveVideoFrame1/2; ShutdownDriver frees these handles.
            DriverSettings.LiveVideoMemoryFrame1 = new int[inputFrameSize];
            DriverSettings.LiveVideoMemoryFrame2 = new int[inputFrameSize];
            DriverSettings.LiveVideoFrameMemorySize1 = (uint)(inputFrameSize * 4);
            DriverSettings.LiveVideoFrameMemorySize2 = (uint)(inputFrameSize * 4);
            DriverSettings.handle_LiveVideoFrame1 = GCHandle.Alloc(DriverSettings.LiveVideoMemoryFrame1, GCHandleType.Pinned);
            DriverSettings.handle_LiveVideoFrame2 = GCHandle.Alloc(DriverSettings.LiveVideoMemoryFrame2, GCHandleType.Pinned);
            DriverSettings.ptr_LiveVideoFrame1 = DriverSettings.handle_LiveVideoFrame1.AddrOfPinnedObject();
            DriverSettings.ptr_LiveVideoFrame2 = DriverSettings.handle_LiveVideoFrame2.AddrOfPinnedObject();

            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
            {
                DriverSettings.bSizedFrame1 = new byte[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4 * 4];
                DriverSettings.bSizedFrame2 = new byte[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4 * 4];
            }
            else
            {
                DriverSettings.bSizedFrame1 = new byte[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4];
                DriverSettings.bSizedFrame2 = new byte[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4];
            }

            // Make some slightly larger buffers for processing
            DriverSettings.vpSizeFrame1 = new VPBitmap(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.vpSizeFrame2 = new VPBitmap(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);

            // Pinned for the same reason; the VP stage reads a sized frame through its pointer
            // instead of the array.
            DriverSettings.SizedFrameHandel1 = GCHandle.Alloc(DriverSettings.bSizedFrame1, GCHandleType.Pinned);
            DriverSettings.SizedFrameHandel2 = GCHandle.Alloc(DriverSettings.bSizedFrame2, GCHandleType.Pinned);

            DriverSettings.PtrSizedFrame1 = DriverSettings.SizedFrameHandel1.AddrOfPinnedObject();
            DriverSettings.PtrSizedFrame2 = DriverSettings.SizedFrameHandel2.AddrOfPinnedObject();

            // And if we are capturing a custom window, then we need a buffer for that frame
            if (DriverSettings.Mode == DeckLink.CaptureMode.CropCapture)
            {
                // In CropCapture the crop goes straight into the sized frame, so this buffer
                // matches that size. In CustomResolutionCapture it holds the capture rectangle
                // before it is resized. FullScreenCapture allocates none.
                if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                {
                    DriverSettings.bCroppedFrame = new byte[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4 * 4];
                }
                else
                {
                    DriverSettings.bCroppedFrame = new byte[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4];
                }
            }
            else if (DriverSettings.Mode == DeckLink.CaptureMode.CustomResolutionCapture)
            {
                DriverSettings.bCroppedFrame = new byte[(DriverSettings.CaptureWidth * DriverSettings.CaptureHeight) * 4];
            }

            // VP buffers
            DriverSettings.vpFrameBuffer1 = new VPBitmap(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.vpFrameBuffer2 = new VPBitmap(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);

            // Done flags start false; StartDriver sets them true just before streaming so that the
            // first frame passes the gate in the frame handler.
            DriverSettings.SendDataToSignThreadDone = false;

            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
            {
                DriverSettings.vpCalcThreadDone = false;
            }

            DriverSettings.FrameResizeThreadDone = false;
        }

        /// <summary>
        /// Runs on every grabber frame. A pending pause is acknowledged here, so PauseDriver
        /// returns only after a frame arrives or its timeout passes. Otherwise, while not paused, a
        /// frame advances the pipeline only when all three stages report done; if any stage is
        /// still busy, the frame is skipped.
        /// </summary>
        private void VideoGrabber_VideoFrameReady1(object sender, EventArgs e)
        {
            if (_WaitingForPause == true)
            {
                _Paused = true;
                _WaitingForPause = false;
                _mreWaitForPause.Set();
            }
            else if(_Paused == false)
            {
                // Everything except frame grabbing is run on
                // seperate threads so if they are not done
                // then something went slow and we need to
                // skip the frame

                if(DriverSettings.FrameResizeThreadDone && DriverSettings.vpCalcThreadDone && DriverSettings.SendDataToSignThreadDone)
                {
                    TransmitSync();
                    SwapBuffers();

                    // After the swap, the old first event, which the workers may be blocked on,
                    // becomes the second event and is set, releasing them. When they loop they
                    // read mreWaitForMediaTimer1 again, which is now the reset event, so each
                    // makes one pass and then blocks until the next accepted frame.
                    ManualResetEvent temp = DriverSettings.mreWaitForMediaTimer1;
                    DriverSettings.mreWaitForMediaTimer1 = DriverSettings.mreWaitForMediaTimer2;
                    DriverSettings.mreWaitForMediaTimer2 = temp;

                    DriverSettings.mreWaitForMediaTimer1.Reset();
                    DriverSettings.mreWaitForMediaTimer2.Set();
                }
            } // else, do nothing
        }

        /// <summary>
        /// Exchanges every pair of stage buffers so that the output of one stage becomes the next
        /// stage's input while the producer gets the other buffer. Each array and its pointer are
        /// swapped together, keeping the pointer paired with the array it was taken from. The
        /// GCHandles are not swapped, since ShutdownDriver frees both of each pair.
        /// </summary>
        private void SwapBuffers()
        {
            int[] tempArray = null;
            byte[] tempByteArray = null;
            VPBitmap tempBitmap = null;
            FrameHelper tempHelper = null;
            IntPtr tempPtr = IntPtr.Zero;

            tempHelper = DriverSettings.framehelper1;
            DriverSettings.framehelper1 = DriverSettings.framehelper2;
            DriverSettings.framehelper2 = tempHelper;

            tempPtr = DriverSettings.PtrSizedFrame1;
            DriverSettings.PtrSizedFrame1 = DriverSettings.PtrSizedFrame2;
            DriverSettings.PtrSizedFrame2 = tempPtr;

            tempPtr = DriverSettings.ptr_LiveVideoFrame1;
            DriverSettings.ptr_LiveVideoFrame1 = DriverSettings.ptr_LiveVideoFrame2;
            DriverSettings.ptr_LiveVideoFrame2 = tempPtr;

            tempArray = DriverSettings.LiveVideoMemoryFrame1;
            DriverSettings.LiveVideoMemoryFrame1 = DriverSettings.LiveVideoMemoryFrame2;
            DriverSettings.LiveVideoMemoryFrame2 = tempArray;

            // Trace with VP: the resize stage fills bSizedFrame1 on frame N. After the swap it is
            // bSizedFrame2, which the VP stage reads into vpFrameBuffer1 on frame N+1. That
            // becomes vpFrameBuffer2, which is sent on frame N+2. Without VP, bSizedFrame2 is sent
            // one frame after it was resized.
            tempByteArray = DriverSettings.bSizedFrame1;
            DriverSettings.bSizedFrame1 = DriverSettings.bSizedFrame2;
            DriverSettings.bSizedFrame2 = tempByteArray;

            tempBitmap = DriverSettings.vpSizeFrame1;
            DriverSettings.vpSizeFrame1 = DriverSettings.vpSizeFrame2;
            DriverSettings.vpSizeFrame2 = tempBitmap;

            tempBitmap = DriverSettings.vpFrameBuffer1;
            DriverSettings.vpFrameBuffer1 = DriverSettings.vpFrameBuffer2;
            DriverSettings.vpFrameBuffer2 = tempBitmap;

            // Reset this, so another frame will be resized...
            // within a couple seconds if this does not get set...
            // a frame was missed
            DriverSettings.FrameResizeThreadDone = false;
            // Clearing the flags closes the gate in the frame handler until each worker finishes
            // its pass on the swapped buffers.
            DriverSettings.SendDataToSignThreadDone = false;
            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
            {
                DriverSettings.vpCalcThreadDone = false;
            }
        }

        /// <summary>
        /// Asks the frame handler to pause at its next frame and waits up to 10 seconds (10000 ms)
        /// for the acknowledgement; during shutdown it returns at once. If no frame arrives in
        /// time, it returns with the pause still pending.
        /// </summary>
        override protected void PauseDriver()
        {
            if (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                _mreWaitForPause.Reset();
                _WaitingForPause = true;
                _mreWaitForPause.WaitOne(10000);
            }
        }

        /// <summary>
        /// Clearing _Paused lets the next frame event through the gate again; no thread or stream
        /// is restarted.
        /// </summary>
        override protected void ResumeDriver()
        {
            _Paused = false;
        }

        /// <summary>
        /// Does nothing unless InitializeDriver created the wrapper.
        /// </summary>
        public override void StartDriver()
        {
            if (Initialized)
            {
                DriverSettings.tVPCalcThread = new Thread(CalculaterVPWorker);
                DriverSettings.tMainOutputThread = new Thread(SendFrameDataToControllersWorker);
                DriverSettings.tResizeImageThread = new Thread(FrameResizeWorker);
                // The resize thread creates a WPFImageResizer built on WPF types, which need a
                // single-threaded apartment.
                DriverSettings.tResizeImageThread.SetApartmentState(ApartmentState.STA);

                // give it a chance to come around
                Thread.Sleep(1000);

                // The VP thread starts only with virtual pixelling. Each started thread blocks on
                // the media event until the first frame is accepted.
                DriverSettings.tMainOutputThread.Start();
                if(DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                {
                    DriverSettings.tVPCalcThread.Start();
                }
                
                DriverSettings.tResizeImageThread.Start();

                // set these initially, so the first frame can be resized...
                DriverSettings.SendDataToSignThreadDone = true;
                DriverSettings.vpCalcThreadDone = true;
                DriverSettings.FrameResizeThreadDone = true;

                VideoGrabber.StartStream();
            }
        }
        #endregion
        #region Driver_Specific_Helper_Methods

        // The frame is copied here.
        // The new buffer will be either the sign resolution
        // or double that, depending upon if virtual pixelling is set.
        private void CropFrame(int[] SourceFrame, ref byte[] DestFrame)
        {
            // Loads the screen frame into a reusable bitmap, then copies the rectangle at
            // CaptureXoffset/CaptureYoffset into DestFrame. For CropCapture, DestFrame is wrapped
            // at sign size (doubled with VP); for CustomResolutionCapture, at capture size. In
            // FullScreenCapture the method only loads the bitmap.
            if (_CropBuffer == null)
            {
                _CropBuffer = new VPBitmap(SourceFrame, DriverSettings.ScreenWidth, DriverSettings.ScreenHeight);
            }
            else
            {
                _CropBuffer.LoadFromIntArray(SourceFrame);
            }

            if (DriverSettings.Mode == DeckLink.CaptureMode.CropCapture)
            {
                VPBitmap outputcrop = null;

                if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                {
                    outputcrop = new VPBitmap(DestFrame, (DriverSettings.ssd.PixelWidth * 2), (DriverSettings.ssd.PixelHeight * 2));
                }
                else
                {
                    outputcrop = new VPBitmap(DestFrame, DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
                }

                _CropBuffer.GetRectangle(DriverSettings.CaptureXoffset, DriverSettings.CaptureYoffset, outputcrop);
            }
            else if (DriverSettings.Mode == DeckLink.CaptureMode.CustomResolutionCapture)
            {
                VPBitmap outputcrop = null;
                outputcrop = new VPBitmap(DestFrame, DriverSettings.CaptureWidth, DriverSettings.CaptureHeight);
                _CropBuffer.GetRectangle(DriverSettings.CaptureXoffset, DriverSettings.CaptureYoffset, outputcrop);
            }
        }
        #endregion

        #region Thread Methods

        /// <summary>
        /// Resize stage. It first picks the resizer's source size from the mode. On each release it
        /// passes LiveVideoMemoryFrame2 to the grabber's GetFrameBuffer and then writes the
        /// sign-sized result into bSizedFrame1, by scaling, by cropping, or by cropping and then
        /// scaling. Exceptions are rethrown with a prefix and leave this thread procedure. The done
        /// flag is set only after a full pass.
        /// </summary>
        private void FrameResizeWorker(object o)
        {
            if (DriverSettings.Mode == DeckLink.CaptureMode.FullScreenCapture)
            {
                if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                {
                    // Stretch.Fill scales each axis on its own, so aspect ratio is not kept; for
                    // example, 1280x720 into 64x32 shrinks x by 20 and y by 22.5.
                    _Resizer = new WPFImageResizer(DriverSettings.ScreenWidth, DriverSettings.ScreenHeight, (DriverSettings.ssd.PixelWidth * 2), (DriverSettings.ssd.PixelHeight * 2), System.Windows.Media.Stretch.Fill);
                }else
                {
                    _Resizer = new WPFImageResizer(DriverSettings.ScreenWidth, DriverSettings.ScreenHeight, (DriverSettings.ssd.PixelWidth), (DriverSettings.ssd.PixelHeight), System.Windows.Media.Stretch.Fill);
                }
                
            }
            else if (DriverSettings.Mode== DeckLink.CaptureMode.CustomResolutionCapture)
            {
                if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                {
                    _Resizer = new WPFImageResizer(DriverSettings.CaptureWidth, DriverSettings.CaptureHeight, (DriverSettings.ssd.PixelWidth * 2), (DriverSettings.ssd.PixelHeight * 2), System.Windows.Media.Stretch.Fill);
                }
                else
                {
                    _Resizer = new WPFImageResizer(DriverSettings.CaptureWidth, DriverSettings.CaptureHeight, (DriverSettings.ssd.PixelWidth), (DriverSettings.ssd.PixelHeight), System.Windows.Media.Stretch.Fill);
                }
            }

            while (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                DriverSettings.mreWaitForMediaTimer1.WaitOne();
                // Re-checked after waking, because ShutdownDriver sets both events to release
                // blocked threads.
                if (DriverSettings.ssd.LiveSignSettings.Shutdown)
                {
                    break;
                }

                // take a snapshot of the current output video frame
                // and put in the one of the backup array
                // this is being used on another thead now
                VideoGrabber.GetFrameBuffer(DriverSettings.LiveVideoMemoryFrame2);

                if (DriverSettings.Mode == DeckLink.CaptureMode.FullScreenCapture)
                {
                    // If full screen resolution
                    // first, try to get the image resized...
                    try
                    {
                        _Resizer.Resize(DriverSettings.LiveVideoMemoryFrame2, ref DriverSettings.bSizedFrame1);
                    } catch(Exception ex)
                    {
                        throw new Exception("Cannot resize: " + ex.Message);
                    }
                }
                else if (DriverSettings.Mode == DeckLink.CaptureMode.CropCapture)
                {
                    // If a crop, copy them to our already calculated buffer
                    // directly in the main array
                    // copy and crop in one go
                    try
                    {
                        CropFrame(DriverSettings.LiveVideoMemoryFrame2, ref DriverSettings.bSizedFrame1);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Cannot crop: " + ex.Message);
                    }
                }
                else if (DriverSettings.Mode == DeckLink.CaptureMode.CustomResolutionCapture)
                {
                    // Custom resolution width needs to have that
                    // rectangle grabbed.  Then the rectangle will
                    // need to be processed for the inputwidth
                    // and the ourput width

                    // Put our capture into a new byte array, and then process it..
                    bool okay = false;
                    try
                    {
                        // Custom mode first cuts the capture rectangle into bCroppedFrame
                        // (CaptureWidth x CaptureHeight x 4 bytes), which matches the source size
                        // the resizer was built with above.
                        CropFrame(DriverSettings.LiveVideoMemoryFrame2, ref DriverSettings.bCroppedFrame);
                        okay = true;
                    } catch(Exception ex)
                    {
                        throw new Exception("Cannot crop: " + ex.Message);
                    }
                    if (okay == true)
                    {
                        try
                        {
                            _Resizer.Resize(DriverSettings.bCroppedFrame, ref DriverSettings.bSizedFrame1);
                        }catch(Exception ex)
                        {
                            throw new Exception("Cannot resize: " + ex.Message);
                        }
                    }
                }

                DriverSettings.FrameResizeThreadDone = true;
            }
        }

        /// <summary>
        /// VP stage, started only with virtual pixelling. Each pass converts the doubled-size frame
        /// at PtrSizedFrame2, which the resize stage filled before the last swap, into
        /// vpFrameBuffer1, using gamma tables and the current framehelper1's unmanaged data frame.
        /// </summary>
        private void CalculaterVPWorker(object o)
        {
            // If virtual pixelling...
            // Then we proces the RGB buffers and process into our PWM trinary data
            IntPtr GammaPtr = DriverSettings.framehelper1.GetGammaPointer();
            // Both gamma pointers are taken once from whichever helper is framehelper1 at thread
            // start, while the data frame below is fetched from the current framehelper1 on every
            // pass.
            IntPtr ReverseGammaPtr = DriverSettings.framehelper1.GetReverseGammaPointer();


            while (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                DriverSettings.mreWaitForMediaTimer1.WaitOne();
                if (DriverSettings.ssd.LiveSignSettings.Shutdown)
                {
                    break;
                }

                // I realize that the gamma brightness happens twice
                // It really shouldn't
                // But once is not working for some reason... we have
                // Another pipeline that uses a LUT for gammamaxing
                // This happens on an already Pulse width modulated data
                // that is then going into our combining for VP data
                // This is double processing, but we need to figure 
                // out a better pipeline later
                IntPtr pt = DriverSettings.framehelper1.GetUnmanagedDataFrame();
                DriverSettings.vpFrameBuffer1.ConvertIntPtrToVP(DriverSettings.PtrSizedFrame2,
                                                                DriverSettings.ssd.PixelWidth * 2,
                                                                DriverSettings.ssd.PixelHeight * 2,
                                                                GammaPtr,
                                                                pt,
                                                                ReverseGammaPtr);

                DriverSettings.vpCalcThreadDone = true;
            }
        }

        /// <summary>
        /// Output stage. It sends vpFrameBuffer2 with VP, or otherwise copies bSizedFrame2 into
        /// vpSizeFrame2's raw data and sends that. It then updates the heartbeat and marks itself
        /// done. Both sources were filled by the previous stage before the last swap.
        /// </summary>
        private void SendFrameDataToControllersWorker(object o)
        {
            while (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                DriverSettings.mreWaitForMediaTimer1.WaitOne();
                if (DriverSettings.ssd.LiveSignSettings.Shutdown)
                {
                    break;
                }

                // Send the data needed to the controllers
                if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                {
                    // else we need to send the vp data
                    LoadFrameDatatoControllers(DriverSettings.vpFrameBuffer2, FrameArgsVP);
                }
                else
                {
                    // This is here to support the frame visualizer
                    Array.Copy(DriverSettings.bSizedFrame2, DriverSettings.vpSizeFrame2.GetRawData(), DriverSettings.bSizedFrame2.Length);
                    // If not virtual pixel...
                    // then we just go ahead and load our bytearray of sized image data
                    LoadFrameDatatoControllers(DriverSettings.vpSizeFrame2, FrameArgs);
                }
                SetHeartBeat();
                DriverSettings.SendDataToSignThreadDone = true;
            }
        }
        #endregion

        #region Stopping and Cleanup Methods
        /// <summary>
        /// Stops capture, releases any waiters and then unpins the buffers. Exceptions from the
        /// grabber and the events are swallowed so that the handles are still freed.
        /// </summary>
        override protected void ShutdownDriver()
        {
            if (VideoGrabber != null)
            {
                try
                {
                    VideoGrabber.Shutdown();
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // Releases a PauseDriver call still blocked in its WaitOne.
                _mreWaitForPause.Set();
            }
            catch (Exception)
            {
            }

            try
            {
                // Setting both events wakes each worker, whichever event it is blocked on; each
                // then re-checks LiveSignSettings.Shutdown and leaves its loop when it is true.
                DriverSettings.mreWaitForMediaTimer1.Set();
                DriverSettings.mreWaitForMediaTimer2.Set();
            }catch(Exception)
            {
            }

            // Once freed, the arrays are no longer pinned, so the stored ptr_LiveVideoFrame and
            // PtrSizedFrame addresses must not be used afterwards.
            DriverSettings.handle_LiveVideoFrame1.Free();
            DriverSettings.handle_LiveVideoFrame2.Free();
            DriverSettings.SizedFrameHandel1.Free();
            DriverSettings.SizedFrameHandel2.Free();

        }
        #endregion
    }
}
