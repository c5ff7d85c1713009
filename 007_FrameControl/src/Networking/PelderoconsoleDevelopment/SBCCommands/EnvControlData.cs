/*
 * Carries an EnvControl code between the two ends in two shapes: a one-byte command holding just
 * the code, and a two-byte response that adds an accepted marker. The first two constructors build
 * either shape for sending. The packet constructor parses either shape from a received
 * ServreadyPacketID packet, and Payload serializes whichever shape the object holds.
 */
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands
{
    public class EnvControlData
    {
        private EnvControl EnvCntrl;
        private bool Accepted;
        /// <summary>
        /// True for the command shape; it decides whether Payload emits one byte or two.
        /// </summary>
        private bool bCMD;

        public EnvControl EnvCode
        {
            get
            {
                return EnvCntrl;
            }
        }

        public bool CommandAccepted
        {
            get
            {
                return Accepted;
            }
        }
          
        /// <summary>
        /// Example with code 3: a command gives [3], an accepted response gives [3, 0xFF], and a
        /// rejected response gives [3, 0x00] because the new array starts zeroed.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                byte[] ret = new byte[1];
                if (bCMD)
                {
                    ret[0] = (byte)EnvCntrl;
                }
                else
                {
                    ret = new byte[2];
                    ret[0] = (byte)EnvCntrl;
                    if (Accepted)
                    {
                        ret[1] = 0xff;
                    }
                }
                return ret;
            }
        }

        public EnvControlData(EnvControl cntrl)
        {
            EnvCntrl = cntrl;
            bCMD = true;
        }

        public EnvControlData(EnvControl cntrl, bool accepted)
        { 
            bCMD = false;
            EnvCntrl = cntrl;
            Accepted = accepted;
        }

        /// <summary>
        /// A null packet, another packet type or command, or a too-short payload leaves the code at
        /// the enum's zero value, Accepted false and bCMD false, so Payload would then emit the
        /// two-byte response shape.
        /// </summary>
        public EnvControlData(TCPPacket tcp)
        {
            if (tcp != null && tcp.PacketType == PacketID.ServreadyPacketID)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                switch (cmd)
                {
                    case PeldeRoConsoleCommands.EnvControlResponse:
                    {
                        byte[] payload = tcp.Data;
                        if (payload != null)
                        {
                            if (payload.Length >= 2)
                            {
                                EnvCntrl = (EnvControl)payload[0];
                                // Only exactly 0xFF counts as accepted; any other second byte
                                // leaves Accepted false.
                                if (payload[1] == 0xff)
                                {
                                    Accepted = true;
                                }
                            }
                        }
                    }
                    break;
                    case PeldeRoConsoleCommands.EnvControl:
                    {
                        byte[] payload = tcp.Data;
                        // Set before the payload check so a command packet keeps the command shape
                        // even with no data.
                        bCMD = true;
                        if (payload != null)
                        {
                            if (payload.Length >= 1)
                            {
                                EnvCntrl = (EnvControl)payload[0];
                            }
                        }
                    }
                    break;
                    default:
                     break;
                }

            }
        }

    }
}
