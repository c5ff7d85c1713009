/*
 * Runs a fixed GPU pipeline of up to three kernels on one command queue: a resize, a virtual-pixel
 * step that uses two gamma tables, and a table lookup. The constructor sets the output and source
 * sizes, decides whether resizing is needed and allocates device memory to match. It uploads the
 * gamma and lookup tables once and compiles all three kernels. Run picks one of four paths from
 * IsVirtualPixel and IsResize. Each path writes the source frame, chains its kernels with events
 * and does a blocking read of resultData into the caller's array.
 */
using System;
using OpenCL.Net;
using OpenCL.Net.Extensions;
using Environment = OpenCL.Net.Environment;

namespace EvlaRen
{
    /// <summary>
    /// Resize, virtual pixel, and lookup translation
    /// </summary>
    public class OpenCL_V12 
    {
        /// <summary>
        /// Holds the context and command queues that every buffer and kernel here shares;
        /// CommandQueues[0] carries all the work.
        /// </summary>
        private Environment env;
        private V12_CalcVP.v12_run_calcVP kernelCalcVP;
        private V12_Lookup.v12_run_lookup kernelLookup;
        private V12_Resize.v12_run_resize kernelResize;
        /// <summary>
        /// Only one of sourceData and sourceDataBytes is created. It is a 2D image when resizing,
        /// so the resize kernel can sample it, and a plain byte buffer otherwise.
        /// </summary>
        private IMem sourceData;
        private IMem<byte> sourceDataBytes;
        private IMem<byte> resultData;
        /// <summary>
        /// The gamma tables and lookup table are copied to the device at construction
        /// (CopyHostPtr), so later changes to the caller's arrays do not reach the kernels.
        /// </summary>
        private IMem<byte> g16to8;
        private IMem<ushort> g8to16;
        private IMem<uint> lookup;
        private IMem<byte> tempResizedData;
        private IMem<byte> tempVPData;
        /// <summary>
        /// width and height are the output frame size, while sourceWidth and sourceHeight describe
        /// the incoming frame.
        /// </summary>
        private int width;
        private int height;
        private int sourceWidth;
        private int sourceHeight;
        private IntPtr[] originPtr;
        private IntPtr[] regionPtrInput;
        /// <summary>
        /// Simple flag to determine if resizing will occur
        /// </summary>
        public bool IsResize { get; private set; }
        /// <summary>
        /// Simple flag to determine if virtual pixeling will occur
        /// </summary>
        public bool IsVirtualPixel { get; private set; }
        /// <summary>
        /// Prepare the program for first-run time
        /// </summary>
        public OpenCL_V12(int width, int height, int sourceWidth, int sourceHeight, ushort[] gamma8to16, byte[] gamma16to8, uint[] lookupTable, bool IsVirtualPixel = true, string platformWildcard = "*Intel*")
        {
            env = CLExtensions.CreateCLEnvironment(platformWildcard, DeviceType.Gpu, CommandQueueProperties.None);
            this.IsVirtualPixel = IsVirtualPixel;
            this.width = width;
            this.height = height;
            this.sourceHeight = sourceHeight;
            this.sourceWidth = sourceWidth;
            // With virtual pixel on, the output is expected to be exactly half the source on each
            // axis. For example, a 1920x1080 source with a 960x540 output means no resize, while a
            // 1921x1081 source is resized, as the unresized buffer and row stride are sized from the
            // output. With it off, only equal sizes avoid resizing.
            IsResize = ((width * (IsVirtualPixel ? 2 : 1) != sourceWidth) || (height * (IsVirtualPixel ? 2 : 1) != sourceHeight));
            // volItems is the output pixel count, for example 518,400 for 960x540.
            int volItems = width * height;
            // This is computed from the output size: 960x540 gives 2,073,600.
            int sourceVolInBytes = width * height * 4;
            ErrorCode err;
            ImageFormat pixelFMT = new ImageFormat(ChannelOrder.RGBA, ChannelType.Unorm_Int8);
            // The input image uses the full source dimensions and RGBA Unorm_Int8 channels, so it
            // must match the layout of the frames written later.
            if (IsResize) { sourceData = Cl.CreateImage2D(env.Context, MemFlags.ReadOnly | MemFlags.CopyHostPtr, pixelFMT, new IntPtr(sourceWidth), new IntPtr(sourceHeight), IntPtr.Zero, new byte[sourceWidth * sourceHeight * 4], out err); Cl.Check(err); }
            else { sourceDataBytes = Cl.CreateBuffer(env.Context, MemFlags.ReadOnly | MemFlags.CopyHostPtr, new byte[sourceVolInBytes * 4], out err); }
            // tempResizedData exists only on the resize paths, so Dispose null-checks it.
            if (IsResize) { tempResizedData = Cl.CreateBuffer(env.Context, MemFlags.ReadWrite | MemFlags.CopyHostPtr, new byte[sourceVolInBytes * 4], out err); Cl.Check(err); }
            // Holds the output of the virtual-pixel step, one 4-byte pixel per output pixel, and
            // feeds the lookup kernel.
            tempVPData = Cl.CreateBuffer(env.Context, MemFlags.ReadWrite | MemFlags.CopyHostPtr, new byte[volItems * 4], out err); Cl.Check(err);
            // The final frame is read from here: width*height*4 bytes, for example 2,073,600 for
            // 960x540.
            resultData = Cl.CreateBuffer(env.Context, MemFlags.WriteOnly | MemFlags.CopyHostPtr, new byte[volItems * 4], out err); Cl.Check(err);
            g8to16 = Cl.CreateBuffer(env.Context, MemFlags.ReadOnly | MemFlags.CopyHostPtr, gamma8to16, out err); Cl.Check(err);
            g16to8 = Cl.CreateBuffer(env.Context, MemFlags.ReadOnly | MemFlags.CopyHostPtr, gamma16to8, out err); Cl.Check(err);
            lookup = Cl.CreateBuffer(env.Context, MemFlags.ReadOnly | MemFlags.CopyHostPtr, lookupTable, out err); Cl.Check(err);
            kernelCalcVP = new V12_CalcVP.v12_run_calcVP(env.Context);
            kernelLookup = new V12_Lookup.v12_run_lookup(env.Context);
            kernelResize = new V12_Resize.v12_run_resize(env.Context);
            // Each Compile result is checked, so a kernel that fails to build stops construction
            // with an exception.
            err = kernelCalcVP.Compile(); Cl.Check(err);
            err = kernelLookup.Compile(); Cl.Check(err);
            err = kernelResize.Compile(); Cl.Check(err);
            originPtr = new IntPtr[] { (IntPtr)0, (IntPtr)0, (IntPtr)0 };
            // Used only by the image writes on the resize paths, so it spans the whole source
            // frame.
            regionPtrInput = new IntPtr[] { (IntPtr)sourceWidth, (IntPtr)sourceHeight, (IntPtr)1 };
        }
        /// <summary>
        /// Process the incoming image as a resised, virtually pixeled, and lookup translated image
        /// </summary>
        public void Run(byte[] source, ref byte[] result)
        {
            // Both flags are fixed at construction, so a given instance always takes the same
            // path.
            if (IsVirtualPixel) { if (IsResize) { RunWithResizeWithVP(source, ref result); } else { RunWithoutResizeWithVP(source, ref result); } }
            else { if (IsResize) { RunWithResizeWithoutVP(source, ref result); } else { RunWithoutResizeWithoutVP(source, ref result); } }
        }
        /// <summary>
        /// Process the incoming image as a resised, virtually pixeled, and lookup translated image
        /// </summary>
        private void RunWithResizeWithVP(byte[] source, ref byte[] result)
        {
            Event imageInEvent, resizeImageEvent, calcVPEvent, lookupEvent, byteOutEvent;
            ErrorCode err = Cl.EnqueueWriteImage(env.CommandQueues[0], sourceData, Bool.True, originPtr, regionPtrInput, IntPtr.Zero, IntPtr.Zero, source, 0, null, out imageInEvent); Cl.Check(err);
            // With virtual pixel on, the resize target is twice the output size on each axis. For
            // 960x540 it resizes to 1920x1080, and tempResizedData, sized width*height*16 bytes
            // (8,294,400), holds that RGBA frame exactly.
            resizeImageEvent = kernelResize.EnqueueRun(env.CommandQueues[0], sourceData, tempResizedData, (uint)(this.width * 2), (uint)(this.height * 2), 1, 0, 0, 0, waitFor: imageInEvent);
            // Reduces the doubled frame to width x height with the gamma tables, after the resize
            // event.
            calcVPEvent = kernelCalcVP.EnqueueRun(env.CommandQueues[0], tempResizedData, tempVPData, g8to16, g16to8, (uint)this.width, (uint)this.height, 1, 0, 0, 0, waitFor: resizeImageEvent);
            // Maps each of the width*height output items through the lookup table once the
            // virtual-pixel step has finished.
            lookupEvent = kernelLookup.EnqueueRun(env.CommandQueues[0], tempVPData, resultData, lookup, Convert.ToUInt32(this.width * this.height), 1, 1, 0, 0, 0, waitFor: calcVPEvent);
            // The read's single-entry wait list is the lookup event, and Bool.True makes the call
            // return only once result is filled.
            err = Cl.EnqueueReadBuffer<byte>(env.CommandQueues[0], resultData, Bool.True, result, 1, new Event[] { lookupEvent }, out byteOutEvent);
            // Waits on the read event before checking the error code, so a failed read is reported
            // only after the queue reaches it.
            byteOutEvent.Wait();
            Cl.Check(err);
            // Events are released only after the final wait, when every command that used them has
            // completed.
            imageInEvent.Dispose();
            resizeImageEvent.Dispose();
            calcVPEvent.Dispose();
            lookupEvent.Dispose();
        }
        /// <summary>
        /// Process the incoming image as a virtually pixeled and lookup translated image
        /// </summary>
        private void RunWithoutResizeWithVP(byte[] source, ref byte[] result)
        {
            Event imageInEvent, calcVPEvent, lookupEvent, byteOutEvent;
            // With no resize, the frame is copied as raw bytes. The source must already be in the
            // layout the virtual-pixel kernel expects, twice the output size on each axis.
            ErrorCode err = Cl.EnqueueWriteBuffer<byte>(env.CommandQueues[0], sourceDataBytes, Bool.True, source, 0, null, out imageInEvent); Cl.Check(err);
            calcVPEvent = kernelCalcVP.EnqueueRun(env.CommandQueues[0], sourceDataBytes, tempVPData, g8to16, g16to8, (uint)this.width, (uint)this.height, 1, 0, 0, 0, waitFor: imageInEvent);
            lookupEvent = kernelLookup.EnqueueRun(env.CommandQueues[0], tempVPData, resultData, lookup, Convert.ToUInt32(this.width * this.height), 1, 1, 0, 0, 0, waitFor: calcVPEvent);
            err = Cl.EnqueueReadBuffer<byte>(env.CommandQueues[0], resultData, Bool.True, result, 1, new Event[] { lookupEvent }, out byteOutEvent);
            byteOutEvent.Wait();
            Cl.Check(err);
            imageInEvent.Dispose();
            calcVPEvent.Dispose();
            lookupEvent.Dispose();
        }
        /// <summary>
        /// Process the incoming image as a resised and lookup translated image
        /// </summary>
        private void RunWithResizeWithoutVP(byte[] source, ref byte[] result)
        {
            Event imageInEvent, resizeImageEvent, lookupEvent, byteOutEvent;
            ErrorCode err = Cl.EnqueueWriteImage(env.CommandQueues[0], sourceData, Bool.True, originPtr, regionPtrInput, IntPtr.Zero, IntPtr.Zero, source, 0, null, out imageInEvent); Cl.Check(err);
            // Without virtual pixel, the resize writes straight at the output size and its result
            // goes to the lookup step.
            resizeImageEvent = kernelResize.EnqueueRun(env.CommandQueues[0], sourceData, tempResizedData, (uint)this.width, (uint)this.height, 1, 0, 0, 0, waitFor: imageInEvent);
            lookupEvent = kernelLookup.EnqueueRun(env.CommandQueues[0], tempResizedData, resultData, lookup, Convert.ToUInt32(this.width * this.height), 1, 1, 0, 0, 0, waitFor: resizeImageEvent);
            err = Cl.EnqueueReadBuffer<byte>(env.CommandQueues[0], resultData, Bool.True, result, 1, new Event[] { lookupEvent }, out byteOutEvent);
            byteOutEvent.Wait();
            Cl.Check(err);
            imageInEvent.Dispose();
            resizeImageEvent.Dispose();
            lookupEvent.Dispose();
        }
        /// <summary>
        /// Process the incoming image as a lookup translated image
        /// </summary>
        private void RunWithoutResizeWithoutVP(Byte[] source, ref byte[] result)
        {
            Event imageInEvent, lookupEvent, byteOutEvent;
            ErrorCode err = Cl.EnqueueWriteBuffer<byte>(env.CommandQueues[0], sourceDataBytes, Bool.True, source, 0, null, out imageInEvent); Cl.Check(err);
            // Here the source bytes go straight into the lookup kernel, so the source must already
            // be width x height.
            lookupEvent = kernelLookup.EnqueueRun(env.CommandQueues[0], sourceDataBytes, resultData, lookup, Convert.ToUInt32(this.width * this.height), 1, 1, 0, 0, 0, waitFor: imageInEvent);
            err = Cl.EnqueueReadBuffer<byte>(env.CommandQueues[0], resultData, Bool.True, result, 1, new Event[] { lookupEvent }, out byteOutEvent);
            byteOutEvent.Wait();
            Cl.Check(err);
            imageInEvent.Dispose();
            lookupEvent.Dispose();
        }

        #region [ Dispose ]
        /// <summary>
        /// Destructor.
        /// </summary>
        ~OpenCL_V12()
        {
            // The finalizer only drops references; device objects are freed only through
            // Dispose(true).
            kernelCalcVP = null;
            kernelLookup = null;
            kernelResize = null;
        }
        /// <summary>
        /// Dispose the V12 Image Processer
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
                // Frees the compiled kernels first, then the buffers, and the environment last,
                // because every object belongs to its context.
                OpenCL.Net.Kernel temp = kernelCalcVP.Kernel;
                temp.Dispose();
                temp = kernelLookup.Kernel;
                temp.Dispose();
                kernelResize.Kernel.Dispose();
                g8to16.Dispose();
                g16to8.Dispose();
                lookup.Dispose();
                // Null checks are needed because only one of the two source objects exists,
                // depending on IsResize.
                if (sourceData != null) { sourceData.Dispose(); }
                if (sourceDataBytes != null) { sourceDataBytes.Dispose(); }
                resultData.Dispose();
                if (tempResizedData != null) { tempResizedData.Dispose(); }
                tempVPData.Dispose();
                env.Dispose();
            }
            // The kernel references are cleared whether or not disposing is true.
            kernelCalcVP = null;
            kernelLookup = null;
            kernelResize = null;
        }
        #endregion
    }
}
