using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MessageEditor_WPF
{
    /// <summary>
    /// A monitor's full area and its working area (without the taskbar), in device pixels.
    /// </summary>
    public class MonitorInfo
    {
        public Rect Bounds { get; set; }

        public Rect WorkingArea { get; set; }
    }

    /// <summary>
    /// A display monitor as Windows identifies it.
    /// </summary>
    public class MonitorHandle
    {
        private readonly IntPtr handle;

        internal MonitorHandle(IntPtr handle)
        {
            this.handle = handle;
        }

        public MonitorInfo GetMonitorInfo()
        {
            var info = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf(typeof(NativeMethods.MONITORINFO)) };
            if (!NativeMethods.GetMonitorInfo(handle, ref info))
            {
                throw new InvalidOperationException("No information for this monitor.");
            }
            return new MonitorInfo { Bounds = info.rcMonitor.ToRect(), WorkingArea = info.rcWork.ToRect() };
        }
    }

    public static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public Rect ToRect()
            {
                return new Rect(Left, Top, Right - Left, Bottom - Top);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool MoveWindow(IntPtr hwnd, int x, int y, int width, int height, [MarshalAs(UnmanagedType.Bool)] bool repaint);

        /// <summary>
        /// The monitor the window is on; when it is on none, the fallback decides (none, the
        /// primary or the nearest monitor).
        /// </summary>
        public static MonitorHandle CurrentMonitor(Window window, DefaultMonitor fallback)
        {
            IntPtr monitor = MonitorFromWindow(new WindowInteropHelper(window).Handle, (int)fallback);
            if (monitor == IntPtr.Zero)
            {
                throw new InvalidOperationException("The window is on no monitor.");
            }
            return new MonitorHandle(monitor);
        }

        /// <summary>
        /// Moves and sizes the window to an area given in device pixels, whatever its state.
        /// </summary>
        public static void ForceWindowMove(Window window, Rect area, bool repaint)
        {
            MoveWindow(new WindowInteropHelper(window).Handle, (int)area.X, (int)area.Y, (int)area.Width, (int)area.Height, repaint);
        }
    }
}
