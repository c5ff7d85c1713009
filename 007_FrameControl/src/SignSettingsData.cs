/*
 * Holds all of one sign's settings and moves them to and from a tag stream through TagReader. Init
 * fills in defaults. LoadConfigFromStream then overwrites them tag by tag and builds derived
 * state: a buffer pool, a calibration table, a fallback driver, the pixel table and brightness
 * stats. SaveSettingsToFile writes the settings back in an order the loader relies on, because
 * some tags are resolved against values read before them. Faces, drivers, web servers, dimmer,
 * Thunderbolt, GARRAVEXApp and peripheral sections each save or load themselves over the same
 * reader. The four gamma tables are recomputed from the gamma exponents every time they are read.
 */
using FileInterface;
using FrameControl.Networking.PelderoconsoleDevelopment;
using FrameControl.Networking.Thunderbolt.Settings;
using FrameControl.Timing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Communications;

using DataEnum;
using FrameControl.Timing.DeckLink;

namespace FrameControl
{
    /// <summary>
    /// The constructor runs Init, so every instance starts fully populated with defaults.
    /// LoadConfigFromStream is then applied to that same instance and overwrites only the tags the
    /// stream contains, so values missing from a file keep their Init defaults.
    /// </summary>
    public class SignSettingsData
    {
        /// <summary>
        /// Built in Init over LiveSignSettings.Messages, so LiveSignSettings must exist first.
        /// Loading a thunderbolt_sign section fills it and switches the live settings to per-frame
        /// pixel mapping.
        /// </summary>
        public Networking.Thunderbolt.Settings.ThunderboltSignSettings ThunderboltSign;
        /// <summary>
        /// The loader assigns only DIS12 or DIS14 here. The gclock and dclock tags are matched
        /// against this controller's valid clock lists, so controller_type has to be read before
        /// them, and the save order keeps it that way.
        /// </summary>
        public ControllerType ControllerType;
        /// <summary>
        /// Backing fields for PixelWidth and PixelHeight. Init writes them directly, which skips
        /// the calibration-buffer allocation in the property setters.
        /// </summary>
        private int iPixelWidth;
        private int iPixelHeight;
        /// <summary>
        /// Init sets 64 wide by 48 high, and nothing else in this class writes these two fields.
        /// </summary>
        public int CabinetPixelWidth;
        public int CabinetPixelHeight;

        /// <summary>
        /// Backing store for Frame_Output_Active. Writing this field directly would skip the
        /// FrameOutput_Changed notification.
        /// </summary>
        private bool _Frame_OutputActive;
        /// <summary>
        /// Fan thresholds in degrees Celsius, exposed read-only through FanOnTempC and FanOffTempC.
        /// Only Init (46 on, 41 off) and the fan_on_temp_c and fan_off_temp_c tags set them.
        /// </summary>
        private int iFanOnTempC;
        private int iFanOffTempC;
        private string sSignName;
        private string sSerialNumber;
        public Boolean ShowOverlayWindow;
        public bool OverlayWindowOnTop;
        private bool bBottom2Top;
        /// <summary>
        /// Board definition behind DisplayBoard. BoardsWide, BoardsHigh and several saved tags read
        /// it, and the displayboard_type tag replaces it with a fresh instance.
        /// </summary>
        private DisplayBoardDef dbDef;
        /// <summary>
        /// Gamma exponents for each colour channel, 2.2 by default. Each one feeds DefineGammaTable
        /// when its table property is read.
        /// </summary>
        private double dGammaRed;
        private double dGammaGreen;
        private double dGammaBlue;
        private double dGammaYellow;
        /// <summary>
        /// Faces in the order they were loaded or added. Saving writes them in the same order, so
        /// GetFace and RemoveFace indices follow file order.
        /// </summary>
        private List<Face> lFaces;
        private int iPacketSize;
        /// <summary>
        /// Init builds this manager with no message queues. Loading an lm100_devices or tcp_devices
        /// section replaces it entirely.
        /// </summary>
        public Networking.DeviceManager PeripheralManager;
        public bool EnableVerboseMode;
        /// <summary>
        /// Advanced option values. Many saved tags are read from its fields, and the loader writes
        /// them back into the same fields.
        /// </summary>
        public AdvancedOptionsData aod;
        private int iOutputFrameRate;
        private bool bScreenRake;
        private int iRakeX;
        private int iRakeY;
        private int iAppStartDelay;
        private string sAppCheck;
        public bool AutoStartApp;
        /// <summary>
        /// Calibration buffer of four bytes per pixel. It is reallocated, and so zeroed, whenever
        /// PixelWidth or PixelHeight is set while both are positive; 64 by 64 gives 16384 bytes.
        /// </summary>
        private byte[] bCalTable;
        public int ListenPortNumber;
        public int NewStyleListenPortNumber;
        public SBCRole Role;
        /// <summary>
        /// Created in Init before PeripheralManager, because the manager's constructor receives it.
        /// </summary>
        public SignSettingsEvents GlobalSignEvents;
        /// <summary>
        /// Filled only through the write-only ErrorMessages and EventMessages properties and read
        /// only when a device section is loaded. They must be assigned before LoadConfigFromStream
        /// to reach the new DeviceManager.
        /// </summary>
        private Queue<string> qErrorMessages;
        private Queue<string> qEventMessages;

        public bool VPDemoMode { get; set; }
        public string SignNotes;
        public bool ManualConsolePosition { get; set; }
        public int ManualConsolePosX { get; set; }
        public int ManualConsolePosY { get; set; }
        public LiveSettings LiveSignSettings;
        /// <summary>
        /// Saved first as file_version. The loader overwrites it with the version it reads, so a
        /// loaded file is written back with its own version string.
        /// </summary>
        public string Version = "2.0";

        public GARRAVEXAppSettings GARRAVEXApp_Settings;

        /// <summary>
        /// LoadConfigFromStream resets these three to a 21-hour start, zero duration and no
        /// suppression before reading. A file without the tags therefore ends with those values
        /// rather than earlier ones.
        /// </summary>
        public TimeSpan StartBlankHour;
        public TimeSpan BlankTimeDuration;
        public bool SuppressEveningBlankMessage;


        public SignWebServerSettings InternalWebServerSettings;
        public SignWebServerSettings ExternalWebServerSettings;

        /// <summary>
        /// Driver settings for the output channels. At save time the first entry decides the screen
        /// rake fields, and loading guarantees at least one entry exists.
        /// </summary>
        public List<BaseDriverSettings> lDriverSettings;

        public bool DisableTemperatureProbe;

        public bool DisableManualGarbageCollection;

        public bool SilentMode;

        public bool Frame_Output_Active
        {
            get { return _Frame_OutputActive; }
            set
            {
                // Keeps the old value so the event fires only on an actual change. Setting true
                // twice raises nothing; switching true to false raises it once.
                bool bSame = _Frame_OutputActive;
                _Frame_OutputActive = value;
                // True exactly when the new value differs from the old one.
                if (!bSame == _Frame_OutputActive)
                {
                    if (FrameOutput_Changed != null)
                        FrameOutput_Changed(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Raised with empty EventArgs after the value flips. Init sets true during construction,
        /// before any handler can be attached, so construction never raises it.
        /// </summary>
        public event EventHandler FrameOutput_Changed;

        public int FanOnTempC { get { return iFanOnTempC; } }

        public int FanOffTempC { get { return iFanOffTempC; } }

        public int PacketSize
        {
            get { return iPacketSize; }

            set { iPacketSize = value; }
        }

        /// <summary>
        /// Counts the Faces list{}
        /// </summary>
        public int FaceCount
        {
            get
            {
                // Stays zero when no face list exists.
                int iReturn = 0;

                if (lFaces != null)
                    iReturn = lFaces.Count;

                return iReturn;
            }
        }

        public int ThunderBoltFaceCount
        {
            get
            {
                int iReturn = 0;
                // Stays zero when no Thunderbolt settings object is present.
                if (ThunderboltSign != null)
                {
                    iReturn = ThunderboltSign.Faces.Count;
                }
                return iReturn;
            }
        }


        public double GammaRed
        {
            get { return dGammaRed; }
            set { dGammaRed = value; }
        }

        public double GammaGreen
        {
            get { return dGammaGreen; }
            set { dGammaGreen = value; }
        }

        public double GammaBlue
        {
            get { return dGammaBlue; }
            set { dGammaBlue = value; }
        }

        public double GammaYellow
        {
            get { return dGammaYellow; }
            set { dGammaYellow = value; }
        }

        /// <summary>
        /// Constant written as device_class; the loader never reads it back.
        /// </summary>
        public string DeviceClass
        {
            get { return "001"; }
        }

        public int OutputFrameRate
        {
            get { return iOutputFrameRate; }
            set
            {
                iOutputFrameRate = value;
            }
        }

        /// <summary>
        /// Constant 10, saved as frame_timer_adjustment. The loader skips that tag, so a file
        /// cannot change it.
        /// </summary>
        public int OutputFrameRateAdjustmentTweak
        {
            get { return 10; }
        }

        public string Name
        {
            get { return sSignName; }
            set { sSignName = value; }
        }

        public string SerialNumber
        {
            get { return sSerialNumber; }
            set { sSerialNumber = value; }
        }

        public Boolean Bottom2Top
        {
            get { return bBottom2Top; }
            set { bBottom2Top = value; }
        }

        /// <summary>
        /// The inverse view of bBottom2Top. Both properties share one field, so setting either
        /// changes the other.
        /// </summary>
        public Boolean Top2Bottom
        {
            get { return !bBottom2Top; }
            set { bBottom2Top = !value; }
        }

        /// <summary>
        /// Numeric form of Top2Bottom: 1 for top-to-bottom, 0 for bottom-to-top.
        /// </summary>
        public int iTop2Bottom
        {
            get
            {
                int iReturn = 0;
                if (Top2Bottom)
                {
                    iReturn = 1;
                }
                return iReturn;
            }
        }

        public DisplayBoardDef DisplayBoard
        {
            get { return dbDef; }
            set { dbDef = value; }
        }

        public int PixelWidth { get { return iPixelWidth; } 
            set 
            { 
                iPixelWidth = value;
                // Allocates only once both dimensions are positive, using whatever the other
                // dimension currently holds. Loading sign_width 128 and then sign_height 96 over
                // Init's 64 by 64 allocates 128*64*4 bytes first, then 128*96*4.
                if (iPixelWidth > 0 && iPixelHeight > 0)
                {
                    bCalTable = new byte[iPixelWidth * iPixelHeight * 4];
                }
            }
        }

        public int PixelHeight 
        { 
            get { return iPixelHeight; }
            set
            {
                iPixelHeight = value;
                if (iPixelWidth > 0 && iPixelHeight > 0)
                {
                    bCalTable = new byte[iPixelWidth * iPixelHeight * 4];
                }
            }
        }

        /// <summary>
        /// Integer division, so partial boards are dropped: 70 pixels over 32-pixel boards gives 2.
        /// It throws if no board definition is set.
        /// </summary>
        public int BoardsWide
        {
            get 
            { 
                return (iPixelWidth / dbDef.Width); 
            }
        }

        public int BoardsHigh
        {
            get 
            { 
                return (iPixelHeight / dbDef.Height); 
            }
        }

        public int AppStartDelay
        {
            get { return iAppStartDelay; }
            set { iAppStartDelay = value; }
        }

        public string AppCheck
        {
            get { return sAppCheck; }
            set { sAppCheck = value; }
        }

        public Boolean ScreenRake
        {
            get { return bScreenRake; }
            set { bScreenRake = value; }
        }

        public int ScreenRakeXOffset
        {
            get { return iRakeX; }
            set { iRakeX = value; }
        }

        public int ScreenRakeYOffset
        {
            get { return iRakeY; }
            set { iRakeY = value; }
        }

        /// <summary>
        /// Write-only. The queue is passed to a DeviceManager only if it is set before a device
        /// section is loaded.
        /// </summary>
        public Queue<string> ErrorMessages
        {
            set { qErrorMessages = value; }
        }

        public Queue<string> EventMessages
        {
            set { qEventMessages = value; }
        }


        /// <summary>
        /// Set in Init, then replaced by a new instance when a dimmer_settings section is loaded.
        /// Save delegates to it.
        /// </summary>
        public DimmerSettings GlobalSignDimmerSettings
        {
            get;
            set;
        }

        public SignSettingsData()
        {
            Init();

        }

        /// <summary>
        /// Puts every setting back to its default, so a second call discards anything already
        /// loaded. The order matters: GlobalSignEvents before PeripheralManager, aod before its
        /// fields are set, LiveSignSettings before the pixel table and ThunderboltSign.
        /// </summary>
        public void Init()
        {
            InternalWebServerSettings = new SignWebServerSettings();
            // The internal server is enabled on port 80 without basic auth.
            InternalWebServerSettings.Port = 80;
            InternalWebServerSettings.EnableWebServer = true;
            InternalWebServerSettings.BasicAuthEnabled = false;

            // The external server starts disabled on port 9090 with basic auth.
            ExternalWebServerSettings = new SignWebServerSettings();
            ExternalWebServerSettings.Port = 9090;
            ExternalWebServerSettings.BasicAuthEnabled = true;
            ExternalWebServerSettings.EnableWebServer = false;

            GlobalSignDimmerSettings = new DimmerSettings();
            SignNotes = "";

            DisableTemperatureProbe = false;
            lDriverSettings = new List<BaseDriverSettings>();
            VPDemoMode = false;
            GARRAVEXApp_Settings = new GARRAVEXAppSettings();
            SilentMode = false;
            
            GlobalSignEvents = new SignSettingsEvents();

            // Goes through the property rather than the field, although no handler can be attached
            // this early.
            Frame_Output_Active = true;

            CabinetPixelHeight = 48;
            CabinetPixelWidth = 64;
            iOutputFrameRate = 33;
            Role = SBCRole.NONE;
            ShowOverlayWindow = true;
            OverlayWindowOnTop = true;
            aod = new AdvancedOptionsData();

            // No message queues yet. The loader builds a new manager with queues if a device
            // section appears.
            PeripheralManager = new Networking.DeviceManager(null, null,GlobalSignEvents);
            // 0 makes LoadConfigFromStream try to read cal_table.sc after parsing.
            aod.iCalBypass = 0;

            lFaces = new List<Face>();
            GammaRed = 2.2;
            GammaGreen = 2.2;
            GammaBlue = 2.2;
            GammaYellow = 2.2;
            iPacketSize = 1400;
            sAppCheck = "GARRAVEXApp";

            AutoStartApp = false;
            iAppStartDelay = 30;
            bScreenRake = false;
            aod.iRedValue = 171;
            aod.iGreenValue = 171;
            aod.iBlueValue = 171;
            aod.iYellowValue = 171;
            aod.BitColor12 = false;

            Name = "Default";
            SerialNumber = "000000";
            iFanOnTempC = 46;
            iFanOffTempC = 41;
            ListenPortNumber = 1772;
            NewStyleListenPortNumber = 9762;
            LiveSignSettings = new LiveSettings(this);
            // The board type chosen here is also the one the loader falls back to for an
            // unrecognised displayboard_type.
            DisplayBoard = new DisplayBoardDef(DisplayBoardType.MBI5025A2_U5V5C_32x32);
            ManualConsolePosition = false;
            ManualConsolePosX = 0;
            ManualConsolePosY = 0;
            // Direct field writes, so bCalTable stays null until PixelWidth or PixelHeight is set
            // through its property.
            iPixelWidth = 64;
            iPixelHeight = 64;
            // Identity pixel map: entry i holds i, so 64 by 64 gives 4096 entries valued 0 to
            // 4095.
            LiveSignSettings.PixelTable = new uint[PixelWidth * PixelHeight];
            for (uint i = 0; i < LiveSignSettings.PixelTable.Length; i++)
            {
                LiveSignSettings.PixelTable[i] = (i);
            }
            // Needs LiveSignSettings.Messages, so it must follow the LiveSettings construction.
            ThunderboltSign = new ThunderboltSignSettings(LiveSignSettings.Messages);
            // Init turns DisableManualGarbageCollection on, while DisableTemperatureProbe,
            // SilentMode and VPDemoMode start off.
            DisableManualGarbageCollection = true;
        }

        /// <summary>
        /// Writes one value to all four bytes of each pixel entry, and the value grows by one per
        /// pixel and wraps after 255. Pixel 0 gets 0,0,0,0, pixel 5 gets 5,5,5,5 and pixel 256 is 0
        /// again. It does nothing while the buffer is null, and the buffer length is always a
        /// multiple of four, so the four writes stay in bounds.
        /// </summary>
        public void DebugFillCalibrationTable()
        {
            byte bColorVal = 0x00;
            int iCnt = 0;
            while (bCalTable != null && iCnt < bCalTable.Length)
            {
                bCalTable[iCnt++] = bColorVal;
                bCalTable[iCnt++] = bColorVal;
                bCalTable[iCnt++] = bColorVal;
                bCalTable[iCnt++] = bColorVal;
                bColorVal++;
            }
        }

        public int[] RedGammaTable
        {
            // A new 256-entry array scaled to 0..65535 is computed on every read, so callers that
            // reuse a table should cache it.
            get { return DefineGammaTable(dGammaRed, 256, 65535); }
        }

        public int[] GreenGammaTable
        {
            get { return DefineGammaTable(dGammaGreen, 256, 65535); }
        }

        public int[] BlueGammaTable
        {
            get { return DefineGammaTable(dGammaBlue, 256, 65535); }
        }

        public int[] YellowGammaTable
        {
            get { return DefineGammaTable(dGammaYellow, 256, 65535); }
        }

        /// <summary>
        /// Joins the four channel tables into 1024 entries: red at 0, green at 256, blue at 512 and
        /// yellow at 768. The fixed size matches four 256-entry tables and has to change if
        /// DefineGammaTable's sizes do.
        /// </summary>
        public int[] GammaTable
        {
            get
            {
                int[] iReturn = new int[1024];
                int[] iRed = RedGammaTable;
                int[] iGreen = GreenGammaTable;
                int[] iBlue = BlueGammaTable;
                int[] iYellow = YellowGammaTable;
                int iCopyToAdd = 0;
                Array.Copy(iRed, 0, iReturn, iCopyToAdd, iRed.Length);
                iCopyToAdd += iRed.Length;
                Array.Copy(iGreen, 0, iReturn, iCopyToAdd, iGreen.Length);
                iCopyToAdd += iGreen.Length;
                Array.Copy(iBlue, 0, iReturn, iCopyToAdd, iBlue.Length);
                iCopyToAdd += iBlue.Length;
                Array.Copy(iYellow, 0, iReturn, iCopyToAdd, iYellow.Length);
                return iReturn;
            }
        }

        /// <summary>
        /// Builds a power-law lookup table. Each index is normalised to 0..1, raised to the gamma
        /// exponent and scaled to MaxSize. With gamma 2.2, 256 entries and MaxSize 65535, index 0
        /// gives 0, index 255 gives 65535, and index 128 gives 128/255 ≈ 0.502, raised to 2.2 ≈
        /// 0.2195, times 65535 ≈ 14386.
        /// </summary>
        private int[] DefineGammaTable(double GammaCurve, int SizeOfIn, int MaxSize)
        {
            int[] iReturn = new int[SizeOfIn];

            double dMaxVal = (double)(MaxSize);
            double dGammedVal = 0;
            double dCurVal = 0;

            for (int i = 0; i < iReturn.Length; i++)
            {
                // Divides by Length-1 so the last index maps to exactly 1.0 and reaches the full
                // MaxSize.
                dCurVal = (double)i / (double)(iReturn.Length - 1);
                dGammedVal = Math.Pow(dCurVal, GammaCurve);
                // The cast truncates toward zero, so each entry is rounded down.
                iReturn[i] = (int)(dGammedVal * dMaxVal);
            }

            return iReturn;
        }

        /// <summary>
        /// Returns null when the list is absent or the index is at or past Count.
        /// </summary>
        public Face GetFace(int index)
        {
            Face fReturn = null;

            if (lFaces != null)
                if (index < lFaces.Count)
                    fReturn = lFaces[index];

            return fReturn;
        }

        /// <summary>
        /// Sets the face's back-reference to these settings after adding it.
        /// </summary>
        public void AddFace(Face f)
        {
            lFaces.Add(f);
            f.SignSettings = this;
        }

        /// <summary>
        /// An index at or past Count is ignored instead of throwing.
        /// </summary>
        public void RemoveFace(int index)
        {
            if ((lFaces != null) && (lFaces.Count > index))
                lFaces.RemoveAt(index);
        }

        /// <summary>
        /// Serialises the current settings into a new memory stream through the same path used for
        /// files. Because saving runs first, the screen rake fields are synchronised from the first
        /// driver as a side effect.
        /// </summary>
        public MemoryStream SettingsStream()
        {
            MemoryStream msReturn = new MemoryStream();
            TagReader trWrite = new TagReader(msReturn);

            SaveSettingsToFile(trWrite);

            return msReturn;
        }

        /// <summary>
        /// Writes every setting as tags inside a server root. The loader relies on several orders
        /// kept here: file_version before the server root, controller_type before gclock and
        /// dclock, those clocks before displayboard_type, and displayboard_type before
        /// displayboard_driver.
        /// </summary>
        public void SaveSettingsToFile(TagReader tgLocal)
        {
            // Before writing, the screen rake fields are copied from the first driver if it is a
            // screen rake driver, and ScreenRake is cleared otherwise. Saving therefore changes
            // this object, and only the first driver is looked at.
            if ((lDriverSettings != null) && (lDriverSettings.Count > 0))
            {
                BaseDriverSettings bds = lDriverSettings[0];
                if (bds is ScreenRakeDriverSettings)
                {
                    ScreenRakeDriverSettings srds = bds as ScreenRakeDriverSettings;
                    ScreenRake = true;
                    ScreenRakeXOffset = srds.ScreenRakeX;
                    ScreenRakeYOffset = srds.ScreenRakeY;
                    
                    aod.ScreenRakeWholeScreen = srds.FullScreen;
                    AppCheck = srds.AppToCheckFor;
                    OutputFrameRate = srds.iFrameRate;
                }
                else
                {
                    ScreenRake = false;
                }
            }

            // Written before the server root because the loader fails a stream whose server tag
            // comes before any file_version.
            tgLocal.SaveTag("file_version", Version);
            tgLocal.SaveTagRoot("server", true);


            // SignNotes is set to an empty string in Init and replaced by the loader, so ToString
            // is called on a string here.
            tgLocal.SaveTag("notes", SignNotes.ToString());
            tgLocal.SaveTag("listen_port_number", ListenPortNumber.ToString());
            tgLocal.SaveTag("new_listen_port_number", NewStyleListenPortNumber.ToString());
            tgLocal.SaveTag("role", Role.ToString());
            tgLocal.SaveTag("sign_name", sSignName);
            tgLocal.SaveTag("sign_serial", SerialNumber);
            tgLocal.SaveTag("enable_verbose_mode", EnableVerboseMode.ToString());
            tgLocal.SaveTag("manual_console_position", ManualConsolePosition.ToString());
            tgLocal.SaveTag("manual_console_position_x", ManualConsolePosX.ToString());
            tgLocal.SaveTag("manual_console_position_y", ManualConsolePosY.ToString());
            tgLocal.SaveTag("overlay_window", ShowOverlayWindow.ToString());
            tgLocal.SaveTag("overlay_window_top", OverlayWindowOnTop.ToString());
            tgLocal.SaveTag("controller_type", ControllerType.ToString());
            tgLocal.SaveTag("sign_color", DisplayBoard.Color.ToString());
            // Once Thunderbolt settings have been loaded, per-frame pixel mapping is on and
            // sign_vp is always saved as false; otherwise the board's virtual-pixel flag is saved
            // in lower case.
            if (LiveSignSettings.CalculatePerFramePixelMap)
            {
                tgLocal.SaveTag("sign_vp", "false");
            }
            else
            {
                tgLocal.SaveTag("sign_vp", DisplayBoard.VirualPixel.ToString().ToLower());
            }
            tgLocal.SaveTag("device_class", DeviceClass);
            tgLocal.SaveTag("sign_width", PixelWidth.ToString());
            tgLocal.SaveTag("sign_height", PixelHeight.ToString());
            tgLocal.SaveTag("packet_size", PacketSize.ToString());
            tgLocal.SaveTag("frame_rate", OutputFrameRate.ToString());
            tgLocal.SaveTag("frame_timer_adjustment", OutputFrameRateAdjustmentTweak.ToString());
            tgLocal.SaveTag("render_to_screen", aod.RenderToScreen.ToString());
            tgLocal.SaveTag("render_to_screen_x", aod.RenderToScreenX.ToString());
            tgLocal.SaveTag("render_to_screen_y", aod.RenderToScreenY.ToString());
            tgLocal.SaveTag("use_opencl", aod.UseOpenCL.ToString());
            tgLocal.SaveTag("screen_rake", ScreenRake.ToString());
            tgLocal.SaveTag("rakex", ScreenRakeXOffset.ToString());
            tgLocal.SaveTag("rakey", ScreenRakeYOffset.ToString());
            tgLocal.SaveTag("screen_rake_monitor_number", aod.ScreenNumberToRake.ToString());
            tgLocal.SaveTag("screen_rake_whole_screen", aod.ScreenRakeWholeScreen.ToString());
            tgLocal.SaveTag("disable_temperature_probe", DisableTemperatureProbe.ToString());
            tgLocal.SaveTag("disable_manual_garbage_collection", DisableManualGarbageCollection.ToString());
            tgLocal.SaveTag("app_check", AppCheck);
            tgLocal.SaveTag("auto_start_app", AutoStartApp.ToString());
            tgLocal.SaveTag("app_delay", AppStartDelay.ToString());
            tgLocal.SaveTag("send_controller_registers", aod.RegisterLoading.ToString());
            // Both tags carry aod.RegisterLoading. The loader ignores send_status_request, so only
            // send_controller_registers restores the value.
            tgLocal.SaveTag("send_status_request", aod.RegisterLoading.ToString());
            tgLocal.SaveTag("manual_dimmer_control", aod.GlobalDimmer.ToString());
            tgLocal.SaveTag("dimmer_max", aod.iDimmerMax.ToString());
            tgLocal.SaveTag("dimmer_min", aod.iDimmerMinimum.ToString());
            tgLocal.SaveTag("dimmer_reported_max", aod.DimmerReportedMax.ToString());
            tgLocal.SaveTag("dimmer_reported_min", aod.DimmerReportedMin.ToString());
            tgLocal.SaveTag("dynamic_power_limit", aod.bDynamicPowerLimit.ToString());
            tgLocal.SaveTag("dpl_red", aod.dDPLRed.ToString());
            tgLocal.SaveTag("dpl_green", aod.dDPLGreen.ToString());
            tgLocal.SaveTag("dpl_blue", aod.dDPLBlue.ToString());
            tgLocal.SaveTag("dpl_yellow", aod.dDPLYellow.ToString());
            tgLocal.SaveTag("dpl_black", aod.dDPLBlack.ToString());
            tgLocal.SaveTag("dpl_white", aod.dDPLWhite.ToString());
            tgLocal.SaveTag("dpl_target", aod.dDPLTargetCurrent.ToString());
            tgLocal.SaveTag("feedback", aod.Feedback.ToString());
            tgLocal.SaveTag("feedback_timespan", aod.FeedbackTimespan.ToString());
            tgLocal.SaveTag("suppress_evening_blank_message", SuppressEveningBlankMessage.ToString());
            // Written in hours, so a 21:00 start is stored as 21 and a three-hour blank as 3.
            tgLocal.SaveTag("start_blank_hour_military", StartBlankHour.TotalHours.ToString());
            tgLocal.SaveTag("blank_time_duration_hours", BlankTimeDuration.TotalHours.ToString());
            tgLocal.SaveTag("email_enabled", aod.bFeedbackEmail.ToString());
            // One email_to tag per address. The loader appends each to the address list in file
            // order.
            for (int i = 0; i < aod.FeedbackToEmailAddress.Count; i++)
            {
                tgLocal.SaveTag("email_to", aod.FeedbackToEmailAddress[i]);
            }
            tgLocal.SaveTag("email_port", aod.iFeedbackEmailPort.ToString());
            tgLocal.SaveTag("email_host", aod.FeedbackEmailHost);
            tgLocal.SaveTag("email_username", aod.FeedbackEmailUsername);
            tgLocal.SaveTag("email_password", aod.FeedbackEmailPassword);
            tgLocal.SaveTag("email_from", aod.FeedbackEmailFrom);
            tgLocal.SaveTag("email_ssl", aod.bFeedbackSSL.ToString());
            // Stored in seconds. On load, values of 900 or less come back as 900.
            tgLocal.SaveTag("email_frequency", aod.EmailReportFrequency.TotalSeconds.ToString());
            tgLocal.SaveTag("email_cable_test_threshold",aod.CableStatusThreshold.ToString());
            tgLocal.SaveTag("auto_config_refresh",aod.AutoConfigRefresh.ToString());
            tgLocal.SaveTag("config_refresh_timeout", aod.ConfigRefreshTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("web_cam_uri", aod.WebCamURI);
            tgLocal.SaveTag("web_cam_attachment_enabled", aod.WebCamPictureEnabled.ToString());

            // The GARRAVEXApp settings write their own tags here inside the server root. The
            // loader reads the dbcappfreezecheck tags back into that object.
            GARRAVEXApp_Settings.SaveSettingsToFile(tgLocal);

            tgLocal.SaveTag("reset_internet_power_timeout", aod.ResetInternetPowerTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("calbypass", aod.iCalBypass.ToString());
            tgLocal.SaveTag("12bitcolor", aod.i12BitColor.ToString());
            // Saved before displayboard_type because the loader applies the clocks when it builds
            // the board definition.
            tgLocal.SaveTag("gclock", DisplayBoard.ActualGClock.ToString());
            tgLocal.SaveTag("dclock", DisplayBoard.AcutalDataClock.ToString());
            tgLocal.SaveTag("controller_packet_ack", aod.ControllerDataACKEnabled.ToString());
            tgLocal.SaveTag("gclock_doubler",aod.GClockDoublerEnabled.ToString());
            tgLocal.SaveTag("mbi_red_cfg", aod.iRedValue.ToString());
            tgLocal.SaveTag("mbi_green_cfg", aod.iGreenValue.ToString());
            tgLocal.SaveTag("mbi_blue_cfg", aod.iBlueValue.ToString());
            tgLocal.SaveTag("mbi_yellow_cfg", aod.iYellowValue.ToString());
            tgLocal.SaveTag("sbc_reset_timeout", aod.PCReset.ToString());
            tgLocal.SaveTag("cable_left_to_right", DisplayBoard.DataLeft2Right.ToString());
            tgLocal.SaveTag("cable_top_to_bottom", Top2Bottom.ToString());
            tgLocal.SaveTag("fan_on_temp_c", iFanOnTempC.ToString());
            tgLocal.SaveTag("fan_off_temp_c", iFanOffTempC.ToString());
            tgLocal.SaveTag("board_width", DisplayBoard.Width.ToString());
            tgLocal.SaveTag("board_height", DisplayBoard.Height.ToString());
            tgLocal.SaveTag("displayboard_type", DisplayBoard.DisplayBoard.ToString());
            // Must follow displayboard_type, since loading that tag creates a new board definition
            // that would drop a driver set before it.
            tgLocal.SaveTag("displayboard_driver", DisplayBoard.Driver.ToString());
            tgLocal.SaveTag("gamma_red", GammaRed.ToString());
            tgLocal.SaveTag("gamma_green", GammaGreen.ToString());
            tgLocal.SaveTag("gamma_blue", GammaBlue.ToString());
            tgLocal.SaveTag("gamma_yellow", GammaYellow.ToString());
            tgLocal.SaveTag("parallel_output", aod.ParallelOutput.ToString());
            tgLocal.SaveTag("throttle_byte_delay", aod.ByteNanosecondDelay.ToString());
            tgLocal.SaveTag("throttle_enabled", aod.ThrottleEnabled.ToString());
            tgLocal.SaveTag("broadcast_frame_sync", aod.BroadcastFrameSync.ToString());
            tgLocal.SaveTag("vp_demo_mode", VPDemoMode.ToString());

            GlobalSignDimmerSettings.Save(tgLocal);

            // Each web server writes its settings inside its own named root.
            tgLocal.SaveTagRoot("internal_web", true);
            InternalWebServerSettings.Save(tgLocal);
            tgLocal.SaveTagRoot("internal_web", false);

            tgLocal.SaveTagRoot("external_web", true);
            ExternalWebServerSettings.Save(tgLocal);
            tgLocal.SaveTagRoot("external_web", false);


            // The channels section is written only when drivers exist. The loader then builds a
            // fallback driver.
            if (lDriverSettings.Count > 0)
            {
                tgLocal.SaveTagRoot("channels", true);
                foreach (BaseDriverSettings bScanDriver in lDriverSettings)
                {
                    bScanDriver.Save(tgLocal);
                }
                tgLocal.SaveTagRoot("channels", false);
            }

            // The Thunderbolt section is always written, so loading this file back sets per-frame
            // pixel mapping if ThunderboltSign.Save emits a thunderbolt_sign tag.
            ThunderboltSign.Save(tgLocal);

            // Faces write themselves in list order, then the peripheral devices, and the server
            // root is closed last.
            int iCounter = 0;
            if (lFaces != null)
                while (iCounter < lFaces.Count)
                    lFaces[iCounter++].SaveToConfigStream(tgLocal);
            PeripheralManager.SaveDevices(tgLocal);
            tgLocal.SaveTagRoot("server",false);
        }

        /// <summary>
        /// Reads tags until /server, an invalid result or the end of the stream, and applies each
        /// one to this object. It returns false only when a server tag appears before file_version;
        /// other unknown tags are skipped. Afterwards it builds the buffer pool, tries to load the
        /// calibration file, adds a default driver if none was read, rebuilds the pixel table and
        /// creates brightness stats. cge, when given, is copied into each loaded face.
        /// </summary>
        public bool LoadConfigFromStream(TagReader trConfig, ConfigGUIElements cge)
        {
            // bReturn only records that file_version was seen. The method returns bLoadSucceeded
            // instead.
            bool bReturn = false;
            bool bEndOfTagStream = false;


            object[] oValues = null;
            bool bEnterIntoServer = false;
            bool bLoadSucceeded = true;
            bool bCable_Left_To_Right = false;
            bool bInChannels = false;
            TagReaderDataTypes trdtReader = new TagReaderDataTypes(trConfig);
            Boolean bColor = false;

            Boolean bVp = false;
            int iCabinetWidth = 0;
            int iCabinetHeight = 0;
            ClockSpeed csGClock = ClockSpeed._5MHz;
            ClockSpeed csDClock = ClockSpeed._5MHz;
            DisplayBoardDriver dbd = DisplayBoardDriver.None;

            // Reset before reading so these take defaults when the file has no blank tags.
            StartBlankHour = TimeSpan.FromHours(21);
            BlankTimeDuration = TimeSpan.FromHours(0);
            SuppressEveningBlankMessage = false;

            while (!bEndOfTagStream)
            {
                // When ReadNextTag reports the end, the results it left are still examined once
                // before the loop stops.
                bEndOfTagStream = !trdtReader.ReadNextTag();
                TagResults results = trdtReader.Results;
                if (results.ResultValid)
                {
                    // This first chain works at any depth: it ends on /server, checks the version
                    // order on server, and takes notes and file_version wherever they appear.
                    if ( results.Tag.Equals("/server") ) 
                    {
                        bEndOfTagStream = true;
                    }
                    else if ( results.Tag.Equals("server"))
                    {
                        bEnterIntoServer = true;
                        // A server tag before any file_version stops reading and makes the method
                        // return false. The work after the loop still runs.
                        if (!bReturn)
                        {
                            // If we see the server tag before a file version tag, return false and exit.
                            bEndOfTagStream = true;
                            bLoadSucceeded = false;
                        }
                    }
                    else if (results.Tag.Equals("notes"))
                    {
                        SignNotes = results.StringResult;
                    }
                    else if (results.Tag.Equals("file_version"))
                    {
                        bReturn = true;
                        Version = results.StringResult;
                    }
                    // Everything else is read only after the server tag has been seen. The server
                    // tag itself also passes through this chain but matches nothing.
                    if (bEnterIntoServer)
                    {
                        // The flag is never cleared, so once channels is seen, driver tags
                        // anywhere later in the stream are accepted.
                        if ( results.Tag.Equals("channels") ) {
                            bInChannels = true;
                        } else if ( bInChannels && results.Tag.Equals("pv_driver")) {
                            PVDriverSettings pvds = new PVDriverSettings();

                            // The driver object gets the same reader, and this loop resumes from
                            // wherever the reader stands when Load returns.
                            pvds.Load(this, trdtReader);

                            lDriverSettings.Add(pvds);
                        } else if (bInChannels && results.Tag.Equals("decklink_driver"))
                        {
                            DeckLinkDriverSettings dldds = new DeckLinkDriverSettings();

                            dldds.Load(this,trdtReader);

                            lDriverSettings.Add(dldds);
                        } else if (bInChannels && results.Tag.Equals("screen_rake_driver"))
                        {
                            ScreenRakeDriverSettings srds = new ScreenRakeDriverSettings();

                            srds.Load(this, trdtReader);

                            lDriverSettings.Add(srds);
                        } else if (bInChannels && results.Tag.Equals("dxgi_capture_driver"))
                        {
                            DesktopOutputDriverSettings dxgi = new DesktopOutputDriverSettings(this);

                            dxgi.Load(this, trdtReader);

                            lDriverSettings.Add(dxgi);
                        } else if (bInChannels && results.Tag.Equals("test_pattern_driver"))
                        {
                            TestPatternDriverSettings tpds = new TestPatternDriverSettings(this);

                            tpds.Load(this, trdtReader);

                            lDriverSettings.Add(tpds);
                        } else if (results.Tag.Equals("listen_port_number"))
                        {
                            ListenPortNumber = results.IntResult;
                        } else if (results.Tag.Equals("new_listen_port_number"))
                        {
                            NewStyleListenPortNumber = results.IntResult;
                        } else if (results.Tag.Equals("sign_width"))
                        {
                            // Goes through the property, so the calibration buffer is reallocated
                            // with whatever height is current.
                            PixelWidth = results.IntResult;
                        } else if (results.Tag.Equals("sign_height"))
                        {
                            PixelHeight = results.IntResult;
                        } else if (results.Tag.Equals("sign_name"))
                        {
                            Name = results.StringResult;
                        } else if (results.Tag.Equals("enable_verbose_mode"))
                        {
                            EnableVerboseMode = results.BoolResult;
                            // Verbose logging on the message log follows the loaded flag straight
                            // away.
                            LiveSignSettings.Messages.LogVerboseMessages = EnableVerboseMode;
                        } else if (results.Tag.Equals("sign_color"))
                        {
                            bColor = results.BoolResult;
                        } else if (results.Tag.Equals("sign_serial"))
                        {
                            SerialNumber = results.StringResult;
                        } else if (results.Tag.Equals("manual_console_position"))
                        {
                            ManualConsolePosition = results.BoolResult;
                        } else if (results.Tag.Equals("manual_console_position_x"))
                        {
                            ManualConsolePosX = results.IntResult;
                        } else if (results.Tag.Equals("manual_console_position_y"))
                        {
                            ManualConsolePosY = results.IntResult;
                        } else if (results.Tag.Equals("sign_vp"))
                        {
                            bVp = results.BoolResult;
                            // Only the live settings take this value. The board definition's own
                            // virtual-pixel flag is not changed here.
                            LiveSignSettings.VirtualPixel = bVp;
                        } else if (results.Tag.Equals("packet_size"))
                        {
                            PacketSize = results.IntResult;
                        } else if (results.Tag.Equals("frame_rate"))
                        {
                            // Written to the field directly. The frame_timer_adjustment tag that
                            // follows is read and discarded because the tweak is a constant.
                            iOutputFrameRate = results.IntResult;
                        } else if (results.Tag.Equals("frame_timer_adjustment")) { } else if (results.Tag.Equals("render_to_screen"))
                        {
                            aod.RenderToScreen = results.BoolResult;
                        } else if (results.Tag.Equals("render_to_screen_x"))
                        {
                            aod.RenderToScreenX = results.IntResult;
                        } else if (results.Tag.Equals("render_to_screen_y"))
                        {
                            aod.RenderToScreenY = results.IntResult;
                        } else if (results.Tag.Equals("screen_rake"))
                        {
                            bScreenRake = results.BoolResult;
                        } else if (results.Tag.Equals("screen_rake_monitor_number"))
                        {
                            aod.ScreenNumberToRake = results.IntResult;
                        } else if (results.Tag.Equals("screen_rake_whole_screen"))
                        {
                            aod.ScreenRakeWholeScreen = results.BoolResult;
                        } else if (results.Tag.Equals("use_opencl")) { 
                            aod.UseOpenCL = results.BoolResult;
                        } else if (results.Tag.Equals("rakex"))
                        {
                            iRakeX = results.IntResult;
                        } else if (results.Tag.Equals("rakey"))
                        {
                            iRakeY = results.IntResult;
                        } else if (results.Tag.Equals("app_check"))
                        {
                            AppCheck = results.StringResult;
                        } else if (results.Tag.Equals("auto_start_app"))
                        {
                            AutoStartApp = results.BoolResult;
                        } else if (results.Tag.Equals("app_delay"))
                        {
                            iAppStartDelay = results.IntResult;
                        } else if (results.Tag.Equals("send_controller_registers"))
                        {
                            // send_status_request, next, is accepted but its value is dropped.
                            aod.RegisterLoading = results.BoolResult;
                        } else if (results.Tag.Equals("send_status_request")) { }
                        else if (results.Tag.Equals("manual_dimmer_control"))
                        {
                            aod.GlobalDimmer = results.BoolResult;
                        } else if (results.Tag.Equals("dimmer_max"))
                        {
                            aod.iDimmerMax = results.IntResult;
                        } else if (results.Tag.Equals("dimmer_min"))
                        {
                            aod.iDimmerMinimum = results.IntResult;
                        } else if (results.Tag.Equals("dimmer_reported_max"))
                        {
                            aod.DimmerReportedMax = results.IntResult;
                        } else if (results.Tag.Equals("dimmer_reported_min"))
                        {
                            aod.DimmerReportedMin = results.IntResult;
                        } else if (results.Tag.Equals("dynamic_power_limit"))
                        {
                            aod.bDynamicPowerLimit = results.BoolResult;
                        } else if (results.Tag.Equals("dpl_red"))
                        {
                            aod.dDPLRed = results.DoubleResult;
                        } else if (results.Tag.Equals("dpl_green"))
                        {
                            aod.dDPLGreen = results.DoubleResult;
                        } else if (results.Tag.Equals("dpl_blue"))
                        {
                            aod.dDPLBlue = results.DoubleResult;
                        } else if (results.Tag.Equals("dpl_black"))
                        {
                            aod.dDPLBlack = results.DoubleResult;
                        } else if (results.Tag.Equals("dpl_yellow"))
                        {
                            aod.dDPLYellow = results.DoubleResult;
                        } else if (results.Tag.Equals("dpl_white"))
                        {
                            aod.dDPLWhite = results.DoubleResult;
                        } else if (results.Tag.Equals("dpl_target"))
                        {
                            aod.dDPLTargetCurrent = results.DoubleResult;
                        } else if (results.Tag.Equals("feedback"))
                        {
                            aod.Feedback = results.BoolResult;
                        } else if (results.Tag.Equals("feedback_timespan"))
                        {
                            aod.FeedbackTimespan = results.IntResult;
                        } else if (results.Tag.Equals("suppress_evening_blank_message")) {
                            SuppressEveningBlankMessage = results.BoolResult;
                        } else if (results.Tag.Equals("start_blank_hour_military")) {
                            // Hours come back as whole numbers through IntResult; 21 becomes a
                            // TimeSpan of 21 hours.
                            StartBlankHour = TimeSpan.FromHours(results.IntResult);
                        } else if (results.Tag.Equals("blank_time_duration_hours")) {
                            BlankTimeDuration = TimeSpan.FromHours(results.IntResult);
                        } else if (results.Tag.Equals("email_enabled"))
                        {
                            aod.bFeedbackEmail = results.BoolResult;
                        } else if (results.Tag.Equals("email_port"))
                        {
                            aod.iFeedbackEmailPort = results.IntResult;
                        } else if (results.Tag.Equals("email_host"))
                        {
                            aod.FeedbackEmailHost = results.StringResult;
                        } else if (results.Tag.Equals("email_username"))
                        {
                            aod.FeedbackEmailUsername = results.StringResult;
                        } else if (results.Tag.Equals("email_password"))
                        {
                            aod.FeedbackEmailPassword = results.StringResult;
                        } else if (results.Tag.Equals("email_to"))
                        {
                            // Appended to the existing list, so addresses already present stay and
                            // the list grows with every load into the same object.
                            aod.FeedbackToEmailAddress.Add(results.StringResult);
                        } else if (results.Tag.Equals("email_from"))
                        {
                            aod.FeedbackEmailFrom = results.StringResult;
                        } else if (results.Tag.Equals("email_ssl"))
                        {
                            aod.bFeedbackSSL = results.BoolResult;
                        } else if (results.Tag.Equals("email_frequency"))
                        {
                            // Enforces a 900-second minimum: 600 becomes 900, 900 stays 900
                            // through the else branch, and 3600 is kept.
                            TimeSpan tsEmailFreq = TimeSpan.FromSeconds(results.IntResult);
                            if (tsEmailFreq.TotalSeconds > 900)
                            {
                                aod.EmailReportFrequency = tsEmailFreq;
                            }
                            else
                            {
                                aod.EmailReportFrequency = TimeSpan.FromSeconds(900);
                            }
                        }
                        else if (results.Tag.Equals("email_cable_test_threshold"))
                        {
                            aod.CableStatusThreshold = results.IntResult;
                        }
                        else if (results.Tag.Equals("web_cam_uri"))
                        {
                            aod.WebCamURI = results.StringResult;
                        }
                        else if (results.Tag.Equals("web_cam_attachment_enabled"))
                        {
                            aod.WebCamPictureEnabled = results.BoolResult;
                        }
                        else if (results.Tag.Equals("calbypass"))
                        {
                            aod.iCalBypass = results.IntResult;
                        } else if (results.Tag.Equals("12bitcolor"))
                        {
                            aod.i12BitColor = results.IntResult;
                        } else if (results.Tag.Equals("gclock"))
                        {
                            // Finds the stored clock by comparing its text with each valid clock's
                            // ToString for the current controller type. No match, or another
                            // controller type, leaves the 5 MHz default. The value reaches the
                            // board only when displayboard_type is read later.
                            int iCounter = 0;
                            bool bFound = false;
                            if (ControllerType == ControllerType.DIS12)
                            {
                                while (!bFound && (iCounter < DIS12Controller.ValidGClocks.Count))
                                {
                                    if (DIS12Controller.ValidGClocks[iCounter].ToString().Equals(results.StringResult))
                                    {
                                        bFound = true;
                                        csGClock = DIS12Controller.ValidGClocks[iCounter];
                                    }
                                    iCounter++;
                                }
                            }
                            else if (ControllerType == ControllerType.DIS14)
                            {
                                while (!bFound && (iCounter < DIS14Controller.ValidGClocks.Count))
                                {
                                    if (DIS14Controller.ValidGClocks[iCounter].ToString().Equals(results.StringResult))
                                    {
                                        bFound = true;
                                        csGClock = DIS14Controller.ValidGClocks[iCounter];
                                    }
                                    iCounter++;
                                }
                            }


                        } else if (results.Tag.Equals("dclock"))
                        {
                            // Same lookup as gclock against the controller's valid data clocks.
                            // For types other than DIS12 and DIS14 the switch does nothing and the
                            // 5 MHz default stays.
                            int iCounter = 0;
                            bool bFound = false;
                            switch (ControllerType)
                            {
                                case ControllerType.DIS12:
                                    while (!bFound && (iCounter < DIS12Controller.ValidDataClocks.Count))
                                    {
                                        if (DIS12Controller.ValidDataClocks[iCounter].ToString().Equals(results.StringResult))
                                        {
                                            bFound = true;
                                            csDClock = DIS12Controller.ValidDataClocks[iCounter];
                                        }
                                        iCounter++;
                                    }
                                    break;
                                case ControllerType.DIS14:
                                    while (!bFound && (iCounter < DIS14Controller.ValidDataClocks.Count))
                                    {
                                        if (DIS14Controller.ValidDataClocks[iCounter].ToString().Equals(results.StringResult))
                                        {
                                            bFound = true;
                                            csDClock = DIS14Controller.ValidDataClocks[iCounter];
                                        }
                                        iCounter++;
                                    }
                                    break;
                            }

                        } else if (results.Tag.Equals("controller_packet_ack"))
                        {
                            aod.ControllerDataACKEnabled = results.BoolResult;
                        } else if (results.Tag.Equals("gclock_doubler")) {
                            aod.GClockDoublerEnabled = results.BoolResult;
                        } else if (results.Tag.Equals("mbi_red_cfg"))
                        {
                            aod.iRedValue = results.IntResult;
                        } else if (results.Tag.Equals("mbi_green_cfg"))
                        {
                            aod.iGreenValue = results.IntResult;
                        } else if (results.Tag.Equals("mbi_blue_cfg"))
                        {
                            aod.iBlueValue = results.IntResult;
                        } else if (results.Tag.Equals("mbi_yellow_cfg")) {
                            aod.iYellowValue = results.IntResult;
                        } else if (results.Tag.Equals("sbc_reset_timeout"))
                        {
                            aod.PCReset = results.IntResult;
                        } else if (results.Tag.Equals("cable_left_to_right"))
                        {
                            bCable_Left_To_Right = results.BoolResult;
                        } else if (results.Tag.Equals("cable_top_to_bottom"))
                        {
                            Top2Bottom = results.BoolResult;
                        } else if (results.Tag.Equals("controller_type")) {
                            // Only exact DIS12 or DIS14 text changes the controller type. Anything
                            // else leaves the current value.
                            if (results.StringResult.Equals(ControllerType.DIS12.ToString()))
                            {
                                ControllerType = ControllerType.DIS12;
                            }
                            else if (results.StringResult.Equals(ControllerType.DIS14.ToString()))
                            {
                                ControllerType = ControllerType.DIS14;
                            }

                        } else if (results.Tag.Equals("gamma_red"))
                        {
                            try
                            {
                                GammaRed = Convert.ToDouble(results.StringResult);
                            } catch (Exception)
                            {
                                GammaRed = 2.2;
                            }
                        } else if (results.Tag.Equals("gamma_green"))
                        {
                            try
                            {
                                GammaGreen = Convert.ToDouble(results.StringResult);
                            } catch (Exception)
                            {
                                GammaGreen = 2.2;
                            }
                        } else if (results.Tag.Equals("gamma_blue")) {
                            try
                            {
                                GammaBlue = Convert.ToDouble(results.StringResult);
                            } catch (Exception)
                            {
                                GammaBlue = 2.2;
                            }
                        } else if (results.Tag.Equals("gamma_yellow"))
                        {
                            try
                            {
                                GammaYellow = Convert.ToDouble(results.StringResult);
                            } catch (Exception)
                            {
                                GammaYellow = 2.2;
                            }
                        } else if (results.Tag.Equals("board_width"))
                        {
                            iCabinetWidth = results.IntResult;
                        } else if (results.Tag.Equals("board_height"))
                        {
                            iCabinetHeight = results.IntResult;
                        }

                        else if (results.Tag.Equals("fan_on_temp_c"))
                        {
                            iFanOnTempC = results.IntResult;
                        } else if (results.Tag.Equals("fan_off_temp_c"))
                        {
                            iFanOffTempC = results.IntResult;
                        } else if (results.Tag.Equals("displayboard_type"))
                        {
                            // Starts from the Init board type, so an unrecognised name yields that
                            // board. The name must match the enum text exactly.
                            DisplayBoardType db = DisplayBoardType.MBI5025A2_U5V5C_32x32;
                            if (results.StringResult.Equals(DisplayBoardType.MBI5024GS_U5V5_24x16.ToString()))
                            {
                                db = DisplayBoardType.MBI5024GS_U5V5_24x16;
                            } else if (results.StringResult.Equals(DisplayBoardType.MBI5025A2_U5V5C_32x32.ToString()))
                            { 
                                db = DisplayBoardType.MBI5025A2_U5V5C_32x32;
                            } else if (results.StringResult.Equals(DisplayBoardType.MBI5025A4_U5V5C_32x32_New.ToString()))
                            {
                                db = DisplayBoardType.MBI5025A4_U5V5C_32x32_New;
                            } else if (results.StringResult.Equals(DisplayBoardType.MBI5053A8_U5V5C_64x64.ToString()))
                            {
                                db = DisplayBoardType.MBI5053A8_U5V5C_64x64;
                            } else if (results.StringResult.Equals(DisplayBoardType.MBL5150_U5V5C_64x32.ToString()))
                            {
                                db = DisplayBoardType.MBL5150_U5V5C_64x32;
                            } else if (results.StringResult.Equals(DisplayBoardType.SC84020MLH_U5V5C_40x20.ToString()))
                            {
                                db = DisplayBoardType.SC84020MLH_U5V5C_40x20;
                            } else if (results.StringResult.Equals(DisplayBoardType.Junk.ToString()))
                            {
                                db = DisplayBoardType.Junk;
                            } else if (results.StringResult.Equals(DisplayBoardType.MBI5025A2_U5V5C_32x16.ToString()))
                            {
                                db = DisplayBoardType.MBI5025A2_U5V5C_32x16;
                            } else if (results.StringResult.Equals(DisplayBoardType.MBI5025A2_U5V5C_32x32_Ispeed40.ToString()))
                            {
                                db = DisplayBoardType.MBI5025A2_U5V5C_32x32_Ispeed40;
                            }
                            // Replaces the board definition and applies the clocks already read. A
                            // driver set on the previous definition is not carried over, which is
                            // why displayboard_driver is saved afterwards.
                            DisplayBoard = new DisplayBoardDef(db);
                            DisplayBoard.ActualGClock = csGClock;
                            DisplayBoard.AcutalDataClock = csDClock;
                        } else if (results.Tag.Equals("displayboard_driver"))
                        {
                            // Only two driver names are recognised; any other text sets None.
                            dbd = DisplayBoardDriver.None;
                            if (results.StringResult.Equals(DisplayBoardDriver.MBI_5024GS.ToString()))
                            {
                                dbd = DisplayBoardDriver.MBI_5024GS;
                            } else if (results.StringResult.Equals(DisplayBoardDriver.MBI_5025.ToString()))
                            {
                                dbd = DisplayBoardDriver.MBI_5025;
                            }
                            if (DisplayBoard != null)
                                DisplayBoard.Driver = dbd;
                        } else if (results.Tag.Equals("dbcappfreezecheck"))
                        {
                            GARRAVEXApp_Settings.GARRAVEXAppFreezeCheck_Enabled = results.BoolResult;
                        } else if (results.Tag.Equals("dbcappfreezecheck_notification_timeout"))
                        {
                            // The stored value is in milliseconds.
                            TimeSpan tsa = TimeSpan.FromMilliseconds(results.IntResult);
                            GARRAVEXApp_Settings.GARRAVEXAppFreezeCheck_EmailTimeout = tsa;
                        } else if (results.Tag.Equals("dbcappfreezecheck_timeout"))
                        {
                            TimeSpan tsa = TimeSpan.FromMilliseconds(results.IntResult);
                            GARRAVEXApp_Settings.GARRAVEXAppFreezeCheck_Timeout = tsa;
                        }
                        else if (results.Tag.Equals("reset_internet_power_timeout")) {
                            TimeSpan tsa = TimeSpan.FromMilliseconds(results.IntResult);
                            aod.ResetInternetPowerTimeout = tsa;
                        }
                        else if (results.Tag.Equals("throttle_byte_delay"))
                        {
                            aod.ByteNanosecondDelay = results.IntResult;
                            // Negative delays are clamped to zero.
                            if (aod.ByteNanosecondDelay < 0)
                            {
                                aod.ByteNanosecondDelay = 0;
                            }
                        } else if (results.Tag.Equals("throttle_enabled"))
                        {
                            aod.ThrottleEnabled = results.BoolResult;
                        } else if (results.Tag.Equals("parallel_output"))
                        {
                            aod.ParallelOutput = results.BoolResult;
                        } else if (results.Tag.Equals("face"))
                        {
                            // Each face gets its own copy of the GUI elements when any are given.
                            // After AddFace, the face reads its own tags from the shared reader.
                            Face f = null;
                            if (cge != null)
                                f = new Face(cge.Copy());
                            else
                                f = new Face(null);
                            f.SignSettings = this;
                            AddFace(f);
                            f.LoadConfigFromStream(trdtReader);
                        }
                        else if (results.Tag.ToLower().Equals("accurate_frame_sync"))
                        {
                            // These three tags are matched case-insensitively through ToLower,
                            // unlike the rest.
                            aod.bAccurateFrameSync = results.BoolResult;
                        } else if (results.Tag.ToLower().Equals("broadcast_frame_sync"))
                        {
                            aod.BroadcastFrameSync = results.BoolResult;
                        } else if (results.Tag.ToLower().Equals("vp_demo_mode"))
                        {
                            VPDemoMode = results.BoolResult;
                        } else if (results.Tag.Equals("overlay_window"))
                        {
                            ShowOverlayWindow = results.BoolResult;
                        } else if (results.Tag.Equals("role"))
                        {
                            // Enum.Parse throws ArgumentException for a name that is not an
                            // SBCRole, and nothing here catches it, so the load aborts.
                            Role = (SBCRole)Enum.Parse(typeof(SBCRole), results.StringResult);
                        } else if (results.Tag.Equals("overlay_window_top"))
                        {
                            OverlayWindowOnTop = results.BoolResult;
                        } else if (results.Tag.Equals("auto_config_refresh"))
                        {
                            aod.AutoConfigRefresh = results.BoolResult;
                        } else if (results.Tag.Equals("config_refresh_timeout"))
                        {
                            aod.ConfigRefreshTimeout = TimeSpan.FromMilliseconds(results.IntResult);
                        } else if (results.Tag.Equals("disable_temperature_probe"))
                        {
                            DisableTemperatureProbe = results.BoolResult;
                        } else if (results.Tag.Equals("disable_manual_garbage_collection"))
                        {
                            DisableManualGarbageCollection = results.BoolResult;
                        } else if (results.Tag.Equals("lm100_devices") || results.Tag.Equals("tcp_devices"))
                        {
                            // The queues are used only if the error queue was set beforehand, and
                            // only that queue is checked before passing both.
                            if (qErrorMessages != null)
                                PeripheralManager = new Networking.DeviceManager(qErrorMessages, qEventMessages, GlobalSignEvents);
                            else
                                PeripheralManager = new Networking.DeviceManager();

                            PeripheralManager.LoadDevices(trdtReader);
                        }
                        else if (results.Tag.Equals("thunderbolt_sign"))
                        {
                            Exception ex;
                            // Any error is reported through ex. Per-frame pixel mapping is then
                            // turned on, which also makes later saves write sign_vp as false.
                            ThunderboltSign.Load(trdtReader, out ex);
                            LiveSignSettings.CalculatePerFramePixelMap = true;
                        }
                        else if (results.Tag.Equals("dimmer_settings"))
                        {
                            // Each of these three sections builds a new object straight from the
                            // reader, replacing the Init defaults.
                            GlobalSignDimmerSettings = new DimmerSettings(trdtReader);
                        } else if (results.Tag.Equals("external_web"))
                        {
                            ExternalWebServerSettings = new SignWebServerSettings(trdtReader);
                        } else if (results.Tag.Equals("internal_web"))
                        {
                            InternalWebServerSettings = new SignWebServerSettings(trdtReader);
                        }
                    }
                }
                else
                {
                    bEndOfTagStream = true;
                }
            }
            // Built after all tags so the pool sees the final dimensions and settings.
            LiveSignSettings.SignBufferPool = new BufferPool(this);
            // A calibration bypass of 0 means the per-pixel table is loaded from disk for the
            // final width and height. Any failure, including a missing file, is swallowed, and
            // aod.bCalibrationTable keeps its previous value.
            if (aod.iCalBypass == 0)
            {
                try
                {
                    // A relative path, so the file is looked up in the process's current working
                    // directory.
                    FileStream fs = new FileStream("cal_table.sc", FileMode.Open);
                    FrameControl.Calibration.CalibrationTable ct = FrameControl.Calibration.CalibrationTable.LoadTables(fs, PixelWidth, PixelHeight);
                    fs.Close();
                    aod.bCalibrationTable = ct;
                }
                catch (Exception)
                { }
            }

            // Check to make sure that the settings file created a driver.
            // If none were defined, we create a default.
            if (lDriverSettings.Count <= 0)
            {
                // When no channels were loaded, one driver is added: a PV driver, or a screen rake
                // driver when ScreenRake is set. The sign always leaves loading with at least one
                // driver.
                if (!ScreenRake)
                {
                    PVDriverSettings pvds = new PVDriverSettings();
                    pvds.sWorkingDirectory = "\\";
                    pvds.ssd = this;
                    lDriverSettings.Add(pvds);
                }
                else
                {
                    ScreenRakeDriverSettings srds = new ScreenRakeDriverSettings();
                    srds.ssd = this;
                    srds.ScreenRakeX = ScreenRakeXOffset;
                    srds.ScreenRakeY = ScreenRakeYOffset;
                    srds.ShowOutline = ShowOverlayWindow;
                    srds.ScreenRakeWidth = PixelWidth;
                    srds.ScreenRakeHeight = PixelHeight;
                    srds.iFrameRate = OutputFrameRate;
                    // Virtual-pixel mode doubles the capture area: a 64 by 64 sign rakes 128 by
                    // 128.
                    if (LiveSignSettings.VirtualPixel)
                    {
                        srds.ScreenRakeWidth *= 2;
                        srds.ScreenRakeHeight *= 2;
                    }
                    // Whole-screen raking overrides the size and offset with the live screen
                    // bounds at origin 0,0, even after the doubling above.
                    if (aod.ScreenRakeWholeScreen)
                    {
                        srds.ScreenRakeWidth = LiveSignSettings.ScreenRake_Bounds.Width;
                        srds.ScreenRakeHeight = LiveSignSettings.ScreenRake_Bounds.Height;
                        srds.ScreenRakeX = 0;
                        srds.ScreenRakeY = 0;
                    }
                    lDriverSettings.Add(srds);
                }
            }

            // Rebuilds the identity map for the loaded size. With a non-positive dimension the
            // table from Init stays as it was.
            if (PixelWidth > 0 && PixelHeight > 0)
            {
                LiveSignSettings.PixelTable = new uint[PixelWidth * PixelHeight];
                for (uint i = 0; i < LiveSignSettings.PixelTable.Length; i++)
                {
                    LiveSignSettings.PixelTable[i] = (i);
                }
            }

            // Created last so the stats are built after the size, drivers and buffer pool are
            // final.
            LiveSignSettings.CreateSignBrightnessStats();
            return bLoadSucceeded;
        }

        /// <summary>
        /// Passes the controller to every face for removal. The faces do the work.
        /// </summary>
        public void DeleteController(Controller c)
        {
            int iCounter = 0;
            while ((lFaces != null) && (iCounter < lFaces.Count))
            {
                lFaces[iCounter].DeleteController(c);
                iCounter++;
            }
        }

        /// <summary>
        /// Instance wrapper over the static Controller.CleanOrphanedControllers; it uses no state
        /// of these settings.
        /// </summary>
        public void CleanOrphanedControllers()
        {
            Controller.CleanOrphanedControllers();
        }

        /// <summary>
        /// The live sign shuts down before the peripheral manager, which is skipped when absent.
        /// </summary>
        public void Shutdown()
        {
            LiveSignSettings.ShutdownSign();
            if (PeripheralManager != null)
            {
                PeripheralManager.Shutdown();
            }
        }

    }
}
