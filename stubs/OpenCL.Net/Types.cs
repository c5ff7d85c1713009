// Stand-in for the OpenCL.Net binding library: the handle types, memory objects, info buffer and
// enums (with only the members 010_EvlaRen names) over the system OpenCL runtime.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenCL.Net
{
    public struct Platform { internal IntPtr Handle; }

    public struct Device { internal IntPtr Handle; }

    public struct Context { internal IntPtr Handle; }

    public struct CommandQueue { internal IntPtr Handle; }

    public struct Program { internal IntPtr Handle; }

    public struct Kernel : IDisposable
    {
        internal IntPtr Handle;

        public void Dispose()
        {
            if (Handle != IntPtr.Zero) { Cl.ReleaseKernel(this); }
            Handle = IntPtr.Zero;
        }
    }

    public struct Event : IDisposable
    {
        internal IntPtr Handle;

        public void Dispose()
        {
            if (Handle != IntPtr.Zero) { Cl.ReleaseEvent(this); }
            Handle = IntPtr.Zero;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ImageFormat
    {
        private ChannelOrder channelOrder;
        private ChannelType channelType;

        public ImageFormat(ChannelOrder channelOrder, ChannelType channelType)
        {
            this.channelOrder = channelOrder;
            this.channelType = channelType;
        }
    }

    /// <summary>
    /// A device buffer or image (cl_mem).
    /// </summary>
    public interface IMem : IDisposable { }

    /// <summary>
    /// A device buffer whose elements are of type T.
    /// </summary>
    public interface IMem<T> : IMem { }

    internal class Mem : IMem
    {
        internal IntPtr Handle;
        // With UseHostPtr the device uses the host array itself, so it stays pinned until Dispose.
        internal GCHandle Pinned;

        public void Dispose()
        {
            if (Handle != IntPtr.Zero) { Cl.ReleaseMemObject(this); }
            Handle = IntPtr.Zero;
            if (Pinned.IsAllocated) { Pinned.Free(); }
        }
    }

    internal class Mem<T> : Mem, IMem<T> { }

    public delegate void ContextNotify(string errInfo, byte[] data, IntPtr cb, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ProgramNotify(Program program, IntPtr userData);

    /// <summary>
    /// The raw bytes of a clGet*Info answer.
    /// </summary>
    public class InfoBuffer
    {
        private readonly byte[] data;

        internal InfoBuffer(byte[] data) { this.data = data; }

        public unsafe T CastTo<T>() where T : unmanaged
        {
            fixed (byte* p = data) { return *(T*)p; }
        }

        public override string ToString()
        {
            int end = Array.IndexOf(data, (byte)0);
            return Encoding.ASCII.GetString(data, 0, end < 0 ? data.Length : end);
        }
    }

    /// <summary>
    /// Unlike the library's full list of codes, any other status from the runtime has no name here:
    /// it still compares unequal to Success, but prints as its bare number.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        InvalidValue = -30,
    }

    [Flags]
    public enum MemFlags : ulong
    {
        ReadWrite = 1 << 0,
        WriteOnly = 1 << 1,
        ReadOnly = 1 << 2,
        UseHostPtr = 1 << 3,
        AllocHostPtr = 1 << 4,
        CopyHostPtr = 1 << 5,
    }

    /// <summary>
    /// Only Default, Cpu and Gpu are named in this stub, while the library also names Accelerator
    /// and All, so an OPENCL_NET_DEVICE_TYPE of All makes Enum.Parse throw here.
    /// </summary>
    [Flags]
    public enum DeviceType : ulong
    {
        Default = 1 << 0,
        Cpu = 1 << 1,
        Gpu = 1 << 2,
    }

    [Flags]
    public enum CommandQueueProperties : ulong
    {
        None = 0,
    }

    public enum ChannelOrder : uint
    {
        RGBA = 0x10B5,
        BGRA = 0x10B6,
    }

    public enum ChannelType : uint
    {
        Unorm_Int8 = 0x10D2,
        Unsigned_Int8 = 0x10DA,
    }

    public enum Bool : uint
    {
        False = 0,
        True = 1,
    }

    public enum DeviceInfo : uint
    {
        ImageSupport = 0x1016,
        Name = 0x102B,
    }

    public enum PlatformInfo : uint
    {
        Name = 0x0902,
    }

    public enum ProgramBuildInfo : uint
    {
        Status = 0x1181,
    }

    public enum BuildStatus : int
    {
        Success = 0,
    }
}
