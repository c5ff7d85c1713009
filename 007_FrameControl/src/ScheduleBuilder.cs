/*
 * Keeps a schedule as an array of ScheduleThread entries, draws them as stacked bars on week, day
 * and month timelines, reads and writes them as tag files, and builds a flattened timeline where
 * later or exclusive entries cut earlier ones. Drawing goes into bmBuffered through gRender, and
 * Render or RenderAnimation copies that bitmap into the BufferedGraphics that paints the form.
 * MouseMove rebuilds the buffer and redraws the view named by sRenderMode, and each draw refills
 * rThreadHotspots, which clicks, the info box and drag-and-drop read back. Date changes and zooms
 * prerender two snapshots and animate them on timer callbacks while bGlobalRenderingAnimation
 * blocks mouse redraws.
 */
namespace FrameControl
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using FileInterface;

    /// <summary>
    /// This class represents a schedule.  This object loads and saves
    /// schedule files (.cff), allowing the user to change the information
    /// within the schedule.  This object also renders the threads based
    /// on predefined conditions.
    /// </summary>
    public class ScheduleBuilder
    {
        /// <summary>
        /// Buffer used when rendering.
        /// </summary>
        private BufferedGraphics grafx;

        /// <summary>
        /// Context used to allocate rendering buffer.
        /// </summary>
        private BufferedGraphicsContext context;

        /// <summary>
        /// Other buffer used when rendering.
        /// </summary>
        private Graphics gRender;

        /// <summary>
        /// Graphics object used for final output from this object.
        /// </summary>
        private Graphics grOutput;

        /// <summary>
        /// Bitmap that is used in this object for rendering.
        /// </summary>
        private Bitmap bmBuffered;

        /// <summary>
        /// Boolean used for determining if this object has a form and
        /// rendering context.
        /// </summary>
        private bool bNoGui;

        /// <summary>
        /// Boolean that represents if we're viewing a flat representation
        /// of the timeline.
        /// </summary>
        private bool bViewFlat;

        /// <summary>
        /// Width of screen in pixels.
        /// </summary>
        private int ScreenX;

        /// <summary>
        /// Height of screen in pixels.
        /// </summary>
        private int ScreenY;

        /// <summary>
        /// Form of parent, used for Graphics object allocation.
        /// </summary>
        private Form fParent;

        /// <summary>
        /// Width of this object in pixels.
        /// </summary>
        private int iWidth;

        /// <summary>
        /// Height of this object in pixels.
        /// </summary>
        private int iHeight;

        /// <summary>
        /// Current rendering mode.
        /// </summary>
        private string sRenderMode;

        /// <summary>
        /// Array of threads present in this schedule prior to flattening.
        /// </summary>
        private ScheduleThread[] stTimeline;

        /// <summary>
        /// Array of threads present in this schedule after flattening.
        /// </summary>
        private ScheduleThread[] stTimelineFlat;

        /// <summary>
        /// Value of hovered segment, rendering purposes only.
        /// </summary>
        private int iHoverBox;

        /// <summary>
        /// Mouse X position.
        /// </summary>
        private int iMouseX;

        /// <summary>
        /// Mouse Y position.
        /// </summary>
        private int iMouseY;

        /// <summary>
        /// Info box X position.
        /// </summary>
        private int iInfoBoxX;

        /// <summary>
        /// Info box Y position.
        /// </summary>
        private int iInfoBoxY;

        /// <summary>
        /// Info box thread index.
        /// </summary>
        private int iInfoBoxIndex;

        /// <summary>
        /// Hotspot rectangle.
        /// </summary>
        private Rectangle rHotSpot;

        /// <summary>
        /// Info box rectangle.
        /// </summary>
        private Rectangle rInfoBox;

        /// <summary>
        /// Threads hotspot rectangles.
        /// </summary>
        private Rectangle[] rThreadHotspots;

        /// <summary>
        /// Start time of the rendering.  Used when zooming.
        /// </summary>
        private DateTime dtDisplayStartTime;

        /// <summary>
        /// Schedule tag reader object.
        /// </summary>
        private TagReader trSchedule;

        /// <summary>
        /// Working directory.
        /// </summary>
        private string sWorkingDirectory;

        /// <summary>
        /// Home directory.
        /// </summary>
        private string sHomeDirectory;

        /// <summary>
        /// Boolean showing a render cycle is in progress.
        /// </summary>
        private bool bRenderInProgress;

        /// <summary>
        /// Boolean showing an animation render cycle is in progress.
        /// </summary>
        private bool bRenderingAnimation;

        /// <summary>
        /// Boolean that when enabled disables mouse activity when animating.
        /// </summary>
        private bool bGlobalRenderingAnimation;

        /// <summary>
        /// Boolean showing a constant rendering cycle is in progress.
        /// </summary>
        private bool bRenderActive;

        /// <summary>
        /// Iteration of timer run.
        /// </summary>
        private int iTimerIteration = 0;

        /// <summary>
        /// Bitmap used during animation.
        /// </summary>
        private Bitmap bmTimerNewBitmap = null;

        /// <summary>
        /// Bitmap used during animation.
        /// </summary>
        private Bitmap bmTimerOldBitmap = null;

        /// <summary>
        /// Bitmap used during animation.
        /// </summary>
        private Bitmap bmTimerWeekBitmap = null;

        /// <summary>
        /// Bitmap used during animation.
        /// </summary>
        private Bitmap bmTimerDayBitmap = null;

        /// <summary>
        /// X position of clicked element.
        /// </summary>
        private int iTimerXPosition = 0;

        /// <summary>
        /// Boolean denoting if drag/drop is enabled.
        /// </summary>
        private bool bDragDropOn = false;

        /// <summary>
        /// Index of clicked thread.
        /// </summary>
        private int iSelectedThread = 0;

        /// <summary>
        /// X drag/drop start position.
        /// </summary>
        private int iXStartDragDrop = -1;

        /// <summary>
        /// Y drag/drop start position.
        /// </summary>
        private int iYStartDragDrop = -1;

        /// <summary>
        /// X drag/drop stop position.
        /// </summary>
        private int iXStopDragDrop = -1;

        /// <summary>
        /// Y drag/drop stop position.
        /// </summary>
        private int iYStopDragDrop = -1;

        /// <summary>
        /// X drag/drop current position.
        /// </summary>
        private int iXCurrentDragDrop = -1;

        /// <summary>
        /// Y drag/drop current position.
        /// </summary>
        private int iYCurrentDragDrop = -1;

        /// <summary>
        /// Drag/drop background bitmap.
        /// </summary>
        private Bitmap bmDragDropBackground = null;

        /// <summary>
        /// Drag/drop thread.
        /// </summary>
        private Bitmap bmDragDropThread = null;

        /// <summary>
        /// Thread used during drag/drop operations.
        /// </summary>
        private ScheduleThread stThread = null;

        /// <summary>
        /// Timer used when changing schedule date.
        /// </summary>
        private System.Threading.Timer tTimer;

        /// <summary>
        /// Date associated with new schedule view.
        /// </summary>
        private DateTime dtTimerNewDate;

        /// <summary>
        /// Date associated with old schedule view.
        /// </summary>
        private DateTime dtTimerOldDate;

        /// <summary>
        /// Previous hover box index.
        /// </summary>
        private int iHoverBoxOld = -2;

        /// <summary>
        /// Denotes if the mouse has changed position since last time that
        /// it's state was updated.
        /// </summary>
        private bool bMouseChange = false;

        /// <summary>
        /// Timer used when zooming.
        /// </summary>
        private System.Threading.Timer tTimerZoom;

        /// <summary>
        /// Initializes a new instance of the ScheduleBuilder class.
        /// </summary>
        /// <param name="NewContext">Buffer context object.</param>
        /// <param name="gNewRender">Graphics object to draw into.</param>
        /// <param name="fNewParent">Form associated with graphics object.</param>
        /// <param name="sNewWorkingDirectory">Working directory.</param>
        /// <param name="sNewHomeDirectory">Home directory.</param>
        public ScheduleBuilder(BufferedGraphicsContext NewContext, Graphics gNewRender, Form fNewParent, string sNewWorkingDirectory, string sNewHomeDirectory)
        {
            // Starts cleared so the first MouseMove call can enter. MouseMove raises this flag for
            // the length of one redraw and drops any call that arrives while it is raised, rather
            // than queuing it.
            bRenderInProgress = false;
            // A null context marks the instance as having no display. bNoGui is set only here, and
            // Render and RenderAnimation both return at once while it is true, so loading, saving
            // and flattening still work without a window.
            if (NewContext != null)
            {
                context = NewContext;
            }
            else
            {
                bNoGui = true;
            }

            // The buffers, the back-buffer bitmap and both timers are created only when a parent
            // form is passed. This branch also reads the context, so a form must come with a
            // non-null context, and the drawing and locking code later relies on these objects
            // being present.
            if (fNewParent != null)
            {
                fParent = fNewParent;
                Screen[] sScreens = Screen.AllScreens;
                bRenderingAnimation = false;
                bGlobalRenderingAnimation = false;
                bRenderActive = false;

                // The buffer spans the sum of all screen widths and the sum of all heights, so it
                // is large enough for any screen arrangement. Two 1920 by 1080 screens side by
                // side give 3840 by 2160, which covers the window wherever it is moved or
                // stretched.
                for (int i = 0; i < sScreens.Length; i++)
                {
                    ScreenX += sScreens[i].Bounds.Width;
                    ScreenY += sScreens[i].Bounds.Height;
                }

                grOutput = gNewRender;
                // MaximumBuffer is raised to the summed size before Allocate, so the full-size
                // buffer requested next fits inside the context's limit. The new buffer is then
                // filled dim gray so it starts as one solid color before the first frame.
                context.MaximumBuffer = new Size(ScreenX, ScreenY);
                grafx = context.Allocate(fNewParent.CreateGraphics(), new Rectangle(0, 0, ScreenX, ScreenY));
                Brush bBrush = new SolidBrush(System.Drawing.Color.DimGray);
                grafx.Graphics.FillRectangle(bBrush, new Rectangle(0, 0, ScreenX, ScreenY));
                bBrush.Dispose();
                // The single-argument Timer constructor leaves both timers with no due time and no
                // period, so neither fires until ChangeDate or ZoomAnimation calls Change. Their
                // callbacks run on thread-pool threads, which is why the drawing paths lock
                // gRender, bmBuffered and grafx.
                tTimer = new  System.Threading.Timer(TimerTick);
                tTimerZoom = new System.Threading.Timer(TimerTickZoom);

                // Rendering buffer initializations.
                bmBuffered = new Bitmap(ScreenX, ScreenY);
                // gRender draws into bmBuffered for every view. MouseMove disposes and replaces
                // both of them on each redraw, so no code may keep a reference to either across
                // calls.
                gRender = Graphics.FromImage(bmBuffered);
            }

            // Week is the starting view. The value -1 is the shared marker for "none": no known
            // mouse position, no hovered column and no open info box. UpdateWeek treats a mouse
            // position of (-1, -1) as a reason to redraw.
            sRenderMode = "Week";
            bViewFlat = false;
            iHoverBox = -1;
            iMouseX = -1;
            iMouseY = -1;
            iInfoBoxIndex = -1;
            iInfoBoxX = -1;
            iInfoBoxY = -1;
            rHotSpot = new Rectangle(0, 0, 0, 0);
            rInfoBox = new Rectangle(0, 0, 0, 0);
            sWorkingDirectory = sNewWorkingDirectory;
            sHomeDirectory = sNewHomeDirectory;
            dtDisplayStartTime = DateTime.Now;
        }

        /// <summary>
        /// Dispose method for this object.
        /// </summary>
        public void dispose()
        {
            // Each buffer, graphics object and bitmap is disposed and then set to null, so a
            // second call finds nothing left and does nothing.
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

            // grOutput came in through the constructor, yet it is disposed here as well, so the
            // caller must not use that Graphics after this call.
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

            if (bmTimerNewBitmap != null)
            {
                bmTimerNewBitmap.Dispose();
                bmTimerNewBitmap = null;
            }

            if (bmTimerOldBitmap != null)
            {
                bmTimerOldBitmap.Dispose();
                bmTimerOldBitmap = null;
            }

            if (bmTimerWeekBitmap != null)
            {
                bmTimerWeekBitmap.Dispose();
                bmTimerWeekBitmap = null;
            }

            if (bmTimerDayBitmap != null)
            {
                bmTimerDayBitmap.Dispose();
                bmTimerDayBitmap = null;
            }

            if (bmDragDropBackground != null)
            {
                bmDragDropBackground.Dispose();
                bmDragDropBackground = null;
            }

            if (bmDragDropThread != null)
            {
                bmDragDropThread.Dispose();
                bmDragDropThread = null;
            }
        }

        /// <summary>
        /// Render method used when no animation is needed.
        /// </summary>
        /// <param name="bmRender">Bitmap to render.</param>
        public void Render(Bitmap bmRender)
        {
            // Nothing is copied when there is no display or while an animation runs, so
            // mouse-driven frames cannot overwrite the frames drawn by the animation timers.
            if (!bNoGui)
            {
                if (!bGlobalRenderingAnimation)
                {
                    // The lock on grafx serialises this copy with RenderAnimation on the timer
                    // threads. The bitmap is drawn at its own size from the top-left corner, and
                    // grafx.Render then pushes the whole buffer onto grOutput.
                    lock (grafx)
                    {
                        grafx.Graphics.DrawImage(bmRender, 0, 0, bmRender.Width, bmRender.Height);
                        grafx.Render(grOutput);
                    }
                }
            }
        }

        /// <summary>
        /// Render method used when animation is in progress.
        /// </summary>
        /// <param name="bmRender">Bitmap to render.</param>
        public void RenderAnimation(Bitmap bmRender)
        {
            if (!bNoGui)
            {
                // bRenderActive stays raised for the length of the copy. ChangeDate and
                // ZoomAnimation spin until it drops before they start replacing the animation
                // bitmaps.
                bRenderActive = true;
                lock (grafx)
                {
                    // The bitmap is locked as well because timer callbacks draw into it. Those
                    // callers already hold the same lock, and C# locks are re-entrant on one
                    // thread, so taking it again here does not block.
                    lock (bmRender)
                    {
                        grafx.Graphics.DrawImage(bmRender, 0, 0, bmRender.Width, bmRender.Height);
                        grafx.Render(grOutput);
                    }
                }

                bRenderActive = false;
            }
        }

        /// <summary>
        /// Method that renders a week view.
        /// </summary>
        /// <param name="x">New width.</param>
        /// <param name="y">New height.</param>
        /// <param name="dtStartDate">Start date.</param>
        /// <param name="g">Graphics object.</param>
        public void UpdateWeek(int x, int y, DateTime dtStartDate, Graphics g)
        {
            // The week is redrawn only in these cases: the mouse lies on a thread bar or the Edit
            // link, the hovered column has changed since the last draw, bMouseChange was set by
            // SingleClick or an animation, or the mouse position is unknown. Otherwise g is left
            // untouched.
            bool bDrawBecauseNeeded = false;
            bDrawBecauseNeeded = CheckHotSpots(iMouseX, iMouseY);
            if (bDrawBecauseNeeded || iHoverBoxOld != iHoverBox || bMouseChange || (iMouseX == -1 && iMouseY == -1))
            {
                bMouseChange = false;
                // The chosen day, with its time dropped, is saved before dtStartDate is moved back
                // to Sunday. DrawWeekBoxes later frames this day, while dtDisplayStartTime keeps
                // the unmodified argument for clicks and the info box.
                DateTime dtSelectedDate = dtStartDate.Date;
                dtDisplayStartTime = dtStartDate;
                iWidth = x;
                iHeight = y;
                int iBg = 0;
                Bitmap buffer = new Bitmap(iWidth, iHeight);
                Brush bA = new SolidBrush(System.Drawing.Color.FromArgb(235, 235, 242));
                Brush bB = new SolidBrush(System.Drawing.SystemColors.Window);
                g.FillRectangle(bB, 0, 0, iWidth, iHeight);

                buffer.Dispose();
                bA.Dispose();
                // Column width uses integer division, so a 1000 px view gives 142 px columns and
                // leaves 6 px unused at the right edge.
                int iSegment = iWidth / 7;
                DayOfWeek dow = dtStartDate.DayOfWeek;
                
                // Stepping back one day at a time until Sunday makes every week start on Sunday. A
                // Wednesday the 10th becomes Sunday the 7th, keeping its time of day, and the
                // window then covers the seven days from there.
                while (dow != DayOfWeek.Sunday)
                {
                    dtStartDate = dtStartDate.AddDays(-1);
                    dow = dtStartDate.DayOfWeek;
                }

                DateTime dtStopDate = dtStartDate + new TimeSpan(7, 0, 0, 0);

                // Order matters. The hover and today tints go first so the bars draw over them.
                // The column outlines and the selected-day frame come after the bars, then the
                // info box, and the header band and day numbers last so nothing covers them.
                DrawWeekBoxesBars(dtStartDate, dtSelectedDate, g);
                DrawLines(dtStartDate, dtStopDate, iSegment, g, true, false);

                DrawWeekBoxes(dtStartDate, dtSelectedDate, g);

                if (iInfoBoxIndex > -1)
                {
                    DrawInfoBox(g);
                }

                // The 4 px rectangle starts above the top edge and ends below the bottom edge.
                // Only its left and right sides fall inside the bitmap, where they form a side
                // border.
                bA = new SolidBrush(System.Drawing.Color.FromArgb(255, 153, 180, 209));
                Pen pen = new Pen(bA, 4);
                g.DrawRectangle(pen, new Rectangle(1, -4, iWidth - 2, iHeight + 8));
                pen = new Pen(bA, 1);
                // Twenty lines at y 20 to 39 form a gradient band. The first uses the base color
                // (153, 180, 209), and each later line is 2 × i darker per channel, so y 21 is
                // (149, 176, 205) and y 39 ends at (113, 140, 169).
                for (int i = 2; i < 22; i++)
                {
                    g.DrawLine(pen, 0, i + 18, iWidth, i + 18);
                    iBg = i * 2;
                    pen.Color = System.Drawing.Color.FromArgb(153 - iBg, 180 - iBg, 209 - iBg);
                }

                // The day numbers are drawn last, at y 19 on top of the gradient band, using the
                // column width of width / 7.
                DrawWeekTextDays(iWidth / 7, g, dtStartDate);

                // Recording the hover column lets the next call skip the redraw while the mouse
                // stays inside the same column.
                iHoverBoxOld = iHoverBox;
            }
        }

        /// <summary>
        /// Method that draws background displays for week view.
        /// </summary>
        /// <param name="dtStartDate">Start date.</param>
        /// <param name="dtSelectedDate">Selected date.</param>
        /// <param name="g">Graphics object.</param>
        /// <returns>Integer of value width of day column pixels.</returns>
        private int DrawWeekBoxesBars(DateTime dtStartDate, DateTime dtSelectedDate, Graphics g)
        {
            // Fast, low-quality settings are used because the tints are plain rectangles that gain
            // nothing from smoothing.
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.InterpolationMode = InterpolationMode.Low;
            g.SmoothingMode = SmoothingMode.HighSpeed;
            g.PixelOffsetMode = PixelOffsetMode.None;

            int iBoxWidth = iWidth / 7;
            int iDrawn = 0;
            DateTime dateTime = System.DateTime.Now;

            DayOfWeek currentDay = dateTime.DayOfWeek;
            
            int iTodaysDay = -1;
            // Today is tinted only when now lies between the week's Sunday start and seven days
            // plus one second later. dtStartDate keeps the time of day of the original argument,
            // so this window begins at that time, not at midnight.
            TimeSpan tsTimeLeft = new TimeSpan(7, 0, 0, 1);
            if (System.DateTime.Now - dtStartDate < tsTimeLeft && System.DateTime.Now - dtStartDate >= TimeSpan.Zero)
            {
                // The if-chain maps Sunday to 0 through Saturday to 6, the same order in which the
                // columns are drawn from left to right.
                if (currentDay == DayOfWeek.Sunday)
                {
                    iTodaysDay = 0;
                }
                else if (currentDay == DayOfWeek.Monday)
                {
                    iTodaysDay = 1;
                }
                else if (currentDay == DayOfWeek.Tuesday)
                {
                    iTodaysDay = 2;
                }
                else if (currentDay == DayOfWeek.Wednesday)
                {
                    iTodaysDay = 3;
                }
                else if (currentDay == DayOfWeek.Thursday)
                {
                    iTodaysDay = 4;
                }
                else if (currentDay == DayOfWeek.Friday)
                {
                    iTodaysDay = 5;
                }
                else if (currentDay == DayOfWeek.Saturday)
                {
                    iTodaysDay = 6;
                }
            }

            // Both tints can land on one column. The hover tint (alpha 50 blue) covers the full
            // height, while today's yellow tint (alpha 140) starts at y 20 so the header band
            // keeps its color.
            while (iDrawn < 7)
            {
                if (iDrawn == iHoverBox)
                {
                    Brush b1 = new SolidBrush(System.Drawing.Color.FromArgb(50, 0, 0, 255));
                    g.FillRectangle(b1, iBoxWidth * iDrawn, 0, iBoxWidth, iHeight);
                    b1.Dispose();
                }

                if (iDrawn == iTodaysDay)
                {
                    Brush b1 = new SolidBrush(System.Drawing.Color.FromArgb(140, 255, 255, 140));
                    g.FillRectangle(b1, iBoxWidth * iDrawn, 20, iBoxWidth, iHeight - 20);
                    b1.Dispose();
                }

                iDrawn++;
            }

            return iBoxWidth;
        }

        /// <summary>
        /// Method that draws the text that represents the weekdays.
        /// </summary>
        /// <param name="iBoxWidth">Box width.</param>
        /// <param name="g">Graphics object.</param>
        private void DrawWeekText(int iBoxWidth, Graphics g)
        {
            Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(255, 153, 180, 209));
            Pen pPen = new Pen(bBrush, 4);
            // The 4 px line is centred on the last row, so about half of its width falls below the
            // bitmap and the visible part is a 2 px bottom rule.
            g.DrawLine(pPen, 0, iHeight - 1, iWidth, iHeight - 1);

            pPen = new Pen(System.Drawing.Color.FromArgb(163, 190, 219));
            // Repaints the top 20 rows, y 0 to 19, with the same darkening gradient as the week
            // band, so the weekday names sit on a shaded header.
            for (int i = 0; i < 20; i++)
            {
                g.DrawLine(pPen, 0, i, iWidth, i);
                int iBg = i * 2;
                pPen.Color = System.Drawing.Color.FromArgb(153 - iBg, 180 - iBg, 209 - iBg);
            }

            // Font size search: starting at 6 pt and stepping by 0.1 pt, each size is tried until
            // "Wednesday", the widest day name, no longer fits the column, or until a fitting size
            // reaches 10 pt. The text afterwards uses fFont as the loop left it, which is the last
            // size tried. If even 6 pt is too wide, the loop stops on its first pass with the 6 pt
            // font.
            float fOptimumSize = 6;
            float fTestSize = 6;
            bool bStop = false;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            Font fFont = new Font("Times New Roman", fTestSize);
            while (!bStop)
            {
                fFont = new Font("Times New Roman", fTestSize);
                if (g.MeasureString("Wednesday", fFont).Width < iBoxWidth)
                {
                    fOptimumSize = fTestSize;
                    if (fTestSize >= 10)
                    {
                        bStop = true;
                    }
                }
                else
                {
                    bStop = true;
                }

                // Floating-point steps of 0.1 accumulate, so the 10 pt cap is reached after about
                // 40 passes, and a size tried may differ slightly from a round tenth.
                fTestSize += 0.1f;
            }

            int iDrawn = 0;
            bBrush = new SolidBrush(System.Drawing.Color.Black);

            string[] sDayOfWeek = new string[7];
            sDayOfWeek[0] = "Sunday";
            sDayOfWeek[1] = "Monday";
            sDayOfWeek[2] = "Tuesday";
            sDayOfWeek[3] = "Wednesday";
            sDayOfWeek[4] = "Thursday";
            sDayOfWeek[5] = "Friday";
            sDayOfWeek[6] = "Saturday";
            // Names are drawn at y 2 inside the header band. When a name is wider than its column,
            // the centring offset is negative and the text starts left of the column's edge.
            while (iDrawn < 7)
            {
                int iTextWidth = (int)g.MeasureString(sDayOfWeek[iDrawn], fFont).Width;
                // iCenterOffsetX centres the text in its column. For a 100 px column and 60 px of
                // text it is 20.
                int iCenterOffsetX = (iBoxWidth - iTextWidth) / 2;
                g.DrawString(sDayOfWeek[iDrawn], fFont, bBrush, new PointF(iDrawn * iBoxWidth + iCenterOffsetX, 2));
                iDrawn++;
            }
        }

        /// <summary>
        /// Method that draws the text that represents the weekdays.
        /// </summary>
        /// <param name="iBoxWidth">Box width.</param>
        /// <param name="g">Graphics object.</param>
        /// <param name="dtStartDate">Start date of the week.</param>
        private void DrawWeekTextDays(int iBoxWidth, Graphics g, DateTime dtStartDate)
        {
            // The same fast settings as the week box helpers are used, since this routine only
            // places text.
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.InterpolationMode = InterpolationMode.Low;
            g.SmoothingMode = SmoothingMode.HighSpeed;
            g.PixelOffsetMode = PixelOffsetMode.None;
            float fOptimumSize = 6;
            float fTestSize = 6;
            bool bStop = false;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            Font bFont = new Font("Times New Roman", fTestSize);
            // Runs the same font size search as DrawWeekText. fTestSize is incremented after every
            // pass, so when the loop ends it sits one step above the last size tried. The day
            // numbers use that value plus 4 pt: a loop that stops at 8.3 pt leaves 8.4 and draws
            // the numbers at 12.4 pt.
            while (!bStop)
            {
                bFont = new Font("Times New Roman", fTestSize);
                if (g.MeasureString("Wednesday", bFont).Width < iBoxWidth)
                {
                    fOptimumSize = fTestSize;
                    if (fTestSize >= 10)
                    {
                        bStop = true;
                    }
                }
                else
                {
                    bStop = true;
                }

                fTestSize += 0.1f;
            }

            int iDrawn = 0;
            Brush bBrush = new SolidBrush(System.Drawing.Color.Black);
            while (iDrawn < 7)
            {
                // Day numbers are the Sunday's day of month plus the column offset, wrapped once
                // by the length of the Sunday's month. A week that starts on the 29th of a 31-day
                // month reads 29, 30, 31, 1, 2, 3, 4.
                int iDayNum = dtStartDate.Day + iDrawn;
                if (iDayNum > DateTime.DaysInMonth(dtStartDate.Year, dtStartDate.Month))
                {
                    iDayNum -= DateTime.DaysInMonth(dtStartDate.Year, dtStartDate.Month);
                }

                Font aFont = new Font("Times New Roman", (fTestSize + 4));
                int iTextWidth = (int)g.MeasureString(iDayNum.ToString(), aFont).Width;
                int iCenterOffsetX = (iBoxWidth - iTextWidth) / 2;
                g.CompositingQuality = CompositingQuality.HighQuality;
                // Numbers are drawn at y 19, centred in the same way as the day names. A number
                // wider than its column starts left of the column.
                g.DrawString(iDayNum.ToString(), aFont, bBrush, new PointF(iDrawn * iBoxWidth + iCenterOffsetX, 19));
                g.CompositingQuality = CompositingQuality.HighQuality;
                iDrawn++;
            }
        }
       
        /// <summary>
        /// Method that draws the box outlines on the display for week view.
        /// </summary>
        /// <param name="dtStartDate">Start date.</param> 
        /// <param name="dtSelectedDate">Selected date.</param>    
        /// <param name="g">Graphics object.</param>
        /// <returns>Integer of value width of day column pixels.</returns>
        private int DrawWeekBoxes(DateTime dtStartDate, DateTime dtSelectedDate, Graphics g)
        {
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.InterpolationMode = InterpolationMode.Low;
            g.SmoothingMode = SmoothingMode.HighSpeed;
            g.PixelOffsetMode = PixelOffsetMode.None;

            // Column width matches DrawWeekBoxesBars, width / 7 with integer division, so the
            // outlines line up with the tints.
            int iBoxWidth = iWidth / 7;
            Pen pen = new Pen(System.Drawing.Color.Black);
            int iDrawn = 0;

            DayOfWeek dowSelectedDay = dtSelectedDate.DayOfWeek;
            int iSelectedDay = -1;
            TimeSpan tsTimeLeft = new TimeSpan(7, 0, 0, 1);
            // The column outlines and the selected-day frame are drawn only when the selected date
            // lies between zero and seven days plus one second after dtStartDate. Outside that
            // window this routine draws nothing at all.
            if (dtSelectedDate - dtStartDate < tsTimeLeft && dtSelectedDate - dtStartDate >= TimeSpan.Zero)
            {
                int iTodaysDay = -1;
                if (dowSelectedDay == DayOfWeek.Sunday) {
                    iTodaysDay = 0;
                }
                else if (dowSelectedDay == DayOfWeek.Monday)
                {
                    iTodaysDay = 1;
                }
                else if (dowSelectedDay == DayOfWeek.Tuesday)
                {
                    iTodaysDay = 2;
                }
                else if (dowSelectedDay == DayOfWeek.Wednesday)
                {
                    iTodaysDay = 3;
                }
                else if (dowSelectedDay == DayOfWeek.Thursday)
                {
                    iTodaysDay = 4;
                }
                else if (dowSelectedDay == DayOfWeek.Friday)
                {
                    iTodaysDay = 5;
                }
                else if (dowSelectedDay == DayOfWeek.Saturday)
                {
                    iTodaysDay = 6;
                }

                while (iDrawn < 7)
                {
                    // Each outline runs from y -1 to one pixel below the bitmap. The top and
                    // bottom edges fall outside, so only the vertical dividers show.
                    g.DrawRectangle(pen, iBoxWidth * iDrawn, -1, iBoxWidth, iHeight + 2);

                    if (iDrawn == iTodaysDay)
                    {
                        // The selected day gets three nested rectangles, each inset by one more
                        // pixel, starting at y 39 below the header band. Alpha drops through 160,
                        // 144 and 128 from the outer line to the inner one.
                        for (int x = 0; x < 3; x++)
                        {
                            Pen p2 = new Pen(System.Drawing.Color.FromArgb(160 - (x * 16), 0, 0, 200), 1);
                            g.DrawRectangle(p2, iBoxWidth * iDrawn + x + 1, 39 + x, iBoxWidth - 2 - (x * 2), iHeight - 42 - (x * 2));
                            p2.Dispose();
                        }
                    }

                    iDrawn++;
                }
            }

            pen.Dispose();
            return iBoxWidth;
        }

        /// <summary>
        /// Method that changes the color of the schedule default item.
        /// </summary>
        /// <param name="bmThread">Source bitmap.</param>
        /// <param name="cThread">Color of bitmap.</param>
        private void SetThreadBitmapColor(Bitmap bmThread, System.Drawing.Color cThread)
        {
            // Recolors a gray template bitmap in place to the thread color. Each pixel's darkness
            // comes from one channel (R when R ≥ G, else G when G ≥ B, else B) as 255 minus that
            // channel. Every output channel is the thread's channel minus the darkness plus 90,
            // clamped to 0..255. A (200, 200, 200) pixel with thread color (0, 128, 255) has
            // darkness 55 and becomes (35, 163, 255).
            int x = 0;
            int y = 0;
            int iMaxColor = 0;
            while (y < bmThread.Height)
            {
                while (x < bmThread.Width)
                {
                    float fBrightness = bmThread.GetPixel(x, y).GetBrightness();
                    System.Drawing.Color cTemp = bmThread.GetPixel(x, y);
                    int iTempR = cThread.R;
                    int iTempG = cThread.G;
                    int iTempB = cThread.B;
                    if (cTemp.R >= cTemp.G)
                    {
                        iMaxColor = 255 - cTemp.R;
                    }
                    else if (cTemp.G >= cTemp.B)
                    {
                        iMaxColor = 255 - cTemp.G;
                    }
                    else
                    {
                        iMaxColor = 255 - cTemp.B;
                    }

                    iTempR = iTempR - iMaxColor + 90;
                    iTempG = iTempG - iMaxColor + 90;
                    iTempB = iTempB - iMaxColor + 90;

                    // Clamping keeps each channel inside 0..255, because Color.FromArgb throws for
                    // values outside that range.
                    if (iTempR < 0)
                    {
                        iTempR = 0;
                    }

                    if (iTempG < 0)
                    {
                        iTempG = 0;
                    }

                    if (iTempB < 0)
                    {
                        iTempB = 0;
                    }

                    if (iTempR > 255)
                    {
                        iTempR = 255;
                    }

                    if (iTempG > 255)
                    {
                        iTempG = 255;
                    }

                    if (iTempB > 255)
                    {
                        iTempB = 255;
                    }

                    // The three-argument FromArgb produces an opaque color, so any transparency in
                    // the template is lost.
                    bmThread.SetPixel(x, y, System.Drawing.Color.FromArgb(iTempR, iTempG, iTempB));
                    x++;
                }

                y++;
                // x is reset at the end of each row so the inner loop starts the next row at
                // column 0.
                x = 0;
            }
        }

        /// <summary>
        /// Method used for drawing the lines on the display for week view.
        /// </summary>
        /// <param name="StartDate">Start date and time.</param>
        /// <param name="StopDate">Stop date and time.</param>
        /// <param name="iSegmentSize">Size of box.</param>
        /// <param name="g">Graphics object.</param>
        /// <param name="bWeek">Boolean for rendering mode for a whole week.</param>
        /// <param name="bDay">Boolean for rendering mode for a day.</param>
        private void DrawLines(DateTime StartDate, DateTime StopDate, int iSegmentSize, Graphics g, bool bWeek, bool bDay)
        {
            // Views read the flattened list when bViewFlat is set and the raw list otherwise.
            // Either list may be null before any thread has been added.
            ScheduleThread[] stLocal = null;
            if (bViewFlat)
            {
                stLocal = stTimelineFlat;
            }
            else
            {
                stLocal = stTimeline;
            }

            float fFontSize = 12;
            Font fThreadFont = new Font("Times New Roman", fFontSize);
            Bitmap bmThread = null;
            Brush bTexBrush;           
            int iThreadsDrawn = 0;

            // Every thread is marked hidden first. DrawThread_Worker_Week marks the ones it draws
            // as visible, and EndDragDrop considers only visible threads as drop targets.
            for (int i = 0; stLocal != null && i < stLocal.Length; i++)
            {
                stLocal[i].Visible(false);
            }

            // The bar texture comes from Threadgray.bmp in the home directory. Any failure, such
            // as a missing file, falls back to a 10 by 14 solid gray bitmap, so drawing continues
            // without the file.
            try
            {
                bmThread = new Bitmap(Image.FromFile(sHomeDirectory + "\\Threadgray.bmp"));
                bTexBrush = new TextureBrush(Image.FromFile(sHomeDirectory + "\\Threadgray.bmp"));
            }
            catch
            {
                bmThread = new Bitmap(10, 14);
                Graphics gg = Graphics.FromImage(bmThread);
                Brush bg = new SolidBrush(System.Drawing.Color.Gray);
                gg.FillRectangle(bg, 0, 0, 10, 14);
                gg.Dispose();
                bg.Dispose();
                bTexBrush = new TextureBrush(bmThread);
            }

            iThreadsDrawn = 0;
            if (stLocal != null)
            {
                // The hotspot array is rebuilt on every draw with one slot per thread. Slots for
                // threads that are not drawn stay as all-zero rectangles, which the strict tests
                // in CheckHotSpots never match.
                rThreadHotspots = new Rectangle[stLocal.Length];
                int iCount = 0;
                while (iCount < stLocal.Length)
                {
                    // The week x position of the start is days × segment, plus hours × segment /
                    // 24, minutes × segment / 1440 and seconds × segment / 86400, each term
                    // truncated separately. With 140 px segments and a start on Tuesday 06:30
                    // after a Sunday-midnight window start, that is 280 + 35 + 2 + 0 = 317.
                    DateTime dtTimelineStartDate = StartDate;
                    DateTime dtTimelineStopDate = StopDate;
                    DateTime dtStartForThread = stLocal[iCount].GetStartDate();
                    TimeSpan dtDifference = dtStartForThread - dtTimelineStartDate;

                    int iStartDay = 0;
                    int iStartHour = 0;
                    int iStartMinutes = 0;
                    int iStartSeconds = 0;

                    // A start one or more whole days before the window clamps every term to 0, so
                    // the bar begins at the left edge. TimeSpan.Days truncates toward zero, so a
                    // start less than a day earlier keeps Days at 0 with negative hours and
                    // minutes.
                    if (dtDifference.Days < 0)
                    {
                        iStartDay = 0;
                        iStartHour = 0;
                        iStartMinutes = 0;
                        iStartSeconds = 0;
                    }
                    else
                    {
                        iStartDay = dtDifference.Days;
                        iStartHour = dtDifference.Hours;
                        iStartMinutes = dtDifference.Minutes;
                        iStartSeconds = dtDifference.Seconds;
                    }

                    iStartDay *= iSegmentSize;
                    double iStartHourTemp = iStartHour * ((double)iSegmentSize / (double)24);
                    double iStartMinutesTemp = iStartMinutes * ((double)iSegmentSize / (double)1440);
                    double iStartSecondsTemp = iStartSeconds * ((double)iSegmentSize / (double)(86400));
                    iStartHour = (int)iStartHourTemp;
                    iStartMinutes = (int)iStartMinutesTemp;
                    iStartSeconds = (int)iStartSecondsTemp;

                    dtDifference = stLocal[iCount].GetStopDate() - dtTimelineStartDate;
                    int iStopDay = 0;
                    int iStopHour = 0;
                    int iStopMinutes = 0;
                    int iStopSeconds = 0;
                    // Stops within eight days of the window start are placed the same way as the
                    // start. A later stop uses iWidth as its day count, which the multiplication
                    // below turns into iWidth × segment, for example 980 × 140 = 137200, so the
                    // bar runs past the right edge.
                    if (dtDifference.Days < 8)
                    {
                        iStopDay = dtDifference.Days;
                        iStopHour = dtDifference.Hours;
                        iStopMinutes = dtDifference.Minutes;
                        iStopSeconds = dtDifference.Seconds;
                    }
                    else
                    {
                        iStopDay = iWidth;
                        iStopHour = 0;
                        iStopMinutes = 0;
                        iStopSeconds = 0;
                    }

                    iStopDay *= iSegmentSize;
                    double iStopHourTemp = iStopHour * ((double)iSegmentSize / (double)24);
                    double iStopMinutesTemp = iStopMinutes * ((double)iSegmentSize / (double)1440);
                    double iStopSecondsTemp = iStopSeconds * ((double)iSegmentSize / (double)(86400));

                    // In day mode a segment is one hour. Hours scale by the segment width, and
                    // minutes and seconds by segment/60. The start terms are recomputed from the
                    // thread's own start offset.
                    if (bDay)
                    {
                        iStopHourTemp = iStopHour * ((double)iSegmentSize / (double)(1));
                        iStopMinutesTemp = iStopMinutes * ((double)iSegmentSize / (double)(60));
                        iStopSecondsTemp = iStopSeconds * ((double)iSegmentSize / (double)(60));
                        TimeSpan tsStartOffset = dtStartForThread - dtTimelineStartDate;
                        // In day mode, a start before the window resets the whole offset to zero.
                        // iStartDay from the week-style step above is kept and is still added into
                        // iStartX.
                        if (tsStartOffset.Days < 0)
                        {
                            tsStartOffset = TimeSpan.Zero;
                        }

                        iStartHourTemp = tsStartOffset.Hours * ((double)iSegmentSize / (double)(1));
                        iStartMinutesTemp = tsStartOffset.Minutes * ((double)iSegmentSize / (double)(60));
                        iStartSecondsTemp = tsStartOffset.Seconds * ((double)iSegmentSize / (double)(60));
                        iStartHour = (int)iStartHourTemp;
                        iStartMinutes = (int)iStartMinutesTemp;
                        iStartSeconds = (int)iStartSecondsTemp;
                    }

                    iStopHour = (int)iStopHourTemp;
                    iStopMinutes = (int)iStopMinutesTemp;
                    iStopSeconds = (int)iStopSecondsTemp;
                    // iStartX is the bar's left edge, and iStopX becomes its width after the
                    // subtraction. With the example above, a stop at 420 px gives a width of 103
                    // px.
                    int iStartX = iStartDay + iStartHour + iStartSeconds + iStartMinutes;
                    int iStopX = iStopDay + iStopHour + iStopSeconds + iStopMinutes;
                    iStopX -= iStartX;
                    int iY = 1;
                    int iTestY = iY + 2;

                    // Names use white text on threads whose color brightness is below 0.5 and
                    // black text otherwise. Navy (0, 0, 128) has brightness about 0.25 and gets
                    // white; yellow (255, 255, 0) has exactly 0.5 and gets black.
                    Brush bFontColor = new SolidBrush(System.Drawing.Color.Black);
                        if (stLocal[iCount].GetThreadColor().GetBrightness() < 0.5)
                        {
                            bFontColor = new SolidBrush(System.Drawing.Color.White);
                        }

                    Pen pPen = new Pen(System.Drawing.Color.Black, 1);
                    // Each thread gets its own tinted copy of the template, so recoloring never
                    // changes the shared bitmap.
                    Bitmap bTemp = new Bitmap(bmThread);
                    System.Drawing.Color cThreadColor = stLocal[iCount].GetThreadColor();
                    SetThreadBitmapColor(bTemp, cThreadColor);
                    // A thread is drawn when it starts before the window stop and stops after the
                    // day before the window start. Drawn threads stack upward from the bottom in
                    // 25 px rows, with row n having its base at iHeight - 25 - 25 × n. Only drawn
                    // threads advance the row count, so the rows have no gaps.
                    DateTime dtDayBefore = StartDate.Subtract(TimeSpan.FromDays(1));
                    if (stLocal[iCount].GetStartDate() < StopDate && stLocal[iCount].GetStopDate() > dtDayBefore)
                    {
                        // A bar is highlighted when the mouse lies anywhere across the width
                        // within its row's 14 px band, y from iHeight - 25 - 25n to iHeight - 11 -
                        // 25n. Inside the info box the normal size is kept, so hovering over the
                        // box does not enlarge the bars behind it.
                        if (iMouseY >= iHeight - 25 - (iThreadsDrawn * 25) && iMouseY <= iHeight - 11 - (iThreadsDrawn * 25))
                        {
                            if (iMouseX >= rInfoBox.X && iMouseX <= rInfoBox.X + rInfoBox.Width && iMouseY >= rInfoBox.Y && iMouseY <= rInfoBox.Y + rInfoBox.Height)
                            {
                                DrawThread_Worker_Week(g, stLocal[iCount], iStopX, iStartX, iThreadsDrawn, bTemp, iCount, iSegmentSize, bFontColor, fThreadFont, false, bWeek, bDay);
                            }
                            else
                            {
                                DrawThread_Worker_Week(g, stLocal[iCount], iStopX, iStartX, iThreadsDrawn, bTemp, iCount, iSegmentSize, bFontColor, fThreadFont, true, bWeek, bDay);
                            }
                        }
                        else
                        {
                            DrawThread_Worker_Week(g, stLocal[iCount], iStopX, iStartX, iThreadsDrawn, bTemp, iCount, iSegmentSize, bFontColor, fThreadFont, false, bWeek, bDay);
                        }

                        iY += 25;
                        iTestY = iY + 2;
                        iThreadsDrawn++;
                    }

                    bFontColor.Dispose();
                    pPen.Dispose();
                    iCount++;
                }
            }

            // Exclusive-thread shading is painted into a separate bitmap and blended onto the view
            // once, at half opacity. Matrix33 of the color matrix scales alpha, so 0.5 halves the
            // opacity of every painted pixel.
            Bitmap bmShadow = new Bitmap(iWidth, iHeight);
            if (stLocal != null && !bDay)
            {
                // The week variant runs whenever bDay is false, and the day variant otherwise.
                // Neither runs when there are no threads.
                DrawThreadExclusiveShadow_Week(g, stLocal, StartDate, StopDate, iSegmentSize, bmShadow);
            }
            else if (stLocal != null)
            {
                DrawThreadExclusiveShadow_Day(g, stLocal, StartDate, StopDate, iSegmentSize, bmShadow);
            }

            System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
            System.Drawing.Imaging.ColorMatrix cMatrix = new System.Drawing.Imaging.ColorMatrix();
            cMatrix.Matrix33 = (float)0.5;
            imageAttributes.SetColorMatrix(cMatrix);
            g.DrawImage(bmShadow, new Rectangle(0, 0, iWidth, iHeight), 0, 0, iWidth, iHeight, System.Drawing.GraphicsUnit.Pixel, imageAttributes);
            imageAttributes.Dispose();
            bmShadow.Dispose();
        }

        /// <summary>
        /// Method that draws shadows on the thread inside the exclusive thread.
        /// </summary>
        /// <param name="gDraw">Graphics object to draw onto.</param>
        /// <param name="stRender">Array of threads to render.</param>
        /// <param name="StartDate">Start date of timeline.</param>
        /// <param name="StopDate">Stop date of timeline.</param>
        /// <param name="iSegmentSize">Size of segment.</param>
        /// <param name="bmTemp">Temporary bitmap.</param>
        private void DrawThreadExclusiveShadow_Week(Graphics gDraw, ScheduleThread[] stRender, DateTime StartDate, DateTime StopDate, int iSegmentSize, Bitmap bmTemp)
        {
            // Recomputes each thread's start x and width with the same formulas as DrawLines. For
            // threads of type "ex", it then paints black shading for each active weekday's time
            // window onto bmTemp, which the caller blends at half opacity.
            int iThreadsDrawn = 0;
            // gTemp is the caller's graphics object and only receives interpolation and
            // pixel-offset settings. All shading goes through g2, which draws into bmTemp.
            Graphics gTemp = gDraw;
            for (int i = 0; i < stRender.Length; i++)
            {
                DateTime dtTimelineStartDate = StartDate;
                DateTime dtTimelineStopDate = StopDate;
                DateTime dtStartForThread = stRender[i].GetStartDate();
                TimeSpan dtDifference = dtStartForThread - dtTimelineStartDate;

                int iStartDay = 0;
                int iStartHour = 0;
                int iStartMinutes = 0;
                int iStartSeconds = 0;

                if (dtDifference.Days < 0)
                {
                    iStartDay = 0;
                    iStartHour = 0;
                    iStartMinutes = 0;
                    iStartSeconds = 0;
                }
                else
                {
                    iStartDay = dtDifference.Days;
                    iStartHour = dtDifference.Hours;
                    iStartMinutes = dtDifference.Minutes;
                    iStartSeconds = dtDifference.Seconds;
                }

                iStartDay *= iSegmentSize;
                double iStartHourTemp = iStartHour * ((double)iSegmentSize / (double)24);
                double iStartMinutesTemp = iStartMinutes * ((double)iSegmentSize / (double)1440);
                double iStartSecondsTemp = iStartSeconds * ((double)iSegmentSize / (double)(86400));
                iStartHour = (int)iStartHourTemp;
                iStartMinutes = (int)iStartMinutesTemp;
                iStartSeconds = (int)iStartSecondsTemp;

                dtDifference = stRender[i].GetStopDate() - dtTimelineStartDate;
                int iStopDay = 0;
                int iStopHour = 0;
                int iStopMinutes = 0;
                int iStopSeconds = 0;
                if (dtDifference.Days < 8)
                {
                    iStopDay = dtDifference.Days;
                    iStopHour = dtDifference.Hours;
                    iStopMinutes = dtDifference.Minutes;
                    iStopSeconds = dtDifference.Seconds;
                }
                else
                {
                    iStopDay = iWidth;
                    iStopHour = 0;
                    iStopMinutes = 0;
                    iStopSeconds = 0;
                }

                iStopDay *= iSegmentSize;
                double iStopHourTemp = iStopHour * ((double)iSegmentSize / (double)24);
                double iStopMinutesTemp = iStopMinutes * ((double)iSegmentSize / (double)1440);
                double iStopSecondsTemp = iStopSeconds * ((double)iSegmentSize / (double)(86400));

                iStopHour = (int)iStopHourTemp;
                iStopMinutes = (int)iStopMinutesTemp;
                iStopSeconds = (int)iStopSecondsTemp;
                int iStartX = iStartDay + iStartHour + iStartSeconds + iStartMinutes;
                int iStopX = iStopDay + iStopHour + iStopSeconds + iStopMinutes;
                iStopX -= iStartX;

                // This overlap test has no one-day margin, unlike the one in DrawLines. A thread
                // that ends during the day before the window counts as a row there but not here.
                if (stRender[i].GetStartDate() < StopDate && stRender[i].GetStopDate() > StartDate)
                {
                    // EXCLUSIVE THREAD SHADED BACKGROUND
                    if (stRender[i].GetThreadType() == "ex")
                    {
                        gTemp.InterpolationMode = InterpolationMode.NearestNeighbor;
                        gTemp.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        Brush bBrush = new SolidBrush(System.Drawing.Color.Black);
                        // A separate Graphics is made for each exclusive thread and disposed once
                        // all its days are shaded.
                        Graphics g2 = Graphics.FromImage(bmTemp);
                        // For each active day, the inner loop walks all seven columns. Only
                        // columns whose day is active and whose window start falls within the
                        // bar's span receive shading.
                        for (int y = 0; y < stRender[i].GetActiveDays().Length; y++)
                        {
                            if (stRender[i].GetActiveDays()[y])
                            {
                                int startX1 = 0;
                                int stopX1 = 0;
                                // Shading uses only the time of day of the thread's start and
                                // stop, scaled by segment / 24 per hour and segment / 1440 per
                                // minute, so every active day gets the same window.
                                int EX_iHour = stRender[i].GetStopDate().Hour;
                                int EX_iMin = stRender[i].GetStopDate().Minute;
                                double EX_iHourTemp = EX_iHour * ((double)iSegmentSize / (double)24);
                                double EX_iMinTemp = EX_iMin * ((double)iSegmentSize / (double)1440);

                                int ST_iHour = stRender[i].GetStartDate().Hour;
                                int ST_iMin = stRender[i].GetStartDate().Minute;
                                double ST_iHourTemp = ST_iHour * ((double)iSegmentSize / (double)24);
                                double ST_iMinTemp = ST_iMin * ((double)iSegmentSize / (double)1440);
                                int iMidnightSplit = -1;

                                // Only the hour terms are compared, so a stop at an earlier or the
                                // same hour counts as crossing midnight. In that case the stop
                                // moves 24 hours later, and iMidnightSplit keeps its original x.
                                // With 140 px segments, 22:00 to 02:00 gives a start of 128 and an
                                // original stop of 11; the stop moves to 151, so the window spans
                                // 128..151 and runs 11 px into the next column.
                                if (ST_iHourTemp >= EX_iHourTemp)
                                {
                                    iMidnightSplit = (int)(EX_iHourTemp + EX_iMinTemp);
                                    EX_iHourTemp = (EX_iHour + 24) * ((double)iSegmentSize / (double)24);
                                }

                                // startX1 receives the stop's x and stopX1 the start's x, so the
                                // fill width startX1 - stopX1 is the window length.
                                startX1 = (int)(EX_iHourTemp + EX_iMinTemp);
                                stopX1 = (int)(ST_iHourTemp + ST_iMinTemp);

                                for (int x = 0; x < 7; x++)
                                {
                                    if (stRender[i].GetActiveDays()[x])
                                    {
                                        int xStart = x * iSegmentSize + stopX1;
                                        int xStop = startX1 - stopX1;
                                        // When the crossing left iMidnightSplit above 0, a window
                                        // may start up to one extra segment past the bar's end and
                                        // still be shaded. Otherwise it must start inside the bar.
                                        if (iMidnightSplit > 0)
                                        {
                                            if (xStart >= iStartX && xStart <= iStartX + iStopX + iSegmentSize)
                                            {
                                                // Each shade starts at the bottom edge of row n's
                                                // bar and is 25 + 25n tall. It therefore reaches
                                                // past the bitmap's bottom edge and covers every row
                                                // beneath it.
                                                g2.FillRectangle(bBrush, x * iSegmentSize + stopX1, iHeight - 11 - (iThreadsDrawn * 25), startX1 - stopX1, 25 + (iThreadsDrawn * 25));
                                            }
                                        }
                                        else
                                        {
                                            if (xStart >= iStartX && xStart <= iStartX + iStopX)
                                            {
                                                g2.FillRectangle(bBrush, x * iSegmentSize + stopX1, iHeight - 11 - (iThreadsDrawn * 25), startX1 - stopX1, 25 + (iThreadsDrawn * 25));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        g2.Dispose();
                        bBrush.Dispose();
                    }

                    iThreadsDrawn++;
                }
            }
        }

        /// <summary>
        /// Method that draws shadows on the thread inside the exclusive thread.
        /// </summary>
        /// <param name="gDraw">Graphics object to draw onto.</param>
        /// <param name="stRender">Array of threads to render.</param>
        /// <param name="StartDate">Start date of timeline.</param>
        /// <param name="StopDate">Stop date of timeline.</param>
        /// <param name="iSegmentSize">Size of segment.</param>
        /// <param name="bmTemp">Temporary bitmap.</param>
        private void DrawThreadExclusiveShadow_Day(Graphics gDraw, ScheduleThread[] stRender, DateTime StartDate, DateTime StopDate, int iSegmentSize, Bitmap bmTemp)
        {
            // Day-view shading for "ex" threads. For the displayed weekday, it shades the thread's
            // hour window in gray on bmTemp. A window that crosses midnight is split into a head
            // from the left edge and a tail running to the right edge. Rows advance for every
            // thread, drawn or not.
            int iThreadsDrawn = 0;
            Graphics gTemp = Graphics.FromImage(bmTemp);
            for (int i = 0; i < stRender.Length; i++)
            {
                DateTime dtTimelineStartDate = StartDate;
                DateTime dtTimelineStopDate = StopDate;
                int iStartDay = 0;
                int iStartHour = 0;
                int iStartMinutes = 0;
                int iStartSeconds = 0;

                ScheduleThread stThread = stRender[i];
                int iStopDay = 0;
                // The hour and minute terms below only decide whether the window crosses midnight,
                // using the same hour-only comparison as the week shading.
                int iStopHour = stThread.GetStopDate().Hour;
                int iStopMinutes = stThread.GetStopDate().Minute;
                double iStopHourTemp = iStopHour * ((double)iSegmentSize / (double)24);
                double iStopMinutesTemp = iStopMinutes * ((double)iSegmentSize / (double)1440);
                int iStartHour2 = stThread.GetStartDate().Hour;
                int iStartMinutes2 = stThread.GetStartDate().Minute;
                double iStartHourTemp2 = iStartHour2 * ((double)iSegmentSize / (double)24);
                double iStartMinutesTemp2 = iStartMinutes2 * ((double)iSegmentSize / (double)1440);
                int iStartX2 = iStartDay + iStartHour2 + iStartSeconds + iStartMinutes2;
                int iStopX2 = iStopDay + iStopHour + iStartSeconds + iStopMinutes;
                iStopX2 -= iStartX2;
                int iMidnightSplit = -1;
                if (iStartHourTemp2 >= iStopHourTemp)
                {
                    iMidnightSplit = (int)(iStopHourTemp + iStopMinutesTemp);
                    iStopHourTemp = (iStopHour + 24) * ((double)iSegmentSize / (double)24);
                }

                int xStop = (int)(iStopHourTemp + iStopMinutesTemp);
                int xStart = (int)(iStartHourTemp2 + iStartMinutesTemp2);

                Brush bBrush = new SolidBrush(System.Drawing.Color.Gray);

                // EXCLUSIVE THREAD SHADED BACKGROUND
                if (stRender[i].GetThreadType() == "ex")
                {
                    DateTime dtDayBefore = StartDate.Subtract(TimeSpan.FromDays(1));
                    if (stRender[i].GetStartDate() < StopDate && stRender[i].GetStopDate() > dtDayBefore)
                    {
                        DateTime dtSelectedDate = dtDisplayStartTime;
                        int iSelDay = GetDayOfWeek(dtSelectedDate.DayOfWeek);
                        // In day mode a segment is one hour, so x is hour × segment plus minute ×
                        // segment / 60. With 40 px segments, 13:30 lands at 520 + 20 = 540.
                        int x1 = stThread.GetStartDate().Hour * iSegmentSize;
                        int x2 = (int)(stThread.GetStartDate().Minute * ((double)iSegmentSize / (double)60));
                        int iStartX = x1 + x2;
                        // The stop's minute term uses integer division, so with segments narrower
                        // than 60 px it adds nothing. At 40 px, 40 / 60 is 0, and a 14:45 stop
                        // maps to 560.
                        int iStopX = stThread.GetStopDate().Hour * iSegmentSize + (stThread.GetStopDate().Minute * (iSegmentSize / 60)) - iStartX;
                        if (iMidnightSplit == -1)
                        {
                            // Without a midnight crossing, the window is shaded only when the
                            // displayed weekday is active for the thread.
                            if (stThread.GetActiveDays()[iSelDay])
                            {
                                gTemp.FillRectangle(bBrush, iStartX, iHeight - 11 - (iThreadsDrawn * 25), iStopX, 25 + (iThreadsDrawn * 25));
                            }
                        }
                        else
                        {
                            // With a crossing, the head from x 0 to the stop belongs to the run
                            // that began the previous day. It therefore checks the previous
                            // weekday's flag, wrapping Sunday back to Saturday, and also needs the
                            // thread to have started by the displayed time. The tail from the
                            // start to the right edge checks the displayed weekday.
                            iStopX = stThread.GetStopDate().Hour;
                            iStopX *= iSegmentSize;
                            int g = stThread.GetStopDate().Minute;
                            g = (int)(g * ((double)iSegmentSize / (double)60));
                            iStopX += g;
                            iSelDay--;
                            if (iSelDay < 0)
                            {
                                iSelDay = 6;
                            }

                            if (stThread.GetActiveDays()[iSelDay])
                            {
                                if (stThread.GetStartDate() <= dtSelectedDate)
                                {
                                    gTemp.FillRectangle(bBrush, 0, iHeight - 11 - (iThreadsDrawn * 25), iStopX, 25 + (iThreadsDrawn * 25));
                                }
                            }

                            iSelDay++;
                            if (iSelDay > 6)
                            {
                                iSelDay = 0;
                            }

                            if (stThread.GetActiveDays()[iSelDay])
                            {
                                gTemp.FillRectangle(bBrush, iStartX, iHeight - 11 - (iThreadsDrawn * 25), iWidth, 25 + (iThreadsDrawn * 25));
                            }
                        }
                    }
                }

                iThreadsDrawn++;
            }

            gTemp.Dispose();
        }

        /// <summary>
        /// Method that actually draws the threads for week and day rendering.
        /// </summary>
        /// <param name="gDraw">Graphics object to draw onto.</param>
        /// <param name="stWork">Thread to work with.</param>
        /// <param name="iStopTime">Stop position.</param>
        /// <param name="iStartTime">Start position.</param>
        /// <param name="iThreadsDrawn">Number of threads in the drawn queue.</param>
        /// <param name="bmThread">Bitmap object to use for drawing.</param>
        /// <param name="iCount">Iteration of drawing.</param>
        /// <param name="iSegmentSize">Segment size in pixels of each segment.</param>
        /// <param name="bFontColor">Brush used for writing thread name.</param>
        /// <param name="fFont">Font used for writing thread name.</param>
        /// <param name="bHighlight">Denotes if the thread is to be highlighted.</param>
        /// <param name="bWeek">Boolean for rendering mode for a whole week.</param>
        /// <param name="bDay">Boolean for rendering mode for a day.</param>
        private void DrawThread_Worker_Week(
            Graphics gDraw, 
            ScheduleThread stWork, 
            int iStopTime, 
            int iStartTime, 
            int iThreadsDrawn, 
            Bitmap bmThread, 
            int iCount, 
            int iSegmentSize,
            Brush bFontColor,
            Font fFont,
            bool bHighlight,
            bool bWeek,
            bool bDay)
        {
            // Highlighted bars are 18 px tall with their top 27 px above the row base. Normal bars
            // are 14 px tall with their top 25 px above it, so a highlight grows by 2 px upward
            // and 2 px downward.
            int iYOffset = 14;
            int iSelected = 25;
            if (bHighlight)
            {
                iYOffset = 18;
                iSelected = 27;
            }

            Graphics g = gDraw;
            DateTime TEMP_DATE = stWork.GetStartDate();
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            // Length, x and y are stored on the thread, and Visible(true) makes it a drop target
            // for EndDragDrop. The y set here uses the normal 25 px offset even for a highlighted
            // bar.
            stWork.SetLength(iStopTime);
            stWork.SetYPosition(iHeight - 25 - (iThreadsDrawn * 25));
            stWork.SetXPosition(iStartTime);
            stWork.Visible(true);

            int iStopHour = stWork.GetStopDate().Hour;
            int iStopMinutes = stWork.GetStopDate().Minute;
            double iStopHourTemp = iStopHour * ((double)iSegmentSize / (double)24);
            double iStopMinutesTemp = iStopMinutes * ((double)iSegmentSize / (double)1440);
            int iStartHour2 = stWork.GetStartDate().Hour;
            int iStartMinutes2 = stWork.GetStartDate().Minute;
            double iStartHourTemp2 = iStartHour2 * ((double)iSegmentSize / (double)24);
            double iStartMinutesTemp2 = iStartMinutes2 * ((double)iSegmentSize / (double)1440);
            int iMidnightSplit = -1;
            // Same midnight test as the shading code: only hour terms are compared. A crossing
            // moves the stop 24 hours on and keeps its original x in iMidnightSplit.
            if (iStartHourTemp2 >= iStopHourTemp)
            {
                iMidnightSplit = (int)(iStopHourTemp + iStopMinutesTemp);
                iStopHourTemp = (iStopHour + 24) * ((double)iSegmentSize / (double)24);
            }

            int xStop = (int)(iStopHourTemp + iStopMinutesTemp);
            int xStart = (int)(iStartHourTemp2 + iStartMinutesTemp2);

            int iStopHour2 = -1;

            if (bWeek)
            {
                // In week mode the tinted template is stretched over the whole bar, from
                // iStartTime across iStopTime pixels. That rectangle becomes the hotspot for
                // clicks and dragging.
                Rectangle rTemp = new Rectangle(iStartTime, iHeight - iSelected - (iThreadsDrawn * 25), iStopTime, iYOffset);
                g.DrawImage(bmThread, rTemp);
                rThreadHotspots[iCount] = rTemp;
            }
            else if (bDay)
            {
                // Day mode works from the time of day, using the displayed date's weekday rather
                // than the offsets passed in. iStartTime only places the gray lead-in before the
                // run.
                DateTime dtSelectedDate = dtDisplayStartTime;
                int iSelDay = GetDayOfWeek(dtSelectedDate.DayOfWeek);
                int x1 = stWork.GetStartDate().Hour * iSegmentSize;
                int x2 = (int)(stWork.GetStartDate().Minute * ((double)iSegmentSize / (double)60));
                int iStartX = x1 + x2;
                iStopHour2 = stWork.GetStopDate().Hour * iSegmentSize + (stWork.GetStopDate().Minute * (iSegmentSize / 60)) - iStartX;
                if (iMidnightSplit == -1)
                {
                    Color cc1 = Color.FromArgb(64, Color.Gray);
                    Brush bb1 = new SolidBrush(cc1);
                    // Without a crossing, three parts are drawn. A translucent gray lead-in shows
                    // that the thread began before the displayed time. The run itself uses the
                    // template on active days and a faint thread color on inactive ones. A gray
                    // trail runs to the right edge when the thread continues past the displayed
                    // time.
                    if (stWork.GetStartDate() < dtSelectedDate)
                    {
                        g.FillRectangle(bb1, iStartTime, iHeight - iSelected - (iThreadsDrawn * 25), iStartX, iYOffset);
                    }

                    if (stWork.GetActiveDays()[iSelDay])
                    {
                        g.DrawImage(bmThread, iStartX, iHeight - iSelected - (iThreadsDrawn * 25), iStopHour2, iYOffset);
                    }
                    else
                    {
                        Color cc2 = Color.FromArgb(64, stWork.GetThreadColor());
                        Brush bb2 = new SolidBrush(cc2);
                        g.FillRectangle(bb2, iStartX, iHeight - iSelected - (iThreadsDrawn * 25), iStopHour2, iYOffset);
                        bb2.Dispose();
                    }

                    if (stWork.GetStopDate() > dtSelectedDate)
                    {
                        g.FillRectangle(bb1, iStartX + iStopHour2, iHeight - iSelected - (iThreadsDrawn * 25), iWidth, iYOffset);
                    }

                    bb1.Dispose();
                }
                else
                {
                    // With a crossing, the stop x is recomputed with a double segment / 60 factor.
                    // The head from x 0 belongs to the previous day's run, a gray gap fills from
                    // the stop to the start while the thread spans the displayed time, and the
                    // tail from the start to the right edge belongs to today's run.
                    iStopHour2 = stWork.GetStopDate().Hour;
                    iStopHour2 *= iSegmentSize;
                    int g2 = stWork.GetStopDate().Minute;
                    g2 = (int)(g2 * ((double)iSegmentSize / (double)60));
                    iStopHour2 += g2;
                    iSelDay--;
                    if (iSelDay < 0)
                    {
                        iSelDay = 6;
                    }

                    if (stWork.GetActiveDays()[iSelDay])
                    {
                        if (stWork.GetStartDate() <= dtSelectedDate)
                        {
                            g.DrawImage(bmThread, 0, iHeight - iSelected - (iThreadsDrawn * 25), iStopHour2, iYOffset);
                        }
                    }
                    else
                    {
                        Color cc1 = Color.FromArgb(64, stWork.GetThreadColor());
                        Brush bb2 = new SolidBrush(cc1);
                        g.FillRectangle(bb2, 0, iHeight - iSelected - (iThreadsDrawn * 25), iStopHour2, iYOffset);
                        bb2.Dispose();
                    }

                    iSelDay++;
                    if (iSelDay > 6)
                    {
                        iSelDay = 0;
                    }

                    Color c1 = Color.FromArgb(64, Color.Gray);
                    Brush b1 = new SolidBrush(c1);
                    if (stWork.GetStartDate() < dtSelectedDate && stWork.GetStopDate() > dtSelectedDate)
                    {
                        g.FillRectangle(b1, iStopHour2, iHeight - iSelected - (iThreadsDrawn * 25), iStartX - iStopHour2, iYOffset);
                    }

                    b1.Dispose();

                    if (stWork.GetActiveDays()[iSelDay])
                    {
                        g.DrawImage(bmThread, iStartX, iHeight - iSelected - (iThreadsDrawn * 25), iWidth, iYOffset);
                    }
                    else
                    {
                        if (dtSelectedDate <= stWork.GetStopDate())
                        {
                            Color cc1 = Color.FromArgb(64, stWork.GetThreadColor());
                            Brush bb2 = new SolidBrush(cc1);
                            g.FillRectangle(bb2, iStartX, iHeight - iSelected - (iThreadsDrawn * 25), iWidth, iYOffset);
                            bb2.Dispose();
                        }
                    }
                }

                // The day-mode hotspot starts at the run's x and is one segment wider than
                // iStopHour2. With a crossing, iStopHour2 holds the stop's x rather than a width.
                rThreadHotspots[iCount] = new Rectangle(iStartX, iHeight - iSelected - (iThreadsDrawn * 25), iStopHour2 + iSegmentSize, iYOffset);
            }

            // EXCLUSIVE THREAD SHADED BACKGROUND
            if (bWeek)
            {
                // This runs for every thread type. For each inactive weekday, a faint block in the
                // thread color covers that day's time window when the window's start falls inside
                // the bar, marking the days on which the thread does not run.
                for (int y = 0; y < stWork.GetActiveDays().Length; y++)
                {
                    if (!stWork.GetActiveDays()[y])
                    {
                        Color c1 = Color.FromArgb(64, stWork.GetThreadColor());
                        Brush b1 = new SolidBrush(c1);
                        int xStart2 = y * iSegmentSize + xStart;
                        int xStop2 = xStop - xStart;
                        if (xStart2 >= iStartTime && xStart2 < iStartTime + iStopTime)
                        {
                            g.FillRectangle(b1, xStart2, iHeight - iSelected - (iThreadsDrawn * 25), xStop2, iYOffset);
                            // For a shaded window that crosses midnight, the part after midnight
                            // at the start of the week is shaded as well, from x 0 to
                            // iMidnightSplit, unless that point lies left of the bar's start.
                            if (iMidnightSplit > 0)
                            {
                                if (iMidnightSplit >= iStartTime)
                                {
                                    g.FillRectangle(b1, 0, iHeight - iSelected - (iThreadsDrawn * 25), iMidnightSplit, iYOffset);
                                }
                            }
                        }

                        b1.Dispose();
                    }
                }
            }

            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            // The name is drawn 5 px in from the bar's start and 27 px above the row base, in the
            // same place whether or not the bar is highlighted.
            g.DrawString(stWork.GetName(), fFont, bFontColor, new PointF((float)iStartTime + 5, (float)iHeight - 27 - (iThreadsDrawn * 25)));
        }

        /// <summary>
        /// Method that draws lines for the day render mode.
        /// </summary>
        /// <param name="StartDate">Start date and time.</param>
        /// <param name="StopDate">Stop date and time.</param>
        /// <param name="iSegmentSize">Size of segment in pixels.</param>
        /// <param name="g">Graphics object.</param>
        private void DrawLinesDay(DateTime StartDate, DateTime StopDate, int iSegmentSize, Graphics g)
        {
            // Day-view bar drawing with hour-sized segments. Each thread's offset from the window
            // start becomes x = hours × segment + minutes × segment / 60 + seconds × segment /
            // 3600, and bars stack upward in 25 px rows. A second pass shades "ex" threads one
            // hour column at a time on a bitmap that is blended at half opacity.
            ScheduleThread[] stLocal = null;
            if (bViewFlat)
            {
                stLocal = stTimelineFlat;
            }
            else
            {
                stLocal = stTimeline;
            }

            float fFontSize = 12;
            Font fThreadFont = new Font("Times New Roman", fFontSize);
            Bitmap bmThread = null;
            try
            {
                bmThread = new Bitmap(Image.FromFile(sHomeDirectory + "\\Threadgray.bmp"));
            }
            catch
            {
                bmThread = new Bitmap(10, 14);
                Graphics gg = Graphics.FromImage(bmThread);
                Brush bg = new SolidBrush(System.Drawing.Color.Gray);
                gg.FillRectangle(bg, 0, 0, 10, 14);
                bg.Dispose();
                gg.Dispose();
            }

            int iThreadsDrawn = 0;
            if (stLocal != null)
            {
                rThreadHotspots = new Rectangle[stLocal.Length];
                int iCount = 0;
                while (iCount < stLocal.Length)
                {
                    DateTime dtTimelineStartDate = StartDate;
                    DateTime dtTimelineStopDate = StopDate;
                    DateTime dtStartForThread = stLocal[iCount].GetStartDate();
                    TimeSpan dtDifference = dtStartForThread - dtTimelineStartDate;

                    int iStartDay = 0;
                    int iStartHour = 0;
                    int iStartMinutes = 0;
                    int iStartSeconds = 0;

                    // Only the Hours component is tested and used, so whole days in the offset are
                    // dropped. A start two days and three hours after the window start lands at
                    // the three-hour mark.
                    if (dtDifference.Hours < 0)
                    {
                        iStartDay = 0;
                        iStartHour = 0;
                        iStartMinutes = 0;
                        iStartSeconds = 0;
                    }
                    else
                    {
                        // Each variable here holds the next smaller unit: iStartDay receives
                        // hours, iStartHour minutes and iStartMinutes seconds, matching the scale
                        // factors below. With 40 px segments, 09:15:00 gives 360 + 10 + 0 = 370.
                        iStartDay = dtDifference.Hours;
                        iStartHour = dtDifference.Minutes;
                        iStartMinutes = dtDifference.Seconds;
                    }

                    iStartDay *= iSegmentSize;
                    double iStartHourTemp = iStartHour * ((double)iSegmentSize / (double)60);
                    double iStartMinutesTemp = iStartMinutes * ((double)iSegmentSize / (double)3600);
                    iStartHour = (int)iStartHourTemp;
                    iStartMinutes = (int)iStartMinutesTemp;
                    dtDifference = stLocal[iCount].GetStopDate() - dtTimelineStartDate;

                    int iStopDay = 0;
                    int iStopHour = 0;
                    int iStopMinutes = 0;
                    // Stops less than one day after the window start are placed the same way. Any
                    // later stop uses iWidth × segment and runs past the right edge.
                    if (dtDifference.Days < 1)
                    {
                        iStopDay = dtDifference.Hours;
                        iStopHour = dtDifference.Minutes;
                        iStopMinutes = dtDifference.Seconds;
                    }
                    else
                    {
                        iStopDay = iWidth;
                        iStopHour = 0;
                        iStopMinutes = 0;
                    }

                    iStopDay *= iSegmentSize;
                    double iStopHourTemp = iStopHour * ((double)iSegmentSize / (double)60);
                    double iStopMinutesTemp = iStopMinutes * ((double)iSegmentSize / (double)3600);
                    iStopHour = (int)iStopHourTemp;
                    iStopMinutes = (int)iStopMinutesTemp;
                    int iStartX = iStartDay + iStartMinutes + iStartHour;
                    int iStopX = iStopDay + iStopMinutes + iStopHour;
                    iStopX -= iStartX;

                    int iY = 1;
                    int iTestY = iY + 2;
                    Brush bFontColor = null;
                    // Text is white on threads whose brightness is below 0.5 and black otherwise,
                    // the same rule as in DrawLines.
                    if (stLocal[iCount].GetThreadColor().GetBrightness() < 0.5)
                    {
                        bFontColor = new SolidBrush(System.Drawing.Color.White);

                    }
                    else
                    {
                        bFontColor = new SolidBrush(System.Drawing.Color.Black);
                    }

                    Pen pPen = new Pen(System.Drawing.Color.Black, 1);
                    // Repeats the per-pixel tint of SetThreadBitmapColor on a fresh copy of the
                    // template, with the same darkness, +90 offset and clamping.
                    Bitmap bmTemp = new Bitmap(bmThread);
                    System.Drawing.Color cc = stLocal[iCount].GetThreadColor();
                    int iR = cc.R;
                    int iG = cc.G;
                    int iB = cc.B;
                    int iMaxColor = 0;
                    int iY1 = 0;
                    int iX1 = 0;
                    while (iY1 < bmTemp.Height)
                    {
                        while (iX1 < bmTemp.Width)
                        {
                            float fBrightness = bmTemp.GetPixel(iX1, iY1).GetBrightness();
                            System.Drawing.Color cTemp = bmTemp.GetPixel(iX1, iY1);
                            cc = stLocal[iCount].GetThreadColor();
                            iR = cc.R;
                            iG = cc.G;
                            iB = cc.B;
                            if (cTemp.R >= cTemp.G)
                            {
                                iMaxColor = 255 - cTemp.R;
                            }
                            else if (cTemp.G >= cTemp.B)
                            {
                                iMaxColor = 255 - cTemp.G;
                            }
                            else
                            {
                                iMaxColor = 255 - cTemp.B;
                            }

                            iR = iR - iMaxColor + 90;
                            iG = iG - iMaxColor + 90;
                            iB = iB - iMaxColor + 90;

                            if (iR < 0)
                            {
                                iR = 0;
                            }

                            if (iG < 0)
                            {
                                iG = 0;
                            }

                            if (iB < 0)
                            {
                                iB = 0;
                            }

                            if (iR > 255)
                            {
                                iR = 255;
                            }

                            if (iG > 255)
                            {
                                iG = 255;
                            }

                            if (iB > 255)
                            {
                                iB = 255;
                            }

                            bmTemp.SetPixel(iX1, iY1, System.Drawing.Color.FromArgb(iR, iG, iB));
                            iX1++;
                        }

                        iY1++;
                        iX1 = 0;
                    }

                    // Threads are drawn only when they overlap the window itself, with no one-day
                    // margin.
                    if (stLocal[iCount].GetStartDate() < StopDate && stLocal[iCount].GetStopDate() > StartDate)
                    {
                        // Here hovering needs both the x inside the bar and the y inside the row
                        // band. A hovered bar outside the info box is drawn 18 px tall with
                        // bicubic scaling; every other bar is drawn at the normal 14 px.
                        if (iMouseX >= iStartX && iMouseX <= iStopX + iStartX && iMouseY >= iHeight - 25 - (iThreadsDrawn * 25) && iMouseY <= iHeight - 11 - (iThreadsDrawn * 25))
                        {
                            if (iMouseX >= rInfoBox.X && iMouseX <= rInfoBox.X + rInfoBox.Width && iMouseY >= rInfoBox.Y && iMouseY <= rInfoBox.Y + rInfoBox.Height)
                            {
                                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                stLocal[iCount].SetLength(iStopX);
                                stLocal[iCount].SetXPosition(iStartX);
                                stLocal[iCount].SetYPosition(iHeight - 25 - (iThreadsDrawn * 25));
                                stLocal[iCount].Visible(true);
                                g.DrawImage(bmTemp, iStartX, iHeight - 25 - (iThreadsDrawn * 25), iStopX, 14);
                                rThreadHotspots[iCount] = new Rectangle(iStartX, iHeight - 25 - (iThreadsDrawn * 25), iStopX, 14);
                                // (int)DayOfWeek gives 0 for Sunday, which matches the active-day
                                // array. When the window's weekday is inactive, a solid band in
                                // the thread color covers the row across the full width, on top of
                                // the bar.
                                if (!stLocal[iCount].GetActiveDays()[(int)StartDate.DayOfWeek])
                                {
                                    Brush brInActive = new SolidBrush(stLocal[iCount].GetThreadColor());
                                    g.FillRectangle(brInActive, 0, iHeight - 24 - (iThreadsDrawn * 25), iWidth, 12);
                                    brInActive.Dispose();
                                }

                                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                                g.DrawString(stLocal[iCount].GetName(), fThreadFont, bFontColor, new PointF((float)iStartX + 5, (float)iHeight - 27 - (iThreadsDrawn * 25)));
                            }
                            else
                            {
                                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                stLocal[iCount].SetLength(iStopX);
                                stLocal[iCount].SetXPosition(iStartX);
                                stLocal[iCount].SetYPosition(iHeight - 25 - (iThreadsDrawn * 25));
                                stLocal[iCount].Visible(true);
                                g.DrawImage(bmTemp, iStartX, iHeight - 27 - (iThreadsDrawn * 25), iStopX, 18);
                                rThreadHotspots[iCount] = new Rectangle(iStartX, iHeight - 27 - (iThreadsDrawn * 25), iStopX, 18);
                                if (!stLocal[iCount].GetActiveDays()[(int)StartDate.DayOfWeek])
                                {
                                    Brush brInActive = new SolidBrush(stLocal[iCount].GetThreadColor());
                                    g.FillRectangle(brInActive, 0, iHeight - 26 - (iThreadsDrawn * 25), iWidth, 16);
                                    brInActive.Dispose();
                                }

                                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                                g.DrawString(stLocal[iCount].GetName(), fThreadFont, bFontColor, new PointF((float)iStartX + 5, (float)iHeight - 27 - (iThreadsDrawn * 25)));
                            }
                        }
                        else
                        {
                            g.InterpolationMode = InterpolationMode.NearestNeighbor;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            stLocal[iCount].SetLength(iStopX);
                            stLocal[iCount].SetXPosition(iStartX);
                            stLocal[iCount].SetYPosition(iHeight - 25 - (iThreadsDrawn * 25));
                            stLocal[iCount].Visible(true);
                            g.DrawImage(bmTemp, iStartX, iHeight - 25 - (iThreadsDrawn * 25), iStopX, 14);
                            rThreadHotspots[iCount] = new Rectangle(iStartX, iHeight - 25 - (iThreadsDrawn * 25), iStopX, 14);
                            if (!stLocal[iCount].GetActiveDays()[(int)StartDate.DayOfWeek])
                            {
                                Brush brInActive = new SolidBrush(stLocal[iCount].GetThreadColor());
                                g.FillRectangle(brInActive, 0, iHeight - 24 - (iThreadsDrawn * 25), iWidth, 12);
                                brInActive.Dispose();
                            }

                            g.TextRenderingHint = TextRenderingHint.AntiAlias;
                            g.DrawString(stLocal[iCount].GetName(), fThreadFont, bFontColor, new PointF((float)iStartX + 5, (float)iHeight - 27 - (iThreadsDrawn * 25)));
                        }

                        iY += 25;
                        iTestY = iY + 2;
                        iThreadsDrawn++;
                    }

                    bFontColor.Dispose();
                    pPen.Dispose();
                    iCount++;
                    bmTemp.Dispose();
                }

                // The row counter restarts for the shading pass, which recomputes each bar's
                // position with the same hour-based formulas.
                iThreadsDrawn = 0;

                Bitmap bmShadow = new Bitmap(iWidth, iHeight);
                for (int j = 0; j < stLocal.Length; j++)
                {
                    DateTime dtTimelineStartDate = StartDate;
                    DateTime dtTimelineStopDate = StopDate;
                    DateTime dtStartForThread = stLocal[j].GetStartDate();
                    TimeSpan dtDifference = dtStartForThread - dtTimelineStartDate;
                    int iStartDay = 0;
                    int iStartHour = 0;
                    int iStartMinutes = 0;
                    int iStartSeconds = 0;
                    if (dtDifference.Hours < 0)
                    {
                        iStartDay = 0;
                        iStartHour = 0;
                        iStartMinutes = 0;
                        iStartSeconds = 0;
                    }
                    else
                    {
                        iStartDay = dtDifference.Hours;
                        iStartHour = dtDifference.Minutes;
                        iStartMinutes = dtDifference.Seconds;
                    }

                    iStartDay *= iSegmentSize;
                    double iStartHourTemp = iStartHour * ((double)iSegmentSize / (double)60);
                    double iStartMinutesTemp = iStartMinutes * ((double)iSegmentSize / (double)3600);
                    iStartHour = (int)iStartHourTemp;
                    iStartMinutes = (int)iStartMinutesTemp;
                    dtDifference = stLocal[j].GetStopDate() - dtTimelineStartDate;
                    int iStopDay = 0;
                    int iStopHour = 0;
                    int iStopMinutes = 0;
                    if (dtDifference.Days < 1)
                    {
                        iStopDay = dtDifference.Hours;
                        iStopHour = dtDifference.Minutes;
                        iStopMinutes = dtDifference.Seconds;
                    }
                    else
                    {
                        iStopDay = iWidth;
                        iStopHour = 0;
                        iStopMinutes = 0;
                    }

                    iStopDay *= iSegmentSize;
                    double iStopHourTemp = iStopHour * ((double)iSegmentSize / (double)60);
                    double iStopMinutesTemp = iStopMinutes * ((double)iSegmentSize / (double)3600);
                    iStopHour = (int)iStopHourTemp;
                    iStopMinutes = (int)iStopMinutesTemp;

                    int iStartX = iStartDay + iStartMinutes + iStartHour;
                    int iStopX = iStopDay + iStopMinutes + iStopHour;
                    iStopX -= iStartX;

                    // EXCLUSIVE THREAD SHADED BACKGROUND
                    if (stLocal[j].GetStartDate() < StopDate && stLocal[j].GetStopDate() > StartDate)
                    {
                        if (stLocal[j].GetThreadType() == "ex")
                        {
                            Brush bBrush = new SolidBrush(System.Drawing.Color.Gray);
                            Graphics g2 = Graphics.FromImage(bmShadow);
                            g2.InterpolationMode = InterpolationMode.NearestNeighbor;
                            g2.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            // Walks the 25 hour columns 0..24. For each one, startX1 and stopX1
                            // become the left edge and width of the part of the bar inside that
                            // column. With 40 px segments and a bar from 50 to 70, column 0 is
                            // cleared, column 1 gets x 50 with width (40 - 50 + 70) % 40 = 20, and
                            // later columns get width 0.
                            for (int y = 0; y < 25; y++)
                            {
                                if (stLocal[j].GetActiveDays()[(int)StartDate.DayOfWeek])
                                {
                                    int startX1 = 0;
                                    int stopX1 = 0;
                                    // When the bar starts inside the column, stopX1 begins as the
                                    // negative distance from the column's left edge to the start,
                                    // so adding the end afterwards yields the length inside the
                                    // column.
                                    if (iStartX >= y * iSegmentSize && iStartX < (y + 1) * iSegmentSize)
                                    {
                                        startX1 = iStartX;
                                        stopX1 = (y * iSegmentSize) - iStartX;
                                    }
                                    else if (iStartX < y * iSegmentSize)
                                    {
                                        startX1 = (y * iSegmentSize);
                                    }

                                    // An end inside the column closes the part there, taken modulo
                                    // the segment. An end beyond the column fills it to the right
                                    // edge.
                                    if (iStartX + iStopX < (y + 1) * iSegmentSize && iStartX + iStopX >= y * iSegmentSize)
                                    {
                                        stopX1 += iStartX + iStopX;
                                        stopX1 %= iSegmentSize;
                                    }
                                    else if (iStartX + iStopX >= (y + 1) * iSegmentSize)
                                    {
                                        stopX1 += iSegmentSize;
                                    }

                                    // Columns lying fully left of the bar's start are cleared,
                                    // since their last pixel is at or before iStartX.
                                    if ((y * iSegmentSize) <= iStartX && (((y + 1) * iSegmentSize) - 1) <= iStartX)
                                    {
                                        startX1 = 0;
                                        stopX1 = 0;
                                    }

                                    g2.FillRectangle(bBrush, startX1, iHeight - 11 - (iThreadsDrawn * 25), stopX1, 25 + (iThreadsDrawn * 25));
                                }
                            }

                            g2.Dispose();
                            bBrush.Dispose();
                        }

                        iThreadsDrawn++;
                    }
                }

                // The shading bitmap is blended at half opacity, as in DrawLines.
                System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                System.Drawing.Imaging.ColorMatrix cMatrix = new System.Drawing.Imaging.ColorMatrix();
                cMatrix.Matrix33 = (float)0.5;
                imageAttributes.SetColorMatrix(cMatrix);
                g.DrawImage(bmShadow, new Rectangle(0, 0, iWidth, iHeight), 0, 0, iWidth, iHeight, System.Drawing.GraphicsUnit.Pixel, imageAttributes);
                imageAttributes.Dispose();
                bmShadow.Dispose();
            }

            fThreadFont.Dispose();
            bmThread.Dispose();
        }

        /// <summary>
        /// Method that draws hour boxes.
        /// </summary>
        /// <param name="g">Graphics object.</param>
        /// <param name="StartDate">Start date.</param>
        /// <returns>Pixel width of column.</returns>
        private int DrawHourBoxes(Graphics g, DateTime StartDate)
        {
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.InterpolationMode = InterpolationMode.Low;
            g.SmoothingMode = SmoothingMode.HighSpeed;
            g.PixelOffsetMode = PixelOffsetMode.None;

            // There are 24 hour columns of width / 24 with integer division. At 1000 px each
            // column is 41 px, and 16 px stay unused at the right.
            int iBoxWidth = iWidth / 24;
            Pen pen = new Pen(System.Drawing.Color.Black);

            int iDrawn = 0;
            int iCurrentHour = 0;
            // The current hour is tinted red only when now lies between StartDate, including its
            // time of day, and the next midnight after it.
            DateTime schedStopDate = StartDate.AddDays(1).Date;
            bool bSelectedToday = false;

            if (StartDate <= System.DateTime.Now && schedStopDate >= System.DateTime.Now)
            {
                iCurrentHour = System.DateTime.Now.Hour;
                bSelectedToday = true;
            }

            while (iDrawn < 24)
            {
                // Each column's outline spans the full height. The current hour's red tint (alpha
                // 128) and the hover's blue tint (alpha 100) can overlap on the same column.
                g.DrawRectangle(pen, iBoxWidth * iDrawn, 0, iBoxWidth, iHeight);

                if (bSelectedToday)
                {
                    if (iDrawn == iCurrentHour)
                    {
                        Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(128, 255, 0, 0));
                        g.FillRectangle(bBrush, iBoxWidth * iDrawn, 0, iBoxWidth, iHeight);
                        bBrush.Dispose();
                    }
                }

                if (iDrawn == iHoverBox)
                {
                    Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(100, 0, 0, 255));
                    g.FillRectangle(bBrush, iBoxWidth * iDrawn, 0, iBoxWidth, iHeight);
                    bBrush.Dispose();
                }

                iDrawn++;
            }

            pen.Dispose();
            return iBoxWidth;
        }

        /// <summary>
        /// Method that draws text for the day view of schedule.
        /// </summary>
        /// <param name="iBoxWidth">Width of column for day in mixed measurement.</param>
        /// <param name="g">Graphics object.</param>
        /// <param name="StartDate">Start date.</param>
        private void DrawHourText(int iBoxWidth, Graphics g, DateTime StartDate)
        {
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            string sDayOfWeek = "";
            // The switch covers all seven weekday values, so the title is never left empty. It is
            // centred across the full width at the top edge.
            switch ((int)StartDate.DayOfWeek)
            {
                case 0:
                    sDayOfWeek = "Sunday";
                    break;
                case 1:
                    sDayOfWeek = "Monday";
                    break;
                case 2:
                    sDayOfWeek = "Tuesday";
                    break;
                case 3:
                    sDayOfWeek = "Wednesday";
                    break;
                case 4:
                    sDayOfWeek = "Thursday";
                    break;
                case 5:
                    sDayOfWeek = "Friday";
                    break;
                case 6:
                    sDayOfWeek = "Saturday";
                    break;
            }

            Brush bBrush = new SolidBrush(System.Drawing.Color.Black);
            Font fFont = new Font("Times New Roman", 13);
            SizeF sfDimension = g.MeasureString(sDayOfWeek, fFont);
            g.DrawString(sDayOfWeek, fFont, bBrush, new PointF((((float)iWidth / 2f) - ((float)sfDimension.Width / 2f)), 0));
            bBrush.Dispose();
            fFont.Dispose();
        }

        /// <summary>
        /// Method that draws text for time in day view.
        /// </summary>
        /// <param name="iBoxWidth">Width of column in mixed measurement.</param>
        /// <param name="g">Graphics object for this operation.</param>
        private void DrawHourTextTime(int iBoxWidth, Graphics g)
        {
            // A 2 px frame starts at y 21, below the title. Then 20 gradient lines at y 20 to 39
            // form the hour label band, darkening by 2 × i per channel like the week header.
            Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(255, 153, 180, 209));
            Pen pPen = new Pen(bBrush, 2);
            g.DrawRectangle(pPen, new Rectangle(1, 21, iWidth - 2, iHeight - 22));

            pPen.Color = System.Drawing.Color.FromArgb(163, 190, 219);
            pPen.Dispose();
            pPen = new Pen(System.Drawing.Color.FromArgb(163, 190, 219));
            for (int i = 0; i < 20; i++)
            {
                g.DrawLine(pPen, 0, i + 20, iWidth, i + 20);
                int iBg = i * 2;
                pPen.Color = System.Drawing.Color.FromArgb(153 - iBg, 180 - iBg, 209 - iBg);
            }

            // The font search steps in whole points from 6 upward. The last size tested is kept
            // even when it failed to fit "99:99", and the loop never tests 14 pt or more.
            float fOptimumSize = 6;
            float fTestSize = 6;
            bool bStop = false;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            Font fFont = new Font("Ariel", fTestSize);
            while (!bStop)
            {
                fFont = new Font("Ariel", fTestSize);
                if (g.MeasureString("99:99", fFont).Width < iBoxWidth)
                {
                    fOptimumSize = fTestSize;
                }
                else
                {
                    bStop = true;
                }

                fTestSize++;
                if (fTestSize >= 14)
                {
                    bStop = true;
                }
            }

            int iDrawn = 0;
            Brush bTextBrush = new SolidBrush(System.Drawing.Color.WhiteSmoke);
            // Labels go on every other column starting at 12, on a 12-hour clock without a.m. or
            // p.m. Columns 0, 2 and 4 read 12:00, 2:00 and 4:00, and column 12 reads 12:00 again.
            int iHour = 12;
            bool bDrawIt = true;
            while (iDrawn < 24)
            {
                if (bDrawIt)
                {
                    float TEST_FLOAT = 0;
                    if (iDrawn == 0) TEST_FLOAT = 2;
                    SizeF textSize = g.MeasureString(iHour.ToString() + ":00", fFont);
                    // The first label moves 2 px to the right. The y position 40 - fTestSize - 6
                    // uses fTestSize one step past the last size tested, so a search that ends on
                    // 10 pt places the labels at y 23.
                    g.DrawString(iHour.ToString() + ":00", fFont, bTextBrush, new PointF(iDrawn * iBoxWidth + iBoxWidth / (float)2 - (float)(textSize.Width / 2) + TEST_FLOAT, 40 - fTestSize - 6));
                    bDrawIt = false;
                }
                else
                {
                    bDrawIt = true;
                }

                iHour++;
                if (iHour > 12)
                {
                    iHour = 1;
                }

                iDrawn++;
            }

            fFont.Dispose();
            bTextBrush.Dispose();
            pPen.Dispose();
            bBrush.Dispose();
        }

        /// <summary>
        /// Method used to initialize day view of schedule.
        /// </summary>
        /// <param name="x">Width of rendering bitmap.</param>
        /// <param name="y">Height of rendering bitmap.</param>
        /// <param name="dtStartDate">Start date of rendering.</param>
        /// <param name="g">Graphics object.</param>
        public void Update(int x, int y, DateTime dtStartDate, Graphics g)
        {
            // Day view: stores the size and display date and clears to the window color. It then
            // draws the hour columns, a gradient header band at y 0 to 19, the thread bars with
            // hour-sized segments, the weekday title and the info box, in that order, so each
            // layer sits on top of the one before.
            iWidth = x;
            iHeight = y;
            dtDisplayStartTime = dtStartDate;
            Brush bA = new SolidBrush(System.Drawing.Color.FromArgb(255, 235, 235, 235));
            Brush bB = new SolidBrush(System.Drawing.SystemColors.Window);
            g.FillRectangle(bB, new Rectangle(0, 0, iWidth, iHeight));

            bA.Dispose();
            int iBoxWidth = DrawHourBoxes(g, dtStartDate);

            Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(255, 153, 180, 209));
            Pen pPen = new Pen(System.Drawing.Color.FromArgb(163, 190, 219));
            for (int i = 0; i < 20; i++)
            {
                g.DrawLine(pPen, 0, i, iWidth, i);
                int iBg = i * 2;
                pPen.Color = System.Drawing.Color.FromArgb(153 - iBg, 180 - iBg, 209 - iBg);
            }

            bB.Dispose();
            pPen.Dispose();
            bBrush.Dispose();

            // The window runs exactly one day from dtStartDate, including its time of day. The
            // segment width of width / 24 matches the hour columns from DrawHourBoxes.
            DateTime dtStopDate = dtStartDate + new TimeSpan(1, 0, 0, 0);
            int iSegmentSize = iWidth / 24;

            // DrawLines runs in day mode (bWeek false, bDay true), which also selects the day
            // variant of the exclusive shading.
            DrawLines(dtStartDate, dtStopDate, iSegmentSize, g, false, true);
            DrawHourText(iBoxWidth, g, dtStartDate);

            if (iInfoBoxIndex > -1)
            {
                DrawInfoBox(g);
            }
        }

        /// <summary>
        /// Method used to draw lines for month display for schedule.
        /// </summary>
        /// <param name="StartDate">Start date for render.</param>
        /// <param name="StopDate">Stop date for render.</param>
        /// <param name="iSegmentSize">Segment size in pixels to render.</param>
        private void DrawLinesMonth(DateTime StartDate, DateTime StopDate, int iSegmentSize)
        {
            // Month drawing writes straight into grafx.Graphics, the display buffer, rather than
            // into a passed Graphics or into bmBuffered.
            ScheduleThread[] stLocal = null;
            if (bViewFlat)
            {
                stLocal = stTimelineFlat;
            }
            else
            {
                stLocal = stTimeline;
            }

            float fFontSize = 12;
            Font fMonthFont = new Font("Times New Roman", fFontSize);
            int iThreadsDrawn = 0;
            Brush bTexBrush;
            try
            {
                // This template is opened by a relative file name, resolved against the process's
                // current directory rather than the home directory. The texture brush falls back
                // to a 10 by 14 gray bitmap on failure.
                bTexBrush = new TextureBrush(Image.FromFile("Threadgray.bmp"));
            }
            catch (Exception)
            {
                Bitmap bm = new Bitmap(10, 14);
                Graphics gg = Graphics.FromImage(bm);
                Brush bg = new SolidBrush(System.Drawing.Color.Gray);
                gg.FillRectangle(bg, 0, 0, 10, 14);
                bg.Dispose();
                gg.Dispose();
                bTexBrush = new TextureBrush(bm);
            }

            iThreadsDrawn = 0;
            if (stLocal != null)
            {
                int i = 0;
                while (i < stLocal.Length)
                {
                    DateTime dtTimelineStartDate = StartDate;
                    DateTime dtTimelineStopDate = StopDate;
                    TimeSpan tsForThreadSpan;
                    // A thread that stops a full day or more before the window stop uses the whole
                    // window length as its span. Otherwise the span runs from the window start to
                    // the thread's stop.
                    if ((stLocal[i].GetStopDate() - dtTimelineStopDate).Days < 0)
                    {
                        tsForThreadSpan = dtTimelineStopDate - dtTimelineStartDate;
                    }
                    else
                    {
                        tsForThreadSpan = stLocal[i].GetStopDate() - dtTimelineStartDate;
                    }

                    int iY = 1;
                    int iX = iY + 2;

                    Brush bFontColor = new SolidBrush(System.Drawing.Color.Black);
                    Pen pPen = new Pen(System.Drawing.Color.Black, 1);

                    TimeSpan tsForThreadSpanBefore = stLocal[i].GetStartDate() - dtTimelineStartDate;
                    if (tsForThreadSpanBefore.TotalHours < 0)
                    {
                        tsForThreadSpanBefore = TimeSpan.Zero;
                    }

                    // Positions scale by total hours × segment, so one hour takes up a full day
                    // column. A point 48 hours after the start with 32 px segments lands at x
                    // 1536.
                    int iStartX = (int)(tsForThreadSpanBefore.TotalHours * iSegmentSize);
                    int iStopX = (int)(tsForThreadSpan.TotalHours * iSegmentSize);

                    // Bars stack downward from y 25 in 25 px rows, with each name 2 px above its
                    // bar's top. The image is loaded afresh for every bar from a relative path,
                    // outside any try, so a missing file throws out of the month view.
                    if (stLocal[i].GetStartDate() < StopDate && stLocal[i].GetStopDate() > StartDate)
                    {
                        grafx.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                        grafx.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        grafx.Graphics.DrawImage(Image.FromFile("threadgray.bmp"), iStartX, 25 + (iThreadsDrawn * 25), iStopX, 14);
                        grafx.Graphics.DrawString(stLocal[i].GetName(), fMonthFont, bFontColor, new PointF((float)iStartX + 5, (float)23 + (iThreadsDrawn * 25)));
                        iY += 25;
                        iX = iY + 2;
                        iThreadsDrawn++;
                    }

                    bFontColor.Dispose();
                    pPen.Dispose();
                    i++;
                }
            }
        }

        /// <summary>
        /// Method that updates background for month display.
        /// </summary>
        /// <param name="iMonthDays">Number of month days.</param>
        /// <returns>Pixel width of month days.</returns>
        private int DrawMonthBoxes(int iMonthDays)
        {
            // There is one column per day of the month, with an integer width. The red tint goes
            // on the column whose index equals the current hour of day, so at 15:xx column 15 is
            // tinted.
            int iBoxWidth = iWidth / iMonthDays;
            Pen pen = new Pen(System.Drawing.Color.Black);

            int iDrawn = 0;
            int iCurrentHour = 0;
            iCurrentHour = System.DateTime.Now.Hour;
            while (iDrawn < iMonthDays)
            {
                grafx.Graphics.DrawRectangle(pen, iBoxWidth * iDrawn, 0, iBoxWidth, iHeight);

                if (iDrawn == iCurrentHour)
                {
                    Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(128, 255, 0, 0));
                    grafx.Graphics.FillRectangle(bBrush, iBoxWidth * iDrawn, 0, iBoxWidth, iHeight);
                    bBrush.Dispose();
                }

                if (iDrawn == iHoverBox)
                {
                    Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(50, 0, 0, 255));
                    grafx.Graphics.FillRectangle(bBrush, iBoxWidth * iDrawn, 0, iBoxWidth, iHeight);
                    bBrush.Dispose();
                }

                iDrawn++;
            }

            pen.Dispose();
            return iBoxWidth;
        }

        /// <summary>
        /// Method that updates month display text.
        /// </summary>
        /// <param name="iBoxWidth">Month box width.</param>
        /// <param name="iMonthNum">Month number.</param>
        private void DrawMonthText(int iBoxWidth, int iMonthNum)
        {
            // The search measures "99" through gRender and grows the size in whole points with no
            // upper limit, stopping only once "99" no longer fits; the last font built is the one
            // used. Labels 12, 2, 4 and so on then go on every other column among the first 24, at
            // y 3.
            float fOptimumSize = 6;
            float fTestSize = 6;
            bool bStop = false;
            grafx.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            Font fFont = new Font("Ariel", fTestSize);
            while (!bStop)
            {
                fFont = new Font("Ariel", fTestSize);
                if (gRender.MeasureString("99", fFont).Width < iBoxWidth)
                {
                    fOptimumSize = fTestSize;
                }
                else
                {
                    bStop = true;
                }

                fTestSize++;
            }

            int iDrawn = 0;
            Brush bBrush = new SolidBrush(System.Drawing.Color.Black);
            int iHour = 12;
            bool bDrawIt = true;
            while (iDrawn < 24)
            {
                if (bDrawIt)
                {
                    grafx.Graphics.DrawString(iHour.ToString(), fFont, bBrush, new PointF(iDrawn * iBoxWidth, 3));
                    bDrawIt = false;
                }
                else
                {
                    bDrawIt = true;
                }

                iHour++;
                if (iHour > 12)
                {
                    iHour = 1;
                }

                iDrawn++;
            }
        }

        /// <summary>
        /// Method used to render month display.
        /// </summary>
        /// <param name="x">New width.</param>
        /// <param name="y">New height.</param>
        /// <param name="dtStartDate">Start date when rendering.</param>
        public void UpdateMonth(int x, int y, DateTime dtStartDate)
        {
            // The month view draws into grafx directly, in this order: background, thread bars,
            // day columns, a three-line border, the header gradient and the labels.
            dtDisplayStartTime = dtStartDate;
            iWidth = x;
            iHeight = y;
            Brush bA = new SolidBrush(System.Drawing.Color.FromArgb(255, 235, 235, 235));
            Bitmap buffer = new Bitmap(iWidth, iHeight);
            grafx.Graphics.FillRectangle(bA, new Rectangle(0, 0, iWidth, iHeight));
            buffer.Dispose();
            bA.Dispose();
            int iMonthDays = DateTime.DaysInMonth(dtStartDate.Year, dtStartDate.Month);
            // The time window passed to the bar drawing is one day long from dtStartDate, while
            // the columns cover every day of the month.
            DateTime dtStopDate = dtStartDate + new TimeSpan(1, 0, 0, 0);
            int iSegmentSize = iWidth / iMonthDays;
            DrawLinesMonth(dtStartDate, dtStopDate, iSegmentSize);
            int iBoxWidth = DrawMonthBoxes(DateTime.DaysInMonth(dtStartDate.Year, dtStartDate.Month));

            int i = 0;
            Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(255, 153, 180, 209));
            Pen pPen = new Pen(bBrush, 1);

            // The first border line uses the base pen color. The next two use a fixed lighter
            // color (163, 190, 219), since iBg is 10 on every pass.
            for (i = 0; i < 3; i++)
            {
                grafx.Graphics.DrawRectangle(pPen, new Rectangle(i, i, iWidth - (i * 2), iHeight - (i * 2)));
                int iBg = 10;
                pPen.Color = System.Drawing.Color.FromArgb(153 + iBg, 180 + iBg, 209 + iBg);
            }

            // The header gradient starts with the lighter color left over from the border loop,
            // then darkens by 2 × i per channel as in the other views.
            for (i = 0; i < 20; i++)
            {
                grafx.Graphics.DrawLine(pPen, 0, i, iWidth, i);
                int iBg = i * 2;
                pPen.Color = System.Drawing.Color.FromArgb(153 - iBg, 180 - iBg, 209 - iBg);
            }

            pPen.Dispose();
            bBrush.Dispose();

            DrawMonthText(iBoxWidth, iMonthDays);
        }

        /// <summary>
        /// Method that returns a string shortened for day display.
        /// </summary>
        /// <param name="iThreadIndex">Thread index.</param>
        /// <returns>String of active day.</returns>
        private string ActiveDayString(int iThreadIndex)
        {
            // Builds the info box's "Active" text from the seven flags, with index 0 for Sunday
            // through 6 for Saturday. Monday and Wednesday give "M W ", and all seven give "Sun M
            // T W Th F Sat". It reads whichever list is on display and expects iThreadIndex to be
            // valid in that list.
            string sActiveDayString = "";
            ScheduleThread[] stLocal = null;
            if (bViewFlat)
            {
                stLocal = stTimelineFlat;
            }
            else
            {
                stLocal = stTimeline;
            }

            if (stLocal[iThreadIndex].GetActiveDays()[0])
            {
                sActiveDayString += "Sun ";
            }

            if (stLocal[iThreadIndex].GetActiveDays()[1])
            {
                sActiveDayString += "M ";
            }

            if (stLocal[iThreadIndex].GetActiveDays()[2])
            {
                sActiveDayString += "T ";
            }

            if (stLocal[iThreadIndex].GetActiveDays()[3])
            {
                sActiveDayString += "W ";
            }

            if (stLocal[iThreadIndex].GetActiveDays()[4])
            {
                sActiveDayString += "Th ";
            }

            if (stLocal[iThreadIndex].GetActiveDays()[5])
            {
                sActiveDayString += "F ";
            }

            if (stLocal[iThreadIndex].GetActiveDays()[6])
            {
                sActiveDayString += "Sat";
            }

            return sActiveDayString;
        }

        /// <summary>
        /// Method that checks hotspot status.
        /// </summary>
        /// <param name="x">X location of mouse.</param>
        /// <param name="y">Y location of mouse.</param>
        /// <returns>True if in hotspot.</returns>
        private bool CheckHotSpots(int x, int y)
        {
            // Reports whether a redraw is worth doing. It returns true when the point is strictly
            // inside any thread hotspot, when no hotspot array exists yet (so the first draw
            // always happens), or when the point is strictly inside the Edit link.
            bool bCHECK = false;
            if (rThreadHotspots != null)
            {
                int jj = 0;
                while (!bCHECK && jj < rThreadHotspots.Length)
                {
                    // Edges are exclusive here: a point on a rectangle's border does not count,
                    // and all-zero rectangles can never match.
                    bCHECK = (x > rThreadHotspots[jj].Left && x < rThreadHotspots[jj].Right) && (y > rThreadHotspots[jj].Top && y < rThreadHotspots[jj].Bottom);
                    jj++;
                }
            }
            else
            {
                bCHECK = true;
            }

            if (!bCHECK)
            {
                bCHECK = (x > rHotSpot.Left && x < rHotSpot.Right) && (y > rHotSpot.Top && y < rHotSpot.Bottom);
            }

            return bCHECK;
        }

        /// <summary>
        /// Method that checks for cursor in hotspot.
        /// </summary>
        /// <param name="iXpos">X location of mouse.</param>
        /// <param name="iYpos">Y location of mouse.</param>
        /// <returns>True if cursor is in hotspot.</returns>
        public bool CursorInHotSpot(int iXpos, int iYpos)
        {
            bool returnBool = false;

            // An inclusive test against the Edit link rectangle. While no info box is open the
            // rectangle is all zeros, so only the point (0, 0) matches.
            if (iXpos >= rHotSpot.X && iXpos <= rHotSpot.Width + rHotSpot.X && iYpos >= rHotSpot.Y && iYpos <= rHotSpot.Height + rHotSpot.Y)
            {
                returnBool = true;
            }

            return returnBool;
        }

        /// <summary>
        /// Method that checks for cursor in hotspot.
        /// </summary>
        /// <returns>True if cursor is in hotspot.</returns>        
        public bool CursorInHotSpot()
        {
            bool returnBool = false;

            // Tests the drag start point, not the current mouse position, against every hotspot
            // with inclusive edges. rThreadHotspots must already have been filled by a draw,
            // because a null array throws.
            for (int i = 0; i < rThreadHotspots.Length; i++)
            {
                if (iXStartDragDrop >= rThreadHotspots[i].X && iXStartDragDrop <= rThreadHotspots[i].Width + rThreadHotspots[i].X && iYStartDragDrop >= rThreadHotspots[i].Y && iYStartDragDrop <= rThreadHotspots[i].Height + rThreadHotspots[i].Y)
                {
                    returnBool = true;
                }
            }

            return returnBool;
        }

        /// <summary>
        /// Method that draws info box for thread.
        /// </summary>
        /// <param name="g">Graphics object to use.</param>
        public void DrawInfoBox(Graphics g)
        {
            // Draws a 200 by 100 box of thread details at the stored position and records rInfoBox
            // and rHotSpot for the hover and click tests.
            ScheduleThread[] stLocal = null;
            if (bViewFlat)
            {
                stLocal = stTimelineFlat;
            }
            else
            {
                stLocal = stTimeline;
            }
            
            // When the box would overflow the view, it moves up or left by its own size. The
            // stored position itself changes, so later draws keep the shifted place. With a 400 px
            // tall view, a click at y 350 moves the box to y 250.
            if (iInfoBoxY + 100 > iHeight)
            {
                iInfoBoxY -= 100;
            }

            if (iInfoBoxX + 200 > iWidth)
            {
                iInfoBoxX -= 200;
            }

            Font fInfoFont = new Font("Times New Roman", 9);
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            Brush bBrush = new SolidBrush(System.Drawing.Color.FromArgb(225, 255, 255, 240));
            Pen pPen = new Pen(System.Drawing.Color.Black);
            Brush bFontColor = new SolidBrush(System.Drawing.Color.Black);
            g.FillRectangle(bBrush, iInfoBoxX, iInfoBoxY, 200, 100);
            g.DrawRectangle(pPen, iInfoBoxX, iInfoBoxY, 200, 100);
            rInfoBox = new Rectangle(iInfoBoxX, iInfoBoxY, 200, 100);
            int iLineCounter = 0;
            // Lines are 12 px apart, starting 2 px inside the box. Name, start, stop, type and
            // active days sit at +2, +14, +26, +38 and +50, and the underlined Edit link at +62.
            g.DrawString("Name: " + stLocal[iInfoBoxIndex].GetName(), fInfoFont, bFontColor, (float)iInfoBoxX + 2, (float)iInfoBoxY + 2 + (12 * iLineCounter++));
            g.DrawString("Start Date: " + stLocal[iInfoBoxIndex].GetStartDate().ToString(), fInfoFont, bFontColor, (float)iInfoBoxX + 2, (float)iInfoBoxY + 2 + (12 * iLineCounter++));
            g.DrawString("Stop Date: " + stLocal[iInfoBoxIndex].GetStopDate().ToString(), fInfoFont, bFontColor, (float)iInfoBoxX + 2, (float)iInfoBoxY + 2 + (12 * iLineCounter++));
            g.DrawString("Type: " + stLocal[iInfoBoxIndex].GetThreadTypeString(), fInfoFont, bFontColor, (float)iInfoBoxX + 2, (float)iInfoBoxY + 2 + (12 * iLineCounter++));
            g.DrawString("Active: " + ActiveDayString(iInfoBoxIndex), fInfoFont, bFontColor, (float)iInfoBoxX + 2, (float)iInfoBoxY + 2 + (12 * iLineCounter++));
            bFontColor.Dispose();
            bFontColor = new SolidBrush(System.Drawing.Color.Blue);
            fInfoFont.Dispose();
            fInfoFont = new Font("Times New Roman", 9, FontStyle.Underline);
            g.DrawString("Edit", fInfoFont, bFontColor, (float)iInfoBoxX + 2, (float)iInfoBoxY + 2 + (12 * iLineCounter++));
            // The link's hotspot is 26 by 12 px at y + 64, two pixels below the link's text
            // origin, and is what CursorInHotSpot tests.
            rHotSpot = new Rectangle(iInfoBoxX + 2, iInfoBoxY + 4 + (12 * (iLineCounter - 1)), 26, 12);
            bFontColor.Dispose();
            pPen.Dispose();
            bBrush.Dispose();
        }

        /// <summary>
        /// Method that enables the information box for a given thread.
        /// </summary>
        /// <param name="iXpos">X location.</param>
        /// <param name="iYpos">Y location.</param>
        /// <returns>Boolean denoting success.</returns>
        public bool EnableInfoBox(int iXpos, int iYpos)
        {
            int i = 0;
            bool bFound = false;
            bool bReturn = false;

            // A box opens only when none is open, a real position is given, and the pointer has
            // moved less than 8 px vertically since the drag start, so drags do not open it. The
            // first hotspot containing the point wins. Any other call, including (-1, -1), closes
            // the box and clears its rectangles.
            if (iInfoBoxX == -1 && iXpos != -1 && Math.Abs(iYStartDragDrop - iYpos) < 8)
            {
                if (rThreadHotspots != null)
                {
                    while (i < rThreadHotspots.Length && !bFound)
                    {
                        if (iXpos >= rThreadHotspots[i].X && iXpos <= rThreadHotspots[i].Width + rThreadHotspots[i].X && iYpos >= rThreadHotspots[i].Y && iYpos <= rThreadHotspots[i].Height + rThreadHotspots[i].Y)
                        {
                            iInfoBoxX = iXpos;
                            iInfoBoxY = iYpos;
                            iInfoBoxIndex = i;
                            bFound = true;
                            bReturn = true;
                        }

                        i++;
                    }
                }
            }
            else
            {
                iInfoBoxX = -1;
                iInfoBoxY = -1;
                iInfoBoxIndex = -1;
                rHotSpot = new Rectangle(0, 0, 0, 0);
                rInfoBox = new Rectangle(0, 0, 0, 0);
            }

            // A redraw is forced with the current size and display date so the change shows at
            // once. During an animation, MouseMove returns without drawing.
            MouseMove(iWidth, iHeight, dtDisplayStartTime, iXpos, iYpos);
            return bReturn;
        }

        /// <summary>
        /// Initializer for clean schedule.
        /// </summary>
        /// <param name="stNewThread">Thread to add.</param>
        public void AddThread(ScheduleThread stNewThread)
        {
            // Appends by copying into an array one slot longer, then renumbers every thread so its
            // ID equals its index. EndDragDrop depends on that invariant.
            if (stTimeline != null)
            {
                ScheduleThread[] stTemp = stTimeline;
                stTimeline = new ScheduleThread[stTemp.Length + 1];
                int iCount = 0;
                while (iCount < stTemp.Length)
                {
                    stTimeline[iCount] = stTemp[iCount];
                    stTimeline[iCount].SetThreadID(iCount);
                    iCount++;
                }

                stTimeline[iCount] = stNewThread;
                stTimeline[iCount].SetThreadID(iCount);
            }
            else
            {
                stTimeline = new ScheduleThread[1];
                stTimeline[0] = stNewThread;
                stTimeline[0].SetThreadID(0);
                // The flat array is created empty the first time, so stTimelineFlat
                // is never null once a thread exists.
                stTimelineFlat = new ScheduleThread[0];
            }
        }

        /// <summary>
        /// Method that gets a list of empty threads.
        /// </summary>
        /// <returns>Array of values denoting empty threads.</returns>
        public int[] GetEmptyThreadsList()
        {
            List<int> liReturnList = new List<int>();
            if (stTimeline != null)
            {
                int i = 0;
                while (i < stTimeline.Length)
                {
                    // Threads with a null or empty message list are reported by index. With no
                    // timeline the result is an empty array, not null.
                    if (stTimeline[i].GetMessageNameList() == null || stTimeline[i].GetMessageNameList().Length == 0)
                    {
                        liReturnList.Add(i);
                    }

                    i++;
                }
            }

            return liReturnList.ToArray();
        }

        /// <summary>
        /// Method that gets the thread that is related to the information box.
        /// </summary>
        /// <returns>ScheduleThread being edited.</returns>
        public ScheduleThread GetInfoBoxThread()
        {
            ScheduleThread[] stLocal = null;
            if (bViewFlat)
            {
                stLocal = stTimelineFlat;
            }
            else
            {
                stLocal = stTimeline;
            }

            // Reads from the list on display. iInfoBoxIndex must point at the thread of an open
            // box, since -1 throws.
            return stLocal[iInfoBoxIndex];
        }

        /// <summary>
        /// Method that gets a thread by its index.
        /// </summary>
        /// <param name="iFindID">Thread index.</param>
        /// <returns>ScheduleThread object at index.</returns>
        public ScheduleThread GetThread(int iFindID)
        {
            // Always indexes the raw list, even while the flattened view is shown.
            return stTimeline[iFindID];
        }

        /// <summary>
        /// Method to get a list of the thread names.
        /// </summary>
        /// <returns>Array of strings.</returns>
        public string[] GetThreadNames()
        {
            ScheduleThread[] stLocal = null;
            if (bViewFlat)
            {
                stLocal = stTimelineFlat;
            }
            else
            {
                stLocal = stTimeline;
            }

            string[] sReturn = null;
            // Returns null when the displayed list is null, and otherwise the names in display
            // order.
            if (stLocal != null)
            {
                sReturn = new string[stLocal.Length];
                int i = 0;
                while (i < stLocal.Length)
                {
                    sReturn[i] = stLocal[i].GetName();
                    i++;
                }
            }

            return sReturn;
        }

        /// <summary>
        /// Method that gets the thread start time based on its name.
        /// </summary>
        /// <param name="sThreadName">Thread name.</param>
        /// <returns>DateTime value.</returns>
        public DateTime GetThreadStartTime(string sThreadName)
        {
            DateTime dtReturn = new DateTime();
            int i = 0;
            bool bFound = false;
            // Compares names with case-sensitive ordinal Equals and returns the first match's
            // start. Without a match the result is DateTime.MinValue. The raw list must not be
            // null.
            while (i < stTimeline.Length && !bFound)
            {
                if (stTimeline[i].GetName().Equals(sThreadName))
                {
                    bFound = true;
                    dtReturn = stTimeline[i].GetStartDate();
                }

                i++;
            }

            return dtReturn;
        }

        /// <summary>
        /// Method that organizes the timeline.
        /// </summary>
        public void OrganizeTimeline()
        {
            if (stTimeline != null)
            {
                int i = 0;
                // Resets IDs to array positions after a reorder or a removal, so ThreadID keeps
                // equalling the index.
                while (i < stTimeline.Length)
                {
                    stTimeline[i].SetThreadID(i);
                    i++;
                }
            }
        }

        /// <summary>
        /// Method that removes a message from the thread message list.
        /// </summary>
        /// <param name="MessageName">Message name.</param>
        /// <returns>Array of ints containing emptied thread list.</returns>
        public int[] RemoveMessage(string MessageName)
        {
            List<int> liReturnList = new List<int>();
            if (stTimeline != null)
            {
                // A null or empty name leaves the schedule untouched and returns an empty result.
                if (MessageName != null && MessageName != "")
                {
                    List<ScheduleThread> liStList = new List<ScheduleThread>();
                    for (int i = 0; i < stTimeline.Length; i++)
                    {
                        liStList.Add(stTimeline[i]);
                        List<string> liMsgThread = new List<string>();
                        // Each thread's message list is rebuilt without any entry equal to
                        // MessageName, and threads whose list was null receive an empty array.
                        // Every removed entry records its thread's index, so a name listed twice
                        // in one thread records that index twice.
                        if (liStList[i].GetMessageNameList() != null)
                        {
                            for (int ii = 0; ii < liStList[i].GetMessageNameList().Length; ii++)
                            {
                                if (liStList[i].GetMessageNameList()[ii] != MessageName)
                                {
                                    liMsgThread.Add(liStList[i].GetMessageNameList()[ii]);
                                }
                                else
                                {
                                    liReturnList.Add(i);
                                }
                            }
                        }

                        liStList[i].setMessages(liMsgThread.ToArray());
                    }

                    // The rebuilt array holds the same thread objects in the same order.
                    stTimeline = liStList.ToArray();
                }
            }

            List<int> liFinalList = new List<int>();
            if (stTimeline != null)
            {
                // Only threads whose list is now empty are returned, and repeated indexes are
                // kept: removing "a" from ["a", "a"] yields that index twice.
                for (int i = 0; i < liReturnList.Count; i++)
                {
                    if (stTimeline[liReturnList[i]].GetMessageNameList() == null || stTimeline[liReturnList[i]].GetMessageNameList().Length == 0)
                    {
                        liFinalList.Add(liReturnList[i]);
                    }
                }
            }

            return liFinalList.ToArray();
        }

        /// <summary>
        /// Method that removes a thread at a specified index.
        /// </summary>
        /// <param name="iThreadIndex">Index of thread to remove.</param>
        public void RemoveThreadAt(int iThreadIndex)
        {
            List<ScheduleThread> liScheduleThreadList = new List<ScheduleThread>();
            int i = 0;
            // An index outside the array removes nothing, but the IDs are still renumbered. The
            // raw list must not be null.
            while (i < stTimeline.Length)
            {
                if (i != iThreadIndex)
                {
                    liScheduleThreadList.Add(stTimeline[i]);
                }

                i++;
            }

            stTimeline = liScheduleThreadList.ToArray();
            for (i = 0; i < stTimeline.Length; i++)
            {
                stTimeline[i].SetThreadID(i);
            }
        }

        /// <summary>
        /// Method that replaces a thread with a new one.
        /// </summary>
        /// <param name="stNewThread">New thread.</param>
        public void ReplaceThread(ScheduleThread stNewThread)
        {
            int i = 0;
            bool bFound = false;
            // Matches by ThreadID. bFound is never set, so the scan runs to the end and every
            // entry with that ID is replaced.
            while (i < stTimeline.Length && !bFound)
            {
                if (stTimeline[i].GetThreadID() == stNewThread.GetThreadID())
                {
                    stTimeline[i] = stNewThread;
                }

                i++;
            }
        }

        /// <summary>
        /// Method that updates the render mode.
        /// </summary>
        /// <param name="sNewRenderMode">New render mode (previous objects removed).</param>
        /// <param name="dtDate">Start date for rendering.</param>
        public void UpdateRenderMode(string sNewRenderMode, DateTime dtDate)
        {
            sRenderMode = sNewRenderMode;
            DateTime dtArguementDate = dtDate;
            // Walks back to Sunday, adding one column width per day, then adds the same number of
            // days back, so the date itself is unchanged and iMousePosition ends at the left edge
            // of its column. With a 700 px view, a Wednesday gives 300 px. iWidth must be at least
            // 7, or the division by width / 7 fails.
            if (sRenderMode == "Day")
            {
                int iMousePosition = 0;
                while ((int)dtArguementDate.DayOfWeek != (int)DayOfWeek.Sunday)
                {
                    dtArguementDate = dtArguementDate.AddDays(-1);
                    iMousePosition += iWidth / 7;
                }

                int iDaysInDayWeekMode = iMousePosition / (iWidth / 7);
                dtArguementDate = dtArguementDate.AddDays(iDaysInDayWeekMode);
                // The zoom animation sets sRenderMode again and runs only when no animation or
                // drag is active. Mode names other than Day and Week change only sRenderMode.
                ZoomAnimation(sRenderMode, iWidth, iHeight, dtArguementDate, iMousePosition);
            }
            else if (sRenderMode == "Week")
            {
                int iMousePosition = 0;
                while ((int)dtArguementDate.DayOfWeek != (int)DayOfWeek.Sunday)
                {
                    dtArguementDate = dtArguementDate.AddDays(-1);
                    iMousePosition += iWidth / 7;
                }

                int iDaysInDayWeekMode = iMousePosition / (iWidth / 7);
                dtArguementDate = dtArguementDate.AddDays(iDaysInDayWeekMode);
                ZoomAnimation(sRenderMode, iWidth, iHeight, dtArguementDate, iMousePosition);
            }
        }

        /// <summary>
        /// Method that updates the render mode.
        /// </summary>
        /// <param name="sNewRenderMode">New render mode (previous objects removed).</param>
        /// <param name="dtDate">Date for rendering.</param>
        /// <param name="iX">Width of selected box.</param>
        public void UpdateRenderMode(string sNewRenderMode, DateTime dtDate, int iX)
        {
            sRenderMode = sNewRenderMode;
            DateTime dtArguementDate = dtDate;
            if (sRenderMode == "Day")
            {
                while (dtArguementDate.DayOfWeek != DayOfWeek.Sunday) dtArguementDate = dtArguementDate.AddDays(-1); 

                // Here the clicked x picks the column. With a 700 px view, a click at x 450 gives
                // 450 / 100 = 4, so the date becomes Thursday of that week, and the zoom starts
                // from that column.
                int iDaysInDayWeekMode = iX / (iWidth / 7);
                dtArguementDate = dtArguementDate.AddDays(iDaysInDayWeekMode);
                ZoomAnimation(sRenderMode, iWidth, iHeight, dtArguementDate, iX);
            }
            else if (sRenderMode == "Week")
            {
                // The Week target works as in the two-argument overload and ignores iX.
                int iMousePosition = 0;
                while ((int)dtArguementDate.DayOfWeek != (int)DayOfWeek.Sunday)
                {
                    dtArguementDate = dtArguementDate.AddDays(-1);
                    iMousePosition += iWidth / 7;
                }

                int iDaysInDayWeekMode = iMousePosition / (iWidth / 7);
                dtArguementDate = dtArguementDate.AddDays(iDaysInDayWeekMode);
                ZoomAnimation(sRenderMode, iWidth, iHeight, dtArguementDate, iMousePosition);
            }
        }

        /// <summary>
        /// Method used to update the display bitmap.
        /// </summary>
        /// <param name="x">New width.</param>
        /// <param name="y">New height.</param>
        /// <param name="dtStartDate">Start date of rendering.</param>
        /// <param name="iXpos">Mouse X position.</param>
        /// <param name="iYpos">Mouse Y position.</param>
        public void MouseMove(int x, int y, DateTime dtStartDate, int iXpos, int iYpos)
        {
            // The main redraw entry, also called by EnableInfoBox. Calls arriving during a redraw
            // are dropped. Nothing is drawn during an animation, or when the position is unchanged
            // unless it is still (-1, -1).
            if (!bRenderInProgress)
            {
                bRenderInProgress = true;
                if (!bGlobalRenderingAnimation && ((iMouseX != iXpos || iMouseY != iYpos) || (iMouseX == -1 && iMouseY == -1)))
                {
                    // During a drag only the drag frame is repainted, and iMouseX and iMouseY keep
                    // their pre-drag values.
                    if (bDragDropOn)
                    {
                        iXCurrentDragDrop = iXpos;
                        iYCurrentDragDrop = iYpos;
                        MoveDragDrop();
                    }
                    else
                    {
                        iMouseX = iXpos;
                        iMouseY = iYpos;
                        // The old bitmap and graphics are disposed under the old bitmap's lock.
                        // Sizes below 1 become 1 because Bitmap rejects zero or negative
                        // dimensions.
                        lock (bmBuffered)
                        {
                            if (gRender != null)
                            {
                                gRender.Dispose();
                            }

                            if (bmBuffered != null)
                            {
                                bmBuffered.Dispose();
                            }

                            if (x < 1)
                            {
                                x = 1;
                            }

                            if (y < 1)
                            {
                                y = 1;
                            }

                            bmBuffered = new Bitmap(x, y);
                        }

                        // The new Graphics is created under locks on the old gRender object and
                        // the new bitmap. Later locks on gRender use the new object.
                        lock (gRender)
                        {
                            lock (bmBuffered)
                            {
                                gRender = Graphics.FromImage(bmBuffered);
                            }
                        }

                        if (sRenderMode.Equals("Week"))
                        {
                            // If out of bounds, disable hover highlights.
                            if (iXpos == -1)
                            {
                                // An x of -1 means the pointer has left the view. The hover is
                                // cleared, and the week is drawn along with its day-name header.
                                iHoverBox = -1;
                                lock (gRender)
                                {
                                    UpdateWeek(x, y, dtStartDate, gRender);
                                    DrawWeekText(iWidth / 7, gRender);
                                }

                                Render(bmBuffered);
                            }
                            else
                            {
                                // Before the first draw iWidth is 0, and substituting 50 avoids a
                                // division by zero. The column width comes from the iWidth of the
                                // previous draw, before UpdateWeek stores the new x, so after a
                                // resize the hover uses the old grid for one redraw.
                                if (iWidth == 0)
                                {
                                    iWidth = 50;
                                }

                                int iBoxWidth = iWidth / 7;
                                // With a 700 px view, x 450 hovers column 4.
                                int iCurrentHoverBox = iXpos / iBoxWidth;
                                iHoverBox = iCurrentHoverBox;
                                
                                lock (gRender)
                                {
                                    UpdateWeek(x, y, dtStartDate, gRender);
                                    DrawWeekText(iWidth / 7, gRender);
                                }

                                Render(bmBuffered);
                            }
                        }
                        else if (sRenderMode.Equals("Day"))
                        {
                            // If out of bounds, disable hover highlights.
                            if (iXpos == -1)
                            {
                                iHoverBox = -1;
                                lock (gRender)
                                {
                                    Update(x, y, dtStartDate, gRender);
                                    DrawHourTextTime(iWidth / 24, gRender);
                                }

                                Render(bmBuffered);
                            }
                            else
                            {
                                if (iWidth == 0)
                                {
                                    iWidth = 50;
                                }

                                int iBoxWidth = iWidth / 24;
                                int iCurrentHoverBox = iXpos / iBoxWidth;
                                iHoverBox = iCurrentHoverBox;

                                lock (gRender)
                                {
                                    // The day view is drawn first, then the hour label band on top
                                    // of it.
                                    Update(x, y, dtStartDate, gRender);
                                    DrawHourTextTime(iWidth / 24, gRender);
                                }

                                Render(bmBuffered);
                            }
                        }
                        else if (sRenderMode.Equals("Month"))
                        {
                            // If out of bounds, disable hover highlights.
                            if (iXpos == -1)
                            {
                                iHoverBox = -1;
                                UpdateMonth(x, y, dtStartDate);
                                Render(bmBuffered);
                            }
                            else
                            {
                                if (iWidth == 0)
                                {
                                    iWidth = 50;
                                }

                                // The month hover uses seven columns of width / 7, while the month
                                // view draws one column per day.
                                int iBoxWidth = iWidth / 7;
                                int iCurrentHoverBox = iXpos / iBoxWidth;
                                iHoverBox = iCurrentHoverBox;

                                UpdateMonth(x, y, dtStartDate);
                                Render(bmBuffered);
                            }
                        }
                    }
                }

                bRenderInProgress = false;
            }
        }

        /// <summary>
        /// Method that enables the drag drop mode.
        /// </summary>
        /// <param name="e">Used to determine the mouse event.</param>
        public void EnableDragDrop(MouseEventArgs e)
        {
            // A left press always arms drag mode and records the start point. A snapshot and a
            // ghost bar are prepared only when the press lands on a thread's hotspot.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                bDragDropOn = true;
                iXStartDragDrop = e.X;
                iYStartDragDrop = e.Y;
                if (CursorInHotSpot())
                {
                    StartDragDrop();
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // A right press cancels the drag: IDs are renumbered, the coordinates are reset to
                // 0, and no thread stays selected.
                bDragDropOn = false;
                iXStopDragDrop = e.X;
                iYStopDragDrop = e.Y;
                OrganizeTimeline();
                iXStartDragDrop = 0;
                iYStartDragDrop = 0;
                iXStopDragDrop = 0;
                iYStopDragDrop = 0;
                iXCurrentDragDrop = 0;
                iYCurrentDragDrop = 0;
                iSelectedThread = -1;
            }
        }

        /// <summary>
        /// Method that disables the drag drop mode.
        /// </summary>
        /// <param name="e">Used to determine the mouse event.</param>
        public void DisableDragDrop(MouseEventArgs e)
        {
            // Only a left release ends the drag, and only while one is armed.
            if (bDragDropOn)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    bDragDropOn = false;
                    iXStopDragDrop = e.X;
                    iYStopDragDrop = e.Y;
                    EndDragDrop();
                }
            }
        }

        /// <summary>
        /// Method used to start a drag/drop operation.
        /// </summary>
        private void StartDragDrop()
        {
            // Snapshots the current frame as the drag background and builds a translucent ghost of
            // the picked thread. It runs only after CursorInHotSpot() found the start point in a
            // hotspot, so the search below always finds one.
            if (bmDragDropBackground != null)
            {
                bmDragDropBackground.Dispose();
            }

            bmDragDropBackground = new Bitmap(bmBuffered);

            bool bFound = false;
            for (int i = 0; i < rThreadHotspots.Length && !bFound; i++)
            {
                if (iXStartDragDrop >= rThreadHotspots[i].X && iXStartDragDrop <= rThreadHotspots[i].Width + rThreadHotspots[i].X && iYStartDragDrop >= rThreadHotspots[i].Y && iYStartDragDrop <= rThreadHotspots[i].Height + rThreadHotspots[i].Y)
                {
                    iSelectedThread = i;
                    bFound = true;
                }
            }

            // The picked thread is copied from the raw list at the hotspot's index.
            stThread = new ScheduleThread(stTimeline[iSelectedThread]);

            Bitmap bmThread = null;
            // Same template loading and gray fallback as DrawLines.
            try
            {
                bmThread = new Bitmap(Image.FromFile(sHomeDirectory + "\\Threadgray.bmp"));
            }
            catch (Exception)
            {
                bmThread = new Bitmap(10, 14);
                Graphics gg = Graphics.FromImage(bmThread);
                Brush bg = new SolidBrush(System.Drawing.Color.Gray);
                gg.FillRectangle(bg, 0, 0, 10, 14);
                bg.Dispose();
                gg.Dispose();
            }

            Brush bFontColor = new SolidBrush(System.Drawing.Color.Black);
            if (stThread.GetThreadColor().GetBrightness() < 0.5)
            {
                bFontColor = new SolidBrush(System.Drawing.Color.White);

            }

            System.Drawing.Color cc = stThread.GetThreadColor();
            int iR = cc.R;
            int iG = cc.G;
            int iB = cc.B;
            int iMaxColor = 0;

            // Tints the template with the same per-pixel rule as SetThreadBitmapColor.
            for (int y = 0; y < bmThread.Height; y++)
            {
                for (int x = 0; x < bmThread.Width; x++)
                {
                    float fBrightness = bmThread.GetPixel(x, y).GetBrightness();
                    System.Drawing.Color cTemp = bmThread.GetPixel(x, y);
                    cc = stThread.GetThreadColor();
                    iR = cc.R;
                    iG = cc.G;
                    iB = cc.B;
                    if (cTemp.R >= cTemp.G)
                    {
                        iMaxColor = 255 - cTemp.R;
                    }
                    else if (cTemp.G >= cTemp.B)
                    {
                        iMaxColor = 255 - cTemp.G;
                    }
                    else
                    {
                        iMaxColor = 255 - cTemp.B;
                    }

                    iR = iR - iMaxColor + 90;
                    iG = iG - iMaxColor + 90;
                    iB = iB - iMaxColor + 90;

                    if (iR < 0)
                    {
                        iR = 0;
                    }

                    if (iG < 0)
                    {
                        iG = 0;
                    }

                    if (iB < 0)
                    {
                        iB = 0;
                    }

                    if (iR > 255)
                    {
                        iR = 255;
                    }

                    if (iG > 255)
                    {
                        iG = 255;
                    }

                    if (iB > 255)
                    {
                        iB = 255;
                    }

                    bmThread.SetPixel(x, y, System.Drawing.Color.FromArgb(iR, iG, iB));
                }
            }

            // Resize thread.
            int iThreadLength = stTimeline[iSelectedThread].GetLength();
            // The ghost's width is the thread's GetLength() value capped at the view width, and
            // its height is 22 px.
            if (iThreadLength > iWidth)
            {
                iThreadLength = iWidth;
            }

            Bitmap bmThreadEdit = new Bitmap(iThreadLength, 22);
            Graphics gEdit = Graphics.FromImage(bmThreadEdit);
            gEdit.InterpolationMode = InterpolationMode.HighQualityBicubic;
            gEdit.PixelOffsetMode = PixelOffsetMode.HighQuality;
            gEdit.SmoothingMode = SmoothingMode.HighQuality;
            System.Drawing.Imaging.ImageAttributes attributes;
            attributes = new System.Drawing.Imaging.ImageAttributes();

            System.Drawing.Imaging.ColorMatrix matrix;
            matrix = new System.Drawing.Imaging.ColorMatrix();
            // A Matrix33 of 0.6 scales alpha, so the ghost is drawn at 60% opacity over the
            // snapshot.
            matrix.Matrix33 = 0.6f;
            attributes.SetColorMatrix(matrix);
            gEdit.DrawImage(bmThread, new Rectangle(0, 0, iThreadLength, 22), 0, 0, bmThread.Width, 22, System.Drawing.GraphicsUnit.Pixel, attributes);
            
            gEdit.TextRenderingHint = TextRenderingHint.AntiAlias;
            // The name goes 5 px in and 2 px above the ghost's top edge.
            gEdit.DrawString(stTimeline[iSelectedThread].GetName(), new Font("Times New Roman", 12), new SolidBrush(System.Drawing.Color.Black), new PointF(5, -2));
            gEdit.Dispose();
            if (bmDragDropThread != null)
            {
                bmDragDropThread.Dispose();
            }

            // A copy of the ghost is kept for MoveDragDrop, and any earlier ghost is disposed
            // first.
            bmDragDropThread = new Bitmap(bmThreadEdit);
        }

        /// <summary>
        /// Method used to complete a drag/drop operation.
        /// </summary>
        private void EndDragDrop()
        {
            // Only threads drawn in the last frame can be drop targets. A drop counts when the
            // pointer moved more than 8 px vertically and at least two threads are visible. The
            // order is changed in a copy of the raw list and renumbered afterwards.
            List<ScheduleThread> liStList = new List<ScheduleThread>();
            List<ScheduleThread> stStList = new List<ScheduleThread>(stTimeline);
            int i = 0;
            while (i < stTimeline.Length)
            {
                if (stTimeline[i].Visible())
                    liStList.Add(stTimeline[i]);
                i++;
            }

            if (Math.Abs(iYStopDragDrop - iYStartDragDrop) > 8 && liStList.Count > 1)
            {
                if (iSelectedThread > -1)
                {
                    // Dragging down the screen moves the thread toward lower indexes, because rows
                    // stack upward with index 0 at the bottom. The reversed list runs top to
                    // bottom, so the last visible thread whose stored y is above the drop point is
                    // the row under the pointer.
                    if (iYStopDragDrop - iYStartDragDrop > 0)
                    {
                        ScheduleThread stInsertPoint = null;
                        liStList.Reverse();
                        for (i = 0; i < liStList.Count; i++)
                        {
                            if (iYStopDragDrop > liStList[i].GetYPosition())
                            {
                                stInsertPoint = liStList[i];
                            }
                        }

                        if (stInsertPoint != null)
                        {
                            if (stInsertPoint.GetThreadID() != iSelectedThread)
                            {
                                // Inserting at the target's ID pushes the moved thread one place
                                // on, so it is removed at iSelectedThread + 1. With rows at y 375,
                                // 350, 325 and 300, dragging index 3 down to y 360 picks index 1
                                // and gives the order 0, 3, 1, 2.
                                stStList.Insert(stInsertPoint.GetThreadID(), stTimeline[iSelectedThread]);
                                stStList.RemoveAt(iSelectedThread + 1);
                                stTimeline = stStList.ToArray();
                            }
                        }
                    }

                    // When dragging up, the scan in index order keeps the last visible thread
                    // whose y is below the drop point, which is the row just beneath the pointer.
                    if (iYStopDragDrop - iYStartDragDrop < 0)
                    {
                        ScheduleThread stInsertPoint = null;
                        for (i = 0; i < liStList.Count; i++)
                        {
                            if (iYStopDragDrop < liStList[i].GetYPosition())
                            {
                                stInsertPoint = liStList[i];
                            }
                        }

                        if (stInsertPoint != null)
                        {
                            if (stInsertPoint.GetThreadID() != iSelectedThread)
                            {
                                // The moved thread goes just after that target. It sat before the
                                // target, so its own index is unchanged when it is removed. With
                                // the same rows, dragging index 0 up to y 330 picks index 1 and
                                // gives 1, 0, 2, 3.
                                stStList.Insert(stInsertPoint.GetThreadID() + 1, stTimeline[iSelectedThread]);
                                stStList.RemoveAt(iSelectedThread);
                                stTimeline = stStList.ToArray();
                            }
                        }
                    }
                }
            }

            // IDs are renumbered and the drag state is reset whether or not anything moved.
            OrganizeTimeline();
            iXStartDragDrop = 0;
            iYStartDragDrop = 0;
            iXStopDragDrop = 0;
            iYStopDragDrop = 0;
            iXCurrentDragDrop = 0;
            iYCurrentDragDrop = 0;
            iSelectedThread = -1;
        }

        /// <summary>
        /// Method to move objects during drag/drop operations.
        /// </summary>
        private void MoveDragDrop()
        {
            lock (gRender)
            {
                // Repaints the snapshot, then draws the ghost at the thread's GetXPosition(),
                // centred vertically on the pointer. Nothing is drawn without a snapshot or a
                // selected thread.
                if (bmDragDropBackground != null && iSelectedThread > -1)
                {
                    gRender.DrawImage(bmDragDropBackground, 0 , 0);
                    gRender.DrawImage(bmDragDropThread, stTimeline[iSelectedThread].GetXPosition(), iYCurrentDragDrop - bmDragDropThread.Height / 2);
                }
            }

            lock (bmBuffered)
            {
                Render(bmBuffered);
            }
        }

        /// <summary>
        /// Method that handles a double click event.
        /// </summary>
        /// <param name="e">Used for determining mouse button.</param>
        public DateTime DoubleClick(MouseEventArgs e)
        {
            // The returned date is always at midnight. In week view with the left button it is the
            // day under the pointer; otherwise it is the displayed date.
            DateTime dtSLOT = dtDisplayStartTime.Date;
            if (sRenderMode == "Week")
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    bDragDropOn = false;
                    while (dtSLOT.DayOfWeek != DayOfWeek.Sunday) dtSLOT = dtSLOT.AddDays(-1);

                    // With a 700 px view, a double click at x 520 gives 5, so Friday of the
                    // displayed week is zoomed into.
                    int iDaysInDayWeekMode = e.X / (iWidth / 7);
                    dtSLOT = dtSLOT.AddDays(iDaysInDayWeekMode);
                    UpdateRenderMode("Day", dtSLOT, e.X);
                }
            }
            else if (sRenderMode == "Day")
            {
                // In day view, a right double click zooms back out to the week.
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    UpdateRenderMode("Week", dtSLOT, e.X);
                }
            }

            return dtSLOT;
        }

        /// <summary>
        /// Method that handles a single click event.
        /// </summary>
        /// <param name="e">Used for determining mouse button.</param>
        public DateTime SingleClick(MouseEventArgs e)
        {
            // bMouseChange makes the next UpdateWeek redraw even when the mouse has not moved, so
            // a click always repaints.
            bMouseChange = true;
            DateTime dtSLOT = dtDisplayStartTime.Date;
            if (sRenderMode == "Week")
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    while (dtSLOT.DayOfWeek != DayOfWeek.Sunday) dtSLOT = dtSLOT.AddDays(-1);

                    int iDaysInDayWeekMode = e.X / (iWidth / 7);
                    dtSLOT = dtSLOT.AddDays(iDaysInDayWeekMode);
                }
            }

            return dtSLOT;
        }

        /// <summary>
        /// Method that saves the schedule.
        /// </summary>
        /// <param name="sWorkingDirectory">Working directory of this object.</param>
        /// <returns>Boolean return to denote success or failure.</returns>
        public bool SaveSchedule(string sWorkingDirectory)
        {
            TagReader tgSchedule;
            System.IO.Stream SourceStream;
            bool bReturn = false;

            try
            {
                // The file schedule\schedule.cff under the given directory is created or
                // overwritten. The parameter hides the field of the same name.
                SourceStream = File.Open(sWorkingDirectory + "\\schedule\\schedule.cff", FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                if (SourceStream != null)
                {
                    tgSchedule = new TagReader(SourceStream);
                    int i = 0;
                    // Each SaveTagRoot(name, true) is paired with a later SaveTagRoot(name, false)
                    // around nested content. This gives the structure schedule > threads > thread
                    // > active and messages, which LoadShedule reads back.
                    tgSchedule.SaveTagRoot("schedule", true);
                    tgSchedule.SaveTagRoot("threads", true);
                    while (i < stTimeline.Length)
                    {
                        tgSchedule.SaveTagRoot("thread", true);
                        tgSchedule.SaveTag("name", stTimeline[i].GetName());
                        // Dates are written with DateTime.ToString() and read back with
                        // Convert.ToDateTime, both in the current culture, so a file reads back as
                        // written only under matching culture settings. Fractions of a second are
                        // not kept.
                        tgSchedule.SaveTag("start", stTimeline[i].GetStartDate().ToString());
                        tgSchedule.SaveTag("stop", stTimeline[i].GetStopDate().ToString());
                        // The color is stored as its signed 32-bit ARGB value, which LoadThread
                        // turns back into a color with Color.FromArgb.
                        tgSchedule.SaveTag("color", stTimeline[i].GetThreadColor().ToArgb().ToString());
                        tgSchedule.SaveTag("type", stTimeline[i].GetThreadType());
                        tgSchedule.SaveTag("id", stTimeline[i].GetThreadID().ToString());
                        this.SaveActiveDays(tgSchedule, i, stTimeline[i].GetActiveDays());
                        int y = 0;
                        string[] sMsgNames = stTimeline[i].GetMessageNameList();
                        // The messages block is written only for a non-null list; an empty array
                        // still writes an empty block.
                        if (sMsgNames != null)
                        {
                            tgSchedule.SaveTagRoot("messages", true);
                            while (y < sMsgNames.Length)
                            {
                                tgSchedule.SaveTag("message", sMsgNames[y]);
                                y++;
                            }

                            tgSchedule.SaveTagRoot("messages", false);
                        }

                        tgSchedule.SaveTagRoot("thread", false);
                        i++;
                    }

                    tgSchedule.SaveTagRoot("threads", false);
                    tgSchedule.SaveTagRoot("schedule", false);
                    SourceStream.Close();
                    bReturn = true;
                }
            }
            catch (Exception)
            {
                // Any exception, including a null raw list after the opening tags were written,
                // leaves the result false. The file may then hold a partial schedule.
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Method used to save active dates (internal to SaveSchedule).
        /// </summary>
        /// <param name="tgSchedule">Tag reader to use.</param>
        /// <param name="iThreadIndex">Thread index.</param>
        /// <param name="bLocalActiveDays">Boolean array for active days.</param>
        private void SaveActiveDays(TagReader tgSchedule, int iThreadIndex, bool[] bLocalActiveDays)
        {
            bool[] bActiveDays = bLocalActiveDays;
            // Writes seven y/n tags under "active" in Sunday-to-Saturday order: sun, m, t, w, th,
            // f, s. The array needs at least seven entries.
            tgSchedule.SaveTagRoot("active", true);
            if (bActiveDays[0])
            {
                tgSchedule.SaveTag("sun", "y");
            }
            else
            {
                tgSchedule.SaveTag("sun", "n");
            }

            if (bActiveDays[1])
            {
                tgSchedule.SaveTag("m", "y");
            }
            else
            {
                tgSchedule.SaveTag("m", "n");
            }

            if (bActiveDays[2])
            {
                tgSchedule.SaveTag("t", "y");
            }
            else
            {
                tgSchedule.SaveTag("t", "n");
            }

            if (bActiveDays[3])
            {
                tgSchedule.SaveTag("w", "y");
            }
            else
            {
                tgSchedule.SaveTag("w", "n");
            }

            if (bActiveDays[4])
            {
                tgSchedule.SaveTag("th", "y");
            }
            else
            {
                tgSchedule.SaveTag("th", "n");
            }

            if (bActiveDays[5])
            {
                tgSchedule.SaveTag("f", "y");
            }
            else
            {
                tgSchedule.SaveTag("f", "n");
            }

            if (bActiveDays[6])
            {
                tgSchedule.SaveTag("s", "y");
            }
            else
            {
                tgSchedule.SaveTag("s", "n");
            }

            tgSchedule.SaveTagRoot("active", false);
        }

        /// <summary>
        /// Method that loads the schedule from the disk.
        /// </summary>
        /// <param name="sWorkingDirectory">Working directory for schedule operations.</param>
        /// <returns>True if successful.</returns>
        public bool LoadShedule(string sWorkingDirectory)
        {
            // The timeline is cleared first, so a failed load leaves an empty schedule rather than
            // the old one. The method always ends with a non-null array.
            stTimeline = null;
            System.IO.Stream fs = null;
            bool bReturn = false;

            try
            {
                // Open failures are swallowed, and the result stays false.
                fs = File.Open(sWorkingDirectory + "\\schedule\\schedule.cff", FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception)
            {
                bReturn = false;
            }

            if (fs != null)
            {
                trSchedule = new TagReader(fs);
                object[] oList;
                bool bDone = false;
                string temp = "";
                // Reads tags until "/schedule" or the end of data. ReturnNextTag gives an array
                // whose first item is the tag name, and names starting with "/" are treated as
                // closing tags. Running out of tags before "/schedule" makes the result false,
                // though the threads loaded so far remain.
                while (!bDone)
                {
                    oList = trSchedule.ReturnNextTag();
                    if (oList != null)
                    {
                        string sTemp = (string)oList[0];
                        temp += (string)oList[0] + "\n\r";

                        if (((string)oList[0]).Equals("/schedule"))
                        {
                            bDone = true;
                        }

                        // LoadThreads consumes everything up to "/threads" and decides the result.
                        if (sTemp.Equals("schedule"))
                        {
                            bReturn = LoadThreads();
                        }
                    }
                    else
                    {
                        bDone = true;
                        bReturn = false;
                    }
                }
            }

            if (fs != null)
            {
                fs.Dispose();
            }

            if (stTimeline == null)
            {
                stTimeline = new ScheduleThread[0];
            }

            return bReturn;
        }

        /// <summary>
        /// Internal method that loads threads from a disk-based file.  Assumes
        /// the tag has already been read in and utilizes the tag reader object.
        /// </summary>
        /// <returns>Boolean of success.</returns>
        private bool LoadThreads()
        {
            object[] oList;
            bool bReturn = false;
            bool bDone = false;
            string sTemp;
            int i = 0;
            int y = 0;

            while (!bDone)
            {
                oList = trSchedule.ReturnNextTag();
                if (oList != null)
                {
                    sTemp = (string)oList[0];
                    // "/threads" ends the list with success. Each "thread" tag is handed to
                    // LoadThread, so until the end tag the result is the last thread's result. Any
                    // other tag is skipped.
                    if (sTemp.Equals("/threads"))
                    {
                        bDone = true;
                        bReturn = true;
                    }
                    else if (sTemp.Equals("thread"))
                    {
                        bReturn = LoadThread();
                    }
                }
                else
                {
                    // Running out of tags inside the list counts as a failure.
                    bDone = true;
                    bReturn = false;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Internal method used to load a thread from schedule file on disk.
        /// Assumes the tag has already been read in and utilizes the tag reader
        /// object.
        /// </summary>
        /// <returns>Boolean denoting success.</returns>
        private bool LoadThread()
        {
            object[] oList;
            bool bReturn = false;
            bool bDone = false;
            // Defaults for missing tags: black, an empty name, DateTime.MinValue for both times,
            // no messages and no active days. The type is set only when a type tag was read.
            System.Drawing.Color tColor = System.Drawing.Color.Black;
            string sTemp;
            string sThreadType = null;
            string sName = "";
            DateTime dtStopTime = new DateTime();
            DateTime dtStartTime = new DateTime();
            string[] sMsgNames = null;
            bool[] bActiveDays = { false, false, false, false, false, false, false };
            for (int i = 0; i < bActiveDays.Length; i++)
            {
                bActiveDays[i] = false;
            }

            int iThreadID = 0;
            while (!bDone)
            {
                oList = trSchedule.ReturnNextTag();
                if (oList != null)
                {
                    sTemp = (string)oList[0];
                    // At "/thread" the collected values become one thread, which is appended
                    // through AddThread. AddThread renumbers IDs to array positions, so the stored
                    // id tag does not survive loading.
                    if (sTemp.Equals("/thread"))
                    {
                        bDone = true;
                        bReturn = true;
                        int iThreadsInTimeline = 0;
                        if (stTimeline != null) iThreadsInTimeline = stTimeline.Length;
                        ScheduleThread stThread = new ScheduleThread(dtStartTime, dtStopTime, sName, iThreadID);
                        stThread.SetThreadColor(tColor);
                        stThread.setMessages(sMsgNames);
                        stThread.SetActiveDays(bActiveDays);
                        if (sThreadType != null)
                        {
                            stThread.SetThreadType(sThreadType);
                        }

                        AddThread(stThread);
                    }
                    else if (sTemp.Equals("id"))
                    {
                        // Convert.ToInt32 and Convert.ToDateTime throw on malformed text, and
                        // nothing here catches the exception, so a bad value ends the whole load
                        // with an exception.
                        iThreadID = Convert.ToInt32((string)oList[1]);
                    }
                    else if (sTemp.Equals("name"))
                    {
                        sName = (string)oList[1];
                    }
                    else if (sTemp.Equals("start"))
                    {
                        string TEMP_ST = (string)oList[1];
                        dtStartTime = Convert.ToDateTime(TEMP_ST);
                    }
                    else if (sTemp.Equals("stop"))
                    {
                        string TEMP_ST2 = (string)oList[1];
                        dtStopTime = Convert.ToDateTime(TEMP_ST2);
                    }
                    else if (sTemp.Equals("color"))
                    {
                        string TEMP_ST3 = (string)oList[1];
                        tColor = System.Drawing.Color.FromArgb(Convert.ToInt32(TEMP_ST3));
                    }
                    else if (sTemp.Equals("messages"))
                    {
                        sMsgNames = LoadMessages();
                    }
                    else if (sTemp.Equals("type"))
                    {
                        sThreadType = (string)oList[1];
                    }
                    else if (sTemp.Equals("m"))
                    {
                        // Active-day tags match SaveActiveDays: "sun" is Sunday and "s" Saturday,
                        // "t" Tuesday and "th" Thursday. Any value other than "y" leaves the day
                        // off.
                        string TEMP_DAYS = (string)oList[1];
                        if (TEMP_DAYS.Equals("y"))
                        {
                            bActiveDays[1] = true;
                        }
                    }
                    else if (sTemp.Equals("t"))
                    {
                        string TEMP_DAYS = (string)oList[1];
                        if (TEMP_DAYS.Equals("y"))
                        {
                            bActiveDays[2] = true;
                        }
                    }
                    else if (sTemp.Equals("w"))
                    {
                        string TEMP_DAYS = (string)oList[1];
                        if (TEMP_DAYS.Equals("y"))
                        {
                            bActiveDays[3] = true;
                        }
                    }
                    else if (sTemp.Equals("th"))
                    {
                        string TEMP_DAYS = (string)oList[1];
                        if (TEMP_DAYS.Equals("y"))
                        {
                            bActiveDays[4] = true;
                        }
                    }
                    else if (sTemp.Equals("f"))
                    {
                        string TEMP_DAYS = (string)oList[1];
                        if (TEMP_DAYS.Equals("y"))
                        {
                            bActiveDays[5] = true;
                        }
                    }
                    else if (sTemp.Equals("s"))
                    {
                        string TEMP_DAYS = (string)oList[1];
                        if (TEMP_DAYS.Equals("y"))
                        {
                            bActiveDays[6] = true;
                        }
                    }
                    else if (sTemp.Equals("sun"))
                    {
                        string TEMP_DAYS = (string)oList[1];
                        if (TEMP_DAYS.Equals("y"))
                        {
                            bActiveDays[0] = true;
                        }
                    }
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
        /// Internal method used to load text messages associated with this thread.
        /// Assumes the tag has already been read in and utilizes the tag reader
        /// object.
        /// </summary>
        /// <returns>Array of strings containing the message names.</returns>
        private string[] LoadMessages()
        {
            string[] sReturn = null;
            object[] oList;
            bool bSuccesfulReturn = false;
            bool bDone = false;
            string sTemp;
            int i = 0;
            int y = 0;

            // Collects "message" values until "/messages" or the end of data, growing the array by
            // one slot per message. With no messages the result is null, not an empty array.
            while (!bDone)
            {
                oList = trSchedule.ReturnNextTag();
                if (oList != null)
                {
                    sTemp = (string)oList[0];
                    if (sTemp.Equals("/messages"))
                    {
                        bDone = true;
                        bSuccesfulReturn = true;
                    }
                    else if (sTemp.Equals("message"))
                    {
                        if (sReturn == null)
                        {
                            sReturn = new string[1];
                        }
                        else
                        {
                            string[] STemp = sReturn;
                            sReturn = new string[STemp.Length + 1];
                            int ii = 0;
                            while (ii < STemp.Length)
                            {
                                sReturn[ii] = STemp[ii];
                                ii++;
                            }
                        }

                        // The new value goes into the last slot after the old items have been
                        // copied over.
                        sReturn[sReturn.Length - 1] = (string)oList[1];
                    }
                }
                else
                {
                    bDone = true;
                    bSuccesfulReturn = false;
                }
            }

            return sReturn;
        }

        /// <summary>
        /// Method used to get the current running message/string array list.
        /// </summary>
        /// <returns>Array of strings used for currently running task(s).</returns>
        public string[] GetCurrentRunningMessageList()
        {
            int i = 0;
            string[] sReturn = null;
            bool bFound = false;
            // Picks the first raw-list thread whose start is before now and whose stop is after
            // now, both strictly. Its message list may be null.
            while (stTimeline != null && i < stTimeline.Length && !bFound)
            {
                ScheduleThread[] stT = stTimeline;
                ScheduleThread stThread;
                TimeSpan tsE;
                TimeSpan tsL;
                stThread = stT[i];
                tsE = stThread.GetStartDate() - DateTime.Now;
                tsL = stThread.GetStopDate() - DateTime.Now;
                if (tsE.TotalMilliseconds < 0 && tsL.TotalMilliseconds > 0)
                {
                    sReturn = stThread.GetMessageNameList();
                    bFound = true;
                }

                i++;
            }

            // With no running thread, or a running thread with a null list, a one-item array
            // holding "$blank$" is returned. A running thread with an empty list returns that
            // empty array.
            if (sReturn == null)
            {
                sReturn = new string[1];
                sReturn[0] = "$blank$";
            }

            return sReturn;
        }

        /// <summary>
        /// Method that flattens the schedule.
        /// </summary>
        /// <param name="sWorkingDirectory">Working directory for schedule operations.</param>
        /// <returns>Boolean denoting success.</returns>
        public bool SaveFlattenedSchedule(string sWorkingDirectory)
        {
            List<ScheduleThread> flatThreadList = new List<ScheduleThread>();
            List<List<ScheduleThread>> stMatrix = new List<List<ScheduleThread>>();
            // Works on copies, so the raw list is not changed. A null raw list throws here, before
            // anything is written.
            ScheduleThread[] ThreadArray = new ScheduleThread[stTimeline.Length];
            for (int i = 0; i < stTimeline.Length; i++)
            {
                ScheduleThread tTemp = new ScheduleThread(stTimeline[i]);
                ThreadArray[i] = tTemp;
            }

            // Only the first copy is given the type "add", and the combining steps below check
            // each head's type.
            if (ThreadArray.Length > 0)
            {
                ThreadArray[0].SetThreadType("add");
            }

            int iCountInte = ThreadArray.Length;
            // Priorities count down: with three threads, indexes 0, 1 and 2 get 2, 1 and 0. Row i
            // holds the single copy at index n - 1 - i, so the rows run from the last thread to
            // the first.
            for (int i = 0; i < ThreadArray.Length; i++)
            {
                List<ScheduleThread> vlist = new List<ScheduleThread>();
                iCountInte = iCountInte - 1;
                for (int ii = 0; ii < 1; ii++)
                {
                    ThreadArray[i].SetPriority(iCountInte);
                    vlist.Add(ThreadArray[Math.Abs(ThreadArray.Length - i - 1)]);
                }

                stMatrix.Add(vlist);
            }

            // Each pass handles the row's head. When its status is set and its type is "add", it
            // is combined with every item of the next row through ScheduleThread's + operator, and
            // each non-null result is inserted into the next row by start date. The head then
            // moves down into the next row, or is dropped when its status is false.
            for (int i = 0; i < stMatrix.Count - 1; i++)
            {
                for (int ii = stMatrix[i].Count; ii > 0; ii--)
                {
                    for (int iii = 0; iii < stMatrix[i + 1].Count; iii++)
                    {
                        if (stMatrix[i][0].GetStatus() && stMatrix[i][0].GetThreadType() == "add")
                        {
                            ScheduleThread sRetrunThread = stMatrix[i][0] + stMatrix[i + 1][iii];
                            if (sRetrunThread != null)
                            {
                                ListIndexedInsert(stMatrix[i + 1], sRetrunThread);
                            }
                        }
                    }

                    if (!stMatrix[i][0].GetStatus())
                    {
                        stMatrix[i].RemoveAt(0);
                    }
                    else
                    {
                        if (stMatrix[i][0] != null && stMatrix[i][0].GetThreadType() == "add")
                        {
                            ListIndexedInsert(stMatrix[i + 1], stMatrix[i][0]);
                            stMatrix[i].RemoveAt(0);
                        }
                    }
                }
            }

            // After reversing, row 0 is the row the cascade filled last. Every other row is then
            // cut into it in turn.
            stMatrix.Reverse();
            if (stMatrix.Count == 0)
            {
                stMatrix.Add(new List<ScheduleThread>());
            }

            List<ScheduleThread> ListIndexed = stMatrix[0];
            for (int i = 1; i < stMatrix.Count; i++)
            {
                for (int ii = 0; ii < stMatrix[i].Count; ii++)
                {
                    bool bInsideExisting = false;
                    int iii = 0;
                    while (iii < ListIndexed.Count && !bInsideExisting)
                    {
                        // Finds the first existing entry that stops after the new thread starts.
                        bInsideExisting = ListIndexed[iii].GetStopDate() > stMatrix[i][ii].GetStartDate();
                        iii++;
                    }

                    iii--;

                    // A new thread lying strictly inside that entry splits it in three. An
                    // existing 08:00–17:00 with a new 10:00–12:00 becomes 08:00–10:00,
                    // 10:00–12:00, and a copy covering 12:00–17:00.
                    if (bInsideExisting && ListIndexed[iii].GetStartDate() < stMatrix[i][ii].GetStartDate() && ListIndexed[iii].GetStopDate() > stMatrix[i][ii].GetStopDate())
                    {
                        ScheduleThread tTemp33 = new ScheduleThread(stMatrix[i][ii].GetStopDate(), ListIndexed[iii].GetStopDate(), ListIndexed[iii].GetName(), 0, 0, ListIndexed[iii].GetThreadType(), ListIndexed[iii].GetThreadColor(), ListIndexed[iii].GetMessageNameList());
                        ListIndexed[iii].SetStopDate(stMatrix[i][ii].GetStartDate());
                        iii++;
                        ListIndexed.Insert(iii, tTemp33);
                        ListIndexed.Insert(iii, stMatrix[i][ii]);
                    }
                    else
                    {
                        // When an overlapping entry was found, it is cut to end at the new start
                        // if it began earlier, and the scan moves past it.
                        if (bInsideExisting)
                        {
                            // Modify stop of first thread found.

                            if (ListIndexed[iii].GetStartDate() < stMatrix[i][ii].GetStartDate())
                            {
                                ListIndexed[iii].SetStopDate(stMatrix[i][ii].GetStartDate());
                            }

                            iii++;
                        }

                        // Going into existing array, Start and maybe first one are reset to original value.

                        // Modify until first stop is less than new stop.
                        bool bInsideExisting2 = false;
                        // The first later entry that stops after the new thread is then cut to
                        // begin at the new stop, and every entry in between is removed as fully
                        // covered. With A 08–11, B 11–13, C 13–18 and a new 10–14: A becomes
                        // 08–10, B is removed, C becomes 14–18, and the new thread goes between
                        // them.
                        int iii2 = iii;
                        while (iii2 < ListIndexed.Count && !bInsideExisting2)
                        {
                            bInsideExisting2 = ListIndexed[iii2].GetStopDate() > stMatrix[i][ii].GetStopDate();
                            iii2++;
                        }

                        if (bInsideExisting2)
                        {
                            iii2 = iii2 - 1;
                            ListIndexed[iii2].SetStartDate(stMatrix[i][ii].GetStopDate());
                        }

                        // Remove all threads between them.
                        for (int EEEE = 0; EEEE < iii2 - iii; EEEE++)
                        {
                            // When no later entry stops after the new thread, iii2 reaches the end
                            // and every entry from iii onward is removed.
                            ListIndexed.RemoveAt(iii);
                        }

                        // Insert new thread.
                        ListIndexed.Insert(iii, stMatrix[i][ii]);
                    }
                }
            }

            // The merged row becomes the flattened view with IDs numbered from 0, and is then
            // written to schedule\schedule-flat.cff in the same tag layout as SaveSchedule.
            List<ScheduleThread> stTempFlat = new List<ScheduleThread>(stMatrix[0]);
            stTimelineFlat = new ScheduleThread[stTempFlat.Count];
            for (int i = 0; i < stTempFlat.Count; i++)
            {
                stTempFlat[i].SetThreadID(i);
                stTimelineFlat[i] = stTempFlat[i];
            }

            // WRITE OUT THE FLATTENED SCHEDULE.
            bool bReturn = false;

            try
            {
                System.IO.Stream SourceStream = File.Open(sWorkingDirectory + "\\schedule\\schedule-flat.cff", FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                if (SourceStream != null)
                {
                    TagReader tgSchedule = new TagReader(SourceStream);
                    int i = 0;
                    tgSchedule.SaveTagRoot("schedule", true);
                    tgSchedule.SaveTagRoot("threads", true);
                    while (i < stTempFlat.Count)
                    {
                        tgSchedule.SaveTagRoot("thread", true);
                        tgSchedule.SaveTag("name", stTempFlat[i].GetName());
                        tgSchedule.SaveTag("start", stTempFlat[i].GetStartDate().ToString());
                        tgSchedule.SaveTag("stop", stTempFlat[i].GetStopDate().ToString());
                        tgSchedule.SaveTag("color", stTempFlat[i].GetThreadColor().ToArgb().ToString());
                        tgSchedule.SaveTag("type", stTempFlat[i].GetThreadType());
                        tgSchedule.SaveTag("id", stTempFlat[i].GetThreadID().ToString());
                        this.SaveActiveDays(tgSchedule, i, stTempFlat[i].GetActiveDays());
                        int y = 0;
                        string[] sMsgNames = stTempFlat[i].GetMessageNameList();
                        if (sMsgNames != null)
                        {
                            tgSchedule.SaveTagRoot("messages", true);
                            while (y < sMsgNames.Length)
                            {
                                tgSchedule.SaveTag("message", sMsgNames[y]);
                                y++;
                            }

                            tgSchedule.SaveTagRoot("messages", false);
                        }

                        tgSchedule.SaveTagRoot("thread", false);
                        i++;
                    }

                    tgSchedule.SaveTagRoot("threads", false);
                    tgSchedule.SaveTagRoot("schedule", false);
                    SourceStream.Close();
                    bReturn = true;
                }
            }
            catch (Exception)
            {
                bReturn = false;
            }

            // Returns whether the flattened file was written.
            return bReturn;
        }

        /// <summary>
        /// Method that sorts and inserts based on start date.
        /// </summary>
        /// <param name="SourceList">List of ScheduleThread objects.</param>
        /// <param name="InsertItem">Item to insert.</param>
        private void ListIndexedInsert(List<ScheduleThread> SourceList, ScheduleThread InsertItem)
        {
            // Inserts before the first item whose start is not earlier, so an equal start goes
            // ahead of existing ones. Starts 8, 10, 12 plus a new 10 give index 1.
            int index = 0;
            while (index < SourceList.Count && SourceList[index].GetStartDate() < InsertItem.GetStartDate())
            {
                index++;
            }

            SourceList.Insert(index, InsertItem);
        }

        /// <summary>
        /// Method that flattens the schedule.
        /// </summary>
        public void TaltarenFlattenSchedule()
        {
            TagReader tgSchedule;
            System.IO.Stream SourceStream;
            bool bReturn;
            // Works on copies of the raw list. Each thread is split into one entry per active day,
            // and the entries are folded left to right: each step passes the result so far as the
            // lower set and the next entry as the higher one.
            if (stTimeline != null && stTimeline.Length > 0)
            {
                ScheduleThread[] stTemp = new ScheduleThread[stTimeline.Length];
                int i = 0;
                while (i < stTemp.Length)
                {
                    stTemp[i] = new ScheduleThread(stTimeline[i]);
                    i++;
                }

                i = 0;
                stTemp = SplitSchedule(stTemp);
                ScheduleThread[][] stArray = new ScheduleThread[stTemp.Length][];
                while (i < stTemp.Length)
                {
                    stArray[i] = new ScheduleThread[1];
                    stArray[i][0] = new ScheduleThread(stTemp[i]);
                    i++;
                }

                i = 0;
                while (i < stArray.Length - 1)
                {
                    ScheduleThread[] M1 = stArray[i];
                    ScheduleThread[] M2 = stArray[i + 1];
                    ScheduleThread[] R = TaltarenAddThreads(M1, M2);
                    stArray[i + 1] = R;
                    i++;
                }

                // The last fold result becomes the flattened timeline, with IDs renumbered from 0.
                // With an empty or null raw list this block is skipped and the previous flattened
                // list is kept.
                stTimelineFlat = stArray[stArray.Length - 1];
                for (i = 0; i < stTimelineFlat.Length; i++)
                {
                    stTimelineFlat[i].SetThreadID(i);
                }
            }

            // Entries that ended more than 14 days before now are counted, and that many entries
            // are removed from the front of the list.
            if (stTimelineFlat != null && stTimelineFlat.Length > 0)
            {
                List<ScheduleThread> ttl = new List<ScheduleThread>(stTimelineFlat);
                bool bDoIT = false;
                int iToRemove = 0;
                for (int i = 0; i < ttl.Count; i++)
                {
                    if (stTimelineFlat[i].GetStopDate() < DateTime.Now.AddDays(-14))
                    {
                        iToRemove++;
                    }
                }

                ttl.RemoveRange(0, iToRemove);
                stTimelineFlat = ttl.ToArray();
            }

            // An empty result is replaced by a single "No Schedules" entry of type "ex", running
            // from now to one year ahead, in black with no messages, so the flattened view always
            // has at least one entry.
            if (stTimelineFlat == null || stTimelineFlat.Length < 1)
            {
                stTimelineFlat = new ScheduleThread[1];
                stTimelineFlat[0] = new ScheduleThread(DateTime.Now, DateTime.Now.AddYears(1), "No Schedules", 0, 0, "ex", System.Drawing.Color.Black, new string[] { });
            }

            SourceStream = null;
            bReturn = false;

            try
            {
                // The flattened list is written to schedule\schedule-flat.cff in the same layout
                // as SaveSchedule. Any failure is caught and not reported, since the method
                // returns nothing.
                SourceStream = File.Open(sWorkingDirectory + "\\schedule\\schedule-flat.cff", FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                if (SourceStream != null)
                {
                    tgSchedule = new TagReader(SourceStream);
                    int i = 0;
                    tgSchedule.SaveTagRoot("schedule", true);
                    tgSchedule.SaveTagRoot("threads", true);
                    while (i < stTimelineFlat.Length)
                    {
                        tgSchedule.SaveTagRoot("thread", true);
                        tgSchedule.SaveTag("name", stTimelineFlat[i].GetName());
                        tgSchedule.SaveTag("start", stTimelineFlat[i].GetStartDate().ToString());
                        tgSchedule.SaveTag("stop", stTimelineFlat[i].GetStopDate().ToString());
                        tgSchedule.SaveTag("color", stTimelineFlat[i].GetThreadColor().ToArgb().ToString());
                        tgSchedule.SaveTag("type", stTimelineFlat[i].GetThreadType());
                        tgSchedule.SaveTag("id", stTimelineFlat[i].GetThreadID().ToString());
                        this.SaveActiveDays(tgSchedule, i, stTimelineFlat[i].GetActiveDays());
                        int y = 0;
                        string[] sMsgNames = stTimelineFlat[i].GetMessageNameList();
                        if (sMsgNames != null)
                        {
                            tgSchedule.SaveTagRoot("messages", true);
                            while (y < sMsgNames.Length)
                            {
                                tgSchedule.SaveTag("message", sMsgNames[y]);
                                y++;
                            }

                            tgSchedule.SaveTagRoot("messages", false);
                        }

                        tgSchedule.SaveTagRoot("thread", false);
                        i++;
                    }

                    tgSchedule.SaveTagRoot("threads", false);
                    tgSchedule.SaveTagRoot("schedule", false);
                    SourceStream.Close();
                    bReturn = true;
                }
            }
            catch (Exception)
            {
                bReturn = false;
            }
        }

        /// <summary>
        /// Method that adds a set of higher priority threads onto a set of
        /// lower priority threads.
        /// </summary>
        /// <param name="stLower">Lower priority threads.</param>
        /// <param name="stHigher">Higher priority threads.</param>
        /// <returns>Array of threads representing the sum, ordered by start date.</returns>
        private ScheduleThread[] TaltarenAddThreads(ScheduleThread[] stLower, ScheduleThread[] stHigher)
        {
            // Lays one higher entry over each lower entry. Only stHigher[iHigher] with iHigher 0
            // takes part, so callers pass single-entry arrays. An "ex" higher entry cuts each
            // lower entry through AddThreadExclusive; the lower entry is kept while its status is
            // set, along with any split-off tail. Other types use ScheduleThread's + operator,
            // keeping the lower entry and any non-null sum whose status is set.
            ScheduleThread[] stReturn = null;
            List<ScheduleThread> liResultList = new List<ScheduleThread>();
            int iHigher = 0;
            int iLower = 0;
            while (iLower < stLower.Length)
            {
                ScheduleThread stSum = null;
                if (stHigher[iHigher].GetThreadType().Equals("ex"))
                {
                    ScheduleThread stSplit = AddThreadExclusive(stLower[iLower], stHigher[iHigher]);
                    if (stLower[iLower] != null && stLower[iLower].GetStatus())
                    {
                        liResultList.Add(stLower[iLower]);
                    }

                    if (stSplit != null && stSplit.GetStatus())
                    {
                        liResultList.Add(stSplit);
                    }
                }
                else
                {
                    stSum = stHigher[iHigher] + stLower[iLower];
                    if (stLower[iLower].GetStatus())
                    {
                        liResultList.Add(stLower[iLower]);
                    }

                    if (stSum != null && stSum.GetStatus())
                    {
                        liResultList.Add(stSum);
                    }
                }

                iLower++;
            }

            // The higher entry itself is added last when its status is set.
            if (stHigher[iHigher].GetStatus())
            {
                liResultList.Add(stHigher[iHigher]);
            }

            // Orders by start with an exchange sort that restarts from 0 after every swap, writing
            // copies into stReturn as it goes. The final clean pass rewrites every slot, so
            // stReturn ends up sorted. Starts 9, 8, 10 swap once to 8, 9, 10 and are then copied
            // in that order.
            stReturn = new ScheduleThread[liResultList.Count];
            int iIndex = 0;
            while (iIndex < liResultList.Count)
            {
                stReturn[iIndex] = new ScheduleThread(liResultList[iIndex]);
                if (iIndex > 0)
                {
                    if (liResultList[iIndex].GetStartDate() < liResultList[iIndex - 1].GetStartDate())
                    {
                        ScheduleThread stSwap = liResultList[iIndex - 1];
                        liResultList[iIndex - 1] = liResultList[iIndex];
                        liResultList[iIndex] = stSwap;
                        iIndex = 0;
                    }
                    else
                    {
                        iIndex++;
                    }
                }
                else
                {
                    iIndex++;
                }
            }

            return stReturn;
        }

        /// <summary>
        /// Method that adds exclusive threads.
        /// </summary>
        /// <param name="stLower">Lower thread.</param>
        /// <param name="stHigherExclusive">Higher thread. Exclusive.</param>
        /// <returns>ScheduleThread object representing the sum.</returns>
        private ScheduleThread AddThreadExclusive(ScheduleThread stLower, ScheduleThread stHigherExclusive)
        {
            ScheduleThread Return = null;
            // Cuts a lower entry against an exclusive entry H, case by case. An entry that starts
            // before H and ends inside it is cut to end at H's start: 08:00–11:00 against
            // 10:00–12:00 becomes 08:00–10:00.
            if (stLower.GetStopDate() > stHigherExclusive.GetStartDate() && stLower.GetStopDate() <= stHigherExclusive.GetStopDate() && stLower.GetStartDate() < stHigherExclusive.GetStartDate())
            {
                // Dates pass through ToString and Convert.ToDateTime, which drops fractions of a
                // second.
                stLower.SetStopDate(Convert.ToDateTime(stHigherExclusive.GetStartDate().ToString()));
            }
            else if (stLower.GetStartDate() < stHigherExclusive.GetStopDate() && stLower.GetStartDate() > stHigherExclusive.GetStartDate() && stLower.GetStopDate() > stHigherExclusive.GetStopDate())
            {
                // An entry that starts strictly inside H and ends after it is moved to start at
                // H's stop, and then ScheduleThread.Swap is called on the pair.
                stLower.SetStartDate(Convert.ToDateTime(stHigherExclusive.GetStopDate().ToString()));
                ScheduleThread.Swap(stLower, stHigherExclusive);
            }
            else if (stLower.GetStartDate() >= stHigherExclusive.GetStartDate() && stLower.GetStopDate() <= stHigherExclusive.GetStopDate())
            {
                // An entry lying within H, edges included, gets status false, and the caller drops
                // it.
                stLower.SetStatus(false);
            }
            else if (stLower.GetStartDate() < stHigherExclusive.GetStartDate() && stLower.GetStopDate() > stHigherExclusive.GetStopDate())
            {
                // An entry covering H on both sides is split. With H at 10:00–12:00, an entry of
                // 06:00–18:00 keeps 06:00–10:00, and a copy returned as the tail gets 12:00–18:00,
                // before Swap runs on the tail and H.
                Return = new ScheduleThread(stLower);
                stLower.SetStopDate(Convert.ToDateTime(stHigherExclusive.GetStartDate().ToString()));
                Return.SetStartDate(Convert.ToDateTime(stHigherExclusive.GetStopDate().ToString()));
                ScheduleThread.Swap(Return, stHigherExclusive);
            }
            else if (stLower.GetStartDate() >= stHigherExclusive.GetStopDate())
            {
                // An entry starting at or after H's stop is passed to Swap with its times
                // unchanged. An entry that ends before H, or one starting exactly at H's start and
                // ending after it, matches no case and is left as is.
                ScheduleThread.Swap(stLower, stHigherExclusive);
            }

            return Return;
        }

        /// <summary>
        /// Method that splits threads into one thread per active day.
        /// </summary>
        /// <param name="stInput">Threads to split.</param>
        /// <returns>Array of split ScheduleThread objects.</returns>
        private ScheduleThread[] SplitSchedule(ScheduleThread[] stInput)
        {
            List<ScheduleThread> liReturnList = new List<ScheduleThread>();
            ScheduleThread[] stReturn = null;
            // An entry whose start and stop share a time of day and which is active on all seven
            // days passes through whole. Every other entry becomes one entry per active day.
            for (int i = 0; i < stInput.Length; i++)
            {
                ScheduleThread stTemp = stInput[i];
                DateTime dtStart = stTemp.GetStartDate();
                DateTime dtStop = stTemp.GetStopDate();
                int iStartSplit = dtStart.Hour;
                int iStopSplit = dtStop.Hour;
                int iStartMinutes = dtStart.Minute;
                int iStopMinutes = dtStop.Minute;
                bool bAssignedOnce = false;
                if (dtStart.Hour == dtStop.Hour && dtStart.Minute == dtStop.Minute)
                {
                    if (stTemp.GetActiveDays()[0] && stTemp.GetActiveDays()[1] && stTemp.GetActiveDays()[2] && stTemp.GetActiveDays()[3])
                    {
                        if (stTemp.GetActiveDays()[4] && stTemp.GetActiveDays()[5] && stTemp.GetActiveDays()[6])
                        {
                            // No need to break it into parts.
                            bAssignedOnce = true;
                            liReturnList.Add(stTemp);
                        }
                    }
                }

                if (!bAssignedOnce)
                {
                    // Occurrences begin on the start date at the start's time of day and end the
                    // same day at the stop's time of day, with seconds dropped.
                    DateTime dtStartIterative = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, dtStart.Hour, dtStart.Minute, 0);
                    DateTime dtStopIterative = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, dtStop.Hour, dtStop.Minute, 0);
                    int iStopStamp = dtStopIterative.Hour * 60 + dtStopIterative.Minute;
                    int iStartSTamp = dtStartIterative.Hour * 60 + dtStartIterative.Minute;
                    // A stop time earlier than the start time crosses midnight. Each occurrence
                    // then ends on the next day, and the overall stop moves one day on so the last
                    // occurrence is still produced. A thread from Monday 20:00 to Thursday 02:00,
                    // active Monday to Wednesday, gives three runs of 20:00 to 02:00.
                    if (iStopStamp < iStartSTamp)
                    {
                        dtStopIterative = dtStopIterative.AddDays(1);
                        dtStop = dtStop.AddDays(1);
                    }

                    // Equal start and stop times make each occurrence last a full day minus one
                    // second, for example 09:00 to 08:59:59 the next day.
                    if (dtStartIterative.Hour == dtStopIterative.Hour && dtStartIterative.Minute == dtStopIterative.Minute)
                    {
                        dtStopIterative = dtStopIterative.Subtract(new TimeSpan(0, 0, 1));
                        dtStopIterative = dtStopIterative.AddDays(1);
                    }

                    bool bExit = false;
                    while (!bExit)
                    {
                        // The if-chain maps Sunday to 0 through Saturday to 6 to index the
                        // active-day flags.
                        int iDayWeekNum = 0;
                        if (dtStartIterative.DayOfWeek == DayOfWeek.Sunday)
                        {
                            iDayWeekNum = 0;
                        }
                        else if (dtStartIterative.DayOfWeek == DayOfWeek.Monday)
                        {
                            iDayWeekNum = 1;
                        }
                        else if (dtStartIterative.DayOfWeek == DayOfWeek.Tuesday)
                        {
                            iDayWeekNum = 2;
                        }
                        else if (dtStartIterative.DayOfWeek == DayOfWeek.Wednesday)
                        {
                            iDayWeekNum = 3;
                        }
                        else if (dtStartIterative.DayOfWeek == DayOfWeek.Thursday)
                        {
                            iDayWeekNum = 4;
                        }
                        else if (dtStartIterative.DayOfWeek == DayOfWeek.Friday)
                        {
                            iDayWeekNum = 5;
                        }
                        else if (dtStartIterative.DayOfWeek == DayOfWeek.Saturday)
                        {
                            iDayWeekNum = 6;
                        }

                        if (stTemp.GetActiveDays()[iDayWeekNum])
                        {
                            ScheduleThread stNew = new ScheduleThread(stTemp, dtStartIterative, dtStopIterative);
                            liReturnList.Add(stNew);
                        }

                        dtStartIterative = dtStartIterative.AddDays(1);
                        dtStopIterative = dtStopIterative.AddDays(1);

                        // The loop ends once the next occurrence's start passes the overall stop,
                        // which may have been moved one day on above.
                        if (dtStartIterative > dtStop)
                        {
                            bExit = true;
                        }
                    }
                }
            }

            stReturn = new ScheduleThread[liReturnList.Count];
            for (int i = 0; i < liReturnList.Count; i++)
            {
                stReturn[i] = liReturnList[i];
            }

            return stReturn;
        }

        /// <summary>
        /// Method that currently performs no operation.
        /// </summary>
        public void Stuff()
        {
        }

        /// <summary>
        /// Method that gets list of messages used.
        /// </summary>
        /// <returns>String array of list.</returns>
        public string[] GetUsedMessagesList()
        {
            string[] sReturn = null;
            List<string> liReturn = new List<string>();
            int count = 0;
            // Collects each message name once, in order of first appearance, from raw-list threads
            // whose stop is later than 24 hours ago.
            while(stTimeline != null && count < stTimeline.Length)
            {
                if (stTimeline[count].GetStopDate() > System.DateTime.Now.Subtract(TimeSpan.FromDays(1)))
                {
                    string[] mlist = stTimeline[count].GetMessageNameList();
                    int icount = 0;
                    while(mlist != null && icount < mlist.Length)
                    {
                        if (!liReturn.Contains(mlist[icount]))
                        {
                            liReturn.Add(mlist[icount]);
                        }

                        icount++;
                    }
                }

                count++;
            }

            if (liReturn.Count > 0)
            {
                sReturn = new string[liReturn.Count];
                count = 0;
                while(count < liReturn.Count)
                {
                    // Names are returned as paths under the working directory's pack folder. With
                    // no names the result is null, not an empty array.
                    sReturn[count] = sWorkingDirectory + "\\pack\\" + liReturn[count];
                    count++;
                }
            }

            return sReturn;
        }

        /// <summary>
        /// Method that changes all of the schedules to a new date.
        /// </summary>
        /// <param name="sCurrentRenderMode">Render mode during animation.</param>
        /// <param name="iCurrentWidth">Current display width.</param>
        /// <param name="iCurrentHeight">Current display height.</param>
        /// <param name="dtNewDate">New date to initialize to when finished.</param>
        /// <param name="dtOldDate">Old date for moving away.</param>
        /// <returns>Boolean denoting success.</returns>
        public bool ChangeDate(string sCurrentRenderMode, int iCurrentWidth, int iCurrentHeight, DateTime dtNewDate, DateTime dtOldDate)
        {
            bool bReturn = false;
            // A date change is refused during another animation or a drag. The global flag is
            // raised first so MouseMove and Render stop drawing, and the busy loop waits for any
            // RenderAnimation copy in progress to finish.
            if (!bGlobalRenderingAnimation && !bDragDropOn)
            {
                bGlobalRenderingAnimation = true;
                while (bRenderActive) { }
                iTimerIteration = 0;
                sRenderMode = sCurrentRenderMode;
                iWidth = iCurrentWidth;
                iHeight = iCurrentHeight;
                dtTimerNewDate = dtNewDate;
                dtTimerOldDate = dtOldDate;

                if (bmTimerNewBitmap != null)
                {
                    bmTimerNewBitmap.Dispose();
                    bmTimerNewBitmap = null;
                }

                if (bmTimerOldBitmap != null)
                {
                    bmTimerOldBitmap.Dispose();
                    bmTimerOldBitmap = null;
                }

                // The old date is drawn and copied first, then the new date. bMouseChange makes
                // UpdateWeek redraw even though the mouse has not moved. The snapshots carry no
                // day-name or hour-label band; each animation frame draws that band.
                if (sRenderMode == "Week")
                {
                    lock (gRender)
                    {
                        bMouseChange = true;

                        UpdateWeek(iWidth, iHeight, dtOldDate, gRender);
                    }
                }
                else if (sRenderMode == "Day")
                {
                    lock (gRender)
                    {
                        bMouseChange = true;
                        Update(iWidth, iHeight, dtOldDate, gRender);
                    }
                }

                lock (bmBuffered)
                {
                    bmTimerOldBitmap = new Bitmap(bmBuffered);
                }

                if (sRenderMode == "Week")
                {
                    lock (gRender)
                    {
                        bMouseChange = true;
                        UpdateWeek(iWidth, iHeight, dtNewDate, gRender);
                    }
                }
                else if (sRenderMode == "Day")
                {
                    lock (gRender)
                    {
                        bMouseChange = true;
                        Update(iWidth, iHeight, dtNewDate, gRender);
                    }
                }
                
                lock (bmBuffered)
                {
                    bmTimerNewBitmap = new Bitmap(bmBuffered);
                }

                // Ticks start at once and repeat every 10 ms. TimerTick drives AnimateWeekChange
                // or AnimateDayChange until the slide finishes.
                tTimer.Change(0, 10);
                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Method that animates week change.
        /// </summary>
        /// <param name="fIteration">Iteration of animation.</param>
        private void AnimateWeekChange(float fIteration)
        {
            // Slides the week views vertically. The per-frame step grows with the frame number,
            // and the offset is step × frame. At a height of 600 px, frame 10 moves (5 + 7) × 10 =
            // 120 px and frame 20 moves (5 + 28) × 20 = 660 px, which passes 580 and ends the
            // slide.
            float fMove = (iHeight / 120f) + (0.07f * fIteration * fIteration);
            lock (gRender)
            {
                // A later date brings the new view up from the bottom while the old one moves up.
                // An earlier date moves the old view down and brings the new one in from above.
                // The new view is offset by 20 px, which is also the finish margin.
                if (dtTimerNewDate > dtTimerOldDate)
                {
                    gRender.DrawImage(bmTimerNewBitmap, 0, iHeight - (fMove * fIteration) - 20, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                    gRender.DrawImage(bmTimerOldBitmap, 0, -fMove * fIteration, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                }
                else if (dtTimerNewDate < dtTimerOldDate)
                {
                    gRender.DrawImage(bmTimerOldBitmap, 0, fMove * fIteration, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                    gRender.DrawImage(bmTimerNewBitmap, 0, fMove * fIteration - iHeight + 20, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                }
                else
                {
                    // Equal dates stop the timer without drawing a slide.
                    tTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                // Once the offset passes the height minus 20, the new view is drawn in place, the
                // timer stops, the header is drawn, and mouse redraws are allowed again.
                if ((fMove * fIteration) > iHeight - 20)
                {
                    gRender.DrawImage(bmTimerNewBitmap, 0, 0, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                    tTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    lock (gRender)
                    {
                        DrawWeekText(iWidth / 7, gRender);
                    }

                    bGlobalRenderingAnimation = false;
                }
                else
                {
                    lock (gRender)
                    {
                        DrawWeekText(iWidth / 7, gRender);
                    }
                }
            }
        }

        /// <summary>
        /// Method that animates day change.
        /// </summary>
        /// <param name="fIteration">Iteration of animation.</param>
        private void AnimateDayChange(float fIteration)
        {
            // The same slide, horizontally. At a width of 800 px, frame 10 moves (5 + 10) × 10 =
            // 150 px and frame 20 moves (5 + 40) × 20 = 900 px, which ends the slide. The hour
            // label band is drawn on every frame.
            float fMove = (iWidth / 160f) + (fIteration * fIteration * 0.1f);
            lock (gRender)
            {
                if (dtTimerNewDate > dtTimerOldDate)
                {
                    gRender.DrawImage(bmTimerNewBitmap, iWidth - (fMove * fIteration), 0, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                    gRender.DrawImage(bmTimerOldBitmap, -fMove * fIteration, 0, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                }
                else if (dtTimerNewDate < dtTimerOldDate)
                {
                    gRender.DrawImage(bmTimerOldBitmap, fMove * fIteration, 0, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                    gRender.DrawImage(bmTimerNewBitmap, fMove * fIteration - iWidth, 0, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                }
                else
                {
                    tTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                // Finishing draws the new view in place, stops the timer and clears the global
                // animation flag.
                if ((fMove * fIteration) > iWidth)
                {
                    gRender.DrawImage(bmTimerNewBitmap, 0, 0, bmTimerOldBitmap.Width, bmTimerOldBitmap.Height);
                    tTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    lock (gRender)
                    {
                        DrawHourTextTime(iWidth / 24, gRender);
                    }

                    bGlobalRenderingAnimation = false;
                }
                else
                {
                    lock (gRender)
                    {
                        DrawHourTextTime(iWidth / 24, gRender);
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback for timer used in rendering of date change.
        /// </summary>
        /// <param name="state">Unused.</param>
        private void TimerTick(object state)
        {
            // A tick is skipped while the previous frame is still drawing or when no animation is
            // flagged. The frame counter still advances, so skipped ticks make the slide jump
            // ahead.
            if (!bRenderingAnimation && bGlobalRenderingAnimation)
            {
                bRenderingAnimation = true;
                lock (gRender)
                {
                    // Fast settings keep each 10 ms frame cheap.
                    gRender.CompositingQuality = CompositingQuality.HighSpeed;
                    gRender.InterpolationMode = InterpolationMode.Low;
                    gRender.SmoothingMode = SmoothingMode.HighSpeed;
                    gRender.PixelOffsetMode = PixelOffsetMode.None;
                }

                if (sRenderMode == "Week")
                {
                    AnimateWeekChange(iTimerIteration);
                }
                else if (sRenderMode == "Day")
                {
                    AnimateDayChange(iTimerIteration);
                }

                lock (bmBuffered)
                {
                    RenderAnimation(bmBuffered);
                }

                bRenderingAnimation = false;
            }

            iTimerIteration++;
        }

        /// <summary>
        /// Method used to transition between week and day zoom levels.
        /// </summary>
        /// <param name="sCurrentRenderMode">Destination rendering mode for animation.</param>
        /// <param name="iCurrentWidth">Destination width of display.</param>
        /// <param name="iCurrentHeight">Destination height of display.</param>
        /// <param name="dtNewDate">Old date for pasting.</param>
        /// <param name="iMouseXClick">Mouse X position of click.</param>
        /// <returns>Boolean return for success or failure.</returns>
        public bool ZoomAnimation(string sCurrentRenderMode, int iCurrentWidth, int iCurrentHeight, DateTime dtNewDate, int iMouseXClick)
        {
            bool bReturn = false;
            // Same guards as ChangeDate. The clicked column's left edge becomes the zoom origin:
            // with a 700 px view, a click at 450 gives column 4 and an iTimerXPosition of 400.
            if (!bGlobalRenderingAnimation && !bDragDropOn)
            {
                bGlobalRenderingAnimation = true;
                while (bRenderActive) { }
                iTimerIteration = 0;
                sRenderMode = sCurrentRenderMode;
                iWidth = iCurrentWidth;
                iHeight = iCurrentHeight;
                int iXMouse = iMouseXClick / (iWidth / 7);
                iTimerXPosition = iXMouse * (iWidth / 7);

                if (bmTimerWeekBitmap != null)
                {
                    bmTimerWeekBitmap.Dispose();
                    bmTimerWeekBitmap = null;
                }

                if (bmTimerDayBitmap != null)
                {
                    bmTimerDayBitmap.Dispose();
                    bmTimerDayBitmap = null;
                }

                // The day view is drawn and copied first. When zooming out to the week, the info
                // box is closed after this copy, so the week snapshot below is drawn without it.
                lock (gRender)
                {
                    bMouseChange = true;
                    Update(iWidth, iHeight, dtNewDate, gRender);
                    DrawHourTextTime(iWidth / 24, gRender);
                }

                bmTimerDayBitmap = new Bitmap(bmBuffered);
                if (sRenderMode == "Week")
                    EnableInfoBox(-1, -1);

                lock (gRender)
                {
                    bMouseChange = true;
                    UpdateWeek(iWidth, iHeight, dtNewDate, gRender);
                    DrawWeekText(iWidth / 7, gRender);
                }

                bmTimerWeekBitmap = new Bitmap(bmBuffered);
                // When zooming into a day, the box is closed and the day view is redrawn, so the
                // day snapshot also lacks it. EnableInfoBox's own redraw does nothing here,
                // because the animation flag is already raised.
                if (sRenderMode == "Day")
                {
                    EnableInfoBox(-1, -1);
                    lock (gRender)
                    {
                        bMouseChange = true;
                        Update(iWidth, iHeight, dtNewDate, gRender);
                        DrawHourTextTime(iWidth / 24, gRender);
                    }

                    bmTimerDayBitmap = new Bitmap(bmBuffered);
                }

                // The zoom timer starts at once and ticks every 10 ms.
                tTimerZoom.Change(0, 10);
                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Method that performs a zoom animation.
        /// </summary>
        /// <param name="fi">Iteration of animation.</param>
        private void AnimateZoom(float fi)
        {
            // Zooming into a day grows the day snapshot from the clicked column to the full view.
            // x moves from the column's edge to 0 as pos × (1 - i² / 200), the width grows from
            // width / 7 by 6/7 of the width × i² / 200, and opacity rises by 1/15 per frame over
            // the week snapshot. Frame 14 reaches 98% of the width; at frame 15 the width exceeds
            // the view and the zoom ends.
            float fic = fi * fi;
            if (sRenderMode == "Day")
            {
                float fMove = iTimerXPosition - (iTimerXPosition / 200f * fic);
                float fMove2 = iWidth / 7f + (iWidth / 7f * 6f / 200f * fic);
                float fAlpha = 0.06666667f * fi; // 1/15 to 1
                lock (gRender)
                {
                    if (fMove2 > iWidth)
                    {
                        gRender.DrawImage(bmTimerDayBitmap, 0, 0, bmTimerWeekBitmap.Width, bmTimerWeekBitmap.Height);
                        tTimerZoom.Change(Timeout.Infinite, Timeout.Infinite);
                        bGlobalRenderingAnimation = false;
                    }
                    else
                    {
                        System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();

                        System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
                        colorMatrix.Matrix33 = fAlpha;
                        imageAttributes.SetColorMatrix(colorMatrix);

                        gRender.DrawImage(bmTimerWeekBitmap, 0, 0, bmTimerWeekBitmap.Width, bmTimerWeekBitmap.Height);
                        gRender.DrawImage(bmTimerDayBitmap, new Rectangle((int)fMove, 0, (int)fMove2, iHeight), 0, 0, bmTimerDayBitmap.Width, bmTimerDayBitmap.Height, GraphicsUnit.Pixel, imageAttributes);
                        imageAttributes.Dispose();
                    }
                }
            }
            else if (sRenderMode == "Week")
            {
                // Zooming out runs in reverse. The day snapshot shrinks from the full view toward
                // the column, x moves from 0 to the column edge, and opacity falls by 0.04 per
                // frame. At frame 15 the width drops below one column and the plain week snapshot
                // is drawn.
                float fMove = iTimerXPosition / 200f * fic;
                float fMove2 = iWidth - (iWidth / 7f * 6f / 200f * fic);
                float fAlpha = 1f - (0.04f * fi);
                lock (gRender)
                {
                    if (fMove2 < iWidth / 7f)
                    {
                        gRender.DrawImage(bmTimerWeekBitmap, 0, 0, bmTimerWeekBitmap.Width, bmTimerWeekBitmap.Height);
                        tTimerZoom.Change(Timeout.Infinite, Timeout.Infinite);
                        bGlobalRenderingAnimation = false;
                    }
                    else
                    {
                        System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();

                        System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
                        colorMatrix.Matrix33 = fAlpha;
                        imageAttributes.SetColorMatrix(colorMatrix);

                        gRender.DrawImage(bmTimerWeekBitmap, 0, 0, bmTimerWeekBitmap.Width, bmTimerWeekBitmap.Height);
                        gRender.DrawImage(bmTimerDayBitmap, new Rectangle((int)fMove, 0, (int)fMove2, iHeight), 0, 0, bmTimerDayBitmap.Width, bmTimerDayBitmap.Height, GraphicsUnit.Pixel, imageAttributes);
                        imageAttributes.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Method that handles the callback for the zoom animation.
        /// </summary>
        /// <param name="state">Unused.</param>
        private void TimerTickZoom(object state)
        {
            // Unlike TimerTick, this does not check the animation flag, only that no frame is
            // currently drawing. Smoother bilinear and anti-aliased settings are used for the
            // scaled snapshot.
            if (!bRenderingAnimation)
            {
                bRenderingAnimation = true;
                lock (gRender)
                {
                    gRender.CompositingQuality = CompositingQuality.HighSpeed;
                    gRender.InterpolationMode = InterpolationMode.Bilinear;
                    gRender.SmoothingMode = SmoothingMode.AntiAlias;
                    gRender.PixelOffsetMode = PixelOffsetMode.Half;
                }

                AnimateZoom(iTimerIteration);
                lock (bmBuffered)
                {
                    RenderAnimation(bmBuffered);
                }

                bRenderingAnimation = false;
            }

            // The counter advances on every tick, whether the frame was drawn or skipped.
            iTimerIteration++;
        }

        /// <summary>
        /// Method that returns if an animation is in progress.
        /// </summary>
        /// <returns>True if animating.</returns>
        public bool Animating()
        {
            // Callers can poll this. It stays true from the start of a date change or zoom until
            // that animation's last frame.
            return bGlobalRenderingAnimation;
        }

        /// <summary>
        /// Method that gets the numerical equivelent of the day of the week.
        /// </summary>
        /// <param name="Day">Day of the week to check.</param>
        /// <returns>int of Day converted to numerical.</returns>
        private static int GetDayOfWeek(DayOfWeek Day)
        {
            // Returns 0 for Sunday through 6 for Saturday, the same numbers as the enum's own
            // values. A value outside the seven names gives 0.
            int iReturn = -1;
            int iDayWeekNum = 0;
            if (Day == DayOfWeek.Sunday)
            {
                iDayWeekNum = 0;
            }
            else if (Day == DayOfWeek.Monday)
            {
                iDayWeekNum = 1;
            }
            else if (Day == DayOfWeek.Tuesday)
            {
                iDayWeekNum = 2;
            }
            else if (Day == DayOfWeek.Wednesday)
            {
                iDayWeekNum = 3;
            }
            else if (Day == DayOfWeek.Thursday)
            {
                iDayWeekNum = 4;
            }
            else if (Day == DayOfWeek.Friday)
            {
                iDayWeekNum = 5;
            }
            else if (Day == DayOfWeek.Saturday)
            {
                iDayWeekNum = 6;
            }

            iReturn = iDayWeekNum;
            return iReturn;
        }
    }
}
