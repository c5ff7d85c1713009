/*
 * Sends one environment-control command to a sign on a background thread and exposes its progress
 * for polling. SendEnvControl stores the command and starts BackgroundWorker. The worker connects
 * in Stage1, sends in Stage2 and always ends in StageDone, updating Stage, StageDescription and
 * Error along the way. Each progress or failure message is queued as text in ConsoleMessages.
 */
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System;
using System.Collections.Generic;
using FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands;
using FrameControl.Networking.PelderoconsoleDevelopment;
using Communications.TCPCommunications;
namespace FrameControl
{
    public class SignEnvironmentControlManager
    {
        SignConfig scConfig;
        PeldeRoEndpoint sce;
        TCPInterface client;

        int _Stage;
        /// <summary>
        /// Current Stage for Status bars,. 
        /// </summary>
        public int Stage { get { return _Stage; } }

        int _TotalStageNumber;
        /// <summary>
        /// Total number of stages. 
        /// </summary>
        public int TotalStageNumber { get { return _TotalStageNumber; } }

        bool _Error;
        /// <summary>
        /// True if there is an error. 
        /// </summary>
        public bool Error { get { return _Error; } }

        string _StageDescription;
        /// <summary>
        /// Stage Description 
        /// </summary>
        public string StageDescription { get { return _StageDescription; } }

        EnvControl _ctrl;

        /// <summary>
        /// The worker thread writes to it under lock(ConsoleMessages); readers on other threads
        /// should dequeue under the same lock.
        /// </summary>
        public Queue<string> ConsoleMessages;


        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="settings"></param>
        public SignEnvironmentControlManager(SignConfig settings)
        {
            scConfig = settings;
            ConsoleMessages = new System.Collections.Generic.Queue<string>();
            _TotalStageNumber = 2;
        }
        /// <summary>
        /// Starts a background thread to send the environment control command to the sign
        /// </summary>
        public void SendEnvControl(EnvControl cntrl)
        {
            // The command travels through this field rather than the thread argument, so Stage2
            // sends whatever _ctrl holds when it runs.
            _ctrl = cntrl;
            Thread t = new Thread(new ParameterizedThreadStart(BackgroundWorker));
            t.Start();
        }
        /// <summary>
        /// The working thread for the task
        /// </summary>
        /// <param name="o"></param>
        private void BackgroundWorker(object o)
        {
            
            // Error starts true and is cleared only when both stages succeed; a failed Stage1
            // skips Stage2.
            _Error = true;
            if (Stage1())
            {
                _Error = !Stage2();
            }
            // Runs on every path, so Stage always ends at -1 and any connection is closed, whether
            // or not the send worked.
            StageDone();
        }

        /// <summary>
        /// Step 1: Connect to the device
        /// </summary>
        /// <returns></returns>
        private bool Stage1()
        {
            _Stage = 1;
            _StageDescription = "Conneting";
            bool bRet = true;
            string sMessage = "Connecting to sign";
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(sMessage);
            }
            string ip = scConfig.GetIP();
            // An empty or invalid IP adds a message to the log and ends the run.
            IPAddress ipaddress;
            // TryParse accepts only a literal address, so a host name ends the run here with Error
            // still true.
            if (!System.Net.IPAddress.TryParse(ip, out ipaddress))
            {
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue("Invalid IP: " + ip);
                }
                return false;
            }
            int port = 9760;
            try
            {
                // A port string that is not a number makes Convert throw, and the default 9760 is
                // kept.
                port = Convert.ToInt32(scConfig.GetPort());
            }
            catch (Exception)
            {
                port = 9760;
                sMessage = "Invalid Port, using defualt: 9760"; ;
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(sMessage);
                }
            }

            try
            {
                // Connection errors are caught and queued as a message, and Stage1 returns false.
                TcpClient tcp = new TcpClient();
                tcp.Connect(ipaddress, port);
                client = new TCPInterface(tcp);
                sce = new PeldeRoEndpoint(client);

            }
            catch (Exception e)
            {
                sMessage = "Error connecting to sign: " + e.Message;
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(sMessage);
                }
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Step 2: Send the control packet 
        /// </summary>
        /// <returns></returns>
        private bool Stage2()
        {
            _Stage = 2;
            _StageDescription = "Send Command";
            bool bRet = true;
            string sMessage = "Sending Environment control command:"+_ctrl.ToString();
            lock (ConsoleMessages)
            {
                ConsoleMessages.Enqueue(sMessage);
            }
            // The endpoint's answer decides the result: accepted returns true, and rejected queues
            // a message and returns false.
            bool accept = sce.SendENVControl(_ctrl);

            if (accept)
            {
                sMessage = "Command accepted";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(sMessage);
                }
            }
            else
            {
                bRet = false;
                sMessage = "Command rejected";
                lock (ConsoleMessages)
                {
                    ConsoleMessages.Enqueue(sMessage);
                }
            }
            
            return bRet;
        }
        /// <summary>
        /// Final Step
        /// </summary>
        /// <returns></returns>
        private void StageDone()
        {
            // -1 tells pollers of Stage that the run has finished.
            _Stage = -1;
            _StageDescription = "Done";
            //Close Client Connect
            if (client != null)
            {
                // Skipped when no connection has ever been made.
                client.shutdown();
            }
        }
    }
}
