/*
 * Wraps an OpenCL kernel that resizes by sampling. Each work-item at (outX, outY) in the target
 * reads the source at the normalized position (outX / targetWidth, outY / targetHeight), using
 * linear filtering and clamped addressing, and writes that pixel to the target. The target size is
 * read inside the kernel, so only the two images are bound. The Run overloads wait on the launch
 * event, and the EnqueueRun overloads return it.
 */
using System;

using OpenCL.Net;
using OpenCL.Net.Extensions;


namespace resize
{
    public class resizeImage : KernelWrapperBase
    {
        public resizeImage(Context context) : base(context) { }

        protected override string KernelPath { get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"OpenCL\resize.cl"); } }

        protected override string OriginalKernelPath { get { return @"C:\Users\developer\documents\visual studio 2013\Projects\EvlaRen\EvlaRen\OpenCL\resize.cl"; } }

        protected override string KernelSource
        {
            get
            {
                // The divisor is the target's own width and height, so the global size should
                // equal the target size. For example, a 4-pixel-wide target maps outX 0..3 to 0,
                // 0.25, 0.5 and 0.75 of the source width. With CLK_ADDRESS_CLAMP, positions
                // outside the image return the border color.
                return "const sampler_t samplerIn =\r\n    CLK_NORMALIZED_COORDS_TRUE |\r\n    CLK_ADDRESS_CLAMP |\r\n    CLK_FILTER_LINEAR;\r\n\r\n__kernel void resizeImage(__read_only  image2d_t sourceImage," +
"__write_only image2d_t targetImage)\r\n{\r\n    int w = get_image_width(targetImage);\r\n    int h = get_image_height(targetImage);\r\n\r\n    int outX = get_global_id(0);\r\n    int outY = g" +
"et_global_id(1);\r\n    int2 posOut = {outX, outY};\r\n\r\n    float inX = outX / (float) w;\r\n    float inY = outY / (float) h;\r\n    float2 posIn = (float2) (inX, inY);\r\n\r\n   " +
" float4 pixel = read_imagef(sourceImage, samplerIn, posIn);\r\n    write_imagef(targetImage, posOut, pixel);\r\n}\r\n\r\n";
            }
        }

        protected override string KernelName { get { return "resizeImage"; } }

        private Event run(CommandQueue commandQueue, IMem sourceImage, IMem targetImage, UInt32 globalWorkSize0, UInt32 globalWorkSize1 = 0, UInt32 globalWorkSize2 = 0, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            // There are only two arguments, at indices 0 and 1 of the kernel signature. They stay
            // bound on the shared Kernel object, so each launch sets both again.
            Cl.SetKernelArg(Kernel, 0, sourceImage);
            
            Cl.SetKernelArg(Kernel, 1, targetImage);
            
            Event eventsResult;
            // The work dimension and sizes come from the base helpers. An empty waitFor becomes
            // null, because OpenCL needs a null list when the count is zero.
            ErrorCode error = Cl.EnqueueNDRangeKernel(commandQueue, Kernel, GetWorkDimension(globalWorkSize0, globalWorkSize1, globalWorkSize2), null, GetWorkSizes(globalWorkSize0, globalWorkSize1, globalWorkSize2), GetWorkSizes(localWorkSize0, localWorkSize1, localWorkSize2), (uint)waitFor.Length, (waitFor.Length == 0) ? null : waitFor, out eventsResult);
            Cl.Check(error);
            return eventsResult;
        }

        #region run variants

        public void Run(CommandQueue commandQueue, IMem sourceImage, IMem targetImage, UInt32 globalWorkSize, UInt32 localWorkSize = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, sourceImage, targetImage, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);

            eventResult.Wait();
        }

        public Event EnqueueRun(CommandQueue commandQueue, IMem sourceImage, IMem targetImage, UInt32 globalWorkSize, UInt32 localWorkSize = 0, params Event[] waitFor)
        {
            return run(commandQueue, sourceImage, targetImage, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
        }

        /// <summary>
        /// This is a two-dimensional launch, matching the kernel's use of global ids 0 and 1. Pass
        /// the target width and height as the global sizes.
        /// </summary>
        public void Run(CommandQueue commandQueue, IMem sourceImage, IMem targetImage, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, sourceImage, targetImage, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
            
            eventResult.Wait();
        }

        public Event EnqueueRun(CommandQueue commandQueue, IMem sourceImage, IMem targetImage, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, params Event[] waitFor)
        {
            return run(commandQueue, sourceImage, targetImage, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
        }

        public void Run(CommandQueue commandQueue, IMem sourceImage, IMem targetImage, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 globalWorkSize2, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, sourceImage, targetImage, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
            
            eventResult.Wait();
        }

        /// <summary>
        /// Returns once the kernel is queued; the caller must wait on the event before reading
        /// targetImage.
        /// </summary>
        public Event EnqueueRun(CommandQueue commandQueue, IMem sourceImage, IMem targetImage, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 globalWorkSize2, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            return run(commandQueue, sourceImage, targetImage, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
        }
        #endregion
    }
}
