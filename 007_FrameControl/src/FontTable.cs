/*
 * Caches glyph bitmaps for one font, keyed by character. sUsedCharacters and bmUsedCharacters are
 * parallel: character i of the string owns bitmap i. AddCharacter either stores a copy of a
 * supplied glyph or renders the character in white on a transparent bitmap. A rendered glyph is
 * then cropped to its lit columns at full line height. Lookups such as GetCharacter, GetStringSize
 * and GetByteCharacter locate a character's position in the string and read the matching bitmap.
 * ChangeFont re-renders every cached character in a new font, and IsCompatible compares a table's
 * font name, style and size against another's.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FrameControl
{
    public class FontTable
    {
        private Font fFont;
        private bool bBold;
        private bool bItalics;
        private float fSize;
        private bool bUnderline;
        /// <summary>
        /// Each character appears at most once, because both AddCharacter overloads skip characters
        /// already present.
        /// </summary>
        private string sUsedCharacters;
        /// <summary>
        /// Starts with one empty slot, so the first glyph goes into slot 0 and each later one grows
        /// the array by one.
        /// </summary>
        private Bitmap[] bmUsedCharacters;
        private int iID;
        /// <summary>
        /// Spacing value stored for callers; set to 1 by the font constructors and left at 0 by the
        /// parameterless one. GetStringSize does not use it.
        /// </summary>
        private int iTableTracking;
        private string sFontName;

        /// <summary>
        /// Shared counter; every constructor except the copy constructor takes the next value as
        /// its ID.
        /// </summary>
        private static int iNextFontTableID;

        /// <summary>
        /// Leaves fFont null and fSize 0, so the first rendered character falls back to Arial at 8
        /// points.
        /// </summary>
        public FontTable()
        {
            bItalics = false;
            bBold = false;
            iID = iNextFontTableID++;
            bmUsedCharacters = new Bitmap[1];
            bmUsedCharacters[0] = null;
            sUsedCharacters = "";
        }

        public FontTable(Font fNewFont)
        {
            fFont = fNewFont;
            bItalics = fNewFont.Italic;
            bBold = fNewFont.Bold;
            bUnderline = fNewFont.Underline;
            iID = iNextFontTableID++;
            bmUsedCharacters = new Bitmap[1];
            bmUsedCharacters[0] = null;
            sUsedCharacters = "";
            iTableTracking = 1;
            if (fNewFont != null)
            {
                sFontName = fNewFont.Name;
                fSize = fNewFont.Size;
            }
        }

        /// <summary>
        /// The name and size given here are stored for IsCompatible separately from the Font, so
        /// they can differ from the Font's own values.
        /// </summary>
        public FontTable(string sNewFontName, float fNewSize, Font fNewFont)
        {
            bmUsedCharacters = new Bitmap[1];
            bmUsedCharacters[0] = null;
            sUsedCharacters = "";
            fFont = fNewFont;
            bItalics = fNewFont.Italic;
            bBold = fNewFont.Bold;
            bUnderline = fNewFont.Underline;
            fSize = fNewSize;
            sFontName = sNewFontName;
            iID = iNextFontTableID++;
            iTableTracking = 1;
        }

        /// <summary>
        /// Deep copy: each glyph bitmap is duplicated and a new Font is built from the source
        /// font's name, size and style. The source keeps its own bitmaps. The copy keeps the
        /// source's ID rather than taking a new one.
        /// </summary>
        public FontTable(FontTable ftNewTable)
        {
            bmUsedCharacters = new Bitmap[ftNewTable.bmUsedCharacters.Length];
            iTableTracking = 1;
            for (int iCounter = 0; iCounter < bmUsedCharacters.Length; iCounter++)
            {
                if (ftNewTable.bmUsedCharacters[iCounter] != null)
                {
                    bmUsedCharacters[iCounter] = new Bitmap(ftNewTable.bmUsedCharacters[iCounter]);
                }
            }
            sUsedCharacters = ftNewTable.sUsedCharacters;
            FontStyle fs;
            fs = FontStyle.Regular;
            if (ftNewTable.fFont != null)
            {
                if (ftNewTable.fFont.Bold == true)
                {
                    fs = FontStyle.Bold;
                }
                if (ftNewTable.fFont.Italic == true)
                {
                    fs = fs | FontStyle.Italic;
                }
                if (ftNewTable.fFont.Underline == true)
                {
                    fs = fs | FontStyle.Underline;
                }
                Font fTest = new Font(ftNewTable.fFont.Name, ftNewTable.fFont.Size, fs);
                fFont = fTest;
            }
            bItalics = ftNewTable.bItalics;
            bBold = ftNewTable.bBold;
            fSize = ftNewTable.fSize;
            sFontName = ftNewTable.sFontName;
            iID = ftNewTable.iID;
        }

        /// <summary>
        /// Stores a copy of the caller's bitmap as is, without trimming; the caller keeps ownership
        /// of the original. Callers pass one character at a time: the bitmap array gains one slot
        /// per call while sUsedCharacters grows by the string's length, and lookups index both by
        /// character position.
        /// </summary>
        public void AddCharacter(string sNewString, Bitmap bmNewCharacter)
        {
            if (sUsedCharacters.Contains(sNewString) == false)
            {
                if (sUsedCharacters.Length >= bmUsedCharacters.Length)
                {
                    Bitmap[] bmReturn = new Bitmap[bmUsedCharacters.Length + 1];
                    int iCounter;
                    for (iCounter = 0; iCounter < bmUsedCharacters.Length; iCounter++)
                    {
                        bmReturn[iCounter] = bmUsedCharacters[iCounter];
                    }
                    bmReturn[iCounter] = new Bitmap(bmNewCharacter);
                    bmUsedCharacters = bmReturn;
                }
                else
                {
                    bmUsedCharacters[bmUsedCharacters.Length - 1] = new Bitmap(bmNewCharacter);
                }
                sUsedCharacters += sNewString;
            }
        }

        /// <summary>
        /// Renders a character that is not cached yet. The text is first measured on a scratch
        /// 64x64 bitmap. Then it is drawn in white at (0,0) on a bitmap of the measured size, and
        /// that bitmap is cropped by Trim and appended. Convert.ToInt32 rounds the measured size to
        /// the nearest whole pixel.
        /// </summary>
        public void AddCharacter(string sNewString)
        {
            if (sUsedCharacters.Contains(sNewString) == false)
            {
                Bitmap bTemp = new Bitmap(64, 64);
                Graphics gTemp = System.Drawing.Graphics.FromImage(bTemp);
                gTemp.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                // With no font yet, falls back to Arial at the stored size, and uses 8 points when
                // that size is zero or negative.
                if (fFont == null)
                {
                    if (this.fSize <= 0)
                    {
                        this.fSize = 8.0f;
                    }
                    fFont = new Font("Arial", this.fSize);
                }
                SizeF sf = gTemp.MeasureString(sNewString, fFont);
                gTemp.Dispose();
                bTemp.Dispose();
                Bitmap bmBloated = new Bitmap(System.Convert.ToInt32(sf.Width), System.Convert.ToInt32(sf.Height));
                Graphics gfBloated = System.Drawing.Graphics.FromImage(bmBloated);
                gfBloated.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gfBloated.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                Brush bgTemp;
                // The brush is fully transparent, so under the default source-over compositing
                // this fill leaves the new bitmap's pixels as they were.
                bgTemp = new SolidBrush(Color.FromArgb(0, 255, 255, 255));
                gfBloated.FillRectangle(bgTemp, new Rectangle(0, 0, System.Convert.ToInt32(sf.Width), System.Convert.ToInt32(sf.Height)));
                bgTemp.Dispose();
                Brush bPen;
                bPen = new SolidBrush(Color.White);
                gfBloated.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                System.Windows.Forms.TextFormatFlags tff = new System.Windows.Forms.TextFormatFlags();
                // Single-bit rendering makes each glyph pixel fully on or off, so Trim's
                // brightness test sees no partial anti-aliased edges.
                gfBloated.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                // A DrawString failure is swallowed, leaving a blank glyph that is still trimmed
                // and stored.
                try
                {
                    gfBloated.DrawString(sNewString, fFont, bPen, new PointF(0, 0));
                }
                catch (Exception)
                {
                }
                gfBloated.Dispose();

                if (sUsedCharacters.Length >= bmUsedCharacters.Length)
                {
                    Bitmap[] bmReturn = new Bitmap[bmUsedCharacters.Length + 1];
                    int iCounter;
                    for (iCounter = 0; iCounter < bmUsedCharacters.Length; iCounter++)
                    {
                        bmReturn[iCounter] = bmUsedCharacters[iCounter];
                    }
                    bmBloated = Trim(bmBloated, sNewString);
                    bmReturn[iCounter] = bmBloated;
                    bmUsedCharacters = bmReturn;
                }
                else
                {
                    bmBloated = Trim(bmBloated, sNewString);
                    bmUsedCharacters[bmUsedCharacters.Length - 1] = bmBloated;
                }
                sUsedCharacters += sNewString;
            }
        }

        /// <summary>
        /// Returns an array with one null slot per cached character.
        /// </summary>
        private Bitmap[] BuildCharacters()
        {
            Bitmap[] bReturn = new Bitmap[sUsedCharacters.Length];
            return bReturn;
        }

        /// <summary>
        /// True only for ":" and "°".
        /// </summary>
        private bool VertSensitive(string sChar)
        {
            bool bOut = false;
            switch (sChar)
            {
                case ":":
                    bOut = true;
                    break;
                case "°":
                    bOut = true;
                    break;
                default:
                    bOut = false;
                    break;
            }
            return bOut;
        }


        /// <summary>
        /// Needs a tightly packed buffer of exactly width*height*4 bytes and throws otherwise.
        /// Pixel (x,y) starts at byte (y*width+x)*4; with width 10, pixel (3,2) starts at byte 92.
        /// The four bytes are shifted into one int, the first byte landing in the top 8 bits.
        /// Color.FromArgb then reads those top bits as alpha.
        /// </summary>
        private Color GetPixel(Byte[] BitmapData, int width, int height, int x, int y)
        {
            int iOut = 0;
            if (BitmapData != null && BitmapData.Length == width * height * 4)
            {
                int iLegacyWidth = width * 4;
                int iBaseCount = iLegacyWidth * y;
                int iAuxCount = x * 4;
                int iPixelCount = iBaseCount + iAuxCount;
                for (int iCount = 0; iCount < 4; iCount++)
                {
                    iOut = iOut + BitmapData[iPixelCount++];
                    if (iCount < 3)
                    {
                        iOut = iOut << 8;
                    }
                }
            }
            else
            {
                throw new Exception("Get Pixel Failed: FontTable");
            }
            Color cOut = Color.FromArgb(iOut);
            return cOut;
        }

        /// <summary>
        /// Crops a rendered glyph horizontally to its lit columns, where lit means GetBrightness
        /// above zero. The top and bottom bounds are found but then set aside, so every glyph keeps
        /// the full measured line height and glyphs share one baseline.
        /// </summary>
        private Bitmap Trim(Bitmap bmBloated, string sChar)
        {
            //Configure the region of pixels to extract data through
            Rectangle rWholeImage = new Rectangle(0, 0, bmBloated.Width, bmBloated.Height);

            //extract the data from the image
            System.Drawing.Imaging.BitmapData bdPixelData = bmBloated.LockBits(rWholeImage, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmBloated.PixelFormat);
            System.IntPtr RawData = bdPixelData.Scan0;
            int iRawByteLength = bdPixelData.Stride * bmBloated.Height;
            byte[] bRawPixelData = new byte[iRawByteLength];
            System.Runtime.InteropServices.Marshal.Copy(RawData, bRawPixelData, 0, iRawByteLength);
            int iLegacyWidth = bmBloated.Width;
            int iLegacyHeight = bmBloated.Height;
            bmBloated.UnlockBits(bdPixelData);


            //place the image into the localization, and determine how much padding is left
            Bitmap bmReturn;
            Point pSmallest = new Point();
            Point pLargest = new Point();
            int iCountX = 0;
            int iCountY = 0;
            bool bDonePadTop = false;
            // Finds the first row from the top with a lit pixel; the whole row is scanned before
            // the loop stops.
            while (iCountY < bmBloated.Height && bDonePadTop == false)
            {
                while (iCountX < bmBloated.Width)
                {
                    if (GetPixel(bRawPixelData, iLegacyWidth, iLegacyHeight, iCountX, iCountY).GetBrightness() > 0)
                    {
                        bDonePadTop = true;
                        pSmallest.Y = iCountY;
                    }
                    iCountX++;
                }
                iCountX = 0;
                iCountY++;
            }

            bDonePadTop = false;
            iCountX = 0;
            iCountY = 0;
            // Finds the leftmost lit column; in this scan and the one from the right, iCountY
            // walks columns and iCountX walks rows.
            while (iCountY < bmBloated.Width && bDonePadTop == false)
            {
                while (iCountX < bmBloated.Height)
                {
                    if (GetPixel(bRawPixelData, iLegacyWidth, iLegacyHeight, iCountY, iCountX).GetBrightness() > 0)
                    {
                        bDonePadTop = true;
                        pSmallest.X = iCountY;
                    }
                    iCountX++;
                }
                iCountX = 0;
                iCountY++;
            }
            iCountY = bmBloated.Height - 1;
            iCountX = bmBloated.Width - 1;
            bDonePadTop = false;
            // Finds the lowest lit row by scanning from the bottom-right corner.
            while (iCountY >= 0 && bDonePadTop == false)
            {
                while (iCountX >= 0 && bDonePadTop == false)
                {
                    if (GetPixel(bRawPixelData, iLegacyWidth, iLegacyHeight, iCountX, iCountY).GetBrightness() > 0)
                    {
                        bDonePadTop = true;
                        pLargest.Y = iCountY;
                    }
                    iCountX--;
                }
                iCountX = bmBloated.Width - 1;
                iCountY--;
            }

            bDonePadTop = false;
            iCountX = bmBloated.Height - 1;
            iCountY = bmBloated.Width - 1;
            // Finds the rightmost lit column by scanning columns from the right edge.
            while (iCountY >= 0 && bDonePadTop == false)
            {
                while (iCountX >= 0 && bDonePadTop == false)
                {
                    if (GetPixel(bRawPixelData, iLegacyWidth, iLegacyHeight, iCountY, iCountX).GetBrightness() > 0)
                    {
                        bDonePadTop = true;
                        pLargest.X = iCountY;
                    }
                    iCountX--;
                }
                iCountX = bmBloated.Height - 1;
                iCountY--;
            }
            // Width is the span of lit columns; lit pixels in columns 3 to 7 give a width of 5,
            // drawn shifted left by 3. If nothing is lit, both X bounds stay 0 and the result is
            // one column wide.
            pSmallest.Y = 0;
            int iSizeX = (pLargest.X - pSmallest.X) + 1;
            int iSizeY = bmBloated.Height;
            if (iSizeY > 0 && iSizeX > 0)
            {
                bmReturn = new Bitmap(iSizeX, iSizeY);

                Graphics gfTemp = System.Drawing.Graphics.FromImage(bmReturn);
                gfTemp.DrawImageUnscaled(bmBloated, -pSmallest.X, -pSmallest.Y);
                gfTemp.Dispose();
            }
            else
            {
                bmReturn = new Bitmap((Image)bmBloated);
            }

            // A space draws no lit pixels and would otherwise shrink to one column, so it keeps
            // the full measured bitmap and therefore its advance width.
            if (sChar.Equals(" "))
            {
                bmReturn = new Bitmap(bmBloated);
            }

            return bmReturn;
        }

        /// <summary>
        /// Returns the bitmap at the character's position; the decrement cancels the loop's
        /// increment so the index stays on the match. An unknown character falls back to slot 0:
        /// with "AB" cached, looking up "C" returns the bitmap for "A", and an empty table returns
        /// null.
        /// </summary>
        public Bitmap GetCharacter(string sCharacter)
        {
            int iCharLocation = 0;
            bool bDone = false;
            while (iCharLocation < sUsedCharacters.Length && bDone == false)
            {
                if (sUsedCharacters[iCharLocation].ToString().Equals(sCharacter))
                {
                    bDone = true;
                    iCharLocation--;
                }
                iCharLocation++;
            }
            if (iCharLocation >= sUsedCharacters.Length)
            {
                iCharLocation = 0;
            }

            return bmUsedCharacters[iCharLocation];
        }

        /// <summary>
        /// Widths add and the height is the tallest glyph: glyphs of 5x8 and 6x9 give 11x9. A null
        /// string gives (-1,-1) and an empty one gives (0,0). An uncached character adds -1 to the
        /// width, from GetCharacterSize.
        /// </summary>
        public Size GetStringSize(string sString)
        {
            int iCounter = 0;
            Size szOut = new Size(-1, -1);
            if (sString != null)
            {
                szOut.Height = 0;
                szOut.Width = 0;
                while (iCounter < sString.Length)
                {
                    Size sCurrent = GetCharacterSize(sString[iCounter].ToString());
                    szOut.Width += sCurrent.Width;
                    if (szOut.Height < sCurrent.Height)
                    {
                        szOut.Height = sCurrent.Height;
                    }
                    iCounter++;
                }
            }
            return szOut;
        }

        /// <summary>
        /// Returns (-1,-1) when the character is not cached.
        /// </summary>
        private Size GetCharacterSize(String sChar)
        {
            Size sOut = new Size(-1, -1);
            int iCountSeek = 0;
            bool bFound = false;
            while (iCountSeek < sUsedCharacters.Length && bFound == false)
            {
                if (sUsedCharacters[iCountSeek].ToString().Equals(sChar) == true)
                {
                    bFound = true;
                    sOut = new Size(bmUsedCharacters[iCountSeek].Width, bmUsedCharacters[iCountSeek].Height);
                }
                iCountSeek++;
            }
            return sOut;
        }
        /// <summary>
        /// Disposes every cached glyph and re-renders each character through AddCharacter in the
        /// new font. Glyphs supplied as bitmaps are therefore replaced by rendered ones, and the
        /// table's characters keep their original order.
        /// </summary>
        public void ChangeFont(Font fNewFont)
        {
            int iCountChar = 0;
            sFontName = fNewFont.Name;
            String sResultCharacters = sUsedCharacters;
            sUsedCharacters = "";
            this.fFont = fNewFont;
            bBold = fNewFont.Bold;
            bUnderline = fNewFont.Underline;
            bItalics = fNewFont.Italic;
            fSize = fNewFont.Size;
            while (iCountChar < bmUsedCharacters.Length)
            {
                if (bmUsedCharacters[iCountChar] != null)
                {
                    bmUsedCharacters[iCountChar].Dispose();
                    bmUsedCharacters[iCountChar] = null;
                }
                iCountChar++;
            }
            // One empty slot, as on construction: the first AddCharacter fills slot 0 and the
            // rest take the grow path.
            bmUsedCharacters = new Bitmap[1];
            iCountChar = 0;
            while (iCountChar < sResultCharacters.Length)
            {
                AddCharacter(sResultCharacters[iCountChar].ToString());
                iCountChar++;
            }
        }

        /// <summary>
        /// Returns the cached characters in the order they were added, matching the bitmap slots.
        /// </summary>
        public string GetUsedCharacters()//used for importing
        {
            return sUsedCharacters;
        }

        /// <summary>
        /// The output is row-major with two bytes per pixel. The first byte is the low byte of
        /// GetPixel's ARGB value, which is its blue component. The second is its alpha. A 3x2 glyph
        /// gives 12 bytes.
        /// </summary>
        private Byte[] GetByteCharacter(int iCharacter)
        {
            /*
             * //first we need to calculate how much data we need
             * we're using bytes, so we need a byte count
             * the character width times the number of rows gives us the
             * number of pixels, and we need two bytes per pixel, so double it.
             */
            Byte[] bReturn = new byte[bmUsedCharacters[iCharacter].Width * bmUsedCharacters[iCharacter].Height * 2];
            //now we need a data set of the bitmap we're using as way of getting clean data without filters / aux bytes. 
            Bitmap bmTemp = (Bitmap)bmUsedCharacters[iCharacter];
            //Configure the region of pixels to extract data through
            Rectangle rWholeImage = new Rectangle(0, 0, bmTemp.Width, bmTemp.Height);

            System.Drawing.Imaging.BitmapData bdPixelData = bmTemp.LockBits(rWholeImage, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTemp.PixelFormat);
            System.IntPtr RawData = bdPixelData.Scan0;
            int iRawByteLength = bdPixelData.Stride * bmTemp.Height;
            byte[] bRawPixelData = new byte[iRawByteLength];
            System.Runtime.InteropServices.Marshal.Copy(RawData, bRawPixelData, 0, iRawByteLength);
            int iLegacyWidth = bmTemp.Width;
            int iLegacyHeight = bmTemp.Height;
            bmTemp.UnlockBits(bdPixelData);

            int iCounterTransmit = 0;

            for (int iCountY = 0; iCountY < bmTemp.Height; iCountY++)
            {
                for (int iCountX = 0; iCountX < bmTemp.Width; iCountX++)
                {
                    bReturn[iCounterTransmit++] = (Byte)(GetPixel(bRawPixelData, iLegacyWidth, iLegacyHeight, iCountX, iCountY).ToArgb());
                    bReturn[iCounterTransmit++] = GetPixel(bRawPixelData, iLegacyWidth, iLegacyHeight, iCountX, iCountY).A;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Returns null when the character is not cached; otherwise the packed bytes of its first
        /// occurrence.
        /// </summary>
        public Byte[] GetByteCharacter(String sCharacter)
        {
            int iCharacterIndex = sUsedCharacters.IndexOf(sCharacter);
            Byte[] bReturn = null;
            if (iCharacterIndex != -1)
            {
                bReturn = GetByteCharacter(iCharacterIndex);
            }
            return bReturn;
        }

        /// <summary>
        /// This getter and the three after it read fFont directly, so the table must have a font.
        /// </summary>
        public string GetFontName()
        {
            return fFont.Name;
        }

        public Font GetFont()
        {
            return fFont;
        }

        public bool GetFontBold()
        {
            return fFont.Bold;
        }

        public bool GetFontItalics()
        {
            return fFont.Italic;
        }

        public float GetFontSize()
        {
            return fFont.Size;
        }

        /// <summary>
        /// Adds the other table's characters in its order, rendered in this table's font rather
        /// than copied; characters already cached here are skipped.
        /// </summary>
        public void Merge(FontTable ftMerge)
        {
            int iCounter = 0;
            while (iCounter < ftMerge.sUsedCharacters.Length)
            {
                this.AddCharacter(ftMerge.sUsedCharacters.Substring(iCounter, 1));
                iCounter++;
            }
        }

        /// <summary>
        /// Swaps the font without re-rendering cached glyphs and without updating the stored name,
        /// style or size, unlike ChangeFont.
        /// </summary>
        public void SetFont(Font fNewFont)
        {
            fFont = fNewFont;
        }

        public void dispose()
        {
        }

        /// <summary>
        /// Compares against the live font, with exact float equality on size; an 8.0 font does not
        /// match 8.5. Requires fFont to be set.
        /// </summary>
        public bool IsCompatible(String sNewFontName, bool bFontBold, bool bFontItalics, bool bFontUnderline, float fFontSize)
        {
            bool bOut = false;
            if (fFont.Name.Equals(sNewFontName) == true &&
                fFont.Bold == bFontBold &&
                fFont.Italic == bFontItalics &&
                fFont.Underline == bFontUnderline &&
                fFont.Size == fFontSize)
            {
                bOut = true;
            }
            return bOut;
        }

        /// <summary>
        /// Compares this table's font, or its stored fields when it has none, against the other
        /// table's stored fields rather than its Font object.
        /// </summary>
        public bool IsCompatible(FontTable ftCheck)
        {
            bool bOut = false;
            if (fFont != null)
            {
                if (fFont.Name.Equals(ftCheck.sFontName) == true &&
                    fFont.Bold == ftCheck.bBold &&
                    ftCheck.bItalics == fFont.Italic &&
                    ftCheck.bUnderline == fFont.Underline &&
                    fFont.Size == ftCheck.fSize)
                {
                    bOut = true;
                }
            }
            else
            {
                if (sFontName.Equals(ftCheck.sFontName) == true &&
                    bBold == ftCheck.bBold &&
                    ftCheck.bItalics == bItalics &&
                    ftCheck.bUnderline == bUnderline &&
                    fSize == ftCheck.fSize)
                {
                    bOut = true;
                }
            }
            return bOut;
        }

        /// <summary>
        /// Sets the same stored name as SetName; IsCompatible reads it when comparing tables.
        /// </summary>
        public void SetTableName(string sNewName)
        {
            sFontName = sNewName;
        }

        public void SetID(int iNewID)
        {
            this.iID = iNewID;
        }

        public int GetID()
        {
            return iID;
        }

        public void SetName(string sNewName)
        {
            sFontName = sNewName;
        }

        /// <summary>
        /// Only turns flags on: passing false leaves a style that is already set, so a bold table
        /// stays bold after SetStyle(false, true, false).
        /// </summary>
        public void SetStyle(bool bNewBold, bool bNewItalic, bool bNewUnderline)
        {
            if (bNewBold == true)
            {
                bBold = true;
            }
            if (bNewItalic == true)
            {
                bItalics = true;
            }
            if (bNewUnderline == true)
            {
                bUnderline = true;
            }
        }

        public void SetTracking(int iNewTracking)
        {
            this.iTableTracking = iNewTracking;
        }

        public int GetTracking()
        {
            return this.iTableTracking;
        }
    }
}
