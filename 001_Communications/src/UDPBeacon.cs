using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;



namespace Communications
{
    /// <summary>
    /// Description: This class is used to implement the UdpBeacon protocol mentioned in other places of this library and the .dll(s) 
    /// Based on pinging for devices listenning for udpbeacons
    /// For version 3.1 of this library the port has been statically set at [1773] as the primary port for UDPBeacons
    /// </summary>
    public class UDPBeacon
    {
        /// <summary>
        /// One socket, bound to the local address on port 1773, sends requests and receives replies
        /// or requests.
        /// </summary>
        private UdpClient UDPClient;
        private bool bError;
        private bool bShutdown;
        private int iPort;
        /// <summary>
        /// True when no scan is running. PingDevices starts only when it is true, and the 10 s
        /// timer sets it back.
        /// </summary>
        private bool bTimeoutExpire;
        private IPEndPoint IPGroup;
        private List<BeaconDevice> lDevices;
        private IPAddress IPLocal;
        private int iTimeout;
        private Timer tTimeout;

        /// <summary>
        /// Lists all the devices that are known.
        /// </summary>
        public BeaconDevice[] KnownDevices
        {
            // Returns a copy taken under the list lock, or null rather than an empty array when no
            // device is known.
            get
            {
                BeaconDevice[] t = null;
                if (lDevices != null)
                {
                    lock (lDevices)
                    {
                        if (lDevices.Count > 0)
                        {
                            t = new BeaconDevice[lDevices.Count];
                            for (int i = 0; i < lDevices.Count; i++)
                            {
                                t[i] = lDevices[i];
                            }
                        }
                    }
                }
                return t;
            }
        }

        /// <summary>
        /// Constructor for the UDPBeacon
        /// </summary>
        /// <param name="Local">The IP address of this host machine</param>
        /// <param name="bListen">if this computer should be listening for pings, set this to false if it's just a client doing local discovery, set this to
        /// true if this computer should be listening with a screen saver etc.</param>
        public UDPBeacon(IPAddress Local, bool bListen)
        {
            iTimeout = 10000;
            tTimeout = new Timer(new TimerCallback(TimeoutTick));
            bError = false;
            bShutdown = false;
            // This starts true so the first PingDevices call can run.
            bTimeoutExpire = true;


            IPLocal = Local;
            iPort = 1773;
            //Allocate the port for the UDPMulticastClient
            try
            {

                IPGroup = new System.Net.IPEndPoint(Address, iPort);
            }
            catch (Exception)
            {
            }
            lDevices = new List<BeaconDevice>();
            try
            {
                IPEndPoint ip = new IPEndPoint(Local, iPort);
                // Failures here are swallowed and leave UDPClient null. Later sends and receives
                // then fail inside their own catches.
                UDPClient = new UdpClient(ip);
            }
            catch (Exception)
            {
            }
            if (bListen)
            {
                try
                {
                    // Only a listener joins the multicast group, so only listeners receive
                    // multicast requests.
                    UDPClient.JoinMulticastGroup(Address);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stops all ongoing activities with the UDPBeacon...
        /// </summary>
        public void Shutdown()
        {

            // The flag is set before closing, so loops woken by the closed socket see it and stop.
            bShutdown = true;
            try
            {
                Console.Write("Closing UDP Controller");
                // Closing the socket makes a blocked Receive throw, which is how waiting loops are
                // released.
                UDPClient.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Asynchronously start pinging for devices on the current local network...
        /// </summary>
        public void PingForLocalDevices()
        {
            Thread pingdevices = new Thread(new ThreadStart(PingDevices));

            // This runs on its own thread because the scan blocks in Receive for at least the
            // timeout.
            pingdevices.Start();
        }

        /// <summary>
        /// Clears the current list of devices....
        /// </summary>
        public void ClearDevicesList()
        {
            lDevices.Clear();
        }

        /// <summary>
        /// Pings an individual device either locally or remote.
        /// </summary>
        /// <param name="addr"></param>
        public void PingForLocalDevice(IPAddress addr)
        {
            Thread pingdevices = new Thread(new ParameterizedThreadStart(PingDevice));
            pingdevices.Start(addr);
        }


        private static readonly IPAddress Address = System.Net.IPAddress.Parse("224.177.104.7");

        private void PingDevices()
        {

            //Description: Pings the local segment to find remote devices marked as beacons..
            if (bTimeoutExpire)
            {
                // If a scan is already running, the call returns at once.
                bTimeoutExpire = false;
                //The request carries this computer's address bytes after the 6 byte marker.
                byte[] TransferData = IPLocal.GetAddressBytes();
                // The request is the 6-byte marker followed by this computer's address: 10 bytes
                // for IPv4 or 22 for IPv6. Listen ignores any other size.
                byte[] buffer = new byte[TransferData.Length + 6];
                buffer[0] = (byte)0x41;
                buffer[1] = (byte)0x64;
                buffer[2] = (byte)0x54;
                buffer[3] = (byte)0x65;
                buffer[4] = (byte)0x63;
                buffer[5] = (byte)0x68;
                for (int i = 0, j = 6; i < TransferData.Length && j < buffer.Length; i++, j++)
                {
                    buffer[j] = TransferData[i];
                }
                try
                {
                    UDPClient.Send(buffer, buffer.Length, IPGroup);
                }
                catch (Exception)
                {
                    // A failed send marks the scan as over, so the receive loop is skipped.
                    bTimeoutExpire = true;
                }

                //Set the timer to make sure that we call off the udp port after 10 seconds.
                tTimeout.Change(iTimeout, 0);
                //Listen for the replies or until we decide we've had long enough (timeout)
                while (!bTimeoutExpire && !bShutdown && !bError)
                {
                    //Wait for all return device ids or until 10 seconds has passed.

                    if (!bError && !bShutdown && UDPClient != null)
                    {
                        // The expiry flag is only checked between receives. The loop therefore
                        // ends at the first datagram or socket error after the 10 s timer fires,
                        // not at the 10 s mark itself.
                        IPEndPoint ipRemote = new IPEndPoint(IPAddress.Any, iPort);
                        try
                        {
                            buffer = UDPClient.Receive(ref ipRemote);
                            try
                            {
                                IPAddress Remote = ipRemote.Address;
                                // Every reply adds a new entry, so a device that answers twice is
                                // listed twice.
                                BeaconDevice bTemp = new BeaconDevice();
                                bTemp.address = Remote;
                                try
                                {
                                    //Decode an ASCII XML control string
                                    string sData = Encoding.ASCII.GetString(buffer);
                                    // The 13 is the length of "<description>". A missing tag makes
                                    // Substring throw, and the catch below records the device as
                                    // an error entry.
                                    int iBeginningclassIndex = sData.IndexOf("<description>") + 13;
                                    int iEndIndex = sData.IndexOf("</description>");
                                    string sDescription = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);
                                    bTemp.sDescription = sDescription;



                                    //decoding class
                                    iBeginningclassIndex = sData.IndexOf("<class>") + 7;
                                    iEndIndex = sData.IndexOf("</class>");
                                    string sClass = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);

                                    bTemp.Class = sClass;

                                    //decoding name
                                    iBeginningclassIndex = sData.IndexOf("<name>") + 6;
                                    iEndIndex = sData.IndexOf("</name>");
                                    string sName = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);

                                    bTemp.sName = sName;
                                    //decoding port
                                    iBeginningclassIndex = sData.IndexOf("<port>") + 6;
                                    iEndIndex = sData.IndexOf("</port>");
                                    //The port at the moment dosen't really have much of a use'
                                    if (iBeginningclassIndex > -1 && iEndIndex > -1)
                                    {
                                        string sPort = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);
                                        bTemp.Port = Convert.ToInt32(sPort);
                                    }
                                }
                                catch (Exception)
                                {
                                    //In the case of an error, fill it in with all the same details.
                                    bTemp.Class = "-1";
                                    bTemp.sName = "Error";
                                    bTemp.sDescription = "Error decoding";
                                }
                                //Store it into the list...
                                lDevices.Add(bTemp);
                            }
                            catch (Exception)
                            {
                                //It's not a UDPBeacon system (located in this library and/or it's friends)
                            }
                        }
                        catch (Exception)
                        {
                            //Some type of issue has occured, just ignore it.
                        }
                    }
                }
            }
        }

        private void PingDevice(object o)
        {
            //Description: Pings a single device and waits for its replies.
            bTimeoutExpire = false;
            IPAddress Address = (IPAddress)o;
            // The request goes straight to the given address instead of the multicast group.
            IPEndPoint ipGroupIndividual = new IPEndPoint(Address, iPort);
            //The request carries this computer's address bytes after the 6 byte marker.
            byte[] TransferData = IPLocal.GetAddressBytes();
            byte[] buffer = new byte[TransferData.Length + 6];
            buffer[0] = (byte)0x41;
            buffer[1] = (byte)0x64;
            buffer[2] = (byte)0x54;
            buffer[3] = (byte)0x65;
            buffer[4] = (byte)0x63;
            buffer[5] = (byte)0x68;
            for (int i = 0, j = 6; i < TransferData.Length && j < buffer.Length; i++, j++)
            {
                buffer[j] = TransferData[i];
            }
            try
            {
                UDPClient.Send(buffer, buffer.Length, ipGroupIndividual);
            }
            catch (Exception)
            {
                bTimeoutExpire = true;
            }

            //Set the timer to make sure that we call off the udp port after 10 seconds.
            tTimeout.Change(iTimeout, 0);
            //Listen for the replies or until we decide we've had long enough (timeout)
            while (!bTimeoutExpire && !bShutdown && !bError)
            {
                //Wait for all return device ids or until 10 seconds has passed.

                if (!bError && !bShutdown && UDPClient != null)
                {
                    IPEndPoint ipRemote = new IPEndPoint(IPAddress.Any, iPort);
                    try
                    {
                        buffer = UDPClient.Receive(ref ipRemote);
                        try
                        {
                            IPAddress Remote = ipRemote.Address;
                            BeaconDevice bTemp = new BeaconDevice();
                            bTemp.address = Remote;
                            try
                            {
                                //Decode an ASCII XML control string
                                string sData = Encoding.ASCII.GetString(buffer);
                                int iBeginningclassIndex = sData.IndexOf("<description>") + 13;
                                int iEndIndex = sData.IndexOf("</description>");
                                string sDescription = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);
                                bTemp.sDescription = sDescription;




                                //decoding class
                                iBeginningclassIndex = sData.IndexOf("<class>") + 7;
                                iEndIndex = sData.IndexOf("</class>");
                                string sClass = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);

                                bTemp.Class = sClass;

                                //decoding name
                                iBeginningclassIndex = sData.IndexOf("<name>") + 6;
                                iEndIndex = sData.IndexOf("</name>");
                                string sName = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);

                                bTemp.sName = sName;
                                //decoding port
                                iBeginningclassIndex = sData.IndexOf("<port>") + 6;
                                iEndIndex = sData.IndexOf("</port>");
                                //The port at the moment dosen't really have much of a use'
                                if (iBeginningclassIndex > -1 && iEndIndex > -1)
                                {
                                    string sPort = sData.Substring(iBeginningclassIndex, iEndIndex - iBeginningclassIndex);
                                    bTemp.Port = Convert.ToInt32(sPort);
                                }
                            }
                            catch (Exception)
                            {
                                //In the case of an error, fill it in with all the same details.
                                bTemp.Class = "-1";
                                bTemp.sName = "Error";
                                bTemp.sDescription = "Error decoding";
                            }
                            //Store it into the list...
                            lDevices.Add(bTemp);
                        }
                        catch (Exception)
                        {
                            //It's not a UDPBeacon system (located in this library and/or it's friends)
                        }
                    }
                    catch (Exception)
                    {
                        //Some type of issue has occured, just ignore it.
                    }
                }
            }
        }




        private void TimeoutTick(object o)
        {
            // This fires once, iTimeout (10000 ms) after a scan starts.
            bTimeoutExpire = true;
        }


        /// <summary>
        /// Changes the public description, device class, name, etc for what you are going to hand back to
        /// clients who ping the local segment. This NEVER NEEDS TO BE CALLED IF YOU ARE A CLIENT. ONLY
        /// NEEDED IF YOU INTEND TO RECIEVE PINGS AND REPLY TO THEM.
        /// </summary>
        /// <param name="bDevice"></param>
        public void ListenForPing(BeaconDevice bDevice)
        {
            //Start a listening loop in a thread...

            Thread O = new Thread(new ParameterizedThreadStart(Listen));
            // The thread runs until Shutdown or an unexpected receive error. The device details
            // are fixed for the life of the thread.
            O.Start(bDevice);
        }

        private void Listen(object o)
        {
            BeaconDevice bDevice = (BeaconDevice)o;

            //Listen while
            byte[] buffer = null;

            IPEndPoint ipGroupIndividual = new IPEndPoint(IPAddress.Any, iPort);
            while (!bShutdown && !bError)
            {

                try
                {
                    // Receive fills ipGroupIndividual with the sender's endpoint, which is where
                    // the reply is sent.
                    buffer = UDPClient.Receive(ref ipGroupIndividual);

                }
                catch (SocketException)
                {
                    // A SocketException only drops this datagram. Other exceptions set bError,
                    // which also ends any running scan loop.
                    buffer = null;
                }
                catch (Exception)
                {
                    bError = true;
                }
                //Decoding messages.
                if (buffer != null && buffer.Length > 6 && !bError)
                {

                    // This is the same 6-byte marker that PingDevices and PingDevice write.
                    if (buffer[0] == 0x41 && buffer[1] == 0x64 && buffer[2] == 0x54)
                    {
                        if (buffer[3] == 0X65 && buffer[4] == 0x63 && buffer[5] == 0x68)
                        {
                            //Valid Discovery Request Message...
                            byte[] TransferData = new byte[buffer.Length - 6];
                            for (int i = 6, j = 0; i < buffer.Length; j++, i++)
                            {
                                TransferData[j] = buffer[i];
                            }
                            // IPAddress takes only 4 or 16 bytes, so other sizes are skipped
                            // rather than thrown on.
                            if (TransferData.Length != 4 && TransferData.Length != 16)
                            {
                                continue;
                            }
                            IPAddress TargetAddress = new IPAddress(TransferData);
                            IPEndPoint ipGroup = new IPEndPoint(TargetAddress, iPort);
                            //Send a reply with all the data of the device
                            string sDescription = "<description>" + bDevice.sDescription + "</description>";
                            string sDeviceClass = "<class>" + bDevice.Class + "</class>";//A Static
                            string sName = "<name>" + bDevice.sName + "</name>";//A Robot drive
                            string sPort = "<port>" + bDevice.Port.ToString() + "</port>";//The default port for sending in data and attepting connection.
                            // The scan side finds tags by name, so their order in the reply does
                            // not matter.
                            buffer = Encoding.ASCII.GetBytes(sDeviceClass + sName + sDescription);
                            try
                            {
                                // Send errors are ignored, and listening continues.
                                UDPClient.Send(buffer, buffer.Length, ipGroupIndividual);
                            }
                            catch (Exception)
                            {
                            }

                        }
                    }
                }
            }
        }
    }
}
