/*
 * Holds one color calibration status snapshot as integers. ParsePacket fills the fields from a
 * COLOR_CAL packet that answers GET_COLOR_STATUS. Payload packs the detector sample count, the
 * trims and the dark compensation values back into 32 bytes. Every 4-byte value passes through
 * CommandSet.IntBytes, filled or read Byte3 first and Byte0 last. The parsed layout and the
 * Payload layout differ: parsing reads status values from offset 14 on, while Payload starts with
 * the sample count. Callers can change any value through the properties between parsing and
 * reading Payload.
 */
using Communications;
using TCPCommunications = Communications.TCPCommunications;
using CommandSet = Communications.CommandSet;

namespace FrameControl.Networking.ColorCalDevelopment
{
    public class ColorCal_StatusRegisters
    {
        #region FIELDS
        /// <summary>
        /// Percent values are stored in tenths; the PercentDouble properties below divide them by
        /// 10.
        /// </summary>
        private int _RedPercent;
        private int _GreenPercent;
        private int _BluePercent;

        private int _Brightness;
        private int _RedAbsolute;
        private int _GreenAbsolute;
        private int _BlueAbsolute;
        private int _MaxDetectorValue;
        private int _DetectorGain;

        /// <summary>
        /// Dark compensation is kept as single bytes, taken from the last byte of a 4-byte slot in
        /// the status packet and given a full 4-byte slot again in Payload.
        /// </summary>
        private byte _RedDarkComp;
        private byte _GreenDarkComp;
        private byte _BlueDarkComp;
        private int _DetectorSamples;

        private int _RedTrim;
        private int _GreenTrim;
        private int _BlueTrim;
        private int _BrightnessTrim;
        #endregion

        #region PROPERTIES
        public int RedPercent { get { return _RedPercent; } set { _RedPercent = value; } }
        public int GreenPercent { get { return _GreenPercent; } set { _GreenPercent = value; } }
        public int BluePercent { get { return _BluePercent; } set { _BluePercent = value; } }

        /// <summary>
        /// Converts stored tenths to a percentage, so 523 becomes 52.3; dividing by 10.0 rather
        /// than 10 keeps the fraction.
        /// </summary>
        public double RedPercentDouble
        {
            get
            {
                return (this._RedPercent / 10.0);
            }
        }
        public double GreenPercentDouble
        {
            get
            {
                return (this._GreenPercent / 10.0);
            }
        }
        public double BluePercentDouble
        {
            get
            {
                return (this._BluePercent / 10.0);
            }
        }

        public int Brightness { get { return _Brightness; } set { _Brightness = value; } }
        public int RedAbsolute { get { return _RedAbsolute; } set { _RedAbsolute = value; } }
        public int GreenAbsolute { get { return _GreenAbsolute; } set { _GreenAbsolute = value; } }
        public int BlueAbsolute { get { return _BlueAbsolute; } set { _BlueAbsolute = value; } }
        public int MaxDetectorValue { get { return _MaxDetectorValue; } set { _MaxDetectorValue = value; } }
        public int DetectorGain { get { return _DetectorGain; } set { _DetectorGain = value; } }

        public byte RedDarkComp { get { return _RedDarkComp; } set { _RedDarkComp = value; } }
        public byte GreenDarkComp { get { return _GreenDarkComp; } set { _GreenDarkComp = value; } }
        public byte BlueDarkComp { get { return _BlueDarkComp; } set { _BlueDarkComp = value; } }
        public int DetectorSamples { get { return _DetectorSamples; } set { _DetectorSamples = value; } }

        public int RedTrim { get { return _RedTrim; } set { _RedTrim = value; } }
        public int GreenTrim { get { return _GreenTrim; } set { _GreenTrim = value; } }
        public int BlueTrim { get { return _BlueTrim; } set { _BlueTrim = value; } }
        public int BrightnessTrim { get { return _BrightnessTrim; } set { _BrightnessTrim = value; } }

        public byte[] Payload
        {
            get
            {
                // Eight values of 4 bytes each give 32, so adding a value to the sequence below
                // means growing this array.
                byte[] b = new byte[32];//these registers feed into payload of 32 bytes

                int j = 0;

                // The write order is sample count, red, green, blue and brightness trims, then
                // red, green and blue dark compensation, each value written Byte3 first.
                CommandSet.IntBytes ib = new CommandSet.IntBytes(_DetectorSamples);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                ib = new CommandSet.IntBytes(_RedTrim);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                ib = new CommandSet.IntBytes(_GreenTrim);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                ib = new CommandSet.IntBytes(_BlueTrim);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                ib = new CommandSet.IntBytes(_BrightnessTrim);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                // The byte field is handed to IntBytes as a whole value, so it takes a full 4-byte
                // slot like the int entries.
                ib = new CommandSet.IntBytes(_RedDarkComp);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                ib = new CommandSet.IntBytes(_GreenDarkComp);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                ib = new CommandSet.IntBytes(_BlueDarkComp);
                b[j++] = ib.Byte3; b[j++] = ib.Byte2; b[j++] = ib.Byte1; b[j++] = ib.Byte0;

                return b;
            }
        }
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Leaves every field at zero until it is set through the properties.
        /// </summary>
        public ColorCal_StatusRegisters() { }
        /// <summary>
        /// Test-TCP-Packet -> 'ColorCal_StatusRegisters' object.
        /// </summary>
        /// <param name="tcp">'tcp.PacketType' must equal '4660'.</param>
        public ColorCal_StatusRegisters(TCPCommunications.TCPPacket tcp) { ParsePacket(tcp); }

        #endregion

        #region METHODS
        /// <summary>
        /// Fills fields only when the packet is non-null, its PacketType is COLOR_CAL, its Command
        /// is GET_COLOR_STATUS and its payload has at least 82 bytes. If any check fails, the
        /// object keeps its zero defaults and no error is reported.
        /// </summary>
        private void ParsePacket(TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null
               && tcp.PacketType == CommandSet.PacketID.COLOR_CAL)
            {
                if (tcp.Command == (int)CommandSet.COLOR_CAL_CMD.GET_COLOR_STATUS)
                {
                    byte[] b = tcp.Payload;
                    // 82 bytes covers the last read: nine ints from offset 14 fill 14–49, the dark
                    // compensation bytes sit at 53, 57 and 61, and five ints from 62 fill 62–81.
                    if (b.Length >= (82))
                    {
                        // Offset 14 skips the bytes ahead of the status values, and each read
                        // advances j by 4.
                        int j = 14;
                        CommandSet.IntBytes ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._RedPercent = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._GreenPercent = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._BluePercent = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._Brightness = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._RedAbsolute = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._GreenAbsolute = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._BlueAbsolute = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._MaxDetectorValue = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._DetectorGain = ib.Integer;

                        // Each of these is a single byte at the end of the 4-byte slots 50–53,
                        // 54–57 and 58–61, the position read into Byte0 elsewhere; the other bytes
                        // of each slot are ignored.
                        this._RedDarkComp = b[53];
                        this._GreenDarkComp = b[57];
                        this._BlueDarkComp = b[61];
                        // j must be set explicitly because the fixed-index byte reads above do not
                        // advance it; after the nine ints j is 50, not 62.
                        j = 62;
                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._DetectorSamples = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._RedTrim = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._GreenTrim = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._BlueTrim = ib.Integer;

                        ib = new CommandSet.IntBytes();
                        ib.Byte3 = b[j++]; ib.Byte2 = b[j++]; ib.Byte1 = b[j++]; ib.Byte0 = b[j++];
                        this._BrightnessTrim = ib.Integer;
                    }
                }
            }
        }
        #endregion
    }
}
