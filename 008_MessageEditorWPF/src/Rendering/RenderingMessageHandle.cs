using System.Collections.Generic;
using MessageEditor_WPF.Rendering;

namespace MessageEditor_WPF
{
    /// <summary>
    /// Progress of a packing run, shared by the renders it starts (RenderAMFX) and the window that
    /// polls it. Each render registers with ClientBegan and leaves with ClientEnded; the counters
    /// describe the message being rendered.
    /// </summary>
    public class RenderingMessageHandle
    {
        private readonly List<RenderAMFX> clients = new List<RenderAMFX>();
        private bool isFinished;

        public int TotalFrameCount { get; set; }

        public int CurrentFrame { get; set; }

        public int TotalHoldTimes { get; set; }

        public int CurrentHoldTime { get; set; }

        /// <summary>
        /// Set by the owner once it has started its last render (or has none to start); reads
        /// true only when no render begun through this handle is still running.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                lock (this)
                {
                    return isFinished && clients.Count == 0;
                }
            }
            set
            {
                lock (this)
                {
                    isFinished = value;
                }
            }
        }

        public void ClientBegan(RenderAMFX client)
        {
            lock (this)
            {
                clients.Add(client);
            }
        }

        public void ClientEnded(RenderAMFX client)
        {
            lock (this)
            {
                clients.Remove(client);
            }
        }
    }
}
