/*
 * Models one sign controller: its pixel rectangle within the sign, its connectors, its register
 * image, its IP numbering and the lookup tables sent to it. A static list registers every
 * controller in use, and a controller's position in that list fixes its IP addresses and payload
 * file name, so adding or removing entries renumbers the later ones. SetController must run after
 * ssdParent is set. Connector layouts come from AutoSetControllerOutputs or SetControllerOutput,
 * and GetPixelTable, AssignCableTestResults and GetServiceConnector read those layouts. GUI calls
 * forward to cgeElement, and the save, load, payload and board-definition members must come from
 * derived types because the base versions throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace FrameControl
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using FileInterface;

    using Calibration;
    public class Controller
    {
        /// <summary>
        /// Shared by all instances. SetControllerAsUsed adds to it and DeleteController removes
        /// from it, and IndexOf on this list drives IPAddress, FeedbackIPAddress and PayLoadName.
        /// </summary>
        protected static List<Controller> lAllControllers = new List<Controller>();

        protected int iCurrentRed = 0;
        protected int iCurrentBlue = 0;
        protected int iCurrentGreen = 0;

        protected int iPixelWidth = 0;              //This is the pixel width and height of the controller as a whole
        protected int iPixelHeight = 0;

        protected int iXOffset = 0;                 //This is the top left most point of the pixel "rectangle"
        protected int iYOffset = 0;

        /// <summary>
        /// Board definition giving the board pixel size, chips per board and chip-to-pixel tables.
        /// BoardsWide, BoardsHigh and both pixel table builders divide by it or index through it,
        /// so it must be set before they are used.
        /// </summary>
        protected DisplayBoardDef dbDef;
        /// <summary>
        /// Receives the forwarded GUI calls; in the base ConfigGUIElements every such call throws.
        /// </summary>
        protected ConfigGUIElements cgeElement = null;

        protected string sName;
        /// <summary>
        /// Owning sign settings. A null value marks this controller as orphaned for
        /// CleanOrphanedControllers.
        /// </summary>
        protected SignSettingsData ssdParent = null;
        protected Hashtable HDataClocks = null;
        protected byte[] _CalibrationTable;
        /// <summary>
        /// The setter cuts this controller's part out of a whole-sign table. The input is read as a
        /// bitmap of the sign's pixel size, and only the rectangle at XOffset and YOffset with this
        /// controller's size is kept, so offsets and size must be set first.
        /// </summary>
        public byte[] CalibrationTable
        {
            get
            {
                return this._CalibrationTable;
            }
            set
            {
                byte[] Sourcedata = value;
                VPBitmap vpSource = new VPBitmap(Sourcedata, ssdParent.PixelWidth, ssdParent.PixelHeight);
                VPBitmap vpRect = vpSource.GetRectangle(this.XOffset, this.YOffset, this.PixelWidth, this.PixelHeight);
                this._CalibrationTable = vpRect.GetRawData();
            }
        }


        private byte bCableStatus = 0;
        protected string sFirmwareVersion = "";
        protected uint iFirmwareVersion = 0;
        protected ControllerType ControllerType;
        protected string sLoadedFeedbackIPAddress;
        protected string sLoadedIPAddress;
        protected int iFeedbackIP_A = 0;
        protected int iFeedbackIP_B = 0;
        protected int iFeedbackIP_C = 0;
        protected int iFeedbackIP_D = 0;

        protected int iIP_A = 0;
        protected int iIP_B = 0;
        protected int iIP_C = 0;
        protected int iIP_D = 0;
        protected int iGlobalAddressSpace = 0;

        protected HWController hwcInternal;

        /// <summary>
        /// Register image written by AssignInt and AssignIntV2 and read by ReadInt. While it is
        /// null, writes are skipped and reads give 0.
        /// </summary>
        protected byte[] bData;

        private int iUseFrameDimmer;

        public bool RegistersLoadError { get; set; }
        public bool CalibrationTableLoadError { get; set; }
        public bool GammaTableLoadError { get; set; }

        public byte CableStatus
        {
            get
            {
                return this.bCableStatus;
            }
        }

        public string FirmwareVersion
        {
            set
            {
                this.sFirmwareVersion = value;
                this.iFirmwareVersion = this.GetVersionInt(this.sFirmwareVersion);
            }
            get
            {
                return this.sFirmwareVersion;
            }
        }
        /// <summary>
        /// True when an adjacent pair of connectors both fail the cable test: from connector 1
        /// onward, a failure warns only if the connector before it also fails. For example,
        /// connectors 2 and 3 failing together warn, but connector 3 failing alone does not. With
        /// one connector or none the loop never runs and the result is false.
        /// </summary>
        public Boolean PowerSupplyWarning
        {
            get
            {
                Boolean bWarning = false;
                for (int iSupply = 1; iSupply < hwcInternal.ConnectorCount; iSupply++)
                {
                    //Check to see if we can talk to supply iSupply
                    if (!hwcInternal.GetConnector(iSupply).CableTest)
                    {
                        //No, Can't talk to the supply,
                        //Check to see if we can talk to supply n-1
                        if (!hwcInternal.GetConnector(iSupply - 1).CableTest)
                        {
                            //We can't talk to supply n-1
                            bWarning = true;
                        }
                    }
                }
                return bWarning;
            }
        }
        /// <summary>
        /// True only when every connector passes. The loop stops at the first failure, and with no
        /// connectors the result stays true.
        /// </summary>
        public Boolean CableTestResults
        {
            get
            {
                bool bTestResults = true;
                for (int i = 0; i < hwcInternal.ConnectorCount && bTestResults; i++)
                {
                    bTestResults = hwcInternal.GetConnector(i).CableTest;
                }
                return bTestResults;
            }
        }
        public string Name
        {
            get
            {
                return this.sName;
            }
            set
            {
                this.sName = value;
            }
        }

        public object Overlay
        {
            set
            {
                this.cgeElement.gOverlay = value;
            }
        }
        public ControllerType Type
        {
            get
            {
                return this.ControllerType;
            }
        }
        public string LoadedFeedbackIPAddress
        {
            get
            {
                return this.sLoadedFeedbackIPAddress;
            }
        }
        public string LoadedIPAddress
        {
            get
            {
                return this.sLoadedIPAddress;
            }
        }
        /// <summary>
        /// The last octet is 3 plus this controller's index in the shared list, after a fixed
        /// prefix. Index 0 gives 3, and an unregistered controller (index -1) gives 2.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return "192.168.13." + (3 + lAllControllers.IndexOf(this)).ToString();
            }
        }
        /// <summary>
        /// Same scheme offset by 50, so index 2 gives a last octet of 52.
        /// </summary>
        public string FeedbackIPAddress
        {
            get
            {
                return "192.168.13." + (50 + lAllControllers.IndexOf(this)).ToString();
            }
        }
        public FrameControl.Calibration.ControllerCalibrationTable Calibration
        {
            get;
            set;
        }
        /// <summary>
        /// Both base accessors throw, so a derived controller must override them.
        /// </summary>
        public virtual DisplayBoardDef DisplayBoard
        {
            set
            {
                throw new Exception("Base Class used");
            }
            get
            {
                throw new Exception("Base Class used");
            }
        }

        /// <summary>
        /// Returns 1 if the global dimmer is enabled, otherwise it returns 0.
        /// </summary>
        protected int GlobalDimmer
        {
            get
            {
                int iReturn = 0;
                // A missing parent counts as disabled rather than failing.
                if (this.ssdParent != null && this.ssdParent.aod.GlobalDimmer == true)
                {
                    iReturn = 1;
                }
                return iReturn;
            }
        }
        public HWController Hardware
        {
            get
            {
                return this.hwcInternal;
            }
        }
        public int IP_A
        {
            set
            {
                this.iIP_A = value;
            }
            get
            {
                return this.iIP_A;
            }
        }
        public int IP_B
        {
            set
            {
                this.iIP_B = value;
            }
            get
            {
                return this.iIP_B;
            }
        }
        public int IP_C
        {
            set
            {
                this.iIP_C = value;
            }
            get
            {
                return this.iIP_C;
            }
        }
        public int IP_D
        {
            set
            {
                this.iIP_D = value;
            }
            get
            {
                return this.iIP_D;
            }
        }
        public virtual int Feedback_IP_A
        {
            set
            {
                this.iFeedbackIP_A = value;
            }
            get
            {
                return this.iFeedbackIP_A;
            }
        }
        public virtual int Feedback_IP_B
        {
            set
            {
                this.iFeedbackIP_B = value;
            }
            get
            {
                return this.iFeedbackIP_B;
            }
        }
        public virtual int Feedback_IP_C
        {
            set
            {
                this.iFeedbackIP_C = value;
            }
            get
            {
                return this.iFeedbackIP_C;
            }
        }
        public virtual int Feedback_IP_D
        {
            set
            {
                this.iFeedbackIP_D = value;
            }
            get
            {
                return this.iFeedbackIP_D;
            }
        }
        public int XOffset
        {
            set
            {
                this.iXOffset = value;
            }
            get
            {
                return this.iXOffset;
            }
        }
        public int YOffset
        {
            set
            {
                this.iYOffset = value;
            }
            get
            {
                return this.iYOffset;
            }
        }

        public int PixelWidth
        {
            set
            {
                this.iPixelWidth = value;
            }
            get
            {
                return this.iPixelWidth;
            }
        }
        public int PixelHeight
        {
            set
            {
                this.iPixelHeight = value;
            }
            get
            {
                return this.iPixelHeight;
            }
        }
        /// <summary>
        /// Counts whole boards across by integer division: 100 pixels with 32-pixel boards gives 3,
        /// and the partial board is dropped.
        /// </summary>
        public int BoardsWide
        {
            get
            {
                return this.iPixelWidth / this.dbDef.Width;
            }
        }
        /// <summary>
        /// Counts whole board rows the same way, e.g. 40 pixels with 16-pixel boards gives 2.
        /// </summary>
        public int BoardsHigh
        {
            get
            {
                return this.iPixelHeight / this.dbDef.Height;
            }
        }
        public bool FeedbackEnabled
        {
            get
            {
                return this.ssdParent.aod.Feedback;
            }
        }
        protected Controller()
        {
        }

        public void Select(bool ShowOutputText)
        {
            cgeElement.Select(ShowOutputText);
        }
        /// <summary>
        /// Derived controllers must override this; the base throws for any role.
        /// </summary>
        public virtual byte[] GeneratePayLoad(ControllerRole role)
        {
            throw new Exception("Base Controller Type Used");
        }
        /// <summary>
        /// Uses the index in the shared list, giving "controller0.pload" for the first entry and
        /// "controller-1.pload" for an unregistered controller.
        /// </summary>
        public string PayLoadName()
        {
            string sName = "controller" + lAllControllers.IndexOf(this).ToString() + ".pload";
            return sName;
        }
        public virtual void SaveToConfigStream(TagReader tgLocal)
        {
            throw new Exception("Base Controller Type Used for saving config");
        }
        public virtual void LoadConfigFromStream(TagReaderDataTypes Reader)
        {
            throw new Exception("Base Controller Type Used for Loading Config");
        }
        /// <summary>
        /// Builds a new hardware object, replacing any earlier one along with its connector layout.
        /// DIS12 is built with 4 and every other type with 8. ssdParent is passed in, so it must be
        /// set beforehand.
        /// </summary>
        public void SetController(ControllerType ct)
        {
            this.ControllerType = ct;
            if (ct == ControllerType.DIS12)
            {
                this.hwcInternal = new HWController(4,this.ssdParent);
            }
            else if (ct == ControllerType.DIS14)
            {
                this.hwcInternal = new HWController(8, this.ssdParent);
            }
            else
            {
                this.hwcInternal = new HWController(8, this.ssdParent);
            }

        }

        public void FindDisplayBoards(object o)
        {
            cgeElement.FindDisplayBoards(o, this.XOffset, this.YOffset, this.dbDef, this.hwcInternal, this.PixelHeight, this.PixelWidth, this);
        }
        public void FindDisplayBoardsLocal(object o)
        {
            cgeElement.FindDisplayBoardsLocal(o, this.iXOffset, this.iYOffset, this.dbDef, this.hwcInternal, this.PixelWidth, this.PixelHeight,this);
        }
        public void UnSelect(bool HideOutputText)
        {
            cgeElement.UnSelect(HideOutputText);
        }

        /// <summary>
        /// Writes iValue big-endian into iBytesWide bytes starting at byte iAddress. Bytes that
        /// fall past the end of bData are skipped while the counters still advance, and when bData
        /// is null all of them are skipped. Example: value 0x1234 with width 2 at address 10 stores
        /// 0x12 at byte 10 and 0x34 at byte 11.
        /// </summary>
        protected void AssignIntV2(int iAddress, int iValue, int iBytesWide)
        {
            int CurAddress = iAddress;
            int iAddCount = 0;
            byte[] Data = Int2ByteV2(iValue, iBytesWide);
            while (iAddCount < Data.Length)
            {
                if ((this.bData != null) && (this.bData.Length > CurAddress))
                {
                    this.bData[CurAddress++] = Data[iAddCount++];
                }
                else
                {
                    CurAddress++;
                    iAddCount++;
                }
            }
        }
        /// <summary>
        /// Like AssignIntV2 with 4 bytes, but iAddress counts 4-byte words, so address 3 writes
        /// bytes 12 to 15.
        /// </summary>
        protected void AssignInt(int iAddress, int iValue)
        {
            int CurAddress = iAddress * 4;
            int iAddCount = 0;
            byte[] Data = this.Int2Byte(iValue);
            while (iAddCount < 4)
            {
                if ((this.bData != null) && (this.bData.Length > CurAddress))
                {
                    this.bData[CurAddress++] = Data[iAddCount++];
                }
                else
                {
                    CurAddress++;
                    iAddCount++;
                }
            }

        }
        /// <summary>
        /// Reads the 4-byte big-endian word at word index iAddress; Byte2Int gives 0 for null data
        /// and handles data that ends early.
        /// </summary>
        protected int ReadInt(int iAddress)
        {
            int iVar = 0;
            int CurAddress = iAddress * 4;
            iVar = Byte2Int(this.bData, CurAddress, 4);

            return iVar;
        }

        /// <summary>
        /// Fills from the last byte backwards, giving big-endian order, so 0x01020304 becomes {1,
        /// 2, 3, 4}.
        /// </summary>
        protected byte[] Int2Byte(int Var)
        {
            byte[] b;

            b = new byte[4];
            for (int i = 3; i >= 0; i--)
            {
                b[i] = (byte)(Var & 0xff);


                Var = Var >> 8;
            }
            return b;
        }

        /// <summary>
        /// Same big-endian fill for any width; bytes above the width are dropped, so 0x12345 with
        /// width 2 gives {0x23, 0x45}.
        /// </summary>
        protected byte[] Int2ByteV2(int Var, int BytesWide)
        {
            byte[] b;

            b = new byte[BytesWide];
            for (int i = BytesWide - 1; i >= 0; i--)
            {
                b[i] = (byte)(Var & 0xff);
                Var = Var >> 8;
            }
            return b;
        }
        /// <summary>
        /// Converts the bytes in a byte array index'ed by the input parameter into an integer.
        /// </summary>
        /// <param name="Var">Byte array to retrieve interger from.</param>
        /// <param name="index">Point in the array to start retrieval.</param>
        /// <param name="ByteCount">Number of bytes to read.</param>
        /// <returns>Return the integer retrieved from the array.</returns>
        protected int Byte2Int(byte[] Var, int index, int ByteCount)
        {
            int iReturn = 0;
            int iCount = 0;
            if (Var != null)
            {
                // Accumulates big-endian, shifting only when another byte will follow. If the
                // array ends early, the result holds just the bytes that were read: {0x01, 0x02}
                // asked for 4 bytes from index 0 gives 0x0102 = 258. A null array gives 0.
                while (iCount < ByteCount && index < Var.Length)
                {
                    iReturn += Var[index++];
                    iCount++;
                    if ((iCount < ByteCount) && index < Var.Length)
                    {
                        iReturn = iReturn << 8;
                    }
                }
            }
            return iReturn;
        }

        /// <summary>
        /// Parks every connector at one board's size with a Y offset equal to the controller's
        /// pixel height, just below its area. AssignCableTestResults disables connectors whose Y
        /// offset is at or past that height, so parked connectors count as unused. Any exception is
        /// swallowed.
        /// </summary>
        private void ClearContollerOutputs()
        {
            DisplayBoardDef dbDef = this.dbDef;
            try
            {

                double dRows = (double)this.BoardsHigh / (double)hwcInternal.ConnectorCount;

                for (int i = 0; i < this.hwcInternal.ConnectorCount; i++)
                {
                    DISConnector dConnector = this.hwcInternal.GetConnector(i);
                    dConnector.PixelWidth = dbDef.Width;
                    dConnector.PixelHeight = dbDef.Height;
                    dConnector.iYOffset = this.PixelHeight;
                    dConnector.iXOffset = 0;
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Removing this entry shifts the index of every later controller, and with it their IP
        /// addresses and payload names.
        /// </summary>
        public void DeleteController()
        {
            lAllControllers.Remove(this);
        }

        public void PurgeBoards()
        {
            this.cgeElement.PurgeBoards(this.XOffset, this.YOffset, this.dbDef, this.hwcInternal);
        }

        /// <summary>
        /// Gives one connector a pixel rectangle in controller-local coordinates; when GetConnector
        /// gives null, nothing changes.
        /// </summary>
        public void SetControllerOutput(int outputnumber, int x, int y, int width, int height)
        {
            DISConnector dConnector = this.Hardware.GetConnector(outputnumber);
            DisplayBoardDef dbDef = this.dbDef;

            if (dConnector != null)
            {
                dConnector.PixelWidth = width;
                dConnector.PixelHeight = height;
                dConnector.iYOffset = y;
                dConnector.iXOffset = x;
            }
        }
        /// <summary>
        /// Parks all connectors, then lays them out as full-width horizontal bands. When there are
        /// no more board rows than connectors, connector i takes row i and the remaining connectors
        /// stay parked.
        /// </summary>
        public void AutoSetControllerOutputs()
        {
            DisplayBoardDef dbDef = this.dbDef;
            this.ClearContollerOutputs();
            // Any exception is swallowed, leaving whatever layout had been reached.
            try
            {

                double dRows = (double)this.BoardsHigh / (double)hwcInternal.ConnectorCount;
                if (BoardsHigh <= hwcInternal.ConnectorCount)
                {
                    int iOffset = 0;
                    for (int i = 0; i < this.BoardsHigh; i++)
                    {
                        DISConnector dConnector = this.hwcInternal.GetConnector(i);
                        dConnector.PixelWidth = this.PixelWidth;
                        dConnector.PixelHeight = dbDef.Height;
                        dConnector.iYOffset = iOffset;
                        dConnector.iXOffset = 0;
                        iOffset += dbDef.Height;
                    }
                }
                else
                {
                    // Otherwise rows are split by flooring running shares. With 10 rows and 4
                    // connectors, dRows is 2.5, so the connectors get 2, 3, 2 and 3 rows (floor of
                    // 2.5, 5-2, 7.5-5 and 10-7). Every row is assigned and the offsets stack
                    // downward.
                    int iOffset = 0;
                    double dTotal = 0;
                    for (int i = 0; i < this.hwcInternal.ConnectorCount; i++)
                    {
                        DISConnector dConnector = this.hwcInternal.GetConnector(i);
                        int iRows = (int)(dRows * (i + 1) - dTotal);
                        dTotal += iRows;
                        dConnector.PixelWidth = this.PixelWidth;
                        dConnector.PixelHeight = iRows * dbDef.Height;
                        dConnector.iYOffset = iOffset;
                        dConnector.iXOffset = 0;
                        iOffset += iRows * dbDef.Height;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Calling this twice adds a duplicate entry, and IndexOf then reports the first position.
        /// </summary>
        public void SetControllerAsUsed()
        {
            lAllControllers.Add(this);
        }

        /// <summary>
        /// Removes controllers that have no parent. The index steps back after each removal so the
        /// entry that slid into that slot is still checked.
        /// </summary>
        public static void CleanOrphanedControllers()
        {
            for (int i = 0; lAllControllers != null && i < lAllControllers.Count; i++)
            {
                if (lAllControllers[i].ssdParent == null)
                {
                    lAllControllers.RemoveAt(i--);
                }
            }
        }

        public static void CleanAllControllers()
        {
            if (lAllControllers != null)
            {
                lAllControllers.Clear();
            }
        }

        /// <summary>
        /// Returns the shared list object itself, so changes made through it renumber controllers.
        /// </summary>
        public static List<Controller> GetStaticControllerList()
        {
            return lAllControllers;
        }

        /// <summary>
        /// Builds the parallel-output table by looping over 16 channels, each board column, and
        /// each chip pair on a board. Each entry holds the pixel index in its low bits and a fixed
        /// offset in its upper 16 bits: half a board's height in rows times the controller width.
        /// </summary>
        private int[] GenerateParallelPixelTableLookup_worker()
        {
            int[] Lookup = new int[this.iPixelWidth * 4];

            int[] PixelBoardTable = dbDef.PixelBoardTable;

            int GlobalDimmer = 1;
            if (ssdParent.aod.GlobalDimmer == false)
            {
                GlobalDimmer = 0;
            }

            int iPixelWidth = this.iPixelWidth;
            int iBoardWidth = this.ssdParent.DisplayBoard.Width;
            int iBoardHeight = this.ssdParent.DisplayBoard.Height;
            int hPerBoard = this.ssdParent.DisplayBoard.ChipsPerBoard;
            int iXOffset = 0;
            int iYOffset = 0;
            int iBoardsWide = this.BoardsWide;

            // Halving the board height sets that upper offset to half a board; halving chips per
            // board gives one entry per chip pair.
            iBoardHeight = iBoardHeight >> 1;
            hPerBoard = hPerBoard >> 1;

            int iXYOffset = iBoardHeight * iPixelWidth;
            iXYOffset = iXYOffset << 16;
            //Add 1 for the global dimmer
            if (GlobalDimmer == 1)
            {
                iXOffset++;
            }
            int iCount = 0;
            int iChannel = 0;
    
                for (iChannel = 0; iChannel < 0x10; iChannel++)
                {
                    for (int iBoardX = 0; iBoardX < iBoardsWide; iBoardX++)
                    {
                        for (int iBoard = 0; iBoard < hPerBoard; iBoard++)
                        {
                            int iLocalBoardNumber = iBoard << 5;
                            int iLocalChannel = iLocalBoardNumber | iChannel;
                            iLocalChannel &= 0xffff;

                            // The board table is indexed by the chip-pair number shifted left 5
                            // bits and OR'd with the channel. Each entry holds the in-board X in
                            // bits 8 to 15 and Y in bits 0 to 7.
                            int iXYLookup = PixelBoardTable[iLocalChannel];

                            int iXLookup = (iXYLookup & 0xff00) >> 8;
                            int iYLookup = (iXYLookup & 0xff);

                            int iYAdd = iYLookup * iPixelWidth;
                            int iTotal = iXLookup + iYAdd;
                            int iBoardStart = iBoardX * iBoardWidth;
                            int iBoardStackHeightLocal = iPixelWidth * iYOffset;
                            // Example: entry 0x0503 (X 5, Y 3), pixel width 64, board column 1
                            // with 16-pixel boards and the dimmer on gives 5 + 3*64 + 1 + 16 =
                            // 214. iYOffset stays 0, so the stack-height term adds nothing.
                            int iPixel = iTotal + iXOffset + iBoardStart + iBoardStackHeightLocal;
                            int iYXRet = iXYOffset | iPixel;

                            Lookup[iCount++] = iYXRet;
                        }
                    }
                }

            return Lookup;
        }
        /// <summary>
        /// Chooses the parallel or the serial builder from the sign's ParallelOutput flag; both
        /// read dbDef and the current connector layout.
        /// </summary>
        public int[] GetPixelTable()
        {
            int[] PixelLookup = null;

            if (this.ssdParent.aod.ParallelOutput == true)
            {
                PixelLookup = GenerateParallelPixelTableLookup_worker();
            }
            else
            {
                PixelLookup = GeneratePixelTableLookup_Worker();
            }
            return PixelLookup;
        }

        /// <summary>
        /// Builds the serial table by walking each connector, then chips 0 to 15, then the board
        /// rows and columns of that connector's stack, then each chip position on a board. Every
        /// position becomes a pixel index in the controller's frame.
        /// </summary>
        private int[] GeneratePixelTableLookup_Worker()
        {
            int[] PixelBoardTable = dbDef.PixelBoardTable;
            // Colour boards pack two positions per entry, so the table is half the pixels plus
            // one. Monochrome and SDP256 boards get one entry per pixel plus one.
            int[] PixelLookup = new int[this.iPixelWidth * this.PixelHeight / 2 + 1];

            if (!this.dbDef.Color)
            {
                PixelLookup = new int[this.iPixelWidth * this.PixelHeight + 1];
            }
            else if (this.dbDef.DisplayBoard == DataEnum.DisplayBoardType.SDP256)
            {
                PixelLookup = new int[this.iPixelWidth * this.PixelHeight + 1]; //SDP256 did not have a buffer, we are particularly rigid about running off the end
            }

            bool fGlobalDimmer = false;
            uint CurrentConnector = 0;
            uint LastConnector = 0;

            uint SignBoardsWide = 0;
            uint BoardWidth = 0;
            uint BoardHeight = 0;

            uint RowOffset = 0;

            uint BoardsHigh = 0;

            uint BoardsWide = 0;

            uint ChannelOffset = 0;
            uint TotalBoards = 0;

            uint ThisConnectorWidth = 0;
            uint ThisConnectorHeight = 0;

            uint ChipsPerBoard = 0;

            uint CurrentChip = 0;

            uint PixelCounter = 0;

            uint LocalChipNumber = 0;

            fGlobalDimmer = false;

            if (ssdParent.aod.GlobalDimmer == true)
            {
                fGlobalDimmer = true;
            }

            CurrentConnector = 0;
            LastConnector = (uint)(this.hwcInternal.ConnectorCount - 1);

            SignBoardsWide = (uint)this.iPixelWidth;
            BoardWidth = (uint)dbDef.Width;
            BoardHeight = (uint)dbDef.Height;

            uint DataRight2Left = 0;

            // This flag is raised when the board definition's DataRight2Left is false; when
            // raised, board columns are counted from the connector's right edge.
            if (dbDef.DataRight2Left == false)
                DataRight2Left = 1;

            uint DataTop2Bottom = 0;

            // Top2Bottom reverses the board rows within each connector in the same way.
            if (ssdParent.Top2Bottom == true)
                DataTop2Bottom = 1;

            // Only colour boards other than SDP256 use paired entries.
            if ((this.dbDef.Color == true) && (this.dbDef.DisplayBoard != DataEnum.DisplayBoardType.SDP256))
            {
                LocalChipNumber = 1;
            }
            else
            {
                LocalChipNumber = 0;
            }

            ChipsPerBoard = (uint)dbDef.ChipsPerBoard;
            // After the increment, LastConnector holds the connector count, which the loop uses as
            // its bound.
            LastConnector += 1;
            PixelCounter = 0;
            uint XOffsetCalculated = 0;
            uint YOffsetCalculated = 0;
            uint CalculatedOffsetPixel = 0;
            uint ShiftedPixel = 0;
            for (CurrentConnector = 0; CurrentConnector < LastConnector; CurrentConnector++)
            {
                XOffsetCalculated = (uint)(this.hwcInternal.GetConnector((int)CurrentConnector).iXOffset);
                YOffsetCalculated = (uint)(this.hwcInternal.GetConnector((int)CurrentConnector).iYOffset);
                ThisConnectorWidth = (uint)this.hwcInternal.GetConnector((int)CurrentConnector).BoardStackWidth;
                ThisConnectorHeight = (uint)this.hwcInternal.GetConnector((int)CurrentConnector).BoardStackHeight;

                if (fGlobalDimmer == true)
                {
                    XOffsetCalculated += 1; //0 is for the dimmer and 1 is for the actual display data
                }
                // Chips form the outer loop within a connector, so every position for chip 0
                // across the stack comes before any position for chip 1.
                for (CurrentChip = 0; CurrentChip < 0x10; CurrentChip++)
                {
                    for (BoardsHigh = 0; BoardsHigh < ThisConnectorHeight; BoardsHigh++)
                    {
                        for (BoardsWide = 0; BoardsWide < ThisConnectorWidth; BoardsWide++)
                        {
                            for (TotalBoards = 0; TotalBoards < ChipsPerBoard; TotalBoards++)
                            {
                                // Here the index is the chip position shifted left 4 bits and OR'd
                                // with the chip number, unlike the 5-bit shift in the parallel
                                // builder.
                                uint LocalBoardNumber = ((TotalBoards << 4) | CurrentChip) & 0xffff;

                                uint BoardLookup = (uint)PixelBoardTable[(int)LocalBoardNumber];

                                uint PixelXLookup = (BoardLookup & 0xff00)>>8;
                                uint PixelYLookup = (BoardLookup & 0xff);
                                uint YAdd = (PixelYLookup) * SignBoardsWide;
                                if (DataRight2Left == 1)
                                {
                                    ChannelOffset = ThisConnectorWidth - 1 - BoardsWide;
                                }
                                else
                                {
                                    ChannelOffset = BoardsWide;
                                }

                                // The pixel index is built from these terms: in-board Y times the
                                // width, the column times the board width, the row times the board
                                // height times the width, in-board X, the connector's X offset
                                // (plus 1 with the dimmer), and the connector's Y offset times the
                                // width. Example: width 64, 16 by 16 boards, column 1, row 0, X 2,
                                // Y 1, offsets 0 and no dimmer gives 64 + 16 + 2 = 82.
                                uint BoardXOffset = ChannelOffset * BoardWidth;

                                //This one handles the starting y index.
                                if (DataTop2Bottom == 1)
                                {
                                    RowOffset = ThisConnectorHeight - 1 - BoardsHigh;
                                }
                                else
                                {
                                    RowOffset = BoardsHigh;
                                }

                                //Calculate the height offset.
                                uint ConnectorHeightOffset = (RowOffset * BoardHeight) * SignBoardsWide;

                                //Consider the Y Offset for the Sign as a whole.
                                uint YOffsetSign = (YOffsetCalculated) * SignBoardsWide;

                                //Calculate the total offset.
                                CalculatedOffsetPixel = (YAdd + BoardXOffset + ConnectorHeightOffset + PixelXLookup + XOffsetCalculated + YOffsetSign);

                                // In paired mode, an even chip position puts its pixel in the
                                // upper 16 bits. The following odd position fills the lower 16
                                // bits and then stores the entry, so pixels 100 and 101 become
                                // 0x00640065.
                                if (LocalChipNumber == 1)
                                {
                                    bool fPixCounter = false;
                                    if ((TotalBoards & 1) != 0)
                                    {
                                        fPixCounter = true;
                                    }

                                    //This handles the odd (Green/Blue Pixels)
                                    if (fPixCounter == true)
                                    {
                                        ShiftedPixel = (ShiftedPixel & 0xffff0000) | (CalculatedOffsetPixel & 0xffff);
                                        try
                                        {
                                            // Writes past the end of the array are dropped, while
                                            // PixelCounter keeps counting.
                                            if (PixelCounter < PixelLookup.Length)
                                                PixelLookup[PixelCounter] = (int)ShiftedPixel;
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                        PixelCounter++;
                                    }
                                    else //Pixel counter is 0, this handles red/green pixels
                                    {
                                        ShiftedPixel = (CalculatedOffsetPixel << 16);
                                    }
                                }
                                else
                                {
                                    // Unpaired mode stores the same pixel in both halves, with one
                                    // entry per position.
                                    ShiftedPixel = (CalculatedOffsetPixel << 16);
                                    ShiftedPixel = ShiftedPixel | (CalculatedOffsetPixel & 0xffff);

                                    try
                                    {
                                        if (PixelCounter < PixelLookup.Length)
                                            PixelLookup[PixelCounter] = (int)ShiftedPixel;
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    PixelCounter++;

                                }
                            }
                        }
                    }
                }
            }
            return PixelLookup;
        }

        /// <summary>
        /// Returns the attached calibration data when there is one. Otherwise it returns a
        /// zero-filled table of 4 bytes per controller pixel, so 64 by 32 pixels gives 8192 bytes.
        /// </summary>
        public byte[] GenerateCalibrationTable()
        {
            byte[] CalInfo = null;

            if (Calibration != null)
            {
                CalInfo = Calibration.CalibrationData;
            }
            else
            {
                CalInfo = new byte[this.iPixelWidth * this.iPixelHeight * 4];
            }
            return CalInfo;
        }
        public int[] GenerateFeedbackPixelTable()
        {
            return this.dbDef.FeedbackPixelBoardTable;
        }

        public int[] GenerageFeedbackConfigTable()
        {
            return this.dbDef.FeedbackConfigBoardTable;
        }
        /// <summary>
        /// Keeps the raw status byte and enables only connectors whose Y offset lies inside the
        /// controller height, so parked connectors end up disabled. Each connector then receives
        /// the byte together with its own index.
        /// </summary>
        public void AssignCableTestResults(byte bTestResults)
        {
            this.bCableStatus = bTestResults;

            for (int ii = 0; ii < this.hwcInternal.ConnectorCount; ii++)
            {
                DISConnector dConnector = hwcInternal.GetConnector(ii);
                if (dConnector.iYOffset >= this.PixelHeight)
                {
                    dConnector.Enabled = false;
                }
                else
                {
                    dConnector.Enabled = true;
                }
                dConnector.AssignCableTestStatus(bTestResults, ii);
            }

        }

        /// <summary>
        /// The board coordinates are sign-wide. The controller range check is global, and each
        /// connector's start and end are also compared in global boards.
        /// </summary>
        public DISConnector GetServiceConnector(int iBoardX, int iBoardY)
        {
            DISConnector dConnectorReturn = null;
            bool fFoundConnector = false;
            SignSettingsData ssdParent = this.ssdParent;
            // Example: with 32 by 16 boards and an XOffset of 64, the controller starts at board
            // column 2, and with BoardsWide 3 it covers columns 2 to 4.
            int iXStart = this.XOffset / ssdParent.DisplayBoard.Width;
            int iYStart = this.YOffset / ssdParent.DisplayBoard.Height;
            int iXStop = iXStart + this.BoardsWide;
            int iYStop = iYStart + this.BoardsHigh;
            if (iXStart <= iBoardX && iXStop > iBoardX)
            {
                if (iYStart <= iBoardY && iYStop > iBoardY)
                {
                    // We are in the right controller, search for the connectors
                    for (int i = 0; i < this.hwcInternal.ConnectorCount && !fFoundConnector; i++)
                    {
                        //search x & y
                        DISConnector dConnector = this.hwcInternal.GetConnector(i);
                        int iConnectorBoardXStart = dConnector.iXOffset / ssdParent.DisplayBoard.Width;
                        int iConnectorBoardYStart = dConnector.iYOffset / ssdParent.DisplayBoard.Height;
                        // Connector offsets are controller-local, so the controller's start board
                        // is added before comparing. The first connector containing the board is
                        // returned, or null when none does.
                        int iConnectorBoardXGStart = iConnectorBoardXStart + iXStart;
                        int iConnectorBoardYGStart = iConnectorBoardYStart + iYStart;
                        int iConnectorX2 = iConnectorBoardXGStart + (dConnector.PixelWidth / ssdParent.DisplayBoard.Width);
                        int iConnectorY2 = iConnectorBoardYGStart + (dConnector.PixelHeight / ssdParent.DisplayBoard.Height);
                        if (iConnectorBoardXGStart <= iBoardX && iConnectorX2 > iBoardX)
                        {
                            if (iConnectorBoardYGStart <= iBoardY && iConnectorY2 > iBoardY)
                            {
                                dConnectorReturn = dConnector;
                                fFoundConnector = true;
                            }
                        }
                    }
                }
            }
            return dConnectorReturn;
        }

        /// <summary>
        /// Connector numbers at or past the count give false; otherwise the result is that
        /// connector's cable test.
        /// </summary>
        public bool ConnectorOutputValid(int iConnectorNumber)
        {
            bool fResult = false;

            if (iConnectorNumber < this.hwcInternal.ConnectorCount)
            {
                fResult = this.hwcInternal.GetConnector(iConnectorNumber).CableTest;
            }
            return fResult;
        }
        /// <summary>
        /// The base reports every capability as off, though the ControllerCaps constructor still
        /// marks it Supported.
        /// </summary>
        public virtual ControllerCaps GetControllerCaps()
        {
            return new ControllerCaps(false, false, false, false, false, false, false, false);
        }

        protected uint GetVersionInt(string sVersion)
        {
            uint iVersion = 0;
            try
            {
                string[] sVersionStringArray = sVersion.Split(new char[] { '.' });
                if (sVersionStringArray != null && sVersionStringArray.Length == 4)
                {
                    for (int i = 0; i < sVersionStringArray.Length; )
                    {
                        iVersion += Convert.ToUInt32(sVersionStringArray[i]);
                        i++;
                        if (i < sVersionStringArray.Length)
                        {
                            iVersion = iVersion << 8;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                iVersion = 0;
            }

            return iVersion;

        }
    }

    /// <summary>
    /// All flags are read-only except Supported, which the constructor sets to true.
    /// </summary>
    public class ControllerCaps
    {
        private bool bPixelTable;
        private bool bCalTable;
        private bool bPixelBoardTable;
        private bool bControllerStatusRequest;
        private bool bFeedback;
        private bool bGammaTable;
        private bool bCableTest;
        private bool bConfigTest;
        private bool bSupported;

        public bool PixelTable
        {
            get
            {
                return this.bPixelTable;
            }
        }
        public bool CalTable
        {
            get
            {
                return this.bCalTable;
            }
        }
        public bool PixelBoardTable
        {
            get
            {
                return this.bPixelBoardTable;
            }
        }
        public bool ControllerStatusRequest
        {
            get
            {
                return this.bControllerStatusRequest;
            }
        }
        public bool Feedback
        {
            get
            {
                return this.bFeedback;
            }
        }
        public bool GammaTable
        {
            get
            {
                return this.bGammaTable;
            }
        }
        public bool CableTest
        {
            get
            {
                return this.bCableTest;
            }
        }
        public bool ConfigTest
        {
            get
            {
                return this.bConfigTest;
            }
        }
        public bool Supported
        {
            get
            {
                return this.bSupported;
            }
            set
            {
                this.bSupported = value;
            }
        }

        /// <summary>
        /// The parameter order (pixel table, pixel board table, cal table, ...) differs from the
        /// field order, so callers must follow this parameter list.
        /// </summary>
        public ControllerCaps(bool pixeltable, bool pixelboardtable, bool caltable, bool controllerstatusrequest, bool feedback, bool gammatable, bool cabletest, bool configtest)
        {
            this.bPixelTable = pixeltable;
            this.bCalTable = caltable;
            this.bPixelBoardTable = pixelboardtable;
            this.bControllerStatusRequest = controllerstatusrequest;
            this.bFeedback = feedback;
            this.bGammaTable = gammatable;
            this.bSupported = true;
            this.bFeedback = feedback;
            this.bCableTest = cabletest;
            this.bConfigTest = configtest;


        }

    }
}
