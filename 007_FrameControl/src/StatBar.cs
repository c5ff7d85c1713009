/*
 * Draws one collapsible titled bar of name/value items inside a stacked panel and reports which
 * cursor to show over it. Instances share a static count that gives each bar an ID and sizes an
 * expanded bar so the other bars' 20-pixel headers still fit. Bar 0 has no toggle box or hot
 * spots. Items added with AddItem are laid out in columns whose width comes from the widest
 * measured item.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace FrameControl
{
    class StatBar
    {
        #region VARIABLES

        /// <summary>
        /// Shared by all bars: the number created since the last Dispose, used for IDs and for the
        /// expanded height.
        /// </summary>
        private static int iTotal = 0;
        /// <summary>
        /// Shared first-draw flag: whichever bar is drawn first starts expanded.
        /// </summary>
        private static bool bFirstTime = true;       
        private bool bChecked, bBoxHighlighted;
        public int Y, iWidth, iHeight, iHeightBar;
        private int iBarID;
        public string sTitle;
        /// <summary>
        /// Index 0 is the toggle box and index 1 is the header strip; both are set in Draw.
        /// </summary>
        private List<Rectangle> rctHotSpots;
        private List<string> sNames;        
        private List<string> sInfos;     

        #endregion

        #region CONSTRUCTOR & DESTRUCTOR
        public StatBar(string sTitleBar)
        {            
            sTitle = sTitleBar;

            Y = 0; iWidth = 0; iHeight = 0; iHeightBar = 20;
            bChecked = false; bBoxHighlighted = false;

            rctHotSpots = new List<Rectangle>();
            rctHotSpots.Add(new Rectangle());
            rctHotSpots.Add(new Rectangle());
            
            // IDs run 0, 1, 2 in creation order until Dispose resets the count.
            iBarID = iTotal++;
            sNames = new List<string>();
            sInfos = new List<string>();
        }
        #endregion      

        #region PUBLIC METHODS

        public bool Checked()
        {
            return bChecked;
        }
        public void Check(bool bCheck)
        {
            bChecked = bCheck;
        }
        public void Draw(Graphics g)
        {            
            if (bFirstTime == true)
            {
                bChecked = true;
                bFirstTime = false;
            }

            if (bChecked)
            {
                // An expanded bar takes the panel height minus 20 pixels per bar, plus 18. For
                // example, iHeight 300 with 3 bars gives 258, while a collapsed bar is 20.
                iHeightBar = iHeight - (20 * iTotal) + 18;                   
            }
            else
            {
                iHeightBar = 20;
            }

            Brush oBrushLineLight = new SolidBrush(Color.FromArgb(255, 163, 190, 219));
            Brush oBrushLineDark = new SolidBrush(Color.FromArgb(255, 153, 180, 209));
            Brush oBrushBlack;
            Pen pLines = new Pen(oBrushLineLight, 1);
            
            for (int i = 0; i < 20; i++)
            {
                g.DrawLine(pLines, 0, i + Y, iWidth, i + Y);
                pLines.Color = Color.FromArgb(153 - (i * 2), 180 - (i * 2), 209 - (i * 2));
            }

            oBrushBlack = new SolidBrush(Color.Black);
            Font oFont = new Font("Times New Roman", 12);            

            //Draw Text
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            g.DrawString(sTitle, oFont, oBrushBlack, 4, 0 + Y);
            oBrushBlack.Dispose();
                        
            //Draw Box

            //Get caption box
            {
                oBrushBlack = new SolidBrush(Color.FromArgb(255, 0, 0, 0));
                oFont = new Font("Times New Roman", 12);
                // Bar 0 gets a placeholder box at -1, -1 and keeps the empty header rectangle from
                // the constructor, so it shows no toggle.
                rctHotSpots[0] = new Rectangle(-1, -1, 0, 0);
                if (iBarID != 0)
                {
                    g.DrawRectangle(pLines, iWidth - 20, 2 + Y, 15, 15);

                    if (bBoxHighlighted)
                        g.FillRectangle(oBrushLineLight, iWidth - 19, 3 + Y, 13, 13);
                    else
                        g.FillRectangle(oBrushLineDark, iWidth - 19, 3 + Y, 13, 13);

                    // An expanded bar shows an underscore in its box, and a collapsed one shows +.
                    if (bChecked)
                    {
                        oFont = new Font("Times New Roman", 10.5f);
                        g.DrawString("_", oFont, oBrushBlack, iWidth - 18, Y - 6);
                    }
                    else
                    {
                        oFont = new Font("Times New Roman", 12f);
                        g.DrawString("+", oFont, oBrushBlack, iWidth - 20 , Y);
                    }
                    rctHotSpots[0] = new Rectangle(iWidth - 20, 2 + Y, 15, 15);
                    rctHotSpots[1] = new Rectangle(2, Y, iWidth - 4, 20);
                }
            }
            oBrushBlack.Dispose();
            //Draw Stat bar
            if (bChecked == true)
            {
                int iLargestString = GetLongestString();
                if (iLargestString > 0)
                {
                    // The column count is how many widest items fit across. For example, iWidth
                    // 500 and widest 160 give 3 columns, each 500 / 3 + (500 % 3) / 3 = 166 pixels
                    // wide. If one item is wider than the bar, a single full-width column is used.
                    int iColumns = iWidth / iLargestString;
                    int iColumnsWidth = -1;
                    if (iColumns != 0)
                    {
                        iColumnsWidth = iWidth % iColumns;
                        iColumnsWidth = iWidth / iColumns + iColumnsWidth / iColumns;
                    }
                    else
                        iColumnsWidth = iWidth;
                    DrawText(g, iColumns, iColumnsWidth);
                    Pen pColLines = new Pen(Color.LightBlue);
                    // Separator lines go between columns, from below the header to the bottom of
                    // the bar.
                    for (int i = 1; iColumns > 1 && i < iColumns; i++)
                        g.DrawLine(pColLines, iColumnsWidth * i, (20 + Y), iColumnsWidth * i, Y + iHeightBar - 2);
                    pColLines.Dispose();
                }
            }

            //End drawing

            pLines.Color = Color.FromArgb(255, 83, 110, 129);
            g.DrawLine(pLines, 2, Y + iHeightBar - 1, iWidth - 4, Y + iHeightBar - 1);
            pLines.Dispose();
        }
        //Input:  current mouse x and y
        public Cursor CheckHotSpots(int iMouseX, int iMouseY)
        {
            bool bIsInside = false;
            Cursor cCursor = Cursors.No;
            
            for (int i = 0; bIsInside == false && i < rctHotSpots.Count; i++)
                bIsInside = iMouseX >= rctHotSpots[i].X && iMouseX <= rctHotSpots[i].Right && iMouseY >= rctHotSpots[i].Top && iMouseY <= rctHotSpots[i].Bottom;

            // Also records whether the mouse is over the toggle box, which the next Draw uses to
            // highlight it. The result is Hand over the box, Arrow over the header and No anywhere
            // else, and edges count as inside.
            bBoxHighlighted = (iMouseX >= rctHotSpots[0].X && iMouseX <= rctHotSpots[0].Right && iMouseY >= rctHotSpots[0].Top && iMouseY <= rctHotSpots[0].Bottom);

            if (bBoxHighlighted)
                cCursor = Cursors.Hand;
            else if (iMouseX >= rctHotSpots[1].X && iMouseX <= rctHotSpots[1].Right && iMouseY >= rctHotSpots[1].Top && iMouseY <= rctHotSpots[1].Bottom)
                cCursor = Cursors.Arrow;    

            return cCursor;
        }
        /// <summary>
        /// Names and infos are kept in two parallel lists, paired by index.
        /// </summary>
        public void AddItem(string sName, string sInfo)
        {
            sNames.Add(sName);
            sInfos.Add(sInfo);
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Measures each item on a scratch bitmap as the name plus ": " in 10 pt regular and the
        /// info in 11 pt bold. It returns the widest plus 20 pixels of padding, or 0 when there are
        /// no items, and Draw then skips the item area.
        /// </summary>
        private int GetLongestString()
        {
            Bitmap b = new Bitmap(100, 100);
            Graphics g = Graphics.FromImage(b);
            Font fReg = new Font("Times New Roman", 10);
            Font fBold = new Font("Times New Roman", 11, FontStyle.Bold);
            int iLargestString = 0;
            
            //Measure every item queued
            for (int i = 0; i < sNames.Count; i++)
                if((iLargestString - 20) < (int)(g.MeasureString(sNames[i] + ": ", fReg).Width + g.MeasureString(sInfos[i], fBold).Width))
                    iLargestString = (int)(g.MeasureString(sNames[i] + ": ", fReg).Width + g.MeasureString(sInfos[i], fBold).Width) + 20;

            g.Dispose();
            b.Dispose();
            return iLargestString;
        }

        //API: DrawText
        //Writes values along box, naturally accounts for unknown values
        private void DrawText(Graphics g, int iColumns, int iColumnsWidth)
        {
            //Variables
            int iColumn = 0;
            int iRow = 0;
            int iX = 0, iY = 0;
            int iStringWidth = 0;
            Font fReg = new Font("Times New Roman", 10);
            Font fBold = new Font("Times New Roman", 11, FontStyle.Bold);
            Brush oBrushBlack = new SolidBrush(Color.Black);

            //Draw all values
            for (int i = 0; i < sNames.Count; i++)
            {
                // Starts a new column once the row offset reaches 40 pixels short of the bar
                // height. For example, iHeightBar 258 allows rows 0 to 10, which is 11 items per
                // column.
                if ((iRow * 20) >= iHeightBar - 40)
                {
                    iRow = 0;
                    iColumn++;
                }

                iX = iColumn * iColumnsWidth + 4;
                iY = (iRow * 20) + 20 + Y;
                iStringWidth = (int)g.MeasureString(sNames[i] + ": ", fBold).Width;

                g.DrawString(sNames[i] + ": ", fBold, oBrushBlack, iX, iY);

                // Values are drawn right after the bold label and 2 pixels lower.
                g.DrawString(sInfos[i], fReg, oBrushBlack, iX + iStringWidth, iY + 2);
                iRow++;
            }
            oBrushBlack.Dispose();
        }
        #endregion

        public void Dispose()
        {
            // Only resets the shared count, so the next bars created number from 0 again.
            iTotal = 0;
        }

        public void Clear()
        {
            sNames.Clear();
            sInfos.Clear();
        }
    }
}
