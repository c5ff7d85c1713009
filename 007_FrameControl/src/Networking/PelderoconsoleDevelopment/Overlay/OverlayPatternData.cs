/*
 * Packs and unpacks the SetTestPattern command and its reply for PELDEROCONSOLE packets. A command
 * instance carries a test pattern and the rectangle it covers (X, Y, Width, Height). A reply
 * instance carries only whether the pattern was accepted. The private bCMD flag picks which byte
 * layout Payload produces. The packet constructor reads either form back, and CommandAccepted
 * exposes the reply's result.
 */
using System;
using Communications.CommandSet;
using Communications.TCPCommunications;
using FrameControl.Networking.PelderoconsoleDevelopment.Overlay;
namespace FrameControl.Networking.PelderoconsoleDevelopment.Overlay
{
    public class OverlayPatternData
    {
        /// <summary>
        /// Stays false for instances built by the command constructor. It is set only by the reply
        /// constructor or when a packet is parsed.
        /// </summary>
        private bool Accepted = false;
        private bool bCMD = false;

        public TestPatterns Pattern { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public bool CommandAccepted
        {
            get
            {
                return this.Accepted;
            }
        }
        public byte[] Payload
        {
            get
            {
                // The command form is 20 bytes: pattern, X, Y, Width and Height, four bytes each,
                // each written Byte3 first.
                byte[] rtval = new byte[20];
                if (this.bCMD)
                {
                    // The pattern is cast to uint and then to int before it goes into IntBytes.
                    // Parsing reads it back through (uint)ib.Integer.
                    IntBytes ib = new IntBytes((int)((uint)this.Pattern));
                    int c = 0;
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes(X);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes(Y);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes(Width);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                    ib = new IntBytes(Height);
                    rtval[c++] = ib.Byte3;
                    rtval[c++] = ib.Byte2;
                    rtval[c++] = ib.Byte1;
                    rtval[c++] = ib.Byte0;
                }
                else
                {
                    // The reply form is one byte: 0xFF when accepted, 0x00 otherwise.
                    rtval = new byte[1];
                    if (Accepted)
                    {
                        rtval[0] = 0xFF;
                    }
                }
                return rtval;
            }
        }
        public OverlayPatternData(TestPatterns pattern, int x, int y, int width, int height)
        {
            Pattern = pattern;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            bCMD = true;
        }
        public OverlayPatternData(bool accepted)
        {
            Accepted = accepted;
            bCMD = false;
        }

        /// <summary>
        /// Any packet other than a PELDEROCONSOLE SetTestPattern or SetTestPatternReply leaves all
        /// fields at their defaults, so CommandAccepted is false.
        /// </summary>
        public OverlayPatternData(Communications.TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null && tcp.PacketType == PacketID.PELDEROCONSOLE)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                if (cmd == PeldeRoConsoleCommands.SetTestPatternReply)
                {
                    byte[] payload = tcp.Data;
                    if (payload != null)
                    {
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
                else if (cmd == PeldeRoConsoleCommands.SetTestPattern)
                {
                    byte[] payload = tcp.Data;
                    // The instance is marked as a command even when the payload is too short. In
                    // that case every value stays 0 and Accepted stays false.
                    bCMD = true;
                    if (payload != null)
                    {
                        // The values follow a prefix as long as "SetTestPattern", which is 14
                        // bytes, so 14 + 20 = 34 bytes are needed. A shorter payload is not parsed
                        // at all.
                        if (payload.Length >= "SetTestPattern".Length + 20)
                        {
                            Accepted = true;
                            int i = "SetTestPattern".Length;
                            IntBytes ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            uint pattern = (uint)ib.Integer;
                            // A pattern value the enum does not define is skipped and Pattern
                            // keeps its default. The remaining fields are still read, and Accepted
                            // is already true.
                            if (Enum.IsDefined(typeof(TestPatterns), pattern))
                            {
                                this.Pattern = (TestPatterns)pattern;
                            }
                            ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            X = ib.Integer;
                            ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            Y = ib.Integer;
                            ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            Width = ib.Integer;
                            ib = new IntBytes();
                            ib.Byte3 = payload[i++];
                            ib.Byte2 = payload[i++];
                            ib.Byte1 = payload[i++];
                            ib.Byte0 = payload[i++];
                            Height = ib.Integer;
                        }
                    }
                }
            }
        }
    }
}
