/*
 * Describes a 16×16 LED board whose AllPixels list is generated right to left. The constructor
 * sets its values and position, then walks a 4×4 grid of row sets with x counting down.
 */
namespace FrameControl.Networking.Thunderbolt.Layout.ledboards {

    using FrameControl.Networking.Thunderbolt.Layout;

    public class FTILE_LM_P20 : LEDBoard {

        public FTILE_LM_P20(int x, int y) {
            DriverZones = 16;
            PixelsPerPass = 1;
            PixelWidth = 16;
            PixelHeight = 16;

            X = x;
            Y = y;
            BytesPerPixel = 3;
            BoardType = "FTILE_LM_P20";

            CreatePixels();
        }

        public override LEDBoard GetBoard(int x, int y) {
            FTILE_LM_P20 newBoard = new FTILE_LM_P20(x, y);
            return newBoard;
        }
        
        private void CreatePixels() {
            int x = 3;

            for (int y = 0; y < 4; y++) {
                // This loop has no initializer, so the reset to 3 below is what lets each later y
                // run its x values again. Without it only y 0 would add pixels.
                for (; x >= 0; x--) {
                    CreatePixelRowSet(x, y);
                }
                x = 3;
            }
        }

        /// <summary>
        /// 16 calls × 16 pixels cover 256 positions. For example, call (3, 0) adds (15,12),
        /// (11,12), (7,12) and (3,12), then the same columns at y 8, 4 and 0.
        /// </summary>
        private void CreatePixelRowSet(int x, int y) {
            AllPixels.Add(new LEDPixel(x + 12, y + 12));
            AllPixels.Add(new LEDPixel(x + 8, y + 12));
            AllPixels.Add(new LEDPixel(x + 4, y + 12));
            AllPixels.Add(new LEDPixel(x + 0, y + 12));
            AllPixels.Add(new LEDPixel(x + 12, y + 8));
            AllPixels.Add(new LEDPixel(x + 8, y + 8));
            AllPixels.Add(new LEDPixel(x + 4, y + 8));
            AllPixels.Add(new LEDPixel(x + 0, y + 8));
            AllPixels.Add(new LEDPixel(x + 12, y + 4));
            AllPixels.Add(new LEDPixel(x + 8, y + 4));
            AllPixels.Add(new LEDPixel(x + 4, y + 4));
            AllPixels.Add(new LEDPixel(x + 0, y + 4));
            AllPixels.Add(new LEDPixel(x + 12, y + 0));
            AllPixels.Add(new LEDPixel(x + 8, y + 0));
            AllPixels.Add(new LEDPixel(x + 4, y + 0));
            AllPixels.Add(new LEDPixel(x + 0, y + 0));            
        }
    }
}
