/*
 * Parses a CPS100 current-status reply into fields and exposes them as typed properties. The
 * constructor parses once. A null packet, another packet type or command, or a payload under 50
 * bytes leaves every field at its default, so SoftwareRev is null and all flags read false.
 * Multi-byte values are built by placing the earlier payload byte in the higher-numbered IntBytes
 * byte.
 */
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.CPS100Development
{
    public class StatusVars
    { 
        /// <summary>
        /// Four payload bytes printed as decimal numbers joined by dots, such as 1.4.0.12.
        /// </summary>
        private string _SoftwareRev;

        /// <summary>
        /// The bit mask read by the OutletAHot to OutletHHot properties.
        /// </summary>
        private byte   _bOutletStatus;

        /// <summary>
        /// The raw temperature byte, converted by TempC and TempF on each read.
        /// </summary>
        private byte _bTemperature;

        private uint _HeartbeatASetTime;
        private uint _HeartbeatBSetTime;

        private uint _HeartbeatATimeRemaining;
        private uint _HeartbeatBTimeRemaining;

        private uint _HeartbeatACycleCount;
        private uint _HeartbeatBCycleCount;

        private byte _HeartbeatAExpiredFlag;
        private byte _HeartbeatBExpiredFlag;

        private byte _HeartbeatADisabled;
        private byte _HeartbeatBDisabled;

        /// <summary>
        /// Any nonzero flag byte reads as true, not only 1.
        /// </summary>
        public bool HeartbeatADisabled
        {
            get
            {
                bool bRetVal = false;

                if (this._HeartbeatADisabled > 0)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool HeartbeatBDisabled
        {
            get
            {
                bool bRetVal = false;

                if (this._HeartbeatBDisabled > 0)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool HeartbeatAExpired
        {
            get
            {
                bool bRetVal = false;

                if (this._HeartbeatAExpiredFlag > 0)
                {
                    bRetVal = true;
                }

                return bRetVal;    
            }
        }
        public bool HeartbeatBExpired
        {
            get
            {
                bool bRetVal = false;

                if (this._HeartbeatBExpiredFlag > 0)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public uint HeartbeatASetTime
        {
            get
            {
                return this._HeartbeatASetTime;
            }
        }
        public uint HearbeatATimeRemaining
        {
            get
            {
                return this._HeartbeatATimeRemaining;
            }
        }
        public uint HeartbeatACycleCount
        {
            get
            {
                return this._HeartbeatACycleCount;
            }
        }

        public uint HeartbeatBSetTime
        {
            get
            {
                return this._HeartbeatBSetTime;
            }
        }
        public uint HearbeatBTimeRemaining
        {
            get
            {
                return this._HeartbeatBTimeRemaining;
            }
        }
        public uint HeartbeatBCycleCount
        {
            get
            {
                return this._HeartbeatBCycleCount;
            }
        }

        public string SoftwareRev
        {
            get
            {
                return this._SoftwareRev;
            }
        }

        /// <summary>
        /// Bit 0 of the outlet status is outlet A, bit 1 is B, and so on up to bit 7 for H; a
        /// status of 0x05 makes A and C hot.
        /// </summary>
        public bool OutletAHot
        {
            get
            {
                bool bRetVal = false;

                byte bit1 = (byte)(this._bOutletStatus & 1);

                if (bit1 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool OutletBHot
        {
            get
            {
                bool bRetVal = false;

                byte bit2 = (byte)(this._bOutletStatus & 2);

                if (bit2 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool OutletCHot
        {
            get
            {
                bool bRetVal = false;

                byte bit3 = (byte)(this._bOutletStatus & 4);

                if (bit3 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool OutletDHot
        {
            get
            {
                bool bRetVal = false;

                byte bit4 = (byte)(this._bOutletStatus & 8);

                if (bit4 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool OutletEHot
        {
            get
            {
                bool bRetVal = false;

                byte bit5 = (byte)(this._bOutletStatus & 16);

                if (bit5 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool OutletFHot
        {
            get
            {
                bool bRetVal = false;

                byte bit6 = (byte)(this._bOutletStatus & 32);

                if (bit6 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool OutletGHot
        {
            get
            {
                bool bRetVal = false;

                byte bit7 = (byte)(this._bOutletStatus & 64);

                if (bit7 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }
        public bool OutletHHot
        {
            get
            {
                bool bRetVal = false;

                byte bit8 = (byte)(this._bOutletStatus & 128);

                if (bit8 >= 1)
                {
                    bRetVal = true;
                }

                return bRetVal;
            }
        }

        /// <summary>
        /// Converts the TempC value in integer arithmetic, so 25 gives 77, and −1 gives 31 because
        /// −9 / 5 truncates to −1.
        /// </summary>
        public int TempF
        {
            get
            {
                IntBytes iVal = new IntBytes();
                iVal.Byte0 = _bTemperature;
                iVal.SetSignBit(7);
                int Fval = (iVal.Integer * 9 / 5) + 32;

                return Fval;
            }
        }
        public int TempC
        {
            get
            {
                IntBytes iVal = new IntBytes();
                iVal.Byte0 = _bTemperature;
                iVal.SetSignBit(7);
                int val = iVal.Integer;
                return val;
            }
        }

        /// <summary>
        /// All fields are filled here and never change afterwards.
        /// </summary>
        public StatusVars(TCPPacket tcp)
        {
            ParseStatus(tcp);
        }

        private void ParseStatus(TCPPacket tcp)
        {
            // Both the packet type and the command are checked, since the payload offsets below
            // apply only to the current-status reply.
            if ((tcp != null) && (tcp.PacketType == PacketID.CPS100_DEVICE))
            {
                if (tcp.Command == ((char)DataEnum.Common.Commands.CPS100.GET_CURRENT_STATUS))
                {
                    byte[] vals = tcp.Payload;
                    // Index 49 is the last byte read, so 50 bytes is exactly what the parse needs.
                    if (vals.Length >= 50)
                    {
                        // Payload layout as read here: bytes 14 to 17 are the software revision,
                        // 21 the outlet status and 25 the temperature. Bytes 26 and 38 are the
                        // heartbeat disabled flags, 28 to 37 the heartbeat A block and 40 to 49
                        // the heartbeat B block.
                        this._SoftwareRev = vals[14] + "." + vals[15] + "." + vals[16] + "." + vals[17];

                        this._bTemperature = vals[25];

                        this._bOutletStatus = vals[21];

                        this._HeartbeatADisabled = vals[26];
                        this._HeartbeatBDisabled = vals[38];
                        // Heartbeat A block: bytes 28 to 29 are the set time, 30 the expired flag,
                        // 31 is skipped, 32 to 33 the time remaining and 34 to 37 the cycle count.
                        int idxPos = 28;

                        IntBytes iVal = new IntBytes();

                        iVal.Byte1 = vals[idxPos++];
                        iVal.Byte0 = vals[idxPos++];

                        this._HeartbeatASetTime = (uint)iVal.Integer;

                        this._HeartbeatAExpiredFlag = vals[idxPos++];

                        idxPos++;

                        iVal.Integer = 0;

                        iVal.Byte1 = vals[idxPos++];
                        iVal.Byte0 = vals[idxPos++];

                        this._HeartbeatATimeRemaining = (uint)iVal.Integer;
                        iVal.Integer = 0;

                        // Four-byte counts take their bytes in payload order from Byte3 down to
                        // Byte0.
                        iVal.Byte3 = vals[idxPos++];
                        iVal.Byte2 = vals[idxPos++];
                        iVal.Byte1 = vals[idxPos++];
                        iVal.Byte0 = vals[idxPos++];

                        this._HeartbeatACycleCount = (uint)iVal.Integer;

                        // Moves the index from 38 to 40, where the heartbeat B block starts.
                        idxPos += 2; // skip unimplemented flag and count Auto Off

                       
                        // Byte3 and Byte2 still hold cycle-count bytes here, so the value is reset
                        // before the two-byte set time is assembled.
                        iVal.Integer = 0;

                        // The heartbeat B block mirrors A: bytes 40 to 41 are the set time, 42 the
                        // expired flag, 43 is skipped, 44 to 45 the time remaining and 46 to 49
                        // the cycle count.
                        iVal.Byte1 = vals[idxPos++];
                        iVal.Byte0 = vals[idxPos++];

                        this._HeartbeatBSetTime = (uint)iVal.Integer;

                        this._HeartbeatBExpiredFlag = vals[idxPos++];

                        idxPos++;

                        iVal.Integer = 0;

                        iVal.Byte1 = vals[idxPos++];
                        iVal.Byte0 = vals[idxPos++];

                        this._HeartbeatBTimeRemaining = (uint)iVal.Integer;
                        iVal.Integer = 0;

                        iVal.Byte3 = vals[idxPos++];
                        iVal.Byte2 = vals[idxPos++];
                        iVal.Byte1 = vals[idxPos++];
                        iVal.Byte0 = vals[idxPos++];

                        this._HeartbeatBCycleCount = (uint)iVal.Integer;
                    }
                }
            }
           
        }
    }
}
