/*
 * Turns incoming frames into finished sign images through an OpenCL kernel and hands them out
 * double-buffered. The constructor sizes two VPBitmap buffers and a FrameHelper from the sign
 * settings, builds a 65536-entry inverse gamma table, and tries NVIDIA, then Intel OpenCL devices.
 * Each ProcessFrame overload turns its input into bytes, runs the kernel into the working buffer,
 * swaps buffers and raises FrameReady with the finished one. A lock-guarded busy flag lets one
 * frame through at a time. A stopwatch averages processing time over blocks of 60 frames into
 * OutputStatus.
 */
using System;

using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;

using LI = System.Runtime.InteropServices;
using EvlaRen;


namespace FrameControl.Timing
{
    public class DriverOutput
    {
        SignSettingsData ssd;
        Stopwatch swProcessTimer;
        double TotalFrameProcessTime;
        double FramesToAverage;
        int FramesProcessedCount;
        public int FramesDropped { get; private set; }
        public int FramesOut { get; private set; }

        public string OutputStatus { get; private set; }
        public string RenderMode { get; private set; }
        public double AverageFrameProcessTime { get; private set; }

        OpenCL_V12 OpenCL;

        FrameHelper framehelper;
        VPBitmap vpWorkingBuffer;
        VPBitmap vpDoneBuffer;

        byte[] bWorkingBuffer;

        
        /// <summary>
        /// Single-element array that is both the busy flag and the lock object shared by
        /// RequestFrameProcess and FireFrameReady.
        /// </summary>
        bool[] FrameInProcess;


        public event EventHandler FrameReady;

        public DriverOutput(SignSettingsData settings)
        {
            ssd = settings;
            Init();
            
        }

        

        void Init()
        {
            OutputStatus = "Render Time: calculating";
            FrameInProcess = new bool[1];
            FrameInProcess[0] = false;
            FramesToAverage = 60.0;
            FramesProcessedCount = 0;
            swProcessTimer = new Stopwatch();

           
            vpWorkingBuffer = new VPBitmap(ssd.PixelWidth, ssd.PixelHeight);
            vpDoneBuffer = new VPBitmap(ssd.PixelWidth, ssd.PixelHeight);

            // The kernel writes into this array, so it must follow whichever VPBitmap is currently
            // the working buffer; SwapBuffers re-fetches it.
            bWorkingBuffer =  vpWorkingBuffer.GetRawData();

            
            // With virtual pixels the helper works at twice the width and height, matching the
            // scaled size handed to the kernel.
            if (ssd.LiveSignSettings.VirtualPixel)
            {
                framehelper = new FrameHelper(ssd.PixelWidth * 2, ssd.PixelHeight * 2, 2.3, ssd.aod.iDimmerMax,ssd.aod.iDimmerMinimum, ssd.aod.DimmerReportedMax, ssd.aod.DimmerReportedMin);
           
            }
            else
            {
                framehelper = new FrameHelper(ssd.PixelWidth * 1, ssd.PixelHeight * 1, 2.3, ssd.aod.iDimmerMax, ssd.aod.iDimmerMinimum, ssd.aod.DimmerReportedMax, ssd.aod.DimmerReportedMin);
            }


            // The byte casts keep only the low 8 bits of the dimmer limits.
            framehelper.MaxPhotocellValue = (byte)ssd.aod.iDimmerMax;
            framehelper.MinPhotocellValue = (byte)ssd.aod.iDimmerMinimum;

            if (ssd.aod.UseOpenCL)
            {
                InitOpenCL();
            }
            else
            {
                RenderMode = "Software";
            }
        }

        private void InitOpenCL()
        {
            // Narrows the helper's gamma table to ushort for the kernel, so values above 65535
            // would wrap. The inverse search below reads indices 0 to 255, so the table needs at
            // least 256 entries.
            uint[] tempGammaLUT = framehelper.i8to16GammaTable;
            ushort[] shortGammaLUT = new ushort[tempGammaLUT.Length];

            for (int i = 0; i < tempGammaLUT.Length; i++)
            {
                shortGammaLUT[i] = (ushort)tempGammaLUT[i];
            }

            byte[] bGammaLutFull = new byte[65536];

            // Builds the inverse table. For each 16-bit level i, j is scanned down from 255 and
            // the scan stops at the first j whose gamma value is at most i, so entry i holds the
            // largest 8-bit input whose gamma output does not exceed i. For example, if entry 128
            // maps to 4000 and entry 129 to 4100, levels 4000 through 4099 map to 128.
            for (int i = 0; i < bGammaLutFull.Length; i++)
            {
                byte val = 0;
                ushort chkval = 0;
                bool bFoundIt = false;
                for (byte j = 255; j >= 0 && !bFoundIt; j--)
                {
                    chkval = shortGammaLUT[j];
                    if (chkval <= i)
                    {
                        val = j;
                        bFoundIt = true;
                    }
                    else
                    {
                        val = j;
                    }
                }

                bGammaLutFull[i] = val;
            }




            int scaledWidth, scaledHeight;
            scaledWidth = ssd.PixelWidth * 2;
            scaledHeight = ssd.PixelHeight * 2;

            // An NVIDIA device is tried first, and an Intel one only if that throws. RenderMode is
            // set right after a successful construction; when both fail it becomes Software and
            // OpenCL stays null.
            try
            {
                OpenCL = new OpenCL_V12(ssd.PixelWidth, ssd.PixelHeight, scaledWidth, scaledHeight, shortGammaLUT, bGammaLutFull, ssd.LiveSignSettings.PixelTable,ssd.LiveSignSettings.VirtualPixel, "*NVIDIA*");
                RenderMode = "OpenCL: NVIDIA";
            }
            catch
            {
                OpenCL = null;
            }
            if (OpenCL == null)
            {
                try
                {
                    OpenCL = new OpenCL_V12(ssd.PixelWidth, ssd.PixelHeight, scaledWidth, scaledHeight, shortGammaLUT, bGammaLutFull, ssd.LiveSignSettings.PixelTable,ssd.LiveSignSettings.VirtualPixel, "*Intel*");
                    RenderMode = "OpenCL: Intel";
                }
                catch (Exception)
                {
                    OpenCL = null;
                    RenderMode = "Software";
                }
            }
        }

        public void Shutdown()
        {
            // Exceptions from disposal are swallowed so shutdown carries on.
            if (OpenCL != null)
            {
                try { OpenCL.Dispose(); }
                catch { }
            }
        }

        public void ProcessFrame(Bitmap Frame)
        {

            // A frame arriving while another is in process is skipped, not queued.
            if (RequestFrameProcess())
            {
                Rectangle rect = new Rectangle(0, 0, Frame.Width, Frame.Height);
                // Copies Stride times Height bytes, so any row padding is included. The bitmap is
                // unlocked before the kernel runs, so it stays locked only for the copy.
                System.Drawing.Imaging.BitmapData bmpData = Frame.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, Frame.PixelFormat);

                IntPtr pNative = bmpData.Scan0;
                int inputFrameBufferLength = bmpData.Stride * Frame.Height;
                byte[] inputFrameBuffer = new byte[inputFrameBufferLength];

                // Copy the RGB values back to the array
                Marshal.Copy(pNative, inputFrameBuffer, 0, inputFrameBufferLength);

                Frame.UnlockBits(bmpData);

                OpenCL.Run(inputFrameBuffer, ref bWorkingBuffer);
                FireFrameReady();
            }

        }

        public void ProcessFrame(int[] Frame)
        {
            if (RequestFrameProcess())
            {
                // The frame is set on the union, and the union's bytes field is what the kernel
                // receives.
                ByteToInArrayUnion FrameUnion = new ByteToInArrayUnion();
                FrameUnion.Ints = Frame;
                byte[] arrFrame = FrameUnion.bytes;
                OpenCL.Run(arrFrame, ref bWorkingBuffer);
                FireFrameReady();
            }
        }


        public void ProcessFrame(uint[] Frame)
        {
            if (RequestFrameProcess())
            {
                ByteToInArrayUnion FrameUnion = new ByteToInArrayUnion();
                FrameUnion.ints = Frame;
                byte[] arrFrame = FrameUnion.bytes;
                OpenCL.Run(arrFrame, ref bWorkingBuffer);
                FireFrameReady();
            }

        }

        public void ProcessFrame(byte[] Frame)
        {
            if (RequestFrameProcess())
            {
                
                OpenCL.Run(Frame, ref bWorkingBuffer);
                FireFrameReady();
            }

        }

        public void ProcessFrame(VPBitmap Frame)
        {
            if (RequestFrameProcess())
            {
                byte[] arrFrame = Frame.GetRawData();
                OpenCL.Run(arrFrame, ref bWorkingBuffer);
                FireFrameReady();
            }

        }

        /// <summary>
        /// Buffers are swapped before FrameReady so subscribers get the image just written. The
        /// busy flag is cleared last, so no other frame starts until the events and timing for this
        /// one are done.
        /// </summary>
        private void FireFrameReady()
        {
            SwapBuffers();
            if (FrameReady != null)
            {
                FrameReady(vpDoneBuffer, new EventArgs());
                
            }
            
            CalculateFrameProcessTime();
            ReportFrameProcessTime();

            lock (FrameInProcess)
            {
                FrameInProcess[0] = false;
            }
        }

        /// <summary>
        /// The freshly written working buffer becomes the done buffer, and the old done buffer is
        /// reused as the next working target, with bWorkingBuffer re-fetched from it.
        /// </summary>
        private void SwapBuffers()
        {
            VPBitmap vpTemp = vpDoneBuffer;
            vpDoneBuffer = vpWorkingBuffer;
            
            bWorkingBuffer = vpTemp.GetRawData();
            vpWorkingBuffer = vpTemp;
        }

        /// <summary>
        /// Claims the busy flag and starts the stopwatch under the lock. Returns false with no side
        /// effects when a frame is already in process.
        /// </summary>
        private bool RequestFrameProcess()
        {
            bool bapproved = false;
            lock (FrameInProcess)
            {
                if (FrameInProcess[0] == false)
                {
                    bapproved = true;
                    FrameInProcess[0] = true;
                    swProcessTimer.Start();
                }
            }
            return bapproved;
        }

        private void CalculateFrameProcessTime()
        {
            swProcessTimer.Stop();
            // ElapsedMilliseconds is a whole number, so time under a millisecond is dropped for
            // each frame.
            TotalFrameProcessTime = TotalFrameProcessTime + swProcessTimer.ElapsedMilliseconds;
            FramesProcessedCount++;
            swProcessTimer.Reset();
        }

        private void ReportFrameProcessTime()
        {
            // Every 60 frames the total is divided by 60 and reset. For example, 600 ms over 60
            // frames gives 10, reported as "Render Time: 10ms". Before the first 60 frames, the
            // status keeps its initial text.
            if (FramesProcessedCount >= FramesToAverage)
            {
                AverageFrameProcessTime = TotalFrameProcessTime / FramesToAverage;
                TotalFrameProcessTime = 0;
                FramesProcessedCount = 0;
                OutputStatus = "Render Time: " + Math.Round(AverageFrameProcessTime,1).ToString() + "ms";
            }
        }
        


    }

    
    
    

}
