/*
 * Wraps an OpenCL kernel that fills a destination 2D image by sampling a source image, one
 * work-item per destination pixel, using normalized coordinates and linear filtering. The private
 * run method binds the source, destination, WIDTH and HEIGHT, then enqueues the kernel over the
 * given work sizes. The Run overloads wait for completion, and the EnqueueRun overloads return the
 * event instead. ResizerTest uses the three-dimensional EnqueueRun, passing the output size both
 * as WIDTH/HEIGHT and as the global size.
 */
using System;
using OpenCL.Net;
using OpenCL.Net.Extensions;


namespace Resize2
{
    public class image_scaling : KernelWrapperBase
    {
        public image_scaling(Context context) : base(context) { }

        protected override string KernelPath { get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"OpenCL\Resize2.cl"); } }

        protected override string OriginalKernelPath { get { return @"C:\Users\developer\documents\visual studio 2013\Projects\EvlaRen\EvlaRen\OpenCL\Resize2.cl"; } }

        protected override string KernelSource
        {
            get
            {
                // Each work-item divides its integer coordinate by (WIDTH, HEIGHT) to get a 0..1
                // position in the source, whatever the source size. With WIDTH 200, x = 100 maps
                // to 0.5, the horizontal middle of the source. The sampler uses CLK_ADDRESS_NONE,
                // so positions are not clamped; WIDTH and HEIGHT must match the global size for
                // coordinates to stay inside 0..1.
                return "const sampler_t SMPL_PREF = CLK_NORMALIZED_COORDS_TRUE |\r\n                            CLK_FILTER_LINEAR |\r\n       " +
"                     CLK_ADDRESS_NONE ;\r\n\r\n__kernel void image_scaling(__read_only  image2d_t src_img,__write_only image2d_t dest_img,uint WIDTH,uint HEIGHT)\r\n{\r\n" +
"    int2       coor = (int2)( get_global_id(0), get_global_id(1) );\r\n    float2 normCoor = convert_float2(coor) / (float2)( WIDTH, HEIGHT );\r\n    float4    color = read_im" +
"agef( src_img, SMPL_PREF, normCoor );\r\n    \r\n    write_imagef( dest_img, coor, color );\r\n}\r\n";
            }
        }

        protected override string KernelName { get { return "image_scaling"; } }


        private Event run(CommandQueue commandQueue, IMem src_img, IMem dest_img, UInt32 WIDTH, UInt32 HEIGHT, UInt32 globalWorkSize0, UInt32 globalWorkSize1 = 0, UInt32 globalWorkSize2 = 0, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            // Indices 0 to 3 follow the order of the kernel signature. Values persist on the
            // shared Kernel object, so every launch binds all four again.
            Cl.SetKernelArg(Kernel, 0, src_img);
            
            Cl.SetKernelArg(Kernel, 1, dest_img);
            
            // UInt32 matches the size of the kernel's uint parameter.
            Cl.SetKernelArg(Kernel, 2, WIDTH);
            
            Cl.SetKernelArg(Kernel, 3, HEIGHT);
            
            Event eventsResult;
            // A null wait list is passed when no events are given, since OpenCL rejects a non-null
            // list with a count of zero.
            ErrorCode error = Cl.EnqueueNDRangeKernel(commandQueue, Kernel, GetWorkDimension(globalWorkSize0, globalWorkSize1, globalWorkSize2), null, GetWorkSizes(globalWorkSize0, globalWorkSize1, globalWorkSize2), GetWorkSizes(localWorkSize0, localWorkSize1, localWorkSize2), (uint)waitFor.Length, (waitFor.Length == 0) ? null : waitFor, out eventsResult);
            Cl.Check(error);
            return eventsResult;
        }

        #region run variants

        /// <summary>
        /// Blocking variant: waits on the kernel's event before returning, so dest_img is complete
        /// afterwards.
        /// </summary>
        public void Run(CommandQueue commandQueue, IMem src_img, IMem dest_img, UInt32 WIDTH, UInt32 HEIGHT, UInt32 globalWorkSize, UInt32 localWorkSize = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, src_img, dest_img, WIDTH, HEIGHT, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);

            eventResult.Wait();
        }

        public Event EnqueueRun(CommandQueue commandQueue, IMem src_img, IMem dest_img, UInt32 WIDTH, UInt32 HEIGHT, UInt32 globalWorkSize, UInt32 localWorkSize = 0, params Event[] waitFor)
        {
            return run(commandQueue, src_img, dest_img, WIDTH, HEIGHT, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
        }

        public void Run(CommandQueue commandQueue, IMem src_img, IMem dest_img, UInt32 WIDTH, UInt32 HEIGHT, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, src_img, dest_img, WIDTH, HEIGHT, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
            
            eventResult.Wait();
        }

        public Event EnqueueRun(CommandQueue commandQueue, IMem src_img, IMem dest_img, UInt32 WIDTH, UInt32 HEIGHT, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, params Event[] waitFor)
        {
            return run(commandQueue, src_img, dest_img, WIDTH, HEIGHT, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
        }

        public void Run(CommandQueue commandQueue, IMem src_img, IMem dest_img, UInt32 WIDTH, UInt32 HEIGHT, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 globalWorkSize2, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, src_img, dest_img, WIDTH, HEIGHT, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
            
            eventResult.Wait();
        }

        /// <summary>
        /// ResizerTest calls this with a global size of width x height x 1. It returns before the
        /// kernel finishes.
        /// </summary>
        public Event EnqueueRun(CommandQueue commandQueue, IMem src_img, IMem dest_img, UInt32 WIDTH, UInt32 HEIGHT, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 globalWorkSize2, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            return run(commandQueue, src_img, dest_img, WIDTH, HEIGHT, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
        }
        #endregion
    }
}
