/*
 * Describes an LED board by its driver zones, pixels per pass, size, bytes per pixel and position,
 * then fills AllPixels from a 4×4 grid of row sets.
 */
namespace FrameControl.Networking.Thunderbolt.Layout.ledboards {

    using FrameControl.Networking.Thunderbolt.Layout;

    public class FTILE_R_P16 : LEDBoard {

        public FTILE_R_P16(int x, int y) {
            DriverZones = 8;
            PixelsPerPass = 2;
            PixelWidth = 16;
            PixelHeight = 8;
            
            X = x;
            Y = y;
            BytesPerPixel = 4;

            // Coordinates are board-relative; X and Y are stored but not added.
            CreatePixels();
        }
       
        private void CreatePixels() {
            int x = 0;

            // 16 calls of 25 pixels each give 400 pixels, with x and y each ranging over 0–19 and
            // every pair appearing once.
            for (int y = 0; y < 4; y++) {
                for (x = 0; x < 4; x++) {
                    CreatePixelRowSet(x, y);
                }
                x = 0;
            }
        }

        /// <summary>
        /// Each call lays down five rows 4 apart, y + 16 first and y + 0 last, each with x offsets
        /// 0, 4, 8, 12 and 16. Example: call (0, 0) starts with (0,16), (4,16), (8,16), (12,16) and
        /// (16,16) and ends with (16,0).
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
