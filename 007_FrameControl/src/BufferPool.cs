/*
 * Hands out reusable frame buffers sized to the sign, doubling both dimensions when virtual pixels
 * are on. GetBuffer takes a queued buffer or creates a new one and hooks its BufferFree event, and
 * a freed buffer goes back on the queue for reuse. The queue is locked on both sides because
 * buffers can be freed while others are being taken.
 */
using System;
using System.Collections.Generic;

namespace FrameControl
{
    public class BufferPool
    {
        private int Width;
        private int Height;
        private Queue<VPBuffer> qBuffers;
        private SignSettingsData Settings;
        public BufferPool(SignSettingsData Settings)
        {
            this.Settings = Settings;
            this.Width = Settings.PixelWidth;
            this.Height = Settings.PixelHeight;
            // The size is fixed here: a 96 by 48 sign with virtual pixels gives 192 by 96 buffers,
            // and later settings changes do not resize the pool.
            if (Settings.LiveSignSettings != null)
            {
                if (Settings.LiveSignSettings.VirtualPixel == true)
                {
                    this.Width = Settings.PixelWidth * 2;
                    this.Height = Settings.PixelHeight * 2;
                }
            }
            qBuffers = new Queue<VPBuffer>();
        }


        public VPBuffer GetBuffer(string Source)
        {
            VPBuffer buff = null;
            lock (qBuffers)
            {
                if (qBuffers.Count > 0)
                {
                    buff = qBuffers.Dequeue();
                }
            }

            // Only newly created buffers subscribe to BufferFree; recycled ones already are, so
            // the handler is attached once per buffer.
            if (buff == null)
            {
                buff = new VPBuffer(this.Width, this.Height);
                buff.BufferFree += new EventHandler(ReturnBuffer_BufferFree);
                Settings.LiveSignSettings.Messages.AddVerboseMessage("Creating Frame Buffer: " + Source);
            }
            buff.InMainPipeline = true;
            return buff;
        }



        void ReturnBuffer_BufferFree(object sender, EventArgs e)
        {
            VPBuffer buff = sender as VPBuffer;
            if (buff != null)
            {
                lock(qBuffers)
                {
                    qBuffers.Enqueue(buff);
                }
            }
        }
    }
}
