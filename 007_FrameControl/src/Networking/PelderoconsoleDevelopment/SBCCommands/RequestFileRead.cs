/*
 * Describes a request to read a whole file and the answer to it. The request shape is the ASCII
 * path and nothing else. The answer shape is 41 bytes: a status byte (0xFF granted, 0x00 refused),
 * the file length as 8 big-endian bytes at offsets 1 to 8, and a 32-byte hash from offset 9. The
 * two public constructors build those shapes for sending, the packet constructor parses either
 * shape from a received ServreadyPacketID packet, and Payload serializes whichever shape bAck
 * selects.
 */
using System;
using System.Text;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands
{
    public class RequestFileRead
    {
        /// <summary>
        /// A public field, so it can be set after construction; Payload sends it only in the
        /// request shape.
        /// </summary>
        public string FullPathAndFileName;
        /// <summary>
        /// True for the answer shape. Only the answer constructor sets it, so parsed packets and
        /// the default constructor stay in the request shape.
        /// </summary>
        private bool bAck;
        private bool _RequestGranted;
        private long _FileLength;
        private byte[] MD5Hash;

        /// <summary>
        /// Returns the stored array itself, so changing its bytes changes this object's hash.
        /// </summary>
        public byte[] Hash
        {
            get
            {
                return MD5Hash;
            }
        }

        public long FileLength
        {
            get
            {
                return _FileLength;
            }
        }

        public bool RequestGranted
        {
            get
            {
                return _RequestGranted;
            }
        }

        
        public byte[] Payload
        {
            get
            {
                
                // A request with a null path yields an empty payload rather than throwing.
                byte[] payload = new byte[0];
                if (!bAck)
                {
                    if( FullPathAndFileName != null)
                    {
                        payload = Encoding.ASCII.GetBytes(FullPathAndFileName);
                    }
                }
                else
                {
                    // The hash is reserved as 32 bytes and copied after the length; any bytes
                    // not covered by the hash stay zero.
                    int md5Length = 32;
                    int length = sizeof(Int64);
                    int RequestStatus = 1;
                    // index starts at 9, just past the length field; the pre-decrement writes
                    // below run from offset 8 down to 1.
                    int index = RequestStatus + length;

                    // 1 status byte + 8 length bytes + 32 hash bytes = 41 bytes.
                    payload = new byte[RequestStatus + sizeof(Int64) + md5Length];
                    if (MD5Hash != null)
                    {
                        Array.Copy(MD5Hash, 0, payload, RequestStatus + length, Math.Min(MD5Hash.Length, md5Length));
                    }
                    if (_RequestGranted)
                    {
                        payload[0] = 0xff;
                    }
                    else
                    {
                        payload[0] = 0x00;
                    }
                    // The low byte lands at offset 8, so the length is big-endian: 0x1234 gives
                    // 0x12 at offset 7 and 0x34 at offset 8, with the rest zero.
                    Int64 FileLen = FileLength;
                    payload[--index] = (byte)FileLen;
                    FileLen >>= 8;
                    payload[--index] = (byte)FileLen;
                    FileLen >>= 8;
                    payload[--index] = (byte)FileLen;
                    FileLen >>= 8;
                    payload[--index] = (byte)FileLen;
                    FileLen >>= 8;
                    payload[--index] = (byte)FileLen;
                    FileLen >>= 8;
                    payload[--index] = (byte)FileLen;
                    FileLen >>= 8;
                    payload[--index] = (byte)FileLen;
                    FileLen >>= 8;
                    payload[--index] = (byte)FileLen;
                            
                }
                return payload;
            }
        }

        /// <summary>
        /// Builds a request with an empty path, which serializes to an empty payload, plus a zeroed
        /// 32-byte hash.
        /// </summary>
        public RequestFileRead()
        {
            FullPathAndFileName = "";
            _RequestGranted = false;
            MD5Hash = new byte[32];
        }

        /// <summary>
        /// Builds the answer. MD5 may be null or any length, since Payload copies at most 32 bytes
        /// and skips a null hash.
        /// </summary>
        public RequestFileRead(bool RequestStatus, Int64 Length, byte[] MD5)
        {
            _RequestGranted = RequestStatus;
            bAck = true;
            _FileLength = Length;
            MD5Hash = MD5;
        }

        /// <summary>
        /// The 32-byte hash buffer is allocated before parsing because the answer case copies into
        /// it. FullPathAndFileName is not set here, so it stays null unless the packet carries a
        /// path.
        /// </summary>
        public RequestFileRead(TCPPacket tcp)
        {
            _RequestGranted = false;
            MD5Hash = new byte[32];
            ParsePacket(tcp);
        }

        private void ParsePacket(TCPPacket tcp)
        {
            if (tcp != null)
            {
                if (tcp.PacketType == PacketID.ServreadyPacketID)
                {
                    PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                    switch (cmd)
                    {
                        case PeldeRoConsoleCommands.UpdateFileRead:
                            byte[] payload = tcp.Data;
                            if (payload != null)
                            {
                                if (payload.Length >= 1)
                                {
                                    try
                                    {
                                        // Bytes outside ASCII decode to '?' rather than causing a
                                        // failure.
                                        FullPathAndFileName = Encoding.ASCII.GetString(payload);
                                    }
                                    catch (Exception e)
                                    {
                                        FullPathAndFileName = "";
                                    }
                                }
                            }
                            break;
                        case PeldeRoConsoleCommands.UpdateFileReadResponse:
                            {
                                byte[] payload2 = tcp.Data;
                                if (payload2 != null)
                                {
                                    if (payload2.Length >= 40)
                                    {
                                        // Only exactly 0xFF means granted.
                                        if (payload2[0] == 0xff)
                                        {
                                            _RequestGranted = true;
                                        }
                                        else
                                        {
                                            _RequestGranted = false;
                                        }
                                       
                                         int index = 1;
                                         // The length is rebuilt big-endian from offsets 1 to 8,
                                         // the inverse of Payload: trailing bytes 12 34 give
                                         // 0x1234.
                                         _FileLength = payload2[index++];
                                         _FileLength <<= 8;
                                        _FileLength += payload2[index++];
                                        _FileLength <<= 8;
                                        _FileLength += payload2[index++];
                                        _FileLength <<= 8;
                                        _FileLength += payload2[index++];
                                        _FileLength <<= 8;
                                        _FileLength += payload2[index++];
                                        _FileLength <<= 8;
                                        _FileLength += payload2[index++];
                                        _FileLength <<= 8;
                                        _FileLength += payload2[index++];
                                        _FileLength <<= 8;
                                        _FileLength += payload2[index++];

                                        // The hash is copied from offset 9 into the existing
                                        // 32-byte buffer, matching the layout Payload writes.
                                        Array.Copy(payload2, index, MD5Hash, 0, MD5Hash.Length);
                                        index += MD5Hash.Length;
                                        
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
}
