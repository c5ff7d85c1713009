/*
 * Represents a CPS100 outlet controller connection on top of BaseDevice, adding a periodic
 * heartbeat, an internet power-cycle sequence and tag-file persistence. The heartbeat works in two
 * steps: SetHeartbeatTick only raises a flag, and the next EventCheck_Event runs
 * SetHeartbeatWorker, which sends one heartbeat packet and clears the flag. The power cycle is
 * also split in two: a NETWORK_POWER_CYCLE_INTERNET sign event sends GetOutletNames, and the
 * GetOutletNamesAck that later arrives through ParsePacket drives the outlet search and the
 * PowerCycleOutletsByType command. A heartbeat acknowledgement that reports a conflict raises
 * HeartbeatConflictDetected at most once per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Communications;
using Communications.CommandSet;
using Communications.TCPCommunications;
using FileInterface;
using FrameControl.Networking.PelderoconsoleDevelopment;


namespace FrameControl.Networking.CPS100Development
{
    public class CPS100Device : BaseDevice
    {
        /// <summary>
        /// Raised when a heartbeat acknowledgement reports status 1 for this outlet;
        /// ParseHeartbeatACK decides whether it fires.
        /// </summary>
        public TCPEventHandler HeartbeatConflictDetected;

        /// <summary>
        /// Set by SetHeartbeatTick and consumed by SetHeartbeatWorker, so several ticks between two
        /// event checks still produce only one heartbeat packet.
        /// </summary>
        private bool bHeartbeatTick;
        private TimeSpan tsHeartbeatTimeout;
        /// <summary>
        /// Latches after the first conflict notification; nothing in this class clears it, so later
        /// conflicts on the same instance are not reported again.
        /// </summary>
        private bool CriticalHeartbeatNotificationSent;
        /// <summary>
        /// Outlet whose heartbeat this connection drives; only OutletA and OutletB produce
        /// heartbeat packets, and None marks a device not plugged into the CPS100.
        /// </summary>
        private OutletID _OutletID;

        /// <summary>
        /// True only for OutletID.None; since the constructor defaults to OutletA, this stays false
        /// until Outlet or LoadDevice sets None.
        /// </summary>
        public bool HearBeatDisabledBecauseNotPluggedIntoCPS100
        {
            get
            {
                bool ret = false;
                if (_OutletID == OutletID.None)
                {
                    ret = true;
                }
                return ret;
            }
        }

        public TimeSpan HeartBeatTimeout
        {
            get
            {
                return tsHeartbeatTimeout;
            }
            set
            {
                tsHeartbeatTimeout = value;
            }
        }

        public OutletID Outlet
        {
            get
            {
                return _OutletID;
            }
            set
            {
                _OutletID = value;
            }
        }

        /// <summary>
        /// Defaults are outlet A and a 5 minute heartbeat period, both replaceable by LoadDevice.
        /// ssEvents must be non-null because the power-cycle handler is registered on it here.
        /// </summary>
        public CPS100Device(Queue<string> ErrorMessages, Queue<string> EventMessages, SignSettingsEvents ssEvents)
            : base(ErrorMessages, EventMessages)
        {
            bHeartbeatTick = false;
            CriticalHeartbeatNotificationSent = false;
            _OutletID = OutletID.OutletA;
            tsHeartbeatTimeout = TimeSpan.FromMinutes(5);
            ClientDisconnected_Event += new EventHandler(ClientDisconnected_Worker);
            EventCheck_Event += new EventHandler(SetHeartbeatWorker);
            PacketRecieved_Event += new PacketReceivedHandler(ParsePacket);
            _PeripheralType = PeripheralDeviceType.CPS100;

            ssEvents.Register_Handler(SBCEventIDs.NETWORK_POWER_CYCLE_INTERNET, new SignEventHandler(PowerCycleInternet));
        }

        #region event handling

        /// <summary>
        /// Acts only on a raised event, not a cleared one, and merely requests the outlet names;
        /// the cycling itself happens when GetOutletNamesAck arrives in ParsePacket.
        /// </summary>
        private void PowerCycleInternet(object sender, SignEventArgs e)
        {
            if (e.ClearError == false)
            {
                qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " No Internet detected, power cycle for modem is needed.");
                qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Retriving outlet names");
                TCPPacket cmd = new TCPPacket(PacketID.CPS100, CPS100.GetOutletNames, 0, 0, null);
                SendPacket(cmd);
            }
        }

        /// <summary>
        /// Public handler for an outside timer; it sends nothing itself and leaves the send to
        /// SetHeartbeatWorker on the next event check.
        /// </summary>
        public void SetHeartbeatTick(object sender, EventArgs e)
        {
            bHeartbeatTick = true;
        }

        private void SetHeartbeatWorker(object sender, EventArgs e)
        {
            if (bHeartbeatTick)
            {
                SetHeartbeat();
                bHeartbeatTick = false;
            }
        }

        public override void Close()
        {
            qErrorMessages.Enqueue("Closing CPS100");
            base.Close();
        }
        #endregion

        #region Heart beat
        /// <summary>
        /// Sends nothing when disconnected or when the outlet is neither A nor B. Payload byte 0 is
        /// the fourth byte of the local address, which is the last octet for IPv4, and bytes 1 to 3
        /// carry the period in whole seconds as IntBytes Byte2, Byte1, Byte0; the default 5 minutes
        /// gives 300.
        /// </summary>
        private void SetHeartbeat()
        {
            if (Connected == true)
            {
                byte[] pay_load = new byte[4];
                // The int cast truncates TotalSeconds, so a 90.7 second timeout is sent as 90.
                IntBytes heart_beat_period = new IntBytes((int)(tsHeartbeatTimeout.TotalSeconds));

                pay_load[0] = tcpConnection.LocalAddress.GetAddressBytes()[3];
                pay_load[1] = heart_beat_period.Byte2;
                pay_load[2] = heart_beat_period.Byte1;
                pay_load[3] = heart_beat_period.Byte0;

                if (_OutletID == OutletID.OutletA)
                {
                    TCPPacket con = new TCPPacket(PacketID.CPS100, CPS100.HeartBeatOnA, pay_load.Length, 0, pay_load);
                    SendPacket(con);
                }
                else if (_OutletID == OutletID.OutletB)
                {
                    TCPPacket con = new TCPPacket(PacketID.CPS100, CPS100.HeartBeatOnB, pay_load.Length, 0, pay_load);
                    SendPacket(con);
                }
            }
        }

        /// <summary>
        /// Sends the same HeartBeatOnA/HeartBeatOnB commands as SetHeartbeat but leaves payload
        /// bytes 1 to 3 at zero, a period of 0 seconds. Unlike SetHeartbeat, it sends the B command
        /// for every outlet other than A, including None.
        /// </summary>
        private void DisableHeartbeat()
        {
            if (Connected == true)
            {
                byte[] pay_load = new byte[4];

                pay_load[0] = tcpConnection.LocalAddress.GetAddressBytes()[3];

                if (_OutletID == OutletID.OutletA)
                {
                    TCPPacket con = new TCPPacket(PacketID.CPS100, CPS100.HeartBeatOnA, pay_load.Length, 0, pay_load);
                    SendPacket(con);
                }
                else
                {
                    TCPPacket con = new TCPPacket(PacketID.CPS100, CPS100.HeartBeatOnB, pay_load.Length, 0, pay_load);
                    SendPacket(con);
                }

                qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + ": Heartbeat disabled for " + _OutletID.ToString());
            }
            else
            {
                qErrorMessages.Enqueue("Cannot disable heartbeat: not connected");
            }
        }

        #endregion

        #region Cycling 
        /// <summary>
        /// Handles GetOutletNamesAck by looking for the cable modem, router and internet switch
        /// among the reported outlet devices and asking the CPS100 to power cycle the resulting
        /// outlet selection. Bytes 0 to 2 of the 4-byte command payload stay zero; only byte 3
        /// carries the value from ParseAndFindOutlets.
        /// </summary>
        private void ParseNamesAndCycleInternetDevices(TCPPacket tcp)
        {
            List<OutletDevices> lSBC = new List<OutletDevices>();
            lSBC.Add(OutletDevices.CABLE_MODEM);
            lSBC.Add(OutletDevices.ROUTER);
            lSBC.Add(OutletDevices.SWITCH_INTERNET);
            OutletNames names = new OutletNames(tcp);
            byte portNumber = ParseAndFindOutlets(names, lSBC);
            byte[] rpacket = new byte[4];
            rpacket[3] = portNumber;
            qErrorMessages.Enqueue("Sending command to cycle outlet(s)");
            tcp = new TCPPacket(PacketID.CPS100, CPS100.PowerCycleOutletsByType, 4, 0, rpacket);
            SendPacket(tcp);
        }

        /// <summary>
        /// Walks the ports in the order OutletNames.AllOutlets lists them, with the n-th port
        /// standing for OutletA to OutletF. A port counts when any device name on it is in the
        /// search list, and a null name array counts as no match. The result is the six PortCount
        /// entries cast to byte and added together. Example: a cable modem on the first port and a
        /// router on the third give PortCount [OutletA, None, OutletC, None, None, None], summed as
        /// their enum values.
        /// </summary>
        private byte ParseAndFindOutlets(OutletNames NamesFromCPS100, List<OutletDevices> lDevicesToSearchFor)
        {
            int iOutletNumber = 0;
            OutletID[] PortCount = new OutletID[6];
            OutletID[] NumberToEnumPortAssignment = new OutletID[6];
            NumberToEnumPortAssignment[0] = OutletID.OutletA;
            NumberToEnumPortAssignment[1] = OutletID.OutletB;
            NumberToEnumPortAssignment[2] = OutletID.OutletC;
            NumberToEnumPortAssignment[3] = OutletID.OutletD;
            NumberToEnumPortAssignment[4] = OutletID.OutletE;
            NumberToEnumPortAssignment[5] = OutletID.OutletF;

            List<OutletDevices[]> ports = NamesFromCPS100.AllOutlets;
            foreach (OutletDevices[] DeviceNamesOnPort in ports)
            {
                OutletID outletid = OutletID.None;
                int i = 0;
                // The inner loop stops at the first matching device, because one hit is enough to
                // select the port.
                while ((DeviceNamesOnPort != null) && (i < DeviceNamesOnPort.Length))
                {
                    bool GotTheDevice = false;
                    foreach (OutletDevices search in lDevicesToSearchFor) 
                    {
                        if (search == DeviceNamesOnPort[i])
                        {
                            outletid = NumberToEnumPortAssignment[iOutletNumber];
                            GotTheDevice = true;
                            break;
                        }
                    }
                    i++;
                    if (GotTheDevice == true)
                    {
                        break;
                    }
                }
                // Entries for ports past the end of AllOutlets keep default(OutletID), which is
                // numeric zero.
                PortCount[iOutletNumber] = outletid;
                iOutletNumber++;
            }
            // The total is cast to byte, so only its low 8 bits are sent.
            byte retVal = (byte)((byte)PortCount[0] + (byte)PortCount[1] + (byte)PortCount[2] + (byte)PortCount[3] + (byte)PortCount[4] + (byte)PortCount[5]);
            return retVal;
        }

        #endregion

        #region Parse Packet
        /// <summary>
        /// Dispatches CPS100 replies: heartbeat acks for either outlet go to ParseHeartbeatACK, and
        /// the outlet-name ack starts the power cycle. Null packets, other packet types and other
        /// commands are ignored.
        /// </summary>
        private void ParsePacket(TCPPacket tcp)
        {
            if (tcp != null)
            {
                if (tcp.PacketType == PacketID.CPS100)
                {
                    CPS100 id = (CPS100)tcp.Command;
                    if ((id == CPS100.HeartBeatOnAAck) || (id == CPS100.HeartBeatOnBAck))
                    {
                        ParseHeartbeatACK(tcp);
                    }
                    else if (id == CPS100.GetOutletNamesAck)
                    {
                        ParseNamesAndCycleInternetDevices(tcp);
                    }
                }
            }
        }

        /// <summary>
        /// The status comes from payload byte 17, so a payload shorter than 18 bytes is ignored.
        /// Statuses 0 and 2 and any unlisted value do nothing. Status 1 raises
        /// HeartbeatConflictDetected only if a handler is attached and no conflict has been
        /// reported before.
        /// </summary>
        private void ParseHeartbeatACK(TCPPacket tcp)
        {
            byte[] pay_load = tcp.Payload;
            CPS100 cmd = (CPS100)tcp.Command;
            if ((pay_load != null) && (pay_load.Length >= 18))
            {
                switch (pay_load[17])
                {
                    case 0:    //Heartbeat was recieved and setup correctly
                        break;

                    case 1:
                        if (HeartbeatConflictDetected != null)
                        {
                            TCPEventArgs tcpargs = new TCPEventArgs(DeviceID.CPS100.ToString(), cmd.ToString(), "Heartbeat for " + _OutletID.ToString() + "already in use by another connection");
                            // The latch is set only when the event actually fires, so a conflict
                            // seen with no subscriber can still be reported once a handler is
                            // attached.
                            if (CriticalHeartbeatNotificationSent == false)
                            {
                                HeartbeatConflictDetected.Invoke(this, tcpargs);
                                CriticalHeartbeatNotificationSent = true;
                            }
                        }
                        break;

                    case 2:
                        break;
                }
            }
        }
        #endregion

        #region File Interface
        /// <summary>
        /// Writes every setting between opening and closing "cps100" root tags. Both timeouts and
        /// the heartbeat period are stored in milliseconds and the outlet by its enum name,
        /// matching what LoadDevice reads back.
        /// </summary>
        public override void SaveDevice(TagReader tgLocal)
        {
            tgLocal.SaveTagRoot("cps100", true);

            tgLocal.SaveTag("cps100_ipadress", Address);
            tgLocal.SaveTag("cps100_port", iPort.ToString());
            tgLocal.SaveTag("cps100_reconnect", tsReconnectTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("cps100_eventtimeout", tsEventTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("cps100_outlet", _OutletID.ToString());
            tgLocal.SaveTag("cps100_heartbeat_timeout", tsHeartbeatTimeout.TotalMilliseconds.ToString());

            tgLocal.SaveTagRoot("cps100", false);
        }

        /// <summary>
        /// Reads tags until the closing "/cps100" tag or until ReadNextTag reports no more data.
        /// Unknown tags and invalid results are skipped, and a field with no tag keeps its current
        /// value. DeviceValid starts true, and only a bad IP address clears it.
        /// </summary>
        public override void LoadDevice(TagReaderDataTypes Reader)
        {
            bool done = false;
            DeviceValid = true;
            while (!done)
            {
                done = !Reader.ReadNextTag();
                TagResults trResult = Reader.Results;
                if (trResult.ResultValid)
                {
                    if (trResult.Tag.Equals("/cps100"))
                    {
                        done = true;
                    }
                    else if (trResult.Tag.Equals("cps100_ipadress"))
                    {
                        try
                        {
                            DeviceAddress = System.Net.IPAddress.Parse(trResult.StringResult);
                        }
                        catch (System.Exception)
                        {
                            // A failed IPAddress.Parse leaves DeviceAddress unchanged and logs the
                            // rejected text.
                            DeviceValid = false;
                            if (qErrorMessages != null)
                            {
                                string error = "CPS100 IP Address is Invalid (" + trResult.StringResult + ")";
                                lock (qErrorMessages)
                                {
                                    qErrorMessages.Enqueue(error);
                                }
                            }
                        }
                    }
                    else if (trResult.Tag.Equals("cps100_port"))
                    {
                        iPort = trResult.IntResult;
                    }
                    else if (trResult.Tag.Equals("cps100_reconnect"))
                    {
                        this.tsReconnectTimeout = TimeSpan.FromMilliseconds(trResult.IntResult);
                    }
                    else if (trResult.Tag.Equals("cps100_eventtimeout"))
                    {
                        this.tsEventTimeout = TimeSpan.FromMilliseconds(trResult.IntResult);
                    }
                    else if (trResult.Tag.Equals("cps100_outlet"))
                    {
                        // Enum.Parse throws for a name that is not an OutletID member; nothing
                        // catches it here, so the exception leaves LoadDevice.
                        this._OutletID = (OutletID)Enum.Parse(typeof(OutletID), trResult.StringResult);
                    }
                    else if (trResult.Tag.Equals("cps100_heartbeat_timeout"))
                    {
                        // The millisecond count goes through IntResult, so the stored period must
                        // fit in an int; the default 5 minutes is 300000.
                        this.tsHeartbeatTimeout = TimeSpan.FromMilliseconds(trResult.IntResult);
                    }
                }
            }
        }
        #endregion

        #region Networking
        /// <summary>
        /// Connects through the base class and logs the outcome under a lock on the shared error
        /// queue; the base result is returned unchanged.
        /// </summary>
        public override bool Connect()
        {
            bool ret = base.Connect();

            if (qErrorMessages != null)
            {
                lock (qErrorMessages)
                {
                    if (ret)
                    {
                        qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " CPS100 connected (" + Address + ":" + iPort.ToString() + ")");
                    }
                    else
                    {
                        qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Could not connect to CPS100 (" + Address + ")\r\n");
                    }
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Checks whether a device type may be assigned to an outlet. HEATER and FAN are rejected
        /// on every outlet, SBC_B on OutletA, SBC_A on OutletB, and both SBCs on OutletC to
        /// OutletF. Every other pair returns true, including an SBC on OutletID.None.
        /// </summary>
        public static bool ValidSocketDevice(OutletDevices oDevice, OutletID ID)
        {
            bool retVal = true;
            if (oDevice == OutletDevices.HEATER) //Heater can never be anything but the heater!
            {
                retVal = false;
            }
            if (oDevice == OutletDevices.FAN)
            {
                retVal = false;        //Fan can never be anything other than a fan
            }
            if (ID == OutletID.OutletA)
            {
                if (oDevice == OutletDevices.SBC_B)
                {
                    retVal = false;     //This plugin should never be anything except SBCA
                }
            }
            else if (ID == OutletID.OutletB)
            {
                if (oDevice == OutletDevices.SBC_A)
                {
                    retVal = false;
                }
            }
            else if ((ID == OutletID.OutletC) || (ID == OutletID.OutletD) || (ID == OutletID.OutletE) || (ID == OutletID.OutletF))
            {
                //SBC's should never be plugged into other ports.
                if ((oDevice == OutletDevices.SBC_A) || (oDevice == OutletDevices.SBC_B))
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        #region EventHandler
        /// <summary>
        /// Logs the end of the connection; the constructor subscribes it to the inherited
        /// ClientDisconnected_Event.
        /// </summary>
        private void ClientDisconnected_Worker(object o, EventArgs e)
        {
            if (qErrorMessages != null)
            {
                lock (qErrorMessages)
                {
                    qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " CPS100 (" + Address + ") connection terminated");
                }
            }
        }
        #endregion
    }
}
