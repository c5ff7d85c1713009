/*
 * Sends a file-send command for one path and waits for the device to acknowledge it. StartCommand
 * sends the payload built by SBCCommands.SendFile, arms a 30 s timer and blocks until Done. A
 * cmdSendFileAck reply finishes the command with no error. A timeout finishes it with Error true
 * and ErrorMessage set.
 */
using System;
using System.Threading;

using Communications;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    class SendFileHelper : CommandHelper
    {
        string _path;

        ManualResetEvent mreLocal;

        public SendFileHelper(string path)
            : base()
        {
            this._path = path;
            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            this.tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback), null, Timeout.Infinite, Timeout.Infinite);
        }

        public override void StartCommand()
        {
            SBCCommands.SendFile cmd = new SBCCommands.SendFile(this._path);
            byte[] data = cmd.Payload;
            TCPPacket outBound = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdSendFile, data.Length, 0, data);
            // The timer is armed before the subscriber check and the wait below is unconditional,
            // so with no subscriber the call returns only after the 30 s timeout marks an error.
            this.tCommandTimeout.Change(30000, -1);
            if (this.PacketReadyToSend != null)
            {
                this.PacketReadyToSend(outBound, new EventArgs());
            }
            this.mreLocal.WaitOne();
        }

        /// <summary>
        /// Runs on a thread-pool thread when no packet has arrived for 30 s.
        /// </summary>
        private void NoResponseCallback(Object o)
        {
            this._CommandError = true;
            this._ErrorMSG = "Download Timeout";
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

        public override void ClientResponse(TCPPacket tcp)
        {
            // Any packet extends the deadline; no data in the ack itself is checked.
            this.tCommandTimeout.Change(30000, -1);
            try
            {
                if (tcp != null)
                {
                    if (tcp.PacketType == PacketID.PeldeRoConsole)
                    {
                        PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                        if (cmd == PeldeRoConsoleCommands.cmdSendFileAck)
                        {
                            this.Done();
                        }
                    }
                }
            }
            catch (Exception exp)
            {

            }
        }
    }
}
