/*
 * Wraps a VPBitmap frame whose raw byte array is pinned, so BufferPTR keeps a fixed address until
 * Dispose. Two flags record whether the main pipeline or the freeze check still holds the buffer,
 * and InUse is true while either is set. Clearing the last held flag raises BufferFree, which
 * tells a subscriber the buffer can be reused.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using FileInterface;

namespace FrameControl
{
    public class VPBuffer : IDisposable
    {
        public VPBitmap Data;
        VPBufferStatus Status;
        public int Width;
        public int Height;

        public GCHandle BufferHandle;
        public IntPtr BufferPTR;

        public event EventHandler BufferFree;

        /// <summary>
        /// Reads both flags without taking the lock on Status.
        /// </summary>
        public bool InUse
        {
            get
            {
                bool Return = false;

                if (Status.InMainPipeline || Status.InFreezeCheck)
                {
                    Return = true;
                }

                return Return;
            }
        }

        public bool InMainPipeline
        {
            get
            {
                return Status.InMainPipeline;
            }
            set
            {
                bool free = false;
                lock (Status)
                {
                    // Only a change from true to false counts as a release, so setting false twice
                    // raises nothing.
                    if (value == false && Status.InMainPipeline == true)
                    {
                        free = true;
                    }
                    Status.InMainPipeline = value;
                    // If the freeze check still holds the buffer, nothing is raised here; the
                    // later clearing of InFreezeCheck raises BufferFree instead.
                    free = free && !Status.InFreezeCheck;
                }
                
                // The event is raised outside the lock, and InUse is checked again, so a flag set
                // by another thread in between stops the event.
                if (free && !InUse && BufferFree != null)
                {
                    BufferFree(this, EventArgs.Empty);
                }
            }
        }

        public bool InFreezeCheck
        {
            get
            {
                return Status.InFreezeCheck;
            }
            set
            {
                bool free = false;
                lock (Status)
                {
                    if(value == false && Status.InFreezeCheck == true)
                    {
                        free = true;
                    }
                    Status.InFreezeCheck = value;
                    // A release counts only if the main pipeline has also let go.
                    free = free && !Status.InMainPipeline;
                }

                if (free && !InUse && BufferFree != null)
                {
                    BufferFree(this, EventArgs.Empty);
                }
            }
        }

        public VPBuffer(int Width, int Height)
        {
            Status = new VPBufferStatus();
            this.Width = Width;
            this.Height = Height;
            Data = new VPBitmap(Width, Height);

            // Need to lock the buffer array down to prevent the garbage collector from moving it
            Byte[] Bits = Data.GetRawData();
            // The pinned handle stops the garbage collector from moving the array, which keeps
            // BufferPTR valid.
            BufferHandle = GCHandle.Alloc(Bits, GCHandleType.Pinned);
            BufferPTR = BufferHandle.AddrOfPinnedObject();

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the Dispose() path frees the handle, and Dispose(false) does nothing.
            if(disposing)
            {
                // Unlock to the buffer for the garbage collector to move around
                BufferHandle.Free();
            }
        }
    }
}
