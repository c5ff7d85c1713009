/*
 * Runs one OpenCL kernel on an Intel device over two 1024-float buffers, then reads the second
 * buffer back into a host array.
 */
using System;
using System.Linq;
using OpenCL.Net;
using OpenCL.Net.Extensions;

namespace EvlaRen
{
    public static class OpenCLTest
    {
        private const int ArrayLength = 1024;

        static Func<int, float> createData;

        static Func<int, float> createData2;

        public static void Start()
        {
            // The platform name is matched against the wildcard pattern.
            OpenCL.Net.Environment environment = CLExtensions.CreateCLEnvironment("*Intel*", DeviceType.Default);

            Random rnd = new Random();

            // Every element gets a constant, 0.5 here and 0.8 below, not a random value.
            float[] in0 = Enumerable.Range(0, ArrayLength).Select(i => 0.5F).ToArray();
            float[] in1 = Enumerable.Range(0, ArrayLength).Select(i => 0.8F).ToArray();
            IMem<float> buffIn0 = environment.Context.CreateBuffer(in0, MemFlags.ReadOnly);
            IMem<float> buffIn1 = environment.Context.CreateBuffer(in1, MemFlags.WriteOnly);

            var k = new Kernel.doSomething(environment.Context);
            k.CompileForDebugOnIntelCPU();

            Event task = k.EnqueueRun(environment.CommandQueues[0], buffIn0, buffIn1, 10.0F, ArrayLength, 0, new Event[] { });

            float[] outf = new float[ArrayLength];
            // Passing the kernel's event makes the read wait until that run finishes, so outf
            // holds its results.
            CLExtensions.ReadFromBuffer(environment.CommandQueues[0], buffIn1, outf, 0, -1, task);

            // Disposed only after the read, which still uses its command queue.
            environment.Dispose();
        }
    }
}
