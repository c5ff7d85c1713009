/*
 * Sends one UTC time update and waits for its answer on the same blocking pattern as
 * UnzipCommandHelper. StartCommand sends an UpdateTime packet built from the stored time, arms a
 * one-shot 30-second timer and blocks until Done sets the local event. Any UpdateTimeResponse
 * counts as acceptance without its payload being read and ends the command. If the timer fires
 * first, Done runs with Accepted still false.
 */
using System;
using System.Threading;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class UpdateTimeHelper : CommandHelper
    {
        private System.Threading.ManualResetEvent mreLocal;
        private DateTime dtUTCTime;

        /// <summary>
        /// Stays false on timeout; read it only after StartCommand returns.
        /// </summary>
        private bool _Accepted;
        public bool Accepted
        {
            get
            {
                return _Accepted;
            }
        }


        public UpdateTimeHelper(DateTime UTCTime):base()
        {

            mreLocal = new ManualResetEvent(false);
            mreLocal.Reset();
            tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback));
            dtUTCTime = UTCTime;
            
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            // Any packet re-arms the timer, so the 30 seconds count from the last packet received.
            tCommandTimeout.Change(30000, -1);
            if (tcp != null && tcp.PacketType == PacketID.ServreadyPacketID)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                switch (cmd)
                {
                    case  PeldeRoConsoleCommands.UpdateTimeResponse:
                        _Accepted = true;
                        Done();
                        break;
                    default:
                        break;
                }
                
            }
        }

        protected override void Done()
        {
            try
            {
                // The timer is stopped before disposal, and exceptions are swallowed so a second
                // Done still releases the waiting thread.
                tCommandTimeout.Change(-1, -1);
                tCommandTimeout.Dispose();
            }
            catch (Exception ex)
            {}
            mreLocal.Set();
            base.Done();
        }

        public override void StartCommand()
        {
            SBCCommands.UpdateTime time = new SBCCommands.UpdateTime(dtUTCTime);
            byte[] payload = time.Payload;
            TCPPacket tcp = new TCPPacket(PacketID.ServreadyPacketID, PeldeRoConsoleCommands.UpdateTime, payload.Length, 0, payload);
            // With no PacketReadyToSend handler, StartCommand returns at once and Accepted stays
            // false.
            if (PacketReadyToSend != null)
            {
                tCommandTimeout.Change(30000, -1);
                PacketReadyToSend(tcp, new EventArgs());
                mreLocal.WaitOne();
            }
        }

        private void NoResponseCallback(object o)
        {
            Done();
        }

    }
}
