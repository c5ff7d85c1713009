/*
 * Builds a radar-sweep transition: a pie slice textured with the next frame grows around the
 * canvas centre over the current frame, then the next frame's opacity is raised step by step. Each
 * GetNextStep draws on a fresh canvas-size bitmap, which then becomes the source for the following
 * call, so the translucent slices accumulate. The constructor and every step change the passed-in
 * bitmaps' pixels in place.
 */
using System;
using System.Drawing;

namespace FrameControl
{
    public class LayerEffectsRadar : LayerEffects
    {
        private Bitmap bmNextFrame;
        private int iXCenter;
        private int iYCenter;
        private Boolean bSecond;
        private uint iTrans;

        public LayerEffectsRadar(Bitmap Source, Bitmap NextFrame, int CanvasWidth, int CanvasHeight)
        {
            //Base Layer
            sEffectName = "Radar";
            bmSource = Source;
            bmNextFrame = NextFrame;
            iSourceX = 0;
            iSourceY = 0;
            iCanvasWidth = CanvasWidth;
            iCanvasHeight = CanvasHeight;

            //Effect Specific layers
            bAnimationDone = true;
            dTheta = 0.0f;

            /** Set the radius to cover the whole screen **/
            dRadius = (CanvasHeight + CanvasWidth);

            /** Set the center around which to rotate **/
            iXCenter = (CanvasWidth) / 2;
            iYCenter = (CanvasHeight / 2);

            /** Make the bitmap on top full of transparent pixles **/
            iTrans = 0x1F000000;
            int i = 0;
            int j = 0;
            bSecond = false;
            while (j < bmNextFrame.Height)
            {
                while (i < bmNextFrame.Width)
                {
                    /** Make it semi transparent **/
                    uint iPixel = (uint)bmNextFrame.GetPixel(i, j).ToArgb();
                    // Keeps the colour bits and caps alpha at 0x1F, so every pixel of the next
                    // frame starts mostly transparent.
                    iPixel &= 0x1FFFFFFF;
                    bmNextFrame.SetPixel(i, j, Color.FromArgb((int)iPixel));
                    i++;
                }
                i = 0;
                j++;
            }

            oReturn = new object[5];
        }

        public override object[] GetNextStep()
        {
            Bitmap copy = new Bitmap(iCanvasWidth, iCanvasHeight);
            int i = 0;
            int j = 0;

            /** First we must make sure the original has no transparent pixels **/
            /** Because it will blend our new frame which we do directly on the **/
            /** main copy. **/
            while (j < bmSource.Height)
            {
                while (i < bmSource.Width)
                {
                    /** Full alph the pixels **/
                    uint iPixel = (uint)bmSource.GetPixel(i, j).ToArgb();
                    // Setting alpha to 0xFF makes the source drawn underneath fully opaque.
                    iPixel |= 0xFF000000;
                    bmSource.SetPixel(i, j, Color.FromArgb((int)iPixel));

                    i++;
                }
                i = 0;
                j++;
            }

            Graphics gGraph = Graphics.FromImage(copy);
            gGraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            gGraph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            gGraph.DrawImage(bmSource, 0, 0, iCanvasWidth, iCanvasHeight);

            Brush bThing = new TextureBrush(bmNextFrame);

            Pen penThing = new Pen(bThing, 7);

            Double tmpx = dRadius * Math.Cos(dTheta);
            Double tmpy = dRadius * Math.Sin(dTheta);

            // The bounding rectangle is twice the canvas size and offset by half of it, so the
            // ellipse is centred on the canvas and its edge lies outside it; the pie sweeps from 0
            // to dTheta degrees.
            gGraph.FillPie(bThing, (int)(-iCanvasWidth * 0.5), (int)(-iCanvasHeight * 0.5), iCanvasWidth * 2, iCanvasHeight * 2, (float)0, (float)dTheta);

            // Nine degrees per call, so the sweep covers a full circle after 40 calls; dTheta is
            // not wrapped, so later calls fill the whole ellipse.
            dTheta = dTheta + 9.0;
            if (dTheta >= 360.0)
            {
                if (!bSecond)
                {
                    i = 0;
                    j = 0;
                    // Starting from 0x1F000000, 14 increments reach 0xFF000000, so the animation
                    // ends 14 calls after the sweep completes, each call ORing a higher alpha into
                    // the next frame.
                    iTrans += 0x10000000;
                    if (iTrans >= 0xFF000000)
                    {
                        bAnimationDone = true;
                    }
                    while (j < bmNextFrame.Height)
                    {
                        while (i < bmNextFrame.Width)
                        {
                            uint iPixel = (uint)bmNextFrame.GetPixel(i, j).ToArgb();
                            iPixel |= iTrans;
                            bmNextFrame.SetPixel(i, j, Color.FromArgb((int)iPixel));
                            i++;
                        }
                        i = 0;
                        j++;
                    }
                }
                else
                {
                    bAnimationDone = true;
                }

            }

            /** Now set our new old thing to that thing **/
            bmSource.Dispose();
            // The clone of this step's output becomes the base for the next step.
            bmSource = new Bitmap(copy);
            bThing.Dispose();
            gGraph.Dispose();

            oReturn[0] = "Radar";
            // The returned bitmap is a new object each call, while oReturn itself is the same
            // array every time.
            oReturn[1] = copy;
            oReturn[2] = iSourceX;
            oReturn[3] = iSourceY;
            // Index 4 is true while more frames remain.
            oReturn[4] = !bAnimationDone;

            return oReturn;

        }

        public override void StartAnimation()
        {
            bAnimationDone = false;
        }
    }
}
