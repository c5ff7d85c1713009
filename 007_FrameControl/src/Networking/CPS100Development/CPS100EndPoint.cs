/*
 * Wraps one TCPInterface to a CPS100 and runs one command at a time through a helper object. Each
 * command method creates a helper, routes its PacketReadyToSend through SendCommandPacket to the
 * socket, makes it the current cmdHelper and starts it. Incoming packets and disconnects are then
 * forwarded to whichever helper is current. Starting a new command replaces the previous helper,
 * so replies reach only the newest one, and SerialHelper can also request Reconnect, which swaps
 * in a fresh interface to the same endpoint.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Communications.CommandSet;
using Communications.TCPCommunications;
using FrameControl.Networking.PelderoconsoleDevelopment;

namespace FrameControl.Networking.CPS100Development
{
    public class CPS100Endpoint
    {
        private TCPInterface tcpClient; //This may not always be this class
        public EventHandler ClientDisconnected_Event;
        private CommandHelper cmdHelper;
        /// <summary>
        /// Endpoint kept so Reconnect can dial it again after the serial number is saved.
        /// </summary>
        private IPEndPoint ipAddress;

        #region access
        public TCPInterface Client
        {
            get
            {
                return tcpClient;
            }
        }
        #endregion

        /// <summary>
        /// With a null client nothing is subscribed and tcpClient stays null.
        /// </summary>
        public CPS100Endpoint(TCPInterface client, IPEndPoint address)
        {
            ipAddress = address;
            if (client != null)
            {
                client.PacketRecieved += new EventHandler(this.PacketReceived);
                client.ClientDisconnected += new EventHandler(this.ClientDisconnected);
                tcpClient = client;
            }
        }

        /// <summary>
        /// Raised by SerialHelper after the serial number is programmed. It drops the old link and
        /// dials the saved endpoint again. If the connect fails, ClientDisconnected_Event tells the
        /// owner that tcpClient still points at the interface that was shut down.
        /// </summary>
        private void Reconnect(object sender, EventArgs e1)
        {
            //shutdown tcp interface
            tcpClient.shutdown();

            //Reconnect
            TcpClient tcpc = new TcpClient();
            TCPInterface tcpif = null;
            try
            {
                tcpc.Connect(ipAddress);
                tcpif = new TCPInterface(tcpc);
            }
            catch (Exception)
            {
                tcpc.Close();
                if (ClientDisconnected_Event != null)
                {
                    ClientDisconnected_Event(this, new EventArgs());
                }
            }
            
            // The new interface gets the same two handlers the constructor attached, so replies
            // and disconnects keep flowing to the current helper.
            if (tcpif != null)
            {
                tcpif.PacketRecieved += new EventHandler(this.PacketReceived);
                tcpif.ClientDisconnected += new EventHandler(this.ClientDisconnected);
                tcpClient = tcpif;
            }
        }

        /// <summary>
        /// Any CPS100 packet refreshes the current helper's timer, and every one except
        /// ErrorPacketAck is then passed to ClientResponse. Plain ACK packets are passed on without
        /// a timer refresh, and every other packet type is dropped.
        /// </summary>
        private void PacketReceived(object sender, EventArgs e)
        {
            TCPInterface TCPServer = sender as TCPInterface;
            if (TCPServer != null)
            {
                TCPPacket tcp = TCPServer.LastPacket;
                if (tcp != null)
                {
                    string logstring = tcp.PacketType.ToString();
                    if ((tcp != null) && (tcp.PacketType == PacketID.CPS100))
                    {
                        if (cmdHelper != null)
                        {
                            cmdHelper.RefreshTimer();
                        }
                        CPS100Commands cmd = ((CPS100Commands)tcp.Command);
                        logstring = logstring + " " + cmd.ToString();
                        if (cmd == CPS100Commands.ErrorPacketAck)
                        {
                        }
                        else
                        {
                            if (cmdHelper != null)
                            {
                                cmdHelper.ClientResponse(tcp);
                            }
                        }
                    }
                    else if (tcp.PacketType == PacketID.ACK)
                    {
                        if (cmdHelper != null)
                        {
                            cmdHelper.ClientResponse(tcp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The helper is notified first, under a lock on the helper object, and the owner's
        /// ClientDisconnected_Event follows.
        /// </summary>
        private void ClientDisconnected(object sender, EventArgs e)
        {
            if (cmdHelper != null)
            {
                lock (cmdHelper)
                {
                    cmdHelper.ClientDisconnected();
                }
            }
            if (ClientDisconnected_Event != null)
            {
                ClientDisconnected_Event(this, new EventArgs());
            }
        }

        #region commands
        /// <summary>
        /// Unlike the other command methods, this returns the helper itself, so the caller reads
        /// the result from the helper rather than from a bool.
        /// </summary>
        public GlobalIDHelper GetClientDeviceID()
        {
            GlobalIDHelper idHelper = new GlobalIDHelper();
            idHelper.PacketReadyToSend += new EventHandler(this.SendCommandPacket);
            cmdHelper = idHelper;
            idHelper.StartCommand();
            return idHelper;
        }

        /// <summary>
        /// Returns the negation of ErrorOnSwitch as it stands once StartCommand returns. TestFlash,
        /// OverrideTemp and SaveSerialNumber follow the same pattern, each with its own helper's
        /// error flag.
        /// </summary>
        public bool SwitchOutlet(OutletID id)
        {
            OutletSwitchingHelper switchHelper = new OutletSwitchingHelper();
            switchHelper.ActiveOutlet = id;
            switchHelper.PacketReadyToSend += new EventHandler(this.SendCommandPacket);
            cmdHelper = switchHelper;
            switchHelper.StartCommand();
            return !switchHelper.ErrorOnSwitch;
        }

        public bool TestFlash()
        {
            CheckOutletDeviceHelper flashHelper = new CheckOutletDeviceHelper();
            flashHelper.PacketReadyToSend += new EventHandler(this.SendCommandPacket);
            cmdHelper = flashHelper;
            flashHelper.StartCommand();
            return !flashHelper.Error;
        }

        public bool OverrideTemp(bool enabled, byte temp)
        {
            TempOverrideHelper tempHelper = new TempOverrideHelper(enabled, temp);
            tempHelper.PacketReadyToSend += new EventHandler(this.SendCommandPacket);
            cmdHelper = tempHelper;
            tempHelper.StartCommand();
            return !tempHelper.ErrorOnSwitch;
        }

        /// <summary>
        /// Also subscribes Reconnect, so the helper can make the endpoint redial after the serial
        /// number is written.
        /// </summary>
        public bool SaveSerialNumber(int serial)
        {
            SerialHelper serialHelper = new SerialHelper(serial);
            serialHelper.PacketReadyToSend += new EventHandler(this.SendCommandPacket);
            serialHelper.RequestReconnect += new EventHandler(Reconnect);
            cmdHelper = serialHelper;
            serialHelper.StartCommand();
            return !serialHelper.Error;
        }

        /// <summary>
        /// Helpers pass the packet to send as the event sender; a sender that is not a TCPPacket is
        /// ignored.
        /// </summary>
        private void SendCommandPacket(object sender, EventArgs e)
        {
            TCPPacket tcp = sender as TCPPacket;
            if (tcp != null)
            {
                tcpClient.send(tcp);
            }
        }

        /// <summary>
        /// Shuts down whichever interface is current, including one swapped in by Reconnect.
        /// </summary>
        public void ForceDisconnect()
        {
            tcpClient.shutdown();
        }
        #endregion
    }
}
