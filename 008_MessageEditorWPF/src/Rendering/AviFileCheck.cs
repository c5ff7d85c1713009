/*
 * Checks that the program can write to a folder under the roaming application data folder and can
 * decode an AVI file there. The folder is created and a sample AVI is copied from an embedded
 * resource if either is missing. The first frame of that sample is then read through
 * AviFile.AviManager. The method returns null when both steps succeed, or an Exception whose
 * message describes whichever step failed.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
namespace MessageEditor_WPF.Rendering
{
    public static class AviFileCheck
    {
        /// <summary>
        /// This attribute lets the catch blocks below, on .NET Framework, also catch
        /// corrupted-state exceptions such as access violations raised inside native video code, so
        /// they become an error result instead of ending the process.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static Exception CheckAviFileWorks()
        {
            Exception result = null;
            string sampleFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calveza";
            try
            {
                if (!Directory.Exists(sampleFilePath))
                {
                    Directory.CreateDirectory(sampleFilePath);
                }
                bool flag = !File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calveza\\sample.avi");
                if (flag)
                {
                    CopyFileToAppData();
                }
            }
            catch
            {
                // A failure to create the folder or to copy the sample, including a missing
                // embedded resource, ends the check here without trying to open the video.
                result = new Exception("PrimeVue Message Editor does not have permission to write to AppData.  To avoid this error, run PrimeVue as an Administrator.");
                return result;
            }
            try
            {
                // Reading frame 0 is the real test: opening the stream, opening frame access or
                // getting the bitmap can all throw if no suitable decoder is present, and a null
                // bitmap is turned into an exception so it takes the same path.
                AviFile.AviManager avi = new AviFile.AviManager(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calveza\\sample.avi", true);
                AviFile.VideoStream videoStream = avi.GetVideoStream();
                videoStream.GetFrameOpen();
                System.Drawing.Bitmap bitmap = videoStream.GetBitmap(0);
                bool flag2 = bitmap == null;
                if (flag2)
                {
                    throw new Exception("Nothing here?!");
                }
                bitmap.Dispose();
                videoStream.GetFrameClose();
                videoStream.Close();
                avi.Close();
            }
            catch
            {
                result = new Exception("ffdShow does not appeared to be installed. Please refer to the manual to install a copy or go to:", new Exception("http://sourceforge.net/projects/ffdshow-tryout/"));
            }
            return result;
        }

        private static void CopyFileToAppData()
        {
            // GetManifestResourceStream returns null when no resource has that name, so the Length
            // access below then throws into the caller's first catch. The whole resource is read
            // into one buffer sized to the stream length with a single Read call.
            using (Stream videoResourceStream = System.Reflection.Assembly.GetAssembly(typeof(MainWindow)).GetManifestResourceStream("MessageEditor_WPF.sample.avi"))
            {
                string outputPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calveza\\sample.avi";
                byte[] buffer = new byte[videoResourceStream.Length];
                videoResourceStream.Read(buffer, 0, buffer.Length);
                File.WriteAllBytes(outputPath, buffer);
                videoResourceStream.Close();
            }
        }
    }
}
