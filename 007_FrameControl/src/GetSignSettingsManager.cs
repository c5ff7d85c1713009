/*
 * Fetches a sign's settings over TCP in two background steps, each reported through a callback.
 * StartConnect resolves the host and connects, wraps the socket in a TCPInterface and a
 * PeldeRoEndpoint, and asks the device for its ID. It raises Connect_Done when it finishes.
 * StartGetSettings then uses that endpoint, or one the caller supplies, to pull the settings into
 * SettingsStream and raises GetSettings_Done. Both steps share the client and endpoint fields, so
 * settings are fetched only while a connection exists.
 */
using System;
using System.IO;
using Communications.TCPCommunications;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FileInterface;
using FrameControl.Networking.PelderoconsoleDevelopment;

namespace FrameControl
{
    public class GetSignSettingsManager
    {
        string sWorkingDirectory;
        TCPInterface client;
        PeldeRoEndpoint sce;

        public MemoryStream SettingsStream;

        /// <summary>
        /// True only while a client exists and reports itself connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                bool Conn = false;
                if(client != null) Conn = client.Connected;
                return Conn;
            }
        }

        string _Host;
        int _Port;

        public EventHandler Connect_Done;
        public EventHandler GetSettings_Done;

        public GetSignSettingsManager(string WorkingDirectory)
        {
            sWorkingDirectory = WorkingDirectory;
        }

        void ClientDisconnected(object sender, EventArgs e)
        {
        }

        public void StartConnect(string Host, int port)
        {
            _Host = Host;
            _Port = port;

            Thread thdGetFrameWorker = new Thread(ConnectWorker);
            thdGetFrameWorker.Start();
        }

        void ConnectWorker(object o)
        {
            // Connect_Done fires whether or not Stage1 succeeded, so handlers check Connected to
            // learn the outcome.
            bool ConnSuccessful = Stage1();
            if (Connect_Done != null) Connect_Done(this, new EventArgs());
        }

        /// <summary>
        /// Starts a thread to run GetSignSettings.
        /// </summary>
        public void StartGetSettings()
        {
            Thread thdGetFrameWorker = new Thread(GetFrameWorker);
            thdGetFrameWorker.Start();
        }

        /// <summary>
        /// Starts a thread to run GetSignSettings.
        /// </summary>
        public void StartGetSettings(PeldeRoEndpoint sceEndpoint)
        {
            // Takes over the caller's endpoint and its client, replacing any connection made by
            // StartConnect.
            sce = sceEndpoint;
            client = sce.Client;

            Thread thdGetFrameWorker = new Thread(GetFrameWorker);
            thdGetFrameWorker.Start();
        }

        void GetFrameWorker(object o)
        {
            // Without a connection, or if fetching throws, SettingsStream keeps its previous
            // value; GetSettings_Done is raised either way.
            if(Connected)
            {
                try
                {
                    MemoryStream msSettings = sce.GetSignSettings();

                    SettingsStream = msSettings;
                }
                catch (Exception)
                {
                }
            }
            if (GetSettings_Done != null) GetSettings_Done(this, new EventArgs());
        }

        bool Stage1()
        {
            bool Ret = true;

            // get server string
            string ServerUrl = _Host;
            IPAddress HostAddress = null;
            int Port;

            // don't even bother trying to resolve an IPv6 address.
            try
            {
                // The first IPv4 address, one with 4 address bytes, is used. If none is IPv4, the
                // loop leaves the last address listed, so a lookup that returns only IPv6 stays
                // IPv6. An empty result or a failed lookup falls back to loopback.
                IPAddress[] HostAddr_ = Dns.GetHostAddresses(ServerUrl);
                if (HostAddr_ != null && HostAddr_.Length >= 1)
                {
                    bool Done = false;
                    int iCount = 0;
                    while (!Done && iCount < HostAddr_.Length)
                    {
                        HostAddress = HostAddr_[iCount++];
                        if (HostAddress.GetAddressBytes().Length == 4)
                        {
                            Done = true;
                        }
                    }
                }
                else
                {
                    HostAddress = IPAddress.Parse("127.0.0.1");
                }
            }
            catch (Exception)
            {
                HostAddress = IPAddress.Parse("127.0.0.1");
            }


            Port = _Port;
            
            try
            {
                TcpClient tc = new TcpClient();
                tc.Connect(HostAddress, Port);

                client = new TCPInterface(tc);

                sce = new PeldeRoEndpoint(client);

                sce.ClientDisconnected_Event += new EventHandler(ClientDisconnected);
                GlobalIDHelper idDevice;
                // A failed ID query shuts the client down and rethrows, and the outer catch turns
                // that into a false result.
                try
                {
                    idDevice = sce.GetClientDeviceID();
                }
                catch (Exception)
                {
                    client.shutdown();
                    throw;
                }

                string Version = idDevice.Version[0].ToString()+"."+ idDevice.Version[1].ToString()+"."+idDevice.Version[2].ToString()+"."+idDevice.Version[3].ToString();
                // Any other detected device type gets its client shut down.
                if (idDevice.DetectedDevice != Communications.CommandSet.DeviceID.DeltaComputers)
                {
                    client.shutdown();
                }
            }
            catch (Exception)
            {
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// Call on shutdown to close/dispose.
        /// </summary>
        public void Shutdown()
        {
            // Does nothing when no client has been created.
            if (client != null) client.shutdown();
        }
    }
}
