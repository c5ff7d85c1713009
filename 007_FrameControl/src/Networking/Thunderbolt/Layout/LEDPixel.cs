namespace FrameControl.Networking.Thunderbolt.Layout
{
    /// <summary>
    /// One LED of a board, at X, Y on the board. Pos is the face-map value at that spot, i.e. the
    /// pixel's index in the face, once GetPos has read it from the board's raster map.
    /// </summary>
    public class LEDPixel
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public uint Pos { get; private set; }

        public LEDPixel(int x, int y)
        {
            X = x;
            Y = y;
        }

        public void GetPos(VPBitmap RasterPixelMap)
        {
            Pos = (uint)RasterPixelMap.GetPixelValue(X, Y);
        }
    }
}
