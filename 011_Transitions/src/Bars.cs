/*
 * Reveals the next picture over the previous one as one-pixel lines, columns when vertical and
 * rows otherwise, drawn in random order. Each CalculateNextFrame call adds a batch of lines to
 * bmWaiting, which is kept between calls so earlier lines stay. The alWidth flags steer every pick
 * to a line not yet drawn. When the last line is drawn, bmWaiting becomes a full copy of the next
 * picture.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Transitions
{
    class Bars : BaseTransition
    {
        /// <summary>
        /// One flag per column or row: 0 while that line still shows the old picture, 1 once it has
        /// been drawn.
        /// </summary>
        ArrayList alWidth;
        int iIteration, iSpeed, iFrameCount;
        double dMoveAmount;
        bool bLastFrame, bVertical;
        public Bars(Size FrameSize, int Speed, int VerticalHorizontal)
        {
            bLastFrame = false;
            bDone = false;
            // A value of 0 selects columns; any other value selects rows.
            bVertical = (VerticalHorizontal == 0);
            bmWaiting = null;
            alWidth = new ArrayList();
            iSpeed = Speed;

            if (bVertical)
            {
                for (int i = 0; i < FrameSize.Width; i++)
                    alWidth.Add(0);
                // Lines drawn per call, rounded to nearest in CalculateNextFrame; e.g. width 640
                // at speed 1 gives 640 × 0.01098 ≈ 7.03, so 7 columns per call.
                dMoveAmount = FrameSize.Width * ((float)iSpeed * RATIO);
            }
            else
            {
                for (int i = 0; i < FrameSize.Height; i++)
                    alWidth.Add(0);
                dMoveAmount = FrameSize.Height * ((float)iSpeed * RATIO);
            }
        }

        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap tmpNextFrame = new Bitmap(NextFrame);
            Bitmap tmpPrevFrame = new Bitmap(PrevFrame);
            bool redraw = false;
            int rndNumber;
            Graphics graphics;
            Brush brush;
            Pen pen;
            Random rnd;

            if (!bDone)
            {

                // Created only on the first call, so later batches draw on top of earlier ones.
                if (bmWaiting == null)
                {
                    bmWaiting = new Bitmap(tmpPrevFrame);
                }

                rnd = new Random();
                graphics = Graphics.FromImage(bmWaiting);
                
                // The brush tiles the next picture from the bitmap origin, so a one-pixel line
                // painted with it copies exactly that column or row of the next picture.
                brush = new TextureBrush(tmpNextFrame);
                pen = new Pen(brush, 1);

                // The !bDone test stops the batch right after the final line, so the free-slot
                // search below never runs with every flag set.
                for (int j = 0; j < (int)(dMoveAmount + 0.5) && !bDone; j++)
                {
                    // Random.Next is non-negative, so the remainder is a valid alWidth index only
                    // while the frames keep the size passed to the constructor.
                    if (bVertical)
                        rndNumber = rnd.Next() % tmpNextFrame.Width;
                    else
                        rndNumber = rnd.Next() % tmpNextFrame.Height;

                    // A taken line is replaced by scanning forward to the next free one, wrapping
                    // from the last index to 0.
                    if ((int)alWidth[rndNumber] != 0)
                    {
                        do
                        {
                            rndNumber++;
                            if (bVertical)
                            {
                                if (rndNumber >= tmpNextFrame.Width)
                                    rndNumber = 0;
                            }
                            else
                            {
                                if (rndNumber >= tmpNextFrame.Height)
                                    rndNumber = 0;
                            }

                        } while ((int)alWidth[rndNumber] != 0);
                    }

                    if (bVertical)
                    {
                        graphics.DrawLine(pen, rndNumber, 0,
                            rndNumber, tmpNextFrame.Height);
                    }
                    else
                    {
                        graphics.DrawLine(pen, 0, rndNumber,
                            tmpNextFrame.Width, rndNumber);
                    }

                    alWidth[rndNumber] = 1;

                    // Counts lines across all calls; reaching the line count means every flag is
                    // set.
                    iIteration++;

                    if (bVertical)
                    {
                        if (iIteration >= tmpNextFrame.Width)
                        {
                            bLastFrame = true; 
                            bDone = true;
                        }
                    }
                    else if (iIteration >= tmpNextFrame.Height)
                    {
                        bLastFrame = true;
                        bDone = true;
                    }
                }
                brush.Dispose();
                pen.Dispose();
                graphics.Dispose();
                redraw = true;
            }
            if (bLastFrame)
            {
                redraw = true;
                bLastFrame = false;

                if (bmWaiting != null) {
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
            // Fixed per speed 1 to 5; any other speed gives 0.
            int cnt = 0;

            switch (iSpeed)
            {
                case 1: cnt = 86; break;
                case 2: cnt = 47; break;
                case 3: cnt = 32; break;
                case 4: cnt = 24; break;
                case 5: cnt = 19; break;
            }

            return cnt; 
        }

        public override void dispose()
        {
            if (bmWaiting != null) bmWaiting.Dispose();
        }
    }
}
