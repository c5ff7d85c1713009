/*
 * Builds controller commands as packets split into fragments that carry a fixed 14-byte header,
 * and tracks the replies that complete them. A ControllerCommandMessage holds an ordered list of
 * ControllerCommandPacket objects, handed out one at a time through NextPacket, with optional
 * callbacks around sending. Each packet comes from a static factory that sets its command code,
 * the reply codes it waits for, and fragments built by PacketFragment.CreateFragments. Incoming
 * replies go to ResponseAck, which gathers read data into Payload, records failures and signals
 * the packet's ManualResetEvent. ResetResponseBlock must clear that event before the next Wait,
 * which blocks until the event is signalled or the timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Communications.UDPCommunications
{
    /// <summary>
    /// Holds the packets of one logical command in the order they were added, with a cursor that
    /// only moves forward. Nothing resets iPacketIndex, so a message can be walked through only
    /// once.
    /// </summary>
    public class ControllerCommandMessage
    {
        private CommunicationEvent cePreSendEvent;
        private CommunicationEvent cePostSendEvent;
        private CommunicationEvent ceMessageDoneEvent;
        private List<ControllerCommandPacket> lPackets;
        /// <summary>
        /// Index of the next packet NextPacket will return. It starts at 0 and rises by one per
        /// call until it reaches lPackets.Count.
        /// </summary>
        private Int32 iPacketIndex;
        private string sDesc;
        private bool bError;
        private String sErrorMessage;

        public String MessageDescription
        {
            get { return sDesc; }
        }

        public bool MessageFailed
        {
            get { return bError; }
            set { bError = value; }
        }

        public String ErrorMessage
        {
            get { return sErrorMessage; }
        }

        /// <summary>
        /// False as soon as MessageFailed is set, even if packets remain, so marking a failure
        /// stops the walk. Also false for an empty message, and once every packet has been handed
        /// out.
        /// </summary>
        public bool MorePacketsToSend
        {
            get
            {
                bool more = false;

                if(!MessageFailed)
                    if (lPackets.Count > 0)
                        if (iPacketIndex < lPackets.Count)
                            more = true;

                return more;
            }
        }

        /// <summary>
        /// Returns the packet at the cursor and advances it, or null once past the end. Reading
        /// this property has a side effect, so read it once per packet.
        /// </summary>
        public ControllerCommandPacket NextPacket
        {
            get
            {
                ControllerCommandPacket Packet = null;

                if (iPacketIndex < lPackets.Count && iPacketIndex >= 0)
                    Packet = lPackets[iPacketIndex++];

                return Packet;
            }
        }

        public ControllerCommandMessage(String Description)
        {
            lPackets = new List<ControllerCommandPacket>();
            sDesc = Description;
            iPacketIndex = 0;
        }

        /// <summary>
        /// A null packet is silently skipped, so the packet count can be smaller than the number of
        /// calls.
        /// </summary>
        public void AddPacket(ControllerCommandPacket ccp)
        {
            if (ccp != null)
                lPackets.Add(ccp);
        }

        /// <summary>
        /// The three Set methods add a handler with +=, so calling one twice registers the handler
        /// twice and both copies run; none of them replaces an earlier handler.
        /// </summary>
        public void SetPreSendEvent(CommunicationEvent ce)
        {
            cePreSendEvent += ce;
        }
        public void SetMessageDoneEvent(CommunicationEvent ce)
        {
            ceMessageDoneEvent += ce;
        }
        public void SetPostSendEvent(CommunicationEvent ce)
        {
            cePostSendEvent += ce;
        }

        /// <summary>
        /// The pre-send and done callbacks receive null as their argument, while the post-send
        /// callback receives this message.
        /// </summary>
        public void RunPreSendEvent()
        {
            if (cePreSendEvent != null)
            {
                cePreSendEvent(null);
            }
        }

        public void RunMessageDoneEvent()
        {
            if(ceMessageDoneEvent != null)
            {
                ceMessageDoneEvent(null);
            }
        }

        public void RunPostSendEvent()
        {
            if (cePostSendEvent != null)
            {
                cePostSendEvent(this);
            }
        }
    }


    /// <summary>
    /// One command sent to one controller address: its command byte, the fragments that carry it,
    /// the reply codes that finish it, and the data and errors those replies bring back.
    /// ResponseAck is fed from outside, and Wait blocks on the shared mreLocal until ResponseAck
    /// decides the packet is acknowledged.
    /// </summary>
    public class ControllerCommandPacket
    {
        private byte bCommand;
        /// <summary>
        /// Reply codes this packet waits for. Single-fragment entries are marked Handled once
        /// matched, and multi-fragment entries signal on every match.
        /// </summary>
        private List<ControllerResponse> bResponse;
        /// <summary>
        /// Every factory sets this to -1, so ErrorResponse reads it back cast to a byte, as 0xFF.
        /// </summary>
        private Int32 bErrorResponse;
        private PacketFragment[] pfPacketFragments;
        private int iTimeout;
        /// <summary>
        /// Manual reset means that once ResponseAck sets it, it stays set until ResetResponseBlock
        /// clears it. Any Wait in between returns at once.
        /// </summary>
        private System.Threading.ManualResetEvent mreLocal;
        private String sIPAddress;
        private String sPacketDescription;
        private bool bDataExpected;
        private bool bDriver;
        private String sErrorDetail;
        private bool bPacketError;
        private byte[] bPayloadData;
        private CommunicationEvent cePacketComplete;

        public bool DriverPacket
        {
            get { return bDriver; }
        }

        public bool FeedbackPacket
        {
            get { return !bDriver; }
        }

        public String PacketDescription
        {
            get { return sPacketDescription; }
        }

        public String ErrorDetail
        {
            get { return sErrorDetail; }
        }

        public bool ErrorDetected
        {
            get { return bPacketError; }
        }

        public String IPAddress
        {
            get { return sIPAddress; }
        }

        /// <summary>
        /// Milliseconds passed to WaitOne in Wait. Negative values are clamped to 0, which makes
        /// Wait return at once. Factories that assign iTimeout directly skip this clamp.
        /// </summary>
        public int Timeout
        {
            get { return iTimeout; }
            set 
            { 
                iTimeout = value;

                if(iTimeout < 0)
                    iTimeout = 0;
            }
        }

        public byte Command
        {
            get { return bCommand; }
        }

        public byte ErrorResponse
        {
            get { return (byte)bErrorResponse; }
        }

        public PacketFragment[] PacketFragments
        {
            get { return pfPacketFragments; }
        }
        public byte[] Payload
        {
            //Make Sure you call this after all fragments are received
            get { return bPayloadData; }
        }
        /// <summary>
        /// True only when every expected reply is Handled, and true for an empty list. Entries
        /// flagged as multi-fragment are never marked Handled, so a packet that holds one never
        /// reaches true; ResponseAck's direct Set is what releases Wait for it.
        /// </summary>
        private bool PacketHandled
        {
            get
            {
                bool handled = true;
                int x = 0;
                while (x < bResponse.Count && handled)
                    handled = bResponse[x++].Handled;

                return handled;
            }
        }

        /// <summary>
        /// Matches an incoming reply code against every expected entry, and all matching entries
        /// are processed. It returns 0 when at least one entry matched, otherwise the code
        /// unchanged. A reply of 0 matches any entry whose failure code is 0 and is consumed
        /// without error.
        /// </summary>
        public byte ResponseAck(byte Response, byte[] bPacket)
        {
            byte ResponseCode = Response;
            int x;

            for (x = 0; x < bResponse.Count; x++)
            {
                byte bResponseSuccess = bResponse[x].Success;
                byte bResponseFailure = bResponse[x].Failed;

                // A failure code counts as an acknowledgement too, so it releases Wait, and it
                // also sets an error. Returning 0 marks the reply as consumed; a reply that matches
                // nothing is returned unchanged.
                if (Response == bResponseSuccess || Response == bResponseFailure)
                {
                    if (bDataExpected)
                        AddPayloadData(bPacket);

                    ResponseCode = 0;

                    // The bResponseFailure != 0 test keeps entries that have no failure code from
                    // turning a zero reply into an error. The detail is appended, so earlier
                    // failures are kept.
                    if (Response == bResponseFailure && bResponseFailure != 0)
                    {
                        bPacketError = true;
                        sErrorDetail += "\r\nFailure response received: 0x" + Response.ToString("X2");
                    }

                    // A multi-fragment entry releases Wait on each reply, such as one per fragment
                    // written. A single reply entry is only marked, and Wait is released once all
                    // entries are marked.
                    if(!bResponse[x].MultiFragmentResponse)
                        bResponse[x].Handled = true;
                    else
                        mreLocal.Set();

                    // Example: a non-initial LED drive packet expects DRIVE_COMPLETE and
                    // REC_PASS/REC_FAIL. If DRIVE_COMPLETE arrives alone, PacketHandled is still
                    // false and Wait keeps blocking. When REC_FAIL follows, both entries are
                    // handled, the event is set, and ErrorDetected is true.
                    if (PacketHandled)
                        mreLocal.Set();
                }
            }

            return ResponseCode;
        }

        /// <summary>
        /// Appends to ErrorDetail rather than replacing it, and marks the packet failed without
        /// touching the wait event.
        /// </summary>
        public void CriticalPacketFragmentFailure(int FailFragment)
        {
            bPacketError = true;
            sErrorDetail += "\r\nPacket fragment send failure at fragment: " + FailFragment.ToString();
        }

        /// <summary>
        /// Private, so packets are only built through the static factories, which fill in the
        /// command, replies, address and fragments. The default timeout is 4000 ms.
        /// </summary>
        private ControllerCommandPacket(String Description, bool DataExpected, bool driverpacket)
        {
            bResponse = new List<ControllerResponse>();
            iTimeout = 4000;
            mreLocal = new System.Threading.ManualResetEvent(false);
            bPacketError = false;
            sPacketDescription = Description;
            bDataExpected = DataExpected;
            bDriver = driverpacket;
        }

        /// <summary>
        /// Adds the data part of one read reply to bPayloadData. It reads the big-endian ADDRESS
        /// word index and DATA_LEN byte count from the 14-byte header, then copies DATA_LEN bytes
        /// starting at byte offset ADDRESS*4.
        /// </summary>
        private void AddPayloadData(byte[] bNewPacket)
        {
            if (bNewPacket != null && bNewPacket.Length >= 14)
            {
                byte[] bPos = new byte[4];
                byte[] bLen = new byte[4];
                int iPos,
                    iLen;

                //ADDRESS is Bytes 6-9
                bPos[0] = bNewPacket[6];
                bPos[1] = bNewPacket[7];
                bPos[2] = bNewPacket[8];
                bPos[3] = bNewPacket[9];

                iPos = Byte2Int(bPos);

                //DATA_LEN is Bytes 10-13
                bLen[0] = bNewPacket[10];
                bLen[1] = bNewPacket[11];
                bLen[2] = bNewPacket[12];
                bLen[3] = bNewPacket[13];

                iLen = Byte2Int(bLen);

                //DATA_LEN must describe bytes actually carried in this packet
                if (iPos < 0 || iLen < 0 || iLen > bNewPacket.Length - 14)
                    return;

                // The buffer grows by iLen for every accepted reply, whatever its address, so it
                // only lines up with the data when replies arrive in address order.
                if (bPayloadData != null)
                {
                    Array.Resize<byte>(ref bPayloadData, bPayloadData.Length + iLen);
                }
                else
                {
                    bPayloadData = new byte[iLen];
                }

                // Example: a first reply at word 0 with 256 bytes makes a 256-byte buffer and
                // copies to offset 0. A second at word 64 with 256 bytes grows it to 512 and
                // copies to offset 256. Had the second arrived first, 256+256 would exceed 256 and
                // its data would be skipped, though the buffer still grew.
                if (bPayloadData != null && (((long)iPos * 4) + iLen) <= bPayloadData.Length)
                {
                    if (iLen <= bNewPacket.Length - 14)
                    {
                        Array.Copy(bNewPacket, 14, bPayloadData, (iPos * 4), iLen);
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before sending again; otherwise a signal left from an earlier reply makes
        /// the next Wait return at once.
        /// </summary>
        public void ResetResponseBlock()
        {
            mreLocal.Reset();
        }

        /// <summary>
        /// Blocks until ResponseAck sets the event or iTimeout ms pass. On timeout it replaces
        /// ErrorDetail with the timeout text, so details appended before are lost.
        /// </summary>
        public void Wait()
        {
            bool signalled = mreLocal.WaitOne(iTimeout, false);
            if (!signalled)
            {
                bPacketError = true;
                sErrorDetail = "Timed out waiting for a response";
            }
        }

        /// <summary>
        /// The write-table factories share one shape. The data becomes big-endian bytes, no read
        /// data is expected, and the single reply is a multi-fragment write-complete, so every
        /// acknowledged fragment releases Wait.
        /// </summary>
        public static ControllerCommandPacket CreateGammaTablePacket(int[] GammaTable, String sIP, int FragmentSize, bool driverpacket)
        {
            byte[] bGammaTable = ConvertIntArrayToByteArray(GammaTable);
            ControllerCommandPacket ccp = new ControllerCommandPacket("Gamma Table", false, driverpacket);
            ccp.bCommand = Constants1.GAMTABLE_WRITE;
            ControllerResponse cr = new ControllerResponse(Constants1.GAMTABLE_WRITECMPLT, 0, true, "None", true);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(bGammaTable, ccp.bCommand, FragmentSize);
            return ccp;
        }

        public static ControllerCommandPacket CreatePixelTable(int[] PixelTable, String sIP, int FragmentSize, bool driverpacket)
        {
            byte[] bPixelTable = ConvertIntArrayToByteArray(PixelTable);
            ControllerCommandPacket ccp = new ControllerCommandPacket("Pixel Table", false, driverpacket);
            ccp.bCommand = Constants1.DISP_PIXTBL_WRITE;
            ControllerResponse cr = new ControllerResponse(Constants1.DISP_PIXTBL_WRITECMPLT, 0, true, "None", true);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(bPixelTable, ccp.bCommand, FragmentSize);
            return ccp;
        }

        /// <summary>
        /// Takes the table as raw bytes, so unlike the int-array factories there is no
        /// 4-byte-per-value conversion.
        /// </summary>
        public static ControllerCommandPacket CreateCalibrationTable(byte[] CalibrationTable, String sIP, int FragmentSize, bool driverpacket)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Calibration Table", false, driverpacket);
            ccp.bCommand = Constants1.CALSTEPS_WRITE;
            ControllerResponse cr = new ControllerResponse(Constants1.CALSTEPS_WRITECOMPLETE, 0, true, "None", true);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(CalibrationTable, ccp.bCommand, FragmentSize);
            return ccp;
        }

        public static ControllerCommandPacket CreateFeedbackPixelTable(int[] PixelTable, String sIP, int FragmentSize, bool driverpacket)
        {
            byte[] bPixelTable = ConvertIntArrayToByteArray(PixelTable);
            ControllerCommandPacket ccp = new ControllerCommandPacket("Feedback Pixel Table", false, driverpacket);
            ccp.bCommand = Constants1.FBTABLE_WRITE;
            ControllerResponse cr = new ControllerResponse(Constants1.FBTABLE_WRITECOMPLETE, 0, true, "None", true);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(bPixelTable, ccp.bCommand, FragmentSize);
            return ccp;
        }

        public static ControllerCommandPacket CreateControllerRegisters(byte[] RegisterSet, String sIP, int FragmentSize, bool driverpacket)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Register Data", false, driverpacket);
            ccp.bCommand = Constants1.SIGNPARAM_WRITE;
            ControllerResponse cr = new ControllerResponse(Constants1.SIGNPARAM_WRITECOMPLETE, 0, true, "None", true);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(RegisterSet, ccp.bCommand, FragmentSize);
            return ccp;
        }

        /// <summary>
        /// A read with a single-reply entry that is not multi-fragment. The first
        /// REGISTER_READCMPLT both stores its data and marks the packet handled, releasing Wait.
        /// DoneCallback only runs when FireCompleteEvent is called.
        /// </summary>
        public static ControllerCommandPacket CreateRegisterStatusRequest(int BytesToRetrieve, String sIP, CommunicationEvent DoneCallback, Int32 iPacketSize, bool driverpacket)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Register Status Request", true, driverpacket);
            ccp.bCommand = Constants1.REGISTER_READ;
            ControllerResponse cr = new ControllerResponse(Constants1.REGISTER_READCMPLT, 0, true, "None", false);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            ccp.pfPacketFragments = PacketFragment.CreateFragments(ccp.bCommand, BytesToRetrieve, iPacketSize);

            ccp.cePacketComplete += DoneCallback;

            return ccp;
        }

        /// <summary>
        /// Read fragments carry only headers that ask for ranges of BytesToRetrieve. Each
        /// FBACK_READ_DATA_COMPLETE reply adds its data to Payload and releases Wait, since the
        /// entry is multi-fragment.
        /// </summary>
        public static ControllerCommandPacket CreateFeedbackGetLEDPixelsPacket(Int32 BytesToRetrieve, String sIP, Int32 iPacketSize, CommunicationEvent cePacketDone)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Feedback Get LED Test Pixels", true, false);
            ccp.bCommand = Constants1.FBACK_READ_DATA;
            ControllerResponse cr = new ControllerResponse(Constants1.FBACK_READ_DATA_COMPLETE, 0, true, "None", true);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            // Goes through the Timeout property, so the clamp applies; the record and drive
            // factories below write iTimeout directly.
            ccp.Timeout = 6000; //6 Seconds

            ccp.cePacketComplete += cePacketDone;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(ccp.Command, BytesToRetrieve, iPacketSize);
            return ccp;
        }

        /// <summary>
        /// Sends a 4-byte big-endian word holding the connector number cast to a byte. Connector 3
        /// gives {0,0,0,3}, and any value above 255 keeps only its low byte.
        /// </summary>
        public static ControllerCommandPacket CreateFeedback_LEDRecordPacket(Int32 iConnector, String sIP, Int32 Timeout, Int32 iPacketSize)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Record LED Test on Connector " + iConnector.ToString(), false, false);
            ccp.bCommand = Constants1.FBACK_REC_START;
            ControllerResponse cr = new ControllerResponse(Constants1.FBACK_REC_READY, 0, true, "None", false);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            ccp.iTimeout = Timeout;

            byte[] Data = new byte[4];
            Data[3] = (byte)iConnector;
            ccp.pfPacketFragments = PacketFragment.CreateFragments(Data, ccp.bCommand, iPacketSize);

            return ccp;
        }

        public static ControllerCommandPacket CreateFeedback_LEDDrivePacket(Int32 iConnector, String sIP, Int32 Timeout, Int32 iPacketSize, bool InitDrive)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Record LED Test on Connector " + iConnector.ToString(), false, true);
            ccp.bCommand = Constants1.FBACK_DRIVE_START;
            ControllerResponse cr = new ControllerResponse(Constants1.FBACK_DRIVE_COMPLETE, 0, true, "None", false);
            ccp.bResponse.Add(cr);

            // After the first drive, the packet waits for both DRIVE_COMPLETE and a pass or fail
            // reply. The fail code sets ErrorDetected with the connector-specific description
            // given to the entry.
            if (!InitDrive)
            {
                cr = new ControllerResponse(Constants1.FBACK_REC_PASS, Constants1.FBACK_REC_FAIL, true, "LED Test Failed on Connector: " + iConnector.ToString(), false);
                ccp.bResponse.Add(cr);
            }

            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            ccp.iTimeout = Timeout;

            byte[] Data = new byte[4];
            Data[3] = (byte)iConnector;
            ccp.pfPacketFragments = PacketFragment.CreateFragments(Data, ccp.bCommand, iPacketSize);

            return ccp;
        }

        public static ControllerCommandPacket CreateFeedbackGetConfigPixelsPacket(Int32 BytesToRetrieve, String sIP, Int32 iPacketSize, CommunicationEvent cePacketDone)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Feedback Get Config Driver Bytes", true, false);
            ccp.bCommand = Constants1.FBACK_READ_DATA;
            ControllerResponse cr = new ControllerResponse(Constants1.FBACK_READ_DATA_COMPLETE, 0, true, "None", true);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            ccp.Timeout = 6000; //6 Seconds

            ccp.cePacketComplete += cePacketDone;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(ccp.Command, BytesToRetrieve, iPacketSize);
            return ccp;
        }

        public static ControllerCommandPacket CreateFeedback_ConfigRecordPacket(Int32 iConnector, String sIP, Int32 Timeout, Int32 iPacketSize)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Record LED Test on Connector " + iConnector.ToString(), false, false);
            ccp.bCommand = Constants1.CFG_FBACK_REC_START;
            ControllerResponse cr = new ControllerResponse(Constants1.FBACK_REC_READY, 0, true, "None", false);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            ccp.iTimeout = Timeout;

            byte[] Data = new byte[4];
            Data[3] = (byte)iConnector;
            ccp.pfPacketFragments = PacketFragment.CreateFragments(Data, ccp.bCommand, iPacketSize);

            return ccp;
        }

        public static ControllerCommandPacket CreateFeedback_ConfigDrivePacket(Int32 iConnector, String sIP, Int32 Timeout, Int32 iPacketSize, bool InitDrive)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Record Config Test on Connector " + iConnector.ToString(), false, true);
            ccp.bCommand = Constants1.CFG_FBACK_DRIVE_START;
            ControllerResponse cr = new ControllerResponse(Constants1.FBACK_DRIVE_COMPLETE, 0, true, "None", false);
            ccp.bResponse.Add(cr);

            if (!InitDrive)
            {
                cr = new ControllerResponse(Constants1.FBACK_REC_PASS, Constants1.FBACK_REC_FAIL, true, "Config Test Failed on Connector: " + iConnector.ToString(), false);
                ccp.bResponse.Add(cr);
            }

            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            ccp.iTimeout = Timeout;

            byte[] Data = new byte[4];
            Data[3] = (byte)iConnector;
            ccp.pfPacketFragments = PacketFragment.CreateFragments(Data, ccp.bCommand, iPacketSize);
			
            return ccp;
        }

        /// <summary>
        /// Uses literal command and reply codes rather than named constants. With a failure code of
        /// 0, only the success reply is recognised, and the fragments are header-only read requests
        /// built from BytesToRetrieve.
        /// </summary>
        public static ControllerCommandPacket EnterFeedbackMode(Int32 BytesToRetrieve, String sIP, Int32 Timeout, Int32 iPacketSize)
        {
            ControllerCommandPacket ccp = new ControllerCommandPacket("Place Controller into Feedback Mode ", false, true);
            ccp.bCommand = 0xD1;
            ControllerResponse cr = new ControllerResponse(0xD2, 0, true, "Error putting controller into feedback mode", false);
            ccp.bResponse.Add(cr);
            ccp.bErrorResponse = -1;
            ccp.sIPAddress = sIP;
            ccp.iTimeout = Timeout;

            ccp.pfPacketFragments = PacketFragment.CreateFragments(ccp.Command, BytesToRetrieve, iPacketSize);
            return ccp;
        }


        //Utilities
        static private byte[] ConvertIntArrayToByteArray(int[] iArray)
        {
            // Returns null for a null array. Otherwise each int fills four bytes, most significant
            // first, so {1} becomes {0,0,0,1}.
            int x = 0;
            byte[] bArray = null;

            if (iArray != null)
            {
                bArray = new byte[iArray.Length * 4];

                while (iArray != null && x < iArray.Length)
                {
                    byte[] bGammaInput;
                    bGammaInput = Int2Byte(iArray[x]);

                    int y = x * 4;
                    bArray[y++] = bGammaInput[0];
                    bArray[y++] = bGammaInput[1];
                    bArray[y++] = bGammaInput[2];
                    bArray[y] = bGammaInput[3];
                    x++;
                }
            }
            return bArray;
        }

        /// <summary>
        /// Big-endian split: the low byte goes to index 3, then the value shifts right by 8 for the
        /// next slot. 0x01020304 gives {01,02,03,04}; negative values keep their two's-complement
        /// bytes.
        /// </summary>
        static private byte[] Int2Byte(int Var)
        {
            int i;
            byte[] bArray = new byte[4];

            for (i = 3; i >= 0; i--)
            {
                bArray[i] = (byte)Var;
                Var = Var >> 8;
            }

            return bArray;
        }

        /// <summary>
        /// Big-endian join, the inverse of Int2Byte; {00,00,01,00} gives 256. Any array not exactly
        /// four bytes long yields -1, which AddPayloadData's negative check rejects.
        /// </summary>
        private int Byte2Int(byte[] bData)
        {
            int x;
            int iReturnData = 0;

            if (bData != null && bData.Length == 4)
            {
                for (x = 0; x < 4; x++)
                {
                    iReturnData += bData[x];

                    if (x < 3)
                        iReturnData = iReturnData << 8;
                }
            }
            else
            {
                iReturnData = -1;
            }
            return iReturnData;
        }

        /// <summary>
        /// Passes this packet to the callback handed to a read factory. A packet built without one
        /// does nothing here.
        /// </summary>
        public void FireCompleteEvent()
        {
            if (cePacketComplete != null)
            {
                cePacketComplete(this);
            }
        }
    }

    /// <summary>
    /// One expected reply: a success code, an optional failure code (0 when there is none), and
    /// whether it can arrive once per fragment. Handled is public so ResponseAck can mark it.
    /// </summary>
    public class ControllerResponse
    {
        private bool bCausesTotalPacketFailure;
        private byte bSuccessResponse;
        private byte bErrorResponse;
        private String sErrorMessage;
        private bool bMultiPacketFragmentResponse;
        public bool Handled;

        public bool MultiFragmentResponse
        {
            get { return bMultiPacketFragmentResponse; }
        }

        public byte Success
        {
            get { return bSuccessResponse; }
        }

        public byte Failed
        {
            get { return bErrorResponse; }
        }

        public ControllerResponse(byte Success, byte Error, bool CauseTotalPacketFailure, String ErrorDescription, bool bMultiFragment)
        {
            bSuccessResponse = Success;
            bErrorResponse = Error;
            bCausesTotalPacketFailure = CauseTotalPacketFailure;
            sErrorMessage = ErrorDescription;
            Handled = false;
            bMultiPacketFragmentResponse = bMultiFragment;
        }
    }

    /// <summary>
    /// The bytes of one datagram: a 14-byte header followed, for writes, by data. Instances only
    /// come from the two CreateFragments builders.
    /// </summary>
    public class PacketFragment
    {
        private byte[] bPayload;
        public byte[] Payload
        {
            get { return bPayload; }
        }
        private PacketFragment()
        { 
        
        }
        private static byte[] Int2Byte(int Var)
        {
            int i;
            byte[] bArray = new byte[4];

            for (i = 3; i >= 0; i--)
            {
                bArray[i] = (byte)Var;
                Var = Var >> 8;
            }

            return bArray;
        }

        /// <summary>
        /// Builds header-only read requests that cover BytesToRetrieve bytes in chunks of at most
        /// iPacketSize. It returns null for command 0 or a size of 0 or less, and an empty array
        /// when BytesToRetrieve is 0.
        /// </summary>
        public static PacketFragment[] CreateFragments(byte Command, int BytesToRetrieve, Int32 iPacketSize)
        {
            Int32 iFragmentCount;
            Int32 x;
            Int32 iOverAllPos = 0;
            PacketFragment[] PF = null;

            if (Command != 0x00 && iPacketSize > 0)
            {
                iFragmentCount = BytesToRetrieve / iPacketSize;

                // Rounds the division up. For 1000 bytes in 256-byte chunks, 1000/256 gives 3, but
                // the exact 3.906 differs, so the count becomes 4.
                if (iFragmentCount != (Double)BytesToRetrieve / (Double)iPacketSize)
                    iFragmentCount++;

                PF = new PacketFragment[iFragmentCount];

                for (x = 0; x < iFragmentCount; x++)
                {
                    Int32 iLen;
                    byte[] bData;
                    byte[] bLen;

                    iLen = iPacketSize;

                    // The last chunk takes only what remains: for 1000 bytes the lengths are 256,
                    // 256, 256 and 232.
                    if (iPacketSize > BytesToRetrieve - iOverAllPos)
                        iLen = BytesToRetrieve - iOverAllPos;

                    // Bytes 0 to 5 are a fixed prefix ending in the command. Bytes 6 to 9 and 10
                    // to 13 hold the address and length in big-endian order, the same layout
                    // AddPayloadData reads back.
                    bData = new byte[14];
                    bData[0] = 0x08;
                    bData[1] = 0x09;
                    bData[2] = 0x00;
                    bData[3] = 0x00;
                    bData[4] = 0x00;
                    bData[5] = Command;
                    // The address is a word index, bytes divided by 4. For the 1000-byte example
                    // the four fragments carry 0, 64, 128 and 192.
                    bLen = Int2Byte(iOverAllPos / 4);
                    bData[6] = bLen[0];
                    bData[7] = bLen[1];
                    bData[8] = bLen[2];
                    bData[9] = bLen[3];
                    bLen = Int2Byte(iLen);
                    bData[10] = bLen[0];
                    bData[11] = bLen[1];
                    bData[12] = bLen[2];
                    bData[13] = bLen[3];

                    PF[x] = new PacketFragment();
                    PF[x].bPayload = bData;
                    iOverAllPos += iLen;
                }
            }
            return PF;
        }

        /// <summary>
        /// Splits Data into chunks of at most iMaxSize bytes, each behind the same 14-byte header.
        /// Index is the word address, so the byte offset is Index*4. It returns null for null or
        /// empty data, command 0 or a size of 0 or less.
        /// </summary>
        public static PacketFragment[] CreateFragments(byte[] Data, byte Command, Int32 iMaxSize)
        {
            PacketFragment[] PF = null;
            int x;
            int BytesRemaining;
            int FragmentCount;
            int Index = 0;
            byte[] ba;

            if (Data != null && Data.Length > 0 && Command != 0x00 && iMaxSize > 0)
            {
                FragmentCount = Data.Length / iMaxSize;

                if (FragmentCount != (Double)Data.Length / (Double)iMaxSize)
                    FragmentCount++;

                PF = new PacketFragment[FragmentCount];
                x = 0;
                BytesRemaining = Data.Length;

                while (BytesRemaining > 0)
                {
                    // For 10 bytes with iMaxSize 4, the chunks are 4, 4 and 2 bytes at word
                    // addresses 0, 1 and 2, matching the three fragments counted above.
                    int l = BytesRemaining > iMaxSize ? iMaxSize : BytesRemaining;

                    ba = new byte[l + 14];
                    ba[0] = 0x08;
                    ba[1] = 0x09;
                    ba[2] = 0x00;
                    ba[3] = 0x00;
                    ba[4] = 0x00;
                    ba[5] = Command;
                    byte[] b1 = Int2Byte(Index);
                    ba[6] = b1[0];
                    ba[7] = b1[1];
                    ba[8] = b1[2];
                    ba[9] = b1[3];
                    b1 = Int2Byte(l);
                    ba[10] = b1[0];
                    ba[11] = b1[1];
                    ba[12] = b1[2];
                    ba[13] = b1[3];

                    int NumBytesCopied = 0;

                    try
                    {
                        // Reads from Index*4, so offsets stay in step with bytes consumed only
                        // while each chunk is a multiple of 4. With iMaxSize 6, the second chunk
                        // would start at byte 4 instead of 6.
                        Array.Copy(Data, Index * 4, ba, 14, l);

                        PF[x] = new PacketFragment();
                        PF[x].bPayload = ba;
                        NumBytesCopied = ba.Length;

                        x++;
                    }
                    catch(Exception)
                    {
                    }

                    // NumBytesCopied stays 0 when the copy throws, so the remaining count and
                    // Index are left unchanged. The word address advances by the chunk length
                    // divided by 4, with any remainder dropped.
                    if (NumBytesCopied > 0)
                    {
                        NumBytesCopied -= 14;
                        BytesRemaining -= NumBytesCopied;
                        Index += NumBytesCopied / 4;
                    }
                }
            }
            return PF;
        }
    }
}
