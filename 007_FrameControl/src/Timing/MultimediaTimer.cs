#region Using directives
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
#endregion

namespace FrameControl.Timing
{
    /// <summary>
    /// Periodic (or one-shot) timer for the frame drivers. Tick is raised on the timer's own thread
    /// every Period ms, or through SynchronizingObject when one is set. Resolution is the accuracy
    /// asked for, in ms.
    /// </summary>
    public class MultimediaTimer
    {
        private volatile Thread _Thread;
        private readonly object _Lock = new object();

        public TimerMode Mode { get; set; }
        public int Period { get; set; }
        public int Resolution { get; set; }
        public ISynchronizeInvoke SynchronizingObject { get; set; }

        public event EventHandler Tick;

        public MultimediaTimer()
        {
            Mode = TimerMode.Periodic;
            Period = 1;
            Resolution = 1;
        }

        /// <summary>
        /// Starting a running timer does nothing.
        /// </summary>
        public void Start()
        {
            lock (_Lock)
            {
                if (_Thread != null)
                {
                    return;
                }
                _Thread = new Thread(Run);
                _Thread.IsBackground = true;
                _Thread.Priority = ThreadPriority.Highest;
                _Thread.Start();
            }
        }

        /// <summary>
        /// May be called from a Tick handler; no tick follows once it returns on another thread.
        /// </summary>
        public void Stop()
        {
            Thread t;
            lock (_Lock)
            {
                t = _Thread;
                _Thread = null;
            }
            if (t != null && t != Thread.CurrentThread)
            {
                t.Join();
            }
        }

        private bool Running
        {
            get { return _Thread == Thread.CurrentThread; }
        }

        private void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long next = Math.Max(Period, 1);
            while (Running)
            {
                long wait = next - clock.ElapsedMilliseconds;
                if (wait > Resolution)
                {
                    Thread.Sleep((int)(wait - Resolution));
                    continue;
                }
                while (Running && clock.ElapsedMilliseconds < next)
                {
                    Thread.Yield();
                }
                if (!Running)
                {
                    break;
                }
                OnTick();
                if (Mode == TimerMode.OneShot)
                {
                    lock (_Lock)
                    {
                        if (Running)
                        {
                            _Thread = null;
                        }
                    }
                    break;
                }
                // a late tick is not repeated to catch up
                next = Math.Max(next + Math.Max(Period, 1), clock.ElapsedMilliseconds);
            }
        }

        private void OnTick()
        {
            EventHandler handler = Tick;
            if (handler == null)
            {
                return;
            }
            ISynchronizeInvoke sync = SynchronizingObject;
            if (sync != null && sync.InvokeRequired)
            {
                sync.BeginInvoke(handler, new object[] { this, EventArgs.Empty });
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
