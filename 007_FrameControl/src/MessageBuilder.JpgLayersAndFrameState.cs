/*
 * Rebuilds frame layers from tagged records and manages the state around the frame being edited: a
 * scratch cache file of edited frames, tables of frame offsets, per-frame hold times, transitions,
 * layer copy and paste, and a half-resolution four-value sampling of a bitmap. The two
 * LoadLayerJPG overloads pull tags one at a time, from the shared trGlobal reader or from a
 * supplied TagReader, until a "/layer" tag closes the record, then append the layer to the given
 * FrameEdit. Edited frames reach the scratch file through SaveDirtyFrame, which creates the file
 * on first use and records in iFrameEditPos, by frame number, where each save begins. SetFrameID
 * opens a slot for a new frame by marking its iFramePos entry as -1 and advancing iFrameID, and
 * DeleteFrame shifts both offset tables and the hold-time list down by one.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using FileInterface;
using Transitions;
using System.Windows.Forms;

namespace FrameControl
{
    public partial class MessageBuilder
    {
        /// <summary>
        /// Reads tags from the shared trGlobal reader, each an array whose element 0 is the tag
        /// name and element 1 its value, and fills the locals below until "/layer" ends the record.
        /// Tags with any other name are skipped and the loop goes on. A failed conversion in a
        /// field tag, or running out of tags, stops the loop and returns false; a complete "/layer"
        /// returns true after the layer has been appended to CurrentFrame, selected, sized and
        /// moved.
        /// </summary>
        private bool LoadLayerJPG(FrameEdit CurrentFrame)
        {
            object[] temp;
            string sTag;
            byte[] bData = null;
            int iXCoord = 0;
            int iYCoord = 0;
            int iWidth = 0;
            int iHeight = 0;
            // Scroll speed defaults to 3 when the record carries no scroll_speed tag.
            int iScrollLayerSpeed = 3;

            bool bEOFLayer = false;
            bool bSuccessfullLayerLoad = false;

            bool bIsTextLayer = false;
            bool bIsTimeLayer = false;
            bool bIsScrollLayer = false;
            bool bIsTimeTemp = false;
            bool bIsTemp = false;

            bool bFontBold = false;
            bool bFontItalics = false;
            bool bFontUnderline = false;
            bool bIsTimeDate = false;


            Font LayerFont;

            string sFontName = "";
            string sLayerName = "";
            string sFontSize = "";
            string sFontColor = "";
            Bitmap bmTempLayer = null;


            // The loop ends on the "/layer" tag, on a conversion failure in a field tag, or when
            // the reader returns null.
            while (!bEOFLayer)
            {
                temp = trGlobal.ReturnNextTag();
                if (temp != null)
                {
                    sTag = (string)temp[0];

                    if (((string)temp[0]).Equals("data"))
                    {
                        // The tag's byte array is copied into a fresh buffer first, so the stream
                        // and the Bitmap below work on bData rather than on the array the reader
                        // handed out.
                        bData = new byte[((byte[])temp[1]).Length];
                        System.Array.Copy((Array)(byte[])temp[1], (Array)bData, ((byte[])temp[1]).Length);
                        MemoryStream CompressedData = new MemoryStream(bData);
                        // Decodes the image with GDI+ into bmTempLayer, which only plain picture
                        // layers use at "/layer". Bytes that are not a readable image throw here,
                        // outside any try, so the exception leaves this method.
                        bmTempLayer = new Bitmap(CompressedData);
                        CompressedData.Dispose();
                    }

                    else if (((string)temp[0]).Equals("x"))
                    {
                        try
                        {
                            // Convert.ToInt32 throws on text that is not an integer, and the catch
                            // turns that into a failed load; an absent x or y tag leaves the
                            // coordinate at 0.
                            iXCoord = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("y"))
                    {
                        try
                        {
                            iYCoord = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("width"))
                    {
                        try
                        {
                            // Width and height size both the blank bitmap made for text, time and
                            // scroll layers and the UpdateSize call at close; an absent tag leaves
                            // the value at 0.
                            iWidth = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("height"))
                    {
                        try
                        {
                            iHeight = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("name"))
                    {
                        try
                        {
                            sLayerName = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("layertype"))
                    {
                        try
                        {
                            string layerType = (string)temp[1];
                    
                            // Exact, case-sensitive match; any other layertype value leaves all
                            // three flags false, so the record is loaded as a plain picture layer
                            // from its image data.
                            if (layerType.Equals("Text Layer"))
                            {
                                bIsTextLayer = true;
                            }
                            else if (layerType.Equals("Time Layer"))
                            {
                                bIsTimeLayer = true;
                            }
                            else if (layerType.Equals("Scroll Layer"))
                            {
                                bIsScrollLayer = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("scroll_speed"))
                    {
                        try
                        {
                            // A parsed speed is later given to SetScrollLayerTargetSpeed, but only
                            // for a scroll layer; other layer types ignore it.
                            iScrollLayerSpeed = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("time"))
                    {
                        try
                        {
                            string time = (string)temp[1];
                    
                            // A flag is set only by the exact string "true"; any other value,
                            // including "True", leaves it false, and a later repeat of the tag
                            // cannot clear it once set.
                            if (time.Equals("true"))
                            {
                                bIsTimeTemp = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("temp"))
                    {
                        try
                        {
                            string temp1 = (string)temp[1];
                    
                            if (temp1.Equals("true"))
                            {
                                bIsTemp = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("date"))
                    {
                        try
                        {
                            string date = (string)temp[1];
                    
                            if (date.Equals("true"))
                            {
                                bIsTimeDate = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("font"))
                    {

                        try
                        {
                            // Font name, size and color are kept as strings here and converted
                            // only at "/layer", and only for text, time and scroll layers.
                            sFontName = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("fontsize"))
                    {

                        try
                        {
                            sFontSize = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("color"))
                    {

                        try
                        {
                            sFontColor = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("bold"))
                    {

                        try
                        {
                            string bold = (string)temp[1];
                    
                            if (bold.Equals("true"))
                            {
                                bFontBold = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }

                    }
                    else if (((string)temp[0]).Equals("italics"))
                    {

                        try
                        {
                            string italics = (string)temp[1];
                    
                            if (italics.Equals("true"))
                            {
                                bFontItalics = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("underline"))
                    {

                        try
                        {
                            string underline = (string)temp[1];
                    
                            if (underline.Equals("true"))
                            {
                                bFontUnderline = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }



                    else if (((string)temp[0]).Equals("/layer"))
                    {
                        // With no "data" tag the layer is rejected, even for text, time and scroll
                        // layers whose picture is never used.
                        if (bData != null)
                        {
                            // Text, time and scroll layers get a blank bitmap of the recorded size
                            // instead of the decoded image, and the record's name is added to them
                            // as text further down.
                            if (bIsTextLayer || bIsTimeLayer || bIsScrollLayer)
                            {
                              
                                Bitmap tempTextLayer = new Bitmap(iWidth,iHeight);

                                // The color string is read as an unsigned 32-bit ARGB value and
                                // reinterpreted as int for Color.FromArgb; for example
                                // "4294901760", which is 0xFFFF0000, gives opaque red. This
                                // conversion and the font size conversion sit outside any try, so
                                // a bad value propagates to the caller.
                                uint CustomColor = (uint)Convert.ToUInt32(sFontColor);

                                LayerFont = GetFont(sFontName, bFontBold, bFontItalics, bFontUnderline, (float)Convert.ToDouble(sFontSize));
                               
                                Color fontColor = System.Drawing.Color.FromArgb((int)CustomColor);

                                // If repeated layertype tags set more than one flag, text wins
                                // over scroll, and scroll wins over time.
                                if (bIsTextLayer)
                                {

                                    CurrentFrame.AddTextLayer(tempTextLayer);
                                }
                                else if (bIsScrollLayer)
                                {
                                    CurrentFrame.AddScrollLayer(tempTextLayer);
                                    // GetLayerNum() - 1 is the index of the layer just appended;
                                    // every per-layer call that follows uses the same expression
                                    // to reach it.
                                    CurrentFrame.SetScrollLayerTargetSpeed(iScrollLayerSpeed, CurrentFrame.GetLayerNum() - 1);
                                }
                                else
                                {
                                    CurrentFrame.AddTimeLayer(tempTextLayer);
                                    // SetLiveTextOptions takes no layer index, so the new time
                                    // layer is selected before the options are set.
                                    CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);

                                    // Option patterns by priority: a true time tag gives the first
                                    // pattern, otherwise a true date tag gives the second,
                                    // otherwise only the last argument is true.
                                    if (bIsTimeTemp)
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, true, true, true, true, false);
                                    }
                                    else if (bIsTimeDate)
                                    {
                                        CurrentFrame.SetLiveTextOptions(true, true, true, false, false, false, false, false);

                                    }
                                    else
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, false, false, false, false, true);
                                    }

                                }

                                CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                // Each table in ftAllTables that IsCompatible with the parsed font
                                // settings is copied onto the new layer; when several match, each
                                // later match replaces the earlier one, so the last compatible
                                // table stays, and with no match no table is set here.
                                for (int i = 0; i < ftAllTables.Length; i++)
                                {
                                    if (ftAllTables[i].IsCompatible(sFontName, bFontBold, bFontItalics, bFontUnderline, (float)Convert.ToDouble(sFontSize)))
                                    {
                                        CurrentFrame.SetFontTable(new FontTable(ftAllTables[i]), CurrentFrame.GetLayerNum() - 1);
                                    }
                                }
                                CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                // The record's name string becomes the layer's text, drawn in the
                                // parsed color.
                                CurrentFrame.AddText(sLayerName, fontColor);
                                


                                
                                
                                bEOFLayer = true;
                                bSuccessfullLayerLoad = true;
                            }
                            // Plain picture layers, with no type flag, are appended from the
                            // decoded image under the record's name.
                            if (bIsTextLayer || bIsTimeLayer || bIsScrollLayer)
                            {
                            }
                            else
                            {
                                CurrentFrame.AddLayerFast(bmTempLayer, sLayerName);
                            }

                            // Shared tail for both kinds: select the newest layer, apply the
                            // recorded size, then move it to the recorded x and y.
                            CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                            CurrentFrame.UpdateSize(iWidth, iHeight);
                            CurrentFrame.MoveSelectedlayer(iXCoord, iYCoord);

                            bEOFLayer = true;
                            bSuccessfullLayerLoad = true;
                        }
                        else
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                }
                else
                {
                    // A null tag means the reader ran out of tags before "/layer", so the record
                    // is incomplete and the load fails.
                    bEOFLayer = true;
                    bSuccessfullLayerLoad = false;
                }
            }
            return bSuccessfullLayerLoad;
        }

        /// <summary>
        /// Runs the same tag loop as the other overload but on the supplied tgTemp reader. It
        /// differs in that image bytes are decoded without copying, bold, italics and underline
        /// values match case-insensitively, the font is built here from the installed family, the
        /// font table is made from that font instead of chosen from ftAllTables, time layers get
        /// AddTime instead of AddText, and the time-layer options test temp before falling back to
        /// the date pattern.
        /// </summary>
        private bool LoadLayerJPG(FrameEdit CurrentFrame, TagReader tgTemp)
        {
            object[] temp;
            string sTag;
            byte[] bData = null;
            int iXCoord = 0;
            int iYCoord = 0;
            int iWidth = 0;
            int iHeight = 0;
            int iScrollLayerSpeed = 3;

            bool bEOFLayer = false;
            bool bSuccessfullLayerLoad = false;

            bool bIsTextLayer = false;
            bool bIsTimeLayer = false;
            bool bIsScrollLayer = false;
            bool bIsTimeTemp = false;
            bool bIsTemp = false;


            bool bFontBold = false;
            bool bFontItalics = false;
            bool bFontUnderline = false;
            bool bIsTimeDate = false;

            Font LayerFont;

            string sFontName = "";
            string sLayerName = "";
            string sFontSize = "";
            string sFontColor = "";

            Bitmap bmTempLayer = null;


            while (!bEOFLayer)
            {
                temp = tgTemp.ReturnNextTag();
                if (temp != null)
                {
                    sTag = (string)temp[0];

                    if (((string)temp[0]).Equals("data"))
                    {
                        // The decoded Bitmap reads from the tag's own byte array; no copy is made
                        // in this overload.
                        bData = (byte[])temp[1];
                        MemoryStream CompressedData = new MemoryStream(bData);
                        bmTempLayer = new Bitmap(CompressedData);
                        CompressedData.Dispose();
                    }

                    else if (((string)temp[0]).Equals("x"))
                    {
                        try
                        {
                            iXCoord = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("y"))
                    {
                        try
                        {
                            iYCoord = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("width"))
                    {
                        try
                        {
                            iWidth = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("height"))
                    {
                        try
                        {
                            iHeight = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("name"))
                    {
                        try
                        {
                            sLayerName = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("layertype"))
                    {
                        try
                        {
                            string layerType = (string)temp[1];
                    
                            if (layerType.Equals("Text Layer"))
                            {
                                bIsTextLayer = true;
                            }
                            else if (layerType.Equals("Time Layer"))
                            {
                                bIsTimeLayer = true;
                            }
                            else if (layerType.Equals("Scroll Layer"))
                            {
                                bIsScrollLayer = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("scroll_speed"))
                    {
                        try
                        {
                            iScrollLayerSpeed = Convert.ToInt32((string)temp[1]);
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("time"))
                    {
                        try
                        {
                            string time = (string)temp[1];
                    
                            if (time.Equals("true"))
                            {
                                bIsTimeTemp = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("temp"))
                    {
                        try
                        {
                            string temp1 = (string)temp[1];
                    
                            if (temp1.Equals("true"))
                            {
                                bIsTemp = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("date"))
                    {
                        try
                        {
                            string date = (string)temp[1];
                    
                            if (date.Equals("true"))
                            {
                                bIsTimeDate = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("font"))
                    {

                        try
                        {
                            sFontName = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("fontsize"))
                    {

                        try
                        {
                            sFontSize = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("color"))
                    {

                        try
                        {
                            sFontColor = (string)temp[1];
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("bold"))
                    {

                        try
                        {
                            // ToLower lets "True" and "TRUE" count as well as "true".
                            if (((string)temp[1]).ToLower().Equals("true"))
                            {
                                bFontBold = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }

                    }
                    else if (((string)temp[0]).Equals("italics"))
                    {

                        try
                        {
                            if (((string)temp[1]).ToLower().Equals("true"))
                            {
                                bFontItalics = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }
                    else if (((string)temp[0]).Equals("underline"))
                    {

                        try
                        {
                            if (((string)temp[1]).ToLower().Equals("true"))
                            {
                                bFontUnderline = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bEOFLayer = true;
                            bSuccessfullLayerLoad = false;
                        }
                    }



                    else if (((string)temp[0]).Equals("/layer"))
                    {
                        // Without image data nothing is added to the frame; the loop still ends
                        // below with the result left false.
                        if (bData != null)
                        {
                            if (bIsTextLayer || bIsTimeLayer || bIsScrollLayer)
                            {
                                // The blank bitmap has the recorded width and height; its content
                                // comes from the text or time added later.
                                Bitmap tempTextLayer = new Bitmap(iWidth, iHeight);
                                uint CustomColor = (uint)Convert.ToUInt32(sFontColor);

                                
                                // Picks a base style the family supports, trying Regular, then
                                // Bold, then Italic; if none of these is available it stays
                                // Regular.
                                FontStyle tempStyle = FontStyle.Regular;
                                // Constructing a FontFamily throws ArgumentException when no
                                // installed family has this name, and that exception is not caught
                                // here.
                                FontFamily tempFontStyle = new FontFamily(sFontName);
                                if (tempFontStyle.IsStyleAvailable(FontStyle.Regular))
                                    tempStyle = FontStyle.Regular;
                                else if (tempFontStyle.IsStyleAvailable(FontStyle.Bold))
                                    tempStyle = FontStyle.Bold;
                                else if (tempFontStyle.IsStyleAvailable(FontStyle.Italic))
                                    tempStyle = FontStyle.Italic;

                                // Requested styles apply only where the family supports them. Bold
                                // replaces the base style outright while italics and underline are
                                // OR-ed in; for a family offering only Bold and Italic with
                                // italics requested, the base is Bold and the result Bold |
                                // Italic.
                                if (bFontBold && tempFontStyle.IsStyleAvailable(FontStyle.Bold))
                                    tempStyle = FontStyle.Bold;
                                if (bFontItalics && tempFontStyle.IsStyleAvailable(FontStyle.Italic))
                                    tempStyle |= FontStyle.Italic;
                                if (bFontUnderline && tempFontStyle.IsStyleAvailable(FontStyle.Underline))
                                    tempStyle |= FontStyle.Underline;

                                LayerFont = new Font(tempFontStyle, (float)Convert.ToDouble(sFontSize), tempStyle);
                                Color fontColor = System.Drawing.Color.FromArgb((int)CustomColor);

                                if (bIsTextLayer)
                                {

                                    CurrentFrame.AddTextLayer(tempTextLayer);
                                }
                                else if (bIsScrollLayer)
                                {
                                    CurrentFrame.AddScrollLayer(tempTextLayer);
                                    CurrentFrame.SetScrollLayerTargetSpeed(iScrollLayerSpeed, CurrentFrame.GetLayerNum() - 1);
                                }
                                else
                                {
                                    CurrentFrame.AddTimeLayer(tempTextLayer);
                                    CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);

                                    // Priority here is time, then temp, then the date pattern as
                                    // default, unlike the other overload, which tests date second
                                    // and uses the last-argument-only pattern as default.
                                    if (bIsTimeTemp)
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, true, true, true, true, false);
                                    }
                                    else if (bIsTemp)
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, false, false, false, false, true);
                                    }
                                    else
                                    {
                                        CurrentFrame.SetLiveTextOptions(true, true, true, false, false, false, false, false);

                                    }

                                }

                                CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                // The font table is built from the name, the size and the Font
                                // made above, rather than looked up among loaded tables.
                                CurrentFrame.SetFontTable(new FontTable(sFontName, (float)Convert.ToDouble(sFontSize), LayerFont), CurrentFrame.GetLayerNum() - 1);
                                if (bIsTextLayer || bIsScrollLayer)
                                {
                                    
                                    CurrentFrame.AddText(sLayerName, fontColor);
                                }
                                else
                                {
                                    // Time layers receive their name through AddTime, then are
                                    // reselected and given the same live-text options a second
                                    // time after the text is in place.
                                    CurrentFrame.AddTime(sLayerName, fontColor);
                                    CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);

                                    if (bIsTimeTemp)
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, true, true, true, true, false);
                                    }
                                    else if (bIsTemp)
                                    {
                                        CurrentFrame.SetLiveTextOptions(false, false, false, false, false, false, false, true);
                                    }
                                    else
                                    {
                                        CurrentFrame.SetLiveTextOptions(true, true, true, false, false, false, false, false);

                                    }

                                }
                                // Size is applied here and again in the shared tail below, both
                                // times with the same width and height.
                                CurrentFrame.UpdateSize(iWidth, iHeight);

                                bEOFLayer = true;
                                bSuccessfullLayerLoad = true;
                            }
                            if (bIsTextLayer || bIsTimeLayer || bIsScrollLayer)
                            {
                            }
                            else
                            {
                                // Plain picture layers use AddLayer here, where the trGlobal
                                // overload uses AddLayerFast.
                                CurrentFrame.AddLayer(bmTempLayer, sLayerName);
                            }

                            CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                            CurrentFrame.UpdateSize(iWidth, iHeight);
                            CurrentFrame.MoveSelectedlayer(iXCoord, iYCoord);

                            bEOFLayer = true;
                            bSuccessfullLayerLoad = true;

                        }
                        // Ends the loop on "/layer" even when data was missing, leaving the result
                        // false in that case.
                        bEOFLayer = true;
                    }
                }
                else
                {
                    bEOFLayer = true;
                    bSuccessfullLayerLoad = false;
                }
            }
            // Returns bSuccessfullLayerLoad, so failures that stop the loop return false.
            return bSuccessfullLayerLoad;
        }

        //Sets tag reader to start
        public void SeekStart()
        {
            trGlobal.SeekStart();
        }

        /// <summary>
        /// Creates the scratch cache in the working directory, or in the process's current
        /// directory when none was set, named by a random non-negative integer with a .cache
        /// extension. Names are redrawn until no file of that name exists. The file is opened
        /// read-write and shared for reading only, kept in sDirtyCache, wrapped in tgDirtyCache,
        /// and gets a Version tag before any frame is written.
        /// </summary>
        public void InitScratchFile()
        {
            string sExtraString;
			if (sWorkingDirectory == null)
			{
				sExtraString = Directory.GetCurrentDirectory();
			}
			else
			{
				sExtraString = sWorkingDirectory;
			}

            Random rdmRandom = new Random();

            string sExtraString2 = rdmRandom.Next().ToString();

            // The path is joined with a backslash, so this naming assumes Windows-style paths.
            sDirtyFileFullPath = sExtraString + "\\" + sExtraString2 + ".cache";
            while (File.Exists(sDirtyFileFullPath))
            {
                sExtraString2 = rdmRandom.Next().ToString();
                sDirtyFileFullPath = sExtraString + "\\" + sExtraString2 + ".cache";
            }
            // FileMode.Create would truncate an existing file, but the loop above has already
            // settled on a name that did not exist.
            sDirtyCache = File.Open(sExtraString + "\\" + sExtraString2 + ".cache", FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            tgDirtyCache = new TagReader(sDirtyCache);
            tgDirtyCache.SaveTag("Version", "Message Cache file 1.0");
        }

        private void SaveDirtyFrame()
        {
            // Writes only when the frame is marked dirty and a current frame exists; the flag is
            // cleared afterwards, so a second call with no new edits writes nothing.
            if (bDirtyFrame == true && feCurrentFrame != null)
            {
                if (sDirtyCache == null)
                    InitScratchFile();
                //save all fonttables that were used in this frame into the message
                FontTable[] TempFontTable = feCurrentFrame.GetFrameFontTables();
                if (TempFontTable != null)
                {
                    for (int j = 0; j < TempFontTable.Length; j++)
                    {
                        AddFontTable(TempFontTable[j], true);
                    }
                }
                // The offset table starts with 40 slots and, once iFrameNumber exceeds its length,
                // is replaced by one of twice iFrameNumber with the old offsets copied over; for
                // example 40 slots and iFrameNumber 41 give 82.
                if (iFrameEditPos == null)
                {
                    iFrameEditPos = new long[40];
                }
                if (iFrameEditPos.Length < iFrameNumber)
                {
                    long[] TempFramePos = iFrameEditPos;
                    iFrameEditPos = new long[iFrameNumber * (int)2];
                    for (int j = 0; j < TempFramePos.Length; j++)
                    {
                        iFrameEditPos[j] = TempFramePos[j];
                    }
                }
                // Saves append at the end of the cache; the offset is taken before
                // SaveDirtyFrameJPGCached runs, so it marks where this save begins, and a later
                // save of the same frame replaces only the offset entry.
                tgDirtyCache.SeekEnd();
                iFrameEditPos[iCurrentFrameNumber] = tgDirtyCache.CurrentPosition();
                SaveDirtyFrameJPGCached(tgDirtyCache);
                bDirtyFrame = false;
            }

        }

        /// <summary>
        /// Marks the current frame dirty and writes it to the cache at once, creating the cache
        /// file first if needed.
        /// </summary>
        public void UpdateCurrentFrame()
        {
            bDirtyFrame = true;
            SaveDirtyFrame();
        }

        public void SetWorkingDirectory(string sNewDirectory)
        {
            // Only scratch files created after this call use the new directory; an already open
            // cache keeps its location.
            sWorkingDirectory = sNewDirectory;
        }

        public int GetFrameID()
        {
            return iFrameID;
        }
        /// <summary>
        /// Uses the field iFrameID as the new frame's id: tags the current frame with it, makes
        /// both offset tables long enough to hold that index, marks its iFramePos entry as not yet
        /// written, then advances iFrameID. A null table is created with (id + 1) * 2 slots and a
        /// short one is resized to id * 2; for example id 40 with 40 slots grows to 80.
        /// feCurrentFrame must be set before calling.
        /// </summary>
        public void SetFrameID()
        {
			feCurrentFrame.SetFrameID(iFrameID);
            if (sDirtyCache == null)
            {
                InitScratchFile();
            }
            if (iFrameEditPos == null)
            {
                iFrameEditPos = new long[(iFrameID + 1) * 2];
            }
            if (iFrameEditPos.Length < iFrameID + 1)
            {
                Array.Resize<long>(ref iFrameEditPos, iFrameID * 2);
            }
            if (iFramePos == null)
            {
                iFramePos = new long[(iFrameID + 1) * 2];
            }
            if (iFramePos.Length < iFrameID + 1)
            {
                Array.Resize<long>(ref iFramePos, iFrameID * 2);
            }

            iFramePos[iFrameID] = (long)-1;//negative means new frame has not been written to file yet
            this.iFrameID = iFrameID + 1;

        }


        public void SeekFirstFrame()
        {
			// A negative first offset means frame 0 has not been written to the file yet, so the
			// reader goes back to position 0 instead; iFramePos must already exist.
			if (iFramePos[0] >= 0){
		        trGlobal.SeekPosition(iFramePos[0]);
			}else{
				trGlobal.SeekPosition(0);
			}
		}

		/// <summary>
		/// A positive entry in lFramesHoldTime for the current frame overrides the frame's own hold
		/// time; a missing entry, or one of 0 or less such as the -1 fill from SetHoldTimes, falls
		/// back to feCurrentFrame.GetFrameHoldTime(bActualTime).
		/// </summary>
		public int GetFrameHoldTime(bool bActualTime)
		{
            int holdtime = -1;

            // Count is checked first, so an index past the end of the list is never read.
            if (lFramesHoldTime.Count > iCurrentFrameNumber && lFramesHoldTime[iCurrentFrameNumber] > (int)0)
            {
                holdtime = lFramesHoldTime[iCurrentFrameNumber];
            }
            else
            {
                holdtime = feCurrentFrame.GetFrameHoldTime(bActualTime);
            }

			return holdtime;
		}

        /// <summary>
        /// Keeps the previous frame's flattened image, without live text, as the starting picture
        /// of the transition. When there is no previous frame, a sign-sized black bitmap is used.
        /// </summary>
        public void SetFrameTransition(string sType, int param1, int param2, int param3)
        {
            // Any earlier transition is dropped and a new one is created at the sign size with the
            // given type and three parameters.
            if (tCurrentTransition != null)
            {
                tCurrentTransition = null;
            }
            tCurrentTransition = new Transition();
            tCurrentTransition.CreateTransition(sType, new Size(iSignSizeX, iSignSizeY), param1, param2, param3);

            //first, get the bitmap of the previous frame
            if (bmPrevFrameTransitionHold != null)
            {
                // The held starting picture is disposed before it is replaced, so each call owns
                // only the bitmap it stores.
                bmPrevFrameTransitionHold.Dispose();
                bmPrevFrameTransitionHold = null;
            }
            if (fePrevFrame != null)
            {
                if (bmPrevFrameTransitionHold != null)
                {
                    bmPrevFrameTransitionHold.Dispose();
                    bmPrevFrameTransitionHold = null;
                }
                bmPrevFrameTransitionHold = fePrevFrame.GetFlattenedImageNoScaleNoLiveText(true);
            }
            else
            {//if there is no previous frame, display black
                Bitmap bmBlack = new Bitmap(iSignSizeX, iSignSizeY);
                Graphics g = Graphics.FromImage(bmBlack);
                SolidBrush sb = new SolidBrush(Color.Black);
                g.FillRectangle(sb, 0, 0, iSignSizeX, iSignSizeY);
                g.Dispose();
                sb.Dispose();
                if (bmPrevFrameTransitionHold != null)
                {
                    bmPrevFrameTransitionHold.Dispose();
                    bmPrevFrameTransitionHold = null;
                }
                bmPrevFrameTransitionHold = bmBlack;
            }
            //next, get snap shot of current frame
            Bitmap bmTemp = feCurrentFrame.GetFlattenedImageNoScaleNoLiveText(true);
            if (bmTemp != null)
            {
                bmTemp.Dispose();
                bmTemp = null;
            }
            // The transition is handed to the current frame only after the starting picture has
            // been stored.
            feCurrentFrame.SetTransition(tCurrentTransition);
        }

        public bool NextTransitionFrame(FrameEdit feNewFrame, int iScale)
        {
			bool bReturnVal = false;
            if (tCurrentTransition != null)
            {
            }
            if (bReturnVal)
            {                
                feNewFrame.AddLayer(tCurrentTransition.GetFrame(),"Transition");
                if (feTransition != null)
                {
                    feTransition.Dispose();
                    feTransition = null;
                }
                feTransition = feNewFrame;
			}
			return bReturnVal;
        }

        /// <summary>
        /// Returns flattened, unscaled images of the previous, current and next frames in slots 0,
        /// 1 and 2; a slot stays null when that frame is not loaded.
        /// </summary>
        public Bitmap[] GetFrames()
        {
            Bitmap[] bm_retval = new Bitmap[3];
			if (fePrevFrame != null)
			{
                bm_retval[0] = fePrevFrame.GetFlattenedImageNoScale();
			}
            if(feCurrentFrame != null)
			{
                bm_retval[1] = feCurrentFrame.GetFlattenedImageNoScale();
			}
			if (feNextFrame != null)
			{
                bm_retval[2] = feNextFrame.GetFlattenedImageNoScale();
			}
			return bm_retval;
		}


		/// <summary>
		/// True exactly when a current frame is loaded.
		/// </summary>
		public bool bValidSerialOutput()
		{
			bool bReturnVal = false;
            if (feCurrentFrame != null)
            {
                bReturnVal = true;
            }
			return bReturnVal;
		}
		public void SetTempReading(int iNewTempReading)
		{
            TempControl.SetTemp(iNewTempReading);
		}

		/// <summary>
		/// Only sets the flag; the frame reaches the cache on the next SaveDirtyFrame call, for
		/// example through UpdateCurrentFrame.
		/// </summary>
		public void SetAsDirtyFrame(){
			bDirtyFrame = true;
		}

        /// <summary>
        /// Samples bmSource into a grid half its width and height with four values per cell. The
        /// offset pair, each -1, 0 or 1, chooses one of nine patterns that shift each of the four
        /// samples by at most one pixel around the cell's 2x2 position; any other pair leaves every
        /// shift 0, as centered does. Channel 0 takes red from the first sample, 1 red from the
        /// second, 2 green from the third and 3 blue from the fourth, each through
        /// framehelper.i8to16GammaLookup. Returns null when bmSource is null.
        /// </summary>
        private int[, ,] CalculateVPWithOffset(Bitmap bmSource, int xOffset, int yOffset)
        {
            VPBitmap bmVPSource = null;
            int[, ,] iVPFrame = null;
            int xOffsetLeftTop = 0;
            int yOffsetLeftTop = 0;
            int xOffsetRightTop = 0;
            int yOffsetRightTop = 0;
            int xOffsetLeftBottom = 0;
            int yOffsetLeftBottom = 0;
            int xOffsetRightBottom = 0;
            int yOffsetRightBottom = 0;

            if (xOffset == (int)-1 && yOffset == (int)-1)
            {
                //top left
                xOffsetLeftTop = -1;
                yOffsetLeftTop = -1;
                xOffsetRightTop = 0;
                yOffsetRightTop = 0;
                xOffsetLeftBottom = 0;
                yOffsetLeftBottom = -1;
                xOffsetRightBottom = -1;
                yOffsetRightBottom = 0;
            }
            else if (xOffset == (int)1 && yOffset == (int)-1)
            {
                //top right
                xOffsetLeftTop = 0;
                yOffsetLeftTop = -1;
                xOffsetRightTop = 1;
                yOffsetRightTop = 0;
                xOffsetLeftBottom = 1;
                yOffsetLeftBottom = 1;
                xOffsetRightBottom = 0;
                yOffsetRightBottom = 0;
            }
            else if (xOffset == (int)-1 && yOffset == (int)1)
            {
                //bottom left
                xOffsetLeftTop = -1;
                yOffsetLeftTop = 0;
                xOffsetRightTop = 0;
                yOffsetRightTop = 1;
                xOffsetLeftBottom = 0;
                yOffsetLeftBottom = 0;
                xOffsetRightBottom = -1;
                yOffsetRightBottom = 1;
            }
            else if (xOffset == (int)1 && yOffset == (int)1)
            {
                //bottom right
                xOffsetLeftTop = 0;
                yOffsetLeftTop = 0;
                xOffsetRightTop = 1;
                yOffsetRightTop = 1;
                xOffsetLeftBottom = 1;
                yOffsetLeftBottom = 0;
                xOffsetRightBottom = 0;
                yOffsetRightBottom = 1;
            }
            else if (xOffset == (int)-1 && yOffset == (int)0)
            {
                //left
                xOffsetLeftTop = 0;
                yOffsetLeftTop = 0;
                xOffsetRightTop = -1;
                yOffsetRightTop = 0;
                xOffsetLeftBottom = 0;
                yOffsetLeftBottom = 0;
                xOffsetRightBottom = -1;
                yOffsetRightBottom = 0;
            }
            else if (xOffset == (int)1 && yOffset == (int)0)
            {
                //right
                xOffsetLeftTop = 1;
                yOffsetLeftTop = 0;
                xOffsetRightTop = 0;
                yOffsetRightTop = 0;
                xOffsetLeftBottom = 1;
                yOffsetLeftBottom = 0;
                xOffsetRightBottom = 0;
                yOffsetRightBottom = 0;
            }
            else if (xOffset == (int)0 && yOffset == (int)-1)
            {
                //top
                xOffsetLeftTop = 0;
                yOffsetLeftTop = 0;
                xOffsetRightTop = 0;
                yOffsetRightTop = -1;
                xOffsetLeftBottom = 0;
                yOffsetLeftBottom = -1;
                xOffsetRightBottom = 0;
                yOffsetRightBottom = 0;
            }
            else if (xOffset == (int)0 && yOffset == (int)1)
            {
                //bottom
                xOffsetLeftTop = 0;
                yOffsetLeftTop = 1;
                xOffsetRightTop = 0;
                yOffsetRightTop = 0;
                xOffsetLeftBottom = 0;
                yOffsetLeftBottom = 0;
                xOffsetRightBottom = 0;
                yOffsetRightBottom = 1;
            }
            else if (xOffset == (int)0 && yOffset == (int)0)
            {
                //centered
                xOffsetLeftTop = 0;
                yOffsetLeftTop = 0;
                xOffsetRightTop = 0;
                yOffsetRightTop = 0;
                xOffsetLeftBottom = 0;
                yOffsetLeftBottom = 0;
                xOffsetRightBottom = 0;
                yOffsetRightBottom = 0;
            }


            // The top and bottom shifts are swapped on each side. For (-1, -1), left-top (-1,-1)
            // trades with left-bottom (0,-1) and right-top (0,0) with right-bottom (-1,0), so at
            // cell (1, 1) the four samples come from pixels (2,1), (1,2), (1,1) and (2,2).
            int iSwap;

            iSwap = xOffsetRightTop;
            xOffsetRightTop = xOffsetRightBottom;
            xOffsetRightBottom = iSwap;

            iSwap = yOffsetRightTop;
            yOffsetRightTop = yOffsetRightBottom;
            yOffsetRightBottom = iSwap;

            iSwap = xOffsetLeftTop;
            xOffsetLeftTop = xOffsetLeftBottom;
            xOffsetLeftBottom = iSwap;

            iSwap = yOffsetLeftTop;
            yOffsetLeftTop = yOffsetLeftBottom;
            yOffsetLeftBottom = iSwap;

            if (bmSource != null)
            {
                // Integer halving drops an odd last column or row; a 97 by 33 source gives a 48 by
                // 16 grid.
                iVPFrame = new int[(int)(bmSource.Width / 2), (int)(bmSource.Height / 2), 4];
                int iVPX = 1;
                int iVPY = 1;
                // bmVPSource serves as the source of Width and Height for the loop bounds below.
                bmVPSource = new VPBitmap((int)(bmSource.Width / 2), (int)(bmSource.Height / 2));
                Color colorPixel;
                Color colorPixel2;
                Color colorPixel3;
                Color colorPixel4;

                int iValue1 = 0;
                int iValue2 = 0;
                int iValue3 = 0;
                int iValue4 = 0;

                // Cells run from 1 up to the VPBitmap's size minus 2 on each axis, so the outer
                // ring of the grid stays 0. When that size is the halved source size W/2, shifts
                // between -1 and 1 keep every read inside the source: the smallest x is 1 and the
                // largest 2 * (W/2 - 2) + 1, which is below W.
                while (iVPY < bmVPSource.Height - 1)
                {

                    while (iVPX < bmVPSource.Width - 1)
                    {

                        colorPixel = bmSource.GetPixel((iVPX) * 2 + xOffsetLeftTop, (iVPY) * 2 + yOffsetLeftTop);
                        colorPixel2 = bmSource.GetPixel((iVPX) * 2 + xOffsetRightTop, (iVPY) * 2 + yOffsetRightTop);
                        colorPixel3 = bmSource.GetPixel((iVPX) * 2 + xOffsetLeftBottom, (iVPY) * 2 + yOffsetLeftBottom);
                        colorPixel4 = bmSource.GetPixel((iVPX) * 2 + xOffsetRightBottom, (iVPY) * 2 + yOffsetRightBottom);


                        
                        iValue1 = (int)framehelper.i8to16GammaLookup(colorPixel.R);
                        iValue2 = (int)framehelper.i8to16GammaLookup(colorPixel2.R);
                        iValue3 = (int)framehelper.i8to16GammaLookup(colorPixel3.G);
                        iValue4 = (int)framehelper.i8to16GammaLookup(colorPixel4.B);

                        iVPFrame[(iVPX), (iVPY), 0] = iValue1;
                        iVPFrame[(iVPX), (iVPY), 1] = iValue2;
                        iVPFrame[(iVPX), (iVPY), 2] = iValue3;
                        iVPFrame[(iVPX), (iVPY), 3] = iValue4;

                        iVPX++;
                    }
                    iVPY++;
                    // The column restarts at 1 for each row, matching the skipped border.
                    iVPX = 1;
                }
            }
            return iVPFrame;
        }

        public Bitmap GetCurrentGraphicsFrame()
        {
			return feCurrentFrame.GetCurrentGraphicsFrame();
        }

        /// <summary>
        /// iHoldTimes holds the first frame, the last frame inclusive, and the hold time. The list
        /// is padded with -1 up to the last frame, then every frame in the range gets the time; for
        /// example {2, 4, 500} on an empty list gives -1, -1, 500, 500, 500. A null array changes
        /// nothing.
        /// </summary>
        public void SetHoldTimes(int[] iHoldTimes, int iStartHoldTime)
        {
            int i = iStartHoldTime;
			int j = 0;
			if (iHoldTimes != null)
			{
	            j = iHoldTimes[0];
	            i = iHoldTimes[0];

	            while (lFramesHoldTime.Count <= iHoldTimes[1])
	            {
	                lFramesHoldTime.Add(-1);
	            }

	            while (i <= lFramesHoldTime.Count && i <= iHoldTimes[1])
	            {
	                lFramesHoldTime[i] = iHoldTimes[2];
	                j++;
					i++;
				}
			}
        }
        /// <summary>
        /// Removes index iFrameDelete from both offset tables by copying every other entry into an
        /// array one shorter, drops its hold-time entry when the list reaches that far, and lowers
        /// both frame counts by one. Both tables must already exist; because of the j bound, an
        /// index outside a table drops that table's last entry instead.
        /// </summary>
        public void DeleteFrame(int iFrameDelete)
        {
            //delete from frame edit pos
            long[] tempArray = iFrameEditPos;
            iFrameEditPos = new long[tempArray.Length - 1];
            int i;
            int j = 0;
            for (i = 0; i < tempArray.Length; i++)
            {
                if (iFrameDelete != i && j < iFrameEditPos.Length)
                {
                    iFrameEditPos[j] = tempArray[i];
                    j++;
                }
            }


            //delete from frame position list
            tempArray = iFramePos;
            iFramePos = new long[tempArray.Length - 1];
            i = 0;
            j = 0;
            for (i = 0; i < tempArray.Length; i++)
            {
                if (iFrameDelete != i && j < iFramePos.Length)
                {
                    iFramePos[j] = tempArray[i];
                    j++;
                }
            }

            //remove from hold time
            if (lFramesHoldTime != null && lFramesHoldTime.Count > iFrameDelete)
            {
                lFramesHoldTime.RemoveAt(iFrameDelete);
            }
            //decrement frame numbers
            iFrameNumber = iFrameNumber - 1;
            iHeaderFrameNumber = iHeaderFrameNumber - 1;
        }

		public Bitmap ReturnNextExpression()
        {
			return feCurrentFrame.ReturnMergedLayers(false);
        }

        /// <summary>
        /// The old copy buffer is disposed first, so with no current frame the buffer ends empty
        /// and false is returned.
        /// </summary>
        public bool CopySelectedLayer()
        {
            bool bReturnVal = false;
            if (elCopyBuffer != null)
            {
                elCopyBuffer.Dispose();
                elCopyBuffer = null;
            }
            if (feCurrentFrame != null)
            {
                elCopyBuffer = feCurrentFrame.CopySelectedLayer();
                bReturnVal = true;
            }
            return bReturnVal;
        }
        /// <summary>
        /// The internal copy buffer takes precedence over the system clipboard. A clipboard bitmap
        /// is wrapped in a new EditLayer and kept as the buffer even when there is no current
        /// frame, so later pastes reuse it instead of reading the clipboard again.
        /// </summary>
        public void PasteLayer()
        {
            if (elCopyBuffer != null)
            {
                if (feCurrentFrame != null)
                {
                    feCurrentFrame.PasteLayer(elCopyBuffer);
                }
            }
            else if (System.Windows.Forms.Clipboard.ContainsData(System.Windows.Forms.DataFormats.Bitmap))
            {
                Bitmap bmPasteImg = ((Bitmap)(System.Windows.Forms.Clipboard.GetData(System.Windows.Forms.DataFormats.Bitmap)));

                elCopyBuffer = new EditLayer(bmPasteImg.Width, bmPasteImg.Height, 0, bmPasteImg, iSignSizeX, "Bitmap",iSignSizeX,iSignSizeY);

                if (feCurrentFrame != null)
                {
                    feCurrentFrame.PasteLayer(elCopyBuffer);

                }

            }
        }
        /// <summary>
        /// Returns null when there is no previous frame; bIsVP is passed through to the flattening
        /// call.
        /// </summary>
        public Bitmap GetPrevFrameTransitionImage(bool bIsVP)
        {
            Bitmap bmReturn = null;
            if (fePrevFrame != null){
                bmReturn = fePrevFrame.GetFlattenedImageNoScaleNoLiveText(bIsVP);
            }
            return bmReturn;
        }
    }
}
