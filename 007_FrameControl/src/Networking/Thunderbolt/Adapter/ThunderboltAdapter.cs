/*
 * Models a Thunderbolt adapter: its register block, its place in the frame and its reported
 * status, plus the splitting of frame data into packets for it. GetRegisterDataNoHeader packs the
 * register fields into a fixed 22-byte block with a trailing checksum. ThunderboltAdapter takes a
 * whole frame and keeps only the rectangle named by its settings. CreateFrameSlicePackets then
 * cuts that slice into packets sized from SignSettings.PacketSize, so AddFrameSlice must run
 * first.
 */
namespace FrameControl.Networking.Thunderbolt.Adapter {
    using FrameControl.Networking.PelderoconsoleDevelopment;
    using Communications.CommandSet;
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;

    public class ThunderboltAdapterRegisterSettings {
        private ThunderBoltFlags flags;
        private byte TSU;
        private byte TPH;
        private byte TPL;
        private byte GClock;
        private byte YellowGain;
        private byte GreenGain;
        private byte BlueGain;
        private byte RedGain;
        private int ChipWidth;
        private int Stepping;
        private byte PixelStack;
        private byte LastConnector;
        private int FrameTimeout;
        private FaceNumber Face;

        /// <summary>
        /// Gets the register data without header
        /// </summary>
        public byte[] GetRegisterDataNoHeader() {
            // Layout: index 0 is zero, 1–9 hold flags through RedGain, 10–11 ChipWidth, 12–13
            // Stepping, 14 PixelStack, 15 LastConnector, 16–17 FrameTimeout, 18 is zero, 19 holds
            // Face and 20–21 the checksum.
            byte[] registerData = new byte[22];
            int checksum = 0;
            int offset = 1;

            registerData[offset++] = (byte)flags;
            registerData[offset++] = TSU;
            registerData[offset++] = TPH;
            registerData[offset++] = TPL;
            registerData[offset++] = GClock;
            registerData[offset++] = YellowGain;
            registerData[offset++] = GreenGain;
            registerData[offset++] = BlueGain;
            registerData[offset++] = RedGain;

            IntBytes intBytes = new IntBytes(ChipWidth);

            // Two-byte values are written Byte1 first, then Byte0.
            registerData[offset++] = intBytes.Byte1;
            registerData[offset++] = intBytes.Byte0;
            intBytes = new IntBytes(Stepping);
            registerData[offset++] = intBytes.Byte1;
            registerData[offset++] = intBytes.Byte0;

            registerData[offset++] = PixelStack;
            registerData[offset++] = LastConnector;

            intBytes = new IntBytes(FrameTimeout);
            registerData[offset++] = intBytes.Byte1;
            registerData[offset++] = intBytes.Byte0;
            // Leaves index 18 as zero.
            offset++;
            registerData[offset++] = (byte)Face;

            // Sums all 22 bytes as ints. The unused slots and the checksum slots are still zero,
            // so this equals the sum of the field bytes.
            foreach (byte content in registerData) {
                checksum = checksum + content;
            }

            intBytes = new IntBytes(checksum);
            // A checksum whose two bytes are both zero, for example when every field is zero, is
            // replaced by 1.
            if (intBytes.Byte1 == 0x00 && intBytes.Byte0 == 0x00) {
                intBytes = new IntBytes(1);
            }

            registerData[offset++] = intBytes.Byte1;
            registerData[offset++] = intBytes.Byte0;
            return registerData;
        }
    }

    /// <summary>
    /// Ties one face's rectangle in the full frame to its register and sign settings.
    /// ThunderboltAdapter reads XPos, YPos, Width, Height and SignSettings.PacketSize from it.
    /// </summary>
    public class ThunderBoltAdapterSettings {

        public FaceNumber Face_Number { get; private set; }
        public int XPos { get; private set; }
        public int YPos { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int PrimaryDeviceNumber { get; private set; }
        public int SecondaryDeviceNumber { get; private set; }

        public ThunderboltAdapterRegisterSettings RegSettings;
        public SignSettingsData SignSettings;
    }

    public class ThunderBoltStatus {
        public byte PhotoCell;
        public byte PCBTemp;
        public byte PowerSupplyFLags;
        public byte ConfigFailFlags;
        public byte GClockFailFlags;
        public int CableDelayFLags;
        public byte DsiplayFailFlags;
        public byte PortIDNumberA;
        public byte PortIDNumberB;
        public byte PortEThernetStatus;
        public byte FaceFlag;
        public int RegisterChecksum;
        public int PixelTableChecksum; 
        public int SoftwareVersion;
        public int HardwareVersion;
    }

    public class ThunderboltAdapter {

        public ThunderBoltAdapterSettings Settings;
        private VPBitmap vpFrameSlice;
        private List<ArraySegment<byte>> FrameSlicePackets;

        /// <summary>
        /// Bytes reserved at the front of each frame packet, on top of the data size.
        /// </summary>
        private int FrameDataHeaderLength = 16;

        public ThunderboltAdapter(ThunderBoltAdapterSettings settings) {
            this.Settings = settings;
        }

        public void AddFrameSlice(VPBitmap vpFrame) {
            // Keeps only this adapter's region of the full frame, and a later call replaces the
            // earlier slice.
            vpFrameSlice = vpFrame.GetRectangle(Settings.XPos, Settings.YPos, Settings.Width, Settings.Height);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Each packet covers PacketSize bytes of
        /// the slice plus the 16-byte header, and the last one takes whatever remains. Example: a
        /// slice length of 2500 with PacketSize 1000 gives packets of 1016, 1016 and 516 bytes, for
        /// offsets 0, 1000 and 2000.
        /// </summary>
        private void CreateFrameSlicePackets(List<ArraySegment<byte>> packets) {
            int maxPacket = Settings.SignSettings.PacketSize;
            int remainingPacket = Settings.SignSettings.PacketSize + FrameDataHeaderLength;
            int offset = 0;

            // PacketSize must be positive, or offset never advances.
            while (offset < vpFrameSlice.Length) {
                byte[] packet = null;

                if (offset + maxPacket > vpFrameSlice.Length) {
                    packet = new byte[vpFrameSlice.Length - offset + FrameDataHeaderLength];
                } else {
                    packet = new byte[remainingPacket];
                }

                int packetOffset = 0;

                // Writes the first six header bytes: 'T', 'B', three zeros and 1.
                packet[packetOffset++] = (byte)'T';
                packet[packetOffset++] = (byte)'B';
                packet[packetOffset++] = 0;
                packet[packetOffset++] = 0;
                packet[packetOffset++] = 0;
                packet[packetOffset++] = 1;
                
                ArraySegment<byte> packetSegment = new ArraySegment<byte>(packet);
                packets.Add(packetSegment);
                offset = offset + maxPacket;
            }
        }
    }    
}
