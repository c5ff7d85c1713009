/*
 * Base class for one-shot request/response commands sent over TCP. A subclass builds its packet
 * and raises PacketReadyToSend so the owner can transmit it. Replies come back through
 * ClientResponse, and the subclass's own timer ends the command if no packet arrives in time. The
 * shared turn gate lets a thread park in BlockTillTurn until Signal opens it. Done marks the
 * command finished, after which Signal has no effect.
 */
using System;
using System.Threading;

using Communications;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class CommandHelper
    {
        public EventHandler PacketReadyToSend;
        protected Timer tCommandTimeout;
        ManualResetEvent mreWaitForTurn;
        public bool CommandDone { get; protected set; }
        protected bool _CommandError;
        public bool Error { get { return _CommandError; } }
        protected string _ErrorMSG;
        public string ErrorMessage { get { return _ErrorMSG; } }

        protected CommandHelper()
        {
            this.mreWaitForTurn = new ManualResetEvent(false);
            this.mreWaitForTurn.Reset();
        }

        public void BlockTillTurn()
        {
            this.mreWaitForTurn.WaitOne();
        }

        /// <summary>
        /// CommandDone is checked first because Done closes the gate; the catch covers a Done that
        /// runs between this check and Set.
        /// </summary>
        public void Signal()
        {
            if (!CommandDone)
            {
                try
                {
                    this.mreWaitForTurn.Set();
                }
                catch(Exception ex)
                {

                }
            }
        }

        public virtual void ClientResponse(TCPPacket tcp)
        {
        }

        public virtual void StartCommand()
        {
  
        }

        /// <summary>
        /// Sets the timer to fire once, 30 s from now; the catch absorbs the error from a timer
        /// that a subclass's Done has already disposed.
        /// </summary>
        public void RefreshTimer()
        {
            if (this.tCommandTimeout != null)
            {
                try
                {
                    this.tCommandTimeout.Change(30000, -1);
                }
                catch (Exception ex)
                {

                }
            }
        }

        protected virtual void Done()
        {
            CommandDone = true;
            // Releases any thread still waiting for its turn, then closes the turn handle so the
            // command cannot be signalled again after it has finished.
            try
            {
                mreWaitForTurn.Set();
            }
            catch (ObjectDisposedException)
            {
            }
            mreWaitForTurn.Close();
        }

        public void ClientDisconnected()
        {
            this.Done();
        }
    }
}
