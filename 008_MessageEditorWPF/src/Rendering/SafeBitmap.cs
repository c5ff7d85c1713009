/*
 * Holds raw pixel bytes together with the width and height they describe.
 */
using System.Drawing.Imaging;

namespace MessageEditor_WPF.Rendering
{
    public class SafeBitmap
    {
        public byte[] Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
