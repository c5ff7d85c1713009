/*
 * Keeps runtime state for one sign: drivers, status flags, temperatures, a message logger and a
 * shared buffer pool. The SignSettingsData given to the constructor is passed on to the BufferPool
 * and, later, to SignBrightnessStats. SignBrightness stays null until CreateSignBrightnessStats is
 * called. Shutdown can only be raised through ShutdownSign, and SignFullBrightnessTest clears
 * itself when read more than 15 minutes after being turned on.
 */
using System;
using System.Collections.Generic;

using FrameControl.Timing;
using System.Drawing;
using System.Drawing.Imaging;
using FrameControl.Networking;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using FrameControl.Networking.PelderoconsoleDevelopment;
using EvlaRen;

namespace FrameControl
{
	public class LiveSettings
	{
		public List<FrameDriver> Drivers = new List<FrameDriver>();
		public UInt32[] PixelTable { get; set; }
		public bool VirtualPixel { get; set; }
		public bool Shutdown { get; private set; }
        public bool UseGlobalFrameSync = true;
        public bool SignUpdating { get; set; }
        public bool RunningBlank { get; set; }
        public bool SignOutputRunning { get; set; }
        public int CurrentTempF { get; set; }
        public int CurrentTempC { get; set; }
        public EasyLogger Messages { get; private set; }

        /// <summary>
        /// AddControllerStatus locks on this list object, so other code that touches it must lock
        /// on the same object to stay in step with those adds.
        /// </summary>
        public List<ControllerStatus> lAllControllersStatus;

        public bool UpdateBootLoader { get; set; }
        public bool CalculatePerFramePixelMap { get; set; }
        public bool PreLoadControllerFrameData = false;
        public int ScreenRake_ScreenNumber = 0;
        public Rectangle ScreenRake_Bounds = new Rectangle();

        public PeldeRoTCPEvents sbcEvents = new PeldeRoTCPEvents();

        public InternetDetectionSourcesManager InternetSources;
        public SignBrightnessStats	SignBrightness { get; private set; }

        public bool ConsoleWindowRepaintNeeded { get; set; }

        private bool _SignFullBrightnessTest;
        public bool SignFullBrightnessTest
        {
            // The reset happens only when the flag is read. Turned on at 10:00 and read at 10:16,
            // the 16 minutes exceed 15 and it returns false; when the flag is off, the MinValue
            // timestamp makes the difference huge, so it stays false.
            get 
            {
                // make sure we default back to normal brightness
                if ((DateTime.Now - TimeSetToFullBright).TotalMinutes > 15)
                {
                    _SignFullBrightnessTest = false;
                }

                return _SignFullBrightnessTest;
            }
            set 
            { 
                if(value == true)
                {
                    TimeSetToFullBright = DateTime.Now;
                }
                else
                {
                    TimeSetToFullBright = DateTime.MinValue;
                }
                _SignFullBrightnessTest = value; 
            }
        }
        private SignSettingsData Parent;
        private DateTime TimeSetToFullBright;

        public BufferPool SignBufferPool;
        /// <summary>
        /// Several members assigned here already have the same values from their initializers; the
        /// constructor simply sets them again.
        /// </summary>
        public LiveSettings(SignSettingsData parent)
		{
			Parent = parent;
            // Setting through the property rather than the backing field also sets
            // TimeSetToFullBright to MinValue.
            SignFullBrightnessTest = false;
            lAllControllersStatus = new List<ControllerStatus>();

			Shutdown = false;
            
            UseGlobalFrameSync = true;

            PreLoadControllerFrameData = false;
            ScreenRake_ScreenNumber = 0;
            ScreenRake_Bounds = new Rectangle();

            sbcEvents = new PeldeRoTCPEvents();
        
            // CurrentTempF starts at -1, while CurrentTempC is never assigned here and keeps 0.
            CurrentTempF = -1;
            Messages = new EasyLogger(false);
            Drivers = new List<FrameDriver>();

            // Parent must be assigned before this line, because BufferPool receives it.
            SignBufferPool = new BufferPool(Parent);
		}


        public void AddControllerStatus(ControllerStatus status)
        {
            lock (lAllControllersStatus)
            {
                lAllControllersStatus.Add(status);
            }

        }

		/// <summary>
		/// Nothing shown sets Shutdown back to false once this has run.
		/// </summary>
		public void ShutdownSign()
		{
			Shutdown = true;
		}
		   
        /// <summary>
        /// Calling this again replaces the earlier stats object with a new one built from the same
        /// Parent.
        /// </summary>
        internal void CreateSignBrightnessStats()
        {
            SignBrightness = new SignBrightnessStats(Parent);
        }
	}
}
