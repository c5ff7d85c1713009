/*
 * Renders a text layer whose text is rebuilt from the clock, the date or a temperature reading
 * each time its image is requested. SetOptions stores the selecting flags. GetImageInternal reads
 * the current time, picks the text, measures it with the FontTable, draws each glyph into a
 * stencil and tints it with the first color. It then optionally doubles the image for virtual
 * pixels and trims empty rows through the inherited Trim. The constructors fill the same protected
 * fields the base TextLayer uses, so inherited members such as StepAnimation call this override
 * and show the live text.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using System.Drawing;

namespace FrameControl
{
    class TimeLayer:TextLayer
    {
        /// <summary>
        /// bool for month day year
        /// </summary>
        private bool bDay;

        /// <summary>
        /// Option flags stored by SetOptions; the copy constructor carries each one across.
        /// </summary>
        private bool bHour, bMin, bSecond, bAMPM, bMonth, bYear;
        /// <summary>
        /// When set, each render reads TempControl, and the temperature text replaces any date or
        /// time text.
        /// </summary>
        private bool bTempReader;
        /// <summary>
        /// Temperature reading, as text, from the latest render with bTempReader set; it stays null
        /// until then unless copied from another layer.
        /// </summary>
        private string sTempReader;

        /// <summary>
        /// Sets up an empty time layer. It has five-slot text, color and font arrays, of which this
        /// file only uses slot 0, a max width of double the given value, an empty FontTable at the
        /// end, and sign mode off.
        /// </summary>
        public TimeLayer(int iWidth, int iHeight, int iTransparent, Bitmap bmNewImage, int iNewMaxWidth, Font fNewFont, int iNewSignWidth, int iNewSignHeight, bool bNewVP)
        {
            iLayerRelX = 0;
            ilayerRelY = 0;
            iTracking = 1;
            bCursor = false;
            iLayerWidth = iWidth;
            iLayerHeight = iHeight;
            bVirtualPixelEnabled = bNewVP;
            iLayerTransparent = iTransparent;
            bmLayer = bmNewImage;
            sText = new string[5];
            cColors = new Color[5];
            fFonts = new Font[5];
            sLayerType = "Time Layer";
            iMaxWidth = iNewMaxWidth * 2;
            bSelected = false;
            bVisible = true;
            ftFonts = new FontTable(fNewFont);
            iSignWidth = iNewSignWidth;
            iSignHeight = iNewSignHeight;
            ftFonts = new FontTable();
            bSign = false;
            bTempReader = false;
            bOutputDone = true;
        }
        /// <summary>
        /// Builds a copy that shares no objects with the old layer. Strings are copied, the color
        /// is rebuilt from its ARGB value, and the font is recreated from family, size and style.
        /// The FontTable goes through its own copy constructor, and if the old layer has none,
        /// ftFonts stays null.
        /// </summary>
        public TimeLayer(TimeLayer OldLayer)
        {
            iLayerRelX = OldLayer.iLayerRelX;
            ilayerRelY = OldLayer.ilayerRelY;
            iTracking = OldLayer.iTracking;
            bCursor = OldLayer.bCursor;
            iLayerWidth = OldLayer.iLayerWidth;
            iLayerHeight = OldLayer.iLayerHeight;
            bVirtualPixelEnabled = OldLayer.bVirtualPixelEnabled;
            iLayerTransparent = OldLayer.iLayerTransparent;

            // A blank bitmap of the old size; the old layer's pixels are not carried over.
            bmLayer = new Bitmap(iLayerWidth, iLayerHeight);

            sText = new string[5];
            if (OldLayer.sText[0] != null)
            {
                sText[0] = string.Copy(OldLayer.sText[0]);
            }

            cColors = new Color[5];
            if (OldLayer.cColors != null)
                if (OldLayer.cColors[0] != null)
                {
                    cColors[0] = Color.FromArgb(OldLayer.cColors[0].ToArgb());
                }

            fFonts = new Font[5];
            if (OldLayer.fFonts != null)
                if (OldLayer.fFonts[0] != null)
                {
                    fFonts[0] = new Font(OldLayer.fFonts[0].FontFamily, OldLayer.fFonts[0].Size, OldLayer.fFonts[0].Style);
                }
            sLayerType = "Time Layer";
            iMaxWidth = OldLayer.iMaxWidth;
            bSelected = OldLayer.bSelected;
            bVisible = OldLayer.bVisible;
            if (OldLayer.ftFonts != null)
            {
                ftFonts = new FontTable(OldLayer.ftFonts);
            }
            iSignWidth = OldLayer.iSignWidth;
            iSignHeight = OldLayer.iSignHeight;
            bSign = OldLayer.bSign;
            bTempReader = OldLayer.bTempReader;
            bHour = OldLayer.bHour;
            bMin = OldLayer.bMin;
            bSecond = OldLayer.bSecond;
            bAMPM = OldLayer.bAMPM;
            bMonth = OldLayer.bMonth;
            bYear = OldLayer.bYear;
            bDay = OldLayer.bDay;
            if (OldLayer.sTempReader != null)
            {
                sTempReader = string.Copy(OldLayer.sTempReader);
            }
            sName = OldLayer.sName;
            bOutputDone = OldLayer.bOutputDone;
        }

        /// <summary>
        /// Creates a time layer without an initial font
        /// </summary>
        public TimeLayer(int iWidth, int iHeight, int iTransparent, Bitmap bmNewImage, int iNewMaxWidth, int iNewSignWidth, int iNewSignHeight, bool bNewVP)
        {
            // Same setup as the font-taking constructor, but no font is passed and the FontTable
            // starts empty.
            iLayerRelX = 0;
            ilayerRelY = 0;
            iTracking = 1;
            bCursor = false;
            iLayerWidth = iWidth;
            iLayerHeight = iHeight;
            iLayerTransparent = iTransparent;
            bmLayer = bmNewImage;
            sText = new string[5];
            cColors = new Color[5];
            fFonts = new Font[5];
            sLayerType = "Time Layer";
            iMaxWidth = iNewMaxWidth * 2;
            bVirtualPixelEnabled = bNewVP;
            bSelected = false;
            bVisible = true;
            ftFonts = null;
            iSignWidth = iNewSignWidth;
            iSignHeight = iNewSignHeight;
            ftFonts = new FontTable();
            bSign = false;
            bTempReader = false;
            bOutputDone = true;
        }
        /// <summary>
        /// Returns the image of the text layer, builds it if need be
        /// </summary>
        protected override Bitmap GetImageInternal()
        {
            // recalculate the string based on the current time
            int iTime = System.DateTime.Now.Hour;
            bool bPM = false;
            
            // get the year
            string sYear  = System.DateTime.Now.Year.ToString();
                         
            // get the month
            string sMonth = System.DateTime.Now.Month.ToString();
            
            // get the day
            string sDay = System.DateTime.Now.Day.ToString();

            
            // The reading kept in sTempReader is refreshed here; the text further down takes its
            // own reading from TempControl.
            if(bTempReader)
            {
                sTempReader = TempControl.GetTemp().ToString();
            }
            
            // AM PM modifications
            if (iTime >= 12)
            {
                bPM = true;
            }

            // Converts the 24-hour value to 12-hour form: 0 becomes 12 AM, 12 stays 12 PM, and 15
            // becomes 3 PM. The PM flag was taken before this subtraction, so it still reflects
            // the 24-hour value.
            if (iTime > 12)
            {
                iTime = iTime - 12;
            }
            else if (iTime < 1)
            {
                iTime = 12;
            }
                 

            string sAMPM = "AM";
            if (bPM)
            {
                sAMPM = "PM";
            }

            // get the hour
            string sTime  = iTime.ToString();
            
            // get the minute
            int iMin       =  System.DateTime.Now.Minute;

            // get the second
            int iSecond = System.DateTime.Now.Second;
            // Seconds are zero-padded to two digits, so 7 becomes 07.
            string Sec  = iSecond.ToString();
            if (iSecond < 10)
            {
                Sec = "0" + iSecond.ToString(); 
            }

            // Minutes are zero-padded so a time shows as 9:05 and not 9:5; the hour is not padded.
            string sMin = "";
            if (iMin < 10)
                sMin = "0"  + iMin.ToString();
            else
                sMin = iMin.ToString();
            // The three sources are checked in order and each overwrites sText[0], so temperature
            // wins over time and time wins over date. In the date form, month and day are unpadded
            // and the year is four digits.
            if (bDay)
            {
                sText[0] = sMonth + "/" + sDay + "/" + sYear;
            }
            if (bHour)
            {
                // Example: at 15:04 the text is 3:04 PM.
                sText[0] = sTime + ":" + sMin + " " + sAMPM;
            }

            if (bTempReader)
            {
                // Every character here, the degree sign included, is later looked up with
                // ftFonts.GetCharacter when drawn.
                sText[0] = TempControl.GetTemp().ToString() + "°";
            }
            
                
                
            // make return image and null
                Bitmap bmReturn;
                Bitmap bmOtherwise;

            // The size comes from the FontTable's measurement of the text. With no text, the layer
            // falls back to 8 high and 32 wide, and a blank image of that size (64 by 16 when
            // doubled) comes back, since Trim finds no lit row and returns it unchanged.
            Size ssStringSize = new Size(0, 0);
            if (sText[0] != null)
            {
                ssStringSize = ftFonts.GetStringSize(sText[0]);
            }

            // setup the width and height of the layer
            if (ssStringSize.Height > 0)
                iLayerHeight = ssStringSize.Height;
            else
                iLayerHeight = 8;

            if (ssStringSize.Width > 0)
                iLayerWidth = ssStringSize.Width;
            else
                iLayerWidth = 32;

            if (!(this.bHour || this.bDay || this.bTempReader))
            {
                this.sText[0] = "";//this is in case something messes up the textlayer
            }
            // create a new otherwise image "Alpha stencil layer" with the correct dimensions
            bmOtherwise = new Bitmap(iLayerWidth, iLayerHeight); 

                // if there is text build a newText with all the preset spacing and graphic
                if (ssStringSize.Width > 0)
                {
                    // build stencil text image to be colored
                    bmOtherwise =
                        new Bitmap(ssStringSize.Width + (sText[0].Length * iTracking), ssStringSize.Height);

                    // The stencil is wider than the measured string by one tracking step per
                    // character, which covers the gap added after each glyph below.
                    int iPixelPos = 0;
                    int iPixelCol = 0;
                    Graphics gpgrGraFont = Graphics.FromImage(bmOtherwise);
                    gpgrGraFont.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    gpgrGraFont.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    gpgrGraFont.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    // Each character the FontTable holds is requested once here; the returned
                    // glyphs are not drawn or kept.
                    while (iPixelCol < ftFonts.GetUsedCharacters().Length)
                    {
                        string sChars = ftFonts.GetUsedCharacters();

                        Bitmap bmChar = ftFonts.GetCharacter(sChars[iPixelCol].ToString());

                        iPixelCol++;
                    }
                    iPixelCol = 0;
                    // iterate through the characters in thsText 
                    while (iPixelCol < sText[0].Length)
                    {
                        Bitmap bmChar = ftFonts.GetCharacter(sText[0][iPixelCol].ToString());

                        // Glyphs are bottom-aligned: a 7-pixel-high glyph in a 9-pixel-high
                        // stencil is drawn at y = 2.
                        int iVertPos = bmOtherwise.Height - bmChar.Height;
                        gpgrGraFont.DrawImage(
                            bmChar,
                            iPixelPos,
                            iVertPos);
                        // Each glyph advances x by its width plus tracking, so 5-pixel glyphs with
                        // tracking 1 land at x = 0, 6 and 12.
                        iPixelPos += (bmChar.Width + iTracking);
                        iPixelCol++;
                    }

                    gpgrGraFont.Dispose();
                }

                // fix the layer hieght and width since the pixel width is a direct result of the text to print
                iLayerWidth = bmOtherwise.Width;
                iLayerHeight = bmOtherwise.Height;

                // Sets up the colored output text
                bmReturn = new Bitmap(bmOtherwise.Width, bmOtherwise.Height);

                // Tints the stencil pixel by pixel. A pixel whose red channel is nonzero gets the
                // text color with the stencil's own alpha, so partly transparent edge pixels stay
                // partly transparent. All other pixels stay transparent, as in the freshly created
                // 32-bit ARGB bitmap.
                int column = 0;
                int row = 0;

                while (row < iLayerHeight)
                {
                    while (column < iLayerWidth)
                    {
                        if ((int)bmOtherwise.GetPixel(column, row).R != 0)
                        {
                            bmReturn.SetPixel(column, row, Color.FromArgb((int)bmOtherwise.GetPixel(column, row).A, (int)cColors[0].R, (int)cColors[0].G, (int)cColors[0].B));
                        }
                        column++;
                    }
                    column = 0;
                    row++;
                }

                // set back to otherwise
                if (!bSign && bVirtualPixelEnabled)
                {
                    // With virtual pixels on and sign mode off, the image is doubled with
                    // nearest-neighbour sampling, so each pixel becomes a sharp 2 by 2 block; for
                    // example, 40 by 9 becomes 80 by 18.
                    Bitmap bmNewBloated = new Bitmap(bmReturn.Width * 2, bmReturn.Height * 2);
                    Graphics g = Graphics.FromImage(bmNewBloated);
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.DrawImage(bmReturn, 0, 0, bmReturn.Width * 2, bmReturn.Height * 2);
                    // The undoubled image is disposed once it has been drawn into the larger one.
                    bmReturn.Dispose();
                    bmReturn = bmNewBloated;
                    g.Dispose();
                }

                // get rid of extra pixels
                bmReturn = Trim(bmReturn);

                // set the image size
                iLayerHeight = bmReturn.Height;
                // The layer size is read back from the trimmed image, which keeps the full width
                // but drops empty rows above and below the text.
                iLayerWidth = bmReturn.Width;

            // The caller owns this bitmap; GetImageVP disposes it after wrapping it.
            return bmReturn;
        }
        /// <summary>
        /// Gets the image of the text layer
        /// </summary>
        public override VPBitmap GetImageVP()
        {
            // Builds a fresh image from the current time on every call and disposes it once the
            // VPBitmap has been made from it.
            Bitmap bmTemp = GetImageInternal();

            VPBitmap vpReturn = new VPBitmap(bmTemp, false);
            bmTemp.Dispose();
            return vpReturn;
        }

        /// <summary>
        /// sets the possible output options of the time layer
        /// </summary>
        /// <param name="bNewYear"></param>
        /// <param name="bNewMonth"></param>
        /// <param name="bNewDay"></param>
        /// <param name="bNewHour"></param>
        /// <param name="bNewMin"></param>
        /// <param name="bNewSecond"></param>
        /// <param name="bNewAMPM"></param>
        /// <param name="bNewTemp"></param>
        public void SetOptions(bool bNewYear, bool bNewMonth, bool bNewDay, bool bNewHour, bool bNewMin, bool bNewSecond, bool bNewAMPM, bool bNewTemp)
        {
            // All eight flags are stored and later copied. GetImageInternal picks its text from
            // bDay, bHour and bTempReader.
            bYear = bNewYear;
            bMonth = bNewMonth;
            bDay = bNewDay;
            bHour = bNewHour;
            bMin = bNewMin;
            bSecond = bNewSecond;
            bAMPM = bNewAMPM;
            bTempReader = bNewTemp;
        }

        public bool GetUseDate()
        {
            // Reports the month flag, not bDay, so it reflects the bNewMonth argument of
            // SetOptions.
            return bMonth;
        }

        public bool GetUseTime()
        {
            // Reports the hour flag, the one that selects the time text.
            return bHour;
        }

        public bool GetUseTemp()
        {
            return bTempReader;
        }
    }
}
