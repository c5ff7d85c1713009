using System;
using System.Net;
using System.Collections.Generic;

namespace FrameControl.Networking.Thunderbolt.Settings
{
    /// <summary>
    /// This is a series of cabinets.  
    /// - They can be connected daisy chaine out of order if necessary.
    /// - Some processor - calibration context - needs to know where the cabinets are in relationship to each other.
    /// - With these cabinet indexes, we can piece together cabinets left to right, top to bottom.
    /// </summary>
    public class ThunderboltChainSettings : IThunderboltSave
    {
        /// <summary>
        /// Optional; every warning about skipped tags is dropped when this is null.
        /// </summary>
        private EasyLogger EasyLogger;

        /// <summary>
        /// A list of indexes that relate to relative position of each chained cabinet.
        /// </summary>
        public List<int> CabinetIndexes { get; protected set; }

        /// <summary>
        /// A network interface for talking to this chain.
        /// </summary>
        public IPAddress EndpointA { get; set; }

        /// <summary>
        /// An alternative network interface for talking to this chain.
        /// </summary>
        public IPAddress EndpointB { get; set; }

        /// <summary>
        /// Sets affiliated default values.
        /// </summary>
        public ThunderboltChainSettings(EasyLogger EasyLogger = null)
        {
            CabinetIndexes = new List<int>();
            this.EasyLogger = EasyLogger;
        }

        /// <summary>
        /// Create the object from chain settings data.
        /// </summary>
        /// <param name="data"></param>
        internal ThunderboltChainSettings(dynamic data, EasyLogger EasyLogger = null)
            : this(EasyLogger)
        {
            // The data must supply "Indexes" as a sequence of ints. The endpoints are copied only
            // when their matching Has flag is true, so an absent endpoint stays null.
            CabinetIndexes.AddRange(data["Indexes"]);

            if (data["HasEndpointA"])
                EndpointA = data["EndpointA"];

            if (data["HasEndpointB"])
                EndpointB = data["EndpointB"];
        }

        /// <summary>
        /// Read in chain settings from disk.
        /// </summary>
        /// <param name="Reader"></param>
        public ThunderboltChainSettings(FileInterface.TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null) :
            this(EasyLogger)
        {
            // Set only between "cabinet_indexes" and "/cabinet_indexes". It keeps stray
            // "cabinet_index" tags outside that block out of the list.
            bool bIndexesActive = false;
            string strTag = "No Tags Read...";
            Error = null;

            // Reading stops at the end of the stream, at the first invalid result, or at the
            // "/chain" closing tag.
            while (Reader.ReadNextTag() && (Reader.Results.ResultValid) && (Reader.Results.Tag != EndElementName))
            {
                //Capture values...
                strTag = Reader.Results.Tag;

                switch (strTag)
                {
                    case "endpoint_a":
                        try
                        {
                            EndpointA = IPAddress.Parse(Reader.Results.StringResult);
                        }
                        catch
                        {
                            // An address that cannot be parsed does not fail the load. The
                            // endpoint falls back to loopback.
                            EndpointA = IPAddress.Parse("127.0.0.1");
                        }
                        break;

                    case "endpoint_b":
                        try
                        {
                            EndpointB = IPAddress.Parse(Reader.Results.StringResult);
                        }
                        catch
                        {
                            // An address that cannot be parsed does not fail the load. The
                            // endpoint falls back to loopback.
                            EndpointB = IPAddress.Parse("127.0.0.1");
                        }
                        break;

                    case "cabinet_indexes":
                        bIndexesActive = true;
                        break;

                    case "/cabinet_indexes":
                        bIndexesActive = false;
                        break;

                    case "cabinet_index":
                        // Indexes are appended in file order, and that order is the cabinets'
                        // relative position.
                        if (bIndexesActive)
                            CabinetIndexes.Add(Reader.Results.IntResult);
                        else
                            LogUnsupportedTag(strTag);
                        break;

                    default:
                        // Swallow it...
                        LogUnsupportedTag(strTag);
                        break;
                }
            }

            // An invalid read result is turned into an error only when no error is already set.
            // The message names the last tag that was read successfully.
            if (Error==null)
                if ((Reader.Results != null) && (!Reader.Results.ResultValid))
                    Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + strTag + "'.");
        }

        private void LogUnsupportedTag(string TagName)
        {
            if (EasyLogger != null)
                EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + (TagName ?? "null") + "> in '" + ElementName + "'. (.NET Type: " + this.GetType().ToString() + ")");
        }

        /// <summary>
        /// The element name.
        /// </summary>
        public string ElementName
        {
            get
            {
                return "chain";
            }
        }

        /// <summary>
        /// The end element name.
        /// </summary>
        public string EndElementName
        {
            get
            {
                return "/chain";
            }
        }

        /// <summary>
        /// Save XML and/or image settings to disk.
        /// </summary>
        /// <param name="tgLocal"></param>
        public void Save(FileInterface.TagReader tgLocal)
        {
            tgLocal.SaveTagRoot(ElementName, true);

            // A null endpoint writes no tag, so reading the file back leaves that endpoint null
            // again.
            if (EndpointA!=null)
                tgLocal.SaveTag("endpoint_a", EndpointA.ToString());

            if (EndpointB != null)
                tgLocal.SaveTag("endpoint_b", EndpointB.ToString());

            // The index wrapper is always written, even for an empty list, because the reader
            // accepts "cabinet_index" only inside it.
            tgLocal.SaveTagRoot("cabinet_indexes", true);
            foreach (var index in CabinetIndexes)
                tgLocal.SaveTag("cabinet_index", index.ToString());

            tgLocal.SaveTagRoot("cabinet_indexes", false);
            tgLocal.SaveTagRoot(ElementName, false);
        }
    }
}
