/*
 * Describes an LED board whose 128-entry pixel order is written out entry by entry. The
 * constructor sets driver zones, pixels per pass, size, bytes per pixel and position. CreatePixels
 * then lists every coordinate with x from 0 to 7 and y from 0 to 15 exactly once, in a fixed
 * interleaved order.
 */
namespace FrameControl.Networking.Thunderbolt.Layout.ledboards {

    using FrameControl.Networking.Thunderbolt.Layout;

    public class P20DPD_X : LEDBoard{

        /// <summary>
        /// Uses the same zone, pass, size and byte values as FTILE_R_P16; only the pixel list
        /// differs.
        /// </summary>
        public P20DPD_X(int x, int y) {
            DriverZones = 8;
            PixelsPerPass = 2;
            PixelWidth = 16;
            PixelHeight = 8;
            
            X = x;
            Y = y;
            BytesPerPixel = 4;

            // Pixel coordinates are board-relative; X and Y are not added to them.
            CreatePixels();
        }

        /// <summary>
        /// The list is four blocks of 32 entries, one per column pair (0,4), (1,5), (2,6) and
        /// (3,7). Inside a block the y values run 3, 7, 11, 15, then 2, 6, 10, 14, then 1, 5, 9,
        /// 13, then 0, 4, 8, 12. Each y appears as two consecutive entries, lower column first.
        /// </summary>
        private void CreatePixels() {
            // The first block covers columns 0 and 4 and starts with the rows where y mod 4 = 3.
            AllPixels.Add(new LEDPixel(0, 3));
            AllPixels.Add(new LEDPixel(4, 3));
            AllPixels.Add(new LEDPixel(0, 7));
            AllPixels.Add(new LEDPixel(4, 7));
            AllPixels.Add(new LEDPixel(0, 11));
            AllPixels.Add(new LEDPixel(4, 11));
            AllPixels.Add(new LEDPixel(0, 15));
            AllPixels.Add(new LEDPixel(4, 15));
            // Rows with y mod 4 = 2 follow. For instance, entry 10 is (0,6) and entry 11 is (4,6).
            AllPixels.Add(new LEDPixel(0, 2));
            AllPixels.Add(new LEDPixel(4, 2));
            AllPixels.Add(new LEDPixel(0, 6));
            AllPixels.Add(new LEDPixel(4, 6));
            AllPixels.Add(new LEDPixel(0, 10));
            AllPixels.Add(new LEDPixel(4, 10));
            AllPixels.Add(new LEDPixel(0, 14));
            AllPixels.Add(new LEDPixel(4, 14));
            // Then come rows with y mod 4 = 1, starting at entry 16 with (0,1).
            AllPixels.Add(new LEDPixel(0, 1));
            AllPixels.Add(new LEDPixel(4, 1));
            AllPixels.Add(new LEDPixel(0, 5));
            AllPixels.Add(new LEDPixel(4, 5));
            AllPixels.Add(new LEDPixel(0, 9));
            AllPixels.Add(new LEDPixel(4, 9));
            AllPixels.Add(new LEDPixel(0, 13));
            AllPixels.Add(new LEDPixel(4, 13));
            // Rows with y mod 4 = 0 close the first block at entry 31.
            AllPixels.Add(new LEDPixel(0, 0));
            AllPixels.Add(new LEDPixel(4, 0));
            AllPixels.Add(new LEDPixel(0, 4));
            AllPixels.Add(new LEDPixel(4, 4));
            AllPixels.Add(new LEDPixel(0, 8));
            AllPixels.Add(new LEDPixel(4, 8));
            AllPixels.Add(new LEDPixel(0, 12));
            AllPixels.Add(new LEDPixel(4, 12));
            // The second block covers columns 1 and 5, entries 32–63. Each entry is the matching
            // first-block entry with x increased by 1, so entry 32 is (1,3) against entry 0 at
            // (0,3).
            AllPixels.Add(new LEDPixel(1, 3));
            AllPixels.Add(new LEDPixel(5, 3));
            AllPixels.Add(new LEDPixel(1, 7));
            AllPixels.Add(new LEDPixel(5, 7));
            AllPixels.Add(new LEDPixel(1, 11));
            AllPixels.Add(new LEDPixel(5, 11));
            AllPixels.Add(new LEDPixel(1, 15));
            AllPixels.Add(new LEDPixel(5, 15));
            AllPixels.Add(new LEDPixel(1, 2));
            AllPixels.Add(new LEDPixel(5, 2));
            AllPixels.Add(new LEDPixel(1, 6));
            AllPixels.Add(new LEDPixel(5, 6));
            AllPixels.Add(new LEDPixel(1, 10));
            AllPixels.Add(new LEDPixel(5, 10));
            AllPixels.Add(new LEDPixel(1, 14));
            AllPixels.Add(new LEDPixel(5, 14));
            AllPixels.Add(new LEDPixel(1, 1));
            AllPixels.Add(new LEDPixel(5, 1));
            AllPixels.Add(new LEDPixel(1, 5));
            AllPixels.Add(new LEDPixel(5, 5));
            AllPixels.Add(new LEDPixel(1, 9));
            AllPixels.Add(new LEDPixel(5, 9));
            AllPixels.Add(new LEDPixel(1, 13));
            AllPixels.Add(new LEDPixel(5, 13));
            AllPixels.Add(new LEDPixel(1, 0));
            AllPixels.Add(new LEDPixel(5, 0));
            AllPixels.Add(new LEDPixel(1, 4));
            AllPixels.Add(new LEDPixel(5, 4));
            AllPixels.Add(new LEDPixel(1, 8));
            AllPixels.Add(new LEDPixel(5, 8));
            AllPixels.Add(new LEDPixel(1, 12));
            AllPixels.Add(new LEDPixel(5, 12));
            // The third block covers columns 2 and 6, entries 64–95, with x 2 higher than in the
            // first block: entry 64 is (2,3).
            AllPixels.Add(new LEDPixel(2, 3));
            AllPixels.Add(new LEDPixel(6, 3));
            AllPixels.Add(new LEDPixel(2, 7));
            AllPixels.Add(new LEDPixel(6, 7));
            AllPixels.Add(new LEDPixel(2, 11));
            AllPixels.Add(new LEDPixel(6, 11));
            AllPixels.Add(new LEDPixel(2, 15));
            AllPixels.Add(new LEDPixel(6, 15));
            AllPixels.Add(new LEDPixel(2, 2));
            AllPixels.Add(new LEDPixel(6, 2));
            AllPixels.Add(new LEDPixel(2, 6));
            AllPixels.Add(new LEDPixel(6, 6));
            AllPixels.Add(new LEDPixel(2, 10));
            AllPixels.Add(new LEDPixel(6, 10));
            AllPixels.Add(new LEDPixel(2, 14));
            AllPixels.Add(new LEDPixel(6, 14));
            AllPixels.Add(new LEDPixel(2, 1));
            AllPixels.Add(new LEDPixel(6, 1));
            AllPixels.Add(new LEDPixel(2, 5));
            AllPixels.Add(new LEDPixel(6, 5));
            AllPixels.Add(new LEDPixel(2, 9));
            AllPixels.Add(new LEDPixel(6, 9));
            AllPixels.Add(new LEDPixel(2, 13));
            AllPixels.Add(new LEDPixel(6, 13));
            AllPixels.Add(new LEDPixel(2, 0));
            AllPixels.Add(new LEDPixel(6, 0));
            AllPixels.Add(new LEDPixel(2, 4));
            AllPixels.Add(new LEDPixel(6, 4));
            AllPixels.Add(new LEDPixel(2, 8));
            AllPixels.Add(new LEDPixel(6, 8));
            AllPixels.Add(new LEDPixel(2, 12));
            AllPixels.Add(new LEDPixel(6, 12));
            // The fourth block covers columns 3 and 7, entries 96–127, starting with (3,3) at
            // entry 96.
            AllPixels.Add(new LEDPixel(3, 3));
            AllPixels.Add(new LEDPixel(7, 3));
            AllPixels.Add(new LEDPixel(3, 7));
            AllPixels.Add(new LEDPixel(7, 7));
            AllPixels.Add(new LEDPixel(3, 11));
            AllPixels.Add(new LEDPixel(7, 11));
            AllPixels.Add(new LEDPixel(3, 15));
            AllPixels.Add(new LEDPixel(7, 15));
            AllPixels.Add(new LEDPixel(3, 2));
            AllPixels.Add(new LEDPixel(7, 2));
            AllPixels.Add(new LEDPixel(3, 6));
            AllPixels.Add(new LEDPixel(7, 6));
            AllPixels.Add(new LEDPixel(3, 10));
            AllPixels.Add(new LEDPixel(7, 10));
            AllPixels.Add(new LEDPixel(3, 14));
            AllPixels.Add(new LEDPixel(7, 14));
            AllPixels.Add(new LEDPixel(3, 1));
            AllPixels.Add(new LEDPixel(7, 1));
            AllPixels.Add(new LEDPixel(3, 5));
            AllPixels.Add(new LEDPixel(7, 5));
            AllPixels.Add(new LEDPixel(3, 9));
            AllPixels.Add(new LEDPixel(7, 9));
            AllPixels.Add(new LEDPixel(3, 13));
            AllPixels.Add(new LEDPixel(7, 13));
            // This is the last row group of the final block, and (7,12) is entry 127.
            AllPixels.Add(new LEDPixel(3, 0));
            AllPixels.Add(new LEDPixel(7, 0));
            AllPixels.Add(new LEDPixel(3, 4));
            AllPixels.Add(new LEDPixel(7, 4));
            AllPixels.Add(new LEDPixel(3, 8));
            AllPixels.Add(new LEDPixel(7, 8));
            AllPixels.Add(new LEDPixel(3, 12));
            AllPixels.Add(new LEDPixel(7, 12));
        }
    }
}
