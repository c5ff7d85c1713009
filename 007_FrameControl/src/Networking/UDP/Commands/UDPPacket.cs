/*
 * Wraps a raw UDP byte array and can build one from a text file of hex lines. Every property has a
 * private setter. The byte-array constructor sets only Data, and the parameterless constructor
 * sets only Command to TEST1, leaving the other properties at their defaults.
 */
using System;
using System.Collections.Generic;

namespace FrameControl.Networking.UDP.Commands
{
    public class UDPPacket
    {
        public byte[] Data
        {
            get;
            private set;
        }
        public byte[] TotalPacket
        {
            get;
            private set;
        }
        public UDPDeviceID DeviceID
        {
            get;
            private set;
        }
        public int PacketLength
        {
            get;
            private set;
        }
        public int DataLength
        {
            get;
            private set;
        }
        public byte Command
        {
            get;
            private set;
        }


        public UDPPacket()
        {
            this.Command = (byte)ThunderboltCommand.TEST1;
        }

        public UDPPacket(byte[] packet)
        {
            this.Data = packet;
        }

        /// <summary>
        /// Constructs a UDP packet from the stream
        /// </summary>
        /// <param name="tr">TextReader</param>
        /// <returns>UDPPacket object, or null if reading failed or fewer than 8 bytes were read</returns>
        public static UDPPacket LoadFromFile(System.IO.TextReader tr)
        {
            UDPPacket udp = null;
            List<byte> b = new List<byte>();
                // A null reader skips all the work below, so the method returns null.
                if (tr != null)
                {
                    String tStr = "";
                    bool eoStream = false;
                    bool eroored = false;
                    while (!eoStream)
                    {
                        try
                        {
                            // Each non-empty line contributes one byte, parsed as hex from its
                            // first two characters, so "A5 header" yields 0xA5; any text after
                            // those two characters is ignored.
                            tStr = tr.ReadLine();
                            if (tStr != null)
                            {
                                if (!tStr.Equals(""))
                                {
                                    tStr = tStr.Substring(0, 2);
                                    b.Add(System.Convert.ToByte(tStr, 16));
                                }
                            }
                            else
                            {
                                eoStream = true;
                            }
                        }
                        catch (Exception)
                        {
                            //Mark the UDPPacket object for deconstruction
                            eoStream = true;
                            // Any failure, such as a line shorter than two characters or a non-hex
                            // digit, ends reading and makes the result null, discarding the bytes
                            // already read.
                            eroored = true;

                        }
                    }

                    try
                    {
                        // The reader is closed here once reading stops, and a failure to close is
                        // ignored.
                        tr.Close();
                    }
                    catch (Exception) { }
                    
                    if (!eroored)
                    {
                        // Fewer than 8 bytes yields null. Eight or more bytes are copied into a
                        // new array that becomes the packet's Data.
                        if (b.Count > 7)
                        {
                            byte[] bb = new byte[b.Count];
                            for (int i = 0; i < b.Count; i++)
                            {
                                bb[i] = b[i];
                            }
                            udp = new UDPPacket(bb);
                        }
                    }
                    else
                    {
                        udp = null;
                    }
                }
            return udp;
        }

    }//class UDPPacket
}
