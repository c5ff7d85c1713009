/*
 * Describes a 32×32 LED tile. The constructor sets its scan, driver and size values and its
 * position, then builds AllPixels in the order the nested loops over the RowCoord table generate.
 * GetBoard creates a fresh tile of the same kind at another position.
 */
namespace FrameControl.Networking.Thunderbolt.Layout.ledboards {

    using FrameControl.Networking.Thunderbolt.Layout;

    /// <summary>
    /// Defines a single 32x32 FTILE LM P10
    /// </summary>
    public class FTILE_LM_P10 : LEDBoard {

        /// <summary>
        /// Each of the 8 scan lines maps to a distinct base y from 0 to 7.
        /// </summary>
        private int[] RowCoord;

        public FTILE_LM_P10(int x, int y) {

            /*
             * tile rowcords
             * physical scan line -> pixel y coordinate
             * 0 -> 0
             * 1 -> 4
             * 2 -> 1
             * 3 -> 5
             * 4 -> 2
             * 5 -> 6
             * 6 -> 3
             * 7 -> 7
             */

            RowCoord = new int[8];
            RowCoord[0] = 0;
            RowCoord[1] = 4;
            RowCoord[2] = 1;
            RowCoord[3] = 5;
            RowCoord[4] = 2;
            RowCoord[5] = 6;
            RowCoord[6] = 3;
            RowCoord[7] = 7;

            MUXScanlines = 4;
            DriverZones = 16;
            PixelsPerPass = 1;
            PixelWidth = 32;
            PixelHeight = 32;

            X = x;
            Y = y;
            BytesPerPixel = 3;
            BoardType = "FTILE_LM_P10";

            // Runs last because CreatePixels reads RowCoord.
            CreatePixels();
        }

        /// <summary>
        /// Returns a new board at (x, y) and leaves this instance unchanged.
        /// </summary>
        public override LEDBoard GetBoard(int x, int y) {
            FTILE_LM_P10 newBoard = new FTILE_LM_P10(x, y);
            return newBoard;
        }

        private void CreatePixels() {
            int x = 0;

            // 8 RowCoord entries × 8 x values × 16 pixels per call give 1024 pixels, one for each
            // position of the 32×32 grid. Example: the first call, x 0 with RowCoord[0] = 0, adds
            // (0,24), (8,24), (16,24) and (24,24), then the same x values at y 16, 8 and 0. The
            // ninth call moves to RowCoord[1] = 4.
            for (int y = 0; y < RowCoord.Length; y++) {
                for (x = 0; x < 8; x++) {
                    CreatePixelRowSet(x, RowCoord[y]);
                }
                x = 0;
            }
        }

        private void CreatePixelRowSet(int x, int y) {
            // Coordinates are relative to the board; X and Y are not added.
            AllPixels.Add(new LEDPixel(x + 0, y + 24));
            AllPixels.Add(new LEDPixel(x + 8, y + 24));
            AllPixels.Add(new LEDPixel(x + 16, y + 24));
            AllPixels.Add(new LEDPixel(x + 24, y + 24));
            AllPixels.Add(new LEDPixel(x + 0, y + 16));
            AllPixels.Add(new LEDPixel(x + 8, y + 16));
            AllPixels.Add(new LEDPixel(x + 16, y + 16));
            AllPixels.Add(new LEDPixel(x + 24, y + 16));
            AllPixels.Add(new LEDPixel(x + 0, y + 8));
            AllPixels.Add(new LEDPixel(x + 8, y + 8));
            AllPixels.Add(new LEDPixel(x + 16, y + 8));
            AllPixels.Add(new LEDPixel(x + 24, y + 8));
            AllPixels.Add(new LEDPixel(x + 0, y + 0));
            AllPixels.Add(new LEDPixel(x + 8, y + 0));
            AllPixels.Add(new LEDPixel(x + 16, y + 0));
            AllPixels.Add(new LEDPixel(x + 24, y + 0));
        }
    }
}
