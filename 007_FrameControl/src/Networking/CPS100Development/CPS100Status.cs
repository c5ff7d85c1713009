/*
 * Holds a snapshot of CPS100 controller status as XML-serializable objects and turns it into bytes
 * and back. LiveCPS100Status owns one LiveCPS100StatusCore, which lists CPS100Status entries, and
 * each entry lists its outlets and the device names on them. Save serializes the core into a new
 * stream for the caller to read. Load takes a CPS100StatusReply packet, deserializes its payload
 * and puts in the new core only when that works.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Communications.CommandSet;
using Communications.TCPCommunications;



namespace FrameControl.Networking.CPS100Development
{
    public class CPS100LiveOutlet
    {
        /// <summary>
        /// [XmlElement] on a list makes XmlSerializer write each item as a repeated device_names
        /// element with no wrapping element. The outlets and cps100s lists work the same way.
        /// </summary>
        [XmlElement("device_names")]
        public List<string> DeviceNames { get; set; }
        [XmlElement("name")]
        public string Name { get; set; }
        public CPS100LiveOutlet()
        {
            // Because the list starts empty, a record with no device_names elements deserializes
            // to an empty list rather than null.
            DeviceNames = new List<string>();
        }
    }
    public class CPS100Status
    {
        [XmlElement("address")]
        public string Address { get; set; }
        [XmlElement("port")]
        public int Port { get; set; }
        [XmlElement("firmware")]
        public string Firmware { get; set; }
        [XmlElement("connected")]
        public bool Connected { get; set; }
        [XmlElement("outlets")]
        public List<CPS100LiveOutlet> Outlets { get; set; }
        [XmlElement("sbc_a_watchdog_active")]
        public bool SBCAWatchdogActive { get; set; }
        [XmlElement("sbc_b_watchdog_active")]
        public bool SBCBWatchdogActive { get; set; }
        [XmlElement("watchdogs_disabled")]
        public bool WatchdogsDisabled { get; set; }
        public CPS100Status()
        {
            Outlets = new List<CPS100LiveOutlet>();
        }
    }
    public class LiveCPS100StatusCore
    {
        [XmlElement("cps100s")]
        public List<CPS100Status> CPS100s { get; set; }
        public LiveCPS100StatusCore()
        {
            CPS100s = new List<CPS100Status>();
        }
    }

    /// <summary>
    /// This represents the status of all the CPS100 controllers on Frame Control
    /// </summary>
    public class LiveCPS100Status
    {
        /// <summary>
        /// Replaced on every Save. It is left at position 0, so it can be read right away.
        /// </summary>
        public MemoryStream CurrentMemoryStream { get; set; }
        public LiveCPS100StatusCore Core { get; private set; }
        public LiveCPS100Status()
        {
            Core = new LiveCPS100StatusCore();
        }
        public void Save()
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(LiveCPS100StatusCore));
            xmlSerializer.Serialize(ms, Core);
            // Rewind after writing. Otherwise a reader of CurrentMemoryStream would start at the
            // end and read nothing.
            ms.Position = 0;
            this.CurrentMemoryStream = ms;
        }

        /// <summary>
        /// Packets of another type or command, or with null data, are ignored and leave Core as it
        /// was.
        /// </summary>
        public void Load(Communications.TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null && tcp.PacketType == PacketID.PELDEROCONSOLE)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                if (cmd == PeldeRoConsoleCommands.CPS100StatusReply)
                {
                    byte[] payload = tcp.Data;
                    if (payload != null)
                    {
                        MemoryStream ms = new MemoryStream(payload);
                        this.Load(ms);
                    }
                }
            }
        }
        private void Load(MemoryStream ms)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(LiveCPS100StatusCore));
            TextReader textReader = null;
            LiveCPS100StatusCore tmp = null;
            if (ms != null)
            {
                try
                {
                    textReader = new StreamReader(ms);
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are skipped and no resolver is set, so the reader fetches no external
                    // entities while it parses the payload.
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    using (XmlReader xmlReader = XmlReader.Create(textReader, settings))
                    {
                        tmp = (LiveCPS100StatusCore)xmlSerializer.Deserialize(xmlReader);
                    }
                }
                finally
                {
                    // If Deserialize throws, the reader is closed here and the exception leaves
                    // the method before Core is touched, so Core keeps its previous value.
                    if (textReader != null) textReader.Close();
                }
                if (tmp != null)
                {
                    // Core is replaced as a whole and is never merged with the previous snapshot.
                    this.Core = tmp;
                }
            }
        }
    }

}
