/*
 * Renders one line of text from a FontTable into a bitmap and moves it right to left across a
 * strip as wide as the sign, producing one frame per GetImageInternal call. Each call measures the
 * text. It rebuilds and recolors the glyph strip only when the text, font or color changed, and
 * otherwise copies a cached one. With virtual pixels it may double the strip in size. It then
 * draws either a framed static preview, when not Selected, or the strip at the current scroll
 * position. ScrollTransitionTime sets the speed, and once the text has left the left edge output
 * stays blank until EnableScroll restarts it.
 */
using System.Drawing.Text;
using System;
using System.Drawing;

using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace FrameControl
{
    public class ScrollingText : TextLayer
    {
        /// <summary>
        /// X of the text's left edge inside the sign-width frame. It starts at iSignWidth, just off
        /// the right edge, falls as the text moves left, and goes negative as the text exits.
        /// </summary>
        int iScrollPos;

        DateTime dtLastUpdate;
        /// <summary>
        /// The setter turns the time into fScrollDistance. It also resets iPassCount, so in
        /// per-pass mode the text jumps back to the right edge of the scroll area.
        /// </summary>
        public int ScrollTransitionTime
        {
            get { return iTargetScrollTime; }
            set
            {
                //fScroll Distance in pixels

                //Calculate Scroll Speed: Use Width and Height for variable size signs
                iTargetScrollTime = value;

                // With virtual pixels only half the sign width is used. Example: width 384 and
                // time 1 give 384/32 = 12 pixels per pass, or 6 with virtual pixels.
                if (bVirtualPixelEnabled)
                    fScrollDistance = ((float)iSignWidth/2) / (32*(double)iTargetScrollTime);
                else
                    fScrollDistance = ((float)iSignWidth) / (32 * (double)iTargetScrollTime);
                //Smaller than 1 means take longer that 1 second to scroll one pixel
                if (fScrollDistance < 1)
                {
                    // A step below one pixel is inverted into a count of passes per pixel.
                    // Example: width 64 and time 3 give 64/96 ≈ 0.667, and 1/0.667 = 1.5, which
                    // Math.Round (round half to even) makes 2, so the text moves one pixel every
                    // second call.
                    bSmallScrollDistance = true;
                    fScrollDistance = Math.Round(1 / fScrollDistance);
                }
                else
                {
                    bSmallScrollDistance = false;
                    // Math.Round rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4.
                    fScrollDistance = Math.Round(fScrollDistance);
                }

                iPassCount = 0;
            }
                
        }
        /// <summary>
        /// Set on the first scrolling frame, which is also when dtLastUpdate is first stamped.
        /// </summary>
        bool bStarted;
        /// <summary>
        /// True while the layer is not Selected; GetImageInternal then draws the framed preview
        /// instead of scrolling.
        /// </summary>
        bool bSleep;
        /// <summary>
        /// Becomes true once the trailing edge of the text has entered the scroll area, and stays
        /// true until EnableScroll clears it.
        /// </summary>
        public bool ScrollEndVisible
        {
            get { return bScrollEndVisible; }
        }
        bool bGlobalTextCached;

        public bool Selected
        {
            get { return !bSleep; }
            set { bSleep = !value; }
        }



        /// <summary>
        /// Copy of the last rendered and recolored glyph strip. It is kept as its own bitmap
        /// because the bitmap built for the frame is disposed before GetImageInternal returns.
        /// </summary>
        Bitmap bmGlobalText;
        /// <summary>
        /// Text, font and color used to build bmGlobalText; each call compares them with the
        /// current values to decide whether to re-render.
        /// </summary>
        string sGlobalTextValue;
        Font fGlobalFont;
        Color cGlobalFontColor;

        /// <summary>
        /// Holds either pixels per pass or passes per pixel, as bSmallScrollDistance says; it is a
        /// whole number after rounding.
        /// </summary>
        double fScrollDistance;
        /// <summary>
        /// Calls since the scroll began, or since the last one-pixel step in small-step mode.
        /// </summary>
        int iPassCount;
        int iScrollIterations;
        bool bSmallScrollDistance;

        int iTargetScrollTime;

        bool bScrollEndVisible;

        /// <summary>
        /// ScrollTransitionTime = 1 is applied first, but the speed is then recomputed for a time
        /// of 3 using the full sign width. After construction ScrollTransitionTime therefore reads
        /// 3, and virtual pixels do not halve the step.
        /// </summary>
        public ScrollingText(int iWidth, int iHeight, int iTransparent, Bitmap bmNewImage, int iNewMaxWidth, Font fNewFont, int iNewSignWidth, int iNewSignHeight, bool bNewVP)
            : base()
        {

            
            iLayerRelX = 0;
            ilayerRelY = 0;
            iTracking = 1;
            bGlobalTextCached = false;

            bCursor = false;

            iScrollPos = iSignWidth;

            iLayerWidth = iWidth;
            iLayerHeight = iHeight;
            bVirtualPixelEnabled = bNewVP; 

            iLayerTransparent = iTransparent;
            bmLayer = bmNewImage;
            // Per-slot arrays sized by FontSlots.Count. Rendering here uses only slot 0.
            sText = new string[(int)FontSlots.Count];
            cColors = new Color[(int)FontSlots.Count];
            fFonts = new Font[(int)FontSlots.Count];
            sLayerType = "Scroll Layer";

            iMaxWidth = iNewMaxWidth*2;

            bSelected = false;
            bVisible = true;
            ftFonts = new FontTable(fNewFont);

            // Sign size must be set before ScrollTransitionTime, whose setter divides iSignWidth.
            iSignWidth = iNewSignWidth;
            iSignHeight = iNewSignHeight;

            bSign = false;

            bStarted = false;
            bSleep = false;
            bOutputDone = false;
            bScrollEndVisible = false;

            ScrollTransitionTime = 1;
            
            // Places the text just off the right edge. This is the first point where iSignWidth
            // holds the constructor argument.
            iScrollPos = iSignWidth;

            AppendText(
                " 1234567890:/-abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ°",
                cGlobalFontColor);
            // After AppendText, text slot 0 is emptied, so the layer starts with no text to show.
            sText[0] = "";

            bSmallScrollDistance = false;

            

            iTargetScrollTime = 3;
            // Example: a sign width of 384 gives 384/96 = 4 pixels per pass.
            fScrollDistance = ((float)iSignWidth) / (32 * (double)iTargetScrollTime);
            //Smaller than 1 means take longer that 1 second to scroll one pixel
            if (fScrollDistance < 1)
            {
                bSmallScrollDistance = true;
                fScrollDistance = Math.Round(1 / fScrollDistance);
            }
            else
            {
                fScrollDistance = Math.Round(fScrollDistance);
            }
            iPassCount = 0;
        }

        /// <summary>
        /// Copy constructor. The copy gets its own blank layer bitmap and copies only text slot 0
        /// and the MainText color and font. bmGlobalText is assigned by reference, so both layers
        /// share that cached bitmap object. The cache keys are not copied, so the copy's first
        /// render rebuilds the glyph strip.
        /// </summary>
        public ScrollingText(ScrollingText OldLayer)
            : base()
        {
            iLayerRelX = OldLayer.iLayerRelX;
            ilayerRelY = OldLayer.ilayerRelY;
            iTracking = OldLayer.iTracking;

            bCursor = OldLayer.bCursor;

            iLayerWidth = OldLayer.iLayerWidth;
            iLayerHeight = OldLayer.iLayerHeight;
            bVirtualPixelEnabled = OldLayer.bVirtualPixelEnabled;
            iLayerTransparent = OldLayer.iLayerTransparent;
            bmLayer = new Bitmap(iLayerWidth, iLayerHeight);
            sText = new string[(int)FontSlots.Count];
            if (OldLayer.sText[0] != null)
                sText[0] = string.Copy(OldLayer.sText[0]);
            cColors = new Color[(int)FontSlots.Count];
            if (OldLayer.cColors != null && OldLayer.cColors[(int)FontSlots.MainText] != null)
                cColors[(int)FontSlots.MainText] = Color.FromArgb(OldLayer.cColors[(int)FontSlots.MainText].ToArgb());
            fFonts = new Font[(int)FontSlots.Count];
            if (OldLayer.fFonts != null && OldLayer.fFonts[(int)FontSlots.MainText] != null)
            {
                fFonts[(int)FontSlots.MainText] = new Font(OldLayer.fFonts[(int)FontSlots.MainText].FontFamily, OldLayer.fFonts[(int)FontSlots.MainText].Size, OldLayer.fFonts[(int)FontSlots.MainText].Style);
            }
            sLayerType = "Scroll Layer";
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

            sName = OldLayer.sName;

            bStarted = OldLayer.bStarted;
            bSleep = OldLayer.bSleep;

            bOutputDone = OldLayer.bOutputDone;
            bScrollEndVisible = OldLayer.bScrollEndVisible;

            // Runs the setter, but the speed fields copied just below replace what it computed and
            // restore the old iPassCount.
            ScrollTransitionTime = OldLayer.ScrollTransitionTime;

            bmGlobalText = OldLayer.bmGlobalText;

            fScrollDistance = OldLayer.fScrollDistance;
            iPassCount = OldLayer.iPassCount;
            bSmallScrollDistance = OldLayer.bSmallScrollDistance;
            iTargetScrollTime = OldLayer.iTargetScrollTime;

            bGlobalTextCached = OldLayer.bGlobalTextCached;
        }
        /// <summary>
        /// Same setup as the font constructor, but with an empty FontTable and no AppendText call;
        /// the same override to a time of 3 follows.
        /// </summary>
        public ScrollingText(int iWidth, int iHeight, int iTransparent, Bitmap bmNewImage, int iNewMaxWidth, int iNewSignWidth, int iNewSignHeight, bool bNewVP)
            : base()
        {
            iLayerRelX = 0;
            ilayerRelY = 0;
            iTracking = 1;

            bCursor = false;

            iLayerWidth = iWidth;
            iLayerHeight = iHeight;
            iLayerTransparent = iTransparent;
            bmLayer = bmNewImage;
            sText = new string[(int)FontSlots.Count];
            cColors = new Color[(int)FontSlots.Count];
            fFonts = new Font[(int)FontSlots.Count];
            sLayerType = "Scroll Layer";
            iMaxWidth = iNewMaxWidth*2;
            bVirtualPixelEnabled = bNewVP;

            bSelected = false;
            bVisible = true;
            ftFonts = null;

            iSignWidth = iNewSignWidth;
            iSignHeight = iNewSignHeight;

            ftFonts = new FontTable();

            bSign = false;

            bStarted = false;
            bSleep = false;
            bOutputDone = false;
            bScrollEndVisible = false;

            ScrollTransitionTime = 1;

            iScrollPos = iSignWidth;

            iTargetScrollTime = 3;
            fScrollDistance = ((double)iSignWidth) / (32 * (double)iTargetScrollTime);
            //Smaller than 1 means take longer that 1 second to scroll one pixel
            if (fScrollDistance < 1)
            {
                bSmallScrollDistance = true;
                fScrollDistance = Math.Round(1 / fScrollDistance);
            }
            else
            {
                fScrollDistance = Math.Round(fScrollDistance);
            }
            iPassCount = 0;

            bGlobalTextCached = false;
        }

        /// <summary>
        /// Builds one frame. While asleep, sText[0] is swapped for a placeholder and put back
        /// before returning.
        /// </summary>
        protected override Bitmap GetImageInternal()
        {
            string sOldText = sText[0];

            if (bSleep)
            {
                sText[0] = "Scrolling Text";
            }

            Bitmap bmReturn = null;


            Size MaxSize = new Size(0, 0);

            if (sText[0] != null)
            {
                MaxSize = ftFonts.GetStringSize(sText[0]);
            }

            // Empty or unmeasurable text falls back to a layer 8 high and 32 wide.
            if (MaxSize.Height > 0)
                iLayerHeight = MaxSize.Height;
            else
                iLayerHeight = 8;
            if (MaxSize.Width > 0)
                iLayerWidth = MaxSize.Width;
            else
                iLayerWidth = 32;

            

            // After the text has scrolled off, a blank bitmap of the last layer size is used until
            // EnableScroll.
            if (!bOutputDone)
            {
                // Re-renders when nothing is cached yet or when the font, the slot-0 color or the
                // text differ from the cached values; otherwise a copy of bmGlobalText is reused.
                if ((sGlobalTextValue == null) || (fGlobalFont == null) || (!fGlobalFont.Equals(ftFonts.GetFont())) || (!cGlobalFontColor.Equals(cColors[0])) || (!sGlobalTextValue.Equals(sText[0])))
                {
                    Bitmap bmNewLayer = new Bitmap(iLayerWidth, iLayerHeight);

                    // The width is widened by one tracking gap per character, because glyphs are
                    // placed iTracking pixels apart.
                    if (MaxSize.Width > 0)
                    {
                        //Size the text
                        bmNewLayer = new Bitmap(MaxSize.Width + sText[0].Length * iTracking, MaxSize.Height);
                        //Create the Graphics

                        int iCursorPosition = 0;
                        int iCursorOffset = 0;

                        Graphics gLayerGraphics = Graphics.FromImage(bmNewLayer);

                        gLayerGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        gLayerGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        gLayerGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                        iCursorPosition = 0;
                        while (iCursorPosition < sText[0].Length)
                        {
                            Bitmap bmTemp = ftFonts.GetCharacter(sText[0][iCursorPosition].ToString());

                            // Glyphs are aligned on the bottom edge: a shorter glyph gets a larger
                            // Y offset.
                            int iYOffset = bmNewLayer.Height - bmTemp.Height;

                            gLayerGraphics.DrawImage(bmTemp, iCursorOffset, iYOffset);
                            // Example: glyphs 5 and 6 wide with iTracking 1 are drawn at X 0 and
                            // 6, and the cursor then sits at 13.
                            iCursorOffset += bmTemp.Width + iTracking;

                            iCursorPosition++;
                        }
                       

                        gLayerGraphics.Dispose();
                    }

                    iLayerWidth = bmNewLayer.Width;
                    iLayerHeight = bmNewLayer.Height;

                    Rectangle rect = new Rectangle(0, 0, bmNewLayer.Width, bmNewLayer.Height);
                    // The pixel bytes are copied out, recolored and copied back. The loop steps 4
                    // bytes per pixel, matching the 32-bit ARGB format of a new Bitmap(width,
                    // height), which stores each pixel as B, G, R, A.
                    System.Drawing.Imaging.BitmapData data = bmNewLayer.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmNewLayer.PixelFormat);

                    IntPtr ptr = data.Scan0;
                    int bytes = data.Stride * bmNewLayer.Height;
                    byte[] rgbValues = new byte[bytes];

                    System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes);

                    int i = 0;
                    while (i < rgbValues.Length)
                    {
                        byte r = cColors[0].R;
                        byte g = cColors[0].G;
                        byte b = cColors[0].B;
                        // Offset 2 is the red byte. Only pixels with nonzero red take the slot-0
                        // color, and alpha is left as drawn.
                        if (rgbValues[i + 2] != 0x00)
                        {
                            //Color is inverted for some reason.
                            rgbValues[i + 0] = b;
                            rgbValues[i + 1] = g;
                            rgbValues[i + 2] = r;
                        }
                        i += 4;
                    }

                    System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr, bytes);

                    bmNewLayer.UnlockBits(data);

                    bmReturn = bmNewLayer;

                    // Cached as an independent copy because bmReturn is disposed at the end of
                    // this call.
                    bmGlobalText = new Bitmap(bmReturn);

                    sGlobalTextValue = sText[0];
                    cGlobalFontColor = cColors[0];
                    fGlobalFont = ftFonts.GetFont();
                }
                else
                {
                    // A copy of the cache is used, so disposing it later leaves bmGlobalText
                    // intact.
                    bmReturn = new Bitmap(bmGlobalText);
                    iLayerWidth = bmReturn.Width;
                    iLayerHeight = bmReturn.Height;
                }
            }
            else
            {
                bmReturn = new Bitmap(iLayerWidth, iLayerHeight);
            }


            // Outside sign output with virtual pixels, the strip is scaled 2x with
            // nearest-neighbor sampling, so each pixel becomes a 2x2 block.
            if (!bSign && bVirtualPixelEnabled)
            {
                Bitmap bmNewLayer = new Bitmap(bmReturn.Width * 2, bmReturn.Height * 2);

                Graphics gLayerGraphics = Graphics.FromImage(bmNewLayer);

                gLayerGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gLayerGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;

                gLayerGraphics.DrawImage(bmReturn, 0, 0, bmReturn.Width * 2, bmReturn.Height * 2);
                bmReturn.Dispose();
                bmReturn = bmNewLayer;

                gLayerGraphics.Dispose();
            }
            bmReturn = Trim(bmReturn);

            // The layer size is taken from the trimmed bitmap, and the scroll bounds below use it.
            iLayerHeight = bmReturn.Height;
            iLayerWidth = bmReturn.Width;

            Bitmap bmVisible = null;
            if (bSleep)
            {
                bmVisible = new Bitmap(iSignWidth, bmReturn.Height);
                Graphics g = Graphics.FromImage(bmVisible);

                // Centers the text. Example: sign width 128 and layer width 60 give an offset of
                // 34.
                int iOffsetX = (iSignWidth - iLayerWidth) / 2;

                // A half-transparent black fill inset by one pixel, then white corner brackets of
                // about 5 pixels on each arm.
                g.FillRectangle(new SolidBrush(Color.FromArgb(128, Color.Black)), 1, 1, iSignWidth - 2, iLayerHeight - 2);
                g.DrawImage(bmReturn, iOffsetX, 0);

                Pen p = new Pen(Color.FromArgb(255, Color.White));
                //Top Left
                g.DrawLine(p, new Point(0, 0), new Point(0, 5));
                g.DrawLine(p, new Point(1, 0), new Point(5, 0));
                //Bottom Left
                g.DrawLine(p, new Point(0, iLayerHeight - 1), new Point(0, iLayerHeight - 5));
                g.DrawLine(p, new Point(1, iLayerHeight - 1), new Point(5, iLayerHeight - 1));
                //Top Right
                g.DrawLine(p, new Point(iSignWidth - 1, 0), new Point(iSignWidth - 1, 5));
                g.DrawLine(p, new Point(iSignWidth - 2, 0), new Point(iSignWidth - 6, 0));
                //Bottom Right
                g.DrawLine(p, new Point(iSignWidth - 1, iLayerHeight - 1), new Point(iSignWidth - 1, iLayerHeight - 5));
                g.DrawLine(p, new Point(iSignWidth - 2, iLayerHeight - 1), new Point(iSignWidth - 6, iLayerHeight - 1));

                g.Dispose();
                bmReturn.Dispose();
                iLayerWidth = iSignWidth;
                // Restores the real text that the placeholder replaced.
                sText[0] = sOldText;
            }
            else
            {
                if (!bStarted)
                {
                    dtLastUpdate = DateTime.Now;
                    bStarted = true;
                }

                TimeSpan dtTime = DateTime.Now - dtLastUpdate;

                //Scroll Offset Calculation
                int iScrollWidth = iSignWidth;
                // For sign output with virtual pixels, only half the sign width is scrolled.
                if (bVirtualPixelEnabled && bSign) iScrollWidth = iSignWidth / 2;
                if (!bSmallScrollDistance)
                {

                    // The position depends only on the pass count. Example: scroll width 384, step
                    // 4 and 10 passes give 384 - 40 = 344.
                    iScrollPos = iScrollWidth - (int)(fScrollDistance * iPassCount);
                }
                else
                {
                    // Small-step mode moves one pixel left each time fScrollDistance passes have
                    // built up, then restarts the count.
                    if (iPassCount >= fScrollDistance)
                    {
                        iScrollPos = --iScrollPos;
                        iPassCount = 0;
                    }
                }

                iPassCount++;

                // True once the whole strip lies left of X = 0; for a layer 100 wide that is at
                // -101. Later calls render blank, and the position and count are reset ready for
                // EnableScroll.
                if (iScrollPos < -(iLayerWidth))
                {
                    //Drop everything and hide it
                    bOutputDone = true;
                    iScrollPos = iSignWidth;
                    dtLastUpdate = DateTime.Now;
                    iPassCount = 0;
                }



                // Example: scroll width 384 and layer width 300 set the flag once iScrollPos drops
                // below 84.
                if ((iScrollPos + iLayerWidth) < iScrollWidth)
                {
                    bScrollEndVisible = true;
                }

                // The frame is always the sign width. The strip is drawn at iScrollPos and clipped
                // by the bitmap edges.
                bmVisible = new Bitmap(iSignWidth, bmReturn.Height);

                Graphics g = Graphics.FromImage(bmVisible);

                int CarrosselOffset = (iSignWidth - iLayerWidth) / 2;

                g.DrawImage(bmReturn, iScrollPos, 0);

                // The reported layer width becomes the sign width, matching the returned frame.
                iLayerWidth = iSignWidth;
                g.Dispose();
                bmReturn.Dispose();
            }

            return bmVisible;
        }
        /// <summary>
        /// Horizontal shifts are dropped and X is held at 0, since iScrollPos sets horizontal
        /// placement; vertical shifts add up.
        /// </summary>
        public override void MoveLayer(int iXShift, int iYShift)
        {
            iLayerRelX = 0;
            ilayerRelY += iYShift;
        }
        /// <summary>
        /// Restarts scrolling. It clears the done and end flags, puts the text just off the right
        /// edge and zeroes the pass count, so the next frame begins a new pass.
        /// </summary>
        public void EnableScroll()
        {
            bOutputDone = false;
            bScrollEndVisible = false;
            iScrollPos = iSignWidth;
            dtLastUpdate = DateTime.Now;
            iPassCount = 0;
        }
       
    }
}
