/*
 * Captures a rectangle of the desktop, or a configured whole-screen bounds, on a timer-driven
 * cycle and turns each capture into a pooled frame buffer that is loaded to the sign controller. A
 * multimedia timer only sets a manual-reset event. TightFrameLoop waits on that event and on one
 * event from each worker, then starts a virtual-pixel worker on the previous capture and a capture
 * worker for the next frame, so the two run as a pipeline. All cross-thread state lives in
 * DriverSettings: vpFinal, bmScreenCapped, the done flags and FrameLoadComplete. InitializeDriver
 * must run before StartDriver, because StartDriver starts the loop only once initialized is true.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace FrameControl.Timing
{
    public class ScreenRakeDriver : FrameDriver
    {
        /// <summary>
        /// Shared by the timer, frame loop and worker threads; the base class's CurrentSettings
        /// points at the same object.
        /// </summary>
        ScreenRakeDriverSettings DriverSettings;

        #region BitBlt Calc
        /// <summary>
        /// GDI imports used by GetScreenCap to copy display pixels into a bitmap's device context.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 BitBlt(IntPtr hDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC([In] IntPtr hdc);
        #endregion

        /// <summary>
        /// Null when UseOpenCL is off or both device attempts in InitOpenCL fail; vpWorker then
        /// takes the RunSoftware path.
        /// </summary>
        EvlaRen.OpenCL_V12 vpTest;
        System.Diagnostics.Stopwatch swVPTest;
        /// <summary>
        /// Timing accumulators: after dFramesToCalculate processed frames, the average in ms is
        /// written to _OutputStatus and the counters restart.
        /// </summary>
        double dFrameCalcTimeTotal;
        int dFramesCalculated;
        int dFramesToCalculate;
        /// <summary>
        /// One instance is reused for every LoadFrameDataToControllersGenericBuffer call.
        /// </summary>
        FrameEventArgs _EventArgs;

        /// <summary>
        /// Installs a factory on ScreenRakeDriverSettings so a settings object can build its driver
        /// through the settings-based constructor.
        /// </summary>
        public static void RegisterDriver()
        {
            ScreenRakeDriverSettings.StaticCreateHandle = delegate(BaseDriverSettings settings)
            {
                return new ScreenRakeDriver((ScreenRakeDriverSettings)settings);
            };

        }


        /// <summary>
        /// Builds the rake rectangle from the sign settings: offset plus pixel size. With
        /// VirtualPixel the captured area is doubled, so a 64x32 sign captures a 128x64 region.
        /// </summary>
        public ScreenRakeDriver(SignSettingsData settings)
        {
            _EventArgs = new FrameEventArgs(2, 1, 0, 3);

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

            if (settings.LiveSignSettings.VirtualPixel)
            {
                DriverSettings.ScreenRakeWidth = settings.PixelWidth * 2;
                DriverSettings.ScreenRakeHeight = settings.PixelHeight * 2;
            }
        }


        /// <summary>
        /// Uses the supplied settings as they are, so they must already carry ssd and the rake
        /// geometry; _Paused is not set here.
        /// </summary>
        public ScreenRakeDriver(ScreenRakeDriverSettings settings)
        {
            _EventArgs = new FrameEventArgs(2, 1, 0, 3);

            DriverSettings = settings;
            CurrentSettings = DriverSettings;

            DriverSettings.initialized = false;

            _OutputStatus = "Screen Rake driver not initialized";

        }

        protected override void InitializeDriver()
        {
            _OutputStatus = "Screen Rake Ready";

            DriverSettings.FramesDelayed = 0;
            // With FramesToDelay at 2, the first two completed frames are only counted: no sync is
            // sent and no data is loaded until FramesDelayed reaches 2.
            DriverSettings.FramesToDelay = 2;

            // Four bytes per captured pixel, raised to at least sixteen bytes per sign pixel. For
            // a 64x32 sign without VirtualPixel: 64*32*4 = 8192, minimum 64*32*16 = 32768, so
            // 32768 is used.
            BufferMaxSize = DriverSettings.ScreenRakeWidth * DriverSettings.ScreenRakeHeight * 4;

            int iMinNeeded = DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4 * 4;

            if(BufferMaxSize < iMinNeeded)
            {
                BufferMaxSize = iMinNeeded;
            }

            // Placeholder bitmap so the first vpWorker pass has something to process.
            DriverSettings.bmScreenCapped = new Bitmap(DriverSettings.ScreenRakeWidth,DriverSettings.ScreenRakeHeight);

            // Seeds vpFinal so the first frame the loop loads is a real buffer.
            DriverSettings.vpFinal = DriverSettings.ssd.LiveSignSettings.SignBufferPool.GetBuffer("Screen Rake Init");


            // Both flags start true so the loop's first pass starts the workers immediately.
            DriverSettings.ScreenCapDone = true;
            DriverSettings.VPCalcDone = true;


            // The frame helper is sized to the processed frame, which is doubled under
            // VirtualPixel.
            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
            {
                DriverSettings.framehelper = new FrameHelper(DriverSettings.ssd.PixelWidth * 2, DriverSettings.ssd.PixelHeight * 2, 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
            }
            else
            {
                DriverSettings.framehelper = new FrameHelper(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight, 2.3, DriverSettings.ssd.aod.iDimmerMax, DriverSettings.ssd.aod.iDimmerMinimum, DriverSettings.ssd.aod.DimmerReportedMax, DriverSettings.ssd.aod.DimmerReportedMin);
            }

            DriverSettings.framehelper.MaxPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMax;
            DriverSettings.framehelper.MinPhotocellValue = (byte)DriverSettings.ssd.aod.iDimmerMinimum;

            DriverSettings.FrameLoadComplete = false;
            DriverSettings.mreWaitForMediaTimer = new System.Threading.ManualResetEvent(false);
            DriverSettings.mreWaitForMediaTimer.Reset();
            DriverSettings.FrameTimer = new Timing.MultimediaTimer();

            DriverSettings.mreWaitForScreenRake = new System.Threading.ManualResetEvent(false);
            DriverSettings.mreWaitForScreenRake.Reset();
            DriverSettings.mreWaitForVP = new System.Threading.ManualResetEvent(false);
            DriverSettings.mreWaitForVP.Reset();

            // Each tick only sets mreWaitForMediaTimer, so the timer paces the loop without doing
            // work on the timer thread. It starts here, before StartDriver, and early ticks just
            // leave the event set.
            DriverSettings.FrameTimer.Mode = FrameControl.Timing.TimerMode.Periodic;
            DriverSettings.FrameTimer.Period = DriverSettings.iFrameHoldTime;
            DriverSettings.FrameTimer.Resolution = 1;               //accuracy of timer in ms  where 0 is highest accuracy
            DriverSettings.FrameTimer.SynchronizingObject = null;

            DriverSettings.FrameTimer.Tick += new EventHandler(TimerTick);
            DriverSettings.FrameTimer.Start();

            DriverSettings.initialized = true;

            if (DriverSettings.ssd.aod.UseOpenCL)
            {
                InitOpenCL();
            }

            // The outline form gets its own thread because Application.Run blocks for the life of
            // the form.
            if (DriverSettings.ShowOutline)
            {
                //create form to handle display of screen rake and run it on a separate thread
                System.Threading.Thread tWindow = new System.Threading.Thread(CreateWindow);
                tWindow.Start();
            }

            // Used by RunOpenCL and RunSoftware, which run on worker threads started by the frame
            // loop.
            swVPTest = new System.Diagnostics.Stopwatch();
            
            dFramesCalculated = 0;
            dFramesToCalculate = 60;
            dFrameCalcTimeTotal = 0;
        }

        /// <summary>
        /// Builds the lookup tables handed to the OpenCL processor: the helper's 8-to-16-bit table
        /// narrowed to ushort, and an inverse 16-to-8-bit table.
        /// </summary>
        void InitOpenCL()
        {
            uint[] i8to16GammaTable = DriverSettings.framehelper.i8to16GammaTable;
            ushort[] i8to16GammaTableShort = new ushort[i8to16GammaTable.Length];

            for(int i = 0; i<i8to16GammaTable.Length; i++)
            {
                i8to16GammaTableShort[i] = (ushort)i8to16GammaTable[i];
            }


            // For each 16-bit value i, the scan below walks j down from 255 and stops at the first
            // j whose forward value is <= i. If table[200] = 40000 and table[201] = 40500, then i
            // = 40250 maps to 200.
            byte[] Inverted16to8Gamma = new byte[65536];

            for (int i = 0; i < Inverted16to8Gamma.Length; i++)
            {
                byte val = 0;
                ushort val16 = 0;

                bool foundit = false;

                //find the highest 8 bit value who's 16bit convertion is <= i
                for (byte j = byte.MaxValue; j >= byte.MinValue && foundit == false; j--)
                {
                    val16 = i8to16GammaTableShort[j];
                    if (val16 <= i)
                    {
                        foundit = true;
                        val = j;
                    }
                    else
                    {
                        val = j;
                    }
                }

                Inverted16to8Gamma[i] = val;
            }


            // The source size is always twice the sign size, matching the 2x bitmap that vpWorker
            // scales captures to.
            int iSourceSzX = (DriverSettings.ssd.PixelWidth   * 2);
            int iSourceSzY = (DriverSettings.ssd.PixelHeight  * 2);

            //creat array to hold cordinates of screen rake to modulay pixel
            uint[] srMapping = new uint[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight];
            uint iMax = (uint)(srMapping.Length - 1);
            for (int i = 0; i < srMapping.Length; i++)
            {
                srMapping[i] = (uint)i;
            }

            // Tries an NVIDIA device first with the sign's VirtualPixel setting. If that fails, it
            // tries an Intel device with the flag forced to true. If both fail, vpTest stays null
            // and processing falls back to software.
            try
            {
                vpTest = new EvlaRen.OpenCL_V12(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight, iSourceSzX, iSourceSzY,
                     i8to16GammaTableShort, Inverted16to8Gamma, srMapping, DriverSettings.ssd.LiveSignSettings.VirtualPixel, "*NVIDIA*");
            }
            catch
            {
                vpTest = null;
            }

            if (vpTest == null)
            {
                try
                {
                    vpTest = new EvlaRen.OpenCL_V12(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight, iSourceSzX, iSourceSzY,
                         i8to16GammaTableShort, Inverted16to8Gamma, srMapping, true, "*Intel*");

                    _OutputStatus = "Intel Selected";
                }
                catch (Exception)
                {
                    vpTest = null;
                }

            }
        }

        /// <summary>
        /// Runs on the multimedia timer's thread and only releases the frame loop's timer wait.
        /// </summary>
        void TimerTick(object sender, System.EventArgs e)
        {
            DriverSettings.mreWaitForMediaTimer.Set();
        }

        /// <summary>
        /// Blocks the caller for up to 10 seconds until the frame loop reaches a completed frame,
        /// stops the timer and signals. Reset comes before the flag is raised so an earlier Set
        /// cannot release this wait. During shutdown it returns at once.
        /// </summary>
        protected override void PauseDriver()
        {
            //called by master driver if a surface cleares from view
            if (DriverSettings.ssd.LiveSignSettings.Shutdown == false)
            {
                _mreWaitForPause.Reset();
                _WaitingForPause = true;

                _OutputStatus = "Screen Rake Paused";
                _mreWaitForPause.WaitOne(10000);
            }
        }

        /// <summary>
        /// Resetting FramesDelayed means the next two frames after a resume are again skipped
        /// before syncing resumes.
        /// </summary>
        protected override void ResumeDriver()
        {
            //called by master driver when a surface becomes visiable again
            _Paused = false;

            _OutputStatus = "Screen Rake Active";
            DriverSettings.FramesDelayed = 0;
            DriverSettings.FrameTimer.Start();
        }

        /// <summary>
        /// Sleeps one second on the caller's thread before starting the loop thread.
        /// </summary>
        public override void StartDriver()
        {
            if (DriverSettings.initialized == true)
            {
                _OutputStatus = "Screen Rake Started";

                System.Threading.Thread.Sleep(1000);

                //create a new thread to handle timing and run it.
                DriverSettings.tMainOutputThread = new Thread(TightFrameLoop);
                DriverSettings.tMainOutputThread.Start();
            }
        }

        /// <summary>
        /// When not running blank, hands over vpFinal and clears it so the same buffer is not
        /// returned twice; when running blank, a fresh pool buffer is used. Both done flags are
        /// cleared, so they stay false until a worker sets them again.
        /// </summary>
        private VPBuffer GetNextFrame()
        {
            VPBuffer vpReturn = null;

            if(DriverSettings.ssd.LiveSignSettings.RunningBlank == false)
            {
                vpReturn = DriverSettings.vpFinal;
                DriverSettings.vpFinal = null;
            }
            else
            {
                vpReturn = DriverSettings.ssd.LiveSignSettings.SignBufferPool.GetBuffer("Screen Rake frame");
            }

            DriverSettings.VPCalcDone = false;
            DriverSettings.ScreenCapDone = false;

            return vpReturn;
        }

        /// <summary>
        /// Main pipeline loop. Each pass waits up to one second on each of the three events in
        /// turn; the timeouts let it recheck Shutdown and SignUpdating. Phase one closes out a
        /// loaded frame, and phase two starts the next one.
        /// </summary>
        private void TightFrameLoop(object o)
        {
            DriverSettings.mreWaitForVP.Reset();
            DriverSettings.mreWaitForScreenRake.Reset();
            DriverSettings.mreWaitForMediaTimer.Reset();

            while (DriverSettings.ssd.LiveSignSettings.Shutdown == false && DriverSettings.ssd.LiveSignSettings.SignUpdating == false)
            {
                DriverSettings.mreWaitForVP.WaitOne(1000);
                DriverSettings.mreWaitForScreenRake.WaitOne(1000);
                DriverSettings.mreWaitForMediaTimer.WaitOne(1000);

                // Phase one needs a frame loaded on an earlier pass. Pause requests take effect
                // only here, between frames.
                if (DriverSettings.FrameLoadComplete == true && DriverSettings.ScreenCapDone == true && DriverSettings.VPCalcDone == true && _Paused == false)
                {
                    //check flag to see if we need to stop frames
                    if (_WaitingForPause)
                    {
                        _Paused = true;
                        DriverSettings.FrameTimer.Stop();
                        _WaitingForPause = false;
                        _mreWaitForPause.Set();
                        
                    }
                    else
                    {
                        //check to see how delayed it is.
                        if (DriverSettings.FramesDelayed < DriverSettings.FramesToDelay)
                        {
                            // With FramesToDelay at 2, the first two completed frames raise the
                            // count to 1 and then 2; the third and later frames send a sync.
                            DriverSettings.FramesDelayed++;
                        }
                        else
                        {
                            //Send the sync request to the controller and then wait for the timer before sending frame data
                            DriverSettings.mreWaitForMediaTimer.Reset();

                            TransmitSync();

                           
                        }

                        // Clearing this lets phase two below start the next frame in the same
                        // pass.
                        DriverSettings.FrameLoadComplete = false;
                    }
                }

                if (DriverSettings.FrameLoadComplete == false)
                {

                    //check to see if it wants use to STOP creating frames (this can be a semi permanent thing for stuff "behind" other stuff on the sign
                    if (DriverSettings.ssd.LiveSignSettings.Shutdown == false)
                    {
                        if (DriverSettings.ScreenCapDone == true && DriverSettings.VPCalcDone == true)
                        {



                            //prepare a new frame
                            //very important to renew MWE so next time the thread runs it will wait for the VP process to finish
                            DriverSettings.mreWaitForScreenRake.Reset();
                            // Resetting before the workers start makes the next pass's waits block
                            // until each worker sets its event or one second passes.
                            DriverSettings.mreWaitForVP.Reset();

                            VPBuffer vpTmp = null;
                            // Taken before the workers start because both may replace
                            // DriverSettings.vpFinal. The frame loaded now is therefore the one
                            // finished on the previous cycle.
                            vpTmp = DriverSettings.vpFinal;
                            //now create new bitmap based on a whole/cropped screen cap

                            StartVPWorker(DriverSettings.bmScreenCapped);
                            StartScreenCapWorker();

                            //now load the data to the driver controller
                            if (DriverSettings.FramesDelayed >= DriverSettings.FramesToDelay)
                            {
                                // Skipped while frames are still being delayed; FrameLoadComplete
                                // is set anyway so the cycle keeps advancing.
                                LoadFrameDataToControllersGenericBuffer(vpTmp, _EventArgs);
                            }

                            SetHeartBeat();


                            DriverSettings.FrameLoadComplete = true;
                        }
                    }
                }
                else
                {
                    // Reached when a loaded frame was not closed out in phase one, such as while
                    // paused; the loop then idles a second before checking again.
                    Thread.Sleep(1000);
                    //just drop the frame
                }



            }
        }

        /// <summary>
        /// Simpler loop paced only by the timer. Resetting right after the wait means each tick
        /// releases one pass. It relies on GetNextFrame for the buffer.
        /// </summary>
        private void FrameLoop(object o)
        {
            while (DriverSettings.ssd.LiveSignSettings.Shutdown == false && DriverSettings.ssd.LiveSignSettings.SignUpdating == false)
            {
                //bottlenecked here

                DriverSettings.mreWaitForMediaTimer.WaitOne(1000);
                DriverSettings.mreWaitForMediaTimer.Reset();

                //bottlenecked here

                if (_Paused == false && DriverSettings.FrameLoadComplete == false)
                {
                    if (DriverSettings.ScreenCapDone == true && DriverSettings.VPCalcDone == true)
                    {
                        VPBuffer vpBuffer = null;
                        //prepare a new frame

                        vpBuffer = GetNextFrame();

                        //now load the data to the driver controller
                        if (DriverSettings.FramesDelayed >= DriverSettings.FramesToDelay)
                        {
                            LoadFrameDataToControllersGenericBuffer(vpBuffer, _EventArgs);
                        }

                        SetHeartBeat();

                        DriverSettings.FrameLoadComplete = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer, then sets every event so any thread blocked in WaitOne wakes up and
        /// sees Shutdown. Each Set is wrapped on its own so one failure does not skip the rest. The
        /// OpenCL processor is disposed last.
        /// </summary>
        protected override void ShutdownDriver()
        {
            //called only when the driver is requested to shutdown by master driver
            DriverSettings.FrameTimer.Stop();


            try
            {
                DriverSettings.mreWaitForScreenRake.Set();
            }
            catch (Exception)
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
            catch (Exception)
            {

            }


            if (vpTest != null)
            {
                try
                {
                    vpTest.Dispose();
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Each capture runs on a new thread, which sets mreWaitForScreenRake when it finishes.
        /// </summary>
        void StartScreenCapWorker()
        {
            //create a worker to start making a new screen cap
            System.Threading.Thread tWorkerSC = new System.Threading.Thread(GetScreenCap);
            tWorkerSC.Start();


        }

        /// <summary>
        /// The bitmap is passed as the thread's start argument.
        /// </summary>
        void StartVPWorker(Bitmap bmData)
        {
            //create a worker to make a new bitmap
            System.Threading.Thread tWorkerVP = new System.Threading.Thread(vpWorker);
            tWorkerVP.Start(bmData);
        }

        void vpWorker(object o)
        {
            // Work happens only under VirtualPixel with a bitmap. mreWaitForVP is set at the end
            // in every case so the loop is not held for the full timeout. Without VirtualPixel,
            // GetScreenCap sets VPCalcDone instead.
            Bitmap bmLocal = o as Bitmap;

            if (DriverSettings.ssd.LiveSignSettings.VirtualPixel && bmLocal != null)
            {
                int iWidth = DriverSettings.ssd.PixelWidth;
                int iHeight = DriverSettings.ssd.PixelHeight;

                if (DriverSettings.ssd.LiveSignSettings.VirtualPixel)
                {
                    iHeight *= 2;
                    iWidth *= 2;
                }

                //need a bitmap thats 2x the width and height of signsettings
                if (DriverSettings.ssd.LiveSignSettings.Shutdown == false)
                {
                    
                    try
                    {
                        // Scales any capture not already 2x the sign size; with a whole-screen
                        // capture and a 64x32 sign, the bitmap is scaled to 128x64. The bitmap
                        // passed in is disposed after copying.
                        if(bmLocal.Width != iWidth || bmLocal.Height != iHeight)
                        {
                            
                            Bitmap bmTemp = bmLocal;
                            bmLocal = new Bitmap(iWidth, iHeight);

                            //now scale up from the original to the modified
                            Graphics g = Graphics.FromImage(bmLocal);
                            g.CompositingQuality = CompositingQuality.HighSpeed;
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(bmTemp, 0, 0, iWidth, iHeight);
                            g.Dispose();

                            bmTemp.Dispose();
                        }
                       

                        // Uses OpenCL when a device was set up, otherwise software.
                        if (vpTest != null)
                        {
                            RunOpenCL(bmLocal);
                        }
                        else
                        {
                            RunSoftware(bmLocal);
                        }
                    }
                    catch
                    {
                        // Failures are reported as a message, and VPCalcDone is still set below so
                        // the pipeline keeps moving.
                        DriverSettings.ssd.LiveSignSettings.Messages.AddMessage("Error creating virtual pixel process on screen shot!");
                    }

                    // Disposes bmLocal only when it is the scaled copy made above, not the bitmap
                    // passed in.
                    if (!ReferenceEquals(bmLocal, o))
                    {
                        bmLocal.Dispose();
                    }

                    bmLocal = null;

                    //now release the screen cap
                    DriverSettings.VPCalcDone = true;
                }
            }

            DriverSettings.mreWaitForVP.Set();
        }

        /// <summary>
        /// Replaces vpFinal with a fresh pool buffer and times that step. Every dFramesToCalculate
        /// calls it reports the average.
        /// </summary>
        void RunSoftware(Bitmap bmLocal)
        {
            IntPtr ipGammaLUT = DriverSettings.framehelper.GetGammaPointer();
            IntPtr ipReverseGammaLUT = DriverSettings.framehelper.GetReverseGammaPointer();
            IntPtr ipSRMap = DriverSettings.framehelper.GetUnmanagedDataFrame();

            swVPTest.Start();

            DriverSettings.vpFinal = DriverSettings.ssd.LiveSignSettings.SignBufferPool.GetBuffer("Screen Rake software");

            swVPTest.Stop();

            dFrameCalcTimeTotal += swVPTest.ElapsedMilliseconds;
            swVPTest.Reset();
            dFramesCalculated++;

            if (dFramesCalculated == dFramesToCalculate)
            {
                CalcAveragesSoftware();
            }
        }

        void RunOpenCL(Bitmap bmLocal)
        {
            // Copies the bitmap's raw rows into a managed array and unlocks before the timed
            // kernel run, so the bitmap is not kept locked during processing.
            Rectangle r = new System.Drawing.Rectangle(0, 0, bmLocal.Width, bmLocal.Height);

            System.Drawing.Imaging.BitmapData bitmapDataLocal = bmLocal.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmLocal.PixelFormat);

            IntPtr ptr = bitmapDataLocal.Scan0;

            // Stride can exceed width times bytes per pixel because of row padding, so the copied
            // array includes that padding.
            int bytes = bitmapDataLocal.Stride * bmLocal.Height;

            byte[] source_rgba = new byte[bytes];

            System.Runtime.InteropServices.Marshal.Copy(ptr, source_rgba, 0, bytes);

            bmLocal.UnlockBits(bitmapDataLocal);

            // Four bytes per sign pixel: 64x32 gives 8192 bytes.
            byte[] destination_8bit = new byte[DriverSettings.ssd.PixelWidth * DriverSettings.ssd.PixelHeight * 4];

            swVPTest.Start();

            vpTest.Run(source_rgba, ref destination_8bit);

            

            swVPTest.Stop();

            // The result goes into a new pool buffer that becomes vpFinal, which the loop loads on
            // its next cycle.
            DriverSettings.vpFinal = DriverSettings.ssd.LiveSignSettings.SignBufferPool.GetBuffer("Screen Rake OpenCL");
            Array.Copy(destination_8bit, DriverSettings.vpFinal.Data.GetRawData(), destination_8bit.Length);

            // ElapsedMilliseconds is whole milliseconds, so each frame adds an integer amount to
            // the total.
            dFrameCalcTimeTotal += swVPTest.ElapsedMilliseconds;
            swVPTest.Reset();
            dFramesCalculated++;

            if (dFramesCalculated == dFramesToCalculate)
            {
                CalcAveragesOpenCL();
            }
        }

        private void CalcAveragesOpenCL()
        {
            // Divides by the fixed count and rounds to one decimal: 300 ms over 60 frames shows as
            // 5.
            double dAvgTime = dFrameCalcTimeTotal / dFramesToCalculate;
            dFrameCalcTimeTotal = 0;
            dFramesCalculated = 0;
            _OutputStatus = "OpenCL VP: " + Math.Round(dAvgTime, 1).ToString();
        }

        private void CalcAveragesSoftware()
        {
            double dAvgTime = dFrameCalcTimeTotal / dFramesToCalculate;
            dFrameCalcTimeTotal = 0;
            dFramesCalculated = 0;
            _OutputStatus = "Software VP: " + Math.Round(dAvgTime, 1).ToString();
        }

        /// <summary>
        /// method that thread calls to create bitmap
        /// </summary>
        private void GetScreenCap(object o)
        {
            // The bitmap is sized either to the whole-screen bounds or to the rake rectangle,
            // matching the BitBlt branch below.
            int iRakeWidth = DriverSettings.ScreenRakeWidth;
            int iRakeHeight = DriverSettings.ScreenRakeHeight;
            Bitmap bmTestComposition = null;

            if (DriverSettings.ssd.aod.ScreenRakeWholeScreen == true)
            {
                //needs to be screen size
                bmTestComposition = new Bitmap(DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Width, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Height);
            }
            else
            {
                bmTestComposition = new Bitmap(iRakeWidth, iRakeHeight);
            }

            bool bIsGood = false;

            using (Graphics graph = Graphics.FromImage(bmTestComposition))
            {
                try
                {
                    // Opens a device context for the display as the copy source. It is deleted
                    // after the copy, and the bitmap's context is released first.
                    IntPtr test = CreateDC("DISPLAY", null, null, IntPtr.Zero);

                    IntPtr ptrTest = graph.GetHdc();

                    if (DriverSettings.ssd.aod.ScreenRakeWholeScreen == true)
                    {
                        // 0xCC0020 is the GDI SRCCOPY raster operation, a straight pixel copy.
                        int iReturn = BitBlt(ptrTest, 0, 0, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Width, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Height, test, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.X, DriverSettings.ssd.LiveSignSettings.ScreenRake_Bounds.Y, 0xCC0020);
                    }
                    else
                    {
                        int iReturn = BitBlt(ptrTest, 0, 0, iRakeWidth, iRakeHeight, test, DriverSettings.ScreenRakeX, DriverSettings.ScreenRakeY, 0xCC0020);
                    }


                    graph.ReleaseHdc();

                    DeleteDC(test);



                    bIsGood = true;
                }
                catch (Exception)
                {
                    bIsGood = false;
                }
            }

            // Without VirtualPixel the capture goes straight into a new pool buffer as vpFinal,
            // and VPCalcDone is set here because vpWorker does nothing in this mode. A failed
            // capture leaves vpFinal unchanged.
            if (!DriverSettings.ssd.LiveSignSettings.VirtualPixel)
            {
                if (bIsGood == true)
                {
                    //now copy the bitmap into the vpFinal object
                    DriverSettings.vpFinal = DriverSettings.ssd.LiveSignSettings.SignBufferPool.GetBuffer("Screen Rake Cap");
                    DriverSettings.vpFinal.Data.LoadFromBitmap(bmTestComposition);
                }

                bmTestComposition.Dispose();

                //desktop composition must be disabled for this to work properly
                DriverSettings.VPCalcDone = true;
            }
            else
            {
                if (bIsGood == true)
                {
                    // Replaces the bitmap the next cycle's VP worker will process; a failed
                    // capture leaves the previous one in place.
                    DriverSettings.bmScreenCapped = bmTestComposition;
                }
            }

            // Set on every path so the loop's capture wait is released.
            DriverSettings.ScreenCapDone = true;
            DriverSettings.mreWaitForScreenRake.Set();
        }


        /// <summary>
        /// The outline sits one pixel outside the rake on each side: a 128x64 rake at (100,50)
        /// gives a 130x66 form at (99,49). Application.Run keeps this thread busy until the form
        /// closes.
        /// </summary>
        private void CreateWindow()
        {

            int iWidth = DriverSettings.ScreenRakeWidth;
            int iHeight = DriverSettings.ScreenRakeHeight;

            //create form to display screen bits
            DriverSettings.oForm = new FrameControl.Timing.ScreenRake.Outline(DriverSettings.ScreenRakeX - 1, DriverSettings.ScreenRakeY - 1, iWidth + 2, iHeight + 2, DriverSettings.ssd.AppCheck, DriverSettings.ssd.AppStartDelay, DriverSettings.ssd.OverlayWindowOnTop, DriverSettings.ssd);

            if (DriverSettings.ssd.OverlayWindowOnTop == true)
            {
                NativeMethods.SetWindowTopMost(DriverSettings.oForm);
            }

            Application.Run(DriverSettings.oForm);

        }

    }

}
