/*
 * Runs a staged update of a sign on its own thread and exposes progress, stage text and a message
 * queue for a UI to poll. StartUpdate runs seven stages in order: connect and check the device,
 * build the flat schedule and list the used messages, pack them into a local temp archive, stop
 * output and upload the archive, delete the local copy, unpack it on the sign, then reload the
 * schedule and restart output. UpdateTime instead connects and sends the current UTC time followed
 * by a restart command. Each stage sets _Stage and resets _BaseProgressPercent, and each branch of
 * both workers ends in StageDone, which closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using FrameControl.Networking.PelderoconsoleDevelopment;
using SBCCommands = FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands;

namespace FrameControl
{
    public class SignUpdateManager
    {
        #region Variables

        /// <summary>
        /// Supplies the sign's host name or IP and its port, which are read in Stage1.
        /// </summary>
        private SignConfig scConfig;
        private string sWorkingDirectory;
        /// <summary>
        /// Relative name of the temp archive built in Stage3. The same string is the upload source
        /// in Stage4, the local file removed in Stage5 and the remote file name given to the sign
        /// in Stage6.
        /// </summary>
        private string CompressedFilePath;
        /// <summary>
        /// Full paths of the messages used by the flattened schedule, filled by Stage2. When the
        /// schedule uses no messages it is left as it was, and Stage3 then adds only the schedule.
        /// </summary>
        private string[] MessagePaths;

        /// <summary>
        /// Log lines for the UI, written from the worker thread. Every enqueue in this class locks
        /// the queue object itself, so a reader on another thread needs the same lock while
        /// dequeuing.
        /// </summary>
        public Queue<string> ConsoleMessages;
        /// <summary>
        /// Protocol endpoint wrapping client. It is created for each connection in Stage1 and used
        /// for every command sent to the sign.
        /// </summary>
        private FrameControl.Networking.PelderoconsoleDevelopment.PeldeRoEndpoint sce;
        /// <summary>
        /// TCP connection created in Stage1. It is null until then, which Cancel and StageDone
        /// check for.
        /// </summary>
        private Communications.TCPCommunications.TCPInterface client;
        private bool _Cancel;
        /// <summary>
        /// Number of progress slices: 7 for a full update, or 2 once UpdateTime sets it.
        /// </summary>
        private int _TotalStages;
        /// <summary>
        /// Setting false is ignored. With a live connection, cancelling does not set _Cancel
        /// directly: it marks _WaitingForCancel and forces a disconnect, and ClientDisconnected
        /// turns that into _Cancel. The workers read _Cancel only after a stage returns, so the
        /// current stage ends first, usually by failing on the dropped link. Errors from the forced
        /// disconnect are swallowed.
        /// </summary>
        public bool Cancel
        {
            get { return _Cancel; }
            set
            {
                //Only allow set to true    
                if (value == true)
                {
                    //Cancel update if update server acknowlages that there is an update
                    if (client != null && client.Connected == true)
                    {
                        try
                        {
                            _WaitingForCancel = true;

                            sce.ForceDisconnect();
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {//Otherwise, just cancel normaly.
                        _Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Set only by Cancel before forcing a disconnect, so ClientDisconnected can tell a
        /// requested drop from a lost link.
        /// </summary>
        private bool _WaitingForCancel = false;
        private bool _ErrorsDuringUpdate = false;
        public bool ErrorsDuringUpdate
        {
            get { return _ErrorsDuringUpdate; }
        }
        /// <summary>
        /// Holds 0 before starting, 1 to 7 while a stage runs, and -1 after StageDone.
        /// </summary>
        private int _Stage;
        public int Stage
        {
            get { return _Stage; }
        }
        public int TotalStages
        {
            get { return _TotalStages; }
        }
        private string _StageDescription; 
        public string StageDescription
        {
            get { return _StageDescription; }
        }
        /// <summary>
        /// Index 0 holds bytes sent and index 1 the total; the array object is handed to SendFile.
        /// It is replaced with a fresh zeroed array after each send attempt and in StageDone, so
        /// both properties then read 0.
        /// </summary>
        private long[] SentBytesTracker;
        public long SentBytes
        {
            get { return SentBytesTracker[0]; }
        }
        public long TotalBytesToSend
        {
            get { return SentBytesTracker[1]; }
        }
        /// <summary>
        /// Counts SendFile attempts, including a successful one. It is reset only in the
        /// constructor, so one manager makes at most three upload calls across all its updates.
        /// </summary>
        private int SendMessageFailedAttemptNumber = 0;
        /// <summary>
        /// Progress within the current stage, from 0 to 1. It is a one-element array so the same
        /// object can be passed to CreateCompressedZipFile and SendFile, which can then report
        /// progress through element 0.
        /// </summary>
        private double[] _BaseProgressPercent = new double[1];
        public double ProgressBarPercent
        {
            // Maps the stage number plus in-stage progress onto a fraction. For example, with 7
            // stages, _Stage 3 and in-stage 0.5 give 3/7 + (1/7)*0.5 = 0.5. The -1 set by
            // StageDone maps to exactly 1.
            get
            {
                double dProgress = 0;
                if (_Stage >= 0)
                {
                    //Use output of last stage as lower boundry
                    dProgress = (double)_Stage / _TotalStages;
                    //Then scale the _BaseProgressPercent[0] into the next slice
                    dProgress += ((double)1 / (double)_TotalStages) * _BaseProgressPercent[0];
                }
                else
                {//Done is -1
                    dProgress = 1;
                }
                return dProgress;
            }
        }

        #endregion

        /// <summary>
        /// Contructor for update manager
        /// </summary>
        /// <param name="WorkingDirectory">Path on local drive of files to update (everything in config\devices\custom\XXXXXX Except temp directory and detected_unknown.cdf)</param>
        public SignUpdateManager(string WorkingDirectory,SignConfig Config)
        {
            // No connection is made here. The manager starts at stage 0 with an empty byte tracker
            // until StartUpdate or UpdateTime runs.
            _Cancel = false;
            _TotalStages = 7;

            scConfig = Config;
            sWorkingDirectory = WorkingDirectory;
            //Add first message
            ConsoleMessages = new Queue<string>();

            _Stage = 0;
            _StageDescription = "Update not started";
            SendMessageFailedAttemptNumber = 0;
            
            SentBytesTracker = new long[2];
        }
        public void StartUpdate()
        {
            // Runs the full update on a new thread and returns at once. Progress is then read
            // through the properties and ConsoleMessages.
            Thread t = new Thread(BackgroundWorker);
            t.Start();
        }
        public void UpdateTime()
        {
            // The time update uses only Stage1 and Stage2UpdateTime, so progress is split into two
            // slices. This is set before the thread starts so ProgressBarPercent already uses it.
            _TotalStages = 2;
            Thread t = new Thread(BackgroundTimeUpdateWorker);
            t.Start();
        }

        /// <summary>
        /// Enqueues one log line under the same lock that the inline enqueues elsewhere use.
        /// </summary>
        private void AddMessageToConsole(string Message)
        {
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(Message);
            }
        }
        /// <summary>
        /// The background thread that handles all functions of the class.  To allow for computer and cancel track progress.
        /// </summary>
        /// <param name="o"></param>
        private void BackgroundTimeUpdateWorker(object o)
        {
            //See AView Documents - Centurion for test plan
            if (Stage1() == true && _Cancel == false)
            {
                // The return value of Stage2UpdateTime is not used, because it records its own
                // failures in _ErrorsDuringUpdate. StageDone then closes the connection in both
                // branches.
                Stage2UpdateTime();
                StageDone();
            }
            else
            {
                _ErrorsDuringUpdate = true;
                StageDone();
            }
        }

        private bool Stage2UpdateTime()
        {
            _Stage = 2;
            _StageDescription = "Sending Time";

            _BaseProgressPercent[0] = 0;
            string strUpdateMessage = "Uploading time to sign";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }

            // Sends the current UTC time, then asks the sign to restart its server; the failure
            // text below says the new time does not show until that restart. In-stage progress
            // moves to 0.5 after the time is sent and to 1 after a successful send.
            bool success = sce.UpdateRemoteSBCTime(DateTime.UtcNow);

            _BaseProgressPercent[0] = .5;
            if (success)
            {
                strUpdateMessage = "Time sent";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }

                success = sce.SendENVControl(SBCCommands.EnvControl.RESTART_PELDERO);
               
                _BaseProgressPercent[0] = 1;
                if (success)
                {
                    strUpdateMessage = "Sign restarted";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
                else
                {
                    // A failed restart still leaves the time sent on the sign. It is logged as an
                    // error and returned as false.
                    _ErrorsDuringUpdate = true;
                    strUpdateMessage = "Error restarting sign server.  New time will not show until sign is power-cycled or the server is restarted.";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
            }
            else
            {
                strUpdateMessage = "Error sending time";
                _ErrorsDuringUpdate = true;
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }

            return success;
        }

        /// <summary>
        /// The background thread that handles all functions of the class.  To allow for computer and cancel track progress.
        /// </summary>
        /// <param name="o"></param>
        private void BackgroundWorker(object o)
        {           
            //See AView Documents - Centurion for test plan
            if (Stage1() == true && _Cancel == false)//Check if connected and available to upgrade
            {
                // Each condition runs left to right with short-circuit &&. Connected() goes first,
                // so a dropped link stops the run before the next stage starts. Then comes the
                // stage itself, and then _Cancel, which is read only once the stage has returned.
                if (Connected() == true && Stage2() == true && _Cancel == false)//Load schedule and get message list
                {
                    if (Connected() == true && Stage3() == true && _Cancel == false)//Compile schedule and messages
                    {
                        if (Connected() == true && Stage4() == true && _Cancel == false)//Upload files to Sign
                        {
                            // Stage5 runs whatever its result, and that result is not checked. A
                            // failure to delete the local archive only logs a message.
                            Stage5();//Delete compiled files
                            if (Connected() == true && Stage6() == true && _Cancel == false)//Expand compiled file on sign
                            {
                                // Stage7 has no Connected() or _Cancel check before it.
                                if (Stage7() == true)//Execute loading new schedule
                                {                                    
                                    string strUpdateMessage = "Update completed with no errors.";
                                    lock (ConsoleMessages)
                                    {
                                        ConsoleMessages.Enqueue(strUpdateMessage);
                                    }
                                    StageDone();
                                }
                                else//Failed Loading
                                {
                                    _ErrorsDuringUpdate = true;
                                    StageDone();
                                }
                            }
                            else//Failed Xtracting
                            {
                                _ErrorsDuringUpdate = true;
                                // Stage4 may have turned frame output off, so output is turned
                                // back on if the link is still up. Otherwise the sign is left as
                                // it was.
                                if (client.Connected)//Stage4 stopped the output, turn it back on
                                {
                                    sce.SendENVControl(SBCCommands.EnvControl.ENABLE_FRAME_OUTPUT_ON);
                                }
                                StageDone();
                            }
                        }
                        else//Failed uploading
                        {
                            _ErrorsDuringUpdate = true;
                            if (client.Connected)//Stage4 stopped the output, turn it back on
                            {
                                sce.SendENVControl(SBCCommands.EnvControl.ENABLE_FRAME_OUTPUT_ON);
                            }
                            StageDone();
                        }
                    }
                    else
                    {
                        _ErrorsDuringUpdate = true;
                        StageDone();
                    }
                }
                else
                {
                    _ErrorsDuringUpdate = true;
                    StageDone();
                }
            }
            else//Cancel was called before stage completion
            {
                // Reached when Stage1 fails or when cancel is already set once it returns.
                _ErrorsDuringUpdate = true;
                StageDone();
            }
        }
        private bool Connected()
        {
            // Reads client, which is called only after Stage1 has succeeded and created it. It
            // logs the reason before returning false.
            bool bConnected = client.Connected;
            if (!bConnected)//If not connected, add message
            {
                string strUpdateMessage = "Canceled because remote disconnected";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            return bConnected;
        }
        /// <summary>
        /// Stage 1: Connect to sign.
        /// </summary>
        /// <returns></returns>
        private bool Stage1()
        {
            _Stage = 1;
            _StageDescription = "Connecting";

            // In-stage progress runs 0, then 0.25 before connecting, 0.5 once the endpoint exists,
            // and 0.75 after the device check passes.
            _BaseProgressPercent[0] = 0;
            string strUpdateMessage = "Task 1: Connecting to sign";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }

            bool bResult = true;

            //Connect
            string ip = scConfig.GetIP();
            System.Net.IPAddress address = null;
            try
            {
                // Resolves the configured text as a host name or address and takes the first IPv4
                // (4-byte) entry. If no entry is IPv4, the loop ends with address holding the last
                // entry. An empty result or any resolution error falls back to loopback 127.0.0.1.
                System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(ip);
                if (addresses != null && addresses.Length >= 1)
                {
                    bool foundIPv4 = false;
                    int i = 0;
                    while (!foundIPv4 && i < addresses.Length)
                    {
                        address = addresses[i++];
                        if (address.GetAddressBytes().Length == 4)
                        {
                            foundIPv4 = true;
                        }
                    }
                }
                else
                {
                    address = System.Net.IPAddress.Parse("127.0.0.1");
                }
            }
            catch (Exception) // Handle parsing failure, if the text is not a valid IP
            {
                // Default to loopback address
                address = System.Net.IPAddress.Parse("127.0.0.1");
            }
            int port = 9760; //default port
            try
            {
                // A port that Convert.ToInt32 cannot parse is logged and replaced by 9760.
                port = Convert.ToInt32(scConfig.GetPort());
            }
            catch(Exception)
            {//Defualt port
                port = 9760;
                strUpdateMessage = "Invalid Port, using defualt: 9760";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            try
            {
                _BaseProgressPercent[0] = .25;
                System.Net.Sockets.TcpClient TCPPort = new System.Net.Sockets.TcpClient();
                // Connect blocks until the TCP link is up, or it throws. Any exception from here
                // through the device query is logged and makes the stage return false.
                TCPPort.Connect(address, port);

                client = new Communications.TCPCommunications.TCPInterface(TCPPort);

                sce = new FrameControl.Networking.PelderoconsoleDevelopment.PeldeRoEndpoint(client);
                // Subscribed before any command is sent, so a disconnect forced by Cancel during
                // the rest of the update reaches ClientDisconnected.
                sce.ClientDisconnected_Event += new EventHandler(ClientDisconnected);

                _BaseProgressPercent[0] = .5;

                GlobalIDHelper deviceID = sce.GetClientDeviceID();

                string sVersion = deviceID.Version[0].ToString() + "." + deviceID.Version[1].ToString() + "." + deviceID.Version[2].ToString() + "." + deviceID.Version[3].ToString();

                // Only CENTURION devices are accepted. For any other device the reason is logged
                // and the connection is shut down.
                if ((int)deviceID.DetectedDevice != (int)Communications.CommandSet.DeviceID.CENTURION)
                {
                    strUpdateMessage = "Incompatible device: " + deviceID.DetectedDevice.ToString() + "vs: " + sVersion;
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                    client.shutdown();
                }
                else
                {
                    _BaseProgressPercent[0] = .75;
                    strUpdateMessage = "Sign detected running version: " + sVersion;
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
            }
            catch (Exception E)
            {
                strUpdateMessage = "Error connecting to sign: " + E.Message;
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Turns a disconnect into a cancel only when Cancel requested it. An unexpected drop
        /// leaves _Cancel false and is caught instead by the Connected() checks between stages.
        /// </summary>
        private void ClientDisconnected(object sender, EventArgs e)
        {
            if (_WaitingForCancel == true)
                _Cancel = true;
        }

        /// <summary>
        /// Stage 2: Load schedule and extract messages
        /// </summary>
        /// <returns></returns>
        private bool Stage2()
        {
            _Stage = 2;
            _StageDescription = "Gathering Files";
            _BaseProgressPercent[0] = 0;

            bool bResult = true;

            string strUpdateMessage = "Task 2: Generating schedule for sign and gathering message list";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }
            // The schedule is built from the working directory only; the other constructor
            // arguments are null or empty.
            ScheduleBuilder CurrentSchedule = new ScheduleBuilder(null, null, null, sWorkingDirectory, string.Empty);
            bResult = CurrentSchedule.LoadShedule(sWorkingDirectory);
            _BaseProgressPercent[0] = .25;
            if (bResult)
            {
                // Flattening comes before GetUsedMessagesList, so the list is taken from the
                // flattened schedule.
                CurrentSchedule.TaltarenFlattenSchedule();
                _BaseProgressPercent[0] = .5;
                string[] UsedMessages = CurrentSchedule.GetUsedMessagesList();
                // No scheduled messages is not a failure at this point. The stage still returns
                // the load result, and Stage3 handles the case of no messages.
                if (UsedMessages == null || UsedMessages.Length < 1)
                {
                    strUpdateMessage = "No messages scheduled";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
                else
                {          
                    _BaseProgressPercent[0] = .75;
                    strUpdateMessage = UsedMessages.Length.ToString() + " messages found to upload";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                    MessagePaths = UsedMessages;                    
                }
            }
            else
            {
                strUpdateMessage = "Error opening schedule";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            return bResult;
        }

        private bool Stage3()
        {
            _Stage = 3;
            _StageDescription = "Compacting";
            bool bResult = true;
            _BaseProgressPercent[0] = 0;
            
            string strUpdateMessage = "Task 3: Compacting schedule and messages";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }

            GZipManager g = new GZipManager();
            int i = 0;
            bool bContainsMessage = false;
            while (MessagePaths != null && i < MessagePaths.Length)
            {                
                //Only add messages to message folder
                string messageOutputPath = "messages\\" + MessagePaths[i].Substring(MessagePaths[i].LastIndexOf("\\") + 1);
                // Each message goes into the archive's messages folder under its file name only,
                // meaning the text after the last backslash. For example, C:\data\msgs\a.msg
                // becomes messages\a.msg, and a path with no backslash is kept whole. A message
                // that AddFile rejects is logged and skipped.
                bool result = g.AddFile(MessagePaths[i], messageOutputPath);
                if (!result)
                {
                    strUpdateMessage = "Could not find message: " + MessagePaths[i] + ". Update will continue without it.";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
                else
                {
                    bContainsMessage = true;
                }
                i++;
            }
            //Add schedule
            bResult = g.AddFile(sWorkingDirectory + "\\schedule\\schedule-flat.cff", "schedule\\schedule.cff");
            // The working directory's schedule\schedule-flat.cff is stored in the archive as
            // schedule\schedule.cff.
            if (!bResult)
            {
                strUpdateMessage = "Error compacting schedule.";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }

            // With no message added, the archive is never written and the stage returns false.
            // This happens either through the schedule error or with "No messages to send." even
            // when the schedule was added.
            if (!bContainsMessage)
            {
                if (bResult)
                {
                    //Schedule but no messageds
                    bResult = false;
                    strUpdateMessage = "No messages to send.";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
            }
            else
            {
                //Finalize compiling
                Guid guidCompressed = Guid.NewGuid();
                FileStream memComp = null;
                try
                {
                    // The temp archive is named from a new GUID in hyphenated D format plus .tmp.
                    // As a relative path, it is created in the process's current directory, not
                    // the working directory.
                    CompressedFilePath = guidCompressed.ToString("D", System.Globalization.CultureInfo.CurrentCulture) + ".tmp";
                    memComp = File.Create(CompressedFilePath);
                }
                catch (Exception)
                {
                    strUpdateMessage = "Error creating temp compression file.";
                    bResult = false;

                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
                if (memComp != null)
                {
                    // Compresses everything added so far into the temp file and shares
                    // _BaseProgressPercent for in-stage progress. The stage result is set from
                    // this call.
                    bResult = g.CreateCompressedZipFile(memComp, _BaseProgressPercent);

                    if (bResult == false)
                    {
                        strUpdateMessage = "Error compressing files";
                        lock (ConsoleMessages)
                        {
                            ConsoleMessages.Enqueue(strUpdateMessage);
                        }
                    }
                    else
                    {
                        strUpdateMessage = "Update compacted and ready to upload.";
                        lock (ConsoleMessages)
                        {
                            ConsoleMessages.Enqueue(strUpdateMessage);
                        }
                    }
                    try
                    {
                        // The file is closed whether or not compression succeeded, and close
                        // errors are ignored.
                        memComp.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }           
            return bResult;
        }

        private bool Stage4()
        {
            _Stage = 4;
            _StageDescription = "Uploading";
            bool bResult = true;

            _BaseProgressPercent[0] = 0;
            string strUpdateMessage = "Task 4: Uploading messages and schedule to sign";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }

            //Stop message output
            bool success = sce.SendENVControl(SBCCommands.EnvControl.ENABLE_FRAME_OUTPUT_OFF);
            // Frame output is switched off before uploading. BackgroundWorker turns it back on if
            // uploading or unpacking fails, and Stage7 turns it on at the end.
            if (success)
            {
                // success is reused for the upload result. After a 250 ms pause, the upload is
                // retried while fewer than three attempts have been made, the last one failed, and
                // the link is still up.
                success = false;
                //Adding sleep 250ms here to prevent backed up messages from breaking something
                Thread.Sleep(250);

                while (SendMessageFailedAttemptNumber < 3 && !success && client.Connected)
                {
                    //Upload messages
                    success = sce.SendFile(CompressedFilePath, SentBytesTracker, _BaseProgressPercent);
                    SendMessageFailedAttemptNumber++;
                    // A fresh tracker before the next attempt restarts the byte counts from zero.
                    SentBytesTracker = new long[2];
                    if (!success)
                    {
                        strUpdateMessage = "Error uploading update try #" + SendMessageFailedAttemptNumber.ToString();
                        lock (ConsoleMessages)
                        {
                            ConsoleMessages.Enqueue(strUpdateMessage);
                        }
                    }
                }
                if (success == true)
                {
                    
                    strUpdateMessage = "Sign update uploaded";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
                else
                {
                    // If the link dropped, bResult stays true. BackgroundWorker's Connected()
                    // check before Stage6 then stops the update after Stage5 has run.
                    if (client.Connected)
                    {
                        bResult = false;
                        strUpdateMessage = "Giving up uploading update.";
                        lock (ConsoleMessages)
                        {
                            ConsoleMessages.Enqueue(strUpdateMessage);
                        }
                    }
                    else
                    {
                        strUpdateMessage = "No longer connected, cannot send update.";
                        lock (ConsoleMessages)
                        {
                            ConsoleMessages.Enqueue(strUpdateMessage);
                        }
                    }
                }
            }
            else
            {
                bResult = false;
                strUpdateMessage = "Error stopping sign message output";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            return bResult;
        }

        private bool Stage5()
        {
            _Stage = 5;
            _StageDescription = "Removing old Files";
            //Do not check for errors
            string strUpdateMessage = "Task 5: Deleting temporary files";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }
            _BaseProgressPercent[0] = 0; 
            bool bResult = true;
            // Deletes only the local archive; the copy uploaded to the sign is unpacked in Stage6
            // by the same name. A missing file or failed delete returns false, which
            // BackgroundWorker does not check.
            if (File.Exists(CompressedFilePath))//Paths to compacted file
            {
                try
                {
                    File.Delete(CompressedFilePath);
                }
                catch (Exception)
                {
                    bResult = false;
                    strUpdateMessage = "Unable to delete " + CompressedFilePath;
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
            }
            else
            {
                bResult = false;
                strUpdateMessage = "Could not locate compressed update file for removal";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            return bResult;
        }

        private bool Stage6()
        {
            _Stage = 6;
            _StageDescription = "Expanding Update";
            bool bResult = true;
            string strUpdateMessage = "";

            _BaseProgressPercent[0] = 0;
            strUpdateMessage = "Task 6: Expanding update on sign";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }
            // Asks the sign to unpack the archive it received under CompressedFilePath. This is
            // the only step that can make the stage return false.
            bool success = sce.UnZipRemoteFile(CompressedFilePath);
            if (success == true)
            {
                strUpdateMessage = "Update expanded";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }


                strUpdateMessage = "Deleteing unused messages";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
                // Then asks the sign to drop messages that the new schedule does not use. A
                // failure here is logged, but the stage still returns true.
                success = sce.SendENVControl(FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands.EnvControl.DELETE_UNUSED_MESSAGES);
                if (success)
                {
                    strUpdateMessage = "Unused messages deleted";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
                else
                {
                    strUpdateMessage = "Error deleting unused messages.  (Non-critical error)";
                    lock (ConsoleMessages)
                    {
                        ConsoleMessages.Enqueue(strUpdateMessage);
                    }
                }
            }
            else
            {//Critical
                bResult = false;
                strUpdateMessage = "Sign failed to exract update";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            return bResult;
        }

        private bool Stage7()
        {
            _Stage = 7;
            _StageDescription = "Starting New Schedule";
            _BaseProgressPercent[0] = 0;
            bool bResult = true;
            string strUpdateMessage = "Task 7: Starting new schedule";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }
            // Asks the sign to reload with the new files. A failure is recorded in
            // _ErrorsDuringUpdate, but output is still turned back on.
            bool success = sce.SendENVControl(SBCCommands.EnvControl.REINIT_PELDERO);
            if (success == true)
            {
                strUpdateMessage = "New schedule loaded";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }

            }
            else
            {
                strUpdateMessage = "Error loading new schedule";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
                _ErrorsDuringUpdate = true;
            }
            strUpdateMessage = "Starting message output";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(strUpdateMessage);
            }
            success = sce.SendENVControl(SBCCommands.EnvControl.ENABLE_FRAME_OUTPUT_ON);
            // The stage result comes only from the output-on command, so a failed reload followed
            // by restored output still returns true.
            bResult = success;
            
            if (success)
            {
                strUpdateMessage = "Messages are now running.";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            return bResult;
        }
        private void StageDone()
        {
            // Setting -1 makes ProgressBarPercent report 1. The client is shut down if one exists,
            // a cancel is logged, and the byte tracker is reset so SentBytes and TotalBytesToSend
            // read 0.
            _Stage = -1;
            _StageDescription = "Done";
            if (client != null)            
                client.shutdown();

            if (_Cancel)
            {
                string strUpdateMessage = "Sign update canceled";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(strUpdateMessage);
                }
            }
            SentBytesTracker = new long[2];
        }       
    }
}
