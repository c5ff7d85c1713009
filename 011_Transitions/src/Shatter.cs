/*
 * Breaks the previous picture into a grid of pieces that spin and fall away, uncovering the next
 * picture. Every call re-slices the current previous picture into lsGrid and disposes the slices
 * from the call before. It then draws each piece, rotated by its angle step × iIteration and
 * lowered by its fall speed × iIteration, onto a fresh copy of the next picture. The transition
 * ends once the slowest piece falls farther than the frame height plus half its drawing square.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Transitions
{
    class Shatter: BaseTransition
    {
        List<List<Bitmap>> lsGrid;
        List<List<double>> lsAngleSpeed, lsDownSpeed;
        double dWidth, dHeight, dX, dY, dMin;
        int iRef, iVerticalBlocks, iHorizontalBlocks;
        int iSpeed, iRotateDim, iIteration, iFrameCount;
        bool bLastFrame;

        public Shatter(Size FrameSize, int Speed, int VerticalBlocks, int HorizontalBlocks)
        {
            Random rnd = new Random(DateTime.Now.Millisecond);

            lsGrid = new List<List<Bitmap>>();
            lsAngleSpeed = new List<List<double>>();
            lsDownSpeed = new List<List<double>>();

            iSpeed = Speed;
            iVerticalBlocks = VerticalBlocks;
            iHorizontalBlocks = HorizontalBlocks;
            iIteration = 0;
            dWidth = (double)FrameSize.Width / (double)iHorizontalBlocks;
            dHeight = (double)FrameSize.Height / (double)iVerticalBlocks;

            // Cell diagonal plus one, so a piece rotated about its center is not clipped; e.g.
            // 160×120 cells give 201.
            iRotateDim = (int)Math.Sqrt(Math.Pow(dWidth, 2) +
                Math.Pow(dHeight, 2))+1;

            dX = iRotateDim * 0.5 * (iSpeed * RATIO);
            dY = iRotateDim * 0.5 * (iSpeed * RATIO);

            // Slowest fall per call; e.g. 640×480 in 4×4 blocks at speed 1 gives (480 + 201) ×
            // 0.01098 ≈ 7.48 pixels.
            dMin = ((double)FrameSize.Height + (double)iRotateDim) * (iSpeed * RATIO);

            for (int i = 0; i < iHorizontalBlocks; i++)
            {
                List<double> tmpAngle = new List<double>();
                List<double> tmpDown = new List<double>(); 

                for (int j = 0; j < iVerticalBlocks; j++)
                {
                    // 6, 12, 18, 24 or 30 degrees per call, because Random.Next(1, 6) excludes 6.
                    tmpAngle.Add(6 * rnd.Next(1, 6));
                    // Between dMin's integer part and five more, raised to dMin if below, so no
                    // piece falls slower than dMin.
                    double tmp = rnd.Next((int)dMin, (int)dMin + 5) + rnd.NextDouble();

                    if (tmp < dMin)
                        tmp = dMin ; 

                    tmpDown.Add(tmp);
                }
                lsAngleSpeed.Add(tmpAngle);
                lsDownSpeed.Add(tmpDown);
            }

            // The top piece of a random column gets exactly dMin and becomes the one the finishing
            // test watches; both block counts must be at least 1 for this index to exist.
            iRef = rnd.Next(0, iHorizontalBlocks);
            lsDownSpeed[iRef][0] = dMin;
            // For the example, (480 + 100) / 7.48 + 0.5 gives 78, plus 1 is 79, the call on which
            // iIteration is 78 and the test first holds.
            iFrameCount = (int)((FrameSize.Height + iRotateDim / 2) / lsDownSpeed[iRef][0] + 0.5) + 1;
        }

        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap tmpNextFrame = new Bitmap(NextFrame);
            Bitmap tmpPrevFrame = new Bitmap(PrevFrame);
            Graphics graphics;

            for (int i = 0; i < lsGrid.Count; i++)
            {
                for (int j = 0; j < lsGrid[i].Count; j++)
                {
                    if (lsGrid[i][j] != null)
                    {
                        lsGrid[i][j].Dispose();
                        lsGrid[i][j] = null;
                    }
                }
                lsGrid[i].Clear();
            }
            lsGrid.Clear();

            for (int i = 0; i < iHorizontalBlocks; i++)
            {
                List<Bitmap> last = new List<Bitmap>();
                for (int j = 0; j < iVerticalBlocks; j++)
                {
                    Bitmap tmpBlock = new Bitmap((int)(dWidth + 0.5), (int)(dHeight + 0.5));
                    graphics = Graphics.FromImage(tmpBlock);
                    // Drawing the picture shifted by the cell's top-left offset puts that cell at
                    // the block's origin.
                    graphics.DrawImage(tmpPrevFrame, -(int)(i * dWidth), -(int)(j * dHeight));
                    last.Add(new Bitmap(tmpBlock));
                    graphics.Dispose();
                    tmpBlock.Dispose();
                }
                lsGrid.Add(last);
            }
            
            bool redraw = false;

            if (!bDone)
            {
                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }

                bmWaiting = new Bitmap(tmpNextFrame);

                for (int i = 0; i < lsGrid.Count; i++)
                {
                    for (int j = 0; j < lsGrid[i].Count; j++)
                    {
                        graphics = Graphics.FromImage(bmWaiting);

                        Bitmap tmpBlock = new Bitmap(iRotateDim,iRotateDim);
                        Graphics g = Graphics.FromImage(tmpBlock);

                        // Centers the square on the cell center, pushed right by i × dX and down
                        // by j × dY; these offsets do not grow with iIteration, so pieces stand
                        // slightly apart from the first call, about 1.1 pixels per column in the
                        // example.
                        float tmpx = (float)(i * (float)dX + (float)dWidth * i - (float)iRotateDim*0.5f + (float)dWidth * 0.5f);
                        float tmpy = (float)(j * (float)dY + (float)dHeight * j - (float)iRotateDim * 0.5f + (float)dHeight *0.5f);
                        float tmpdX = (float)(i * (float)dX * 2);
                        float tmpdY = (float)(j * (float)dY * 2);
                        
                         
                        // Rotates about the square's center, with the slice drawn centered in it,
                        // so each piece spins in place.
                        g.TranslateTransform(tmpBlock.Width*0.5f, tmpBlock.Height*0.5f);
                        g.RotateTransform((float)lsAngleSpeed[i][j] * iIteration);
                        g.TranslateTransform(-(float)tmpBlock.Width * 0.5f, -(float)tmpBlock.Height * 0.5f);
                        g.DrawImage(lsGrid[i][j], tmpBlock.Width*0.5f-(float)dWidth*0.5f, tmpBlock.Height * 0.5f - (float)dHeight * 0.5f, (float)lsGrid[i][j].Width, (float)lsGrid[i][j].Height);
                        g.Dispose();
                        graphics.DrawImage(tmpBlock, tmpx, 
                            (float)(tmpy + (float)lsDownSpeed[i][j] * iIteration),
                            tmpBlock.Width, tmpBlock.Height);
                        tmpBlock.Dispose();
                        graphics.Dispose();
                    }
                }

                // Every other piece falls at least this fast and starts no higher, so once this
                // one passes the test, all pieces have fallen out of view.
                if ((lsDownSpeed[iRef][0] * iIteration) > (tmpNextFrame.Height
                    + iRotateDim / 2))
                {
                    bDone = true;
                    bLastFrame = true;
                }
                iIteration++;
                redraw = true;
            }

            if (bLastFrame)
            {
                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }
                bLastFrame = false;
                bmWaiting = new Bitmap(tmpNextFrame);
                redraw = true;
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
