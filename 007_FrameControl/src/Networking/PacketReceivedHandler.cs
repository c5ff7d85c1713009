#region Using directives
using Communications;
using Communications.TCPCommunications;
#endregion

namespace FrameControl.Networking
 {
     /// <summary>
     /// Carries only the packet; ClientPoolReceive also passes the client.
     /// </summary>
     public delegate void PacketReceivedHandler(TCPPacket tcp); //This is used by the servers to communicate between client and device
 }
