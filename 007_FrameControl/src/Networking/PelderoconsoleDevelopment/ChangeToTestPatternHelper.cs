/*
 * Switches a region of the display to a test pattern and blocks the caller until the console
 * answers. The constructor packs the pattern and rectangle into PatternData. StartCommand sends
 * that payload as a TEST_PATTERN_ON packet through PacketReadyToSend, arms a 30-second timer and
 * waits on mreLocal. ClientResponse reads acceptance from a SetTestPatternReply and calls Done,
 * which the timer callback also calls when no packet arrives. Done stops the timer and releases
 * the wait.
 */
namespace FrameControl.Networking.PelderoconsoleDevelopment {

    using Communications.CommandSet;
    using Communications.TCPCommunications;
    using FrameControl.Networking.PelderoconsoleDevelopment.Overlay;
    using global::Communications.CommandSet;
    using System;
    using System.Threading;

    public class ChangeToTestPatternHelper : CommandHelper {

        private ManualResetEvent mreLocal;

        private bool _Accepted;
        /// <summary>
        /// Gets whether a command was accepted or not
        /// </summary>
        public bool Accepted { get{return _Accepted;}}

        /// <summary>
        /// Gets the test pattern data to accept
        /// </summary>
        public OverlayPatternData PatternData { get; private set; }

        public ChangeToTestPatternHelper(TestPatterns pattern, int X, int Y, int Width, int Height) {
            mreLocal = new ManualResetEvent(false);
            mreLocal.Reset();
            tCommandTimeout = new Timer(this.NoResponseCallback);

            PatternData = new OverlayPatternData(pattern, X, Y, Width, Height);
        }

        public override void ClientResponse(TCPPacket tcp) {
            // Any packet, even an unrelated one, pushes the timeout back by another 30 seconds.
            tCommandTimeout.Change(30000, Timeout.Infinite);

            if (tcp != null && tcp.PacketType == PacketID.PeldeRoCommand) {
                PeldeRoConsoleCommands command = (PeldeRoConsoleCommands)tcp.Command;

                if (command == PeldeRoConsoleCommands.SetTestPatternReply) {
                    byte[] buff = tcp.Data;
                    // A null or empty reply leaves _Accepted as it was. Otherwise any nonzero
                    // first byte means accepted, so 0x01 gives true and 0x00 gives false.
                    if (buff != null) {
                        if(buff.Length >= 1) {
                            if (buff[0] > 0) {
                                _Accepted = true;
                            } else {
                                _Accepted = false;
                            }
                        }
                    }
                    // Reached for every SetTestPatternReply, with or without data.
                    Done();
                }
            }
        }

        protected override void Done() {
            try {
                // Exceptions here are swallowed so mreLocal is always set, including when Done
                // runs a second time.
                tCommandTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                tCommandTimeout.Dispose();
            } catch (Exception) {

            }

            mreLocal.Set();
            base.Done();
        }

        public override void StartCommand() {
            byte[] payload = PatternData.Payload;
            TCPPacket packet = new TCPPacket(PacketID.PeldeRoCommand, (uint)PeldeRoConsoleCommands.TEST_PATTERN_ON, payload.Length, 0, payload);

            // Without a subscriber the method returns immediately and never waits.
            if (PacketReadyToSend != null) {
                tCommandTimeout.Change(30000, Timeout.Infinite);
                PacketReadyToSend(packet, new EventArgs());
                // The caller blocks until a SetTestPatternReply arrives or 30 seconds pass
                // without any response.
                mreLocal.WaitOne();
            }
        }

        private void NoResponseCallback(object o) {
            Done();
        }
    }
}
