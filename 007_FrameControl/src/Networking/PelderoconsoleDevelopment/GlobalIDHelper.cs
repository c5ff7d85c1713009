/*
 * Queries the connected device's identity over the PeldeRoConnect channel. StartCommand sends
 * cmdGetGlobalID, arms a 30 s timer and blocks until Done. ClientResponse decodes a device ID from
 * the first four bytes and a four-byte version from the next four, then finishes. If the timer
 * fires first, DetectedDevice stays None and Version stays all zero.
 */
using System;
using System.Linq;
using System.Threading;
using DataEnum;

using Communications;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    /// <summary>
    /// Get the Global ID from the SBC, to determine the type of the connected device and its version.
    /// The device ID arrives in reversed byte order and is swapped before use.
    /// </summary>
    public class GlobalIDHelper : CommandHelper
    {
        ManualResetEvent mreLocal;
        DeviceID _DetectedDevice;
        public DeviceID DetectedDevice { get { return _DetectedDevice; } }
        byte[] _version;
        public byte[] Version { get { return _version; } }

        public GlobalIDHelper()
            : base()
        {
            // None is the result whenever no usable reply arrives.
            this._DetectedDevice = DeviceID.None;
            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            this.tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback), null, Timeout.Infinite, Timeout.Infinite);
            // Four zero bytes until a reply fills them.
            this._version = new byte[4];
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            // This method has no try/catch, so an exception from Change or from decoding reaches
            // the caller.
            this.tCommandTimeout.Change(30000, -1);
            if (tcp != null)
            {
                // Any PeldeRoConnect packet completes the command, whatever its command code.
                if (tcp.PacketType == PacketID.PeldeRoConnect)
                {
                    byte[] data = tcp.Data;
                    if (data != null)
                    {
                        // Replies shorter than 8 bytes, or with no data, decode nothing but still
                        // complete the command below.
                        if (!(data.Length < 8))
                        {
                            byte[] bData = new byte[4];
                            Array.Copy(data, bData, 4);
                            IntBytes integerVal = new IntBytes();
                            // Bytes are written in reverse: data[0] goes to Byte3 and data[3] to
                            // Byte0, so if Byte0 is the low byte of Integer, the first byte
                            // received is the most significant.
                            integerVal.Byte0 = data[3];
                            integerVal.Byte1 = data[2];
                            integerVal.Byte2 = data[1];
                            integerVal.Byte3 = data[0];
                            this._DetectedDevice = (Communications.CommandSet.DeviceID)integerVal.Integer;
                            // Version bytes 4 to 7 are copied in arrival order, with no swap.
                            this._version[0] = data[4];
                            this._version[1] = data[5];
                            this._version[2] = data[6];
                            this._version[3] = data[7];
                           
                        }
                    }
                    this.Done();
                }
            }
        }

        private void NoResponseCallback(Object o)
        {
            this.Done();
        }

        protected override void Done()
        {
            try
            {
                this.tCommandTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                this.tCommandTimeout.Dispose();
            }
            catch (Exception ex)
            {
            }
            this.mreLocal.Set();
            base.Done();
        }

        public override void StartCommand()
        {
            TCPPacket outBound = new TCPPacket(PacketID.PeldeRoConnect, PeldeRoConsoleCommands.cmdGetGlobalID, 0, 0, null);
            if (this.PacketReadyToSend != null)
            {
                this.tCommandTimeout.Change(30000, -1);
                this.PacketReadyToSend(outBound, new EventArgs());
                this.mreLocal.WaitOne();
            }
        }
    }
}
