using System;
using EvlaRen;
using Xunit;

namespace Tests.EvlaRen
{
    /// <summary>
    /// OpenCL_V12 as 007's ScreenRakeDriver and DriverOutput drive it, run on this machine's OpenCL
    /// (pocl's CPU platform) through the OpenCL.Net stand-in.
    /// </summary>
    public class OpenCL_V12Tests
    {
        // The gamma 2.3 tables as 007's FrameHelper and ScreenRakeDriver.InitOpenCL build them.
        static readonly ushort[] g8to16 = new ushort[256];
        static readonly byte[] g16to8 = new byte[65536];

        static OpenCL_V12Tests()
        {
            for (int i = 0; i < 256; i++) { g8to16[i] = (ushort)(uint)(Math.Pow(i / 255.0, 2.3) * 65535); }
            for (int i = 0; i < g16to8.Length; i++)
            {
                int j = 255;
                while (g8to16[j] > i) { j--; }
                g16to8[i] = (byte)j;
            }
        }

        // 007 asks for a GPU on an NVIDIA or Intel platform; the stand-in's variables point it here.
        static OpenCL_V12 Create(int w, int h, int sw, int sh, uint[] lookup, bool vp)
        {
            System.Environment.SetEnvironmentVariable("OPENCL_NET_PLATFORM", "*Portable Computing Language*");
            System.Environment.SetEnvironmentVariable("OPENCL_NET_DEVICE_TYPE", "Cpu");
            try { return new OpenCL_V12(w, h, sw, sh, g8to16, g16to8, lookup, vp, "*NVIDIA*"); }
            finally
            {
                System.Environment.SetEnvironmentVariable("OPENCL_NET_PLATFORM", null);
                System.Environment.SetEnvironmentVariable("OPENCL_NET_DEVICE_TYPE", null);
            }
        }

        [Fact]
        public void VirtualPixel_GivesTheGammaAveragedQuadsThroughTheLookup()
        {
            int w = 3, h = 2;
            byte[] src = new byte[w * 2 * h * 2 * 4];
            new Random(5).NextBytes(src);
            uint[] lookup = new uint[w * h];
            for (int i = 0; i < lookup.Length; i++) { lookup[i] = (uint)(lookup.Length - 1 - i); }

            // Each sign pixel: red1 from the top-left 2x2 quad (the row and column before are
            // clamped at the edge), blue top-right, green bottom-left, red2 bottom-right; averaged in
            // 16-bit gamma, then placed by the lookup table.
            Func<int, int, int, int> p = (c, r, ch) => g8to16[src[(r * w * 2 + c) * 4 + ch]];
            byte[] vp = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int cx = 2 * x, cy = 2 * y, l = Math.Max(cx - 1, 0), t = Math.Max(cy - 1, 0), i = (y * w + x) * 4;
                    vp[i] = g16to8[(p(cx, cy, 2) + p(cx, t, 2) + p(l, t, 2) + p(l, cy, 2)) / 4];
                    vp[i + 1] = g16to8[(p(cx, cy, 1) + p(cx, cy + 1, 1) + p(l, cy + 1, 1) + p(l, cy, 1)) / 4];
                    vp[i + 2] = g16to8[(p(cx, cy, 0) + p(cx, t, 0) + p(cx + 1, t, 0) + p(cx + 1, cy, 0)) / 4];
                    vp[i + 3] = g16to8[(p(cx, cy, 2) + p(cx, cy + 1, 2) + p(cx + 1, cy + 1, 2) + p(cx + 1, cy, 2)) / 4];
                }
            }
            byte[] expected = new byte[vp.Length];
            for (int i = 0; i < lookup.Length; i++) { Array.Copy(vp, lookup[i] * 4, expected, i * 4, 4); }

            OpenCL_V12 cl = Create(w, h, w * 2, h * 2, lookup, true);
            byte[] result = new byte[w * h * 4];
            cl.Run(src, ref result);
            cl.Dispose();

            Assert.False(cl.IsResize);
            Assert.Equal(expected, result);
        }

        [Fact]
        public void ResizeWithoutVirtualPixel_GivesEachHalfItsColour()
        {
            // DriverOutput with virtual pixel off: a 2x source for a 4x3 sign; left half one
            // colour, right half another, so each sign pixel is its half's colour.
            int w = 4, h = 3;
            byte[] left = { 40, 80, 200, 255 }, right = { 250, 80, 10, 255 };
            byte[] src = new byte[w * 2 * h * 2 * 4];
            for (int i = 0; i < src.Length; i += 4) { Array.Copy((i / 4) % (w * 2) < w ? left : right, 0, src, i, 4); }
            uint[] lookup = new uint[w * h];
            for (int i = 0; i < lookup.Length; i++) { lookup[i] = (uint)i; }

            OpenCL_V12 cl = Create(w, h, w * 2, h * 2, lookup, false);
            byte[] result = new byte[w * h * 4];
            cl.Run(src, ref result);
            cl.Dispose();

            Assert.True(cl.IsResize);
            for (int i = 0; i < w * h; i++) { Assert.Equal(i % w < w / 2 ? left : right, new ArraySegment<byte>(result, i * 4, 4)); }
        }

        [Fact]
        public void OddSourceWithVirtualPixel_IsResized()
        {
            // A source one pixel wider and taller than twice the sign, in one colour, gives sign
            // pixels of its red, green, blue, red.
            int w = 4, h = 3;
            byte[] src = new byte[(w * 2 + 1) * (h * 2 + 1) * 4];
            for (int i = 0; i < src.Length; i += 4) { Array.Copy(new byte[] { 40, 80, 200, 255 }, 0, src, i, 4); }
            uint[] lookup = new uint[w * h];
            for (int i = 0; i < lookup.Length; i++) { lookup[i] = (uint)i; }

            OpenCL_V12 cl = Create(w, h, w * 2 + 1, h * 2 + 1, lookup, true);
            byte[] result = new byte[w * h * 4];
            cl.Run(src, ref result);
            cl.Dispose();

            Assert.True(cl.IsResize);
            // Linear sampling may round a level down by one.
            byte[] rgbr = { 200, 80, 40, 200 };
            for (int i = 0; i < result.Length; i++) { Assert.InRange(result[i], rgbr[i % 4] - 1, rgbr[i % 4]); }
        }
    }
}
