// Stand-in for the OpenCL.Net binding library: Environment, the extension calls and the base of
// the generated kernel wrappers that 010_EvlaRen uses, over the system OpenCL runtime.
// OPENCL_NET_PLATFORM (a platform name wildcard) and OPENCL_NET_DEVICE_TYPE (Default, Cpu or Gpu),
// when set, take the place of the wildcard and device type that CreateCLEnvironment is given, so
// a machine whose OpenCL matches neither (e.g. Debian's pocl CPU platform) can run the caller.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using OpenCL.Net.Extensions;

namespace OpenCL.Net
{
    /// <summary>
    /// A context over the chosen devices with one command queue per device.
    /// </summary>
    public class Environment : IDisposable
    {
        public Context Context { get; internal set; }
        public CommandQueue[] CommandQueues { get; internal set; }

        public void Dispose()
        {
            foreach (CommandQueue queue in CommandQueues) { Cl.ReleaseCommandQueue(queue); }
            Cl.ReleaseContext(Context);
            CommandQueues = new CommandQueue[0];
        }
    }
}

namespace OpenCL.Net.Extensions
{
    public static class CLExtensions
    {
        public static Environment CreateCLEnvironment(string platformWildcard = "*", DeviceType deviceType = DeviceType.Default, CommandQueueProperties commandQueueProperties = CommandQueueProperties.None)
        {
            platformWildcard = System.Environment.GetEnvironmentVariable("OPENCL_NET_PLATFORM") ?? platformWildcard;
            string type = System.Environment.GetEnvironmentVariable("OPENCL_NET_DEVICE_TYPE");
            if (type != null) { deviceType = (DeviceType)Enum.Parse(typeof(DeviceType), type, true); }
            Regex name = new Regex("^" + Regex.Escape(platformWildcard).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            ErrorCode error;
            Platform[] platforms = Cl.GetPlatformIDs(out error);
            Cl.Check(error);
            foreach (Platform platform in platforms)
            {
                if (!name.IsMatch(Cl.GetPlatformInfo(platform, PlatformInfo.Name, out error).ToString())) { continue; }
                Device[] devices = Cl.GetDeviceIDs(platform, deviceType, out error);
                if (devices.Length == 0) { continue; }
                Context context = Cl.CreateContext(null, (uint)devices.Length, devices, null, IntPtr.Zero, out error);
                Cl.Check(error);
                CommandQueue[] queues = devices.Select(d => Cl.CreateCommandQueue(context, d, commandQueueProperties, out error)).ToArray();
                Cl.Check(error);
                return new Environment { Context = context, CommandQueues = queues };
            }
            throw new Exception("No OpenCL " + deviceType + " device on a platform matching '" + platformWildcard + "'");
        }

        public static IMem<T> CreateBuffer<T>(this Context context, T[] data, MemFlags flags) where T : struct
        {
            ErrorCode error;
            IMem<T> buffer = Cl.CreateBuffer(context, flags | MemFlags.CopyHostPtr, data, out error);
            Cl.Check(error);
            return buffer;
        }

        /// <summary>
        /// Blocking read of length elements (all of array when -1) from the buffer's start into
        /// array at offset, after the given events.
        /// </summary>
        public static void ReadFromBuffer<T>(this CommandQueue queue, IMem<T> buffer, T[] array, int offset = 0, long length = -1, params Event[] waitFor) where T : struct
        {
            Event e;
            ErrorCode error = Cl.ReadBuffer(queue, buffer, offset, length == -1 ? array.Length - offset : length, array, (uint)waitFor.Length, waitFor.Length == 0 ? null : waitFor, out e);
            Cl.Check(error);
            e.Dispose();
        }

        public static void Wait(this Event e, bool dispose = true)
        {
            Cl.Check(Cl.WaitForEvents(1, new Event[] { e }));
            if (dispose) { e.Dispose(); }
        }
    }

    /// <summary>
    /// Base of the generated kernel wrappers: builds KernelSource for the context's devices and
    /// holds the kernel named KernelName.
    /// </summary>
    public abstract class KernelWrapperBase
    {
        private readonly Context context;

        protected KernelWrapperBase(Context context) { this.context = context; }

        public Kernel Kernel { get; private set; }

        protected abstract string KernelPath { get; }
        protected abstract string OriginalKernelPath { get; }
        protected abstract string KernelSource { get; }
        protected abstract string KernelName { get; }

        public ErrorCode Compile()
        {
            ErrorCode error;
            Program program = Cl.CreateProgramWithSource(context, 1, new string[] { KernelSource }, null, out error);
            if (error != ErrorCode.Success) { return error; }
            error = Cl.BuildProgram(program, 0, null, string.Empty, null, IntPtr.Zero);
            if (error == ErrorCode.Success) { Kernel = Cl.CreateKernel(program, KernelName, out error); }
            // The kernel keeps its own reference to the program.
            Cl.ReleaseProgram(program);
            return error;
        }

        /// <summary>
        /// The Intel CPU debugging options have no meaning on other runtimes: builds as Compile.
        /// </summary>
        public ErrorCode CompileForDebugOnIntelCPU() { return Compile(); }

        protected uint GetWorkDimension(uint size0, uint size1, uint size2)
        {
            return size2 != 0 ? 3u : size1 != 0 ? 2u : 1u;
        }

        /// <summary>
        /// The sizes for the work dimension, or null when all are 0 (the runtime then chooses).
        /// </summary>
        protected IntPtr[] GetWorkSizes(uint size0, uint size1, uint size2)
        {
            if (size0 == 0 && size1 == 0 && size2 == 0) { return null; }
            return new IntPtr[] { (IntPtr)size0, (IntPtr)size1, (IntPtr)size2 }.Take((int)GetWorkDimension(size0, size1, size2)).ToArray();
        }
    }
}
