/*
 * Animates a transition in which four-cell block pieces, each textured with the incoming frame,
 * drop from above the picture and stack into fixed landing slots, followed by a short closing
 * phase. The constructor fills parallel lists with each piece's shape type, column and landing
 * row, sizes one cell from the frame and the BlockSize choice, and derives the total fall distance
 * and the per-frame step. Each CalculateNextFrame call rebuilds two tinted copies of the frames,
 * redraws every piece into bmWaiting at a height set by the shared iteration counter, and, once
 * the fall distance is covered, turns bFade on and restarts the counter. Style 0 draws solid
 * outlined pieces and then fades the incoming frame in over the stacked blocks; style 1 draws
 * bevelled cells whose textured fill grows over the bevels. GetFrame hands out a copy of
 * bmWaiting, GetFrameCount returns a fixed count per speed, and dispose releases the bitmaps kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Transitions
{
    /// <summary>
    /// Relies on bDone, bmWaiting and RATIO from BaseTransition: bDone stops the animation,
    /// bmWaiting holds the frame last produced, and RATIO scales the per-frame fall step.
    /// </summary>
    class Tetris : BaseTransition
    {
        /// <summary>
        /// Edge length in pixels of one square cell, set in the constructor from the frame size;
        /// every piece position, landing height and pen width is derived from it.
        /// </summary>
        private int iBlock;
        /// <summary>
        /// Frame counter for the current phase: during the fall it sets how far every piece has
        /// dropped, it is reset to 0 when the fall ends, and afterwards it sets the fade alpha
        /// (style 0) or how far the cell fills grow (style 1).
        /// </summary>
        private int iIteration;
        /// <summary>
        /// 0 gives outlined pieces filled from a 60% darkened incoming frame plus an alpha fade at
        /// the end; 1 gives bevelled cells filled from the unchanged incoming frame; any other
        /// value draws no pieces at all.
        /// </summary>
        private int iStyle;
        /// <summary>
        /// Distance in pixels the fall phase has to cover; CalculateNextFrame ends the fall once
        /// dChange*(iIteration-2) exceeds it.
        /// </summary>
        private int TotalMoveAmount;
        /// <summary>
        /// GetFrameCount only lists 1 to 5; the value enters the stagger factor 2/iSpeed+1 (3 at
        /// speed 1, 2 at speed 2, 1.5 at speed 4) and multiplies dChange.
        /// </summary>
        private int iSpeed;
        /// <summary>
        /// Frame height measured in cells, rounded up by adding 0.9 before truncating; it only
        /// serves as the index into mList.
        /// </summary>
        private int iBlockHeight;
        /// <summary>
        /// Pixels every piece drops per frame during the fall phase.
        /// </summary>
        private double dChange;
        /// <summary>
        /// Colour settings rebuilt on every CalculateNextFrame call: this one dims the previous
        /// frame to 20%, iaTempDark dims or keeps the incoming frame.
        /// </summary>
        private ImageAttributes iaTempInvert;
        private ImageAttributes iaTempDark;
        /// <summary>
        /// Previous frame at 20% of its colour, used as the texture of the style 0 outline pen; it
        /// exists only during one CalculateNextFrame call.
        /// </summary>
        private Bitmap bmInverted;
        /// <summary>
        /// Incoming frame at 60% (style 0) or unchanged (style 1), used as the fill texture of
        /// every cell; like bmInverted it is created and disposed inside one CalculateNextFrame
        /// call, so DrawTetrisSquare works only while that call runs.
        /// </summary>
        private Bitmap bmDarker;
        /// <summary>
        /// Copy of bmWaiting taken when the fall ends; each style 0 closing frame restarts from it
        /// so the alpha overlay does not build up from frame to frame.
        /// </summary>
        private Bitmap bmFinishedBlocks;
        /// <summary>
        /// False during the fall phase, true during the closing phase; DrawBlock also reads it to
        /// decide how large the cell fill is.
        /// </summary>
        private bool bFade = false;

        /// <summary>
        /// tList, xList, yList and rList are parallel: index i in each describes one piece, namely
        /// its shape type (1 to 19), its column in cells, its landing row counted in cells up from
        /// the bottom edge, and an extra vertical offset in pixels.
        /// </summary>
        private List<int> tList = new List<int>();
        private List<int> xList = new List<int>();
        private List<int> yList = new List<int>();
        private List<int> rList = new List<int>();
        private List<int> mList = new List<int>();

        /// <summary>
        /// Expects Speed 1 to 5 and BlockSize 0, 1 or 2, where 0 gives the largest cells and 2 the
        /// smallest; any other BlockSize leaves MinH at 0, which gives cells just larger than
        /// BlockSize 2. Style is stored as is and selects the drawing mode.
        /// </summary>
        public Tetris(Size FrameSize, int Speed, int BlockSize, int Style)
        {
            iIteration = 0;
            iStyle = Style;
            iSpeed = Speed;
            // Must run before the lines below: the rList loop takes its length from yList.Count
            // and TotalMoveAmount reads mList.
            CreateAnimation();
            // The first piece gets offset 0 and the loop adds one entry for each remaining piece,
            // so rList lines up index for index with yList.
            rList.Add(0);
            for (int i = 1; i < yList.Count; i++)
            {
                Random oRand = new Random(DateTime.Now.Millisecond);
                rList.Add(oRand.Next(-iBlock, iBlock));
            }
            // MinH lowers the number of cells that span the longer side of the frame, so a larger
            // MinH means larger cells.
            double MinH = 0;
            switch (BlockSize)
            {
                case 2:
                    MinH = -0.9;
                    break;
                case 1:
                    MinH = (double)5;
                    break;
                case 0:
                    MinH = (double)7;
                    break;
            }
            // The cell size comes from the longer side: a portrait frame fits 13-MinH cells on its
            // height, a landscape frame 17-MinH cells across its width, rounded to the nearest
            // pixel. For 800x600 and BlockSize 0, 800/10+0.5 = 80.5 gives 80; with BlockSize 2,
            // 800/17.9+0.5 = 45.19 gives 45.
            if (FrameSize.Height > FrameSize.Width)
            {
                iBlock = (int)((double)FrameSize.Height / (13.0 - MinH) + 0.5);
            }
            else
            {
                iBlock = (int)((double)FrameSize.Width / (17.0 - MinH) + 0.5);
            }
            // Continuing the example, 600/80 = 7.5, plus 0.9 is 8.4, truncated to 8 cells.
            iBlockHeight = (int)((double)FrameSize.Height / (double)iBlock + 0.9);
            // Math.Min keeps the index within mList's last entry, index 16, on tall frames. The
            // product iBlock*mList[k]*(2/iSpeed+1) equals the extra starting height
            // CalculateNextFrame gives piece number mList[k] over piece 0, so taller frames get a
            // longer fall. Example: 80-pixel cells, height index 8 (mList[8] = 41) and speed 1
            // give 80*41*3 = 9840 pixels.
            TotalMoveAmount = (int)((double)iBlock * (double)mList[Math.Min((int)iBlockHeight, mList.Count - 1)] * (2.0 / (double)iSpeed + 1.0));
            // The per-frame step scales with both the distance and the speed, so a higher speed
            // ends in fewer frames, as GetFrameCount assumes.
            dChange = (double)TotalMoveAmount * (double)iSpeed * RATIO;
        }

        /// <summary>
        /// Produces one frame into bmWaiting from the incoming frame (NextFrame) and the outgoing
        /// frame (PrevFrame) and returns true when a frame was drawn; it returns false once bDone
        /// is set, and also in the closing phase for a style other than 0 or 1.
        /// </summary>
        public override bool CalculateNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            // Working copies of both frames, released at the end of the call.
            Bitmap bmPicture1 = new Bitmap((Image)NextFrame);
            Bitmap bmPicture2 = new Bitmap((Image)PrevFrame);
            // A new ColorMatrix is the identity, so setting only the three colour diagonal entries
            // to 0.2 scales red, green and blue to 20% and leaves alpha unchanged.
            iaTempInvert = new ImageAttributes();
            System.Drawing.Imaging.ColorMatrix matrixTempInvert = new System.Drawing.Imaging.ColorMatrix();
            matrixTempInvert.Matrix00 = 0.2f;
            matrixTempInvert.Matrix11 = 0.2f;
            matrixTempInvert.Matrix22 = 0.2f;
            iaTempInvert.SetColorMatrix(matrixTempInvert);
            iaTempDark = new ImageAttributes();
            System.Drawing.Imaging.ColorMatrix matrixTempDark = new System.Drawing.Imaging.ColorMatrix();
            // Style 0 dims the incoming frame to 60%; style 1 keeps the identity matrix, which
            // makes bmDarker a plain copy.
            if (iStyle == 0)
            {
                matrixTempDark.Matrix00 = 0.6f;
                matrixTempDark.Matrix11 = 0.6f;
                matrixTempDark.Matrix22 = 0.6f;
            }
            else
            {
                matrixTempDark.Matrix00 = 1f;
                matrixTempDark.Matrix11 = 1f;
                matrixTempDark.Matrix22 = 1f;
            }
            iaTempDark.SetColorMatrix(matrixTempDark);
            // Both textures are rebuilt from the current frames on every call, and they have to
            // exist before DrawTetrisSquare runs because its texture brushes read them; they are
            // disposed just before the method returns.
            bmInverted = new Bitmap(bmPicture1.Width, bmPicture1.Height);
            bmDarker = new Bitmap(bmPicture1.Width, bmPicture1.Height);
            Graphics gTempInverted = Graphics.FromImage((Image)bmInverted);
            gTempInverted.DrawImage((Image)bmPicture2, new Rectangle(0, 0, bmPicture1.Width, bmPicture1.Height), 0, 0, bmPicture1.Width, bmPicture1.Height, GraphicsUnit.Pixel, iaTempInvert);
            gTempInverted.Dispose();
            Graphics gTempDarker = Graphics.FromImage((Image)bmDarker);
            gTempDarker.DrawImage((Image)bmPicture1, new Rectangle(0, 0, bmPicture1.Width, bmPicture1.Height), 0, 0, bmPicture1.Width, bmPicture1.Height, GraphicsUnit.Pixel, iaTempDark);
            gTempDarker.Dispose();
            bool bReturn = false;
            // Once bDone is set nothing is drawn, bmWaiting keeps the last frame and the method
            // returns false.
            if (!bDone)
            {
                if (!bFade)
                {
                    // Every fall frame starts again from a fresh copy of the outgoing frame, so
                    // moving pieces leave no trail; the previous bmWaiting is disposed before it
                    // is replaced.
                    if (bmWaiting != null)
                    {
                        bmWaiting.Dispose();
                        bmWaiting = null;
                    }
                    bmWaiting = new Bitmap((Image)bmPicture2);
                    Graphics gTemp = Graphics.FromImage((Image)bmWaiting);
                    // Runs from the last piece to the first, so pieces with lower indexes, which
                    // start lower and land first, are painted last and sit on top where shapes
                    // overlap.
                    for (int iLoop = yList.Count - 1; iLoop >= 0; iLoop--)
                    {
                        // Top of piece i = dChange*iIteration + 0.5 - iBlock*i*(2/iSpeed+1) +
                        // rList[i] - 2*iBlock, so each later index starts one stride higher. With
                        // 80-pixel cells, speed 1 and iIteration 0, piece 0 sits at (int)(-159.5)
                        // = -159, two cells above the top edge, and piece 1 starts 240 pixels
                        // above that. The int cast truncates toward zero.
                        int iBlockYLoc = (int)((dChange * iIteration + 0.5) - ((double)iBlock * (double)iLoop * (2.0 / (double)iSpeed + 1.0)) + rList[(int)iLoop] - iBlock * 2.0);
                        // Once a piece reaches its landing top, frame height minus yList*iBlock,
                        // it is held there: on a 600-pixel frame with 80-pixel cells, row 2 lands
                        // at 600-160 = 440.
                        if (iBlockYLoc > bmPicture1.Height - yList[iLoop] * iBlock) iBlockYLoc = bmPicture1.Height - yList[(int)iLoop] * iBlock;
                        // The column is turned into pixels here; DrawTetrisSquare paints straight
                        // into bmWaiting through its own Graphics and returns that same bitmap.
                        gTemp.DrawImage(DrawTetrisSquare(bmWaiting, tList[(int)iLoop], xList[(int)iLoop] * iBlock, iBlockYLoc, iBlock, yList[(int)iLoop]), 0, 0);
                    }
                    // Ends the fall once the distance piece 0 has travelled, less two steps,
                    // passes TotalMoveAmount; the snapshot is taken and iIteration goes to 0,
                    // which the increment at the end turns into 1 for the first closing frame.
                    if (TotalMoveAmount < dChange * (iIteration - 2))
                    {
                        bFade = true;
                        bmFinishedBlocks = new Bitmap((Image)bmWaiting);
                        iIteration = 0;
                    }
                    bReturn = true;
                    gTemp.Dispose();
                }
                else
                {
                    // Style 0 closing phase: the incoming frame is drawn with rising opacity over
                    // the stacked blocks.
                    if (bFade && iStyle == 0)
                    {
                        if (bmWaiting != null)
                        {
                            bmWaiting.Dispose();
                            bmWaiting = null;
                        }
                        // Starting each closing frame from the snapshot keeps the overlay's alpha
                        // absolute instead of adding up.
                        bmWaiting = new Bitmap((Image)bmFinishedBlocks);
                        Graphics gTemp = Graphics.FromImage((Image)bmWaiting);
                        ImageAttributes iaTemp = new ImageAttributes();
                        System.Drawing.Imaging.ColorMatrix ccTemp = new System.Drawing.Imaging.ColorMatrix();
                        // Matrix33 scales alpha: iIteration 1 gives 0.2, 5 gives 0.6 and 9 gives
                        // 1.0. At 10 the matrix stays the identity, so the incoming frame is drawn
                        // fully opaque while bDone ends the animation, which makes ten closing
                        // frames.
                        if (iIteration < 10) ccTemp.Matrix33 = 0.1f * iIteration + 0.1f; else bDone = true;
                        iaTemp.SetColorMatrix(ccTemp);
                        gTemp.DrawImage((Image)bmPicture1, new Rectangle(0, 0, bmPicture1.Width, bmPicture1.Height), 0, 0, bmPicture1.Width, bmPicture1.Height, GraphicsUnit.Pixel, iaTemp);
                        gTemp.Dispose();
                        iaTemp.Dispose();
                        bReturn = true;
                    }
                    else
                    {
                        // Style 1 closing phase: every piece is redrawn at its landing spot onto
                        // the existing bmWaiting, not a fresh copy, while DrawBlock widens each
                        // fill with iIteration; iIteration 8 sets bDone, which makes eight closing
                        // frames, two fewer than style 0.
                        if (bFade && iStyle == 1)
                        {
                            Graphics gTemp = Graphics.FromImage((Image)bmWaiting);
                            for (int iLoop = yList.Count - 1; iLoop >= 0; iLoop--)
                            {
                                int iBlockYLoc = bmPicture1.Height - yList[(int)iLoop] * iBlock;
                                gTemp.DrawImage(DrawTetrisSquare(bmWaiting, tList[(int)iLoop], xList[(int)iLoop] * iBlock, iBlockYLoc, iBlock, yList[(int)iLoop]), 0, 0);
                            }
                            gTemp.Dispose();
                            if (iIteration > 7) bDone = true;
                            bReturn = true;
                        }
                    }
                }
                // Counts every frame drawn while not done, in both phases.
                iIteration++;
            }
            // Only the temporary bitmaps are released here; bmWaiting and bmFinishedBlocks live on
            // until they are replaced or until dispose.
            if (bmPicture1 != null) bmPicture1.Dispose();
            if (bmPicture2 != null) bmPicture2.Dispose();
            if (bmInverted != null) bmInverted.Dispose();
            if (bmDarker != null) bmDarker.Dispose();
            return bReturn;
        }

        /// <summary>
        /// Draws one piece into OldPicture and returns OldPicture. Type 1 to 19 picks a four-cell
        /// shape, and both styles give each type the same four cells. (X, Y) is the top-left corner
        /// of an anchor cell, and several shapes reach left of or above it, so it is not always the
        /// bounding-box corner. YLoc receives the piece's landing row; types outside 1 to 19 draw
        /// nothing.
        /// </summary>
        private Bitmap DrawTetrisSquare(Bitmap OldPicture, int Type, int X, int Y, int Block, int YLoc)
        {
            Graphics gBitmap = Graphics.FromImage((Image)OldPicture);
            // Style 0: the cells are filled as whole rectangles and outlined with a thick textured
            // pen.
            if (iStyle == 0)
            {
                // Texture brushes tile by default, so shifting by Y + YLoc*Block (the piece's
                // offset from its landing top, plus the frame height) makes the texture move with
                // the piece and always show the slice of the incoming frame that lies under its
                // landing spot. Example: landing top 440 on a 600-pixel frame, Y = -159: the shift
                // is 1, so the piece's top row shows texture row -160 mod 600 = 440.
                Brush bBrush = (Brush)new TextureBrush((Image)bmDarker);
                ((TextureBrush)bBrush).TranslateTransform(0.0f, (float)(Y + (double)YLoc * ((double)Block * 1.0)));
                // The outline pen takes its colour from the dimmed outgoing frame and is one fifth
                // of a cell wide, 16 pixels for 80-pixel cells.
                Brush b = (Brush)new TextureBrush((Image)bmInverted);
                Pen pen = new Pen(b, (float)Block / 5f);
                // Pieces more than five cells above the top edge are skipped; the pen and brushes
                // are still created and then disposed below.
                if (Y > -Block * 5)
                {
                    switch (Type)
                    {
                        // Square of 2x2 cells: one fill, the outer border, then a centre line each
                        // way to split it into four cells.
                        case 1:
                            gBitmap.FillRectangle(bBrush, X, Y, Block * 2, Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 2, Y);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block * 2, Y, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y + Block * 2, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 2);
                            break;
                        // Four cells in a horizontal row; case 3 is the same row standing upright.
                        case 2:
                            gBitmap.FillRectangle(bBrush, X, Y, Block * 4, Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 4, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 4, Y + Block);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 2, Y, X + Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 3, Y, X + Block * 3, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 4, Y, X + Block * 4, Y + Block);
                            break;
                        case 3:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block * 4);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 4);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 4);
                            gBitmap.DrawLine(pen, X, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X, Y + Block * 2, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y + Block * 3, X + Block, Y + Block * 3);
                            gBitmap.DrawLine(pen, X, Y + Block * 4, X + Block, Y + Block * 4);
                            break;
                        // From here on each case fills two rectangles that together cover four
                        // cells, then draws every outer and inner cell border, some of them
                        // running across both rectangles.
                        case 4:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block * 2);
                            gBitmap.FillRectangle(bBrush, X + Block, Y + Block, Block, Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y + Block * 2, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 3);
                            gBitmap.DrawLine(pen, X + Block * 2, Y + Block, X + Block * 2, Y + Block * 3);
                            gBitmap.DrawLine(pen, X + Block, Y + Block * 3, X + Block * 2, Y + Block * 3);
                            break;
                        // Cells (X, Y), (X+Block, Y), (X+Block, Y-Block) and (X+Block*2, Y-Block):
                        // this shape reaches one row above the anchor.
                        case 5:
                            gBitmap.FillRectangle(bBrush, X, Y, Block * 2, Block);
                            gBitmap.FillRectangle(bBrush, X + Block, Y - Block, Block * 2, Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 3, Y);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y - Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 2, Y - Block, X + Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 3, Y - Block, X + Block * 3, Y);
                            gBitmap.DrawLine(pen, X + Block, Y - Block, X + Block * 3, Y - Block);
                            break;
                        case 6:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block * 2);
                            gBitmap.FillRectangle(bBrush, X - Block, Y + Block, Block, Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 3);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X - Block, Y + Block, X - Block, Y + Block * 3);
                            gBitmap.DrawLine(pen, X, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X - Block, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X - Block, Y + Block * 2, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X - Block, Y + Block * 3, X, Y + Block * 3);
                            break;
                        case 7:
                            gBitmap.FillRectangle(bBrush, X, Y, Block * 2, Block);
                            gBitmap.FillRectangle(bBrush, X + Block, Y + Block, Block * 2, Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 2, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 3, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y + Block * 2, X + Block * 3, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block * 2, Y, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block * 3, Y + Block, X + Block * 3, Y + Block * 2);
                            break;
                        case 8:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block);
                            gBitmap.FillRectangle(bBrush, X, Y + Block, Block * 3, Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 3, Y + Block);
                            gBitmap.DrawLine(pen, X, Y + Block * 2, X + Block * 3, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block * 2, Y + Block, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block * 3, Y + Block, X + Block * 3, Y + Block * 2);
                            break;
                        // Anchor cell plus a column of three cells to its left, starting on the
                        // anchor's row.
                        case 9:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block);
                            gBitmap.FillRectangle(bBrush, X - Block, Y, Block, Block * 3);
                            gBitmap.DrawLine(pen, X - Block, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X - Block, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X - Block, Y + Block * 2, X, Y + Block * 2);
                            gBitmap.DrawLine(pen, X - Block, Y + Block * 3, X, Y + Block * 3);
                            gBitmap.DrawLine(pen, X - Block, Y, X - Block, Y + Block * 3);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 3);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block);
                            break;
                        // Anchor cell plus a row of three cells one row above, ending over the
                        // anchor, so the shape reaches two columns left and one row up.
                        case 10:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block);
                            gBitmap.FillRectangle(bBrush, X - Block * 2, Y - Block, Block * 3, Block);
                            gBitmap.DrawLine(pen, X - Block * 2, Y - Block, X + Block, Y - Block);
                            gBitmap.DrawLine(pen, X - Block * 2, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X - Block * 2, Y - Block, X - Block * 2, Y);
                            gBitmap.DrawLine(pen, X - Block, Y - Block, X - Block, Y);
                            gBitmap.DrawLine(pen, X, Y - Block, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y - Block, X + Block, Y + Block);
                            break;
                        case 11:
                            gBitmap.FillRectangle(bBrush, X, Y, Block * 2, Block);
                            gBitmap.FillRectangle(bBrush, X + Block, Y - Block * 2, Block, Block * 2);
                            gBitmap.DrawLine(pen, X + Block, Y - Block * 2, X + Block * 2, Y - Block * 2);
                            gBitmap.DrawLine(pen, X + Block, Y - Block, X + Block * 2, Y - Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 2, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y - Block * 2, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 2, Y - Block * 2, X + Block * 2, Y + Block);
                            break;
                        case 12:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block * 2);
                            gBitmap.FillRectangle(bBrush, X - Block * 2, Y + Block, Block * 2, Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X - Block * 2, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X - Block * 2, Y + Block * 2, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X - Block * 2, Y + Block, X - Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X - Block, Y + Block, X - Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 2);
                            break;
                        case 13:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block);
                            gBitmap.FillRectangle(bBrush, X - Block, Y - Block * 2, Block, Block * 3);
                            gBitmap.DrawLine(pen, X - Block, Y - Block * 2, X - Block, Y + Block);
                            gBitmap.DrawLine(pen, X, Y - Block * 2, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X - Block, Y - Block * 2, X, Y - Block * 2);
                            gBitmap.DrawLine(pen, X - Block, Y - Block, X, Y - Block);
                            gBitmap.DrawLine(pen, X - Block, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X - Block, Y + Block, X + Block, Y + Block);
                            break;
                        case 14:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block);
                            gBitmap.FillRectangle(bBrush, X, Y - Block, Block * 3, Block);
                            gBitmap.DrawLine(pen, X, Y - Block, X + Block * 3, Y - Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 3, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X, Y - Block, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y - Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 2, Y - Block, X + Block * 2, Y);
                            gBitmap.DrawLine(pen, X + Block * 3, Y - Block, X + Block * 3, Y);
                            break;
                        case 15:
                            gBitmap.FillRectangle(bBrush, X, Y, Block * 2, Block);
                            gBitmap.FillRectangle(bBrush, X + Block, Y + Block, Block, Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 2, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y + Block * 2, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block, Y + Block * 3, X + Block * 2, Y + Block * 3);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 3);
                            gBitmap.DrawLine(pen, X + Block * 2, Y, X + Block * 2, Y + Block * 3);
                            break;
                        case 16:
                            gBitmap.FillRectangle(bBrush, X, Y, Block * 3, Block);
                            gBitmap.FillRectangle(bBrush, X + Block, Y + Block, Block, Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 3, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block * 3, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y + Block * 2, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block * 2, Y, X + Block * 2, Y + Block * 2);
                            gBitmap.DrawLine(pen, X + Block * 3, Y, X + Block * 3, Y + Block);
                            break;
                        case 17:
                            gBitmap.FillRectangle(bBrush, X, Y, Block, Block * 3);
                            gBitmap.FillRectangle(bBrush, X - Block, Y + Block, Block, Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X - Block, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X - Block, Y + Block * 2, X + Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y + Block * 3, X + Block, Y + Block * 3);
                            gBitmap.DrawLine(pen, X - Block, Y + Block, X - Block, Y + Block * 2);
                            gBitmap.DrawLine(pen, X, Y, X, Y + Block * 3);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block * 3);
                            break;
                        case 18:
                            gBitmap.FillRectangle(bBrush, X - Block * 2, Y, Block * 3, Block);
                            gBitmap.FillRectangle(bBrush, X - Block, Y - Block, Block, Block);
                            gBitmap.DrawLine(pen, X - Block, Y - Block, X, Y - Block);
                            gBitmap.DrawLine(pen, X - Block * 2, Y, X + Block, Y);
                            gBitmap.DrawLine(pen, X - Block * 2, Y + Block, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X - Block * 2, Y, X - Block * 2, Y + Block);
                            gBitmap.DrawLine(pen, X - Block, Y - Block, X - Block, Y + Block);
                            gBitmap.DrawLine(pen, X, Y - Block, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y, X + Block, Y + Block);
                            break;
                        case 19:
                            gBitmap.FillRectangle(bBrush, X, Y - Block * 2, Block, Block * 3);
                            gBitmap.FillRectangle(bBrush, X + Block, Y - Block, Block, Block);
                            gBitmap.DrawLine(pen, X, Y - Block * 2, X, Y + Block);
                            gBitmap.DrawLine(pen, X + Block, Y - Block * 2, X + Block, Y + Block);
                            gBitmap.DrawLine(pen, X + Block * 2, Y - Block, X + Block * 2, Y);
                            gBitmap.DrawLine(pen, X, Y - Block * 2, X + Block, Y - Block * 2);
                            gBitmap.DrawLine(pen, X, Y - Block, X + Block * 2, Y - Block);
                            gBitmap.DrawLine(pen, X, Y, X + Block * 2, Y);
                            gBitmap.DrawLine(pen, X, Y + Block, X + Block, Y + Block);
                            break;
                    }
                }
                // Disposed inside the style 0 branch because they were created there.
                pen.Dispose();
                b.Dispose();
                bBrush.Dispose();
            }

            // Style 1: each case lists four cell positions and DrawBlock draws each cell on its
            // own; this branch has no check for pieces far above the top edge.
            if (iStyle == 1)
            {
                // Same texture shift as in style 0, so a cell shows the part of the incoming frame
                // it will land on.
                Brush bBrush = (Brush)new TextureBrush((Image)bmDarker);
                ((TextureBrush)bBrush).TranslateTransform(0.0f, (float)(Y + (double)YLoc * ((double)Block * 1.0)));
                switch (Type)
                {
                    // Cell order only matters in the closing phase, where the enlarged fills spill
                    // into neighbouring cells and later cells paint over earlier ones.
                    case 1:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 2:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block * 2, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block * 3, Y, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 3:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block * 2, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block * 3, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 4:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 5:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block * 2, Y - Block, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 6:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y + Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 7:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block * 2, Y + Block, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 8:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block * 2, Y + Block, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 9:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y + Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 10:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block * 2, Y - Block, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 11:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y - Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 12:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block * 2, Y + Block, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 13:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y - Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 14:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block * 2, Y - Block, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 15:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 16:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block * 2, Y, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 17:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y + Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y + Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 18:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X - Block * 2, Y, YLoc, Block, bBrush, gBitmap);
                        break;
                    case 19:
                        DrawBlock(X, Y, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X + Block, Y - Block, YLoc, Block, bBrush, gBitmap);
                        DrawBlock(X, Y - Block * 2, YLoc, Block, bBrush, gBitmap);
                        break;
                }
                bBrush.Dispose();
            }
            gBitmap.Dispose();
            return OldPicture;
        }

        /// <summary>
        /// Each group of three Adds defines one piece: shape type for DrawTetrisSquare, anchor
        /// column in cells, and landing row in cells counted up from the bottom edge, giving a
        /// landing top of frame height minus row*iBlock. Seventy-three pieces are listed, and the
        /// list position sets the fall order, since every later index starts one stride higher.
        /// </summary>
        private void CreateAnimation()
        {
            // First piece: a 2x2 square at column 5 whose landing top is two cells above the
            // bottom edge, so it fills the two bottom rows at columns 5 and 6.
            tList.Add(1);
            xList.Add(5);
            yList.Add(2);
            // Type 18 extends two cells left of its anchor and one up, so it lands on columns 10
            // to 12 of the bottom row with one cell above column 11.
            tList.Add(18);
            xList.Add(12);
            yList.Add(1);
            tList.Add(13);
            xList.Add(14);
            yList.Add(1);
            tList.Add(2);
            xList.Add(1);
            yList.Add(1);
            tList.Add(7);
            xList.Add(14);
            yList.Add(2);
            tList.Add(6);
            xList.Add(1);
            yList.Add(3);
            tList.Add(12);
            xList.Add(9);
            yList.Add(2);
            tList.Add(15);
            xList.Add(1);
            yList.Add(4);
            tList.Add(4);
            xList.Add(6);
            yList.Add(4);
            tList.Add(17);
            xList.Add(12);
            yList.Add(4);
            tList.Add(15);
            xList.Add(7);
            yList.Add(4);
            tList.Add(17);
            xList.Add(17);
            yList.Add(3);
            tList.Add(5);
            xList.Add(3);
            yList.Add(2);
            tList.Add(4);
            xList.Add(9);
            yList.Add(4);
            tList.Add(8);
            xList.Add(14);
            yList.Add(4);
            tList.Add(3);
            xList.Add(0);
            yList.Add(6);
            tList.Add(6);
            xList.Add(4);
            yList.Add(5);
            tList.Add(7);
            xList.Add(14);
            yList.Add(5);
            tList.Add(5);
            xList.Add(10);
            yList.Add(4);
            tList.Add(6);
            xList.Add(6);
            yList.Add(6);
            tList.Add(8);
            xList.Add(1);
            yList.Add(6);
            tList.Add(17);
            xList.Add(17);
            yList.Add(6);
            tList.Add(15);
            xList.Add(12);
            yList.Add(6);
            tList.Add(1);
            xList.Add(7);
            yList.Add(6);
            tList.Add(1);
            xList.Add(2);
            yList.Add(7);
            tList.Add(5);
            xList.Add(15);
            yList.Add(6);
            tList.Add(5);
            xList.Add(9);
            yList.Add(5);
            tList.Add(16);
            xList.Add(13);
            yList.Add(7);
            tList.Add(10);
            xList.Add(9);
            yList.Add(6);
            tList.Add(5);
            xList.Add(0);
            yList.Add(7);
            tList.Add(1);
            xList.Add(15);
            yList.Add(9);
            tList.Add(5);
            xList.Add(4);
            yList.Add(6);
            tList.Add(12);
            xList.Add(12);
            yList.Add(8);
            tList.Add(16);
            xList.Add(3);
            yList.Add(8);
            tList.Add(2);
            xList.Add(6);
            yList.Add(8);
            tList.Add(15);
            xList.Add(16);
            yList.Add(10);
            tList.Add(11);
            xList.Add(13);
            yList.Add(8);
            tList.Add(14);
            xList.Add(0);
            yList.Add(8);
            tList.Add(4);
            xList.Add(9);
            yList.Add(10);
            tList.Add(7);
            xList.Add(2);
            yList.Add(10);
            tList.Add(2);
            xList.Add(5);
            yList.Add(9);
            tList.Add(14);
            xList.Add(11);
            yList.Add(8);
            tList.Add(13);
            xList.Add(1);
            yList.Add(10);
            tList.Add(6);
            xList.Add(16);
            yList.Add(12);
            tList.Add(7);
            xList.Add(9);
            yList.Add(11);
            tList.Add(15);
            xList.Add(16);
            yList.Add(13);
            tList.Add(5);
            xList.Add(12);
            yList.Add(10);
            tList.Add(11);
            xList.Add(5);
            yList.Add(10);
            tList.Add(1);
            xList.Add(14);
            yList.Add(13);
            tList.Add(16);
            xList.Add(3);
            yList.Add(11);
            tList.Add(1);
            xList.Add(7);
            yList.Add(11);
            tList.Add(5);
            xList.Add(1);
            yList.Add(11);
            tList.Add(5);
            xList.Add(11);
            yList.Add(11);
            tList.Add(4);
            xList.Add(0);
            yList.Add(14);
            tList.Add(7);
            xList.Add(3);
            yList.Add(13);
            tList.Add(8);
            xList.Add(7);
            yList.Add(13);
            tList.Add(17);
            xList.Add(2);
            yList.Add(15);
            tList.Add(7);
            xList.Add(9);
            yList.Add(13);
            tList.Add(5);
            xList.Add(5);
            yList.Add(13);
            tList.Add(18);
            xList.Add(13);
            yList.Add(13);
            tList.Add(1);
            xList.Add(3);
            yList.Add(15);
            tList.Add(1);
            xList.Add(0);
            yList.Add(16);
            tList.Add(6);
            xList.Add(9);
            yList.Add(15);
            tList.Add(3);
            xList.Add(17);
            yList.Add(17);
            tList.Add(1);
            xList.Add(13);
            yList.Add(15);
            tList.Add(6);
            xList.Add(6);
            yList.Add(16);
            tList.Add(11);
            xList.Add(15);
            yList.Add(14);
            tList.Add(5);
            xList.Add(10);
            yList.Add(14);
            tList.Add(10);
            xList.Add(15);
            yList.Add(15);
            tList.Add(16);
            xList.Add(9);
            yList.Add(16);
            tList.Add(1);
            xList.Add(7);
            yList.Add(16);
            tList.Add(2);
            xList.Add(2);
            yList.Add(16);
            // Last piece, index 72: with 80-pixel cells and speed 1 it starts 72*80*3 = 17280
            // pixels higher than the first piece.
            tList.Add(16);
            xList.Add(11);
            yList.Add(17);	
  

            // mList is indexed by the frame height in blocks and used only to scale
            // TotalMoveAmount; its last entry counts every piece, so taller frames use it too.
            mList.Add(0);	
	// Seventeen increasing entries with indexes 0 to 16; the constructor's Math.Min keeps
	// iBlockHeight within that range.
	mList.Add(12);	
	mList.Add(14);	
	mList.Add(16);	
	mList.Add(23);	
	mList.Add(27);	
	mList.Add(32);	
	mList.Add(34);	
	mList.Add(41);	
	mList.Add(45);	
	mList.Add(51);	
	mList.Add(53);	
	mList.Add(58);	
	mList.Add(63);	
	mList.Add(68);	
	mList.Add(71);	
	mList.Add(73);	
        }

        /// <summary>
        /// Draws one bevelled cell and fills it with the texture brush b. The five outlines share
        /// their top-left corner at x+1 but each shrinks by one pixel, so on the right and bottom
        /// they step inward (gray at x+Block-1, dark gray at x+Block-2 and light gray at x+Block-3
        /// for any Block), while on the top and left they overlap and the last one drawn shows.
        /// YLoc is not used here. Five pens are created and disposed on every call.
        /// </summary>
        private void DrawBlock(int x, int Y, int YLoc, int Block, Brush b, Graphics g)
        {
            Pen pBlack = new Pen(Color.Black);
            Pen pWhite = new Pen(Color.White);
            Pen pLightGray = new Pen(Color.LightGray);
            Pen pDarkGray = new Pen(Color.DarkGray);
            Pen pGray = new Pen(Color.Gray);
            g.DrawRectangle(pBlack, new Rectangle(x, Y, Block, Block));
            g.DrawRectangle(pGray, new Rectangle(x + 1, Y + 1, Block - 2, Block - 2));
            g.DrawRectangle(pDarkGray, new Rectangle(x + 1, Y + 1, Block - 3, Block - 3));
            g.DrawRectangle(pLightGray, new Rectangle(x + 1, Y + 1, Block - 4, Block - 4));
            g.DrawRectangle(pWhite, new Rectangle(x + 1, Y + 1, Block - 5, Block - 5));
            // During the fall the fill stays inside the bevel; in the closing phase it moves out
            // by iIteration/2 (integer division) on the top and left and grows by iIteration
            // overall. With 80-pixel cells, iIteration 6 fills from x-1 with size 81, and
            // iIteration 8 fills from x-2 with size 83, covering the bevel lines.
            if (!bFade)
            {
                g.FillRectangle(b, x + 2, Y + 2, Block - 5, Block - 5);
            }
            else
            {
                g.FillRectangle(b, x + 2 - iIteration / 2, Y + 2 - iIteration / 2, Block - 5 + iIteration, Block - 5 + iIteration);
            }
            pWhite.Dispose();
            pBlack.Dispose();
            pDarkGray.Dispose();
            pGray.Dispose();
            pLightGray.Dispose();
        }

        /// <summary>
        /// Returns a new copy, so the caller owns it while bmWaiting stays with this object until
        /// the next frame or dispose.
        /// </summary>
        public override Bitmap GetFrame()
        {
            return new Bitmap((Image)bmWaiting);
        }

        /// <summary>
        /// The counts are fixed per speed and are not computed from TotalMoveAmount; style 1
        /// subtracts 2 because its closing phase runs eight frames against ten for style 0. Speeds
        /// outside 1 to 5 are not listed.
        /// </summary>
        public override int GetFrameCount()
        {
            int i = 0;
            switch (iSpeed)
            {
                case 1:
                    i = 105;
                    break;
                case 2:
                    i = 59;
                    break;
                case 3:
                    i = 44;
                    break;
                case 4:
                    i = 36;
                    break;
                case 5:
                    i = 32;
                    break;
            }
            if (iStyle == 1) i -= 2;
            return i;
        }

        /// <summary>
        /// Frees the two bitmaps kept between frames, since bmInverted and bmDarker are already
        /// freed at the end of each CalculateNextFrame; setting the fields to null makes a second
        /// call skip them.
        /// </summary>
        public override void dispose()
        {
            if (bmWaiting != null)
            {
                bmWaiting.Dispose();
                bmWaiting = null;
            }
            if (bmFinishedBlocks != null)
            {
                bmFinishedBlocks.Dispose();
                bmFinishedBlocks = null;
            }
        }
    }
}
