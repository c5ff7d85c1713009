/*
 * Loads a saved message file into a list of frame controls, then renders it frame by frame into an
 * output file through PvRenderSavingHelper, with pixel data produced by PvVPCoreWrapper. The
 * constructor reads the metadata and frames. RenderMessage starts a chain in which
 * BeginRenderFrame builds a RenderingWindow and a hold-time timeline for one frame, and
 * currentWindow_ContentRendered hooks CompositionTarget.Rendering. CompositionTarget_Rendering
 * then captures and writes one image per hold time and moves on to the next frame when they run
 * out. The chain shares renderWindow, currentFrameIndex, currentHoldTimeIndex and the two helpers,
 * which Close releases, and progress goes to MyProgressHandle under a lock.
 */
using FileInterface;
using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.AnimationItems.Transitions;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.FrameManager;
using MessageEditor_WPF.Saving;
using MessageEditor_WPF.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MessageEditor_WPF.Rendering
{
    public class RenderAMFX
    {
        /// <summary>
        /// Window for the frame being rendered; BeginRenderFrame replaces it for every frame and
        /// the Rendering handler reads it.
        /// </summary>
        private RenderingWindow renderWindow;
        /// <summary>
        /// RenderMessage creates this and vpCore, and Close sets both back to null; RenderMessage
        /// refuses to start while either is still set.
        /// </summary>
        private PvRenderSavingHelper savingHelper;
        private PvVPCoreWrapper vpCore;

        private string myFilePath;

        public string ClientVersion { get; protected set; }
        public string ClientReleaseType { get; protected set; }
        /// <summary>
        /// Compared with MainWindow.FILE_VERSION in ValidateMetadata; frames load only when this is
        /// not newer.
        /// </summary>
        public double FileVersion { get; protected set; }
        /// <summary>
        /// Set from the constructor argument, then overwritten if the metadata contains a
        /// vp-compatible tag.
        /// </summary>
        public bool IsVirtualPixel { get; protected set; }
        public Size MyRenderSize { get; protected set; }
        /// <summary>
        /// Halves both sides of MyRenderSize when IsVirtualPixel is set, so a render size of 192x64
        /// gives 96x32; otherwise it equals MyRenderSize.
        /// </summary>
        public Size MyRealSize
        {
            get
            {
                if (IsVirtualPixel)
                {
                    return new Size(MyRenderSize.Width / 2, MyRenderSize.Height / 2);
                }
                else
                {
                    return MyRenderSize;
                }
            }
        }
        /// <summary>
        /// Frames in file order, including the frames without hold time that are created for
        /// transition tags.
        /// </summary>
        public List<PvFrameControl> MyFrames { get; protected set; }
        public bool IsMonochrome { get; protected set; }

        #region RenderingWindow Fields

        private int currentFrameIndex;

        /// <summary>
        /// Index into renderWindow.HoldTimes of the image to capture next; BeginRenderFrame resets
        /// it for each frame.
        /// </summary>
        private int currentHoldTimeIndex;
        private TimeSpan currentTime;

        /// <summary>
        /// Left coordinate for each rendering window: 0 under legacy rendering, otherwise 30000.
        /// </summary>
        private double GetRenderStartLocation()
        {
            if(MainWindow.IsLegacyRendering)
            {
                return 0;
            }

            return 30000;
        }

        #endregion

        #region Progress Fields

        public RenderingMessageHandle MyProgressHandle;
        /// <summary>
        /// Lets only every second Rendering callback capture. Starting at 1, an odd value is
        /// incremented and the callback returns; an even value is reset to 1 and the capture goes
        /// ahead.
        /// </summary>
        private int tripleBuffer = 1;

        #endregion

        /// <summary>
        /// Invoked once, after the last frame has been rendered and Close has run.
        /// </summary>
        private RoutedEventHandler Callback;

        /// <summary>
        /// Loading runs synchronously here, so MyFrames is complete before the frame count is
        /// published and ClientBegan is called. If the file cannot be opened, or its version is too
        /// new, MyFrames stays empty and the count reported is 0.
        /// </summary>
        public RenderAMFX(string filePath, RenderingMessageHandle MyProgressHandle, bool IsVirtualPixel, bool IsMonochrome)
        {
            this.IsVirtualPixel = IsVirtualPixel;
            this.IsMonochrome = IsMonochrome;
            myFilePath = filePath;
            MyFrames = new List<PvFrameControl>();
            LoadMessage(filePath);
            // The parameter is locked rather than the field, because the field is only assigned
            // after ClientBegan.
            lock (MyProgressHandle)
            {
                MyProgressHandle.TotalFrameCount = MyFrames.Count;
            }
            MyProgressHandle.ClientBegan(this);
            this.MyProgressHandle = MyProgressHandle;
        }

        /// <summary>
        /// Reads metadata and then frames from one stream in sequence, so ReadMetadata must stop at
        /// the end of the metadata block before LoadFrames continues. A failure to open is caught
        /// and leaves fs null, and then nothing is loaded.
        /// </summary>
        private void LoadMessage(string filePath)
        {
            FileStream fs = null;
            try
            {
                // Open a stream for Reading.
                fs = new FileStream(filePath, FileMode.Open);
            }
            catch(Exception ex)
            {
                Exception ex2 = ex.InnerException;
            }
            finally
            {
                if (fs != null)
                {
                    TagReaderDataTypes trdt = new TagReaderDataTypes(new TagReader(fs));
                    ReadMetadata(trdt);
                    // Frames are skipped when the file version is newer than this program
                    // supports.
                    if (ValidateMetadata())
                    {
                        LoadFrames(trdt);
                    }
                    fs.Dispose();
                }
            }
        }

        /// <summary>
        /// Consumes tags until the closing amfxmeta tag or the end of input and stores the values
        /// it recognises. Unknown tags are ignored, and an invalid result stops reading at once.
        /// </summary>
        private void ReadMetadata(TagReaderDataTypes ReaderData)
        {

            while (ReaderData.ReadNextTag() && ReaderData.Results.Tag != "/amfxmeta")
            {

                TagResults tr = ReaderData.Results;

                if (!tr.ResultValid)
                {
                    return;
                }


                switch (tr.Tag)
                {

                    case "client":
                        ClientVersion = tr.StringResult;
                        break;

                    case "type":
                        ClientReleaseType = tr.StringResult;
                        break;

                    case "version":
                        FileVersion = tr.DoubleResult;
                        break;

                    case "vp-compatible":
                        IsVirtualPixel = tr.BoolResult;
                        break;

                    case "size":
                        // The size is read by a helper that consumes further tags from the same
                        // reader.
                        MyRenderSize = SaveExtensions.LoadSize(ReaderData);
                        break;

                }

            }

        }

        /// <summary>
        /// Returns false only for a newer file version; every other metadata value is accepted.
        /// </summary>
        private bool ValidateMetadata()
        {
            bool Validated = true;

            // Message File Version is Newer. Meaning someone saved it in a later version, and now someone is trying to open it with an old version.
            // For this reason, we cannot make any guarantees that this currently loaded version can load it correctly.
            if (FileVersion > MainWindow.FILE_VERSION)
            {
                Validated = false;
            }

            return Validated;
        }

        /// <summary>
        /// Builds MyFrames from the tags up to the closing frames tag. A transition read under
        /// startTransition stays in LastTransition and is attached to the next frame tag.
        /// endTransition instead adds a frame that carries its own transition. Once all frames are
        /// read, every storyboard of every animated control is prepared with CallBeforePreview.
        /// </summary>
        private void LoadFrames(TagReaderDataTypes ReaderData)
        {

            TransitionHelper LastTransition = null;
            while (ReaderData.ReadNextTag() && ReaderData.Results.Tag != "/frames")
            {

                TagResults tr = ReaderData.Results;

                if (!tr.ResultValid)
                {
                    return;
                }


                switch (tr.Tag)
                {

                    // A non-None start transition adds a frame without hold time and keeps
                    // LastTransition set for the next frame. A None or missing transition clears
                    // LastTransition, so nothing is attached.
                    case "startTransition":

                        // Advances to the following tag before checking for a transition block.
                        ReaderData.ReadNextTag();
                        if (tr.Tag == "transition")
                        {
                            LastTransition = TransitionHelper.LoadTransition(MyRenderSize, ReaderData);
                        }

                        if (LastTransition != null)
                        {
                            if (LastTransition.TransitionType != TransitionTypes.None.ToString())
                            {
                                PvFrameControl newFrame = new PvFrameControl(MyRenderSize, IsVirtualPixel)
                                {
                                    MyHoldTime = null,
                                };
                                MyFrames.Add(newFrame);
                                break;
                            }
                        }
                        LastTransition = null;
                        break;

                    // Unlike startTransition, this puts the loaded transition straight onto the
                    // new frame and carries nothing over to later frames.
                    case "endTransition":

                        TransitionHelper newTransition = null;

                        ReaderData.ReadNextTag();
                        if (tr.Tag == "transition")
                        {
                            newTransition = TransitionHelper.LoadTransition(MyRenderSize, ReaderData);
                        }

                        if (newTransition != null)
                        {
                            if (newTransition.TransitionType != TransitionTypes.None.ToString())
                            {
                                PvFrameControl newFrame2 = new PvFrameControl(MyRenderSize, IsVirtualPixel)
                                {
                                    MyTransition = newTransition,
                                    MyHoldTime = null,
                                };
                                MyFrames.Add(newFrame2);
                                break;
                            }
                        }

                        break;

                    case "frame":

                        PvFrameControl currentFrame = new PvFrameControl(MyRenderSize, IsVirtualPixel);
                        currentFrame.IsRendering = true;
                        currentFrame.LoadFromConfigStream(ReaderData);
                        // Consumes the pending start transition, so each one is attached to at
                        // most one frame.
                        if (LastTransition != null)
                        {
                            currentFrame.MyTransition = LastTransition;
                            LastTransition = null;
                        }
                        MyFrames.Add(currentFrame);
                        break;

                    default:
                        break;

                }

            }

            // Now that we have all the frames, lets initialize all the animations.
            foreach (PvFrameControl MyFrame in MyFrames)
            {
                foreach (UserControl MyUserControl in MyFrame.MyUserControls)
                {
                    if (MyUserControl is IPvAnimatedUserControl)
                    {
                        // Only controls implementing IPvAnimatedUserControl have storyboards to
                        // prepare; other controls are passed over.
                        foreach (StoryboardTemplate MyStory in (MyUserControl as IPvAnimatedUserControl).GetStoryboardTemplates())
                        {
                            MyStory.CallBeforePreview();
                        }
                    }
                }
            }
        }

        #region File Save Savings
        /// <summary>
        /// Starts rendering every frame to renderdPath and returns once the first window is set up.
        /// The rest runs on later UI events, and Callback fires after the last frame. Throws if the
        /// previous render has not been closed.
        /// </summary>
        public void RenderMessage(string renderdPath, RoutedEventHandler Callback)
        {
            this.Callback = Callback;
            // Double Dipping Error: You Cannot call this again, until you closed your current save.
            if (savingHelper != null || vpCore != null)
            {
                throw new Exception("RENDER_AMFX_ERROR: I say no double dipping until you close the old one properly.");
            }
            // Removes any handler left from an earlier run so Rendering is never subscribed twice,
            // and clears IsClosing, which Close sets.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            IsClosing = false;

            // Prepare SavingHelper.
            savingHelper = new PvRenderSavingHelper((int)MyRenderSize.Width, (int)MyRenderSize.Height, 32,
                renderdPath, MyFrames);
            // Prepare VPCore
            vpCore = new PvVPCoreWrapper((int)MyRenderSize.Width, (int)MyRenderSize.Height);

            lock (MyProgressHandle)
            {
                MyProgressHandle.TotalFrameCount = MyFrames.Count;
            }

            // Begin Writing Frames.
            BeginRenderFrame(0);
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Renders the frame at frameIndex or, when the index is past the end, finishes the run. It
        /// shows a new RenderingWindow with the frame in Layout and, if the following frame has a
        /// transition, that frame in Layout2. It then builds the hold times to capture, positions
        /// both frames at the first one and waits for ContentRendered before capturing.
        /// </summary>
        private void BeginRenderFrame(int frameIndex)
        {
            currentFrameIndex = frameIndex;
            if (currentFrameIndex < MyFrames.Count)
            {
                // Create the Time Sheet from the Animations.
                TimeSpanHelper TimeSheet;
                double TransitionFrameCount;
                TimeSpan TransitionDuration;
                double NextTransitionFrameCount;
                TimeSpan NextTransitionDuration;
                List<TimeSpanHelper> Times;

                #region Update Progress
                lock (MyProgressHandle)
                {
                    MyProgressHandle.CurrentFrame = currentFrameIndex;
                }
                #endregion

                // Create the new rendering window!
                renderWindow = new RenderingWindow((int)MyRenderSize.Width, (int)MyRenderSize.Height, IsVirtualPixel)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Top = 0,
                    Left = GetRenderStartLocation(),
                    IsMonochrome = IsMonochrome
                };

                // Set the background.
                renderWindow.Layout.Background = MyFrames[currentFrameIndex].MyBackground.MyBrush;

                // Add all the user controls.
                foreach (IPvUserControl MyUserControl in MyFrames[currentFrameIndex].MyUserControls)
                {
                    // Controls that are not UserControls are skipped.
                    UserControl MyVisibleUserControl = MyUserControl as UserControl;

                    if (MyVisibleUserControl != null)
                    {
                        // Live-data controls are not added to the drawn panel; they are collected
                        // so the Rendering handler passes them to AddLiveDataToSavingFrame
                        // instead.
                        if (MyVisibleUserControl is PvLiveDataControl)
                        {
                            renderWindow.liveDataControls.Add(MyVisibleUserControl as PvLiveDataControl);
                        }
                        else
                        {
                            renderWindow.Layout.Children.Add(MyVisibleUserControl);
                        }
                    }
                }
                renderWindow.CurrentFrame = MyFrames[currentFrameIndex];

                // The next frame is staged only when its transition is not None.
                if (currentFrameIndex + 1 < MyFrames.Count && MyFrames[currentFrameIndex + 1].MyTransition.TransitionType != TransitionTypes.None.ToString())
                {
                    // Set the background.
                    PvFrameControl frame = MyFrames[currentFrameIndex + 1];
                    renderWindow.Layout2.Background = frame.MyBackground.MyBrush;

                    // Add all the user controls.
                    foreach (IPvUserControl MyUserControl in frame.MyUserControls)
                    {
                        UserControl MyVisibleUserControl = MyUserControl as UserControl;

                        if (MyVisibleUserControl is PvLiveDataControl)
                        {
                            renderWindow.liveDataControlsTransition.Add(MyVisibleUserControl as PvLiveDataControl);
                        }
                        else
                        {
                            renderWindow.Layout2.Children.Add(MyVisibleUserControl);
                        }
                    }
                    renderWindow.TransitionFrame = frame;
                }

                // The base span covers the frame from its opening begin time for its render
                // length; both transitions extend it below.
                TimeSheet = new TimeSpanHelper
                {
                    BeginTime = renderWindow.CurrentFrame.OpeningBeginTime,
                    Duration = renderWindow.CurrentFrame.MyRenderLength,
                    Animated = false,
                };


                // Frame counts convert to seconds by dividing by 30.303030303030305, so a 30-frame
                // transition lasts about 0.99 s.
                TransitionFrameCount = renderWindow.CurrentFrame.MyTransition.GetFrameCount();
                TransitionDuration = TimeSpan.FromSeconds(TransitionFrameCount / 30.303030303030305);

                renderWindow.PreviousTransitionEndTime = TransitionDuration;
                NextTransitionFrameCount = 0;
                if (renderWindow.TransitionFrame != null)
                {
                    NextTransitionFrameCount = renderWindow.TransitionFrame.MyTransition.GetFrameCount();
                }
                NextTransitionDuration = TimeSpan.FromSeconds(NextTransitionFrameCount / 30.303030303030305);

                // The timeline holds the incoming transition, then the frame's own length, then
                // the outgoing transition. Example: a 5 s frame with a 30-frame incoming
                // transition starts the next transition at about 5.99 s, and with a 15-frame
                // outgoing transition the sheet lasts about 6.485 s.
                TimeSpan NextTransitionStartTime = renderWindow.CurrentFrame.MyRenderLength + TransitionDuration;

                renderWindow.NextTransitionStartTime = NextTransitionStartTime;

                TimeSheet.Duration += TransitionDuration + NextTransitionDuration;
                Times = renderWindow.CurrentFrame.GetAnimationsList();

                // Both transitions enter the timeline as animated spans: the incoming one from
                // zero, the outgoing one from NextTransitionStartTime.
                if (TransitionDuration > TimeSpan.Zero)
                {
                    Times.Add(new TimeSpanHelper() { Animated = true, BeginTime = TimeSpan.Zero, Duration = TransitionDuration });
                }
                if (NextTransitionDuration > TimeSpan.Zero)
                {
                    // If the start time is negative, the sheet duration is replaced by the
                    // outgoing transition's length alone.
                    if (NextTransitionStartTime < TimeSpan.Zero)
                    {
                        TimeSheet.Duration = NextTransitionDuration;
                    }
                    Times.Add(new TimeSpanHelper() { Animated = true, BeginTime = NextTransitionStartTime, Duration = NextTransitionDuration });
                }

                renderWindow.HoldTimes.AddRange(AnimationFrameParser.GenerateFrameTimeLine(TimeSheet, Times));

                lock (MyProgressHandle)
                {
                    // Subtracts the incoming transition's frame count to leave out its hold times,
                    // which are skipped below.
                    MyProgressHandle.TotalHoldTimes = renderWindow.HoldTimes.Count - (int)TransitionFrameCount;
                }

                currentTime = TimeSpan.Zero;
                currentHoldTimeIndex = 0;
                // Skips hold times that begin before the incoming transition ends, because the
                // preceding frame's pass renders that span by blending into this frame from its
                // Layout2. If every hold time falls inside it, the last one is kept so one capture
                // still happens.
                while (renderWindow.PreviousTransitionEndTime != TimeSpan.Zero && renderWindow.HoldTimes[currentHoldTimeIndex].BeginTime < renderWindow.PreviousTransitionEndTime)
                {
                    currentHoldTimeIndex++;
                    if (currentHoldTimeIndex >= renderWindow.HoldTimes.Count)
                    {
                        currentHoldTimeIndex = renderWindow.HoldTimes.Count - 1;
                        currentTime = renderWindow.HoldTimes[currentHoldTimeIndex].BeginTime;
                        break;
                    }
                    currentTime = renderWindow.HoldTimes[currentHoldTimeIndex].BeginTime;
                }

                // Update the positions of the Previous Transition Frame and the Current Frame.
                renderWindow.CurrentFrame.UpdateTime(currentTime);
                // The staged next frame only starts moving once currentTime passes
                // NextTransitionStartTime; until then it is held at time zero.
                if (renderWindow.TransitionFrame != null)
                {
                    if (currentTime - renderWindow.NextTransitionStartTime > TimeSpan.Zero)
                    {
                        renderWindow.TransitionFrame.UpdateTime(currentTime - renderWindow.NextTransitionStartTime);
                    }
                    else
                    {
                        renderWindow.TransitionFrame.UpdateTime(TimeSpan.Zero);
                    }
                }
                // Forces layout now so the first capture shows the updated positions.
                renderWindow.Layout.UpdateLayout();
                renderWindow.Layout2.UpdateLayout();

                // Display the rendering window.
                renderWindow.ContentRendered += currentWindow_ContentRendered;
                // Capturing starts from the ContentRendered handler, so the window has drawn once
                // before the first image is taken.
                renderWindow.Show();
            }
            else // END OF RENDERING
            {
                // Close the rendering stuff!
                Close();
                // Reached when frameIndex equals MyFrames.Count, which includes an empty frame
                // list.
                MyProgressHandle.ClientEnded(this);

                if (Callback != null)
                {
                    Callback(this, new RoutedEventArgs());
                }

            }
        }

        /// <summary>
        /// Does nothing once Close has run, so a window shown just before closing never starts
        /// capturing.
        /// </summary>
        private void currentWindow_ContentRendered(object sender, EventArgs e)
        {
            if (!IsClosing)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
        }

        /// <summary>
        /// Captures one hold time per pass. It detaches itself while working and reattaches only
        /// after the next hold time has been laid out, so captures never overlap. When the frame's
        /// hold times run out, it tears down the window and calls BeginRenderFrame for the next
        /// frame.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {

            if (IsClosing)
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                return;
            }

            if (tripleBuffer % 2 == 0)
            {
                tripleBuffer = 1;
            }
            else
            {
                tripleBuffer++;
                return;
            }

            FrameHoldTimeHelper fhth = renderWindow.HoldTimes[currentHoldTimeIndex];

            CompositionTarget.Rendering -= CompositionTarget_Rendering;

            PvFrameControl currentFrame = renderWindow.CurrentFrame;
            PvFrameControl transitionFrame = renderWindow.TransitionFrame;

            // Save the frame.
            PvRenderSavingFrameHelper MyFrame = new PvRenderSavingFrameHelper()
            {
                BackgroundColor = 0xFF000000,
                HoldTime = fhth.HoldTime
            };
            BitmapSource MyImage = CaptureImage.GetRenderImageClipped(renderWindow.Layout, 1);

            // LayoutRoot Rendered Here.

            bool useTransition = transitionFrame != null && fhth.BeginTime >= renderWindow.NextTransitionStartTime;

            #region Draw Transition
            // Blending applies only when a next frame is staged and the hold time has reached
            // NextTransitionStartTime; before that only Layout is captured.
            if (useTransition)
            {
                // Convert to a drawing.

                System.Drawing.Bitmap MyBitmap1 = CaptureImage.BitmapSource2Bitmap(MyImage);

                RenderTargetBitmap MyImage2 = CaptureImage.GetRenderImageClipped(renderWindow.Layout2, 1);

                System.Drawing.Bitmap MyBitmap2 = CaptureImage.BitmapSource2Bitmap(MyImage2);

                // Create the Transition.
                System.Drawing.Bitmap TransitionImage = renderWindow.TransitionFrame.MyTransition.GetNextFrame(MyBitmap2, MyBitmap1);
                // A null result means the transition has no more images, so the next frame's
                // capture replaces this frame's image entirely.
                if (TransitionImage == null)
                {
                    // If we no longer have any data, we will use the second frame exclusively.
                    BitmapSource MyTempImage = MyImage;
                    MyImage = MyImage2;
                    CaptureImage.Dispose(MyTempImage);

                    MyBitmap2.Dispose();
                    MyBitmap1.Dispose();
                }
                else
                {
                    // Convert back to BitmapImage.
                    CaptureImage.Dispose(MyImage);
                    // The blended bitmap becomes the image passed on, and every intermediate
                    // bitmap is disposed.
                    MyImage = CaptureImage.Bitmap2BitmapSource(TransitionImage);

                    MyBitmap1.Dispose();
                    CaptureImage.Dispose(MyImage2);
                    MyBitmap2.Dispose();
                    TransitionImage.Dispose();
                }
            }
            #endregion

            // The final image, blended or not, becomes the byte data of the single graphics layer.
            byte[] data = vpCore.GetVPData(MyImage, IsVirtualPixel);
            CaptureImage.Dispose(MyImage);

            // Default Metadata Here.
            PvRenderSavingLayerHelper MyLayer = new PvRenderSavingLayerHelper()
            {
                LayerName = "graphics",
                LayerSize = MyRenderSize,
                StartPosition = new Point(0, 0),
                LayerType = LayerTypes.GraphicalLayer,
                Data = data
            };

            MyFrame.Layers.Add(MyLayer);

            // Live-data entries are numbered from 2 upward by pre-incrementing textCount, after
            // the graphics layer.
            int textCount = 1;
            // Loop through and Write the non-graphical Elements.
            foreach (PvLiveDataControl MyImageControl in renderWindow.liveDataControls)
            {
                MyFrame.AddLiveDataToSavingFrame(MyImageControl, ++textCount, MyRenderSize, savingHelper);
            }
            // The staged frame's live-data controls are written only while blending is in effect.
            if (useTransition)
            {
                foreach (PvLiveDataControl MyImageControl in renderWindow.liveDataControlsTransition)
                {
                    MyFrame.AddLiveDataToSavingFrame(MyImageControl, ++textCount, MyRenderSize, savingHelper);
                }
            }

            // Write the frame.
            savingHelper.WriteFrame(MyFrame);
            GC.Collect();


            // Advances to the next hold time; reported progress subtracts the incoming
            // transition's frames to line up with TotalHoldTimes.
            if (++currentHoldTimeIndex < renderWindow.HoldTimes.Count)
            {
                lock (MyProgressHandle)
                {
                    MyProgressHandle.CurrentHoldTime = currentHoldTimeIndex - (int)(renderWindow.PreviousTransitionEndTime.TotalSeconds * 30.303030303030305);
                }

                FrameHoldTimeHelper tsh = renderWindow.HoldTimes[currentHoldTimeIndex];
                currentFrame.UpdateTime(tsh.BeginTime);
                if (renderWindow.TransitionFrame != null)
                {
                    if (tsh.BeginTime - renderWindow.NextTransitionStartTime > TimeSpan.Zero)
                    {
                        renderWindow.TransitionFrame.UpdateTime(tsh.BeginTime - renderWindow.NextTransitionStartTime);
                    }
                    else
                    {
                        renderWindow.TransitionFrame.UpdateTime(TimeSpan.Zero);
                    }
                }
                renderWindow.Layout.UpdateLayout();
                renderWindow.Layout2.UpdateLayout();

                // Reattached only after the layout update, so the next capture sees the new
                // positions.
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
            else
            {
                // Clearing the panels detaches the controls, because a WPF element can have only
                // one parent and the staged frame's controls are added to the next window's
                // Layout.
                renderWindow.Layout.Children.Clear();
                renderWindow.Layout2.Children.Clear();
                currentFrame.Close();
                renderWindow.Close();
                // Continues with the next frame; after the last one this reaches the
                // end-of-rendering branch.
                BeginRenderFrame(++currentFrameIndex);
            }
        }
        #endregion

        #region Closing
        /// <summary>
        /// Set by Close and cleared by RenderMessage; the event handlers check it to stop the
        /// capture chain.
        /// </summary>
        private bool IsClosing { get; set; }

        /// <summary>
        /// Stops capturing and releases the current window, both of its frames and the two helpers.
        /// Setting the helpers to null lets RenderMessage run again. It runs at the end of each
        /// render and can also abort one.
        /// </summary>
        public void Close()
        {
            IsClosing = true;
            // Close Visual Interface & Windows
            if(renderWindow != null)
            {
                renderWindow.CurrentFrame.Close();
                if (renderWindow.TransitionFrame != null)
                {
                    renderWindow.TransitionFrame.Close();
                }
                renderWindow.Close();
            }

            // Close Save Helpers
            if (savingHelper != null)
            {
                savingHelper.Close();
            }
            savingHelper = null;
            if (vpCore != null)
            {
                vpCore.Dispose();
            }
            vpCore = null;
        }
        #endregion
    }
}
