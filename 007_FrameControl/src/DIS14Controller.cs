using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FileInterface;
using System.Windows.Forms;
using System.ServiceModel;
using System.ServiceModel.Description;
using Communications;
using EvlaRen;
using DataEnum;


namespace FrameControl
{
    /// <summary>
    /// DIS14 Controller Handler - Handles payload configuration and layout file configuration
    /// </summary>
    public class DIS14Controller : Controller
    {
        #region Class Variables

        /// <summary>
        /// The type of display driver that we are actually using
        /// </summary>
        public DisplayBoardDriver CustomDriver { get; private set; }

        /// <summary>
        /// First connector in the controller. Should be 0 in all cases
        /// </summary>
        private int iFirstConnector;

        /// <summary>
        /// Last connector in the controller (for sending to the controller)
        /// </summary>
        private int iLastConnector;

        /// <summary>
        /// Timeout in seconds for SBC resets
        /// </summary>
        private int iSBCResetTimeoutSeconds;

        /// <summary>
        /// The Payload ID to be used when sending data to this controller
        /// </summary>
        public byte FaceID { get; set; }

        /// <summary>
        /// Chips per 16x16 board (witha  empty cable)
        /// </summary>
        private int iChipsPerBoard;

        /// <summary>
        /// The valid number of G clocks.
        /// </summary>
        private static List<ClockSpeed> lValidGClocks;

        /// <summary>
        /// Valid data and strobe clocks
        /// </summary>
        private static List<ClockSpeed> lValidDataClocks;

        #endregion

        #region Properties

        /// <summary>
        /// Calibration bypass for green/red chips. When 1 calibration tables are bypassed, else calibration tables in driver boards are used
        /// </summary>
        private int iCalBypass
        {
            get { return ssdParent.aod.iCalBypass; }
        }

        /// <summary>
        /// Feedback IP Address A Octet (Base IP Address)
        /// </summary>
        public override int Feedback_IP_A
        {
            get
            {
                return iFeedbackIP_A;
            }

            set
            {
                iFeedbackIP_A = value;
            }
        }

        /// <summary>
        /// Feedback IP Address B Octet
        /// </summary>
        public override int Feedback_IP_B
        {
            get
            {
                return iFeedbackIP_B;
            }

            set
            {
                iFeedbackIP_B = value;
            }
        }

        /// <summary>
        /// Feedback IP Address C Octet
        /// </summary>
        public override int Feedback_IP_C
        {
            get
            {
                return iFeedbackIP_C;
            }

            set
            {
                iFeedbackIP_C = value;
            }
        }

        /// <summary>
        /// Feedback IP Address D Octet
        /// </summary>
        public override int Feedback_IP_D
        {
            get
            {
                return iFeedbackIP_D;
            }

            set
            {
                iFeedbackIP_D = value;
            }
        }

        /// <summary>
        /// Number of seconds we want to wait before deciding that we have failed to reset the SBC. Note that if 0 is sent to the controller whne calculating the GUI as a whole, 10 becomes the default
        /// </summary>
        public int PCResetTimeout
        {
            set { iSBCResetTimeoutSeconds = value; }
        }

        /// <summary>
        /// Get the list of valid G Clocks for GUI purposes
        /// </summary>
        public static List<ClockSpeed> ValidGClocks
        {
            get
            {
                return lValidGClocks;
            }
        }

        /// <summary>
        /// Get the list of valid data clocks for GUI purposes
        /// </summary>
        public static List<ClockSpeed> ValidDataClocks
        {
            get
            {
                return lValidDataClocks;
            }
        }


        /// <summary>
        /// Get or set the Display board definition for this particular controller. This sets up things like clocks, etc.
        /// </summary>
        public override DisplayBoardDef DisplayBoard
        {
            get
            {
                return dbDef;
            }
            set
            {
                //Set the overall display board definition
                dbDef = value;

                //if the value was 27, we need to set it according to what it was at verification time (for 2200 controllers only)
                if (dbDef.ActualGClock == ClockSpeed.Calculate)
                    dbDef.ActualGClock = GetNearestGClock(dbDef.DefaultGClock);

                // Each unset clock is rounded down to the nearest listed speed, so the value
                // stored here is always a key of HDataClocks and the payload lookup cannot miss.
                if (dbDef.AcutalDataClock == ClockSpeed.Calculate)
                    dbDef.AcutalDataClock = GetNearestDataClock(dbDef.DefaultDataClock);            
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Static constructor to set up valid clock lists
        /// </summary>
        static DIS14Controller()
        {
            // Both lists must stay in ascending order, because GetNearestGClock and
            // GetNearestDataClock stop at the first entry above the requested speed.
            lValidDataClocks = new List<ClockSpeed>();
            lValidGClocks = new List<ClockSpeed>();

            lValidGClocks.Add(ClockSpeed.FiveMHz);
            lValidGClocks.Add(ClockSpeed.TenMHz);
            lValidGClocks.Add(ClockSpeed.TwentyMHz);
            lValidGClocks.Add(ClockSpeed.FourtyMHz);
            lValidGClocks.Add(ClockSpeed.SixtyMHz);
            lValidGClocks.Add(ClockSpeed.EightyMHz);
            lValidGClocks.Add(ClockSpeed.HundredMHz);
            
            lValidDataClocks.Add(ClockSpeed.FiveMHz);
            lValidDataClocks.Add(ClockSpeed.TenMHz);
            lValidDataClocks.Add(ClockSpeed.TwentyMHz);
            lValidDataClocks.Add(ClockSpeed.FourtyMHz);
            lValidDataClocks.Add(ClockSpeed.SixtyMHz);
            lValidDataClocks.Add(ClockSpeed.EightyMHz);
            lValidDataClocks.Add(ClockSpeed.HundredMHz);
        }

        /// <summary>
        /// Constructor for the DIS14Controller class
        /// </summary>
        /// <param name="Name">Name of the Controller</param>
        /// <param name="dbNewDef">New board definition</param>
        /// <param name="ParentSettings">Sign Settings passed in from the parent function</param>
        /// <param name="cge">Configuration GUI elements to alter, etc.</param>
        public DIS14Controller(string Name, DisplayBoardDef dbNewDef, SignSettingsData ParentSettings, ConfigGUIElements cge)
        {
            this.ssdParent = ParentSettings;
            CustomDriver = DisplayBoardDriver.DIS4100;

            //IP info
            this.sLoadedFeedbackIPAddress = "";
            this.sLoadedIPAddress = "";

            //unknown firmware
            this.sFirmwareVersion = "";

            //face ID
            FaceID = 0;

            //create the datastructures here
            HDataClocks = new Hashtable();
            ClockDef cCommon;

            //Standard DIS Controllers
            cCommon = new ClockDef();
            // Each ClockDef holds the register values written at 0x20 to 0x2C for one clock speed.
            // Every speed in the valid clock lists needs an entry here, or the cast in
            // GeneratePayLoad gets null.
            cCommon.TPH = 83;
            cCommon.TPL = 40;
            cCommon.TSU = 44;
            cCommon.GClock = 80;
            HDataClocks.Add(ClockSpeed.FiveMHz, cCommon);

            cCommon = new ClockDef();
            cCommon.TPH = 40;
            cCommon.TPL = 16;
            cCommon.TSU = 22;
            cCommon.GClock = 40;
            HDataClocks.Add(ClockSpeed.TenMHz, cCommon);

            //DIS2200 has a special constant for the 20 MHz data clock. Only the CPLD version of the 2200 matters b/c the FPGA version is a DIS340 for GUI Config purposes
            cCommon = new ClockDef();
            cCommon.TPH = 21;
            cCommon.TPL = 6;
            cCommon.TSU = 11;
            cCommon.GClock = 20;
            HDataClocks.Add(ClockSpeed.TwentyMHz, cCommon);

            cCommon = new ClockDef();
            cCommon.TPH = 9;
            cCommon.TPL = 3;
            cCommon.TSU = 2;
            cCommon.GClock = 10;
            HDataClocks.Add(ClockSpeed.FourtyMHz, cCommon);

            cCommon = new ClockDef();
            cCommon.TPH = 5;
            cCommon.TPL = 1;
            cCommon.TSU = 1;
            cCommon.GClock = 7;
            HDataClocks.Add(ClockSpeed.SixtyMHz, cCommon);

            cCommon = new ClockDef();
            cCommon.TPH = 3;
            cCommon.TPL = 1;
            cCommon.TSU = 1;
            cCommon.GClock = 5;
            HDataClocks.Add(ClockSpeed.EightyMHz, cCommon);

            cCommon = new ClockDef();
            cCommon.TPH = 1;
            cCommon.TPL = 0;
            cCommon.TSU = 0;
            cCommon.GClock = 4;
            // At 100 MHz TPL and TSU are 0, so zero is an accepted register value and not a
            // placeholder.
            HDataClocks.Add(ClockSpeed.HundredMHz, cCommon);

            this.cgeElement = cge;

            sName = Name;

            iIP_A = 192;
            iIP_B = 168;
            iIP_C = 13; //default IP should be 13.3 for all controllers
            iIP_D = 3;

            //feedback port 50 = Hex 32
            Feedback_IP_A = 192;
            Feedback_IP_B = 168;
            Feedback_IP_C = 13;
            // The feedback address keeps the controller's first three octets but ends in 50
            // instead of 3.
            Feedback_IP_D = 50;

            // GeneratePayLoad sizes the payload from this value. The connector blocks start at
            // 0x80 and take 64 bytes each, so 600 bytes holds at most 7 full blocks: 128 + 7 * 64
            // = 576.
            iGlobalAddressSpace = 600;
            // Connector storage is built before the DisplayBoard setter below runs, and that
            // setter needs ssdParent.
            hwcInternal = new HWController(8, ssdParent);

            //defaults
            iFirstConnector = 0;
            iLastConnector = 7;
            iSBCResetTimeoutSeconds = 0;
            iChipsPerBoard = 8;

            SetController(ControllerType.DIS14);
            // The board is assigned through the property rather than the field so that Calculate
            // clocks are resolved at construction.
            this.DisplayBoard = dbNewDef;
        }

        /// <summary>
        /// Return the nearest G Clock Cycle for setting up the controller class. THIS SHOULD NOT BE CALLED BY THE PAYLOAD CREATOR GENERATOR. It will return an array out of bounds exception!
        /// </summary>
        /// <param name="csSpeed">Speed we want to start at</param>
        /// <returns>The next cycle down or the max cycle</returns>
        public ClockSpeed GetNearestGClock(ClockSpeed csSpeed)
        {
            //farthest bound is 5 MHz
            ClockSpeed rValue = lValidGClocks[0];

            // This compares the enum's underlying integers, so it relies on the ClockSpeed values
            // rising with the speed.
            int iValue = (int)csSpeed;

            int i = 0; //index
            bool bDone = false;

            // The loop keeps the last entry that is not above the request. For example, 50 MHz
            // gives FourtyMHz, anything below 5 MHz gives the 5 MHz default, and anything above
            // 100 MHz gives HundredMHz.
            while(!bDone && i < lValidGClocks.Count)
            {
                if(((int)lValidGClocks[i]) <= iValue)
                {
                    rValue = lValidGClocks[i]; //update for future hiccups
                    i++;
                }
                else
                    bDone = true;
            }

            //at this point, we should have returned something
            return rValue;
        }

        /// <summary>
        /// Return the nearest Data Clock Cycle for setting up the controller class. 
        /// </summary>
        /// <param name="csSpeed">Speed we want to start at</param>
        /// <returns>The next cycle down or the max cycle</returns>
        public ClockSpeed GetNearestDataClock(ClockSpeed csSpeed)
        {
            //farthest bound is 5 MHz
            ClockSpeed rValue = ClockSpeed.FiveMHz;

            int iValue = (int)csSpeed;

            int i = 0; //index
            bool bDone = false;

            while (!bDone && i < lValidDataClocks.Count)
            {
                if ((int)lValidDataClocks[i] <= iValue)
                {
                    rValue = lValidDataClocks[i]; //update for future hiccups
                    i++;
                }
                else
                    bDone = true;
            }

            //at this point, we should have returned something
            return rValue;
        }
    #endregion

        #region Custom Payload Functions

        /// <summary>
        /// Function to load information from the contoller tag in the layout file specified
        /// </summary>
        /// <param name="Reader">The LocalFile to read from</param>
        public override void LoadConfigFromStream(TagReaderDataTypes Reader)
        {
            bool bDone = false;

            while (!bDone)
            {
                // The loop also stops when the reader runs out of tags, so a file with no closing
                // "/controller" still ends the loop.
                bDone = !Reader.ReadNextTag();
                
                TagResults trRes = Reader.Results;

                if (trRes.ResultValid)
                {
                    if (trRes.Tag.Equals("/controller"))
                        bDone = true;
                    else if (trRes.Tag.Equals("ipaddress"))
                        sLoadedIPAddress = trRes.StringResult;
                    else if (trRes.Tag.Equals("x"))
                        this.XOffset = trRes.IntResult;
                    else if (trRes.Tag.Equals("y"))
                        this.YOffset = trRes.IntResult;
                    else if (trRes.Tag.Equals("width"))
                        this.PixelWidth = trRes.IntResult;
                    else if (trRes.Tag.Equals("height"))
                        this.PixelHeight = trRes.IntResult;
                    else if (trRes.Tag.Equals("feedback_ip"))
                        this.sLoadedFeedbackIPAddress = trRes.StringResult;
                    else if (trRes.Tag.Equals("custom_driver"))
                    {
                        // A driver name that is not recognised falls back to DIS4100.
                        DisplayBoardDriver dbdNew = DisplayBoardDriver.DIS4100;

                        if (trRes.StringResult.Equals(DisplayBoardDriver.CPLD.ToString()))
                            dbdNew = DisplayBoardDriver.CPLD;
                        else if(trRes.StringResult.Equals( DisplayBoardDriver.DIS340.ToString()))
                            dbdNew =  DisplayBoardDriver.DIS340;
                        else if(trRes.StringResult.Equals( DisplayBoardDriver.FPGA.ToString()))
                            dbdNew =  DisplayBoardDriver.FPGA;
                        else if(trRes.StringResult.Equals (DisplayBoardDriver.DIS4100.ToString()))
                            dbdNew =  DisplayBoardDriver.DIS4100;

                        CustomDriver = dbdNew;
                    }
                    else if (trRes.Tag.Equals("payload")) { }
                    else if (trRes.Tag.Equals("firstconnector"))
                        iFirstConnector = trRes.IntResult;
                    else if (trRes.Tag.Equals("lastconnector"))
                        iLastConnector = trRes.IntResult;
                    else if (trRes.Tag.Equals("board_chip_length"))
                        iChipsPerBoard = trRes.IntResult;
                    else if(trRes.Tag.Equals("connector"))
                        hwcInternal.LoadConnectorFromStream(Reader);
                }
            }
        }

        /// <summary>
        /// Save the current board info to a specified location
        /// </summary>
        /// <param name="tgLocal">The local file to save to</param>
        public override void SaveToConfigStream(TagReader tgLocal)
        {
            tgLocal.SaveTagRoot("controller", true);

            // An address read from a layout file is written back unchanged. The computed address
            // is used only when nothing was loaded.
            if (this.LoadedIPAddress != "")
                tgLocal.SaveTag("ipaddress", this.LoadedIPAddress);
            else
                tgLocal.SaveTag("ipaddress", this.IPAddress);

            tgLocal.SaveTag("x", this.XOffset.ToString());
            tgLocal.SaveTag("y", this.YOffset.ToString());
            tgLocal.SaveTag("width", this.PixelWidth.ToString());
            tgLocal.SaveTag("height", this.PixelHeight.ToString());

            if (LoadedFeedbackIPAddress != "")
                tgLocal.SaveTag("feedback_ip", this.LoadedFeedbackIPAddress);
            else
                tgLocal.SaveTag("feedback_ip", this.FeedbackIPAddress);

            tgLocal.SaveTag("custom_driver", this.CustomDriver.ToString());

            // The file name depends on this controller's position in lAllControllers, so
            // reordering the controllers renames their payload files.
            tgLocal.SaveTag("payload", "controller" +lAllControllers.IndexOf(this) + ".pload");

            tgLocal.SaveTag("firstconnector", iFirstConnector.ToString());
            tgLocal.SaveTag("lastconnector", iLastConnector.ToString());

            int iChipcount = 16;

            // This overwrites the value loaded from "board_chip_length" with one computed from the
            // current board. For example, a 16x16 board gives 256 / 16 = 16.
            iChipsPerBoard = ((ssdParent.DisplayBoard.Width * ssdParent.DisplayBoard.Height) / iChipcount);
            tgLocal.SaveTag("board_chip_length", iChipsPerBoard.ToString());

            //save connector info for the configuration files. One tag per connector
            for (int i = 0; i < hwcInternal.ConnectorCount; i++)
            {
                //start as fresh tag
                tgLocal.SaveTagRoot("connector", true);

                //save the pixel length (overall connector - used for payload generation) based on the GUI sliders - not the physical size (which wouldn't accomidate empty cables on either end)
                tgLocal.SaveTag("chip_length", ((this.hwcInternal.GetConnector(i).BoardStackWidth * iChipsPerBoard) * this.hwcInternal.GetConnector(i).BoardStackHeight).ToString());

                //save the x and y positioning information as well
                tgLocal.SaveTag("xoffset", this.hwcInternal.GetConnector(i).iXOffset.ToString());
                tgLocal.SaveTag("yoffset", this.hwcInternal.GetConnector(i).iYOffset.ToString());

                //save segment widths/heights
                tgLocal.SaveTag("segment_width", this.hwcInternal.GetConnector(i).BoardStackWidth.ToString());
                tgLocal.SaveTag("segment_height", this.hwcInternal.GetConnector(i).BoardStackHeight.ToString());

                //close the connector tag
                tgLocal.SaveTagRoot("connector", false);
            }

            tgLocal.SaveTagRoot("controller", false);
        }
        #endregion

        #region Payload Generation

        /// <summary>
        /// Creates a byte array containing all of the needed info from the GUI for the controller to run. Used by other controller types for some things.
        /// </summary>
        /// <param name="role">The role of the controller in the sign, as well as how to obtain the LUT table from the sign</param>
        /// <returns>Byte array</returns>
        public override byte[] GeneratePayLoad(ControllerRole role)
        {
            // A new zeroed buffer is made on each call, so any field not written below goes out as
            // 0.
            bData = new byte[iGlobalAddressSpace];

            //newer calibration tables on, or the end user wants the newer tables on
            if (this.GetControllerCaps().CalTable)
            {
                // Only controllers with the calibration table capability get the user's bypass
                // setting. All others are forced to 1, which bypasses the tables.
                AssignIntV2(0x10, iCalBypass, 0x4);
            }
            else
            {
                AssignIntV2(0x10, 1, 0x4);
            }


            //12/16/2013 - affects gamma and calibration for CPLD controllers, but not FPGA controllers due to register
            //6/3/2014 - affects the Pixel Size controller
            AssignIntV2(0x14, ssdParent.aod.i12BitColor, 0x4);

            //set first connector value
            AssignIntV2(0x18, iFirstConnector, 0x4);
            //set last connector value based on total number of connectors. Controllers are indexed from 1, C# from 0. We don't have to subtract CNT since we are sending a single #
            int iLast = (this.hwcInternal.ConnectorCount - 1);

            //Some DIS2200 controllers can work on as many as 17 connectors, so sending the actual MAX helps the controllers not cycle dark connectors
            iLastConnector = (this.hwcInternal.ConnectorCount - 1);

            // The register holds the live connector count, not the iLastConnector value loaded
            // from a layout file.
            AssignIntV2(0x1C, iLast, 4);

            // The G clock comes from the ActualGClock entry and the timings come from the
            // AcutalDataClock entry, so the two can come from different rows of HDataClocks.
            ClockDef cCommon = (ClockDef)HDataClocks[ssdParent.DisplayBoard.ActualGClock];

            //Default tables for DIS 340x controllers
            //set G clock value
            AssignIntV2(0x20, cCommon.GClock, 0x4); //TA

            cCommon = (ClockDef)HDataClocks[ssdParent.DisplayBoard.AcutalDataClock];
            AssignIntV2(0x24, cCommon.TSU, 0x4); //TA
            AssignIntV2(0x28, cCommon.TPH, 0x4); //TPH - PWM
            AssignIntV2(0x2C, cCommon.TPL, 0x4); //TPL - PWM

            //34D = Confirmed

            //should be current intensity
            if (this.iFirmwareVersion >= GetVersionInt("1.2.0.4"))
                AssignIntV2(0x30, ssdParent.aod.iRedValue, 0x4);
            else
            {
                int iTemp = ssdParent.aod.iRedValue;
                iTemp <<= 2;
                AssignIntV2(0x30, iTemp, 0x4);
            }

            if (this.iFirmwareVersion >= GetVersionInt("1.2.0.4"))
                AssignIntV2(0x34, ssdParent.aod.iGreenValue, 0x4);
            else
            {
                int iTemp = ssdParent.aod.iGreenValue;
                iTemp <<= 2;
                AssignIntV2(0x34, iTemp, 0x4);
            }

            if (this.iFirmwareVersion >= GetVersionInt("1.2.0.4"))
                AssignIntV2(0x38, ssdParent.aod.iBlueValue, 0x4);
            else
            {
                int iTemp = ssdParent.aod.iBlueValue;
                iTemp <<= 2;
                AssignIntV2(0x38, iTemp, 0x4);
            }

            // The 0x64 register carries yellow only on the DIS360x320 board and repeats red on
            // every other board.
            if (dbDef.DisplayBoard == DisplayBoardType.DIS360x320)
            {
                if (this.iFirmwareVersion >= GetVersionInt("1.2.0.4"))
                    AssignIntV2(0x64, ssdParent.aod.iYellowValue, 0x4);
                else
                {
                    int iTemp = ssdParent.aod.iYellowValue;
                    iTemp <<= 2;
                    AssignIntV2(0x64, iTemp, 0x4);
                }
            }
            else
            {
                if (this.iFirmwareVersion >= GetVersionInt("1.2.0.4"))
                    AssignIntV2(0x64, ssdParent.aod.iRedValue, 0x4);
                else
                {
                    int iTemp = ssdParent.aod.iRedValue;
                    iTemp <<= 2;
                    AssignIntV2(0x64, iTemp, 0x4);
                }
            }

             //0x40 should be 4
            //Pixel width (max configuration)
            AssignIntV2(0x3C, iPixelWidth, 0x4);
            //0x44 should be 4
            AssignIntV2(0x40, ssdParent.DisplayBoard.Width , 0x4);	//This is the Color Chips per board = CB
            //0x48 should be 4
            AssignIntV2(0x44, ssdParent.DisplayBoard.Height, 0x4);	//CC
            //0x4C should be 4
            int iChipCount = 16;
            // This uses the same chips-per-board formula as SaveToConfigStream, so the file and
            // the payload agree.
            iChipsPerBoard = ((ssdParent.DisplayBoard.Width * ssdParent.DisplayBoard.Height) / iChipCount);
            AssignIntV2(0x48, iChipsPerBoard, 0x4);

            //0x50 should be 4
            //SBC Reset Counter. If we are the driver, we can send it
            if (role == ControllerRole.DRIVER)
                AssignIntV2(0x4C, ssdParent.aod.PCReset, 0x4);
            else
                AssignIntV2(0x4C, 0, 0x4);

            //0x54 should be 4
            AssignIntV2(0x50, ssdParent.FanOnTempC, 0x4); //The temp at which to turn on the fans

            //0x58 should be 4
            AssignIntV2(0x54, ssdParent.FanOffTempC, 0x4); //the temp at which to turn off the fans

            //0x5C should be 4
            AssignIntV2(0x58, ssdParent.DisplayBoard.LeftToRight, 0x4); //This is the connector direction which we should look at. 0 = no swap, else swapped on controller power

            //0x60 should be 4
            AssignIntV2(0x5C, GlobalDimmer, 4);

            //value = Display.LTR
            //0x74 should be 4
            AssignIntV2(0x70, PixelHeight, 4);

            //Adress 0x74 = 116 = Face and Board Split
            int FaceBoard = ((int)FaceID) << 8;
            // Face ID goes in bits 8 and up and the board split in the low byte. For example, face
            // 2 with split 3 gives 0x203. A split of 256 or more would run into the face bits.
            FaceBoard += dbDef.BoardSplit;

            AssignIntV2(0x74, FaceBoard, 4);
            
            //Adress 0x78 = 120 = Table size
            int iTableSize = (iPixelHeight * iPixelWidth);
            //if we are using a global Dimmer, we need to account for another motocolor element
            if (this.ssdParent.aod.GlobalDimmer)
                iTableSize++;

            AssignIntV2(120, iTableSize, 4);

            //default out payload mode. Only applies to FPGA DIis2200 style controllers
            int iPayLoadMode = 0;
            // The mode word is a bit set: 1 is parallel output, 2 is 2200 mode, 4 is data ACK and
            // 8 is the PLL doubler. The 8 is added only together with 2.
            if (this.ssdParent.aod.ParallelOutput)
                iPayLoadMode = 1;

            //firmware 1.2.0.1 might force some legacy systems to break, but this way, they can use uCM2/uCM5 hardware. Anything that previously was fixed at these rates should now use DIS340/340X otherwise connectors should be disabled or forced into a non-normal register mode
            bool bUse2200Mode = false;

            // 2200 mode applies to FPGA custom drivers, and to DIS4100 controllers whose board
            // driver is FPGA.
            if (ssdParent.DisplayBoard.Driver == DisplayBoardDriver.FPGA && this.CustomDriver == DisplayBoardDriver.DIS4100)
                bUse2200Mode = true;
            else if (this.CustomDriver == DisplayBoardDriver.FPGA)
                bUse2200Mode = true;

            if (bUse2200Mode)
            {
                //new mode
                iPayLoadMode |= 2;

                if (ssdParent.aod.GClockDoublerEnabled)
                {
                    //add the PLL mask as well for the 2200 controllers
                    iPayLoadMode += 8;
                }
            }

            //inject full Const into the show and pause the default controllers
            int iCntConst = 4; //0x00000004 = 0100
            if (this.ssdParent.aod.ControllerDataACKEnabled)
                iPayLoadMode = (iPayLoadMode | iCntConst);

            //ADdress 0x7C = 124 = Payload Mode
            AssignIntV2(0x7C, iPayLoadMode, 4);

            //Write the Connector Data here starting at Adress = 0x80
            //*	Assigns the width and heights of the connector (with no empty cables)*/
            int iAddress = 0x80;
            // Each connector uses a fixed 64-byte block: six 4-byte fields followed by 40 bytes of
            // padding. There is no bound check against the buffer size.
            for (int i = 0; i < hwcInternal.ConnectorCount; i++)
            {
                // This uses dbDef.ChipsPerBoard, not the iChipsPerBoard value written to the
                // layout file, so the two chip lengths can differ.
                AssignIntV2(iAddress, this.hwcInternal.GetConnector(i).BoardStackWidth * this.dbDef.ChipsPerBoard * this.hwcInternal.GetConnector(i).BoardStackHeight, 4);
                iAddress += 4;
                AssignIntV2(iAddress, this.hwcInternal.GetConnector(i).iXOffset, 0x4);
                iAddress += 4;
                AssignIntV2(iAddress, this.hwcInternal.GetConnector(i).iYOffset, 0x4);
                iAddress += 4;
                AssignIntV2(iAddress, this.hwcInternal.GetConnector(i).BoardStackWidth, 0x4);
                iAddress += 4;
                AssignIntV2(iAddress, this.hwcInternal.GetConnector(i).BoardStackHeight, 0x4);
                iAddress += 4;

                //this is the last address assigned + 4 for char length, xoffset, yoffset, width and height).	Direction
                //The address space of this is fixed at 64 bytes per connector.

                AssignIntV2(iAddress, ssdParent.iTop2Bottom, 0x4); //Direction of connector

                //skip the rest of this connector's block
                iAddress += 44;
            }

            //return the created payload bit-converted payload
            return bData;
        }

        #endregion

        #region Controller Capabilities

        /// <summary>
        /// Return the capabilities of this controller based on its current firmware version
        /// </summary>
        /// <returns>The Controller Capabilities</returns>
        public override ControllerCaps GetControllerCaps()
        {
            ControllerCaps c = null;

            if (this.iFirmwareVersion >= GetVersionInt("1.3.0.0"))
                c = new ControllerCaps(true, false, true, true, true, true, true, true);
            else if (this.iFirmwareVersion == GetVersionInt("1.2.0.4"))
                c = new ControllerCaps(true, false, true, true, true, true, true, true);
            else if (this.iFirmwareVersion == GetVersionInt("1.2.0.1"))
                c = new ControllerCaps(true, false, true, true, true, true, true, true);
            else if (this.iFirmwareVersion >= GetVersionInt("1.2.0.0"))
                c = new ControllerCaps(true, false, true, true, true, true, true, true);
            else if (this.iFirmwareVersion == GetVersionInt("1.1.0.1"))
                c = new ControllerCaps(false, true, false, true, true, true, false, false);
            else if (this.iFirmwareVersion >= GetVersionInt("1.1.0.0"))
                c = new ControllerCaps(false, true, false, true, true, true, false, false);
            else if (this.iFirmwareVersion < GetVersionInt("1.1.0.0"))
                c = new ControllerCaps(false, false, false, true, false, false, false, false);

            return c;
        }

        #endregion
    }
}
