// Stand-in for the OpenCL.Net binding library: the Cl calls 010_EvlaRen makes, each handing on to
// the system OpenCL runtime through DllImport("OpenCL") (libOpenCL.so from ocl-icd on Debian).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenCL.Net
{
    public static class Cl
    {
        private const string Lib = "OpenCL";

        // Callbacks handed to the runtime must outlive the objects they were given to.
        private static readonly List<Delegate> callbacks = new List<Delegate>();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeContextNotify(IntPtr errInfo, IntPtr data, IntPtr cb, IntPtr userData);

        public static void Check(ErrorCode error)
        {
            if (error != ErrorCode.Success) { throw new Exception("OpenCL error " + error); }
        }

        public static Platform[] GetPlatformIDs(out ErrorCode error)
        {
            uint count;
            error = clGetPlatformIDs(0, null, out count);
            Platform[] platforms = new Platform[count];
            if (error == ErrorCode.Success && count > 0) { error = clGetPlatformIDs(count, platforms, out count); }
            return platforms;
        }

        public static InfoBuffer GetPlatformInfo(Platform platform, PlatformInfo paramName, out ErrorCode error)
        {
            UIntPtr size;
            error = clGetPlatformInfo(platform.Handle, (uint)paramName, UIntPtr.Zero, null, out size);
            byte[] data = new byte[(int)size];
            if (error == ErrorCode.Success) { error = clGetPlatformInfo(platform.Handle, (uint)paramName, size, data, out size); }
            return new InfoBuffer(data);
        }

        public static Device[] GetDeviceIDs(Platform platform, DeviceType deviceType, out ErrorCode error)
        {
            uint count;
            error = clGetDeviceIDs(platform.Handle, (ulong)deviceType, 0, null, out count);
            Device[] devices = new Device[error == ErrorCode.Success ? count : 0];
            if (devices.Length > 0) { error = clGetDeviceIDs(platform.Handle, (ulong)deviceType, count, devices, out count); }
            return devices;
        }

        public static InfoBuffer GetDeviceInfo(Device device, DeviceInfo paramName, out ErrorCode error)
        {
            UIntPtr size;
            error = clGetDeviceInfo(device.Handle, (uint)paramName, UIntPtr.Zero, null, out size);
            byte[] data = new byte[(int)size];
            if (error == ErrorCode.Success) { error = clGetDeviceInfo(device.Handle, (uint)paramName, size, data, out size); }
            return new InfoBuffer(data);
        }

        public static Context CreateContext(IntPtr[] properties, uint numDevices, Device[] devices, ContextNotify notify, IntPtr userData, out ErrorCode error)
        {
            NativeContextNotify native = null;
            if (notify != null)
            {
                native = (info, data, cb, user) =>
                {
                    byte[] bytes = new byte[(long)cb];
                    if (data != IntPtr.Zero) { Marshal.Copy(data, bytes, 0, bytes.Length); }
                    notify(Marshal.PtrToStringAnsi(info), bytes, cb, user);
                };
                lock (callbacks) { callbacks.Add(native); }
            }
            return new Context { Handle = clCreateContext(properties, numDevices, devices, native, userData, out error) };
        }

        public static CommandQueue CreateCommandQueue(Context context, Device device, CommandQueueProperties properties, out ErrorCode error)
        {
            return new CommandQueue { Handle = clCreateCommandQueue(context.Handle, device.Handle, (ulong)properties, out error) };
        }

        public static IMem<T> CreateBuffer<T>(Context context, MemFlags flags, T[] hostData, out ErrorCode error) where T : struct
        {
            Mem<T> mem = new Mem<T>();
            GCHandle pin = GCHandle.Alloc(hostData, GCHandleType.Pinned);
            IntPtr host = (flags & (MemFlags.UseHostPtr | MemFlags.CopyHostPtr)) != 0 ? pin.AddrOfPinnedObject() : IntPtr.Zero;
            mem.Handle = clCreateBuffer(context.Handle, (ulong)flags, (UIntPtr)(hostData.Length * Marshal.SizeOf(typeof(T))), host, out error);
            Keep(mem, flags, pin);
            return mem;
        }

        public static IMem CreateImage2D(Context context, MemFlags flags, ImageFormat format, IntPtr width, IntPtr height, IntPtr rowPitch, byte[] hostData, out ErrorCode error)
        {
            Mem mem = new Mem();
            GCHandle pin = GCHandle.Alloc(hostData, GCHandleType.Pinned);
            mem.Handle = clCreateImage2D(context.Handle, (ulong)flags, ref format, width, height, rowPitch, pin.AddrOfPinnedObject(), out error);
            Keep(mem, flags, pin);
            return mem;
        }

        public static IMem CreateImage2D(Context context, MemFlags flags, ImageFormat format, IntPtr width, IntPtr height, IntPtr rowPitch, IntPtr hostData, out ErrorCode error)
        {
            return new Mem { Handle = clCreateImage2D(context.Handle, (ulong)flags, ref format, width, height, rowPitch, hostData, out error) };
        }

        private static void Keep(Mem mem, MemFlags flags, GCHandle pin)
        {
            if (mem.Handle != IntPtr.Zero && (flags & MemFlags.UseHostPtr) != 0) { mem.Pinned = pin; }
            else { pin.Free(); }
        }

        public static Program CreateProgramWithSource(Context context, uint count, string[] strings, IntPtr[] lengths, out ErrorCode error)
        {
            return new Program { Handle = clCreateProgramWithSource(context.Handle, count, strings, lengths, out error) };
        }

        public static ErrorCode BuildProgram(Program program, uint numDevices, Device[] devices, string options, ProgramNotify notify, IntPtr userData)
        {
            if (notify != null) { lock (callbacks) { callbacks.Add(notify); } }
            return clBuildProgram(program.Handle, numDevices, devices, options, notify, userData);
        }

        public static InfoBuffer GetProgramBuildInfo(Program program, Device device, ProgramBuildInfo paramName, out ErrorCode error)
        {
            UIntPtr size;
            error = clGetProgramBuildInfo(program.Handle, device.Handle, (uint)paramName, UIntPtr.Zero, null, out size);
            byte[] data = new byte[(int)size];
            if (error == ErrorCode.Success) { error = clGetProgramBuildInfo(program.Handle, device.Handle, (uint)paramName, size, data, out size); }
            return new InfoBuffer(data);
        }

        public static Kernel CreateKernel(Program program, string kernelName, out ErrorCode error)
        {
            return new Kernel { Handle = clCreateKernel(program.Handle, kernelName, out error) };
        }

        public static ErrorCode SetKernelArg(Kernel kernel, uint index, IMem value)
        {
            IntPtr handle = ((Mem)value).Handle;
            return clSetKernelArg(kernel.Handle, index, (UIntPtr)IntPtr.Size, ref handle);
        }

        public static ErrorCode SetKernelArg<T>(Kernel kernel, uint index, IMem<T> value)
        {
            return SetKernelArg(kernel, index, (IMem)value);
        }

        public static ErrorCode SetKernelArg(Kernel kernel, uint index, IntPtr size, IMem value)
        {
            IntPtr handle = ((Mem)value).Handle;
            return clSetKernelArg(kernel.Handle, index, (UIntPtr)(long)size, ref handle);
        }

        public static unsafe ErrorCode SetKernelArg<T>(Kernel kernel, uint index, T value) where T : unmanaged
        {
            return clSetKernelArg(kernel.Handle, index, (UIntPtr)sizeof(T), (IntPtr)(&value));
        }

        public static ErrorCode EnqueueNDRangeKernel(CommandQueue queue, Kernel kernel, uint workDim, IntPtr[] globalWorkOffset, IntPtr[] globalWorkSize, IntPtr[] localWorkSize, uint numEventsInWaitList, Event[] eventWaitList, out Event e)
        {
            return clEnqueueNDRangeKernel(queue.Handle, kernel.Handle, workDim, globalWorkOffset, globalWorkSize, localWorkSize, numEventsInWaitList, eventWaitList, out e);
        }

        // The host arrays below are pinned only for the call, so every transfer is made blocking.
        public static ErrorCode EnqueueReadBuffer<T>(CommandQueue queue, IMem<T> buffer, Bool blockingRead, T[] data, uint numEventsInWaitList, Event[] eventWaitList, out Event e) where T : struct
        {
            // blockingRead is ignored and the read always blocks, unlike OpenCL.Net, which hands
            // the flag on to clEnqueueReadBuffer.
            return ReadBuffer(queue, buffer, 0, data.Length, data, numEventsInWaitList, eventWaitList, out e);
        }

        internal static ErrorCode ReadBuffer<T>(CommandQueue queue, IMem<T> buffer, int offset, long length, T[] data, uint numEventsInWaitList, Event[] eventWaitList, out Event e) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { return clEnqueueReadBuffer(queue.Handle, ((Mem)buffer).Handle, (uint)Bool.True, (UIntPtr)(offset * size), (UIntPtr)(length * size), pin.AddrOfPinnedObject(), numEventsInWaitList, eventWaitList, out e); }
            finally { pin.Free(); }
        }

        public static ErrorCode EnqueueWriteBuffer<T>(CommandQueue queue, IMem<T> buffer, Bool blockingWrite, T[] data, uint numEventsInWaitList, Event[] eventWaitList, out Event e) where T : struct
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            // blockingWrite is ignored and the write always blocks, unlike OpenCL.Net, which hands
            // the flag on to clEnqueueWriteBuffer.
            try { return clEnqueueWriteBuffer(queue.Handle, ((Mem)buffer).Handle, (uint)Bool.True, UIntPtr.Zero, (UIntPtr)(data.Length * Marshal.SizeOf(typeof(T))), pin.AddrOfPinnedObject(), numEventsInWaitList, eventWaitList, out e); }
            finally { pin.Free(); }
        }

        public static ErrorCode EnqueueReadImage(CommandQueue queue, IMem image, Bool blockingRead, IntPtr[] origin, IntPtr[] region, IntPtr rowPitch, IntPtr slicePitch, byte[] data, uint numEventsInWaitList, Event[] eventWaitList, out Event e)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            // blockingRead is ignored here too, so an image read never returns while still
            // pending, unlike OpenCL.Net.
            try { return clEnqueueReadImage(queue.Handle, ((Mem)image).Handle, (uint)Bool.True, origin, region, rowPitch, slicePitch, pin.AddrOfPinnedObject(), numEventsInWaitList, eventWaitList, out e); }
            finally { pin.Free(); }
        }

        public static ErrorCode EnqueueWriteImage(CommandQueue queue, IMem image, Bool blockingWrite, IntPtr[] origin, IntPtr[] region, IntPtr rowPitch, IntPtr slicePitch, byte[] data, uint numEventsInWaitList, Event[] eventWaitList, out Event e)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            // blockingWrite is ignored here too, so an image write never returns while still
            // pending, unlike OpenCL.Net.
            try { return clEnqueueWriteImage(queue.Handle, ((Mem)image).Handle, (uint)Bool.True, origin, region, rowPitch, slicePitch, pin.AddrOfPinnedObject(), numEventsInWaitList, eventWaitList, out e); }
            finally { pin.Free(); }
        }

        public static ErrorCode WaitForEvents(uint numEvents, Event[] eventList) { return clWaitForEvents(numEvents, eventList); }

        public static ErrorCode Finish(CommandQueue queue) { return clFinish(queue.Handle); }

        public static ErrorCode ReleaseEvent(Event e) { return clReleaseEvent(e.Handle); }

        public static ErrorCode ReleaseMemObject(IMem mem) { return clReleaseMemObject(((Mem)mem).Handle); }

        public static ErrorCode ReleaseKernel(Kernel kernel) { return clReleaseKernel(kernel.Handle); }

        public static ErrorCode ReleaseProgram(Program program) { return clReleaseProgram(program.Handle); }

        public static ErrorCode ReleaseCommandQueue(CommandQueue queue) { return clReleaseCommandQueue(queue.Handle); }

        public static ErrorCode ReleaseContext(Context context) { return clReleaseContext(context.Handle); }

        #region [ libOpenCL ]
        [DllImport(Lib)] private static extern ErrorCode clGetPlatformIDs(uint numEntries, [Out] Platform[] platforms, out uint numPlatforms);
        [DllImport(Lib)] private static extern ErrorCode clGetPlatformInfo(IntPtr platform, uint paramName, UIntPtr size, [Out] byte[] value, out UIntPtr sizeRet);
        [DllImport(Lib)] private static extern ErrorCode clGetDeviceIDs(IntPtr platform, ulong deviceType, uint numEntries, [Out] Device[] devices, out uint numDevices);
        [DllImport(Lib)] private static extern ErrorCode clGetDeviceInfo(IntPtr device, uint paramName, UIntPtr size, [Out] byte[] value, out UIntPtr sizeRet);
        [DllImport(Lib)] private static extern IntPtr clCreateContext(IntPtr[] properties, uint numDevices, Device[] devices, NativeContextNotify notify, IntPtr userData, out ErrorCode error);
        [DllImport(Lib)] private static extern IntPtr clCreateCommandQueue(IntPtr context, IntPtr device, ulong properties, out ErrorCode error);
        [DllImport(Lib)] private static extern IntPtr clCreateBuffer(IntPtr context, ulong flags, UIntPtr size, IntPtr hostPtr, out ErrorCode error);
        [DllImport(Lib)] private static extern IntPtr clCreateImage2D(IntPtr context, ulong flags, ref ImageFormat format, IntPtr width, IntPtr height, IntPtr rowPitch, IntPtr hostPtr, out ErrorCode error);
        [DllImport(Lib)] private static extern IntPtr clCreateProgramWithSource(IntPtr context, uint count, string[] strings, IntPtr[] lengths, out ErrorCode error);
        [DllImport(Lib)] private static extern ErrorCode clBuildProgram(IntPtr program, uint numDevices, Device[] devices, string options, ProgramNotify notify, IntPtr userData);
        [DllImport(Lib)] private static extern ErrorCode clGetProgramBuildInfo(IntPtr program, IntPtr device, uint paramName, UIntPtr size, [Out] byte[] value, out UIntPtr sizeRet);
        [DllImport(Lib)] private static extern IntPtr clCreateKernel(IntPtr program, string kernelName, out ErrorCode error);
        [DllImport(Lib)] private static extern ErrorCode clSetKernelArg(IntPtr kernel, uint index, UIntPtr size, ref IntPtr value);
        [DllImport(Lib)] private static extern ErrorCode clSetKernelArg(IntPtr kernel, uint index, UIntPtr size, IntPtr value);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueNDRangeKernel(IntPtr queue, IntPtr kernel, uint workDim, IntPtr[] globalWorkOffset, IntPtr[] globalWorkSize, IntPtr[] localWorkSize, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueReadBuffer(IntPtr queue, IntPtr buffer, uint blocking, UIntPtr offset, UIntPtr size, IntPtr ptr, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueWriteBuffer(IntPtr queue, IntPtr buffer, uint blocking, UIntPtr offset, UIntPtr size, IntPtr ptr, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueReadImage(IntPtr queue, IntPtr image, uint blocking, IntPtr[] origin, IntPtr[] region, IntPtr rowPitch, IntPtr slicePitch, IntPtr ptr, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueWriteImage(IntPtr queue, IntPtr image, uint blocking, IntPtr[] origin, IntPtr[] region, IntPtr rowPitch, IntPtr slicePitch, IntPtr ptr, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clWaitForEvents(uint numEvents, Event[] eventList);
        [DllImport(Lib)] private static extern ErrorCode clFinish(IntPtr queue);
        [DllImport(Lib)] private static extern ErrorCode clReleaseEvent(IntPtr e);
        [DllImport(Lib)] private static extern ErrorCode clReleaseMemObject(IntPtr mem);
        [DllImport(Lib)] private static extern ErrorCode clReleaseKernel(IntPtr kernel);
        [DllImport(Lib)] private static extern ErrorCode clReleaseProgram(IntPtr program);
        [DllImport(Lib)] private static extern ErrorCode clReleaseCommandQueue(IntPtr queue);
        [DllImport(Lib)] private static extern ErrorCode clReleaseContext(IntPtr context);
        #endregion
    }
}
