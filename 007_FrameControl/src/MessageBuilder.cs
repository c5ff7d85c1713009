/*
 * MessageBuilder holds one sign's frame state and writes frames into tagged streams through
 * TagReader. Each constructor records the sign size, keeps the given stream and calls Common().
 * Common() creates a black background bitmap and a FrameHelper, which is twice the sign size in
 * each direction when virtual pixels are on. Each Save method opens a "frame" root tag and writes
 * frame-level tags. It then writes one "layer" root per layer, holding geometry, optional font,
 * time or scroll tags and image bytes, and closes every root it opened. Background and text
 * colours are always read from feCurrentFrame, even when another frame is passed in. dispose()
 * releases the streams, font tables, current frame and helper, and deletes the dirty temp file
 * unless bDebug is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using System.IO;
using FileInterface;

namespace FrameControl
{
    public partial class MessageBuilder
    {
        /// <summary>
        /// Main message stream, closed and cleared by dispose(); LoadFromFile replaces it.
        /// </summary>
        private Stream sFileStream;
        private Stream sSaveStream;
        /// <summary>
        /// Dirty-frame cache stream; dispose() closes it only when bDebug is false.
        /// </summary>
        private Stream sDirtyCache;
        private TagReader tgDirtyCache;
        /// <summary>
        /// Reports whether the current frame says more frames follow; with no current frame it
        /// reports false.
        /// </summary>
        public bool MoreExpressions
        {
            get
            {
                bool bReturn = false;
                if(feCurrentFrame != null)
                {
                    bReturn = feCurrentFrame.MoreFrames;
                }
                return bReturn;
            }
        } 
        /// <summary>
        /// Marks the current frame as edited; Common() clears it.
        /// </summary>
        private bool bDirtyFrame;

        /// <summary>
        /// Path of the dirty-frame temp file, deleted in dispose() unless bDebug is set.
        /// </summary>
        private string sDirtyFileFullPath;

        /// <summary>
        /// Frame that the save methods and dispose() act on; its background and text colours feed
        /// every save routine.
        /// </summary>
        private FrameEdit feCurrentFrame;
        private FrameEdit feTransition;
        /// <summary>
        /// Common() gives this one entry of -1.
        /// </summary>
        private long[] iFramePos;
        private string sVersion;
        private string sMessageVersion;
        private int iSignSizeX;
        private int iSignSizeY;
        /// <summary>
        /// Font tables released one by one in dispose(); null entries are skipped.
        /// </summary>
        private FontTable[] ftAllTables;
        private int[] iReverseGammaTable;
        private int iStep;
        private int iMax;
        private long lFrameNumberPos;
        /// <summary>
        /// Count of frames known to the builder; the array constructor sets it to the array length
        /// after Common() has zeroed it.
        /// </summary>
        private int iFrameNumber;
        /// <summary>
        /// Common() sets this to 1; the array constructor and the stream-reading constructor then
        /// replace it with a real count.
        /// </summary>
        private int iHeaderFrameNumber;
        private int iFrameOutputCounter;
        private int iSelectedFrame;
        private int iFrameCache;
        /// <summary>
        /// Tag reader over the message stream, or over the source frame stream in the four-argument
        /// stream constructor.
        /// </summary>
        private TagReader trGlobal;
        private TagReader trSaveGlobal;
        /// <summary>
        /// Sign-sized bitmap filled with black by Common().
        /// </summary>
        private Bitmap bmBackgroundCache;

        private string sWorkingDirectory;
        /// <summary>
        /// Keep the temp files generated for frame editing
        /// </summary>
        private bool bDebug;

        private int iFrameID;
        private long[] iFrameEditPos;
        private int iFrameHoldTime;
        private int iCurrentFrameNumber;

        private Transitions.Transition tCurrentTransition;
        private Bitmap bmPrevFrameTransitionHold;
        private int iNextFontTableID;
        private FrameEdit fePrevFrame;
        private FrameEdit feNextFrame;
        /// <summary>
        /// When true, FrameHelper is built at twice the sign width and height.
        /// </summary>
        private bool bVirtualPixelEnabled;
        /// <summary>
        /// Per-frame hold times by frame index; SaveFrameJPGCached uses an entry only when it is
        /// greater than zero.
        /// </summary>
        private List<int> lFramesHoldTime;
        private EditLayer elCopyBuffer;

        private FrameHelper framehelper;

        /// <summary>
        /// Builds around one existing frame, which becomes the current frame and is later disposed
        /// by dispose().
        /// </summary>
        public MessageBuilder(Stream newStream, FrameEdit feNewFrame, int iSignX, int iSignY, bool bNewVP)
        {
            iStep = 0;
            iSelectedFrame = 0;
            // Common() resets this value to 0 later in this constructor.
            iCurrentFrameNumber = -1;
            sFileStream = newStream;
            feCurrentFrame = feNewFrame;
            sVersion = "MessageBuilder Version 1.0";
            sMessageVersion = "1.0";
            iSignSizeX = iSignX;
            iSignSizeY = iSignY;
            trGlobal = new TagReader(newStream);
            iFrameCache = 20;
            iFrameOutputCounter = 0;
            bVirtualPixelEnabled = bNewVP;
            // Common() must run after iSignSizeX and iSignSizeY are set, because it sizes the
            // background bitmap and FrameHelper from them.
            Common();
        }

        /// <summary>
        /// Builds without a frame; iSelectedFrame of -1 records that none is selected, and
        /// feCurrentFrame stays null, so MoreExpressions reports false.
        /// </summary>
        public MessageBuilder(Stream newStream, int iSignX, int iSignY, bool bNewVP)
        {
            iStep = 0;
            sFileStream = newStream;
            iSelectedFrame = -1;
            sVersion = "MessageBuilder Version 1.0";
            sMessageVersion = "1.0";
            iSignSizeX = iSignX;
            iSignSizeY = iSignY;
            trGlobal = new TagReader(newStream);
            iFrameCache = 20;
            bVirtualPixelEnabled = bNewVP;
            if (bVirtualPixelEnabled)
            {
                framehelper = new FrameHelper(iSignSizeX * 2, iSignSizeY * 2);
            }
            else
            {
                framehelper = new FrameHelper(iSignSizeX, iSignSizeY);
            }
            Common();
        }

        /// <summary>
        /// Builds from an array of frames; only element 0 becomes the current frame, so an empty
        /// array throws at the index.
        /// </summary>
        public MessageBuilder(Stream newStream, FrameEdit[] feNewAllFrames, int iSignX, int iSignY,int iNewFrameID, bool bNewVP)
        {
            iStep = 0;
            sFileStream = newStream;
            iSelectedFrame = 0;
            feCurrentFrame = feNewAllFrames[0];
            sVersion = "MessageBuilder Version 1.0";
            sMessageVersion = "1.0";
            iSignSizeX = iSignX;
            iSignSizeY = iSignY;
            trGlobal = new TagReader(newStream);
            iFrameCache = 20;
            bVirtualPixelEnabled = bNewVP;
            Common();
            // The frame count and iFrameID are set after Common() because Common() resets them.
            iFrameNumber = feNewAllFrames.Length;
            iHeaderFrameNumber = feNewAllFrames.Length;
            iFrameID = iNewFrameID;
        }

        /// <summary>
        /// Counts the frames in FrameStream, then hands that count to SaveMessageStreamedFramesJPG,
        /// which writes to newStream.
        /// </summary>
        public MessageBuilder(Stream newStream, int iSignX, int iSignY, Stream FrameStream, bool bNewVP)
        {
            iStep = 0;
            sFileStream = newStream;
            iSelectedFrame = -1;
            sVersion = "MessageBuilder Version 1.0";
            sMessageVersion = "1.0";
            iSignSizeX = iSignX;
            iSignSizeY = iSignY;
            iFrameCache = 20;
            bVirtualPixelEnabled = bNewVP;
            Common();
            // Counting first leaves FrameStream rewound, so the TagReader made on the next line
            // starts at the first tag.
            iHeaderFrameNumber = FrameStreamFrameNumber(FrameStream);
            trGlobal = new TagReader(FrameStream);
            // A blank frame at sign size gives the save step a current frame to read colours from.
            feCurrentFrame = new FrameEdit(iSignSizeX, iSignSizeY, bVirtualPixelEnabled);
            SaveMessageStreamedFramesJPG(newStream, iHeaderFrameNumber);
        }

        /// <summary>
        /// Shared setup called by every constructor; it overwrites frame counters, so constructors
        /// that need other values set them after this call.
        /// </summary>
        private void Common()
        {
            bDebug = false;
            iFrameID = 0;
            iFrameNumber = 0;
            iCurrentFrameNumber = 0;
            iHeaderFrameNumber = 1;
            bDirtyFrame = false;
            // Default hold time given to a frame.
            iFrameHoldTime = 2000;
            // just in case we have to blank frames... just make a back frame (in addition to a black edit layer)
            bmBackgroundCache = new Bitmap(iSignSizeX, iSignSizeY);
            Graphics gBackground = Graphics.FromImage((Image)bmBackgroundCache);
            Brush bBackground = new SolidBrush(Color.Black);
            gBackground.FillRectangle(bBackground, 0, 0, iSignSizeX, iSignSizeY);

            // Starts as a copy of the black background.
            bmPrevFrameTransitionHold = new Bitmap((Image)bmBackgroundCache);
            iFramePos = new long[1];
            iFramePos[0] = (long)-1;
            lFramesHoldTime = new List<int>();
            // With virtual pixels on, a 64x32 sign gives a 128x64 helper.
            if (bVirtualPixelEnabled)
            {
                framehelper = new FrameHelper(iSignSizeX * 2, iSignSizeY * 2);
            }
            else
            {
                framehelper = new FrameHelper(iSignSizeX, iSignSizeY);
            }

        }

        /// <summary>
        /// Counts top-level tags named "frame" by walking every tag; for example, a stream holding
        /// three frame tags, each with layer tags, returns 3.
        /// </summary>
        private int FrameStreamFrameNumber(Stream FrameStream)
        {
            TagReader tgGlobal = new TagReader(FrameStream);
            // Rewinds before counting so that an earlier read position on the shared stream does
            // not hide frames.
            tgGlobal.SeekStart();
            int iFrameCount = 0;
            // ReturnNextTag yields an array with the tag name at index 0, and null once the stream
            // is exhausted.
            object[] oTag = tgGlobal.ReturnNextTag();
            while (oTag != null)
            {
                string sTag = (string)oTag[0];

                if (sTag == "frame")
                {
                    iFrameCount++;
                }
                oTag = tgGlobal.ReturnNextTag();
            }
            // Rewinds again so that the caller's next reader starts from the beginning.
            tgGlobal.SeekStart();
            return iFrameCount;
        }

        /// <summary>
        /// Returns null when no stream is held; otherwise the stream must be a FileStream, or the
        /// cast throws.
        /// </summary>
        public string StreamFileName()
        {
            string sReturn = null;
            if(sFileStream != null)
            {
                sReturn = ((System.IO.FileStream)sFileStream).Name;
            }
            return sReturn;
        }

        public bool SaveToFile()
        {
            return true;
        }

        /// <summary>
        /// Opens the file read-only and lets other readers share it; any exception is swallowed, so
        /// false means the open failed and sFileStream keeps its old value.
        /// </summary>
        public bool LoadFromFile(string sFile)
        {
            bool bReturn = false;
            try
            {
                sFileStream = System.IO.File.Open(sFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                bReturn = true;
            }
            catch (Exception)
            {
            }
            return bReturn;
        }

        public bool BuildMessage()
        {
            bool bReturn = false;
            return bReturn;
        }

        /// <summary>
        /// Releases in order: message and save streams, the dirty cache and temp file, font tables,
        /// the current frame and the frame helper.
        /// </summary>
        public void dispose()
        {
            if (sFileStream != null)
            {
                sFileStream.Dispose();
                sFileStream = null;
            }
            if (sSaveStream != null)
            {
                sSaveStream.Dispose();
                sSaveStream = null;
            }
            // With bDebug set, the dirty cache and its temp file are kept on disk so they can be
            // inspected.
            if (!bDebug)
            {
                if (sDirtyCache != null)
                {
                    sDirtyCache.Dispose();
                    sDirtyCache = null;
                }
                if (sDirtyFileFullPath != null)
                {
                    if (System.IO.File.Exists(sDirtyFileFullPath))
                    {
                        try
                        {
                            // A failed delete is ignored so that the remaining resources are still
                            // released.
                            System.IO.File.Delete(sDirtyFileFullPath);
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
            if (ftAllTables != null)
            {
                for (int iFontTableDispose = 0; iFontTableDispose < ftAllTables.Length; iFontTableDispose++)
                {
                    if (ftAllTables[iFontTableDispose] != null)
                    {
                        ftAllTables[iFontTableDispose].dispose();
                    }
                }
            }
            if(feCurrentFrame != null)
            {
                // The current frame is disposed here even when the caller passed it into a
                // constructor, so the caller must not use it after dispose().
                feCurrentFrame.Dispose();
            }
            if(framehelper != null)
            {
                framehelper.Close();
            }
        }

        /// <summary>
        /// Matches the three layer types that carry font and colour data; the match is exact and
        /// case-sensitive, so "text layer" is false.
        /// </summary>
        private bool TimeOrText(string sCheck)
        {
            bool bReturn = false;
            if(sCheck.Equals("Text Layer") || sCheck.Equals("Time Layer") ||  sCheck.Equals("Scroll Layer"))
            {
                bReturn = true;
            }
            return bReturn;
        }

        public bool SaveFrameJPG(FrameEdit feFrame, int iFrameIndex)
        {
            throw new Exception("Don't use");
        }

        /// <summary>
        /// Writes the current frame to tgSaveFrame, starting at layer 1, so layer 0 is never
        /// written; iFrameIndex only selects a hold-time override.
        /// </summary>
        public bool SaveFrameJPGCached(int iFrameIndex, TagReader tgSaveFrame)
        {
            FrameEdit feSave = feCurrentFrame;
            bool bReturn = false;
            if (feSave != null)
            {
                int iLatentLayer = 1;

                // SaveTagRoot with true opens a nested root and false closes it; every open below
                // is closed in reverse order before the method returns.
                tgSaveFrame.SaveTagRoot("frame", true);

                tgSaveFrame.SaveTag("frameid", feSave.GetFrameID().ToString());

                // layernum is the frame's full layer count, while the loop writes only layers 1 to
                // count-1.
                tgSaveFrame.SaveTag("layernum", feSave.GetLayerNum().ToString());

                // A positive per-index hold wins; for example, with hold times [500, 0], index 0
                // writes 500, while index 1 (zero) and index 2 (past the end) fall back to the
                // frame's own hold.
                if (lFramesHoldTime != null && lFramesHoldTime.Count > iFrameIndex && lFramesHoldTime[iFrameIndex] > 0)
                {
                    tgSaveFrame.SaveTag("hold", lFramesHoldTime[iFrameIndex].ToString());
                }
                else
                {
                    tgSaveFrame.SaveTag("hold", feSave.GetFrameHoldTime(true).ToString());
                }
                // Colours are stored as the unsigned decimal of the ARGB value; opaque black, ARGB
                // -16777216, is written as 4278190080.
                tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((UInt32)feCurrentFrame.GetBackgroundColor().ToArgb()));
                if (feSave.GetTransition() != null)
                {
                    // Exactly three transition parameters are written, so GetParameterValues must
                    // return at least three entries.
                    tgSaveFrame.SaveTagRoot("transition", true);
                    tgSaveFrame.SaveTag("type", feSave.GetTransition().GetTransitionType());
                    tgSaveFrame.SaveTag("param1", feSave.GetTransition().GetParameterValues()[0].ToString());
                    tgSaveFrame.SaveTag("param2", feSave.GetTransition().GetParameterValues()[1].ToString());
                    tgSaveFrame.SaveTag("param3", feSave.GetTransition().GetParameterValues()[2].ToString());
                    tgSaveFrame.SaveTagRoot("transition", false);
                }
                while (iLatentLayer < feSave.GetLayerNum())
                {
                    tgSaveFrame.SaveTagRoot("layer", true);
                    tgSaveFrame.SaveTag("layerid", iLatentLayer.ToString());
                    string sLayerType = feSave.GetLayerType(iLatentLayer);
                    tgSaveFrame.SaveTag("layertype", sLayerType);
                    tgSaveFrame.SaveTag("x", feSave.GetLayerPosition(iLatentLayer).X.ToString());
                    tgSaveFrame.SaveTag("y", feSave.GetLayerPosition(iLatentLayer).Y.ToString());
                    tgSaveFrame.SaveTag("width", feSave.GetLayerSize(iLatentLayer).X.ToString());
                    tgSaveFrame.SaveTag("height", feSave.GetLayerSize(iLatentLayer).Y.ToString());
                    tgSaveFrame.SaveTag("name", feSave.GetlayerName(iLatentLayer));

                    // Font tags are written only for text, time and scroll layers; bools are
                    // lower-cased to "true" or "false".
                    if (TimeOrText(sLayerType))
                    {
                        tgSaveFrame.SaveTag("font", feCurrentFrame.GetLayerFont(iLatentLayer).Name);
                        tgSaveFrame.SaveTag("fontsize", feCurrentFrame.GetLayerFont(iLatentLayer).Size.ToString());
                        tgSaveFrame.SaveTag("color", Convert.ToString((UInt32)feCurrentFrame.GetLayerTextColor(iLatentLayer).ToArgb()));
                        tgSaveFrame.SaveTag("bold", feCurrentFrame.GetLayerFont(iLatentLayer).Bold.ToString().ToLower());
                        tgSaveFrame.SaveTag("italics", feCurrentFrame.GetLayerFont(iLatentLayer).Italic.ToString().ToLower());
                        tgSaveFrame.SaveTag("underline", feCurrentFrame.GetLayerFont(iLatentLayer).Underline.ToString().ToLower());

                        // Time layers add their time, date and temperature flags, and scroll
                        // layers add their speed.
                        if (sLayerType.Equals("Time Layer"))
                        {
                            tgSaveFrame.SaveTag("time", feSave.TimeLayerUseTime(iLatentLayer).ToString().ToLower());
                            tgSaveFrame.SaveTag("date", feSave.TimeLayerUseDate(iLatentLayer).ToString().ToLower());
                            tgSaveFrame.SaveTag("temp", feSave.TimeLayerUseTemp(iLatentLayer).ToString().ToLower());

                        }
                        else if (sLayerType.Equals("Scroll Layer"))
                        {
                            tgSaveFrame.SaveTag("scroll_speed", feCurrentFrame.GetLayerScrollSpeed(iLatentLayer).ToString());
                        }
                    }

                    Bitmap bmTemp = feSave.GetLayerFast(iLatentLayer);

                    Stream sData = tgSaveFrame.GetStream();

                    // Each layer bitmap is encoded as PNG into memory, then copied into a byte
                    // array of exactly the encoded length for the data tag.
                    MemoryStream msBitmap = new MemoryStream();

                    bmTemp.Save(msBitmap, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] byData = new byte[msBitmap.Length];
                    msBitmap.Position = 0;
                    msBitmap.Read(byData, 0, (int)msBitmap.Length);

                    tgSaveFrame.SaveTag("data", byData);

                    msBitmap.Close();
                    msBitmap.Dispose();
                    msBitmap = null;
                    tgSaveFrame.SaveTagRoot("layer", false);
                    // The layer bitmap is disposed once its bytes are written.
                    bmTemp.Dispose();
                    bmTemp = null;

                    Array.Clear(byData, 0, 0);
                    byData = null;
                    iLatentLayer++;
                }
                tgSaveFrame.SaveTagRoot("frame", false);

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Saves a frame in 1:1 video pixels
        /// </summary>
        /// <param name="iFrameIndex"></param>
        /// <param name="tgSaveFrame"></param>
        /// <returns></returns>
        public bool SaveFrameJPGCachedVideo(int iFrameIndex, TagReader tgSaveFrame)
        {
            FrameEdit feSave = feCurrentFrame;
            bool bReturn = false;
            if (feSave != null)
            {
                int iLatentLayer = 0;

                tgSaveFrame.SaveTagRoot("frame", true);

                tgSaveFrame.SaveTag("frameid", feSave.GetFrameID().ToString());

                tgSaveFrame.SaveTag("layernum", feSave.GetLayerNum().ToString());

                tgSaveFrame.SaveTag("hold", feSave.GetFrameHoldTime(false).ToString());
                tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((UInt32)feCurrentFrame.GetBackgroundColor().ToArgb()));
                // Every layer, including layer 0, gets its own layer root.
                while (iLatentLayer < feSave.GetLayerNum())
                {
                    tgSaveFrame.SaveTagRoot("layer", true);
                    tgSaveFrame.SaveTag("layerid", iLatentLayer.ToString());
                    string sLayerType = feSave.GetLayerType(iLatentLayer);
                    tgSaveFrame.SaveTag("layertype", sLayerType);
                    tgSaveFrame.SaveTag("x", feSave.GetLayerPosition(iLatentLayer).X.ToString());
                    tgSaveFrame.SaveTag("y", feSave.GetLayerPosition(iLatentLayer).Y.ToString());
                    tgSaveFrame.SaveTag("width", feSave.GetLayerSize(iLatentLayer).X.ToString());
                    tgSaveFrame.SaveTag("height", feSave.GetLayerSize(iLatentLayer).Y.ToString());
                    tgSaveFrame.SaveTag("name", feSave.GetlayerName(iLatentLayer));

                    if (TimeOrText(sLayerType))
                    {
                        tgSaveFrame.SaveTag("font", feCurrentFrame.GetLayerFont(iLatentLayer).Name);
                        tgSaveFrame.SaveTag("fontsize", feCurrentFrame.GetLayerFont(iLatentLayer).Size.ToString());
                        tgSaveFrame.SaveTag("color", Convert.ToString((UInt32)feCurrentFrame.GetLayerTextColor(iLatentLayer).ToArgb()));
                        tgSaveFrame.SaveTag("bold", feCurrentFrame.GetLayerFont(iLatentLayer).Bold.ToString().ToLower());
                        tgSaveFrame.SaveTag("italics", feCurrentFrame.GetLayerFont(iLatentLayer).Italic.ToString().ToLower());
                        tgSaveFrame.SaveTag("underline", feCurrentFrame.GetLayerFont(iLatentLayer).Underline.ToString().ToLower());
                    }

                    // The bitmap from GetLayerFast is encoded to PNG and then disposed in this
                    // loop.
                    Bitmap bmTemp = feSave.GetLayerFast(iLatentLayer);

                    Stream sData = tgSaveFrame.GetStream();

                    MemoryStream msBitmap = new MemoryStream();

                    bmTemp.Save(msBitmap, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] byData = new byte[msBitmap.Length];
                    msBitmap.Position = 0;
                    msBitmap.Read(byData, 0, (int)msBitmap.Length);

                    int pos = (int)msBitmap.Position;

                    tgSaveFrame.SaveTag("data", byData);

                    msBitmap.Dispose();
                    msBitmap = null;
                    tgSaveFrame.SaveTagRoot("layer", false);
                    bmTemp.Dispose();
                    bmTemp = null;

                    byData = null;
                    iLatentLayer++;
                }
                tgSaveFrame.SaveTagRoot("frame", false);

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Writes the current frame like SaveFrameJPGCached, but the hold always comes from the
        /// frame itself and lFramesHoldTime is not consulted.
        /// </summary>
        public bool SaveDirtyFrameJPGCached(TagReader tgSaveFrame)
        {
            FrameEdit feSave = feCurrentFrame;
            bool bReturn = false;
            if (feSave != null)
            {
                // Layer 0 is skipped here too.
                int iLatentLayer = 1;

                tgSaveFrame.SaveTagRoot("frame", true);

                tgSaveFrame.SaveTag("frameid", feSave.GetFrameID().ToString());

                tgSaveFrame.SaveTag("layernum", feSave.GetLayerNum().ToString());

                tgSaveFrame.SaveTag("hold", feSave.GetFrameHoldTime(true).ToString());
                tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((UInt32)feCurrentFrame.GetBackgroundColor().ToArgb()));
                if (feSave.GetTransition() != null)
                {
                    tgSaveFrame.SaveTagRoot("transition", true);
                    tgSaveFrame.SaveTag("type", feSave.GetTransition().GetTransitionType());
                    tgSaveFrame.SaveTag("param1", feSave.GetTransition().GetParameterValues()[0].ToString());
                    tgSaveFrame.SaveTag("param2", feSave.GetTransition().GetParameterValues()[1].ToString());
                    tgSaveFrame.SaveTag("param3", feSave.GetTransition().GetParameterValues()[2].ToString());
                    tgSaveFrame.SaveTagRoot("transition", false);
                }
                while (iLatentLayer < feSave.GetLayerNum())
                {
                    tgSaveFrame.SaveTagRoot("layer", true);
                    tgSaveFrame.SaveTag("layerid", iLatentLayer.ToString());
                    string sLayerType = feSave.GetLayerType(iLatentLayer);
                    tgSaveFrame.SaveTag("layertype", sLayerType);
                    tgSaveFrame.SaveTag("x", feSave.GetLayerPosition(iLatentLayer).X.ToString());
                    tgSaveFrame.SaveTag("y", feSave.GetLayerPosition(iLatentLayer).Y.ToString());
                    tgSaveFrame.SaveTag("width", feSave.GetLayerSize(iLatentLayer).X.ToString());
                    tgSaveFrame.SaveTag("height", feSave.GetLayerSize(iLatentLayer).Y.ToString());
                    tgSaveFrame.SaveTag("name", feSave.GetlayerName(iLatentLayer));

                    if (TimeOrText(sLayerType))
                    {
                        tgSaveFrame.SaveTag("font", feCurrentFrame.GetLayerFont(iLatentLayer).Name);
                        tgSaveFrame.SaveTag("fontsize", feCurrentFrame.GetLayerFont(iLatentLayer).Size.ToString());
                        tgSaveFrame.SaveTag("color", Convert.ToString((UInt32)feCurrentFrame.GetLayerTextColor(iLatentLayer).ToArgb()));
                        // Unlike the other save routines, these flags are not lower-cased, so they
                        // come out as "True" or "False".
                        tgSaveFrame.SaveTag("bold", feCurrentFrame.GetLayerFont(iLatentLayer).Bold.ToString());
                        tgSaveFrame.SaveTag("italics", feCurrentFrame.GetLayerFont(iLatentLayer).Italic.ToString());
                        tgSaveFrame.SaveTag("underline", feCurrentFrame.GetLayerFont(iLatentLayer).Underline.ToString());
                        

                        if (sLayerType.Equals("Time Layer"))
                        {
                            tgSaveFrame.SaveTag("time", feSave.TimeLayerUseTime(iLatentLayer).ToString().ToLower());
                            tgSaveFrame.SaveTag("date", feSave.TimeLayerUseDate(iLatentLayer).ToString().ToLower());
                            tgSaveFrame.SaveTag("temp", feSave.TimeLayerUseTemp(iLatentLayer).ToString().ToLower());

                        }
                        else if (sLayerType.Equals("Scroll Layer"))
                        {
                            tgSaveFrame.SaveTag("scroll_speed", feCurrentFrame.GetLayerScrollSpeed(iLatentLayer).ToString());
                        }
                    }

                    // Encodes a copy of the layer bitmap, so only the copy is disposed after the
                    // bytes are written.
                    Bitmap bmTemp = new Bitmap(feSave.GetLayerFast(iLatentLayer));

                    Stream sData = tgSaveFrame.GetStream();

                    MemoryStream msBitmap = new MemoryStream();

                    bmTemp.Save(msBitmap, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] byData = new byte[msBitmap.Length];
                    msBitmap.Position = 0;
                    msBitmap.Read(byData, 0, (int)msBitmap.Length);

                    int pos = (int)msBitmap.Position;

                    tgSaveFrame.SaveTag("data", byData);

                    msBitmap.Dispose();
                    msBitmap = null;
                    tgSaveFrame.SaveTagRoot("layer", false);
                    bmTemp.Dispose();
                    bmTemp = null;

                    byData = null;
                    iLatentLayer++;
                }
                tgSaveFrame.SaveTagRoot("frame", false);

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Writes feFrame in virtual-pixel form. The frameid tag is iFrameIndex, not the frame's
        /// stored ID, and the background colour still comes from feCurrentFrame.
        /// </summary>
        public bool SaveFrameVP(FrameEdit feFrame, int iFrameIndex, TagReader tgSaveFrame)
        {
            bool bReturn = false;
            int iLatentLayer = 0;
            
            tgSaveFrame.SaveTagRoot("frame", true);
            tgSaveFrame.SaveTag("frameid", iFrameIndex.ToString());
            tgSaveFrame.SaveTag("hold", feFrame.GetFrameHoldTime(false).ToString());
            tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((UInt32)feCurrentFrame.GetBackgroundColor().ToArgb()));
            tgSaveFrame.SaveTag("layernum", feFrame.GetLayerNum().ToString());
            while (iLatentLayer < feFrame.GetLayerNum())
            {
                // The unscaled layer bitmap is fetched here, but the data tag below is filled by
                // SerialImageVirtualPixel.
                Bitmap bmTmp = feFrame.GetLayerUnscaled(iLatentLayer);

                tgSaveFrame.SaveTagRoot("layer", true);
                tgSaveFrame.SaveTag("layerid", iLatentLayer.ToString());
                tgSaveFrame.SaveTag("layertype", feFrame.GetLayerType(iLatentLayer));
                // Stored sizes are halved, and text-type layers are halved again. For example, a
                // 128x32 layer is saved as 64x16, but as a text layer it is saved as 32x8.
                int imngWidth = (feFrame.GetLayerSize(iLatentLayer).X / 2);
                int imngHeight = (feFrame.GetLayerSize(iLatentLayer).Y / 2);
                if (TimeOrText(feFrame.GetLayerType(iLatentLayer)))
                {
                    imngWidth /= 2;
                    imngHeight /= 2;
                    // The text colour is read from feCurrentFrame at this same layer index, not
                    // from feFrame.
                    tgSaveFrame.SaveTag("color", Convert.ToString((UInt32)feCurrentFrame.GetLayerTextColor(iLatentLayer).ToArgb()));
                    
                    if (feFrame.GetLayerType(iLatentLayer).Equals("Time Layer"))
                    {
                        // Only time and date flags are written here; no temperature flag.
                        tgSaveFrame.SaveTag("time", feFrame.TimeLayerUseTime(iLatentLayer).ToString().ToLower());
                        tgSaveFrame.SaveTag("date", feFrame.TimeLayerUseDate(iLatentLayer).ToString().ToLower());
                    }
                    else if(feFrame.GetLayerType(iLatentLayer).Equals("Scroll Layer"))
                    {
                        tgSaveFrame.SaveTag("scroll_speed", feCurrentFrame.GetLayerScrollSpeed(iLatentLayer).ToString());
                    }
                }
                // Positions are written unscaled, unlike width and height.
                tgSaveFrame.SaveTag("x", feFrame.GetLayerPosition(iLatentLayer).X.ToString());
                tgSaveFrame.SaveTag("y", feFrame.GetLayerPosition(iLatentLayer).Y.ToString());
                tgSaveFrame.SaveTag("width", imngWidth.ToString());
                tgSaveFrame.SaveTag("height", imngHeight.ToString());
                tgSaveFrame.SaveTag("name", feFrame.GetlayerName(iLatentLayer));
                
                // The transition flag is always false for this format.
                Byte[] byRawImageStream = SerialImageVirtualPixel(feFrame, false, iLatentLayer);
                tgSaveFrame.SaveTag("data", byRawImageStream);
                
                tgSaveFrame.SaveTagRoot("layer", false);

                iLatentLayer++;

            }

            tgSaveFrame.SaveTagRoot("frame", false);

            bReturn = true;
            return bReturn;
        }

        /// <summary>
        /// Writes only layer 0 of feFrame as a single layer and returns feFrame.MoreFrames, so a
        /// caller can keep calling while it returns true.
        /// </summary>
        public bool SaveFrameVPMerged2(FrameEdit feFrame, int iFrameIndex, TagReader tgSaveFrame, bool bTransition, bool bSaveVP)
        {
            bool bReturn = false;
            int iLatentLayer = 0;

            tgSaveFrame.SaveTagRoot("frame", true);
            tgSaveFrame.SaveTag("frameid", iFrameIndex.ToString());
            tgSaveFrame.SaveTag("hold", feFrame.GetFrameHoldTime(false).ToString());
            tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((UInt32)feCurrentFrame.GetBackgroundColor().ToArgb()));
            // layernum is fixed at "1" to match the single layer root written below.
            tgSaveFrame.SaveTag("layernum", "1");
            tgSaveFrame.SaveTagRoot("layer", true);
            tgSaveFrame.SaveTag("layerid", iLatentLayer.ToString());
            tgSaveFrame.SaveTag("layertype", feFrame.GetLayerType(iLatentLayer));
            int imngWidth = (feFrame.GetLayerSize(iLatentLayer).X / 2);
            int imngHeight = (feFrame.GetLayerSize(iLatentLayer).Y / 2);
            tgSaveFrame.SaveTag("x", feFrame.GetLayerPosition(iLatentLayer).X.ToString());
            tgSaveFrame.SaveTag("y", feFrame.GetLayerPosition(iLatentLayer).Y.ToString());
            tgSaveFrame.SaveTag("width", imngWidth.ToString());
            tgSaveFrame.SaveTag("height", imngHeight.ToString());
            tgSaveFrame.SaveTag("name", feFrame.GetlayerName(iLatentLayer));

            Byte[] byRawImageStream = null;
            // With bSaveVP the layer is serialized in virtual-pixel form and takes the transition
            // flag; otherwise SerialImageNoVP works from the whole frame.
            if(bSaveVP)
            {
                byRawImageStream = SerialImageVirtualPixel(feFrame, bTransition, 0);
            }
            else
            {
                byRawImageStream = SerialImageNoVP(feFrame);
            }
            tgSaveFrame.SaveTag("data", byRawImageStream);

            tgSaveFrame.SaveTagRoot("layer", false);

            tgSaveFrame.SaveTagRoot("frame", false);

            bReturn = feFrame.MoreFrames;
            return bReturn;
        }

        /// <summary>
        /// Writes every layer of feFrame, with each layer's size set to half the sign size, and
        /// returns feFrame.MoreFrames so callers can loop.
        /// </summary>
        public bool SaveFrameVPMerged3(FrameEdit feFrame, int iFrameIndex, TagReader tgSaveFrame, bool bTransition, bool bSaveVP)
        {

            // A frame with no layers gets a blank sign-sized bitmap added under the string
            // "background", so at least one layer root is always written and this changes feFrame
            // itself.
            if (feFrame.GetLayerNum() < 1)
            {
                Bitmap bm = new Bitmap(iSignSizeX, iSignSizeY);
                feFrame.AddLayer(bm, "background");
            }
            bool bReturn = false;
            int iLatentLayer = 0;

            tgSaveFrame.SaveTagRoot("frame", true);
            tgSaveFrame.SaveTag("frameid", iFrameIndex.ToString());
            tgSaveFrame.SaveTag("hold", feFrame.GetFrameHoldTime(false).ToString());
            tgSaveFrame.SaveTag("backgroundcolor", Convert.ToString((UInt32)feCurrentFrame.GetBackgroundColor().ToArgb()));
            tgSaveFrame.SaveTag("layernum", feFrame.GetLayerNum().ToString());
            while (iLatentLayer < feFrame.GetLayerNum())
            {
                tgSaveFrame.SaveTagRoot("layer", true);
                tgSaveFrame.SaveTag("layerid", iLatentLayer.ToString());
                tgSaveFrame.SaveTag("layertype", feFrame.GetLayerType(iLatentLayer));
                int imngWidth = (feFrame.GetLayerSize(iLatentLayer).X / 2);
                int imngHeight = (feFrame.GetLayerSize(iLatentLayer).Y / 2);
                int X = feFrame.GetLayerPosition(iLatentLayer).X;
                int Y = feFrame.GetLayerPosition(iLatentLayer).Y;
                // Text-type layer positions are halved only in virtual-pixel output, with integer
                // division, so x 41 becomes 20.
                if(TimeOrText(feFrame.GetLayerType(iLatentLayer)) && bSaveVP)
                {
                    X /= 2;
                    Y /= 2;
                }
                tgSaveFrame.SaveTag("x", X.ToString());
                tgSaveFrame.SaveTag("y", Y.ToString());
                // Width and height always come from the sign, not from the layer; a 96x32 sign
                // writes 48 and 16 for every layer.
                imngWidth = iSignSizeX / 2;
                imngHeight = iSignSizeY / 2;
                tgSaveFrame.SaveTag("width", imngWidth.ToString());
                tgSaveFrame.SaveTag("height", imngHeight.ToString());

                if (TimeOrText(feFrame.GetLayerType(iLatentLayer)))
                {
                    // The layer's font table is written before its fontguid tag, inside the layer
                    // root.
                    SaveFontTable(feFrame.GetLayerFontTable(iLatentLayer), tgSaveFrame);
                    tgSaveFrame.SaveTag("fontguid", feFrame.GetLayerFontID(iLatentLayer).ToString());
                    tgSaveFrame.SaveTag("color", Convert.ToString((UInt32)feCurrentFrame.GetLayerTextColor(iLatentLayer).ToArgb()));

                    if (feFrame.GetLayerType(iLatentLayer).Equals("Time Layer"))
                    {
                        
                        tgSaveFrame.SaveTag("time", feFrame.TimeLayerUseTime(iLatentLayer).ToString().ToLower());
                        tgSaveFrame.SaveTag("date", feFrame.TimeLayerUseDate(iLatentLayer).ToString().ToLower());
                        tgSaveFrame.SaveTag("temp", feFrame.TimeLayerUseTemp(iLatentLayer).ToString().ToLower());
                    }
                    else if (feFrame.GetLayerType(iLatentLayer).Equals("Scroll Layer"))
                    {
                        tgSaveFrame.SaveTag("scroll_speed", feCurrentFrame.GetLayerScrollSpeed(iLatentLayer).ToString());
                    }
                }
                // Time layers are always named "Time"; every other layer keeps its own name.
                if (feFrame.GetLayerType(iLatentLayer).Equals("Time Layer"))
                {
                    tgSaveFrame.SaveTag("name", "Time");
                }
                else
                {
                    tgSaveFrame.SaveTag("name", feFrame.GetlayerName(iLatentLayer));
                }

                Byte[] byRawImageStream = null;
                // Three encodings: virtual-pixel text layers use SerialImageVirtualPixel2, other
                // virtual-pixel layers use SerialImageVirtualPixel, and without bSaveVP each layer
                // goes through SerialImageNoVPSingleLayer.
                if (bSaveVP)
                {
                    if (TimeOrText(feFrame.GetLayerType(iLatentLayer)))
                    {
                        byRawImageStream = SerialImageVirtualPixel2(feFrame, bTransition, iLatentLayer);
                    }
                    else
                    {
                        byRawImageStream = SerialImageVirtualPixel(feFrame, bTransition, iLatentLayer);
                    }

                }
                else
                {
                    byRawImageStream = SerialImageNoVPSingleLayer(feFrame, iLatentLayer);
                }
                tgSaveFrame.SaveTag("data", byRawImageStream);
                
                tgSaveFrame.SaveTagRoot("layer", false);
                iLatentLayer++;

            }

            tgSaveFrame.SaveTagRoot("frame", false);

            bReturn = feFrame.MoreFrames;
            return bReturn;
        }
    }
}
