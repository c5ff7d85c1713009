/*
 * Wraps COM object creation through ole32's CoCreateInstance and declares the CLSCTX class-context
 * flags it takes. CreateTaskbarInstance passes two fixed GUIDs as the class and interface
 * identifiers and hands the result code to Verify. Verify turns an error code into an exception
 * that names the calling method.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace E_ClientCS.Utilities
{
    /// <summary>
    /// Bit flags for COM class contexts; the combined members are ORs of single bits, so CLSCTX_ALL
    /// is 0x1 | 0x4 | 0x10 | 0x2 = 0x17.
    /// </summary>
    [Flags]
    public enum CLSCTX : uint
    {
        CLSCTX_INPROC_SERVER = 0x1,
        CLSCTX_INPROC_HANDLER = 0x2,
        CLSCTX_LOCAL_SERVER = 0x4,
        CLSCTX_INPROC_SERVER16 = 0x8,
        CLSCTX_REMOTE_SERVER = 0x10,
        CLSCTX_INPROC_HANDLER16 = 0x20,
        CLSCTX_RESERVED1 = 0x40,
        CLSCTX_RESERVED2 = 0x80,
        CLSCTX_RESERVED3 = 0x100,
        CLSCTX_RESERVED4 = 0x200,
        CLSCTX_NO_CODE_DOWNLOAD = 0x400,
        CLSCTX_RESERVED5 = 0x800,
        CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
        CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
        CLSCTX_NO_FAILURE_LOG = 0x4000,
        CLSCTX_DISABLE_AAA = 0x8000,
        CLSCTX_ENABLE_AAA = 0x10000,
        CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
        CLSCTX_ACTIVATE_32_BIT_SERVER = 0x40000,
        CLSCTX_ACTIVATE_64_BIT_SERVER = 0x80000,
        CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
        CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
        CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
    }

    public class TaskbarUtilities
    {
        [DllImport("user32.dll")]
        private static extern uint RegisterWindowMessage(string message);

        /// <summary>
        /// LPStruct marshaling passes each Guid by pointer, as the native REFCLSID and REFIID
        /// parameters expect, and the created object comes back as a raw interface pointer.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint CoCreateInstance(
            [MarshalAs(UnmanagedType.LPStruct)] [In] Guid rclsid,
            IntPtr pUnkOuter,
            uint dwClsContext,
            [MarshalAs(UnmanagedType.LPStruct)] [In] Guid riid,
            out IntPtr rReturnedComObject);

        private static Guid CLSID_TaskbarList = new Guid(0x56FDF344, 0xFD6D, 0x11d0, 0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90);
        private static Guid IID_ITaskbarList3 = new Guid(0xea1afb91, 0x9e28, 0x4b86, 0x90, 0xE9, 0x9e, 0x9f, 0x8a, 0x5e, 0xef, 0xaf);

    	private static void Verify(string currentMethod, uint returnValue)
        {
            // A failing HRESULT has its top bit set, which as a uint is at least 0x80000000, so it
            // passes this test; a nonzero success code such as 1 throws as well.
            if (returnValue > 0)
            {
                throw new Exception("Calling method '" + currentMethod + "' returned an error code: " + returnValue);
            }
        }

        public static void CreateTaskbarInstance()
        {
            // CLSCTX_ALL lets COM pick an in-process server, in-process handler, local server or
            // remote server for the object.
            var hr = CoCreateInstance(CLSID_TaskbarList, IntPtr.Zero,
    			(uint)CLSCTX.CLSCTX_ALL, IID_ITaskbarList3,
			    out IntPtr tbInstancePtr);
            Verify("CoCreateInstance", hr);
        }

    	public static void HookProcess(Process process)
    	{
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }
    }
}
