/*
 * Serves one console connection over a TCPInterface in both directions. When the peer sends
 * requests, PacketReceived dispatches them to handlers that act through the sbcEvents hooks and
 * reply on tcpClient. When this side starts an operation, the public methods build a CommandHelper
 * and pass it to AddCommandHelperAndBlock, which runs one helper at a time and makes it the
 * current cmdHelper; the helper sends its packets through SendCommandPacket, and PacketReceived
 * routes reply packets back to it. For file transfers, fsFileHandle holds the single open source
 * stream: a FileReadRequest opens it and reports its length, and a later FileDataRequest streams
 * it out and closes it.
 */
using Communications.CommandSet;
using Communications.TCPCommunications;
using FrameControl.Networking.PelderoconsoleDevelopment.BoardLevelCalibration;
using FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands;
using FrameControl.Networking.PelderoconsoleDevelopment.Overlay;
using FrameControl.PeldeRoErrors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class PeldeRoEndpoint
    {
        /// <summary>
        /// Connection that every reply and command packet is written to; it stays null when a
        /// constructor is given a null client.
        /// </summary>
        TCPInterface tcpClient;
        /// <summary>
        /// Source stream for the peer's pending download: a file, or a MemoryStream over a live
        /// frame or config test data. ClientFileReadRequest sets it, ClientFileDataRequest drains
        /// and closes it, and CLEAR_CLIENT_FILE_HANDLE, a new send-file request or a disconnect
        /// closes it.
        /// </summary>
        private Stream fsFileHandle;
        /// <summary>
        /// Only HeartBeatRequest reads these settings here, for the Frame_Output_Active flag it
        /// reports.
        /// </summary>
        SignSettingsData ssd;

        /// <summary>
        /// Caller-owned progress arrays passed to SendFile. Index 0 gets bytes sent so far and
        /// index 1 the file length, written only when the array has at least two slots.
        /// </summary>
        long[] _SentBytesTracker;
        /// <summary>
        /// Index 0 gets the sent fraction from 0 to 1, written only when the array has at least one
        /// slot.
        /// </summary>
        double[] _SentFilePercent;
        public double SentFilePercent;

        /// <summary>
        /// Helper most recently started by AddCommandHelperAndBlock. It stays set after the command
        /// ends, so later response packets, timer refreshes and disconnect notices still reach it.
        /// </summary>
        CommandHelper cmdHelper;
        PeldeRoTCPEvents sbcEvents;
        /// <summary>
        /// Remembers that the peer turned test patterns on, so a disconnect can turn them off
        /// again.
        /// </summary>
        bool TestPatternsHaveBeenEnabled;

        /// <summary>
        /// Error set pushed by the peer, filled by ParseSignErrors when no GetSignErrorsHelper is
        /// the current helper.
        /// </summary>
        public FrameControl.PeldeRoErrors.PeldeRoErrorCore CurrentErrors;

        public LiveSignStatusCore CurrentLiveStatus;

        /// <summary>
        /// True while the peer has frame output switched off; ENABLE_FRAME_OUTPUT_ON or a
        /// disconnect switches it back on.
        /// </summary>
        bool OutputDisabled;
        public event EventHandler ClientDisconnected_Event;
        public event EventHandler Errors_Updated;
        public event EventHandler LiveStatus_Updated;

        /// <summary>
        /// Round trip reported by the last ENVCommandHelper response. The settings constructor
        /// starts it at -1; the other constructor leaves it at 0.
        /// </summary>
        public long Latency { get; private set; }

        public TCPInterface Client
        {
            get { return tcpClient; }
        }

        /// <summary>
        /// Hand-off from the frame provider to ClientFileReadRequest: the request resets this event
        /// and waits on it, and the LiveVideoFrameData setter sets it.
        /// </summary>
        ManualResetEvent mreGetLiveVideoFrame;
        byte[] _LiveVideoFrameData;
        /// <summary>
        /// Called with the frame by the object that sbcEvents.GiveLiveVideoFrame receives. The
        /// stored array is not cleared between requests, so after a 15 second timeout
        /// ClientFileReadRequest serves the last frame delivered, or reports no file if none ever
        /// arrived.
        /// </summary>
        public byte[] LiveVideoFrameData { 
            set { 
                _LiveVideoFrameData = value;
                _WaitingForLiveFrame = false;
                LiveFrameShouldBeThumbnail = false;
                mreGetLiveVideoFrame.Set(); 
            } 
        }

        /// <summary>
        /// Same hand-off as the live frame, used for "$ConfigTest$" requests with a 30 second wait.
        /// </summary>
        ManualResetEvent mreGetConfigTestData;
        byte[] _ConfigTestData;
        public byte[] ConfigTestData
        {
            set
            {
                _ConfigTestData = value;
                WaitingForConfigTestData = false;
                mreGetConfigTestData.Set();
            }
        }

        bool _WaitingForLiveFrame;
        public bool WaitingForLiveFrame { get { return _WaitingForLiveFrame; } }

        public bool WaitingForConfigTestData { get; private set; }

        /// <summary>
        /// Last error core raised through the SignErrorsRetrieved event, stored by
        /// AssignSignErrors.
        /// </summary>
        PeldeRoErrorCore SignErrorCore;

        /// <summary>
        /// True while a "$LVFThumb$" request is waiting; the LiveVideoFrameData setter clears it.
        /// </summary>
        public bool LiveFrameShouldBeThumbnail { get; private set; }

        /// <summary>
        /// Four zero bytes until GetClientDeviceID copies in the version reported by the peer.
        /// </summary>
        public byte[] RemoteVersion { get; private set; }

        /// <summary>
        /// When client is not null, settigs must not be null either, because its
        /// LiveSignSettings.sbcEvents is dereferenced to share the sign's event hooks. When client
        /// is null, the connection, settings and hooks all stay null.
        /// </summary>
        public PeldeRoEndpoint(TCPInterface client, SignSettingsData settigs)
        {
            Commands = new Queue<CommandHelper>();
            RemoteVersion = new byte[4];
            Latency = -1;
            mreGetLiveVideoFrame = new ManualResetEvent(false);
            mreGetConfigTestData = new ManualResetEvent(false);
            if (client != null)
            {
                client.PacketRecieved += new EventHandler(PacketReceived);
                client.ClientDisconnected += new EventHandler(ClientDisconnected);
                tcpClient = client;
                ssd = settigs;
                sbcEvents = settigs.LiveSignSettings.sbcEvents;
                sbcEvents.SignErrorsRetrieved_Event += new EventHandler(AssignSignErrors);
            }
            OutputDisabled = false;
        }

        void AssignSignErrors(object sender, EventArgs e)
        {
            PeldeRoErrorCore Core = sender as PeldeRoErrorCore;
            if (Core != null)
            {
                SignErrorCore = Core;
            }
        }

        /// <summary>
        /// This constructor creates its own settings and event hooks. sbcEvents is therefore never
        /// null here, but ssd is null when client is null.
        /// </summary>
        public PeldeRoEndpoint(TCPInterface client)
        {
            Commands = new Queue<CommandHelper>();
            RemoteVersion = new byte[4];
            mreGetLiveVideoFrame = new ManualResetEvent(false);
            mreGetConfigTestData = new ManualResetEvent(false);
            if (client != null)
            {
                client.PacketRecieved += new EventHandler(PacketReceived);
                client.ClientDisconnected += new EventHandler(ClientDisconnected);
                tcpClient = client;
                ssd = new SignSettingsData();
            }
            OutputDisabled = false;
            sbcEvents = new PeldeRoTCPEvents();
        }

        /// <summary>
        /// Runs on each PacketRecieved event and reads the packet from client.LastPacket. The
        /// branch handlers then reply on tcpClient rather than on the sender.
        /// </summary>
        void PacketReceived(object sender, EventArgs e)
        {
            TCPInterface client = sender as TCPInterface;
            if (client != null)
            {
                TCPPacket tcp = client.LastPacket;
                if (tcp != null)
                {
                    string TPacket = tcp.PacketType.ToString();

                    if (tcp != null && tcp.PacketType == PacketID.PeldeRoConsoleRequest)
                    {
                        // Every console packet, request or reply, refreshes the current helper's
                        // timer before being handled.
                        if (cmdHelper != null)
                            cmdHelper.RefreshTimer();

                        PeldeRoConsoleCommands cons = (PeldeRoConsoleCommands)tcp.Command;
                        TPacket += " " + cons.ToString();
                        if (cons == PeldeRoConsoleCommands.FileReadRequest)
                        {
                            ClientFileReadRequest(tcpClient, tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.ENVControlSend)
                        {
                            ENVControlReceived(tcpClient, tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.FileDataRequest)
                        {
                            ClientFileDataRequest(tcpClient, tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.Heartbeat)
                        {
                            HeartBeatRequest(tcpClient, tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.PelderoSendFile)
                        {
                            ClientSendFileRequest(tcpClient, tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.UnZipFile)
                        {
                            UnZipFileCommand(tcpClient, tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.UpdateSBCTime)
                        {
                            UpdateSBCTime(tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.ClientGetSignErrors)
                        {
                            GetSignErrors(tcpClient);
                        }
                        else if(cons == PeldeRoConsoleCommands.ClientGetSignStatusRequest)
                        {
                            GetLiveSignStatus(tcpClient);
                        }
                        else if(cons == PeldeRoConsoleCommands.ServerSendSignStatus)
                        {
                            ParseLiveSignStatus(tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.EnableTestPatternsRequest)
                        {
                            EnableTestPatterns(tcp);
                        }
                        else if (cons == PeldeRoConsoleCommands.ChangeTestPattern)
                        {
                            ChangeTestPattern(tcp);
                        }
                        else if(cons == PeldeRoConsoleCommands.CalibrateFrame)
                        {
                            AdjustDisplayBoardCalibration(tcp);
                        }
                        else
                        {
                            // Any command not handled above is treated as a reply to a command
                            // this side started. A pushed error report is parsed into
                            // CurrentErrors unless a GetSignErrorsHelper is current, in which case
                            // that helper takes it.
                            if (cons == PeldeRoConsoleCommands.ClientGetSignErrorsResponse)
                            {
                                bool Parse = true;
                                if (cmdHelper != null)
                                {
                                    GetSignErrorsHelper signErrorsCmd = cmdHelper as GetSignErrorsHelper;
                                    if (signErrorsCmd != null)
                                    {
                                        Parse = false;
                                        signErrorsCmd.ClientResponse(tcp);
                                    }
                                }
                                if (Parse)
                                {
                                    ParseSignErrors(tcp);
                                }
                            }
                            // Each reply in this branch is passed to the current helper. An
                            // ENVCommandHelper also exposes its measured latency, which is copied
                            // here.
                            if (cmdHelper != null)
                            {
                                cmdHelper.ClientResponse(tcp);
                                if (cmdHelper is ENVCommandHelper)
                                {
                                    ENVCommandHelper envHelper = cmdHelper as ENVCommandHelper;
                                    Latency = envHelper.Latency;
                                }
                            }
                            else
                            {
                                Debug.WriteLine("Cmd helper is null!!");
                            }
                        }
                    }
                    else if (tcp.PacketType == PacketID.ErrorPacket)
                    {
                        // Error packets go only to the current helper, so that a blocked command
                        // can see the failure.
                        if (cmdHelper != null)
                        {
                            cmdHelper.ClientResponse(tcp);
                        }
                    }
                }
                else
                {
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Applies the peer's calibration through sbcEvents and then always replies with an
        /// accepted CalibrateFrameResponse, whatever the hook did.
        /// </summary>
        private void AdjustDisplayBoardCalibration(TCPPacket tcp)
        {
            CalibrateDisplayBoardData cdbd = new CalibrateDisplayBoardData(tcp);
            sbcEvents.AdjustDisplayBoardCalibration(cdbd);
            cdbd = new CalibrateDisplayBoardData(true);
            byte[] Data = cdbd.Payload;
            TCPPacket ToSend = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.CalibrateFrameResponse, Data.Length, 0, Data);
            tcpClient.send(ToSend);
        }

        /// <summary>
        /// Blocks until the helper finishes. It returns false when the helper reports an error, and
        /// otherwise returns whether the peer accepted the data.
        /// </summary>
        public bool AdjustDisplayBoardCalibration(CalibrateDisplayBoardData data)
        {
            AdjustDisplayBoardHelper adh = new AdjustDisplayBoardHelper(data);
            adh.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(adh);
            bool ret = false;
            if (!adh.Error)
                ret = adh.Accepted;
            return ret;
        }

        public bool SaveCalibrationTables()
        {
            return SendENVControl(EnvControl.SAVE_CALIBRATION_TABLES);
        }

        public bool DiscardCalibrationChanges()
        {
            return SendENVControl(EnvControl.DISCARD_CALIBRATION_CHANGES);
        }

        /// <summary>
        /// Handles error reports that arrive without a matching request, such as the pushes sent by
        /// SignErrorsUpdated. It replaces CurrentErrors and raises Errors_Updated.
        /// </summary>
        private void ParseSignErrors(TCPPacket tcp)
        {
            PeldeRoErrorManager SignErrorManager = new PeldeRoErrorManager();
            SignErrorManager.Load(tcp);
            CurrentErrors = SignErrorManager.Core;
            if (Errors_Updated != null)
            {
                Errors_Updated(this, new EventArgs());
            }
        }
        /// <summary>
        /// Fills a fresh error manager through the sign hooks and serializes it with Save. A single
        /// Read from the stream's current position fills a buffer sized to the stream's full
        /// length.
        /// </summary>
        private void GetSignErrors(TCPInterface client)
        {
            PeldeRoErrorManager sem = new PeldeRoErrorManager();
            sbcEvents.GetSignErrors(sem);
            sem.Save();
            MemoryStream ms = sem.CurrentMemoryStream;
            byte[] buf = new byte[ms.Length];
            ms.Read(buf, 0, buf.Length);

            TCPPacket response = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ClientGetSignErrorsResponse, buf.Length, 0, buf);
            client.send(response);
        }
        /// <summary>
        /// The first payload byte selects the state: nonzero turns patterns on and zero turns them
        /// off. A null or empty payload changes nothing and gets a 0x00 reply; a handled request
        /// gets 0xFF.
        /// </summary>
        private void EnableTestPatterns(TCPPacket tcp)
        {
            byte[] data = tcp.Data;
            bool Success = false;
            if (data != null)
            {
                if (data.Length >= 1)
                {
                    if (data[0] > 0)
                    {
                        TestPatternsHaveBeenEnabled = true;
                        sbcEvents.TurnTestPatternsOn();
                    }
                    else
                    {
                        TestPatternsHaveBeenEnabled = false;
                        sbcEvents.TurnTestpatternsOff();
                    }
                    Success = true;
                }
            }
            byte[] buf = new byte[1];
            if (Success)
            {
                buf[0] = (byte)0xFF;
            }
            else
            {
                buf[0] = (byte)0x00;
            }
            TCPPacket response = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ResponseEnableTestPatterns, buf.Length, 0, buf);
            tcpClient.send(response);
        }
        /// <summary>
        /// The reply echoes only whether the sign hook set CommandAccepted on the received pattern
        /// data.
        /// </summary>
        private void ChangeTestPattern(TCPPacket tcp)
        {
            OverlayPatternData OPD = new OverlayPatternData(tcp);

            sbcEvents.ChangeToTestpattern(OPD);
            OverlayPatternData OPDreturn = new OverlayPatternData(OPD.CommandAccepted);
            TCPPacket response = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ChangeTestPatternResponse, OPDreturn.Payload.Length, 0, OPDreturn.Payload);
            tcpClient.send(response);
        }

        /// <summary>
        /// Blocks in the command queue and returns the peer's Accepted flag.
        /// </summary>
        public bool EnableTestPatterns(bool Enable)
        {
            EnableTestPatternHelper gsch = new EnableTestPatternHelper(Enable);
            bool ret;
            gsch.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(gsch);
            ret = gsch.Accepted;
            return ret;
        }

        public bool ChangeToTestPattern(TestPatterns pattern, int X, int Y, int Width, int Height)
        {
            ChangeToTestPatternHelper gsch = new ChangeToTestPatternHelper(pattern, X, Y, Width, Height);
            bool ret;
            gsch.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(gsch);
            ret = gsch.Accepted;
            return ret;
        }

        /// <summary>
        /// Handles ServerSendSignStatus packets, which arrive in the request branch and never pass
        /// through a helper. It replaces CurrentLiveStatus and raises LiveStatus_Updated.
        /// </summary>
        private void ParseLiveSignStatus(TCPPacket tcp)
        {
            LiveSignStatus status = new LiveSignStatus();
            status.Load(tcp);
            CurrentLiveStatus = status.Core;
            if(LiveStatus_Updated != null)
            {
                LiveStatus_Updated(this, new EventArgs());
            }
        }
        /// <summary>
        /// Serializes the status gathered by the sign hooks the same way GetSignErrors does and
        /// sends it as a ServerSendSignStatus packet.
        /// </summary>
        private void GetLiveSignStatus(TCPInterface client)
        {
            LiveSignStatus status = new LiveSignStatus();
            sbcEvents.RequestLiveSignStatus(status);
            status.Save();
            MemoryStream ms = status.CurrentMemoryStream;
            byte[] buf = new byte[ms.Length];
            ms.Read(buf, 0, buf.Length);

            TCPPacket response = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ServerSendSignStatus, buf.Length, 0, buf);
            client.send(response);
        }

        /// <summary>
        /// Stores the progress arrays before the command starts. They are then updated while this
        /// side serves the peer's file read and file data requests, and the result is true unless
        /// the helper reports an error.
        /// </summary>
        public bool SendFile(string path, long[] SentBytesTracker, double[] SentFilePercent)
        {
            bool ret = true;
            _SentBytesTracker = SentBytesTracker;
            _SentFilePercent = SentFilePercent;
            SendFileHelper sendFileHelper = new SendFileHelper(path);
            sendFileHelper.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(sendFileHelper);
            ret = !sendFileHelper.Error;
            return ret;
        }

        /// <summary>
        /// Closes any open source stream and resolves the requested path against the working
        /// directory. A path whose full form does not start with that directory, compared
        /// case-insensitively, is dropped without a reply; for example, "..\x" from "C:\sign\"
        /// resolves to "C:\x".
        /// </summary>
        private void ClientSendFileRequest(TCPInterface client, TCPPacket tcp)
        {
            if (fsFileHandle != null)
            {
                try { fsFileHandle.Close(); fsFileHandle = null; }
                catch (Exception) { }
            }
            SendFile cmd = new SendFile(tcp);
            string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string localPath = cmd.FilePath == null ? null : Path.GetFullPath(Path.Combine(baseDir, cmd.FilePath));
            if (localPath == null || !localPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                return;
            FileDownloadHelper downloader = new FileDownloadHelper(cmd.FilePath, localPath);
            // The download runs on its own thread, so this packet handler returns instead of
            // blocking in AddCommandHelperAndBlock for the length of the transfer.
            Thread SendFileThread = new Thread(SendFileWorker);
            SendFileThread.Start(downloader);
        }

        /// <summary>
        /// After the download helper finishes, successful or not, the received file is closed and
        /// FileDataSendComplete is sent to the peer.
        /// </summary>
        private void SendFileWorker(object o)
        {
            FileDownloadHelper downloader = o as FileDownloadHelper;
            if (downloader != null)
            {
                downloader.PacketReadyToSend += new EventHandler(SendCommandPacket);
                AddCommandHelperAndBlock(downloader);
                FileStream fs = downloader.FileHandle;
                if (fs != null)
                {
                    try { fs.Close(); }
                    catch (Exception) { }
                }
                TCPPacket packet = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.FileDataSendComplete, 0, 0, null);
                tcpClient.send(packet);
            }
        }

        /// <summary>
        /// Shared by every ENV command, including the calibration save and discard wrappers. It
        /// blocks in the command queue and returns the peer's Accepted flag.
        /// </summary>
        public bool SendENVControl(EnvControl cntrl)
        {
            ENVCommandHelper gsch = new ENVCommandHelper(cntrl);
            bool ret;
            gsch.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(gsch);
            ret = gsch.Accepted;
            return ret;
        }

        /// <summary>
        /// Each known code runs its sign hook and replies with an accepted ENVControlResponse.
        /// Unknown codes get a rejected response.
        /// </summary>
        private void ENVControlReceived(TCPInterface client, TCPPacket tcp)
        {
            EnvControlData ecd = new EnvControlData(tcp);
            EnvControl env = ecd.EnvCode;
            if (env == EnvControl.REINIT_PELDERO)
            {
                sbcEvents.ReInitPeldeRo();
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else if (env == EnvControl.ENABLE_FRAME_OUTPUT_OFF)
            {
                // The acknowledgement is sent only when the hook reports that output was turned
                // off; otherwise the peer gets no reply at all.
                OutputDisabled = sbcEvents.EnableFrameOutputOff();
                if (OutputDisabled)
                {
                    ecd = new EnvControlData(env, true);
                    byte[] buf = ecd.Payload;
                    tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                    client.send(tcp);
                }
                else
                {

                }
            }
            else if (env == EnvControl.ENABLE_FRAME_OUTPUT_ON)
            {
                // The hook is called only if this connection had turned output off; the reply is
                // accepted in both cases.
                if (OutputDisabled)
                {
                    OutputDisabled = false;
                    sbcEvents.EnableFrameOutputOn();
                }
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else if (env == EnvControl.CLEAR_CLIENT_FILE_HANDLE)
            {
                if (fsFileHandle != null)
                {
                    try
                    { fsFileHandle.Close(); fsFileHandle = null; }
                    catch (Exception)
                    { }
                }
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else if (env == EnvControl.DELETE_UNUSED_MESSAGES)
            {
                sbcEvents.DeleteUnusedMessages();
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else if (env == EnvControl.RESTART_PELDERO)
            {
                // For this code and CONTROLLER_FORCE_REGISTER_LOAD, the acknowledgement is sent
                // before the hook runs.
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
                sbcEvents.RestartPeldeRo();
            }
            else if (env == EnvControl.ENABLE_ERROR_STATUS_REPORTING)
            {
                // From now on, every error change raised by the sign is pushed to the peer through
                // SignErrorsUpdated.
                sbcEvents.SignErrorsChanged_Event +=  new EventHandler(SignErrorsUpdated);
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else if(env == EnvControl.CONTROLLER_FORCE_REGISTER_LOAD)
            {
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
                sbcEvents.ForceControllerRegisterLoad();
            }
            else if(env == EnvControl.PING)
            {
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else if(env == EnvControl.SAVE_CALIBRATION_TABLES)
            {
                sbcEvents.SaveSignCalibrationTables();
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else if(env == EnvControl.DISCARD_CALIBRATION_CHANGES)
            {
                sbcEvents.DiscardCalibrationTableChanges();
                ecd = new EnvControlData(env, true);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
            else
            {
                ecd = new EnvControlData(env, false);
                byte[] buf = ecd.Payload;
                tcp = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ENVControlResponse, buf.Length, 0, buf);
                client.send(tcp);
            }
        }

        /// <summary>
        /// Sends the updated errors as a ClientGetSignErrorsResponse, which the peer's
        /// PacketReceived parses into CurrentErrors. Nothing is sent when the connection is down.
        /// </summary>
        private void SignErrorsUpdated(object sender, EventArgs e)
        {
            PeldeRoErrorManager sem = sender as PeldeRoErrorManager;
            if (sem != null)
            {
                sem.Save();
                MemoryStream ms = sem.CurrentMemoryStream;
                byte[] buf = new byte[ms.Length];
                ms.Read(buf, 0, buf.Length);
                TCPPacket response = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ClientGetSignErrorsResponse, buf.Length, 0, buf);
                if (Client.Connected)
                {
                    Client.send(response);
                }
            }
        }

        /// <summary>
        /// Notifies the current helper under its lock so that a caller blocked on it can finish. It
        /// then undoes the peer's test pattern and output-off changes and closes the source stream,
        /// before raising ClientDisconnected_Event.
        /// </summary>
        private void ClientDisconnected(object sender, EventArgs e)
        {
            if (cmdHelper != null)
            {
                lock (cmdHelper)
                {
                    cmdHelper.ClientDisconnected();
                }
            }
            if (TestPatternsHaveBeenEnabled)
            {
                TestPatternsHaveBeenEnabled = false;
                sbcEvents.TurnTestpatternsOff();
            }
            if (OutputDisabled && sbcEvents != null)
            {
                OutputDisabled = false;
                sbcEvents.EnableFrameOutputOn();
            }
            if (fsFileHandle != null)
            {
                try { fsFileHandle.Close(); }
                catch (Exception) { }
            }
            if (ClientDisconnected_Event != null)
            {
                ClientDisconnected_Event(this, new EventArgs());
            }
        }

        /// <summary>
        /// Answers a heartbeat with an ACK that carries whether frame output is active in the
        /// settings.
        /// </summary>
        private void HeartBeatRequest(TCPInterface client, TCPPacket tcp)
        {
            HeartbeatACK_Register hb = new HeartbeatACK_Register(ssd.Frame_Output_Active);
            byte[] buf = hb.Payload;
            TCPPacket toSend = new TCPPacket(
                PacketID.PeldeRoConsoleRequest,
                PeldeRoConsoleCommands.RequestACK,
                buf.Length,
                0,
                buf
                );
            client.send(toSend);
        }

        /// <summary>
        /// Streams the whole open source in response to one request, sending chunks of
        /// DataChunkNeeded bytes. It stops at end of file, on a read error or when the connection
        /// drops, and then closes and clears fsFileHandle, so a repeat request sends nothing.
        /// </summary>
        private void ClientFileDataRequest(TCPInterface client, TCPPacket tcp)
        {
            RequestFileData cmd = new RequestFileData(tcp);

            byte flag = 0x00;
            byte[] data = new byte[cmd.DataChunkNeeded];
            bool fileError = false;
            int sent = int.MaxValue;
            int lenSent = 0;
            long totalSent = 0;
            // With no open source the length is 0 and the loop never runs.
            long lenToSend = fsFileHandle != null ? fsFileHandle.Length : 0;
            if (fsFileHandle != null)
            {
                while (totalSent < lenToSend && client.Connected && !fileError && fsFileHandle.Position < fsFileHandle.Length)
                {
                    if (cmdHelper != null)
                        cmdHelper.RefreshTimer();
                    try
                    {
                        // Reads until the chunk is full or a Read returns zero. The value
                        // int.MaxValue marks that this chunk has had no read yet and is turned
                        // into offset 0.
                        while (lenSent < data.Length && sent > 0)
                        {
                            if (sent == int.MaxValue)
                            { sent = 0; }
                            sent = fsFileHandle.Read(data, sent, data.Length - sent);
                            lenSent += sent;
                        }
                    }
                    catch (Exception)
                    {
                        fileError = true;
                    }

                    // Progress counts whole chunks. For a 10,000 byte file with 4,096 byte chunks,
                    // the totals are 4,096, then 8,192, then 10,000 once the last chunk shrinks to
                    // 1,808 bytes, and the reported fractions are 0.4096, 0.8192 and 1.0.
                    totalSent += data.Length;
                    if (totalSent >= lenToSend)
                        cmd.ResponseRequired = true;

                    RequestFileData fromSend = new RequestFileData(cmd.Index, data, flag);

                    byte[] buf = fromSend.PayLoad;
                    TCPPacket toSend = new TCPPacket(
                        PacketID.PeldeRoConsoleRequest,
                        PeldeRoConsoleCommands.FileDataReply,
                        buf.Length,
                        0,
                        buf
                        );
                    client.send(toSend);

                    if (_SentBytesTracker != null && _SentBytesTracker.Length >= 2)
                    {
                        _SentBytesTracker[0] = totalSent;
                    }
                    if (_SentFilePercent != null && _SentFilePercent.Length >= 1)
                    {
                        _SentFilePercent[0] = (((double)totalSent / (double)lenToSend));
                        SentFilePercent = _SentFilePercent[0];
                    }
                    lenSent = 0;//reset the current len sent

                    // The last chunk is cut to the remaining length, so the final packet carries
                    // no padding past the end of the file.
                    long RemainingToSend = lenToSend - totalSent;
                    if (data.Length > RemainingToSend)
                        data = new byte[RemainingToSend];

                    sent = int.MaxValue;//reset for while lop

                }
                try { fsFileHandle.Close(); fsFileHandle = null; }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Opens the source that a later FileDataRequest will stream and replies with whether it
        /// exists and its length. The names "$LiveVideoFrame$", "$LVFThumb$" and "$ConfigTest$" are
        /// served from memory instead of from disk.
        /// </summary>
        private void ClientFileReadRequest(TCPInterface client, TCPPacket tcp)
        {
           
            // Any source left open by an earlier read request is closed first.
            Stream fs = fsFileHandle;
            if (fs != null)
            {
                try { fs.Close(); }
                catch (Exception) { }
            }

            RequestFileRead cmd = new RequestFileRead(tcp);
            long len = 0;
            FileStream fileHandle = null;
            bool exists = true;
            sbcEvents.DEBUG_Packet_Received("path: " + cmd.FullPathAndFileName);
            string FileNameAndPath = cmd.FullPathAndFileName;
            // A null path becomes empty so that the name comparisons below cannot throw.
            if (FileNameAndPath == null) { FileNameAndPath = ""; }
            if (FileNameAndPath.Equals("$LiveVideoFrame$") || FileNameAndPath.Equals("$LVFThumb$"))
            {
                // The reset must come before the hook is called, so that a frame delivered
                // straight away still wakes the wait. The wait gives up after 15 seconds.
                mreGetLiveVideoFrame.Reset();
                if(FileNameAndPath.Equals("$LVFThumb$"))
                {
                    LiveFrameShouldBeThumbnail = true;
                }
                _WaitingForLiveFrame = true;
                
                sbcEvents.GiveLiveVideoFrame(this);
                mreGetLiveVideoFrame.WaitOne(15000, false);
                len = 0;
                if (_LiveVideoFrameData != null)
                {
                    exists = true;
                    len = _LiveVideoFrameData.Length;
                    fsFileHandle = new MemoryStream(_LiveVideoFrameData);
                }
                else
                {
                    exists = false;
                }
                byte[] unusedData = new byte[32];
                RequestFileRead response = new RequestFileRead(exists, len, unusedData);
                TCPPacket PeldeRoReply = new TCPPacket(
                    PacketID.PeldeRoConsoleRequest,
                    PeldeRoConsoleCommands.FileReadReply,
                    response.Payload.Length,
                    0,
                    response.Payload
                    );
                client.send(PeldeRoReply);
            }
            else if(FileNameAndPath.Equals("$ConfigTest$"))
            {
                mreGetConfigTestData.Reset();
                WaitingForConfigTestData = true;
                sbcEvents.GetLastConfigTestResults(this);
                // Waits up to 30 seconds for the results. GetConfigTestData on the peer allows 120
                // seconds before the download should start.
                mreGetConfigTestData.WaitOne(30000, false);
                len = 0;
                if (_ConfigTestData != null)
                {
                    exists = true;
                    len = _ConfigTestData.Length;
                    fsFileHandle = new MemoryStream(_ConfigTestData);
                }
                else
                {
                    exists = false;
                }
                byte[] unusedData = new byte[32];
                RequestFileRead response = new RequestFileRead(exists, len, unusedData);
                TCPPacket PeldeRoReply = new TCPPacket(
                    PacketID.PeldeRoConsoleRequest,
                    PeldeRoConsoleCommands.FileReadReply,
                    response.Payload.Length,
                    0,
                    response.Payload
                    );
                client.send(PeldeRoReply);
            }
            else
            {
                len = 0;
                if (exists == true)
                {
                    try
                    {
                        // Paths are resolved against the working directory the same way as in
                        // ClientSendFileRequest. A path that leaves it throws, and the reply then
                        // reports that the file does not exist, with length 0.
                        string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        string localPath = Path.GetFullPath(Path.Combine(baseDir, FileNameAndPath));
                        if (!localPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                            throw new UnauthorizedAccessException(FileNameAndPath);
                        fileHandle = File.OpenRead(localPath);
                        len = fileHandle.Length;
                        if (_SentBytesTracker != null && _SentBytesTracker.Length >= 2)
                        {
                            // Index 1 of the tracker receives the file length for the progress
                            // display.
                            _SentBytesTracker[1] = len;
                        }
                    }
                    catch (Exception)
                    {
                        fileHandle = null;
                        exists = false;
                    }
                }
                fsFileHandle = fileHandle;

                byte[] fileHash = new byte[32];
                
                RequestFileRead response = new RequestFileRead(exists, len, fileHash);
                TCPPacket PeldeRoReply = new TCPPacket(
                    PacketID.PeldeRoConsoleRequest,
                    PeldeRoConsoleCommands.FileReadReply,
                    response.Payload.Length,
                    0,
                    response.Payload
                    );
                client.send(PeldeRoReply);
            }
        }

        /// <summary>
        /// Decompresses synchronously on the packet thread. A timer sends IN_PROGRESS every 5
        /// seconds until the work ends and is stopped and disposed before the final COMPLETED or
        /// GENERAL_ERROR reply.
        /// </summary>
        private void UnZipFileCommand(TCPInterface client, TCPPacket tcp)
        {
            UnzipFile uzf = new UnzipFile(tcp);

            string fileNameAndPath = uzf.FileNameAndPath;

            Timer UnZipStatusResponses = new Timer(new TimerCallback(UnZipResponseWorker));
            UnZipStatusResponses.Change(5000, 5000);
            bool ret = UnPackFile(fileNameAndPath);
            UnZipStatusResponses.Change(Timeout.Infinite, Timeout.Infinite);
            try { UnZipStatusResponses.Dispose(); }
            catch (Exception) { }

            UnzipFile replyMsg = new UnzipFile(UnZipFileFlag.COMPLETED);
            if (!ret)
            {
                replyMsg = new UnzipFile(UnZipFileFlag.GENERAL_ERROR);
            }
            byte[] buf = replyMsg.payload;
            TCPPacket toSend = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.UnZipFileResponse, buf.Length, 0, buf);
            client.send(toSend);
        }

        /// <summary>
        /// Runs on a timer thread and sends only while connected, holding a lock on tcpClient
        /// around the send.
        /// </summary>
        private void UnZipResponseWorker(object o)
        {
            if (tcpClient != null && tcpClient.Connected)
            {
                lock (tcpClient)
                {
                    UnzipFile replyMsg = new UnzipFile(UnZipFileFlag.IN_PROGRESS);
                    byte[] buf = replyMsg.payload;
                    TCPPacket toSend = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.UnZipFileResponse, buf.Length, 0, buf);
                    tcpClient.send(toSend);
                }
            }
        }

        Queue<CommandHelper> Commands;
        /// <summary>
        /// Runs commands one at a time in arrival order. The caller enqueues its helper, signals
        /// the head of the queue and blocks in BlockTillTurn. Once its turn comes, it becomes
        /// cmdHelper and runs StartCommand; after that returns, the head is dequeued and the next
        /// helper, if any, is signalled.
        /// </summary>
        private void AddCommandHelperAndBlock(CommandHelper cmd)
        {
            CommandHelper pastCmd = null;
            lock (Commands)
            {
                Commands.Enqueue(cmd);
                pastCmd = Commands.Peek();
            }
            pastCmd.Signal();
            pastCmd = null;


            cmd.BlockTillTurn();
            cmdHelper = cmd;
            cmd.StartCommand();

            lock (Commands) 
            { 
                Commands.Dequeue();
                try
                {
                    // Peek throws on an empty queue. The exception is swallowed and pastCmd stays
                    // null, so with no command waiting nothing is signalled.
                    pastCmd = Commands.Peek();
                }
                catch (Exception) 
                {
                }
            }
            if (pastCmd != null)
            {
                pastCmd.Signal();
            }
        }

        /// <summary>
        /// Succeeds only when the peer's final reply is COMPLETED; IN_PROGRESS and error flags give
        /// false.
        /// </summary>
        public bool UnZipRemoteFile(string path)
        {
            UnzipCommandHelper UnZip = new UnzipCommandHelper(path);
            bool Success = false;
            UnZip.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(UnZip);
            if (UnZip.UnZipFlag == UnZipFileFlag.COMPLETED)
            {
                Success = true;
            }
            return Success;
        }

        /// <summary>
        /// A missing path still returns true, so the peer reports COMPLETED. An existing archive is
        /// deleted after it is decompressed, and any exception returns false.
        /// </summary>
        private bool UnPackFile(string path)
        {
            bool Success = true;

            GZipManager man = new GZipManager();
            if (File.Exists(path))
            {
                try
                {
                    FileStream fs = File.Open(path, FileMode.Open);         
                    man.DecompressZipFile(fs);
                    fs.Close();
                    File.Delete(path);
                }
                catch (Exception) { Success = false; }
            }
            return Success;
        }

        /// <summary>
        /// Rewinds the stream before and after hashing. On any exception it returns the 32-byte
        /// buffer allocated before the attempt.
        /// </summary>
        private byte[] GenerateSHA256(FileStream file)
        {
            byte[] shaData = new byte[32];
            try
            {
                file.Position = 0;
                System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create();
                shaData = sha.ComputeHash(file);
                file.Position = 0;
                sha.Clear();
            }
            catch (Exception) { }
            return shaData;
        }

        /// <summary>
        /// Returns the helper's FileHandle after the download. SendFileWorker closes that same
        /// handle itself after its download, so callers of this method are expected to close it.
        /// </summary>
        public FileStream GetFile(string RemotePath, string LocalPath)
        {
            FileDownloadHelper fileDownload = new FileDownloadHelper(RemotePath, LocalPath);
            fileDownload.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(fileDownload);
            return fileDownload.FileHandle;
        }

        /// <summary>
        /// The peer's ClientFileReadRequest recognizes these names and serves a captured frame from
        /// memory. The stream is rewound before it is returned so that it can be read from the
        /// start.
        /// </summary>
        public MemoryStream GetLiveVideoFrame(bool ThumbnailSize)
        {
            MemoryStream ms = new MemoryStream();
            string fileName = "$LVFThumb$";
            if (!ThumbnailSize)
            {
                fileName = "$LiveVideoFrame$";
            }
            FileDownloadHelper fileDownload = new FileDownloadHelper(fileName, ms);
            fileDownload.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(fileDownload);
            ms.Position = 0;
            return ms;
        }

        public MemoryStream GetConfigTestData()
        {
            MemoryStream ms = new MemoryStream();
            string fileName = "$ConfigTest$"; 
            FileDownloadHelper fileDownload = new FileDownloadHelper(fileName, ms);
            // A longer start timeout, since the peer can wait up to 30 seconds for results before
            // it answers the read request.
            fileDownload.StartDownloadTimeout = 120000;//2 minutes
            fileDownload.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(fileDownload);
            ms.Position = 0;
            return ms;
        }

        public MemoryStream GetSignSettings()
        {
            MemoryStream ms = new MemoryStream();
            // The name is resolved on the peer against its working directory.
            FileDownloadHelper fileDownload = new FileDownloadHelper("server.cfg", ms);
            fileDownload.PacketReadyToSend += new EventHandler(SendCommandPacket);
            
            AddCommandHelperAndBlock(fileDownload);

            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Does not wait for a reply. The answer comes back through PacketReceived into
        /// CurrentErrors and raises Errors_Updated.
        /// </summary>
        public void GetSignErrors()
        {
            TCPPacket ToSend = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ClientGetSignErrors, 0, 0, null);
            tcpClient.send(ToSend);
        }

        /// <summary>
        /// Does not wait for a reply. The ServerSendSignStatus answer updates CurrentLiveStatus and
        /// raises LiveStatus_Updated.
        /// </summary>
        public void GetLiveSignStatus()
        {
            TCPPacket toSend = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.ClientGetSignStatusRequest, 0, 0, null);
            tcpClient.send(toSend);
        }

        /// <summary>
        /// Helpers raise PacketReadyToSend with the packet itself as the sender; any other sender
        /// is ignored.
        /// </summary>
        private void SendCommandPacket(object sender, EventArgs e)
        {
            TCPPacket packet = sender as TCPPacket;
            if (packet != null)
            {
                tcpClient.send(packet);
            }
        }

        public void ForceDisconnect()
        {
            tcpClient.shutdown();
        }

        /// <summary>
        /// Blocks until the helper finishes, then records the peer's version in RemoteVersion
        /// before returning the helper.
        /// </summary>
        public GlobalIDHelper GetClientDeviceID()
        {
            GlobalIDHelper DeviceID = new GlobalIDHelper();
            DeviceID.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(DeviceID);
            RemoteVersion = DeviceID.Version;
            return DeviceID;
        }

        public bool UpdateRemoteSBCTime(DateTime UTCTime)
        {
            bool Success = false;
            UpdateTimeHelper UTH = new UpdateTimeHelper(UTCTime);
            UTH.PacketReadyToSend += new EventHandler(SendCommandPacket);
            AddCommandHelperAndBlock(UTH);
            Success = UTH.Accepted;
            return Success;
        }

        /// <summary>
        /// The time is applied only when sign hooks exist, but an empty UpdateSBCTimeResponse is
        /// sent in every case.
        /// </summary>
        public void UpdateSBCTime(TCPPacket tcp)
        {
            UpdateTime UT = new UpdateTime(tcp);
            DateTime UpdateDate = UT.UTCTime;
            if (sbcEvents != null)
            {
                sbcEvents.UpdateSBCTime(UpdateDate);
            }
            TCPPacket ToSend = new TCPPacket(PacketID.PeldeRoConsoleRequest, PeldeRoConsoleCommands.UpdateSBCTimeResponse, 0, 0, null);
            tcpClient.send(ToSend);
        }

        /// <summary>
        /// Resets only the public fraction; the caller's progress arrays keep their values.
        /// </summary>
        public void ClearSendFileProgress()
        {
            SentFilePercent = 0;
        }
    }
}
