/*
 * Carries out the individual update steps against three folders derived from the working
 * directory: the server folder is its parent, and the backup and update folders sit inside the
 * server folder. A packed update is a single update.blob in the update folder, made of one record
 * per file: a length byte, the ASCII name, an 8-byte little-endian size, then the raw content.
 * Packing writes these records, unpacking reads them back into the update folder, and the copy
 * step moves them into the server folder. Every step reports failure through one shared error
 * flag, and console output can be redirected to log.txt between OutputToLogFile and CloseLogFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace RemoteUpdate {
    class UpdateLogic {
        private string sWorkingDirectory;
        public string WorkingDirectory {
            get { return sWorkingDirectory; }
        }
        private string sServerDirectory;
        public string ServerDirectory {
            get { return sServerDirectory; }
        }
        private string sBackupDirectory;
        public string BackupDirectory {
            get { return sBackupDirectory; }
        }
        private string sUpdateDirectory;
        public string UpdateDirectory {
            get { return sUpdateDirectory; }
        }
        /// <summary>
        /// Set by failing steps and never reset, so once it is true every step that checks it first
        /// does nothing.
        /// </summary>
        private bool bErrorState;
        public bool ErrorDetected {
            get { return bErrorState; }
        }

        private FileStream fsConsoleOutput;
        private StreamWriter swConsoleOutput;
        /// <summary>
        /// Holds the original console writer so CloseLogFile can put it back.
        /// </summary>
        private TextWriter twOldConsole;

        public UpdateLogic() {
            sWorkingDirectory = "";
            sServerDirectory = "";
            sBackupDirectory = "";
            sUpdateDirectory = "";
            bErrorState = false;

            try {
                sWorkingDirectory = Directory.GetCurrentDirectory();
                sServerDirectory = sWorkingDirectory.Substring(0, sWorkingDirectory.LastIndexOf("\\"));
                sBackupDirectory = sServerDirectory + "\\backup";
                sUpdateDirectory = sServerDirectory + "\\update";
            } catch (Exception oException) {
                bErrorState = true;
            }
        }

        public void OutputToLogFile() {
            try {
                // OpenOrCreate does not truncate, so writing starts at the beginning of an
                // existing log.txt.
                fsConsoleOutput = new FileStream(sServerDirectory + "\\log.txt", FileMode.OpenOrCreate);
                swConsoleOutput = new StreamWriter(fsConsoleOutput);
                twOldConsole = Console.Out;
                // Any failure here is ignored and output simply stays on the console.
                Console.SetOut(swConsoleOutput);
            } catch (Exception) {
            }
        }

        public void CloseLogFile() {
            try {
                // If OutputToLogFile never ran, the old writer is null, SetOut throws, and the
                // catch leaves the console as it was.
                Console.SetOut(twOldConsole);
                swConsoleOutput.Close();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Copies the top-level files of the server folder into the backup folder after emptying
        /// it, and sets the error flag on any failure so the update sequence aborts before changing
        /// the server.
        /// </summary>
        public void Backup() {
            bool bExists;
            Exception oException;
            string[] sFiles;
            int i;
            string sFile;

            //Note that it is not a read or actual write, but a logical check for the folder
            bExists = Directory.Exists(sBackupDirectory);
            if (!bExists) {
                try {
                    Directory.CreateDirectory(sBackupDirectory);
                } catch (Exception oTempException) {
                    oException = oTempException;
                    bErrorState = true;
                    Console.WriteLine("Cannot create backup directory");
                    
                }
            }

            

            if (!bErrorState) {
                try {
                    // Only top-level files are removed, so subfolders of the backup folder are
                    // left in place.
                    sFiles = Directory.GetFiles(sBackupDirectory);
                    if (sFiles.Length > 0) {
                        Console.WriteLine("Old backup file(s) detected, deleteing:");
                        for (i = 0; i < sFiles.Length; i++) {
                            Console.WriteLine(sFiles[i]);
                            File.Delete(sFiles[i]);
                        }
                        Console.WriteLine("Done");
                    }

                    Console.WriteLine("Backing up files:");
                    // GetFiles is not recursive, so server subfolders are not backed up; an empty
                    // server folder counts as an error.
                    sFiles = Directory.GetFiles(sServerDirectory);
                    if (sFiles.Length > 0) {
                        for (i = 0; i < sFiles.Length; i++) {
                            sFile = sFiles[i].Substring(sFiles[i].LastIndexOf("\\") + 1);
                            Console.WriteLine(sFile);
                            File.Copy(sFiles[i], sBackupDirectory + "\\" + sFile);
                        }
                        Console.WriteLine("Backup Complete");
                    } else {
                        Console.WriteLine("No files to Backup.  Error Set");
                        bErrorState = true;
                    }
                } catch (Exception oTempException) {
                    oException = oTempException;
                    bErrorState = true;
                    Console.WriteLine("Error during Backup");
                    Console.WriteLine(oException.Message);
                }
            }
        }

        /// <summary>
        /// Stops before touching the server files when the backup folder is missing or empty; that
        /// case sets the error flag.
        /// </summary>
        public void RestoreBackup() {
            bool bExists;
            string[] sFiles;
            int i;
            Exception oException;
            string sFile;

            //Note that it is not a read or actual write, but a logical check for the folder
            bExists = Directory.Exists(sBackupDirectory);
            if (!bExists || Directory.GetFiles(sBackupDirectory).Length == 0) {
                Console.WriteLine("Backup doesn't exist or is empty");
                bErrorState = true;
                return;
            }
            sFiles = null;

            // A failed deletion is only logged and does not set the flag, so the restore still
            // copies files afterward.
            try {
                sFiles = Directory.GetFiles(sServerDirectory);
                if (sFiles.Length > 0) {
                    Console.WriteLine("Old Server file(s) detected, deleteing:");
                    for (i = 0; i < sFiles.Length; i++) {
                        Console.WriteLine(sFiles[i]);
                        File.Delete(sFiles[i]);
                    }
                    Console.WriteLine("Done");
                }
            } catch (Exception oTempEx) {
                oException = oTempEx;
                Console.WriteLine("Could not delete all the old files");
                Console.WriteLine(oException.Message);
            }

            try {
                Console.WriteLine("Restoring files:");
                sFiles = Directory.GetFiles(sBackupDirectory);
                if (sFiles.Length > 0) {
                    for (i = 0; i < sFiles.Length; i++) {
                        sFile = sFiles[i].Substring(sFiles[i].LastIndexOf("\\") + 1);
                        Console.WriteLine(sFile);
                        // File.Copy does not overwrite, so a server file that could not be deleted
                        // makes its copy fail; that failure is only logged, and the loop goes on
                        // with the next file.
                        try {
                            File.Copy(sFiles[i], sServerDirectory + "\\" + sFile);

                        } catch (Exception oCopyException) {
                            Console.WriteLine("Copy failed");
                        }
                    }
                    Console.WriteLine("Restore Complete");
                } else {
                    Console.WriteLine("No files to Restore.  Error Set");
                    bErrorState = true;
                }
            } catch (Exception oTempException) {
                oException = oTempException;
                bErrorState = true;
                Console.WriteLine("Error during Restore");
                Console.WriteLine(oException.Message);
            }
        }

        /// <summary>
        /// Writes update.blob from the given names; a name containing ':' counts as a full path and
        /// is stored by its file name only, while any other name is read relative to the server
        /// folder and stored exactly as given. An empty list sets the error flag.
        /// </summary>
        public void PackServerFiles(string[] sFiles) {
            Exception oException;
            int i;
            FileStream pkMain;
            bool bIsFullPath;
            FileStream fsTemp;
            long lFileLength;
            string sFileName;
            byte[] bFileName;
            byte[] bFileLength;
            int i2;
            long lWritten;

            //Note that it is not a real read or write, but a logical check for the folder
            if (!Directory.Exists(sUpdateDirectory)) {
                try {
                    Directory.CreateDirectory(sUpdateDirectory);
                } catch (Exception oTempException) {
                    oException = oTempException;
                    Console.WriteLine("Cannot create Update Folder");
                    bErrorState = true;
                }
            }

            if (!bErrorState) {
                try {
                    if (sFiles.Length > 0) {
                        i = 0;
                        // FileMode.Create replaces any existing blob.
                        pkMain = File.Open(sUpdateDirectory + "\\update.blob", FileMode.Create, FileAccess.ReadWrite);
                        while (i < sFiles.Length) {
                            bIsFullPath = false;
                            if (sFiles[i].Contains(":")) {
                                bIsFullPath = true;
                            }
                            if (!bIsFullPath) {
                                Console.WriteLine("Adding: " + sServerDirectory + "\\" + sFiles[i]);
                            } else {
                                Console.WriteLine("Adding: " + sFiles[i]);
                            }
                            fsTemp = null;
                            if (bIsFullPath) {
                                fsTemp = File.OpenRead(sFiles[i]);
                            } else {
                                fsTemp = File.OpenRead(sServerDirectory + "\\" + sFiles[i]);
                            }

                            lFileLength = fsTemp.Length;
                            sFileName = sFiles[i];
                            if (bIsFullPath) {
                                sFileName = sFiles[i].Substring(sFiles[i].LastIndexOf("\\") + 1);
                            }
                            bFileName = Encoding.ASCII.GetBytes(sFileName);
                            // The name length is kept in a single byte, so a stored name can be at
                            // most 255 ASCII bytes.
                            pkMain.WriteByte((byte)bFileName.Length);
                            pkMain.Write(bFileName, 0, bFileName.Length);
                            bFileLength = new byte[8];
                            // Writes the size least significant byte first; for example, 1000
                            // (0x3E8) is written as E8 03 00 00 00 00 00 00.
                            for (i2 = 0; i2 < bFileLength.Length; i2++) {
                                bFileLength[i2] = (byte)(lFileLength & 0XFF);
                                lFileLength >>= 8;
                            }
                            pkMain.Write(bFileLength, 0, bFileLength.Length);

                            lWritten = 0;
                            // The shifting loop above reduced lFileLength to zero, so it is read
                            // again from the source stream.
                            lFileLength = fsTemp.Length;
                            while (lWritten < lFileLength) {
                                pkMain.WriteByte((byte)fsTemp.ReadByte());
                                lWritten++;
                            }
                            i++;
                            fsTemp.Close();
                        }
                        pkMain.Close();
                    } else {
                        bErrorState = true;
                        Console.WriteLine("Cannot find any files!");
                    }

                } catch (Exception oTempException) {
                    oException = oTempException;
                    bErrorState = true;
                    Console.WriteLine(oException.Message);
                }
            }

        }

        /// <summary>
        /// Unpacks only when both the update folder and update.blob exist and no earlier step has
        /// set the error flag.
        /// </summary>
        public void UnpackUpdate() {
            if (!Directory.Exists(sUpdateDirectory)) {
                bErrorState = true;
                Console.WriteLine("Update folder not found");
            } else {
                if (!File.Exists(sUpdateDirectory + "\\update.blob")) {
                    bErrorState = true;
                    Console.WriteLine("Packed update file not found");
                } else {
                    if (!bErrorState) {
                        UnpackWorker();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the records written by PackServerFiles one after another and writes each one as a
        /// file under the update folder. Any exception, including a rejected name, sets the error
        /// flag.
        /// </summary>
        private void UnpackWorker() {
            FileStream fsUnpack = null;
            Exception oException;

            try {
                fsUnpack = File.OpenRead(sUpdateDirectory + "\\update.blob");
            } catch (Exception oTempException) {
                oException = oTempException;
                bErrorState = true;
                Console.WriteLine("Cannot open update file");
                Console.WriteLine(oException.Message);
            }

            if (!bErrorState) {
                try {
                    long lTotal, lWritten;
                    int nLength;
                    byte[] bFileName, bFileLength;
                    string sFileName;
                    long nFileLength;
                    int i;
                    FileStream fsTemp;

                    lTotal = fsUnpack.Length;
                    lWritten = 0;
                    while (lWritten < lTotal) {
                        // Each pass of the loop consumes exactly one record, in the same order the
                        // fields were written.
                        nLength = fsUnpack.ReadByte();
                        bFileName = new byte[nLength];
                        fsUnpack.Read(bFileName, 0, bFileName.Length);
                        bFileLength = new byte[8];
                        fsUnpack.Read(bFileLength, 0, bFileLength.Length);
                        sFileName = Encoding.ASCII.GetString(bFileName);
                        nFileLength = 0;
                        // Rebuilds the size from the last byte to the first, reversing the pack
                        // step, so E8 03 00 00 00 00 00 00 becomes 1000.
                        for (i = bFileLength.Length - 1; i > -1; i--) {
                            nFileLength <<= 8;
                            nFileLength += bFileLength[i];
                        }

                        string sEntryPath = GetUpdateEntryPath(sFileName);
                        // A stored name that includes folder parts gets those folders created
                        // inside the update folder.
                        Directory.CreateDirectory(Path.GetDirectoryName(sEntryPath));
                        fsTemp = File.Open(sEntryPath, FileMode.Create);
                        for (i = 0; i < nFileLength; i++) {
                            fsTemp.WriteByte((byte)fsUnpack.ReadByte());
                        }
                        fsTemp.Close();

                        // The stream position after a record marks how much has been read, so the
                        // loop stops exactly at the end of the blob.
                        lWritten = fsUnpack.Position;
                    }
                    fsUnpack.Close();
                } catch (Exception oTempException) {
                    oException = oTempException;
                    bErrorState = true;
                    Console.WriteLine(oException.Message);
                }
            }
        }

        private string GetUpdateEntryPath(string sFileName) {
            string sBase = Path.GetFullPath(sUpdateDirectory).TrimEnd('\\') + "\\";
            string sTarget = Path.GetFullPath(Path.Combine(sBase, sFileName));
            if (!sTarget.StartsWith(sBase, StringComparison.OrdinalIgnoreCase) || sTarget.Length == sBase.Length) {
                throw new IOException("Invalid file name in update file: " + sFileName);
            }
            return sTarget;
        }

        /// <summary>
        /// Deletes every top-level file in the update folder except update.blob and
        /// remoteupdate.exe, comparing names case-insensitively by lowercasing them; any failure
        /// sets the error flag.
        /// </summary>
        public void CleanUpdateFolder() {
            string[] sFiles = null;

            Console.WriteLine("Cleaning update folder");
            try {
                sFiles = Directory.GetFiles(sUpdateDirectory);
                for (int i = 0; (sFiles != null) && (i < sFiles.Length); i++) {
                    string sFile = sFiles[i].Substring(sFiles[i].LastIndexOf("\\") + 1);
                    sFile = sFile.ToLower();
                    if (!sFile.Equals("update.blob") && !sFile.Equals("remoteupdate.exe")) {
                        File.Delete(sFiles[i]);
                    }
                }
                Console.WriteLine("Update folder clean done");
            } catch (Exception oTempException) {
                bErrorState = true;
                Console.WriteLine("Could not delete outdated update files");
                Console.WriteLine(oTempException.Message);
            }


        }

        /// <summary>
        /// Copies every top-level file in the update folder except update.blob and remoteupdate.exe
        /// into the server folder, deleting an existing target first because File.Copy does not
        /// overwrite. Names are lowercased before the paths are built, so the copied files get
        /// lowercase names. The first failure stops the remaining copies and sets the error flag.
        /// </summary>
        public void CopyUpdateToServer() {
            string[] sFiles = null;

            Console.WriteLine("Updating Server Files");
            try {
                sFiles = Directory.GetFiles(sUpdateDirectory);
                for (int i = 0; (sFiles != null) && (i < sFiles.Length); i++) {
                    string sFile = sFiles[i].Substring(sFiles[i].LastIndexOf("\\") + 1);
                    sFile = sFile.ToLower();
                    if (!sFile.Equals("update.blob") && !sFile.Equals("remoteupdate.exe")) {
                        if (File.Exists(sServerDirectory + "\\" + sFile)) {
                            File.Delete(sServerDirectory + "\\" + sFile);
                        }
                        File.Copy(sUpdateDirectory + "\\" + sFile, sServerDirectory + "\\" + sFile);
                    }
                }
                Console.WriteLine("Server Updated");
            } catch (Exception oXception) {
                bErrorState = true;
                Console.WriteLine(oXception.Message);
            }

            
        }

        /// <summary>
        /// Launches ProccessCop.exe from the server folder with that folder as its working
        /// directory; a failure to start is only logged and does not set the error flag.
        /// </summary>
        public void StartServer() {
            System.Diagnostics.Process prcTemp = new System.Diagnostics.Process();
            Console.WriteLine("starting: " + sServerDirectory + "\\ProccessCop.exe");
            prcTemp.StartInfo.FileName = sServerDirectory + "\\ProccessCop.exe";
            prcTemp.StartInfo.WorkingDirectory = sServerDirectory;
            try {
                prcTemp.Start();
            } catch (Exception oTempException) {
                Console.WriteLine(oTempException.Message);
            }
        }
    }
}
