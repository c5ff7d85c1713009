/*
 * Packs and unpacks the messages for a board-level calibration adjustment sent as PELDEROCONSOLE
 * packets. An instance is either a command or a reply. A command carries the board position,
 * adjustment value, color channel and face number. A reply carries only whether the adjustment was
 * accepted. The private bCMD flag records which kind it is, and Payload builds a different byte
 * layout for each. The packet constructor works the other way, filling the fields from a
 * MakeCalibrationAdjustment command or its reply.
 */
using System.Net.Sockets;
using Communications.CommandSet;
using Communications.TCPCommunications;
using FileInterface;
using System.Xml.Serialization;


namespace FrameControl.Networking.PelderoconsoleDevelopment.BoardLevelCalibration
{
    public class CalibrateDisplayBoardData
    {
        /// <summary>
        /// True for command instances. It makes Payload use the 20-byte layout instead of the
        /// 1-byte reply.
        /// </summary>
        private bool bCMD = false;
        public int FaceNumber { get; set; }
        public int BoardX { get; set; }
        public int BoardY { get; set; }
        public int AdjustmentValue { get; set; }
        public bool Accepted { get; set; }

        public FrameControl.Calibration.CalibrationColorChannels channel { get; private set; }

        public byte[] Payload
        {
            get
            {
                // The command form is five fields of four bytes each, in the order BoardX, BoardY,
                // AdjustmentValue, channel, FaceNumber. Each field is written Byte3 first, down to
                // Byte0.
                byte[] rtval = new byte[20];
                if (bCMD)
                {
                    IntBytes ib = new IntBytes(BoardX);
                    int c = 0;
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes(BoardY);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes(AdjustmentValue);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes((int)channel);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes(this.FaceNumber);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                }
                else
                {
                    // The reply form is a single byte: 0xFF when accepted and 0x00 otherwise.
                    rtval = new byte[1];
                    if (Accepted)
                    {
                        rtval[0] = 0xFF;
                    }
                }
                return rtval;
            }
        }
        /// <summary>
        /// Both command constructors set Accepted to true. They differ only in whether the channel
        /// comes in as an int or as the enum.
        /// </summary>
        public CalibrateDisplayBoardData(int Board_X, int Board_Y, int Adjustment, int ColorChannel, int FaceNum)
        {
            BoardX = Board_X;
            BoardY = Board_Y;
            AdjustmentValue = Adjustment;
            bCMD = true;
            Accepted = true;
            this.channel = (FrameControl.Calibration.CalibrationColorChannels)ColorChannel;
            this.FaceNumber = FaceNum;
        }

        public CalibrateDisplayBoardData(int Board_X, int Board_Y, int Adjustment, FrameControl.Calibration.CalibrationColorChannels ColorChannel, int FaceNum)
        {
            BoardX = Board_X;
            BoardY = Board_Y;
            AdjustmentValue = Adjustment;
            bCMD = true;
            Accepted = true;
            this.channel = ColorChannel;
            this.FaceNumber = FaceNum;
        }
        /// <summary>
        /// Builds a reply instance. BoardX, BoardY, AdjustmentValue and FaceNumber stay 0.
        /// </summary>
        public CalibrateDisplayBoardData(bool Accept)
        {
            Accepted = Accept;
            bCMD = false;
        }

        /// <summary>
        /// A packet that is not PELDEROCONSOLE, or that carries another command, leaves every field
        /// at its default, so Accepted and bCMD are both false.
        /// </summary>
        public CalibrateDisplayBoardData(Communications.TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null && tcp.PacketType == PacketID.PELDEROCONSOLE)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                if (cmd == PeldeRoConsoleCommands.MakeCalibrationAdjustmentReply)
                {
                    byte[] payload = tcp.Data;
                    if (payload != null)
                    {
                        // An empty or null reply payload leaves Accepted false. Any first byte
                        // other than 0xFF also means not accepted.
                        if (payload.Length >= 1)
                        {
                            if (payload[0] == 0xFF)
                            {
                                Accepted = true;
                            }
                            else
                            {
                                Accepted = false;
                            }
                        }
                    }
                }
                else if (cmd == PeldeRoConsoleCommands.MakeCalibrationAdjustment)
                {
                    byte[] payload = tcp.Data;
                    // This is set before the length check. A short command packet still counts as
                    // a command, with every value 0 and Accepted false.
                    bCMD = true;
                    if (payload != null)
                    {
                        // The values start after a prefix as long as the text
                        // "MakeCalibrationAdjustment", which is 25 bytes. So four ints need at
                        // least 25 + 16 = 41 bytes.
                        if (payload.Length >= "MakeCalibrationAdjustment".Length + 16)
                        {
                            Accepted = true;
                            int i = "MakeCalibrationAdjustment".Length;
                            IntBytes ib = new IntBytes();
                            // Each value is read Byte3 first, the same byte order that Payload
                            // writes.
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            BoardX = ib.Integer;
                            ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            BoardY = ib.Integer;
                            ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            AdjustmentValue = ib.Integer;
                            ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            this.channel = (FrameControl.Calibration.CalibrationColorChannels)ib.Integer;
                            // FaceNumber is optional. A payload of 41 to 44 bytes leaves it 0.
                            // With 45 or more bytes it is read from offsets 41 to 44.
                            if (payload.Length >= "MakeCalibrationAdjustment".Length + 20)
                            {
                                ib = new IntBytes();
                                ib.Byte3 = payload[i++];
                                ib.Byte2 = payload[i++];
                                ib.Byte1 = payload[i++];
                                ib.Byte0 = payload[i++];
                                this.FaceNumber = ib.Integer;
                            }
                        }
                    }
                }
            }
        }
    }
}
