/*
 * Shows frames in a borderless WPF window that runs on its own STA thread with its own dispatcher.
 * Start creates that thread once. The thread builds the window and a WriteableBitmap filled with
 * opaque black, then pumps messages until Stop or the window closing shuts the dispatcher down.
 * The Update methods can be called from other threads because they only queue bitmap writes on the
 * window's dispatcher, so frames are drawn asynchronously.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Controls;

using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Input;
namespace FrameControl.LiveView
{
    public class LiveViewManager
    {
        /// <summary>
        /// Created and written only on the window thread.
        /// </summary>
        WriteableBitmap myBitmap;
        public delegate void UpdateFrameDelegate(byte[] frame);
        public Window LiveViewWindow { get; protected set; }
        private Thread thread;
        public bool IsTopmost { get; protected set; }
        public bool HideMouse { get; protected set; }
        public System.Drawing.Size Size { get; protected set; }
        public System.Drawing.Point StartupPoint { get; protected set; }
        public bool IsRunning { get; protected set; }
        public double DpiX { get; protected set; }
        public double DpiY { get; protected set; }

        public LiveViewManager(System.Drawing.Size Size, System.Drawing.Point StartupPoint, double DpiX, double DpiY, bool Topmost, bool HideMouse)
        {
            this.Size = Size;
            this.IsTopmost = Topmost;
            this.StartupPoint = StartupPoint;
            this.DpiX = DpiX;
            this.DpiY = DpiY;
            this.HideMouse = HideMouse;
            this.IsRunning = false;
        }
        
        public void Start()
        {
            // A second Start while running is ignored. IsRunning is set before the thread exists,
            // so LiveViewWindow may still be null just after Start returns.
            if (IsRunning)
                return;
            this.IsRunning = true;
            thread = new Thread(() =>
            {
                // Installs a dispatcher synchronization context so awaited work on this thread
                // resumes on it.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                this.LiveViewWindow = new Window()
                {
                    ResizeMode = ResizeMode.NoResize,
                    WindowStyle = WindowStyle.None,
                    Topmost = IsTopmost,
                };
                // Only the enter handler depends on HideMouse; leaving the window always restores
                // the arrow cursor.
                if (HideMouse)
                    this.LiveViewWindow.MouseEnter += LiveViewWindow_MouseEnter;
                this.LiveViewWindow.MouseLeave += LiveViewWindow_MouseLeave;
                // Pbgra32 uses four bytes per pixel in blue, green, red, alpha order with
                // premultiplied alpha, and frame data must follow that layout.
                myBitmap = new WriteableBitmap(Size.Width, Size.Height, DpiX, DpiY, PixelFormats.Pbgra32, BitmapPalettes.WebPalette);
                System.Windows.Controls.Image i = new System.Windows.Controls.Image();
                i.Source = myBitmap;
                LiveViewWindow.Content = i;
                byte[] pix = new byte[Size.Width * Size.Height * 4];
                // Each pixel is set to 0, 0, 0, 255: black and fully opaque.
                for (int q = 0; q < pix.Length; )
                {
                    pix[q] = 0;
                    pix[q + 1] = 0;
                    pix[q + 2] = 0;
                    pix[q + 3] = 255;
                    q += 4;
                }
                myBitmap.WritePixels(new Int32Rect(0, 0, Size.Width, Size.Height), pix, Size.Width * 4, 0);
                LiveViewWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                LiveViewWindow.Top = StartupPoint.Y;
                LiveViewWindow.Left = StartupPoint.X;
                LiveViewWindow.Width = Size.Width;
                LiveViewWindow.Height = Size.Height;
                // Shutting down the dispatcher makes Dispatcher.Run return, so the thread ends
                // when the window is closed.
                LiveViewWindow.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                LiveViewWindow.Show();
                Dispatcher.Run();
            });
            // WPF windows need an STA thread; as a background thread, it does not keep the process
            // alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Does nothing to the window if it has not been created yet, but still marks the manager
        /// stopped.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning)
                return;
            Window w = this.LiveViewWindow;
            if (w != null)
                w.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            this.IsRunning = false;
        }

        private static void LiveViewWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Window).Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private static void LiveViewWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Window).Cursor = System.Windows.Input.Cursors.None;
        }

        /// <summary>
        /// The buffer is read when the queued write runs, not now, so the memory must stay valid
        /// and hold Width × Height × 4 bytes until then; calls made before the window exists are
        /// dropped.
        /// </summary>
        public void Update(IntPtr data)
        {
            Window w = this.LiveViewWindow;
            if (w != null)
                w.Dispatcher.BeginInvoke(new ThreadStart(() => myBitmap.WritePixels(new Int32Rect(0, 0, Size.Width, Size.Height), data, Size.Width * Size.Height * 4, Size.Width * 4)));
        }

        /// <summary>
        /// Needs the window to exist already, unlike the IntPtr overload, which checks for null.
        /// </summary>
        public void Update(byte[] data)
        {
            LiveViewWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateBackBuffer(data)));
        }

        private void UpdateFrameWork(byte[] data)
        {
            myBitmap.Lock();
            myBitmap.WritePixels(new Int32Rect(0, 0, Size.Width, Size.Height), data, Size.Width * 4, 0);
            myBitmap.Unlock();
        }

        /// <summary>
        /// The copy length is capped at the back-buffer size, and a shorter array leaves the rest
        /// of the previous frame in place.
        /// </summary>
        private void UpdateBackBuffer(byte[] PixelData)
        {
            // To set a pixel of a WriteableBitmap, call the BackBuffer Lock method.
            myBitmap.Lock();

            
            // To set a pixel value, calculate a pointer to the corresponding pixel and assign a color to it. In this case, 
            // because we draw and entire frame, simply copy the data over
            IntPtr pBackBuffer = myBitmap.BackBuffer;
            // Copies the array into the back buffer, up to the size of the bitmap.
            System.Runtime.InteropServices.Marshal.Copy(PixelData, 0, pBackBuffer, Math.Min(PixelData.Length, myBitmap.BackBufferStride * myBitmap.PixelHeight));

            // Directly specify a rectangular area of the WriteableBitmap that has changed. Otherwise, the 
            // entire surface is invalidated.
            myBitmap.AddDirtyRect(new Int32Rect(0, 0, Size.Width, Size.Height));
            myBitmap.Unlock();
        }
    }
}
