/*
 * Asks the device to turn test patterns on or off and waits for its answer. StartCommand sends a
 * one-byte request, arms a 30 s timer and blocks until Done releases mreLocal. ClientResponse
 * finishes the command on cmdEnableTestPatternAck and takes Accepted from the reply's first byte.
 * If no ack comes, the timer finishes the command with Accepted false.
 */
using System;
using System.Threading;
using DataEnum;

using Communications;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class EnableTestPatternHelper : CommandHelper
    {
        ManualResetEvent mreLocal;
        bool _Accepted;
        public bool Accepted { get { return _Accepted; } }
        private bool EnableTestPatterns { get; set; }

        public EnableTestPatternHelper(bool TestPatternsShouldBeEnabled)
            : base()
        {
            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            this.tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback), null, Timeout.Infinite, Timeout.Infinite);
            this.EnableTestPatterns = TestPatternsShouldBeEnabled;
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            // Every incoming packet, matching or not, restarts the 30 s deadline before it is
            // inspected.
            this.tCommandTimeout.Change(30000, -1);
            try
            {
                if (tcp != null)
                {
                    if (tcp.PacketType == PacketID.PeldeRoConsole)
                    {
                        PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                        if (cmd == PeldeRoConsoleCommands.cmdEnableTestPatternAck)
                        {
                            byte[] part = tcp.Data;
                            // A null or empty reply leaves Accepted unchanged, false unless set
                            // earlier, yet the ack still completes the command below.
                            if (part != null)
                            {
                                if (!(part.Length < 1))
                                {
                                    // Any nonzero first byte counts as accepted: 0x01 and 0xFF
                                    // both give true, and only 0x00 gives false.
                                    if (part[0] > 0)
                                    {
                                        this._Accepted = true;
                                    }
                                    else
                                    {
                                        _Accepted = false;
                                    }
                                }
                            }
                            this.Done();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
            }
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
            byte[] data = new byte[1];

            // The flag maps to 0xFF for enable and 0x00 for disable in the single payload byte.
            if (this.EnableTestPatterns)
            {
                data[0] = 0xFF;
            }
            else
            {
                data[0] = 0x00;
            }

            TCPPacket outBound = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdEnableTestPattern, data.Length, 0, data);
            // With no subscriber nothing is sent, the timer stays disarmed and the method returns
            // at once rather than waiting.
            if (this.PacketReadyToSend != null)
            {
                this.tCommandTimeout.Change(30000, -1);
                this.PacketReadyToSend(outBound, new EventArgs());
                this.mreLocal.WaitOne();
            }
        }

        private void NoResponseCallback(Object o)
        {
            this.Done();
        }
    }
}
