/*
 * Holds the frame-output flag carried in a heartbeat acknowledgement. One constructor sets the
 * flag so it can be sent as a one-byte Payload, and the other reads it from a received
 * cmdHeartbeatACK packet.
 */
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class HeartbeatACK_Register
    {
        public bool Frame_Output_Active;
        public byte[] Payload
        {
            get
            {
                // The new array is zeroed, so an inactive flag yields 0x00 and an active one 0xFF.
                byte[] data = new byte[1];
                if (this.Frame_Output_Active)
                {
                    data[0] = 0xFF;
                }
                return data;
            }
        }

        public HeartbeatACK_Register(bool OutputState)
        {
            this.Frame_Output_Active = OutputState;
        }

        public HeartbeatACK_Register(TCPPacket tcp)
        {
            this.ParsePacket(tcp);
        }

        private void ParsePacket(TCPPacket tcp)
        {
            if (tcp != null)
            {
                if (tcp.PacketType == PacketID.PeldeRoConsole)
                {
                    PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                    if (cmd == PeldeRoConsoleCommands.cmdHeartbeatACK)
                    {
                        // Reads tcp.Payload, not tcp.Data, so the offset below counts from the
                        // start of that buffer.
                        byte[] payload = tcp.Payload;
                        // The state is at payload[14], the fifteenth byte; a shorter payload,
                        // another packet type or a null packet leaves the flag false.
                        if (!(payload.Length < 15))
                        {
                            byte bState = payload[14];
                            if (bState > 0)
                            {
                                this.Frame_Output_Active = true;
                            }
                            else
                            {
                                this.Frame_Output_Active = false;
                            }
                        }
                    }
                }
            }
        }


    }
}
