/*
 * Stores one cabinet's X and Y position and its template ID, and moves them to and from the
 * tag-based settings file through the IThunderboltSave members. An instance can be built empty,
 * from a dynamic keyed object, or by reading tags from a TagReaderDataTypes up to the '/cabinet'
 * end tag. Save writes the same three tag names the reader accepts, so saved values read back.
 */
using System;

using DataEnum;
using FileInterface;

namespace FrameControl.Networking.Thunderbolt.Settings
{
    public class ThunderboltCabinetSettings : IThunderboltSave
    {
        /// <summary>
        /// This logger is optional; when it is null, unsupported tags are skipped with no message.
        /// </summary>
        private EasyLogger EasyLogger;

        #region PROPERTIES
        /// <summary>
        /// X Position
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Y Position
        /// </summary>
        public int Y { get; set; }
        /// <summary>
        /// Manufacturer Cabinet ID
        /// </summary>
        public int TemplateID { get; set; }

        public ThunderboltCabinetSettings(EasyLogger EasyLogger = null)
        {
            this.EasyLogger = EasyLogger;
        }

        /// <summary>
        /// Keys are resolved at run time on the dynamic object, and the template ID comes from key
        /// "ID". Each value must convert to int or the assignment throws.
        /// </summary>
        internal ThunderboltCabinetSettings(dynamic data, EasyLogger EasyLogger = null) : this (EasyLogger)
        {
            this.X = data["X"];
            this.Y = data["Y"];
            this.TemplateID = data["ID"];
        }

        public ThunderboltCabinetSettings(TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null) : this (EasyLogger)
        {
            // Holds the last tag read, so the error message can name where reading stopped.
            string currentNode = "No Tags Read...";
            Error = null;

            // Reading stops at the end of input, at an invalid result, or at the end tag; the end
            // tag is consumed here, so the reader is left just past '/cabinet'.
            while (Reader.ReadNextTag() && Reader.Results.ResultValid && Reader.Results.Tag != EndElementName)
            {
                currentNode = Reader.Results.Tag;
                switch (currentNode)
                {
                    case "x_pos":
                        this.X = Reader.Results.IntResult; break;
                    case "y_pos":
                        this.Y = Reader.Results.IntResult; break;
                    case "cabinet_template_ID":
                        this.TemplateID = Reader.Results.IntResult; break;
                    default:
                        if (EasyLogger != null) EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + (currentNode ?? "null") + "> in '" + ElementName + "'. (.NET Type: " + this.GetType().ToString() + ")");
                        break;
                }
            }

            // Only an invalid last result counts as an error. Running out of input with a valid
            // result sets no error, even if '/cabinet' was never seen.
            if (Error == null && Reader.Results != null && !Reader.Results.ResultValid) Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + currentNode + "'.");
            
        }

        /// <summary>
        /// Read more about the "Cabinet" tag in the "Settings File" hierarchy help file.
        /// </summary>
        public string ElementName { get { return "cabinet"; } }

        /// <summary>
        /// Read more about the "Cabinet" tag in the "Settings File" hierarchy help file.
        /// </summary>
        public string EndElementName { get { return "/cabinet"; } }

        /// <summary>
        /// Read more about the "Cabinet" tag in the "Settings File" hierarchy help file.
        /// </summary>
        public void Save(TagReader tgLocal)
        {
            // Called with true before the three tags and with false after them, bracketing them
            // under ElementName.
            tgLocal.SaveTagRoot(ElementName, true);

            tgLocal.SaveTag("x_pos", this.X.ToString());
            tgLocal.SaveTag("y_pos", this.Y.ToString());
            tgLocal.SaveTag("cabinet_template_ID", this.TemplateID.ToString());

            tgLocal.SaveTagRoot(ElementName, false);
        }
        #endregion

    }
}
