/*
 * Resizes 8-bit BGRA frames on a GPU through OpenCL, with every size fixed when the object is
 * built. The constructor opens an environment on a GPU of the platform matching the wildcard,
 * makes one input and one output 2D image, and compiles the image_scaling kernel. Resize chains
 * upload, kernel and download on the first command queue through events. It stores the
 * milliseconds spent on each stage in the Stat fields. Each call must pass arrays that match the
 * constructor's sizes, and Dispose frees the images, kernel and environment.
 */
using System;
using System.Diagnostics;
using OpenCL.Net;
using OpenCL.Net.Extensions;
using Environment = OpenCL.Net.Environment;

namespace EvlaRen
{
    /// <summary>
    /// Resize Test Kernel
    /// </summary>
    public class OpenCL_Resize
    {
        /// <summary>
        /// The write and kernel launch are not blocking, so these two times cover only enqueueing.
        /// Stat_ReceiveTime waits on the read, so it also takes in any device work still pending.
        /// </summary>
        public int Stat_TransferTime;
        public int Stat_ExecuteTime;
        public int Stat_ReceiveTime;
        private Environment env;
        private Resize2.image_scaling kernel;
        private int Width;
        private int Height;
        private int ResizedWidth;
        private int ResizedHeight;
        private IMem inputImage2DBuffer;
        private IMem outputImage2DBuffer;
        private IntPtr[] originPtr;
        private IntPtr[] regionPtrInput;
        private IntPtr[] regionPtrOutput;
        /// <summary>
        /// Prepare a new Resize Object that executed on Intel HW through OpenCL if available
        /// </summary>
        public OpenCL_Resize(int Width, int Height, int ResizedWidth, int ResizedHeight, string platformWildcard = "*Intel*")
        {
            env = CLExtensions.CreateCLEnvironment(platformWildcard, DeviceType.Gpu, CommandQueueProperties.None);
            this.Width = Width;
            this.Height = Height;
            this.ResizedWidth = ResizedWidth;
            this.ResizedHeight = ResizedHeight;
            // The image is filled from a zeroed host array of Width*Height*4 bytes, one BGRA byte
            // quad per pixel; 640x480 gives 1,228,800 bytes.
            inputImage2DBuffer = Cl.CreateImage2D(env.Context, MemFlags.ReadOnly | MemFlags.CopyHostPtr, new ImageFormat(ChannelOrder.BGRA, ChannelType.Unorm_Int8), new IntPtr(Width), new IntPtr(Height), IntPtr.Zero, new byte[Width * Height * 4], out ErrorCode clError);
            CheckError(clError, "CreateImage2D(input)");
            outputImage2DBuffer = Cl.CreateImage2D(env.Context, MemFlags.WriteOnly | MemFlags.CopyHostPtr, new ImageFormat(ChannelOrder.BGRA, ChannelType.Unorm_Int8), new IntPtr(ResizedWidth), new IntPtr(ResizedHeight), IntPtr.Zero, new byte[ResizedWidth * ResizedHeight * 4], out clError);
            CheckError(clError, "CreateImage2D(output)");
            originPtr = new IntPtr[] { (IntPtr)0, (IntPtr)0, (IntPtr)0 };
            // A depth of 1 makes the region a single 2D slice, covering the whole input image from
            // the zero origin.
            regionPtrInput = new IntPtr[] { (IntPtr)Width, (IntPtr)Height, (IntPtr)1 };
            regionPtrOutput = new IntPtr[] { (IntPtr)ResizedWidth, (IntPtr)ResizedHeight, (IntPtr)1 };
            kernel = new Resize2.image_scaling(env.Context);
            // Compiles the kernel once, so each call to Resize only enqueues work.
            kernel.Compile();
        }
        /// <summary>
        /// Resize a given image into a new resized image using cross-platform GPU operations.
        /// </summary>
        public void Resize(byte[] ImageData, ref byte[] ResizedImageData)
        {
            Event clevent;
            Stopwatch p = new Stopwatch();
            p.Start();
            // Bool.False makes this an asynchronous write. Its event, clevent, is the dependency
            // handed to the kernel launch below.
            ErrorCode error = Cl.EnqueueWriteImage(env.CommandQueues[0], inputImage2DBuffer, Bool.False, originPtr, regionPtrInput, IntPtr.Zero, IntPtr.Zero, ImageData, 0, null, out clevent);
            CheckError(error, "EnqueueWriteImage");
            p.Stop();
            Stat_TransferTime = (int)p.ElapsedMilliseconds;
            p.Restart();
            // Runs over the resized dimensions only. Through waitFor it starts after the upload,
            // and its event in turn gates the read.
            Event KernelEvent = kernel.EnqueueRun(env.CommandQueues[0], inputImage2DBuffer, outputImage2DBuffer, (uint)ResizedWidth, (uint)ResizedHeight, (uint)ResizedWidth, (uint)ResizedHeight, 1, 0, 0, 0, waitFor: clevent);
            // The kernel was already enqueued with this event as its dependency, so the host
            // handle can be released here.
            clevent.Dispose();
            p.Stop();
            Stat_ExecuteTime = (int)p.ElapsedMilliseconds;
            p.Restart();
            // Reads the whole output region into ResizedImageData, which must hold
            // ResizedWidth*ResizedHeight*4 bytes. Its wait list has one entry, the kernel event.
            error = Cl.EnqueueReadImage(env.CommandQueues[0], outputImage2DBuffer, Bool.False, originPtr, regionPtrOutput, IntPtr.Zero, IntPtr.Zero, ResizedImageData, 1, new Event[] { KernelEvent }, out clevent);
            KernelEvent.Dispose();
            // Blocks until the read, and with it the kernel and upload ahead of it, has completed.
            clevent.Wait();
            CheckError(error, "EnqueueReadImage");
            p.Stop();
            Stat_ReceiveTime = (int)p.ElapsedMilliseconds;
        }
        /// <summary>
        /// CheckError() will check the given ErrorCode and throw if the called function failed. Used during all calls into the OpenCL DLL interface.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="currentLocation"></param>
        private static void CheckError(ErrorCode error, string currentLocation)
        {
            // Adds the OpenCL error code name to the message.
            if (error != ErrorCode.Success) { throw new Exception("OpenCL Error: Could not perform function '" + currentLocation + "'\n\nError Code: " + error.ToString()); }
        }

        #region [ Dispose ]
        /// <summary>
        /// Destructor. 
        /// </summary>
        ~OpenCL_Resize() { kernel = null; }
        /// <summary>
        /// Dispose the resizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Performs custom disposal logic
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Frees the device images before the environment that owns their context.
                inputImage2DBuffer.Dispose();
                outputImage2DBuffer.Dispose();
                kernel.Kernel.Dispose();
                env.Dispose();
            }
            // The kernel reference is dropped on both the dispose and non-dispose paths.
            kernel = null;
        }
        #endregion
    }
}
