/*
 * Checks every name returned by GetTransitionList. Each transition runs from a solid red picture
 * to a solid blue one, must finish within 1000 frames and must end fully blue, except "None",
 * which must produce no frames at all. A second test runs "Building Blocks" on a square 24 x 24
 * frame.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Transitions;
using Xunit;

namespace Tests.Transitions
{
    public class TransitionTests
    {
        /// <summary>
        /// Each transition name becomes one case of the theory below.
        /// </summary>
        public static IEnumerable<object[]> Names()
        {
            return new Transition().GetTransitionList().Select(n => new object[] { n });
        }

        static Bitmap Solid(Size size, Color color)
        {
            Bitmap bm = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(bm))
                g.Clear(color);
            return bm;
        }

        [Theory]
        [MemberData(nameof(Names))]
        public void TransitionEndsOnTheNextPicture(string name)
        {
            Transition t = new Transition();
            // A value inside each setting's range: mid-slider, or a middle entry of a list.
            int[] v = t.GetParameters(name).Select(p => (p.Min() + p.Max()) / 2).Concat(new int[3]).ToArray();
            Size size = new Size(24, 12);
            t.CreateTransition(name, size, v[0], v[1], v[2]);
            Bitmap prev = Solid(size, Color.Red), next = Solid(size, Color.Blue);
            int frames = 0;
            // The 1000-frame cap stops a transition that never ends, and reaching the cap fails
            // the InRange check below.
            while (frames < 1000 && t.CalculateNextFrame(next, prev))
                frames++;
            if (name == "None")
            {
                Assert.Equal(0, frames);
                return;
            }
            Assert.InRange(frames, 1, 999);
            Bitmap last = t.GetFrame();
            for (int x = 0; x < size.Width; x++)
                for (int y = 0; y < size.Height; y++)
                    Assert.Equal(Color.Blue.ToArgb(), last.GetPixel(x, y).ToArgb());
        }

        // Small blocks on a square frame: the frame is 24 blocks high, taller than the piece table.
        [Fact]
        public void BuildingBlocksRunsOnASquareFrame()
        {
            Transition t = new Transition();
            Size size = new Size(24, 24);
            t.CreateTransition("Building Blocks", size, 3, 2, 0);
            Bitmap prev = Solid(size, Color.Red), next = Solid(size, Color.Blue);
            int frames = 0;
            while (frames < 1000 && t.CalculateNextFrame(next, prev))
                frames++;
            Assert.InRange(frames, 1, 999);
            // Only the centre pixel is checked, as a sign that the last frame has reached the next
            // picture.
            Assert.Equal(Color.Blue.ToArgb(), t.GetFrame().GetPixel(12, 12).ToArgb());
        }
    }
}
