using System;
using Microsoft.Win32;

namespace MessageEditor_WPF.Utilities
{
    /// <summary>
    /// Describes the running operating system for error reports.
    /// </summary>
    public static class OSVersionInfo
    {
        public enum ProcessorArchitecture
        {
            x32,
            x64,
            i64,
        }

        public static ProcessorArchitecture ProcessorBits
        {
            get
            {
                string architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                if (string.Equals(architecture, "IA64", StringComparison.OrdinalIgnoreCase))
                {
                    return ProcessorArchitecture.i64;
                }
                return Environment.Is64BitOperatingSystem ? ProcessorArchitecture.x64 : ProcessorArchitecture.x32;
            }
        }

        /// <summary>
        /// E.g. "Windows 7"; on other systems the platform's name.
        /// </summary>
        public static string Name
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                {
                    return os.Platform.ToString();
                }
                Version v = os.Version;
                switch (v.Major * 10 + v.Minor)
                {
                    case 50: return "Windows 2000";
                    case 51: return "Windows XP";
                    case 52: return "Windows Server 2003";
                    case 60: return "Windows Vista";
                    case 61: return "Windows 7";
                    case 62: return "Windows 8";
                    case 63: return "Windows 8.1";
                    case 100: return "Windows 10";
                    default: return "Windows NT " + v.Major + "." + v.Minor;
                }
            }
        }

        /// <summary>
        /// The Windows edition (e.g. "Professional"), or "" where the system does not say.
        /// </summary>
        public static string Edition
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    return key == null ? "" : (key.GetValue("EditionID") as string ?? "");
                }
            }
        }

        /// <summary>
        /// Version number and service pack, e.g. "6.1.7601 Service Pack 1".
        /// </summary>
        public static string VersionString
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return (os.Version.ToString(3) + " " + os.ServicePack).Trim();
            }
        }
    }

    public static class DPI
    {
        /// <summary>
        /// Scales a length in pixels at 96 DPI to the screen's vertical DPI, e.g. 600 at 120 DPI
        /// gives 750.
        /// </summary>
        public static int ScaleY_ToInt(int value)
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)Math.Round(value * graphics.DpiY / 96.0);
            }
        }
    }
}
