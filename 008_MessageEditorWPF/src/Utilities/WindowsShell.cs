/*
 * Wraps a few Windows shell services as static helpers with no shared state: the cursor position
 * and the DWM glass frame through platform calls, Windows libraries by editing their XML
 * description files directly, blocking cmd.exe commands, and sending a file to the recycle bin.
 * AddFolderToLibrary can only work on a description file that AddLibrary has already created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;

namespace MessageEditor_WPF.Utilities
{
    public static class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT point);

        /// <summary>
        /// The pointer's position on the screen, in device pixels.
        /// </summary>
        public static Point GetMousePosition()
        {
            // The native coordinates are put into the WPF Point without any scaling.
            POINT point;
            GetCursorPos(out point);
            return new Point(point.X, point.Y);
        }
    }

    public static class GlassingExtension
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT from either DWM call into an exception, and
        /// makes the out parameter of DwmIsCompositionEnabled the return value.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsCompositionEnabled();

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        /// <summary>
        /// Whether the desktop window manager composes the screen (glass is available).
        /// </summary>
        public static bool DwmIsCompositionEnabled()
        {
            return IsCompositionEnabled();
        }

        /// <summary>
        /// Extends the glass frame over the whole window. Throws when composition is off.
        /// </summary>
        public static void GlassBackground(Window window)
        {
            // The check comes first, so a window is not made transparent when the frame cannot be
            // extended.
            if (!DwmIsCompositionEnabled())
            {
                throw new InvalidOperationException("Desktop composition is disabled.");
            }
            IntPtr handle = new WindowInteropHelper(window).EnsureHandle();
            window.Background = Brushes.Transparent;
            HwndSource.FromHwnd(handle).CompositionTarget.BackgroundColor = Colors.Transparent;
            // A margin of -1 on every side tells DWM to extend the frame over the whole client
            // area.
            var margins = new MARGINS { Left = -1, Right = -1, Top = -1, Bottom = -1 };
            DwmExtendFrameIntoClientArea(handle, ref margins);
        }
    }

    /// <summary>
    /// Windows libraries, kept as the user's "Libraries\&lt;name&gt;.library-ms" description files.
    /// </summary>
    public static class WindowsApi
    {
        /// <summary>
        /// Every element of a library description is created and looked up in this namespace;
        /// without it the Element and Descendants lookups would find nothing.
        /// </summary>
        private static readonly XNamespace LibraryNamespace = "http://schemas.microsoft.com/windows/2009/library";

        private static string LibraryPath(string libraryName)
        {
            // A name such as "Work" becomes ...\Microsoft\Windows\Libraries\Work.library-ms under
            // the roaming application data folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Libraries", libraryName + ".library-ms");
        }

        /// <summary>
        /// Creates an empty library; an existing one is kept unless overwrite is set.
        /// </summary>
        public static void AddLibrary(string libraryName, bool overwrite)
        {
            string path = LibraryPath(libraryName);
            if (File.Exists(path) && !overwrite)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // With overwrite set, an existing library is replaced by this empty one, and the
            // folders it listed are dropped.
            new XDocument(new XElement(LibraryNamespace + "libraryDescription",
                new XElement(LibraryNamespace + "version", 1),
                new XElement(LibraryNamespace + "isLibraryPinned", "true"),
                new XElement(LibraryNamespace + "searchConnectorDescriptionList"))).Save(path);
        }

        /// <summary>
        /// Adds a folder to an existing library, once; the first folder becomes the place new
        /// files are saved to.
        /// </summary>
        public static void AddFolderToLibrary(string libraryName, string folderPath)
        {
            string path = LibraryPath(libraryName);
            // Load throws if the file does not exist, so AddLibrary must run first.
            XDocument library = XDocument.Load(path);
            XElement list = library.Root.Element(LibraryNamespace + "searchConnectorDescriptionList");
            if (list == null)
            {
                list = new XElement(LibraryNamespace + "searchConnectorDescriptionList");
                library.Root.Add(list);
            }
            // Duplicates are matched on the url text with case ignored but no path normalising, so
            // "C:\Data" matches "c:\data" but not "C:\Data\".
            foreach (XElement url in list.Descendants(LibraryNamespace + "url"))
            {
                if (string.Equals(url.Value, folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            var connector = new XElement(LibraryNamespace + "searchConnectorDescription",
                new XElement(LibraryNamespace + "isSupported", "false"),
                new XElement(LibraryNamespace + "simpleLocation", new XElement(LibraryNamespace + "url", folderPath)));
            // This is checked before the Add: an empty list means this is the first folder, so its
            // connector gets isDefaultSaveLocation as its first child.
            if (!list.HasElements)
            {
                connector.AddFirst(new XElement(LibraryNamespace + "isDefaultSaveLocation", "true"));
            }
            list.Add(connector);
            library.Save(path);
        }
    }

    public static class CommandLine
    {
        /// <summary>
        /// Runs a command line through cmd.exe, waits for it and returns its exit code.
        /// </summary>
        public static int ExecuteCommandSync(string command)
        {
            // /c makes cmd run the command and then exit; the text is passed on as it is, so cmd's
            // own quoting and operators apply.
            var info = new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            // Blocks the calling thread until cmd ends; no window is shown and output is not
            // captured, so only the exit code comes back.
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    public static class FileOperation
    {
        /// <summary>
        /// Moves a file to the recycle bin.
        /// </summary>
        public static void Send(string path)
        {
            // With OnlyErrorDialogs, a dialog appears only if the operation fails.
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
    }
}
