namespace FrameControl.Timing.PostProcess
{
    /// <summary>
    /// A frame of Width x Height 32-bit pixels that a driver hands down its post-process chain.
    /// </summary>
    public class ThunderboltBuffer
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public byte[] Data { get; private set; }

        public ThunderboltBuffer(int width, int height)
        {
            Width = width;
            Height = height;
            Data = new byte[width * height * 4];
        }
    }
}
