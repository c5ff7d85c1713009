/*
 * Builds a "spin" transition between two bitmaps by cutting both into a grid of tiles and, on each
 * call, rotating every tile about its own centre while fading the incoming tile in over the
 * outgoing one. The constructor fixes the tile size, the diagonal square each tile is rotated in,
 * the per-step angle and opacity step, and the frame count chosen from the speed. Every
 * CalculateNextFrame call re-cuts both frames, advances the shared iteration counter and repaints
 * bmWaiting, which GetFrame copies out. When the counter reaches the frame count, the result
 * becomes the plain next frame and later calls report no further frames.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Transitions
{
    class Spin : BaseTransition
    {
        #region "Definitions"

        /// <summary>
        /// Tiles are indexed [column][row]: the outer list runs over horizontal blocks and each
        /// inner list over vertical blocks, for the outgoing (lsGrid) and incoming (lsGridNew)
        /// frame.
        /// </summary>
        List<List<Bitmap>> lsGrid, lsGridNew;
        int iVerticalBlocks, iHorizontalBlocks, iSpeed, iRotateDim;
        int iFrames, iIteration;
        double dChange, dWidth, dHeight, dX, dAngle;

        #endregion

        #region "Constructor"

        public Spin(Size FrameSize, int Speed, int VerticalBlocks, int HorizontalBlocks)
        {
            // Initialize local variables
            lsGrid = new List<List<Bitmap>>();
            lsGridNew = new List<List<Bitmap>>();
            iSpeed = Speed;
            iVerticalBlocks = VerticalBlocks;
            iHorizontalBlocks = HorizontalBlocks;
            iIteration = 0;
            // Example: a 400x300 frame with 4 horizontal and 4 vertical blocks gives tiles of 100
            // by 75 pixels.
            dWidth = (double)FrameSize.Width / (double)iHorizontalBlocks;
            dHeight = (double)FrameSize.Height / (double)iVerticalBlocks;
            // The rotation canvas is as wide as the tile's diagonal, so a tile at any angle still
            // fits. For 100x75 tiles this is sqrt(10000 + 5625) = 125.
            iRotateDim = (int)Math.Sqrt(Math.Pow(dWidth, 2) + Math.Pow(dHeight, 2));
            dX = 0;
            // dAngle is the rotation added per iteration and dChange the opacity added per
            // iteration; both grow with the speed.
            dAngle = 180 * (iSpeed * RATIO);
            dChange = iSpeed * RATIO;
            // The frame count must match GetFrameCount for speeds 1 to 5. For example, speed 2
            // finishes after 45 calls.
            switch (iSpeed)
            {
                case 1:
                    iFrames = 91;
                    break;
                case 2:
                    iFrames = 45;
                    break;
                case 3:
                    iFrames = 31;
                    break;
                case 4:
                    iFrames = 23;
                    break;
                case 5:
                    iFrames = 19;
                    break;
                default:
                    iFrames = 46;
                    break;
            }
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Returns true while frames are still being produced and false once the transition has
        /// finished. Both inputs are copied, so the caller keeps ownership of the bitmaps it passes
        /// in.
        /// </summary>
        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            Bitmap bmTranNext = new Bitmap(NextFrame);
            Bitmap bmTranPrev = new Bitmap(PrevFrame);

            // The tiles from the previous call are released before the grid is rebuilt, so at most
            // one set of tiles is held between calls.
            for (int kx = 0; kx < lsGrid.Count; kx++)
            {
                for (int ky = 0; ky < lsGrid[kx].Count; ky++) if (lsGrid[kx][ky] != null)
                {
                    lsGrid[kx][ky].Dispose();
                    lsGrid[kx][ky] = null;
                }
            }

            for (int kx = 0; kx < lsGridNew.Count; kx++)
            {
                for (int ky = 0; ky < lsGridNew[kx].Count; ky++) if (lsGridNew[kx][ky] != null)
                {
                    lsGridNew[kx][ky].Dispose();
                    lsGridNew[kx][ky] = null;
                }
            }

            lsGrid.Clear();
            lsGridNew.Clear();

            for (int kx = 0; kx < iHorizontalBlocks; kx++)
            {
                List<Bitmap> lsVerticalCut, lsVerticalCutNew;
                lsVerticalCut = new List<Bitmap>();
                lsVerticalCutNew = new List<Bitmap>();
                for (int ky = 0; ky < iVerticalBlocks; ky++)
                {
                    // Adding 0.5 before the int cast rounds the tile size. Drawing the whole frame
                    // at a negative offset leaves only the tile at column kx and row ky inside the
                    // bitmap.
                    using (Bitmap bmTemp = new Bitmap((int)(dWidth + 0.5), (int)(dHeight + 0.5)))
                    using (Graphics graTemp = Graphics.FromImage(bmTemp))
                    {
                        graTemp.DrawImage(bmTranPrev, -(int)(kx * dWidth), -(int)(ky * dHeight));
                        lsVerticalCut.Add(new Bitmap(bmTemp));
                        graTemp.Dispose();
                        bmTemp.Dispose();
                    }
                    using (Bitmap bmTemp = new Bitmap((int)(dWidth + 0.5), (int)(dHeight + 0.5)))
                    using (Graphics graTemp = Graphics.FromImage(bmTemp))
                    {
                        graTemp.DrawImage(bmTranNext, -(int)(kx * dWidth), -(int)(ky * dHeight));
                        graTemp.Dispose();
                        lsVerticalCutNew.Add(new Bitmap(bmTemp));
                        bmTemp.Dispose();
                    }
                }
                lsGrid.Add(lsVerticalCut);
                lsGridNew.Add(lsVerticalCutNew);
            }

            bool blnReturn = false;
            if (!bDone)
            {
                if (bmWaiting != null)
                {
                    bmWaiting.Dispose();
                    bmWaiting = null;
                }
                // Starts each frame from a black background, so the gaps left around the turning
                // tiles show black.
                bmWaiting = new Bitmap(bmTranNext.Width, bmTranNext.Height);
                using (Graphics graTemp = Graphics.FromImage(bmWaiting))
                using (SolidBrush mybrush = new SolidBrush(Color.Black))
                {
                    graTemp.FillRectangle(mybrush, 0, 0, bmTranNext.Width, bmTranNext.Height);
                    graTemp.Dispose();
                    mybrush.Dispose();
                }

                // The counter advances before drawing, so the first frame is already rotated one
                // step and partly faded.
                iIteration++;

                for (int k = 0; k < lsGrid.Count; k++)
                {
                    for (int l = 0; l < lsGrid[k].Count; l++)
                    {
                        using (Graphics graTemp = Graphics.FromImage(bmWaiting))
                        using (Bitmap bmTemp = new Bitmap(iRotateDim, iRotateDim))
                        using (Graphics graRot = Graphics.FromImage(bmTemp))
                        {
                            // Centres the diagonal canvas on the tile's grid cell. With 100x75
                            // tiles, a 125 canvas, column 1 and dX of 0, this is 100 - 62.5 + 50 =
                            // 87.5.
                            float dPosXWaiting = k * (float)dX + (float)dWidth * k - iRotateDim * 0.5f + (float)dWidth * 0.5f;
                            float dPosYWaiting = l * (float)dX + (float)dHeight * l - iRotateDim * 0.5f + (float)dHeight * 0.5f;

                            // Rotating about the canvas centre, rather than its corner, makes each
                            // tile spin in place.
                            graRot.TranslateTransform(bmTemp.Width * 0.5f, bmTemp.Height * 0.5f);
                            graRot.RotateTransform((float)dAngle * iIteration);
                            graRot.TranslateTransform(-(float)bmTemp.Width * 0.5f, -(float)bmTemp.Height * 0.5f);

                            Image imTranPrev = lsGrid[k][l];
                            graRot.DrawImage(imTranPrev, bmTemp.Width * 0.5f - (float)dWidth * 0.5f, bmTemp.Height * 0.5f - (float)dHeight * 0.5f, (float)lsGrid[k][l].Width, (float)lsGrid[k][l].Height);

                            // An extra 180 degrees is stacked on the current rotation, so the
                            // incoming tile is drawn at a half turn from the outgoing one.
                            graRot.TranslateTransform(bmTemp.Width * 0.5f, bmTemp.Height * 0.5f);
                            graRot.RotateTransform(180);
                            graRot.TranslateTransform(-(float)bmTemp.Width * 0.5f, -(float)bmTemp.Height * 0.5f);

                            Image imTranNext = lsGridNew[k][l];
                            ImageAttributes imageAttributes = new ImageAttributes();
                            ColorMatrix colorMatrix = new ColorMatrix();
                            // Matrix33 scales the alpha channel. The incoming tile's opacity grows
                            // by dChange each iteration and is clamped at 1, so it is fully opaque
                            // from then on.
                            if (dChange * iIteration > 1) colorMatrix.Matrix33 = 1f; else colorMatrix.Matrix33 = (float)(dChange * iIteration);
                            imageAttributes.SetColorMatrix(colorMatrix);
                            // The destination rectangle and source size come from the outgoing
                            // tile, so the incoming tile is laid over exactly the same area.
                            graRot.DrawImage(imTranNext, new Rectangle((int)(bmTemp.Width * 0.5f) - (int)((float)dWidth * 0.5f), (int)(bmTemp.Height * 0.5f) - (int)((float)dHeight * 0.5f), lsGrid[k][l].Width, lsGrid[k][l].Height), 0, 0, lsGrid[k][l].Width, lsGrid[k][l].Height, GraphicsUnit.Pixel, imageAttributes);
                            imageAttributes.Dispose();

                            // Release resources before drawing
                            graRot.Dispose();

                            graTemp.DrawImage(bmTemp, dPosXWaiting, dPosYWaiting, bmTemp.Width, bmTemp.Height);

                            bmTemp.Dispose();
                            graTemp.Dispose();
                        }
                    }
                }

                // On the last frame, the composed image is replaced by a clean copy of the next
                // frame, and bDone makes later calls return false without drawing.
                if (iIteration == iFrames)
                {
                    bDone = true;
                    bmWaiting.Dispose();
                    bmWaiting = new Bitmap(bmTranNext);
                }

                blnReturn = true;
            }

            if (bmTranNext != null) bmTranNext.Dispose();
            if (bmTranPrev != null) bmTranPrev.Dispose();
            return blnReturn;
        }

        /// <summary>
        /// Returns a copy, so the caller must dispose it while bmWaiting stays owned by this
        /// object.
        /// </summary>
        public override Bitmap GetFrame()
        {
            return new Bitmap(bmWaiting);
        }

        /// <summary>
        /// Frame counts match the constructor for speeds 1 to 5. Any other speed returns 0 here.
        /// </summary>
        public override int GetFrameCount()
        {
            int i = 0;

            switch (iSpeed)
            {
                case 1:
                    i = 91;
                    break;
                case 2:
                    i = 45;
                    break;
                case 3:
                    i = 31;
                    break;
                case 4:
                    i = 23;
                    break;
                case 5:
                    i = 19;
                    break;
                default:
                    break;
            }

            return i;
        }

        /// <summary>
        /// Releases the composed frame and every tile still held from the last CalculateNextFrame
        /// call.
        /// </summary>
        public override void dispose()
        {
            if (bmWaiting != null)
            {
                bmWaiting.Dispose();
                bmWaiting = null;
            }

            for (int kx = 0; kx < lsGrid.Count; kx++)
            {
                for (int ky = 0; ky < lsGrid[kx].Count; ky++) if (lsGrid[kx][ky] != null)
                {
                    lsGrid[kx][ky].Dispose();
                    lsGrid[kx][ky] = null;
                }
            }

            for (int kx = 0; kx < lsGridNew.Count; kx++)
            {
                for (int ky = 0; ky < lsGridNew[kx].Count; ky++) if (lsGridNew[kx][ky] != null)
                {
                    lsGridNew[kx][ky].Dispose();
                    lsGridNew[kx][ky] = null;
                }
            }
        }
        #endregion
    }
}
