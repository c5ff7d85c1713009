using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MessageEditor_WPF.Utilities
{
    /// <summary>
    /// An animated GIF, read with WPF's GIF decoder. Each frame is drawn over the ones before it at
    /// its own offset, as a GIF player shows it, and cached once drawn.
    /// </summary>
    public class GIFImage : IDisposable
    {
        private GifBitmapDecoder decoder;
        private ImageSource[] frames;

        public GIFImage(Uri source)
        {
            decoder = new GifBitmapDecoder(source, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            frames = new ImageSource[decoder.Frames.Count];

            BitmapFrame first = decoder.Frames[0];
            Width = ReadMetadata(decoder.Metadata as BitmapMetadata, "/logscrdesc/Width", first.PixelWidth);
            Height = ReadMetadata(decoder.Metadata as BitmapMetadata, "/logscrdesc/Height", first.PixelHeight);

            // The delay is stored in hundredths of a second; 0 means none given.
            int delay = ReadMetadata(first.Metadata as BitmapMetadata, "/grctlext/Delay", 0);
            if (delay > 0)
            {
                HoldTime = TimeSpan.FromMilliseconds(delay * 10);
            }
        }

        /// <summary>
        /// How long each frame shows (the first frame's delay), or null when the file gives none.
        /// </summary>
        public TimeSpan? HoldTime { get; private set; }

        public int FrameCount
        {
            get { return frames.Length; }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public ImageSource GetImageSourceFromIndex(int index)
        {
            if (frames[index] == null)
            {
                // Frames are built in order, since each starts from the one before.
                int start = index;
                while (start > 0 && frames[start - 1] == null)
                {
                    start--;
                }
                for (int i = start; i <= index; i++)
                {
                    frames[i] = Compose(i);
                }
            }
            return frames[index];
        }

        private ImageSource Compose(int index)
        {
            BitmapFrame frame = decoder.Frames[index];
            var metadata = frame.Metadata as BitmapMetadata;
            var area = new Rect(ReadMetadata(metadata, "/imgdesc/Left", 0), ReadMetadata(metadata, "/imgdesc/Top", 0), frame.PixelWidth, frame.PixelHeight);

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                if (index > 0)
                {
                    // Disposal 2 clears the previous frame's area back to transparent.
                    BitmapFrame previous = decoder.Frames[index - 1];
                    var previousMetadata = previous.Metadata as BitmapMetadata;
                    bool clear = ReadMetadata(previousMetadata, "/grctlext/Disposal", 0) == 2;
                    if (clear)
                    {
                        var previousArea = new Rect(ReadMetadata(previousMetadata, "/imgdesc/Left", 0), ReadMetadata(previousMetadata, "/imgdesc/Top", 0), previous.PixelWidth, previous.PixelHeight);
                        context.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, Width, Height)), new RectangleGeometry(previousArea)));
                    }
                    context.DrawImage(frames[index - 1], new Rect(0, 0, Width, Height));
                    if (clear)
                    {
                        context.Pop();
                    }
                }
                context.DrawImage(frame, area);
            }
            var bitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private static int ReadMetadata(BitmapMetadata metadata, string query, int fallback)
        {
            try
            {
                object value = metadata == null ? null : metadata.GetQuery(query);
                return value == null ? fallback : Convert.ToInt32(value);
            }
            catch (NotSupportedException)
            {
                return fallback;
            }
        }

        public void Dispose()
        {
            decoder = null;
            frames = new ImageSource[0];
        }
    }
}
