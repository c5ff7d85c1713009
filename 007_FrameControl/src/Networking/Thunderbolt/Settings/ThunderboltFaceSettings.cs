/*
 * Holds the list of cabinets on one face and reads or writes them as tags between face and /face.
 * Each cabinet tag passes the shared reader to the cabinet constructor, which consumes that
 * cabinet's tags before this loop reads the next one. Unknown tags are skipped, and they are
 * logged only when a logger was given.
 */
using System;
using System.Collections.Generic;
using FileInterface;

namespace FrameControl.Networking.Thunderbolt.Settings {
    public class ThunderboltFaceSettings{
    private EasyLogger EasyLogger;

    public List<ThunderboltCabinetSettings> Cabinets { get; protected set; }

    public ThunderboltFaceSettings(EasyLogger EasyLogger = null) { 
        // The list is created before any reading, so a face with no cabinet tags ends up with an
        // empty list rather than null.
        Cabinets = new List<ThunderboltCabinetSettings>();
        this.EasyLogger = EasyLogger;
    }

        internal ThunderboltFaceSettings(dynamic data, EasyLogger EasyLogger = null) : this(EasyLogger) {
            foreach (var cs in data.Cabinets)
                Cabinets.Add(new ThunderboltCabinetSettings(cs, EasyLogger));
        }

        public ThunderboltFaceSettings(TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null) : this(EasyLogger) {
            string lastTagRead = "No Tags Read...";
            Error = null;
            // Reading stops at end of input, at an invalid result, or at the closing face tag.
            while (Reader.ReadNextTag() && Reader.Results.ResultValid && Reader.Results.Tag != EndElementName) {
                lastTagRead = Reader.Results.Tag;
                switch (lastTagRead) {
                    case "cabinet": Cabinets.Add(new ThunderboltCabinetSettings(Reader, out Error, EasyLogger)); break;

                    default:
                        if (EasyLogger != null) EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + lastTagRead + "> in '" + ElementName + "'. (.NET Type: " + GetType().ToString() + ")");
                        break;
                }
            };
            // If the cabinet reads left no error but the loop ended on an invalid result, a new
            // error is created that names the last tag read.
            if (Error == null && Reader.Results != null && !Reader.Results.ResultValid)
                Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + lastTagRead + "'.");
        }

        public string ElementName {
            get { return "face"; }
        }

        public string EndElementName {
            get { return "/face"; }
        }

        /// <summary>
        /// Cabinets are written in list order, so reading the file back keeps them in the same
        /// sequence.
        /// </summary>
        public void Save(TagReader tgLocal) {
            tgLocal.SaveTagRoot(ElementName, true);
            foreach (var cab in Cabinets) { cab.Save(tgLocal); }
            tgLocal.SaveTagRoot(ElementName, false);
        }
    }
}
