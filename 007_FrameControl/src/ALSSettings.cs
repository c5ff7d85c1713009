/*
 * Holds the ambient light sensor settings: a brightness profile that sets the sign reflectivity,
 * and the share of light the sensor housing blocks. The parameterless constructor sets the
 * defaults. The reader constructor starts from those defaults and overrides whatever tags it
 * finds. Save writes the same tags inside an als_photocell root, so saving and loading round-trip.
 */
using System;
using System.Linq;
using FileInterface;

namespace FrameControl
{
    public class ALSSettings
    {
        int _SignBrightnessProfile = 0;

        /// <summary>
        /// Setting a profile also sets SignReflectivity: profiles 1 to 4 give 0.2, 0.4, 0.6 and
        /// 0.8, and any other value falls back to 0.4. The raw value is stored unchanged, so an
        /// out-of-range profile such as 7 keeps reflectivity 0.4 but is saved back as 7.
        /// </summary>
        public int SignBrightnessProfile {
            get { return this._SignBrightnessProfile; }
            set
            {
                _SignBrightnessProfile = value;
                switch (_SignBrightnessProfile)
                {
                    case 1:
                        this.SignReflectivity = .2;
                        break;
                    case 2:
                        this.SignReflectivity = .4;
                        break;
                    case 3:
                        this.SignReflectivity = .6;
                        break;
                    case 4:
                        this.SignReflectivity = .8;
                        break;
                    default:
                        this.SignReflectivity = .4;
                        break;
                }
            }
        }

        /// <summary>
        /// Only SignBrightnessProfile changes this, which keeps the two values in step.
        /// </summary>
        public double SignReflectivity
        {
            get;
            private set;
        }

        /// <summary>
        /// Amount of reflectivity blocked by the ALS Housing, [0,1]
        /// </summary>
        public double ALSHousingReductionPercent
        {
            get;
            set;
        }

        /// <summary>
        /// Sets Default Settings
        /// </summary>
        public ALSSettings()
        {
            // Profile 3 gives a reflectivity of 0.6.
            this.SignBrightnessProfile = 3; // this will set the Sign Reflectivity
            this.ALSHousingReductionPercent = 0.1;  //Assume 10% reduction.
        }
        /// <summary>
        /// Loads settings from reader
        /// </summary>
        public ALSSettings(TagReaderDataTypes Reader) : this()
        {
            // Reads tags until the closing als_photocell tag, an invalid result or the end of the
            // reader; unknown tags are skipped.
            bool fStay = false;
            while (!fStay)
            {
                fStay = !Reader.ReadNextTag();
                TagResults tr = Reader.Results;
                if (tr.ResultValid)
                {
                    if (tr.Tag.Equals("/als_photocell"))
                    {
                        fStay = true;
                        break;
                    }
                    else if (tr.Tag.Equals("sign_brightness_profile"))
                    {
                        // The profile setter runs here too, so a loaded profile also updates
                        // reflectivity.
                        this.SignBrightnessProfile = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("als_housing_reduction_percent"))
                    {
                        try
                        {
                            this.ALSHousingReductionPercent = Convert.ToDouble(tr.StringResult);
                        }
                        catch
                        {
                            this.ALSHousingReductionPercent = 0.1;
                        }
                    }
                }
                else
                {
                    fStay = true;
                }
            }
        }
        /// <summary>
        /// Save settings to the reader.
        /// </summary>
        public void Save(TagReader trReader)
        {
            trReader.SaveTagRoot("als_photocell", true);
            trReader.SaveTag("sign_brightness_profile", this.SignBrightnessProfile.ToString());
            trReader.SaveTag("als_housing_reduction_percent", this.ALSHousingReductionPercent.ToString());
            trReader.SaveTagRoot("als_photocell", false);
        }
    }
}
