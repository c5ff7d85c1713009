/*
 * Splits the frame into iControl equal slats and grows a strip of the next picture inside each one
 * until it fills the slat. iDegree sets the direction: 0 grows rightward from each slat's left
 * edge, 1 upward from its bottom, 2 leftward from its right edge, 3 downward from its top. Each
 * call rebuilds bmWaiting from the previous picture and paints strips sized by the step amount
 * times the call count.
 */
using System.Drawing;

namespace Transitions
{
    class Blinds : BaseTransition
    {
        int iSpeed, iControl, iIteration;
        float dhMoveAmount, dvMoveAmount;
        float dhDistance, dvDistance;
        bool bLastFrame;
        int iDegree;

        /// <summary>
        /// Leaves every setting at zero, so the first call meets the direction-0 finishing test (0
        /// ≥ 0) and shows the next picture.
        /// </summary>
        public Blinds() : base()
        {
        }

        public Blinds(Size FrameSize, int getSpeed, int getControl,int getDegree)
            : base()
        {
            iIteration = 0;
            iSpeed = getSpeed;
            iControl = getControl;
            iDegree = getDegree;
            dhDistance = (float)FrameSize.Width / (float)getControl;
            dvDistance = (float)FrameSize.Height / (float)getControl;
            // The slat fills when iIteration × iSpeed × RATIO reaches 1, so the call count depends
            // only on speed; e.g. speed 1 finishes on call 92 for any frame size or slat count.
            dhMoveAmount = dhDistance * (iSpeed * (float)RATIO);
            dvMoveAmount = dvDistance * (iSpeed * (float)RATIO);
            bLastFrame = false;
        }


        public override  bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap tmpNextFrame = new Bitmap(NextFrame);
            Bitmap tmpPrevFrame = new Bitmap(PrevFrame);
            bool redraw = false;
            Graphics g;
            Brush brush;
            int i;

            if (!bDone)
            {
                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }

                bmWaiting = new Bitmap(tmpPrevFrame);

                g = Graphics.FromImage(bmWaiting);
                brush = new TextureBrush(tmpNextFrame);

                // Strips are painted before iIteration is incremented, so the first call draws
                // zero-size strips and shows the previous picture unchanged. If iDegree is outside
                // 0 to 3, nothing is painted and bDone stays false.
                if (iDegree == 0)
                {
                    for (i = 0; i < iControl; i++)
                        g.FillRectangle(brush, dhDistance * i, 0, 
                            dhMoveAmount * iIteration, bmWaiting.Height);

                    iIteration++;

                    if (dhMoveAmount*iIteration >= dhDistance)
                    { 
                        bDone = true;
                        bLastFrame = true;
                    }
                }
                else if (iDegree == 1)
                {
                    // Each strip ends at its slat's bottom edge, dvDistance × (i + 1), and extends
                    // upward.
                    for (i = 0; i < iControl; i++)
                        g.FillRectangle(brush, 0, dvDistance * (i + 1) - dvMoveAmount*iIteration,
                            bmWaiting.Width, dvMoveAmount * iIteration);

                    iIteration++;

                    if (dvMoveAmount * iIteration >= dvDistance)
                    {
                        bDone = true;
                        bLastFrame = true;
                    }
                }
                else if (iDegree == 2)
                {
                    for (i = 0; i < iControl; i++)
                        g.FillRectangle(brush,
                            dhDistance * (i + 1) - dhMoveAmount * iIteration, 
                            0, dhMoveAmount * iIteration, bmWaiting.Height);

                    iIteration++;

                    if (dhMoveAmount * iIteration >= dhDistance) 
                    {
                        bDone = true;
                        bLastFrame = true;
                    } 
                }
                else if (iDegree == 3)
                {
                    for (i = 0; i < iControl; i++)
                        g.FillRectangle(brush, 0, dvDistance * i, 
                            bmWaiting.Width, dvMoveAmount * iIteration);

                    iIteration++;

                    if (dvMoveAmount * iIteration >= dvDistance)
                    {
                        bDone = true; 
                        bLastFrame = true; 
                    }
                }

                g.Dispose();
                brush.Dispose();
                redraw = true;
            }
            // The finishing call replaces the last painted frame with an exact copy of the next
            // picture.
            if (bLastFrame)
            {
                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }

                bmWaiting = new Bitmap(tmpNextFrame);
                redraw = true; 
                bLastFrame = false;
            }
            if (tmpNextFrame != null) tmpNextFrame.Dispose();
            if (tmpPrevFrame != null) tmpPrevFrame.Dispose();
            return redraw;
        }

        public override Bitmap GetFrame()
        {
            return new Bitmap(bmWaiting);
        }

        public override int GetFrameCount()
        {
            // Fixed per speed 1 to 5 and equal to the finishing call count worked out above; any
            // other speed gives 0.
            int cnt = 0;

            switch (iSpeed)
            {
                case 1: cnt = 92; break;
                case 2: cnt = 46; break;
                case 3: cnt = 31; break;
                case 4: cnt = 23; break;
                case 5: cnt = 19; break;
             }

            return cnt; 
        }

        public override void dispose()
        {
            if (bmWaiting != null)
                bmWaiting.Dispose();
        }
    }
}
