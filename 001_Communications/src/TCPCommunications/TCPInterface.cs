/*
 * Accepts TCP connections, turns each into a packet-reading channel, and maps power monitor
 * command codes to names. tcpServer queues accepted clients and raises ClientConnected, and
 * GetClient wraps one queued client in a TCPInterface. TCPInterface starts an asynchronous read
 * chain in its constructor that splits incoming bytes into TCPPackets, queues them and raises
 * PacketRecieved for each, carrying incomplete bytes into the next read. Sends pass through a gate
 * that holds the next send back for a set delay after LM100 or CPS100 packets, and a one-shot
 * timer sends a NOOP when nothing has arrived for a check interval. TCPMessage holds an ordered
 * packet list walked once through NextPacket, with pre-send, post-send and done callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Communications.TCPCommunications
{
    /// <summary>
    /// Command codes come in pairs where each ACK is its CMD plus one (STATUS_REQ_CMD 0x10 answers
    /// with 0x11); NOOP has no pair and REC_GET_RECORD_NAK is an extra reply to REC_GET_RECORD_CMD.
    /// </summary>
    class PowerMonConstants
    {
        //The commands that can be sent to and from the power monitor
        public const int NOOP = 0x00;
        public const int STATUS_REQ_CMD = 0x10;
        public const int STATUS_REQ_ACK = 0x11;
        public const int TIME_READ_CMD = 0x12;
        public const int TIME_READ_ACK = 0x13;
        public const int TIME_SET_CMD = 0x14;
        public const int TIME_SET_ACK = 0x15;
        public const int GET_CUR_MEAS_CMD = 0x18;
        public const int GET_CUR_MEAS_ACK = 0x19;
        public const int CAL_REGA_READ_CMD = 0x1A;
        public const int CAL_REGA_READ_ACK = 0x1B;
        public const int CAL_REGA_WRITE_CMD = 0x1C;
        public const int CAL_REGA_WRITE_ACK = 0x1D;
        public const int CAL_REGB_READ_CMD = 0x1E;
        public const int CAL_REGB_READ_ACK = 0x1F;
        public const int CAL_REGB_WRITE_CMD = 0x20;
        public const int CAL_REGB_WRITE_ACK = 0x21;
        public const int EMON_CTL_READ_CMD = 0x22;
        public const int EMON_CTL_READ_ACK = 0x23;
        public const int EMON_CTL_WRITE_CMD = 0x24;
        public const int EMON_CTL_WRITE_ACK = 0x25;
        public const int EMON_CTL_SAVE_CMD = 0x26;
        public const int EMON_CTL_SAVE_ACK = 0x27;
        public const int REC_REG_READ_CMD = 0x28;
        public const int REC_REG_READ_ACK = 0x29;
        public const int REC_REG_SET_CMD = 0x2A;
        public const int REC_REG_SET_ACK = 0x2B;
        public const int REC_GET_RECORD_CMD = 0x2C;
        public const int REC_GET_RECORD_ACK = 0x2D;
        public const int REC_GET_RECORD_NAK = 0x2E; //ack but last record has been returned
        public const int GET_PWR_ACC_CMD = 0x2F;
        public const int GET_PWR_ACC_ACK = 0x30;
        public const int RST_PWR_ACC_CMD = 0x31;
        public const int RST_PWR_ACC_ACK = 0x32;

        public const int DEBUG_A_CMD = 0xF0;
        public const int DEBUG_A_ACK = 0xF1;

        /// <summary>
        /// The switch on a byte can use these int constants as case labels only because every value
        /// fits in a byte; a constant above 0xFF would not compile here.
        /// </summary>
        public static string CommandToString(byte Command)
        {
            string CommandString = "";
            switch (Command)
            {
                case STATUS_REQ_CMD: CommandString = "STATUS_REQ_CMD"; break;
                case STATUS_REQ_ACK: CommandString = "STATUS_REQ_ACK"; break;
                case TIME_READ_CMD: CommandString = "TIME_READ_CMD"; break;
                case TIME_READ_ACK: CommandString = "TIME_READ_ACK"; break;
                case TIME_SET_CMD: CommandString = "TIME_SET_CMD"; break;
                case TIME_SET_ACK: CommandString = "TIME_SET_ACK"; break;
                case GET_CUR_MEAS_CMD: CommandString = "GET_CUR_MEAS_CMD"; break;
                case GET_CUR_MEAS_ACK: CommandString = "GET_CUR_MEAS_ACK"; break;
                case CAL_REGA_READ_CMD: CommandString = "CAL_REGA_READ_CMD"; break;
                case CAL_REGA_READ_ACK: CommandString = "CAL_REGA_READ_ACK"; break;
                case CAL_REGA_WRITE_CMD: CommandString = "CAL_REGA_WRITE_CMD"; break;
                case CAL_REGA_WRITE_ACK: CommandString = "CAL_REGA_WRITE_ACK"; break;
                case CAL_REGB_READ_CMD: CommandString = "CAL_REGB_READ_CMD"; break;
                case CAL_REGB_READ_ACK: CommandString = "CAL_REGB_READ_ACK"; break;
                case CAL_REGB_WRITE_CMD: CommandString = "CAL_REGB_WRITE_CMD"; break;
                case CAL_REGB_WRITE_ACK: CommandString = "CAL_REGB_WRITE_ACK"; break;
                case EMON_CTL_READ_CMD: CommandString = "EMON_CTL_READ_CMD"; break;
                case EMON_CTL_READ_ACK: CommandString = "EMON_CTL_READ_ACK"; break;
                case EMON_CTL_WRITE_CMD: CommandString = "EMON_CTL_WRITE_CMD"; break;
                case EMON_CTL_WRITE_ACK: CommandString = "EMON_CTL_WRITE_ACK"; break;
                case EMON_CTL_SAVE_CMD: CommandString = "EMON_CTL_SAVE_CMD"; break;
                case EMON_CTL_SAVE_ACK: CommandString = "EMON_CTL_SAVE_ACK"; break;
                case REC_REG_READ_CMD: CommandString = "REC_REG_READ_CMD"; break;
                case REC_REG_READ_ACK: CommandString = "REC_REG_READ_ACK"; break;
                case REC_REG_SET_CMD: CommandString = "REC_REG_SET_CMD"; break;
                case REC_REG_SET_ACK: CommandString = "REC_REG_SET_ACK"; break;
                case REC_GET_RECORD_CMD: CommandString = "REC_GET_RECORD_CMD"; break;
                case REC_GET_RECORD_ACK: CommandString = "REC_GET_RECORD_ACK"; break;
                case REC_GET_RECORD_NAK: CommandString = "REC_GET_RECORD_NAK"; break;
                case GET_PWR_ACC_CMD: CommandString = "GET_PWR_ACC_CMD"; break;
                case GET_PWR_ACC_ACK: CommandString = "GET_PWR_ACC_ACK"; break;
                case RST_PWR_ACC_CMD: CommandString = "RST_PWR_ACC_CMD"; break;
                case RST_PWR_ACC_ACK: CommandString = "RST_PWR_ACC_ACK"; break;

                case DEBUG_A_CMD: CommandString = "DEBUG_A_CMD"; break;
                case DEBUG_A_ACK: CommandString = "DEBUG_A_ACK"; break;
                // Codes without a case, NOOP among them, land here; for example 0x05 gives the
                // prefix followed by "05", since X2 pads to two uppercase hex digits.
                default: CommandString = "Ukown Command: " + Command.ToString("X2"); break;
            }
            return CommandString;
        }


    }
    /// <summary>
    /// Event argument type class for events passing TCP messages between objects
    /// </summary>
    public class TCPEventArgs : EventArgs
    {
        public string ID;
        public string Command;
        public string ErrorMessage;
        public TCPEventArgs(string DeviceID, string Cmd, string Error)
        {
            this.ID = DeviceID;
            this.Command = Cmd;
            this.ErrorMessage = Error;
        }
    }
  
    /// <summary>
    /// Handles TCP communications for a PeldeRo device
    /// </summary>
    public class TCPInterface
    {

        /// <summary>
        /// Size of each receive buffer, so one read hands over at most 101500 bytes; a packet that
        /// is not complete by the end of a read is carried over through ExtraData.
        /// </summary>
        private int READBUFFERSIZE;

        private TcpClient tcpClient;
        /// <summary>
        /// Filled from the read callback while locked on the queue object itself, so a consumer
        /// that dequeues should lock the same object.
        /// </summary>
        public Queue<TCPPacket> PacketQueue;

        private byte[] bReadBuffer;
        /// <summary>
        /// Bytes left after parsing one read, prepended to the next read's bytes; null when nothing
        /// is pending.
        /// </summary>
        private byte[] ExtraData;


        /// <summary>
        /// One-shot timer that is rearmed on each tick while connected, so the connection is
        /// checked once per tsConnectionCheckInterval and checking stops once the client is
        /// disconnected.
        /// </summary>
        private Timer ConnectValidityTimer;
        private TimeSpan tsConnectionTimeout;
        private TimeSpan tsConnectionCheckInterval;
        /// <summary>
        /// Set by the read callback whenever bytes arrive and cleared by each poll tick that finds
        /// it set, so a NOOP goes out only after a full interval with no incoming data.
        /// </summary>
        private bool bDataHasBeenSentOrReceived;

        /// <summary>
        /// Raised once per parsed packet on the thread running the read callback, with empty
        /// EventArgs; the packet is in LastPacket and at the tail of PacketQueue.
        /// </summary>
        public System.EventHandler PacketRecieved;
        public System.EventHandler ClientDisconnected;

        /// <summary>
        /// Gate for send: starts signaled, is reset by a send of a LM100 or CPS100 packet and set
        /// again by tPacketDelaytimer after the delay below, so the next send waits that long.
        /// </summary>
        private System.Threading.ManualResetEvent mrePacketDelay;
        // millisecs
        private int LM100PacketDelay = 10;
        private int CPS100PacketDelay = 100;
        private Timer tPacketDelaytimer;

        public TimeSpan ConnectionTimeout
        {
            get { return this.tsConnectionTimeout; }
            set { this.tsConnectionTimeout = value; }
        }

        public System.Net.EndPoint endpoint
        {
            get { return this.tcpClient.Client.LocalEndPoint; }
        }

        /// <summary>
        /// Reports false instead of throwing when the client is missing or its state cannot be
        /// read; TcpClient.Connected reflects the socket state as of its last I/O operation.
        /// </summary>
        public bool Connected
        {
            get
            {
                bool result = false;
                try
                {
                    if (this.tcpClient != null)
                    {
                        if (this.tcpClient.Connected)
                        {
                            result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                return result;
            }
        }


        /// <summary>
        /// tcpClient must be assigned before BeginRead because the read callback tests
        /// tcpClient.Connected. The delay timer is created unarmed, while the poll timer is armed
        /// for 15000 ms even if starting the read fails; in that case the client is closed,
        /// sAddress stays null and the first poll finds Connected false and does not rearm.
        /// </summary>
        public TCPInterface(TcpClient client)
        {
            // Sets the IPv4 "don't fragment" flag on outgoing packets of this socket.
            client.Client.DontFragment = true;
            READBUFFERSIZE = 101500;
            this.tsConnectionTimeout = TimeSpan.FromMilliseconds(30000);
            this.tsConnectionCheckInterval = TimeSpan.FromMilliseconds(15000);
            this.bDataHasBeenSentOrReceived = false;
            this.bShutdown = false;
            this.tcpClient = client;
            tPacketDelaytimer = new Timer(new TimerCallback(PacketDelayWorker));
            mrePacketDelay = new System.Threading.ManualResetEvent(true);
            ConnectValidityTimer = new Timer(new TimerCallback(ConnectionPollWorker));
            ConnectValidityTimer.Change((int)tsConnectionCheckInterval.TotalMilliseconds, -1);
            PacketQueue = new Queue<TCPPacket>();
            try
            {
                NetworkStream st = client.GetStream();
                this.bReadBuffer = new byte[READBUFFERSIZE];
                st.BeginRead(this.bReadBuffer, 0, this.bReadBuffer.Length, new AsyncCallback(tcpClientReadCallback), st);
                sAddress = tcpClient.Client.RemoteEndPoint.ToString();
            }
            catch (Exception ex)
            {
                client.Close();
            }
        }

        /// <summary>
        /// Worked case with the 15 s interval: data arrives at 5 s, so the tick at 15 s only clears
        /// the flag and rearms; if nothing arrives before 30 s, that tick sends a NOOP. A Change
        /// that throws, as on a timer already disposed by shutdown, leads to shutdown.
        /// </summary>
        private void ConnectionPollWorker(object o)
        {
            if (Connected && bDataHasBeenSentOrReceived == false) // Send a NOOP to check whether we're connected
            {
                // PacketID.UNKNOWN is neither LM100 nor CPS100, so this NOOP does not close the
                // send gate, though it still waits for a gate already closed.
                TCPPacket tcp = new TCPPacket(Communications.CommandSet.PacketID.UNKNOWN, Communications.CommandSet.PeldeRoConsoleCommands.NOOP, 0, 0, null);
                this.send(tcp);
                try
                {
                    this.ConnectValidityTimer.Change((int)this.tsConnectionCheckInterval.TotalMilliseconds, -1);
                }
                catch (Exception ex)
                {
                    this.shutdown();
                }
            }
            else if (Connected) {
                this.bDataHasBeenSentOrReceived = false;
                if (this.ConnectValidityTimer != null)
                {
                    try
                    {
                        this.ConnectValidityTimer.Change((int)this.tsConnectionCheckInterval.TotalMilliseconds, -1);
                    }
                    catch (Exception ex)
                    {
                        this.shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// Fires once per arming by send and reopens the gate so one waiting send can proceed.
        /// </summary>
        private void PacketDelayWorker(object o)
        {
            mrePacketDelay.Set();
        }
        /// <summary>
        /// Assigned just before each PacketRecieved call on the same thread, so a handler sees the
        /// packet that raised the event.
        /// </summary>
        public TCPPacket LastPacket;
        public System.IO.Stream Stream
        {
            get { return this.tcpClient.GetStream(); }
        }

        public IPAddress LocalAddress
        {
            get
            {
                IPAddress addr = null;
                IPEndPoint ep = (IPEndPoint)tcpClient.Client.LocalEndPoint;
                addr = ep.Address;
                return addr;
            }
        }
        /// <summary>
        /// Remote endpoint text captured in the constructor, so Address still answers after the
        /// socket is closed; null when the constructor failed before capturing it.
        /// </summary>
        private string sAddress;
        public string Address
        {
            get
            {
                string address = "";
                try
                {
                    address = sAddress;
                }
                catch (Exception E)
                {
                    address = E.Message;
                }
                return address;
            }
        }
        
        /// <summary>
        /// Send a TCPPacket to the connected client
        /// </summary>
        public void SendAsync(TCPPacket tcp)
        {
	        if (tcpClient != null)
	        {
	            try
	            {
	                NetworkStream ns = tcpClient.GetStream();
	                ns.BeginWrite(tcp.Payload, 0, tcp.Payload.Length, new AsyncCallback(SendAsyncEnd), null);
	            }
	            catch (Exception ex)
	            {
	            }
	        }
        }

        void SendAsyncEnd(IAsyncResult ar) { }

        /// <summary>
        /// send a TCPPacket to the connected client
        /// </summary>
        /// <param name="tcp"></param>
        public void send(TCPPacket tcp)
        {
            if (tcp != null)
            {
                mrePacketDelay.WaitOne();
                if (!bShutdown)
                {
                    //LM100 needs a delay or xfr's are corrupted
                    if (tcp.PacketType == CommandSet.PacketID.LM100)
                    {
                        mrePacketDelay.Reset();
                        tPacketDelaytimer.Change(LM100PacketDelay, -1);
                    }
                    if (tcp.PacketType == CommandSet.PacketID.CPS100)
                    {
                        mrePacketDelay.Reset();
                        tPacketDelaytimer.Change(CPS100PacketDelay, -1);
                    }

                    if (this.tcpClient != null)
                    {
                        try
                        {
                            // Synchronous Socket.Send of the whole payload; a failure is
                            // swallowed, so the caller gets no signal that the packet was not
                            // sent.
                            this.tcpClient.Client.Send(tcp.Payload);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Change the state of the socket lingering
        /// </summary>
        /// <param name="lo"></param>
        public void SetLingerState(System.Net.Sockets.LingerOption lo)
        {
            if (this.tcpClient != null)
            {
                this.tcpClient.LingerState = lo;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread after each read completes and, unless the connection is
        /// ending, starts the next read, so only one read is pending at a time and ExtraData and
        /// bReadBuffer are touched by one callback at a time.
        /// </summary>
        public void tcpClientReadCallback(IAsyncResult ar)
        {
            NetworkStream ns = (NetworkStream)ar.AsyncState;
            int bytesRead = 0;
            try
            {
                // A result of zero means the peer closed its side, which leads to shutdown below
                // and then to ClientDisconnected.
                bytesRead = ns.EndRead(ar);
                if (bytesRead > 0)
                {
                    int ExtraLen = 0;
                    if (this.ExtraData != null)
                        ExtraLen = this.ExtraData.Length;

                    // Leftover bytes go first so a packet split across two reads is parsed from
                    // its start; for example 40 carried bytes plus 60 new ones give a 100-byte
                    // array.
                    byte[] newdata = new byte[bytesRead + ExtraLen];
                    if (this.ExtraData != null)
                    {
                        System.Array.Copy(this.ExtraData, 0, newdata, 0, ExtraLen);
                        System.Array.Copy(this.bReadBuffer, 0, newdata, ExtraLen, bytesRead);
                    }
                    else
                    {
                        System.Array.Copy(this.bReadBuffer, 0, newdata, 0, bytesRead);
                    }

                    TCPPacket msg = new TCPPacket(newdata);
                    bDataHasBeenSentOrReceived = true;
                    // When TCPPacket flags the bytes as too small, nothing is queued or raised and
                    // its LeftoverData is kept for the next read.
                    if (!msg.SizeError_Small)
                    {
                        lock (this.PacketQueue)
                        {
                            // Caps the queue: once it holds more than 100 unread packets, they are
                            // all dropped before this one is added; packets queued in the loop
                            // below skip this check.
                            if (this.PacketQueue.Count > 100)
                                PacketQueue.Clear();
                            this.PacketQueue.Enqueue(msg);
                        }

                        this.LastPacket = msg;
                        if (this.PacketRecieved != null)
                            this.PacketRecieved(this, new System.EventArgs());

                        // LeftoverData holds the bytes that follow the first packet in the buffer;
                        // they are parsed in the loop below.
                        if (msg.LeftoverData != null)
                            this.ExtraData = msg.LeftoverData;
                        else
                            this.ExtraData = null;
                        // Parses the remaining packets from the same read. For example, bytes
                        // holding two full packets and part of a third: the first is handled
                        // above, the loop queues the second, and the third is flagged too small,
                        // so its LeftoverData stays in ExtraData and the loop ends.
                        while ((this.ExtraData != null) && (!msg.SizeError_Small))
                        {
                            byte[] tmp = this.ExtraData;
                            msg = new TCPPacket(tmp);
                            this.ExtraData = msg.LeftoverData;

                            if (!msg.SizeError_Small)
                            {
                                lock (this.PacketQueue) { this.PacketQueue.Enqueue(msg); }
                                this.LastPacket = msg;
                                if (this.PacketRecieved != null)
                                    this.PacketRecieved(this, new System.EventArgs());
                            }
                        }
                    }
                    else {
                        this.ExtraData = msg.LeftoverData;
                    }
                }
                else
                {
                    shutdown();
                }
            }
            catch (Exception ex)
            {
            }
            // A new read is started only while the socket is connected and shutdown has not run;
            // otherwise the stream is closed and ClientDisconnected is raised, which also happens
            // when shutdown from another thread ends a pending read.
            if ((tcpClient.Connected) && (!this.bShutdown)) 
            {
                // A new array is allocated for each read; the previous contents have already been
                // copied into newdata.
                bReadBuffer = new byte[READBUFFERSIZE];
                try
                {
                        ns.BeginRead(bReadBuffer, 0, bReadBuffer.Length, new AsyncCallback(tcpClientReadCallback), ns);
                }
                catch (Exception ex)
                {
                    try
                    {
                        ns.Close();
                    }
                    catch (Exception exx)
                    {
                    }
                    // Raised when the next read cannot be started, after trying to close the
                    // stream.
                    if (this.ClientDisconnected != null)
                        this.ClientDisconnected(this, new System.EventArgs());
                }
            }
            else 
            {
                try
                {
                    ns.Close();
                }
                catch (Exception exx)
                {
                }
                if (this.ClientDisconnected != null)
                    this.ClientDisconnected(this, new System.EventArgs());
            }		
        }
       
       
        /// <summary>
        /// Set once by shutdown and never cleared; send and the read chain check it to stop work.
        /// </summary>
        private bool bShutdown;
        /// <summary>
        /// Stops the timers and closes the client.
        /// </summary>
        public void shutdown()
        {
            this.bShutdown = true;
            if (this.tcpClient != null)
            {
                if (this.ConnectValidityTimer != null)
                {
                    try
                    {
                        this.ConnectValidityTimer.Change(-1, -1);
                        this.ConnectValidityTimer.Dispose();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                tPacketDelaytimer.Dispose();
                mrePacketDelay.Set();
                try
                {
                    this.tcpClient.Close();
                }
                catch (Exception ex)
                {
                }
            }
        }
	

    }

    
    /// <summary>
    /// Represents a message from PeldeRo to communicate to a controller (such as MESC), or MESC to a controller.
    /// </summary>
    public class TCPMessage
    {
        private CommunicationEvent cePreSendEvent;
        private CommunicationEvent cePostSendEvent;
        private CommunicationEvent ceMessageDoneEvent;
        private List<TCPPacket> lPackets;
        private int iPacketIndex;
        private string sDesc;

        public string MessageDescription
        {
            get { return this.sDesc; }
        }

        /// <summary>
        /// True while the cursor has not passed the last packet; with no packets it is false.
        /// </summary>
        public bool MorePacketsToSend
        {
            get
            {
                bool result = false;
                if (this.lPackets.Count > 0)
                {
                    if (this.iPacketIndex < this.lPackets.Count)
                        result = true;
                }
                return result;
            }
        }

        public TCPMessage(string Description)
        {
            lPackets = new List<TCPPacket>();
            sDesc = Description;
            iPacketIndex = 0;
        }

        /// <summary>
        /// Null packets are not stored, so the count and cursor cover only real packets.
        /// </summary>
        public void AddPacket(TCPPacket ccp)
        {
            if (ccp != null)
                this.lPackets.Add(ccp);
        }

        public void SetPreSendEvent(CommunicationEvent ce)
        {
            this.cePreSendEvent += ce;
        }

        public void SetMessageDoneEvent(CommunicationEvent ce)
        {
            this.ceMessageDoneEvent += ce;
        }
        public void SetPostSendEvent(CommunicationEvent ce)
        {
            this.cePostSendEvent += ce;
        }

        public void RunPreSendEvent()
        {
            if (cePreSendEvent != null)
                cePreSendEvent(null);
        }

        public void RunMessageDoneEvent()
        {
            if (ceMessageDoneEvent != null)
                ceMessageDoneEvent(null);
        }

        public void RunPostSendEvent()
        {
            if (cePostSendEvent != null)
                cePostSendEvent(this);
        }


        /// <summary>
        /// The read advances the cursor. With two packets, successive reads give the first, the
        /// second, then null, while MorePacketsToSend reads true, true, false.
        /// </summary>
        public TCPPacket NextPacket
        {
            get
            {
                TCPPacket result = null;
                if (this.iPacketIndex < this.lPackets.Count)
                    if (this.iPacketIndex >= 0)
                        result = (TCPPacket)lPackets[this.iPacketIndex++];
                return result;
            }
        }

    }

    /// <summary>
    /// The only constructor is private and no member creates an instance, so only the static helper
    /// can be used, and only from inside the class.
    /// </summary>
    class TCPPacketFragment
    {
        private byte[] bPayload;
        public byte[] Payload
        {
            get { return this.bPayload; }
        }
        private TCPPacketFragment() { }
        /// <summary>
        /// Writes Var big-endian by filling from the last byte and shifting right by 8 each step;
        /// 0x01020304 gives 01 02 03 04, and because the shift is arithmetic, -1 gives FF FF FF FF.
        /// </summary>
        private static byte[] Int2Byte(int Var)
        {
            byte[] tmp = new byte[4];
            for (int i = 3; i >= 0; i--)
            {
                tmp[i] = (byte)Var;
                Var = Var >> 8;
            }
            return tmp;
        }
    }

    /// <summary>
    /// Listens for new TCP connections.
    /// </summary>
    public class tcpServer
    {

        private Queue<TcpClient> qClients;
        private System.Net.Sockets.TcpListener Listener;
        private bool bShutdown;
        public EventHandler ClientConnected;

        /// <summary>
        /// Reads the count without the lock; GetClient calls it while holding the lock, so its
        /// check and Dequeue stay together.
        /// </summary>
        public bool MoreClients
        {
            get
            {
                bool result = false;
                if (this.qClients.Count > 0)
                    result = true;
                return result;
            }
        }
        /// <summary>
        /// Instantiate the server on the endpoint, start listening, and set the first client acceptance callback procedure.
        /// </summary>
        /// <param name="Address"></param>
        public tcpServer(System.Net.IPEndPoint Address)
        {
            qClients = new Queue<TcpClient>();
            bShutdown = false;
            this.Listener = new System.Net.Sockets.TcpListener(Address);
            this.Listener.Start();
            this.Listener.BeginAcceptTcpClient(new AsyncCallback(this.DoAcceptTcpClientCallback), Listener);
        }

        /// <summary>
        /// Returns null when no client is waiting. Otherwise it hands out the oldest accepted
        /// client as a TCPInterface, whose constructor starts reading at once.
        /// </summary>
        public TCPInterface GetClient()
        {
            TCPInterface result = null;
            lock (this.qClients)
            {
                if (this.MoreClients)
                {
                    TcpClient tempClient = (TcpClient)qClients.Dequeue();
                    result = new TCPInterface(tempClient);
                }
            }
            return result;
        }
        /// <summary>
        /// Close the TCPListener socket
        /// </summary>
        public void Shutdown()
        {
            if (this.Listener != null)
            {
                this.bShutdown = true;
                this.Listener.Stop();
            }
        }

        /// <summary>
        /// Procedure for client connection callback.  Accepts the new client and adds it to the client queue.
        /// </summary>
        /// <param name="ar"></param>
        public void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            TcpClient client = null;
            try
            {
                client = listener.EndAcceptTcpClient(ar);
            }
            catch (Exception exc)
            {
            }
            if (client != null)
            {
                lock (this.qClients) { this.qClients.Enqueue(client); }

            }
            if (!this.bShutdown)
            {
                try
                {
                    // Rearming can still race with Shutdown; an exception from a stopped listener
                    // is swallowed and accepting ends.
                    this.Listener.BeginAcceptTcpClient(new AsyncCallback(this.DoAcceptTcpClientCallback), Listener);
                }
                catch (Exception exc)
                {
                }
            }
            if (this.ClientConnected != null)
                this.ClientConnected(this, new System.EventArgs());

        }

    }
}
