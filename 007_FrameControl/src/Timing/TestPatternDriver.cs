/*
 * Cycles a sign through eight fixed test frames on a dedicated thread. InitializeDriver builds
 * four solid-colour frames and four diagonal-line frames of sign size, and creates the thread
 * without starting it; StartDriver starts it. Each pass calls TransmitSync, advances the frame
 * index with wraparound, and loads that frame for the controllers. The loop blocks on mrePause
 * whenever PauseDriver has asked for a pause, and ResumeDriver and ShutdownDriver set mrePause to
 * let it continue. The settings class persists only the name and the seconds per pattern.
 */
using System.Threading;
using System;
using System.Collections.Generic;

namespace FrameControl.Timing
{
    public class TestPatternDriver : FrameDriver
    {
        TestPatternDriverSettings DriverSettings;

        DateTime dtLastFrameChange;


        /// <summary>
        /// Must run before TestPatternDriverSettings.CreateDriver; until then StaticCreateHandle is
        /// null and Invoke throws.
        /// </summary>
        public static void RegisterDriver()
        {
            TestPatternDriverSettings.StaticCreateHandle = delegate (BaseDriverSettings settings)
            {
                return new TestPatternDriver((TestPatternDriverSettings)settings);
            };
        }

        /// <summary>
        /// Creates its own settings around the sign data. The settings constructor already sets
        /// ssd, and this constructor sets it again.
        /// </summary>
        public TestPatternDriver(SignSettingsData settings) 
        {
            DriverSettings = new TestPatternDriverSettings(settings);
            CurrentSettings = DriverSettings;
            
            DriverSettings.initialized = false;
            _Paused = false;
            _OutputStatus = "Test pattern driver not initialized";

            CurrentSettings.ssd = settings;
        }

        /// <summary>
        /// Takes existing settings, so their ssd must be set before InitializeDriver reads the sign
        /// size from it.
        /// </summary>
        public TestPatternDriver(TestPatternDriverSettings settings)
        {
            DriverSettings = settings;
            CurrentSettings = DriverSettings;

            DriverSettings.initialized = false;
            _OutputStatus = "Test pattern driver not initialized";
        }

        /// <summary>
        /// Created in InitializeDriver and started in StartDriver. A Thread cannot be started
        /// twice, so a second StartDriver call throws ThreadStateException outside the try.
        /// </summary>
        Thread _tFrameTimer;

        protected override void InitializeDriver()
        {
            // mrePause starts unsignaled. The loop waits on it only after a pause request, so it
            // does not hold back the first frames.
            mrePause = new ManualResetEvent(false);
            mrePause.Reset();
            dtLastFrameChange = DateTime.Now;

            // The loop increments the index before loading, so the first frame sent is index 1
            // (Red), and White follows the last line frame.
            DriverSettings.OutputFrameIndex = 0;

            DriverSettings.OutputFrames = new List<VPBuffer>();
            DriverSettings.RedFrame = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.GreenFrame = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.BlueFrame = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.WhiteFrame = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);

            DriverSettings.ColorLinesFrame1 = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.ColorLinesFrame2 = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.ColorLinesFrame3 = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);
            DriverSettings.ColorLinesFrame4 = new VPBuffer(DriverSettings.ssd.PixelWidth, DriverSettings.ssd.PixelHeight);

            DriverSettings.OutputFrames.Add(DriverSettings.WhiteFrame);
            DriverSettings.OutputFrames.Add(DriverSettings.RedFrame);
            DriverSettings.OutputFrames.Add(DriverSettings.GreenFrame);
            DriverSettings.OutputFrames.Add(DriverSettings.BlueFrame);
            DriverSettings.OutputFrames.Add(DriverSettings.ColorLinesFrame1);
            DriverSettings.OutputFrames.Add(DriverSettings.ColorLinesFrame2);
            DriverSettings.OutputFrames.Add(DriverSettings.ColorLinesFrame3);
            DriverSettings.OutputFrames.Add(DriverSettings.ColorLinesFrame4);

            // By CreateFrameColor's byte order, 0x0000FF00 sets byte offset 2 of each pixel to
            // 0xFF and the other three to 0.
            uint clr = 0x0000FF00;
            CreateFrameColor(clr, DriverSettings.BlueFrame);

            clr = 0x00FF0000;
            CreateFrameColor(clr, DriverSettings.GreenFrame);

            // 0xFF000000 sets byte offset 0 of each pixel; 0xFFFFFFFF sets all four bytes.
            clr = 0xFF000000;
            CreateFrameColor(clr, DriverSettings.RedFrame);

            clr = 0xFFFFFFFF;
            CreateFrameColor(clr, DriverSettings.WhiteFrame);

            // Start offsets 0 to 3 shift the lines by one column per frame, so showing the four
            // frames in order makes the lines step sideways.
            CreateDiagColorLines(DriverSettings.ColorLinesFrame1, 0);
            CreateDiagColorLines(DriverSettings.ColorLinesFrame2, 1);
            CreateDiagColorLines(DriverSettings.ColorLinesFrame3, 2);
            CreateDiagColorLines(DriverSettings.ColorLinesFrame4, 3);

            
            _tFrameTimer = new Thread(TimerFire);

            DriverSettings.initialized = true;
            _OutputStatus = "test patterns ready";
        }

        /// <summary>
        /// Splits Color into four bytes and writes them to each pixel as top byte, bits 16–23, bits
        /// 8–15, low byte; 0x00FF0000 writes 0x00, 0xFF, 0x00, 0x00. The loop steps 4 bytes at a
        /// time, so the raw data length must be a multiple of 4.
        /// </summary>
        private void CreateFrameColor(uint Color, VPBuffer FrameBuffer)
        {
            VPBitmap Frame = FrameBuffer.Data;
            uint tmp = Color & 0xFF;
            byte blue = (byte) tmp;
            tmp = (Color >> 8);
            tmp = tmp & 0xFF;
            byte green = (byte) tmp;
            tmp = (Color >> 16);
            tmp = tmp & 0xFF;
            byte red = (byte)tmp;
            tmp = (Color >> 24);
            tmp = tmp & 0xFF;
            byte alpha = (byte)tmp;
            byte[] rawdata = Frame.GetRawData();
            for(int ix = 0; ix < rawdata.Length; ix=ix+4)
            {
                rawdata[ix] = alpha;
                rawdata[ix + 1] = red;
                rawdata[ix + 2] = green;
                rawdata[ix + 3] = blue;
            }
        }

        /// <summary>
        /// Fills the frame with Color, but at the start of each row after the first it rotates the
        /// four byte values one place: offset 0 takes offset 1's value, and offset 3 takes the old
        /// offset 0 value. The pattern repeats every four rows.
        /// </summary>
        private void CreateColorLines(uint Color, VPBitmap Frame)
        {
            uint tmp = Color & 0xFF;
            byte blue = (byte)tmp;
            tmp = (Color >> 8);
            tmp = tmp & 0xFF;
            byte green = (byte)tmp;
            tmp = (Color >> 16);
            tmp = tmp & 0xFF;
            byte red = (byte)tmp;
            tmp = (Color >> 24);
            tmp = tmp & 0xFF;
            byte alpha = (byte)tmp;

            byte[] rawdata = Frame.GetRawData();

            int ix = 0;
            int px = 0;
            while(ix < rawdata.Length)
            {
                // The wrap check runs before the write, so row 0 uses the colour as given.
                if(px>= Frame.Width)
                {
                    px = 0;
                    byte nt = alpha;
                    alpha = red;
                    red = green;
                    green = blue;
                    blue = nt;
                }

                rawdata[ix] = alpha;
                rawdata[ix + 1] = red;
                rawdata[ix + 2] = green;
                rawdata[ix + 3] = blue;

                ix = ix + 4;
                px++;
            }
           

        }

        /// <summary>
        /// Sets every fourth pixel in each row to 0xFFFFFFFF, starting at StartPos and moving one
        /// column right per row, wrapping at 4. With StartPos 1: row 0 sets columns 1, 5, 9…; row 1
        /// sets 2, 6…; row 3 sets 0, 4… Other pixels keep whatever the VPBuffer already holds.
        /// </summary>
        private void CreateDiagColorLines(VPBuffer FrameBuffer, int StartPos)
        {
            VPBitmap Frame = FrameBuffer.Data;
            int x = 0;
            int y = 0;

            int step = 4;
            for(y=0;y<Frame.Height; y++)
            {
                x = StartPos;
                while(x < Frame.Width)
                {
                    Frame.SetPixel(x, y, 0xFFFFFFFF);
                    x += step;
                }
                StartPos++;
                if (StartPos >= step)
                    StartPos = 0;
            }
        }


        /// <summary>
        /// The loop has no sleep of its own. Each pass calls TransmitSync, advances the index,
        /// loads the frame and sets the heartbeat.
        /// </summary>
        private void TimerFire(object o)
        {
            while(!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                // The pause request becomes _Paused here, on the loop thread. The thread then
                // blocks until ResumeDriver or ShutdownDriver sets mrePause.
                if(_WaitingForPause || _Paused)
                {
                    _Paused = true;
                    _WaitingForPause = false;
                    mrePause.WaitOne();
                }

                // Checked again after waking, so a shutdown that happens during a pause sends no
                // further frame.
                if(!DriverSettings.ssd.LiveSignSettings.Shutdown)
                {
                    TransmitSync();


                    DriverSettings.OutputFrameIndex++;
                    dtLastFrameChange = DateTime.Now;


                    // Wraps after the eighth frame: index 8 goes back to 0.
                    if (DriverSettings.OutputFrameIndex >= DriverSettings.OutputFrames.Count)
                        DriverSettings.OutputFrameIndex = 0;

                    LoadFrameDataToControllersGenericBuffer(DriverSettings.OutputFrames[DriverSettings.OutputFrameIndex], FrameEventArgs.DefaultArgs);
                    SetHeartBeat();
                }
            }
        }

        /// <summary>
        /// Only raises the request and unsignals mrePause, without blocking the caller. The loop
        /// stops at its next check, after finishing any frame already in progress.
        /// </summary>
        protected override void PauseDriver()
        {
            if (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                _mreWaitForPause.Reset();
                _WaitingForPause = true;
                _OutputStatus = "Test pattern Paused";
                mrePause.Reset();
            }
        }

        /// <summary>
        /// Clears both flags before setting the event, so the loop does not pause again as soon as
        /// it wakes.
        /// </summary>
        protected override void ResumeDriver()
        {
            _Paused = false;
            _WaitingForPause = false;
            mrePause.Set();
            _OutputStatus = "Test pattern Active!";
        }

        public override void StartDriver()
        {
            if (DriverSettings.initialized)
            {
                _OutputStatus = "Test pattern Started";
                _tFrameTimer.Start();
                
                try
                {
                }
                catch
                {
                    _OutputStatus = "Error starting test pattern driver";
                    DriverSettings.ssd.LiveSignSettings.Messages.AddMessage(_OutputStatus);
                }
            }
        }

        ManualResetEvent mrePause;

        /// <summary>
        /// Releases a loop blocked in a pause. The loop then ends only if the shutdown flag is set.
        /// </summary>
        protected override void ShutdownDriver()
        {
            mrePause.Set();
        }


    }
    /// <summary>
    /// Holds the eight test frames in the order they are cycled, plus the persisted name and
    /// seconds per pattern.
    /// </summary>
    public class TestPatternDriverSettings : BaseDriverSettings
    {
        public override CreateDriverHandle CreateHandle
        {
            get { return StaticCreateHandle; }
        }

        public bool initialized;

        public VPBuffer RedFrame;
        public VPBuffer GreenFrame;
        public VPBuffer BlueFrame;
        public VPBuffer WhiteFrame;
        public VPBuffer ColorLinesFrame1;
        public VPBuffer ColorLinesFrame2;
        public VPBuffer ColorLinesFrame3;
        public VPBuffer ColorLinesFrame4;


        public List<VPBuffer> OutputFrames;
        public int OutputFrameIndex;

        public System.Threading.Timer tFrameTimer;


        /// <summary>
        /// Defaults to 20 and is saved as seconds_per_pattern.
        /// </summary>
        public int SecondsPerPattern;

        public static CreateDriverHandle StaticCreateHandle { get; set; }

        public TestPatternDriverSettings(SignSettingsData settings) 
        {
            DriverName = "test pattern Channel";
            ssd = settings;

            SecondsPerPattern = 20;
        }

        /// <summary>
        /// Passes this instance to the registered factory, then sets DriverName again.
        /// </summary>
        public override FrameControl.Timing.FrameDriver CreateDriver()
        {
            FrameDriver RetVal = CreateHandle.Invoke(this);
            DriverName = "Test pattern Channel";
            return RetVal;
        }


        /// <summary>
        /// Writes one test_pattern_driver element holding the name and seconds per pattern.
        /// </summary>
        public override void Save(FileInterface.TagReader trReader)
        {
            trReader.SaveTagRoot("test_pattern_driver", true);
            trReader.SaveTag("name", DriverName);
            trReader.SaveTag("seconds_per_pattern", SecondsPerPattern.ToString());
            trReader.SaveTagRoot("test_pattern_driver", false);
        }

        /// <summary>
        /// Reads tags until /test_pattern_driver, an invalid result, or the last tag. Unknown tags
        /// are ignored.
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
                    if (results.Tag.Equals("/test_pattern_driver")) done = true;
                    else if (results.Tag.Equals("name")) DriverName = results.StringResult;
                    else if (results.Tag.Equals("seconds_per_pattern")) SecondsPerPattern = results.IntResult;
                }
                else done = true;
            }
        }
    }
}
