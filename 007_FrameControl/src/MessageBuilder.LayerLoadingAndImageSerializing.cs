/*
 * Rebuilds frame layers and header values from a tag stream, and turns frame images into flat byte
 * arrays for output. Each loader pulls tags from trGlobal.ReturnNextTag one at a time and stops on
 * a closing tag or a null tag. LoadLayerVP collects a layer's position, name, colour, type and
 * font table until "/layer", then appends a text, scroll, time or raw image layer to the given
 * FrameEdit. LoadHeaderV2 stores the frame count, the per-frame position arrays, lFrameNumberPos
 * and iFrameID in class fields that other members of the class share. The serializers flatten a
 * frame, often after selecting layer 0 of feCurrentFrame, optionally run it through a
 * gamma-corrected integration, and write each pixel as three or four bytes in method-specific
 * order.
 */
using System;

using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;

using Communications;

using FileInterface;


using System.Windows.Threading;

using DataEnum;

using Transitions;

using Emailer;
using System.Windows.Forms;

namespace FrameControl
{
    public partial class MessageBuilder
    {
        /// <summary>
        /// Reads one layer's tags and returns true only when "/layer" arrives after a "data" tag,
        /// in which case a layer has been appended to CurrentFrame. Any caught parse failure or a
        /// null tag ends the loop with false and adds nothing.
        /// </summary>
        private bool LoadLayerVP(FrameEdit CurrentFrame)
        {
            object[] oData;

            byte[] bData = null;
            int iX = 0;
            int iY = 0;
            int iW = 0;
            int iH = 0;

            // Scroll speed used when no "scroll_speed" tag appears; it only matters for scroll
            // layers.
            int i_Scrollspeed = 3;

            bool bDone = false;
            bool bPass = false;
            
            bool bTextLayer = false;
            bool bTimeLayer = false;
            bool bScrollLayer = false;

            bool bTime = false;
            bool bTemp = false;
            bool bDate = false;
            bool bBold = false;
            bool bItalic = false;
            bool bUnderline = false;

            Font pfConLight = null;

            string sFont = "";
            string sName = "";
            string sFontSize = "";
            string sFontSizePt = "";

            // Default text colour kept when no "color" tag is read.
            System.Drawing.Color cFontColor = System.Drawing.Color.Honeydew;

            // Stays null unless an "ft" tag appears; text, scroll and time layers are then created
            // with a null font table.
            FontTable ft = null;

            // The loop ends on any parse failure, on "/layer", or on a null tag. A layer without a
            // "data" tag is not added.
            while (!bDone)
            {
                // Element 0 is the tag name. Element 1 is the value, a string for most tags and a
                // byte array for "data". A null result means the stream has no more tags.
                oData = trGlobal.ReturnNextTag();

                if (oData != null)
                {
                    string sData = (string)oData[0];

                    if (((string)oData[0]).Equals("data"))
                    {
                        // Only the presence of this array decides whether "/layer" adds anything.
                        // Its bytes become pixels only for layers with no recognised layer type.
                        bData = (byte[])oData[1];
                    }

                    else if (((string)oData[0]).Equals("x"))
                    {
                        try
                        {
                            iX = Convert.ToInt32((string)oData[1]);
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("y"))
                    {
                        try
                        {
                            iY = Convert.ToInt32((string)oData[1]);
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("width"))
                    {
                        try
                        {
                            // The tag's own value is ignored and the layer width is taken from the
                            // frame size instead. For example, "width"="40" on a 192 by 128 frame
                            // still gives iW = 192.
                            iW = CurrentFrame.GetFrameSize().X;
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("height"))
                    {
                        try
                        {
                            // As with width, the height comes from the frame size Y and not from
                            // the tag value.
                            iH = CurrentFrame.GetFrameSize().Y;
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("name"))
                    {
                        try
                        {
                            sName = (string)oData[1];
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }
                    else if (((string)oData[0]).Equals("color"))
                    {
                        try
                        {
                            // The value is parsed as unsigned and then cast, so strings above
                            // int.MaxValue still work. For example, "4294901760" is 0xFFFF0000,
                            // which becomes the int -65536, and FromArgb reads it as opaque red
                            // (A=255, R=255, G=0, B=0).
                            cFontColor = System.Drawing.Color.FromArgb((int)Convert.ToUInt32((string)oData[1]));
                        }

                        catch (Exception)
                        {
                            // The fallback colour is set, but the loop also ends with failure, so
                            // no layer is built from it.
                            cFontColor = System.Drawing.Color.Brown;
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("layertype"))
                    {
                        try
                        {
                            string sRead = (string)oData[1];

                            // The names must match exactly. Any other value leaves all three flags
                            // false, and the layer is then built as a raw image from the data
                            // bytes.
                            if (sRead.Equals("Text Layer"))
                            {
                                bTextLayer = true;
                            }

                            else if (sRead.Equals("Time Layer"))
                            {
                                bTimeLayer = true;
                            }

                            else if (sRead.Equals("Scroll Layer"))
                            {
                                bScrollLayer = true;
                            }
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("scroll_speed"))
                    {
                        try
                        {
                            i_Scrollspeed = Convert.ToInt32((string)oData[1]);
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("time"))
                    {
                        try
                        {
                            string sRead = (string)oData[1];

                            // Only the exact string "true" sets the flag; anything else leaves it
                            // false.
                            if (sRead.Equals("true"))
                            {
                                bTime = true;
                            }
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("temp"))
                    {
                        try
                        {
                            string sRead = (string)oData[1];

                            if (sRead.Equals("true"))
                            {
                                bTemp = true;
                            }
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("date"))
                    {
                        try
                        {
                            string sRead = (string)oData[1];

                            if (sRead.Equals("true"))
                            {
                                bDate = true;
                            }
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("font"))
                    {
                        try
                        {
                            sFont = (string)oData[1];
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("bold"))
                    {
                        // The bold, italics and underline tags have no try block, so a failed cast
                        // here leaves the method as an exception instead of ending the loop.
                        string sRead = (string)oData[1];

                        if (sRead.Equals("true"))
                        {
                            bBold = true;
                        }
                    }

                    else if (((string)oData[0]).Equals("italics"))
                    {
                        string sRead = (string)oData[1];
                        if (sRead.Equals("true"))
                        {
                            bItalic = true;
                        }
                    }

                    else if (((string)oData[0]).Equals("underline"))
                    {
                        string sRead = (string)oData[1];
                        if (sRead.Equals("true"))
                        {
                            bUnderline = true;
                        }
                    }

                    else if (((string)oData[0]).Equals("ft"))
                    {
                        // The table comes from LoadFontTableVPWReturn and not from this tag's
                        // value. A later "ft" tag replaces an earlier one.
                        ft = LoadFontTableVPWReturn();
                    }

                    else if (((string)oData[0]).Equals("fontsize"))
                    {
                        try
                        {
                            sFontSize = (string)oData[1];
                        }

                        catch (Exception)
                        {
                            bDone = true;
                            bPass = false;
                        }
                    }

                    else if (((string)oData[0]).Equals("/layer"))
                    {
                        if (bData != null)
                        {
                            // Text, scroll and time layers start as a blank iW by iH bitmap. The
                            // data bytes only have to be present; they are not drawn into these
                            // layers.
                            if (bTextLayer || bTimeLayer || bScrollLayer)
                            {
                                Bitmap myBitmapImage = new Bitmap(iW, iH);

                                System.Drawing.Color WhiteNoAlpha = System.Drawing.Color.FromArgb(255, 255, 255);

                                // When the frame has no layers, a black sign-sized layer named
                                // "Back" is added first, so the loaded layer lands at index 1
                                // instead of 0.
                                if (CurrentFrame.GetLayerNum() < 1)
                                {
                                    Bitmap Backlayer = new Bitmap(iSignSizeX, iSignSizeY);

                                    Graphics g = Graphics.FromImage(Backlayer);

                                    SolidBrush _SB = new SolidBrush(System.Drawing.Color.Black);

                                    // Filling with black over the whole iSignSizeX by iSignSizeY
                                    // area makes the back layer fully opaque.
                                    g.FillRectangle(_SB, 0, 0, iSignSizeX, iSignSizeY);

                                    g.Dispose();
                                    _SB.Dispose();

                                    VPBitmap _img = new VPBitmap(Backlayer, true);

                                    CurrentFrame.AddLayer(_img, "Back");
                                    Backlayer.Dispose();
                                }

                                if (bTextLayer)
                                {
                                    // AddTextLayer appends, so GetLayerNum() - 1 is the new layer.
                                    // It is selected before its colour is set because the colour
                                    // call works on the selected layer.
                                    CurrentFrame.AddTextLayer(myBitmapImage, ft, sName);
                                    CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                    CurrentFrame.SetSelectedTimeOrTextLayerColor(cFontColor);
                                }

                                else if (bScrollLayer)
                                {
                                    // Scroll layers get the same select-then-colour steps as text
                                    // layers. Scrolling is then enabled and the target speed is
                                    // applied to the last layer index.
                                    CurrentFrame.AddScrollLayer(myBitmapImage, ft, sName);
                                    //***** Set the layer to the newly added layer
                                    int i = CurrentFrame.GetLayerNum() - 1;
                                    CurrentFrame.SetSelectedLayer(i);
                                    CurrentFrame.SetSelectedTimeOrTextLayerColor(cFontColor);
                                    CurrentFrame.EnableScrollingOnSelectedFrame();
                                    CurrentFrame.SetScrollLayerTargetSpeed(i_Scrollspeed, CurrentFrame.GetLayerNum() - 1);
                                }

                                else
                                {
                                    CurrentFrame.AddTimeLayer(myBitmapImage, ft);
                                    CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                    CurrentFrame.SetSelectedTimeOrTextLayerColor(cFontColor);

                                    // Time takes priority: when both "time" and "date" are true,
                                    // only the time option pattern is applied. Neither flag gives
                                    // the third pattern.
                                    if (bTime)
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, true, true, true, true, false);
                                    }

                                    else if (bDate)
                                    {
                                        CurrentFrame.SetLiveTextOptions(true, true, true, false, false, false, false, false);
                                    }

                                    else
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, false, false, false, false, true);
                                    }
                                }

                                int i2 = 0;

                                // The newest layer is selected again before it is resized to iW by
                                // iH and moved to (iX, iY), whichever branch created it.
                                CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                CurrentFrame.UpdateSize(iW, iH);
                                CurrentFrame.MoveSelectedlayer(iX, iY);

                                bDone = true;
                                bPass = true;
                            }

                            else
                            {
                                // With no recognised type, the raw bytes are wrapped at iW by iH.
                                // Both are 0 unless "width" and "height" tags appeared earlier in
                                // the same layer.
                                VPBitmap _img = new VPBitmap(bData, iW, iH);

                                int R = 0;
                                int G = 0;
                                int B = 0;
                                // Unlike the typed layers, this layer is neither resized nor
                                // moved, so iX and iY have no effect on it.
                                CurrentFrame.AddLayer(_img, sName);
                            }

                            // Both branches finish the layer successfully and end the loop.
                            bDone = true;
                            bPass = true;
                        }
                        // A "/layer" with no preceding "data" tag ends the loop with bPass still
                        // false, so the method returns false and adds no layer.
                        bDone = true;
                    }
                }

                else
                {
                    // Running out of tags before "/layer" counts as failure.
                    bDone = true;
                    bPass = false;
                }
            }

            return bPass;
        }

        /// <summary>
        /// Discards tags until ReturnNextTag gives null and then returns false. No tag value stops
        /// it earlier, so the whole remaining stream is consumed.
        /// </summary>
        public bool LoadHeader()
        {
            object[] oData;

            bool bReturn = false;
            bool bDone = false;

            while (!bDone)
            {
                oData = trGlobal.ReturnNextTag();

                if (oData != null)
                {
                }

                else
                {
                    bDone = true;
                    bReturn = false;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Builds a text listing of tag names, each followed by "\n\r", until "/header" (which is
        /// included in the listing) or the end of the stream.
        /// </summary>
        public string DebugLoadHeader()
        {
            object[] oData;

            bool bReturn = false;
            bool bDone = false;
            string sReturn = "";

            while (!bDone)
            {
                oData = trGlobal.ReturnNextTag();

                if (oData != null)
                {
                    string sData = (string)oData[0];

                    sReturn = sReturn + (string)oData[0] + "\n\r";

                    if (((string)oData[0]).Equals("/header"))
                    {
                        bDone = true;
                        bReturn = true;
                    }

                    if (sData.Equals("framenumber"))
                    {
                        // Convert.ToInt32 is not guarded here, so a non-numeric frame number
                        // throws out of the method. iFrameNumber is reset so counting restarts
                        // from the first frame.
                        iHeaderFrameNumber = Convert.ToInt32((string)oData[1]);//Find the return frame number

                        iFrameNumber = 0;
                    }
                }

                else
                {
                    bDone = true;
                    bReturn = false;
                }
            }

            return sReturn;
        }

        /// <summary>
        /// Reads header tags until "/header" and returns {x, y, colour depth, frame count}, with
        /// defaults of 0, 0, 24 and -1. It also sets several shared fields as it goes.
        /// </summary>
        public int[] LoadHeaderV2()
        {
            object[] oData;

            bool bReturn = false;
            bool bDone = false;
            bool bInternal = false;
            string sReturn = "";
            int iX = 0;
            int iY = 0;
            string sTransition = "none";
            int iColorDepth = 24;

            // -1 marks that no "framenumber" tag has been seen. Without one, iReturn[3] stays -1,
            // the position arrays are not reallocated, and iFrameID ends as -1 or 0.
            iHeaderFrameNumber = -1;

            while (!bDone)
            {
                oData = trGlobal.ReturnNextTag();

                if (oData != null)
                {
                    string sData = (string)oData[0];

                    sReturn = sReturn + (string)oData[0] + "\n\r";

                    if (((string)oData[0]).Equals("/header"))
                    {
                        bDone = true;
                        bReturn = true;
                    }

                    else if (sData.Equals("framenumber"))
                    {
                        iHeaderFrameNumber = Convert.ToInt32((string)oData[1]);
                        // Both position arrays get one slot per frame. For example,
                        // "framenumber"="5" allocates two arrays of 5 longs, and a later
                        // framenumber tag replaces both arrays.
                        iFramePos = new long[iHeaderFrameNumber];
                        iFrameNumber = 0;
                        // Element 2 must be a boxed long for this unboxing cast to succeed. A
                        // boxed int or a missing element throws.
                        lFrameNumberPos = (long)oData[2];
                        iFrameEditPos = new long[iHeaderFrameNumber];
                    }

                    else if (sData.Equals("x"))
                    {
                        iX = Convert.ToInt32((string)oData[1]);
                    }

                    else if (sData.Equals("y"))
                    {
                        iY = Convert.ToInt32((string)oData[1]);
                    }

                    else if (sData.Equals("colordepth"))
                    {
                        iColorDepth = Convert.ToInt32((string)oData[1]);
                    }

                    else if (sData.Equals("transition"))
                    {
                        sTransition = (string)oData[1];
                    }

                    else if (sData.Equals("frameid"))
                    {
                        // A parse failure is swallowed and leaves bInternal false. The parsed
                        // value itself is overwritten after the loop, so only whether parsing
                        // succeeded matters.
                        try
                        {
                            iFrameID = Convert.ToInt32((string)oData[1]);
                            bInternal = true;
                        }

                        catch (Exception)
                        {
                        }
                    }
                }

                else
                {
                    bDone = true;
                    bReturn = false;
                }
            }

            int[] iReturn = new int[4];
            iReturn[0] = iX;
            iReturn[1] = iY;
            iReturn[2] = iColorDepth;
            iReturn[3] = iHeaderFrameNumber;

            // For example, 5 frames with a valid "frameid" tag gives iFrameID = 6; without that
            // tag iFrameID = 5.
            if (bInternal)
            {
                iFrameID = iHeaderFrameNumber + 1;
            }

            else
            {
                iFrameID = iHeaderFrameNumber;
            }

            return iReturn;
        }

        /// <summary>
        /// Flattens the frame, shrinks it to 16 by 16 and writes 4 bytes per pixel in blue, green,
        /// red, 0 order, row by row. That makes 16 x 16 x 4 = 1024 bytes.
        /// </summary>
        public byte[] SerialImage(FrameEdit feFrame, int iLayer)
        {
            feFrame.SetSelectedLayer(0);

            Bitmap _bitmap = feFrame.GetFlattenedImageNoScale();
            Bitmap _bitscaled = new Bitmap(_bitmap, 16, 16);

            byte[] data = new byte[_bitscaled.Width * _bitscaled.Height * 4];

            int i = 0;
            int j = 0;
            int pos = 0;
            int alpha;

            for (j = 0; j < _bitscaled.Height; j++)
            {
                // i is declared outside this loop, so the reset to 0 after each row is what lets
                // every row be written. Without it, only the first row would be filled.
                for (; i < _bitscaled.Width; i++)
                {
                    // The masks and shifts split the packed ARGB value. For example, 0xFF336699
                    // gives red 0x33, green 0x66 and blue 0x99.
                    uint pixel = (uint)_bitscaled.GetPixel(i, j).ToArgb();

                    alpha = 0;
                    uint red = pixel & 0xff0000;
                    uint green = pixel & 0x00ff00;
                    uint blue = pixel & 0x0000ff;

                    red = red >> 16;
                    green = green >> 8;

                    data[pos++] = (byte)blue;
                    data[pos++] = (byte)green;
                    data[pos++] = (byte)red;
                    data[pos++] = (byte)alpha;
                }

                i = 0;
            }

            return data;
        }

        /// <summary>
        /// Same scan as the four-byte 16 by 16 version, but it writes only blue, green and red,
        /// giving 16 x 16 x 3 = 768 bytes.
        /// </summary>
        public byte[] SerialImageNoAlpha(FrameEdit feFrame, int iLayer)
        {
            feFrame.SetSelectedLayer(0);
            Bitmap _bitmap = feFrame.GetFlattenedImageNoScale();
            Bitmap _bitscaled = new Bitmap(_bitmap, 16, 16);

            byte[] data = new byte[_bitscaled.Width * _bitscaled.Height * 3];

            int i = 0;
            int j = 0;
            int pos = 0;
            int XX;

            for (j = 0; j < _bitscaled.Height; j++)
            {
                for (; i < _bitscaled.Width; i++)
                {
                    uint pixel = (uint)_bitscaled.GetPixel(i, j).ToArgb();

                    XX = 0;
                    uint red = pixel & 0xff0000;
                    uint green = pixel & 0x00ff00;
                    uint blue = pixel & 0x0000ff;

                    red = red >> 16;
                    green = green >> 8;

                    data[pos++] = (byte)blue;
                    data[pos++] = (byte)green;
                    data[pos++] = (byte)red;
                }

                i = 0;
            }

            return data;
        }

        /// <summary>
        /// Uses feCurrentFrame, scales its flattened image to 192 by 128 with bicubic filtering,
        /// and writes 192 x 128 x 4 = 98304 bytes.
        /// </summary>
        public byte[] SerialImage(int iFrame)
        {
            feCurrentFrame.SetSelectedLayer(0);

            Bitmap _bitmap = feCurrentFrame.GetFlattenedImageNoScale();

            Bitmap _bitmapscaled = new Bitmap(192, 128);
            Graphics GH = Graphics.FromImage(_bitmapscaled);

            GH.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            GH.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            GH.DrawImage(_bitmap, 0, 0, 192, 128);
            GH.Dispose();
            // The source bitmap is disposed once it has been drawn into the scaled copy; only
            // _bitmapscaled is read after this point.
            _bitmap.Dispose();

            byte[] data = new byte[_bitmapscaled.Width * _bitmapscaled.Height * 4];

            int i = 0;
            int j = 0;
            int pos = 0;

            bool bBlankPixel = false;

            for (j = 0; j < _bitmapscaled.Height; j++)
            {
                for (i = 0; i < _bitmapscaled.Width; i++)
                {
                    uint pixel = (uint)_bitmapscaled.GetPixel(i, j).ToArgb();
                    uint alpha2 = pixel & 0xff000000;
                    uint red = pixel & 0x00ff0000;
                    uint green = pixel & 0x0000ff00;
                    uint blue = pixel & 0x000000ff;

                    red = red >> 16;
                    green = green >> 8;
                    alpha2 = alpha2 >> 24;

                    // Every second pixel is forced to black. Because the row width of 192 is even,
                    // the per-pixel toggles leave the flag unchanged at the end of a row, and the
                    // extra flip below shifts the next row by one. The result is a checkerboard:
                    // (0,0) is kept, (1,0) is blanked, (0,1) is blanked and (1,1) is kept.
                    if (bBlankPixel)
                    {
                        red = 0x00;
                        green = 0x00;
                        blue = 0x00;

                        bBlankPixel = false;
                    }

                    else
                    {
                        bBlankPixel = true;
                    }

                    // Each pixel occupies four bytes: red, red, green, blue.
                    data[pos++] = (byte)red;
                    data[pos++] = (byte)red;
                    data[pos++] = (byte)green;
                    data[pos++] = (byte)blue;
                }

                bBlankPixel = !bBlankPixel;

                i = 0;
            }

            // Saves the scaled image to Output.bmp in the working directory on every call,
            // replacing the previous file, before the bitmap is disposed.
            _bitmapscaled.Save("Output.bmp");
            _bitmapscaled.Dispose();

            // iFrameOutputCounter alternates between 0 and 1 across calls. One call sets byte 1
            // (the second byte of pixel 0) to 255, and the next sets byte 5 (the second byte of
            // pixel 1), then the cycle repeats.
            if (iFrameOutputCounter == 0)
            {
                data[1] = 255;
                iFrameOutputCounter++;
            }

            else
            {
                data[5] = 255;
                iFrameOutputCounter = 0;
            }

            return data;
        }

        /// <summary>
        /// Integrates the flattened background of feCurrentFrame with gamma correction, optionally
        /// overlays a demo strip, and writes 4 bytes per pixel. The buffer holds (width / 2) x
        /// (height / 2) pixels, so the write loop assumes VPintCopy has no more pixels than that.
        /// </summary>
        public byte[] SerialImageVirtualPixel(int iFrame,bool bVPDemo)
        {
            feCurrentFrame.SetSelectedLayer(0);

            Bitmap _bitmapbackground = feCurrentFrame.GetFlattenedImageNoScaleBackground();
            Bitmap _bitmap = new Bitmap(_bitmapbackground, _bitmapbackground.Width, _bitmapbackground.Height);
            _bitmapbackground.Dispose();

            byte[] data = new byte[(_bitmap.Width / 2) * (_bitmap.Height / 2) * 4];

            Bitmap _bitmaptxt = feCurrentFrame.GetFlattenedImageNoScaleTextLayers();

            VPBitmap VPint = VPIntegrationGammaCorrected(_bitmap);
            Bitmap bmScaled = new Bitmap(_bitmap, _bitmap.Width / 2, _bitmap.Height / 2);

            VPBitmap VPintScaled = new VPBitmap(bmScaled, true);
            VPBitmap VPintCopy = new VPBitmap(VPint);
            VPBitmap VPText = new VPBitmap(_bitmaptxt, true);

            // Demo mode fills the left part of each row of VPintCopy with pixels from the
            // half-size image, read from column x + 96 and written to column 96 - x. The R channel
            // is used as the alpha. For example, x = 10 reads column 106 and writes column 86. A
            // dim marker pixel then goes at column Width / 2.
            if (bVPDemo)
            {
                int iVPTest = 0;
                int iVPLineCounter = 0;

                while (iVPLineCounter < VPintCopy.Height)
                {
                    while (iVPTest < VPintCopy.Width / 2)
                    {
                        System.Drawing.Color cMe = System.Drawing.Color.FromArgb((int)VPintScaled.GetPixel(iVPTest + 96, iVPLineCounter).R, VPintScaled.GetPixel(iVPTest + 96, iVPLineCounter));
                        VPintCopy.SetPixel(96 - iVPTest, iVPLineCounter, cMe);

                        iVPTest++;
                    }

                    VPintCopy.SetPixel(iVPTest, iVPLineCounter, System.Drawing.Color.FromArgb(10,10,10,10));
                    iVPLineCounter++;
                    iVPTest = 0;
                }
            }


            int i = 0;
            int pos = 0;

            // This outer loop runs exactly once; the real work is the row and column scan inside
            // it.
            for (i = 0; i < 1; i++)
            {
                int e = 0;
                int f = 0;

                for (f = 0; f < VPintCopy.Height; f++)
                {
                    for (e = 0; e < VPintCopy.Width; e++)
                    {
                        int alpha;
                        int pixel = VPintCopy.GetPixel(e, f).ToArgb();
                        int iAlpha = VPintCopy.GetPixel(e, f).A;

                        int red = pixel & 0xff0000;
                        int green = pixel & 0x00ff00;
                        int blue = pixel & 0x0000ff;
                        red = red >> 16;
                        green = green >> 8;
                        // The byte order per pixel is alpha, green, blue, red. For example,
                        // 0x80336699 is written as 0x80, 0x66, 0x99, 0x33.
                        data[pos++] = (byte)iAlpha;

                        data[pos++] = (byte)green;
                        data[pos++] = (byte)blue;
                        data[pos++] = (byte)red;
                    }

                    e = 0;
                }
            }

            return data;
        }

        /// <summary>
        /// Integrates the flattened background of feVPFrame and returns VPBitmap.GetRawData, so the
        /// byte layout is whatever that method produces. Layer 0 is still selected on
        /// feCurrentFrame, not on feVPFrame.
        /// </summary>
        public byte[] SerialImageVirtualPixel(FrameEdit feVPFrame, bool bTransition, int iFrameNumber)
        {
            feCurrentFrame.SetSelectedLayer(0);

            Bitmap _bitmapbackground = null;
            Bitmap _bitmaptxt = null;

            _bitmapbackground = feVPFrame.GetFlattenedImageNoScaleBackground();
            byte[] data = null;

            VPBitmap VPint = VPIntegrationGammaCorrected(_bitmapbackground);
            data = VPint.GetRawData();

            return data;
        }

        /// <summary>
        /// Only the graphics layers go through the gamma-corrected integration. The text layers are
        /// drawn over the result afterwards at (0,0) with alpha, so text is blended at the
        /// integrated image's resolution without being integrated itself.
        /// </summary>
        public byte[] SerialImageVirtualPixelCompleteFrame(FrameEdit feVPFrame)
        {
            feCurrentFrame.SetSelectedLayer(0);

            Bitmap _bitmapbackground = null;
            VPBitmap _bitmaptxt = null;
            _bitmapbackground = feVPFrame.ReturnGraphicsLayers();
            _bitmaptxt = feVPFrame.ReturnTextLayers();
            byte[] data = null;

            VPBitmap VPint = VPIntegrationGammaCorrected(_bitmapbackground);

            VPint.DrawRectangleWithAlpha(0, 0, _bitmaptxt);
            data = VPint.GetRawData();

            return data;
        }

        /// <summary>
        /// Draws one layer of feVPFrame, at its stored position, onto a black-free sign-sized
        /// canvas, then integrates it and writes alpha, green, blue, red per pixel. The same index
        /// also selects a layer on feCurrentFrame.
        /// </summary>
        public byte[] SerialImageVirtualPixel2(FrameEdit feVPFrame, bool bTransition,int iFrameNumber)
        {
            feCurrentFrame.SetSelectedLayer(iFrameNumber);

            Bitmap _bitmapbackground = null;
            Bitmap _bitmaptxt = null;

            Bitmap _bitmap = feVPFrame.GetLayerUnscaled(iFrameNumber);

            int iTestIntX = _bitmap.Width;
            int iTestIntY = _bitmap.Height;

            _bitmapbackground = new Bitmap(iSignSizeX, iSignSizeY);
            Graphics gBackground = Graphics.FromImage(_bitmapbackground);

            // The layer keeps its unscaled size. Any part beyond the iSignSizeX by iSignSizeY
            // canvas is clipped by GDI+ drawing.
            gBackground.DrawImage(_bitmap, feVPFrame.GetLayerPosition(iFrameNumber).X, feVPFrame.GetLayerPosition(iFrameNumber).Y, iTestIntX, iTestIntY);
            gBackground.Dispose();
            _bitmap.Dispose();

            // The buffer holds one quarter of the canvas's pixels at 4 bytes each. For example, a
            // 192 by 128 canvas gives 96 x 64 x 4 = 24576 bytes.
            byte[] data = new byte[(_bitmapbackground.Width / 2) * (_bitmapbackground.Height / 2) * 4];

            VPBitmap VPint = VPIntegrationGammaCorrected(_bitmapbackground);

            VPBitmap VPintCopy = new VPBitmap(VPint);

            int i = 0;
            int pos = 0;

            for (i = 0; i < 1; i++)
            {
                int e = 0;
                int f = 0;

                for (f = 0; f < VPintCopy.Height; f++)
                {
                    for (e = 0; e < VPintCopy.Width; e++)
                    {
                        int alpha;
                        int pixel = VPintCopy.GetPixel(e, f).ToArgb();
                        int iAlpha = VPintCopy.GetPixel(e, f).A;

                        int red = pixel & 0xff0000;
                        int green = pixel & 0x00ff00;
                        int blue = pixel & 0x0000ff;
                        red = red >> 16;
                        green = green >> 8;
                        data[pos++] = (byte)iAlpha;

                        data[pos++] = (byte)green;
                        data[pos++] = (byte)blue;
                        data[pos++] = (byte)red;
                    }

                    e = 0;
                }
            }

            return data;
        }

        /// <summary>
        /// Wraps the flattened image without integration (the false flag) and returns its raw
        /// bytes, so output keeps the full source resolution.
        /// </summary>
        public byte[] SerialImageNoVP(FrameEdit feVPFrame)
        {
            feCurrentFrame.SetSelectedLayer(0);

            Bitmap _bitmapbackground = null;
            Bitmap _bitmaptxt = null;

            _bitmapbackground = feVPFrame.GetFlattenedImageNoScale();

            byte[] data = null;

            VPBitmap VPint = new VPBitmap(_bitmapbackground,false);

            data = VPint.GetRawData();

            return data;
        }

        /// <summary>
        /// Same composition as the complete-frame serializer, with graphics layers and then text
        /// drawn over with alpha, but without the gamma-corrected integration step.
        /// </summary>
        public byte[] SerialImageNoVPSingleLayer(FrameEdit feVPFrame, int iFrameNumber)
        {
            feCurrentFrame.SetSelectedLayer(0);

            Bitmap _bitmapbackground = null;
            VPBitmap _bitmaptxt = null;
            _bitmapbackground = feVPFrame.ReturnGraphicsLayers();
            _bitmaptxt = feVPFrame.ReturnTextLayers();
            byte[] data = null;

            VPBitmap VPint = new VPBitmap(_bitmapbackground,false);

            VPint.DrawRectangleWithAlpha(0, 0, _bitmaptxt);
            data = VPint.GetRawData();

            return data;
        }

        /// <summary>
        /// Returns null when there is no current frame, so callers must check the result.
        /// </summary>
        public VPBitmap GetVPFrame()
        {
            VPBitmap VPint = null;

            if (feCurrentFrame != null)
            {
                VPint = feCurrentFrame.GetVPImageNoScale();
            }

            return VPint;
        }

        /// <summary>
        /// Has no null check, unlike GetVPFrame, so feCurrentFrame must be set before calling.
        /// </summary>
        public byte[] SerialImageVirtualPixelMerged()
        {
            VPBitmap VPint = feCurrentFrame.GetVPImageNoScale();

            byte[] data = VPint.GetRawData();

            return data;
        }

        /// <summary>
        /// Merges the background and text layers at full resolution with MergeText and writes
        /// alpha, green, blue, red per pixel. The result is width x height x 4 bytes with no
        /// halving.
        /// </summary>
        public byte[] SerialImageVPSource(int iFrame)
        {
            feCurrentFrame.SetSelectedLayer(0);

            Bitmap _bitmapbackground = feCurrentFrame.GetFlattenedImageNoScaleBackground();
            Bitmap _bitmap = new Bitmap(_bitmapbackground, _bitmapbackground.Width, _bitmapbackground.Height);
            _bitmapbackground.Dispose();

            byte[] data = new byte[(_bitmap.Width) * (_bitmap.Height) * 4];

            Bitmap _bitmaptxt = feCurrentFrame.GetFlattenedImageNoScaleTextLayers();

            VPBitmap VPint = new VPBitmap(_bitmap, true);
            VPBitmap VPintScaled = new VPBitmap(_bitmaptxt, true);

            VPint = MergeText(VPint, VPintScaled);

            int i = 0;
            int pos = 0;

            for (i = 0; i < 1; i++)
            {
                int e = 0;
                int f = 0;

                for (f = 0; f < VPint.Height; f++)
                {
                    for (e = 0; e < VPint.Width; e++)
                    {
                        int alpha;
                        int pixel = VPint.GetPixel(e, f).ToArgb();
                        int iAlpha = VPint.GetPixel(e, f).A;

                        int red = pixel & 0xff0000;
                        int green = pixel & 0x00ff00;
                        int blue = pixel & 0x0000ff;
                        red = red >> 16;
                        green = green >> 8;
                        data[pos++] = (byte)iAlpha;

                        data[pos++] = (byte)green;
                        data[pos++] = (byte)blue;
                        data[pos++] = (byte)red;
                    }

                    e = 0;
                }
            }

            return data;
        }

        /// <summary>
        /// Runs a staggered integration on the background, adds an optional demo strip, merges the
        /// text layers, saves a preview image, then writes 0, red, green, blue per pixel with every
        /// second pixel in a checkerboard forced to zero.
        /// </summary>
        public byte[] SerialImageVirtualPixelStaggeredlayout(int iFrame, bool bVPDemo)
        {
            bool bBlankPixel = false;

            feCurrentFrame.SetSelectedLayer(0);
            Bitmap _bitmapbackground = feCurrentFrame.GetFlattenedImageNoScaleBackground();
            Bitmap _bitmap = new Bitmap(_bitmapbackground, _bitmapbackground.Width, _bitmapbackground.Height);
            _bitmapbackground.Dispose();

            byte[] data = new byte[(_bitmap.Width / 2) * (_bitmap.Height / 2) * 4];

            Bitmap _bitmaptxt = feCurrentFrame.GetFlattenedImageNoScaleTextLayers();
            
            Bitmap  VPint = StaggeredIntegrationGammaCorrectedBrightRed(_bitmap);
            Bitmap  bmScaled = new Bitmap (_bitmap, _bitmap.Width / 2, _bitmap.Height / 2);

            VPBitmap VPintScaled = new VPBitmap(bmScaled, true);
            // The staggered result is wrapped as a VPBitmap so the demo overlay and MergeText can
            // work on it. The buffer is sized for half width and half height of the background, so
            // the scan assumes VPintTest is no larger than that.
            VPBitmap VPintTest = new VPBitmap(VPint, true);
            VPBitmap VPText = new VPBitmap(_bitmaptxt, true);


            if (bVPDemo)
            {
                int iVPTest = 0;
                int iVPLineCounter = 0;

                while (iVPLineCounter < VPintTest.Height)
                {
                    while (iVPTest < VPintTest.Width / 2)
                    {
                        System.Drawing.Color cMe = System.Drawing.Color.FromArgb((int)VPintScaled.GetPixel(iVPTest + 96, iVPLineCounter).R, VPintScaled.GetPixel(iVPTest + 96, iVPLineCounter));
                        VPintTest.SetPixel(96 - iVPTest, iVPLineCounter, cMe);

                        iVPTest++;
                    }

                    VPintTest.SetPixel(iVPTest, iVPLineCounter,System.Drawing.Color.FromArgb(10,10,10,10));
                    iVPLineCounter++;
                    iVPTest = 0;
                }
            }

            VPintTest = MergeText(VPintTest, VPText);

            Bitmap _Test  = new Bitmap(VPintTest.Width, VPintTest.Height);

            int i = 0;
            int j = 0;

            for (j = 0; j < _Test.Height; j++)
            {
                for (i = 0; i < _Test.Width; i++)
                {
                    System.Drawing.Color cPixel = VPintTest.GetPixel(i, j);

                    int r = cPixel.R;
                    int g = cPixel.G;
                    int b = cPixel.B;
                    int a = cPixel.A;

                    // The preview's red channel is the mean of red and alpha, written as an opaque
                    // pixel. For example, r = 200 and a = 100 give n = 150.
                    int n = (r + a) / 2;

                    _Test.SetPixel(i, j, System.Drawing.Color.FromArgb(255, n, g, b));
                }
            }

            // Writes output.bmp in the working directory on every call, replacing the previous
            // file. The preview is separate from the returned bytes.
            _Test.Save("output.bmp");
            _Test.Dispose();

            int e = 0;
            int pos = 0;

            for (e = 0; e < 1; e++)
            {
                int u = 0;
                int y = 0;

                for (y = 0; y < VPintTest.Height; y++)
                {
                    for (u = 0; u < VPintTest.Width; u++)
                    {
                        int alpha;
                        int pixel = VPintTest.GetPixel(u, y).ToArgb();
                        int iAlpha = VPintTest.GetPixel(u, y).A;

                        int red = pixel & 0xff0000;
                        int green = pixel & 0x00ff00;
                        int blue = pixel & 0x0000ff;
                        red = red >> 16;
                        green = green >> 8;

                        // iAlpha is cleared here, but the stream writes a constant 0 in its
                        // place.
                        if (bBlankPixel)
                        {
                            iAlpha = 0x00;
                            red = 0x00;
                            green = 0x00;
                            blue = 0x00;

                            bBlankPixel = false;
                        }

                        else
                        {
                            bBlankPixel = true;
                        }

                        // The layout here is 0, red, green, blue, unlike the alpha, green, blue,
                        // red order of the other virtual-pixel serializers.
                        data[pos++] = 0x00;

                        data[pos++] = (byte)red;
                        data[pos++] = (byte)green;
                        data[pos++] = (byte)blue;
                    }

                    // The row-end flip gives a checkerboard only for even widths. With a width of
                    // 3, a row goes kept, blank, kept and ends with the flag true; the flip resets
                    // it to false, so every row repeats the same columns and the pattern becomes
                    // vertical stripes.
                    bBlankPixel = !bBlankPixel;
                    u = 0;
                }
            }

            return data;
        }

        /// <summary>
        /// Builds four sampled byte arrays from the same bitmap and averages them position by
        /// position in linear light, then converts each average back to gamma space. Each pass
        /// handles four consecutive positions and only checks the first before reading all four, so
        /// the array lengths must be multiples of four.
        /// </summary>
        public VPBitmap VPIntegrationGammaCorrected_old(Bitmap bmScaled)
        {
            //Get Raw BitMaps.
            byte[] SS = LoadVP1(bmScaled);
            byte[] TL = LoadVP2(bmScaled);
            byte[] TS = LoadVP3(bmScaled);
            byte[] BL = LoadVP4(bmScaled);
            VPBitmap bm = null;

            int iX = 0;
            int iY = 0;

            byte[] int2 = new byte[SS.Length];

            int j = 0;
            int k = 0;


            while (j < SS.Length && j < TL.Length && j < TS.Length && j < BL.Length)
            {
                uint en;

                uint A, B, C, D, A12, B12, C12, D12, pxDOTAvalue, pxDOTAvalue2;
                en = SS[j];
                uint tl = TL[j];
                uint ts = TS[j];
                uint bl = BL[j];

                //Convert 8bit Gamma to 12 Linear.
                A = framehelper.i8to16GammaLookup(en);
                B = framehelper.i8to16GammaLookup(tl);
                C = framehelper.i8to16GammaLookup(ts);
                D = framehelper.i8to16GammaLookup(bl);

                //Average out
                pxDOTAvalue = (A + B + C + D) >> 2;

                //Jump to Next Element
                j++;
                A = SS[j];
                B = TL[j];
                C = TS[j];
                D = BL[j];

                A12 = framehelper.i8to16GammaLookup(A);
                B12 = framehelper.i8to16GammaLookup(B);
                C12 = framehelper.i8to16GammaLookup(C);
                D12 = framehelper.i8to16GammaLookup(D);

                pxDOTAvalue2 = (A12 + B12 + C12 + D12) >> 2;
                j++;

                uint pxDOTBvalue, pxDOTBvalue2;
                A = SS[j];
                B = TL[j];
                C = TS[j];
                D = BL[j];

                A12 = framehelper.i8to16GammaLookup(A);
                B12 = framehelper.i8to16GammaLookup(B);
                C12 = framehelper.i8to16GammaLookup(C);
                D12 = framehelper.i8to16GammaLookup(D);

                pxDOTBvalue = (A12 + B12 + C12 + D12) >> 2;
                j++;

                A = SS[j];
                B = TL[j];
                C = TS[j];
                D = BL[j];

                A12 = framehelper.i8to16GammaLookup(A);
                B12 = framehelper.i8to16GammaLookup(B);
                C12 = framehelper.i8to16GammaLookup(C);
                D12 = framehelper.i8to16GammaLookup(D);

                pxDOTBvalue2 = (A12 + B12 + C12 + D12) >> 2;
                j++;

                //Convert Back to Gamma
                pxDOTBvalue2 = framehelper.i16to8GammaLookup(pxDOTBvalue2);
                pxDOTAvalue = framehelper.i16to8GammaLookup(pxDOTAvalue);
                pxDOTBvalue = framehelper.i16to8GammaLookup(pxDOTBvalue);
                pxDOTAvalue2 = framehelper.i16to8GammaLookup(pxDOTAvalue2);

                //Write results.
                int2[k] = (byte)pxDOTBvalue2;
                int2[k + 1] = (byte)pxDOTAvalue2;
                int2[k + 2] = (byte)pxDOTBvalue;
                int2[k + 3] = (byte)pxDOTAvalue;

                k = k + 4;
            }

            // The averaged bytes are wrapped as an image half the width and half the height of the
            // input bitmap.
            bm = new VPBitmap(int2, bmScaled.Width / 2, bmScaled.Height / 2);

            return bm;
        }
    }
}
