/*
 * Implements a frame driver that plays scheduled message files from a working directory.
 * PVDriverSettings loads and saves its tag section and holds the playback state that PVFrameDriver
 * uses, and RegisterDriver installs the factory that CreateDriver calls. After initialization, a
 * periodic timer and the FrameLoop thread run a handshake. The loop takes a frame from the current
 * message, or moves on to the next scheduled one, and loads it to the controllers; the next tick
 * sends the sync and releases the loop to prepare the following frame. Pausing stops the timer at
 * a tick that finds a frame ready, and shutdown wakes both waits.
 */
using System;
using System.IO;

using System.Threading;




namespace FrameControl.Timing
{
    /// <summary>
    /// Carries a finished byte buffer to event handlers; GetBuffer returns the same array reference
    /// that was passed in.
    /// </summary>
    public class BufferFinishedEventArgs : EventArgs
    {
        byte[] buffer;

        public BufferFinishedEventArgs(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public byte[] GetBuffer()
        {
            return buffer;
        }
    }

    public class PVDriverSettings : BaseDriverSettings
    {
        /// <summary>
        /// Serves as the timer period and, in FrameLoop, is subtracted from frame hold times in
        /// milliseconds.
        /// </summary>
        public int iFrameRate = 33;
       
        
        public string sWorkingDirectory = "\\";

        /// <summary>
        /// Set by FrameLoop once a frame has been loaded to the controllers and cleared by
        /// TimerTick after the sync is sent; it is the handoff between the two threads.
        /// </summary>
        public bool FrameLoadComplete;
        public DateTime dtFrameBirthTime;
        public VPBitmap vpFrameWaitingToLoad;
        public ScheduleBuilder sbTimeline;
        public string sCurrentMessage;
        public int iCurrentMessage;
        public bool NoMessageToPlay;
        public Thread tMainOutputThread;
        public int iFrameHoldTime;
        public MultimediaTimer FrameTimer;
        public ManualResetEvent mreWaitForMediaTimer;
        public MessageBuilder mbLoader;
        public bool initialized;
        PVFolderOption FolderOption;

        public static CreateDriverHandle StaticCreateHandle { get; set; }

        public override CreateDriverHandle CreateHandle
        {
            get { return StaticCreateHandle; }
        }

        public TimeSpan FrameAge
        {
            get { return DateTime.Now - dtFrameBirthTime; }
        }

        /// <summary>
        /// The working directory is reset to the process's current directory whatever path was
        /// loaded. StaticCreateHandle must have been set by PVFrameDriver.RegisterDriver, or
        /// invoking the null delegate throws; DriverName is set only after the driver is built.
        /// </summary>
        public override FrameDriver CreateDriver()
        {
            FrameDriver drivertoreturn;
            try
            {
                sWorkingDirectory = Directory.GetCurrentDirectory();
            }
            catch (Exception) { }
            drivertoreturn = CreateHandle(this);
            DriverName = "PrimeVue Message Channel";
            return drivertoreturn;
        }


        /// <summary>
        /// Writes an opening pv_driver tag, the folder option by enum name and the driver name,
        /// then the closing tag, which is the layout Load reads back.
        /// </summary>
        public override void Save(FileInterface.TagReader trReader)
        {
            trReader.SaveTagRoot("pv_driver", true);
            trReader.SaveTag("path_option", FolderOption.ToString());
            trReader.SaveTag("name", DriverName);
            trReader.SaveTagRoot("pv_driver", false);
        }

        /// <summary>
        /// Reads until "/pv_driver" or an invalid result. Enum.Parse throws on a path_option value
        /// that is not a PVFolderOption name, and only the Default option changes the working
        /// directory here.
        /// </summary>
        public override void Load(SignSettingsData Settings, FileInterface.TagReaderDataTypes Reader)
        {
            ssd = Settings;
            bool bFinished = false;

            while (!bFinished)
            {
                bFinished = !Reader.ReadNextTag();
                FileInterface.TagResults results = Reader.Results;
                if (results.ResultValid)
                {
                    if (results.Tag.Equals("/pv_driver"))
                    {
                        bFinished = true;
                    }
                    else if (results.Tag.Equals("path_option"))
                    {
                        FolderOption = (PVFolderOption)Enum.Parse(typeof(PVFolderOption), results.StringResult);
                        if (FolderOption == PVFolderOption.Default)
                        {
                            sWorkingDirectory = Directory.GetCurrentDirectory();
                        }
                            
                    }
                    else if (results.Tag.Equals("name"))
                    {
                        DriverName = results.StringResult;
                    }
                    
                    
                }
                else
                {
                    bFinished = true;
                }
            }
        }
    }

    public class PVFrameDriver : FrameDriver
    {
        PVDriverSettings DriverSettings;
        
        #region Driver Registering
        /// <summary>
        /// Must run before any PVDriverSettings.CreateDriver call. The handle casts the settings
        /// back and builds a driver that shares that same object.
        /// </summary>
        public static void RegisterDriver()
        {
            PVDriverSettings.StaticCreateHandle = (BaseDriverSettings settings) =>
            {
                return new PVFrameDriver((PVDriverSettings)settings);
            };
        }
        #endregion


        #region constructors
        /// <summary>
        /// Builds its own settings object, which serves as both DriverSettings and CurrentSettings,
        /// with iFrameRate taken from the sign's OutputFrameRate.
        /// </summary>
        public PVFrameDriver(SignSettingsData settings, string path)
        {
            DriverSettings = new PVDriverSettings();
            _OutputStatus = "Message driver not initialized";
            DriverSettings.sWorkingDirectory = path;
            CurrentSettings = DriverSettings;
            CurrentSettings.ssd = settings;
            DriverSettings.initialized = false;
            DriverSettings.iFrameRate = settings.OutputFrameRate;
            

        }

        public PVFrameDriver(PVDriverSettings settings)
        {
            CurrentSettings = settings;
            DriverSettings = settings;
            _OutputStatus = "Message driver not initialized";
            DriverSettings.initialized = false;
        }
        #endregion

        /// <summary>
        /// Sizes the buffer at four bytes per pixel; for example, 192 by 96 pixels gives 73,728
        /// bytes. The timer starts here, before StartDriver creates the frame loop, but its ticks
        /// do nothing until a frame is marked loaded.
        /// </summary>
        protected override void InitializeDriver()
        {
            BufferMaxSize = CurrentSettings.ssd.PixelWidth * CurrentSettings.ssd.PixelHeight * 4;
            
            _OutputStatus = "No Message";
            DriverSettings.NoMessageToPlay = false;
            DriverSettings.iCurrentMessage = 0;
            DriverSettings.dtFrameBirthTime = DateTime.Now;
            DriverSettings.FrameLoadComplete = false;
            // Schedule reinit events from the sign reload the timeline through ReloadSchedule.
            DriverSettings.ssd.LiveSignSettings.sbcEvents.ReInitPeldeRo_Event += new EventHandler(ReloadSchedule);

            DriverSettings.mreWaitForMediaTimer = new ManualResetEvent(false);
            DriverSettings.mreWaitForMediaTimer.Reset();
           
            DriverSettings.sbTimeline = new ScheduleBuilder(null,null,null,DriverSettings.sWorkingDirectory,DriverSettings.sWorkingDirectory);
            DriverSettings.sbTimeline.LoadShedule(DriverSettings.sWorkingDirectory);

            DriverSettings.FrameTimer = new MultimediaTimer();
            DriverSettings.mbLoader = new MessageBuilder((Stream)null,DriverSettings.ssd.PixelWidth,DriverSettings.ssd.PixelHeight,DriverSettings.ssd.LiveSignSettings.VirtualPixel);

            DriverSettings.FrameTimer.Mode = TimerMode.Periodic; 
            DriverSettings.FrameTimer.Period = DriverSettings.iFrameRate;
            DriverSettings.FrameTimer.Resolution = 1;
            DriverSettings.FrameTimer.SynchronizingObject = null;
            
            DriverSettings.FrameTimer.Tick += new EventHandler(TimerTick);
            
            DriverSettings.FrameTimer.Start();

            DriverSettings.initialized = true;
        }

        /// <summary>
        /// Acts only when a frame is loaded. A pending pause takes that slot: the timer stops,
        /// _Paused is set and the waiter in PauseDriver is released, with no sync sent. Otherwise
        /// the sync goes out, the flag clears and FrameLoop is woken to prepare the next frame.
        /// </summary>
        void TimerTick(object sender,  EventArgs e)
        {
            if (DriverSettings.FrameLoadComplete)
            {
                if (_WaitingForPause)
                {
                    _Paused = true;
                    DriverSettings.FrameTimer.Stop();
                    _WaitingForPause = false;
                    _mreWaitForPause.Set();
                }
                else
                {
                    TransmitSync();
                    DriverSettings.FrameLoadComplete = false;
                    DriverSettings.mreWaitForMediaTimer.Set();
                }
            }
        }

        /// <summary>
        /// Restarts the message list from its first entry and reloads the schedule under a lock on
        /// the timeline object.
        /// </summary>
        void ReloadSchedule(object sender, EventArgs e)
        {
            DriverSettings.iCurrentMessage = 0;
            if (DriverSettings.sbTimeline != null)
            {
                lock (DriverSettings.sbTimeline)
                {
                    bool issetupgood = DriverSettings.sbTimeline.LoadShedule(DriverSettings.sWorkingDirectory);
                }
            }
        }
        
        /// <summary>
        /// Does nothing until InitializeDriver has finished. It waits one second, replaces the
        /// loader with one built without a stream, then starts FrameLoop on its own thread.
        /// </summary>
        public override void StartDriver()
        {
            if (DriverSettings.initialized)
            {
                Thread.Sleep(1000);
                DriverSettings.mbLoader = new MessageBuilder((Stream)null,CurrentSettings.ssd.PixelWidth,CurrentSettings.ssd.PixelHeight,CurrentSettings.ssd.LiveSignSettings.VirtualPixel);
                DriverSettings.tMainOutputThread = new Thread(new ParameterizedThreadStart(FrameLoop));
                DriverSettings.tMainOutputThread.Start();
            }
        }

        /// <summary>
        /// Blocks the caller up to 10 seconds until TimerTick honours the request; skipped while
        /// the sign is shutting down.
        /// </summary>
        protected override void PauseDriver()
        {
            if (!DriverSettings.ssd.LiveSignSettings.Shutdown)
            {
                _mreWaitForPause.Reset();
                _WaitingForPause = true;
                _mreWaitForPause.WaitOne(10000);
            }
        }

        /// <summary>
        /// Restarting the timer lets TimerTick send syncs again; FrameLoop checks _Paused on its
        /// next wake.
        /// </summary>
        protected override void ResumeDriver()
        {
            _Paused = false;
            DriverSettings.FrameTimer.Start();
        }

        /// <summary>
        /// Returns a frame to show, a blank frame, or null. Null means a new message was just
        /// loaded and no frame has been taken from it yet, so the caller retries on a later pass. A
        /// loaded frame also sets the hold time and restarts the frame age. When the sign runs
        /// blank, a blank frame is returned without touching the schedule.
        /// </summary>
        VPBitmap GetNextFrame()
        {
            VPBitmap frame = null;
            if (!CurrentSettings.ssd.LiveSignSettings.RunningBlank && DriverSettings.mbLoader != null)
            {
                FrameEdit myedit = new FrameEdit(CurrentSettings.ssd.PixelWidth, CurrentSettings.ssd.PixelHeight,false);
                bool frameloaded = DriverSettings.mbLoader.LoadNextFrameVP(myedit);

                if (frameloaded)
                {
                    
                    DriverSettings.iFrameHoldTime = myedit.GetFrameHoldTime(false);
                    DriverSettings.dtFrameBirthTime = DateTime.Now;

                    byte[] bNewFrameMerged;
                    bNewFrameMerged = DriverSettings.mbLoader.SerialImageVirtualPixelMerged();
                    frame = new VPBitmap(bNewFrameMerged, CurrentSettings.ssd.PixelWidth, CurrentSettings.ssd.PixelHeight);
                }
                else
                {
                    if (frameloaded == false)
                    {
                        bool isapendingmessage = LoadNextMessage();
                        if (!isapendingmessage)
                        {
                            frame = new VPBitmap(CurrentSettings.ssd.PixelWidth, CurrentSettings.ssd.PixelHeight);
                        }
                    }
                }
            }
            else
            {
                bool isapendingmessage = !CurrentSettings.ssd.LiveSignSettings.RunningBlank && LoadNextMessage();
                if (!isapendingmessage)
                {
                    frame = new VPBitmap(CurrentSettings.ssd.PixelWidth, CurrentSettings.ssd.PixelHeight);
                }
              
            }
            return frame;
        }

        /// <summary>
        /// Signals its own event first so the first pass runs at once. It then runs until the sign
        /// shuts down or starts updating, waking on each tick that sends a sync, on its own
        /// retries, or after 10 seconds.
        /// </summary>
        void FrameLoop(object o)
        {

            
           
            DriverSettings.mreWaitForMediaTimer.Set();
            while (!CurrentSettings.ssd.LiveSignSettings.Shutdown && !CurrentSettings.ssd.LiveSignSettings.SignUpdating)
            {
                
                DriverSettings.mreWaitForMediaTimer.WaitOne(10000);
                DriverSettings.mreWaitForMediaTimer.Reset();


                // Work is done only when no loaded frame is still waiting for its sync.
                if (!_Paused && !DriverSettings.FrameLoadComplete)
                {
                    //SIGN POWER LOGIC
                    if (DriverSettings.vpFrameWaitingToLoad != null)
                    {
                        // Moves on once the current frame has been shown for its hold time less
                        // one period, so the next frame is loaded one tick ahead and goes out on
                        // time. For a 3000 ms hold and a 33 ms period, the switch happens after
                        // 2967 ms. Until then the same frame is loaded again for each tick.
                        if (DriverSettings.FrameAge.TotalMilliseconds > DriverSettings.iFrameHoldTime - DriverSettings.iFrameRate)
                        {
                            VPBitmap RequestedNextFrame = GetNextFrame();
                            if (RequestedNextFrame != null)    
                            {
                                DriverSettings.vpFrameWaitingToLoad = RequestedNextFrame;
                                
                                LoadFrameDatatoControllers(DriverSettings.vpFrameWaitingToLoad, FrameEventArgs.DefaultArgs);
                                DriverSettings.FrameLoadComplete = true;
                            }
                            else
                            {
                              
                                //incase there is not another frame, reset the sleep timer...
                                DriverSettings.mreWaitForMediaTimer.Set();
                                // The event is already set, so this sleep is what spaces retries
                                // one output period apart.
                                Thread.Sleep(CurrentSettings.ssd.OutputFrameRate);
                            }
                        }
                        else
                        {
                            LoadFrameDatatoControllers(DriverSettings.vpFrameWaitingToLoad, FrameEventArgs.DefaultArgs);
                            DriverSettings.FrameLoadComplete = true;
                        }
                        
                    }
                    else
                    {
                        // The first pass only fetches a frame without loading it, then retries
                        // after one output period.
                        DriverSettings.vpFrameWaitingToLoad = GetNextFrame();
                        DriverSettings.mreWaitForMediaTimer.Set();
                        Thread.Sleep(CurrentSettings.ssd.OutputFrameRate);
                    }
                    SetHeartBeat();

                    // With nothing scheduled, the waiting frame is loaded and a blank frame is
                    // staged in its place, so the blank goes out on a following pass.
                    if (DriverSettings.NoMessageToPlay)
                    {
                        VPBitmap NewBlankFrame = new VPBitmap(CurrentSettings.ssd.PixelWidth, CurrentSettings.ssd.PixelHeight);
                        Thread.Sleep(CurrentSettings.ssd.OutputFrameRate);
                        LoadFrameDatatoControllers(DriverSettings.vpFrameWaitingToLoad, FrameEventArgs.DefaultArgs);
                        DriverSettings.vpFrameWaitingToLoad = NewBlankFrame;
                        
                        DriverSettings.FrameLoadComplete = true;
                    }
                }
            }
            // The loader is disposed when the loop exits, so its message resources go with the
            // thread.
            if (DriverSettings.mbLoader != null)
            {
                DriverSettings.mbLoader.dispose();
                
                DriverSettings.mbLoader = null;
            }
        }
        

        /// <summary>
        /// Picks the entry at iCurrentMessage, wrapping to 0 past the end, and always advances the
        /// index. For example, with three messages and an index of 3 it loads entry 0 and leaves
        /// the index at 1. It returns true only when a different message file loads. An empty list
        /// or a "$blank$" entry sets NoMessageToPlay, and a name equal to sCurrentMessage rewinds
        /// the loader to its first frame.
        /// </summary>
        bool LoadNextMessage()
        {
            bool bMessageLoadSuccess = false;

            string[] sListOfMessages = DriverSettings.sbTimeline.GetCurrentRunningMessageList();
            if (sListOfMessages == null || sListOfMessages.Length == 0)
            {
                DriverSettings.NoMessageToPlay = true;
            }
            else
            {
                DriverSettings.NoMessageToPlay = false;
                if (!(DriverSettings.iCurrentMessage < sListOfMessages.Length))
                {
                    DriverSettings.iCurrentMessage = 0;
                }
                string tempmessagename = sListOfMessages[DriverSettings.iCurrentMessage];
               if (tempmessagename == "$blank$")
               { _OutputStatus = "No Message scheduled";
               DriverSettings.NoMessageToPlay = true;
               }
               else
               {
                   if (tempmessagename != DriverSettings.sCurrentMessage)
                   {

                       bMessageLoadSuccess = LoadMessage(tempmessagename);
                       if (bMessageLoadSuccess)
                       {
                           _OutputStatus = "Playing: " + tempmessagename;
                       }
                       else
                       {
                           _OutputStatus = "Could not load " + tempmessagename;
                       }

                   }
                   else
                   {
                       DriverSettings.mbLoader.SelectFirstFrameVP();
                   }
               }

            }
            DriverSettings.iCurrentMessage++;
            return bMessageLoadSuccess;
        }

        /// <summary>
        /// Disposes the previous loader before opening the next file, so a failed load leaves no
        /// earlier message playing. The file is opened read-only under the working directory's
        /// messages folder, and its stream goes to the new MessageBuilder without being closed
        /// here. A header frame count of zero or less, or a negative frame count, marks the load as
        /// failed, but the new loader stays assigned.
        /// </summary>
        bool LoadMessage(string sMessageName)
        {

            bool ret = true;


            //clean out old memory
            if (DriverSettings.mbLoader != null)
            {
                DriverSettings.mbLoader.dispose();
            }
            DriverSettings.mbLoader = null;




            Stream MessageStream = null;
            FileStream MessageFilestream = null;
            
            FrameEdit myedit = new FrameEdit(CurrentSettings.ssd.PixelWidth,CurrentSettings.ssd.PixelHeight,false);

            try
            {
                MessageStream = File.Open(DriverSettings.sWorkingDirectory + "\\messages\\" + sMessageName, FileMode.Open, FileAccess.Read, FileShare.Read);
                MessageFilestream = (FileStream)MessageStream;
            }
            catch (Exception)
            {
                ret = false;
                MessageStream = null;
                MessageFilestream = null;
                
            }
            
            if (MessageStream != null)
            {
                DriverSettings.mbLoader = new MessageBuilder(MessageStream,myedit,CurrentSettings.ssd.PixelWidth,CurrentSettings.ssd.PixelHeight,false);
                DriverSettings.mbLoader.DebugLoadHeader();
                int iTemptotalframecountcheck;
                iTemptotalframecountcheck = DriverSettings.mbLoader.GetHeaderFrameNumber();

                if (!(iTemptotalframecountcheck > 0))
                {
                    ret = false;
                }
                

               DriverSettings.mbLoader.LoadFontTablesVP();
                int numberofframes = DriverSettings.mbLoader.GetFrameNumber();
                if (numberofframes < 0)
                {
                    ret = false;
                }
              
            }
            else
            {
                ret = false;
            }
            if (ret)
            {
                
                DriverSettings.mbLoader.SelectFirstFrameVP(); //Get first frame if it exists....
                
            }
            return ret;
        }
        
        /// <summary>
        /// Stops the timer and sets both events, so a blocked PauseDriver caller and the frame loop
        /// wake instead of waiting out their 10-second timeouts; exceptions from setting them are
        /// ignored.
        /// </summary>
        protected override void ShutdownDriver()
        {
            DriverSettings.FrameTimer.Stop();

            try
            {

                _mreWaitForPause.Set();
            }
            catch (Exception) { }

            try
            {
                DriverSettings.mreWaitForMediaTimer.Set();
            }
            catch (Exception) { }
        }

    }


}
