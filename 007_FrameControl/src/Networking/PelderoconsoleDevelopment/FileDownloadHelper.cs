/*
 * Downloads a remote file in chunks, either into a caller's stream or, through a temp file in the
 * working directory, into a local path. StartCommand prepares the temp file, sends a header
 * request and blocks on mreLocal. ClientResponse answers the header reply by requesting the first
 * chunk; it answers each data reply by appending the data and requesting the next chunk, until
 * FileSize bytes have arrived. Done stops the timer, deletes any leftover temp file and releases
 * StartCommand. Done runs on denied access, completion, temp-file failure or timeout, and Error
 * and ErrorMessage are set on the failure paths.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;

using Communications;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    /// <summary>
    /// Download a file from the SBC, into a provided stream, or through a temp file into the local file specified.
    /// </summary>
    public class FileDownloadHelper : CommandHelper
    {
        /// <summary>
        /// Set only after a successful move to the local path; the caller is then responsible for
        /// closing it.
        /// </summary>
        public FileStream FileHandle;
        public bool AccessGranted;

        string sRemotePath; // trying to get file on remote machine from 
        string sLocalPath;  //and saving it locally into this path
        bool bUseLocalStream;
        Stream sFileStream;
        long FileSize;
        long CurrentIndex;
        byte[] MD5Hash;
        long DownloadedData;
        long PacketSize;
        ManualResetEvent mreLocal;
        FileStream fsTempFile;
        string TempFileName;

        public int StartDownloadTimeout { get; set; }

        //file download of remote file and save locally
        public FileDownloadHelper(string RemotePath, string LocalPath)
            : base()
        {
            // Only the wait for the header reply uses this value; every later packet resets the
            // deadline to a fixed 30 s.
            this.StartDownloadTimeout = 30000;
            this.sLocalPath = LocalPath;
            this.sRemotePath = RemotePath;
            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            this.tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback), null, Timeout.Infinite, Timeout.Infinite);
            this.MD5Hash = new byte[32];
            // Chunk size of 0x4B0, that is 1200 bytes, asked for in each data request.
            this.PacketSize = 0x4B0;
        }

        public FileDownloadHelper(string RemotePath, Stream stream)
            : base()
        {
            this.StartDownloadTimeout = 30000;
            this.sFileStream = stream;
            this.bUseLocalStream = true;
            this.sRemotePath = RemotePath;
            this.mreLocal = new ManualResetEvent(false);
            this.mreLocal.Reset();
            this.tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback), null, Timeout.Infinite, Timeout.Infinite);
            this.MD5Hash = new byte[32];
            this.PacketSize = 0x4B0;
        }

        public override void StartCommand()
        {
            bool mustreturn = false;

            //create temp local file, when not downloading into a stream
            if (!this.bUseLocalStream)
            {
                // CreateTempFile returns true on success; false skips the request and ends the
                // command at once with ErrorMessage set.
                mustreturn = this.CreateTempFile();
            }
            else
            {
                mustreturn = true;
            }

            if (!mustreturn)
            {
                // Done releases mreLocal, and returning here avoids sending a request whose data
                // would have nowhere to go.
                Done();
                return;
            }
               
            SBCCommands.RequestFileRead headerreq = new SBCCommands.RequestFileRead();
            headerreq.FullPathAndFileName = this.sRemotePath;
            TCPPacket packet = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdRequestHeaderInfo, headerreq.Payload.Length, 0, headerreq.Payload);
            try
            {
                this.tCommandTimeout.Change(this.StartDownloadTimeout, -1);
            }
            catch (Exception ex)
            {

            }
            if (this.PacketReadyToSend != null)
            {
                this.PacketReadyToSend(packet, new EventArgs());
            }
            // Blocks even when PacketReadyToSend has no subscriber, in which case only the start
            // timeout ends the wait.
            this.mreLocal.WaitOne();
        }

        private void NoResponseCallback(Object o)
        {
            // Runs on a thread-pool thread when the deadline passes, concurrently with
            // StartCommand's wait.
            this._CommandError = true;
            this._ErrorMSG = "Download Timeout";
            //close the file if it was left open
            if (this.FileHandle != null)
            {
                this.FileHandle.Close();
                this.FileHandle = null;
            }
            this.Done();
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            try
            {
                // Any incoming packet restarts the 30 s deadline, so a slow but steady transfer
                // does not time out.
                this.tCommandTimeout.Change(30000, -1);
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (tcp != null)
                {
                    if (tcp.PacketType == PacketID.PeldeRoConsole)
                    {
                        PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                        //get the header response
                        if (cmd == PeldeRoConsoleCommands.cmdRequestHeaderInfoResult)
                        {
                            SBCCommands.RequestFileRead headerresponse = new SBCCommands.RequestFileRead(tcp);
                            // FileSize is the total that the data loop counts down to; a zero
                            // length leads to a 0-byte request and completion on the first data
                            // reply.
                            this.FileSize = headerresponse.FileLength;
                            this.AccessGranted = headerresponse.RequestGranted;
                            // A denied header ends the command with AccessGranted false, but Error
                            // is not set.
                            if (!this.AccessGranted)
                            {
                                this.Done();
                            }
                            else
                            {
                                long idesired = this.PacketSize;
                                // The first request asks for at most one chunk: a 500-byte file
                                // gets a 500-byte request at offset 0, and a 3000-byte file gets a
                                // 1200-byte request.
                                if (this.PacketSize > headerresponse.FileLength) idesired = headerresponse.FileLength;
                                SBCCommands.RequestFileData datarequest = new SBCCommands.RequestFileData(0, (int)idesired);
                                datarequest.ResponseRequired = true;
                                byte[] temp = datarequest.PayLoad;
                                tcp = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdRequestData, temp.Length, 0, temp);
                                this.PacketReadyToSend(tcp, new EventArgs());
                            }
                        }
                        //get the amount of data we requested
                        else if (cmd == PeldeRoConsoleCommands.cmdRequestDataResult)
                        {
                            //store to the binary file
                            SBCCommands.RequestFileData datamsg = new SBCCommands.RequestFileData(tcp);
                            
                            if (!this.bUseLocalStream)
                            {
                                // The lock serializes writes if replies are delivered on more than
                                // one thread at once.
                                lock (this.fsTempFile)
                                {
                                    this.fsTempFile.Write(datamsg.FileDataToAppend, 0, datamsg.FileDataToAppend.Length);
                                }
                            }
                            else
                            {
                                lock ( this.sFileStream )
                                {
                                    this.sFileStream.Write(datamsg.FileDataToAppend, 0, datamsg.FileDataToAppend.Length);
                                }
                            }
                            this.DownloadedData += datamsg.FileDataToAppend.Length;
                            // For a 3000-byte file: after 1200 bytes, 1800 remain and 1200 are
                            // requested; after 2400, the last 600 are requested; after 3000,
                            // nothing remains and the transfer finishes.
                            long idesired = this.FileSize - this.DownloadedData;
                            if (idesired > 0)
                            {
                                long idesiredrequest = this.PacketSize;
                                if (this.PacketSize >= idesired) idesiredrequest = idesired;
                                // The next chunk is requested only when the received message has
                                // ResponseRequired set; otherwise nothing more is sent, and only
                                // further data or the timeout moves the command on.
                                if (datamsg.ResponseRequired)
                                {
                                    datamsg = new SBCCommands.RequestFileData(this.DownloadedData, (int)idesiredrequest);
                                    tcp = new TCPPacket(PacketID.PeldeRoConsole, PeldeRoConsoleCommands.cmdRequestData, datamsg.PayLoad.Length, 0, datamsg.PayLoad);
                                    this.PacketReadyToSend(tcp, new EventArgs());
                                }
                            }
                            else
                            {
                                // In stream mode the data is already in the caller's stream, so
                                // only the temp-file case needs a move.
                                if (!this.bUseLocalStream)
                                {
                                    // Its result is not checked; a failed move leaves Error and
                                    // ErrorMessage set, and Done then deletes the temp file.
                                    this.MoveToLocalFile();
                                }
                                this.Done();
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
            }
        }

        protected override void Done()
        {
            try
            {
                // Stopping and then disposing keeps the timer from firing again after completion.
                this.tCommandTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                this.tCommandTimeout.Dispose();
            }
            catch (Exception ex)
            {
            }
            // After a successful move the temp name no longer exists, so this removes the temp
            // file only after a failure, a denial or a timeout.
            if (!bUseLocalStream)
            {
                DeleteTempFile();
            }
            this.mreLocal.Set();
            base.Done();
        }

        private bool MoveToLocalFile()
        {
            bool bSuccess = false;
            bool deleteError = false;
            // A null or empty local path skips the move and returns false without setting an
            // error, leaving the temp file for Done to delete.
            if ((this.sLocalPath != null) && (this.sLocalPath.Length > 0))
            {
                // File.Move fails when the destination already exists, so any previous file is
                // deleted first; if that delete fails, the move is skipped.
                if (File.Exists(this.sLocalPath))
                {
                    try
                    {
                        File.Delete(this.sLocalPath);
                    }
                    catch (Exception ex)
                    {
                        deleteError = true;
                        this._ErrorMSG = "Could not delete '" + this.sLocalPath + "'";
                        this._CommandError = true;
                    }
                }
                if (!deleteError)
                {
                    if (this.fsTempFile != null)
                    {
                        try
                        {
                            // Closed so the temp file is no longer held open when it is moved.
                            this.fsTempFile.Close();
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    try //to move the file from the temp location to the local file
                    {
                        File.Move(this.TempFileName, this.sLocalPath);
                        // keep the file open so the user has access to it
                        this.FileHandle = File.Open(this.sLocalPath, FileMode.Open);  
                        bSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        this._ErrorMSG = "Could not move temp file '" + this.TempFileName + "' to '" + this.sLocalPath + "'";
                        this._CommandError = true;
                        bSuccess = false;
                    }
                }
            }
            return bSuccess;
        }

        private bool CreateTempFile()
        {
            bool bSuccess = false;
            try
            {
                Guid newguid = Guid.NewGuid();
                // A GUID in hyphenated "D" form plus .tmp gives a unique name; the name is
                // relative, so the file is created in the current working directory.
                this.TempFileName = newguid.ToString("D") + ".tmp";
                this.fsTempFile = File.Create(this.TempFileName);
                bSuccess = true;
            }
            catch (Exception ex)
            {
                this._CommandError = true;
                this._ErrorMSG = "Error creating temp file";
                bSuccess = false;
            }
            return bSuccess;
        }

        private void DeleteTempFile()
        {
            if (this.fsTempFile != null)
            {
                try
                {
                    // Closing first releases the handle so the delete below can succeed.
                    this.fsTempFile.Close();
                }
                catch (Exception ex)
                {
                }
            }
            if (this.TempFileName != null && this.TempFileName.Length > 0)
            {
                try
                {
                    if (File.Exists(this.TempFileName))
                    {
                        File.Delete(this.TempFileName);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
