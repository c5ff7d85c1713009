/*
 * Sends one CPS100 output-override command and blocks the caller until a reply arrives or a
 * 30-second timer fires. StartCommand arms the timer, raises PacketReadyToSend and waits on a
 * local event. ClientResponse or the timer callback then calls Done, which stops and disposes the
 * timer, sets the event and runs the base class's Done. ErrorOnSwitch is set true only by the
 * timer callback.
 */
using System;
using System.Threading;

using Communications.CommandSet;
using Communications.TCPCommunications;

namespace FrameControl.Networking.CPS100Development
{
    public class TempOverrideHelper : FrameControl.Networking.PelderoconsoleDevelopment.CommandHelper
    {
        ManualResetEvent mreLocal;

        public bool ErrorOnSwitch;
        
        bool Override;
        byte tempterature;
        public TempOverrideHelper(bool EnableOverride, byte temp)
            : base()
        {
            this.ErrorOnSwitch = false;
            this.tempterature = temp;
            Override = EnableOverride;

            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            // The one-argument Timer constructor creates an unarmed timer, so nothing fires until
            // StartCommand calls Change.
            this.tCommandTimeout = new System.Threading.Timer(new TimerCallback(NoResponseCallback));
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            // Any response, even one for another command, restarts the 30-second window.
            this.tCommandTimeout.Change(30 * 1000, System.Threading.Timeout.Infinite);

            if (tcp != null)
            {
                if (tcp.PacketType == PacketID.CPS100_DEVICE)
                {
                    CPS100 cmd = (CPS100)tcp.Command;

                    if (cmd == CPS100.SET_OUTPUT_OVERRIDE)
                    {
                        this.ErrorOnSwitch = false;
                        Done();
                    }
                }
            }
        }

        private void NoResponseCallback(object o)
        {
            this.ErrorOnSwitch = true;
            Done();
        }


        /// <summary>
        /// Done can run from both a reply and the timer; the catch absorbs the error from changing
        /// a timer that is already disposed.
        /// </summary>
        protected override void Done()
        {
            try
            {
                this.tCommandTimeout.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                this.tCommandTimeout.Dispose();
            }
            catch (Exception)
            {
            }
            mreLocal.Set();
            base.Done();
        }

        public override void StartCommand()
        {
            // Payload: byte 0 is 0xA1 to enable the override and 0 otherwise, byte 1 is the
            // temperature, and bytes 2 and 3 stay 0.
            byte[] data = new byte[4];

            if (Override)
            {
                data[0] = 0xA1;
            }

            data[1] = this.tempterature;

            TCPPacket send = new TCPPacket(PacketID.CPS100_DEVICE, CPS100.SET_OUTPUT_OVERRIDE, 4, 0x00, data);

            // With no subscriber, nothing is sent, and the method returns at once without waiting.
            if (PacketReadyToSend != null)
            {
                //Start the timeout for sending/receiving the response
                this.tCommandTimeout.Change(30 * 1000, System.Threading.Timeout.Infinite);

                PacketReadyToSend(send, new EventArgs());
                mreLocal.WaitOne();
            }
        }
    }
}
