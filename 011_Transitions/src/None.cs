/*
 * Shows no transition: CalculateNextFrame always reports nothing to redraw and GetFrame returns
 * null, so callers never get a frame.
 */
using System.Drawing;

namespace Transitions
{
     class None : BaseTransition
    {
        public None() : base()
        {
        }

        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            return false;
        }

        public override  Bitmap GetFrame()
        {
            return null;
        }

        public override int GetFrameCount()
        {
            return 0;
        }

        public override void dispose()
        {
            if (bmWaiting != null) bmWaiting.Dispose();
        }
    }
}
