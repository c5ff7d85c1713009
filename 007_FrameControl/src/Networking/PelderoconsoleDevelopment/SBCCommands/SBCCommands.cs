/*
 * Converts three console messages between objects and packet payloads: a file path to send, an
 * unzip request or its result flag, and a time to set. Each class has a constructor that builds a
 * message to send and one that reads a received TCPPacket, plus a payload property that produces
 * the bytes. Text travels as ASCII, the unzip result as a single flag byte, and the time as the
 * eight bytes of DateTime.ToBinary.
 */
using System;
using System.Text;
using Communications.CommandSet;
namespace FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands
{
    public class SendFile
    {
        private string _path = "";
        public string FilePath
        {
            get
            {
                return _path;
            }
        }
        public byte[] Payload
        {
            get
            {
                // If the path is null, GetBytes throws. The exception is caught and this empty
                // array is returned instead of null.
                byte[] rtval = new byte[0];
                try
                {
                    rtval = Encoding.ASCII.GetBytes(_path);
                }
                catch (Exception) { }
                return rtval;
            }
        }

        public SendFile(string path)
        {
            _path = path;
        }
        /// <summary>
        /// Only the command is checked here, not PacketType. A null payload makes GetString throw,
        /// which is caught and leaves FilePath as the empty string.
        /// </summary>
        public SendFile(Communications.TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                if (cmd == PeldeRoConsoleCommands.SendFile)
                {
                    byte[] payload = tcp.Data;
                    try
                    {
                        this._path = Encoding.ASCII.GetString(payload);
                    }
                    catch (Exception) { }
                }
            }
        }
    }

    public class UnzipFile
    {
        /// <summary>
        /// Stays null unless it is set by the path constructor or by an AutoUnzipFile packet.
        /// </summary>
        public string FileNameAndPath = null;
        bool bCommand = false;
        UnZipFileFlag _flag = UnZipFileFlag.UNKOWN;
        public UnZipFileFlag flag
        {
            get
            {
                return _flag;
            }
        }

        public byte[] payload
        {
            get
            {
                // The reply form yields one byte holding the flag. The command form yields the
                // path as ASCII. If the path is null, the exception is caught and null is
                // returned.
                byte[] rtval = null;
                if (!bCommand)
                {
                    rtval = new byte[1];
                    rtval[0] = (byte)_flag;
                }
                else
                {
                    try
                    {
                        byte[] newPayload = Encoding.ASCII.GetBytes(FileNameAndPath);
                        rtval = newPayload;
                    }
                    catch (Exception) { }
                }
                return rtval;
            }
        }

        public UnzipFile(string path)
        {
            FileNameAndPath = path;
            bCommand = true;
        }
        public UnzipFile(UnZipFileFlag flagbyte)
        {
            bCommand = false;
            _flag = flagbyte;
        }
        public UnzipFile(Communications.TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                // An AutoUnzipFile packet becomes a command. An empty or null payload leaves
                // FileNameAndPath null.
                if (cmd == PeldeRoConsoleCommands.AutoUnzipFile)
                {
                    bCommand = true;
                    byte[] payload = tcp.Data;
                    if (payload != null)
                    {
                        if (payload.Length >= 1)
                        {
                            try
                            {
                                this.FileNameAndPath = Encoding.ASCII.GetString(payload);
                            }
                            catch (Exception)
                            {
                                this.FileNameAndPath = "";
                            }
                        }
                    }
                }
                else if (cmd == PeldeRoConsoleCommands.ResponseToUnzip)
                {
                    byte[] payload = tcp.Data;
                    if (payload != null)
                    {
                        if (payload.Length >= 1)
                        {
                            // A ResponseToUnzip packet leaves bCommand false. The first byte is
                            // cast straight to UnZipFileFlag, so the flag keeps whatever value was
                            // sent.
                            this._flag = (UnZipFileFlag)payload[0];
                        }
                    }
                }
            }
        }
    }

    public class UpdateTime
    {
        private DateTime dtTime;

        public System.DateTime UTCTime
        {
            get
            {
                return dtTime;
            }
        }
        public byte[] Payload
        {
            get
            {
                // Bytes are written from index 7 down to 0. The lowest byte of the ToBinary value
                // ends up at index 7 and the highest at index 0, so 0x0102030405060708 becomes 01
                // 02 03 04 05 06 07 08.
                int i = 7;
                byte[] bytes = new byte[8];
                // ToBinary encodes the DateTime's Kind along with its ticks, so FromBinary on the
                // receiving side restores both.
                long time = dtTime.ToBinary();
                bytes[i--] = (byte)time;
                time >>= 8;
                bytes[i--] = (byte)time;
                time >>= 8;
                bytes[i--] = (byte)time;
                time >>= 8;
                bytes[i--] = (byte)time;
                time >>= 8;
                bytes[i--] = (byte)time;
                time >>= 8;
                bytes[i--] = (byte)time;
                time >>= 8;
                bytes[i--] = (byte)time;
                time >>= 8;
                bytes[i--] = (byte)time;
                return bytes;
            }
        }
        public UpdateTime(DateTime dt)
        {
            dtTime = dt;
        }
        /// <summary>
        /// Packets that do not match, or payloads shorter than eight bytes, leave dtTime at
        /// default(DateTime).
        /// </summary>
        public UpdateTime(Communications.TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null && tcp.PacketType == PacketID.PELDEROCONSOLE)
            {
                PeldeRoConsoleCommands command = (PeldeRoConsoleCommands)tcp.Command;
                if (command == PeldeRoConsoleCommands.UpdateTime)
                {
                    long dtbin = 0;
                    byte[] payload = tcp.Data;
                    if (payload != null)
                    {
                        if (payload.Length >= 8)
                        {
                            int i = 0;
                            // Reads the first eight bytes with the most significant byte first,
                            // which undoes the order Payload writes. Any extra bytes are ignored.
                            dtbin += payload[i++];
                            dtbin <<= 8;
                            dtbin += payload[i++];
                            dtbin <<= 8;
                            dtbin += payload[i++];
                            dtbin <<= 8;
                            dtbin += payload[i++];
                            dtbin <<= 8;
                            dtbin += payload[i++];
                            dtbin <<= 8;
                            dtbin += payload[i++];
                            dtbin <<= 8;
                            dtbin += payload[i++];
                            dtbin <<= 8;
                            dtbin += payload[i++];
                            try
                            {
                                // FromBinary throws for a value it cannot turn into a DateTime. In
                                // that case the current time in UTC is used instead.
                                dtTime = DateTime.FromBinary(dtbin);
                            }
                            catch (Exception)
                            {
                                dtTime = DateTime.Now.ToUniversalTime();
                            }
                        }
                    }
                }
            }
        }
    }
}
