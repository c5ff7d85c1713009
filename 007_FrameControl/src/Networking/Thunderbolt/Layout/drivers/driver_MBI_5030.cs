/*
 * Describes the MBI5030 LED driver to the layout code as 16 pixels with a fixed PixelOrder table.
 */
namespace FrameControl.Networking.Thunderbolt.Layout.drivers {
    /// <summary>
    /// Defines an MBI5030 driver.
    /// </summary>
    public class driver_MBI_5030 : LEDDriver {

        public driver_MBI_5030() {
            PixelCount = 16;
            // PixelOrder is sized from PixelCount, so PixelCount must be set first.
            PixelOrder = new int[PixelCount];
            int pixelIndex = 0;

            // C# evaluates the array index before the right side, so each line stores the already
            // incremented index: PixelOrder[0] = 1, PixelOrder[1] = 2, and so on up to
            // PixelOrder[15] = 16.
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
            PixelOrder[pixelIndex++] = pixelIndex;
        }
    }
}
