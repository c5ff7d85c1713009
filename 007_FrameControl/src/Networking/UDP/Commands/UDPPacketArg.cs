/*
 * Event data carrying one UDPPacket; UDPClientPool passes null here when a receive fails.
 */
using System;

namespace FrameControl.Networking.UDP.Commands
{
    public class UDPPacketArg : EventArgs
    {
        public UDPPacket udp
        {
            get;
            private set;
        }
        public UDPPacketArg(UDPPacket packet)
        {
            this.udp = packet;
        }
    }
}
