using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
namespace FrameControl
{
    /// <summary>
    /// Text layer
    /// </summary>
    public class TextLayer : EditLayer
    {
        /// <summary>
        /// string
        /// </summary>
        protected string[] sText;
        /// <summary>
        /// Font
        /// </summary>
        protected Font[] fFonts;
        /// <summary>
        /// Color
        /// </summary>
        protected Color[] cColors;
        /// <summary>
        /// cursor
        /// </summary>
        protected bool bCursor;
        /// <summary>
        /// FontTable
        /// </summary>
        protected FontTable ftFonts;
        /// <summary>
        /// signage
        /// </summary>
        protected bool bSign;
        /// <summary>
        /// SPacing
        /// </summary>
        protected int iTracking;
        /// <summary>
        /// Is virtual pixel enabled
        /// </summary>
        protected bool bVirtualPixelEnabled;
        /// <summary>
        /// protected constructor
        /// </summary>
        protected TextLayer()
        {

        }

        /// <summary>
        /// Builds an empty text layer. The max width is stored doubled, so 100 becomes 200, which
        /// leaves room for the two-times virtual-pixel image. The table built from fNewFont is
        /// replaced at once by an empty FontTable, so the font argument has no lasting effect.
        /// </summary>
        public TextLayer(int iWidth, int iHeight, int iTransparent, Bitmap bmNewImage, int iNewMaxWidth, Font fNewFont, int iNewSignWidth, int iNewSignHeight, bool bNewVP)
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
            sLayerType = "Text Layer";
            iMaxWidth = iNewMaxWidth * 2;
            bSelected = false;
            bVisible = true;
            ftFonts = new FontTable(fNewFont);
            iSignWidth = iNewSignWidth;
            iSignHeight = iNewSignHeight;
            ftFonts = new FontTable();
            bSign = false;
            bOutputDone = true;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public TextLayer(TextLayer OldLayer)
        {
            iLayerRelX = OldLayer.iLayerRelX;
            ilayerRelY = OldLayer.ilayerRelY;
            iTracking = OldLayer.iTracking;
            bCursor = OldLayer.bCursor;
            iLayerWidth = OldLayer.iLayerWidth;
            iLayerHeight = OldLayer.iLayerHeight;
            bVirtualPixelEnabled = OldLayer.bVirtualPixelEnabled;
            iLayerTransparent = OldLayer.iLayerTransparent;

            // The copy gets a blank bitmap of the old layer's size, not a copy of its pixels, so
            // the image has to be rebuilt before the copy can show anything.
            bmLayer = new Bitmap(iLayerWidth, iLayerHeight);

            sText = new string[5];
            // Only slot 0 of the text, colour and font arrays is copied, because every method here
            // reads and writes slot 0 only.
            sText[0] = OldLayer.sText[0];

            cColors = new Color[5];
            // The colour is rebuilt from its ARGB value, so the copy keeps the numbers but loses
            // any known-colour name.
            cColors[0] = Color.FromArgb(OldLayer.cColors[0].ToArgb());

            fFonts = new Font[5];
            if (OldLayer.fFonts != null)
                if (OldLayer.fFonts[0] != null)
                    {
                        // A new Font with the same family, size and style is built so the two
                        // layers never share one Font object and disposing one cannot break the
                        // other.
                        fFonts[0] = new Font(OldLayer.fFonts[0].FontFamily, OldLayer.fFonts[0].Size, OldLayer.fFonts[0].Style);
                    }
            sLayerType = "Text Layer";
            iMaxWidth = OldLayer.iMaxWidth ;
            bSelected = OldLayer.bSelected;
            bVisible = OldLayer.bVisible;
            if (OldLayer.ftFonts != null)
            {
                // The font table is copied too. If the old layer had none, ftFonts stays null here
                // and later calls that use it will throw.
                ftFonts = new FontTable(OldLayer.ftFonts);
            }
            iSignWidth = OldLayer.iSignWidth;
            iSignHeight = OldLayer.iSignHeight;
            bSign = OldLayer.bSign;
            sName = OldLayer.sName;
            bOutputDone = OldLayer.bOutputDone;
        }

        /// <summary>
        /// Creates a text layer without an initial font
        /// </summary>
        public TextLayer(int iWidth, int iHeight, int iTransparent, Bitmap bmNewImage, int iNewMaxWidth, int iNewSignWidth, int iNewSignHeight, bool bNewVP)
        {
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
            sLayerType = "Text Layer";
            iMaxWidth = iNewMaxWidth * 2;
            bVirtualPixelEnabled = bNewVP;
            bSelected = false;
            bVisible = true;
            ftFonts = null;
            iSignWidth = iNewSignWidth;
            iSignHeight = iNewSignHeight;
            ftFonts = new FontTable();
            bSign = false;
            bOutputDone = true;
        }

        /// <summary>
        /// Returns the image of the textlayer
        /// </summary>
        public override Bitmap GetImage()
        {
            Bitmap bmReturn;
            if (bAnimate)
            {
                // During an animation the last frame from StepAnimation is copied, so the caller
                // may dispose the result without touching bmAnimate.
                bmReturn = new Bitmap(bmAnimate);
            }
            else
            {
                bmReturn = GetImageInternal();
            }
            return bmReturn;
        }

        /// <summary>
        /// Sets the text layer color
        /// </summary>
        /// <param name="cNewColor">The new text layer color</param>
        public void SetColor(Color cNewColor)
        {
            cColors[0] = cNewColor;
        }

        /// <summary>
        /// Returns the image of the text layer, builds it if need be
        /// </summary>
        protected override Bitmap GetImageInternal()
        {
            // make return image and null
            Bitmap bmReturn;
            Bitmap bmOtherwise;
            Rectangle R;
            IntPtr Scan0;
            int iByteCount;
            byte[] dBitmap;
            int I;

            Size ssStringSize = new Size(0, 0);
            if (sText[0] != null)
            {
                // When there is no text the size stays 0 by 0, so the layer falls back to an empty
                // 32 by 8 bitmap and no glyph is drawn.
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


            // create a new otherwise image "Alpha stencil layer" with the correct dimensions
            Bitmap bmNewText = new Bitmap(iLayerWidth, iLayerHeight);

            // if there is text build a newText with all the preset spacing and graphic
            if (ssStringSize.Width > 0)
            {
                // build stencil text image to be colored
                bmNewText =
                    new Bitmap(ssStringSize.Width + (sText[0].Length * iTracking), ssStringSize.Height);

                int iPixelPos = 0;
                int iPixelCol = 0;
                Graphics gpgrGraFont = Graphics.FromImage(bmNewText);
                gpgrGraFont.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                gpgrGraFont.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gpgrGraFont.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                // This loop only fetches each used character's bitmap and throws it away, and
                // nothing it returns is used.
                while (iPixelCol < ftFonts.GetUsedCharacters().Length)
                {
                    string sChars = ftFonts.GetUsedCharacters();

                    Bitmap bmChar = ftFonts.GetCharacter(sChars[iPixelCol].ToString());

                    iPixelCol++;
                }
                iPixelCol = 0;
                // iterate through the characters in the sText
                while (iPixelCol < sText[0].Length)
                {
                    Bitmap bmChar = ftFonts.GetCharacter(sText[0][iPixelCol].ToString());

                    // Glyphs are aligned at the bottom, so a shorter glyph sits on the baseline at
                    // the bottom edge instead of hanging from the top.
                    int iVertPos = bmNewText.Height - bmChar.Height;
                    gpgrGraFont.DrawImage(
                        bmChar,
                        iPixelPos,
                        iVertPos);
                    iPixelPos += (bmChar.Width + iTracking);
                    iPixelCol++;
                }

                gpgrGraFont.Dispose();
            }

            // fix the layer hieght and width since the pixel width is a direct result of the text to print
            iLayerWidth = bmNewText.Width;
            iLayerHeight = bmNewText.Height;

            // Sets up the colored output text
            bmOtherwise = null;
            R = new Rectangle(0, 0, bmNewText.Width, bmNewText.Height);
            BitmapData bmTextData =
                bmNewText.LockBits(R, ImageLockMode.ReadWrite, bmNewText.PixelFormat);
            Scan0 = bmTextData.Scan0;
            // Stride times height. It assumes 4 bytes per pixel with no row padding, which holds
            // for the default 32-bit ARGB format of new Bitmap.
            iByteCount = bmTextData.Stride * bmNewText.Height;
            dBitmap = new byte[iByteCount];
            Marshal.Copy(Scan0, dBitmap, 0, iByteCount);

            for (I = 0; I < dBitmap.Length; I += 4)
            {
                byte TempR = cColors[0].R;
                byte Tempc = cColors[0].G;
                byte Tempb = cColors[0].B;

                // The bytes are laid out B, G, R, A. A pixel counts as lit only when its red byte
                // is not zero, so a glyph drawn purely in green or blue would not be recoloured.
                if (dBitmap[I + 2] != 0)
                {
                    // Only RGB is replaced and alpha is kept, so anti-aliased edges keep their
                    // partial transparency.
                    dBitmap[I] = Tempb;
                    dBitmap[I + 1] = Tempc;
                    dBitmap[I + 2] = TempR;
                }
            }

            Marshal.Copy(dBitmap, 0, Scan0, iByteCount);
            bmNewText.UnlockBits(bmTextData);

            bmReturn = bmNewText;

            // set back to otherwise
            if (!bSign && bVirtualPixelEnabled)
            {
                // Each pixel is scaled to a 2 by 2 block, and nearest-neighbour keeps the edges
                // sharp instead of blending them. For example, a 40 by 8 image becomes 80 by 16.
                Bitmap bmNewBloated = new Bitmap(bmReturn.Width * 2, bmReturn.Height * 2);
                Graphics g = Graphics.FromImage(bmNewBloated);
                g.InterpolationMode =  System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.DrawImage(bmReturn, 0, 0, bmReturn.Width * 2, bmReturn.Height * 2);
                bmReturn.Dispose();
                bmReturn = bmNewBloated;
                g.Dispose();

               // The doubling runs before the odd-pixel pass, which clears the last pixel of each
               // lit run so the doubled dots show a gap between them.
               bmReturn = MakeOdd_Fast(bmReturn);
            }
            // Trim runs last so that the final width and height fit the lit rows, including rows
            // the odd-pixel pass may have emptied.
            bmReturn = Trim(bmReturn);
            
            iLayerHeight = bmReturn.Height;
            iLayerWidth = bmReturn.Width;
          
            return bmReturn;
        }

        /// <summary>
        /// Clears the last lit pixel of each run, first along the rows and then along the columns
        /// </summary>
        private Bitmap MakeOdd_Fast(Bitmap bmText)
        {
            Rectangle R = new Rectangle(0, 0, bmText.Width, bmText.Height);
            BitmapData bmTextData =
                bmText.LockBits(R, ImageLockMode.ReadWrite, bmText.PixelFormat);
            IntPtr Scan0 = bmTextData.Scan0;
            int iByteCount = bmTextData.Stride * bmText.Height;
            byte[] dBitmap = new byte[iByteCount];
            Marshal.Copy(Scan0, dBitmap, 0, iByteCount);
            int width = bmText.Width;
            int height = bmText.Height;
            Bitmap bmReturn = null;
            if ((bmText) != null)
            {
                int column = 0;
                int row = 0;
                bool reversePixels = false;

                Color col;

                while (row < height)
                {
                    while (column < width)
                    {
                        // Any pixel with brightness above 0 starts a run. A fully transparent
                        // pixel reads as black, so it counts as dark.
                        col = GetPixel(dBitmap, width, height, column, row);

                        if (!reversePixels)
                        {
                            if (col.GetBrightness() > 0)
                            {
                                reversePixels = true;
                            }
                        }
                        else if (reversePixels && col.GetBrightness() == 0)
                        {
                            reversePixels = false;
                            // When a dark pixel ends a run, the pixel before it, column - 1, is
                            // the last lit one, and it is cleared to transparent. For example, a
                            // doubled run at columns 4 and 5 becomes just column 4.
                            SetPixel(dBitmap, width, height, column - 1, row, Color.Transparent.ToArgb());
                        }
                        column++;
                    }
                    row++;
                    column = 0;
                    reversePixels = false;
                }

                //now for columns
                column = 0;
                row = 0;
                reversePixels = false;

                while (column < width)
                {
                    while (row < height)
                    {
                        if (!reversePixels)
                        {
                            // The column pass sees the result of the row pass, so a pixel cleared
                            // in the row pass can end a vertical run early.
                            if ((GetPixel(dBitmap, width, height, column, row)).GetBrightness() > 0)
                            {
                                reversePixels = true;
                            }
                        }
                        else if (reversePixels && (GetPixel(dBitmap, width, height, column, row)).GetBrightness() == 0)
                        {
                            reversePixels = false;
                            SetPixel(dBitmap, width, height, column, row - 1, Color.Transparent.ToArgb());
                        }
                        row++;
                    }
                    row = 0;
                    column++;
                    reversePixels = false;
                }
            }

            Marshal.Copy(dBitmap, 0, Scan0, iByteCount);
            bmText.UnlockBits(bmTextData);


            bmReturn = bmText;
            return bmReturn;
        }

        /// <summary>
        /// Gets a pixel RGB color value from a byte Array
        /// </summary>
        /// <param name="BitmapData"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>The current pixel color</returns>
        private Color GetPixel(byte[] BitmapData, int width, int height, int x, int y)
        {
            // working variables
            int pixelData = 0;
            int position;

            // if the bitmap data is good and the width height match the Array length squash out the pixel data array
            if (BitmapData != null && BitmapData.Length == (height * width * 4))
            {
                // data in a long line so using the x y offset and number of bits per Pixel 4
                // figure out the location of the pixel we want
                position = 4 * width * y + x * 4;

                //set's the pixel data from the Array
                for (int i = 0; i < 4; i++)
                {
                    // The bytes are read in memory order B, G, R, A and put together high byte
                    // first, so blue ends up in the alpha position. Only whether brightness is
                    // zero is used, and that comes from the R, G, B fields.
                    pixelData = pixelData + BitmapData[position++];
                    if (i < 3)
                        pixelData = pixelData << 8;
                }
            }
            else
            {
                // This throws when the buffer length does not equal width*height*4, so a bitmap
                // whose rows have padding can't be read here.
                throw new Exception("GetPixel failed: Text Layer");
            }

            // return the pixel
            return Color.FromArgb(pixelData);
        }

        /// <summary>
        /// Sets a pixel RGB color value from a byte Array
        /// </summary>
        /// <param name="BitmapData"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="iPixelData"></param>
        private void SetPixel(byte[] BitmapData, int width, int height, int x, int y, int iPixelData)
        {
            // Int2Byte writes the lowest byte first. For transparent, whose ARGB value is
            // 0x00FFFFFF, that gives the bytes FF FF FF 00 in B, G, R, A order, which is white
            // with alpha 0.
            byte[] dInt2Bytes = Int2Byte(iPixelData);

            // Unlike GetPixel, a buffer of the wrong length is ignored here without any error, and
            // nothing is written.
            if (BitmapData != null && BitmapData.Length == (height * width * 4))
            {
                int position = 4 * width * y + x * 4;

                for (int i = 0; i < 4; i++)
                    BitmapData[position++] = dInt2Bytes[i];
            }
        }

        /// <summary>
        /// Converts an int data type to 4 bytes to help break an apart a color or any int
        /// </summary>
        /// <param name="Var"></param>
        /// <returns></returns>
        private byte[] Int2Byte(int Var)
        {
            // returnable 4 byte data type
            byte[] dReturn = new byte[4];

            // basic back fill, traing and realignment data widthout usigned data types an issue
            for (int I = 0; I < 4; I++)
            {
                // The cast keeps only the low 8 bits, and the arithmetic shift moves the next byte
                // down. A negative value is handled the same way, so no unsigned type is needed.
                dReturn[I] = (byte)Var;
                if (I < 3)
                    Var = Var >> 8;
            }
            return dReturn;
        }

        /// <summary>
        /// Crops off all extra pixels
        /// </summary>
        /// <param name="bmBloated"></param>
        /// <returns></returns>
        protected Bitmap Trim(Bitmap bmBloated)
        {
            Rectangle R = new Rectangle(0, 0, bmBloated.Width, bmBloated.Height);
            BitmapData bmTextData =
                bmBloated.LockBits(R, ImageLockMode.ReadWrite, bmBloated.PixelFormat);
            IntPtr Scan0 = bmTextData.Scan0;
            int iByteCount = bmTextData.Stride * bmBloated.Height;
            byte[] dBitmap = new byte[iByteCount];
            Marshal.Copy(Scan0, dBitmap, 0, iByteCount);
            int width = bmBloated.Width;
            int height = bmBloated.Height;
            // The pixel bytes were already copied, so the lock can be released before scanning.
            // The scan then works only on the copy.
            bmBloated.UnlockBits(bmTextData);

            //this finds the first and the last row that hold a lit pixel
            int iWidthPos = 0;
            int iHeightPos = 0;

            int iX = 0;
            int iY = 0;
            bool bMatchFound = false;

            Bitmap bmReturn = null;

            while (iHeightPos < height && !bMatchFound)
            {
                while (iWidthPos < width && !bMatchFound)
                {
                    if (GetPixel(dBitmap, width, height, iWidthPos, iHeightPos).GetBrightness() > 0)
                    {
                        bMatchFound = true;
                        // iX holds the first lit row, even though its name suggests a column.
                        iX = iHeightPos;
                    }
                    iWidthPos++;
                }
                iWidthPos = 0;
                iHeightPos++;
            }

            iHeightPos = bmBloated.Height - 1;
            iWidthPos = 0;
            bMatchFound = false;

            while (iHeightPos >= 0 && !bMatchFound)
            {
                while (iWidthPos < bmBloated.Width && !bMatchFound)
                {
                    if (GetPixel(dBitmap, width, height, iWidthPos, iHeightPos).GetBrightness() > 0)
                    {
                        bMatchFound = true;
                        // iY holds one past the last lit row, so iY - iX is the number of rows to
                        // keep. For example, lit rows 3 to 10 give a height of 8.
                        iY = iHeightPos + 1;
                    }
                    iWidthPos++;
                }

                iWidthPos = 0;
                iHeightPos--;
            }

            int iHeight = iY - iX;
            if (iHeight > 0)
            {
                int iWidth = bmBloated.Width;
                bmReturn = new Bitmap(iWidth, iHeight);

                Graphics gImage = Graphics.FromImage(bmReturn);
                gImage.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gImage.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                // The image is drawn shifted up by iX so the first lit row lands at row 0. The
                // source bitmap is not disposed here.
                gImage.DrawImage(bmBloated, 0, -iX);

                gImage.Dispose();
            }
            else
            {
                bmReturn = bmBloated;
            }

            return bmReturn;
        }

        /// <summary>
        /// advances to the next animation segment
        /// </summary>
        public override void StepAnimation()
        {
            if (bAnimate)
            {
                if (!bAnimateLoaded)
                {
                    bAnimateLoaded = true;
                    // The travel effect is built once per animation from a freshly rendered image
                    // and the current position. It is rebuilt only after bAnimateLoaded is
                    // cleared.
                    leTransition = new LayerEffectTravel(0, GetImageInternal(), iLayerRelX, ilayerRelY, iSignWidth, iSignHeight);
                }

                object[] bStuff = leTransition.GetNextStep();

                // The step array holds the frame at index 1, X at 2, Y at 3, and at 4 whether the
                // animation keeps running. When that flag is false, GetImage goes back to a static
                // render.
                bmAnimate = (Bitmap)bStuff[1];
                iLayerRelX = (int)bStuff[2];
                ilayerRelY = (int)bStuff[3];
                bAnimate = (bool)bStuff[4];
            }
        }

        /// <summary>
        /// Sets the text and font of the text layer
        /// </summary>
        /// <param name="sNewText"></param>
        /// <param name="newFont"></param>
        public void AddText(string sNewText, Font newFont)
        {
            sText[0] = sNewText;
            fFonts[0] = newFont;

            SizeToText();
        }

        /// <summary>
        /// resizes the text layer to the current configuration
        /// </summary>
        private void SizeToText()
        {
            // The image is rendered only for its side effect, which sets iLayerWidth and
            // iLayerHeight from the text. The bitmap itself is thrown away.
            Bitmap bmTemp;
            bmTemp = GetImage();
            bmTemp.Dispose();
        }

        /// <summary>
        /// Adds the sText to the textlayer(currently configured to concatonate sText[0])
        /// </summary>
        /// <param name="sNewText"></param>
        /// <param name="fFont"></param>
        public void AppendText(string sNewText, Font fFont, Color cColor)
        {


            int iStringindex = 0;
            // A single backspace removes the last character instead of being appended. sNewText
            // must not be null, because Equals is called on it before the null check.
            if (sNewText.Equals("\b"))  //if the character is a backspace then delete the last character in sText[0]
            {
                {
                    // The removal reads sText[0].Length, so nothing is removed while the text is unset.
                    if (sText[0] != null && sText[0].Length > 0) sText[0] = sText[0].Remove(sText[0].Length - 1);
                }
            }
            else
            {
                if (sNewText != null)
                {
                    // Appending to a null sText[0] works because string concatenation treats null
                    // as empty.
                    sText[0] += sNewText;
                    fFonts[0] = fFont;
                    cColors[0] = cColor;

                    // The table's font is set before the characters are added, so the new glyphs
                    // are built in the new font.
                    ftFonts.SetFont(fFont);
                    while (iStringindex < sNewText.Length)
                    {
                        // Each character is passed on one at a time, so the font table has a glyph
                        // ready for every character the renderer will look up.
                        if (sNewText != null && sNewText.Length > 0) ftFonts.AddCharacter(sNewText.Substring(iStringindex, 1));
                        {
                            iStringindex++;
                        }
                    }
                }
            }
            SizeToText();
        }

        /// <summary>
        /// Adds the sText to the textlayer 
        /// </summary>
        /// <param name="sNewText"></param>
        /// <param name="cColor"></param>
        public void AppendText(string sNewText, Color cColor)
        {

            int iStringIndex = 0;
            if (sNewText.Equals("\b")) //if the character is a backspace then delete the last character in sText[0]
            {


                // As in the other overload, a single backspace removes the last character, and it
                // does nothing while sText[0] is null.
                if (sText[0] != null && sText[0].Length > 0) sText[0] = sText[0].Remove(sText[0].Length - 1);


            }
            else
            {
                if (sNewText != null)
                {
                    sText[0] += sNewText;
                    cColors[0] = cColor;

                    // The table's current font is used here, because this overload does not change
                    // the font.
                    while (iStringIndex < sNewText.Length)
                    {
                        if (sNewText != null && sNewText.Length > 0) ftFonts.AddCharacter(sNewText.Substring(iStringIndex, 1));
                        {
                            iStringIndex++;
                        }
                    }
                }
            }
            SizeToText();
        }

        /// <summary>
        /// Resets the new text
        /// </summary>
        /// <param name="sNewText"></param>
        public void SetTextVP(string sNewText)
        {
            // Only the string is replaced. Neither glyphs nor the size are updated, so characters
            // not yet in the font table are not added here.
            sText[0] = sNewText;   
        }

        /// <summary>
        /// Returns the text of the string on the text layer
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public string GetText(int i)
        {
            return sText[0];
        }

        /// <summary>
        /// returns the color of the text layer       
        /// </summary>
        /// <returns></returns>
        public Color GetTextColor()
        {
            return cColors[0];
        }

        /// <summary>
        /// gets the font for the textLayer
        /// </summary>
        /// <returns></returns>
        public Font GetFont()
        {
            return ftFonts.GetFont();
        }

        /// <summary>
        /// gets the name of the layer, which is its text
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            string sReturn = sText[0];

            return sReturn;
        }

        /// <summary>
        /// gets the font table for the text layer
        /// </summary>
        /// <returns></returns>
        public FontTable GetTextlayerFontTable()
        {
            return this.ftFonts;
        }
        /// <summary>
        /// changes the textlayers font
        /// </summary>
        /// <param name="fNewFont"></param>
        public void ChangeFont(Font fNewFont)
        {
            // The font table is changed, but fFonts[0] and the layer size are left as they are
            // until the next render.
            ftFonts.ChangeFont(fNewFont);
        }

        /// <summary>
        /// Releases the layer images and the font table
        /// </summary>
        public override void Dispose()
        {
            if (bmLayer != null)
            {
                bmLayer.Dispose();
            }

            if (bmAnimate != null)
            {
                bmAnimate.Dispose();
            }

            if (ftFonts != null)
            {
                ftFonts.dispose();
            }

        }

        /// <summary>
        /// sets the texlayers font table
        /// </summary>
        /// <param name="ftNewFont"></param>
        public void SetLayerFontTable(FontTable ftNewFont)
        {
            ftFonts = ftNewFont;
        }

        /// <summary>
        /// Gets the fonttable
        /// </summary>
        /// <returns></returns>
        public FontTable GetFontTable()
        {
            return ftFonts;
        }

        /// <summary>
        /// Sets the font table
        /// </summary>
        /// <param name="ftNewTable"></param>
        public void SetFontTable(FontTable ftNewTable)
        {
            ftFonts = ftNewTable;
        }

        /// <summary>
        /// Sets whether or not this text layer is going to be a sign
        /// </summary>
        /// <param name="bMode"></param>
        public void SetSignMode(bool bMode)
        {
            bSign = bMode;
        }
        /// <summary>
        /// Sets the text layer letter tracking
        /// </summary>
        /// <param name="iNewTracking"></param>
        public void SetTracking(int iNewTracking)
        {
            iTracking = iNewTracking;
        }

        /// <summary>
        /// gets the letter tracking for the text layer
        /// </summary>
        /// <returns></returns> 
        public int GetTracking()
        {
            return iTracking;
        }


        /// <summary>
        /// Gets the image of the text layer
        /// </summary>
        public override VPBitmap GetImageVP()
        {
            // The image is rendered fresh and skips any animation frame. The bitmap is disposed
            // after the VPBitmap is built from it.
            Bitmap bmTemp = GetImageInternal();

            VPBitmap vpReturn = new VPBitmap(bmTemp, false);
            bmTemp.Dispose();
            return vpReturn;
        }

        /// <summary>
        /// Gets the fotn id 
        /// </summary>
        /// <returns></returns>
        public int GetFontID()
        {
            return ftFonts.GetID();
        }
    }

}
