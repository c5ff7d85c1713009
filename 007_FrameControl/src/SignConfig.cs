/*
 * Holds one sign's settings as mutable properties: size, color depth, network address, naming and
 * UI preferences. Both constructors apply the same defaults for pitch, zoom, hold time and the
 * font list. The getter methods return the same values as the properties.
 */
using System.Collections.Generic;

namespace FrameControl
{
    public class SignConfig
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int ColorDepth { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// Serial and SerialNumber are separate values; only SerialNumber gets a fallback in the
        /// second constructor.
        /// </summary>
        public string SerialNumber { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        public bool IsMonochrome { get; set; }
        public bool IsVirtualPixel { get; set; }
        
        public double PixelPitch { get; set; }
        public bool AutoZoom { get; set; }
        public bool PixelPerfect { get; set; }

        public double HoldTime { get; set; }

        public string LastFilePath { get; set; }
        public string LastVideoPath { get; set; }
        public string LastImagePath { get; set; }

        /// <summary>
        /// Both constructors create it, so it is never null after construction; callers can add to
        /// the list but cannot replace it.
        /// </summary>
        public List<string> FavoriteFontFamilies { get; private set; }

        public ApplicationConfig MyApplicationConfig { get; set; }
        public bool bWideTaskView { get; set; }
        public bool Debug { get; set; }
        public bool LinuxServer { get; set; }


        /// <summary>
        /// Defaults describe a 384x192, 32-bit color sign with virtual pixels, empty network
        /// fields, SerialNumber "000000" and no application config.
        /// </summary>
        public SignConfig()
        {
            PixelPitch = 20;
            AutoZoom = true;
            PixelPerfect = true;

            HoldTime = 10.0;

            FavoriteFontFamilies = new List<string>();
            Width = 384;
            Height = 192;
            ColorDepth = 32;
            Name = "My Sign";
            Serial = "";
            IP = "";
            Port = "";
            IsMonochrome = false;
            IsVirtualPixel = true;
            bWideTaskView = false;
            SerialNumber = "000000";
            MyApplicationConfig = null;
        }
        /// <summary>
        /// The IsColor argument is stored inverted in IsMonochrome, and a null or empty
        /// SerialNumber becomes "000000". Serial, IP and Port are stored as given, null included.
        /// </summary>
        public SignConfig(int Width, int Height, int ColorDepth, string Name, string Serial, string IP, string Port, bool IsColor, bool IsVirtualPixel, string SerialNumber, bool WideTaskView, ApplicationConfig MyApplicationConfig)
        {
            PixelPitch = 20;
            AutoZoom = true;
            PixelPerfect = true;

            HoldTime = 10.0;

            FavoriteFontFamilies = new List<string>();
            this.Width = Width;
            this.Height = Height;
            this.ColorDepth = ColorDepth;
            this.Name = Name;
            this.Serial = Serial;
            this.IP = IP;
            this.Port = Port;
            this.IsMonochrome = !IsColor;
            this.IsVirtualPixel = IsVirtualPixel;
            this.bWideTaskView = WideTaskView;
            this.SerialNumber = (SerialNumber == null || SerialNumber == "") ? "000000" : SerialNumber;
            this.MyApplicationConfig = MyApplicationConfig;
        }
        /// <summary>
        /// Returns Width.
        /// </summary>
        public int GetWith()
        {
            return Width;
        }
        public int GetHeight()
        {
            return Height;
        }
        public int GetColorDepth()
        {
            return ColorDepth;
        }
        public string GetIP()
        {
            return IP;
        }
        public string GetPort()
        {
            return Port;
        }
        public string GetSerial()
        {
            return Serial;
        }
        public string GetSerialNumber()
        {
            return SerialNumber;
        }
        public string GetName()
        {
            return Name;
        }
        /// <summary>
        /// Inverse of IsMonochrome, so it returns the IsColor argument given to the second
        /// constructor.
        /// </summary>
        public bool IsColor()
        {
            return !IsMonochrome;
        }
        public bool IsVP()
        {
            return IsVirtualPixel;
        }
    }
}
