/*
 * Describes one chunk of a file transfer at a byte index, in two shapes: a request naming an index
 * and how many bytes are wanted, and a data chunk carrying the bytes themselves plus a flags byte.
 * Constructors build either shape for sending or parse it from a received ServreadyPacketID
 * packet, and PayLoad serializes it. Both shapes share one big-endian layout: an 8-byte index at
 * offsets 0 to 7, a 4-byte length at 8 to 11, the flags byte at 12 and, for a data chunk, the
 * bytes from offset 13 on. Received packets are read from tcp.Payload starting at offset 14.
 */
using System;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands
{
    public class RequestFileData
    {
        private long DataIndex; //8 byte int
        private int PacketFileDataLength; //4 byte int
        /// <summary>
        /// True for the request shape (index plus wanted length, no data); false for a data chunk.
        /// </summary>
        private bool bCommand;
        private byte Flags;// 1 byte
        /// <summary>
        /// The chunk bytes; stays null for the request shape.
        /// </summary>
        private byte[] _FileDataToAppend;

        /// <summary>
        /// Reads true only when the flag byte is exactly 0x01, so a value such as 0x03 reads false;
        /// the setter overwrites the whole byte with 0x01 or 0x00.
        /// </summary>
        public bool ResponseRequired
        {
            get
            {
                bool ret = false;
                if (Flags == 0x01)
                {
                    ret = true;
                }
                return ret;
            }
            set
            {
                if (value == true)
                {
                    Flags = 0x01;
                }
                else
                {
                    Flags = 0x00;
                }

            }
        }

        /// <summary>
        /// For a data chunk built here this equals the chunk length; for a request it is the number
        /// of bytes asked for.
        /// </summary>
        public int DataChunkNeeded
        {
            get
            {
                return PacketFileDataLength;
            }    
        }

        public long Index
        {
            get
            {
                return DataIndex;
            }
        }

        public byte[] FileDataToAppend
        {
            get
            {
                return _FileDataToAppend;
            }
        }

        public byte[] PayLoad
        {
            get
            {
                byte[] payload = null;
                if (!bCommand)
                {
                    // A data chunk is 13 header bytes plus the data, so 3 data bytes give a
                    // 16-byte payload.
                    payload = new byte[FileDataToAppend.Length + 8 + 4+1];
                    long lIndex = DataIndex;
                    // Writes the index from its last byte backwards, so the most significant byte
                    // ends at offset 0: index 0x0102 gives 00 00 00 00 00 00 01 02 at offsets 0 to
                    // 7.
                    int shift = 7;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;

                    int length = FileDataToAppend.Length;
                    // The length field is the actual data length, written big-endian into offsets
                    // 8 to 11; 3 bytes give 00 00 00 03.
                    shift = 11;
                    payload[shift--] = (byte)length;
                    length >>= 8;
                    payload[shift--] = (byte)length;
                    length >>= 8;
                    payload[shift--] = (byte)length;
                    length >>= 8;
                    payload[shift--] = (byte)length;
                    shift = 12;
                    payload[shift] = Flags;
                    shift = 13;
                    
                    try
                    {
                        // The data goes right after the 13-byte header, at offset 13.
                        Array.Copy(FileDataToAppend, 0, payload, shift, FileDataToAppend.Length);
                    }
                    catch (Exception e) { }
                }
                else
                {
                    // The request shape is header only: index, wanted length and flags, 13 bytes
                    // in all.
                    payload = new byte[13];
                    long lIndex = DataIndex;
                    int shift = 7;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;
                    lIndex >>= 8;
                    payload[shift--] = (byte)lIndex;

                    int length = PacketFileDataLength;
                    shift = 11;
                    payload[shift--] = (byte)length;
                    length >>= 8;
                    payload[shift--] = (byte)length;
                    length >>= 8;
                    payload[shift--] = (byte)length;
                    length >>= 8;
                    payload[shift--] = (byte)length;
                    
                }
                // Byte 12 receives Flags in both shapes; when ResponseRequired is true the byte is
                // already 0x01, so the result is unchanged.
                if (ResponseRequired)
                {
                    Flags  = 0x01;
                }
                payload[12] = Flags;
                return payload;
            }
        }

        /// <summary>
        /// Builds a data chunk whose length field comes from the data itself. With null FileData no
        /// field is set, so index, length and flags stay zero and the data stays null.
        /// </summary>
        public RequestFileData(long FileIndex, byte[] FileData, byte FlagsByte)
        {
            if (FileData != null)
            {
                PacketFileDataLength = FileData.Length;
                DataIndex = FileIndex;
                _FileDataToAppend = FileData;
                Flags = FlagsByte;
            }
            
        }

        /// <summary>
        /// Builds the request shape; no data is held and Flags stays 0, so ResponseRequired reads
        /// false unless set.
        /// </summary>
        public RequestFileData(long FileIndex, int Length)
        {
            bCommand = true;
            DataIndex = FileIndex;
            PacketFileDataLength = Length;
        }

        /// <summary>
        /// Parses either shape. A null packet, another packet type or command, or a short payload
        /// leaves all fields at their defaults. The data-response case can throw, so callers must
        /// be ready to catch.
        /// </summary>
        public RequestFileData(TCPPacket tcp)
        {
            if (tcp != null && tcp.PacketType == PacketID.ServreadyPacketID)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                switch (cmd)
                {
                    case PeldeRoConsoleCommands.UpdateDataResponse:
                        {
                            byte[] payload = tcp.Payload;
                            if (payload != null)
                            {
                                if (payload.Length >= 27)
                                {
                                    // Offsets 0 to 13 of tcp.Payload are skipped. The index is
                                    // rebuilt big-endian from offsets 14 to 21 by shifting left 8
                                    // and adding each byte, so trailing bytes 01 02 after zeros
                                    // give 0x0102.
                                    int index = 14;
                                    DataIndex = payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];

                                    // The length comes from offsets 22 to 25 and the flags byte
                                    // from 26, leaving index at 27, where the data begins.
                                    PacketFileDataLength = 0;
                                    PacketFileDataLength += payload[index++];
                                    PacketFileDataLength <<= 8;
                                    PacketFileDataLength += payload[index++];
                                    PacketFileDataLength <<= 8;
                                    PacketFileDataLength += payload[index++];
                                    PacketFileDataLength <<= 8;
                                    PacketFileDataLength += payload[index++];
                                    Flags = payload[index++];
                                    // The declared length must equal the bytes remaining: a
                                    // 32-byte payload leaves 5 data bytes, so the header must say
                                    // 5, or an Exception with "data size wrong" is thrown.
                                    int length = payload.Length - index;
                                    if(PacketFileDataLength != length)
                                    {
                                        throw new Exception("data size wrong");
                                    }
                                    byte[] fileData = new byte[PacketFileDataLength];

                                    try
                                    {
                                        // On a copy failure the catch only resets the local array,
                                        // so FileDataToAppend stays null.
                                        Array.Copy(payload, index, fileData, 0, PacketFileDataLength);
                                         _FileDataToAppend = fileData;
                                    }
                                    catch (Exception e)
                                    {
                                         fileData = new byte[0];
                                    }
                                    
                                }
                            }
                        }
                        break;
                    case PeldeRoConsoleCommands.UpdateDataRequest:
                        {
                            // Marked as a request before parsing, so it keeps the request shape
                            // even when the payload is null or short.
                            bCommand = true;
                            byte[] payload = tcp.Payload;
                            if (payload != null)
                            {
                                if (payload.Length >= 26)
                                {
                                    // Same offsets as the data response: the index from 14 to 21,
                                    // the wanted length from 22 to 25, then the flags byte, with
                                    // no data after it.
                                    int index = 14;
                                    DataIndex = payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];
                                    DataIndex <<= 8;
                                    DataIndex += payload[index++];

                                    PacketFileDataLength = 0;
                                    PacketFileDataLength += payload[index++];
                                    PacketFileDataLength <<= 8;
                                    PacketFileDataLength += payload[index++];
                                    PacketFileDataLength <<= 8;
                                    PacketFileDataLength += payload[index++];
                                    PacketFileDataLength <<= 8;
                                    PacketFileDataLength += payload[index++];
                                    Flags = payload[index++];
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
