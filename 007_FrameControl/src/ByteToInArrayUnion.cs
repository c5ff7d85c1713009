/*
 * Overlays three array fields at offset zero so one array object can be read as bytes, uints or
 * ints.
 */
using System.Runtime.InteropServices;

namespace FrameControl
{
    [StructLayout(LayoutKind.Explicit)]
    public struct ByteToInArrayUnion
    {
        [FieldOffset(0)]
        public byte[] bytes;

        [FieldOffset(0)]
        public uint[] ints;

        [FieldOffset(0)]
        public int[] Ints;
    }
}
