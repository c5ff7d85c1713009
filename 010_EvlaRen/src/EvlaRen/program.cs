/*
 * Runs the VPCalc OpenCL kernel on a GPU over byte image data, using two gamma lookup tables. The
 * constructor creates the environment, device buffers and compiled kernel once. GetVPData then
 * wraps each source array in a temporary buffer, runs the kernel into the shared result buffer,
 * and waits until the result is read into the caller's array. Dispose releases the kernel, buffers
 * and environment.
 */
using System;

using OpenCL.Net;
using OpenCL.Net.Extensions;
using Environment = OpenCL.Net.Environment;

namespace EvlaRen
{
    public class OpenCL_VPTest : IDisposable
    {
        Environment env;
        VPTest.VPCalc kernel;
        IMem<byte> sourceData, resultData, g16to8;
        IMem<ushort> g8to16;
        int width, height;

        public OpenCL_VPTest(int width, int height, ushort[] gamma8to16, byte[] gamma16to8, string platformWildcard = "*Intel*")
        {
            // Creates and initializes Cl environment.
            env = CLExtensions.CreateCLEnvironment(platformWildcard, DeviceType.Gpu, CommandQueueProperties.None);

            this.width = width;
            this.height = height;

            ErrorCode error = ErrorCode.InvalidValue;

            // Allocate space for input data
            sourceData = Cl.CreateBuffer<byte>(env.Context, (MemFlags.ReadOnly | MemFlags.UseHostPtr), new byte[width * height * 4 * 4], out error);
            Cl.Check(error);

            // The result buffer holds width*height*4 bytes, a quarter of sourceData's size; for
            // 2x2 that is 16 bytes against 64.
            resultData = Cl.CreateBuffer<byte>(env.Context, (MemFlags.WriteOnly | MemFlags.UseHostPtr), new byte[width * height * 4], out error);
            Cl.Check(error);

            // CopyHostPtr copies both gamma tables to the device here, so later edits to the
            // caller's arrays have no effect on the kernel.
            g8to16 = Cl.CreateBuffer<ushort>(env.Context, (MemFlags.ReadOnly | MemFlags.CopyHostPtr), gamma8to16, out error);
            Cl.Check(error);

            g16to8 = Cl.CreateBuffer<byte>(env.Context, (MemFlags.ReadOnly | MemFlags.CopyHostPtr), gamma16to8, out error);
            Cl.Check(error);

            kernel = new VPTest.VPCalc(env.Context);
            kernel.Compile();
        }

        public void GetVPData(byte[] Source, ref byte[] result)
        {
            Event eventCalc, eventRead;
            ErrorCode error;

            IMem<byte> srcd = Cl.CreateBuffer<byte>(env.Context, (MemFlags.ReadOnly | MemFlags.UseHostPtr), Source, out error);
            Cl.Check(error);

            // The kernel event is passed as the wait list of the read below, so the read starts
            // only after the calculation finishes.
            eventCalc = kernel.EnqueueRun(env.CommandQueues[0],
                srcd,
                resultData,
                g8to16,
                g16to8,
                (uint)width,
                (uint)height,
                1,
                0,
                0,
                0);

            // Read back data from OpenCL
            error = Cl.EnqueueReadBuffer<byte>(env.CommandQueues[0],
                resultData,
                Bool.False,
                result,
                1,
                new Event[] { eventCalc },
                out eventRead);

            // The read was enqueued non-blocking (Bool.False), so this wait is what guarantees
            // result is filled before returning.
            eventRead.Wait(true);

            eventCalc.Dispose();
            srcd.Dispose();
        }

        ~OpenCL_VPTest()
        {
            kernel = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Native objects are released only when disposing is true; the finalizer path only clears
        /// the kernel reference.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                kernel.Kernel.Dispose();
                g8to16.Dispose();
                g16to8.Dispose();
                sourceData.Dispose();
                resultData.Dispose();
                env.Dispose();
            }
            kernel = null;
        }
    }
}
