/*
 * Describes a 20×20 LED board. The constructor sets its driver, size and position values, then
 * fills AllPixels with board-relative coordinates from a 4×4 grid of row sets. GetBoard makes a
 * new board of the same kind at another position.
 */
namespace FrameControl.Networking.Thunderbolt.Layout.ledboards {

    using FrameControl.Networking.Thunderbolt.Layout;

    /// <summary>
    /// Defines an FTILE Large Matrix P16 board
    /// </summary>
    public class FTILE_LM_P16 : LEDBoard {

        public FTILE_LM_P16(int x, int y) {
            DriverZones = 25;
            PixelsPerPass = 1;
            PixelWidth = 20;
            PixelHeight = 20;

            X = x;
            Y = y;
            BytesPerPixel = 3;
            BoardType = "FTILE_LM_P16";

            CreatePixels();
        }

        public override LEDBoard GetBoard(int x, int y) {
            FTILE_LM_P16 newBoard = new FTILE_LM_P16(x, y);
            return newBoard;
        }       

        private void CreatePixels() {
            int x = 0;

            // 4 × 4 calls × 25 pixels give 400 pixels, one for each position of the 20×20 grid.
            // The offsets 0–3 plus steps of 4 reach every column and row from 0 to 19 exactly
            // once.
            for (int y = 0; y < 4; y++) {
                for (x = 0; x < 4; x++) {
                    CreatePixelRowSet(x, y);
                }
                x = 0;
            }
        }

        /// <summary>
        /// Adds a 5×5 block with points 4 apart, starting with the y + 16 row. Example: call (1, 2)
        /// adds (1,18), (5,18), (9,18), (13,18) and (17,18), then the same columns at y 14, 10, 6
        /// and 2.
        /// </summary>
        private void CreatePixelRowSet(int x, int y) {
            AllPixels.Add(new LEDPixel(x + 0, y + 16));
            AllPixels.Add(new LEDPixel(x + 4, y + 16));
            AllPixels.Add(new LEDPixel(x + 8, y + 16));
            AllPixels.Add(new LEDPixel(x + 12, y + 16));
            AllPixels.Add(new LEDPixel(x + 16, y + 16));
            AllPixels.Add(new LEDPixel(x + 0, y + 12));
            AllPixels.Add(new LEDPixel(x + 4, y + 12));
            AllPixels.Add(new LEDPixel(x + 8, y + 12));
            AllPixels.Add(new LEDPixel(x + 12, y + 12));
            AllPixels.Add(new LEDPixel(x + 16, y + 12));
            AllPixels.Add(new LEDPixel(x + 0, y + 8));
            AllPixels.Add(new LEDPixel(x + 4, y + 8));
            AllPixels.Add(new LEDPixel(x + 8, y + 8));
            AllPixels.Add(new LEDPixel(x + 12, y + 8));
            AllPixels.Add(new LEDPixel(x + 16, y + 8));
            AllPixels.Add(new LEDPixel(x + 0, y + 4));
            AllPixels.Add(new LEDPixel(x + 4, y + 4));
            AllPixels.Add(new LEDPixel(x + 8, y + 4));
            AllPixels.Add(new LEDPixel(x + 12, y + 4));
            AllPixels.Add(new LEDPixel(x + 16, y + 4));
            AllPixels.Add(new LEDPixel(x + 0, y + 0));
            AllPixels.Add(new LEDPixel(x + 4, y + 0));
            AllPixels.Add(new LEDPixel(x + 8, y + 0));
            AllPixels.Add(new LEDPixel(x + 12, y + 0));
            AllPixels.Add(new LEDPixel(x + 16, y + 0));
        }
    }
}
