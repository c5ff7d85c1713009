/*
 * Resizes an RGBA image on an OpenCL GPU device in one blocking call. It uploads the source bytes
 * into a read-only 2D image, runs the image_scaling kernel with one work-item per output pixel,
 * and reads the output image back into the caller's array. Each step waits for its event before
 * the next one starts, and the images, events and environment are disposed at the end.
 */
using System;

using OpenCL.Net;
using OpenCL.Net.Extensions;
using Kernel;
using Resize2;
using resize;


namespace EvlaRen
{
    public static class ResizerTest
    {
        /// <summary>
        /// Turns a non-success OpenCL code into an exception that names the step, so a failure
        /// points at the call that produced it.
        /// </summary>
        private static void CheckError(ErrorCode error, string currentLocation)
        {
            if (error != ErrorCode.Success)
            {
                throw new Exception("OpenCL Error: Could not perform function '" + currentLocation + "'\n\nError Code: " + error);
            }
        }

        public static void Start(byte[] imageData,ref byte[] result,int originalWidth,int originalHeight,int resizeWidth,int resizeHeight)
        {
            OpenCL.Net.Environment env = CLExtensions.CreateCLEnvironment("*NVidia*", DeviceType.Gpu);
            ErrorCode error;
            
            // Each pixel is four 8-bit channels, and a zero row pitch means tightly packed rows.
            // So imageData needs originalWidth*originalHeight*4 bytes and result needs
            // resizeWidth*resizeHeight*4; for example, 640x480 gives 1,228,800 bytes.
            ImageFormat format = new ImageFormat(ChannelOrder.RGBA, ChannelType.Unsigned_Int8);
            IMem inputImage = Cl.CreateImage2D(env.Context, MemFlags.ReadOnly | MemFlags.AllocHostPtr, format, (IntPtr)originalWidth, (IntPtr)originalHeight, (IntPtr)0, (IntPtr)0, out error); CheckError(error, "CreateImage2D(input)");
            IMem outputImage = Cl.CreateImage2D(env.Context, MemFlags.WriteOnly | MemFlags.AllocHostPtr, format, (IntPtr)resizeWidth, (IntPtr)resizeHeight, (IntPtr)0, (IntPtr)0, out error); CheckError(error, "CreateImage2D(output)");

            OpenCL.Net.Event ev;
            IntPtr[] origin = new IntPtr[] { (IntPtr)0, (IntPtr)0, (IntPtr)0 };
            IntPtr[] origRegion = new IntPtr[] { (IntPtr)originalWidth, (IntPtr)originalHeight, (IntPtr)1 };
            IntPtr[] resRegion = new IntPtr[] { (IntPtr)resizeWidth, (IntPtr)resizeHeight, (IntPtr)1 };

            error = Cl.EnqueueWriteImage(env.CommandQueues[0], (IMem)inputImage, Bool.True, origin, origRegion, (IntPtr)0, (IntPtr)0, imageData, 0, null, out ev);
            Cl.WaitForEvents(1, new OpenCL.Net.Event[] { ev });
            CheckError(error, "EnqueueWriteImage");
            ev.Dispose();
            float scalex = (float)originalWidth / (float)resizeWidth;
            float scaley = (float)originalHeight / (float)resizeHeight;

            image_scaling kernel2 = new image_scaling(env.Context);
            kernel2.Compile();
            // The eight integer arguments bind to the three-dimensional overload. WIDTH and HEIGHT
            // are the output size, the global sizes are resizeWidth x resizeHeight x 1, and all
            // local sizes are zero.
            OpenCL.Net.Event runEvenevt2 =kernel2.EnqueueRun(env.CommandQueues[0], (IMem)inputImage, outputImage, (uint)resizeWidth, (uint)resizeHeight, (uint)resizeWidth, (uint)resizeHeight, 1, 0, 0, 0);
            Cl.WaitForEvents(1, new OpenCL.Net.Event[] { runEvenevt2 });

             error = Cl.EnqueueReadImage( env.CommandQueues[0], (IMem)outputImage,  Bool.True, origin,resRegion,(IntPtr)0,(IntPtr)0, result, 0, null, out ev);
             Cl.WaitForEvents(1, new OpenCL.Net.Event[] { ev });
             CheckError(error, "EnqueueReadImage"); ev.Dispose();

             // Memory objects are released only after the blocking read has filled result; the
             // environment goes last because it owns the context and queue.
             inputImage.Dispose();
            outputImage.Dispose();
            runEvenevt2.Dispose();
             
            env.Dispose();
        }
    }
}
