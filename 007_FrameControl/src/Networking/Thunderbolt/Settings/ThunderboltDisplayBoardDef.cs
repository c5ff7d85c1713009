/*
 * Describes one LED board type: its driver chip, its pixel colour order and its model, with the
 * pixel size taken from a board object built for that model. A new instance starts as an
 * FTILE_LM_P16 board with RGB layout. The tag-reading constructor replaces these values as tags
 * arrive, until it reaches the closing led_board_def tag. Save writes width, height, driver,
 * layout and model tags in a form the reader accepts again.
 */
using System;
using FileInterface;
using FrameControl.Networking.Thunderbolt.Layout;
using FrameControl.Networking.Thunderbolt.Layout.ledboards;

namespace FrameControl.Networking.Thunderbolt.Settings {
    public class ThunderboltDisplayBoardDef : IThunderboltSave {
        /// <summary>
        /// Width and height are not stored; they are read from the board object, so they change
        /// only when a model tag replaces LEDBoard.
        /// </summary>
        public int PixelWidth {
            get { return LEDBoard.PixelWidth; }
        }
        public int PixelHeight {
            get { return LEDBoard.PixelHeight; }
        }

        private ThunderboltDrivers _Driver = ThunderboltDrivers.TI59482;
        public ThunderboltDrivers Driver {
            get { return _Driver; }
            set { _Driver = value; }
        }

        public ThunderboltPixelLayout PixelLayout { get; set; }
        public string Model { get; set; }
        public LEDBoard LEDBoard { get; private set; }
        private EasyLogger EasyLogger;

        public ThunderboltDisplayBoardDef(EasyLogger EasyLogger = null) {
            this.EasyLogger = EasyLogger;
            PixelLayout = ThunderboltPixelLayout.RGB;
            LEDBoard = new FTILE_LM_P16(0, 0); // Default
            Model = "FTILE_LM_P16";
        }

        public ThunderboltDisplayBoardDef(dynamic data, EasyLogger EasyLogger = null) : this(EasyLogger) {
        }

        public ThunderboltDisplayBoardDef(TagReaderDataTypes Reader, out Exception Error, EasyLogger EasyLogger = null) : this(EasyLogger) {
            string lastTagRead = "No Tags Read...";
            Error = null;
            // Reading stops at end of input, at an invalid result, or at the closing led_board_def
            // tag.
            while (Reader.ReadNextTag() && Reader.Results.ResultValid && Reader.Results.Tag != EndElementName) {
                lastTagRead = Reader.Results.Tag;
                switch (lastTagRead) {
                    // Saved width and height tags are skipped on read because both values follow
                    // from the board model.
                    case "led_board_pixel_width": break;
                    case "led_board_pixel_height": break;
                    case "led_board_driver": Enum.TryParse<ThunderboltDrivers>(Reader.Results.StringResult, out _Driver); break;
                    case "led_board_pixel_layout":
                        ThunderboltPixelLayout TempPixelLayout;
                        Enum.TryParse<ThunderboltPixelLayout>(Reader.Results.StringResult, out TempPixelLayout);
                        PixelLayout = TempPixelLayout;
                        break;
                    case "led_board_model":
                        Model = Reader.Results.StringResult;
                        // Only FTILE_LM_P20 and FTILE_LM_P10 are matched exactly. Any other model
                        // name falls through to P16, and Model is overwritten to match, so a file
                        // naming an unknown model saves back as FTILE_LM_P16.
                        if (Model.Equals("FTILE_LM_P20")) { LEDBoard = new FTILE_LM_P20(0, 0); Model = "FTILE_LM_P20"; break; }
                        if (Model.Equals("FTILE_LM_P10")) { LEDBoard = new FTILE_LM_P10(0, 0); Model = "FTILE_LM_P10"; break; }
                        LEDBoard = new FTILE_LM_P16(0, 0); Model = "FTILE_LM_P16"; break;

                    default:
                        if (EasyLogger != null) EasyLogger.AddVerboseMessage("Warning: Unsupported tag <" + lastTagRead + "> in '" + ElementName + "'. (.NET Type: " + GetType().ToString() + ")");
                        break;
                }
                };
            // If the loop ended on an invalid result, the error names the last tag that was read
            // successfully.
            if (Error == null && Reader.Results != null && !Reader.Results.ResultValid)
                Error = new Exception("There was an error trying to read settings for '" + ElementName + "'. Last good tag read was: '" + lastTagRead + "'.");
        }

        public string ElementName {
            get { return "led_board_def"; }
        }
        public string EndElementName {
            get { return "/led_board_def"; }
        }
        /// <summary>
        /// Width and height are written for completeness even though the reader ignores them on
        /// load.
        /// </summary>
        public void Save(TagReader tgLocal) {
            tgLocal.SaveTagRoot(ElementName, true);
            tgLocal.SaveTag("led_board_pixel_width", PixelWidth.ToString());
            tgLocal.SaveTag("led_board_pixel_height", PixelHeight.ToString());
            tgLocal.SaveTag("led_board_driver", _Driver.ToString());
            tgLocal.SaveTag("led_board_pixel_layout", PixelLayout.ToString());
            tgLocal.SaveTag("led_board_model", Model);
            tgLocal.SaveTagRoot(ElementName, false);
        }

    }
}
