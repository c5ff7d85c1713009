/*
 * Holds an X and Y pair for one LED board and moves it between three forms: a dynamic object
 * indexed by "X" and "Y", a tag stream read through TagReaderDataTypes, and tags written through
 * TagReader. The tag-reading constructor starts after the opening led_board tag and reads up to
 * its closing tag, so ThunderboltOutputSettings can hand it the shared reader mid-stream and carry
 * on after the board. Save writes the same tag names the reader accepts, inside a led_board root.
 */
using System;

using FileInterface;


namespace FrameControl.Networking.Thunderbolt.Settings
{
    public class ThunderboltLEDBoardSettings : IThunderboltSave
    {
        private EasyLogger EasyLogger = null;

        public int X { get; set; }
        public int Y { get; set; }

        public ThunderboltLEDBoardSettings(EasyLogger EasyLogger = null) { this.EasyLogger = EasyLogger; }

        public ThunderboltLEDBoardSettings(dynamic data, EasyLogger EasyLogger = null) : this(EasyLogger)
        {
            X = (int)data["X"];
            Y = (int)data["Y"];
        }

        public ThunderboltLEDBoardSettings(TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null) : this(EasyLogger)
        {
            string prevTag = "No Tags Read...";
            Error = null;

            // The loop stops on a failed read, an invalid result or /led_board, and it consumes
            // the closing tag, so a caller sharing the reader resumes at the next tag.
            while ((Reader.ReadNextTag()) && (Reader.Results.ResultValid) && (Reader.Results.Tag != EndElementName))
            {
                prevTag = Reader.Results.Tag;
                switch (prevTag)
                {
                    case "led_board_x":
                        X = Reader.Results.IntResult;
                        break;
                    case "led_board_y":
                        Y = Reader.Results.IntResult;
                        break;
                    default:
                        // Unknown tags are skipped and their values ignored; they are only logged
                        // when a logger was given.
                        if (EasyLogger != null) EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + prevTag + "> in '" + ElementName + "'. (.NET Type: " + this.GetType().ToString() + ")");
                        break;
                }
            }

            // An invalid last result means the stream broke before /led_board; prevTag names the
            // last tag read, or the placeholder if none was.
            if ((Error == null) && (Reader.Results != null) && (!Reader.Results.ResultValid))
                Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + prevTag + "'.");
        }

        public string ElementName { get { return "led_board"; } }
        public string EndElementName { get { return "/led_board"; } }

        public void Save(TagReader tgLocal)
        {
            tgLocal.SaveTagRoot(ElementName, true);
            tgLocal.SaveTag("led_board_x", X.ToString());
            tgLocal.SaveTag("led_board_y", Y.ToString());
            tgLocal.SaveTagRoot(ElementName, false);
        }
    }
}
