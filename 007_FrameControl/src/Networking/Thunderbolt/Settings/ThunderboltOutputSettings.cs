/*
 * Holds the list of LED boards for one controller output, loads it from a dynamic object or a tag
 * stream, and writes it back as a controller_output root. While reading tags, each led_board tag
 * passes the shared reader to ThunderboltLEDBoardSettings, which reads up to /led_board, and this
 * loop then continues until /controller_output. Error keeps only the first failure, whether a
 * board or this level reported it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FileInterface;


namespace FrameControl.Networking.Thunderbolt.Settings
{
    public class ThunderboltOutputSettings : IThunderboltSave
    {
        private EasyLogger EasyLogger = null;

        public List<ThunderboltLEDBoardSettings> Boards { get; protected set; }

        public ThunderboltOutputSettings(EasyLogger EasyLogger = null)
        {
            Boards = new List<ThunderboltLEDBoardSettings>();
            this.EasyLogger = EasyLogger;
        }

        /// <summary>
        /// Expects an enumerable "Boards" entry, each item carrying the X and Y keys a board reads.
        /// </summary>
        internal ThunderboltOutputSettings(dynamic data, EasyLogger EasyLogger = null) : this(EasyLogger)
        {
            // Create the LED Boards from the data passed in.
            foreach (dynamic board in data["Boards"])
                Boards.Add(new ThunderboltLEDBoardSettings(board, EasyLogger));
        }

        public ThunderboltOutputSettings(TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null) : this(EasyLogger)
        {
            string prevTag = "No Tags Read...";
            Error = null;

            while ((Reader.ReadNextTag()) && (Reader.Results.ResultValid) && (Reader.Results.Tag != EndElementName))
            {
                prevTag = Reader.Results.Tag;
                switch (prevTag)
                {
                    case "led_board":
                        Exception boardError;
                        // The board is added even when it reports an error, so partially read
                        // values are kept; only the first board error is stored.
                        Boards.Add(new ThunderboltLEDBoardSettings(Reader, out boardError, EasyLogger));
                        if (Error == null)
                            Error = boardError;
                        break;
                    default:
                        if (EasyLogger != null) EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + prevTag + "> in '" + ElementName + "'. (.NET Type: " + this.GetType().ToString() + ")");
                        break;
                }
            }

            // This is checked only when no board failed; an invalid last result means the stream
            // broke before /controller_output.
            if ((Error == null) && (Reader.Results != null) && (!Reader.Results.ResultValid))
                Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + prevTag + "'.");
        }

        public string ElementName { get { return "controller_output"; } }
        public string EndElementName { get { return "/controller_output"; } }

        public void Save(TagReader tgLocal)
        {
            tgLocal.SaveTagRoot(ElementName, true);
            // Boards are written in list order, which matches the order they were read or added.
            foreach (ThunderboltLEDBoardSettings board in Boards)
                board.Save(tgLocal);
            tgLocal.SaveTagRoot(ElementName, false);
        }
    }
}
