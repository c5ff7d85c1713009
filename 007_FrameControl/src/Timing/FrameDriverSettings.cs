/*
 * Reads the frame-driver section of a tag file into driver settings objects. The public entry
 * points wrap the TagReader in a TagReaderDataTypes and pass it to LoadDriversSettings. That
 * method walks tags until the section's closing tag and hands each framedriver block to
 * LoadDriver. LoadDriver picks the settings type from the driver tag and lets that object's Load
 * consume its own tags, so all of them advance one shared reader position.
 */
using System;
using System.Collections.Generic;
using FileInterface;


namespace FrameControl.Timing
{
    public class FrameDriverSettings
    {
       
        #region  class appsettingsreader

        /// <summary>
        /// Returns the settings in the order their framedriver blocks appear, or an empty list when
        /// the section has none.
        /// </summary>
        public static List<BaseDriverSettings> LoadFrameDriversSettings(SignSettingsData Settings, TagReader tr)
        {
            List<BaseDriverSettings> drivers = new List<BaseDriverSettings>();

            TagReaderDataTypes TagRead = new TagReaderDataTypes(tr);

            LoadDriversSettings(Settings, TagRead, drivers);

            
            return drivers;
        }


        public static List<FrameDriver> LoadAndInitFrameDrivers(SignSettingsData Settings, TagReader tr)
        {
            List<BaseDriverSettings> drivers = new List<BaseDriverSettings>();
            TagReaderDataTypes TagRead = new TagReaderDataTypes(tr);

            LoadDriversSettings(Settings, TagRead, drivers);
            List<FrameDriver> returnvalue = new List<FrameDriver>();
            foreach (BaseDriverSettings LoadedDriver in drivers)
            {
            }
            return returnvalue;
        }


        /// <summary>
        /// Stops at "/framedriver_settings", at the end of input, or on an invalid result; tags
        /// other than framedriver are skipped. A block that yields no recognised driver adds
        /// nothing.
        /// </summary>
        static void LoadDriversSettings(SignSettingsData Settings, TagReaderDataTypes Reader, List<BaseDriverSettings> drivers)
        {
            bool bFinished = false;

            

            while (!bFinished)
            {
                bFinished = !Reader.ReadNextTag();
                TagResults results = Reader.Results;
                if (results.ResultValid)
                {
                    
                    if (results.ResultValid)
                        if (results.Tag.Equals("/framedriver_settings"))
                        {
                            bFinished = true;
                        }
                        else if (results.Tag.Equals("framedriver"))
                        {
                            BaseDriverSettings NewDriver = LoadDriver(Settings, Reader);
                            if (NewDriver != null)
                            {
                                drivers.Add(NewDriver);
                            }
                        }
                }
                else
                {
                    bFinished = true;
                }
                
                
                

            }
        }

        /// <summary>
        /// Reads up to "/framedriver". Each driver tag replaces NewDriver, so a block holding two
        /// driver tags returns only the last, and null comes back when none is found. Each Load
        /// call consumes tags through the driver's own closing tag before this loop resumes.
        /// </summary>
        static BaseDriverSettings LoadDriver(SignSettingsData Settings, TagReaderDataTypes Reader)
        {
            bool bFinished = false;
            BaseDriverSettings NewDriver = null;


            while (!bFinished)
            {
                bFinished = !Reader.ReadNextTag();
                TagResults results = Reader.Results;
                if (results.ResultValid)
                {
                    if (results.Tag.Equals("/framedriver"))
                    {
                        bFinished = true;
                    }
                    else if (results.Tag.Equals("screen_rake_driver"))
                    {
                        NewDriver = new ScreenRakeDriverSettings();
                        NewDriver.Load(Settings, Reader);
                    }
                    else if (results.Tag.Equals("pv_driver"))
                    {
                        NewDriver = new PVDriverSettings();
                        NewDriver.Load(Settings, Reader);
                    }
                    else if (results.Tag.Equals("decklink_driver"))
                    {
                        
                        NewDriver = new DeckLinkDriverSettings();
                        NewDriver.Load(Settings, Reader);
                    }
                }
                else
                {
                    bFinished = true;
                }
                

            }
            return NewDriver;
        }
        #endregion




    }
}
