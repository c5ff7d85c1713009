/*
 * Loads sign animation frames from a tag stream into FrameEdit objects, keeping the previous,
 * current and preloaded next frame in the fields fePrevFrame, feCurrentFrame and feNextFrame.
 * LoadNextFrameV3 and ReloadCurrentFrame rotate those fields and call LoadNextFrameV3Internal.
 * That method seeks trGlobal to a remembered per-frame position, reads one frame's tags into a
 * FrameEdit, and then lets LoadDirtyFrame overlay any edited copy of the same frame kept in
 * tgDirtyCache. Layer and transition tags inside a frame are passed on to LoadLayer, LoadLayerJPG
 * or LoadTransition, and LoadLayer and LoadTransition go on reading up to their own closing tag,
 * so they must be called right after their opening tag is read. LoadNextFrameV2 and
 * LoadNextFrameVP read the next frame from the stream's current position without seeking or
 * preloading.
 */
#region
using System;
using System.Drawing;
using FileInterface;
using Transitions;
#endregion

namespace FrameControl
{
    public partial class MessageBuilder
    {
        /// <summary>
        /// Makes frame iFrameToLoad current in NextFrame and, when the header says a later frame
        /// exists, preloads that frame into feNextFrame for the following call. When feNextFrame
        /// already holds a preload, NextFrame takes its content instead of reading the stream
        /// again. The frame being left is kept in fePrevFrame so a transition can draw from it.
        /// Returns the load result when reading from the stream, and true whenever feNextFrame held
        /// a preload.
        /// </summary>
        public bool LoadNextFrameV3(FrameEdit NextFrame, bool bjpg, int iFrameToLoad)
        {
            // Remembered so ReloadCurrentFrame can read the same frame number again.
            iCurrentFrameNumber = iFrameToLoad;
            bool bSuccess = false;
            Bitmap bmBackgroundCacheLocal = new Bitmap(bmBackgroundCache);

            if (feCurrentFrame != null)
            {
                if (!feCurrentFrame.Disposed)
                {
                    bmBackgroundCacheLocal.Dispose();
                    bmBackgroundCacheLocal = feCurrentFrame.GetFlattenedImageNoScaleNoLiveText(true);
                }
            }

            //assign next frame to current Frame;
            if (fePrevFrame != null)
            {
                // The old previous frame is released before a new one is built; if there is no
                // live current frame, fePrevFrame stays null and no transition hold image is
                // captured later.
                fePrevFrame.Dispose();
                fePrevFrame = null;
            }

            if (feCurrentFrame != null)
            {
                if (!feCurrentFrame.Disposed)
                {
                    // feCurrentFrame is passed to CopyActiveToPassive on a fresh sign-size frame
                    // before feCurrentFrame is disposed, so these two calls must stay in this
                    // order.
                    fePrevFrame = new FrameEdit(iSignSizeX, iSignSizeY, bVirtualPixelEnabled);

                    fePrevFrame.CopyActiveToPassive(feCurrentFrame);

                    // From here feCurrentFrame refers to a disposed object until one of the
                    // branches below reassigns it.
                    feCurrentFrame.Dispose();
                }
            }

            // No preload is held, for example after the last frame or after a failed preload, so
            // the frame must be read from the stream into NextFrame.
            if (feNextFrame == null)
            {
                // An opaque black layer of the full sign size is added before any layer is read
                // from the stream.
                Bitmap bmBackground = new Bitmap(iSignSizeX,iSignSizeY);

                Graphics g = Graphics.FromImage(bmBackground);
                SolidBrush b = new SolidBrush(System.Drawing.Color.Black);
                g.FillRectangle(b, 0, 0 , iSignSizeX, iSignSizeY);
                g.Dispose();
                b.Dispose();

                NextFrame.AddLayer(bmBackground, "Background");

                // Reads frame iFrameToLoad; in this branch its result becomes the method's return
                // value.
                bSuccess =  LoadNextFrameV3Internal(
                    NextFrame,
                    bjpg, iFrameToLoad);

                //preload?
                if (iHeaderFrameNumber > iFrameToLoad + 1)
                {
                    // Runs only when a frame after iFrameToLoad exists, with iHeaderFrameNumber
                    // compared as a count: with 10 frames and iFrameToLoad 8, frame 9 is
                    // preloaded, while for iFrameToLoad 9 nothing is.
                    FrameEdit feNewFrame = new FrameEdit(iSignSizeX, iSignSizeY, bVirtualPixelEnabled);

                    // The preload frame gets its own black base layer, like NextFrame above.
                    Bitmap bmNewBackground = new Bitmap(iSignSizeX, iSignSizeY);

                    Graphics gnew = Graphics.FromImage(bmNewBackground);
                    SolidBrush bnew = new SolidBrush(System.Drawing.Color.Black);
                    gnew.FillRectangle(bnew, 0, 0, iSignSizeX, iSignSizeY);
                    gnew.Dispose();
                    bnew.Dispose();

                    feNewFrame.AddLayer(bmNewBackground, "Background");

                    bool bNewSuccess = false;
                    // Reads the following frame into feNewFrame straight after the current one, so
                    // the next call can take it from feNextFrame.
                    bNewSuccess = LoadNextFrameV3Internal(
                        feNewFrame,
                        bjpg, iFrameToLoad + 1);
                    
                    if (feCurrentFrame != null)
                    {
                        feCurrentFrame.Dispose();
                        feCurrentFrame = null;
                    }

                    // NextFrame becomes the current frame and the freshly read frame becomes
                    // feNextFrame for the next call.
                    feCurrentFrame = NextFrame;

                    if (feNextFrame != null)
                    {
                        feNextFrame.Dispose();
                        feNextFrame = null;
                    }

                    feNextFrame = feNewFrame;

                }
                else
                {
                    if (feCurrentFrame != null)
                    {
                        feCurrentFrame.Dispose();
                        feCurrentFrame = null;
                    }
                    // Last frame: nothing is preloaded and feNextFrame stays null, so the next
                    // call reads from the stream again.
                    feCurrentFrame = NextFrame;
                }


            }
            else
            {
                // A preload is held, so NextFrame is filled from it and only the frame after it is
                // read from the stream.
                if (iHeaderFrameNumber > iFrameToLoad + 1)
                {
                    FrameEdit feNewFrame = new FrameEdit(iSignSizeX, iSignSizeY, bVirtualPixelEnabled);

                    Bitmap bmNewBackground = new Bitmap(iSignSizeX, iSignSizeY);

                    Graphics gnew = Graphics.FromImage(bmNewBackground);
                    SolidBrush bnew = new SolidBrush(System.Drawing.Color.Black);
                    gnew.FillRectangle(bnew, 0, 0, iSignSizeX, iSignSizeY);
                    gnew.Dispose();
                    bnew.Dispose();

                    feNewFrame.AddLayer(bmNewBackground, "Background");

                    // In this branch bSuccess first reflects the new preload of frame iFrameToLoad
                    // + 1, not the frame being shown.
                    bSuccess = LoadNextFrameV3Internal(
                  feNewFrame,
                  bjpg, iFrameToLoad + 1);
                    //might be null

                    feCurrentFrame = NextFrame;
                    // The preloaded frame's content goes into NextFrame, which becomes current;
                    // the old current frame was already disposed when fePrevFrame was built.
                    feCurrentFrame.CopyPassiveToActive(feNextFrame);


                    // A failed preload drops the new frame and clears feNextFrame. The call still
                    // succeeds because the current frame came from the earlier preload, and the
                    // next call then takes the feNextFrame == null path and reads from the stream.
                    if (!bSuccess)
                    {
                        feNewFrame.Dispose();
                        feNewFrame = null;
                        feNextFrame = null;
                        bSuccess = true;
                    }
                    else
                    {
                        // The old preload has already been copied into NextFrame, so it is
                        // released before the new preload replaces it.
                        if (feNextFrame != null)
                        {
                            if (!feNextFrame.Disposed)
                            {
                                feNextFrame.Dispose();
                            }
                        }
                        feNextFrame = feNewFrame;
                    }

                    // LoadNextFrameV3Internal left iFrameNumber at iFrameToLoad + 1; the decrement
                    // brings it back to the frame now shown, for example from 6 back to 5 when
                    // frame 5 is loaded.
                    iFrameNumber -= 1;


                }
                else
                {
                    // Last frame reached with a preload in hand: the preload becomes the current
                    // frame, nothing new is read and the call always succeeds.
                    bSuccess = true;

                    if (feCurrentFrame != null)
                    {
                        feCurrentFrame.Dispose();
                        feCurrentFrame = null;
                    }
                    feCurrentFrame = NextFrame;
                    feCurrentFrame.CopyPassiveToActive(feNextFrame);

                    // Cleared so the next call reads from the stream instead of reusing a disposed
                    // preload.
                    feNextFrame.Dispose();
                    feNextFrame = null;

                }

            }

            //handle transitions
            Transition Transit = new Transition();
            Transition TempTrans = null;

            // Only a transition stored on the new current frame, set there by
            // LoadNextFrameV3Internal or LoadDirtyFrame, is applied.
            if (feCurrentFrame != null)
            {
                TempTrans = feCurrentFrame.GetTransition();
            }

            if (TempTrans != null)
            {
                Bitmap bmTemp = feCurrentFrame.GetFlattenedImageNoScaleNoLiveText(true);
                
                // SetFrameTransition receives the transition type and the first three parameter
                // values, so GetParameterValues must return at least three entries or an exception
                // is thrown.
                SetFrameTransition(TempTrans.GetTransitionType(), TempTrans.GetParameterValues()[0], TempTrans.GetParameterValues()[1],
               TempTrans.GetParameterValues()[2]);

                bmBackgroundCacheLocal.Dispose();
                bmBackgroundCacheLocal = null;

                bmTemp.Dispose();
                bmTemp = null;
            }
            else
            {
                bmBackgroundCacheLocal.Dispose();
                bmBackgroundCacheLocal = null;
            }


            return bSuccess;
        }

        /// <summary>
        /// Reads the frame numbered iCurrentFrameNumber again into NextFrame, discarding the
        /// current frame and any preload, and preloads the following frame when one exists. The
        /// steps follow LoadNextFrameV3, except that fePrevFrame is left untouched, so a transition
        /// on the reloaded frame captures whatever previous frame is still held.
        /// </summary>
        public bool ReloadCurrentFrame(
            FrameEdit NextFrame,
            bool bjpg)
        {
            bool bSuccess = false;
            Bitmap bmBackgroundCacheLocal = new Bitmap(bmBackgroundCache);

            if (feCurrentFrame != null)
            {
                if (!feCurrentFrame.Disposed)
                {
                    bmBackgroundCacheLocal.Dispose();
                    bmBackgroundCacheLocal = feCurrentFrame.GetFlattenedImageNoScaleNoLiveText(true);
                }
            }

            if (feCurrentFrame != null)
            {
                if (!feCurrentFrame.Disposed)
                {
                    feCurrentFrame.Dispose();
                }
            }

            // Dropping the preload means the frame is read again from the stream rather than taken
            // from an older preload.
            if (feNextFrame != null)
            {
                feNextFrame.Dispose();
                feNextFrame = null;
            }
            
            // feNextFrame was cleared just above, so this branch is always taken here.
            if (feNextFrame == null)
            {
                Bitmap bmBackground = new Bitmap(iSignSizeX, iSignSizeY);

                Graphics g = Graphics.FromImage(bmBackground);
                SolidBrush b = new SolidBrush(System.Drawing.Color.Black);
                g.FillRectangle(b, 0, 0, iSignSizeX, iSignSizeY);
                g.Dispose();
                b.Dispose();

                NextFrame.AddLayer(bmBackground, "Background");

                // Uses iCurrentFrameNumber, which LoadNextFrameV3 sets at its start.
                bSuccess = LoadNextFrameV3Internal(
                    NextFrame,
                    bjpg, iCurrentFrameNumber);

                //preload?
                if (iHeaderFrameNumber > iCurrentFrameNumber + 1)
                {
                    // As in LoadNextFrameV3, the following frame is preloaded only when the header
                    // count exceeds iCurrentFrameNumber + 1.
                    FrameEdit feNewFrame = new FrameEdit(iSignSizeX, iSignSizeY, bVirtualPixelEnabled);

                    Bitmap bmNewBackground = new Bitmap(iSignSizeX, iSignSizeY);

                    Graphics gnew = Graphics.FromImage(bmNewBackground);
                    SolidBrush bnew = new SolidBrush(System.Drawing.Color.Black);
                    gnew.FillRectangle(bnew, 0, 0, iSignSizeX, iSignSizeY);
                    gnew.Dispose();
                    bnew.Dispose();

                    feNewFrame.AddLayer(bmNewBackground, "Background");

                    bool bNewSuccess = false;
                    bNewSuccess = LoadNextFrameV3Internal(
                        feNewFrame,
                        bjpg, iCurrentFrameNumber + 1);

                    if (feCurrentFrame != null)
                    {
                        feCurrentFrame.Dispose();
                        feCurrentFrame = null;
                    }

                    // NextFrame replaces the current frame and the new preload becomes
                    // feNextFrame.
                    feCurrentFrame = NextFrame;

                    if (feNextFrame != null)
                    {
                        feNextFrame.Dispose();
                        feNextFrame = null;
                    }

                    feNextFrame = feNewFrame;

                }
                else
                {
                    if (feCurrentFrame != null)
                    {
                        feCurrentFrame.Dispose();
                        feCurrentFrame = null;
                    }
                    // No later frame exists, so feNextFrame stays null.
                    feCurrentFrame = NextFrame;
                }


            }
            else
            {
                if (iHeaderFrameNumber > iCurrentFrameNumber + 1)
                {
                    FrameEdit feNewFrame = new FrameEdit(iSignSizeX, iSignSizeY, bVirtualPixelEnabled);

                    Bitmap bmNewBackground = new Bitmap(iSignSizeX, iSignSizeY);

                    Graphics gnew = Graphics.FromImage(bmNewBackground);
                    SolidBrush bnew = new SolidBrush(System.Drawing.Color.Black);
                    gnew.FillRectangle(bnew, 0, 0, iSignSizeX, iSignSizeY);
                    gnew.Dispose();
                    bnew.Dispose();

                    feNewFrame.AddLayer(bmNewBackground, "Background");

                    bSuccess = LoadNextFrameV3Internal(
                  feNewFrame,
                  bjpg, iCurrentFrameNumber + 1);
                    //might be null

                    feCurrentFrame = NextFrame;
                    feCurrentFrame.CopyPassiveToActive(feNextFrame);


                    if (!bSuccess)
                    {
                        feNewFrame.Dispose();
                        feNewFrame = null;
                        feNextFrame = null;
                        bSuccess = true;
                    }
                    else
                    {
                        if (feNextFrame != null)
                        {
                            if (!feNextFrame.Disposed)
                            {
                                feNextFrame.Dispose();
                            }
                        }
                        feNextFrame = feNewFrame;
                    }

                    iFrameNumber -= 1;


                }
                else
                {
                    bSuccess = true;

                    if (feCurrentFrame != null)
                    {
                        feCurrentFrame.Dispose();
                        feCurrentFrame = null;
                    }
                    feCurrentFrame = NextFrame;
                    feCurrentFrame.CopyPassiveToActive(feNextFrame);

                    feNextFrame.Dispose();
                    feNextFrame = null;

                }

            }

            //handle transitions
            Transition Transit = new Transition();
            Transition TempTrans = null;

            if (feCurrentFrame != null)
            {
                // Same transition handling as LoadNextFrameV3: a transition stored on the reloaded
                // frame is passed on through SetFrameTransition.
                TempTrans = feCurrentFrame.GetTransition();
            }

            if (TempTrans != null)
            {
                Bitmap bmTemp = feCurrentFrame.GetFlattenedImageNoScaleNoLiveText(true);

                SetFrameTransition(TempTrans.GetTransitionType(), TempTrans.GetParameterValues()[0], TempTrans.GetParameterValues()[1],
               TempTrans.GetParameterValues()[2]);

                bmBackgroundCacheLocal.Dispose();
                bmBackgroundCacheLocal = null;

                bmTemp.Dispose();
                bmTemp = null;
            }
            else
            {
                bmBackgroundCacheLocal.Dispose();
                bmBackgroundCacheLocal = null;
            }


            return bSuccess;
        }

        /// <summary>
        /// Reads frame iFrameToLoad from trGlobal into NextFrame, then overlays its edited copy
        /// from the dirty cache, and returns true when either source added content. iFramePos
        /// remembers where each frame starts in the stream: a frame seen for the first time is read
        /// from the current stream position, which is then recorded, while a known frame is reached
        /// by seeking.
        /// </summary>
        bool LoadNextFrameV3Internal(
            FrameEdit NextFrame,
            bool bjpg,
            int iFrameToLoad)
        {
            // In this first block bSuccess set to true means the stream read below is skipped and
            // only LoadDirtyFrame runs.
            bool bSuccess = false;

            if (iFramePos != null)
            {
                if (iFrameToLoad < iFramePos.Length && iFrameToLoad > -1)
                {
                    // A position of 0 or less marks a frame whose start is not yet known; the
                    // stream's current position is recorded as its start, so the stream must
                    // already sit at that frame.
                    if (!(iFramePos[iFrameToLoad] > 0))
                    {
                        iFramePos[iFrameToLoad] = trGlobal.CurrentPosition();
                        // If the recorded position is still 0 or less, the stream read is skipped.
                        if (!(iFramePos[iFrameToLoad] > 0))
                            bSuccess = true;
                    }
                    else
                    {
                        // A known frame is reached by seeking, so frames can be loaded in any
                        // order once their start has been recorded.
                        trGlobal.SeekPosition(iFramePos[iFrameToLoad]);
                    }
                }
                else
                {
                    // An index outside iFramePos, or no iFramePos at all, also skips the stream
                    // read.
                    bSuccess = true;
                }
            }
            else
            {
                bSuccess = true;
            }


            bool bLoadedLayer = false;

            if (!bSuccess)
            {
                // A frame number at or past the header count rewinds the stream and resets the
                // frame and selection counters before the tags are read.
                if (iFrameToLoad >= iHeaderFrameNumber)
                {
                    SeekStart();
                    iFrameNumber = 0;
                    iSelectedFrame = 0;
                }

                iFrameNumber = iFrameToLoad;

                object[] tgOut;
                object[] oTrans = null;

                bool bDone = false;
                string calctype = "";
                bool bInFrame = false;
                Color colorBackGround = Color.Black;

                // Reads tags until the closing "/frame" tag or the end of the stream; tags before
                // the opening "frame" tag are passed over, so the first frame reached from the
                // current position is the one read.
                while (!bDone && !calctype.Equals("/frame"))
                {
                    // The tag reader is locked for each single read, not for the whole frame.
                    lock (trGlobal)
                    {
                        tgOut = trGlobal.ReturnNextTag();
                    }

                    if (tgOut != null)
                    {
                        // calctype holds the latest tag name so the loop condition can stop on
                        // "/frame".
                        calctype = (string)tgOut[0];
                        if (bInFrame)
                        {
                            if (tgOut != null)
                            {


                                // Each layer tag hands the stream to a layer loader, which reads
                                // that layer's tags. bLoadedLayer follows the most recent layer,
                                // so a failed later layer clears an earlier success unless a
                                // following tag sets it again.
                                if (((string)tgOut[0]).Equals("layer"))
                                {
                                    bool bSuccessLayer = false;
                                    bLoadedLayer = true;
                                    if (bjpg)
                                    {
                                        bSuccessLayer =LoadLayerJPG(NextFrame);
                                    }
                                    else
                                    {
                                        bSuccessLayer = LoadLayer(NextFrame);
                                    }

                                    if (!bSuccessLayer)
                                    {
                                        bLoadedLayer = false;
                                    }

                                }
                                else if (((string)tgOut[0]).Equals("frameid"))
                                {
                                    // A frame id that is not an integer throws out of this method,
                                    // because this conversion is not guarded.
                                    NextFrame.SetFrameID(Convert.ToInt32((string)tgOut[1]));
                                }
                                else if (((string)tgOut[0]).Equals("transition"))
                                {
                                    // LoadTransition reads the nested tags up to "/transition";
                                    // the transition itself is built only after the whole frame is
                                    // read.
                                    oTrans = LoadTransition(trGlobal);
                                }
                                else if (((string)tgOut[0]).Equals("hold"))
                                {
                                    try
                                    {
                                        // A hold value that cannot be converted falls back to
                                        // 2000.
                                        NextFrame.SetFrameHoldTime(Convert.ToInt32((string)tgOut[1]));                                       
                                    }
                                    catch (Exception e)
                                    {
                                        NextFrame.SetFrameHoldTime(2000);
                                    }

                                }
                                else if (((string)tgOut[0]).Equals("backgroundcolor"))
                                {
                                    try
                                    {
                                        string UintAsString = (string)tgOut[1];
                                        // The colour is stored as an unsigned decimal ARGB value,
                                        // and the cast to int keeps its bits in the default
                                        // unchecked context, so "4294901760" (0xFFFF0000) becomes
                                        // an opaque red Color.
                                        uint uintColor = Convert.ToUInt32(UintAsString);
                                        int iColor = (int)uintColor;
                                        colorBackGround = Color.FromArgb(iColor);

                                        NextFrame.SetBackgroundColor(colorBackGround);

                                        // A background colour alone counts as loaded content, so a
                                        // frame with no layers can still succeed.
                                        bLoadedLayer = true;
                                    }
                                    catch (Exception e)
                                    {
                                        // On a bad value only the local colour is reset;
                                        // NextFrame's background colour is not set.
                                        colorBackGround = Color.Black;
                                    }


                                }




                            }
                            else
                            {
                                bDone = true;

                                bLoadedLayer = false;
                            }
                        }
                        else
                        {
                            if (tgOut != null)
                            {
                                if (((string)tgOut[0]).Equals("frame"))
                                {
                                    bInFrame = true;
                                }
                            }
                            else
                            {
                                bDone = true;

                                bLoadedLayer = false;
                            }

                        }


                    }
                    else
                    {
                        bLoadedLayer = false;
                        bDone = true;
                    }

                }

                if (bLoadedLayer)
                {
                    // A selection of -1 is moved to the first frame once content has loaded.
                    if (iSelectedFrame == -1)
                    {
                        iSelectedFrame = 0;
                    }



                }

                if (oTrans != null)
                {
                    // LoadTransition returns either null or four entries: the type, then the three
                    // parameters.
                    if (oTrans.Length >= 4)
                    {
                        Bitmap bmTemp = NextFrame.GetFlattenedImageNoScaleNoLiveText(true);

                        Transition tranNew = new Transition();
                        // Parameters missing from the stream arrive here as -1.
                        tranNew.CreateTransition((string)oTrans[0], new Size(iSignSizeX, iSignSizeY), (int)oTrans[1], (int)oTrans[2], (int)oTrans[3]);

                        // The previous frame is flattened now and kept in
                        // bmPrevFrameTransitionHold, after any earlier hold image is disposed.
                        // LoadNextFrameV3 builds fePrevFrame before calling here, so this captures
                        // the frame being left.
                        if (fePrevFrame != null)
                        {
                            if (bmPrevFrameTransitionHold != null)
                            {
                                bmPrevFrameTransitionHold.Dispose();
                                bmPrevFrameTransitionHold = null;
                            }

                            bmPrevFrameTransitionHold = fePrevFrame.GetFlattenedImageNoScaleNoLiveText(true);
                        }

                        NextFrame.SetTransition(tranNew);

                        bmTemp.Dispose();
                        bmTemp = null;
                    }
                }
            }

            bool bLoadedLayerDirty = false;

            // The dirty cache is checked even when the stream read was skipped, and its frame tag
            // clears NextFrame's layers, so edited layers replace the ones just loaded.
            bLoadedLayerDirty = LoadDirtyFrame(NextFrame, bjpg, iFrameToLoad);
            // iFrameNumber ends at iFrameToLoad whichever path ran.
            iFrameNumber = iFrameToLoad;

            // The result is true if either the stream or the dirty cache added content.
            if (!bLoadedLayer && bLoadedLayerDirty)
            {
                bLoadedLayer = true;
            }

            return bLoadedLayer;
        }

        /// <summary>
        /// Reads one transition's tags from tgLoader until "/transition" or the end of the stream
        /// and returns type, param1, param2 and param3, or null when no type tag was seen.
        /// Parameters that never appear stay -1, and a parameter that is not an integer throws out
        /// of the method.
        /// </summary>
        object[] LoadTransition(TagReader tgLoader)
        {
            object[] tgOut = null;

            object[] tgReturn = null;

            string calctype = "";

            string sType = null;

            int iParam1 = -1;
            int iParam2 = -1;
            int iParam3 = -1;

            bool bDone = false;
            

            while (!bDone)
            {
                tgOut = tgLoader.ReturnNextTag();

                if (tgOut != null)
                {
                    calctype = (string)tgOut[0];
                    if (tgOut != null)
                    {


                        // Tags other than these are passed over.
                        if (((string)tgOut[0]).Equals("type"))
                        {
                            sType = (string)tgOut[1];

                        }
                        else if (calctype.Equals("param1"))
                        {
                            iParam1 = Convert.ToInt32((string)tgOut[1]);
                        }
                        else if (calctype.Equals("param2"))
                        {
                            iParam2 = Convert.ToInt32((string)tgOut[1]);
                        }
                        else if (calctype.Equals("param3"))
                        {
                            iParam3 = Convert.ToInt32((string)tgOut[1]);
                        }
                        else if (calctype.Equals("/transition"))
                        {
                            bDone = true;
                        }




                    }
                }
                else
                {
                    bDone = true;
                }

            }

            // Without a type the parameters are discarded, so the caller builds no transition.
            if (sType != null)
            {

                tgReturn = new object[4];
                tgReturn[0] = sType;
                tgReturn[1] = iParam1;
                tgReturn[2] = iParam2;
                tgReturn[3] = iParam3;



            }

            return tgReturn;
        }

        /// <summary>
        /// Overlays the edited copy of frame iFrameLoad, kept in tgDirtyCache at the position
        /// recorded in iFrameEditPos, onto NextFrame. Returns true only when at least one layer was
        /// read and the closing "/frame" tag was reached; a frame with no recorded position leaves
        /// NextFrame unchanged.
        /// </summary>
        public bool LoadDirtyFrame(FrameEdit NextFrame, bool bjpg, int iFrameLoad)
        {
            bool bLoadedLayer = false;

            bool bSuccess = false;

            bool bDone = false;

            if (iFrameEditPos != null)
            {
                if (!(iFrameLoad < iFrameEditPos.Length))
                {
                    // The table grows to the larger of double its length and iFrameLoad + 1, for
                    // example from 40 to 101 entries when frame 100 is asked for, so the index
                    // below is in range for any non-negative frame number.
                    Array.Resize(ref iFrameEditPos, Math.Max(iFrameEditPos.Length * 2, iFrameLoad + 1));
                }
            }
            else
            {
                // A new table holds at least 40 entries, all 0, meaning no edited copy is recorded
                // yet.
                iFrameEditPos = new long[Math.Max(40, iFrameLoad + 1)];
            }

            int colorAsInt;
            Color colorBackGround;
            object[] tgOut;
            object[] oTrans = null;

            if (iFrameEditPos != null)
            {
                // A position of 0 or less means the frame has no edited copy.
                if (iFrameEditPos[iFrameLoad] > 0)
                {
                    tgDirtyCache.SeekPosition(iFrameEditPos[iFrameLoad]);

                    string calctype = "";

                    bSuccess = false;

                    while (!bDone && !calctype.Equals("/frame"))
                    {
                        tgOut = tgDirtyCache.ReturnNextTag();

                        if (tgOut != null)
                        {
                            calctype = (string)tgOut[0];
                            // Here bSuccess means the opening "frame" tag has been seen.
                            if (bSuccess)
                            {
                                if (tgOut != null)
                                {
                                    if (((string)tgOut[0]).Equals("layer"))
                                    {

                                        // The cache is always written by SaveDirtyFrameJPGCached,
                                        // so its layers are read in that form whatever bjpg says.
                                        LoadLayerJPG(NextFrame, tgDirtyCache);

                                        bLoadedLayer = true;

                                    }
                                    else if (((string)tgOut[0]).Equals("hold"))
                                    {
                                        try
                                        {
                                            // Same fallback of 2000 as the main loader.
                                            NextFrame.SetFrameHoldTime(Convert.ToInt32((string)tgOut[1]));
                                        }
                                        catch (Exception e)
                                        {
                                            NextFrame.SetFrameHoldTime(2000);
                                        }

                                    }
                                    else if (((string)tgOut[0]).Equals("backgroundcolor"))
                                    {
                                        try
                                        {
                                            // Same unsigned-to-int ARGB handling as in
                                            // LoadNextFrameV3Internal, but here a background
                                            // colour does not count as loaded content.
                                            string UintAsString = (string)tgOut[1];

                                            uint uintColor = Convert.ToUInt32(UintAsString);

                                            colorAsInt = (int)uintColor;

                                            colorBackGround = Color.FromArgb(colorAsInt);

                                            NextFrame.SetBackgroundColor(colorBackGround);
                                        }
                                        catch (Exception e)
                                        {
                                            colorBackGround = Color.Black;
                                        }


                                    }
                                    else if (((string)tgOut[0]).Equals("transition"))
                                    {
                                        oTrans = LoadTransition(tgDirtyCache);
                                    }



                                }
                                else
                                {
                                    bDone = true;

                                    bLoadedLayer = false;
                                }
                            }
                            else
                            {
                                if (tgOut != null)
                                {
                                    if (((string)tgOut[0]).Equals("frame"))
                                    {
                                        // On the opening frame tag every layer already in
                                        // NextFrame, including any read from the main stream, is
                                        // deleted, and a copy of bmBackgroundCache becomes the new
                                        // first layer, so the edited copy replaces the frame's
                                        // layers.
                                        bSuccess = true;



                                        while (NextFrame.GetLayerNum() > 0)
                                        {
                                            NextFrame.DeleteLayer();
                                        }

                                        Bitmap bmBackground = new Bitmap(bmBackgroundCache);

                                        NextFrame.AddLayer(bmBackground, "Background");
                                    }
                                }
                                else
                                {
                                    bDone = true;

                                    bLoadedLayer = false;
                                }
                            }


                        }
                        else
                        {
                            bLoadedLayer = false;
                            bDone = true;
                        }

                    }

                    if (bLoadedLayer)
                    {
                        if (iSelectedFrame == -1)
                        {
                            iSelectedFrame = 0;
                        }



                    }
                }
            }

            if (oTrans != null)
            {
                if (oTrans.Length >= 4)
                {
                    Bitmap bmTemp = NextFrame.GetFlattenedImageNoScaleNoLiveText(false);

                    Transition tranNew = new Transition();
                    // A transition read from the edited copy is set on NextFrame the same way as
                    // in LoadNextFrameV3Internal, but no previous-frame hold image is captured.
                    tranNew.CreateTransition((string)oTrans[0], new Size(iSignSizeX, iSignSizeY), (int)oTrans[1], (int)oTrans[2], (int)oTrans[3]);
                    NextFrame.SetTransition(tranNew);

                    bmTemp.Dispose();
                    bmTemp = null;
                }
            }


            return bLoadedLayer;



        }

        /// <summary>
        /// Reads the next frame from trGlobal's current position into NextFrame and makes it
        /// current, with no seek, preload, dirty overlay or transition handling, and the old
        /// current frame is not disposed. Returns true when a layer tag was handled and the closing
        /// "/frame" tag was reached.
        /// </summary>
        public bool LoadNextFrameV2(FrameEdit NextFrame, bool bjpg)
        {
          
                feCurrentFrame = NextFrame;

                // The frame counter advances by one on each call, before the read and whatever its
                // outcome.
                iFrameNumber++;

                //add background

                feCurrentFrame = NextFrame;

                // An empty sign-size bitmap, fully transparent as a new Bitmap is, is added as the
                // base layer.
                feCurrentFrame.AddLayer(new Bitmap(iSignSizeX, iSignSizeY), "background");




                bool bLoadedLayer = false;

                bool bDone = false;

                object[] tgOut;

                string calctype = "";

                bool bInFrame;

                bInFrame = false;


                // Same tag loop as LoadNextFrameV3Internal, but without locking trGlobal; inside
                // the frame only layer and frameid tags are handled.
                while (!bDone && !calctype.Equals("/frame"))
                {
                    tgOut = trGlobal.ReturnNextTag();

                    if (tgOut != null)
                    {
                        calctype = (string)tgOut[0];
                        if (bInFrame)
                        {
                            if (tgOut != null)
                            {


                                if (((string)tgOut[0]).Equals("layer"))
                                {

                                    if (bjpg)
                                    {
                                        LoadLayerJPG(NextFrame);
                                    }
                                    else
                                    {
                                        LoadLayer(NextFrame);
                                    }
                                    // Any layer tag counts as loaded, whatever the layer loader
                                    // returns.
                                    bLoadedLayer = true;

                                }
                                else if (((string)tgOut[0]).Equals("frameid"))
                                {
                                    NextFrame.SetFrameID(Convert.ToInt32((string)tgOut[1]));
                                }



                            }
                            else
                            {
                                bDone = true;

                                bLoadedLayer = false;
                            }
                        }
                        else
                        {
                            if (tgOut != null)
                            {
                                if (((string)tgOut[0]).Equals("frame"))
                                {
                                    bInFrame = true;
                                }
                            }
                            else
                            {
                                bDone = true;

                                bLoadedLayer = false;
                            }

                        }


                    }
                    else
                    {
                        bLoadedLayer = false;
                        bDone = true;
                    }

                }

                if (bLoadedLayer)
                {
                    if (iSelectedFrame == -1)
                    {
                        iSelectedFrame = 0;
                    }



                }



                return bLoadedLayer;
            
        }

        /// <summary>
        /// Reads the next frame from trGlobal's current position into NextFrame using VP layers and
        /// makes it the current frame. Returns the result of the last layer read, or false when the
        /// stream ends before the closing "/frame" tag.
        /// </summary>
        public bool LoadNextFrameVP(FrameEdit NextFrame)
        {
            // The hold time defaults to 1000 for frames without a hold tag.
            iFrameHoldTime = 1000;

            iFrameNumber = iFrameNumber + 1;

            // Disposes the previous current frame before NextFrame takes its place and is filled
            // by the loop below.
            if (feCurrentFrame != null)
            {
                feCurrentFrame.Dispose();
            }
            //add background

            feCurrentFrame = NextFrame;

            bool bLoadedLayer = false;

            bool bDone = false;

            object[] tgOut;

            string calctype = "";

            bool bInFrame;

            bInFrame = false;

            Color colorBackGround = Color.Black;

            while (!bDone && !calctype.Equals("/frame"))
            {
                tgOut = trGlobal.ReturnNextTag();

                if (tgOut != null)
                {
                    calctype = (string)tgOut[0];
                    if (bInFrame)
                    {
                        if (tgOut != null)
                        {


                            if (((string)tgOut[0]).Equals("layer"))
                            {

                                // Each layer overwrites bLoadedLayer, so the result follows the
                                // last layer loaded.
                                bLoadedLayer = LoadLayerVP(NextFrame);
                              
                            }
                            else if (calctype.Equals("hold"))
                            {
                                try
                                {
                                    // A hold value that cannot be converted sets iFrameHoldTime to
                                    // 41 but leaves NextFrame's hold time as it was.
                                    iFrameHoldTime = Convert.ToInt32(tgOut[1]);
                                    NextFrame.SetFrameHoldTime(iFrameHoldTime);
                                }
                                catch (Exception e)
                                {
                                    iFrameHoldTime = 41;
                                }
                            }
                            else if (((string)tgOut[0]).Equals("backgroundcolor"))
                            {
                                try
                                {
                                    string UintAsString = (string)tgOut[1];

                                    uint uintColor = Convert.ToUInt32(UintAsString);

                                    int colorAsInt = (int)uintColor;

                                    colorBackGround = Color.FromArgb(colorAsInt);

                                    
                                        // A sign-size VPBitmap is filled pixel by pixel with the
                                        // colour and added as a layer named "background", at the
                                        // point in the tag order where the colour tag appears.
                                        VPBitmap bmNewLayer = new VPBitmap(iSignSizeX, iSignSizeY);

                                        for (int i = 0; i < iSignSizeY; i++)
                                        {
                                            for (int j = 0; j < iSignSizeX; j++)
                                            {
                                                bmNewLayer.SetPixel(j, i, colorBackGround);
                                            }
                                        } 
                                        NextFrame.AddLayer(bmNewLayer, "background");
                                   
                                }
                                catch (Exception e)
                                {
                                    colorBackGround = Color.Black;
                                }


                            }



                        }
                        else
                        {
                            bDone = true;

                            bLoadedLayer = false;
                        }
                    }
                    else
                    {
                        if (tgOut != null)
                        {
                            if (((string)tgOut[0]).Equals("frame"))
                            {
                                bInFrame = true;
                            }
                        }
                        else
                        {
                            bDone = true;

                            bLoadedLayer = false;
                        }

                    }


                }
                else
                {
                    bLoadedLayer = false;
                    bDone = true;
                }

            }

            if (bLoadedLayer)
            {
                if (iSelectedFrame == -1)
                {
                    iSelectedFrame = 0;
                }



            }

            return bLoadedLayer;
        }

        /// <summary>
        /// Reads one layer's tags from trGlobal up to "/layer" and adds it to CurrentFrame. Text
        /// layers are rebuilt from name, font and colour, and image layers from raw RGBA bytes.
        /// Returns false on a parse error, at the end of the stream, or when no layer is added.
        /// </summary>
        private bool LoadLayer(FrameEdit CurrentFrame)
        {
            object[] tgOut;

            // Stays null unless a data tag is read, and a layer is only built when it is set.
            byte[] fRawImage = null;

            // The position defaults to 0,0 when no x or y tag is present.
            int iCurrentXPos = 0;

            int iCurrentYPos = 0;

            int iWidth = 0;

            int iHeight = 0;


            string sName = "";

            bool bDone = false;


            string temp;
            bool bSuccess = false;


            bool bTextLayer = false;

            Font fnCurrent;


            // Font settings are kept as strings until the closing tag, where they are converted.
            string sFont = "";
            string sBold = "";
            string sItalics = "";
            string sUnderline = "";
            string sFontSize = "";
            string sColor = "";






            // Reads tag by tag. A conversion error ends the loop with false and leaves the rest of
            // this layer's tags, including "/layer", unread in the stream.
            while (!bDone)
            {

                tgOut = trGlobal.ReturnNextTag();

                if (tgOut != null)
                {
                    temp = (string)tgOut[0];

                    if (((string)tgOut[0]).Equals("data"))
                    {
                        // The data value is a byte array, not a string.
                        fRawImage = (byte[])tgOut[1];
                    }
                    else if (((string)tgOut[0]).Equals("x"))
                    {
                        try
                        {
                            iCurrentXPos = Convert.ToInt32((string)tgOut[1]);
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }

                    }
                    else if (((string)tgOut[0]).Equals("y"))
                    {
                        try
                        {
                            iCurrentYPos = Convert.ToInt32((string)tgOut[1]);
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }
                    }
                    else if (((string)tgOut[0]).Equals("width"))
                    {
                        try
                        {
                            iWidth = Convert.ToInt32((string)tgOut[1]);
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }

                    }
                    else if (((string)tgOut[0]).Equals("height"))
                    {
                        try
                        {
                            iHeight = Convert.ToInt32((string)tgOut[1]);
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }

                    }
                    else if (((string)tgOut[0]).Equals("name"))
                    {
                        try
                        {
                            sName = (string)tgOut[1];
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }
                    }
                    else if (((string)tgOut[0]).Equals("layertype"))
                    {
                        try
                        {
                            string sType = (string)tgOut[1];
                            // TimeOrText decides from the layer type whether the layer is rebuilt
                            // as text.
                            if (TimeOrText(sType))
                            {
                                bTextLayer = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }


                    }
                    else if (((string)tgOut[0]).Equals("font"))
                    {
                        try
                        {
                            sFont = (string)tgOut[1];
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }
                    }
                    else if (((string)tgOut[0]).Equals("bold"))
                    {
                        string temp2 = (string)tgOut[1];
                        // Only the exact value "true" turns a style on; any other value leaves it
                        // off.
                        if (temp2.Equals("true"))
                        {
                            sBold = "true";
                        }
                    }
                    else if (((string)tgOut[0]).Equals("italics"))
                    {
                        string temp2 = (string)tgOut[1];
                        if (temp2.Equals("true"))
                        {
                            sItalics = "true";
                        }
                    }
                    else if (((string)tgOut[0]).Equals("underline"))
                    {
                        string temp2 = (string)tgOut[1];
                        if (temp2.Equals("true"))
                        {
                            sUnderline = "true";
                        }
                    }
                    else if (((string)tgOut[0]).Equals("fontsize"))
                    {
                        try
                        {
                            sFontSize = (string)tgOut[1];
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }
                    }
                    else if (((string)tgOut[0]).Equals("color"))
                    {
                        try
                        {
                            sColor = (string)tgOut[1];
                        }
                        catch (Exception e)
                        {
                            bDone = true;
                            bSuccess = false;
                        }

                    }
                    else if (((string)tgOut[0]).Equals("/layer"))
                    {



                        // A layer with no "data" tag is not added.
                        if (fRawImage != null)
                        {
                            // A text layer is rebuilt from its properties: an empty bitmap of the
                            // stored size becomes the text layer, and the colour is parsed from an
                            // unsigned ARGB value the same way as background colours.
                            if (bTextLayer)
                            {
                                Bitmap bmReal = new Bitmap(iWidth, iHeight);

                                uint uintColor = Convert.ToUInt32(sColor);
                                int iRed = (int)uintColor;
                                fnCurrent = GetFont(sFont, sBold.Equals("true"), sItalics.Equals("true"), sUnderline.Equals("true"), (float)Convert.ToDouble(sFontSize));

                                Color colorOfText = Color.FromArgb(iRed);
                                CurrentFrame.AddTextLayer(bmReal);

                               
                                    // Every entry of ftAllTables that accepts this font, style and
                                    // size is passed, in order, to SetFontTable for the newly
                                    // added layer, each time as a new FontTable built from that
                                    // entry.
                                    for (int iFtTables = 0; iFtTables < ftAllTables.Length; iFtTables++)
                                    {
                                        if (ftAllTables[iFtTables].IsCompatible(sFont, sBold.Equals("true"), sItalics.Equals("true"), sUnderline.Equals("true"), (float)Convert.ToDouble(sFontSize)))
                                        {
                                            CurrentFrame.SetFontTable(new FontTable(ftAllTables[iFtTables]), CurrentFrame.GetLayerNum() - 1);
                                        }
                                    }
                                

                                // The new text layer is selected so AddText and UpdateSize apply
                                // to it.
                                CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                CurrentFrame.AddText(sName, colorOfText);

                                CurrentFrame.UpdateSize(iWidth, iHeight);

                                bDone = true;
                                bSuccess = true;
                            }


                            //--check size
                            if (fRawImage.Length == iWidth * iHeight * 4)
                            {
                                //--rawload to image
                                Bitmap bmLayerToAdd = new Bitmap(iWidth, iHeight);

                                // Pixel data must hold exactly four bytes per pixel, for example
                                // 160 bytes for a 10 by 4 layer; each group of four is read as
                                // alpha, red, green and blue, and rows are filled from top to
                                // bottom.
                                int iCurrentX = 0;
                                int iCurrentY = 0;
                                int iCountRaw = 0;
                                while (iCurrentY < iHeight)
                                {

                                    while (iCurrentX < iWidth)
                                    {
                                        if (!bTextLayer)
                                        {
                                            bmLayerToAdd.SetPixel(iCurrentX, iCurrentY, Color.FromArgb(fRawImage[iCountRaw], fRawImage[iCountRaw + 1], fRawImage[iCountRaw + 2], fRawImage[iCountRaw + 3]));
                                        }
                                        else
                                        {
                                            bmLayerToAdd.SetPixel(iCurrentX, iCurrentY, Color.FromArgb(100, Color.White));
                                        }

                                        iCountRaw = iCountRaw + 4;

                                        iCurrentX++;
                                    }
                                    iCurrentX = 0;
                                    iCurrentY++;
                                }

                                // Only image layers are added here; for a text layer the calls
                                // below act on the text layer added above, so its position is
                                // applied only when its data length also matches.
                                if (!bTextLayer)
                                {
                                    CurrentFrame.AddLayer(bmLayerToAdd, sName);
                                }


                                CurrentFrame.SetSelectedLayer(CurrentFrame.GetLayerNum() - 1);
                                CurrentFrame.UpdateSize(iWidth, iHeight);
                                // The layer is moved to its stored x and y after it has been
                                // sized.
                                CurrentFrame.MoveSelectedlayer(iCurrentXPos, iCurrentYPos);


                                bDone = true;
                                bSuccess = true;
                            }

                        }
                        // Any "/layer" tag ends the loop; bSuccess stays false when no data tag
                        // came or when an image layer's data size did not match.
                        bDone = true;

                    }




                }
                else
                {
                    // Reaching the end of the stream before "/layer" ends the load with false.
                    bDone = true;
                    bSuccess = false;

                }
            }

            return bSuccess;

        }

    }

}
