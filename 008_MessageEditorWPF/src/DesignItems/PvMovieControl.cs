/*
 * Places an animated image (AVI, GIF or WMV) on a designer pane, where it can be moved, scaled,
 * rotated, played and saved to a tag stream. Assigning MySource runs OnMySourcePropertyChanged,
 * which picks a loader by file extension. Each loader releases the previous media, opens the file,
 * computes MyFrameHoldTime in milliseconds per frame, and adds a built-in, non-editable storyboard
 * template that spans the clip. Frames are drawn either by the internal DispatcherTimer and
 * Stopwatch that PlayState controls, or from outside through UpdateTime. Both turn elapsed
 * milliseconds into a frame index and fetch that frame through GetImageFromIndex. The size, angle,
 * location and hold-time dependency properties push their values into the visual tree and raise
 * ControlChanged; RegisteredEvents, switched off during UpdateMove and the size updates, silences
 * only the per-property subscriber events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Threading;
using FileInterface;

using MessageEditor_WPF.DesignItems.Properties;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Panes.Tools;
using MessageEditor_WPF.Saving;
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.AnimationItems.StoryboardTemplates;
using MessageEditor_WPF.Utilities;

using Microsoft.Win32;

using AviFile;
using AsfMojo.File;

namespace MessageEditor_WPF.DesignItems
{
    public partial class PvMovieControl : UserControl, IPvUserControl, IPvMonochrome, IPvSavable, IPvDuplicable, IPvAnimatedUserControl
    {
        /// <summary>
        /// Sentinel meaning "no movie", compared by value. It is MySource's default. Assigning it
        /// closes loaded media. Each loader compares the previous source against it to decide
        /// whether to adopt the newly rendered image size.
        /// </summary>
        private static string INVALID_SOURCE = "Invalid Source";

        public PvDesignItemType DesignItemType
        {
            get { return PvDesignItemType.Movie; }
        }

        /*** SNAPSHOT DATA ***/

        // cache for moving mouse events
        public bool IsMouseDragging { get; set; }
        public Point MouseDownPoint { get; set; }
        public double MouseDownAngleCache { get; set; }
        public Point MouseDownFrameCurrentLocation { get; set; }
        public Size MyCacheSize { get; set; }

        /*** CACHE COLOR SETTINGS ***/
        public bool IsMonochrome { get; set; }
        public bool hasBeenMoved { get; set; }

        /*** CALCULATION DATA ***/
        public bool PvUserControlLoaded { get; protected set; }
        /// <summary>
        /// Size of the parent area given at construction; handed on to copies and to storyboard
        /// templates read in LoadFromConfigStream.
        /// </summary>
        public Size MyParentSize { get; protected set; }
        public event RoutedEventHandler OnCanMoveChanged;
        public event RoutedEventHandler OnSelfRemoved;
        /// <summary>
        /// The null check lets the event be raised with no subscribers without a
        /// NullReferenceException.
        /// </summary>
        private void CallCanMoveChanged()
        {
            if (OnCanMoveChanged != null)
                OnCanMoveChanged(this, new RoutedEventArgs());
        }
        /// <summary>
        /// Wraps the bubbling ControlChangedEvent so ancestors in the tree can listen too;
        /// CallPropertyChangedEvent raises it after every dependency property change.
        /// </summary>
        public event RoutedEventHandler OnControlChanged
        {
            add { AddHandler(ControlChangedEvent, value); }
            remove { RemoveHandler(ControlChangedEvent, value); }
        }
        public event RoutedEventHandler OnVisualControlChanged
        {
            add { AddHandler(VisualControlChangedEvent, value); }
            remove { RemoveHandler(VisualControlChangedEvent, value); }
        }
        /// <summary>
        /// OnSelfRemoved handlers run before Close, so they still see the media open; Close then
        /// releases the AVI or GIF objects and clears the image.
        /// </summary>
        public void Closing()
        {
            if (OnSelfRemoved != null)
                OnSelfRemoved(this, new RoutedEventArgs());

            Close();
        }
        public bool CanMove { get; set; }
        /// <summary>
        /// Measured size of the image element, so it reads zero until a layout pass has run.
        /// </summary>
        public Size MyOriginalContentSize
        {
            get
            {
                return new Size(this.imagebox.ActualWidth, this.imagebox.ActualHeight);
            }
        }

        // physical elements 
        public System.Windows.FrameworkElement RotatingElement
        {
            // viewboxRotate is the element that takes an explicit size while the Rotate tool is
            // active; EditingTool and OnMySizePropertyChanged switch sizing between it and
            // gridReference.
            get
            {
                return this.viewboxRotate;
            }
        }
        public System.Windows.FrameworkElement RotatingVisualElement
        {
            // imagebox carries TransformRotate as its LayoutTransform, so this is the element that
            // actually turns.
            get
            {
                return this.imagebox;
            }
        }

        /*** RELATIONAL DATA ***/
        public DesignerPane MyDesignerPane { get; protected set; }

        /*** EDITING SETTINGS ***/
        public Boolean Selected
        {
            // Selection has no field of its own; it is read straight from the visibility of the
            // selection border.
            get
            {
                if (borderSelected.Visibility == Visibility.Visible)
                    return true;
                else
                    return false;
            }
            // Hidden rather than Collapsed keeps the border's layout space. Every set also copies
            // the toolbar's current tool into EditingTool, so MyDesignerPane must not be null
            // here.
            set
            {
                if (value)
                    borderSelected.Visibility = Visibility.Visible;
                else
                    borderSelected.Visibility = Visibility.Hidden;

                EditingTool = MyDesignerPane.pvToolbar.SelectedTool;
            }
        }
        private PvTools _EditingTool = PvTools.Movement;
        /// <summary>
        /// Only one of gridReference and viewboxRotate holds a fixed size at any time; the other is
        /// NaN and sizes to content. Entering Rotate freezes viewboxRotate at its measured size and
        /// frees gridReference. Leaving Rotate freezes gridReference at its measured size and frees
        /// viewboxRotate. For example, at 150x100 in Movement, switching to Rotate sets
        /// viewboxRotate to 150x100 and gridReference to NaN. This matches OnMySizePropertyChanged,
        /// which writes to whichever element the current tool sizes.
        /// </summary>
        public PvTools EditingTool
        {
            get
            {
                return _EditingTool;
            }
            set
            {
                switch (value)
                {
                    case PvTools.Movement:
                        gridScaleResize.Visibility = Visibility.Hidden;
                        gridRotateControls.Visibility = Visibility.Hidden;

                        // if in rotation, update widths back.
                        if (_EditingTool == PvTools.Rotate)
                        {
                            this.gridReference.Width = this.gridReference.ActualWidth;
                            this.gridReference.Height = this.gridReference.ActualHeight;

                            this.viewboxRotate.Width = double.NaN;
                            this.viewboxRotate.Height = double.NaN;
                        }
                        break;
                    case PvTools.Scale:
                        gridScaleResize.Visibility = Visibility.Visible;
                        gridRotateControls.Visibility = Visibility.Hidden;

                        // if in rotation, update widths back.
                        if (_EditingTool == PvTools.Rotate)
                        {
                            this.gridReference.Width = this.gridReference.ActualWidth;
                            this.gridReference.Height = this.gridReference.ActualHeight;

                            this.viewboxRotate.Width = double.NaN;
                            this.viewboxRotate.Height = double.NaN;
                        }
                        break;
                    case PvTools.Rotate:
                        gridScaleResize.Visibility = Visibility.Hidden;
                        gridRotateControls.Visibility = Visibility.Visible;

                        // set viewboxRotate elements if it is changing 
                        if (_EditingTool != PvTools.Rotate)
                        {
                            this.viewboxRotate.Width = this.viewboxRotate.ActualWidth;
                            this.viewboxRotate.Height = this.viewboxRotate.ActualHeight;

                            this.gridReference.Width = double.NaN;
                            this.gridReference.Height = double.NaN;
                        }
                        break;
                }
                // Stored only after the switch, because each case compares against the previous
                // tool to detect a transition into or out of Rotate.
                _EditingTool = value;
            }
        }
        /// <summary>
        /// Set by border_MouseDown or grid_MouseDown from the Tag of the handle that was pressed.
        /// </summary>
        public PvUserControlCorner ResizingCorner { get; set; }
        public RotateCorner RotatingCorner { get; set; }

        /*** ELEMENTS ***/
        public IisProperty DefaultProperty { get; protected set; }
        public TranslateTransform TransformTranslate { get; protected set; }
        public RotateTransform TransformRotate { get; protected set; }
        public ScaleTransform TransformScale { get; protected set; }

        /*** ANIMATION HELPERS ***/
        private List<StoryboardTemplate> MyStoryboardTemplates { get; set; }

        /// <summary>
        /// Bubbles AnimationListChangedEvent so listeners up the tree can refresh their view of
        /// this control's animations.
        /// </summary>
        private void CallAnimationListChanged()
        {
            this.RaiseEvent(new RoutedEventArgs(AnimationListChangedEvent));
        }

        /// <summary>
        /// Subscribing to the template makes later edits to it re-raise AnimationListChanged. There
        /// is no duplicate check: adding the same template twice stores it twice and subscribes
        /// twice.
        /// </summary>
        public void AddStoryboardTemplate(StoryboardTemplate StoryboardTemplate)
        {
            StoryboardTemplate.MyPropertyChanged += new RoutedEventHandler(StoryboardTemplate_MyPropertyChanged);
            MyStoryboardTemplates.Add(StoryboardTemplate);
            CallAnimationListChanged();
        }

        /// <summary>
        /// List.Remove takes out only the first matching entry, and -= drops one subscription, so a
        /// template added twice stays in the list once.
        /// </summary>
        public void RemoveStoryboardTemplate(StoryboardTemplate StoryboardTemplate)
        {
            StoryboardTemplate.MyPropertyChanged -= StoryboardTemplate_MyPropertyChanged;
            MyStoryboardTemplates.Remove(StoryboardTemplate);
            CallAnimationListChanged();
        }

        private void StoryboardTemplate_MyPropertyChanged(object sender, RoutedEventArgs e)
        {
            CallAnimationListChanged();
        }

        /// <summary>
        /// Returns a copy, so callers can loop over it while templates are added or removed.
        /// </summary>
        public StoryboardTemplate[] GetStoryboardTemplates()
        {
            StoryboardTemplate[] Result = MyStoryboardTemplates.ToArray();
            return Result;
        }

        /// <summary>
        /// True whenever at least one template exists, because BeginTime takes the first template's
        /// begin time unconditionally.
        /// </summary>
        public bool HasAnimation
        {
            get
            {
                return this.BeginTime.HasValue;
            }
        }

        /// <summary>
        /// Earliest begin time across all templates; for example, templates beginning at 2 s and
        /// 0.5 s give 0.5 s. An empty list gives null.
        /// </summary>
        public TimeSpan? BeginTime
        {
            get
            {
                TimeSpan? Result = null;

                // If User creates multiple animations sequentially overlapped
                // find the earliest and return it.
                foreach (StoryboardTemplate MyStoryboardTemplate in MyStoryboardTemplates)
                {
                    Storyboard CurrentStoryboard = MyStoryboardTemplate.MyStoryboard;
                    if (!Result.HasValue ||
                        (CurrentStoryboard.BeginTime.HasValue && Result > CurrentStoryboard.BeginTime.Value))
                    {
                        Result = CurrentStoryboard.BeginTime.Value;
                    }
                }
                return Result;
            }
        }

        /// <summary>
        /// The latest end time rather than a length: each template ends at its begin time plus
        /// BakedDuration. For example, 1 s + 3 s and 2 s + 1 s give 4 s. An empty list gives
        /// TimeSpan.Zero.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                TimeSpan Result = TimeSpan.Zero;

                // If User creates multiple animations sequentially overlapped
                // find the latest and return it.
                foreach (StoryboardTemplate MyStoryboardTemplate in MyStoryboardTemplates)
                {
                    Storyboard CurrentStoryboard = MyStoryboardTemplate.MyStoryboard;

                    TimeSpan CurrentEnd = CurrentStoryboard.BeginTime.Value + MyStoryboardTemplate.BakedDuration;
                    if (CurrentStoryboard.BeginTime.HasValue && Result < CurrentEnd)
                    {
                        Result = CurrentEnd;
                    }
                }
                return Result;
            }
        }

        /// <summary>
        /// External timeline driver. Does nothing until a movie is loaded; then it lets every
        /// template apply its own state at this time before the frame is chosen.
        /// </summary>
        public void UpdateTime(TimeSpan CurrentTime)
        {
            if (!IsMovieLoaded)
                return;

            foreach (StoryboardTemplate MyStoryboardTemplate in MyStoryboardTemplates)
            {
                MyStoryboardTemplate.UpdateTime(this, CurrentTime);
            }

            // Rounds to the nearest frame. At 25 fps the hold time is 40 ms, so 1,010 ms gives
            // 25.25 + 0.5, which truncates to frame 25. A GIF without a hold time uses
            // Int32.MaxValue here, which keeps the index at 0.
            int NewFrameIndex = (int)((CurrentTime.TotalMilliseconds / MyFrameHoldTime) + .5d);

        	// Times past the last frame leave the last drawn image on screen instead of clamping.
        	if (NewFrameIndex >= FrameCount)
				return;

			// If the frame cannot be read, MySource is set to INVALID_SOURCE; its callback closes
			// the media unless PlayState is Null.
			try
            {
                this.imagebox.Source = GetImageFromIndex(NewFrameIndex);
            }
            catch
            {
                MySource = INVALID_SOURCE;
            }
        }

        /// <summary>
        /// Routed wrapper, so handlers can also be attached on ancestors through AddHandler.
        /// </summary>
        public event RoutedEventHandler AnimationListChanged
        {
            add { this.AddHandler(AnimationListChangedEvent, value); }
            remove { this.RemoveHandler(AnimationListChangedEvent, value); }
        }

        /// <summary>
        /// InitializeComponent must run first, since everything below uses named elements from the
        /// markup. MyParent may be null for construction, but Selected, UpdateSize and the load
        /// error dialog all read MyDesignerPane.
        /// </summary>
        public PvMovieControl(DesignerPane MyParent, Size ParentSize)
        {
            InitializeComponent();
            CreatePropertyItems();

            if (MyParent != null)
                this.IsMonochrome = MyParent.IsMonochrome;

            this.PvUserControlLoaded = true;
            this.MyParentSize = ParentSize;

            // Replaces the NaN default with 0 until a loader computes the real hold time.
            this.MyFrameHoldTime = 0d;

            CanMove = true;

            this.MyDesignerPane = MyParent;
            this.MyStoryboardTemplates = new List<StoryboardTemplate>();
            // Translation and scale go into the RenderTransform and do not affect layout. Rotation
            // is imagebox's LayoutTransform, so the layout grows to fit the rotated bounds.
            TransformTranslate = new TranslateTransform();
            TransformRotate = new RotateTransform() { CenterX = 0.5, CenterY = 0.5 };
            TransformScale = new ScaleTransform();

            this.RenderTransform = new TransformGroup();
            (this.RenderTransform as TransformGroup).Children.Add(TransformTranslate);
            (this.RenderTransform as TransformGroup).Children.Add(TransformScale);

            // Centre origin makes scaling grow and shrink around the middle of the control.
            this.RenderTransformOrigin = new Point(.5d, .5d);
            imagebox.LayoutTransform = TransformRotate;

            #region Event Register

            #region Scale
            // Each handle's Tag carries its corner so one shared handler serves all eight. The
            // outer borders here and the grids below map to the same eight corners.
            borderLeftTop.Tag = PvUserControlCorner.TopLeft;
            borderTop.Tag = PvUserControlCorner.Top;
            borderRightTop.Tag = PvUserControlCorner.TopRight;
            borderRight.Tag = PvUserControlCorner.Right;
            borderRightBottom.Tag = PvUserControlCorner.BottomRight;
            borderBottom.Tag = PvUserControlCorner.Bottom;
            borderLeftBottom.Tag = PvUserControlCorner.BottomLeft;
            borderLeft.Tag = PvUserControlCorner.Left;

            borderLeftTop.MouseDown += new MouseButtonEventHandler(border_MouseDown);
            borderTop.MouseDown += new MouseButtonEventHandler(border_MouseDown);
            borderRightTop.MouseDown += new MouseButtonEventHandler(border_MouseDown);
            borderRight.MouseDown += new MouseButtonEventHandler(border_MouseDown);
            borderRightBottom.MouseDown += new MouseButtonEventHandler(border_MouseDown);
            borderBottom.MouseDown += new MouseButtonEventHandler(border_MouseDown);
            borderLeftBottom.MouseDown += new MouseButtonEventHandler(border_MouseDown);
            borderLeft.MouseDown += new MouseButtonEventHandler(border_MouseDown);

            gridTopLeft.Tag = PvUserControlCorner.TopLeft;
            gridTop.Tag = PvUserControlCorner.Top;
            gridTopRight.Tag = PvUserControlCorner.TopRight;
            gridRight.Tag = PvUserControlCorner.Right;
            gridBottomRight.Tag = PvUserControlCorner.BottomRight;
            gridBottom.Tag = PvUserControlCorner.Bottom;
            gridBottomLeft.Tag = PvUserControlCorner.BottomLeft;
            gridLeft.Tag = PvUserControlCorner.Left;

            gridTopLeft.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            gridTop.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            gridTopRight.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            gridRight.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            gridBottomRight.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            gridBottom.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            gridBottomLeft.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            gridLeft.MouseDown += new MouseButtonEventHandler(grid_MouseDown);
            #endregion

            // Each rotate handle gets a cursor matching its corner before its handlers are wired.
            SetDefaultRotateCursors();
            gridRotateLeftBottom.MouseDown += new MouseButtonEventHandler(gridRotate_MouseDown);
            gridRotateRightBottom.MouseDown += new MouseButtonEventHandler(gridRotate_MouseDown);
            gridRotateLeftTop.MouseDown += new MouseButtonEventHandler(gridRotate_MouseDown);
            gridRotateRightTop.MouseDown += new MouseButtonEventHandler(gridRotate_MouseDown);

            gridRotateLeftBottom.Tag = RotateCorner.BottomLeft;
            gridRotateRightBottom.Tag = RotateCorner.BottomRight;
            gridRotateLeftTop.Tag = RotateCorner.TopLeft;
            gridRotateRightTop.Tag = RotateCorner.TopRight;
            #endregion

            // UpdateControl runs once the control enters the visual tree.
            this.Loaded += new RoutedEventHandler(IPvMovieControl_Loaded);

            // Unloading while playing stops the timer and resets the stopwatch.
            this.Unloaded += new RoutedEventHandler(PvMovieControl_Unloaded);
        }

        /// <summary>
        /// Only Playing is checked; a Scrubbing control keeps its timer after unload.
        /// </summary>
        void PvMovieControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (PlayState == PlayStates.Playing)
                this.Stop();
        }

        #region Core Functions
        /*** OBJECT COPYING ***/

        public object SelfCopy()
        {
            // Initializer order matters. MySource runs the loader first, and the loader may change
            // MySize and MyFrameHoldTime. The following assignments then restore the original's
            // size and its possibly customised hold time. Storyboard templates are not copied; the
            // copy has only the built-in template its own load creates.
            PvMovieControl Result = new PvMovieControl(this.MyDesignerPane, this.MyParentSize)
            {
                MySource = this.MySource,
                MyLocation = this.MyLocation,
                MySize = this.MySize,

                MyAngle = this.MyAngle,
                MyFrameHoldTime = this.MyFrameHoldTime
            };

            return Result;
        }

        /*** CORE FUNCTION HANDLERS ***/
        private void IPvMovieControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded; UpdateControl has an empty body, so this only gives the refresh a
            // fixed point in the control's lifecycle.
            UpdateControl();
        }
        /// <summary>
        /// Sets RegisteredEvents, then builds a single-select file browser filtered to AVI and GIF,
        /// starting in the user's Videos folder.
        /// </summary>
        private void CreatePropertyItems()
        {
            RegisterEvents();

            PvPropertyFileBrowser FileBrowser = new PvPropertyFileBrowser(new OpenFileDialog()
          	{
          		Title = "Select a Movie...",
          		Filter = "Movies/Animated Images (*.AVI; *.GIF)|*.AVI;*.GIF",
          		FilterIndex = 0,
          		Multiselect = false,
          		InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
          		RestoreDirectory = true
          	});

            FileBrowser.OnValueCommited += new EventHandler(fileBrowser_OnValueCommited);
        }
        /// <summary>
        /// Public entry for a refresh and a ControlChanged notification without changing any
        /// property.
        /// </summary>
        public void InvalidateProperties()
        {
            CallPropertyChangedEvent();
        }
        /// <summary>
        /// Every dependency property callback ends here, so each property set raises one bubbling
        /// ControlChanged event whatever RegisteredEvents says (AlwaysOnTop and MySource are the
        /// exceptions).
        /// </summary>
        private void CallPropertyChangedEvent()
        {
            UpdateControl();

            RoutedEventArgs MyRoutedEventArgs = new RoutedEventArgs(ControlChangedEvent);
            this.RaiseEvent(MyRoutedEventArgs);
        }
        /// <summary>
        /// UpdateLayout runs before the event so handlers read measured sizes.
        /// </summary>
        private void CallVisualChangedEvent()
        {
            this.UpdateLayout();
            RoutedEventArgs MyRoutedEventArgs = new RoutedEventArgs(VisualControlChangedEvent);
            this.RaiseEvent(MyRoutedEventArgs);
        }

        private void fileBrowser_OnValueCommited(object sender, EventArgs e)
        {
            throw new NotSupportedException();
        }

        /*** PANEL INTERACTION ***/
        public void UpdateControl()
        {
        }
        /// <summary>
        /// With RegisteredEvents off, MyLocationPropertyChanged subscribers are skipped, but Canvas
        /// placement and ControlChanged still happen.
        /// </summary>
        public void UpdateMove(double x, double y)
        {
            UnregisterEvents();
            this.MyLocation = new Point(x, y);
            RegisterEvents();
        }
        /// <summary>
        /// Forces the Scale tool first so OnMySizePropertyChanged writes to gridReference rather
        /// than viewboxRotate. Both sides are clamped to at least 4, so a drag to 2x50 stores 4x50.
        /// Requires a non-null MyDesignerPane.
        /// </summary>
        public void UpdateSize(double width, double height)
        {
            if (MyDesignerPane.pvToolbar.SelectedTool != PvTools.Scale)
                MyDesignerPane.pvToolbar.SelectedTool = PvTools.Scale;

            UnregisterEvents();

            if (width < 4)
                width = 4;

            if (height < 4)
                height = 4;

            MySize = new Size(width, height);
            RegisterEvents();
        }
        // Separated from UpdateSize to allow for WPF-imposed constraints --
        // Sizes in this control cannot be negative. Calculate first, update later.
        public void UpdateRotateSize(double width, double height)
        {
            // No clamping and no tool change here; with Rotate selected, the new size goes to
            // viewboxRotate.
            UnregisterEvents();
            MySize = new Size(width, height);
            RegisterEvents();
        }
        public override String ToString()
        {
            // Keeps only the text after the last backslash, so a path ending in \clip.avi shows as
            // Movie: "clip.avi". The sentinel contains no backslash and shows unchanged.
            return "Movie: \"" + MySource.Split('\\')[MySource.Split('\\').Length - 1] + "\"";
        }
        /// <summary>
        /// The cast expects a Border whose Tag is a PvUserControlCorner; the constructor wires this
        /// handler only to the eight tagged borders.
        /// </summary>
        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border MyBorder = sender as Border;
            ResizingCorner = (PvUserControlCorner)MyBorder.Tag;
        }
        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid MyGrid = sender as Grid;
            ResizingCorner = (PvUserControlCorner)MyGrid.Tag;
        }
        /// <summary>
        /// Cursors come from ArtworkHelper per corner, so every rotate handle shows an arrow suited
        /// to its position.
        /// </summary>
        private void SetDefaultRotateCursors()
        {
            gridRotateLeftBottom.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.BottomLeft);
            gridRotateRightBottom.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.BottomRight);
            gridRotateLeftTop.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.TopLeft);
            gridRotateRightTop.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.TopRight);
        }
        /// <summary>
        /// Records which corner started a rotation; the constructor tags all four rotate grids
        /// before this can run.
        /// </summary>
        private void gridRotate_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid MyGrid = sender as Grid;
            RotatingCorner = (RotateCorner)MyGrid.Tag;
        }
        /// <summary>
        /// Writes an open movie tag, then location, size, rotate, movieuri, then the templates, and
        /// finally the closing tag. LoadFromConfigStream reads the same tag names back. Null
        /// entries and templates of the Empty type are not written.
        /// </summary>
        public void SaveToConfigStream(TagReader TagReader)
        {
            TagReader.SaveTagRoot("movie", true);
            this.MyLocation.SavePoint(TagReader, "location");
            this.MySize.SaveSize(TagReader, "size");
            TagReader.SaveTag("rotate", this.MyAngle.ToString());
            TagReader.SaveTag("movieuri", this.MySource);

            foreach (StoryboardTemplate MyStoryboardTemplate in GetStoryboardTemplates())
            {
                if ((MyStoryboardTemplate != null) && (MyStoryboardTemplate.GetType() != typeof(AnimationItems.StoryboardTemplates.Empty)))
                {
                    MyStoryboardTemplate.SaveToConfigStream(TagReader);
                }
            }
            TagReader.SaveTagRoot("movie", false);
        }
        /// <summary>
        /// Collects values until the closing /movie tag and applies them only there. Duplicate tags
        /// are resolved by the last one read, and unknown tags are ignored. If the reader ends or
        /// reports an invalid result first, nothing is applied and PvUserControlLoaded stays false.
        /// </summary>
        public void LoadFromConfigStream(TagReaderDataTypes Reader)
        {
            this.PvUserControlLoaded = false;
            Point? NewPoint = null;
            Size? NewSize = null;
            double? NewRotate = null;
            string NewMovieURI = null;

            while (Reader.ReadNextTag())
            {
                TagResults Results = Reader.Results;
                if (!Results.ResultValid)
                    break;

                // Applies location, then source, then size, then angle. Source comes before size
                // so that the size a loader adopts after a fresh load is overwritten by the saved
                // one. A missing value throws after earlier values have already been applied.
                if (Results.Tag == "/movie")
                {
                    if (NewPoint.HasValue)
                        this.MyLocation = NewPoint.Value;
                    else
                        throw new NullReferenceException("Did not load property for Movie: 'location'");

                    if (NewMovieURI != null)
                        this.MySource = NewMovieURI;
                    else
                        throw new NullReferenceException("Did not load property for Movie: 'movieuri'");

                    if (NewSize.HasValue)
                        this.MySize = NewSize.Value;
                    else
                        throw new NullReferenceException("Did not load property for Movie: 'size'");

                    if (NewRotate.HasValue)
                        this.MyAngle = NewRotate.Value;
                    else
                        throw new NullReferenceException("Did not load property for Movie: 'rotate'");

                    this.PvUserControlLoaded = true;
                    break;
                }

                switch (Results.Tag)
                {
                    case "location":
                        NewPoint = Reader.LoadPoint();
                        break;
                    case "size":
                        NewSize = Reader.LoadSize();
                        break;
                    case "rotate":
                        NewRotate = Results.DoubleResult;
                        break;
                    case "movieuri":
                        NewMovieURI = Results.StringResult;
                        break;
                    // Templates are added as they are read, before the closing tag, and the
                    // template reads its own child tags from the same Reader.
                    case "storyboardtemplate":
                        {
                            StoryboardTemplate MyStoryboardTemplate = StoryboardTemplate.LoadFromConfigStream(Reader, this.MyParentSize, this);
                            AddStoryboardTemplate(MyStoryboardTemplate);
                            break;
                        }
                }
            }
            // Also runs when the loop ends without a closing tag.
            UpdateControl();
        }

        /*** MOVIE LOADING AND FUNCTIONALITY ***/
        // NOTE: When a movie file is not playable, revert to default image and report the error.
        private Boolean LoadAVI(Uri NewSource, String PreviousSource)
        {
            // Loads an AVI through AviManager. The catch releases whatever was opened and drops
            // the built-in template. The finally block installs the template only if a stream
            // survived, and that decides SuccessfulLoad.
            Boolean SuccessfulLoad = false;
            // update core data
            this.Close();

            try
            {
                this.MyAviManager = new AviManager(NewSource.LocalPath, true);
                this.MyStreamVideo = MyAviManager.GetVideoStream();
                this.MyStreamVideo.GetFrameOpen();
            }
            catch
            {
                if (this.MyStreamVideo != null)
                {
                    try
                    {
                        this.MyStreamVideo.GetFrameClose();
                        this.MyStreamVideo.Close();
                    }
                    catch
                    {
                        return false;
                    }
                }

                if (this.MyAviManager != null)
                    this.MyAviManager.Close();

                this.MyAviManager = null;
                this.MyStreamVideo = null;
                SuccessfulLoad = false;

                // IsMovieLoaded is still false here, because only the caller sets it from the
                // return value, so this setter only resets the stopwatch and stops the timer.
                this.PlayState = PlayStates.Null;
                if (this.MyStoryboardTemplate != null)
                {
                    MyStoryboardTemplates.Remove(this.MyStoryboardTemplate);
                    MyStoryboardTemplate = null;
                }
            }
            finally
            {
                // assign animation templates
                if (this.MyStreamVideo != null)
                {
                    // Milliseconds per frame; for example, 25 fps gives 1000 / 25 = 40 ms.
                    this.MyFrameHoldTime = 1000d / this.MyStreamVideo.FrameRate;
                    // As with Null above, the movie is not yet marked loaded, so this only resets
                    // the stopwatch and stops the timer rather than taking the Stopped branch.
                    this.PlayState = PlayStates.Stopped;
                    this.FrameIndex = 0;
                    // Removing the old built-in template first keeps at most one of them in the
                    // list.
                    if (this.MyStoryboardTemplate != null)
                    {
                        MyStoryboardTemplates.Remove(this.MyStoryboardTemplate);
                        MyStoryboardTemplate = null;
                    }

                    // NOTE: This storyboard is necessary, and cannot be used by the user.
                    //       It ensures that the image plays on stop/play, and is more efficient
                    //       than NULL stops. ** EMPTY **
                    MyStoryboardTemplate = StoryboardTemplate.Empty();
                    MyStoryboardTemplate.Title = "Movie";
                    MyStoryboardTemplate.Description = "A default animation that is required to play the selected video.";
                    MyStoryboardTemplate.ThumbnailSource = "pack://application:,,,/MessageEditor;component/Artwork/Controls/PvMovieControl.png";
                    MyStoryboardTemplate.IsEditable = false;
                    MyStoryboardTemplate.IsEnabled = true;
                    // The NullAnimation only gives the storyboard a length: 250 frames at 40 ms
                    // gives 10,000 ms, which BeginTime and Duration then report.
                    MyStoryboardTemplate.MyStoryboard.Children.Add(new NullAnimation()
                    {
                        BeginTime = TimeSpan.Zero,
                        Duration = TimeSpan.FromMilliseconds(this.MyStreamVideo.CountFrames * this.MyFrameHoldTime)
                    });

                    MyStoryboardTemplates.Add(MyStoryboardTemplate);
                    SuccessfulLoad = true;
                }
            }

            // Raised whether or not the load worked, since the template list may have changed
            // either way; the built-in template was added directly, so it has no MyPropertyChanged
            // subscription.
            RoutedEventArgs MyRoutedEventArgs = new RoutedEventArgs(AnimationListChangedEvent);
            this.RaiseEvent(MyRoutedEventArgs);

            // load in image
            if (SuccessfulLoad)
            {
                // Close reset the type to None, and GetImageFromIndex and FrameCount switch on it,
                // so it must be set before any frame is read.
                MyAnimatedImageType = AnimatedImageTypes.AVI;

                // NOTE: It is necessary to call this 12 times for some reason, just to init the control
                //       if these calls are not here, it errors on null if no image for base property has been loaded.
                //       (Corrupts size, and therefore location);
                {
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                    this.imagebox.Source = this.GetImageFromIndex(1);
                }

                // NaN lets the image size itself to the frame, so that after UpdateLayout its
                // RenderSize is the frame's natural size.
                this.imagebox.Width = double.NaN;
                this.imagebox.Height = double.NaN;

                this.UpdateLayout();

                // adjust for new formatting - NOTE: This is a weak way to test a new movie load.
                if (PreviousSource == INVALID_SOURCE)
                    this.MySize = this.imagebox.RenderSize;
                else
                {
                    if (double.IsNaN(this.MySize.Width))
                    {
                        if (double.IsNaN(this.MySize.Height))
                        {
                            this.MySize = new Size(MyStreamVideo.Width, MyStreamVideo.Height);
                        }
                    }
                }
            }
            // When the previous source was the sentinel, the control adopts the rendered size; for
            // example, a new 150x100 control with 320x240 frames becomes 320x240. Otherwise the
            // size is replaced only when both sides are NaN, and then by the stream's pixel size.
            return SuccessfulLoad;
        }

        private Boolean LoadGIF(Uri NewSource, String PreviousSource)
        {
            // Starts true and turns false only in the catch, unlike LoadAVI, which starts false.
            Boolean SuccessfulLoad = true;
            // update core data
            this.Close();

            try
            {
                // A GIF without a hold time gets Int32.MaxValue, so elapsed time divided by it
                // rounds to frame 0 and the image holds still. RestoreDefaultFPS uses 0 for the
                // same case.
                MyGIFImage = new GIFImage(NewSource);
                if (this.MyGIFImage.HoldTime != null)
                    this.MyFrameHoldTime = MyGIFImage.HoldTime.Value.TotalMilliseconds;
                else
                    this.MyFrameHoldTime = Int32.MaxValue;

                // Resets the stored frame index; the timer and UpdateTime compute their own
                // indices from time.
                this.FrameIndex = 0;
            }
            catch
            {
                SuccessfulLoad = false;
                if (this.MyGIFImage != null)
                {
                    MyGIFImage.Dispose();
                }
                MyGIFImage = null;
            }
            finally
            {
                if (this.MyGIFImage != null)
                {
                    if (this.MyStoryboardTemplate != null)
                    {
                        MyStoryboardTemplates.Remove(this.MyStoryboardTemplate);
                        MyStoryboardTemplate = null;
                    }

                    // NOTE: This storyboard is necessary, and cannot be used by the user.
                    //       It ensures that the image plays on stop/play, and is more efficient
                    //       than NULL stops. ** EMPTY **
                    MyStoryboardTemplate = StoryboardTemplate.Empty();
                    MyStoryboardTemplate.Title = "Movie";
                    MyStoryboardTemplate.Description = "A default animation that is required to play the selected video.";
                    MyStoryboardTemplate.ThumbnailSource = "pack://application:,,,/MessageEditor;component/Artwork/Controls/PvMovieControl.png";
                    MyStoryboardTemplate.IsEditable = false;
                    MyStoryboardTemplate.IsEnabled = true;
                    // The length is the frame count times the hold time; for example, 12 frames at
                    // 100 ms gives 1.2 s.
                    MyStoryboardTemplate.MyStoryboard.Children.Add(new NullAnimation()
                    {
                        BeginTime = TimeSpan.Zero,
                        Duration = TimeSpan.FromMilliseconds(this.MyGIFImage.FrameCount * this.MyFrameHoldTime)
                    });

                    MyStoryboardTemplates.Add(MyStoryboardTemplate);
                }
            }

            // load in image
            if (SuccessfulLoad)
            {
                // The type must be set before GetImageFromIndex, which returns null for None.
                MyAnimatedImageType = AnimatedImageTypes.GIF;

                // Shows frame 0 as the still image while stopped.
                this.imagebox.Source = this.GetImageFromIndex(0);
                this.imagebox.Width = double.NaN;
                this.imagebox.Height = double.NaN;

                this.UpdateLayout();

                // adjust for new formatting - NOTE: This is a weak way to test a new movie load.
                if (PreviousSource == INVALID_SOURCE)
                    this.MySize = this.imagebox.RenderSize;

                else if (Double.IsNaN(MySize.Width))
                {
					if (Double.IsNaN(MySize.Height))
					{
						this.MySize = new Size(MyGIFImage.Width, MyGIFImage.Height);
                	}
				}
            }

            return SuccessfulLoad;
        }

        private Boolean LoadWMV(Uri NewSource, String PreviousSource)
        {
            // Success needs the frame reader and the video stream's extended properties; either
            // one missing turns it false in the finally block.
            Boolean SuccessfulLoad = true;
            AsfMojo.Parsing.AsfFileProperties FileProperties = null;
            AsfMojo.Parsing.AsfExtendedStreamProperties ExtendedStreamProperties = null;
            uint EndTimeOffsetVideo = 0;

            // update core data
            this.Close();

            try
            {
                // The AsfFile is opened only to read metadata and is disposed before AsfImage
                // opens the same path on its own.
                using (AsfFile MovieAsfFile = new AsfFile(NewSource.LocalPath))
                {
                    EndTimeOffsetVideo = MovieAsfFile.EndTimeOffsetVideo;

                    // Example of reaching into the contents of the file object
                    FileProperties = MovieAsfFile.GetAsfObject<AsfMojo.Parsing.AsfFileProperties>();

                    // A more thorough example, also testing if the stream is defined in the file.
                    ExtendedStreamProperties = MovieAsfFile.GetAsfObjects<AsfMojo.Parsing.AsfExtendedStreamProperties>()
                        .SingleOrDefault(x => x.StreamNumber == MovieAsfFile.PacketConfiguration.AsfVideoStreamId);
                }
                // Frame source for GetImageFromIndex, which reads frames by time offset.
                MyWMVMovie = AsfMojo.Media.AsfImage.FromFile(NewSource.LocalPath);
            }
            catch (Exception)
            {
                SuccessfulLoad = false;
            }
            finally
            {

                if ((MyWMVMovie != null) && (ExtendedStreamProperties != null))
                {
                    // AvgTimePerFrame is in 100-nanosecond units, as in the ASF format, so
                    // dividing by 10,000 gives milliseconds; 333,667 gives about 33.37 ms, close
                    // to 29.97 fps.
                    WMVDefaultFrameRate = ExtendedStreamProperties.AvgTimePerFrame / 10000d;
                    this.MyFrameHoldTime = this.WMVDefaultFrameRate;

                    // determine frame count
                    wmvFrameCount = (int)(Math.Round(((double)EndTimeOffsetVideo) / this.WMVDefaultFrameRate));
                    
                    if (this.MyStoryboardTemplate != null)
                    {
                        MyStoryboardTemplates.Remove(this.MyStoryboardTemplate);
                        MyStoryboardTemplate = null;
                    }

                    // NOTE: This storyboard is necessary, and cannot be used by the user.
                    //       It ensures that the image plays on stop/play, and is more efficient
                    //       than NULL stops. ** EMPTY **
                    MyStoryboardTemplate = StoryboardTemplate.Empty();
                    MyStoryboardTemplate.Title = "Movie";
                    MyStoryboardTemplate.Description = "A default animation that is required to play the selected video.";
                    MyStoryboardTemplate.ThumbnailSource = "pack://application:,,,/MessageEditor;component/Artwork/Controls/PvMovieControl.png";
                    MyStoryboardTemplate.IsEditable = false;
                    MyStoryboardTemplate.IsEnabled = true;
                    // Unlike AVI and GIF, the length comes from the file's own Duration rather
                    // than frame count times hold time.
                    MyStoryboardTemplate.MyStoryboard.Children.Add(new NullAnimation()
                    {
                        BeginTime = TimeSpan.Zero,
                        Duration = FileProperties.Duration
                    });

                    MyStoryboardTemplates.Add(MyStoryboardTemplate);
                }
                else
                    SuccessfulLoad = false;
            }

            // load in image
            if (SuccessfulLoad)
            {
                // Set before the first frame is read because GetImageFromIndex switches on it.
                MyAnimatedImageType = AnimatedImageTypes.WMV;

                // Frame 0 maps to offset 0.
                this.imagebox.Source = this.GetImageFromIndex(0);
                this.imagebox.Width = double.NaN;
                this.imagebox.Height = double.NaN;

                this.UpdateLayout();

                // adjust for new formatting - NOTE: This is a weak way to test a new movie load.
                if (PreviousSource == INVALID_SOURCE)
                    this.MySize = this.imagebox.RenderSize;

                else if (Double.IsNaN(MySize.Width))
                {
                    if (Double.IsNaN(MySize.Height))
                    {
                        this.MySize = new Size(MyGIFImage.Width, MyGIFImage.Height);
                    }
                }
            }

            return SuccessfulLoad;
        }

        /// <summary>
        /// Does nothing unless a movie is loaded. AVI closes the frame decoder, then the stream,
        /// then the manager. GIF disposes its image. Other types get only the shared reset below.
        /// PlayState and the built-in template are left alone; the next loader replaces the
        /// template.
        /// </summary>
        public void Close()
        {
            if (this.IsMovieLoaded)
            {
                switch (this.MyAnimatedImageType)
                {
                    case AnimatedImageTypes.AVI:
                        MyStreamVideo.GetFrameClose();
                        this.MyStreamVideo.Close();
                        this.MyAviManager.Close();
                        this.MyStreamVideo = null;
                        this.MyAviManager = null;
                        break;
                    case AnimatedImageTypes.GIF:
                        this.MyGIFImage.Dispose();
                        this.MyGIFImage = null;
                        break;
                }
                this.MyAnimatedImageType = AnimatedImageTypes.None;
                this.IsMovieLoaded = false;
                this.imagebox.Source = null;
            }
        }

        /// <summary>
        /// Set by OnMySourcePropertyChanged from the loader's return value, so it stays false for
        /// the whole time a loader runs.
        /// </summary>
        public bool IsMovieLoaded { get; protected set; }
        /// <summary>
        /// Reset to 0 by the Stopped state and by the AVI and GIF loaders.
        /// </summary>
        public Int32 FrameIndex { get; set; }
        /// <summary>
        /// Zero when no media type is set.
        /// </summary>
        public Int32 FrameCount
        {
            get
            {
                switch (this.MyAnimatedImageType)
                {
                    case AnimatedImageTypes.AVI:
                        return MyStreamVideo.CountFrames;
                    case AnimatedImageTypes.GIF:
                        return MyGIFImage.FrameCount;
                    case AnimatedImageTypes.WMV:
                        return this.wmvFrameCount;
                    default:
                        return 0;
                }
            }
        }
        /// <summary>
        /// The 16 ms timer (about 60 ticks a second) and the stopwatch are created on the first set
        /// of any state. While loaded, Playing and Scrubbing start both, and Start on a running
        /// stopwatch keeps counting. Stopped rewinds to zero. Paused keeps elapsed time, so Play
        /// resumes from the same point. Setting Null while loaded throws. When nothing is loaded,
        /// every state just resets and stops, so Play before a load has no effect.
        /// </summary>
        public PlayStates PlayState
        {
            get
            {
                return _PlayState;
            }
            set
            {
                _PlayState = value;

                if (this.timerPlayer == null)
                {
                    this.timerPlayer = new DispatcherTimer()
                    {
                        Interval = TimeSpan.FromMilliseconds(16.0)
                    };
                    this.timerPlayer.Tick += new EventHandler(timerPlayer_Tick);
                }

                if (this.playerStopwatch == null)
                {
                    this.playerStopwatch = new Stopwatch();
                }

                if (this.IsMovieLoaded)
                {
                    switch (_PlayState)
                    {
                        case PlayStates.Playing:
                        case PlayStates.Scrubbing:
                            this.playerStopwatch.Start();
                            this.timerPlayer.Start();
                            break;
                        case PlayStates.Stopped:
                            this.playerStopwatch.Reset();
                            this.timerPlayer.Stop();
                            this.FrameIndex = 0;
                            break;
                        case PlayStates.Paused:
                            this.playerStopwatch.Stop();
                            this.timerPlayer.Stop();
                            break;
                        case PlayStates.Null:
                            throw new Exception("You cannot set the movie to a null state while its loaded. You should call 'Close' first.");
                    }
                }
                else
                {
                    this.playerStopwatch.Reset();
                    this.timerPlayer.Stop();
                }
            }
        }
        public AnimatedImageTypes MyAnimatedImageType { get; protected set; }
        /// <summary>
        /// Thin wrappers; all playback state changes go through the PlayState setter.
        /// </summary>
        public void Play()
        {
            this.PlayState = PlayStates.Playing;
        }
        public void Pause()
        {
            this.PlayState = PlayStates.Paused;
        }
        public void Stop()
        {
            this.PlayState = PlayStates.Stopped;
        }
        /// <summary>
        /// Recomputes the hold time from the media after a user change. AVI uses 1000 / fps, WMV
        /// reuses the stored stream value, a GIF without a hold time gets 0, and no media gets 0.
        /// </summary>
        public void RestoreDefaultFPS()
        {
            switch (MyAnimatedImageType)
            {
                case AnimatedImageTypes.AVI:
                    this.MyFrameHoldTime = 1000d / MyStreamVideo.FrameRate;
                    break;
                case AnimatedImageTypes.GIF:
                    this.MyFrameHoldTime = MyGIFImage.HoldTime != null ? MyGIFImage.HoldTime.Value.TotalMilliseconds : 0d;
                    break;
                case AnimatedImageTypes.WMV:
                    this.MyFrameHoldTime = WMVDefaultFrameRate;
                    break;
                default:
                    this.MyFrameHoldTime = 0d;
                    break;
            }
        }

        /// <summary>
        /// Indexes at or beyond the end are clamped to the last frame; with 100 frames, index 150
        /// reads frame 99. Negative indexes are not clamped.
        /// </summary>
        public ImageSource GetImageFromIndex(int index)
        {
            if (index >= this.FrameCount)
            {
                index = this.FrameCount - 1;
            }

            switch (this.MyAnimatedImageType)
            {
                case AnimatedImageTypes.AVI:
                    // The decoded bitmap is disposed as soon as it has been converted to a
                    // BitmapSource.
                    using (var frameBitmap = this.MyStreamVideo.GetBitmap(index))
                        return CaptureImage.Bitmap2BitmapSource(frameBitmap);
                case AnimatedImageTypes.GIF:
                    return MyGIFImage.GetImageSourceFromIndex(index);
                case AnimatedImageTypes.WMV:
                    // WMV frames are addressed by time: at 33.37 ms per frame, index 30 asks for
                    // about 1,001 ms.
                    return CaptureImage.Bitmap2BitmapSource(MyWMVMovie.AtOffset(MyFrameHoldTime * index));
                default:
                    return null;
            }
        }

        #region Handlers
        /// <summary>
        /// Ticks come every 16 ms while frames change more slowly (every 40 ms at 25 fps), so ticks
        /// that land on the same frame as the last one return early without redrawing.
        /// </summary>
        private void timerPlayer_Tick(object sender, EventArgs e)
        {
            Int32 NewFrameIndex = (int)((playerStopwatch.ElapsedMilliseconds / this.MyFrameHoldTime) + .5d);
            if (iLastUpdate == NewFrameIndex)
                return;

            // iLastUpdate is updated before the end-of-clip check, so it holds the overrun index
            // when a GIF wraps to 0.
            iLastUpdate = NewFrameIndex;

            // Past the end, a GIF loops by restarting the stopwatch at frame 0; every other type
            // stops, which rewinds the stopwatch.
            if (NewFrameIndex >= this.FrameCount)
            {
                switch (this.MyAnimatedImageType)
                {
                    case AnimatedImageTypes.GIF:
                        // recycle
                        this.playerStopwatch.Restart();
                        NewFrameIndex = 0;
                        break;
                    case AnimatedImageTypes.AVI:
                    case AnimatedImageTypes.WMV:
                    default:
                        this.Stop();
                        return;
                }
            }

			// A frame read failure stops playback and marks the source invalid.
			try 
            {
                this.imagebox.Source = this.GetImageFromIndex(NewFrameIndex);
            }
            catch
            {
                this.Stop();
                MySource = INVALID_SOURCE;
            }
        }

        #endregion

        /// <summary>
        /// Only the lowercased extension of the URI path matters, so a path ending in .GIF maps to
        /// GIF; no extension or any other extension gives None.
        /// </summary>
        static AnimatedImageTypes GetAnimatedImageTypeFromURI(Uri Source)
        {
            switch (System.IO.Path.GetExtension(Source.AbsolutePath).ToLower())
            {
                case ".avi":
                    return AnimatedImageTypes.AVI;
                case ".gif":
                    return AnimatedImageTypes.GIF;
                case ".wmv":
                    return AnimatedImageTypes.WMV;
                default:
                    return AnimatedImageTypes.None;
            }
        }
        /// <summary>
        /// Sets the media type from the extension alone, without opening the file.
        /// </summary>
        private void ExtractAnimationTypeFromSourceURI(Uri Source)
        {
            MyAnimatedImageType = GetAnimatedImageTypeFromURI(Source);
        }

        /// <summary>
        /// Only a flag. Dependency property callbacks check it before calling their per-property
        /// subscribers, and MySource and AlwaysOnTop check it before raising anything at all.
        /// </summary>
        private void RegisterEvents()
        {
            RegisteredEvents = true;
        }

        private void UnregisterEvents()
        {
            RegisteredEvents = false;
        }
        #endregion
        #region DependencyProperties

        // MySource //
        public static readonly DependencyProperty
            MySourceProperty = DependencyProperty.Register("MySource", typeof(String), typeof(PvMovieControl),
            new PropertyMetadata(INVALID_SOURCE, OnMySourcePropertyChanged));

        /// <summary>
        /// The default is INVALID_SOURCE. Setting this is the only way into the loaders, and WPF
        /// skips the callback when the new value equals the old one, so assigning the same path
        /// again does not reload.
        /// </summary>
        public String MySource
        {
            get { return (string)GetValue(MySourceProperty); }
            set { SetValue(MySourceProperty, value); }
        }

        /// <summary>
        /// Sets MyPvMovieControl.IsMovieLoaded from the loader chosen by the file extension. On
        /// failure, it shows a placeholder, tries to show a media report, and resets the source to
        /// the sentinel.
        /// </summary>
        private static void OnMySourcePropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            PvMovieControl MyPvMovieControl = DependencyObject as PvMovieControl;

            Uri MovieSourceURI = null;
            // The sentinel closes loaded media unless PlayState is Null, then returns before any
            // event is raised.
            if (e.NewValue as String == INVALID_SOURCE)
            {
                if (MyPvMovieControl.PlayState != PlayStates.Null)
                {
                    MyPvMovieControl.Close();
                }
                return;
            }
            else
            {
                try
                {
                    // Only absolute URIs are accepted; a relative string throws into the catch and
                    // counts as not loaded.
                    MovieSourceURI = new Uri(e.NewValue as String, UriKind.Absolute);
                    if (MyPvMovieControl.PlayState != PlayStates.Null)
                    {
                        MyPvMovieControl.Close();
                    }

                    // Unrecognised extensions count as not loaded.
                    switch (GetAnimatedImageTypeFromURI(MovieSourceURI))
                    {
                        case AnimatedImageTypes.AVI:
                            MyPvMovieControl.IsMovieLoaded = MyPvMovieControl.LoadAVI(MovieSourceURI, (String)e.OldValue);
                            break;
                        case AnimatedImageTypes.GIF:
                            MyPvMovieControl.IsMovieLoaded = MyPvMovieControl.LoadGIF(MovieSourceURI, (String)e.OldValue);
                            break;
                        case AnimatedImageTypes.WMV:
                            MyPvMovieControl.IsMovieLoaded = MyPvMovieControl.LoadWMV(MovieSourceURI, (String)e.OldValue);
                            break;
                        default:
                            MyPvMovieControl.IsMovieLoaded = false;
                            break;
                    }
                }
                catch (Exception)
                {
                    MyPvMovieControl.IsMovieLoaded = false;
                }
            }

            // The placeholder survives the reset to the sentinel below: that nested callback calls
            // Close, but Close clears the image only when a movie is loaded.
            if (!MyPvMovieControl.IsMovieLoaded)
            {
                BitmapImage DefaultMovieImage = new BitmapImage(new Uri("pack://application:,,,/MessageEditor;component/Artwork/PvControlMovie2.png"));
                MyPvMovieControl.imagebox.Source = DefaultMovieImage;

                // Any exception here, including a null MovieSourceURI when the URI itself could
                // not be built, is swallowed so the sentinel is still set.
                try
                {
                    string result = null;

                    try
                    {
                        // A dialog owned by the pane's parent appears only when the parser returns
                        // a report.
                        var parser = new Utilities.MediaInfoHelper();
                        result = parser.ParseFile(MovieSourceURI.LocalPath);
                    }
                    finally
                    {
                        // show any error if parse fail
                        if (result != null)
                        {
                            (new SubmitAviFileError() { Owner = MyPvMovieControl.MyDesignerPane.myParent, ErrorReport = result }).ShowDialog();
                        }
                    }
                }
                catch { }

                MyPvMovieControl.MySource = INVALID_SOURCE;
            }


            // A MySourcePropertyChanged subscriber can set Handled to suppress the ControlChanged
            // event. On the failure path the nested sentinel call has already returned early, so
            // only this outer call reaches here.
            if (MyPvMovieControl.RegisteredEvents)
            {
                RoutedEventArgs MyRoutedEventArgs = new RoutedEventArgs();
                if (MyPvMovieControl.MySourcePropertyChanged != null)
                    MyPvMovieControl.MySourcePropertyChanged(DependencyObject, MyRoutedEventArgs);

                if (!MyRoutedEventArgs.Handled)
                    MyPvMovieControl.CallPropertyChangedEvent();
            }
        }
        public event RoutedEventHandler MySourcePropertyChanged;
        // MySize //
        public static readonly DependencyProperty
            MySizeProperty = DependencyProperty.Register("MySize", typeof(Size), typeof(PvMovieControl),
            new PropertyMetadata(new Size(150, 100), OnMySizePropertyChanged));

        /// <summary>
        /// Defaults to 150x100.
        /// </summary>
        public Size MySize
        {
            get { return (Size)GetValue(MySizeProperty); }
            set { SetValue(MySizeProperty, value); }
        }

        /// <summary>
        /// Writes to viewboxRotate while the Rotate tool is selected, otherwise to gridReference,
        /// matching the element that EditingTool leaves with a fixed size. Without a pane it always
        /// writes to gridReference.
        /// </summary>
        private static void OnMySizePropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            PvMovieControl MyPvMovieControl = DependencyObject as PvMovieControl;
            Size NewValue = (Size)e.NewValue;
            if (MyPvMovieControl.MyDesignerPane != null)
            {
                if (MyPvMovieControl.MyDesignerPane.pvToolbar.SelectedTool == PvTools.Rotate)
                {
                    MyPvMovieControl.viewboxRotate.Width = NewValue.Width;
                    MyPvMovieControl.viewboxRotate.Height = NewValue.Height;
                }
                else
                {
                    MyPvMovieControl.gridReference.Width = NewValue.Width;
                    MyPvMovieControl.gridReference.Height = NewValue.Height;
                }
            }
            else
            {
                MyPvMovieControl.gridReference.Width = NewValue.Width;
                MyPvMovieControl.gridReference.Height = NewValue.Height;
            }

            if (MyPvMovieControl.MySizePropertyChanged != null && MyPvMovieControl.RegisteredEvents)
            {
                MyPvMovieControl.MySizePropertyChanged(DependencyObject, e);
            }

            MyPvMovieControl.CallPropertyChangedEvent();
        }
        public event PropertyChangedCallback MySizePropertyChanged;

        // MyAngleThickness //
        public static readonly DependencyProperty
            MyAngleProperty = DependencyProperty.Register("MyAngleThickness", typeof(Double), typeof(PvMovieControl),
            new PropertyMetadata(0d, OnMyAngleThicknessChanged));

        /// <summary>
        /// Registered under the dependency property name MyAngleThickness, while the wrapper is
        /// named MyAngle. The callback copies the value into TransformRotate.
        /// </summary>
        public Double MyAngle
        {
            get { return (Double)GetValue(MyAngleProperty); }
            set { SetValue(MyAngleProperty, value); }
        }

        private static void OnMyAngleThicknessChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            PvMovieControl MyPvMovieControl = DependencyObject as PvMovieControl;
            MyPvMovieControl.TransformRotate.Angle = (double)e.NewValue;

            if (MyPvMovieControl.MyAngleThicknessPropertyChanged != null && MyPvMovieControl.RegisteredEvents)
            {
                MyPvMovieControl.MyAngleThicknessPropertyChanged(DependencyObject, e);
            }

            MyPvMovieControl.CallPropertyChangedEvent();
        }
        public event PropertyChangedCallback MyAngleThicknessPropertyChanged;

        // MyLocation //
        public static readonly DependencyProperty
            MyLocationProperty = DependencyProperty.Register("MyLocation", typeof(Point), typeof(PvMovieControl),
            new PropertyMetadata(OnMyLocationPropertyChanged));

        /// <summary>
        /// No default is given, so it starts at (0,0). Placement uses Canvas.Left and Canvas.Top,
        /// which take effect only when the parent is a Canvas.
        /// </summary>
        public Point MyLocation
        {
            get { return (Point)GetValue(MyLocationProperty); }
            set { SetValue(MyLocationProperty, value); }
        }

        private static void OnMyLocationPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            PvMovieControl MyPvMovieControl = DependencyObject as PvMovieControl;
            Point NewValue = (Point)e.NewValue;

            Canvas.SetLeft(MyPvMovieControl, NewValue.X);
            Canvas.SetTop(MyPvMovieControl, NewValue.Y);

            if (MyPvMovieControl.MyLocationPropertyChanged != null && MyPvMovieControl.RegisteredEvents)
            {
                MyPvMovieControl.MyLocationPropertyChanged(DependencyObject, e);
            }

            MyPvMovieControl.CallPropertyChangedEvent();
        }
        public event PropertyChangedCallback MyLocationPropertyChanged;

        // AlwaysOnTop //
        public static readonly DependencyProperty
            AlwaysOnTopProperty = DependencyProperty.Register("AlwaysOnTop", typeof(Boolean), typeof(PvMovieControl),
            new PropertyMetadata(false, OnAlwaysOnTopPropertyChanged));

        /// <summary>
        /// Unlike the other properties, nothing is raised at all while RegisteredEvents is off, and
        /// a handler that marks the routed event Handled suppresses ControlChanged.
        /// </summary>
        public Boolean AlwaysOnTop
        {
            get { return (Boolean)GetValue(AlwaysOnTopProperty); }
            set { SetValue(AlwaysOnTopProperty, value); }
        }

        private static void OnAlwaysOnTopPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            PvMovieControl MyPvMovieControl = DependencyObject as PvMovieControl;
            if (MyPvMovieControl.RegisteredEvents)
            {
                RoutedEventArgs MyRoutedEventArgs = new RoutedEventArgs(AlwaysOnTopPropertyChangedEvent, e.Property);
                MyPvMovieControl.RaiseEvent(MyRoutedEventArgs);

                if (!MyRoutedEventArgs.Handled)
                    MyPvMovieControl.CallPropertyChangedEvent();
            }
        }
        /// <summary>
        /// Bubbling, so the designer pane can catch it from an ancestor.
        /// </summary>
        private static readonly RoutedEvent AlwaysOnTopPropertyChangedEvent =
            EventManager.RegisterRoutedEvent("AlwaysOnTopPropertyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvMovieControl));
        public event RoutedEventHandler AlwaysOnTopPropertyChanged
        {
            add { AddHandler(AlwaysOnTopPropertyChangedEvent, value); }
            remove { RemoveHandler(AlwaysOnTopPropertyChangedEvent, value); }
        }


        // MyFrameHoldTime //
        public static readonly DependencyProperty
            MyFrameHoldTimeProperty = DependencyProperty.Register("MyFrameHoldTime", typeof(Double), typeof(PvMovieControl),
            new PropertyMetadata(double.NaN, OnMyFrameHoldTimePropertyChanged));

        /// <summary>
        /// Milliseconds each frame stays on screen; doubling it from 40 to 80 halves playback
        /// speed. The built-in template's length is not recomputed when this changes.
        /// </summary>
        public Double MyFrameHoldTime
        {
            get { return (Double)GetValue(MyFrameHoldTimeProperty); }
            set { SetValue(MyFrameHoldTimeProperty, value); }
        }

        private static void OnMyFrameHoldTimePropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            PvMovieControl MyPvMovieControl = DependencyObject as PvMovieControl;

            if (MyPvMovieControl.MyFrameHoldTimePropertyChanged != null && MyPvMovieControl.RegisteredEvents)
            {
                MyPvMovieControl.MyFrameHoldTimePropertyChanged(DependencyObject, e);
            }

            MyPvMovieControl.CallPropertyChangedEvent();
        }
        public event PropertyChangedCallback MyFrameHoldTimePropertyChanged;

        #endregion
        #region Routed Events
        // core functionality //
        private static readonly RoutedEvent ControlChangedEvent =
            EventManager.RegisterRoutedEvent("OnControlChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvMovieControl));
        /// <summary>
        /// Both events bubble, so ancestors such as the designer pane can handle them without a
        /// reference to this control.
        /// </summary>
        private static readonly RoutedEvent VisualControlChangedEvent =
            EventManager.RegisterRoutedEvent("OnVisualControlChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvMovieControl));
        /// <summary>
        /// Raised by the template list methods and by LoadAVI.
        /// </summary>
        private static readonly RoutedEvent AnimationListChangedEvent =
            EventManager.RegisterRoutedEvent("AnimationListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvMovieControl));
        #endregion

        #region Movie Playback Data
        /// <summary>
        /// The built-in template created by the last successful load; it also sits in
        /// MyStoryboardTemplates, and the next load removes and replaces it.
        /// </summary>
        private StoryboardTemplate MyStoryboardTemplate;
        /// <summary>
        /// Open only while an AVI is loaded; Close releases the decoder, stream and manager and
        /// sets both to null.
        /// </summary>
        private AviManager MyAviManager;
        private VideoStream MyStreamVideo;
        /// <summary>
        /// Open only while a GIF is loaded; Close disposes it.
        /// </summary>
        private GIFImage MyGIFImage;
        private AsfMojo.Media.IAsfImageProperties MyWMVMovie;
        /// <summary>
        /// Milliseconds per frame read from the WMV's stream properties, kept so RestoreDefaultFPS
        /// can apply it again.
        /// </summary>
        private Double WMVDefaultFrameRate;
        /// <summary>
        /// WMV frame count derived from the video end offset divided by the hold time; for example,
        /// 10,000 / 33.37 rounds to 300.
        /// </summary>
        private Int32 wmvFrameCount;
        /// <summary>
        /// Created on the first PlayState set and null until then.
        /// </summary>
        private DispatcherTimer timerPlayer;
        private Stopwatch playerStopwatch;
        private PlayStates _PlayState;
        /// <summary>
        /// Starts at -1 so the first tick, whose index is 0 or more, always draws.
        /// </summary>
        private Int32 iLastUpdate = -1;
        /// <summary>
        /// Starts true so property callbacks notify subscribers from the start; UpdateMove and the
        /// size updates switch it off only around their own assignment.
        /// </summary>
        private Boolean RegisteredEvents = true;
        #endregion

    }

}
