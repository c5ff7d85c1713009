/*
 * Writes a sign message as a tagged stream and reads frames back from one. Frame writers emit a
 * "frame" tag with a header, one merged image layer, and then each "Time Layer" as its own layer.
 * Message writers truncate the output stream, write two text lines, a header and the font tables,
 * then load and write each frame in turn. The readers walk tags until "/frame" and keep frame
 * stream offsets in iFramePos so later seeks can start near a wanted frame. feCurrentFrame,
 * fePrevFrame, feNextFrame, iFrameNumber and trGlobal are shared state that most of these methods
 * read or replace.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using FileInterface;
namespace FrameControl 
{
    public partial class MessageBuilder
    {
        /// <summary>
        /// Writes one sub-frame of feFrame as a "frame" tag holding a single merged image layer. On
        /// the last sub-frame it also writes the time layers. It returns feFrame.MoreFrames as read
        /// after drawing, so a caller can keep calling while it is true. Intermediate sub-frames
        /// get a fixed hold of 33, and the last one gets the frame's own hold time. If the frame
        /// has no layers, a blank sign-sized bitmap is added first, so that the reads of layer 0
        /// below have a layer to use.
        /// </summary>
        public bool SaveFrameVPSingleLayer ( FrameEdit feFrame, int iFrameIndex,FileInterface.TagReader tgSaveFrame,bool bTransition, bool bSaveVP)
        {
            
            int iRealLayers;
            int iFrameLayerCount;
            bool bSaved;
            bSaved = false;
            if (feFrame.GetLayerNum() < 1)
            {
                Bitmap bmBackground = new Bitmap(this.iSignSizeX, this.iSignSizeY);
                feFrame.AddLayer(bmBackground, "background");
            }


            //save the header for this frame
            int iLayerIndex;
            iLayerIndex = 0;

            // The image is drawn before the header: drawing moves a scroll layer on, and so decides
            // whether this is the last sub-frame, the only one that gets the time layers.
            byte[] bData;
            bData = null;
            if (bSaveVP)
            {
                // With virtual pixels on, the whole frame is serialised as one image; otherwise
                // only layer 0 is.
                bData = SerialImageVirtualPixelCompleteFrame(feFrame);
            }
            else
            {
                bData = this.SerialImageNoVPSingleLayer(feFrame, iLayerIndex);
            }

            // Only the last sub-frame (MoreFrames false) carries live text layers. For example,
            // with two time layers the header says 3 on the last sub-frame and 1 on the others.
            iRealLayers = feFrame.MoreFrames ? 0 : feFrame.ReturnLiveTextLayerNum();
            // The layer count in the header is the time layers written on the last sub-frame plus
            // the one merged image layer. It has to match the number of layer tags written below.
            iFrameLayerCount = iRealLayers + 1;
            tgSaveFrame.SaveTagRoot("frame", true);
            tgSaveFrame.SaveTag("frameid", iFrameIndex.ToString());
            // The background colour comes from the builder's current frame rather than from
            // feFrame. The uint cast makes Convert print an unsigned decimal, so opaque black
            // 0xFF000000 is written as 4278190080 rather than -16777216.
            tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((uint)this.feCurrentFrame.GetBackgroundColor().ToArgb()));
            tgSaveFrame.SaveTag("layernum", iFrameLayerCount.ToString());


            tgSaveFrame.SaveTagRoot("layer", true);
            tgSaveFrame.SaveTag("layerid", iLayerIndex.ToString());
            tgSaveFrame.SaveTag("layertype",feFrame.GetLayerType(iLayerIndex));
            int layerx;
            int layery;
            layerx = feFrame.GetLayerSize(iLayerIndex).X / 2;
            layery = feFrame.GetLayerSize(iLayerIndex).Y / 2;
            int posx, posy;
            posx = feFrame.GetLayerPosition(iLayerIndex).X;
            posy = feFrame.GetLayerPosition(iLayerIndex).Y;

            // Positions are halved only for layers that TimeOrText accepts and only when virtual
            // pixels are saved, e.g. (40, 10) becomes (20, 5); otherwise they are written as
            // stored.
            if ((TimeOrText(feFrame.GetLayerType(iLayerIndex))) & bSaveVP)
            {
                posx = posx / 2;
                posy = posy / 2;
            }


            //save the size of the layer
            tgSaveFrame.SaveTag("x", posx.ToString());
            tgSaveFrame.SaveTag("y", posy.ToString());
            //this messageVersion is fixed in the message, we need to convert the layer to a virtual pixelated layer, so have to change this to the screen size.
            layerx = this.iSignSizeX / 2;
            layery = this.iSignSizeY / 2;
            tgSaveFrame.SaveTag("width", layerx.ToString());
            tgSaveFrame.SaveTag("height", layery.ToString());
         tgSaveFrame.SaveTag("name", feFrame.GetlayerName(iLayerIndex));

            // The pixel bytes were produced before the header so that MoreFrames reflects the draw
            // that just happened.
            tgSaveFrame.SaveTag("data", bData);
            
            tgSaveFrame.SaveTagRoot("layer", false);

            if (!feFrame.MoreFrames)
            {
                // The time layers must be written inside the open "frame" tag and after the image
                // layer so their count matches "layernum".
                SaveTimeLayers(feFrame, tgSaveFrame, bSaveVP);

            }

            if (!feFrame.MoreFrames)
            {
                // The argument false is passed through to FrameEdit unchanged; the hold tag is
                // written after the layers in this format.
                tgSaveFrame.SaveTag("hold", feFrame.GetFrameHoldTime(false).ToString());
            }
            else
            {
                tgSaveFrame.SaveTag("hold", "33");
            }

            tgSaveFrame.SaveTagRoot("frame", false);

            // True means another sub-frame of this frame still has to be written.
            bSaved = feFrame.MoreFrames;


            return bSaved;
        }
        /// <summary>
        /// Writes each layer of feFrame whose type is "Time Layer" as a complete "layer" tag, in
        /// layer order, keeping its real layer index as "layerid". Each tag holds position,
        /// half-sign-size dimensions, font table, font id, text colour, the time/date/temp flags
        /// and its pixel data. Layers of any other type are skipped, and a frame with no time
        /// layers writes nothing.
        /// </summary>
        private void SaveTimeLayers(FrameEdit feFrame, FileInterface.TagReader tgSaveFrame, bool bSaveVP)
        {
            int indx;
            indx = 0;
            bool found = false;

            for (indx = 0; indx < feFrame.GetLayerNum(); ++indx)
            {
                if (feFrame.GetLayerType(indx).Equals("Time Layer"))
                {
                    tgSaveFrame.SaveTagRoot("layer", true);
                    tgSaveFrame.SaveTag("layerid", indx.ToString());
                    tgSaveFrame.SaveTag("layertype", feFrame.GetLayerType(indx));
                    int layerx;
                    int layery;
                    layerx = feFrame.GetLayerSize(indx).X / 2;
                    layery = feFrame.GetLayerSize(indx).Y / 2;

                    int posx;
                    int posy;
                    posx = feFrame.GetLayerPosition(indx).X;
                    posy = feFrame.GetLayerPosition(indx).Y;

                    // As in the frame writer, the position is halved only for TimeOrText layers in
                    // virtual-pixel mode.
                    if ((TimeOrText(feFrame.GetLayerType(indx))) & bSaveVP)
                    {
                        posx = posx / 2;
                        posy = posy / 2;
                    }

                    

                    //save the size of the layer
                    tgSaveFrame.SaveTag("x", posx.ToString());
                    tgSaveFrame.SaveTag("y", posy.ToString());
                    //this messageVersion is fixed in the message, we need to convert the layer to a virtual pixelated layer, so have to change this to the screen size.
                    layerx = this.iSignSizeX / 2;
                    layery = this.iSignSizeY / 2;
                    tgSaveFrame.SaveTag("width", layerx.ToString());
                    tgSaveFrame.SaveTag("height", layery.ToString());


                    // The layer's font table is written inline in the layer tag, ahead of the font
                    // id that refers to it.
                    SaveFontTable(feFrame.GetLayerFontTable(indx), tgSaveFrame);

                    tgSaveFrame.SaveTag("fontguid", feFrame.GetLayerFontID(indx).ToString());
                    // The colour is read from the builder's current frame at the same index and
                    // written as an unsigned ARGB decimal.
                    tgSaveFrame.SaveTag("color", Convert.ToString((uint)this.feCurrentFrame.GetLayerTextColor(indx).ToArgb()));

                  
                        if (feFrame.GetLayerType(indx).Equals("Time Layer"))
                        {
                            // bool.ToString gives "True"/"False"; ToLower makes the flags
                            // "true"/"false" in the file.
                            tgSaveFrame.SaveTag("time", feFrame.TimeLayerUseTime(indx).ToString().ToLower());
                            tgSaveFrame.SaveTag("date", feFrame.TimeLayerUseDate(indx).ToString().ToLower());
                            tgSaveFrame.SaveTag("temp", feFrame.TimeLayerUseTemp(indx).ToString().ToLower());

                        }
                        else if (feFrame.GetLayerType(indx).Equals("Scroll Layer"))
                        {
                            tgSaveFrame.SaveTag("scroll_speed", feCurrentFrame.GetLayerScrollSpeed(indx).ToString());

                        }

                        tgSaveFrame.SaveTag("name", "Time");

                        tgSaveFrame.SaveTag("name", feFrame.GetlayerName(indx));
               



                    byte[] bData;
                    bData = null;

                    if (bSaveVP)
                    {
                        // The transition flag is passed as false here, so time layers are always
                        // serialised without it.
                        bData = SerialImageVirtualPixel2(feFrame, false, indx);
                    }
                    else
                    {
                        bData = this.SerialImageNoVPSingleLayer(feFrame, indx);
                    }



                    tgSaveFrame.SaveTag("data", bData);

                    tgSaveFrame.SaveTagRoot("layer", false);


                }
 
            }
        }

        /// <summary>
        /// Writes a whole frame in one pass: a header, then layer 0 as the image layer, then every
        /// "Time Layer". Unlike the single-layer writer it writes the hold time in the header,
        /// ahead of the layers. Its return value is always true.
        /// </summary>
        public bool SaveFrameVPMerged4(FrameEdit feFrame, int iFrameIndex, FileInterface.TagReader tgSaveFrame, bool bTransition, bool bSaveVP)
        {

         
            bool bSaved;
            bSaved = false;


            //save the header for this frame

            int iCounter;
            int imageLayer;
            imageLayer = 0;
            int iTimeLayerNum;
            iTimeLayerNum = 0;
            iCounter = 0;
            // Time layers are counted first because "layernum" must be written before any layer;
            // for example, 4 layers of which 2 are time layers give layernum 3.
            while (iCounter < feFrame.GetLayerNum())
            {
                if (feFrame.GetLayerType(iCounter).Equals("Time Layer"))
                {
                    ++iTimeLayerNum;
                }
                ++iCounter;
            }

            tgSaveFrame.SaveTagRoot("frame", true);
            tgSaveFrame.SaveTag("frameid", iFrameIndex.ToString());
            tgSaveFrame.SaveTag("hold", feFrame.GetFrameHoldTime(false).ToString());
            tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((uint)this.feCurrentFrame.GetBackgroundColor().ToArgb()));
            tgSaveFrame.SaveTag("layernum", (1 + iTimeLayerNum).ToString());


            tgSaveFrame.SaveTagRoot("layer", true);
            tgSaveFrame.SaveTag("layerid", imageLayer.ToString());
            tgSaveFrame.SaveTag("layertype", feFrame.GetLayerType(imageLayer));
            int layerx;
            int layery;

            // Here the image layer's width and height come from layer 0's own size halved, and its
            // position is written unhalved.
            layerx = feFrame.GetLayerSize(imageLayer).X / 2;
            layery = feFrame.GetLayerSize(imageLayer).Y / 2;

            //save the size of the layer
            tgSaveFrame.SaveTag("x", feFrame.GetLayerPosition(imageLayer).X.ToString());
            tgSaveFrame.SaveTag("y", feFrame.GetLayerPosition(imageLayer).Y.ToString());
            tgSaveFrame.SaveTag("width", layerx.ToString());
            tgSaveFrame.SaveTag("height", layery.ToString());
            tgSaveFrame.SaveTag("name", feFrame.GetlayerName(imageLayer));

            byte[] bData;
            bData = null;
            if (bSaveVP)
            {
                // In virtual-pixel mode the transition flag is passed to the serialiser; otherwise
                // the non-VP whole-frame image is used.
                bData = SerialImageVirtualPixel(feFrame, bTransition, 0);
            }
            else
            {
                bData = this.SerialImageNoVP(feFrame);
            }
            tgSaveFrame.SaveTag("data", bData);

            tgSaveFrame.SaveTagRoot("layer", false);



            iCounter = 0;
            int index;
            index = 0;
            bool found = false;
            // The loop stops once it has written as many time layers as it counted, or when it
            // runs out of layers. found is never set, so that condition stays true throughout.
            while (iCounter < iTimeLayerNum && !found && index < feFrame.GetLayerNum())
            {

                
                if (feFrame.GetLayerType(index).Equals("Time Layer"))
                {
                    tgSaveFrame.SaveTagRoot("layer", true);
                    tgSaveFrame.SaveTag("layerid", imageLayer.ToString());
                    tgSaveFrame.SaveTag("layertype", feFrame.GetLayerType(index));
                    layerx = feFrame.GetLayerSize(index).X / 2;
                    layery = feFrame.GetLayerSize(index).Y / 2;
                    int posx, posy;
                    posx = feFrame.GetLayerPosition(index).X;
                    posy = feFrame.GetLayerPosition(index).Y;

                    if ((TimeOrText(feFrame.GetLayerType(index))) & bSaveVP)
                    {
                        posx = posx / 2;
                        posy = posy / 2;
                    }

                    

                    //save the size of the layer
                    tgSaveFrame.SaveTag("x", posx.ToString());
                    tgSaveFrame.SaveTag("y", posy.ToString());
                    //this messageVersion is fixed in the message, we need to convert the layer to a virtual pixelated layer, so have to change this to the screen size.
                    layerx = this.iSignSizeX / 2;
                    layery = this.iSignSizeY / 2;
                    tgSaveFrame.SaveTag("width", layerx.ToString());
                    tgSaveFrame.SaveTag("height", layery.ToString());


                    // Font table, font id and colour are only written for layer types that
                    // TimeOrText accepts.
                    if (TimeOrText(feFrame.GetLayerType(index)))
                    {
                        SaveFontTable(feFrame.GetLayerFontTable(index), tgSaveFrame);

                        tgSaveFrame.SaveTag("fontguid", feFrame.GetLayerFontID(index).ToString());
                        tgSaveFrame.SaveTag("color", Convert.ToString((uint)this.feCurrentFrame.GetLayerTextColor(index).ToArgb()));

                        if (feFrame.GetLayerType(index).Equals("Time Layer"))
                        {
                            tgSaveFrame.SaveTag("time", feFrame.TimeLayerUseTime(index).ToString().ToLower());
                            tgSaveFrame.SaveTag("date", feFrame.TimeLayerUseDate(index).ToString().ToLower());
                            tgSaveFrame.SaveTag("temp", feFrame.TimeLayerUseTemp(index).ToString().ToLower());

                        }
                    }


                    // Time layers are saved under the fixed name "Time" instead of their own layer
                    // name.
                    if (feFrame.GetLayerType(index).Equals("Time Layer"))
                    {
                        tgSaveFrame.SaveTag("name", "Time");

                    }
                    else
                    {
                        tgSaveFrame.SaveTag("name", feFrame.GetlayerName(index));
                    }



                    bData = null;

                    if (bSaveVP)
                    {
                        bData = SerialImageVirtualPixel2(feFrame, bTransition, index);
                    }
                    else
                    {
                        bData = this.SerialImageNoVPSingleLayer(feFrame, index);
                    }


                    tgSaveFrame.SaveTag("data", bData);

                    tgSaveFrame.SaveTagRoot("layer", false);
                    ++iCounter;
                }
                ++index;
            }


            tgSaveFrame.SaveTagRoot("frame", false);


            bSaved = true;


            return bSaved;
        }
        /// <summary>
        /// Returns the stored iMax value unchanged.
        /// </summary>
        public int GetMax()
        {
            return this.iMax;
        }
        /// <summary>
        /// Returns the stored iStep value unchanged.
        /// </summary>
        public int GetStep()
        {

            return this.iStep;
        }
        /// <summary>
        /// Replaces feTemp with the cached edited copy of frame iSelect, if one exists. A zero
        /// entry in iFrameEditPos means no cached copy, and then feTemp is left as it was. The same
        /// happens when the array is null or iSelect is beyond its end. Because feTemp is passed by
        /// ref, the caller receives the new object. The frame is read from tgDirtyCache at the
        /// recorded offset.
        /// </summary>
        private void CheckandLoadDirtyFrame(ref FrameEdit feTemp, int iSelect)
        {
            if (this.iFrameEditPos != null)
            {
                if (this.iFrameEditPos.Length > iSelect)
                {
                    if (this.iFrameEditPos[iSelect] != 0)
                    {
                        if (feTemp != null)
                        {
                            // The caller's object is disposed and replaced by the reloaded frame.
                            feTemp.Dispose();
                            feTemp = null;

                        }

                        // The new frame uses the builder's sign size and virtual-pixel setting so
                        // it matches the frames saved earlier.
                        feTemp = new FrameEdit(this.iSignSizeX, this.iSignSizeY, this.bVirtualPixelEnabled);
                        tgDirtyCache.SeekPosition(this.iFrameEditPos[iSelect]);
                        LoadNextFrameZero(feTemp, true, this.tgDirtyCache);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole message to sNewSaveStream in cached JPG form. The stream is truncated
        /// first, then come the version line, a second fixed text line, the header and the font
        /// tables. Frame 0 is loaded and written first, then frames 1 to iHeaderFrameNumber - 1.
        /// Writing stops at the first frame whose save reports false, and that result is returned.
        /// </summary>
        public bool SaveMessageJPGCached(Stream sNewSaveStream)
        {
            bool bSaved;
            bSaved = false;


            this.sSaveStream = sNewSaveStream;
            // SetLength(0) discards any earlier content, so the message is always written from an
            // empty stream.
            this.sSaveStream.SetLength(0);
            this.trSaveGlobal = new FileInterface.TagReader(this.sSaveStream);



            //write the version

            this.trSaveGlobal.SaveTextLine(this.sVersion);
            this.trSaveGlobal.SaveTextLine("Northwind Signage Co.");


            //write the header
           SaveHeaderCached(this.trSaveGlobal);

            //write the font tables in cached mode
            SaveFontTablesCached(this.trSaveGlobal);

            // The first frame is selected and loaded before frame 0 is written; each index is
            // loaded before SaveFrameJPGCached is called for it.
            SelectFirstFrame();

            FrameEdit feTemp = new FrameEdit(this.iSignSizeX, this.iSignSizeY, this.bVirtualPixelEnabled);
            // A seek value of 0 goes through LoadArbitraryFrame, which resets the
            // prev/current/next frames before loading.
            this.LoadArbitraryFrame(feTemp, true, 0);


            bSaved = SaveFrameJPGCached(0, this.trSaveGlobal);


            int i;
            for (i = 1; i < this.iHeaderFrameNumber && bSaved; ++i)
            {
                FrameEdit feTemp2 = new FrameEdit(this.iSignSizeX, this.iSignSizeY, this.bVirtualPixelEnabled);
                // Later frames are read in sequence with LoadNextFrameV3 rather than being seeked
                // individually.
                this.LoadNextFrameV3(feTemp2, true, i);
                bSaved = SaveFrameJPGCached(i, this.trSaveGlobal);
            }

            return bSaved;
        }

        /// <summary>
        /// Writes iTempFrameNumber frames, read one after another from trGlobal with
        /// LoadNextFrameZero, into sNewSaveStream in video form. The frame counters and the header
        /// frame count are set to iTempFrameNumber before the header is written, so the header's
        /// "framenumber" shows that count.
        /// </summary>
        public bool SaveMessageStreamedFramesJPG(Stream sNewSaveStream, int iTempFrameNumber)
        {
            bool bSaved;
            bSaved = false;


            this.sSaveStream = sNewSaveStream;
            this.sSaveStream.SetLength(0);

            // Both frame counters are overwritten with the requested count, which changes them for
            // later calls on this builder as well.
            this.iFrameNumber = iTempFrameNumber;
            this.iCurrentFrameNumber = iTempFrameNumber;


            this.trSaveGlobal = new FileInterface.TagReader(this.sSaveStream);



            //write the version

            this.trSaveGlobal.SaveTextLine(this.sVersion);
            this.trSaveGlobal.SaveTextLine("Northwind Signage Co.");


            //write the header
            this.iHeaderFrameNumber = iTempFrameNumber;
            // The header reads iHeaderFrameNumber, so it must be assigned before this call.
            SaveHeaderCached(this.trSaveGlobal);


            //write the font tables in cached mode
            this.SaveFontTablesCached();

            SelectFirstFrame();
            int i;
            // Every frame from zero is written, matching the count in the header.
            for (i = 0; i < iTempFrameNumber; ++i)
            {
                FrameEdit feTemp2 = new FrameEdit(this.iSignSizeX, this.iSignSizeY, this.bVirtualPixelEnabled);
                // Frames are read from trGlobal's current position, so this depends on where that
                // reader was left before the call.
                this.LoadNextFrameZero(feTemp2, true);

                this.SaveFrameJPGCachedVideo(i, this.trSaveGlobal);


                // Each temporary frame is disposed after it is written, so only one frame's
                // bitmaps are held at a time.
                feTemp2.Dispose();
            }



            return bSaved;
        }
        /// <summary>
        /// Writes the header to trGlobal, using the current frame's size and colour depth and
        /// iCurrentFrameNumber as the frame count, with "ftnumber" fixed at 0. The stream position
        /// of the "framenumber" tag is kept in lFrameNumberPos. feCurrentFrame must be set before
        /// this is called. The method always returns false.
        /// </summary>
        public bool SaveHeader()
        {
            bool bSaved;
            bSaved = false;
            this.trGlobal.SaveTagRoot("header", true);
            this.trGlobal.SaveTag("messageversion", this.sMessageVersion);
            this.trGlobal.SaveTagRoot("signsize", true);
            this.trGlobal.SaveTag("x", this.feCurrentFrame.GetFrameSize().X.ToString());
            this.trGlobal.SaveTag("y", this.feCurrentFrame.GetFrameSize().Y.ToString());
            this.trGlobal.SaveTagRoot("signsize", false);
            this.trGlobal.SaveTag("colordepth", this.feCurrentFrame.GetColorDepth().ToString());
            this.lFrameNumberPos = this.trGlobal.SaveTagPos("framenumber", this.iCurrentFrameNumber.ToString());
            this.trGlobal.SaveTag("ftnumber", "0");
            this.trGlobal.SaveTag("name", "placeholder");

            this.trGlobal.SaveTagRoot("header", false);

            return bSaved;
        }
        /// <summary>
        /// Writes the same header as SaveHeader, but to the given reader, with iHeaderFrameNumber
        /// as the frame count. "ftnumber" is the length of ftAllTables, or 0 when there are none;
        /// for example, 3 loaded tables give "3", which must match the tables written afterwards.
        /// </summary>
        public bool SaveHeaderCached(FileInterface.TagReader trLocal)
        {
            bool bSaved;
            bSaved = false;
            trLocal.SaveTagRoot("header", true);
            trLocal.SaveTag("messageversion", this.sMessageVersion);
            trLocal.SaveTagRoot("signsize", true);
            trLocal.SaveTag("x", this.feCurrentFrame.GetFrameSize().X.ToString());
            trLocal.SaveTag("y", this.feCurrentFrame.GetFrameSize().Y.ToString());
            trLocal.SaveTagRoot("signsize", false);
            trLocal.SaveTag("colordepth", this.feCurrentFrame.GetColorDepth().ToString());
            this.lFrameNumberPos = trLocal.SaveTagPos("framenumber", this.iHeaderFrameNumber.ToString());
            int iFtNumber;
            iFtNumber = 0;
            if (this.ftAllTables != null)
            {
                iFtNumber = this.ftAllTables.Length;
            }
            else
            {
                iFtNumber = 0;
            }
            trLocal.SaveTag("ftnumber", iFtNumber.ToString());
            trLocal.SaveTag("name", "placeholder");

            trLocal.SaveTagRoot("header", false);

            return bSaved;
        }
        /// <summary>
        /// Writes the header to the given reader with the caller's frame count and "ftnumber" fixed
        /// at 0. Like the other header writers, it updates lFrameNumberPos.
        /// </summary>
        public bool SaveHeader(FileInterface.TagReader tgReader, int iSetFrameNumber)
        {
            bool bSaved;
            bSaved = false;
            tgReader.SaveTagRoot("header", true);
            tgReader.SaveTag("messageversion", this.sMessageVersion);
            tgReader.SaveTagRoot("signsize", true);
            tgReader.SaveTag("x", this.feCurrentFrame.GetFrameSize().X.ToString());
            tgReader.SaveTag("y", this.feCurrentFrame.GetFrameSize().Y.ToString());
            tgReader.SaveTagRoot("signsize", false);
            tgReader.SaveTag("colordepth", this.feCurrentFrame.GetColorDepth().ToString());
            this.lFrameNumberPos = tgReader.SaveTagPos("framenumber", iSetFrameNumber.ToString());
            tgReader.SaveTag("ftnumber", "0");
            tgReader.SaveTag("name", "placeholder");

            tgReader.SaveTagRoot("header", false);

            return bSaved;
        }


        //Debug Functions
        public bool DebugSaveFrame(FrameEdit feFrame)
        {
            // Truncates sFileStream and writes one frame with every layer of feFrame as raw ARGB
            // data, after the same two text lines the message writers use. The layer type comes
            // from feCurrentFrame at the same index, while the pixels come from feFrame.
            FileInterface.TagReader trSaveReader = new FileInterface.TagReader(this.sFileStream);
            bool bError;
            bError = false;
            int i;
            i = 0;
            this.sFileStream.SetLength(0);
            trSaveReader.SaveTextLine(this.sVersion);
            trSaveReader.SaveTextLine("Northwind Signage Co.");
            trSaveReader.SaveTagRoot("frame", true);
            trSaveReader.SaveTag("frameid", this.iFrameNumber.ToString());
            trSaveReader.SaveTag("layernum", feFrame.GetLayerNum().ToString());

            while (i < feFrame.GetLayerNum())
            {
                Bitmap bmLayerImage;
                bmLayerImage = feFrame.GetLayerUnscaled(i);
                trSaveReader.SaveTagRoot("layer", true);
                trSaveReader.SaveTag("layerid", i.ToString());
                string sLayerType;
                sLayerType = this.feCurrentFrame.GetLayerType(i);
                trSaveReader.SaveTag("layertype", sLayerType);
                byte[] bData;
                bData = this.LayerImage(feFrame, i);


                trSaveReader.SaveTag("data", bData);

                trSaveReader.SaveTagRoot("layer", false);
                ++i;
            }
            trSaveReader.SaveTagRoot("frame", false);

            return bError;
        }

        // Utility Functions

        public void Close()
        {
            // Each stream is closed and set to null, so calling Close again does nothing.
            if (this.sFileStream != null)
            {
                this.sFileStream.Close();
                this.sFileStream = null;
            }
            if (this.sDirtyCache != null)
            {
                this.sDirtyCache.Close();
                this.sDirtyCache = null;
            }
        }
        /// <summary>
        /// Serialises a layer's unscaled bitmap row by row as 4 bytes per pixel in the order alpha,
        /// red, green, blue. A 10x4 layer gives 160 bytes. For example, pixel 0x80FF4010 is written
        /// as 128, 255, 64, 16.
        /// </summary>
        private byte[] LayerImage(FrameEdit feFrame, int iLayer)
        {
            Bitmap bmImage = feFrame.GetLayerUnscaled(iLayer);
            byte[] bData = new byte[(bmImage.Width * bmImage.Height) * 4];
            int i = 0;
            int j = 0;
            int tot = 0;
            while (j < bmImage.Height)
            {
                while (i < bmImage.Width)
                {
                    int iPixel = bmImage.GetPixel(i, j).ToArgb();
                    int red = iPixel & 16711680;
                    int green = iPixel & 65280;
                    int blue = iPixel & 255;
                    // Alpha is moved into a uint before the shift; an int shift would carry the
                    // sign, e.g. 0x80 alpha would become -128 instead of 128.
                    uint alpha = (uint)(iPixel & -16777216);
                    red = red >> 16;
                    green = green >> 8;
                    alpha = alpha >> 0x18;
                    bData[tot++] = (byte)alpha;
                    bData[tot++] = (byte)red;
                    bData[tot++] = (byte)green;
                    bData[tot++] = (byte)blue;
                    ++i;
                }
                ++j;
                i = 0;
            }
            return bData;
        }

        /// <summary>
        /// Same row-major walk as the layer overload but 3 bytes per pixel, red, green, blue, with
        /// alpha dropped; a 10x4 bitmap gives 120 bytes.
        /// </summary>
        private byte[] LayerImage(Bitmap bmImage)
        {
            Bitmap bmSaveImage;
            bmSaveImage = bmImage;
            byte[] bData = new byte[(bmSaveImage.Width * bmSaveImage.Height) * 3];
            int i = 0;
            int j = 0;
            int tot = 0;
            while (j < bmSaveImage.Height)
            {
                while (i < bmSaveImage.Width)
                {
                    int iPixel = bmSaveImage.GetPixel(i, j).ToArgb();
                    int red = iPixel & 16711680;
                    int green = iPixel & 65280;
                    int blue = iPixel & 255;
                    red = red >> 16;
                    green = green >> 8;
                    bData[tot++] = (byte)red;
                    bData[tot++] = (byte)green;
                    bData[tot++] = (byte)blue;
                    ++i;
                }
                ++j;
                i = 0;
            }
            return bData;
        }


        public string DebugGetText()
        {
            BinaryReader brTemp = new BinaryReader(this.sFileStream);
            string sResult = "";
            int intPos = 0;
            int intOldPos = 0;
            string sText = "";
            sResult = Convert.ToChar(207).ToString();

            return sResult;
        }

        /// <summary>
        /// Reads the next frame from trGlobal into NextFrame, which becomes feCurrentFrame. Tags
        /// before "frame" are skipped. Inside the frame, each "layer" tag loads one layer, JPG or
        /// raw according to bjpg, and "hold" sets the hold time. Reading ends at "/frame" or when
        /// no tag is returned. It returns true only if at least one layer was loaded.
        /// </summary>
        public bool LoadNextFrame(FrameEdit NextFrame, bool bjpg)
        {

            //cache the suffix of the unloaded vector layers if there are unloaded layers in the current frame
            if (feCurrentFrame != null)
            {
                if (bDirtyFrame)
                {
                    // The frame being replaced is written to the dirty cache first if it was
                    // edited, so its changes are kept before feCurrentFrame is overwritten.
                    SaveDirtyFrame();

                }
            }
           




            //save the stream position of the next frame
            if (iFramePos != null)
            {
                if (iFrameNumber < iFramePos.Length)
                {
                    // The reader's position is recorded before iFrameNumber is incremented. With
                    // iFrameNumber 3, iFramePos[3] gets the offset where the read starts, and the
                    // counter becomes 4. Positions beyond the array are not recorded.
                    iFramePos[iFrameNumber] = trGlobal.CurrentPosition();
                }
            }


            ++iFrameNumber;



            feCurrentFrame = NextFrame;





            bool bKeepReading;
            bKeepReading = false;
            bool bFrameFound;
            bFrameFound = false;
            string TagName;
            TagName = "";
            object[] ReturnData;
            bool inFrame;
            inFrame = false;
            byte[] bData;
            bData = null;

            int iLayerRedSize;
            int iLayerGreenSize;
            int iLayerBlueSize;
            int iLayerAlphaSize;
            iLayerRedSize = 0;
            iLayerGreenSize = 0;
            iLayerBlueSize = 0;
            iLayerAlphaSize = 0;


            while (!bFrameFound && !TagName.Equals("/frame"))
            {
                string ptest = "";
                ReturnData = trGlobal.ReturnNextTag();
                if (ReturnData != null)
                {                   
                    TagName = (string)ReturnData[0];
                    if (inFrame)
                    {                      

                        if (ReturnData != null)
                        {
                            if (((string)ReturnData[0]).Equals("layer"))
                            {
                                if (bjpg)
                                {
                                    LoadLayerJPG(NextFrame);
                                }
                                else
                                {
                                    LoadLayer(NextFrame);
                                }

                                bKeepReading = true;
                            }
                            else if (((string)ReturnData[0]).Equals("hold"))
                            {
                                try
                                {
                                    // A hold value that does not parse as an int (for example
                                    // "abc" or an empty string) falls back to 2000.
                                    NextFrame.SetFrameHoldTime(Convert.ToInt32((string)ReturnData[1]));

                                }
                                catch (Exception e)
                                {
                                    NextFrame.SetFrameHoldTime(2000);
                                }
                            }

                        }
                        else
                        {
                            bFrameFound = true;
                            bKeepReading = false;
                        } //end of if/else for the check if the returndata is null


                    }//end of keeping track of the inframe command\
                    else
                    {



                        if (ReturnData != null)
                        {
                            if (((string)ReturnData[0]).Equals("frame"))
                            {
                                inFrame = true;
                            }
                        }
                        else
                        {
                            bFrameFound = true;
                            bKeepReading = false;
                        }


                    } //end of if/else for the check if the returndata is null
                }
                else
                {
                    bKeepReading = false;
                    bFrameFound = true;
                }
            }

            
            if (bKeepReading)
            {

              
                // After the first frame that loads a layer, a selection of -1 becomes frame 0.
                if (iSelectedFrame == -1)
                {
                    iSelectedFrame = 0;
                    

                }
  
            }

            return bKeepReading;
        }

        //  here we load the previously blended frame from file, so we don't have to call that anymore all time.
        //  the iFrameToLoad is the sender's current frame to display, from the frame list. We have to lock it to the last blended frame to keep the order
        public bool LoadPrevFrame(FrameEdit NextFrame, bool bjpg, int iFrameToLoad)
        {
            bool bKeepReading;
            bKeepReading = false;
            FrameEdit feBlendedTemp;
            feBlendedTemp = new FrameEdit(this.iSignSizeX, this.iSignSizeY, this.bVirtualPixelEnabled);

            if (this.fePrevFrame != null)
            {
                this.feNextFrame = new FrameEdit(this.iSignSizeX, this.iSignSizeY, this.bVirtualPixelEnabled);
                if (this.feCurrentFrame != null)
                {
                    this.feNextFrame.CopyActiveToPassive(this.feCurrentFrame);
                }
                //rewind a frame up here
                //have to fix the iFrameToLoad, cause it is not a zero indexed, needs to be one less. And also need to rewind for 2 frames, or back to the original one
                if (iFrameToLoad - 1 < 0)
                {
                    //we are in the first frame
                    this.feCurrentFrame = NextFrame;
                    this.feCurrentFrame.CopyPassiveToActive(this.fePrevFrame);
                    this.fePrevFrame = null;

                    //for debug
                    this.iCurrentFrameNumber = iFrameToLoad;
                }
                else
                {
                    //two blending needed because we are in the middle, need to revert all the blendings done.

                    this.iFrameNumber = this.iFrameNumber - 2;
                    // The offset is used only if it is not negative; for iFrameToLoad 3 it seeks
                    // to iFramePos[2] and then loads index 2.
                    if (this.iFramePos[iFrameToLoad - 1] >= 0)
                    {
                        this.trGlobal.SeekPosition(this.iFramePos[iFrameToLoad - 1]);
                    }


                    //add a background layer to the empty FrameEdit

                    Bitmap bmBackground = new Bitmap(this.iSignSizeX, this.iSignSizeY);
                    Graphics gfx = Graphics.FromImage(bmBackground);
                    SolidBrush Brush = new SolidBrush(System.Drawing.Color.Black);

                    // The background is filled black over the full sign size before the frame's
                    // layers are loaded on top.
                    gfx.FillRectangle(Brush, 0, 0, this.iSignSizeX, this.iSignSizeY); ;

                    gfx.Dispose();
                    Brush.Dispose();

                    feBlendedTemp.AddLayer(bmBackground, "Background");

                    //for debug
                    this.iCurrentFrameNumber = iFrameToLoad;

                    bKeepReading = this.LoadNextFrameV3Internal(feBlendedTemp, true, (iFrameToLoad - 1));

                    //need to fix this again for debug
                    this.iCurrentFrameNumber = iFrameToLoad;

                    this.feCurrentFrame = NextFrame;
                    // NextFrame is built from the old fePrevFrame before that reference is
                    // replaced with the newly loaded frame on the next line.
                    this.feCurrentFrame.CopyPassiveToActive(this.fePrevFrame);

                    this.fePrevFrame = feBlendedTemp;
                }
            }

       

            return bKeepReading;
        }

        //this function loads the frame from 0..iSeekNewFrame-1. 
        //So to load the first frame you have to seek 1, and if you want to load 0 frames, you seek also 0 frame.
        public bool LoadArbitraryFrame(FrameEdit NextFrame, bool bjpg, int iSeekNewFrame)
        {


            int iSpecifiedFrame;
            iSpecifiedFrame = iSeekNewFrame;
            // The walk is capped at the header's frame count, e.g. a seek of 12 in a 10-frame
            // message walks to 10; the final load still receives the original value.
            if (iSpecifiedFrame > this.iHeaderFrameNumber)
            {
                // this is 0 indexed
                iSpecifiedFrame = this.iHeaderFrameNumber;
            }
            //clear the prev, current and next frames
            if (fePrevFrame != null)
            {
                fePrevFrame.Dispose();
                fePrevFrame = null;
            }
            if (feCurrentFrame != null)
            {
                feCurrentFrame.Dispose();
                feCurrentFrame = null;
            }
            if (feNextFrame != null)
            {
                feNextFrame.Dispose();
                feNextFrame = null;
            }



            //ok, that is weird, we have to seek the last frame, but not to seek it so, have to drop the iSeekNewFrame parameter, otherwise still flickering, -1 also
            iFrameNumber = iSpecifiedFrame-1;

            if (iFrameNumber < 0)
            {
                iFrameNumber = 0;

            }
            if (this.iFramePos != null)
            {
                if (this.iFramePos.Length > iFrameNumber)
                {
                    if (this.iFrameNumber > -1)
                    {

                        bool bSeekSuccess;
                        bSeekSuccess = false;
                        while (!bSeekSuccess)
                        {
                            // An offset of 0 counts as unrecorded, so the search steps back one
                            // frame at a time; if it reaches frame 0 with no offset, no seek is
                            // done.
                            if (this.iFramePos[this.iFrameNumber] > 0)
                            {
                                trGlobal.SeekPosition(iFramePos[iFrameNumber]);
                                bSeekSuccess = true;
                            }
                            else
                            {
                                if (this.iFrameNumber >= 1)
                                {
                                    --this.iFrameNumber;
                                }
                                else
                                {
                                    bSeekSuccess = true;
                                }
                            }
                        }
                    }

                    FrameEdit feTemp2 = null;
                    // Each intermediate load advances the reader past one frame, so the final load
                    // starts where the target frame begins.
                    while (this.iFrameNumber < iSpecifiedFrame)
                    {
                        ++this.iFrameNumber;
                        feTemp2 = new FrameEdit(this.iSignSizeX, this.iSignSizeY, this.bVirtualPixelEnabled);
                        LoadNextFrameV3(feTemp2, bjpg, this.iFrameNumber);
                    }
                }
            }





            bool bReturn;
            bReturn = LoadNextFrameV3(NextFrame, bjpg, iSeekNewFrame);




            return bReturn;
        }

        /// <summary>
        /// Reads the next frame from trGlobal into NextFrame like LoadNextFrame, but without saving
        /// a dirty frame, recording an offset or changing iFrameNumber. It also applies a "frameid"
        /// tag to the frame. It returns true only if a layer was loaded.
        /// </summary>
        public bool LoadNextFrameZero(FrameEdit NextFrame, bool bjpg)
        {

            feCurrentFrame = NextFrame;
            feCurrentFrame = NextFrame;


            bool bKeepReading;
            bKeepReading = false;
            bool bFrameFound;
            bFrameFound = false;
            string TagName;
            TagName = "";
            object[] ReturnData;
            bool inFrame;
            inFrame = false;
            byte[] bData;
            bData = null;

            int iLayerRedSize;
            int iLayerGreenSize;
            int iLayerBlueSize;
            int iLayerAlphaSize;
            iLayerRedSize = 0;
            iLayerGreenSize = 0;
            iLayerBlueSize = 0;
            iLayerAlphaSize = 0;


            while (!bFrameFound && !TagName.Equals("/frame"))
            {
                string ptest = "";
                ReturnData = trGlobal.ReturnNextTag();
                if (ReturnData != null)
                {
                    TagName = (string)ReturnData[0];
                    if (inFrame)
                    {

                        if (ReturnData != null)
                        {

                            if (((string)ReturnData[0]).Equals("layer"))
                            {

                                if (bjpg)
                                {
                                    LoadLayerJPG(NextFrame);
                                }
                                else
                                {
                                    LoadLayer(NextFrame);
                                }
                                bKeepReading = true;
                            }
                            else if (((string)ReturnData[0]).Equals("frameid"))
                            {
                                NextFrame.SetFrameID(Convert.ToInt32((string)ReturnData[1]));
                            }
                            else if (((string)ReturnData[0]).Equals("hold"))
                            {
                                try
                                {
                                    // An unparsable hold value falls back to 2000, as in
                                    // LoadNextFrame.
                                    NextFrame.SetFrameHoldTime(Convert.ToInt32((string)ReturnData[1]));
                                    
                                }
                                catch (Exception e)
                                {
                                    NextFrame.SetFrameHoldTime(2000);
                                }
                            }

                        }
                        else
                        {
                            bFrameFound = true;
                            bKeepReading = false;
                        } //end of if/else for the check if the returndata is null


                    }//end of keeping track of the inframe command\
                    else
                    {



                        if (ReturnData != null)
                        {
                            if (((string)ReturnData[0]).Equals("frame"))
                            {
                                inFrame = true;
                            }
                        }
                        else
                        {
                            bFrameFound = true;
                            bKeepReading = false;
                        }


                    } //end of if/else for the check if the returndata is null
                }
                else
                {
                    bKeepReading = false;
                    bFrameFound = true;
                }
            }

            if (bKeepReading)
            {
                if (iSelectedFrame == -1)
                {
                    iSelectedFrame = 0;


                }
            }

            return bKeepReading;
        }
        /// <summary>
        /// Same frame-reading loop as the other LoadNextFrameZero, but it reads tags from tgTemp,
        /// such as the dirty cache reader, instead of trGlobal. trGlobal's position is not moved.
        /// Layers are loaded through LoadLayerJPG with the same reader when bjpg is set.
        /// </summary>
        public bool LoadNextFrameZero(FrameEdit NextFrame, bool bjpg, FileInterface.TagReader tgTemp)
        {



            feCurrentFrame = NextFrame;

            bool bKeepReading;
            bKeepReading = false;
            bool bFrameFound;
            bFrameFound = false;
            string TagName;
            TagName = "";
            object[] ReturnData;
            bool inFrame;
            inFrame = false;
            byte[] bData;
            bData = null;

            int iLayerRedSize;
            int iLayerGreenSize;
            int iLayerBlueSize;
            int iLayerAlphaSize;
            iLayerRedSize = 0;
            iLayerGreenSize = 0;
            iLayerBlueSize = 0;
            iLayerAlphaSize = 0;


            while (!bFrameFound && !TagName.Equals("/frame"))
            {
                string ptest = "";
                ReturnData = tgTemp.ReturnNextTag();
                if (ReturnData != null)
                {
                    TagName = (string)ReturnData[0];
                    if (inFrame)
                    {

                        if (ReturnData != null)
                        {

                            if (((string)ReturnData[0]).Equals("layer"))
                            {

                                if (bjpg)
                                {
                                    LoadLayerJPG(NextFrame, tgTemp);
                                }
                                else
                                {
                                }
                                // A "layer" tag sets the result to true even when bjpg is false.
                                bKeepReading = true;
                            }
                            else if (((string)ReturnData[0]).Equals("frameid"))
                            {
                                NextFrame.SetFrameID(Convert.ToInt32((string)ReturnData[1]));
                            }
                            else if (((string)ReturnData[0]).Equals("hold"))
                            {
                                try
                                {
                                    NextFrame.SetFrameHoldTime(Convert.ToInt32((string)ReturnData[1]));
                            
                                }
                                catch (Exception e)
                                {
                                    NextFrame.SetFrameHoldTime(2000);
                                }
                            }

                        }
                        else
                        {
                            bFrameFound = true;
                            bKeepReading = false;
                        } //end of if/else for the check if the returndata is null


                    }//end of keeping track of the inframe command\
                    else
                    {



                        if (ReturnData != null)
                        {
                            if (((string)ReturnData[0]).Equals("frame"))
                            {
                                inFrame = true;
                            }
                        }
                        else
                        {
                            bFrameFound = true;
                            bKeepReading = false;
                        }


                    } //end of if/else for the check if the returndata is null
                }
                else
                {
                    bKeepReading = false;
                    bFrameFound = true;
                }
            }

            if (bKeepReading)
            {
                if (iSelectedFrame == -1)
                {
                    // As in the other readers, a selection of -1 becomes 0 once a frame with
                    // layers has been read.
                    iSelectedFrame = 0;


                }
            }

            return bKeepReading;
        }
    }
}
