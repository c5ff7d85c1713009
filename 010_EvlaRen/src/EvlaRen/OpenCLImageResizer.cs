using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using OpenCL.Net;

namespace EvlaRen
{
    /// <summary>
    /// OpenCL Image Resizer
    /// </summary>
    public class OpenCLImageResizer : IDisposable
    {
        /// <summary>
        /// Kernel, program and context are created once in Setup, reused by every Resize call and
        /// released only in Dispose.
        /// </summary>
        private OpenCL.Net.Kernel kernel { get; set; }
        private Program program { get; set; }
        private Device currentDevice { get; set; }
        private Context context { get; set; }
        /// <summary>
        /// The desired device to be used
        /// <para>If GPU is specified but not found - will attempt to use a CPU instead (and vice versa) when Fallback is set.</para>
        /// </summary>
        public OpenCLDevicePreference DevicePreference { get; private set; }
        /// <summary>
        /// Any messages captured from the operation
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Context notifications for errors or issues
        /// </summary>
        public string ErrorMessageContext { get; private set; }
        /// <summary>
        /// Creates a new instance of the OpenCL Image Resizer for CPUs/GPUs
        /// </summary>
        public OpenCLImageResizer(OpenCLDevicePreference selectDevicePreference)
        {
            DevicePreference = selectDevicePreference;
            // Setup runs inside the constructor, so a missing device or a failed build throws here
            // rather than on the first Resize.
            Setup();
        }
        /// <summary>
        /// CheckError() will check the given ErrorCode and throw if the called function failed. Used during all calls into the OpenCL DLL interface.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="currentLocation"></param>
        private void CheckError(ErrorCode error, string currentLocation)
        {
            // The message carries only the location, not the error code, so callers of Resize see
            // just this text in ErrorMessage.
            if (error != ErrorCode.Success) { throw new Exception("OpenCL Error: Could not perform function '" + currentLocation + "'"); }
        }
        /// <summary>
        /// OpenCL callback event. Will fire whenever the program encounters an issue during setup/execution.
        /// </summary>
        private void ContextNotify(string errInfo, byte[] data, IntPtr cb, IntPtr userData) { ErrorMessageContext = errInfo; }
        /// <summary>
        /// Finds the first device in the list that supports images.
        /// <para>Will return null if nothing can be found.</para>
        /// </summary>
        private Device? FindSupportedDevice(List<Device> deviceList)
        {
            ErrorCode error;
            Device? output = null;
            foreach (Device device in deviceList)
            {
                // Only devices reporting image support can host the Image2D objects that
                // Resize_Unsafe creates.
                bool imageSupport = Cl.GetDeviceInfo(device, DeviceInfo.ImageSupport, out error).CastTo<Bool>() == Bool.True;
                CheckError(error, "GetDeviceInfo(ImageSupport)");
                // Stops at the first match, so list order decides the device when several qualify;
                // an empty list returns null.
                if (imageSupport) { output = device;  break; }                                    
            }
            return output;
        }
        /// <summary>
        /// Setup all necessary program kernels based on the preferred device type that supports IMAGE2D.<para/>
        /// If no compatible device of the preferred type is detected and Fallback is set - we fallback to the other type
        /// </summary>
        private void Setup()
        {
            ErrorCode error;
            List<Device> GPUSupportedDevices = new List<Device>();
            List<Device> CPUSupportedDevices = new List<Device>();
            Platform[] platforms = Cl.GetPlatformIDs(out error);
            CheckError(error, "Setup.GetPlatformIDs");
            foreach (Platform platform in platforms)
            {
                string platformName = Cl.GetPlatformInfo(platform, PlatformInfo.Name, out error).ToString();
                CheckError(error, "Setup.GetPlatformInfo(Name)");
                // GPU and CPU devices from every platform are pooled into two lists, so the chosen
                // device may come from any platform.
                Device[] supportedDevicesByGPU = Cl.GetDeviceIDs(platform, DeviceType.Gpu, out error);
                foreach (Device device in supportedDevicesByGPU)
                {
                    Cl.GetDeviceInfo(device, DeviceInfo.Name, out error).ToString();
                    CheckError(error, "Setup.GetDeviceIDs(" + platformName + ")");
                    GPUSupportedDevices.Add(device);
                }
                Device[] supportedDevicesByCPU = Cl.GetDeviceIDs(platform, DeviceType.Cpu, out error);
                foreach (Device device in supportedDevicesByCPU)
                {
                    CheckError(error, "Setup.GetDeviceIDs(" + platformName + ")");
                    CPUSupportedDevices.Add(device);
                }
            }
            Device? tempDevice;
            // CPU is tested before GPU, so a preference with both flags set searches the CPU list
            // first.
            if (DevicePreference.HasFlag(OpenCLDevicePreference.CPU)) { tempDevice = FindSupportedDevice(CPUSupportedDevices); }
            else if (DevicePreference.HasFlag(OpenCLDevicePreference.GPU)) { tempDevice = FindSupportedDevice(GPUSupportedDevices); }
            else { tempDevice = null; }
            // The other list is tried only when the first search found nothing and Fallback is
            // set. With neither CPU nor GPU set, no list is searched and the next check throws.
            if (tempDevice == null && DevicePreference.HasFlag(OpenCLDevicePreference.Fallback))
            {
                if (DevicePreference.HasFlag(OpenCLDevicePreference.GPU)) { tempDevice = FindSupportedDevice(CPUSupportedDevices); }
                else if (DevicePreference.HasFlag(OpenCLDevicePreference.CPU)) { tempDevice = FindSupportedDevice(GPUSupportedDevices); }
            }
            if (!tempDevice.HasValue) { throw new Exception("Setup - No Supported Hardware Found"); }
            currentDevice = tempDevice.Value;
            int numberOfDevices = 1;
            // The context holds only the chosen device. ContextNotify keeps only the latest driver
            // message in ErrorMessageContext.
            context = Cl.CreateContext(null, Convert.ToUInt32(numberOfDevices), new Device[] { currentDevice }, ContextNotify, IntPtr.Zero, out error);
            CheckError(error, "Setup.CreateContext");

            // The kernel source is an embedded resource, and this name must match its manifest
            // name exactly. A missing resource yields a null stream, and the StreamReader
            // constructor then throws.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvlaRen.OpenCL.resize.cl");
            StreamReader sreader = new StreamReader(stream);
            string resizeImageSource = sreader.ReadToEnd();
            sreader.Close();
            stream.Close();
            sreader.Dispose();
            stream.Dispose();
            program = Cl.CreateProgramWithSource(context, 1, new string[] { resizeImageSource }, null, out error);
            CheckError(error, "CreateProgramWithSource");
            // The program is built for the single chosen device only.
            error = Cl.BuildProgram(program, 1, new Device[] { currentDevice }, string.Empty, null, IntPtr.Zero);
            CheckError(error, "BuildProgram");
            InfoBuffer buildStatus = Cl.GetProgramBuildInfo(program, currentDevice, ProgramBuildInfo.Status, out error);
            CheckError(error, "GetProgramBuildInfo");
            if (buildStatus.CastTo<BuildStatus>() != BuildStatus.Success) { CheckError(error, "GetProgramBuildInfo() - Could not build source"); }
            // This name must match the kernel function in resize.cl.
            kernel = Cl.CreateKernel(program, "resizeImage", out error);
            CheckError(error, "CreateKernel");
        }
        /// <summary>
        /// Resizes an image given the source image data and the desires image width/height
        /// </summary>
        /// <param name="sourceImage">Source image (in bytes) to resize.</param>
        /// <param name="originalWidth">Current image width.</param>
        /// <param name="originalHeight">Current image height.</param>
        /// <param name="resizeWidth">Desired image width.</param>
        /// <param name="resizeHeight">Desired image height.</param>
        /// <param name="destImage">Resized Image.</param>
        /// <returns>
        /// True if the image was resized; otherwise false with ErrorMessage set.
        /// </returns>
        public bool Resize(byte[] sourceImage, int originalWidth, int originalHeight, int resizeWidth, int resizeHeight, out byte[] destImage)
        {
            // On any exception destImage stays null, the message goes to ErrorMessage and false is
            // returned. ErrorMessage is not cleared on success, so it may hold an earlier failure.
            destImage = null;
            try { Resize_Unsafe(sourceImage, originalWidth, originalHeight, resizeWidth, resizeHeight, out destImage); }
            catch (Exception ex) { ErrorMessage = ex.Message; return false; }
            return true;
        }
        /// <summary>
        /// Resizes an image given the source image data and the desires image width/height
        /// </summary>
        /// <param name="sourceImage">Source image (in bytes) to resize.</param>
        /// <param name="originalWidth">Current image width.</param>
        /// <param name="originalHeight">Current image height.</param>
        /// <param name="resizeWidth">Desired image width.</param>
        /// <param name="resizeHeight">Desired image height.</param>
        /// <param name="destImage">Resized Image.</param>
        private void Resize_Unsafe(byte[] sourceImage, int originalWidth, int originalHeight, int resizeWidth, int resizeHeight, out byte[] destImage)
        {
            destImage = null;
            ErrorCode error;
            IMem imageSource, imageDest;
            // Memory-object kernel arguments are passed as handles, so the argument size is the
            // pointer size: 8 bytes in a 64-bit process, 4 in a 32-bit one.
            int pixel = Marshal.SizeOf(typeof(IntPtr));
            // Four bytes per BGRA pixel; for example, a 640x480 output needs 1,228,800 bytes.
            byte[] outImageArray = new byte[resizeWidth * resizeHeight * 4];
            ImageFormat pixelFMT = new ImageFormat(ChannelOrder.BGRA, ChannelType.Unsigned_Int8);
            // sourceImage must hold originalWidth * originalHeight * 4 bytes in BGRA order.
            // Unsigned_Int8 means the kernel reads integer channels rather than normalized floats.
            imageSource = Cl.CreateImage2D(context, MemFlags.ReadOnly | MemFlags.CopyHostPtr, pixelFMT, new IntPtr(originalWidth), new IntPtr(originalHeight), IntPtr.Zero, sourceImage, out error);
            CheckError(error, "CreateImage2D(input)");
            imageDest = Cl.CreateImage2D(context, MemFlags.WriteOnly | MemFlags.CopyHostPtr, pixelFMT, new IntPtr(resizeWidth), new IntPtr(resizeHeight), IntPtr.Zero, outImageArray, out error);
            CheckError(error, "CreateImage2D(output)");
            CheckError(Cl.SetKernelArg(kernel, 0, new IntPtr(pixel), imageSource), "SetKernelArg(0)");
            CheckError(Cl.SetKernelArg(kernel, 1, new IntPtr(pixel), imageDest), "SetKernelArg(1)");
            // A new queue is created for every call and released at the end, so each call pays for
            // queue creation.
            CommandQueue queue = Cl.CreateCommandQueue(context, currentDevice, CommandQueueProperties.None, out error);
            CheckError(error, "CreateCommandQueue");
            Event clevent;
            IntPtr[] originPtr = new IntPtr[] { (IntPtr)0, (IntPtr)0, (IntPtr)0 };
            IntPtr[] regionPtrInput = new IntPtr[] { (IntPtr)originalWidth, (IntPtr)originalHeight, (IntPtr)1 };
            IntPtr[] regionPtrOutput = new IntPtr[] { (IntPtr)resizeWidth, (IntPtr)resizeHeight, (IntPtr)1 };
            // The global size equals the output size, one work item per destination pixel. No
            // local size is passed, so the driver chooses the work-group size.
            IntPtr[] workgroupSizePtr = new IntPtr[] { (IntPtr)resizeWidth, (IntPtr)resizeHeight, (IntPtr)1 };
            // A blocking write, so the source data is on the device before the kernel is enqueued.
            error = Cl.EnqueueWriteImage(queue, imageSource, Bool.True, originPtr, regionPtrInput, IntPtr.Zero, IntPtr.Zero, sourceImage, 0, null, out clevent);
            CheckError(error, "EnqueueWriteImage");
            Cl.ReleaseEvent(clevent);
            error = Cl.EnqueueNDRangeKernel(queue, kernel, 2, null, workgroupSizePtr, null, 0, null, out clevent);
            CheckError(error, "EnqueueNDRangeKernel");
            Cl.ReleaseEvent(clevent);
            // Finish makes the kernel complete before the blocking read, so outImageArray is fully
            // written when it is returned.
            CheckError(Cl.Finish(queue), "Finish");
            error = Cl.EnqueueReadImage(queue, imageDest, Bool.True, originPtr, regionPtrOutput, IntPtr.Zero, IntPtr.Zero, outImageArray, 0, null, out clevent);
            CheckError(error, "EnqueueReadImage");
            Cl.ReleaseEvent(clevent);
            Cl.ReleaseCommandQueue(queue);
            Cl.ReleaseMemObject(imageSource);
            Cl.ReleaseMemObject(imageDest);
            destImage = outImageArray;
        }

        #region [ Dispose ]
        /// <summary>
        /// Dispose the OpenClImageResizer.         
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
                // Releases only what Setup created; queues and images are released inside each
                // Resize_Unsafe call.
                Cl.ReleaseProgram(program);
                Cl.ReleaseKernel(kernel);
                Cl.ReleaseContext(context);
            }
        }
        #endregion
    }
}
