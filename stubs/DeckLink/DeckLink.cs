// Stand-in for the DeckLink capture card and its SDK wrapper, which can't be had here. It behaves
// like a card with nothing plugged in: FrameReady is raised at the video mode's frame rate and
// GetFrameBuffer hands back a black frame of the mode's size. Only the members FrameControl's
// DeckLinkDriver and DeckLinkDriverSettings call are here.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

namespace FrameControl.Timing.DeckLink
{
    public enum DeckLinkVideoModes
    {
        [Description("HD 720p 59.94")]
        kHD720_5994
    }

    public enum DeckLinkPixelFormats
    {
        [Description("10 Bit YUV")]
        k10Bit
    }

    public enum CaptureMode
    {
        [Description("Full Screen")]
        FullScreenCapture,
        [Description("Crop")]
        CropCapture,
        [Description("Custom Resolution")]
        CustomResolutionCapture
    }

    public enum DeckLinkModel
    {
        [Description("Kona HDMI 4K")]
        DeckLinkKonaHDMI_4K
    }

    public static class ReflectionHelpers
    {
        /// <summary>The Description attribute of an enum value, else its name.</summary>
        public static string Description(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute attr = fi == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
            return attr == null ? value.ToString() : attr.Description;
        }

        /// <summary>The enum value whose description (or name) is the given text.</summary>
        public static T GetValueFromDescription<T>(string description)
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                Enum e = (Enum)(object)value;
                if (Description(e) == description || e.ToString() == description)
                {
                    return value;
                }
            }
            throw new ArgumentException("Not found: " + description, "description");
        }
    }

    public class DeckLinkVideoCapSettings
    {
        public DeckLinkVideoModes VideoMode { get; set; }
        public DeckLinkPixelFormats PixelFormat { get; set; }
        public int CaptureXOffset { get; set; }
        public int CaptureYOffset { get; set; }
        public int CaptureWidth { get; set; }
        public int CaptureHeight { get; set; }

        public int ScreenWidth
        {
            get { return 1280; }    // every mode here is 720p
        }

        public int ScreenHeight
        {
            get { return 720; }
        }

        /// <summary>Frames per second of the video mode.</summary>
        public double FrameRate
        {
            get { return 60000.0 / 1001.0; }
        }

        public DeckLinkVideoCapSettings(DeckLinkVideoModes mode, DeckLinkPixelFormats format)
        {
            VideoMode = mode;
            PixelFormat = format;
        }
    }

    public class DeckLinkWrapper
    {
        private readonly DeckLinkVideoCapSettings _Settings;
        private Timer _FrameTimer;

        public event EventHandler FrameReady;

        public DeckLinkWrapper(DeckLinkVideoCapSettings settings)
        {
            _Settings = settings;
        }

        public void StartStream()
        {
            int period = (int)Math.Round(1000.0 / _Settings.FrameRate);
            _FrameTimer = new Timer(o =>
            {
                EventHandler handler = FrameReady;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }, null, period, period);
        }

        /// <summary>Copies the newest frame (black: no input) into the caller's buffer.</summary>
        public void GetFrameBuffer(int[] buffer)
        {
            int count = Math.Min(buffer.Length, _Settings.ScreenWidth * _Settings.ScreenHeight);
            for (int i = 0; i < count; i++)
            {
                buffer[i] = unchecked((int)0xFF000000);
            }
        }

        public void Shutdown()
        {
            if (_FrameTimer != null)
            {
                _FrameTimer.Dispose();
                _FrameTimer = null;
            }
        }
    }
}
