/*
 * Wraps a one-dimensional OpenCL kernel that writes b[id] = a[id] * scale for each work-item id;
 * for example, a[2] = 1.5 with scale 2 gives b[2] = 3. The private run method binds the three
 * arguments and enqueues the kernel. The public Run overloads block on the resulting event, while
 * the EnqueueRun overloads return it so the caller can wait on it or chain it. The overloads
 * differ only in how many global and local work sizes they accept, and they pass zeros for the
 * rest.
 */
using System;
using OpenCL.Net;
using OpenCL.Net.Extensions;


namespace Kernel
{
    public class doSomething : KernelWrapperBase
    {
        public doSomething(Context context) : base(context) { }

        protected override string KernelPath { get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"OpenCL\Kernel.cl"); } }

        protected override string OriginalKernelPath { get { return @"C:\Users\developer\documents\visual studio 2013\Projects\EvlaRen\EvlaRen\OpenCL\Kernel.cl"; } }

        protected override string KernelSource
        {
            get
            {
                // The kernel text is kept inline, and KernelName matches the __kernel function
                // name declared here. Each work-item handles one element, so a and b need at least
                // as many floats as the global size covers.
                return "__kernel void doSomething(__global float* a," +
"__global float* b," +
"float scale)" +
"\r\n{\r\n    int id = get_global_id(0);\r\n    b[id] = a[id] * scale;\r\n}\r\n\r\n";
            }
        }

        protected override string KernelName { get { return "doSomething"; } }

        private Event run(CommandQueue commandQueue, IMem<float> a, IMem<float> b, float scale, UInt32 globalWorkSize0, UInt32 globalWorkSize1 = 0, UInt32 globalWorkSize2 = 0, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            // Argument values stay set on the shared Kernel object between launches, so all three
            // are bound again on every call, at the indices of the kernel signature.
            Cl.SetKernelArg(Kernel, 0, a);
            
            Cl.SetKernelArg(Kernel, 1, b);

            Cl.SetKernelArg(Kernel, 2, scale);
            
            Event eventsResult;
            // OpenCL needs a null wait list when the event count is zero, hence the empty-array
            // check. The global offset is passed as null.
            ErrorCode error = Cl.EnqueueNDRangeKernel(commandQueue, Kernel, GetWorkDimension(globalWorkSize0, globalWorkSize1, globalWorkSize2), null, GetWorkSizes(globalWorkSize0, globalWorkSize1, globalWorkSize2), GetWorkSizes(localWorkSize0, localWorkSize1, localWorkSize2), (uint)waitFor.Length, (waitFor.Length == 0) ? null : waitFor, out eventsResult);
            Cl.Check(error);
            return eventsResult;
        }

        #region run variants

        /// <summary>
        /// Blocks until the kernel has finished; the event is not handed back to the caller.
        /// </summary>
        public void Run(CommandQueue commandQueue, IMem<float> a, IMem<float> b, float scale, UInt32 globalWorkSize, UInt32 localWorkSize = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, a, b, scale, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);

            eventResult.Wait();
        }

        /// <summary>
        /// Returns as soon as the kernel is queued; the caller must wait on the returned event
        /// before reading b.
        /// </summary>
        public Event EnqueueRun(CommandQueue commandQueue, IMem<float> a, IMem<float> b, float scale, UInt32 globalWorkSize, UInt32 localWorkSize = 0, params Event[] waitFor)
        {
            return run(commandQueue, a, b, scale, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
        }

        public void Run(CommandQueue commandQueue, IMem<float> a, IMem<float> b, float scale, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, a, b, scale, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
            
            eventResult.Wait();
        }

        public Event EnqueueRun(CommandQueue commandQueue, IMem<float> a, IMem<float> b, float scale, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, params Event[] waitFor)
        {
            return run(commandQueue, a, b, scale, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
        }

        public void Run(CommandQueue commandQueue, IMem<float> a, IMem<float> b, float scale, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 globalWorkSize2, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            Event eventResult = run(commandQueue, a, b, scale, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
            
            eventResult.Wait();
        }

        public Event EnqueueRun(CommandQueue commandQueue, IMem<float> a, IMem<float> b, float scale, UInt32 globalWorkSize0, UInt32 globalWorkSize1, UInt32 globalWorkSize2, UInt32 localWorkSize0 = 0, UInt32 localWorkSize1 = 0, UInt32 localWorkSize2 = 0, params Event[] waitFor)
        {
            return run(commandQueue, a, b, scale, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
        }
        #endregion
    }

}
