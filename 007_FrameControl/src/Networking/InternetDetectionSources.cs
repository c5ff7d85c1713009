/*
 * Decides whether the internet is reachable and keeps the list of probe targets on disk.
 * InternetDetectionSourcesManager loads the ping and DNS target lists from an XML file. It writes
 * a built-in set when the file is missing and fills any list that is still empty after a load.
 * InternetDetector reads those lists once at construction and, on a one-minute timer, pings one
 * target and, if that answered, resolves one host name, rotating through both lists. A long enough
 * outage raises a network power-cycle event on the sign's global event set. IPParser turns a
 * "host:port" string into an endpoint, preferring IPv4.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.Threading;

using System.Net.NetworkInformation;


namespace FrameControl.Networking
{
    public class InternetDetectionSourcesCore
    {

        /// <summary>
        /// XmlElement on a list writes each entry as its own repeated element, with no wrapping
        /// element.
        /// </summary>
        [XmlElement("ping_sources")]
        public List<String> PingSources { get; set; }

        [XmlElement("dns_sources")]
        public List<String> DNSSources { get; set; }

        public InternetDetectionSourcesCore()
        {
            PingSources = new List<string>();
            DNSSources = new List<string>();
        }





    }

    public class InternetDetectionSourcesManager
    {

        System.Xml.Serialization.XmlDeserializationEvents xEvents;
        string sFilePath;
        public InternetDetectionSourcesCore Core { get; private set; }

        /// <summary>
        /// If the file exists but cannot be opened or read, defaults are used in memory and the
        /// file is left untouched; the file is only written here when it is missing.
        /// </summary>
        public InternetDetectionSourcesManager(string path)
        {
            sFilePath = path;
            Core = new InternetDetectionSourcesCore();

            xEvents = new System.Xml.Serialization.XmlDeserializationEvents();

            xEvents.OnUnknownAttribute += xUnkownAttribute;

            if (File.Exists(sFilePath) == true)
            {
                Stream s = null;
                try
                {
                    // Load closes the reader, and with it this stream.
                    s = File.Open(sFilePath, FileMode.Open);
                    Load(s);

                }
                catch (Exception)
                {
                    CreateDefaults();
                }
            }
            else
            {
                CreateDefaults();
                Save();
            }

        }

        private void xUnkownAttribute(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A failed or empty deserialization leaves the current Core in place. Any list that ends
        /// up empty then gets the same built-in entries CreateDefaults uses. Replacing Core does
        /// not reach an InternetDetector that already exists, because it keeps the Core reference
        /// it read at construction.
        /// </summary>
        public void Load(Stream ms)
        {
            System.Xml.Serialization.XmlSerializer xSerial =
                new System.Xml.Serialization.XmlSerializer(typeof(InternetDetectionSourcesCore));


            StreamReader sr = null;
            InternetDetectionSourcesCore wdReader = null;

            if (ms != null)
            {

                try
                {
                    sr = new StreamReader(ms);
                    wdReader = (InternetDetectionSourcesCore)xSerial.Deserialize(sr);
                }
                catch (Exception)
                {

                }
                finally
                {

                    if (sr != null)
                        sr.Close();
                }
            }

            if (wdReader != null)
            {
                Core = wdReader;

            }


            if (Core.DNSSources.Count == 0)
            {
                Core.DNSSources.Add("belbetor.com");
                Core.DNSSources.Add("google.com");
                Core.DNSSources.Add("microsoft.com");
            }
            if (Core.PingSources.Count == 0)
            {
                Core.PingSources.Add("8.8.8.8");
                Core.PingSources.Add("8.8.4.4");
                Core.PingSources.Add("208.67.222.222");
                Core.PingSources.Add("208.67.220.220");
            }
        }



        /// <summary>
        /// File.Create overwrites any existing file. Failures to create or serialize are swallowed,
        /// so a failed save reports nothing.
        /// </summary>
        public void Save()
        {
            Stream s = null;
            try
            {
                s = File.Create(sFilePath);
            }
            catch (Exception)
            {
            }

            if (s != null)
            {
                try
                {
                    System.Xml.Serialization.XmlSerializer xSerial =
                        new System.Xml.Serialization.XmlSerializer(typeof(InternetDetectionSourcesCore));



                    xSerial.Serialize(s, Core);
                }
                catch (Exception)
                {
                }
                finally
                {
                    s.Close();
                }

            }






        }

        /// <summary>
        /// Both lists are cleared before refilling, so calling this twice does not duplicate
        /// entries.
        /// </summary>
        public void CreateDefaults()
        {

            Core.DNSSources.Clear();
            Core.PingSources.Clear();

            Core.PingSources.Add("8.8.8.8");
            Core.PingSources.Add("8.8.4.4");
            Core.PingSources.Add("208.67.222.222");
            Core.PingSources.Add("208.67.220.220");

            Core.DNSSources.Add("belbetor.com");
            Core.DNSSources.Add("google.com");
            Core.DNSSources.Add("microsoft.com");

        }

    }

    public class InternetDetector
    {
        SignSettingsData ssd;

        System.Threading.Timer tInternetCheck;

        bool bShutdown;

        Queue<string> LogFile;

        InternetDetectionSourcesCore core;

        /// <summary>
        /// If the settings have no source manager yet, one is created from a file name relative to
        /// the working directory, which also writes that file when it is absent.
        /// </summary>
        public InternetDetector(SignSettingsData settings, Queue<string> Log)
        {

            ssd = settings;
            bConnected = false;


            if (ssd.LiveSignSettings.InternetSources == null)
            {
                ssd.LiveSignSettings.InternetSources = new InternetDetectionSourcesManager("InternetDetectionSources.xml");
            }

            core = ssd.LiveSignSettings.InternetSources.Core;

            // The outage clock starts now, so having no internet from startup counts toward the
            // power-cycle timeout.
            dtNoInternet = DateTime.Now;
            tInternetCheck = new Timer(CheckInternetWorker);
            // The first check runs after 1 second, then every 60 seconds on a thread-pool thread.
            tInternetCheck.Change(1000, 60000);


            LogFile = Log;



        }




        public void Shutdown()
        {
            bShutdown = true;

            try
            {
                tInternetCheck.Dispose();

            }
            catch (Exception) { }

        }

        DateTime dtNoInternet;
        bool bConnected;

        public bool ConnectedToInternet
        {
            get { return bConnected; }

        }
        /// <summary>
        /// dtNoInternet is MaxValue while online and otherwise marks when the current outage window
        /// began. Example with a 15-minute ResetInternetPowerTimeout: a failed check at 10:00 after
        /// being online starts the clock. At 10:16 the elapsed 16 minutes exceed 15, so the
        /// power-cycle event is raised and the clock restarts at 10:16. If the outage lasts, the
        /// next event comes at about 10:32.
        /// </summary>
        private void CheckInternetWorker(object o)
        {
            if (!bShutdown)
            {
                bool bConnection = CheckInternet();

                bConnected = bConnection;

                if (!bConnection)
                {
                    if (dtNoInternet != DateTime.MaxValue)
                    {
                        if ((DateTime.Now - dtNoInternet).TotalMinutes > ssd.aod.ResetInternetPowerTimeout.TotalMinutes)
                        {
                            ssd.GlobalSignEvents.InvokeEvent(SBCEventIDs.NETWORK_POWER_CYCLE_INTERNET, this, new SignEventArgs());


                            dtNoInternet = DateTime.Now;

                        }
                    }
                    else
                    {
                        dtNoInternet = DateTime.Now;
                    }
                }
                else
                {
                    dtNoInternet = DateTime.MaxValue;

                    // Each successful check raises the same event id with SignEventArgs(true, ""),
                    // once a minute while online.
                    ssd.GlobalSignEvents.InvokeEvent(SBCEventIDs.NETWORK_POWER_CYCLE_INTERNET, this, new SignEventArgs(true, ""));
                }
            }
        }


        int DNSEntry;
        int PingEntry;

        /// <summary>
        /// Each call tests only one ping target and at most one host name, advancing a round-robin
        /// index for each; with four ping targets the index runs 0,1,2,3,0. DNS is only tried after
        /// a successful ping, so the DNS index advances only on those calls.
        /// </summary>
        private bool CheckInternet()
        {

            Ping pinger = new Ping();


            bool bFound = false;
            try
            {
                // An index past the end of a list that has shrunk throws, is caught as a failed
                // ping, and is wrapped back to 0 below.
                PingReply reply = pinger.Send(core.PingSources[PingEntry]);
                if (reply.Status == IPStatus.Success)
                    bFound = true;
            }
            catch (Exception) { }

            //Even if there was an issue, the next should be called
            if (++ PingEntry >= core.PingSources.Count)
                PingEntry = 0;


            if (bFound) //only try dns if ping worked
            {
                try
                {
                    IPAddress[] host = Dns.GetHostAddresses(core.DNSSources[DNSEntry]);

                    // Success needs at least one resolved address; an exception counts as no
                    // internet.
                    if (host.Length >= 1)
                        bFound = true;
                    else
                        bFound = false;
                }
                catch (Exception)
                {
                    bFound = false;
                }


                //Even if there was an issue, the next should be called
                if (++ DNSEntry >= core.DNSSources.Count)
                    DNSEntry = 0;

            }


            return bFound;
        }
    }

        public class IPParser
    {
        /// <summary>
        /// This works from an address form to determine the IPAddress that should be found.
        /// It stops at the first V4 address
        /// </summary>
        /// <param name="sAddress"></param>
        /// <returns></returns>
        public static System.Net.IPEndPoint GetAddress(string sAddress)
        {
            return GetAddress(sAddress, 9760);
        }

        /// <summary>
        /// This works from an address form to determine the IPAddress that should be found.
        /// It stops at the first V4 address
        /// </summary>
        /// <param name="sAddress"></param>
        /// <param name="DefaultPort"></param>
        /// <returns></returns>
        public static System.Net.IPEndPoint GetAddress(string sAddress, int DefaultPort)
        {
            System.Net.IPEndPoint ipep = null;
            System.Net.IPAddress ipaAddress = null;

            string sAddresFormed = sAddress;

            // Everything before the first colon is the host and the text after it is the port;
            // anything after a second colon is ignored. Example: "device:8080" gives host "device"
            // and port 8080, while "device:abc" keeps the default port.
            string[] s = sAddresFormed.Split(':');
            if (s != null)
            {
                if (s.Length >= 1)
                {
                    sAddresFormed = s[0];
                }
            }

            string sPort = "";
            int port = DefaultPort;

            if (s.Length > 1)
            {
                sPort = s[1];
                try
                {
                    port = Convert.ToInt32(sPort);
                }
                catch (Exception) { }
            }

            try
            {
                // Host names and address literals both go through DNS resolution; a failure or an
                // empty result gives a null endpoint.
                System.Net.IPAddress[] iaHosts = System.Net.Dns.GetHostAddresses(sAddresFormed);

                if (iaHosts != null)
                {
                    if (iaHosts.Length >= 1)
                    {
                        bool bV4found = false;
                        int IndexIP = 0;

                        // Stops at the first 4-byte address. If no address is IPv4, the loop
                        // finishes holding the last address returned.
                        while ((!bV4found) && (IndexIP < iaHosts.Length))
                        {
                            ipaAddress = iaHosts[IndexIP++];

                            if (ipaAddress.GetAddressBytes().Length == 4)
                                bV4found = true;
                        }
                    }
                    else
                        ipaAddress = null;
                }
                else
                    ipaAddress = null;
            }
            catch (Exception )
            {
                ipaAddress = null;
            }

            if (ipaAddress != null)
            {
                ipep = new IPEndPoint(ipaAddress, port);
            }

            return ipep;
        }



    }
}
