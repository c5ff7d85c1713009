/*
 * Callback signature pairing a received TCP packet with its client.
 */
#region Using directives
using Communications.TCPCommunications;
#endregion

namespace FrameControl.Networking
{
    public delegate void ClientPoolReceive(TCPInterface client, TCPPacket tcp);
}
