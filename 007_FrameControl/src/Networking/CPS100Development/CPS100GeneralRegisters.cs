/*
 * Holds four threshold bytes from the CPS100 general registers, either read from a state
 * acknowledgement or set by the caller, and builds the 16-byte payload for writing them back. Each
 * property converts between the stored byte and an int through IntBytes with SetSignBit(7), so bit
 * 7 of the byte is treated as the sign.
 */
using Communications.CommandSet;
using Communications.TCPCommunications;

namespace FrameControl.Networking.CPS100Development
{
    public class CPS100GeneralRegisters
    {
        byte _CoolingTrip;
        byte _CoolingRecover;
        byte _HeatingTrip;
        byte _HeatingRecover;

        /// <summary>
        /// The setter keeps only IntBytes.Byte0 of the value, so the stored range is one byte; the
        /// other three properties follow the same pattern.
        /// </summary>
        public int CoolingTrip
        {
            get
            {
                IntBytes Ret = new IntBytes(_CoolingTrip);
                Ret.SetSignBit(7);
                return Ret.Integer;
            }
            set
            {
                IntBytes DataTs = new IntBytes(value);
                DataTs.SetSignBit(7);
                _CoolingTrip = DataTs.Byte0;
            }
        }
        public int CoolingRecover
        {
            get
            {
                IntBytes Ret = new IntBytes(_CoolingRecover);
                Ret.SetSignBit(7);
                return Ret.Integer;
            }
            set
            {
                IntBytes DataTs = new IntBytes(value);
                DataTs.SetSignBit(7);
                _CoolingRecover = DataTs.Byte0;
            }
        }
        public int HeatingTrip
        {
            get
            {
                IntBytes Ret = new IntBytes(_HeatingTrip);
                Ret.SetSignBit(7);
                return Ret.Integer;
            }
            set
            {
                IntBytes DataTs = new IntBytes(value);
                DataTs.SetSignBit(7);
                _HeatingTrip = DataTs.Byte0;
            }
        }
        public int HeatingRecover
        {
            get
            {
                IntBytes Ret = new IntBytes(_HeatingRecover);
                Ret.SetSignBit(7);
                return Ret.Integer;
            }
            set
            {
                IntBytes DataTs = new IntBytes(value);
                DataTs.SetSignBit(7);
                _HeatingRecover = DataTs.Byte0;
            }
        }

        /// <summary>
        /// Each value sits in the last byte of a 4-byte group, at offsets 3, 7, 11 and 15, and the
        /// fill bytes stay zero.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                byte[] data = new byte[16];
                int i = 0;
                i += 3; //Fill bits
                data[i++] = _CoolingTrip;
                i += 3; //Fill bits
                data[i++] = _CoolingRecover;
                i += 3; //Fill bits
                data[i++] = _HeatingTrip;
                i += 3; //Fill bits
                data[i++] = _HeatingRecover;
                return data;
            }
        }

        /// <summary>
        /// Leaves all four thresholds at zero until they are set.
        /// </summary>
        public CPS100GeneralRegisters() { }

        public CPS100GeneralRegisters(TCPPacket tcp)
        {
            ParsePacket(tcp);
        }

        /// <summary>
        /// Reads only ReadCurrentStateValsAck and ReadCurrentOutletStateAck, and only when the
        /// payload has at least 30 bytes; otherwise the fields keep their zero defaults. Offsets
        /// 17, 21, 25 and 29 are the Payload layout shifted by 14 bytes.
        /// </summary>
        private void ParsePacket(TCPPacket tcp)
        {
            if (tcp != null)
            {
                if (tcp.PacketType == PacketID.CPS100)
                {
                    CPS100 cmd = (CPS100)tcp.Command;
                    if ((cmd == CPS100.ReadCurrentStateValsAck) ||
                        (cmd == CPS100.ReadCurrentOutletStateAck))
                    {
                        byte[] pay_load = tcp.Payload;
                        if (pay_load.Length >= 30)
                        {
                            _CoolingTrip = pay_load[17];
                            _CoolingRecover = pay_load[21];
                            _HeatingTrip = pay_load[25];
                            _HeatingRecover = pay_load[29];
                        }
                    }
                }
            }
        }
    }
}
