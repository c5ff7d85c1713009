/*
 * Base for every transition: bmWaiting holds the current output frame and bDone marks completion,
 * while callers pass the next and previous pictures to CalculateNextFrame and fetch a frame with
 * GetFrame when it returns true.
 */
using System.Drawing;

namespace Transitions
{
    internal class BaseTransition
    {
        protected Bitmap bmWaiting;
        protected const double RATIO = 0.01098;
        protected bool bDone = false;
        protected BaseTransition()
        {
        }

        /// <summary>
        /// Cuts straight to the next picture: the first call stores a copy and returns true, and
        /// every later call returns false.
        /// </summary>
        public virtual bool  CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap tmpNextFrame = new Bitmap(NextFrame);
            Bitmap tmpPrevFrame = new Bitmap(PrevFrame);
            bool redraw = false;

            if (!bDone)
            {
                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }

                bmWaiting = new Bitmap(tmpNextFrame);
                bDone = true;
                redraw = true;
            }

            if (tmpNextFrame != null)
                tmpNextFrame.Dispose();

            if (tmpPrevFrame != null)
                tmpPrevFrame.Dispose();

            return redraw;
        }

        public virtual Bitmap GetFrame()
        {
            // Returns a new copy for the caller to dispose; bmWaiting is null until
            // CalculateNextFrame has run.
            return new Bitmap(bmWaiting);
        }

        public virtual int GetFrameCount()
        {
            return 0;
        }

        public virtual void dispose()
        {
            if (bmWaiting != null)
            {
                bmWaiting.Dispose();
                bmWaiting = null;
            }
        }
    }
}
