/*
 * Moves the page's top edge dX up by a fixed step on each call, repainting the whole frame from
 * the previous picture every time. The transition finishes once the page strip is entirely above
 * the top edge. There is no GetFrameCount override, so the base version's 0 applies.
 */
using System;
using System.Drawing;
using System.IO;

namespace Transitions
{
    /// <summary>
    /// A page image slides up from the bottom. Above its top edge the old picture shows, and below
    /// it the new one.
    /// </summary>
    class Peel : BaseTransition
    {
        int iSpeed, iIteration;
        double dMoveAmount;
        Bitmap bmPage;
        double dX;
        int iPageHeight, iPictureHeight;

        public Peel() : base()
        {
        }


        public Peel(Size FrameSize, int getSpeed): base()
        {
            // Any failure to load page.png from the current directory is rethrown as one Exception
            // naming the file.
            try { bmPage = new Bitmap(Image.FromFile(Directory.GetCurrentDirectory() + "\\page.png")); }
            catch 
            { throw new Exception(@"Cannot find image: 'page.png'"); }
            iIteration = 0;
            iSpeed = getSpeed;
            dMoveAmount = FrameSize.Height * (iSpeed * RATIO);
            iPictureHeight = (int)(dMoveAmount * iIteration);
            // Page strip height scales with frame width and is rounded to nearest; e.g. width 640
            // gives 76 pixels.
            iPageHeight = (int)(0.11873 * FrameSize.Width + 0.5f);
            dX = FrameSize.Height;
        }

        public override bool  CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap tmpNextFrame = new Bitmap(NextFrame);
            Bitmap tmpPrevFrame = new Bitmap(PrevFrame);
            bool redraw = false;
            Graphics graphics;

            if (!bDone)
            {
                // E.g. height 480 at speed 1 moves about 5.77 pixels per call, so with a 76-pixel
                // page the test below first holds on call 97.
                dX -= dMoveAmount + 0.5f;
                redraw = true;

                // The page is still drawn on the finishing call, but wholly above the frame, and
                // dX ≤ 0 draws the full next picture, so the last frame shows only that picture.
                if (dX + iPageHeight < 0)
                {
                    bDone = true;
                }

                if (bmWaiting != null) bmWaiting.Dispose();
                bmWaiting = new Bitmap(tmpPrevFrame);
                graphics = Graphics.FromImage(bmWaiting);
                iPictureHeight = (int)(dMoveAmount * iIteration);

                // Shows the new picture only from the page's top edge down. The old picture's
                // pixels stay visible above it.
                if (dX > 0)
                    graphics.DrawImage(tmpNextFrame,
                        new Rectangle(0, (int)dX, tmpPrevFrame.Width, tmpNextFrame.Height - (int)dX),
                        new Rectangle(0, (int)dX, tmpPrevFrame.Width, tmpNextFrame.Height - (int)dX),
                        GraphicsUnit.Pixel);
                else 
                    graphics.DrawImage(tmpNextFrame, 0, 0);

                graphics.DrawImage(bmPage, 0, (float)dX, tmpNextFrame.Width, iPageHeight);
            }
            if (tmpNextFrame != null) tmpNextFrame.Dispose();
            if (tmpPrevFrame != null) tmpPrevFrame.Dispose();
            return redraw;
        }

        public override Bitmap GetFrame()
        {
            return new Bitmap(bmWaiting);
        }

        public override void dispose()
        {
            if (bmWaiting != null) bmWaiting.Dispose();
        }
    }
}
