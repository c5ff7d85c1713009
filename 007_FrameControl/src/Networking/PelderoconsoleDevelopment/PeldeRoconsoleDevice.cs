using System;
using Communications;
using Communications.CommandSet;
using Communications.TCPCommunications;
using FileInterface;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class PelderoconsoleDevice: BaseDevice
    {
        #region PROPERTIES
        //Amount of time before we deem the target pelderoconsole to be unresponsive
        private TimeSpan tsHeartbeatTimeout;
        public TimeSpan UnresponsiveTimeout
        {
            get { return tsHeartbeatTimeout; }
            set { tsHeartbeatTimeout = value; }
        }

        //Timer that resets everytime we get a HeartbeatACK to see if we've timed out.
        private Timer DeviceHeartbeatExpired;

        public EventHandler TargetDeviceExpired;
        public EventHandler TargetDeviceResponded;

        public SBCRole DeviceRole;
        #endregion


        #region EVENT_HANDLERS
        #region OUT
        //Event Handler for target PeldeRoConsole being non repsonsive
        public EventHandler DeviceNonResponsive;
        #endregion
        #endregion

        public HeartbeatACK_Register LastHeartbeatResponse;
        private SignSettingsEvents ssdEvents;


        #region FUNCTIONS
        #region CONSTRUCTOR
        /// <summary>
        /// PeldeRoConsole Device Module
        ///  Purpose:
        ///  This module maintains the connection with the PeldeRo Console, indicating
        ///  in the event that there is an issue.
        /// </summary>
        /// <param name="ErrorMessages">Thread-safe queueing of Errors</param>
        /// <param name="EventMessages">Thread-safe queing of Events (unused in most regards)</param>
        public PelderoconsoleDevice(Queue<string> ErrorMessages, 
            Queue<string> EventMessages, SignSettingsEvents Events):base(ErrorMessages,EventMessages)
        {
            ssdEvents = Events;
            // Default used until LoadDevice supplies a stored value.
            tsHeartbeatTimeout = TimeSpan.FromMinutes(5);

            // Each event check resends the heartbeat timeout to the console, so a changed timeout
            // reaches it on the next check.
            EventCheck_Event   += SetHeartbeatWorker;
            ClientDisconnected_Event+=ClientDisconnected_Worker;
            PacketRecieved_Event += ParsePacket;
            DeviceRole = SBCRole.NONE;
            _PeripheralType = PeripheralDeviceType.PELDEROCONSOLE;
            //Device heartbeat expired
            DeviceHeartbeatExpired = new Timer(DeviceUnresponsiveWorker);
            // One-shot timer: a due time of the full timeout and an infinite period, so the
            // unresponsive alert can fire even before the first connection if no acknowledgement
            // arrives within five minutes.
            DeviceHeartbeatExpired.Change((int)tsHeartbeatTimeout.TotalMilliseconds, (int)Timeout.Infinite);
        }
        #endregion

        /// <summary>
        /// Saves the Device to a file at current tag level
        /// </summary>
        /// <param name="tgLocal">TagReader Object</param>
        public override void SaveDevice(TagReader tgLocal)
        {
            // Tag names here must match those LoadDevice compares against, including the ipadress
            // spelling, or saved settings will not load back.
            tgLocal.SaveTagRoot("pelderoconsole",true);
            tgLocal.SaveTag("pelderoconsole_ipadress",Address);
            tgLocal.SaveTag("pelderoconsole_port",iPort.ToString());
            tgLocal.SaveTag("pelderoconsole_reconnect",tsReconnectTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("pelderoconsole_eventtimeout", tsEventTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("pelderoconsole_heartbeat_timeout", tsHeartbeatTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("role", DeviceRole.ToString());
            tgLocal.SaveTagRoot("pelderoconsole",false);
        }

        /// <summary>
        /// Loads pelderoconsole data from file
        /// </summary>
        /// <param name="Reader">Tagreader object that has File loaded</param>
        public override void LoadDevice(TagReaderDataTypes Reader)
        {
            bool ExitLoop = false;
            // Starts valid and only a bad IP address clears it; the other tags are taken as read.
            DeviceValid = true;

            while (!ExitLoop)
            {
                // Reading stops either when the reader runs out of tags or at the closing
                // pelderoconsole tag, so a missing close tag still terminates.
                ExitLoop = !Reader.ReadNextTag();

                TagResults trResults = Reader.Results;

                if (trResults.ResultValid)
                {
                    // Must be checked before the value tags so the loop ends at this device's
                    // closing tag and leaves later tags for other readers.
                    if (trResults.Tag.Equals(("/pelderoconsole")))
                    {
                        ExitLoop = true;
                    }
                    else if (trResults.Tag.Equals("pelderoconsole_ipadress"))
                    {
                        try
                        {
                            DeviceAddress = IPAddress.Parse(trResults.StringResult);
                        }
                        catch (Exception)
                        {
                            // The address keeps its previous value when parsing fails; only the
                            // valid flag and the queued message record the problem.
                            DeviceValid = false;
                            if (qErrorMessages != null)
                            {
                                string Message = "pelderoconsole IP Address is Invalid (" + trResults.StringResult + ")";
                                lock (qErrorMessages)
                                {
                                    qErrorMessages.Enqueue(Message);
                                }
                            }

                        }
                    }
                    else if (trResults.Tag.Equals("pelderoconsole_port"))
                    {
                        iPort = trResults.IntResult;
                    }
                    else if (trResults.Tag.Equals("pelderoconsole_reconnect"))
                    {
                        tsReconnectTimeout = TimeSpan.FromMilliseconds(trResults.IntResult);
                    }
                    else if (trResults.Tag.Equals("pelderoconsole_eventtimeout"))
                    {
                        tsEventTimeout = TimeSpan.FromMilliseconds(trResults.IntResult);
                    }
                    else if (trResults.Tag.Equals("pelderoconsole_heartbeat_timeout"))
                    {
                        // The file stores milliseconds as written by SaveDevice; an int result
                        // limits this to about 24.8 days.
                        tsHeartbeatTimeout = TimeSpan.FromMilliseconds(trResults.IntResult);
                        // Loading a new timeout restarts the countdown from now with the new
                        // value, discarding whatever time had elapsed under the old one.
                        DeviceHeartbeatExpired.Change((int)tsHeartbeatTimeout.TotalMilliseconds, -1);
                    }
                    else if (trResults.Tag.Equals("role"))
                    {
                        // Enum.Parse throws on a name that is not an SBCRole member, and that
                        // exception leaves the loop unhandled.
                        DeviceRole = (SBCRole)Enum.Parse(typeof(SBCRole), trResults.StringResult);
                    }
                }
            }
        }
        #endregion



        #region IN
        /// <summary>
        /// Sets the Heartbeat interval for Servercomconsole.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void SetHeartbeatWorker(object o, EventArgs e)
        {
            SetHeartbeat();
        }

        /// <summary>
        /// Sets the Heartbeat timeout on a remote device. Client
        /// is expected to respond within the specified timeframe,
        /// otherwise they are marked as unresponsive, and need to
        /// be restarted.
        /// 
        /// </summary>
        private void SetHeartbeat()
        {
            // Nothing is sent while disconnected; the next event check after reconnecting sends
            // it.
            if (Connected)
            {
                byte[]   Payload         = new byte[4];
                // The console is told the timeout in whole seconds, truncated, and only the low
                // three bytes are sent, so values of 2^24 seconds or more wrap.
                IntBytes TimeoutSeconds  = new IntBytes((int)tsHeartbeatTimeout.TotalSeconds);
                // First payload byte is the last octet of the local IPv4 address; GetAddressBytes
                // on an IPv6 address returns 16 bytes, so index 3 would not be the host octet.
                Payload[0] = tcpConnection.LocalAddress.GetAddressBytes()[3];
                Payload[1] = TimeoutSeconds.Byte2;  //23:16
                Payload[2] = TimeoutSeconds.Byte1;  //15:8
                Payload[3] = TimeoutSeconds.Byte0;  //7:0
                TCPPacket  HeartbeatPacket = new TCPPacket(PacketID.PELDERO_PACKET,
                    PeldeRoConsoleCommands.HEARTBEAT_INIT, Payload.Length, 0, Payload);
                SendPacket(HeartbeatPacket);
            }
        }
        #endregion

        private void ParsePacket(TCPPacket tcp)
        {
            // Only PELDERO packets are inspected; other commands are ignored, and only a heartbeat
            // acknowledgement resets the expiry timer.
            if(tcp != null)
            if (tcp.PacketType == PacketID.PELDERO_PACKET)
            {
                PeldeRoConsoleCommands command = (PeldeRoConsoleCommands) tcp.Command;
                switch (command)
                {
                    case PeldeRoConsoleCommands.HEARTBEAT_ACK:
                        ParseHeartbeatACK(tcp);
                        break;
                    default:
                        break;
                }
            }
        }

        //Worker for device not responding, raises the unresponsive events.
        private void DeviceUnresponsiveWorker(object o)
        {
            // Runs on a thread-pool thread from the timer callback, so subscribers of both the
            // sign event and TargetDeviceExpired must not assume the UI thread.
            ssdEvents.InvokeEvent(SBCEventIDs.TCPDEVICE_PELDERO_UNRESPONSIVE,this,new SignEventArgs());
            if (TargetDeviceExpired != null)
            {
                TargetDeviceExpired(this,new EventArgs());
            }
        }

        public override bool Connect()
        {
            // The result of the base connection attempt is logged to the error queue either way
            // and returned unchanged.
            bool Valid = base.Connect();

            if (qErrorMessages != null)
            {
                // The queue is shared with other threads, so every enqueue is done under a lock on
                // the queue itself.
                lock (qErrorMessages)
                {
                    if (Valid)
                    {
                        qErrorMessages.Enqueue((Timestamp.GetTimeStamp() + " Pelderoconsole connected (" + Address + ":" + iPort + ")"));
                    }
                    else
                    {
                        qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Could not connect to Pelderoconsole (" + Address + ")\r\n");
                    }
                }
            }

            return (Valid);
        }

        private void ClientDisconnected_Worker(object o, EventArgs e)
        {
            if (qErrorMessages != null)
            {
                lock (qErrorMessages)
                {
                    qErrorMessages.Enqueue((Timestamp.GetTimeStamp() + " Pelderoconsole (" + Address + ") connection terminated"));
                }
            }
        }
        #region PARSE_RESPONSES
        private void ParseHeartbeatACK(TCPPacket tcp)
        {
            byte[] TCPPayload = tcp.Payload;
            PeldeRoConsoleCommands command = (PeldeRoConsoleCommands) tcp.Command;
            

            // Every acknowledgement pushes the one-shot expiry out by a full timeout again; if no
            // acknowledgement arrives in that span, DeviceUnresponsiveWorker fires once and does
            // not repeat until the next acknowledgement rearms it.
            DeviceHeartbeatExpired.Change((int)tsHeartbeatTimeout.TotalMilliseconds, -1);
            // Replaced on each acknowledgement, so readers see only the most recent reply.
            LastHeartbeatResponse = new  HeartbeatACK_Register(tcp);

            if (TargetDeviceResponded != null)
            {
                TargetDeviceResponded(this,new EventArgs());
            }
        }
        #endregion
    }
}
