using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using Communications.TCPCommunications;
using Communications.CommandSet;
using FileInterface;

namespace FrameControl.Networking.LM100Development
{
    /// <summary>
    /// Single LM-100 line monitor. It holds its own TCP link, a one-shot reconnect timer and a
    /// periodic timer that polls for events.
    /// </summary>
    public class LM100Device
    {
        #region Class Variables

        /// <summary>
        /// Object that manages the TCP connection
        /// </summary>
        private TCPInterface tcpConnection;

        /// <summary>
        /// Container for the device-level message responses.  Messages are written to this queue to be
        /// read by the UI thread
        /// </summary>
        private Queue<String> qErrorMessages;

        /// <summary>
        /// Container for power event messages.  Message are written to this queue to be read by
        /// the UI thread
        /// </summary>
        private Queue<String> qEventMessages;

        /// <summary>
        /// Timer that triggers the device to attempt to reconnect when
        /// </summary>
        private Timer tReconnectTimer;

        private Timer tCheckForPowerEventTimer;

        //----------------------------------------------------------------------------

        public LM100RecordReg LM100RecordRegister;

        public bool DeviceValid;

        private bool bClose;

        private DateTime dtTimeNotConnected;

        private TimeSpan tsEventTimeout;

        private TimeSpan tsReconnectTimeout;

        private System.Net.IPAddress DeviceAddress;
        private int iPort;


        #endregion

        #region Properties

        /// <summary>
        /// If connected is false, returns the time duration connected.  Otherwise, returns a TimeSpan(0,0,0)
        /// </summary>
        public TimeSpan PeriodDisconnected
        {
            get
            {
                TimeSpan ret = new TimeSpan(0, 0, 0);

                // DateTime.MaxValue marks a connect attempt in progress or a live link, so the
                // value stays zero until a failure or disconnect stamps the time.
                if (Connected == false && dtTimeNotConnected.Equals(DateTime.MaxValue) == false)
                    ret = DateTime.Now - dtTimeNotConnected;

                return ret;
            }
        }

        /// <summary>
        /// Sets the timer for how often the device will poll the LM100 for events that have happened since the last poll
        /// </summary>
        public TimeSpan EventTimeout
        {
            get
            {
                return tsEventTimeout;
            }
            set
            {
                tsEventTimeout = value;
            }
        }

        /// <summary>
        /// Sets the timeout for how often the device will attempt to reconnect to the LM100 device
        /// </summary>
        public TimeSpan ReconnectTimeout
        {
            get
            {
                return tsReconnectTimeout;
            }

            set
            {
                tsReconnectTimeout = value;
            }
        }

        /// <summary>
        /// Gets/Sets the LM100 IP address
        /// </summary>
        public String Address
        {
            get
            {
                String sRet = "";

                if (DeviceAddress != null)
                    sRet = DeviceAddress.ToString();

                return sRet;
            }
            set
            {
                try
                {
                    // An unparsable string is ignored and the previous address is kept.
                    DeviceAddress = System.Net.IPAddress.Parse(value);
                }
                catch (Exception)
                {}
            }
        }

        /// <summary>
        /// Gets the connection status of the device
        /// </summary>
        public bool Connected
        {
            get
            {
                bool bConn = false;
                if (tcpConnection != null)
                    bConn = tcpConnection.Connected;

                return bConn;
            }
        }

      
        #endregion

        #region Construction

        /// <summary>
        /// Constructor for a single LM-100
        /// </summary>
        /// <param name="ErrorMessages">Queue for device-level message responses to the UI.  Pass by reference for UI display</param>
        /// <param name="EventMessages">Queue for device-level power event messages.  Pass by reference for UI display</param>
        public LM100Device(Queue<String> ErrorMessages, Queue<String> EventMessages)
        {
            bClose = false;

            qErrorMessages = ErrorMessages;
            qEventMessages = EventMessages;

            // Default port, replaced by the lm100_port tag when loading.
            iPort = 9760;

            // Initialize the LM100
            dtTimeNotConnected = DateTime.Now;
            
            // Defaults are 5 minutes (300000 ms) between reconnect attempts and 10 minutes (600000
            // ms) between event polls. Both are saved and loaded as milliseconds.
            tsReconnectTimeout = TimeSpan.FromMinutes(5);
            tsEventTimeout = TimeSpan.FromMinutes(10);

            LM100RecordRegister = new LM100RecordReg();
        }

        /// <summary>
        /// Callback for when ReconnectTimer expires
        /// </summary>
        /// <param name="o"></param>
        private void Reconnect_Worker(object o)
        {
            // The one-shot timer is stopped before Connect, which creates a fresh reconnect timer.
            tReconnectTimer.Change(-1, -1);

            Connect();
        }

        private void PowerEventCheckWorker(object o)
        {
            GetPowerEvent();
        }

        private void GetPowerEvent()
        {
            // Check if the event has happened
            if (Connected)
            {
                // Request the event
                TCPPacket tcp = new TCPPacket(PacketID.LM100, LM100.GET_NEXT_EVENT, 0, 0);
                // Asks for one stored event. Each EVENT_VALUE_RX reply sends the next request, so
                // the device's backlog drains until it stops answering with events.
                SendPacket(tcp);
            }
        }

        /// <summary>
        /// Transmits a TCP packet to the LM-100 controller
        /// </summary>
        /// <param name="tcp">TPC Packet to transmit</param>
        private void SendPacket(TCPPacket tcp)
        {
            if (tcpConnection != null)
            {
                // Send the packet as long as the TCP Client is still running.
                if (tcpConnection.Connected)
                    tcpConnection.send(tcp);
            }
        }
        

        // LM100 Packet Management routines
        #region Packet Rx/Tx Functions

        private void PacketReceived(Object sender, EventArgs e)
        {
            TCPInterface tmp = sender as TCPInterface;

            if (tmp != null)
            {

                // Handle the next packet in the queue
                if (tmp.PacketQueue.Count > 0)
                {
                    // Get the next packet
                    TCPPacket tcp = tmp.PacketQueue.Dequeue();

                    // Validate and parse the packet
                    ParsePacket(tcp);
                }
            }

        }

        private void ParsePacket(TCPPacket tcp)
        {
            if (tcp != null)
            {
                if (tcp.PacketType == PacketID.LM100)
                {
                    switch (tcp.Command)
                    {

                        case (int)LM100.EVENT_VALUE_RX:
                            LogPowerEvent(tcp);
                            // Check if there are more events in the queue
                            GetPowerEvent();
                            break;

                        // Once the register read-back arrives, SAVE_RECORD_REG is sent so the
                        // device keeps the recording settings.
                        case (int)LM100.READ_RECORD_REG:
                            if (qErrorMessages != null)
                            {
                                lock (qErrorMessages)
                                    qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Recorder register set");
                            }
                            SaveRecorderReg();
                            break;

                        default:

                            break;
                    }
                }

            }

        }

        /// <summary>
        /// Loads a DateTime structure with data from the time tag in an event packet
        /// </summary>
        /// <param name="tcp">Event packet</param>
        /// <returns>Populated DateTime object</returns>
        private DateTime ReadTimeFromRecord(TCPPacket tcp)
        {
            DateTime ret = DateTime.MinValue;

            byte[] payload = tcp.Payload;
            // The system time can be 0x0080F100 (ms) at record 14
            IntBytes ib = new IntBytes();

            // The time record starts at payload offset 14, with four bytes for the time and then
            // four for the date. The first byte read goes into Byte3, so the order is most
            // significant first.
            int cntr = 14;
            // Day
            ib.Byte3 = payload[cntr++];
            ib.Byte2 = payload[cntr++];
            ib.Byte1 = payload[cntr++];
            ib.Byte0 = payload[cntr++];

            byte[] bytes = ib.GetBCDBytes();

            int iDay = bytes[3];
            int iHour = bytes[2];
            int iMin = bytes[1];
            int iSec = bytes[0];

            // Date
            ib.Byte3 = payload[cntr++];
            ib.Byte2 = payload[cntr++];
            ib.Byte1 = payload[cntr++];
            ib.Byte0 = payload[cntr++];

            bytes = ib.GetBCDBytes();

            int iMonth = bytes[3];
            int iYear = bytes[2];
            int iCent = bytes[1];

            // Out-of-range fields make the DateTime constructor throw. The exception is swallowed
            // and DateTime.MinValue is returned.
            try
            {
                ret = new DateTime(iCent + 2000, iYear, iMonth, iMin, iHour, iDay, DateTimeKind.Utc);

                ret = ret.ToLocalTime();
            }
            catch (Exception)
            { }

            return ret;
        }

        /// <summary>
        /// Reads the TCP packet and extracts the event from it.
        /// </summary>
        /// <param name="tcp">Event packet from the LM100</param>
        private void LogPowerEvent(TCPPacket tcp)
        {
            byte[] payload = tcp.Payload;
            // 30 bytes cover the time at offsets 14-21, the event, phase and value codes at 22-24,
            // a skipped byte at 25 and the sample at 26-29. Shorter packets are dropped without
            // any message.
            if (payload.Length >= 30)
            {
                DateTime dt = ReadTimeFromRecord(tcp);

                // Get the event type - bytes 22ca - 25ca
                IntBytes ib = new IntBytes();
                int cntr = 22;

                int iEvent;
                int iPhase;
                int iValue;

                // Event type and Phase
                iEvent = payload[cntr++];
                iPhase = payload[cntr++];
                iValue = payload[cntr++];

                // An extra byte that I don't know why is
                cntr++;
                ib.Byte3 = payload[cntr++];
                ib.Byte2 = payload[cntr++];
                ib.Byte1 = payload[cntr++];
                ib.Byte0 = payload[cntr++];

                int iSample = ib.Integer;

                //TimeStamp + IP
                String sEventDesc = "";
                sEventDesc = sEventDesc + dt.ToShortDateString() + " " + dt.ToLongTimeString() + " (" + Address + ")  ";

                String sEvent = "None";
                if (iEvent == 0x00)
                    sEvent = "Voltage";
                else if (iEvent == 0x01)
                    sEvent = "Current";
                else if (iEvent == 0x02)
                    sEvent = "Power";
                else if (iEvent == 0x03)
                    sEvent = "Boot";
                else if (iEvent == 0x04)
                    sEvent = "TVS";
                else
                    sEvent = "Unkown: " + iEvent.ToString();

                String sPhase = "None";
                if (iPhase == 0x00)
                    sPhase = "A";
                else if (iPhase == 0x01)
                    sPhase = "B";
                else if (iPhase == 0x02)
                    sPhase = "C";
                else
                    sPhase = "Unkown: " + iPhase.ToString();

                String sEventType = "None";
                if (iValue == 0x01)
                    sEventType = "Sag Detected";
                else if (iValue == 0x02)
                    sEventType = "Sag Recovery";
                else if (iValue == 0x04)
                    sEventType = "Peak Detected";
                else if (iValue == 0x08)
                    sEventType = "Peak Recovery";
                else if (iValue == 0xFF)
                    sEventType = "Undefined";

                int iOutOfToleranceValue = 0;
                String sOutOfToleranceValue = "None";

                // Only the recovery codes 0x02 and 0x08 carry the threshold at offsets 30-33, so a
                // 34-byte payload is needed. Otherwise the text shows "None".
                if ((iValue == 0x02) || (iValue == 0x08))
                {
                    if (payload.Length >= 34)
                    {
                        ib.Integer = 0;
                        cntr = 30;
                        ib.Byte3 = payload[cntr++];
                        ib.Byte2 = payload[cntr++];
                        ib.Byte1 = payload[cntr++];
                        ib.Byte0 = payload[cntr++];

                        iOutOfToleranceValue = ib.Integer;
                        sOutOfToleranceValue = iOutOfToleranceValue.ToString();
                    }

                }

                // Phases
                if (iValue != 0xFF)
                    sEventDesc = sEventDesc + "Phase " + sPhase + ": " + sEvent + " " + sEventType + "  ";
                else
                    sEventDesc = sEventDesc + "Phase " + sPhase + ": " + sEvent + "  ";

                // Out of tolerance value
                if (iValue == 0x02)
                {
                    sEventDesc = sEventDesc + "Low=" + sOutOfToleranceValue;
                    if (iEvent == 0x00)
                        sEventDesc = sEventDesc + "V";
                    else if (iEvent == 0x01)
                        sEventDesc = sEventDesc + "Amps";
                    else if (iEvent == 0x02)
                        sEventDesc = sEventDesc + "Watts";

                    sEventDesc = sEventDesc + "\t" + iSample.ToString();
                }
                else if (iValue == 0x08)
                {
                    sEventDesc = sEventDesc + "High=" + sOutOfToleranceValue;
                    if (iEvent == 0x00)
                        sEventDesc = sEventDesc + "V";
                    else if (iEvent == 0x01)
                        sEventDesc = sEventDesc + "Amps";
                    else if (iEvent == 0x02)
                        sEventDesc = sEventDesc + "Watts";

                    sEventDesc = sEventDesc + "\t" + iSample.ToString();
                }
                else
                    sEventDesc = sEventDesc + "\t\t\t" + iSample.ToString();

                if (qEventMessages != null)
                {
                    lock (qEventMessages)
                        qEventMessages.Enqueue(sEventDesc);
                }
            }
        }
        #endregion

        #endregion

        #region Public Functions

        /// <summary>
        /// Closes all out-going communications and registrations between the
        /// device and the LM100
        /// </summary>
        public void Close()
        {
            // Raise the flag that the device has been closed
            bClose = true;

            // Shutdown the communication interface
            if (tcpConnection != null)
                tcpConnection.shutdown();

            // Shutdown the reconnect timer
            if (tReconnectTimer != null)
            {
                try
                {
                    // Dispose exceptions are ignored, so Close always goes on to the next timer.
                    tReconnectTimer.Dispose();
                }
                catch (Exception)
                { }
            }

            if (tCheckForPowerEventTimer != null)
            {
                try
                {
                    tCheckForPowerEventTimer.Dispose();
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Saves the complete basic information of the device to file.  This does
        /// NOT save the status of the device
        /// </summary>
        /// <param name="tgLocal"></param>
        public void SaveLM100Device(TagReader tgLocal)
        {
            tgLocal.SaveTagRoot("lm100", true);

            tgLocal.SaveTag("lm100_ipadress", Address);
            tgLocal.SaveTag("lm100_port", iPort.ToString());
            tgLocal.SaveTag("lm100_reconnect", tsReconnectTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("lm100_eventtimeout", tsEventTimeout.TotalMilliseconds.ToString());
            LM100RecordRegister.Save(tgLocal);
            tgLocal.SaveTagRoot("lm100", false);
        }

        /// <summary>
        /// Loads the complete basic information of a device from XML.  This does NOT
        /// load the current status of the device
        /// </summary>
        /// <param name="Reader"></param>
        public void LoadLM100Device(TagReaderDataTypes Reader)
        {
            // Read the entire LM-100 object
            bool bEndOfTag = false;
            // Only an unparsable address clears DeviceValid. If the address tag is missing, the
            // device still counts as valid with no address.
            DeviceValid = true;
            while (bEndOfTag == false)
            {
                // Find the next tag
                bEndOfTag = !Reader.ReadNextTag();        // Reverse because TrunoverAscend is when the result is TRUE, but in this case, TRUE means we're out of tags

                TagResults trRes = Reader.Results;

                // If the tag turned out to be valid
                if (trRes.ResultValid)
                {
                    // Check for th ecorrect tag type
                    if (trRes.Tag.Equals("/lm100"))
                        bEndOfTag = true;

                    // Load the device variables
                    else if (trRes.Tag.Equals("lm100_ipadress"))
                    {
                        try
                        {
                            DeviceAddress = System.Net.IPAddress.Parse(trRes.StringResult);
                        }
                        catch (Exception)
                        {
                            DeviceValid = false;
                            if (qErrorMessages != null)
                            {
                                String sDisplay = "LM100 IP Address is Invalid (" + trRes.StringResult + ")";
                                lock (qErrorMessages)
                                    qErrorMessages.Enqueue(sDisplay);
                            }
                        }

                    }
                    else if (trRes.Tag.Equals("lm100_port"))
                        iPort = trRes.IntResult;

                    else if (trRes.Tag.Equals("lm100_reconnect"))
                        tsReconnectTimeout = TimeSpan.FromMilliseconds(trRes.IntResult);

                    else if (trRes.Tag.Equals("lm100_eventtimeout"))
                        tsEventTimeout = TimeSpan.FromMilliseconds(trRes.IntResult);
                    
                    // Load the record register
                    else if (trRes.Tag.Equals("lm100_rec_reg"))
                        LM100RecordRegister.LoadSettings(Reader);
                }
            }
        }

        /// <summary>
        /// Attempts to connect to the LM100
        /// </summary>
        /// <returns>True on sucessful connection</returns>
        public bool Connect()
        {
            bool bRet = false;

            try
            {

                // Reset the disconnect time
                dtTimeNotConnected = DateTime.MaxValue;
                // A new reconnect timer is made on each attempt and is only armed if the attempt
                // fails.
                tReconnectTimer = new Timer(this.Reconnect_Worker);

                // Connect a TcpClient object to the LM100 and attach it to the TCPInterface object
                System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient();
                // This blocks until connected or failed. A failure throws and is handled by the
                // catch below.
                tcpClient.Connect(DeviceAddress, iPort);

                // Attach the connection to the TCP handler
                tcpConnection = new TCPInterface(tcpClient);

                // Validate the connection
                bRet = tcpConnection.Connected;

                // Handle the disconnect case - the TCP object will raise a disconnected event
                tcpConnection.ClientDisconnected += ClientDisconnected;

                // Create the timer for polling the LM100 for event codes
                tCheckForPowerEventTimer = new Timer(this.PowerEventCheckWorker);
                // The first poll fires 20 ms after connecting and then repeats every EventTimeout.
                // For example, 600000 ms gives one poll every 10 minutes.
                tCheckForPowerEventTimer.Change(20, (int)tsEventTimeout.TotalMilliseconds);

                // Attach a handler for when a packet is received
                tcpConnection.PacketRecieved += PacketReceived;

                // Send a request to enable event recording
                byte[] payload = LM100RecordRegister.Raw;
                // Writing the record register turns on event recording on the device. A
                // READ_RECORD_REG reply then triggers the save.
                TCPPacket tcp = new TCPPacket(PacketID.LM100, LM100.WRITE_RECORD_REG, payload.Length, 0, payload);
                this.SendPacket(tcp);
                
                if (qErrorMessages != null)
                {


                    lock (qErrorMessages)
                        qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " LM100 connected (" + Address + ":" + iPort.ToString() + ")");
                }
            }
            catch (Exception eErr)
            {
                bRet = false;
                // Stamps the start of the outage for PeriodDisconnected.
                dtTimeNotConnected = DateTime.Now;

                if (qErrorMessages != null)
                {
                    lock (qErrorMessages)
                        qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Could not connect to LM100 (" + Address + ")\r\n" + eErr.Message);
                }
            }
            // If the connect attempt failed
            if (bRet == false)
            {
                // One-shot retry. Reconnect_Worker calls Connect again, which re-arms this on
                // every failure, so attempts repeat every ReconnectTimeout until one succeeds or
                // Close disposes the timer.
                tReconnectTimer.Change((int)ReconnectTimeout.TotalMilliseconds, -1);
            }
            return bRet;
        }

        private void SaveRecorderReg()
        {
            TCPPacket tcp = new TCPPacket(PacketID.LM100, LM100.SAVE_RECORD_REG, 0, 0);
            this.SendPacket(tcp);
        }

        /// <summary>
        /// Creates a timestamp that identifies the device controlling the message
        /// </summary>
        /// <returns></returns>
        private String IdentStamp()
        {
            return Timestamp.GetTimeStamp() + " (" + Address + ")";
        }


        #endregion

        #region Events

        /// <summary>
        /// Handles the disconnection of the device
        /// </summary>
        private void ClientDisconnected(Object sender, EventArgs e)
        {
            // Set the time
            dtTimeNotConnected = DateTime.Now;

            // If the device is closing, nothing needs to happen
            if (bClose == false)
            {
                // Stop all of the timers that are controlling the device
                tCheckForPowerEventTimer.Change(-1, -1);

                // Schedules a single reconnect after ReconnectTimeout.
                tReconnectTimer.Change((int)ReconnectTimeout.TotalMilliseconds, -1);
                if (qErrorMessages != null)
                {
                    lock (qErrorMessages)
                        qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " LM100 (" + Address + ") connection terminated");
                }
            }
        }

        #endregion

    }
}
