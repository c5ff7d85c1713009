/*
 * Holds a sign's settings: cabinet templates, faces, chains, the LED board definition, a
 * power-supply signal flag, and groups of clock, network and hardware-acceleration settings. It is
 * filled either from a dynamic object with Templates, Faces and Chains entries or by Load from a
 * tag reader. Save writes the same tags back inside a thunderbolt_sign root. The constructors that
 * take data first run the default constructor, so every group and list exists before loading
 * starts.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Windows;
using System.Net.Sockets;
#endregion

namespace FrameControl.Networking.Thunderbolt.Settings
{
    public class ThunderboltSignSettings : IThunderboltSave
    {
        EasyLogger EasyLogger;
        public List<ThunderboltCabinetTemplateSettings> CabinetTemplates { get; protected set; }
        public List<ThunderboltFaceSettings> Faces { get; protected set; }
        public List<ThunderboltChainSettings> Chains { get; protected set; }
        public bool InvertPowerSupplySignals { get; set; }
        public ThunderboltDisplayBoardDef BoardDef { get; set; }

        public bool IsLoaded { get; protected set; }

        public ThunderboltClockSettings ClockSettings { get; protected set; }
        public ThunderboltNetworkTuningSettings NetworkTuningSettings { get; protected set; }
        public ThunderboltHardwareAccelerationSettings HardwareAccelerationSettings { get; protected set; }
        public ThunderboltNetworkErrorsSettings NetworkErrorsSettings { get; protected set; }

        /// <summary>
        /// Gives every settings group and list a default instance, so Save and the layout code can
        /// use them before any load.
        /// </summary>
        public ThunderboltSignSettings(EasyLogger EasyLogger = null)
        {
            this.EasyLogger = EasyLogger;
            this.Chains = new List<ThunderboltChainSettings>();
            this.CabinetTemplates = new List<ThunderboltCabinetTemplateSettings>();
            this.Faces = new List<ThunderboltFaceSettings>();
            ClockSettings = new ThunderboltClockSettings();
            NetworkErrorsSettings = new ThunderboltNetworkErrorsSettings();
            NetworkTuningSettings = new ThunderboltNetworkTuningSettings();
            HardwareAccelerationSettings = new ThunderboltHardwareAccelerationSettings();
            BoardDef = new ThunderboltDisplayBoardDef();
        }
        /// <summary>
        /// Reads templates, then faces, then chains, and passes the same logger to each child. The
        /// flag and the setting groups keep their defaults here.
        /// </summary>
        public ThunderboltSignSettings(dynamic data, EasyLogger EasyLogger = null) : this(EasyLogger)
        {
            dynamic Templates = data["Templates"];
            dynamic dFaces = data["Faces"];
            dynamic dChains = data["Chains"];

            foreach (dynamic dCabinet in Templates)
            {
                CabinetTemplates.Add(new ThunderboltCabinetTemplateSettings(dCabinet, EasyLogger));
            }
            foreach (dynamic dFace in dFaces)
            {
                Faces.Add(new ThunderboltFaceSettings(dFace, EasyLogger));
            }
            foreach (dynamic dChain in dChains)
            {
                Chains.Add(new ThunderboltChainSettings(dChain, EasyLogger));
            }
        }
        /// <summary>
        /// Load problems are reported through Error.
        /// </summary>
        public ThunderboltSignSettings(FileInterface.TagReaderDataTypes Reader, out System.Exception Error, EasyLogger EasyLogger = null) : this(EasyLogger)
        {
            Load(Reader, out Error);
        }
        /// <summary>
        /// Reads tags until the reader stops, a result is invalid, a child sets Error, or the
        /// closing /thunderbolt_sign tag arrives. On a reload only the three lists are cleared, so
        /// the flag and the setting groups keep their earlier values unless their tags appear
        /// again. A child that sets Error is still added to its list.
        /// </summary>
        public void Load(FileInterface.TagReaderDataTypes Reader, out System.Exception Error)
        {
            // Holds the most recent tag for the error message, and keeps its placeholder text if
            // no tag is read.
            string tag = "No Tags Read...";
            Error = null;
            if (IsLoaded)
            {
                Faces.Clear();
                CabinetTemplates.Clear();
                Chains.Clear();
            }

            while (Error == null && Reader.ReadNextTag() && Reader.Results.ResultValid && Reader.Results.Tag != this.EndElementName)
            {
                tag = Reader.Results.Tag;
                switch (tag)
                {
                case "invert_failed_ps_signal":
                    this.InvertPowerSupplySignals = Reader.Results.BoolResult;
                    break;
                case "face":
                    Faces.Add(new ThunderboltFaceSettings(Reader, out Error, EasyLogger));
                    break;
                case "cabinet_template":
                    CabinetTemplates.Add(new ThunderboltCabinetTemplateSettings(Reader, out Error, EasyLogger));
                    break;
                case "chain":
                    Chains.Add(new ThunderboltChainSettings(Reader, out Error, EasyLogger));
                    break;
                case "led_board_def":
                    this.BoardDef = new ThunderboltDisplayBoardDef(Reader, out Error, EasyLogger);
                    break;
                case "clock_settings":
                    this.ClockSettings = new ThunderboltClockSettings(Reader);
                    break;
                case "network_error_settings":
                    this.NetworkErrorsSettings = new ThunderboltNetworkErrorsSettings(Reader);
                    break;
                case "network_tuning_settings":
                    this.NetworkTuningSettings = new ThunderboltNetworkTuningSettings(Reader);
                    break;
                case "hardware_acceleration_settings":
                    this.HardwareAccelerationSettings = new ThunderboltHardwareAccelerationSettings(Reader);
                    break;
                default:
                    // Unknown tags are logged only when a logger exists, and loading carries on
                    // past them.
                    if (EasyLogger != null) EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + (tag ?? "null") + "> in '" + this.ElementName + "'. (.NET Type: " + this.GetType().ToString() + ")");
                    break;
                }
            }

            // An invalid result that ended the loop becomes an error naming the most recent tag.
            // IsLoaded is set only when there is no error, so a failed load leaves its previous
            // value.
            if (Error == null && Reader.Results != null && !Reader.Results.ResultValid)
                Error = new Exception("There was an error trying to read settings for '" + this.ElementName + "'. Last good tag read was: '" + tag + "'.");
            if (Error == null)
                IsLoaded = true;
        }

        /// <summary>
        /// The root tag name; with a leading slash it is also the end tag that stops Load.
        /// </summary>
        public string ElementName
        {
            get { return "thunderbolt_sign"; }
        }
        public string EndElementName
        {
            get { return "/" + this.ElementName; }
        }

        /// <summary>
        /// Writes nothing at all when templates, faces and chains are all empty, even if the flag
        /// or groups were changed. Otherwise it writes the opening root, the flag as True or False,
        /// the groups, the board definition, then templates, faces and chains, and the closing
        /// root. Load's switch accepts these tags in any order.
        /// </summary>
        public void Save(FileInterface.TagReader tgLocal)
        {
            if (this.CabinetTemplates.Count > 0 || this.Faces.Count > 0 || this.Chains.Count > 0)
            {
                tgLocal.SaveTagRoot(this.ElementName, true);

                tgLocal.SaveTag("invert_failed_ps_signal", this.InvertPowerSupplySignals.ToString());

                ClockSettings.Save(tgLocal);
                NetworkErrorsSettings.Save(tgLocal);
                NetworkTuningSettings.Save(tgLocal);
                HardwareAccelerationSettings.Save(tgLocal);
                BoardDef.Save(tgLocal);

                foreach (ThunderboltCabinetTemplateSettings template in CabinetTemplates)
                    template.Save(tgLocal);

                foreach (ThunderboltFaceSettings face in this.Faces)
                    face.Save(tgLocal);

                foreach (ThunderboltChainSettings chain in this.Chains)
                    chain.Save(tgLocal);

                tgLocal.SaveTagRoot(this.ElementName, false);
            }
        }
    }
}
