/*
 * Captures a rectangle of the desktop into a bitmap on each tick of a periodic multimedia timer,
 * and holds the settings that drive and persist that capture. A driver built from sign settings or
 * from loaded settings copies the rake rectangle, doubled per axis when virtual pixels are on.
 * InitializeDriver then allocates buffers and events, starts the timer and, if asked, opens an
 * outline window on its own thread. TimerTick only signals a ManualResetEvent that the loop thread
 * started by StartDriver waits on, so each capture runs on that thread. ShutdownDriver stops the
 * timer and sets the four wait events so blocked waits return. SoftwareRender separately
 * pixel-maps, crops and resizes raw frames of 4 bytes per pixel.
 */
using System.Threading;
using FrameControl.Timing.ScreenRake;
using System.Windows.Forms;
using System;
using System.Drawing.Imaging;
using FrameControl.Timing.PostProcess;
using System.Runtime.InteropServices;
using System.Drawing;

namespace FrameControl.Timing
{
    /// <summary>
    /// Frame driver whose loop thread captures the screen. Only the ScreenRakeDriverSettings
    /// constructor builds the post-process work orders and the ThunderboltBuffer.
    /// </summary>
    public class ScreenRakeDriver2 : FrameDriver
    {
        /// <summary>
        /// Same object as the base's CurrentSettings. It holds the runtime state (timer, events,
        /// bitmaps), so the loop, timer and outline threads all read and write this one instance.
        /// </summary>
        ScreenRakeDriverSettings DriverSettings;

        /// <summary>
        /// GDI block copy used to move pixels from the desktop device context into the bitmap's
        /// device context.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
        public static extern int BitBlt(IntPtr hDC, int x, int y, int nWidth,
       int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);

        /// <summary>
        /// Must run before ScreenRakeDriverSettings.CreateDriver, which invokes StaticCreateHandle.
        /// Until then the handle is null and Invoke throws NullReferenceException.
        /// </summary>
        public static void RegisterDriver()
        {
            ScreenRakeDriverSettings.StaticCreateHandle = (settings) =>
            {
                return new ScreenRakeDriver2((ScreenRakeDriverSettings)settings);
            };
        }

        /// <summary>
        /// Builds fresh settings from the sign data. The output frame rate becomes the timer period
        /// through iFrameHoldTime, and the rake origin comes from the sign's rake offsets.
        /// </summary>
        public ScreenRakeDriver2(SignSettingsData settings)
        {
            DriverSettings = new ScreenRakeDriverSettings();
            CurrentSettings = DriverSettings;
            DriverSettings.initialized = false;
            _Paused = false;
            _OutputStatus = "Screen Rake driver not initialized";

            CurrentSettings.ssd = settings;
            DriverSettings.iFrameRate = settings.OutputFrameRate;
            DriverSettings.ShowOutline = settings.ShowOverlayWindow;

            DriverSettings.ScreenRakeX = settings.ScreenRakeXOffset;
            DriverSettings.ScreenRakeY = settings.ScreenRakeYOffset;
            DriverSettings.ScreenRakeWidth = settings.PixelWidth;
            DriverSettings.ScreenRakeHeight = settings.PixelHeight;

            // With virtual pixels the captured area is twice the sign size on each axis, so a
            // 64×32 sign rakes a 128×64 region.
            if (settings.LiveSignSettings.VirtualPixel)
            {
                DriverSettings.ScreenRakeWidth = settings.PixelWidth * 2;
                DriverSettings.ScreenRakeHeight = settings.PixelHeight * 2;
            }
        }

        /// <summary>
        /// Reuses loaded settings, so settings.ssd must already be set (Load assigns it); otherwise
        /// the PixelMapWorkOrder line throws.
        /// </summary>
        public ScreenRakeDriver2(ScreenRakeDriverSettings settings)
        {
            DriverSettings = settings;
            CurrentSettings = DriverSettings;
            DriverSettings.initialized = false;
            _OutputStatus = "Screen Rake driver not initialized";

            WorkOrders = new PostProcessWorkOrders();

            // The crop order uses the rake rectangle and size, while the pixel-map order uses the
            // sign's pixel size.
            ExtractCaptureAreaWorkOrder eca = new ExtractCaptureAreaWorkOrder(settings.ScreenRakeX, settings.ScreenRakeY, settings.ScreenRakeWidth, settings.ScreenRakeHeight);
            PixelMapWorkOrder pm = new PixelMapWorkOrder(settings.ssd.PixelWidth, settings.ssd.PixelHeight);
            WorkOrders.AddWorkOrder(typeof(ExtractCaptureAreaPostProcess), eca);
            WorkOrders.AddWorkOrder(typeof(PixelMapPostProcess), pm);

            Buffer = new ThunderboltBuffer(DriverSettings.ScreenRakeWidth, DriverSettings.ScreenRakeHeight);
        }

        /// <summary>
        /// Allocates the per-run state before starting the timer. initialized is set only after
        /// FrameTimer.Start, so StartDriver does nothing if called before this finishes.
        /// </summary>
        protected override void InitializeDriver()
        {
            _OutputStatus = "Screen Rake Ready";
            DriverSettings.FramesDelayed = 0;
            DriverSettings.FramesToDelay = 2;

            // The size is 4 bytes per rake pixel, but never less than 16 bytes per sign pixel. A
            // 64×32 sign needs 32768 bytes, so a 100×50 rake (20000) is raised to 32768, while a
            // 128×64 rake (32768) is kept as is.
            BufferMaxSize = DriverSettings.ScreenRakeWidth * DriverSettings.ScreenRakeHeight * 4;
            int minframesize = DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4 * 4;

            if (BufferMaxSize < minframesize)
            {
                BufferMaxSize = minframesize;
            }

            DriverSettings.bmScreenCapped = new System.Drawing.Bitmap(DriverSettings.ScreenRakeWidth, DriverSettings.ScreenRakeHeight);
            // vpFinal comes from the shared pool and is handed out once by GetNextFrame.
            DriverSettings.vpFinal = DriverSettings.ssd.LiveSignSettings.SignBufferPool.GetBuffer("Screen Rake 2");

            // Both done flags start true; GetNextFrame clears them.
            DriverSettings.ScreenCapDone = true;
            DriverSettings.VPCalcDone = true;

            // With virtual pixels, FrameHelper works at the doubled resolution, matching the
            // enlarged rake size.
            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                DriverSettings.framehelper = new FrameHelper(DriverSettings.ssd.PixelWidth * 2, DriverSettings.ssd.PixelHeight * 2, 2.3,
                    DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);

            else
                DriverSettings.framehelper = new FrameHelper(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight, 2.3,
                    DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);

            // The byte casts keep only the low 8 bits, so a dimmer limit above 255 wraps: 300
            // becomes 44.
            DriverSettings.framehelper.MaxPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMax;
            DriverSettings.framehelper.MinPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMinimum;



            DriverSettings.FrameLoadComplete = false;

            // The event is created unsignaled, and the Reset that follows leaves it that way, so
            // the loop blocks until the first tick.
            DriverSettings.mreWaitForMediaTimer = new ManualResetEvent(false);
            DriverSettings.mreWaitForMediaTimer.Reset();



            DriverSettings.FrameTimer = new MultimediaTimer();

            DriverSettings.mreWaitForScreenRake = new ManualResetEvent(false);
            DriverSettings.mreWaitForScreenRake.Reset();

            DriverSettings.mreWaitForVP = new ManualResetEvent(false);
            DriverSettings.mreWaitForVP.Reset();

            // The period is iFrameHoldTime, which equals iFrameRate: the sign's OutputFrameRate,
            // or 200 when the settings were built with defaults. Tick is hooked before Start.
            DriverSettings.FrameTimer.Mode = TimerMode.Periodic;
            DriverSettings.FrameTimer.Period = DriverSettings.iFrameHoldTime;
            DriverSettings.FrameTimer.Resolution = 1;
            DriverSettings.FrameTimer.SynchronizingObject = null;
            DriverSettings.FrameTimer.Tick += TimerTick;

            DriverSettings.FrameTimer.Start();
            DriverSettings.initialized = true;
            
            // The outline form gets its own thread because Application.Run runs a message loop
            // that does not return until the form closes.
            if (DriverSettings.ShowOutline)
            {
                Thread tOutline = new Thread(CreateWindow);
                tOutline.Start();
            }
        }

        /// <summary>
        /// Only sets the event; the capture runs on TightFrameLoop's thread. Ticks that arrive
        /// while a capture is running merge into one pending signal, because the event stays set
        /// until the loop resets it.
        /// </summary>
        void TimerTick(object sender, EventArgs e)
        {
           DriverSettings.mreWaitForMediaTimer.Set(); 
        }

 


        /// <summary>
        /// Blocks the caller for up to 10 seconds until _mreWaitForPause is set, for example by
        /// ShutdownDriver. It does not stop FrameTimer. It is skipped entirely once shutdown has
        /// begun.
        /// </summary>
        protected override void PauseDriver()
        {
            if (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                if (DriverSettings.ShowOutline)
                {
                }
                _mreWaitForPause.Reset();
                _WaitingForPause = true;
                _OutputStatus = "Screen Rake Paused";
                _mreWaitForPause.WaitOne(10000);
            }
        }

        /// <summary>
        /// Restarts the timer and clears FramesDelayed, which InitializeDriver also sets to 0.
        /// </summary>
        protected override void ResumeDriver()
        {
            if (DriverSettings.ShowOutline)
            {
            }
            _Paused = false;
            _OutputStatus = "Screen Rake Active";
            DriverSettings.FramesDelayed = 0;
            DriverSettings.FrameTimer.Start();
        }

        /// <summary>
        /// Waits one second before starting the capture loop thread. If InitializeDriver has not
        /// completed, nothing starts and the status stays unchanged.
        /// </summary>
        public override void StartDriver()
        {
            if (DriverSettings.initialized)
            {
                _OutputStatus = "Screen Rake Started";
                Thread.Sleep(1000);
                DriverSettings.tMainOutputThread = new Thread(TightFrameLoop);
                DriverSettings.tMainOutputThread.Start();


            }
        }

        /// <summary>
        /// Hands over ownership of vpFinal and nulls the field, so the same buffer is not returned
        /// twice. In blank mode it returns a new sign-sized VPBuffer and leaves vpFinal alone. Both
        /// done flags are cleared either way.
        /// </summary>
        VPBuffer GetNextFrame()
        {
            VPBuffer RetVal = null;
            if (!DriverSettings.ssd.LiveSignSettings.RunningBlank)
            {
                RetVal = DriverSettings.vpFinal;
                DriverSettings.vpFinal = null;
            }
            else
            {
                RetVal = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);

            }
            DriverSettings.VPCalcDone = false;
            DriverSettings.ScreenCapDone = false;
            return RetVal;
        }

        /// <summary>
        /// Each wake-up is reset before capturing, so the next WaitOne blocks until a later tick.
        /// The shutdown flag is checked only between captures, so when ShutdownDriver sets the
        /// event, one more capture runs before the loop sees the flag.
        /// </summary>
        void TightFrameLoop(object o)
        {
            while (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                DriverSettings.mreWaitForMediaTimer.WaitOne();
                DriverSettings.mreWaitForMediaTimer.Reset();
                GetScreenCap(null);
            }
        }


        /// <summary>
        /// Stops ticks first, then sets each wait event so blocked threads return. Each Set has its
        /// own try, so a failure on one (such as an event that was never created) does not skip the
        /// others.
        /// </summary>
        protected override void ShutdownDriver()
        {
            DriverSettings.FrameTimer.Stop();

            try
            {
                DriverSettings.mreWaitForScreenRake.Set();
            }catch (Exception)
            {
            }

            try
            {
                DriverSettings.mreWaitForVP.Set();
            }
            catch (Exception)
            {
            }

            try
            {
                _mreWaitForPause.Set();
            }
            catch (Exception)
            {
            }

            try
            {
                DriverSettings.mreWaitForMediaTimer.Set();
            }
            catch (Exception )
            {
            }


        }

        /// <summary>
        /// Runs one capture on a new thread, separate from the timer loop.
        /// </summary>
        void StartScreenCapWorker()
        {
            Thread tScreenCap = new Thread(GetScreenCap);
            tScreenCap.Start();
        }

        /// <summary>
        /// Captures either the whole ScreenRake_Bounds area from its X,Y origin, or the rake
        /// rectangle at ScreenRakeX/ScreenRakeY, into a new bitmap. The bitmap is disposed at the
        /// end of the call.
        /// </summary>
        void GetScreenCap(object o)
        {
            int iCaptureWidth = DriverSettings.ScreenRakeWidth;
            int iCaptureHeight = DriverSettings.ScreenRakeHeight;

            Bitmap ScreenBitMap;
            if(DriverSettings.ssd.aod.ScreenRakeWholeScreen)
            {
                ScreenBitMap = new Bitmap(DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Width, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Height);
            }else 
                ScreenBitMap = new Bitmap(iCaptureWidth, iCaptureHeight);
            bool CaptureSuccessful = false;

            // Graphics.FromHwnd(IntPtr.Zero) gives the desktop as the source. Both HDCs are
            // released before the using blocks dispose the Graphics objects.
            using (Graphics gfxScreenshot = Graphics.FromImage(ScreenBitMap))
            {
                using (Graphics screenGraphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    try
                    {
                        IntPtr dc1 = screenGraphics.GetHdc();
                        IntPtr dc2 = gfxScreenshot.GetHdc();

                        // In whole-screen mode the bitmap was sized to the bounds, so the copy
                        // size matches the destination.
                        if(DriverSettings.ssd.aod.ScreenRakeWholeScreen)
                        {
                            int result = BitBlt(dc2, 0, 0, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Width, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Height,
                                    dc1,
                                        DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.X, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Y, 13369376); // set the correct GDI magic value            

                        }
                        else
                        {

                            int result = BitBlt(dc2, 0, 0, iCaptureWidth, iCaptureHeight,
                                dc1,
                                DriverSettings.ScreenRakeX, DriverSettings.ScreenRakeY, 13369376); // set the correct GDI magic value            
                        }
                        gfxScreenshot.ReleaseHdc();
                        screenGraphics.ReleaseHdc();

                        CaptureSuccessful = true;
                    }
                    catch (Exception ) { }
                }
            }
            ScreenBitMap.Dispose();
        }


        /// <summary>
        /// Places the outline form over the rake rectangle and applies topmost before
        /// Application.Run shows it.
        /// </summary>
        private void CreateWindow()
        {
            int width = DriverSettings.ScreenRakeWidth;
            int height = DriverSettings.ScreenRakeHeight;
            DriverSettings.oForm = new Outline(DriverSettings.ScreenRakeX, DriverSettings.ScreenRakeY, width, height, DriverSettings.ssd.AppCheck, DriverSettings.ssd.AppStartDelay, DriverSettings.ssd.OverlayWindowOnTop, DriverSettings.ssd);

            if (DriverSettings.ssd.OverlayWindowOnTop)
            {
                NativeMethods.SetWindowTopMost(DriverSettings.oForm);
            }

            System.Windows.Forms.Application.Run(DriverSettings.oForm);
        }
    }
    /// <summary>
    /// Combines configuration persisted by Save and Load with runtime state created by the driver.
    /// Only the tag-backed fields survive a save.
    /// </summary>
    public class ScreenRakeDriverSettings : BaseDriverSettings
    {
        public bool FrameLoadComplete;

        public System.Threading.Thread tMainOutputThread;
        /// <summary>
        /// FramesDelayed is set to 0 on initialize and resume; FramesToDelay is set to 2 in
        /// InitializeDriver.
        /// </summary>
        public int FramesDelayed;
        public int FramesToDelay;
        public MultimediaTimer FrameTimer;
        public System.Threading.ManualResetEvent mreWaitForMediaTimer;
        public FrameHelper framehelper;
        public System.Threading.ManualResetEvent mreWaitForScreenRake;
        public System.Threading.ManualResetEvent mreWaitForVP;
        public System.Drawing.Bitmap bmScreenCapped;
        public VPBuffer vpFinal;
        public bool ScreenCapDone;
        public bool VPCalcDone;
        public bool initialized;

        public ScreenRake.Outline oForm;


        /// <summary>
        /// Returns the static delegate, so every instance creates whichever driver RegisterDriver
        /// installed.
        /// </summary>
        public override CreateDriverHandle CreateHandle
        {
            get { return StaticCreateHandle; }
        }


        public string AppToCheckFor;

        public int ScreenRakeX;
        public int ScreenRakeY;

        public int iFrameRate;

        public int ScreenRakeWidth;
        public int ScreenRakeHeight;

        public bool FullScreen;
        public bool ShowOutline;
        public bool KeepOutlineOnTop;

        /// <summary>
        /// Timer period used by InitializeDriver. It is the same value as iFrameRate and is saved
        /// as frame_hold_time.
        /// </summary>
        public int iFrameHoldTime { get { return iFrameRate; } }


        public static CreateDriverHandle StaticCreateHandle { get; set; }


        public ScreenRakeDriverSettings()
        {
            iFrameRate = 200;
            AppToCheckFor = "system";
            ShowOutline = true;
            KeepOutlineOnTop = true;
            DriverName = "Screen Rake Channel";
        }

        /// <summary>
        /// Passes this instance to the registered factory, so the new driver shares these settings.
        /// DriverName is set again after creation.
        /// </summary>
        public override FrameDriver CreateDriver()
        {
            FrameDriver RetVal = CreateHandle.Invoke(this);
            DriverName = "Screen Rake Channel";
            return RetVal;
        }

        /// <summary>
        /// Writes one screen_rake_driver element. The closing SaveTagRoot call with false ends it.
        /// </summary>
        public override void Save(FileInterface.TagReader trReader)
        {
            trReader.SaveTagRoot("screen_rake_driver", true);
            trReader.SaveTag("name", DriverName);
            trReader.SaveTag("rakex", ScreenRakeX.ToString());
            trReader.SaveTag("rakey", ScreenRakeY.ToString());
            trReader.SaveTag("rake_width", ScreenRakeWidth.ToString());
            trReader.SaveTag("rake_height", ScreenRakeHeight.ToString());
            trReader.SaveTag("full_screen", FullScreen.ToString());
            trReader.SaveTag("show_outline", ShowOutline.ToString());
            trReader.SaveTag("keep_on_top", KeepOutlineOnTop.ToString());
            trReader.SaveTag("frame_hold_time", iFrameRate.ToString());
            trReader.SaveTag("app_to_check", AppToCheckFor);
            trReader.SaveTagRoot("screen_rake_driver", false);
        }

        /// <summary>
        /// Reads tags until /screen_rake_driver, an invalid result, or the last tag; the last tag
        /// is still applied. Unknown tags are ignored, and missing ones keep their constructor
        /// defaults.
        /// </summary>
        public override void Load(SignSettingsData Settings, FileInterface.TagReaderDataTypes Reader)
        {
            ssd = Settings;
            bool done = false;
            while (!done)
            {
                done = !Reader.ReadNextTag();
                FileInterface.TagResults results = Reader.Results;
                if (results.ResultValid)
                {
                    if (results.Tag.Equals("/screen_rake_driver")) done = true;
                    else if (results.Tag.Equals("name")) DriverName = results.StringResult;
                    else if (results.Tag.Equals("rakex")) ScreenRakeX = results.IntResult;
                    else if (results.Tag.Equals("rakey")) ScreenRakeY = results.IntResult;
                    else if (results.Tag.Equals("rake_width")) ScreenRakeWidth = results.IntResult;
                    else if (results.Tag.Equals("rake_height")) ScreenRakeHeight = results.IntResult;
                    else if (results.Tag.Equals("full_screen")) FullScreen = results.BoolResult;
                    else if (results.Tag.Equals("keep_on_top")) KeepOutlineOnTop = results.BoolResult;
                    else if (results.Tag.Equals("show_outline")) ShowOutline = results.BoolResult;
                    else if (results.Tag.Equals("frame_hold_time")) iFrameRate = results.IntResult;
                    else if (results.Tag.Equals("app_to_check")) AppToCheckFor = results.StringResult;
                }
                else done = true;
            }
        }
    }

    /// <summary>
    /// Holds fixed byte buffers of 4 bytes per pixel for mapping, cropping and resizing one frame
    /// at a time. All sizes are fixed at construction.
    /// </summary>
    public class SoftwareRender
    {
        private uint[] PixelTable;
        private bool UsePixelTable;
        private FrameHelper framehelper;
        private SignSettingsData ssd;
        private int InputImageWidth;
        private int InputImageHeight;
        private int XOffset;
        private int YOffset;
        private int CroppedWidth;
        private int CroppedHeight;
        private byte[] FinalImageBuffer;
        private byte[] ResizedImageBuffer;
        private byte[] SourceBufferToResize;

        private Thread tFrameResizer;
        private WPFImageResizer _Resizer;

        public SoftwareRender(SignSettingsData settings, int InputWidth, int InputHeight, int xoffset, int yoffset, int croppedwidth, int croppedheight)
        {
            InputImageWidth = InputWidth;
            InputImageHeight = InputHeight;
            XOffset = xoffset;
            YOffset = yoffset;
            CroppedWidth = croppedwidth;
            CroppedHeight = croppedheight;
            ssd = settings;
            // With virtual pixels the buffers are doubled per axis: a 64×32 sign gives 128×64×4 =
            // 32768 bytes instead of 8192.
            if (ssd.LiveSignSettings.VirtualPixel)
            {
                framehelper = new FrameHelper(ssd.PixelWidth * 2, ssd.PixelHeight * 2, 2.3, ssd.aod.iDimmerMax, ssd.aod.iDimmerMinimum, ssd.aod.DimmerReportedMax, ssd.aod.DimmerReportedMin);
                int buffersize = ssd.PixelWidth * 2 * ssd.PixelHeight * 2 * 4;
                FinalImageBuffer = new byte[buffersize];
                ResizedImageBuffer = new byte[buffersize];
            }
            else
            {
                framehelper = new FrameHelper(ssd.PixelWidth, ssd.PixelHeight, 2.3, ssd.aod.iDimmerMax, ssd.aod.iDimmerMinimum, ssd.aod.DimmerReportedMax, ssd.aod.DimmerReportedMin);
                int buffersize = ssd.PixelWidth * ssd.PixelHeight * 4;
                FinalImageBuffer = new byte[buffersize];
                ResizedImageBuffer = new byte[buffersize];
            }

            // The table is shared by reference with the live sign settings. UsePixelTable is set
            // only here, to true.
            PixelTable = ssd.LiveSignSettings.PixelTable;
            UsePixelTable = true;
        }

        /// <summary>
        /// Closes the FrameHelper and ignores any exception the close throws.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                framehelper.Close();
            }
            catch { }
        }

        /// <summary>
        /// Returns the last finished frame and stores Source for the resize step. Array.Copy copies
        /// Result.Length bytes, so Result must not be longer than FinalImageBuffer or it throws.
        /// Source is kept as a reference, not a copy.
        /// </summary>
        public void Run(byte[] Source, ref byte[] Result)
        {
            Array.Copy(FinalImageBuffer, Result, Result.Length);

            SourceBufferToResize = Source;
        }

        /// <summary>
        /// Wraps the source with the FrameHelper's gamma, reverse-gamma and unmanaged frame
        /// pointers, then writes the pixel-mapped result into FinalImageBuffer, which Run returns
        /// on its next call.
        /// </summary>
        private void CalculateVirtualPixels(byte[] Source)
        {
            IntPtr gamma = framehelper.GetGammaPointer();
            IntPtr rev = framehelper.GetReverseGammaPointer();
            IntPtr ptr = framehelper.GetUnmanagedDataFrame();

            


            VPBitmap vpLocal = new VPBitmap(Source, ssd.PixelWidth, ssd.PixelHeight, gamma, ptr, rev);

            ApplyPixelMap(vpLocal, FinalImageBuffer);
        }

        /// <summary>
        /// Each table entry names the source pixel for one output pixel: entry k with value 10
        /// copies sourcebuf[40..43] into Result[4k..4k+3]. Result must hold PixelTable.Length×4
        /// bytes, and each entry must point inside sourcebuf. Without the table, the first
        /// Result.Length bytes are copied straight across.
        /// </summary>
        private void ApplyPixelMap(VPBitmap vpLocal, byte[] Result)
        {
            byte[] sourcebuf = vpLocal.GetRawData();
            if (UsePixelTable)
            {
                int xPixelTable = 0;
                int max = PixelTable.Length;
                while (xPixelTable < max)
                {
                    int i = xPixelTable * 4;
                    uint px = PixelTable[xPixelTable] * 4;

                    Result[i] = sourcebuf[px];
                    Result[i + 1] = sourcebuf[px + 1];
                    Result[i + 2] = sourcebuf[px + 2];
                    Result[i + 3] = sourcebuf[px + 3];
                    xPixelTable++;
                }
            }
            else
            {
                Array.Copy(sourcebuf, Result, Result.Length);
            }
        }
        /// <summary>
        /// The target size matches the buffers chosen in the constructor, doubled when virtual
        /// pixels are on.
        /// </summary>
        private void InitResizer()
        {
            if (ssd.LiveSignSettings.VirtualPixel)
            {
                _Resizer = new WPFImageResizer(CroppedWidth, CroppedHeight, ssd.PixelWidth * 2, ssd.PixelHeight * 2);
            }
            else
            {
                _Resizer = new WPFImageResizer(CroppedWidth, CroppedHeight, ssd.PixelWidth, ssd.PixelHeight);
            }
            
        }

        /// <summary>
        /// Crops only when the input size differs from the crop size. Without a resizer,
        /// ResizedImageBuffer becomes the same array as the source or cropped frame, not a copy.
        /// </summary>
        private void FrameResizeWorker(object o)
        {
            byte[] source = SourceBufferToResize;
            byte[] cropped = null;
            if(InputImageWidth != CroppedWidth || InputImageHeight != CroppedHeight)
            {
                CropFrame(source, ref cropped);
            }else
            {
                cropped = source;
            }

            if (_Resizer != null)
            {
                _Resizer.Resize(cropped, ref ResizedImageBuffer);
            }else
                ResizedImageBuffer = cropped;
        }

        /// <summary>
        /// Wraps both arrays as bitmaps and reads the input starting at (XOffset, YOffset) into
        /// Dest, which is CroppedWidth×CroppedHeight.
        /// </summary>
        private void CropFrame(byte[] SourceFrame, ref byte[] DestFrame)
        {
            VPBitmap Source = new VPBitmap(SourceFrame, InputImageWidth, InputImageHeight);
            VPBitmap Dest = new VPBitmap(DestFrame, CroppedWidth, CroppedHeight);
            Source.GetRectangle(XOffset, YOffset, Dest);
        }

    }


}
