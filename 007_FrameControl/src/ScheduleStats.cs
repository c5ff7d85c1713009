using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace FrameControl
{
    /// <summary>
    /// This Class is responsible for displaying the frame stats recorded for each message.
    /// </summary>
    public class ScheduleStats
    {
        // Global Variables:
        private BufferedGraphics grafx = null;                  // draw the graphics buffer
        private BufferedGraphicsContext context = null;         // draw the buffer context
        private Graphics gRender = null;                        // drawing area
        private Graphics grOutput = null;                       // graphics form

        private Bitmap bmTexture = null;                        // Keeps track of the old texture
        private Bitmap bmBackground = null;                     // Keeps track of the old Background

        private Bitmap bmBuffered = null;                       // Buffer for a bitmap of the window
        private Bitmap bmQuickBuffered = null;                  // Buffer for a bitmap of the window

        

        private Form fParent = null;                            // parent form

        private String sWorkingDirectory;                       // Backthread's Current working directory
        private String sHomeDirectory;                          // Path to application

        private int iWidth;                                     // Width of scrolling window
        private int iHeight;                                    // Height of scrolling window

        private int ScreenX;                                    // Total width of all the connected screens
        private int ScreenY;                                    // Total height of all the connected screens

        private List<StatBar> sbStats;                            // Stats

        private int iSelected;                                  // stat Selection
        private bool bDragDrop;                                 // Animation is currently occuring
        private bool bDoubleClick;                              // Toggles true if a double click is active

        private Cursor crCurrent;                               // current cursor

        private Boolean bGlobalRenderingAnimation;              // tells everyone we are doing an animation
        private Boolean bRenderActive;                          // Tells everyone we are Rendering a frame at the moment.
        private Boolean bRenderingAnimation;                    // Tells everyone we are Rendering an animation frame at the moment

        System.Threading.Timer tTimerAnimation;                 // Animation Timer for Backthread Status Rendering
        private int iTimerIteration;                            // Animation Iteration Number
        private int iNewSelected;                               // Selection Change for the animation procedure

        /// <summary>
        /// Constructor for the Class
        /// </summary>
        /// <param name="NewContext">Content Buffer associated with this instance</param>
        /// <param name="gNewRender">Rendering Output</param>
        /// <param name="fNewParent">Graphics Parent</param>
        /// <param name="sNewWorkingDirectory">Working Directory</param>
        /// <param name="sNewHomeDirectory">Home Directory</param>
        public ScheduleStats(BufferedGraphicsContext NewContext, Graphics gNewRender, Form fNewParent, String sNewWorkingDirectory, String sNewHomeDirectory)
        {
            fParent = fNewParent;
            Screen[] sc;
            sc = Screen.AllScreens;
            ScreenX = 0; ScreenY = 0;
            for (int i = 0; i < sc.Length; i++)
            {
                ScreenX = ScreenX + sc[i].Bounds.Width;
                ScreenY = ScreenY + sc[i].Bounds.Height;
            }
            grOutput = gNewRender;
            context = NewContext;
            // The back buffer is sized to the summed width and height of all screens, so a window
            // stretched over several monitors still fits. For example, two 1920x1080 screens give
            // a 3840x2160 buffer.
            context.MaximumBuffer = new Size(ScreenX, ScreenY);
            // The buffer is first filled grey so RenderFast has something to show before the first
            // DrawWindow.
            grafx = context.Allocate(fNewParent.CreateGraphics(), new Rectangle(0, 0, ScreenX, ScreenY));
            Brush myBrush = new SolidBrush(Color.DimGray);
            grafx.Graphics.FillRectangle(myBrush, new Rectangle(0, 0, ScreenX, ScreenY));
            myBrush.Dispose();
            bmBuffered = new Bitmap(ScreenX, ScreenY);                      // initialize the bitmap with the size we want to use
            gRender = Graphics.FromImage(bmBuffered);
            bmQuickBuffered = new Bitmap(bmBuffered);

            fParent = fNewParent;
            sWorkingDirectory = sNewWorkingDirectory;
            sHomeDirectory = sNewHomeDirectory;

            sbStats = new List<StatBar>();

            iSelected = -1;
            iNewSelected = -1;

            crCurrent = Cursors.Arrow;
            bDragDrop = false;
            bDoubleClick = false;

            bGlobalRenderingAnimation = false;


            bRenderActive = false;
            bRenderingAnimation = false;
            iTimerIteration = 0;

            tTimerAnimation = new System.Threading.Timer(new System.Threading.TimerCallback(TimerTickAnimation));

            CreateStatBars();

        }// Constructor end

        /// <summary>
        /// Another Constructor for the Class
        /// </summary>
        /// <param name="NewContext">Content Buffer associated with this instance</param>
        /// <param name="gNewRender">Rendering Output</param>
        /// <param name="fNewParent">Graphics Parent</param>
        /// <param name="sNewWorkingDirectory">Working Directory</param>
        /// <param name="sNewHomeDirectory">Home Directory</param>
        /// <param name="iLastSelected">Last Selected Message Stat</param>
        public ScheduleStats(BufferedGraphicsContext NewContext, Graphics gNewRender, Form fNewParent, String sNewWorkingDirectory, String sNewHomeDirectory, int iLastSelected)
        {
            fParent = fNewParent;
            Screen[] sc;
            sc = Screen.AllScreens;
            ScreenX = 0; ScreenY = 0;
            for (int i = 0; i < sc.Length; i++)
            {
                ScreenX = ScreenX + sc[i].Bounds.Width;
                ScreenY = ScreenY + sc[i].Bounds.Height;
            }
            grOutput = gNewRender;
            context = NewContext;
            context.MaximumBuffer = new Size(ScreenX, ScreenY);
            grafx = context.Allocate(fNewParent.CreateGraphics(), new Rectangle(0, 0, ScreenX, ScreenY));
            Brush myBrush = new SolidBrush(Color.DimGray);
            grafx.Graphics.FillRectangle(myBrush, new Rectangle(0, 0, ScreenX, ScreenY));
            myBrush.Dispose();
            bmBuffered = new Bitmap(ScreenX, ScreenY);                      // initialize the bitmap with the size we want to use
            gRender = Graphics.FromImage(bmBuffered);
            bmQuickBuffered = new Bitmap(bmBuffered);

            fParent = fNewParent;
            sWorkingDirectory = sNewWorkingDirectory;
            sHomeDirectory = sNewHomeDirectory;

            sbStats = new List<StatBar>();

            iSelected = iLastSelected;

            crCurrent = Cursors.Arrow;
            bDragDrop = false;
            bDoubleClick = false;

            bGlobalRenderingAnimation = false;


            bRenderActive = false;
            bRenderingAnimation = false;
            iTimerIteration = 0;

            tTimerAnimation = new System.Threading.Timer(new System.Threading.TimerCallback(TimerTickAnimation));

            CreateStatBars();

        }// Constructor end

        private void CreateStatBars()
        {
            try
            {
                // Every *.cfg file in the stats folder becomes one bar, in the order the folder
                // listing returns; any exception from the listing or loading is swallowed, so a
                // missing folder just leaves the list empty.
                String[] sFiles = Directory.GetFiles(sWorkingDirectory + @"\stats", "*.cfg");
                for (int i = 0; i < sFiles.Length; i++)
                {
                    LoadStatFile(sFiles[i], null);
                }
            }
            catch
            {
            }

            // Exactly one loaded bar starts open: the remembered index if it is still in range
            // (for example after a restart with fewer files), otherwise the first bar.
            if (sbStats.Count > 0)
            {
                if (iSelected >= 0 && iSelected < sbStats.Count)
                {
                    sbStats[iSelected].Check(true);
                }
                else
                {
                    sbStats[0].Check(true);
                }
            }

            // The message information bar is always appended last, after the open bar is chosen;
            // UpdateMessage relies on it being the final entry in the list.
            sbStats.Add(new StatBar("Message Information"));
            // Reset after use so the next click compares against the bar found checked at click
            // time, not the constructor argument.
            iSelected = -1;

        }// CreateStatBars end

        /// <summary>
        /// This function places the Bitmap in the rendering buffer
        /// and puts the buffer to the output device
        /// </summary>
        /// <param name="bmRender">Bitmap to Render</param>
        private void Render(Bitmap bmRender)
        {
            bRenderActive = true;
            // During an animation the timer thread owns the screen, so ordinary renders are
            // skipped and cannot overwrite animation frames.
            if (!bGlobalRenderingAnimation)
            {
                if (bmQuickBuffered != null)
                {
                    bmQuickBuffered.Dispose();
                }

                // A copy of the last frame is kept so RenderFast can repaint (for example on
                // expose) without redrawing the bars.
                bmQuickBuffered = new Bitmap(bmRender);
                grafx.Graphics.DrawImage(bmRender, 0, 0, bmRender.Width, bmRender.Height);
                grafx.Render(grOutput);
            }
            bRenderActive = false;
        }// Render end

        /// <summary>
        /// This function is similar to Render, 
        /// but it doesnt rebuild the buffer, it just uses the last frame that was puts into the buffer
        /// </summary>
        public void RenderFast()
        {
            lock (bmBuffered)
            {
                grafx.Graphics.DrawImage(bmQuickBuffered, 0, 0, bmQuickBuffered.Width, bmQuickBuffered.Height);
                grafx.Render(grOutput);
            }
        }// RenderFast end

        /// <summary>
        /// This function is similar to Render, but Causes less flicker.  It is used when Animation is occuring
        /// </summary>
        /// <param name="bmRenderAnimation">Bitmap to Render</param>
        public void RenderAnimation(Bitmap bmRenderAnimation)
        {
            // An animation frame is skipped while a normal Render is writing the shared buffers.
            if (!bRenderActive)
            {
                lock (bmRenderAnimation)
                {
                    if (bmQuickBuffered != null)
                    {
                        bmQuickBuffered.Dispose();
                    }
                    bmQuickBuffered = new Bitmap(bmRenderAnimation);
                    grafx.Graphics.DrawImage(bmRenderAnimation, 0, 0, bmRenderAnimation.Width, bmRenderAnimation.Height);
                    grafx.Render(grOutput);
                }
            }
        }// RenderAnimation end

        /// <summary>
        /// Draws the Schedule in the buffer, then copies the buffer to a bitmap.
        /// The Bitmap is then displayed as a screen image
        /// </summary>
        /// <param name="iNewWidth">Width of the Window to Render</param>
        /// <param name="iNewHeight">Height of the Window to Render</param>
        public void DrawWindow(int iNewWidth, int iNewHeight)
        {
            if (!bGlobalRenderingAnimation)
            {
                lock (gRender)
                {
                    iWidth = Math.Max(iNewWidth, 1);
                    iHeight = Math.Max(iNewHeight, 1);
                    lock (bmBuffered)
                    {
                        DrawBars();
                        Render(bmBuffered);
                    }
                }
            }
        }// DrawWindow

        /// <summary>
        /// Overloaded Function.  This function
        /// Draws the Schedule in the buffer, then copies to the output Graphics Object. Doesnt copy to a Bitmap/
        /// </summary>
        /// <param name="iNewWidth">Width of Window to Render</param>
        /// <param name="iNewHeight">Height of Window to Render</param>
        /// <param name="g">Graphics Context to Draw to</param>
        public void DrawWindow(int iNewWidth, int iNewHeight, Graphics g)
        {
            if (!bGlobalRenderingAnimation)
            {
                lock (gRender)
                {
                    // Both sizes are clamped to at least 1 because a Bitmap cannot be created with
                    // zero or negative size, for example when the window is minimised.
                    iWidth = Math.Max(iNewWidth, 1);
                    iHeight = Math.Max(iNewHeight, 1);
                    lock (bmBuffered)
                    {
                        DrawBars();
                        grafx.Graphics.DrawImage(bmBuffered, 0, 0, bmBuffered.Width, bmBuffered.Height);
                        grafx.Render(g);
                    }
                }
            }
        }// DrawWindow overload

        /// <summary>
        /// This function redraws the schedule bars, animation the overlays
        /// </summary>
        private void DrawBars()
        {
            if (gRender != null) gRender.Dispose();
            if (bmBuffered != null) bmBuffered.Dispose();
            // The bitmap is recreated at the current window size on each draw, so gRender has to
            // be recreated along with it.
            bmBuffered = new Bitmap(iWidth, iHeight);
            gRender = Graphics.FromImage(bmBuffered);
            Brush drawBrush = new SolidBrush(SystemColors.Window);
            gRender.FillRectangle(drawBrush, 0, 0, iWidth, iHeight);
            drawBrush.Dispose();

            // render the bars
            Brush borderBrush = new SolidBrush(Color.FromArgb(255, 153, 180, 209));
            Pen borderPen = new Pen(borderBrush, 6);
            // A 6 px pen centred on the edges, so only its inner half shows as a border.
            gRender.DrawRectangle(borderPen, 0, 0, iWidth, iHeight);
            borderBrush.Dispose();
            borderPen.Dispose();

            // Bars are stacked top to bottom; each one's Y is the sum of the heights of the bars
            // above it.
            int iOffset = 0;
            for (int i = 0; i < sbStats.Count; i++)
            {
                sbStats[i].Y = iOffset;
                sbStats[i].iWidth = iWidth;
                sbStats[i].iHeight = iHeight;
                sbStats[i].Draw(gRender);
                iOffset = iOffset + sbStats[i].iHeightBar;
            }
        }// DrawBars

        /// <summary>
        /// Callback function when the mouse is moved within the host form. Checks for items that need to be highlighted
        /// </summary>
        /// <param name="iMouseX">Mouse X coordinate</param>
        /// <param name="iMouseY">Mouse Y coordinate</param>
        /// <returns>True if a hotspot is being hit by the user, or false if no hotspot is hit</returns>
        public Boolean CheckHotSpots(int iMouseX, int iMouseY)
        {
            Boolean bHit = false;

            bDoubleClick = false;

            if (!bGlobalRenderingAnimation)
            {
                for (int i = 0; (!bHit) && i < sbStats.Count; i++)
                {
                    // Bars report the cursor for the point: Hand for a clickable header and Arrow
                    // for a double-click area. The first bar that reports either one wins.
                    crCurrent = sbStats[i].CheckHotSpots(iMouseX, iMouseY);
                    if (crCurrent == Cursors.Arrow)
                    {
                        bDoubleClick = true;
                        bHit = true;
                    }
                    if (crCurrent == Cursors.Hand)
                    {
                        bHit = true;
                    }
                    if (crCurrent == Cursors.No)
                    {
                        crCurrent = Cursors.Arrow;
                    }

                    // The hover target is frozen while an animation runs, so the clicked bar
                    // cannot change underneath it.
                    if (!bDragDrop && !bGlobalRenderingAnimation)
                        if (bHit)
                            iNewSelected = i;
                }
            }
            return bHit;

        }// CheckHotSpots end

        /// <summary>
        /// This function returns the current cursor
        /// </summary>
        /// <returns>Cursor Object</returns>
        public Cursor GetCursor()
        {
            if (!bGlobalRenderingAnimation)
            {
                return crCurrent;
            }
            else
            {
                return Cursors.Arrow;
            }
        }// End getCursor

        /// <summary>
        /// Callback event when the user clicks on the form.  Starts the animation procedure if a hotspot on the form is clicked
        /// </summary>
        /// <param name="e">MourseEventArgs</param>
        /// <param name="c">Current Cursor</param>
        public void MouseClick(MouseEventArgs e, Cursor c)
        {
            if (!bGlobalRenderingAnimation)
            {
                // Only a click that lands while the Hand cursor is shown starts an animation. The
                // open bar is found first so AnimateZoom knows where it starts from.
                if (c == Cursors.Hand)
                {
                    //Do animation
                    for (int i = 0; i < sbStats.Count; i++)
                    {
                        if (sbStats[i].Checked()) iSelected = i;
                    }

                    while (Animation()) ;

                }
            }
        }// End MouseClick

        /// <summary>
        /// Callback event when the user double-clicks on the form.  Begins animation process when a hotspot is double-clicked on the form
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        /// <param name="c">Current Cursor</param>
        public void MouseDoubleClick(MouseEventArgs e, Cursor c)
        {
            if (!bGlobalRenderingAnimation)
            {
                // Set by the last CheckHotSpots call, and only when the pointer was over an Arrow
                // area of a bar.
                if (bDoubleClick)
                {
                    for (int i = 0; i < sbStats.Count; i++)
                    {
                        if (sbStats[i].Checked()) iSelected = i;
                    }

                    while (Animation()) ;

                }
            }
        }// End MouseDoubleClick

        /// <summary>
        /// This function opens a Stat file and loads the stats
        /// </summary>
        /// <param name="sFileFullPath">File Path for the Stat File</param>
        /// <param name="sBar">Current Stat Bar</param>
        /// <returns>True if the file could be read, or false if the file could not be read</returns>
        private bool LoadStatFile(String sFileFullPath, StatBar sBar)
        {
            Object[] oTags;                                                     // holds the tags

            Boolean bReturn = false;                                            // return value
            Boolean bEnd = false;
            String sInterior;                                                   // interior body buffer

            FileStream fs = null;                                               // file input stream

            // A missing file is not an error: nothing is read and false is returned. A null sBar
            // makes each stats block create and add its own new bar.
            if (File.Exists(sFileFullPath))
            {
                try
                {
                    fs = File.Open(sFileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (Exception e)
                {
                    // The exception is only touched; the method then ends with bEnd set.
                    e.Equals("");
                    bEnd = true;
                    bReturn = false;    // indicate error
                }

                if (fs != null && !bEnd)
                {
                    FileInterface.TagReader trRead = new FileInterface.TagReader(fs);
                    // Tags are read until the reader returns null. Each "stats" block found along
                    // the way is handed to GetStats.
                    while (!bEnd)
                    {
                        oTags = trRead.ReturnNextTag();
                        if (oTags != null)
                        {
                            sInterior = (String)oTags[0];
                            if (sInterior.Equals("stats"))
                            {
                                GetStats(trRead, sBar);
                            }
                        }
                        else
                        {
                            bEnd = true;
                            bReturn = false;    // indicate error
                        }
                    }
                }
                else { bReturn = false; }
            } // file existance check

            if (fs != null)
            {
                fs.Close();
                fs = null;
            }

            return bReturn;
        }// LoadStatFile end

        /// <summary>
        /// This function reads the stats in a stat file and loads them into the current stat bar
        /// </summary>
        /// <param name="trStat">Reader</param>
        /// <param name="sBar">Current Stat bar</param>
        /// <returns>True if the data was read, or false if there was a problem reading the data</returns>
        private bool GetStats(FileInterface.TagReader trStat, StatBar sBar)
        {
            Object[] oTags;                                                     // tags
            Boolean bReturn = false;                                            // return value
            Boolean bEnd = false;                                               // end of file
            String sInterior;                                                   // tag name

            String sTitle = "";                                                 // title of the stat bar

            StatBar sbTemp = null;                                              // stat bar

            // With a bar supplied, stats are added to it and any title tags are ignored. Without
            // one, a title tag must come before the first stat, or GetStat receives a null bar.
            if (sBar != null)
            {
                sbTemp = sBar;
            }
            while (!bEnd)
            {
                oTags = trStat.ReturnNextTag();                                 // get next tag
                if (oTags != null)                                            // check for nulls
                {
                    sInterior = (String)oTags[0];                               // determine tag contents
                    if (sInterior.Equals("/stats"))
                    {                                              // data region end
                        bEnd = true;                                            // end it
                        bReturn = true;                                         // success
                        // Only bars created here are added to the list; a supplied bar is already
                        // in it.
                        if (sBar == null && sbTemp != null)
                        {
                            sbStats.Add(sbTemp);// add it to the list
                        }
                    }
                    else if (sInterior.Equals("title"))
                    {                                       // title
                        if (sBar == null)
                        {
                            sTitle = (String)oTags[1];
                            sbTemp = new StatBar(sTitle);   // alloc memory for the bar
                        }
                    }
                    else if (sInterior.Equals("stat"))
                    {                                        // stat data
                        GetStat(trStat, sbTemp);                                // get bar contents
                    }
                }
                else
                {                                                            // end of file/or the queue was empty
                    bEnd = true;                                                // end it
                    bReturn = false;                                            // failure
                }
            }

            return bReturn;
        }// method end

        /// <summary>
        /// get the stat from a file
        /// </summary>
        /// <param name="trStat">Reader Object</param>
        /// <param name="sbTemp">Temp Value</param>
        private void GetStat(FileInterface.TagReader trStat, StatBar sbTemp)
        {
            Object[] oTags;                                                     // tags
            Boolean bEnd = false;                                               // end of file
            String sInterior;                                                   // tag name

            String sName = "";
            String sInfo = "";
            while (!bEnd)
            {
                oTags = trStat.ReturnNextTag();                                 // get next tag
                if (oTags != null)                                            // check for nulls
                {
                    sInterior = (String)oTags[0];                               // determine tag contents
                    if (sInterior.Equals("/stat"))
                    {                                          // end of stat
                        bEnd = true;                                            // end it
                        // A stat is added only when its closing tag is reached. A missing name or
                        // info stays as an empty string.
                        sbTemp.AddItem(sName, sInfo);
                    }
                    else if (sInterior.Equals("name"))
                    {                                       // name
                        sName = (String)oTags[1];
                    }
                    else if (sInterior.Equals("info"))
                    {                                      // info
                        sInfo = (String)oTags[1];
                    }
                }
                else
                {                                                            // end of file/or the queue was empty
                    bEnd = true;
                }
            }
        }

        /// <summary>
        /// Do the bar animation between the two bars.
        /// </summary>
        /// <returns></returns>
        public Boolean Animation()
        {
            Boolean bReturn = false;

            if (!bGlobalRenderingAnimation)
            {
                if (!bDragDrop)
                {
                    // draw the background bars so we have an animation canvas
                    bGlobalRenderingAnimation = true;
                    while (bRenderActive) ;
                    // The tick counter restarts so AnimateZoom begins from zero distance every
                    // time.
                    iTimerIteration = 0;

                    if (bmBackground != null) bmBackground.Dispose();
                    if (bmTexture != null) bmTexture.Dispose();

                    DrawBars();
                    // The texture is a snapshot of the layout before the selection changes; the
                    // background is a second snapshot taken after it. AnimateZoom blends between
                    // these two.
                    bmTexture = new Bitmap(bmBuffered);
                    // Clicking the bar that is already open collapses it and opens bar 0 instead;
                    // otherwise the open state moves from the old bar to the new one.
                    if (iSelected == iNewSelected)
                    {
                        sbStats[iNewSelected].Check(false);
                        sbStats[0].Check(true);

                    }
                    else
                    {
                        if (iSelected >= 0) sbStats[iSelected].Check(false);
                        sbStats[iNewSelected].Check(true);
                    }
                    DrawBars();
                    bmBackground = new Bitmap(bmBuffered);
                    // This starts ticks immediately and then every 10 ms on a thread-pool thread.
                    // AnimateZoom stops the timer itself once the end condition is met.
                    tTimerAnimation.Change(0, 10);
                    // Only the first call in a sequence returns true. After that the global
                    // animation flag is set, so the callers' while (Animation()) loops run a
                    // single time.
                    bReturn = true;

                }
            }
            return bReturn;
        }// Animation end

        /// <summary>
        /// Animated Zoom from one stat bar to another
        /// </summary>
        /// <param name="fi">Current Frame Number</param>
        private void AnimateZoom(float fi)
        {
            // The zoom distance grows with the square of the tick count, so it starts slowly and
            // then speeds up: tick 5 moves 25 px, tick 10 moves 100 px, tick 20 moves 400 px.
            float fArea = fi * fi;

            if (iSelected == iNewSelected)
            {
                //Zoom from closed bar to open
                gRender.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);
                // Each collapsed bar header is treated as 20 px tall. The animation stops once the
                // moved distance plus one header covers the open bar's height; the final state
                // then shows only bar 0 open.
                if (fArea + 20 >= sbStats[0].iHeightBar)
                {
                    tTimerAnimation.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    bGlobalRenderingAnimation = false;
                    for (int i = 0; i < sbStats.Count; i++)
                    {
                        sbStats[i].Check(false);
                    }
                    sbStats[0].Check(true);
                }
                else
                {
                    float fDstY = (20) + fArea;
                    // The copied strip runs from just below the first header to the bottom of the
                    // old open area. The 20 * iSelected term accounts for the headers stacked
                    // above the bar that was open.
                    float fDstHeight = (float)(20 * iSelected) + sbStats[0].iHeightBar - fArea - 20 - 1;
                    gRender.DrawImage(bmTexture, 0, fDstY, new Rectangle(0, 20, iWidth, (int)fDstHeight), GraphicsUnit.Pixel);

                }
            }
            else if (iSelected > iNewSelected)
            {
                //Zoom from open bar to closed
                gRender.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);
                // When moving to an earlier bar, the headers above the new bar (20 px each) count
                // towards the distance already covered.
                if (fArea + 20 * iNewSelected >= sbStats[iNewSelected].iHeightBar)
                {
                    tTimerAnimation.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    bGlobalRenderingAnimation = false;
                    for (int i = 0; i < sbStats.Count; i++)
                    {
                        sbStats[i].Check(false);
                    }
                    sbStats[iNewSelected].Check(true);
                }
                else
                {
                    // The strip is taken from just below the new bar's header. For example, with
                    // iNewSelected 2 at tick 10 it starts at 20 * 2 + 20 + 100 = 160 px.
                    float fDstY = (20) * iNewSelected + 20 + fArea;
                    float fDstHeight = (float)(20 * (iSelected - iNewSelected) - 20) + sbStats[iNewSelected].iHeightBar - fArea - 1;
                    gRender.DrawImage(bmTexture, 0, fDstY, new Rectangle(0, 20 * iNewSelected + 20, iWidth, (int)fDstHeight), GraphicsUnit.Pixel);

                }
            }
            else
            {
                //Zoom from open bar to open bar
                if (fArea + 20 >= sbStats[iNewSelected].iHeightBar)
                {
                    gRender.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);
                    tTimerAnimation.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    bGlobalRenderingAnimation = false;
                    for (int i = 0; i < sbStats.Count; i++)
                    {
                        sbStats[i].Check(false);
                    }
                    sbStats[iNewSelected].Check(true);
                }
                else
                {
                    // For a later bar, the old layout is drawn first and the new layout slides up
                    // over it from below the old bar's header.
                    gRender.DrawImage(bmTexture, 0, 0, bmBackground.Width, bmBackground.Height);
                    // The destination rises by fArea each tick, starting one open bar height below
                    // the old selection's header row.
                    float fDstY = (20) * iSelected + sbStats[iNewSelected].iHeightBar - fArea;
                    float fDstHeight = (float)(20) * iNewSelected + fArea - (float)(20) * iSelected - 1;
                    gRender.DrawImage(bmBackground, 0, fDstY, new Rectangle(0, 20 * iSelected + 20, iWidth, (int)fDstHeight), GraphicsUnit.Pixel);
                }
            }
        }// AnimateZoom

        /// <summary>
        /// Animation Callback function.  This function is continually called by the framework on a regular interval.
        /// </summary>
        /// <param name="state">State Object from the Framework</param>
        private void TimerTickAnimation(Object state)
        {
            if (!bRenderingAnimation)
            {
                // This guard drops a tick if the previous one is still drawing, so frames never
                // overlap. The iteration count still advances, so a slow frame makes the next one
                // jump ahead.
                bRenderingAnimation = true;
                // The timer thread takes the same locks as DrawWindow so the UI thread cannot
                // replace gRender or bmBuffered mid-frame.
                lock (gRender)
                {
                    gRender.CompositingQuality = CompositingQuality.HighSpeed;
                    gRender.InterpolationMode = InterpolationMode.Bilinear;
                    gRender.SmoothingMode = SmoothingMode.AntiAlias;
                    gRender.PixelOffsetMode = PixelOffsetMode.Half;
                    AnimateZoom(iTimerIteration);
                }
                lock (bmBuffered)
                {
                    RenderAnimation(bmBuffered);
                }
                bRenderingAnimation = false;
            }
            iTimerIteration++;
        }// TimerTickAnimation end

        /// <summary>
        /// Cleanup before shutdown.
        /// </summary>
        /// <returns>Which stat bar is open index</returns>
        public int Dispose()
        {
            System.Threading.ManualResetEvent mreStopped = new System.Threading.ManualResetEvent(false);
            if (tTimerAnimation.Dispose(mreStopped)) mreStopped.WaitOne();
            mreStopped.Close();
            // The index of the checked bar is returned so the caller can pass it back to the
            // constructor with the remembered selection and reopen the same bar.
            if (sbStats.Count > 0)
                sbStats[0].Dispose();

            int iOpenStat = -1;
            for (int i = 0; i < sbStats.Count; i++)
            {
                if (sbStats[i].Checked())
                {
                    iOpenStat = i;
                }
            }


            if (grafx != null)
            {
                grafx.Dispose();
                grafx = null;
            }

            if (gRender != null)
            {
                gRender.Dispose();
                gRender = null;
            }

            if (grOutput != null)
            {
                grOutput.Dispose();
                grOutput = null;
            }

            if (bmBuffered != null)
            {
                bmBuffered.Dispose();
                bmBuffered = null;
            }

            if (bmQuickBuffered != null)
            {
                bmQuickBuffered.Dispose();
                bmQuickBuffered = null;
            }

            if (bmTexture != null)
            {
                bmTexture.Dispose();
                bmTexture = null;
            }

            if (bmBackground != null)
            {
                bmBackground.Dispose();
                bmBackground = null;
            }

            return iOpenStat;
        }// method end

        /// <summary>
        /// Cleanup before shutdown.
        /// </summary>
        public void dispose()
        {
            if (grafx != null)
            {
                grafx.Dispose();
                grafx = null;
            }

            if (gRender != null)
            {
                gRender.Dispose();
                gRender = null;
            }

            if (grOutput != null)
            {
                grOutput.Dispose();
                grOutput = null;
            }

            if (bmBuffered != null)
            {
                bmBuffered.Dispose();
                bmBuffered = null;
            }

            if (bmQuickBuffered != null)
            {
                bmQuickBuffered.Dispose();
                bmQuickBuffered = null;
            }

            if (bmTexture != null)
            {
                bmTexture.Dispose();
                bmTexture = null;
            }

            if (bmBackground != null)
            {
                bmBackground.Dispose();
                bmBackground = null;
            }

        }// method end

        public void UpdateMessage(string sName)
        {
            // The last bar always holds the current message's details; it is cleared first so a
            // null name leaves it empty.
            sbStats[sbStats.Count - 1].Clear();
            if (sName != null)
            {
                sbStats[sbStats.Count - 1].AddItem("Name", sName);
                int iDot = sName.IndexOf('.');
                // The extension is taken from the first dot onward and replaced with .stat; for
                // example "promo.v2.mpg" gives "promo.stat". A name with no dot just gets ".stat"
                // appended.
                String sStatFile = (iDot >= 0 ? sName.Substring(0, iDot) : sName) + ".stat";
                // Stats read here go into the message bar rather than into a new bar.
                LoadStatFile(sWorkingDirectory + "\\stats\\" + sStatFile, sbStats[sbStats.Count - 1]);
            }
        }
    }
}
