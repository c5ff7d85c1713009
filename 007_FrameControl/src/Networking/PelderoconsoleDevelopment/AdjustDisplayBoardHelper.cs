/*
 * Sends one display-board calibration command and blocks the calling thread until the console
 * answers or 30 seconds pass without any packet. StartCommand wraps the calibration payload in a
 * CALIBRATE_DISPLAY_BOARD packet, arms the timer, raises PacketReadyToSend and waits on mreLocal.
 * ClientResponse receives incoming packets, takes Accepted from a MakeCalibrationAdjustmentReply
 * and calls Done. The timer callback also calls Done, which stops and disposes the timer and
 * releases the wait.
 */
namespace FrameControl.Networking.PelderoconsoleDevelopment {
    using Communications.CommandSet;
    using Communications.TCPCommunications;
    using FrameControl.Networking.PelderoconsoleDevelopment.BoardLevelCalibration;

    using System;
    using System.Threading;

    /// <summary>
    /// Helper class to start the display calibration process
    /// </summary>
    public class AdjustDisplayBoardHelper : CommandHelper {

        /// <summary>
        /// Set only in Done, and that is what frees the thread waiting in StartCommand.
        /// </summary>
        private ManualResetEvent mreLocal;

        /// <summary>
        /// Gets whether the command was accepted or not
        /// </summary>
        public bool Accepted { get; private set; }

        private CalibrateDisplayBoardData BoardData;

        public AdjustDisplayBoardHelper(CalibrateDisplayBoardData data) {
            BoardData = data;
            mreLocal = new ManualResetEvent(false);
            mreLocal.Reset();

            tCommandTimeout = new Timer(new TimerCallback(this.NoResponseCallback));
        }

        public override void ClientResponse(TCPPacket tcp) {
            // Every incoming packet, matching or not, restarts the 30-second window.
            tCommandTimeout.Change(30000, Timeout.Infinite);

            if (tcp != null && tcp.PacketType == PacketID.PeldeRoCommand) {
                PeldeRoConsoleCommands command = (PeldeRoConsoleCommands)tcp.Command;

                if (command == PeldeRoConsoleCommands.MakeCalibrationAdjustmentReply) {
                    CalibrateDisplayBoardData data = new CalibrateDisplayBoardData(tcp);
                    // On a timeout Accepted keeps its default false.
                    Accepted = data.Accepted;
                    this.Done();
                }
            }
        }

        protected override void Done() {

            try {
                // Exceptions from stopping or disposing the timer are ignored, so mreLocal is
                // still set.
                tCommandTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                tCommandTimeout.Dispose();
            } catch (Exception) {

            }

            mreLocal.Set();
            base.Done();
        }

        public override void StartCommand() {
            byte[] payload = BoardData.Payload;

            TCPPacket packet = new TCPPacket(PacketID.PeldeRoCommand, (uint)PeldeRoConsoleCommands.CALIBRATE_DISPLAY_BOARD, payload.Length, 0, payload);

            // With no subscriber nothing is sent, the timer stays unarmed and the method returns
            // at once.
            if (PacketReadyToSend != null) {
                tCommandTimeout.Change(30000, Timeout.Infinite);
                PacketReadyToSend(packet, new EventArgs());
                mreLocal.WaitOne();
            }
        }

        private void NoResponseCallback(object o) {
            this.Done();
        }
    }
}
