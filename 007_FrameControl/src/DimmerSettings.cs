/*
 * Holds the sign's dimming limits and photocell settings, built from defaults or from a tag reader
 * and written back under the same tag names, so a saved block reads back into the same values. The
 * reading constructor applies every default first, then overwrites only the values whose tags
 * appear. It hands the nested photocell block to ALSSettings on the same reader.
 * FaceCalibrationTable sizes a byte table from a face's width and height.
 */
using System;
using System.Linq;
using FileInterface;

namespace FrameControl
{
    public class DimmerSettings
    {
        #region Properties

        public int IntegrationSampleCount { get; set; }
        public ALSSettings ALSPhotocell;

        /// <summary> Percent brightness change per 1 second. ex: if 5% then _MaxNITs * 0.05 </summary>
        public double SignBrightnessChangePercentPerSecond { get; set; }
        public int SignMaxNITs { get; set; }
        public int SignMinimumNITs { get; set; }

        #endregion

        #region Generate Default Settings

        public DimmerSettings()
        {
            // Defaults are 0.08 per second, 7500 maximum and 150 minimum nits, and 60 integration
            // samples; any tag missing from a saved block keeps these values.
            SignBrightnessChangePercentPerSecond = 0.08;
            SignMaxNITs = 7500;
            SignMinimumNITs = 150;
            IntegrationSampleCount = 60;

            ALSPhotocell = new ALSSettings();
        }

        #endregion

        #region Constructor - settings from TagReaderDataTypes

        /// <summary>
        /// Chaining to the parameterless constructor means a block that omits a tag, or ends early,
        /// still leaves that value at its default.
        /// </summary>
        public DimmerSettings(TagReaderDataTypes Reader) : this()
        {
            bool Done = false;
            while (!Done)
            {
                // End of input stops the loop after this pass; the results of the last read are
                // still examined below.
                if(!Reader.ReadNextTag())
                {
                    Done = true;
                }
                TagResults rResult = Reader.Results;
                if(rResult.ResultValid)
                {
                    // The closing tag ends the block; unknown tags fall through every branch and
                    // are ignored.
                    if(rResult.Tag.Equals("/dimmer_settings"))
                        Done = true;

                    else if (rResult.Tag.Equals("integration_samplecount"))
                    {
                        IntegrationSampleCount = rResult.IntResult;
                        // A zero or negative count becomes 1; SignMaxNITs below gets no such
                        // clamp.
                        if (IntegrationSampleCount < 1) IntegrationSampleCount = 1;
                    }
                    else if (rResult.Tag.Equals("sign_brightness_change_percent_per_second"))
                    {
                        try { SignBrightnessChangePercentPerSecond = Convert.ToDouble(rResult.StringResult); }
                        catch { SignBrightnessChangePercentPerSecond = 0.08; }
                    }
                    else if (rResult.Tag.Equals("sign_max_nits"))
                    {
                        SignMaxNITs = rResult.IntResult;
                    }
                    else if (rResult.Tag.Equals("sign_minimum_nits"))
                    {
                        SignMinimumNITs = rResult.IntResult;
                        if (SignMinimumNITs < 1) SignMinimumNITs = 1;
                    }
                    else if (rResult.Tag.Equals("als_photocell"))
                        ALSPhotocell = new ALSSettings(Reader);

                }
                else
                    Done = true;
            }
        }
        #endregion

        #region Save

        public void Save(TagReader trReader)
        {
            // The root tag is opened here and closed with the same name after the photocell block,
            // so ALSPhotocell's tags sit inside dimmer_settings.
            trReader.SaveTagRoot("dimmer_settings", true);

            trReader.SaveTag("integration_samplecount", IntegrationSampleCount.ToString());
            trReader.SaveTag("sign_brightness_change_percent_per_second", SignBrightnessChangePercentPerSecond.ToString());
            trReader.SaveTag("sign_max_nits", SignMaxNITs.ToString());
            trReader.SaveTag("sign_minimum_nits", SignMinimumNITs.ToString());

            ALSPhotocell.Save(trReader);
            trReader.SaveTagRoot("dimmer_settings", false);
        }
        #endregion
    }

    public class FaceCalibrationTable
    {
        [System.Xml.Serialization.XmlElement("face_table")]
        private Byte[] TableData { get; set; }


        public FaceCalibrationTable() { /* here for XML serialize */ }
        public FaceCalibrationTable(int FaceWidth, int FaceHeight)
        {
            // One byte per face pixel, so a 32 by 16 face gets a 512-byte table.
            TableData = new Byte[FaceWidth * FaceHeight];

        }
    }
}
