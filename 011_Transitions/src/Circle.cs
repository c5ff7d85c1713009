/*
 * Grows a filled circle of the next picture at the center of each cell in a CirclesWidth by
 * CirclesHeight grid, over the previous picture. bmWaiting is created once and drawn on
 * cumulatively, so each call only adds larger circles. The transition ends when the circle
 * diameter reaches the cell diagonal, at which point every circle covers its whole cell.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Transitions
{
    class Circle : BaseTransition

    {
        bool bLastFrame;
        int iIteration, iSpeed, iCirclesWidth, iCirclesHeight, iFrameCount;
        double dSpaceX, dSpaceY, dRadius, dX;
        public Circle(Size FrameSize, int Speed, int CirclesWidth, int CirclesHeight)
        {
            iSpeed = Speed;
            iIteration = 0;
            iCirclesWidth = CirclesWidth;
            iCirclesHeight = CirclesHeight;
            dSpaceX = (double)FrameSize.Width / (double)CirclesWidth;
            dSpaceY = (double)FrameSize.Height / (double)CirclesHeight;
            bLastFrame = false;
            // dRadius holds the cell diagonal; a circle with that diameter passes through all four
            // corners of its cell.
            dRadius = Math.Sqrt(Math.Pow(dSpaceX, 2) + Math.Pow(dSpaceY, 2));
            dX = dRadius * 0.5 * iSpeed * RATIO;
            // dX × 2 equals dRadius × iSpeed × RATIO, so this is 1 / (iSpeed × RATIO) + 2; e.g.
            // speed 1 gives 91 + 2 = 93, the call on which the finishing test first holds.
            iFrameCount = (int)(dRadius/(dX*2)) + 2;
        }

        
        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap tmpNextFrame = new Bitmap(NextFrame);
            Bitmap tmpPrevFrame = new Bitmap(PrevFrame);
            bool redraw = false;
            Graphics  graphics;
            int i, j;
            Brush brush;

            if (!bDone)
            {
                if (bmWaiting == null)
                {
                    bmWaiting = new Bitmap(PrevFrame);
                }

                graphics = Graphics.FromImage(bmWaiting);
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                for (i = 1; i <= iCirclesWidth; i++)
                {
                    for (j = 1; j <= iCirclesHeight; j++)
                    {
                        brush = new TextureBrush(tmpNextFrame);
                        // Centered on the cell center, ((i − 0.5) × dSpaceX, (j − 0.5) × dSpaceY),
                        // with diameter iIteration × dX × 2.
                        graphics.FillEllipse(brush,
                            (float)(dSpaceX * i - iIteration * dX - dSpaceX * 0.5),
                            (float)(dSpaceY * j - iIteration * dX - dSpaceY * 0.5),
                            (float)(iIteration * dX * 2),
                            (float)(iIteration * dX * 2));
                        brush.Dispose();
                    }
                }

                // Tests the diameter just drawn before incrementing, so the first call draws
                // zero-size circles.
                if ((iIteration * dX * 2) >= dRadius)
                {
                    bDone = true;
                    bLastFrame = true;
                }
                iIteration++;
                graphics.Dispose();
                redraw = true;
            }

            if (bLastFrame)
            {
                redraw = true;
                bLastFrame = false;

                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }

                bmWaiting = new Bitmap(tmpNextFrame);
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
            return iFrameCount;
        }

        public override void dispose()
        {
            if (bmWaiting != null) bmWaiting.Dispose();
        }
    }
}
