/*
 * Describes a DIS12 display controller. It sets the supported clock speeds and their timing
 * values, reads and writes the controller's section of a tag-based configuration file, and builds
 * the binary payload for the hardware. The constructor seeds defaults, a clock timing table and
 * the connector model, then assigns the board definition; that setter snaps any Unknown clock to a
 * supported one. LoadConfigFromStream reads the same tag names that SaveToConfigStream writes, and
 * hands connector blocks to the connector model. GeneratePayLoad combines the parent sign
 * settings, the clock table and the connector list into a fixed-size byte buffer at set offsets.
 */
using System;
using System.Net;
using System.Collections.Generic;
using FileInterface;
using DataEnum;

namespace FrameControl
{
    public class DIS12Controller : Controller
    {
        /// <summary>
        /// Read through the parent settings on every access, so ssdParent must be set before a
        /// payload is built; the constructor assigns it first.
        /// </summary>
        private int iCalBypass { get { return ssdParent.aod.iCalBypass; } }
        private int iFirstConnector;
        /// <summary>
        /// GeneratePayLoad overwrites this with the connector count minus one, so a value loaded
        /// from config only lasts until the next payload.
        /// </summary>
        private int iLastConnector;
        private int iSBCResetTimeoutSeconds;
        /// <summary>
        /// Saving config and building a payload both recompute this as parent board width times
        /// height divided by 16, which replaces any loaded value.
        /// </summary>
        private int iChipsPerBoard;
        /// <summary>
        /// The feedback address parts return the controller's own address fields and discard any
        /// assigned value.
        /// </summary>
        public override int Feedback_IP_A { get { return iIP_A; } set { } }
        public override int Feedback_IP_B { get { return iIP_B; } set { } }
        public override int Feedback_IP_C { get { return iIP_C; } set { } }
        public override int Feedback_IP_D { get { return iIP_D; } set { } }
        public int PCResetTimeout { set { iSBCResetTimeoutSeconds = value; } }

        /// <summary>
        /// The static constructor fills both lists once, in descending order from Clock80 to
        /// Clock4; the nearest-clock searches walk them in that order.
        /// </summary>
        private static List<ClockSpeed> lValidGClocks;
        private static List<ClockSpeed> lValidDataClocks;

        public static List<ClockSpeed> ValidGClocks { get { return lValidGClocks; } }
        public static List<ClockSpeed> ValidDataClocks { get { return lValidDataClocks; } }

        public override DisplayBoardDef DisplayBoard
        {
            get { return dbDef; }
            // Only clocks still set to Unknown are replaced, so a clock the definition already
            // names is kept as it is.
            set
            {
                dbDef = value;
                if(dbDef.ActualGClock==ClockSpeed.Unknown)
                {
                    dbDef.ActualGClock = GetNearestGClock(dbDef.DefaultGClock);
                }
                if (dbDef.AcutalDataClock == ClockSpeed.Unknown)
                {
                    dbDef.AcutalDataClock = GetNearestDataClock(dbDef.DefaultDataClock);
                }
            }
        }

        static DIS12Controller()
        {
            // Both lists hold the same seven speeds, and each speed also has an HDataClocks entry,
            // which GeneratePayLoad's lookups need.
            lValidDataClocks = new List<ClockSpeed>();
            lValidGClocks = new List<ClockSpeed>();
            lValidGClocks.Add(ClockSpeed.Clock80);
            lValidGClocks.Add(ClockSpeed.Clock40);
            lValidGClocks.Add(ClockSpeed.Clock20);
            lValidGClocks.Add(ClockSpeed.Clock10);
            lValidGClocks.Add(ClockSpeed.Clock7);
            lValidGClocks.Add(ClockSpeed.Clock5);
            lValidGClocks.Add(ClockSpeed.Clock4);
            lValidDataClocks.Add(ClockSpeed.Clock80);
            lValidDataClocks.Add(ClockSpeed.Clock40);
            lValidDataClocks.Add(ClockSpeed.Clock20);
            lValidDataClocks.Add(ClockSpeed.Clock10);
            lValidDataClocks.Add(ClockSpeed.Clock7);
            lValidDataClocks.Add(ClockSpeed.Clock5);
            lValidDataClocks.Add(ClockSpeed.Clock4);
        }

        public DIS12Controller(String Name, DisplayBoardDef dbNewDef, SignSettingsData ParrentSettings, ConfigGUIElements cge)
            : base()
        {
            ssdParent = ParrentSettings;
            sFirmwareVersion = "";
            sLoadedFeedbackIPAddress="";
            sLoadedIPAddress = "";
            // Timing table keyed by ClockSpeed; GeneratePayLoad looks up both the G clock and the
            // data clock here.
            HDataClocks = new System.Collections.Hashtable();
            // ClockDef is a value type, so each Add boxes a copy, and this one local can be
            // refilled for the next speed without changing earlier entries.
            ClockDef cdDef;
            cdDef.TPH = 80;
            cdDef.TPL = 36;
            cdDef.TSU = 46;
            cdDef.GClock = 80;
            HDataClocks.Add(ClockSpeed.Clock80, cdDef);
            cdDef.TPH = 40;
            cdDef.TPL = 10;
            cdDef.TSU = 23;
            cdDef.GClock = 40;
            HDataClocks.Add(ClockSpeed.Clock40, cdDef);
            cdDef.TPH = 20;
            cdDef.TPL = 4;
            cdDef.TSU = 10;
            cdDef.GClock = 20;
            HDataClocks.Add(ClockSpeed.Clock20, cdDef);
            cdDef.TPH = 9;
            cdDef.TPL = 2;
            cdDef.TSU = 4;
            cdDef.GClock = 10;
            HDataClocks.Add(ClockSpeed.Clock10, cdDef);
            cdDef.TPH = 6;
            cdDef.TPL = 0;
            cdDef.TSU = 2;
            cdDef.GClock = 7;
            HDataClocks.Add(ClockSpeed.Clock7, cdDef);
            cdDef.TPH = 4;
            cdDef.TPL = 0;
            cdDef.TSU = 0;
            cdDef.GClock = 5;
            HDataClocks.Add(ClockSpeed.Clock5, cdDef);
            cdDef.TPH = 2;
            cdDef.TPL = 0;
            cdDef.TSU = 0;
            cdDef.GClock = 4;
            HDataClocks.Add(ClockSpeed.Clock4, cdDef);

            cgeElement = cge;
            
            sName = Name;
            iIP_A = 192;
            iIP_B = 168;
            iIP_C = 13;
            iIP_D = 3;
            // Byte length of the buffer GeneratePayLoad allocates.
            iGlobalAddressSpace = 600;
            
            hwcInternal = new HWController(4, ssdParent);
            
            iFirstConnector = 0;
            iLastConnector = 3;
            iSBCResetTimeoutSeconds = 0;
            iChipsPerBoard = 8;
            SetController(FrameControl.ControllerType.DIS12);            
            // Assigned last and through the property, so its setter snaps Unknown clocks; the
            // static lists it searches are already filled.
            this.DisplayBoard = dbNewDef;
        }


        /// <summary>
        /// Walks ValidGClocks from the front, keeping each entry whose integer value is no greater
        /// than the requested one, and stops at the first entry that is greater. The result is the
        /// last entry of that leading run. If the first entry is already greater, the loop ends at
        /// once and the first entry is returned. The outcome depends on the enum's integer values
        /// together with the list order.
        /// </summary>
        public ClockSpeed GetNearestGClock(ClockSpeed csSpeed)
        {
            ClockSpeed csNear = DIS12Controller.ValidGClocks[0];
            int localClockSpeed = (int)csSpeed;
            int i = 0;
            bool bDone = false;
            while (!bDone && (i < DIS12Controller.ValidGClocks.Count))
            {
                if (((int)DIS12Controller.ValidGClocks[i]) <= localClockSpeed)
                {
                    csNear = DIS12Controller.ValidGClocks[i];
                    i++;
                }
                else
                {
                    bDone = true;
                }

            }
            return csNear;
        }

        /// <summary>
        /// Same walk as GetNearestGClock, over ValidDataClocks; the two lists hold the same speeds,
        /// so equal inputs give equal results.
        /// </summary>
        public ClockSpeed GetNearestDataClock(ClockSpeed csSpeed)
        {
            // As in the G clock search, the fallback here is the first list entry.
            ClockSpeed csNear = DIS12Controller.ValidDataClocks[0];
            int localClockSpeed = (int)csSpeed;
            int i = 0;
            bool bDone = false;
            while (!bDone && (i < DIS12Controller.ValidDataClocks.Count))
            {
                if (((int)DIS12Controller.ValidDataClocks[i]) <= localClockSpeed)
                {
                    csNear = DIS12Controller.ValidDataClocks[i];
                    i++;
                }
                else
                {
                    bDone = true;
                }

            }
            return csNear;
        }
        /// <summary>
        /// Consumes tags until the closing /controller tag arrives or ReadNextTag returns false;
        /// unrecognised tags are ignored.
        /// </summary>
        public override void LoadConfigFromStream(TagReaderDataTypes Reader)
        {
            bool bDone = false;
            while (!bDone)
            {
                // bDone is set before the result is examined, so a valid result from the last read
                // is still applied on the final pass.
                bDone = !Reader.ReadNextTag();
                TagResults tr = Reader.Results;
                if (tr.ResultValid)
                {
                    if (tr.Tag.Equals("/controller"))
                    {
                        bDone = true;
                    }
                    else if (tr.Tag.Equals("ipaddress"))
                    {
                        sLoadedIPAddress = tr.StringResult;
                    }
                    else if (tr.Tag.Equals("x"))
                    {
                        XOffset = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("y"))
                    {
                        YOffset = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("width"))
                    {
                        PixelWidth = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("height"))
                    {
                        PixelHeight = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("feedback_ip"))
                    {
                        sLoadedFeedbackIPAddress = tr.StringResult;
                    }
                    else if (tr.Tag.Equals("payload"))
                    {
                        // The payload file name is rebuilt from the controller's list position on
                        // save, so the loaded value is skipped.
                        continue;
                    }
                    else if (tr.Tag.Equals("firstconnector"))
                    {
                        iFirstConnector = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("lastconnector"))
                    {
                        iLastConnector = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("board_chip_length"))
                    {
                        iChipsPerBoard = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("connector"))
                    {
                        // Hands the shared reader to the connector model to read the connector
                        // block.
                        hwcInternal.LoadConnectorFromStream(Reader);
                    }
                }
            }
        }


        /// <summary>
        /// Writes the controller block using the tag names that LoadConfigFromStream reads.
        /// </summary>
        public override void SaveToConfigStream(TagReader tgLocal)
        {
            int ilocal;
           
           
            tgLocal.SaveTagRoot("controller", true);
            // An address read from config takes precedence; only an empty loaded string falls back
            // to the current IPAddress property.
            if (sLoadedIPAddress != "")
            {
                tgLocal.SaveTag("ipaddress", sLoadedIPAddress);
            }
            else
            {
                tgLocal.SaveTag("ipaddress", IPAddress);
            }
            tgLocal.SaveTag("x", this.XOffset.ToString());
            tgLocal.SaveTag("y", this.YOffset.ToString());
            tgLocal.SaveTag("width", this.PixelWidth.ToString());
            tgLocal.SaveTag("height", this.PixelHeight.ToString());

            if (sLoadedFeedbackIPAddress != "")
            {
                tgLocal.SaveTag("feedback_ip", sLoadedFeedbackIPAddress);
            }
            else
            {
                tgLocal.SaveTag("feedback_ip", FeedbackIPAddress);
            }
            // Name built from this controller's index in the shared controller list, e.g. index 2
            // gives controller2.pload; a controller not in the list gets index -1.
            tgLocal.SaveTag("payload", "controller" + Controller.lAllControllers.IndexOf(this) + ".pload");

            tgLocal.SaveTag("firstconnector", iFirstConnector.ToString());
            tgLocal.SaveTag("lastconnector", iLastConnector.ToString());

            //now save out the global data
            ilocal = 16;
            // Integer division of the parent board area by 16, e.g. a 32 by 16 board gives 512 /
            // 16 = 32. This also updates the field that the connector loop below uses.
            iChipsPerBoard = (ssdParent.DisplayBoard.Width * ssdParent.DisplayBoard.Height) / ilocal;
            tgLocal.SaveTag("board_chip_length", iChipsPerBoard.ToString());

            //lay out the connectorss dynamically
            for (ilocal = 0; ilocal < hwcInternal.ConnectorCount; ilocal++)
            {
                tgLocal.SaveTagRoot("connector", true);
                // Chips on one connector are stack width times chips per board times stack height,
                // e.g. a 2 by 3 stack of 32-chip boards gives 192.
                tgLocal.SaveTag("chip_length", (hwcInternal.GetConnector(ilocal).BoardStackWidth*this.iChipsPerBoard*hwcInternal.GetConnector(ilocal).BoardStackHeight).ToString());
                tgLocal.SaveTag("xoffset", hwcInternal.GetConnector(ilocal).iXOffset.ToString());
                tgLocal.SaveTag("yoffset", hwcInternal.GetConnector(ilocal).iYOffset.ToString());
                tgLocal.SaveTag("segment_width", hwcInternal.GetConnector(ilocal).BoardStackWidth.ToString());
                tgLocal.SaveTag("segment_height", hwcInternal.GetConnector(ilocal).BoardStackHeight.ToString());
                tgLocal.SaveTagRoot("connector", false);
            }
            tgLocal.SaveTagRoot("controller", false);

        }


        /// <summary>
        /// Allocates a fresh zero-filled buffer of iGlobalAddressSpace bytes and writes each
        /// setting into a 4-byte slot at a fixed offset. Slots never written, such as 0 to 15, 96,
        /// 104, 108 and 124, stay zero.
        /// </summary>
        public override byte[] GeneratePayLoad(ControllerRole role)
        {
            int ilocal;
            int iStart;
            bData = new byte[iGlobalAddressSpace];
            // GetControllerCaps builds the same flags on every call, so this branch choice is
            // fixed for this controller type.
            if (GetControllerCaps().CalTable)
            {
                AssignIntV2(16, iCalBypass, 4);
            }
            else{
                AssignIntV2(16, 1, 4);
            }
            
            AssignIntV2(20, ssdParent.aod.i12BitColor, 4);

            
            AssignIntV2(24, iFirstConnector, 4);
            // Recomputed from the live connector count, replacing any loaded value; with no
            // connectors it becomes -1.
            iLastConnector = hwcInternal.ConnectorCount - 1;
            AssignIntV2(28, iLastConnector, 4);

            ClockDef cdTemp;
            // Hashtable returns null for a missing key, and unboxing null to ClockDef throws. A
            // clock that is Unknown or absent from HDataClocks therefore makes this line fail. The
            // board read here is the parent settings' DisplayBoard, not dbDef.
            cdTemp = (ClockDef)HDataClocks[ssdParent.DisplayBoard.ActualGClock];
            AssignIntV2(32, cdTemp.GClock, 4);
            
            // Only the data clock's three timing values are sent, e.g. Clock40 puts TSU 23, TPH 40
            // and TPL 10 at offsets 36, 40 and 44.
            cdTemp = (ClockDef)HDataClocks[ssdParent.DisplayBoard.AcutalDataClock];
            AssignIntV2(36, cdTemp.TSU, 4);
            AssignIntV2(40, cdTemp.TPH, 4);
            AssignIntV2(44, cdTemp.TPL, 4);
            
            // Each colour level is shifted left by two, which multiplies it by 4, e.g. 255 becomes
            // 1020.
            int iDefault = ssdParent.aod.iRedValue;
            iDefault = iDefault << 2;
            AssignIntV2(48, iDefault, 4);

            iDefault = ssdParent.aod.iGreenValue;
            iDefault = iDefault << 2;
            AssignIntV2(52, iDefault, 4);

            iDefault = ssdParent.aod.iBlueValue;
            iDefault = iDefault << 2;
            AssignIntV2(56, iDefault, 4);
            // Slot 100 carries the yellow level only for MasterYellow boards; every other board
            // repeats the red level there.
            if (dbDef.DisplayBoard == DisplayBoardType.MasterYellow)
            {
                iDefault = ssdParent.aod.iYellowValue;
                iDefault = iDefault << 2;
                AssignIntV2(100, iDefault, 4);
            }
            else
            {
                iDefault = ssdParent.aod.iRedValue;
                iDefault = iDefault << 2;
                AssignIntV2(100, iDefault, 4);
            }

            AssignIntV2(60, this.iPixelWidth, 4);
            AssignIntV2(64, ssdParent.DisplayBoard.Width, 4);
            AssignIntV2(68, ssdParent.DisplayBoard.Height, 4);

            ilocal = 16;
            // Same width times height over 16 as the board_chip_length saved to config.
            iChipsPerBoard = (ssdParent.DisplayBoard.Width * ssdParent.DisplayBoard.Height) / ilocal;
            AssignIntV2(72, iChipsPerBoard, 4);
            AssignIntV2(76, ssdParent.aod.PCReset, 4);
            AssignIntV2(80, ssdParent.FanOnTempC, 4);
            AssignIntV2(84, ssdParent.FanOffTempC, 4);
            AssignIntV2(88, ssdParent.DisplayBoard.LeftToRight, 4);
            AssignIntV2(92, GlobalDimmer, 4);
            AssignIntV2(112, PixelHeight, 4);
            AssignIntV2(116, dbDef.BoardSplit, 4);

            int iLocalPixels;
            // Total pixel count, plus one when the global dimmer option is on, e.g. 64 by 32 gives
            // 2048, or 2049 with the dimmer on.
            iLocalPixels = iPixelHeight * iPixelWidth;
            if (ssdParent.aod.GlobalDimmer)
            {
                iLocalPixels++;
            }
            AssignIntV2(120, iLocalPixels, 4);

            // Connector records start at byte 128, and each takes 17 four-byte slots: six written
            // values and eleven reserved ones, so record n begins at 128 + 68n. Four connectors
            // end at byte 400. A seventh record's written values still fit within 600 bytes, but
            // an eighth would start at 604.
            iStart = 128;
            for (ilocal = 0; ilocal < hwcInternal.ConnectorCount; ilocal++)
            {
                // This chip count uses the board definition's ChipsPerBoard rather than the
                // iChipsPerBoard value computed above.
                AssignIntV2(iStart, hwcInternal.GetConnector(ilocal).BoardStackWidth*dbDef.ChipsPerBoard*hwcInternal.GetConnector(ilocal).BoardStackHeight, 4);
                iStart+=4;
                AssignIntV2(iStart, hwcInternal.GetConnector(ilocal).iXOffset, 4);
                iStart += 4;
                AssignIntV2(iStart, hwcInternal.GetConnector(ilocal).iYOffset, 4);
                iStart += 4;
                AssignIntV2(iStart, hwcInternal.GetConnector(ilocal).BoardStackWidth, 4);
                iStart += 4;
                AssignIntV2(iStart, hwcInternal.GetConnector(ilocal).BoardStackHeight, 4);
                iStart += 4;
                // The parent's top-to-bottom setting is repeated in every connector record.
                AssignIntV2(iStart, ssdParent.iTop2Bottom, 4);
                iStart += (11 * 4);  //this skips the 11 reserved indexes
            }

            return bData;
        }

        /// <summary>
        /// Returns a new caps object on each call with only the fourth flag set.
        /// </summary>
        public override ControllerCaps GetControllerCaps()
        {
            ControllerCaps ccLocal = new ControllerCaps(false, false, false, true, false, false, false, false);
            return ccLocal;
        }
    }
}
