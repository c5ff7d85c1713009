/*
 * Holds one controller template: a daughter card type, four power-supply monitor flags and a list
 * of output settings, each output holding its own boards. It can be built empty, from a dynamic
 * object, or from a tag stream read until the closing controller_template tag. Save writes the
 * same tags back between an opening and a closing root tag. Each nested output tag is handed to
 * the output constructor along with the same reader. The reader position is therefore shared, and
 * each output consumes its own tags before this loop reads the next one.
 */
using System;
using System.Collections.Generic;
using FileInterface;

namespace FrameControl.Networking.Thunderbolt.Settings {
    public class ThunderboltControllerSettings : IThunderboltSave {

        public bool MonitorPowerSupply1 { get; set; }
        public bool MonitorPowerSupply2 { get; set; }
        public bool MonitorPowerSupply3 { get; set; }
        public bool MonitorPowerSupply4 { get; set; }

        private ThunderboltDaughterCards _DaughterCard = ThunderboltDaughterCards.DCFT553S;
        public ThunderboltDaughterCards DaughterCard {
            get { return _DaughterCard; }
            set { _DaughterCard = value; }
        }

        public List<ThunderboltOutputSettings> Outputs { get; protected set; }

        /// <summary>
        /// Sums Boards.Count over every output, so two outputs holding 3 and 5 boards give 8, and
        /// an empty Outputs list gives 0.
        /// </summary>
        public int BoardCount {
            get {
                int boardsCount = 0;
                foreach (ThunderboltOutputSettings cs in Outputs)
                    boardsCount += cs.Boards.Count;
                return boardsCount;
            }
        }

        /// <summary>
        /// Returns the largest Boards.Count of any single output, so outputs of 3 and 5 boards give
        /// 5, and an empty Outputs list gives 0.
        /// </summary>
        public int LongestChipCount {
            get {
                int longest = 0;
                foreach (ThunderboltOutputSettings cs in Outputs)
                    if (cs.Boards.Count > longest)
                        longest = cs.Boards.Count;
                return longest;
            }
        }

        private EasyLogger EasyLogger;

        /// <summary>
        /// Outputs is created here, and the other two constructors chain to this one, so the list
        /// exists before any output is added.
        /// </summary>
        public ThunderboltControllerSettings(EasyLogger EasyLogger = null) {
            Outputs = new List<ThunderboltOutputSettings>();
            this.EasyLogger = EasyLogger;
        }

        internal ThunderboltControllerSettings(dynamic data, EasyLogger EasyLogger = null) : this(EasyLogger) {
            foreach (var cs in data.Outputs) { Outputs.Add(new ThunderboltOutputSettings(cs, EasyLogger)); }
            MonitorPowerSupply1 = (bool)data["MonitorPS1"];
            MonitorPowerSupply2 = (bool)data["MonitorPS2"];
            MonitorPowerSupply3 = (bool)data["MonitorPS3"];
            MonitorPowerSupply4 = (bool)data["MonitorPS4"];
        }

        public ThunderboltControllerSettings(TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null) : this(EasyLogger) {
            string lastTagRead = "No Tags Read...";
            Error = null;
            // The loop ends when the reader has no more tags, returns an invalid result, or
            // reaches this element's end tag, which is consumed without being handled.
            while (Reader.ReadNextTag() && Reader.Results.ResultValid && Reader.Results.Tag != EndElementName) {
                lastTagRead = Reader.Results.Tag;
                switch (lastTagRead) {
                    case "daughter_card": Enum.TryParse<ThunderboltDaughterCards>(Reader.Results.StringResult, out _DaughterCard); break;
                    case "monitor_ps_1": MonitorPowerSupply1 = Reader.Results.BoolResult; break;
                    case "monitor_ps_2": MonitorPowerSupply2 = Reader.Results.BoolResult; break;
                    case "monitor_ps_3": MonitorPowerSupply3 = Reader.Results.BoolResult; break;
                    case "monitor_ps_4": MonitorPowerSupply4 = Reader.Results.BoolResult; break;
                    case "controller_output":
                        Exception outputError;
                        Outputs.Add(new ThunderboltOutputSettings(Reader, out outputError, EasyLogger));
                        // Only the first output error is kept, so the reported error points at the
                        // earliest output that failed to read.
                        if (Error == null)
                            Error = outputError;
                        break;
                    default:
                        // Unknown tags do not stop reading; they are only logged, and only when a
                        // logger was supplied.
                        if (EasyLogger != null) EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + lastTagRead + "> in '" + ElementName + "'. (.NET Type: " + GetType().ToString() + ")");
                    break;
                }
            }
            // An invalid result that ended the loop is reported only if no output already supplied
            // an error, and the message names the last tag read successfully.
            if (Error == null && Reader.Results != null && !Reader.Results.ResultValid)
                Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + lastTagRead + "'.");
        }

        public string ElementName {
            get { return "controller_template"; }
        }

        public string EndElementName {
            get { return "/controller_template"; }
        }

        /// <summary>
        /// Tag names match those the reader accepts, and the closing root tag is written last, so a
        /// later read of this output stops at EndElementName.
        /// </summary>
        public void Save(TagReader tgLocal) { 
    tgLocal.SaveTagRoot(ElementName,true);
            tgLocal.SaveTag("daughter_card", _DaughterCard.ToString());
            tgLocal.SaveTag("monitor_ps_1",MonitorPowerSupply1.ToString());
            tgLocal.SaveTag("monitor_ps_2",MonitorPowerSupply2.ToString());
            tgLocal.SaveTag("monitor_ps_3",MonitorPowerSupply3.ToString());
            tgLocal.SaveTag("monitor_ps_4",MonitorPowerSupply4.ToString());
            foreach (var output in Outputs) { output.Save(tgLocal); }
            tgLocal.SaveTagRoot(ElementName,false);
    }
    }
}
