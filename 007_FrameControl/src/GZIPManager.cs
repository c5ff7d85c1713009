/*
 * Packs a list of files into one gzip stream and unpacks such a stream back into files. Files are
 * registered with AddFile. CreateCompressedZipFile writes each one as a record into a GUID-named
 * temporary file in the current directory, rewinds it, gzips it into the caller's stream and then
 * deletes it. DecompressZipFile does the reverse: it gunzips into a temporary file, rewinds it and
 * reads the records back out. Each record holds a 4-byte path length from IntBytes, the ASCII
 * unpack path, an 8-byte big-endian file length and the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sFile = System.IO.File;
using System.IO.Compression;
using System.IO;
using Communications.CommandSet;

namespace FrameControl
{
    /// <summary> Used for keeping a list of filepaths. </summary>
    struct PackFilePaths
    {
        /// <summary>
        /// Path of the source file that is read when packing.
        /// </summary>
        public string LocalPath;
        /// <summary>
        /// Path written into the package and used as the destination when unpacking.
        /// </summary>
        public string UnpackPath;
    }

    /// <summary> Manager for packing a collection of files into a compressed package. </summary>
    public class GZipManager
    {
        List<PackFilePaths> lPaths;

        string TempFileName;
        System.IO.FileStream fsTempFileHandle;

        public GZipManager()
        {
            lPaths = new List<PackFilePaths>();
        }

        /// <summary>
        /// Only files that exist at this moment are recorded, otherwise the method returns false.
        /// The file is not opened until packing, and the same file can be added more than once.
        /// </summary>
        public bool AddFile(string Localpath, string UnpackPath)
        {
            bool Ret = false;
            if (sFile.Exists(Localpath))
            {
                PackFilePaths pfp;
                pfp.LocalPath = Localpath;
                pfp.UnpackPath = UnpackPath;
                Ret = true;
                lPaths.Add(pfp);
            }
            return Ret;
        }

        #region File Compression

        #region Compress
        /// <summary>
        /// Copies the source through gzip in 50,000-byte chunks, starting from its current
        /// position. Progress goes into CompressPercentDone[0] as a fraction; a 120,000-byte source
        /// reports about 0.417, then 0.833, then 1.0. Any failure is rethrown as a plain Exception
        /// that carries the original message.
        /// </summary>
        void CompressFile(FileStream UncompressedFileHandle, FileStream CompressedFileHandle, double[] CompressPercentDone)
        {
            // 
            // just basic connecting of streams, see if this will save disk hits
            //
            try
            {
                System.IO.Stream srcFile = (System.IO.Stream)UncompressedFileHandle;
                System.IO.Stream dstFile = (System.IO.Stream)CompressedFileHandle;

                // Disposing the GZipStream writes the gzip trailer and, since it is not told to
                // leave the stream open, also closes the destination FileStream.
                using (GZipStream gzStream = new GZipStream(dstFile, CompressionMode.Compress))
                {
                    Byte[] buffer = new Byte[50000];

                    long length = srcFile.Length;
                    long iChunk = 50000;
                    long BytesRemaining = length;
                    long TotalBytesRead = 0;

                    while (BytesRemaining > 0)
                    {
                        // The last chunk is shortened to what remains, so no more than the source
                        // length is requested.
                        if (iChunk > BytesRemaining) iChunk = BytesRemaining;

                        int bytesRead = srcFile.Read(buffer, 0, (int)iChunk);
                        if (bytesRead > 0)
                        {
                            gzStream.Write(buffer, 0, bytesRead);
                            TotalBytesRead += bytesRead;
                        }

                        BytesRemaining -= bytesRead;
                        iChunk = 50000;

                        if (CompressPercentDone != null && CompressPercentDone.Length >= 1)
                        {
                            CompressPercentDone[0] = (double)TotalBytesRead/(double)length; 
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                throw new Exception("Cannot compress: " + ex1.Message);
            }
        }
        #endregion

        #region Decompress
        void DecompressFile(FileStream DecompressedHandle, FileStream CompressedHandle)
        {
            System.IO.Stream srcFile = (System.IO.Stream)CompressedHandle;
            System.IO.Stream dstFile = (System.IO.Stream)DecompressedHandle;

            // Disposing this gzip stream also closes the compressed FileStream the caller passed
            // in.
            using (GZipStream gzStream = new GZipStream(srcFile, CompressionMode.Decompress))
            {
                byte[] buffer = new byte[50000];
                int bytesRead = 1;
                // Keeps reading until the gzip stream returns 0, meaning all decompressed data has
                // been written.
                while (bytesRead > 0)
                {
                    bytesRead = gzStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                    {
                        dstFile.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Zip/Temp Files

        /// <summary>
        /// Returns false if the temporary file cannot be created, any registered file fails to
        /// pack, or compression throws; a failed pack skips compression. Once the temporary file
        /// has been created, it is deleted on every path.
        /// </summary>
        public bool CreateCompressedZipFile(FileStream CompressedFileHandle, double[] CompressPercentDone)
        {
            bool Done = CreateTempFile();
            if (Done)
            {
                Done = PackFilesIntoTempFile();

                if (Done)
                {
                    try
                    {
                        // Packing left the position at the end of the file, so without this rewind
                        // nothing would be compressed.
                        fsTempFileHandle.Position = 0;
                        CompressFile(fsTempFileHandle, CompressedFileHandle, CompressPercentDone);
                    }
                    catch (Exception)
                    {
                        Done = false;
                    }
                }

                DeleteTempFile();
            }
            return Done;
        }

        public void DecompressZipFile(FileStream CompressedFileHandle)
        {
            bool Done = CreateTempFile();

            DecompressFile(fsTempFileHandle, CompressedFileHandle);
            // Rewinds so that unpacking starts at the first record.
            fsTempFileHandle.Position = 0;

            try
            {
                UnpackFilesFromTempFile();
            }
            finally
            {
                DeleteTempFile();
            }
        }

        /// <summary>
        /// Reads records until a path length can no longer be read in full. Each entry's path must
        /// resolve to a place under the current working directory, otherwise an
        /// InvalidDataException stops the whole unpack.
        /// </summary>
        void UnpackFilesFromTempFile()
        {
            int ReadCount = 1;
            byte[] bPathLength = new byte[4];
            byte[] bPath = null;
            long lFileLength = 0;
            byte[] bFileLength = new byte[8];
            byte[] bData = new byte[50000];

            while (ReadCount > 0)
            {
                bPathLength = new byte[4];
                bFileLength = new byte[8];

                ReadCount = fsTempFileHandle.Read(bPathLength, 0, bPathLength.Length);
                if (ReadCount == bPathLength.Length)
                {
                    // The bytes fill Byte3 down to Byte0 in the order they were read.
                    IntBytes ib = new IntBytes();
                    ib.Byte3 = bPathLength[0];
                    ib.Byte2 = bPathLength[1];
                    ib.Byte1 = bPathLength[2];
                    ib.Byte0 = bPathLength[3];

                    int PathLength = ib.Integer;

                    bPath = new byte[PathLength];
                    ReadCount = fsTempFileHandle.Read(bPath, 0, bPath.Length);

                    if (ReadCount == bPath.Length)
                    {
                        string s = System.Text.Encoding.ASCII.GetString(bPath);

                        // The base always ends with exactly one separator, so a sibling directory
                        // whose name merely starts with the base name fails the StartsWith test;
                        // case is ignored.
                        string sBase = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        if (!Path.GetFullPath(s).StartsWith(sBase, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException("Invalid entry path: " + s);
                        }

                        ReadCount = fsTempFileHandle.Read(bFileLength, 0, bFileLength.Length);
                        if (ReadCount == bFileLength.Length)
                        {
                            // assemble
                            int i = 0;
                            // Rebuilds the length most significant byte first, so bytes 00 00 00
                            // 00 00 00 01 2C give 0x012C, which is 300.
                            lFileLength = 0;
                            lFileLength = (long)bFileLength[i++];
                            while (i < 8)
                            {
                                lFileLength <<= 8;
                                lFileLength += (long)bFileLength[i++];
                            }

                            // An existing file is deleted first; a failed delete is ignored, and
                            // File.Create below overwrites the file anyway.
                            if (sFile.Exists(s))
                            {
                                try
                                {
                                    sFile.Delete(s);
                                }
                                catch (Exception)
                                { }
                            }

                            // create the file
                            FileStream fsWriteHandle = sFile.Create(s);

                            long BytesRemaining = lFileLength;

                            int iChunk = bData.Length;

                            try
                            {
                                // read the file in
                                while (ReadCount > 0 && BytesRemaining > 0)
                                {
                                    // Reading exactly the recorded length leaves the temporary
                                    // file positioned at the next record header.
                                    if (iChunk > BytesRemaining) iChunk = (int)BytesRemaining;
                                    ReadCount = fsTempFileHandle.Read(bData, 0, iChunk);

                                    if (ReadCount > 0)
                                    {
                                        fsWriteHandle.Write(bData, 0, ReadCount);
                                        BytesRemaining -= ReadCount;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // On a read or write error the partial file is closed and removed
                                // before the exception is rethrown.
                                try
                                {
                                    fsWriteHandle.Close();
                                    sFile.Delete(s);
                                }
                                catch (Exception)
                                { }
                                throw;
                            }

                            // close the file handle
                            try
                            {
                                fsWriteHandle.Close();
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies from the source's current position to its end in 50,000-byte chunks.
        /// </summary>
        void CopyTo(FileStream CopyFromHandle, FileStream CopyToHandle)
        {
            byte[] bData = new byte[50000];
            int ReadCount = 1;
            while (ReadCount > 0)
            {
                ReadCount = CopyFromHandle.Read(bData, 0, bData.Length);
                if (ReadCount > 0)
                {
                    CopyToHandle.Write(bData, 0, ReadCount);
                }
            }
        }

        bool PackFilesIntoTempFile()
        {
            bool Done = true;
            int iCnt = 0;
            while (iCnt < lPaths.Count)
            {
                try
                {
                    // The counter moves on before anything can throw, so a failing file is skipped
                    // and the loop still ends.
                    PackFilePaths pfp = lPaths[iCnt++];
                    string sLocalpath = pfp.LocalPath;

                    System.IO.FileStream srcFileHandle = sFile.OpenRead(sLocalpath);

                    long length = srcFileHandle.Length;

                    byte[] bFileLength = new byte[8];

                    // Writes the length big-endian by filling from index 7 downward, so 300
                    // becomes 00 00 00 00 00 00 01 2C.
                    int i = 7;
                    while (i >= 0)
                    {
                        bFileLength[i--] = (byte)length;
                        length >>= 8;
                    }

                    // ASCII encoding replaces any non-ASCII characters in the unpack path when
                    // packing.
                    byte[] bUnpackPath = System.Text.Encoding.ASCII.GetBytes(pfp.UnpackPath);

                    IntBytes ib = new IntBytes(bUnpackPath.Length);
                    byte[] bUnpackLength = ib.GetBytes();

                    fsTempFileHandle.Write(bUnpackLength, 0, bUnpackLength.Length);            // the path length
                    fsTempFileHandle.Write(bUnpackPath, 0, bUnpackPath.Length);                // the path
                    fsTempFileHandle.Write(bFileLength, 0, bFileLength.Length);                // the file length

                    CopyTo(srcFileHandle, fsTempFileHandle);

                    srcFileHandle.Close();
                }
                catch (Exception)
                {
                    // One failed file marks the whole pack as failed, but the remaining files are
                    // still written.
                    Done = false;
                }
            }
            return Done;
        }

        bool CreateTempFile()
        {
            bool Done = false;
            try
            {
                Guid gFileName = Guid.NewGuid();
                // A new GUID in "D" format gives a unique name of 36 hex digits and hyphens plus
                // .tmp, relative to the current directory.
                TempFileName = gFileName.ToString("D") + ".tmp";
                fsTempFileHandle = sFile.Create(TempFileName);
                Done = true;
            }
            catch (Exception)
            {
                Done = false;
            }
            return Done;
        }

        /// <summary>
        /// Closes the temporary file and then deletes it, ignoring errors in either step.
        /// </summary>
        void DeleteTempFile()
        {
            if (fsTempFileHandle != null)
            {
                try
                {
                    fsTempFileHandle.Close();
                }
                catch (Exception)
                { }
            }

            if (TempFileName != null && TempFileName.Length > 0)
            {
                try
                {
                    if (sFile.Exists(TempFileName))
                    {
                        sFile.Delete(TempFileName);
                    }
                }
                catch (Exception)
                { }
            }
        }
        #endregion
    }
}
