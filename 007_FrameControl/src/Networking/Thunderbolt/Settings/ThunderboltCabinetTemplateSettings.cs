using System;
using System.Collections.Generic;
using System.Linq;

namespace FrameControl.Networking.Thunderbolt.Settings
{
    /// <summary>
    /// A common cabinet template is shared by many cabinets.
    /// </summary>
    public class ThunderboltCabinetTemplateSettings : IThunderboltSave
    {
        /// <summary>
        /// Optional; every warning about skipped tags is dropped when this is null.
        /// </summary>
        private EasyLogger EasyLogger;

        /// <summary>
        /// The common template element name.
        /// </summary>
        public string ElementName
        {
            get
            {
                return "cabinet_template";
            }
        }

        /// <summary>
        /// The common template end element name.
        /// </summary>
        public string EndElementName
        {
            get
            {
                return "/cabinet_template";
            }
        }

        /// <summary>
        /// A list of controllers.
        /// </summary>
        public List<ThunderboltControllerSettings> Controllers { get; protected set; }

        /// <summary>
        /// A simple way to determine the number of LED Boards wide a rectangular cabinet is.
        /// </summary>
        public int BoardsWide
        {
            get
            {
                // The minimum starts at int.MaxValue so that the first board's X replaces it.
                // Width is the span of X positions, not a count of boards.
                int intMaxX = 0;
                int intMinX = int.MaxValue;

                foreach (var controller in Controllers)
                {
                    foreach (var thunderboltController in controller.Outputs)
                    {
                        foreach (var thunderboltLEDBoardSettingse in thunderboltController.Boards)
                        {
                            intMaxX = Math.Max(intMaxX, thunderboltLEDBoardSettingse.X);
                            intMinX = Math.Min(intMinX, thunderboltLEDBoardSettingse.X);
                        }
                    }
                }

                // Example: boards at X = 2, 3 and 5 give 5 - 2 + 1 = 4 boards wide, even though
                // only three boards exist.
                if (intMinX == int.MaxValue)
                    return 0;
                return (intMaxX - intMinX) + 1;
            }
        }

        /// <summary>
        /// A simple way to determine the number of LED Boards high a rectangular cabinet is.
        /// </summary>
        public int BoardsHigh
        {
            get
            {
                // The minimum starts at int.MaxValue so that the first board's Y replaces it.
                // Height is the span of Y positions, not a count of boards.
                int intMaxY = 0;
                int intMinY = int.MaxValue;

                foreach (var controller in Controllers)
                {
                    foreach (var thunderboltController in controller.Outputs)
                    {
                        foreach (var thunderboltLEDBoardSettingse in thunderboltController.Boards)
                        {
                            intMaxY = Math.Max(intMaxY, thunderboltLEDBoardSettingse.Y);
                            intMinY = Math.Min(intMinY, thunderboltLEDBoardSettingse.Y);
                        }
                    }
                }

                // Example: boards at Y = 0 and 3 give 3 - 0 + 1 = 4 boards high.
                if (intMinY == int.MaxValue)
                    return 0;
                return (intMaxY - intMinY) + 1;
            }
        }

        /// <summary>
        /// Sets affiliated default values.
        /// </summary>
        public ThunderboltCabinetTemplateSettings(EasyLogger EasyLogger = null)
        {
            Controllers = new List<ThunderboltControllerSettings>();
            this.EasyLogger = EasyLogger;
        }

        /// <summary>
        /// Create the object from cabinet template settings data.
        /// </summary>
        /// <param name="data"></param>
        internal ThunderboltCabinetTemplateSettings(dynamic data, EasyLogger EasyLogger = null)
            : this(EasyLogger)
        {
            // Every entry under "Controllers" is handed to the controller constructor with the
            // same logger.
            foreach (var controller in data["Controllers"])
                Controllers.Add(new ThunderboltControllerSettings(controller, EasyLogger));
        }

        /// <summary>
        /// Read in cabinet template settings from disk.
        /// </summary>
        /// <param name="Reader"></param>
        public ThunderboltCabinetTemplateSettings(FileInterface.TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null)
            : this(EasyLogger)
        {
            string strTag = "No Tags Read...";
            Error = null;

            // Reading stops at the end of the stream, at the first invalid result, or at this
            // element's closing tag. The closing tag is consumed and not processed.
            while (Reader.ReadNextTag() && (Reader.Results.ResultValid) && (Reader.Results.Tag != EndElementName))
            {
                //Capture values...
                strTag = Reader.Results.Tag;

                switch (strTag)
                {
                    case "controller_template":
                        // The nested reader consumes tags up to the controller's own closing tag,
                        // so this loop resumes after that controller.
                        Exception controllerError;
                        Controllers.Add(new ThunderboltControllerSettings(Reader, out controllerError, EasyLogger));
                        if (Error == null)
                            Error = controllerError;
                        break;

                    // Unknown tags are skipped so that files carrying extra elements still load.
                    default:
                        // Swallow it...
                        if (EasyLogger != null)
                            EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + (strTag ?? "null") + "> in '" + ElementName + "'. (.NET Type: " + this.GetType().ToString() + ")");
                        break;
                }
            }

            // An invalid read result is turned into an error only when no error is already set.
            // The message names the last tag that was read successfully.
            if (Error==null)
                if ((Reader.Results != null) && (!Reader.Results.ResultValid))
                    Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + strTag + "'.");
        }

        /// <summary>
        /// Save XML and/or image settings to disk.
        /// </summary>
        /// <param name="tgLocal"></param>
        public void Save(FileInterface.TagReader tgLocal)
        {
            // Controllers are written between this element's open and close tags, in list order.
            // The reader uses that closing tag to know where this element ends.
            tgLocal.SaveTagRoot(ElementName, true);
            
            foreach (var controller in Controllers)
                controller.Save(tgLocal);
           
            tgLocal.SaveTagRoot(ElementName, false);
        }
    }
}
