/*
 * Holds the sign's built-in web server options with defaults, fills them from tags read after a
 * web_server section opens, and writes them back as a web_server section.
 */
using System;
using FileInterface;

namespace FrameControl
{
    public class SignWebServerSettings
    {
        public int Port = 80;
        public bool BasicAuthEnabled = true;
        public bool EnableWebServer = true;
        public string WebUserName = "signserver";
        public string WebPassword = "PASSWORD_PLACEHOLDER";

        public SignWebServerSettings()
        {
        }
        public SignWebServerSettings(TagReaderDataTypes Reader)
        {
            // Reads tags until the closing /web_server tag, an invalid result, or ReadNextTag
            // reporting no more tags. The result of that last read is still checked once before
            // the loop stops. Unknown tags are skipped, and fields whose tags are absent keep
            // their defaults.
            bool bTagStructureFinished = false;

            while (!bTagStructureFinished)
            {
                bTagStructureFinished = !Reader.ReadNextTag();
                TagResults Results = Reader.Results;

                if (Results.ResultValid)
                {
                    if (Results.Tag.Equals("/web_server"))
                    {
                        bTagStructureFinished = true;
                    }
                    else if (Results.Tag.Equals("web_server_port"))
                    {
                        Port = Results.IntResult;                        
                    }
                    else if (Results.Tag.Equals("enable_basic_auth"))
                    {
                        BasicAuthEnabled = Results.BoolResult;
                    }
                    else if (Results.Tag.Equals("enable_web_server"))
                    {
                        EnableWebServer = Results.BoolResult;
                    }
                    else if (Results.Tag.Equals("web_server_username"))
                    {
                        WebUserName = Results.StringResult;
                    }
                    else if (Results.Tag.Equals("web_server_password"))
                    {
                        WebPassword = Results.StringResult;                        
                    }
                }
                else
                {
                    bTagStructureFinished = true;
                }
            }
        }
        public void Save(FileInterface.TagReader trReader)
        {
            // Writes the opening root, then the five values as text (booleans as True or False),
            // then the closing root. The reading constructor accepts these tags in any order.
            trReader.SaveTagRoot("web_server", true);
            trReader.SaveTag("enable_web_server", EnableWebServer.ToString());
            trReader.SaveTag("web_server_port", Port.ToString());            
            trReader.SaveTag("enable_basic_auth", BasicAuthEnabled.ToString());
            trReader.SaveTag("web_server_username", WebUserName.ToString());
            trReader.SaveTag("web_server_password", WebPassword.ToString());
            trReader.SaveTagRoot("web_server", false);
        }
    }
}
