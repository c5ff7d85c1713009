using System;
using System.Collections.Generic;
using System.IO;

namespace Communications.TCPCommunications
{
public class TCPPacket
{
    static Int32 CommandID = 0;

    private byte[] data;
    private int iStartAddress;
    private Int32 iPacketType = 0;
    private int iPacketDataLength = 0;
    private bool bSendNullPacket = false;
    private bool _SizeError_Small = false;
    private bool _SizeError_Large = false;
    private int iCommand = 0;

    private byte[] _LeftoverData;

    //Returns true if packet is wrong size
    public bool Invalid
    {
        // A packet whose data is null is valid only if no payload length was announced; otherwise
        // the held byte count must equal the announced length exactly.
        get
        {
            bool imInvalid = true;

            if (data == null)
            {
                if (iPacketDataLength == 0)
                {
                    imInvalid = false;
                }
            }
            else
            {
                if (data.Length == iPacketDataLength)
                {
                    imInvalid = false;
                }
            }
            return (imInvalid);
        }
    }




    //this is data relevent to only this packet.
    // it may not be the data that needs to be
    // sent to the end device.
    public byte[] Data
    { get { return (data); } }


    private byte[] bStartAddress
    {
        get { return (Int2Byte(iStartAddress)); }
    }

    public Communications.CommandSet.PacketID PacketType
    {
        get
        {
            Communications.CommandSet.PacketID imPacketID = Communications.CommandSet.PacketID.UNKNOWN;

            if (Enum.IsDefined(typeof(Communications.CommandSet.PacketID), iPacketType))
            {
                imPacketID = (Communications.CommandSet.PacketID)iPacketType;
            }
            return (imPacketID);
        }
    }

    private byte[] bPacketType
    {
        get
        {
            byte[] bResult;
            bResult = Int2Byte(iPacketType);

            return (bResult);
        }
    }

    // Length of the PAYLOAD packet (the whole packet minus the REPACKETIZE packet header
    public int DataLength
    {
        get { return (iPacketDataLength); }
    }

    //true if PacketContinuation has been called
    // and packet is too small!
    public bool SizeError_Small
    { get { return (_SizeError_Small); } }

    // true if PacketContinuation has been called
    // and packet is larger than required.
    public bool SizeError_Large
    {
        get { return (_SizeError_Large); }
    }

    public byte Command
    {
        get
        {
            byte result;
            byte[] larger;

            larger = this.Int2Byte(iCommand);

            // Only the low byte of the command is exposed, so values above 255 read back
            // truncated.
            result = larger[3];
            
            return (result);
        }
    }

    public string CommandString
    {
        get
        {
            string result = "Unkown Command";
            Communications.CommandSet.PacketID cType;

            if (Enum.IsDefined(typeof(Communications.CommandSet.PacketID), iPacketType))
            {
                cType = (Communications.CommandSet.PacketID)iPacketType;
                if (cType == Communications.CommandSet.PacketID.LM100)
                {
                    if (Enum.IsDefined(typeof(Communications.CommandSet.LM100), iCommand))
                    {
                        result = ((Communications.CommandSet.LM100)iCommand).ToString();
                    }
                }
                else if (cType == CommandSet.PacketID.TUNDRA)
                {
                    // The Tundra, CPS100 and PeldeRoConsole casts do not check Enum.IsDefined, so
                    // an unlisted value prints as its number.
                    result = ((CommandSet.TundraCommands)iCommand).ToString();
                }
                else if (cType == CommandSet.PacketID.CPS100)
                {
                    result = ((CommandSet.CPS100)iCommand).ToString();
                }
                else if (cType == CommandSet.PacketID.PELDEROCONSOLE)
                {
                    result = ((CommandSet.PeldeRoConsoleCommands)iCommand).ToString();
                }
                else if (cType == CommandSet.PacketID.GLOBAL)
                {
                    result = "DEVICE ID";
                }
            }
            return (result);
        }
    }

    //Returns a byte array that is ready to be sent at the TCP level
    public byte[] Payload
    {
        get
        {
            byte[] bResult = null;
            byte[] bBuf;
            byte[] cBuf;
            byte[] bStart;
            byte[] bLength;
            int iBufCounter;

            // A packet built with the bool constructor always yields an empty array, whatever else
            // is set.
            if (bSendNullPacket)
            {
                bResult = new byte[0];
                return (bResult);
            }

            if (data != null)
            {
                iBufCounter = 0;
                // header elements: command type, command, start address and
                // data length, followed by the data
                bResult = new byte[14 + data.Length];

                //command cmdType bytes
                bBuf = Int2Byte(iPacketType);
                bResult[iBufCounter++] = bBuf[2];
                bResult[iBufCounter++] = bBuf[3];

                // actual command
                cBuf = Int2Byte(iCommand);
                // Bytes 2 and 3 are left zero here, so the command is written as 00 00 followed by
                // its low 16 bits; the 14-byte header is type(2) + command(4) + start(4) +
                // length(4).
                iBufCounter += 2;
                bResult[iBufCounter++] = cBuf[2];
                bResult[iBufCounter++] = cBuf[3];

                //start address
                bStart = bStartAddress;
                bResult[iBufCounter++] = bStart[0];
                bResult[iBufCounter++] = bStart[1];
                bResult[iBufCounter++] = bStart[2];
                bResult[iBufCounter++] = bStart[3];

                //overall length
                bLength = Int2Byte(data.Length);
                bResult[iBufCounter++] = bLength[0];
                bResult[iBufCounter++] = bLength[1];
                bResult[iBufCounter++] = bLength[2];
                bResult[iBufCounter++] = bLength[3];

                // The length check on bResult always holds, since it is at least 14 bytes long;
                // the copy runs only for a non-empty payload.
                if ((data.Length > 0) && (bResult.Length > 3))
                {
                    Array.Copy(data, 0, bResult, iBufCounter, data.Length);
                }
            }
            else
            {
                int iBufferCount = 0;
                bResult = new byte[14];
                //command cmdType bytes
                bBuf = Int2Byte(iPacketType);
                bResult[iBufferCount++] = bBuf[2];
                bResult[iBufferCount++] = bBuf[3];

                // command bytes
                cBuf = Int2Byte(iCommand);
                // Unlike the data branch, all four command bytes are written here, so the high
                // bytes of iCommand reach the wire.
                bResult[iBufferCount++] = cBuf[0];
                bResult[iBufferCount++] = cBuf[1];
                bResult[iBufferCount++] = cBuf[2];
                bResult[iBufferCount++] = cBuf[3];

                //start address bytes
                bStart = bStartAddress;

                bResult[iBufferCount++] = bStart[0];
                bResult[iBufferCount++] = bStart[1];
                bResult[iBufferCount++] = bStart[2];
                bResult[iBufferCount++] = bStart[3];

                // data packet size. However, 0 if 
                // there is no more data
                bLength = Int2Byte(0);
                bResult[iBufferCount++] = bLength[0];
                bResult[iBufferCount++] = bLength[1];
                bResult[iBufferCount++] = bLength[2];
                bResult[iBufferCount++] = bLength[3];
            }
            return (bResult);
        }
    }

    public byte[] LeftoverData
    {
        get { return (this._LeftoverData); }
    }


    /// <summary>
    /// convert a 32 bit integer to an array of bytes.
    /// if passed a 32 bit number:
    /// 1111 1111 0000 0000 1111 1111 0000 0000
    /// the resulting byte array will look like
    /// [ff][00][ff][00]
    /// </summary>
    /// <param name="Var"></param>
    /// <returns></returns>
    private byte[] Int2Byte(int Var)
    {
        // Big-endian: the lowest byte lands at index 3, e.g. 0x12345678 becomes [12][34][56][78].
        byte[] bResult = new byte[4];

        for (int i = 3; i >= 0; i--)
        {
            bResult[i] = (byte)Var;

            Var >>= 8;
        }

        return (bResult);
    }

    /// <summary>
    /// creates a packet for sending.
    /// 
    /// doesn't actually handle breaking up the packets, but
    /// handles the proper formatting of a TCP packet without
    /// with the information provided.</summary>
    /// <param name="Cmd">The LM100 command header. i.e. Write Register</param>
    /// <param name="lngth">Length of the coming payload. 0 if no payload</param>
    /// <param name="start">Register start address</param>
    /// <param name="dataArray">byte array that is the data payload</param>
    public TCPPacket(Communications.CommandSet.PacketID pID, Communications.CommandSet.LM100 Cmd, int lngth, int start, byte[] dataArray)
    {
        SetVars(pID, (int)Cmd, lngth, start, dataArray);
    }

    /// <summary>
    /// creates a packet for sending.
    /// 
    /// doesn't actually handle breaking up the packets, but
    /// handles the proper formatting of a TCP packet without
    /// with the information provided.</summary>
    /// <param name="Cmd">The CPS100 command header.</param>
    /// <param name="lngth">Length of the coming payload. 0 if no payload</param>
    /// <param name="start">Register start address</param>
    /// <param name="dataArray">byte array that is the data payload</param>
    public TCPPacket(Communications.CommandSet.PacketID pID, Communications.CommandSet.CPS100 Cmd, int lngth, int start, byte[] dataArray)
    {
        SetVars(pID, (int)Cmd, lngth, start, dataArray);
    }

    /// <summary>
    /// An LM100 packet with no payload.
    /// </summary>
    public TCPPacket(Communications.CommandSet.PacketID pID, Communications.CommandSet.LM100 Cmd, int lngth, int start)
    {
        SetVars(pID, (int)Cmd, lngth, start, null);
    }

    /// <summary>
    /// A packet whose command is given as its raw code.
    /// </summary>
    public TCPPacket(Communications.CommandSet.PacketID pID, uint Cmd, int lngth, int start, byte[] dataArray)
    {
        SetVars(pID, (int)Cmd, lngth, start, dataArray);
    }

    public TCPPacket(Communications.CommandSet.PacketID pID, Communications.CommandSet.TundraCommands Cmd, int lngth, int start, byte[] dataArray)
    {
        SetVars(pID, (int)Cmd, lngth, start, dataArray);
    }

    public TCPPacket(Communications.CommandSet.PacketID pID, Communications.CommandSet.PeldeRoConsoleCommands Cmd, int lngth, int start, byte[] dataArray)
    {
        SetVars(pID, (int)Cmd, lngth, start, dataArray);
    }

    public TCPPacket(Communications.CommandSet.PacketID pID, Communications.CommandSet.COLOR_CAL_CMD Cmd, int lngth, int start, byte[] dataArray)
    {
        SetVars(pID, (int)Cmd, lngth, start, dataArray);
    }

    /// <summary>
    /// This packet sends an empty payload (NOTHING/NULL).
    /// </summary>
    public TCPPacket(bool SendNull)
    {
        iPacketDataLength = 0;
        iStartAddress = 0;
        data = null;
        bSendNullPacket = true;
    }


    /// <summary>
    /// The announced length is stored as given and is not checked against dataArray, so Invalid can
    /// report true straight after construction.
    /// </summary>
    private void SetVars(Communications.CommandSet.PacketID pID, int Cmd, int lngth, int start, byte[] dataArray)
    {
        this.iCommand = Cmd;
        this.iPacketType = (int)pID;
        this.iPacketDataLength = lngth;
        this.iStartAddress = start;
        this.data = dataArray;
    }
    public TCPPacket(byte[] PacketData)
    {
        // Anything shorter than the 14-byte header is kept whole in LeftoverData and flagged too
        // small, with no fields parsed.
        if ((PacketData != null) && (PacketData.Length > 13))
        {
            int counter = 0;

            // The first two bytes are read big-endian into the packet type, assuming Byte1 is the
            // high byte of IntBytes.
            CommandSet.IntBytes CommandType = new CommandSet.IntBytes();
            CommandType.Byte1 = PacketData[counter++];
            CommandType.Byte0 = PacketData[counter++];
            iPacketType = CommandType.Integer;

            byte[] bTemp;


            bTemp = new byte[4];
            counter += 2;
            // Only the low 16 bits of the command are read, matching how Payload writes them after
            // two zero bytes; the two skipped bytes are ignored.
            bTemp[2] = PacketData[counter++];
            bTemp[3] = PacketData[counter++];
            iCommand = Byte2Int(bTemp);


            bTemp = new byte[4];

            bTemp[0] = PacketData[counter++];
            bTemp[1] = PacketData[counter++];
            bTemp[2] = PacketData[counter++];
            bTemp[3] = PacketData[counter++];
            iStartAddress = Byte2Int(bTemp);

            bTemp = new byte[4];

            bTemp[0] = PacketData[counter++];
            bTemp[1] = PacketData[counter++];
            bTemp[2] = PacketData[counter++];
            bTemp[3] = PacketData[counter++];

            int iPacketSize = Byte2Int(bTemp);
            iPacketDataLength = iPacketSize;

            byte[] bData;
            int loop = counter;
            int iAvailable = PacketData.Length - loop;

            // A negative length or fewer bytes than the header announces marks the packet as
            // incomplete; PacketContinuation must be fed the following reads until DataLength
            // bytes are held.
            if ((iPacketSize < 0) || (iAvailable < iPacketSize))
            {
                _SizeError_Small = true;
                _LeftoverData = PacketData;

                // only keep the bytes actually received; the rest
                // arrives through PacketContinuation
                bData = new byte[(iPacketSize < 0) ? 0 : iAvailable];
                Array.Copy(PacketData, loop, bData, 0, bData.Length);
                loop = PacketData.Length;
            }
            else
            {
                bData = new byte[iPacketSize];
                Array.Copy(PacketData, loop, bData, 0, bData.Length);
                loop += bData.Length;
            }

            // Bytes past the announced payload belong to a following packet; they are kept in
            // LeftoverData and SizeError_Large is set so the caller can start a new packet from
            // them.
            if (PacketData.Length > loop)
            {
                byte[] grabage = new byte[PacketData.Length - loop];
                Array.Copy(PacketData, loop, grabage, 0, grabage.Length);

                _LeftoverData = grabage;
                _SizeError_Large = true;
            }
            data = bData;
        }
        else
        {
            _SizeError_Small = true;
            _LeftoverData = PacketData;
        }
    }
    private TCPPacket()
        : base()
    {
        // This private constructor only serves GetDeviceID, which overwrites the type.
        this.iPacketType = 0x4543;
    }

    public TCPPacket PacketContinuation(byte[] bMoreData)
    {
        byte[] bLeftOvers = null;
        TCPPacket tpResult = null;

        if (bMoreData == null)
        {
            return (tpResult);
        }
        Int32 i_DataSize = 0;
        if (data != null)
        {
            i_DataSize = data.Length;
        }
        // Nothing is appended once data already holds DataLength bytes; extra reads then return
        // null and are dropped.
        if (i_DataSize < iPacketDataLength)      //in order to be continuing the packet already exists
        {
            int iSizeNeeded = iPacketDataLength - i_DataSize;

            int iDataRead = bMoreData.Length;
            // Example: DataLength 100, 60 held, 50 arrive; 40 complete this packet and the
            // remaining 10 are parsed as the start of a new packet, which is returned.
            if (iDataRead > iSizeNeeded)    // more data to cut off and return
            {
                if (data == null)
                {
                    data = new byte[iSizeNeeded];
                    Array.Copy(bMoreData, data, iSizeNeeded);
                }
                else
                {
                    // Resize grows the buffer only; the copy below fills the new tail.
                    Array.Resize(ref data, i_DataSize + iSizeNeeded);
                }

                Array.Copy(bMoreData, 0, data, i_DataSize, iSizeNeeded);

                bLeftOvers = new byte[bMoreData.Length - iSizeNeeded];
                Array.Copy(bMoreData, iSizeNeeded, bLeftOvers, 0, bLeftOvers.Length);

                // The returned packet may itself be incomplete or flagged too small if fewer than
                // 14 leftover bytes remain.
                tpResult = new TCPPacket(bLeftOvers);
            }
            else if (iDataRead == iSizeNeeded)
            {
                if (data == null)
                {
                    // The caller's array is taken as is, so later changes to it show in this
                    // packet's data.
                    data = bMoreData;
                }
                else
                {
                    Array.Resize(ref data, i_DataSize + iSizeNeeded);
                    Array.Copy(bMoreData, 0, data, i_DataSize, iSizeNeeded);
                }
            }
            else if (iDataRead < iSizeNeeded)
            {
                if (data == null)
                {
                    data = new byte[bMoreData.Length];
                }
                else
                {
                    Array.Resize(ref data, i_DataSize + bMoreData.Length);
                }
                Array.Copy(bMoreData, 0, data, i_DataSize, bMoreData.Length);
            }
        }
        // Null means no new packet started in this read, whether the data was absorbed, the packet
        // was already full, or the input was null.
        return (tpResult);
    }

    public static TCPPacket LoadFromFile(TextReader tr)
    {
        TCPPacket tpResult = null;

        //tr is how we got the data in the first place
        // we will let them close it, or let them handle
        // what happens on exceptions

        List<byte> ltData = new List<byte>();

        // this loop reads the text file into a byte list
        if (tr != null)
        {
            string s_Line = "";
            bool b_Flag = false;
            bool b_Error = false;

            while (b_Flag == false)
            {
                try
                {
                    // Each non-empty line must begin with two hex digits; the rest of the line is
                    // ignored.
                    s_Line = tr.ReadLine();

                    if (s_Line != null)
                    {
                        if (!s_Line.Equals(""))
                        {
                            string s_ByteValue = s_Line.Substring(0, 2);

                            ltData.Add(Convert.ToByte(s_ByteValue, 16));
                        }
                    }
                    else
                    {
                        b_Flag = true;
                    }
                }
                catch (Exception)
                {
                    //ignore and finish loading
                    b_Flag = true;
                    b_Error = true;
                }
            }

            try
            {
                // The reader is closed here, so callers should not reuse it afterwards.
                tr.Close();
            }
            catch (Exception) { }

            if (b_Error == false)
            {
                // Fewer than 8 bytes yields null; 8 to 13 bytes produce a packet flagged too small
                // with no header fields parsed.
                if (ltData.Count > 7)
                {
                    byte[] bData = new byte[ltData.Count];

                    for (int i = 0; i < ltData.Count; i++)
                    {
                        bData[i] = ltData[i];
                    }

                    tpResult = new TCPPacket(bData);
                }
            }
            else
            {
                tpResult = null;
            }
        }

        return (tpResult);
    }


    private Int32 Byte2Int(byte[] bData)
    {
        Int32 Result = 0;

        if ((bData != null) && bData.Length == 4)
        {
            for (int i = 0; i < 4; i++)
            {
                // Big-endian, the inverse of Int2Byte; an array that is not 4 bytes returns -1,
                // which the parser treats as a negative length.
                Result += bData[i];

                if (i < 3)
                {
                    Result <<= 8;
                }
            }
        }
        else
        {
            Result = -1;
        }
        return (Result);
    }

    #region SpecialPackets
    /// <summary>
    /// sends packet with type 0xFFFF and command 0
    /// </summary>
    /// <returns></returns>
    public static TCPPacket GetDeviceID()
    {
        // Data stays null and the length stays zero, so Payload sends a 14-byte header with type
        // FF FF and no data.
        TCPPacket tpPacket = new TCPPacket();

        tpPacket.iPacketType = 0xFFFF;
        tpPacket.iCommand = 0x00;

        return (tpPacket);
    }
    #endregion
}
}
