/*
 * Runs the dialog that pushes a sign's content or its firmware over one TCPComV2 connection and
 * shows progress while it does. For content, the Update button packs the required messages on the
 * UI thread and then hands over to UpdatePart2, which starts UpdatePart2Thread to connect; that
 * thread in turn starts UpdateSign for the request/reply exchange. In firmware mode, the button
 * starts SendFirmwareUpdate on its own thread instead. The senders report through static fields
 * rather than controls: log text goes into sWaitingText, progress into iMessagesDone, and outcome
 * into bDone and bErrors. The tConsoleUpdate timer polls those fields on the UI thread and
 * finishes the dialog once bDone is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Communications;
using FrameControl;
using MessageEditor_WPF;


namespace E_ClientCS
{
    public partial class ServerUpdate : Form
    {
        /// <summary>
        /// Holds the one connection that UI handlers and worker threads share. It is static, so it
        /// outlives a form instance, and the constructor does not reset it. UpdateSign and the
        /// failed-connect path of SendFirmwareUpdate set it back to null after Shutdown.
        /// </summary>
        private static TCPComV2 Client1 = null;
        /// <summary>
        /// Local root folder taken from the constructor. Message, schedule and stats paths are
        /// built from it, and it is also passed to each new TCPComV2.
        /// </summary>
        private static string sWorkingDirectory = "";
        /// <summary>
        /// Supplies the sign's IP and port, the LinuxServer choice between / and \ in remote names,
        /// and the size that CheckSignConfig compares.
        /// </summary>
        private static SignConfig scSign = null;
        /// <summary>
        /// Full local paths of the messages the timeline uses, filled by UpdatePart2 or
        /// tUpdate_Tick before sending starts. While it is null, CurrentMessageList and CurrentTime
        /// return null and SendMessages sends nothing between STARTUPDATE and ENDUPDATE.
        /// </summary>
        private static String[] sMessages = null;
        /// <summary>
        /// Thread running UpdateSign, started by UpdatePart2Thread or tUpdate_Tick.
        /// </summary>
        private static Thread tSender = null;
        /// <summary>
        /// Full form height from the designer, saved before the constructor collapses the form, so
        /// that the details toggle can open it again.
        /// </summary>
        private int iHeight = 0;
        /// <summary>
        /// Log text appended by the sending code and drained by tConsoleUpdate_Tick, which moves it
        /// into tbConsole and resets it to empty.
        /// </summary>
        private static String sWaitingText = "";
        /// <summary>
        /// Progress counter shown in pbAllFiles. A file that is sent and then answered with a final
        /// string reply adds 2: one step right after the send and one after that reply. This is why
        /// the bar maximum is set to twice the file count.
        /// </summary>
        private static int iMessagesDone = 0;
        /// <summary>
        /// File name currently being sent; the tick handler copies it into lblSend.
        /// </summary>
        private static String sCurrentMessageName = "";
        /// <summary>
        /// Cleared by the constructor.
        /// </summary>
        private static bool bPackDone = false;
        /// <summary>
        /// Set by the sending code when it has finished, whether or not it succeeded. The tick
        /// handler then switches the button to Done and stops polling.
        /// </summary>
        private static bool bDone = false;
        /// <summary>
        /// Copy of cbDateTime taken when Update is clicked. UpdateSign reads this field, not the
        /// checkbox.
        /// </summary>
        private static bool bSendDateTime = false;
        /// <summary>
        /// Set on any failed step. At the end, the tick handler paints the bar red and shows "Done
        /// with errors".
        /// </summary>
        private static bool bErrors = false;
        /// <summary>
        /// Timeline that UpdatePart2 and tUpdate_Tick ask for the list of used messages.
        /// </summary>
        private ScheduleBuilder sbTimeline = null;
        /// <summary>
        /// Set only by SetToUpdateFirmware. It makes the Update button run SendFirmwareUpdate
        /// instead of packing and sending messages.
        /// </summary>
        private bool bUpdateFirmware = false;

        /// <summary>
        /// Local paths of the firmware files sent by SendFirmwareUpdate.
        /// </summary>
        private String[] sUpdateFiles = null;

        public ServerUpdate(String sNewWorkingDirectory, SignConfig scNewSign, ScheduleBuilder sbTimelineNew)
        {
            // The status fields are static and keep values from any earlier dialog, so they are
            // reset here. Client1, sMessages and tSender are not reset.
            bDone = false;
            bErrors = false;
            bSendDateTime = false;
            sWorkingDirectory = sNewWorkingDirectory;
            scSign = scNewSign;
            InitializeComponent();
            // Records the designer height, then collapses the form to 130, which hides most of the
            // console box. panel1 is anchored to the bottom, so its buttons move up with the edge
            // and stay visible.
            this.iHeight = this.Height;
            this.Height = 130;
            iMessagesDone = 0;
            sWaitingText = "";
            sCurrentMessageName = "";
            bPackDone = false;
            this.sbTimeline = sbTimelineNew;
        }

        /// <summary>
        /// Switches the dialog to firmware mode and must be called before the user clicks Update.
        /// It hides the date/time option and the Sending label and puts instructions in lblSend.
        /// </summary>
        public void SetToUpdateFirmware(String[] sNewUpdateFiles)
        {
            this.bUpdateFirmware = true;
            this.sUpdateFiles = sNewUpdateFiles;
            cbDateTime.Visible = false;
            lblSending.Visible = false;
            this.lblSend.Text = "Click [Update] to install the new firmware to the sign.";
            // Two progress steps per acknowledged file, matching SendFirmwareUpdate: 4 files give
            // a maximum of 8. With no files, the maximum falls back to 100.
            if (sNewUpdateFiles != null && sNewUpdateFiles.Length > 0)
            {
                pbAllFiles.Maximum = sNewUpdateFiles.Length * 2;
            }
            else
            {
                pbAllFiles.Maximum = 100;
            }
        }

        /// <summary>
        /// Shuts the connection only when one exists and is still valid, then closes the form.
        /// btnUpdate_Click disables this button while a firmware send runs.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (Client1 != null)
            {
                if (Client1.ConnectionValid())
                {
                    Client1.Shutdown();
                }
            }
            this.Close();
        }

        /// <summary>
        /// Continues the content update once packing has returned; btnUpdate_Click calls it
        /// directly after BeginPackingRequiredMessages.
        /// </summary>
        public void PackDone()
        {
            UpdatePart2();
        }

        /// <summary>
        /// The button's Text is its state: "Update" starts a send, "Sending" (disabled) marks a
        /// send in progress, and "Done" closes the form. In firmware mode, any text other than Done
        /// starts SendFirmwareUpdate on a new thread. A firmware run that has finished falls
        /// through to the Done branch below.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            if (this.bUpdateFirmware && !btnUpdate.Text.Equals("Done"))
            {
                Thread tUpdateFirmware = new Thread(new ThreadStart(SendFirmwareUpdate));
                tUpdateFirmware.Start();
                btnCancel.Enabled = false;
                btnUpdate.Enabled = false;
                // The console timer is the only thing that later re-enables the buttons, once it
                // sees bDone.
                tConsoleUpdate.Enabled = true;
            }
            else
            {
                if (btnUpdate.Text.Equals("Update"))
                {
                    // The checkbox is read and then disabled here, so the value the worker sees
                    // cannot change during the send.
                    bSendDateTime = cbDateTime.Checked;
                    cbDateTime.Enabled = false;
                    btnUpdate.Text = "Sending";
                    btnUpdate.Enabled = false;
                    this.pbAllFiles.Value = 0;
                    // Packing runs on the UI thread, and PackDone is called as soon as
                    // BeginPackingRequiredMessages returns.
                    PackingWindow p = new PackingWindow(sWorkingDirectory, scSign);
                    p.BeginPackingRequiredMessages();
                    PackDone();
                }
                else
                {
                    if (btnUpdate.Text.Equals("Done"))
                    {
                        // Shutdown errors are swallowed, including a null Client1, so the form
                        // always closes.
                        try
                        {
                            Client1.Shutdown();
                            Client1 = null;
                        }
                        catch (Exception) { }
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the used-message list from the timeline and sets the bar to two steps per message:
        /// 5 messages give a maximum of 10. An empty or null list leaves the previous maximum.
        /// </summary>
        private void UpdatePart2()
        {
            sMessages = sbTimeline.GetUsedMessagesList();
            if (sMessages != null && sMessages.Length > 0)
            {
                pbAllFiles.Maximum = sMessages.Length * 2;
            }
            // The timer is enabled on the UI thread before the connect thread starts, so
            // connection text shows as soon as it is logged.
            tConsoleUpdate.Enabled = true;
            Thread tPart2 = new Thread(new ThreadStart(UpdatePart2Thread));
            tPart2.Start();
        }

        /// <summary>
        /// Worker-thread body of a content update, run only after a connection has been made.
        /// Messages go first. Any replies still pending are then read and logged, so the later
        /// steps start with nothing queued. After that come the schedule, the message list, the
        /// optional time, the stats and the reload. The method ends by setting bDone and closing
        /// the connection.
        /// </summary>
        private void UpdateSign()
        {
            SendMessages();
            sWaitingText += "Command Flush\r\n";
            // As the code reads replies throughout, 1 means binary data and 2 means a string
            // message. The loop stops when neither kind is pending.
            int iTest = Client1.DataAvailable();
            while (iTest > 0)
            {
                if (iTest == 1)
                {
                    Client1.GetBinaryData();
                    sWaitingText += "Binary data flushed\r\n";
                }
                else
                {
                    sWaitingText += "String data: " + Client1.GetMessage() + "\r\n";
                }
                iTest = Client1.DataAvailable();
            }
            SendSchedule();
            SendCurrentMessageList();
            if (bSendDateTime == true)
            {
                SendCurrentTime();
            }
            GetStats();
            SendReload();
            sWaitingText += "Communications ended \r\n";
            // bDone is set before Shutdown, so the tick handler can finish the dialog while the
            // connection closes.
            bDone = true;
            Client1.Shutdown();
            Client1 = null;
        }

        /// <summary>
        /// Asks the sign for its size and compares it with the local config. The reply must look
        /// like SIGNCONFIG=Width:96|Height:32, with exactly two non-empty parts after the split. It
        /// returns true only on an exact match. Without a valid connection it returns false with no
        /// log text.
        /// </summary>
        private static bool CheckSignConfig()
        {
            bool bChecked = false;
            if (Client1.ConnectionValid())
            {
                sWaitingText += "Checking for compatible sign...";
                Client1.Send("GETSIGNCONFIG");
                Client1.WaitForData();
                if (Client1.DataAvailable() == 2)
                {
                    String sData = Client1.GetMessage();
                    if (sData.StartsWith("SIGNCONFIG="))
                    {
                        // 11 is the length of "SIGNCONFIG=". What remains should be
                        // "Width:W|Height:H".
                        sData = sData.Substring(11);
                        String[] sDetails = sData.Split(new String[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        if (sDetails != null && sDetails.Length == 2)
                        {
                            if (sDetails[0].StartsWith("Width:") && sDetails[1].StartsWith("Height:"))
                            {
                                int iLocalWidth = scSign.GetWith();
                                int iLocalHeight = scSign.GetHeight();
                                // In VP mode the local size is halved before comparing, so a local
                                // 192x64 is checked against 96x32.
                                if (scSign.IsVP())
                                {
                                    iLocalWidth /= 2;
                                    iLocalHeight /= 2;
                                }
                                try
                                {
                                    // 6 and 7 skip "Width:" and "Height:". A non-numeric value
                                    // lands in the catch and is flagged. Numeric but different
                                    // sizes return false without logging anything.
                                    int iWidth = Convert.ToInt32(sDetails[0].Substring(6));
                                    int iHeight = Convert.ToInt32(sDetails[1].Substring(7));
                                    if (iLocalWidth == iWidth && iLocalHeight == iHeight)
                                    {
                                        bChecked = true;
                                        sWaitingText += "done\r\n";
                                    }
                                }
                                catch (Exception) { sWaitingText+="Could not find compatible sign\r\n"; bErrors = true; } //not a integers
                            }
                        }
                    }
                    else
                    {
                        sWaitingText += "unexpected command\r\n";
                        bErrors = true;
                    }
                }
                else
                {
                    sWaitingText += "error\r\n";
                    bErrors = true;
                }
            }
            return bChecked;
        }

        /// <summary>
        /// Requests stats and expects a single binary reply, which ProccessBinaryData writes under
        /// the stats subfolder. A string reply, or no reply, counts as an error.
        /// </summary>
        private static void GetStats()
        {
            if (Client1.ConnectionValid())
            {
                sWaitingText += "Retrieving stats...";
                Client1.Send("GETSTATS");
                Client1.WaitForData();
                if (Client1.DataAvailable() == 1)
                {
                    ProccessBinaryData(Client1.GetBinaryData(), "stats");
                    sWaitingText += "done\r\n";
                }
                else
                {
                    sWaitingText += "error\r\n";
                    bErrors = true;
                }
            }
        }

        /// <summary>
        /// Unpacks a binary reply laid out as one length byte N, then N ASCII bytes of file name,
        /// then the file contents. It writes the contents to sWorkingDirectory\sFolder\name.
        /// Example: for a stream starting with 9 then "stats.txt", the contents begin at offset 10.
        /// </summary>
        private static bool ProccessBinaryData(Stream sDataStream, String sFolder)
        {
            bool bSuccess = false;

            DateTime dtStartProc = DateTime.Now;
            String sFileName = "";
            if (sDataStream != null)
            {
                int iNameLength = sDataStream.ReadByte();
                byte[] bName = new byte[iNameLength];
                // Needs a non-zero name length and at least one content byte. With N = 9, the
                // stream must be longer than 10 bytes; a shorter stream writes nothing.
                if (iNameLength > 0 && sDataStream.Length > iNameLength + 1)
                {
                    sDataStream.Read(bName, 0, bName.Length);
                    sFileName = System.Text.Encoding.ASCII.GetString(bName);
                    String sFullFileName = sWorkingDirectory + @"\" + sFolder + @"\" + sFileName;

                    // The file name comes from the sign. The full path is checked so that it stays
                    // inside the target folder, and a name such as ..\x resolves outside it and is
                    // not written.
                    bool bSkipWrite = !IsInFolder(sFullFileName, sWorkingDirectory + @"\" + sFolder);
                    // An existing file is deleted first. If the delete fails, the write is skipped
                    // and the old file stays in place.
                    if (!bSkipWrite && File.Exists(sFullFileName))
                    {
                        //File exists so get rid of it with a new one
                        try
                        {
                            File.Delete(sFullFileName);
                        }
                        catch (Exception) { bSkipWrite = true; }
                    }
                    if (bSkipWrite == false)
                    {
                        FileStream m_fsNewFile = null;
                        try
                        {
                            // If the open fails, m_fsNewFile stays null and nothing is copied. The
                            // source stream is then left unclosed by this method.
                            m_fsNewFile = File.Open(sFullFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                        }
                        catch (Exception) { }
                        if (m_fsNewFile != null)
                        {
                            int iFullBuffer = 1024;
                            long iAt = 0;
                            long lLeftToDo = 0;
                            byte[] cFileBuffer = null;
                            // Copying starts just after the name, in chunks of at most 1024 bytes:
                            // 2500 remaining bytes are copied as 1024, 1024 and 452.
                            iAt = sDataStream.Position;
                            while (iAt < sDataStream.Length)
                            {
                                lLeftToDo = sDataStream.Length - iAt;
                                if (lLeftToDo > iFullBuffer)
                                {
                                    cFileBuffer = new byte[iFullBuffer];
                                }
                                else
                                {
                                    cFileBuffer = new byte[lLeftToDo];
                                }
                                sDataStream.Read(cFileBuffer, 0, cFileBuffer.Length);
                                m_fsNewFile.Write(cFileBuffer, 0, cFileBuffer.Length);
                                iAt += cFileBuffer.Length;
                                TimeSpan ts = DateTime.Now - dtStartProc;
                            }

                            m_fsNewFile.Close();
                            // Exact type-name match. When the reply arrives as a FileStream, its
                            // backing file is deleted after the stream is closed, and a failed
                            // delete is only written to the console. Any other stream is simply
                            // closed.
                            if (sDataStream.GetType().ToString().Equals("System.IO.FileStream"))
                            {
                                String sDeleteTemp = ((FileStream)sDataStream).Name;
                                sDataStream.Close();
                                sDataStream = null;
                                try
                                {
                                    File.Delete(sDeleteTemp);
                                }
                                catch (Exception)
                                {
                                    Console.Write("Could not delete temp file\r\n");
                                }
                            }
                            else
                            {
                                sDataStream.Close();
                            }
                        }
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Resolves both paths and checks that the file path lies under the folder, ignoring case.
        /// Example: W\stats\..\x resolves to W\x, which does not start with W\stats\, so the result
        /// is false. Any exception from path resolution also gives false.
        /// </summary>
        private static bool IsInFolder(String sPath, String sFolder)
        {
            try
            {
                // Trimming, then adding exactly one separator, stops a sibling such as W\stats2
                // from matching W\stats and copes with a folder given with or without a trailing
                // slash.
                String sBase = Path.GetFullPath(sFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                return Path.GetFullPath(sPath).StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends RELOAD and expects the string RELOADING. Any other string is logged and flagged. A
        /// non-string reply, or no reply, is neither logged nor flagged.
        /// </summary>
        private static void SendReload()
        {
            if (Client1.ConnectionValid())
            {
                sWaitingText += "Sending Reload command\r\n";
                Client1.Send("RELOAD");
                Client1.WaitForData();
                if (Client1.DataAvailable() == 2)
                {
                    String sReceived = Client1.GetMessage();
                    if (sReceived.Equals("RELOADING"))
                    {
                        lock (sWaitingText)
                        {
                            sWaitingText += "messages reloaded\r\n";
                        }
                    }
                    else
                    {
                        sWaitingText += "error reloading server: " + sReceived + "\r\n";
                        bErrors = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the bare names of all messages as one command, for example
        /// UPDATETOLIST|a.cff|b.cff, and expects LISTACCEPTED. Any other string is flagged. A null
        /// list is logged as an error without sending anything.
        /// </summary>
        private static void SendCurrentMessageList()
        {
            if (Client1 != null)
            {
                if (Client1.Connected())
                {
                    String sMsg = CurrentMessageList();
                    if (sMsg != null)
                    {
                        lock (sWaitingText)
                        {
                            sWaitingText += "Sending messagelist...";
                        }
                        Client1.Send(sMsg);
                        Client1.WaitForData();
                        if (Client1.DataAvailable() == 2)
                        {
                            String sMessageReceived = Client1.GetMessage();
                            if (sMessageReceived.Equals("LISTACCEPTED"))
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "list accepted\r\n";
                                }
                            }
                            else
                            {
                                sWaitingText += "Error sending list: " + sMessageReceived + "\r\n";
                                bErrors = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        lock (sWaitingText)
                        {
                            sWaitingText += "Error on message list...\r\n";
                            bErrors = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds UPDATETIME|year|month|day|hour|minute|second in UTC with no zero padding, so
        /// 7:05:09 ends in |7|5|9. It returns null while sMessages is null, which SendCurrentTime
        /// logs as an error.
        /// </summary>
        private static String CurrentTime()
        {
            String sMsg = null;
            if (sMessages != null)
            {
                sMsg = "UPDATETIME";
                String sHour = DateTime.UtcNow.Hour.ToString();
                String sMinute = DateTime.UtcNow.Minute.ToString();
                String sDay = DateTime.UtcNow.Day.ToString();
                String sYear = DateTime.UtcNow.Year.ToString();
                String sSecond = DateTime.UtcNow.Second.ToString();
                String sMonth = DateTime.UtcNow.Month.ToString();

                sMsg += "|" + sYear + "|" + sMonth + "|" + sDay + "|" + sHour + "|" + sMinute + "|" + sSecond;
            }
            return sMsg;
        }

        /// <summary>
        /// Sends the time command and expects TIMEACCEPTED. Any other string reply is logged and
        /// flagged.
        /// </summary>
        private static void SendCurrentTime()
        {
            if (Client1 != null)
            {
                if (Client1.Connected())
                {
                    String sMsg = CurrentTime();
                    if (sMsg != null)
                    {
                        lock (sWaitingText)
                        {
                            sWaitingText += "Sending Current time...";
                        }
                        Client1.Send(sMsg);
                        Client1.WaitForData();
                        if (Client1.DataAvailable() == 2)
                        {
                            String sMessageReceived = Client1.GetMessage();
                            if (sMessageReceived.Equals("TIMEACCEPTED"))
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "Date/Time updated\r\n";
                                }
                            }
                            else
                            {
                                sWaitingText += "Error sending time: " + sMessageReceived + "\r\n";
                                bErrors = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        lock (sWaitingText)
                        {
                            sWaitingText += "Error on Date/Time update...\r\n";
                            bErrors = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads and flattens the schedule from the working folder before any connection check, so
        /// this work runs even when Client1 is null. It then reads schedule-flat.cff and uploads it
        /// under the remote name schedule.cff.
        /// </summary>
        private static void SendSchedule()
        {
            ScheduleBuilder sb = new ScheduleBuilder(null, null, null, sWorkingDirectory, "");

            sb.LoadShedule(sWorkingDirectory);
            sb.TaltarenFlattenSchedule();

            if (Client1 != null)
            {
                if (Client1.Connected())
                {
                    sWaitingText += "Sending Schedule...";
                    FileStream fsSchedule = null;
                    try
                    {
                        // The local path separator follows LinuxServer as well, not only the
                        // remote name.
                        if (scSign.LinuxServer)
                        {
                            fsSchedule = File.Open(sWorkingDirectory + "/schedule/schedule-flat.cff", FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                        }
                        else
                        {
                            fsSchedule = File.Open(sWorkingDirectory + @"\schedule\schedule-flat.cff", FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                        }
                    }
                    catch (Exception) { }
                    if (fsSchedule != null)
                    {
                        if (scSign.LinuxServer)
                        {
                            Client1.Send(fsSchedule, "schedule/schedule.cff");
                        }
                        else
                        {
                            Client1.Send(fsSchedule, @"schedule\schedule.cff");
                        }
                        fsSchedule.Close();
                        fsSchedule = null;
                        sWaitingText += " Sent...";
                        // The first DataAvailable result is discarded, and WaitForData then waits
                        // for the reply to the upload.
                        Client1.DataAvailable();
                        Client1.WaitForData();
                        if (Client1.DataAvailable() == 2)
                        {
                            //process
                            String sMessage = Client1.GetMessage();
                            lock (sWaitingText)
                            {
                                sWaitingText += "Received: " + sMessage + ":\r\n";
                            }
                            // The sign may answer PROCESSING any number of times; the loop keeps
                            // waiting until another string arrives. A non-string reply ends the
                            // loop with Error. Only a final OK counts as success.
                            while (sMessage.Equals("PROCESSING"))
                            {
                                Client1.WaitForData();
                                if (Client1.DataAvailable() == 2)
                                {
                                    sMessage = Client1.GetMessage();
                                }
                                else
                                {
                                    sMessage = "Error";
                                    bErrors = true;
                                }
                            }
                            if (sMessage.Equals("OK"))
                            {
                                sWaitingText += "Complete\r\n";
                            }
                            else
                            {
                                sWaitingText += "Failed\r\n";
                                bErrors = true;
                            }
                        }
                    }
                    else
                    {
                        sWaitingText += "failed. Could not open schedule\r\n";
                        bErrors = true;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps all message uploads in STARTUPDATE and ENDUPDATE. Each file is sent under
        /// messages/ using only its name. For each file: send, add one progress step, wait for the
        /// reply to start and arrive, follow PROCESSING replies to the final one, then add the
        /// second step.
        /// </summary>
        private static void SendMessages()
        {
            if (Client1 != null && Client1.Connected())
            {
                Client1.Send("STARTUPDATE");
                int iFileNumber = 0;

                lock (sWaitingText)
                {
                    sWaitingText += "Sending messages...\r\n";
                }
                bool bRunning = true;

                while (sMessages != null && iFileNumber < sMessages.Length && bRunning)
                {
                    // Keeps the text after the last backslash. A path with no backslash gives -1 +
                    // 1 = 0, so the whole string is used.
                    String sFileName = sMessages[iFileNumber].Substring(sMessages[iFileNumber].LastIndexOf(@"\") + 1);
                    lock (sWaitingText)
                    {
                        sWaitingText += sFileName + "...";
                    }
                    lock (sCurrentMessageName)
                    {
                        sCurrentMessageName = sFileName;
                    }

                    FileStream fsFile = null;
                    try
                    {
                        fsFile = File.Open(sMessages[iFileNumber], FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                    }
                    catch (Exception) { fsFile = null; }
                    // Files that cannot be opened or are empty are skipped, as the else branch
                    // below does.
                    if (fsFile != null && fsFile.Length > 0)
                    {
                        if (scSign.LinuxServer)
                        {
                            Client1.Send(fsFile, "messages/" + sFileName);
                        }
                        else
                        {
                            Client1.Send(fsFile, @"messages\" + sFileName);
                        }
                        lock (sWaitingText)
                        {
                            sWaitingText += "Sent...waiting: ";
                        }
                        fsFile.Close();
                        fsFile = null;
                        iFileNumber++;
                        iMessagesDone++;
                        Client1.WaitForDataToStart();
                        sWaitingText += "Data incoming:";
                        Client1.WaitForData();
                        sWaitingText += " received\r\n";
                        int iDataType = Client1.DataAvailable();
                        // Only a string reply leads on to the PROCESSING loop and the second
                        // progress step.
                        if (iDataType == 2)
                        {
                            String sMessage = Client1.GetMessage();
                            lock (sWaitingText)
                            {
                                sWaitingText += "Received: " + sMessage + ":\r\n";
                            }
                            while (sMessage.Equals("PROCESSING"))
                            {
                                Client1.WaitForData();
                                if (Client1.DataAvailable() == 2)
                                {
                                    sMessage = Client1.GetMessage();
                                }
                                else
                                {
                                    // Clearing bRunning here stops the remaining files as well,
                                    // not just this one.
                                    bRunning = false;
                                    sMessage = "Error";
                                    bErrors = true;
                                }
                            }
                            if (bRunning)
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "Received: " + sMessage + ":\r\n";
                                    iMessagesDone++;
                                }
                            }
                        }
                        else
                        {
                            // A non-string reply on a live connection is only logged, and the next
                            // file is sent. A dropped connection stops the loop.
                            if (Client1.ConnectionValid())
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "Client responded with:" + iDataType.ToString() + ":\r\n";
                                }
                            }
                            else
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "Lost connection, shutingdown...\r\n";
                                    bErrors = true;
                                }
                                bRunning = false;
                            }
                        }
                    }
                    else
                    {
                        //file is empty or could not be opened
                        iFileNumber++;
                        // A skipped file adds one progress step, not two.
                        iMessagesDone++;
                    }
                }
                // ENDUPDATE is sent even when the loop stopped early.
                Client1.Send("ENDUPDATE");
            }
            else
            {
                sWaitingText += "Not connected to server\r\n";
                bErrors = true;
            }
        }

        /// <summary>
        /// Runs on its own thread in firmware mode. It connects, uploads sUpdateFiles between
        /// STARTUPDATE and ENDUPDATE in the same way SendMessages does, sends RELOAD and shuts
        /// down. A failed connect clears Client1, so the Connected check below takes the "Not
        /// connected" branch. bDone is set on every path.
        /// </summary>
        private void SendFirmwareUpdate()
        {
            bool bSkipConnect = false;
            sWaitingText += "Connecting to: " + scSign.GetIP() + ":" + scSign.GetPort() + "...";
            int iComPort = -1;
            try
            {
                // A port that is not a number skips the connection attempt entirely.
                iComPort = Convert.ToInt32(scSign.GetPort());
            }
            catch (Exception) { bSkipConnect = true; }
            if (!bSkipConnect)
            {
                String sIP = scSign.GetIP();
                Client1 = new TCPComV2(false, iComPort, sIP, sWorkingDirectory);
                Client1.WaitForConnectionWithTimeout();
                if (!Client1.ConnectionValid())
                {
                    sWaitingText += "Error connecting...shutting down\r\n";
                    bErrors = true;
                    Client1.Shutdown();
                    Client1 = null;
                    bDone = true;
                }
                else
                {
                    sWaitingText += "Connected\r\n";
                }
            }
            else
            {
                sWaitingText += "Invalid Port Number.  Please enter a valid port number in the sign setup.\r\n";
                bErrors = true;
                bDone = true;
            }

            if (Client1 != null && Client1.Connected())
            {
                Client1.Send("STARTUPDATE");
                int iFileNumber = 0;

                lock (sWaitingText)
                {
                    sWaitingText += "Sending Firmware...\r\n";
                }
                bool bRunning = true;

                while (sUpdateFiles != null && iFileNumber < sUpdateFiles.Length && bRunning)
                {
                    String sFileName = sUpdateFiles[iFileNumber].Substring(sUpdateFiles[iFileNumber].LastIndexOf(@"\") + 1);
                    lock (sWaitingText)
                    {
                        sWaitingText += sFileName + "...";
                    }
                    lock (sCurrentMessageName)
                    {
                        sCurrentMessageName = sFileName;
                    }

                    FileStream fsFile = null;
                    try
                    {
                        fsFile = File.Open(sUpdateFiles[iFileNumber], FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                    }
                    catch (Exception) { fsFile = null; }
                    // Unlike SendMessages, a file skipped here adds no progress step.
                    if (fsFile != null && fsFile.Length > 0)
                    {
                        if (sFileName.Equals("update.cff"))
                        {
                            if (scSign.LinuxServer)
                            {
                                Client1.Send(fsFile, "/" + sFileName);
                            }
                            else
                            {
                                Client1.Send(fsFile, @"\" + sFileName);
                            }
                        }
                        else
                        {
                            if (scSign.LinuxServer)
                            {
                                Client1.Send(fsFile, "update/" + sFileName);
                            }
                            else
                            {
                                Client1.Send(fsFile, @"update" + @"\" + sFileName);
                            }
                        }
                        lock (sWaitingText)
                        {
                            sWaitingText += "Sent...waiting: ";
                        }
                        fsFile.Close();
                        fsFile = null;
                        iFileNumber++;
                        iMessagesDone++;
                        Client1.WaitForDataToStart();
                        sWaitingText += "Data incoming:";
                        Client1.WaitForData();
                        sWaitingText += " received\r\n";
                        int iDataType = Client1.DataAvailable();
                        if (iDataType == 2)
                        {
                            String sMessage = Client1.GetMessage();
                            lock (sWaitingText)
                            {
                                sWaitingText += "Received: " + sMessage + ":\r\n";
                            }
                            while (sMessage.Equals("PROCESSING"))
                            {
                                Client1.WaitForData();
                                if (Client1.DataAvailable() == 2)
                                {
                                    sMessage = Client1.GetMessage();
                                }
                                else
                                {
                                    bRunning = false;
                                    sMessage = "Error";
                                    bErrors = true;
                                }
                            }
                            if (bRunning)
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "Received: " + sMessage + ":\r\n";
                                    iMessagesDone++;
                                }
                            }
                        }
                        else
                        {
                            if (Client1.ConnectionValid())
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "Client responded with:" + iDataType.ToString() + ":\r\n";
                                }
                            }
                            else
                            {
                                lock (sWaitingText)
                                {
                                    sWaitingText += "Lost connection, shutingdown...\r\n";
                                    bErrors = true;
                                }
                                bRunning = false;
                            }
                        }
                    }
                    else
                    {
                        //file is empty or could not be opened
                        iFileNumber++;
                    }
                }
                // The reload runs on the same connection before Shutdown. Client1 is not cleared
                // on this path.
                Client1.Send("ENDUPDATE");
                SendReload();
                Client1.Shutdown();
                bDone = true;
            }
            else
            {
                sWaitingText += "Not connected to server\r\n";
                bErrors = true;
                bDone = true;
            }
        }

        /// <summary>
        /// Switches between the designer height plus 20, which shows the console, and the collapsed
        /// 130. The arrow text records which state is current.
        /// </summary>
        private void tsbtnArrow_Click(object sender, EventArgs e)
        {
            if (tsbtnArrow.Text == ">>")
            {
                //open
                tsbtnArrow.Text = "<<";
                this.Height = iHeight + 20;
            }
            else
            {
                //close
                tsbtnArrow.Text = ">>";
                this.Height = 130;
            }
        }

        /// <summary>
        /// Joins the bare file names of sMessages after UPDATETOLIST, separated by |. An empty
        /// array yields just UPDATETOLIST, and null yields null.
        /// </summary>
        private static String CurrentMessageList()
        {
            String sMsg = null;
            if (sMessages != null)
            {
                sMsg = "UPDATETOLIST";
                for (int i = 0; i < sMessages.Length; i++)
                {
                    sMsg = sMsg + "|" + sMessages[i].Substring(sMessages[i].LastIndexOf("\\") + 1);
                }
            }
            return sMsg;
        }

        /// <summary>
        /// Runs on the UI thread every 250 ms while enabled. It takes and clears the pending log
        /// text and shows the current file name. The bar is set only when the counter is within the
        /// maximum, because ProgressBar.Value outside its range throws.
        /// </summary>
        private void tConsoleUpdate_Tick(object sender, EventArgs e)
        {
            String sText = "";
            lock (sWaitingText)
            {
                sText = sWaitingText;
                sWaitingText = "";
            }
            String sCurrentMessage = "";
            lock(sCurrentMessageName)
            {
                sCurrentMessage = sCurrentMessageName;
            }
            lblSend.Text = sCurrentMessage;
            int iMessageCount = iMessagesDone;
            if (iMessageCount <= pbAllFiles.Maximum)
            {
                pbAllFiles.Value = iMessageCount;
            }
            this.tbConsole.AppendText(sText);

            // Once bDone is seen, it re-enables the controls and relabels the button Done so that
            // the next click closes the form. On errors it paints the bar red directly with
            // CreateGraphics. It then stops the timer, so this block runs once.
            if (bDone)
            {
                cbDateTime.Enabled = true;
                btnUpdate.Text = "Done";
                btnUpdate.Enabled = true;
                if (bErrors)
                {
                    Graphics g = pbAllFiles.CreateGraphics();
                    Brush b = new SolidBrush(Color.Red);
                    g.FillRectangle(b, 0, 0, pbAllFiles.Width, pbAllFiles.Height);
                    g.Dispose();
                    b.Dispose();
                    this.lblSend.Text = "Done with errors";
                }
                tConsoleUpdate.Enabled = false;
            }
        }

        /// <summary>
        /// Connects with WaitForConnection rather than the timeout variant and sends RELOAD without
        /// waiting for a reply. Output goes straight to tbConsole because this runs on the UI
        /// thread.
        /// </summary>
        private void btnDebug_Click(object sender, EventArgs e)
        {
            this.tbConsole.AppendText("Connecting to: " + scSign.GetIP() + ":" + scSign.GetPort() + "...");
            
            int iComPort = Convert.ToInt32(scSign.GetPort());
            String sIP = scSign.GetIP();
            Client1 = new TCPComV2(false, iComPort, sIP, sWorkingDirectory);
            Client1.WaitForConnection();
            if (!Client1.ConnectionValid())
            {
                this.tbConsole.AppendText("Error connecting\r\n");
                bErrors = true;
                return;
            }
            Client1.Send("RELOAD");
        }

        /// <summary>
        /// Timer-driven variant of the content update, run on the UI thread. It disables its own
        /// timer so it fires once, then connects, sizes the bar from the timeline and starts
        /// UpdateSign on tSender. On a bad port or a failed connect, it sets bErrors and bDone and
        /// turns on the console timer so that the dialog still reaches Done.
        /// </summary>
        private void tUpdate_Tick(object sender, EventArgs e)
        {
            tUpdate.Enabled = false;
            bool bSkipConnect = false;
            this.tbConsole.AppendText("Connecting to: " + scSign.GetIP() + ":" + scSign.GetPort() + "...");
            int iComPort = -1;
            try
            {
                iComPort = Convert.ToInt32(scSign.GetPort());
            }
            catch (Exception) { bSkipConnect = true; }
            if (!bSkipConnect)
            {
                String sIP = scSign.GetIP();
                Client1 = new TCPComV2(false, iComPort, sIP, sWorkingDirectory);
                Client1.WaitForConnectionWithTimeout();
                if (!Client1.ConnectionValid())
                {
                    this.tbConsole.AppendText("Error connecting...shutting down\r\n");
                    bErrors = true;
                    Client1.Shutdown();
                    bDone = true;
                    tConsoleUpdate.Enabled = true;
                    return;
                }
                this.tbConsole.AppendText("Connected\r\n");
                sMessages = sbTimeline.GetUsedMessagesList();
                if (sMessages != null && sMessages.Length > 0)
                {
                    pbAllFiles.Maximum = sMessages.Length * 2;
                }
                tSender = new Thread(new ThreadStart(UpdateSign));
                tSender.Start();
                tConsoleUpdate.Enabled = true;
            }
            else
            {
                this.tbConsole.AppendText("Invalid Port Number.  Please enter a valid port number in the sign setup.\r\n");
                bErrors = true;
                bDone = true;
                tConsoleUpdate.Enabled = true;
            }
        }

        /// <summary>
        /// Connection step of the button-driven content update, run on a background thread. It
        /// parses the port, connects with a timeout and, on success, starts UpdateSign on a further
        /// thread. Failures only set flags and text, which the console timer started by UpdatePart2
        /// then shows.
        /// </summary>
        private void UpdatePart2Thread()
        {
            tUpdate.Enabled = false;
            bool bSkipConnect = false;
            sWaitingText += "Connecting to: " + scSign.GetIP() + ":" + scSign.GetPort() + "...";
            int iComPort = -1;
            try
            {
                iComPort = Convert.ToInt32(scSign.GetPort());
            }
            catch (Exception) { bSkipConnect = true; }
            if (!bSkipConnect)
            {
                String sIP = scSign.GetIP();
                Client1 = new TCPComV2(false, iComPort, sIP, sWorkingDirectory);
                Client1.WaitForConnectionWithTimeout();
                if (!Client1.ConnectionValid())
                {
                    sWaitingText += "Error connecting...shutting down\r\n";
                    bErrors = true;
                    Client1.Shutdown();
                    bDone = true;
                    return;
                }
                sWaitingText += "Connected\r\n";
                tSender = new Thread(new ThreadStart(UpdateSign));
                tSender.Start();
            }
            else
            {
                sWaitingText += "Invalid Port Number.  Please enter a valid port number in the sign setup.\r\n";
                bErrors = true;
                bDone = true;
            }
        }

        /// <summary>
        /// Requests a live frame and expects a binary reply. It skips the first byte, decodes the
        /// rest as an image and sets it as panel1's background. A string reply, or no reply,
        /// changes nothing.
        /// </summary>
        private void GetLiveFrame()
        {
            Client1.Send("GETLIVEFRAME");
            Client1.WaitForData();
            if (Client1.DataAvailable() == 1)
            {
                Stream sLiveFrame = Client1.GetBinaryData();
                if (sLiveFrame != null)
                {
                    byte[] bData = new byte[sLiveFrame.Length - 1];
                    sLiveFrame.Position = 1;
                    sLiveFrame.Read(bData, 0, bData.Length);
                    MemoryStream ms = new MemoryStream(bData);
                    Bitmap b = new Bitmap(ms);
                    panel1.BackgroundImage = b;
                }

            }
        }
    }
}
