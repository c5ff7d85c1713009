/*
 * Declares this namespace's own CommunicationEvent delegate and CommandBytes, a struct wrapping
 * one byte array.
 */
using Communications.CommandSet;

namespace Communications.UDPCommunications
{
    public delegate void CommunicationEvent(object o);

    struct CommandBytes
    {
        public byte[] bCommand;
    }
}
