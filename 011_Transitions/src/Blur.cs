using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Transitions
{
    /// <summary>
    /// Smears the previous picture out in one direction (0 right, 1 up, 2 left, 3 down, as in the
    /// Direction list) while the next picture fades in over it. The last frame is the plain next
    /// picture.
    /// </summary>
    class Blur : BaseTransition
    {
        /// <summary>
        /// Shifted copies of the previous picture averaged into one smeared frame.
        /// </summary>
        const int COPIES = 8;
        int iSpeed, iDirection, iIteration;
        double dMoveAmount;
        Size szFrame;

        public Blur(Size FrameSize, int getSpeed, int getDirection)
            : base()
        {
            iIteration = 0;
            iSpeed = getSpeed;
            iDirection = getDirection;
            szFrame = FrameSize;
            // Share of the transition done per frame, the same step as Fade.
            dMoveAmount = iSpeed * RATIO;
        }

        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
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

                iIteration++;
                double dProgress = iIteration * dMoveAmount;
                if (dProgress >= 1)
                {
                    bmWaiting = new Bitmap(tmpNextFrame);
                    bDone = true;
                }
                else
                {
                    bmWaiting = new Bitmap(tmpPrevFrame);
                    Graphics g = Graphics.FromImage(bmWaiting);
                    ImageAttributes imageAtt = new ImageAttributes();
                    ColorMatrix matrixItem = new ColorMatrix();
                    int[] dx = { 1, 0, -1, 0 };
                    int[] dy = { 0, -1, 0, 1 };
                    // Copy k drawn with opacity 1/(k+1) leaves the average of copies 0..k.
                    for (int k = 1; k <= COPIES; k++)
                    {
                        float fShift = (float)(dProgress * k / COPIES);
                        matrixItem.Matrix33 = 1f / (k + 1);
                        imageAtt.SetColorMatrix(matrixItem);
                        g.DrawImage(tmpPrevFrame, new Rectangle(
                            (int)(dx[iDirection] * fShift * szFrame.Width), (int)(dy[iDirection] * fShift * szFrame.Height),
                            tmpPrevFrame.Width, tmpPrevFrame.Height),
                            0, 0, tmpPrevFrame.Width, tmpPrevFrame.Height, GraphicsUnit.Pixel, imageAtt);
                    }
                    matrixItem.Matrix33 = (float)dProgress;
                    imageAtt.SetColorMatrix(matrixItem);
                    g.DrawImage(tmpNextFrame, new Rectangle(0, 0, tmpNextFrame.Width, tmpNextFrame.Height),
                        0, 0, tmpNextFrame.Width, tmpNextFrame.Height, GraphicsUnit.Pixel, imageAtt);
                    imageAtt.Dispose();
                    g.Dispose();
                }
                redraw = true;
            }

            tmpNextFrame.Dispose();
            tmpPrevFrame.Dispose();

            return redraw;
        }

        public override int GetFrameCount()
        {
            return (int)Math.Ceiling(1 / dMoveAmount);
        }
    }
}
