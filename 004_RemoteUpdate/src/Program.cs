/*
 * Backs up, unpacks and installs a packed server update when the first argument is "-update", or
 * builds that packed update from the named files when it is "-pack". One UpdateLogic instance
 * carries the directories and a single error flag, and each step of the update sequence checks the
 * flag before the next step runs. A failed install is rolled back from the backup taken at the
 * start, and the server is then restarted.
 */
using System;

namespace RemoteUpdate {
    class Program {
        static void Main(string[] args) {
            
            bool bUpdate = false;
            bool bPack = false;
            string[] sFileList = null;
            int i = 0;
            int ii;
            // Only args[0] picks the mode; for "-pack" the remaining arguments become the file
            // list, shifted down by one, so "-pack a.dll b.dll" yields sFileList = {"a.dll",
            // "b.dll"}.
            if ((args != null) && (args.Length >= 1)) {
                if (args[0].Equals("-update")) {
                    bUpdate = true;
                } else if (args[0].Equals("-pack")) {
                    if (args.Length > 1) {
                        sFileList = new string[args.Length - 1];
                        i = 0;
                        for (ii = 1; ii < args.Length; ii++) {
                            sFileList[i] = args[ii];
                            i++;
                        }
                        bPack = true;
                    } else {
                        Console.WriteLine("No files to pack");
                    }
                }
            }


            // Echoes the raw command line, including the mode switch, before any work starts.
            for (i = 0; i < args.Length; i++) {
                Console.Write(args[i] + " ");
            }
            Console.Write("\r\n");

            // The constructor derives every directory from the current directory, so the program
            // has to be started from a folder one level below the server folder; if that
            // derivation fails, ErrorDetected is already true here.
            UpdateLogic uLogic = new UpdateLogic();
            Console.WriteLine("Working Directory: " + uLogic.WorkingDirectory);
            Console.WriteLine("Server Directory: " + uLogic.ServerDirectory);
            Console.WriteLine("Backup Directory: " + uLogic.BackupDirectory);
            Console.WriteLine("Update Directory: " + uLogic.UpdateDirectory);
            
            Console.WriteLine("");

            System.Threading.Thread.Sleep(500);
            if (bUpdate) {
                Update(uLogic);
            } else if (bPack) {
                PackUpdate(uLogic, sFileList);
                Console.WriteLine("Press any key to continue...");
                // ReadKey throws when console input is redirected, so the exception is swallowed
                // to let the program still exit normally.
                try {
                    Console.ReadKey(true);
                } catch (Exception oEx) {
                }
            } else {
                Console.WriteLine("nothing to do. Exiting");
            }
        }

        /// <summary>
        /// Success or failure is reported from the shared error flag rather than from a return
        /// value.
        /// </summary>
        private static void UnPackUpdate(UpdateLogic ulLogic) {
            Console.WriteLine("Unpacking update");
            ulLogic.UnpackUpdate();
            if (ulLogic.ErrorDetected) {
                Console.WriteLine("unpack failed");
            } else {
                Console.WriteLine("Update is unpacked and ready to install");
            }

        }

        private static void PackUpdate(UpdateLogic ulLogic, string[] sFiles) {
            Console.WriteLine("Packing server into update file");
            ulLogic.PackServerFiles(sFiles);
            if (ulLogic.ErrorDetected) {
                Console.WriteLine("Pack failed");
            } else {
                Console.WriteLine("Update Ready");
            }

        }

        /// <summary>
        /// The order matters: output goes to log.txt first, the backup must succeed before anything
        /// is deleted, and the update folder is cleaned before unpacking because CopyUpdateToServer
        /// copies every file left there except the blob and the updater.
        /// </summary>
        private static void Update(UpdateLogic ulLogic) {

            ulLogic.OutputToLogFile();
            ulLogic.Backup();
            if (!ulLogic.ErrorDetected) {
                ulLogic.CleanUpdateFolder();
                if (!ulLogic.ErrorDetected) {
                    UnPackUpdate(ulLogic);
                    if (!ulLogic.ErrorDetected) {
                        ulLogic.CopyUpdateToServer();
                        if (ulLogic.ErrorDetected) {
                            //We have to restore backup
                            Console.WriteLine("Error during update, restoring server to backup");
                            // Rolls back to the backup taken at the start of this run.
                            ulLogic.RestoreBackup();
                        }
                    }
                    // This second clean and the restart run whether unpack or copy failed, as long
                    // as the backup and the first clean succeeded.
                    ulLogic.CleanUpdateFolder();
                    ulLogic.StartServer();
                }
            } else {
                Console.WriteLine("Aborting because of error during backup");
            }
            // Console output returns to the screen here, so the final blank line is not written to
            // the log.
            ulLogic.CloseLogFile();
            Console.WriteLine("");
        }

    }
}
