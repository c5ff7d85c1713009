/*
 * Saves and loads the application section of a tag file, which holds one flag, shownfeedback.
 * Saving wraps the value in an open and a close root tag named by ConfigTag. Loading reads until
 * that close tag, an invalid result or the end of the reader, and ignores unknown tags.
 */
using FileInterface;

namespace FrameControl
{
    public class ApplicationConfig
    {
        /// <summary>
        /// Public and mutable: changing it renames the root tag written on save and the close tag
        /// that loading stops at.
        /// </summary>
        public static string ConfigTag = "application";
        public bool shownfeedback
        {
            get;
            set;
        }

        public ApplicationConfig()
        {
        }
        public void SaveToReader(TagReader Reader)
        {
            Reader.SaveTagRoot(ConfigTag, true);
            Reader.SaveTag("shownfeedback", this.shownfeedback.ToString());
            Reader.SaveTagRoot(ConfigTag, false);
        }
        public void LoadFromReader(TagReader tagReader)
        {
            TagReaderDataTypes Reader = new TagReaderDataTypes(tagReader);
            while (Reader.ReadNextTag())
            {
                TagResults tr = Reader.Results;
                if (tr.ResultValid)
                {
                    if (tr.Tag == ("/" + ConfigTag))
                    {
                        break;
                    }
                    switch (tr.Tag)
                    {
                        case "shownfeedback":
                            this.shownfeedback = tr.BoolResult;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    break;
                }
                
            }
        }
    }
}
