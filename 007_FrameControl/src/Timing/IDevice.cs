/*
 * Contract for a disposable device that raises BufferFinished, exposes a handle, and holds an
 * ISynchronizeInvoke object callers can set.
 */
#region Using Statements
using System;
using System.ComponentModel;
#endregion

namespace FrameControl.Timing
{
    public interface IDevice:IDisposable
    {
        event EventHandler<BufferFinishedEventArgs> BufferFinished;

        void Close();
        void Reset();
        int Handle { get; }
        ISynchronizeInvoke SynchronizingObject { get; set; }
    }
}
