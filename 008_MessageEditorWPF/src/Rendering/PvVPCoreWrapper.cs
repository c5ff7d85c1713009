/*
 * Turns a rendered bitmap into raw sign data through the native FrameControl library. The
 * constructor creates a FrameHelper for the given size, allocates an unmanaged buffer, and keeps
 * the helper's gamma, reverse-gamma and data-frame pointers. GetVPData works only until Dispose,
 * which frees the buffer and closes the helper.
 */
using FrameControl;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MessageEditor_WPF.Rendering
{
    public class PvVPCoreWrapper : IDisposable
    {
        /// <summary>
        /// Starts true and is cleared only once the constructor has allocated, so GetVPData and
        /// Dispose follow the same flag.
        /// </summary>
        private Boolean isDisposed = true;

        private FrameHelper MyHelper;

        private IntPtr gamma;
        private IntPtr reverseGamma;
        private IntPtr dataFrame;
        private IntPtr iPreBitmap;

        private Int32 Width;
        private Int32 Height;

        public PvVPCoreWrapper(Int32 Width, Int32 Height)
        {
            // Four bytes per pixel. This memory is released only in Dispose.
            this.iPreBitmap = Marshal.AllocHGlobal(Width * Height * 4);
            this.isDisposed = false;
            this.MyHelper = new FrameHelper(Width, Height);
            this.Width = Width;
            this.Height = Height;
            this.gamma = MyHelper.GetGammaPointer();
            this.reverseGamma = MyHelper.GetReverseGammaPointer();
            this.dataFrame = MyHelper.GetUnmanagedDataFrame();
        }

        public Byte[] GetVPData(BitmapSource ScreenShot, Boolean IsVirtualPixel)
        {
            if (!this.isDisposed)
            {
                Byte[] Final = null;
                // Pixels are copied as Int32 values, which assumes 32 bits per pixel. A 4x2
                // screenshot gives stride 16 and 8 pixels.
                Int32[] Pixels = new Int32[(Int32)ScreenShot.Width * (Int32)ScreenShot.Height];
                Int32 Stride = (Int32)ScreenShot.Width * (ScreenShot.Format.BitsPerPixel / 8);
                ScreenShot.CopyPixels(Pixels, Stride, 0);

                // Only virtual-pixel conversion uses the helper's gamma tables and data frame.
                if (IsVirtualPixel == true)
                {
                    VPBitmap Current = new VPBitmap(Pixels, (Int32)ScreenShot.Width, (Int32)ScreenShot.Height, gamma, dataFrame, reverseGamma);
                    Final = Current.GetRawData();
                }

                else
                {
                    VPBitmap Current = new VPBitmap(Pixels, false);
                    Final = Current.GetRawData();
                }

                return Final;
            }

            throw new System.ObjectDisposedException("PvVPCoreWrapper:iPreBitmap - unmanaged variable already disposed");
        }

        public void Dispose()
        {
            // Repeated calls do nothing, so the buffer is freed and the helper closed only once.
            if (!this.isDisposed)
            {
                this.isDisposed = true;
                Marshal.FreeHGlobal(iPreBitmap);
                MyHelper.Close();
            }
        }
    }
}
