/*
 * Accepts incoming TCP clients on all local interfaces at the configured listen port and keeps
 * them in a locked list. Each client's packet notification goes through ParseClientCommand. A
 * version request is answered directly on the same connection, a COMPUTER_CONTROL packet is handed
 * to the PacketReceived delegate, and anything else is dropped. Connects and disconnects are
 * reported through public events, and ShutDown closes every client and then the listening server.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;


using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking
{
    public class ClientPool
    {

        List<TCPInterface> lClients;

        tcpServer Server;
        SignSettingsData ssd;


        public EventHandler ClientDisconnected_Event;
        public EventHandler ClientConnected_Event;

         /// <summary>
         /// Four bytes copied into version replies; null or any other length is replaced by
         /// 1,0,0,0.
         /// </summary>
         byte[] PeldeRoVersion;

        public ClientPool(SignSettingsData settings, byte[] version)
        {
            lClients = new List<TCPInterface>();
            PeldeRoVersion = version;
            ssd = settings;
            IPAddress ipa = IPAddress.Any;
            IPEndPoint ipep = new IPEndPoint(ipa, ssd.NewStyleListenPortNumber);

            Server = new tcpServer(ipep);
            Server.ClientConnected += ClientConnected;

            Console.WriteLine("TCP Client Pool initiated\r\n");
        }

        /// <summary>
        /// Takes at most one pending client per server notification.
        /// </summary>
        private void ClientConnected(object sender, EventArgs e)
        {
            tcpServer ser = sender as tcpServer;

            if (ser != null)
            {
                if (Server.MoreClients)
                {
                    TCPInterface client = Server.GetClient();

                    if (client != null)
                    {
                        AddCLient(client);
                    }
                }
            }

        }

        /// <summary>
        /// ClientConnected_Event fires before the client is in the list or has its handlers
        /// attached, so a handler still sees ConnectedClientCount without it.
        /// </summary>
        public void AddCLient(TCPInterface tcpi)
        {
            if (ClientConnected_Event != null)
                ClientConnected_Event(tcpi, new EventArgs());

            lock (lClients)
            {
                tcpi.PacketRecieved += ClientRecieved;
                tcpi.ClientDisconnected += ClientDisconnected;


                lClients.Add(tcpi);

                Console.WriteLine("Client Connected: " + tcpi.Address);

            }


        }
        public ClientPoolReceive PacketReceived;

        private void ClientRecieved(object sender, EventArgs e)
        {
            TCPInterface client = sender as TCPInterface;

            if (client != null)
            {
                if (client.PacketQueue.Count > 0)
                {
                    // Each packet is taken off the queue once, whether it is answered here or
                    // forwarded as COMPUTER_CONTROL.
                    TCPPacket tcp = client.PacketQueue.Dequeue();
                    // A non-null result is a reply for the sending client. Forwarded and unknown
                    // packets return null, and nothing is sent back.
                    tcp = ParseClientCommand(client, tcp);

                    if (tcp != null)
                    {
                        client.send(tcp);
                    }

                }

            }


        }



        /// <summary>
        /// Removal happens under the lock, and the event is raised only after the lock is released.
        /// </summary>
        private void ClientDisconnected(object sender, EventArgs e)
        {
            TCPInterface client = sender as TCPInterface;

            if (client != null)
            {
                lock (lClients)
                {
                    try
                    {
                        lClients.Remove(client);
                    }
                    catch (Exception) { }

                    Console.WriteLine("Client disconnected: " + client.Address);




                }

                if (ClientDisconnected_Event != null)
                {
                    ClientDisconnected_Event(client, new EventArgs());
                }



            }


        }

        public int ConnectedClientCount
        {
            get { return lClients.Count; }
        }





        /// <summary>
        /// Each client is shut down while the list lock is held, then the listener is stopped.
        /// </summary>
        public void ShutDown()
        {
            lock (lClients)
            {
                int i = 0;

                while (i < lClients.Count)
                {

                    lClients[i++].shutdown();

                }
            }
            Server.Shutdown();
        }


        private TCPPacket ParseClientCommand(TCPInterface tcpi, TCPPacket tcp)
        {
            TCPPacket tcpRet = null;
            if (tcp != null)
            {
                if ((int)tcp.PacketType == (int)PacketID.VERSION_REQUEST)
                {
                    // The reply payload is 8 bytes: the four bytes of a fixed IntBytes value, most
                    // significant (Byte3) first, followed by the four version bytes.
                    byte[] bio = new byte[8];

                    IntBytes ibpv = new IntBytes(0x112233);
                    bio[0] = ibpv.Byte3;
                    bio[1] = ibpv.Byte2;
                    bio[2] = ibpv.Byte1;
                    bio[3] = ibpv.Byte0;
                    if ((PeldeRoVersion != null) && (PeldeRoVersion.Length == 4))
                    {
                        bio[4] = PeldeRoVersion[0];
                        bio[5] = PeldeRoVersion[1];
                        bio[6] = PeldeRoVersion[2];
                        bio[7] = PeldeRoVersion[3];
                    }
                    else
                    {
                        bio[4] = 1;
                        bio[5] = 0;
                        bio[6] = 0;
                        bio[7] = 0;
                    }

                    // The reply reuses the VERSION_REQUEST id and gives the payload length
                    // explicitly.
                    tcpRet = new TCPPacket(PacketID.VERSION_REQUEST, PeldeRoConsoleCommands.GENERAL_COMMAND, bio.Length, 0, bio);
                


                }
                else
                    if ((int)tcp.PacketType == (int)PacketID.COMPUTER_CONTROL) // 9509
                    {
                        // No reply is built for control packets; the delegate receives the sending
                        // connection so it can answer there.
                        if (PacketReceived != null)
                        {
                            PacketReceived(tcpi, tcp);
                        }


                    }

            }
            return tcpRet;
        }



    }
}
