/*
 * Connects to a sign for live video and fetches single frames, each operation on its own thread.
 * StartConnect runs Stage1, which resolves the host, opens a TCP connection and reads the device
 * ID; it closes the link for devices other than LEO160 and then raises Connect_Done. StartGetFrame
 * fetches one frame into FrameStream when Connected and then raises GetFrame_Done. Both events are
 * raised on the worker thread, not the caller's.
 */
using System.IO;
using System.Threading;
using Communications.TCPCommunications;
using System.Net.Sockets;
using System.Net;
using System;
using System.Windows;
using FrameControl.Networking.PelderoconsoleDevelopment;

namespace FrameControl
{
    public class SignLiveVideoManager
    {
        SignConfig scConfig;
        string sWorkingDirectory;
        FrameControl.Networking.PelderoconsoleDevelopment.PeldeRoEndpoint sce;
        TCPInterface client;

        /// <summary>
        /// False until a connection object exists; after that it reports the TCP interface's state.
        /// </summary>
        public bool Connected { get
            {
                bool con = false;
                if (client!=null)
                    con =  client.Connected;
                return con;
            } }

        public EventHandler Connect_Done;
        public EventHandler GetFrame_Done;

        /// <summary>
        /// Replaced on each successful fetch; a failed or skipped fetch leaves the previous stream
        /// in place.
        /// </summary>
        public MemoryStream FrameStream;
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="WorkingDirectory"></param>
        /// <param name="Config"></param>
        public SignLiveVideoManager(string WorkingDirectory, SignConfig Config)
        {
            scConfig = Config;
            sWorkingDirectory = WorkingDirectory;
        }

        private void ClientDisconnected(object sender, EventArgs e)
        {
        }


        public void StartConnect()
        {
            Thread t = new Thread(new ParameterizedThreadStart(ConnectWorker));
            t.Start();
        }
        private void ConnectWorker(object o)
        {
            // Connect_Done fires whether or not Stage1 succeeded, so handlers should check
            // Connected.
            bool bSuc = Stage1();
            if (Connect_Done != null)
                Connect_Done(this, new EventArgs());
        }
        public void StartGetFrame()
        {
            Thread t = new Thread(new ParameterizedThreadStart(GetFrameWorker));
            t.Start();
        }
        private void GetFrameWorker(object o)
        {
            if (Connected)
            {
                try
                {
                    // Any exception from the fetch is swallowed, and GetFrame_Done still fires.
                    MemoryStream ms = sce.GetLiveVideoFrame(false);
                    FrameStream = ms;
                }
                catch (Exception)
                {
                }
            }
            if (GetFrame_Done != null)
                GetFrame_Done(this, new EventArgs());
        }
        /// <summary>
        /// Connects to the sign through PeldeRo and checks for a supported video product.
        /// </summary>
        /// <returns></returns>
        private bool Stage1()
        {
            bool bRet = true;
            string ip = scConfig.GetIP();
            IPAddress ipaddress = null;
            try
            {
                // Accepts a host name or a literal address. The loop takes the first 4-byte (IPv4)
                // address, or the last address tried if none is IPv4. An empty result or a lookup
                // error falls back to 127.0.0.1.
                IPAddress[] ips = Dns.GetHostAddresses(ip);
                if ((ips != null) && (ips.Length >= 1))
                {
                    bool success = false;
                    int i = 0;
                    while ((!success) && (i < ips.Length))
                    {
                        ipaddress = ips[i++];
                        byte[] ipbyte = ipaddress.GetAddressBytes();
                        if (ipbyte.Length == 4)
                        {
                            success = true;
                        }
                    }
                }
                else
                {
                    ipaddress = System.Net.IPAddress.Parse("127.0.0.1");
                }
            }
            catch (Exception)
            {
                ipaddress = System.Net.IPAddress.Parse("127.0.0.1");
            }

            int port = 9760;
            try
            {
                // A port that is not numeric falls back to 9760.
                port = System.Convert.ToInt32(scConfig.GetPort());
            }
            catch (Exception)
            {
                port = 9760;
            }

            try
            {
                TcpClient tcp = new TcpClient();
                tcp.Connect(ipaddress, port);
                client = new TCPInterface(tcp);
                sce = new PeldeRoEndpoint(client);
                sce.ClientDisconnected_Event += ClientDisconnected;

                GlobalIDHelper gId;
                try
                {
                    // If reading the ID fails, the connection is closed and the exception is
                    // rethrown to the outer catch, so Stage1 returns false.
                    gId = sce.GetClientDeviceID();
                }
                catch (Exception)
                {
                    client.shutdown();
                    throw;
                }
                string verson = gId.Version[0].ToString() + "." +
                                gId.Version[1].ToString() + "." +
                                gId.Version[2].ToString() + "." +
                                gId.Version[3].ToString();

                Communications.CommandSet.DeviceID detectedDevice = gId.DetectedDevice;



                // Any device other than LEO160 has its connection closed here; Stage1 still
                // returns true in that case.
                if (detectedDevice != Communications.CommandSet.DeviceID.LEO160)
                {
                    client.shutdown();
                }
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;

        }
        /// <summary>
        /// Does nothing when no connection object was ever created.
        /// </summary>
        public void Shutdown()
        {
            if (client != null)
            {
                client.shutdown();
            }
        }
    }
}
