namespace FrameControl.Networking.Thunderbolt.Communication {

    using FrameControl;
    using FrameControl.Networking.Thunderbolt.Errors;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Represents the Thunderbolt Communcation Loop
    /// </summary>
    public class TBComLoop {

    }

    /// <summary>
    /// Handles communcation between self and an ethernet endpoint
    /// </summary>
    public class TBEndpoint {
        private Socket TBControllerSocket;
        private IPEndPoint TBAddress;

        /// <summary>
        /// If the endpoint has responded to a query
        /// </summary>
        public bool Responding { get; private set; }        

        public TBEndpoint() {
            // UDP socket to a fixed controller address and port.
            TBControllerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // A TTL of 1 keeps the datagrams from leaving the local subnet.
            TBControllerSocket.Ttl = 1;
            TBAddress = new IPEndPoint(IPAddress.Parse("192.168.13.3"), 1337);
            // Connecting a UDP socket only sets the default destination. This lets Send work
            // without an address and makes receives accept only datagrams from that peer.
            TBControllerSocket.Connect(TBAddress);
        }

        /// <summary>
        /// Send the packets of every segment to the destination
        /// </summary>
        public void SendTransaction(TB_Transaction transaction) {
            // Sends one datagram per segment in the transaction's order. A failed send throws and
            // stops the remaining segments.
            foreach (TB_Segment segment in transaction.Segments) {
                TBControllerSocket.Send(segment.Packets);
            }
        }
    }
}
