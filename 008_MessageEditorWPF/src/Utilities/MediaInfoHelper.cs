using System;
using System.Runtime.InteropServices;

namespace MessageEditor_WPF.Utilities
{
    /// <summary>
    /// Reads a media file's container and stream details through the MediaInfo library
    /// (MediaInfo.dll; Debian's libmediainfo0v5).
    /// </summary>
    public class MediaInfoHelper
    {
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_New();

        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Delete(IntPtr handle);

        [DllImport("MediaInfo.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr MediaInfoA_Open(IntPtr handle, string fileName);

        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Close(IntPtr handle);

        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Inform(IntPtr handle, IntPtr reserved);

        [DllImport("MediaInfo.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, string option, string value);

        /// <summary>
        /// The full text report on the file (general, video and audio sections), or null when the
        /// library can't open it.
        /// </summary>
        public string ParseFile(string path)
        {
            IntPtr handle = MediaInfoA_New();
            try
            {
                MediaInfoA_Option(handle, "Complete", "1");
                if (MediaInfoA_Open(handle, path) == IntPtr.Zero)
                {
                    return null;
                }
                string report = Marshal.PtrToStringAnsi(MediaInfoA_Inform(handle, IntPtr.Zero));
                MediaInfoA_Close(handle);
                return string.IsNullOrEmpty(report) ? null : report;
            }
            finally
            {
                MediaInfoA_Delete(handle);
            }
        }
    }
}
