/*
 * Base for a network peripheral reached over TCP. Connect opens a TcpClient to the stored address
 * and port, wraps it in a TCPInterface, hooks its disconnect and packet callbacks and starts a
 * periodic event-check timer. A failed connect, or a later disconnect while the device is not
 * being closed, arms a one-shot reconnect timer; its callback raises Reconnecting_Event and calls
 * Connect again, so the device keeps retrying every ReconnectTimeout. Connect, ClientDisconnected
 * and PeriodDisconnected share dtTimeNotConnected to measure outages, and bClose, set by Close,
 * keeps the disconnect path from scheduling reconnects.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using FileInterface;
using Communications.TCPCommunications;


namespace FrameControl.Networking
{
    public abstract class BaseDevice
    {


        protected TCPInterface tcpConnection;

        /// <summary>
        /// Message queues handed in by the owner, or null with the parameterless constructor, in
        /// which case nothing is logged. Writers lock the queue itself before enqueueing.
        /// </summary>
        protected Queue<string> qErrorMessages;
        protected Queue<string> qEventMessages;
        public bool DeviceValid;

        /// <summary>
        /// Set only through Address; while it is null, Address reads as an empty string.
        /// </summary>
        protected IPAddress DeviceAddress;

        /// <summary>
        /// The reconnect timer is recreated on every Connect and only ever armed one-shot; the
        /// event-check timer repeats every EventTimeout while connected.
        /// </summary>
        protected Timer tReconnectTimer;
        protected Timer tCheckForPowerEventTimer;


        public EventHandler Reconnecting_Event;

        protected EventHandler EventCheck_Event;
        protected EventHandler ClientDisconnected_Event;
        protected PacketReceivedHandler PacketRecieved_Event;

        protected PeripheralDeviceType _PeripheralType;

        protected bool bClose;
        /// <summary>
        /// DateTime.MaxValue while a connection is up or being attempted, otherwise the moment the
        /// link was last found down.
        /// </summary>
        protected DateTime dtTimeNotConnected;
        protected TimeSpan tsEventTimeout;
        protected TimeSpan tsReconnectTimeout;

        protected int iPort;


        public PeripheralDeviceType PeripheralType
        {
            get { return _PeripheralType; }
        }

        public TimeSpan PeriodDisconnected
        {
            get
            {
                TimeSpan tsRet = new TimeSpan(0, 0, 0);

                // Zero while connected or while the sentinel is set. Example: the link dropped at
                // 10:00 and is read at 10:03 while still down, giving 3 minutes.
                if ((!Connected) && (!dtTimeNotConnected.Equals(DateTime.MaxValue)))
                {
                    tsRet = DateTime.Now - dtTimeNotConnected;
                }
                return tsRet;
            }
        }

        public TimeSpan EventTimeout
        {
            get { return tsEventTimeout; }
            set { tsEventTimeout = value; }
        }

        public TimeSpan ReconnectTimeout
        {
            get { return tsReconnectTimeout; }
            set { tsReconnectTimeout = value; }
        }

        public abstract void SaveDevice(TagReader tgLocal);
        public abstract void LoadDevice(TagReaderDataTypes Reader);


        public string Address
        {
            get
            {
                string sRet = "";

                if (DeviceAddress != null)
                {
                    sRet = DeviceAddress.ToString();
                    if (sRet == null)
                        sRet = "127.0.0.1";
                }
                return sRet;
            }
            set
            {
                // Any unparsable text falls back to the loopback address instead of keeping the
                // previous address.
                try
                {
                    DeviceAddress = IPAddress.Parse(value);
                }
                catch (Exception)
                {
                    DeviceAddress = IPAddress.Loopback;
                }
            }
        }


        public int Port
        {
            get { return iPort; }
            set { iPort = value; }
        }

        public bool Connected
        {
            get
            {
                bool bret = false;
                // If Connect never got as far as creating the connection object, the device counts
                // as not connected.
                if (tcpConnection != null)
                    bret = tcpConnection.Connected;

                return bret;
            }
        }


        protected BaseDevice()
        {
            bClose = false;
            qErrorMessages = null;
            qEventMessages = null;
            // Defaults are port 9760, a retry after 5 minutes and an event check every 10 minutes.
            // dtTimeNotConnected starts now, so PeriodDisconnected counts from construction until
            // the first Connect.
            iPort = 9760;
            dtTimeNotConnected = DateTime.Now;
            tsReconnectTimeout = TimeSpan.FromMinutes(5);
            tsEventTimeout = TimeSpan.FromMinutes(10);

            _PeripheralType = PeripheralDeviceType.Base;

        }


        protected BaseDevice(Queue<string> ErrorMessages, Queue<string> EventMessages)
        {
            bClose = false;
            qErrorMessages = ErrorMessages;
            qEventMessages = EventMessages;
            iPort = 9760;

            dtTimeNotConnected = DateTime.Now;

            tsReconnectTimeout = TimeSpan.FromMinutes(5);
            tsEventTimeout = TimeSpan.FromMinutes(10);

            _PeripheralType = PeripheralDeviceType.Base;
        }



        private void Reconnect_Worker(object o)
        {
            // The timer is disabled first so it cannot fire again while Connect runs. Connect then
            // builds a fresh reconnect timer and rearms it itself if this attempt fails.
            tReconnectTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            if (Reconnecting_Event != null)
                Reconnecting_Event(this, new EventArgs());

            Connect();

        }

        /// <summary>
        /// Runs on the event-check timer thread. Subclasses can override it to poll the device; the
        /// base only forwards to EventCheck_Event.
        /// </summary>
        protected virtual void EventCheckWorker(object o)
        {
            if (EventCheck_Event != null)
                EventCheck_Event(this, new EventArgs());

        }

        /// <summary>
        /// Packets are dropped without any indication when there is no connection or it is down.
        /// </summary>
        protected virtual void SendPacket(TCPPacket tcp)
        {
            if (tcpConnection != null)
            {
                if (tcpConnection.Connected)
                    tcpConnection.send(tcp);
            }


        }

        /// <summary>
        /// Takes at most one packet off the connection's queue per notification and passes it to
        /// PacketRecieved_Event. If no handler is set, the packet is still removed and lost.
        /// </summary>
        private void PacketReceived(object sender, EventArgs e)
        {
            TCPInterface tcpint = sender as TCPInterface;

            if (tcpint != null)
            {
                if (tcpint.PacketQueue.Count > 0)
                {
                    TCPPacket tcp = tcpint.PacketQueue.Dequeue();
                    if (PacketRecieved_Event != null)
                        PacketRecieved_Event(tcp);
                }
            }


        }

        public virtual void Close()
        {
            // Set before shutting the link, so a ClientDisconnected that arrives afterwards
            // records the time but schedules no reconnect.
            bClose = true;
            if (tcpConnection != null)
            {
                tcpConnection.shutdown();
            }

            if (tReconnectTimer != null)
            {
                try
                {
                    tReconnectTimer.Dispose();
                }
                catch (Exception){}
            }

            if (tCheckForPowerEventTimer != null)
            {
                try
                {
                    tCheckForPowerEventTimer.Dispose();
                }
                catch (Exception) { }
            }


        }


        public virtual bool Connect()
        {
            bool bret = false;
            try
            {
                // The sentinel keeps PeriodDisconnected at zero during the attempt; the catch
                // block restores the current time on failure.
                dtTimeNotConnected = DateTime.MaxValue;
                // The new timer starts unarmed; it is only started below if this attempt fails.
                tReconnectTimer = new Timer(Reconnect_Worker);

                TcpClient tcpTemp = new TcpClient();
                tcpTemp.Connect(DeviceAddress, iPort);


                tcpConnection = new TCPInterface(tcpTemp);

                bret = tcpConnection.Connected;

                tcpConnection.ClientDisconnected += ClientDisconnected;

                tCheckForPowerEventTimer = new Timer(EventCheckWorker);

                // The first check comes after 20 ms, then every EventTimeout; the default 10
                // minutes becomes 600000 ms.
                tCheckForPowerEventTimer.Change(20, (int)tsEventTimeout.TotalMilliseconds);



                tcpConnection.PacketRecieved += PacketReceived;

                // Linger is enabled for 10 seconds, giving queued data that long to go out when
                // the socket closes.
                tcpConnection.SetLingerState(new LingerOption(true, 10));



            }
            catch (Exception x)
            {
                // Any failure ends here, including an unreachable host: the outage clock restarts
                // and the error text is queued with a timestamp and the address.
                bret = false;
                dtTimeNotConnected = DateTime.Now;

                if (qErrorMessages != null)
                {
                    lock (qErrorMessages)
                    {
                        qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + " Connection Error (" + Address + ")\r\n" + x.Message);
                    }
                }


            }
            // Covers both an exception and a connection object that reports not connected. The
            // device retries once after ReconnectTimeout, and each failed retry schedules the next
            // one.
            if (!bret)
            {
                try
                {
                    tReconnectTimer.Change((int)ReconnectTimeout.TotalMilliseconds, System.Threading.Timeout.Infinite);
                }
                catch (Exception) { }
            }
            return bret;

        }

        protected string IdentStamp()
        {
            return Timestamp.GetTimeStamp() + " (" + Address + ")";
        }

        /// <summary>
        /// Disconnect callback from TCPInterface. Outside Close it pauses event checks and arms the
        /// reconnect. When a ClientDisconnected_Event handler is present, it takes the place of the
        /// default log line.
        /// </summary>
        protected void ClientDisconnected(object sender, EventArgs e)
        {
            dtTimeNotConnected = DateTime.Now;

            if (!bClose)
            {

                tCheckForPowerEventTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

                tReconnectTimer.Change((int)ReconnectTimeout.TotalMilliseconds, System.Threading.Timeout.Infinite);

                if (ClientDisconnected_Event != null)
                {
                    ClientDisconnected_Event(this, new EventArgs());
                }
                else
                {
                    if (qErrorMessages != null)
                    {
                        lock (qErrorMessages)
                        {
                            qErrorMessages.Enqueue(Timestamp.GetTimeStamp() + "(" + Address + ") connection terminated");
                        }
                    }
                }
            }
        }

    }
}
