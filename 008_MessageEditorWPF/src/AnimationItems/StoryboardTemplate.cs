/*
 * Base for layer animations. Each template owns one Storyboard, which subclasses fill in
 * CreateAnimation and empty in ClearAnimation. The base rebuilds it by calling those two in that
 * order whenever the parent size changes, the attached control reports a change while loaded, or a
 * preview is about to run. Subclass constructors must call InitializeStoryboardTemplate before
 * touching the storyboard, the settings list or any property whose callback rebuilds. Property
 * changes are reported first through a property-specific event and then, unless a handler marks it
 * handled, through MyPropertyChanged. Templates are saved by the subclass and restored through
 * LoadFromConfigStream, which picks the class by its saved type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.Utilities;
using System.Reflection;
using MessageEditor_WPF.AnimationItems.StoryboardTemplates;

namespace MessageEditor_WPF.AnimationItems
{
    public abstract class StoryboardTemplate : DependencyObject
    {
        // <summary>
        // This value is true ONLY if the ConfigurationControls have been initialized
        // </summary>
        private bool _initialized_config_controls = false;
        public Storyboard MyStoryboard { get; private set; }

        /// <summary>
        /// Returns a copy of the settings controls the subclass added. The list exists only after
        /// InitializeStoryboardTemplate has run.
        /// </summary>
        public UIElement[] GetConfigurationControls()
        {
            if (!_initialized_config_controls)
            {
                _initialized_config_controls = true;
            }
            return ConfiuragtionControls.ToArray();
        }
        protected List<UIElement> ConfiuragtionControls { get; set; }

        public Size MyParentSize
        {
            get { return (Size)GetValue(MyParentSizeProperty); }
            set { SetValue(MyParentSizeProperty, value); }
        }
        public static readonly DependencyProperty MyParentSizeProperty = DependencyProperty.Register("MyParentSize", typeof(Size), typeof(StoryboardTemplate),
            new PropertyMetadata(OnMyParentSizePropertyChanged));
        /// <summary>
        /// Rebuilds the animation for the new size only when a control is attached and loaded.
        /// Then, if events are on, it raises MyParentSizePropertyChanged and falls back to the
        /// general MyPropertyChanged when no handler set Handled.
        /// </summary>
        private static void OnMyParentSizePropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            StoryboardTemplate st = DependencyObject as StoryboardTemplate;
            Size currentProperty = (Size)e.NewValue;

            if (st.MyUserControl != null && st.MyUserControl.PvUserControlLoaded)
            {
                st.ClearAnimation();
                st.CreateAnimation();

            }

            if (st.RegisteredEvents)
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs();
                if (st.MyParentSizePropertyChanged != null)
                {
                    st.MyParentSizePropertyChanged(st, newEventArgs);
                }

                if (newEventArgs.Handled == false)
                {
                    st.CallPropertyChangedEvent(StoryboardTemplate.MyParentSizeProperty);
                }
            }
        }
        public event RoutedEventHandler MyParentSizePropertyChanged;
       
        /// <summary>
        /// Clears before creating so the storyboard never holds two sets of children.
        /// </summary>
        public void CallBeforePreview()
        {

            ClearAnimation();
            CreateAnimation();
        }
        protected virtual void CreateAnimation() { }
        protected virtual void ClearAnimation() { }
        /// <summary>
        /// Calling Begin, Seek and Pause in this order leaves the storyboard frozen at CurrentTime,
        /// so a timeline position can be shown without playing on.
        /// </summary>
        public void UpdateTime(FrameworkElement ContainingObject, TimeSpan CurrentTime)
        {
            MyStoryboard.Begin();
            MyStoryboard.Seek(CurrentTime);
            MyStoryboard.Pause();
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string ThumbnailSource { get; set; }
        public bool IsEditable { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Gives the latest end time of any child. For example, children ending at 2 s and 0.25 s
        /// give 2 s. Children whose end time has no value are skipped, and an empty storyboard
        /// gives zero.
        /// </summary>
        public TimeSpan BakedDuration
        {
            get
            {
                TimeSpan tr = TimeSpan.Zero;
                foreach (Timeline tl in this.MyStoryboard.Children)
                {
                    var dur = tl.GetEndTime();
                    if (dur.HasValue && dur.Value > tr)
                    {
                        tr = dur.Value;
                    }
                }
                return tr;
            }
        }

        /// <summary>
        /// Gates every property-changed event raised by this class and its subclasses;
        /// InitializeStoryboardTemplate turns it on.
        /// </summary>
        protected bool RegisteredEvents { get; private set; }
        protected void RegisterEvents()
        {
            this.RegisteredEvents = true;
        }
        protected void UnregisterEvents()
        {
            this.RegisteredEvents = false;
        }
        /// <summary>
        /// The changed property is passed as the event's Source, so one MyPropertyChanged handler
        /// can tell which setting changed.
        /// </summary>
        protected void CallPropertyChangedEvent(DependencyProperty ChangedProperty)
        {
            if (MyPropertyChanged != null)
            {
                MyPropertyChanged(this, new RoutedEventArgs(null, ChangedProperty));
            }
        }
        public event RoutedEventHandler MyPropertyChanged;

        /// <summary>
        /// Reads one tag. If it is 'type', it uses reflection to create
        /// StoryboardTemplates.&lt;name&gt; from the executing assembly, matching the name without
        /// regard to case and using the (control, parent size) constructor. It then hands the
        /// reader to the new instance for the rest of its tags. Any failure there, including a name
        /// that does not yield a StoryboardTemplate or a bad tag inside the subclass data, is
        /// rethrown wrapped with the type name. Returns null when no tag is read or the first tag
        /// is not 'type'.
        /// </summary>
        public static StoryboardTemplate LoadFromConfigStream(FileInterface.TagReaderDataTypes Reader, Size ParentSize, IPvUserControl currentControl)
        {
            StoryboardTemplate newStoryboardTemplate = null;

            if (Reader.ReadNextTag())
            {
                if (Reader.Results.Tag == "type")
                {
                    try
                    {
                        newStoryboardTemplate = Activator.CreateInstance(null, "MessageEditor_WPF.AnimationItems.StoryboardTemplates." + Reader.Results.StringResult,
                                                        true,
                                                        BindingFlags.CreateInstance,
                                                        null,
                                                        new Object[] { currentControl, ParentSize },
                                                        null,
                                                        null).Unwrap() as StoryboardTemplate;
                        newStoryboardTemplate.LoadStoryboardFromConfigStream(Reader);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Could not load ConfigStream because type was unknown: (Type = '" + Reader.Results.StringResult + "')", e);
                    }
                }
            }

            return newStoryboardTemplate;
        }

        public abstract void SaveToConfigStream(FileInterface.TagReader Reader);
        protected abstract void LoadStoryboardFromConfigStream(FileInterface.TagReaderDataTypes Reader);
        public IPvUserControl MyUserControl;

        /// <summary>
        /// Subscribes to the control's change event so edits to the layer rebuild the animation. It
        /// then creates the empty storyboard and settings list and turns events on.
        /// </summary>
        protected void InitializeStoryboardTemplate(IPvUserControl MyUserControl)
        {
            this.MyUserControl = MyUserControl;
            if (MyUserControl != null)
            {
                this.MyUserControl.OnControlChanged += new RoutedEventHandler(MyUserControl_OnControlChanged);
            }
            this.MyStoryboard = new Storyboard();
            this.ConfiuragtionControls = new List<UIElement>();
            this.RegisterEvents();
        }
        /// <summary>
        /// Skips the rebuild while the control is not loaded, since animations such as Bounce read
        /// its location and size.
        /// </summary>
        void MyUserControl_OnControlChanged(object sender, RoutedEventArgs e)
        {
            if (MyUserControl.PvUserControlLoaded)
            {
                ClearAnimation();
                CreateAnimation();
            }
        }
        /// <summary>
        /// Removing a new delegate for the same method and target detaches the handler added in
        /// InitializeStoryboardTemplate, so the control no longer references this template.
        /// </summary>
        public void Dispose()
        {
            if (this.MyUserControl != null)
            {
                this.MyUserControl.OnControlChanged -= new RoutedEventHandler(MyUserControl_OnControlChanged);
            }
        }

        /// <summary>
        /// Returns a new Empty template on each call.
        /// </summary>
        public static StoryboardTemplate Empty()
        {
            return new StoryboardTemplates.Empty();
        }
    }
}
