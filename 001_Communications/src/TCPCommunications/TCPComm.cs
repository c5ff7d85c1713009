/*
 * Declares callback delegates: CommunicationEvent takes one object; TCPEventHandler takes a sender
 * and TCPEventArgs.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;

using Communications.CommandSet;

namespace Communications.TCPCommunications
{
    public delegate void CommunicationEvent(object o);
    public delegate void TCPEventHandler(object sender, TCPEventArgs e);
}
