/*
 * Sends one environment-control command and waits for its acknowledgement. StartCommand serializes
 * the wrapped EnvControl, raises PacketReadyToSend with a buffer-request packet, arms a 30 s timer
 * and blocks until Done. ClientResponse resets the timer on each packet and, on cmdEnvControlAck,
 * records latency and the accepted flag before calling Done. If the timer fires first, Done runs
 * with Accepted false and Latency left at -1.
 */
using System;
using System.Threading;
using DataEnum;

using Communications;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class ENVCommandHelper : CommandHelper
    {
        ManualResetEvent mreLocal;

        DateTime TimeCommandStarted;
        DateTime TimeCommandAck;

        SBCCommands.EnvControl cmd;
        bool _Accepted;
        public bool Accepted { get { return _Accepted; } }
        public long Latency { get; private set; }

        public ENVCommandHelper(SBCCommands.EnvControl controlcommand)
            : base()
        {
            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            // Created disarmed; StartCommand arms it, so no timeout runs before the command is
            // sent.
            this.tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback), null, Timeout.Infinite, Timeout.Infinite);
            this.cmd = controlcommand;
            // -1 marks that no acknowledgement arrived; it is overwritten only when an ack comes
            // in.
            this.Latency = -1;
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            // Any packet, even one of another type, extends the deadline by 30 s; this line is
            // outside the try, so a call after Done, when the timer is disposed, throws to the
            // caller.
            this.tCommandTimeout.Change(30000, -1);
            try
            {
                if (tcp != null)
                {
                    if (tcp.PacketType == PacketID.PeldeRoConsole)
                    {
                        PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                        if (cmd == PeldeRoConsoleCommands.cmdEnvControlAck)
                        {
                            this.TimeCommandAck = DateTime.Now;
                            // Latency is wall-clock milliseconds from send to ack: an ack arriving
                            // 250 ms after StartCommand stamped TimeCommandStarted gives 250.
                            TimeSpan span = this.TimeCommandAck - this.TimeCommandStarted;
                            this.Latency = (long)span.TotalMilliseconds;
                            SBCCommands.EnvControlData c = new SBCCommands.EnvControlData(tcp);
                            this._Accepted = c.CommandAccepted;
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
            SBCCommands.EnvControlData data = new SBCCommands.EnvControlData(this.cmd);
            byte[] cmdPayload = data.Payload;
            TCPPacket bell = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdEnvControl, 0, 0, null);
            TCPPacket outBound = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdEnvControlBufferRequest, cmdPayload.Length, 0, cmdPayload);
            // Without a subscriber nothing is sent, the timer stays disarmed and the method
            // returns at once instead of blocking.
            if (this.PacketReadyToSend != null)
            {
                this.tCommandTimeout.Change(30000, -1);
                this.TimeCommandStarted = DateTime.Now;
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
