using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using System.IO;
using System.Windows.Threading;
using MessageEditor_WPF.AnimationItems;

using MessageEditor_WPF.DesignItems;

using FileInterface;
using MessageEditor_WPF.Saving;

using System.Windows.Markup;
using System.IO.IsolatedStorage;
using System.Diagnostics;

using AviFile;



namespace MessageEditor_WPF.DesignItems.Helpers
{
    /// <summary>
    /// Plays AVI frames into an ImageBrush. A DispatcherTimer on the UI thread polls a Stopwatch,
    /// and each frame is decoded on demand through AviFile.
    /// </summary>
    public class MovieBrush : IPvDesignerBrush
    {
        #region Events
        /** 
         * Raised when the movie source changes.
         */
        public event RoutedEventHandler OnSourceChanged;
        private void Raise_OnSourceChanged(RoutedEventArgs a)
        {
            if (OnSourceChanged != null)
                OnSourceChanged(this, a);
        }

        /**
         * Raised when a frame plays.
         */
        public event RoutedEventHandler OnFrameUpdate;
        private void Raise_OnFrameUpdate(RoutedEventArgs a)
        {
            if (OnFrameUpdate != null)
                OnFrameUpdate(this, a);
        }

        public event RoutedEventHandler OnPlayStateChanged;
        private void Raise_OnPlayStateChanged(RoutedEventArgs a)
        {
            if (OnPlayStateChanged != null)
                OnPlayStateChanged(this, a);
        }

        public event RoutedEventHandler OnLoopChanged;
        private void Raise_OnLoopChanged(RoutedEventArgs a)
        {
            if (OnLoopChanged != null)
                OnLoopChanged(this, a);
        }
        #endregion

        #region Duration
        public TimeSpan BeginTime { get; protected set; }
        public TimeSpan Duration { get; protected set; }
        #endregion

        #region Methods

        /// <summary>
        /// Updates the movie brush to the frame at the given time, looping the movie where necessary
        /// according to the loop property of the movie brush, and clamping to the last frame.
        /// </summary>
        public void UpdateTime(TimeSpan CurrentTime)
        {
            // Only one Duration is subtracted. With a 10 s movie, 25 s becomes 15 s, which still
            // lies past the end and is clamped to the last frame.
            if (Loop && CurrentTime >= Duration)
                // We need to Loop and the current time is past the movies end, move the current time
                // back to an appropriate point.
                CurrentTime -= Duration;
            // Scrub to the appropriate frame
            int SeekFrame = (int)Math.Floor((double)CurrentTime.TotalMilliseconds / FrameTimeCached);
            CurrentFrame = SeekFrame;
            // With no open video FrameCount is 0, so the clamp gives -1. GetFrame then returns
            // null and the brush shows no image.
            if (CurrentFrame >= this.FrameCount)
                CurrentFrame = this.FrameCount - 1; // Clamp to the end.
            MyImageBrush.ImageSource = this.GetFrame(CurrentFrame);
        }

        #endregion

        #region Properties
        /// <summary>
        /// The brush currently being controlled by this Movie brush-
        /// the same brush returned by GetMovieBrush();
        /// </summary>
        /// <receives>The brush currently being controlled by this Movie brush-
        /// the brush is that returned from GetMovieBrush().</receives>
        /// <sends>The brush currently being controlled by this Movie brush-
        /// the same brush returned by GetMovieBrush();</sends>
        public System.Windows.Media.Brush MyBrush
        {
            get { return _MyBrush; }
            protected set
            {
                // Fires OnBrushUpdated on every set, even when the same brush is assigned again.
                _MyBrush = value;
                if (OnBrushUpdated != null)
                    OnBrushUpdated(this, new System.Windows.RoutedEventArgs());
            }
        }
        private System.Windows.Media.Brush _MyBrush = null;

        public ImageBrush MyImageBrush
        {
            get
            {
                return MyBrush as ImageBrush;
            }
        }
        #endregion
        #region Resource Handling
        #region IDisposable Members
        /// <summary>
        /// Method to handle the complete cleaning of MyImageBrush.
        /// </summary>
        public void Dispose()
        {
            // Remove the items that will modify threads safely.
            if (MyParentAsIPvAnimatedUserControl != null)
                MyParentAsIPvAnimatedUserControl.RemoveStoryboardTemplate(MyStoryboardTemplate);

            if (this.MyParentAsIPvUserControl != null && this.MyParentAsIPvUserControl.MyDesignerPane != null)
                this.MyParentAsIPvUserControl.MyDesignerPane.OnSelectionChange -=
                    new System.Windows.RoutedEventHandler(MyDesignerPane_OnSelectionChange);

            // Stop resets the frame and clock state. CloseVideoSource then disables the timer and
            // releases the AVI handles, so no tick decodes from a closed stream.
            Stop();
            // Dispose the resources the MovieBrush uses.
            CloseVideoSource();
        }

        public event RoutedEventHandler OnBrushUpdated;
        #endregion
        #endregion
        #region Serialization
        public void SaveDesignerBrush(TagReader Reader)
        {
            // Saves only the source path. A loaded brush starts with the defaults: Loop true,
            // Stopped, frame 0, and no parent.
            Reader.SaveTagRoot("moviebrush", true);
            // Requires a source to be set, because LocalPath is read from it.
            Reader.SaveTag("source", uri_source.LocalPath);
            Reader.SaveTagRoot("moviebrush", false);
        }
        public static IPvDesignerBrush LoadDesignerBrush(TagReaderDataTypes Reader)
        {
            MovieBrush MyMovieBrush = null;
            // Reads tags until the closing tag or an invalid result. Returns null if no source tag
            // is found. Each source tag builds a new brush, and the last one is returned.
            while (Reader.ReadNextTag())
            {
                TagResults Results = Reader.Results;
                if (!Results.ResultValid || Results.Tag == "/moviebrush")
                    break;
                if (Results.Tag.Equals("source"))
                {
                    // Setting Source in this constructor opens the AVI immediately through
                    // OnSourceChanged.
                    MyMovieBrush = new MovieBrush(new System.Uri(Results.StringResult));
                }
            }//End While
            return MyMovieBrush;
        }

        #region Storybard Template Handling (for re-creating this object if required)


        /// <summary>
        /// Storyboard template for this movie
        /// part brush so it can be removed when this part brush is removed.
        /// </summary>
        public StoryboardTemplate MyStoryboardTemplate { get; set; }

        /// <summary>
        /// Returns MyParent as an IPvUserControl.
        /// </summary>
        public IPvUserControl MyParentAsIPvUserControl
        {
            get { return this.MyParent as IPvUserControl; }
        }
        /// <summary>
        /// Returns MyParent as an IPvAnimatedUserControl.
        /// </summary>
        public IPvAnimatedUserControl MyParentAsIPvAnimatedUserControl
        {
            get { return this.MyParent as IPvAnimatedUserControl; }
        }
        /// <summary>
        /// MyParent as a DependencyObject.
        /// </summary>
        public System.Windows.DependencyObject MyParent
        {
            get { return _MyParent; }
            set
            {
                // Unsubscribes from the old designer pane before switching parents, so only the
                // current parent's selection drives Play and Pause. Removal matches by target and
                // method, so this new delegate removes the earlier one.
                if (this.MyParentAsIPvUserControl != null && this.MyParentAsIPvUserControl.MyDesignerPane != null)
                {
                    this.MyParentAsIPvUserControl.MyDesignerPane.OnSelectionChange -=
                        new System.Windows.RoutedEventHandler(MyDesignerPane_OnSelectionChange);
                }
                _MyParent = value;

                if (this.MyParentAsIPvUserControl != null && this.MyParentAsIPvUserControl.MyDesignerPane != null)
                {
                    this.MyParentAsIPvUserControl.MyDesignerPane.OnSelectionChange +=
                        new System.Windows.RoutedEventHandler(MyDesignerPane_OnSelectionChange);
                }
            }
        }
        private System.Windows.DependencyObject _MyParent;
        /// <summary>
        /// The dependncy property of MyParent
        /// that this brush handles.
        /// </summary>
        public System.Windows.DependencyProperty MyParentProperty
        {
            get;
            protected set;
        }
        #endregion
        #endregion
        #region Controller method Implementations
        #region Properties

        #region Source Circuitry

        private Uri uri_source;

        /// <summary>
        /// The source of this movie brush.
        /// </summary>
        public Uri Source
        {
            get
            {
                return uri_source;
            }
            set
            {
                uri_source = value;

                Raise_OnSourceChanged(new RoutedEventArgs());
            }
        }

        #endregion

        #region PlayState Circuitry

        private PlayState _PlayState;
        /// <summary>
        /// The current play state of the video
        /// </summary>
        public PlayState PlayState
        {
            get { return _PlayState; }
            private set
            {
                _PlayState = value;
                Raise_OnPlayStateChanged(new RoutedEventArgs());
            }
        }
        #endregion

        #region Loop Circuitry

        private bool _Loop = true;

        /// <summary>
        /// True if MyMediaController should Loop its's Media.
        /// </summary>
        public bool Loop
        {
            get { return _Loop; }
            set
            {
                _Loop = value;
                Raise_OnLoopChanged(new RoutedEventArgs());
            }
        }
        #endregion

        #endregion

        #region Methods

        public MovieBrush()
        {
            MovieBrushInit();
        }
        public MovieBrush(Uri MyMovieSource)
        {
            MovieBrushInit();
            Source = MyMovieSource;
        }

        /// <summary>
        /// This is the only constructor that registers a storyboard template. The parent must be an
        /// IPvUserControl, and the AddStoryboardTemplate call also needs it to be an
        /// IPvAnimatedUserControl.
        /// </summary>
        public MovieBrush(DependencyObject MyParent, DependencyProperty MyParentProperty)
        {
            MovieBrushInit();
            if (!(MyParent is IPvUserControl))
            {
                throw new InvalidCastException("DependencyObject also needs to be an object that has implemented IPvUserControl.");
            }
            this.MyParent = MyParent;
            this.MyParentProperty = MyParentProperty;
            MyStoryboardTemplate = StoryboardTemplate.Empty();
            MyStoryboardTemplate.IsEditable = false;
            MyStoryboardTemplate.Title = "Movie Brush";
            // Begin time and duration are still zero here. InitVideoSource later writes them into
            // Children[0], so this NullAnimation must remain the first child.
            MyStoryboardTemplate.MyStoryboard.Children.Add(new NullAnimation() { Duration = this.Duration, BeginTime = this.BeginTime });
            this.MyParentAsIPvAnimatedUserControl.AddStoryboardTemplate(MyStoryboardTemplate);
        }
        /// <summary>
        /// Initializes the movie brush, creates the underlying
        /// ImageBrush and the clock used while playing.
        /// </summary>
        private void MovieBrushInit()
        {
            // Events are wired before any Source is set, so a Source assigned afterwards loads the
            // video. The stopwatch exists before InitVideoSource changes PlayState.
            RegisterEvents();
            MyBrush = new System.Windows.Media.ImageBrush();
            swCurrentTime = new Stopwatch();
        }
        #region Event Handling
        void MyDesignerPane_OnSelectionChange(object sender, RoutedEventArgs e)
        {
            // Plays only while its own parent is the selected item. Any other selection pauses it.
            if (this.MyParentAsIPvUserControl.MyDesignerPane.SelectedPvUserControl == this.MyParent)
            {
                this.Play();
            }
            else
            {
                this.Pause();
            }
        }
        #endregion
        #region Play Methods
        #region Private Methods
        /// <summary>
        /// Registers all events the movie brush uses.
        /// </summary>
        private void RegisterEvents()
        {
            this.OnSourceChanged += new RoutedEventHandler(MovieBrush_OnSourceChanged);
            this.OnPlayStateChanged += new RoutedEventHandler(MovieBrush_OnPlayStateChanged);
        }
        /// <summary>
        /// Called when the source of this movie brush changes.
        /// Revalues the preview frame, and sets up the state
        /// of this movie brush.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MovieBrush_OnSourceChanged(object sender, RoutedEventArgs e)
        {
            // On success, frame 0 becomes the preview. On failure, the packaged placeholder image
            // is shown instead.
            if (InitVideoSource())
            {
                if (FrameCount > 0)
                {
                    this.MyImageBrush.ImageSource = GetFrame(0);
                }
            }
            else
            {
                //no video resource.

                // Load a bitmap.
                Uri MyUri = new Uri("pack://application:,,,/MessageEditor;component/Artwork/PvControlMovie2.png", UriKind.Absolute);
                System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = MyUri;
                bmp.EndInit();
                this.MyImageBrush.ImageSource = bmp;
            }
        }

        /// <summary>
        /// Called when the play state of this movie brush changes.
        /// Takes care of anything that requires setting up different components
        /// of the MovieBrush when the MovieBrush stops, plays, pauses etc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MovieBrush_OnPlayStateChanged(object sender, RoutedEventArgs e)
        {
            // Maps play states to the stopwatch. Paused keeps the elapsed time so playback resumes
            // where it stopped. Paused_Temp and Stopped reset it, and Stopped also clears the
            // offset. Uninitialized drops the stopwatch, after which Play and Stop do nothing.
            switch (this.PlayState)
            {
                case PlayState.Paused:
                    swCurrentTime.Stop();
                    break;
                case PlayState.Paused_Temp:
                    swCurrentTime.Reset();
                    break;
                case PlayState.Playing:
                    swCurrentTime.Start();
                    break;
                case PlayState.Stopped:
                    PlayOffsetTime = TimeSpan.Zero;
                    if (swCurrentTime == null)
                        swCurrentTime = new Stopwatch();
                    swCurrentTime.Reset();
                    break;
                case PlayState.Uninitialized:
                    //deinitilize the object.
                    if (swCurrentTime != null)
                    {
                        swCurrentTime.Stop();
                        swCurrentTime = null;
                    }
                    break;
            }
        }
        #endregion
        #region Controller Method Implementations
        #region Methods
        #endregion
        #endregion
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// The current frame number this object is at.
        /// </summary>
        public int CurrentFrame { get; set; }

        /// <summary>
        /// The number of frames in the file.
        /// </summary>
        public int FrameCount
        {
            get
            {
                // Gives 0 when no stream is open.
                if (streamVideo == null) return 0;
                return streamVideo.CountFrames;
            }
        }

        #endregion
        #endregion

        #region Video Buffering Related Methods

        /// <summary>
        /// Initializes the video source,
        /// returns True if a valid video source.
        /// </summary>
        /// <returns></returns>
        private bool InitVideoSource()
        {
            bool isValid = true;
            try
            {
                CloseVideoSource();
                // Init avi file
                aviManager = new AviManager(this.Source.LocalPath, true);
                // GetFrameOpen must succeed before GetBitmap can decode frames.
                streamVideo = aviManager.GetVideoStream();
                this.streamVideo.GetFrameOpen();
            }
            catch (Exception)
            {
                // Clean up
                if (streamVideo != null)
                {
                    try
                    {
                        this.streamVideo.GetFrameClose();
                        this.streamVideo.Close();
                    }
                    catch { return false; } // We are not loading correctly.
                }
                if (aviManager != null)
                    aviManager.Close();
                aviManager = null;
                streamVideo = null;
                isValid = false;
                this.PlayState = PlayState.Uninitialized;
            }
            finally
            {
                // The finally block also runs after the catch, but streamVideo is null by then, so
                // the stopped state is set only for a stream that opened.
                if (streamVideo != null)
                {
                    // For example, 25 fps gives 40 ms per frame, and 250 frames give a Duration of
                    // 10000 ms.
                    FrameTimeCached = (1000d / streamVideo.FrameRate);
                    this.PlayState = PlayState.Stopped;
                    CurrentFrame = 0;
                    this.BeginTime = TimeSpan.Zero;
                    this.Duration = TimeSpan.FromMilliseconds(streamVideo.CountFrames *
                                                (1000d / this.streamVideo.FrameRate));
                    if(this.MyStoryboardTemplate != null)
                    {
                        // Keeps the storyboard placeholder the same length as the movie.
                        MyStoryboardTemplate.MyStoryboard.Children[0].BeginTime = this.BeginTime;
                        MyStoryboardTemplate.MyStoryboard.Children[0].Duration = this.Duration;
                    }

                    isValid = true;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Closes the video source.
        /// </summary>
        private void CloseVideoSource()
        {
            // Disables the timer first so no tick runs while the streams close.
            if (this.timerPlay != null && timerPlay.IsEnabled)
                timerPlay.IsEnabled = false;
            if (streamVideo != null || aviManager != null)
            {
                streamVideo.GetFrameClose();
                this.streamVideo.Close();
                this.aviManager.Close();
                streamVideo = null;
                aviManager = null;
            }
        }

        /// <summary>
        /// Gets a single frame and returns it as an image source.
        /// </summary>
        /// <param name="iFrame">The frame to get. out of FrameCount.</param>
        /// <returns></returns>
        private ImageSource GetFrame(int iFrame)
        {
            // Converts the System.Drawing bitmap to a WPF image by writing BMP bytes to memory and
            // decoding them. Returns null when no stream is open.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                if (streamVideo != null)
                {
                    using (var frameBitmap = streamVideo.GetBitmap(iFrame))
                        frameBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    ms.Flush();
                    ms.Position = 0;
                    return BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
            return null;
        }

        #endregion

        #region Temporary File Buffer Methods

        #endregion



        /// <summary>
        /// Each MovieBrush is a player that uses a timer to play frames of a video.
        /// This method serves to handle the timer objects tick event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timerPlay_Tick(object sender, EventArgs e)
        {
            // Frame number is (elapsed + offset) / frame time. With 40 ms frames, 1030 ms gives
            // frame 25. Several 16 ms ticks can map to the same frame, and each tick still decodes
            // it again.
            int iNextFrame = (int)Math.Floor(
                ((double)swCurrentTime.ElapsedMilliseconds + 
                (long)PlayOffsetTime.TotalMilliseconds) / FrameTimeCached);

            CurrentFrame = iNextFrame;

            if (CurrentFrame >= FrameCount)
            {
                // Stopping resets the stopwatch and the offset, so Play with Loop set restarts
                // from frame 0.
                Stop();

                if (this.Loop)
                    Play();
            }
            else
            {
                MyImageBrush.ImageSource = GetFrame(CurrentFrame);
                Raise_OnFrameUpdate(new RoutedEventArgs());
            }
        }

        #region IPvDesignerBrush Members

        #endregion


        #region PvMediaController Members

        /// <summary>
        /// Added to the stopwatch time on every tick. In this class it is only ever reset to zero,
        /// by Stopped.
        /// </summary>
        private TimeSpan PlayOffsetTime = TimeSpan.FromMilliseconds(0);
        /**
         * Time between frames, cached instead of calculated.
         */
        private double FrameTimeCached;
        /**
         * Time between class update event firings.
         */
        private const double clockTime = 16; //60 FPS

        private System.Diagnostics.Stopwatch swCurrentTime;

        private AviManager aviManager;
        private AviFile.VideoStream streamVideo;
        private System.Windows.Threading.DispatcherTimer timerPlay;
        #region Play Methods
        /// <summary>
        /// Starts play as Play does, or pauses when already playing. Uninitialized never starts.
        /// </summary>
        public void PlayPause()
        {
            if (PlayState != PlayState.Playing &&
                PlayState != PlayState.Uninitialized)
            {//start playing
                if (timerPlay == null)
                {
                    timerPlay = new System.Windows.Threading.DispatcherTimer();
                    timerPlay.Tick += new EventHandler(timerPlay_Tick);
                }
                // 16 ms gives roughly 60 ticks per second. DispatcherTimer timing is approximate.
                timerPlay.Interval = TimeSpan.FromMilliseconds(clockTime);
                timerPlay.IsEnabled = true;
                this.PlayState = Helpers.PlayState.Playing;
            }
            else if (PlayState == PlayState.Playing)
            {//Pause playing
                // timerPlay exists here because Playing is only set after the timer is created.
                timerPlay.IsEnabled = false;
                this.PlayState = Helpers.PlayState.Paused;
            }
        }
        /// <summary>
        /// Starts playing the current movie resource if
        /// one is loaded and this object is completely initialized.
        /// </summary>
        public void Play()
        {
            if (PlayState != PlayState.Playing &&
                PlayState != PlayState.Uninitialized)
            {//start playing
                if (timerPlay == null)
                {
                    timerPlay = new System.Windows.Threading.DispatcherTimer();
                    timerPlay.Tick += new EventHandler(timerPlay_Tick);
                }
                timerPlay.Interval = TimeSpan.FromMilliseconds(clockTime);
                timerPlay.IsEnabled = true;
                this.PlayState = Helpers.PlayState.Playing;
            }
        }
        /// <summary>
        /// Stops playing the current movie, revers back to the first frame.
        /// </summary>
        public void Stop()
        {
            // A freshly loaded movie is already Stopped, so this is skipped until it has played.
            if (PlayState != PlayState.Stopped &&
                PlayState != PlayState.Uninitialized)
            {
                CurrentFrame = 0;
                timerPlay.IsEnabled = false;
                this.PlayState = Helpers.PlayState.Stopped;
            }
        }
        public void Pause()
        {
            // Acts only once a timer exists, that is, after the first Play.
            if (timerPlay != null)
            {
                timerPlay.IsEnabled = false;
                this.PlayState = Helpers.PlayState.Paused;
            }
        }
        #endregion
        #endregion
    }
}
