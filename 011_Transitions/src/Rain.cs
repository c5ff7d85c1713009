/*
 * Paints the next picture over the previous one as iBars vertical bars that run down from the top
 * edge, each at its own random speed and each tipped by a round drop. bmWaiting is rebuilt from
 * the previous picture on every call, and each bar's length is the call counter times that bar's
 * speed. The transition ends once the slowest bar passes the bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Transitions
{
    class Rain : BaseTransition
    {
        List<double> lsBars;
        double dMinMove, dMaxMove;
        double dDistance;
        int iRef, iBars, iIteration, iFrameCount;
        public Rain(Size FrameSize, int Speed, int NumberOfBars)
        {
            lsBars = new List<double>();
            Random rnd = new Random();

            dMinMove = FrameSize.Height * Speed * RATIO;
            dMaxMove = dMinMove + (double)FrameSize.Height / ((double)64 / Speed);
            iBars = NumberOfBars;

            for (int i = 0; i < iBars; i++)
            {
                // A random value below dMaxMove with two decimals; values under dMinMove are
                // raised by a small random amount, and anything over dMaxMove is clamped, so no
                // speed is below dMinMove.
                lsBars.Add((double)(rnd.Next() % (dMaxMove * 100) / 100));

                if (lsBars[i] < dMinMove)
                    lsBars[i] = dMinMove+rnd.Next() % (3+Speed*2);

                if (lsBars[i] > dMaxMove)
                    lsBars[i] = dMaxMove;
            }

          // NumberOfBars must be positive, because this remainder divides by the bar count. One
          // random bar is set to dMinMove, so it is a slowest bar and the finishing test only
          // needs to watch it.
          iRef = rnd.Next() % lsBars.Count;
          lsBars[iRef] = dMinMove;           

            dDistance = (double)FrameSize.Width / (double)iBars;
            // Negative at first, so early calls put each drop's center above the top edge; e.g.
            // 640×480, speed 1, 16 bars gives dDistance 40, dMaxMove ≈ 12.77, a start of −4 and a
            // frame count of 2 + 91 + 4 = 97.
            iIteration = -(int)(dDistance/dMaxMove + 0.9);
            iFrameCount = 2 + (int)(FrameSize.Height / dMinMove + 0.5) - iIteration;
        }

        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap tmpNextFrame = new Bitmap(NextFrame);
            Bitmap tmpPrevFrame = new Bitmap(PrevFrame);
            bool redraw = false;
            Brush brush;
            Pen pen;
            Graphics graphics;

            if (!bDone)
            {
                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }

                bmWaiting = new Bitmap(tmpPrevFrame);
                brush = new TextureBrush(tmpNextFrame);
                // The pen is one bar wide, so each line, centered in its column, covers the whole
                // column down to its drop.
                pen = new Pen(brush, (float)dDistance);
                graphics = Graphics.FromImage(bmWaiting);

                for (int i = 0; i < iBars; i++)
                {
                    graphics.DrawLine(pen, (float)(dDistance * 0.5 + dDistance * i), 0,
                        (float)(dDistance * 0.5 + dDistance * i), 
                        (float)(iIteration * lsBars[i]));
                    graphics.FillEllipse(brush, (float)(dDistance * i),
                        (float)(iIteration * lsBars[i] - dDistance * 0.5),
                        (float)dDistance, (float)dDistance);
                }

                bDone = ((iIteration * lsBars[iRef]) > tmpNextFrame.Height);
                iIteration++;
                pen.Dispose();
                brush.Dispose();
                graphics.Dispose();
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
