/*
 * Drives an LM100 power monitor over the TCP link that BaseDevice provides, and turns its event
 * records into readable text lines. The constructor hooks three base events: received packets go
 * to ParsePacket, disconnects produce a log message, and each event check sends a GET_NEXT_EVENT
 * request. After Connect succeeds, the record register is written to the device. Each
 * EVENT_VALUE_RX reply is decoded by LogPowerEvent and is followed at once by another request, so
 * queued events drain one per round trip. SaveDevice and LoadDevice write and read the same
 * "lm100" tag block, and LoadDevice sets DeviceValid, which DeviceManager checks before it keeps
 * the device.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Communications.CommandSet;
using Communications.TCPCommunications;
using System.Linq;
using FileInterface;


namespace FrameControl.Networking.LM100Development
{
    public class LM100DeviceV2 : BaseDevice
    {
        /// <summary>
        /// Settings that are written to the device's record register on connect and stored as a
        /// nested block inside the lm100 tags. The constructor creates it, so Save and LoadSettings
        /// never run against null.
        /// </summary>
        public LM100RecordReg LM100RecordRegister;

        public LM100DeviceV2(Queue<String> ErrorMessages, Queue<String> EventMessages) :
            base(ErrorMessages, EventMessages)
        {
            // Identifies this device kind to code that handles it through BaseDevice.
            _PeripheralType = PeripheralDeviceType.LM100;

            LM100RecordRegister = new LM100RecordReg();

            // The handlers are attached in the constructor, before any Connect, so the first
            // packet or disconnect after connecting already reaches them.
            PacketRecieved_Event += ParsePacket;
            ClientDisconnected_Event += ClientDisconnected_Worker;
            EventCheck_Event += PowerEventCheckWorker;
             
        }

        #region Private Functions
        #region Events
        /// <summary>
        /// Handles the disconnection of the device
        /// </summary>
        private void ClientDisconnected_Worker(Object sender, EventArgs e)
        {
            // A null queue turns the message off. Otherwise the queue object itself is the lock,
            // as with every other enqueue in this file.
            if (qErrorMessages != null)
            {
                lock (qErrorMessages)
                    qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " LM100 (" + Address + ") connection terminated");
            }
        }
        private void PowerEventCheckWorker(object sender, EventArgs e)
        {
            // Each EventCheck_Event raised by the base class issues one request. Any further
            // events are pulled by the reply chain in ParsePacket, not by more checks.
            GetPowerEvent();
        }
        #endregion
        #region TCP Functions
        /// <summary>
        /// Does nothing while disconnected, so a check that fires before a reconnect sends no
        /// packet.
        /// </summary>
        private void GetPowerEvent()
        {
            // Check if the event has happened
            if (Connected)
            {
                // Request the event
                TCPPacket tcp = new TCPPacket(PacketID.LM100, LM100.GET_NEXT_EVENT, 0, 0);
                SendPacket(tcp);
            }
        }
        #endregion
        #region Packet Rx/Tx Functions

        private void ParsePacket(TCPPacket tcp)
        {
            if (tcp != null)
            {
                // Packets of any other type are ignored, and so are LM100 commands other than the
                // two handled below.
                if (tcp.PacketType == PacketID.LM100)
                {
                    switch (tcp.Command)
                    {

                        case (int)LM100.EVENT_VALUE_RX:
                            // The event is logged first and the next one is requested after. This
                            // request-on-reply loop empties the device's event backlog and stops
                            // only when the device answers with something other than
                            // EVENT_VALUE_RX. The request is sent even when the payload was too
                            // short to log.
                            LogPowerEvent(tcp);
                            // Check if there are more events in the queue
                            GetPowerEvent();
                            break;

                        case (int)LM100.READ_RECORD_REG:
                            if (qErrorMessages != null)
                            {
                                lock (qErrorMessages)
                                    qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Recorder register set");
                            }
                            // Each READ_RECORD_REG packet is answered with a SAVE_RECORD_REG
                            // command, after the status line is queued.
                            SaveRecorderReg();
                            break;

                        default:

                            break;
                    }
                }

            }

        }
        #endregion
        #region Business Logic
        /// <summary>
        /// Loads a DateTime structure with data from the time tag in an event packet
        /// </summary>
        /// <param name="tcp">Event packet</param>
        /// <returns>Populated DateTime object</returns>
        private DateTime ReadTimeFromRecord(TCPPacket tcp)
        {
            // MinValue is what comes back when the decoded fields do not form a valid date,
            // because the DateTime constructor's exception is swallowed below.
            DateTime ret = DateTime.MinValue;

            byte[] payload = tcp.Payload;
            // The system time can be 0x0080F100 (ms) at record 14
            IntBytes ib = new IntBytes();

            // Reads payload bytes 14 to 21 as two four-byte groups, putting the first byte of each
            // group into Byte3. The caller must supply at least 22 bytes; LogPowerEvent guarantees
            // 30.
            int cntr = 14;
            // Day
            ib.Byte3 = payload[cntr++];
            ib.Byte2 = payload[cntr++];
            ib.Byte1 = payload[cntr++];
            ib.Byte0 = payload[cntr++];

            // The first group supplies the values held in iDay, iHour and iMin, and the second
            // group supplies iMonth, iYear and iCent, taken by index from GetBCDBytes.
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

            try
            {
                // The century field is offset by 2000. Any argument outside DateTime's range
                // throws, and the catch leaves MinValue. A valid result is treated as UTC and
                // shifted to the machine's local time for display.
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
            // Bytes 22 to 29 are read unconditionally below, so shorter payloads are dropped
            // without any message.
            if (payload.Length >= 30)
            {
                DateTime dt = ReadTimeFromRecord(tcp);

                // Get the event type - bytes 22ca - 25ca
                IntBytes ib = new IntBytes();
                // The layout from byte 22 is: event kind, phase, value code, one skipped byte at
                // 25, then a four-byte sample at 26 to 29, loaded with Byte3 first.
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

                // An unrecognized event or phase code keeps its number in the text, as "Unkown:
                // n", instead of failing.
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

                // Value codes outside the five listed leave "None", which is then printed in the
                // description. Code 0xFF is the one case where the type word is left out.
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

                // Only codes 0x02 and 0x08 carry a limit value, at bytes 30 to 33. If the payload
                // is under 34 bytes, the text shows "None" in its place.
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
                    // Example: event 0x00, phase 0x01 and value 0x02 in a 34-byte payload give
                    // "...Phase B: Voltage Sag Recovery  Low=<limit>V" followed by a tab and the
                    // sample. Event kinds 0x03 and 0x04 get no unit.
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

                // The finished line goes to the event queue rather than the error queue, which
                // keeps power events apart from connection status text.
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
        /// Saves the complete basic information of the device to file.  This does
        /// NOT save the status of the device
        /// </summary>
        /// <param name="tgLocal"></param>
        public override void SaveDevice(TagReader tgLocal)
        {
            // The tag names match those LoadDevice looks for, so a saved block reloads into the
            // same fields.
            tgLocal.SaveTagRoot("lm100", true);

            tgLocal.SaveTag("lm100_ipadress", Address);
            tgLocal.SaveTag("lm100_port", iPort.ToString());
            // Timeouts are stored in milliseconds. For example, a 5-minute reconnect timeout is
            // written as 300000 and read back through FromMilliseconds(300000).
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
        public override void LoadDevice(TagReaderDataTypes Reader)
        {
            // Read the entire LM-100 object
            bool bEndOfTag = false;
            // The device starts out valid, and only an unparsable IP address marks it invalid. The
            // loop keeps reading after that, so the rest of the block is still consumed up to
            // "/lm100".
            DeviceValid = true;
            while (bEndOfTag == false)
            {
                // Find the next tag
                bEndOfTag = !Reader.ReadNextTag();        // Reverse because TrunoverAscend is when the result is TRUE, but in this case, TRUE means we're out of tags

                // Results are still examined on the pass where ReadNextTag reports no more tags,
                // and the loop stops after that pass. Unknown tags are skipped.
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
        /// The base class makes the connection. This override adds the record-register write only
        /// when that succeeds, logs either outcome, and returns the base result unchanged.
        /// DeviceManager's connect thread calls it for each device that is not yet connected.
        /// </summary>
        public override bool Connect()
        {
            // Call the Base device connection
            bool bRet = base.Connect();

                // Send a request to enable event recording
                if (bRet)
                    EnableLM100EventLogging();

                if (qErrorMessages != null)
                {
                    lock (qErrorMessages)
                    {
                        // Both outcomes are logged under a single lock on the error queue.
                        if (bRet)
                        {
                            qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " LM100 connected (" + Address + ":" + iPort.ToString() + ")");
                        }
                        else
                        {
                            qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Could not connect to LM100 (" + Address + ")\r\n");
                        }
                    } 
                }
            return bRet;
        }
        private void EnableLM100EventLogging()
        {
            byte[] payload = LM100RecordRegister.Raw;
            // The record register's raw bytes become the payload, and their length is passed as
            // the packet size.
            TCPPacket tcp = new TCPPacket(PacketID.LM100, LM100.WRITE_RECORD_REG, payload.Length, 0, payload);
            SendPacket(tcp);
        }
        #endregion

        private void SaveRecorderReg()
        {
            // Carries no payload and is sent only from ParsePacket, in reply to READ_RECORD_REG.
            TCPPacket tcp = new TCPPacket(PacketID.LM100, LM100.SAVE_RECORD_REG, 0, 0);
            SendPacket(tcp);
        }
    }
}
