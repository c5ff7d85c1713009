using System;
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MessageEditor_WPF.Utilities
{
    /// <summary>
    /// Renders WPF elements to bitmaps and converts between WPF bitmaps and System.Drawing bitmaps
    /// (32-bit ARGB both ways).
    /// </summary>
    public static class CaptureImage
    {
        /// <summary>
        /// Renders the element's own area (ActualWidth x ActualHeight, whatever lies outside it is
        /// cut off) at the given scale, e.g. a 192x64 element at scale 2 gives 384x128 pixels.
        /// </summary>
        public static RenderTargetBitmap GetRenderImageClipped(FrameworkElement element, double scale)
        {
            return Render(element, new Rect(0, 0, element.ActualWidth, element.ActualHeight), scale);
        }

        /// <summary>
        /// Renders a visual at 96 DPI: a FrameworkElement over its layout area, any other visual
        /// over the bounds of what it draws.
        /// </summary>
        public static ImageSource RenderVisualToImageSource(Visual visual)
        {
            var element = visual as FrameworkElement;
            if (element != null)
            {
                return GetRenderImageClipped(element, 1.0);
            }
            return Render(visual, VisualTreeHelper.GetDescendantBounds(visual), 1.0);
        }

        private static RenderTargetBitmap Render(Visual visual, Rect area, double scale)
        {
            int width = Math.Max(1, (int)Math.Ceiling(area.Width * scale));
            int height = Math.Max(1, (int)Math.Ceiling(area.Height * scale));

            var drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
            {
                var brush = new VisualBrush(visual)
                {
                    Viewbox = area,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Stretch = Stretch.Fill,
                };
                context.DrawRectangle(brush, null, new Rect(0, 0, area.Width * scale, area.Height * scale));
            }

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            return bitmap;
        }

        public static System.Drawing.Bitmap BitmapSource2Bitmap(BitmapSource source)
        {
            var converted = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            var bitmap = new System.Drawing.Bitmap(converted.PixelWidth, converted.PixelHeight, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                converted.CopyPixels(Int32Rect.Empty, data.Scan0, data.Stride * data.Height, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        /// <summary>
        /// The result is frozen, so it can be used from any thread.
        /// </summary>
        public static BitmapSource Bitmap2BitmapSource(System.Drawing.Bitmap bitmap)
        {
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                BitmapSource source = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Bgra32, null, data.Scan0, data.Stride * data.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Releases the pixels of a rendered bitmap that is no longer shown; other bitmaps, and
        /// null, are left to the garbage collector.
        /// </summary>
        public static void Dispose(BitmapSource source)
        {
            var rendered = source as RenderTargetBitmap;
            if (rendered != null && !rendered.IsFrozen)
            {
                rendered.Clear();
            }
        }
    }
}
