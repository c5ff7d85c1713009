using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using FileInterface;
using Transitions;

namespace FrameControl.Timing
{
    /// <summary>
    /// Settings and shared state for the DeckLink driver. Many fields are public because the driver
    /// and its threads read them and swap them directly.
    /// </summary>
    public class DeckLinkDriverSettings : BaseDriverSettings
    {
        #region public fields
        // Intentioanlly left wide open because this state
        // matters to our drivers
        public Thread tMainOutputThread = null;
        public Thread tVPCalcThread = null;
        public FrameHelper framehelper = null;
        public Thread tResizeImageThread = null;
        /// <summary>
        /// The driver swaps these two events every frame. Workers always wait on event 1.
        /// </summary>
        public ManualResetEvent mreWaitForMediaTimer1 = null;
        public ManualResetEvent mreWaitForMediaTimer2 = null;

        // Frame Memory Buffer...
        // These are for frames
        // extracted from the Decklink
        // They are nothign past 32 bits due 
        // to the specifications requiring
        // the this amount of data
        // There are two sets, as these are circularly buffered
        // so as to not overflow
        public GCHandle handle_LiveVideoFrame1;
        public IntPtr ptr_LiveVideoFrame1;
        public uint LiveVideoFrameMemorySize1;
        public int[] LiveVideoMemoryFrame1 = null;

        public GCHandle handle_LiveVideoFrame2;
        public IntPtr ptr_LiveVideoFrame2;
        public uint LiveVideoFrameMemorySize2;
        public int[] LiveVideoMemoryFrame2 = null;

        // frame data array for output to render window
        public byte[] bFrameToResizeAndVP;

        // These are the intermediary frames,
        // ie - we used the above frames to create
        // a sized (idea size for our hardware)
        // that size will either be the actaul LED/IR/UV resolution
        // if VP isn't being used, and will be double that size
        // if VP is being used of because they are used in further stages,
        // we need the to be in seperate buffers, they are swapped
        // after every cycle.
        public byte[] bSizedFrame1 = null;
        public byte[] bSizedFrame2 = null;
        public VPBitmap vpSizeFrame2 = null;
        public VPBitmap vpSizeFrame1 = null;
        public byte[] bCroppedFrame = null; // used if cropping the original frame

        // Output buffer, if virtualpixel...
        // is being used, these are 4x what we need.
        // For each pixel, we send red and green/blue, and then
        // the difference in one frame
        // then red and blue/green and the oposite difference in the next frame
        // are stored seperately so we can 8bit multiply the polarity into them
        // to increase the CONTRAST, and later used to extract the red/green/blue
        // This gives us effective 12 bits of resolution output
        // the seperation of the data also creates a pulse width modulation,
        // and because the us humans has slow reaction times compared to electronics,
        // we cannot detect the pixel when viewing the human eyes
        public IntPtr PtrSizedFrame1;
        public IntPtr PtrSizedFrame2;

        public GCHandle SizedFrameHandel1;
        public GCHandle SizedFrameHandel2;

        public VPBitmap vpFrameBuffer1 = null;
        public VPBitmap vpFrameBuffer2 = null;
        
        public FrameHelper framehelper1 = null;
        public FrameHelper framehelper2 = null;

        /// <summary>
        /// These flags are written by the worker threads and read by the capture callback. They are
        /// plain bools, not volatile.
        /// </summary>
        public bool FrameResizeThreadDone = false;
        public bool vpCalcThreadDone = false;
        public bool SendDataToSignThreadDone = false;
        public bool VPCalcDone = false;

        public int[] BitmapData = null;
        #endregion

        #region Private Fields
        DeckLink.DeckLinkVideoCapSettings DeckSettings = null;
        #endregion

        #region public methods
        public bool KeepAspectRatio = false;
        public int DeckLinkID;

        public int ScreenWidth
        {
            // Screen size comes from the wrapper settings for the chosen video mode, and the input
            // buffers are sized from it.
            get { return DeckSettings.ScreenWidth; }
        }

        public int ScreenHeight
        {
            get { return DeckSettings.ScreenHeight; }
        }

        public DeckLink.DeckLinkVideoModes VideoMode
        {
            get { return DeckSettings.VideoMode; }
            set { DeckSettings.VideoMode = value; }
        }

        public DeckLink.DeckLinkPixelFormats PixelFormat
        {
            get { return DeckSettings.PixelFormat; }
            set { DeckSettings.PixelFormat = value; }
        }

        public DeckLink.CaptureMode Mode
        {
            get;
            set;
        }

        public DeckLink.DeckLinkModel Model
        {
            get;
            set;
        }

        public DeckLink.DeckLinkVideoCapSettings WrapperSettings
        {
            get
            {
                return DeckSettings;
            }
        }

        public int CaptureXoffset
        {
            get { return DeckSettings.CaptureXOffset; }
            set { DeckSettings.CaptureXOffset = value; }
        }

        public int CaptureYoffset
        {
            get { return DeckSettings.CaptureYOffset; }
            set { DeckSettings.CaptureYOffset = value; }
        }

        public int CaptureWidth
        {
            get { return DeckSettings.CaptureWidth; }
            set { DeckSettings.CaptureWidth = value; }
        }

        public int CaptureHeight
        {
            get { return DeckSettings.CaptureHeight; }
            set { DeckSettings.CaptureHeight = value; }
        }

        /// <summary>
        /// Set by DeckLinkDriver.RegisterDriver. It stays null until that is called.
        /// </summary>
        public static CreateDriverHandle StaticCreateHandle
        {
            get;
            set;
        }
        override public CreateDriverHandle CreateHandle
        {
            get { return StaticCreateHandle; }
        }

        public DeckLinkDriverSettings()
        {
            // New settings default to 720p 59.94, 10-bit, crop mode, and device 0.
            DeckLink.DeckLinkVideoModes defaultVMode = DeckLink.DeckLinkVideoModes.kHD720_5994;
            DeckLink.DeckLinkPixelFormats defaultPixType = DeckLink.DeckLinkPixelFormats.k10Bit;

            DeckSettings = new DeckLink.DeckLinkVideoCapSettings(defaultVMode, defaultPixType);
            Mode = DeckLink.CaptureMode.CropCapture;
            Model = DeckLink.DeckLinkModel.DeckLinkKonaHDMI_4K;
            DeckLinkID = 0;
            DriverName = "DeckLink Live Video Channel";
        }
        override public FrameDriver CreateDriver()
        {
            FrameDriver f = CreateHandle(this);
            return f;
        }

        override public void Save(TagReader trReader)
        {
            // The enum values are saved by their descriptions, and Load maps them back the same
            // way. Changing a description breaks files that were already saved.
            trReader.SaveTagRoot("decklink_driver", true);
            trReader.SaveTag("name", DriverName);
            trReader.SaveTag("decklink_id", DeckLinkID.ToString());
            trReader.SaveTag("video_mode", DeckLink.ReflectionHelpers.Description(VideoMode));
            trReader.SaveTag("pixel_format", DeckLink.ReflectionHelpers.Description(PixelFormat));
            trReader.SaveTag("capture_mode", DeckLink.ReflectionHelpers.Description(Mode));
            trReader.SaveTag("keep_aspect_ratio", KeepAspectRatio.ToString());
            trReader.SaveTag("model", DeckLink.ReflectionHelpers.Description(Model));
            trReader.SaveTag("capture_xoffset", CaptureXoffset.ToString());
            trReader.SaveTag("capture_yoffset", CaptureYoffset.ToString());
            trReader.SaveTag("capture_width", CaptureWidth.ToString());
            trReader.SaveTag("capture_height", CaptureHeight.ToString());
            
            trReader.SaveTagRoot("decklink_driver", false);
        }

        override public void Load(SignSettingsData Settings, TagReaderDataTypes Reader)
        {
            ssd = Settings;
            bool finished = false;
            // The loop reads tags until the closing tag, the end of input, or an invalid result.
            // Unknown tags are ignored.
            while (!finished)
            {
                finished = !Reader.ReadNextTag();
                FileInterface.TagResults tr = Reader.Results;
                if (tr.ResultValid)
                {
                    if (tr.Tag.Equals("/decklink_driver"))
                    {
                        finished = true;
                    }
                    else if (tr.Tag.Equals("name"))
                    {
                        DriverName = tr.StringResult;
                    }
                    else if (tr.Tag.Equals("decklink_id"))
                    {
                        DeckLinkID = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("video_mode"))
                    {
                        VideoMode = DeckLink.ReflectionHelpers.GetValueFromDescription<DeckLink.DeckLinkVideoModes>(tr.StringResult);
                    }
                    else if (tr.Tag.Equals("pixel_format"))
                    {
                        PixelFormat = DeckLink.ReflectionHelpers.GetValueFromDescription<DeckLink.DeckLinkPixelFormats>(tr.StringResult);
                    }
                    else if (tr.Tag.Equals("capture_mode"))
                    {
                        Mode = DeckLink.ReflectionHelpers.GetValueFromDescription<DeckLink.CaptureMode>(tr.StringResult);
                    }
                    else if (tr.Tag.Equals("keep_aspect_ratio"))
                    {
                        KeepAspectRatio = tr.BoolResult;
                    }
                    else if (tr.Tag.Equals("model"))
                    {
                        Model = DeckLink.ReflectionHelpers.GetValueFromDescription < DeckLink.DeckLinkModel>(tr.StringResult);
                    }
                    else if (tr.Tag.Equals("capture_xoffset"))
                    {
                        CaptureXoffset = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("capture_yoffset"))
                    {
                        CaptureYoffset = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("capture_width"))
                    {
                        CaptureWidth = tr.IntResult;
                    }
                    else if (tr.Tag.Equals("capture_height"))
                    {
                        CaptureHeight = tr.IntResult;
                    }
                }
                else
                {
                    finished = true;
                }
            }
        }

        /// <summary>
        /// Static factory for the tag reader. Parameters[0] should be the SignSettingsData. If it
        /// is another type, ssd ends up null.
        /// </summary>
        public static object Load(TagReaderDataTypes Reader, object[] Parameters)
        {
            SignSettingsData s = Parameters[0] as SignSettingsData;
            DeckLinkDriverSettings lsv = new DeckLinkDriverSettings();
            lsv.Load(s, Reader);
            return lsv;
        }
        #endregion
    }
}
