/*
 * Holds the configuration of the DXGI screen capture driver and moves it to and from the tag-based
 * settings file. Save writes each persisted field under a dxgi_capture_driver root, and Load reads
 * the same tag names back; FrameTimer is not persisted. CreateDriver builds the driver through the
 * static factory delegate, which has to be set before it is called.
 */
using System;
using FileInterface;

namespace FrameControl.Timing {
    public class DesktopOutputDriverSettings : BaseDriverSettings {
        #region public fields
        /// <summary>
        /// Stored under the tags dxgix and dxgiy.
        /// </summary>
        public int DXGI_X = 0;
        public int DXGI_Y = 0;
        public int CaptureWidth = 0;
        public int CaptureHeight = 0;

        /// <summary>
        /// Saved by enum name; Load falls back to NONE for any name Enum.Parse rejects.
        /// </summary>
        public ScaleMode Scale = ScaleMode.NONE;
        public int AdapterNumber = 0;
        public int OutputNumber = 0;
        public MultimediaTimer FrameTimer = null;
        #endregion

        /// <summary>
        /// Shared by all instances and returned by CreateHandle, so CreateDriver throws
        /// NullReferenceException while it is unset.
        /// </summary>
        public static CreateDriverHandle StaticCreateHandle {
            get;
            set;
        }

        override public CreateDriverHandle CreateHandle {
            get {
                return StaticCreateHandle;
            }
        }

        /// <summary>
        /// The default DriverName is replaced by Load when a name tag is present.
        /// </summary>
        public DesktopOutputDriverSettings(SignSettingsData Settings) {
            ssd = Settings;
            DriverName = "DXGI Screen Capture";
        }

        override public FrameDriver CreateDriver() {
            FrameDriver f = CreateHandle(this);
            return f;
        }

        /// <summary>
        /// Reads tags until the closing tag, an invalid result, or a false return from ReadNextTag,
        /// in which case the Results of that call are still examined once. Unknown tags are
        /// skipped, and fields whose tags are absent keep their current values.
        /// </summary>
        override public void Load(SignSettingsData settings, TagReaderDataTypes Reader) {
           ssd = settings;
            bool finished = false;
            while (!finished) {
                finished = !Reader.ReadNextTag();
                TagResults tr = Reader.Results;
                if (tr.ResultValid) {
                    if (tr.Tag.Equals("/dxgi_capture_driver")) {
                        finished = true;
                    } else if (tr.Tag.Equals("name")) {
                        DriverName = tr.StringResult;
                    } else if (tr.Tag.Equals("dxgix")) {
                        DXGI_X = tr.IntResult;
                    } else if (tr.Tag.Equals("dxgiy")) {
                        DXGI_Y = tr.IntResult;
                    } else if (tr.Tag.Equals("capture_width")) {
                        CaptureWidth = tr.IntResult;
                    } else if (tr.Tag.Equals("capture_height")) {
                        CaptureHeight = tr.IntResult;
                    } else if (tr.Tag.Equals("scale_mode")) {
                        try {
                            // Enum.Parse here is case-sensitive, and any name it cannot match
                            // falls to the catch.
                            Scale = (ScaleMode)Enum.Parse(typeof(ScaleMode), tr.StringResult);
                        } catch {
                            Scale = ScaleMode.NONE;
                        }
                    } else if (tr.Tag.Equals("adapter_number")) {
                        AdapterNumber = tr.IntResult;
                    } else if (tr.Tag.Equals("output_number")) {
                        OutputNumber = tr.IntResult;
                    }
                } else {
                    finished = true;
                }
            }
        }

        /// <summary>
        /// The tag names must match those in Load for the settings to round-trip.
        /// </summary>
        override public void Save(TagReader trReader) {
            trReader.SaveTagRoot("dxgi_capture_driver", true);
            trReader.SaveTag("name", DriverName);
            trReader.SaveTag("dxgix", DXGI_X.ToString());
            trReader.SaveTag("dxgiy", DXGI_Y.ToString());
            trReader.SaveTag("capture_width", CaptureWidth.ToString());
            trReader.SaveTag("capture_height", CaptureHeight.ToString());
            trReader.SaveTag("scale_mode", Scale.ToString());
            trReader.SaveTag("adapter_number", AdapterNumber.ToString());
            trReader.SaveTag("output_number", OutputNumber.ToString());
            trReader.SaveTagRoot("dxgi_capture_driver", false);
        }
    }
}
