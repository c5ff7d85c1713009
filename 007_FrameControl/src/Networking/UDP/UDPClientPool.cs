using System;
using System.Net;
using System.Net.Sockets;
using FrameControl.Networking.UDP.Commands;

namespace FrameControl.Networking.UDP
{
    /// <summary>
    /// Listens on one UDP port and raises PacketReceived for every completed receive, re-arming
    /// itself until Shutdown.
    /// </summary>
    public class UDPClientPool
    {
        #region FIELDS
        UdpClient UDPRecievePackets;
        SignSettingsData ssd;
        IPEndPoint LocalConnectionPoint;
        UdpState GlobalState;
        bool ShutDown = false;

        #endregion

        #region EVENTS
        public event EventHandler<UDPPacketArg> PacketReceived;
        #endregion

        #region CONSTRUCTORS
        public UDPClientPool(SignSettingsData SignSettings)
            : this()
        {
            this.ssd = SignSettings;
        }
        public UDPClientPool()
        {
            // Always true here, since this constructor runs before the chained one assigns ssd.
            if (this.ssd == null)
            {
                this.ssd = new SignSettingsData();
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Starts listening for incoming UDP packets
        /// </summary>
        /// <param name="port">The port on which you're going to listen</param>
        public void Listen(int port)
        {
            IPAddress ip = IPAddress.Any;
            this.LocalConnectionPoint = new IPEndPoint(ip, port);
            // Binds to all local addresses; this throws if the port is already in use.
            this.UDPRecievePackets = new UdpClient(this.LocalConnectionPoint);
            this.GlobalState = new UdpState();
            this.GlobalState.e = this.LocalConnectionPoint;
            this.GlobalState.u = this.UDPRecievePackets;
            this.RecievePacket(this.GlobalState);
        }
        public UdpClient GetClient() { return this.UDPRecievePackets; }

        #endregion
        /// <summary>
        /// The callback that's called when receiving a UDP packet
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            UDPPacket udp = null;
            UdpClient u = ((UdpState)ar.AsyncState).u;
            IPEndPoint e = ((UdpState)ar.AsyncState).e;
            try
            {
                //if the server is shut down you might call EndReceive without it ever opening a port so it gives an exception.  I don't know if there's a better answer but just not letting it do reports seems reasonable.
                 byte[] receiveBytes = u.EndReceive(ar, ref e);
                 udp = new UDPPacket(receiveBytes);
            }
            catch (Exception)
            {
            }
            if (this.PacketReceived != null)
            {
                this.PacketReceived(u, new UDPPacketArg(udp));
            }
            // Re-arms the next receive; once ShutDown is set no further receive is started.
            this.RecievePacket(this.GlobalState);
        }
        /// <summary>
        /// Prepares to receive a UDP packet
        /// </summary>
        /// <param name="state"></param>
        private void RecievePacket(UdpState state)
        {
            if (!this.ShutDown)
            {
                state.u.BeginReceive(new AsyncCallback(this.ReceiveCallback), state);
            }
        }
        /// <summary>
        /// Closes out the server
        /// </summary>
        public void Shutdown()
        {
            // The flag is set before Close so the callback fired by closing does not start a new
            // receive.
            this.ShutDown = true;
            try
            {
                if (this.UDPRecievePackets != null) { this.UDPRecievePackets.Close(); }
            }
            catch (Exception)
            {
            }
        }
    }
    /// <summary>
    /// Used to hold the UDP client and packet endpoint
    /// </summary>
    public class UdpState
    {
        /// <summary>
        /// Client the receive is started on.
        /// </summary>
        public UdpClient u;
        /// <summary>
        /// Endpoint passed by ref to EndReceive, which overwrites it with the sender.
        /// </summary>
        public IPEndPoint e;
        public UdpState()
        {
        }
    }

    public class UDPSpawn
    {
        public event EventHandler PacketReceived;
        public event EventHandler ClientDisconnected;

        UdpClient client;
        public IPEndPoint Address
        {
            get;
            private set;
        }

        public UDPSpawn(IPEndPoint address)
        {
            this.Address = address;
            this.client = new UdpClient();
        }
    }
}
