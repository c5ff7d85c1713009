/*
 * Holds whether OpenCL is enabled and a GPU match string, defaulting to off and *Intel*. The
 * reader constructor scans tags until the closing hardware_acceleration_settings tag or until a
 * read fails or returns an invalid result. It skips unknown tags without logging and reports no
 * error. Save writes both values back under that root tag.
 */
using System;

namespace FrameControl.Networking.Thunderbolt.Settings
{
    public class ThunderboltHardwareAccelerationSettings
    {
        public bool EnableOpenCL;
        public string GPUString;

        public ThunderboltHardwareAccelerationSettings()
        {
            EnableOpenCL = false;
            GPUString = "*Intel*";
        }

        public ThunderboltHardwareAccelerationSettings(FileInterface.TagReaderDataTypes Reader)
        {
            // Defaults are set first, so any tag missing from the file keeps its default value.
            EnableOpenCL = false;
            GPUString = "*Intel*";

           
            {
                bool EndOfSettings = false;
                while (!EndOfSettings)
                {
                    // When ReadNextTag returns false, the loop still inspects the current Results
                    // once before it exits.
                    EndOfSettings = !Reader.ReadNextTag();
                    //Ok, data Tag
                    FileInterface.TagResults tr = Reader.Results;
                    if (tr.ResultValid)
                    {
                        if (tr.Tag.Equals("/hardware_acceleration_settings"))
                        {
                            EndOfSettings = true;
                        }
                        else if (tr.Tag.Equals("enable_opencl"))
                        {
                            EnableOpenCL = tr.BoolResult;

                        }
                        else if (tr.Tag.Equals("gpu_string"))
                        {
                            GPUString = tr.StringResult;
                        }
                    }
                    else
                    {
                        // An invalid result ends reading and keeps whatever values were set so
                        // far.
                        EndOfSettings = true;
                    }
                };
            }
        }

        public void Save(FileInterface.TagReader trReader)
        {
            // The root tag written here is the one whose closing form the reader constructor
            // treats as the end of these settings.
            trReader.SaveTagRoot("hardware_acceleration_settings", true);
            trReader.SaveTag("enable_opencl", this.EnableOpenCL.ToString());
            trReader.SaveTag("gpu_string", this.GPUString);
            trReader.SaveTagRoot("hardware_acceleration_settings", false);
        }

    }
}
