using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

namespace Communications
{
    /// <summary>
    /// Description: System to manage a tcp connection
    /// From any perspective except for the immediate layer running it, this could be a server or a client.
    /// When the client is sending a message, you have a choice of a few things, you can select either string, or byte array.
    /// When it comes to recive, you can either select a string or a byte array, what ever you choose, it will require that
    /// the other party sends you the same message.
    /// Expected ussage:
    /// Init/Constructor(Server/Client)
    /// (If Server)Await Client
    /// If Client, connect to server.
    /// (Loop)
    /// Wait For Datawait/Send.
    /// (End Loop)
    /// Network Enforced Details:
    /// Maximum packet size: *Transfered Data Maximum Size*
    /// Pros: unlike ftp, this all works in 1 way.
    /// </summary>
    public class TCPComV2
    {
        private bool bWaitTimeout;
        public bool TimedOutWaitingForData { get { return bWaitTimeout; } }
        ManualResetEvent mreWaitForData = new ManualResetEvent(false);
        ManualResetEvent mreWaitConnection = new ManualResetEvent(false);
        private TcpClient Client;
        private TcpListener Server;
        private bool bServer;
        private int iPort;
        private string sIPAddress;
        private string sWorkingDirectory;
        private byte[] myReadBuffer;
        private int iBufferSize;
        private List<TCPCommand> lCommands;
        private TCPCommand Command_In_Process;
        private Random r;
        private bool bNetworkError;
        private Timer tConnectCheck;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="bNewServer">Should we be a server?</param>
        /// <param name="iNewPort">on what port?</param>
        /// <param name="sNewIPAddress">If we are client, what's the server IP?</param>
        /// <param name="sNewWorkingDirectory">Where do we save large files?</param>
        public TCPComV2(bool bNewServer, int iNewPort, string sNewIPAddress, string sNewWorkingDirectory)
        {
            bWaitTimeout = false;
            r = new Random();
            tConnectCheck = new Timer(new TimerCallback(CheckForActiveConnection));
            bNetworkError = true;
            sWorkingDirectory = sNewWorkingDirectory;
            mreWaitConnection.Reset();
            bServer = bNewServer;
            iBufferSize = 1024;
            myReadBuffer = new Byte[iBufferSize];
            
            iPort = iNewPort;
            sIPAddress = sNewIPAddress;
            lCommands = new List<TCPCommand>();
            //if we're the server
            if (bServer)
            {
                //Start dir listening.
                Server = new TcpListener(iPort);
                Server.Start();
                //Install an accepting command handler.
                DoBeginAcceptTCPClient(Server);
            }
            else
            {
                Client = new TcpClient();
                DoBeginConnect(sIPAddress, iPort, Client);
            }
        }

        private void DoBeginAcceptTCPClient(TcpListener Server)
        {

            //Start Listening.
            Server.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClientCallback), Server);
        }

        public void DoBeginConnect(string host, int port, TcpClient t)
        {
            // Convert the host string into an IP address.
            IPAddress IPAddr;
            if (!IPAddress.TryParse(host, out IPAddr))
            {
                return;
            }
            //Start connecting
            t.BeginConnect(IPAddr, iPort, new AsyncCallback(ConnectCallback), t);

        }

        public void ConnectCallback(IAsyncResult ar)
        {
            // Complete the connection.
            TcpClient client = Client;
            try
            {
                client.EndConnect(ar);

                // Start listening to the data stream asynchronously
                NetworkStream stream = client.GetStream();

                if (stream.CanRead)
                {
                    bNetworkError = false;
                    mreWaitForData.Reset();
                    stream.BeginRead(myReadBuffer, 0, myReadBuffer.Length, new AsyncCallback(ReadStreamData), stream);

                    mreWaitConnection.Set();
                    tConnectCheck.Change(60000, 60000);
                }
                else
                {
                }


            }
            catch (Exception)
            {
                bNetworkError = true;
                mreWaitForData.Set();
                mreWaitConnection.Reset();
            }
        }

        private void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            bool bSuccess = false;
            try
            {
                Client = listener.EndAcceptTcpClient(ar);
                bSuccess = true;
            }
            catch (Exception)
            {
                bNetworkError = true;
                mreWaitForData.Set();
                mreWaitConnection.Reset();
            }
            if (bSuccess)
            {
                NetworkStream stream = Client.GetStream();
                if (stream.CanRead)
                {
                    bNetworkError = false;
                    mreWaitForData.Reset();
                    // Kick of a read!

                    stream.BeginRead(myReadBuffer, 0, myReadBuffer.Length, new AsyncCallback(ReadStreamData), stream);
                    mreWaitConnection.Set();
                    tConnectCheck.Change(60000, 60000);

                }
                else
                {
                    bNetworkError = true;
                    mreWaitForData.Set();
                    mreWaitConnection.Reset();
                }
            }
        }

        private void ReadStreamData(IAsyncResult ar)
        {
            //Unwrap the inner system.
            NetworkStream stream = (NetworkStream)ar.AsyncState;
            int numBytes = 0;
            if (stream.CanRead)
            {
                try
                {
                    numBytes = stream.EndRead(ar);
                }
                catch (Exception)
                {
                    bNetworkError = true;
                    mreWaitConnection.Reset();
                    mreWaitForData.Set();
                }
                //Our expected situation data.
                if (numBytes > 0)
                {
                    if (numBytes < myReadBuffer.Length)
                    {
                        //save a bit space and speed it up
                        byte[] sBuff = new byte[numBytes];
                        Array.Copy(myReadBuffer, sBuff, numBytes);
                        ProcessRead(sBuff, numBytes);
                    }
                    else
                    {
                        ProcessRead(myReadBuffer, numBytes);
                    }

                    try
                    {
                        stream.BeginRead(myReadBuffer, 0, myReadBuffer.Length, new AsyncCallback(ReadStreamData), stream);
                    }

                    catch (Exception)
                    {
                        bNetworkError = true;
                        mreWaitConnection.Reset();
                        mreWaitForData.Set();
                    }
                }//Our abnormal situation (Client wants to disconnect)
                else
                {
                    bNetworkError = true;
                    mreWaitConnection.Reset();
                    mreWaitForData.Set();
                }
            }
            else
            {
                bNetworkError = true;
                mreWaitConnection.Reset();
                mreWaitForData.Set();
            }
        }

        private void ProcessRead(byte[] bData, int iBytesLong)
        {

            //Data Parsing.
            int iMessageType = -1;
            long iTotalMessageLength = 0;
            //Get the Proprietary protocol to work.
            //We're looking for the beginning of a command...
            //If our command in process is null
            if (Command_In_Process == null)
            {
                //Look for our header, only if the data is large enough to fit a header
                if (bData != null && bData.Length >= 13)
                {//check for CMD in the HEADER
                    if (bData[0] == 0x43 && bData[1] == 0x4d && bData[2] == 0x44)
                    {
                        if (bData[3] == 0x01 || bData[3] == 0x02)
                        {
                            iMessageType = (int)bData[3];
                            //8 bytes of length, most significant first.
                            for (int i = 0; i < 8; i++)
                            {
                                iTotalMessageLength <<= 8;
                                iTotalMessageLength += bData[4 + i];
                            }
                            //If we have a new command...
                            if (iTotalMessageLength > 0)
                            {
                                byte[] bTemp = bData;
                                //Break off our header.
                                bData = new byte[bTemp.Length - 12];
                                Array.Copy(bTemp, 12, bData, 0, bData.Length);


                                //Start a new command.
                                Command_In_Process = new TCPCommand();
                                Command_In_Process.TotalLength = iTotalMessageLength;
                                //handle the first part of a new command...
                                //if it's a binary one...
                                if (iMessageType == 1)
                                {
                                    Command_In_Process = BinaryCommand(ref bData, Command_In_Process);
                                }//if it's a string one...
                                else if (iMessageType == 2)
                                {
                                    Command_In_Process.BinaryData = false;
                                    Command_In_Process = StringCommand(ref bData, Command_In_Process);
                                }
                                else
                                {
                                    //not well formed, we've lost it and don't know what type of command it is if we don't have
                                    //there header. Drop it.
                                    bData = null;
                                }
                            }
                            else
                            {
                                //not well formed, we've lost it and don't know what type of command it is if we don't have
                                //there header. Drop it.
                                bData = null;
                            }
                        }
                        else
                        {
                            //not well formed, we've lost it and don't know what type of command it is if we don't have
                            //there header. Drop it.
                            bData = null;
                        }
                    }
                    else
                    {
                        //not well formed, we've lost it and don't know what type of command it is if we don't have
                        //there header. Drop it.
                        bData = null;
                    }
                }
                else
                {
                    //not well formed, we've lost it and don't know what type of command it is if we don't have
                    //there header. Drop it.
                    bData = null;
                }
            }
            else
            {
                if (Command_In_Process.BinaryData)
                {
                    Command_In_Process = BinaryCommand(ref bData, Command_In_Process);
                }
                else
                {
                    Command_In_Process = StringCommand(ref bData, Command_In_Process);
                }
            }
            if (bData != null && bData.Length >= 13)
            {
                ProcessRead(bData, bData.Length);
            }
        }
        /// <summary>
        /// Handles processing strings that have been sent along the system.
        /// The part of bData that belongs to this command is consumed, bData is left with
        /// whatever belongs to the next command.
        /// bData can be null when returned
        /// </summary>
        /// <param name="bData"></param>
        /// <param name="Command"></param>
        /// <returns></returns>
        private TCPCommand StringCommand(ref byte[] bData, TCPCommand Command)
        {
            string sBuffer = "";
            //Part from the Command Overall Length. If this list is too long
            //Then it is part of the beginnings of the next command
            long iDataLeft = Command.TotalLength - Command.StreamDataWritten;
            byte[] bLeftoverData = bData;
            if (iDataLeft > bData.Length)
            {
                //Set the left to all, there is no left over part.
                iDataLeft = bData.Length;
            }
            if (iDataLeft < bData.Length)
            {
                bLeftoverData = new byte[iDataLeft];
                Array.Copy(bData, bLeftoverData, (int)iDataLeft);
                byte[] bTemp = bData;
                bData = new byte[bTemp.Length - (int)iDataLeft];
                Array.Copy(bTemp, iDataLeft, bData, 0L, (long)bData.Length);
            }
            else
            {
                bData = null;
            }
            try
            {
                //Create a complete buffer.
                sBuffer = sBuffer + sBuffer + System.Text.Encoding.ASCII.GetString(bLeftoverData);
                Command.Command += sBuffer;
                Command.StreamDataWritten += sBuffer.Length;
                //At the end, we must send the finisher....
                if (Command.TotalLength <= Command.Command.Length)
                {
                    AddCommand(Command);
                    Command = null;
                }
            }
            catch (Exception)
            {
                AddCommand(Command);
                Command = null;
                //Best way to make sure everything is done.
                bData = null;
            }

            return Command;
        }
        /// <summary>
        /// May or may not mutate bData.  This implements a new connection, or working on one.
        /// </summary>
        /// <param name="bData"></param>
        /// <param name="Command"></param>
        /// <returns></returns>
        private TCPCommand BinaryCommand(ref byte[] bData, TCPCommand Command)
        {
            Command.BinaryData = true;
            Stream sCurrent = null;
            if (Command != null && Command.DataStream == null)
            {
                //What kind of data store do we need?
                if (Command.TotalLength < 20971520)
                {
                    sCurrent = new MemoryStream();
                }
                else
                {
                    sCurrent = InitFileSave();
                }
            }
            else
            {
                sCurrent = Command.DataStream;
            }
            //2 End states, we don't have enough data, the right amount,
            //We have too much data (new command beginning)
            //Do we have enough data to finish the command?
            if (sCurrent != null)
            {
                Command.DataStream = sCurrent;
                long iDataLeft = Command.TotalLength - Command.StreamDataWritten;
                if (iDataLeft > bData.Length)
                {
                    iDataLeft = bData.Length;
                }
                //Write the entire buffer.
                sCurrent.Write(bData, 0, (int)iDataLeft);
                Command.StreamDataWritten += iDataLeft;


                if (Command.TotalLength == Command.StreamDataWritten)
                {
                    AddCommand(Command);
                    Command = null;
                }

                if (iDataLeft < bData.Length)
                {
                    byte[] bTemp = bData;
                    bData = new byte[bData.Length - iDataLeft];
                    Array.Copy(bTemp, (int)iDataLeft, bData, 0, bData.Length);
                }
                else
                {
                    bData = null;
                }
                //At this point, we want to handle if we can
                //Start a new command from the remaining bytes and
                //then once again either void them away or Handle the next command.
            }
            return Command;
        }

        private FileStream InitFileSave()
        {
            FileStream fsCurrent = null;
            string sName = r.Next().ToString();
            string sCandidateName = sWorkingDirectory + "\\" + sName + ".cache";
            while (File.Exists(sCandidateName))
            {
                sName = r.Next().ToString();
                sCandidateName = sWorkingDirectory + "\\" + sName + ".cache";
            }
            fsCurrent = File.Open(sWorkingDirectory + "\\" + sName + ".cache", FileMode.Create, FileAccess.ReadWrite, FileShare.Read);

            return fsCurrent;

        }

        private void AddCommand(TCPCommand Command)
        {
            lock (lCommands)
            {
                lCommands.Add(Command);
                mreWaitForData.Set();
            }
        }

        /// <summary>
        /// Request on if our connection is valid
        /// </summary>
        /// <returns>true if our connection is still valid.</returns>
        public bool ConnectionValid()
        {

            bool bReturn = !bNetworkError;
            return bReturn;
        }


        /// <summary>
        /// Once again, assume only functions that will work if we are in a good state accept attempts to do
        /// anything.
        /// </summary>
        public void WaitForConnection()
        {



            mreWaitConnection.WaitOne();
        }

        /// <summary>
        /// Assumes that our Connection is in a good functional state.  If there are functions that require
        /// A good working connection, have "let" it try.
        /// </summary>
        public void WaitForConnectionWithTimeout()
        {
            Timer t = new Timer(new TimerCallback(ConnectionTimeout));
            t.Change(30000, 0);
            mreWaitConnection.WaitOne();
            t.Dispose();
        }

        private void ConnectionTimeout(object o)
        {
            mreWaitConnection.Set();
        }
        /// <summary>
        /// Sends a file down to the computer...
        /// </summary>
        /// <param name="sData">Stream with the data packaged up, length is determined by length of stream, and you have to
        /// Ensure the position is at pos 0!</param>
        /// <param name="sName">Just in case, the filename at the other end...</param>
        public void Send(Stream sData, string sName)
        {
            bool bError = false;
            NetworkStream NetStream = null;
            try
            {
                NetStream = Client.GetStream();
            }
            catch (Exception)
            {
                bError = true;
                bNetworkError = true;
                mreWaitForData.Set();
                mreWaitConnection.Reset();
            }
            if (NetStream != null && sData != null && sData.Length > 0 && !bError)
            {
                sData.Position = 0;
                if (NetStream != null && sData != null && sData.Length > 0)
                {
                    {//selecting greater than iBufferSize
                        long lCurrentCount = 0;// because we've already implemented the command stuff.
                        byte[] buff = null;
                        if (sData.Length > iBufferSize - (13 + sName.Length))// we've had to account for the length of the command & the length of the name inside
                        {
                            buff = new byte[iBufferSize];
                        }
                        else
                        {
                            //the first packet is our one.
                            buff = new byte[sData.Length + (13 + sName.Length)];
                        }

                        //headerfill
                        buff[0] = 0x43;//CMD Command Binary 1.1 right hand on this.
                        buff[1] = 0x4d;
                        buff[2] = 0x44;
                        buff[3] = 0x01;//binary 1.1
                        long iTotalLength = sData.Length + sName.Length + 1;
                        long lMask = iTotalLength;
                        for (int i = 0; i < 8; i++)
                        {
                            lMask = iTotalLength;
                            lMask <<= (8 * i);
                            lMask >>= 56;
                            buff[4 + i] = (byte)lMask;
                        }
                        //string length..
                        buff[12] = (byte)sName.Length;
                        //name - make a convert...
                        for (int i = 0; i < sName.Length; i++)
                        {
                            byte[] sByte = System.Text.Encoding.ASCII.GetBytes(sName);
                            buff[13 + i] = sByte[i];
                        }
                        //Fill Started Packet.

                        for (int i = sName.Length; i < buff.Length - 13; i++)
                        {
                            int iOff = sData.ReadByte();
                            buff[i + 13] = (byte)iOff;
                        }

                        try
                        {
                            NetStream.Write(buff, 0, buff.Length);
                        }

                        catch (Exception)
                        {
                        }

                        lCurrentCount = buff.Length - (13 + sName.Length);
                        while (lCurrentCount < sData.Length && Client.Connected)
                        {

                            long leftToSend = sData.Length - lCurrentCount;
                            if (leftToSend > iBufferSize)
                            {
                                buff = new byte[iBufferSize];
                            }
                            else
                            {
                                buff = new byte[leftToSend];
                            }
                            for (int i = 0; i < buff.Length; i++)
                            {
                                int iOff = sData.ReadByte();
                                buff[i] = (byte)iOff;
                            }
                            bool bRetry = true;
                            while (bRetry)
                            {
                                try
                                {
                                    NetStream.Write(buff, 0, buff.Length);
                                    bRetry = false;
                                }
                                catch (SocketException e)
                                {
                                    if (!(e.ErrorCode == 10004))
                                    {
                                        bRetry = false;
                                    }
                                }
                                catch (Exception)
                                {
                                    bRetry = false;
                                }
                            }
                            lCurrentCount += buff.Length;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Sends a string down to the other side...  If you have anything large, you really want to use ASCII
        /// </summary>
        /// <param name="sData"></param>
        public void Send(string sData)
        {
            bool bError = false;
            NetworkStream NetStream = null;
            try
            {
                NetStream = Client.GetStream();
            }
            catch (Exception)
            {
                bNetworkError = true;
                mreWaitForData.Set();
                mreWaitConnection.Reset();
                bError = true;
            }
            if (NetStream != null && sData != null && sData.Length > 0 && !bError)
            {

                byte[] sDataOut = System.Text.Encoding.ASCII.GetBytes(sData);
                byte[] buff = new byte[sDataOut.Length + 12];
                buff[0] = 0x43;//CMD Command String 1.1 right hand on this.
                buff[1] = 0x4d;
                buff[2] = 0x44;
                buff[3] = 0x02;//Strang 1.1 #2
                //64 bits of length + Command
                long iTotalLength = sDataOut.Length;

                long lMask = iTotalLength;
                for (int i = 0; i < 8; i++)
                {
                    lMask = iTotalLength;
                    lMask <<= (8 * i);
                    lMask >>= 56;
                    buff[4 + i] = (byte)lMask;
                }
                for (int i = 0; i < sDataOut.Length; i++)
                {
                    buff[i + 12] = sDataOut[i];
                }
                try
                {
                    NetStream.Write(buff, 0, buff.Length);
                }

                catch (Exception)
                {
                    mreWaitConnection.Reset();
                    bError = true;
                }
            }
        }

        /// <summary>
        /// Wait for the instruction set to start. This does not call setforwait or reset for wait. As the last step
        /// in the system is to call reset for wait. We know that at this point only one command can handled at a 
        /// time.
        /// </summary>
        public void WaitForData()
        {
            if (Client.Connected)
            {
                if (lCommands.Count < 1)
                {
                    mreWaitForData.WaitOne();//Wait for inital activity since we don't have anything right now.
                }
            }
        }

        /// <summary>
        /// This function is called when you have timeouts.  If you know your fair amount of data will run faster than
        /// 30 seconds, this is well worth using to ensure that you don't lose communication on your client.
        /// </summary>
        public void WaitForDataWithTimeout()
        {
            bWaitTimeout = false;
            Timer t = new Timer(new TimerCallback(DataTimeout));
            t.Change(30000, 0);
            if (lCommands.Count < 1)
            {
                mreWaitForData.WaitOne();//Wait for inital activity since we don't have anything right now.
            }
            t.Dispose();
            lock (lCommands)
            {
                if (lCommands.Count < 1)
                {
                    mreWaitForData.Reset();//A timeout set it with no command to read.
                }
            }
        }

        private void DataTimeout(object o)
        {
            bWaitTimeout = true;
            mreWaitForData.Set();
        }

        /// <summary>
        /// Not Sure if this command is needed, but it still behaves pretty rationally. To get it out of this function
        /// you must call a function to request a string or binary.
        /// </summary>
        public void WaitForDataToStart()
        {
            if (lCommands.Count < 1)
            {
                mreWaitForData.WaitOne();//Wait for inital activity since we don't have anything right now.
            }
        }

        /// <summary>
        /// Responds with 1 if we have a Binary Command, and 2 if we have a string.
        /// </summary>
        /// <returns></returns>
        public int DataAvailable()
        {
            int iReturn = -1;
            if (lCommands.Count > 0)
            {
                if (lCommands[0].BinaryData)
                {
                    iReturn = 1;
                }
                else
                {
                    iReturn = 2;
                }
            }
            return iReturn;
        }


        /// <summary>
        /// Returns a string when a string is coming our way, i.e. you should know what the answer is
        /// about to be and what is coming your way. Just a staffing issue due to the need for a statically typed
        /// return type.
        /// </summary>
        /// <returns></returns>
        public string GetMessage()
        {
            string sRetVal = "";
            if (lCommands.Count > 0)
            {
                sRetVal = lCommands[0].Command;//Found it?
                lock (lCommands)
                {
                    //CRITICAL
                    //CRITICAL
                    lCommands.RemoveAt(0);
                    if (lCommands.Count < 1)
                    {
                        mreWaitForData.Reset();//We do not have any more commands.
                    }
                    //CRITICAL
                    //CRITICAL
                }
            }
            return sRetVal;
        }

        /// <summary>
        /// Similar as above, except you know we're gonna get some binary data, and it's statically typed as a stream
        /// </summary>
        /// <returns></returns>
        public Stream GetBinaryData()
        {
            Stream sRetVal = null;
            if (lCommands.Count > 0)
            {
                sRetVal = lCommands[0].DataStream;//Found it?
                lock (lCommands) //we add new commands async, so we'll have to lock it up for a moment.
                {
                    //CRITICAL
                    lCommands.RemoveAt(0);
                    if (lCommands.Count < 1)
                    {
                        mreWaitForData.Reset();//We do not have any more commands.
                    }
                    //CRITICAL
                }
            }
            if (sRetVal != null)
            {
                sRetVal.Position = 0;
            }
            return sRetVal;
        }
        /// <summary>
        /// Returns if the TCPComV2 class believes it has a good connection...
        /// </summary>
        /// <returns>If it's connected just returns true, if it's not just present a false</returns>
        public bool Connected()
        {
            bool bRetVal = false;
            if (Client != null)
            {
                bRetVal = Client.Connected;
            }
            return bRetVal;
        }

        /// <summary>
        /// Once again, we're killing down the connection, for our intents and purposes, the class
        /// is dead and unusable in a final scenario, this class needs to be restarted with a new one.
        /// </summary>
        public void Shutdown()
        {
            bNetworkError = true;
            if (Client != null)
            {
                try
                {
                    Client.Close();
                }
                catch (Exception)
                { }
            }
            mreWaitForData.Set();
            mreWaitConnection.Set();
        }

        /// <summary>
        /// The function that is called when we want to shutdown the server-serverside.  Closes the Client, and
        /// shashes the server on down.
        /// </summary>
        public void ServerShutdown()
        {
            Console.WriteLine("Server Shutdown started");
            Shutdown();
            Console.WriteLine("Client closed");
            if (bServer)
            {
                if (Server != null)
                {
                    try
                    {
                        Console.WriteLine("Closing server socket");
                        Console.WriteLine("Stopping server");
                        Server.Stop();
                        Console.WriteLine("Complete");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void CheckForActiveConnection(object o)
        {
            if (Client != null)
            {
                if (!Client.Connected || bNetworkError)
                {
                    //close the system
                    mreWaitForData.Set();//Set all the other events and close this connection down.
                }
            }
        }
    }
}
