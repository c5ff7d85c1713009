/*
 * Fetches the sign's error codes into ErrorManager. StartCommand sends a packet with the
 * cmdGetThermistor command, arms a 30 s timer and blocks until Done. ClientResponse loads the
 * first cmdGetErrorCodes reply into ErrorManager and finishes. If no reply comes, the timer
 * finishes the command and leaves ErrorManager as it was created.
 */
using System;
using System.Threading;
using DataEnum;

using Communications;
using Communications.TCPCommunications;
using Communications.CommandSet;

using FrameControl.PeldeRoErrors;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class GetSignErrorsHelper : CommandHelper
    {
        ManualResetEvent mreLocal;

        public PeldeRoErrorManager ErrorManager;

        public GetSignErrorsHelper()
            : base()
        {
            // Created up front, so ErrorManager is non-null even after a timeout.
            this.ErrorManager = new PeldeRoErrorManager();
            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            this.tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback), null, Timeout.Infinite, Timeout.Infinite);
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            // Every packet restarts the 30 s deadline before it is inspected.
            this.tCommandTimeout.Change(30000, -1);
            try
            {
                if (tcp != null)
                {
                    if (tcp.PacketType == PacketID.PeldeRoConsole)
                    {
                        PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                        if (cmd == PeldeRoConsoleCommands.cmdGetErrorCodes)
                        {
                            // If Load throws, the catch drops the exception and Done is skipped,
                            // so the command then ends on the next timeout.
                            this.ErrorManager.Load(tcp);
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
            TCPPacket outBound = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdGetThermistor, 0, 0, null);
            // Without a subscriber the method returns at once, with nothing sent and the timer
            // disarmed.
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
