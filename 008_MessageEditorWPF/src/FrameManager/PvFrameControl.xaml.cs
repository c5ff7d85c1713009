/*
 * Represents one frame: a thumbnail control that holds the frame's child controls, background
 * brush, hold time, name and transition, plus hover, selection and transition-icon visuals.
 * LoadFromConfigStream reads tags up to the closing frame tag and builds child controls sized to
 * MySize, and SaveToConfigStream writes the same tags back. MyRenderLength and GetAnimationsList
 * turn the hold time or the children's animations into a total render length, and UpdateTime
 * passes a time offset to the animated children. Property changes raise a specific bubbling routed
 * event and, if that goes unhandled, the general OnControlChanged event, all gated by the
 * RegisteredEvents flag.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using MessageEditor_WPF.AnimationItems.Transitions;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.DesignItems.Helpers;
using MessageEditor_WPF.Effects;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Rendering;
using MessageEditor_WPF.Saving;
using FileInterface;

namespace MessageEditor_WPF.FrameManager
{
    /// <summary>
    /// Interaction logic for PvFrameControl.xaml
    /// </summary>
    public partial class PvFrameControl : IPvSavable
    {

        #region IsSelected

        // ReSharper disable once InconsistentNaming
        private bool _IsMouseOver;

        // ReSharper disable once ConvertToAutoProperty
        public bool IsSelected
        {
            // Selection is not stored anywhere else; it is read back from the border brush, so it
            // is true only while the setter's CornflowerBlue brush is in place.
            get { return border_Selected.BorderBrush == Brushes.CornflowerBlue; }
            set
            {
                border_Selected.BorderBrush = value ? Brushes.CornflowerBlue : Brushes.White;
                border_Selected.BorderThickness = value ? new Thickness(2) : new Thickness(1);
            }
        }


        public bool IsMouseHoverOver
        {
            get { return _IsMouseOver; }
            set
            {
                // No From value is set, so each fade starts from the shadow's current opacity, and
                // a new BeginAnimation replaces any fade still running, so a quick hover in and
                // out does not jump.
                _IsMouseOver = value;
                if (value)
                {
                    DoubleAnimation Anim = new DoubleAnimation
                    {
                        Duration = TimeSpan.FromMilliseconds(150),
                        To = 0.5
                    };
                    rectangleShadow.BeginAnimation(OpacityProperty, Anim);
                }
                else
                {
                    DoubleAnimation Anim = new DoubleAnimation
                    {
                        Duration = TimeSpan.FromMilliseconds(300),
                        To = 0
                    };
                    rectangleShadow.BeginAnimation(OpacityProperty, Anim);
                }
            }
        }


        #endregion

        /// <summary>
        /// Null for frames built with the size-only constructor; MySize and LoadFromConfigStream
        /// fall back to other values in that case.
        /// </summary>
        public MainWindow MyParent { get; protected set; }

        /// <summary>
        /// Size given at construction, used only when there is no parent.
        /// </summary>
        private Size MyFrameSize;
        #region List of WPF UserControls

        /// <summary>
        /// Child controls in load order; SaveToConfigStream writes them back in this same order.
        /// </summary>
        public List<IPvUserControl> MyUserControls { get; protected set; }

        #endregion

        #region Rendering

        /// <summary>
        /// Passed on to the text, live-data, scrolling and simple text controls created while
        /// loading.
        /// </summary>
        public bool IsRendering { get; set; }
        #region Total Time for all animations
        //we can calculate this by getting all user controls with animations and try and figure out what all the times are.
        /// <summary>
        /// This gets the amount of time for generating renders
        /// The time should never be 0 but will would only happen if there is no animations
        /// </summary>
        public TimeSpan MyRenderLength
        {
            get
            {
                //get the total time of hold time plus opening and closing
                TimeSpan MyRenderTimeSpan = TimeSpan.Zero;

                // Example: hold 5 s, OpeningBeginTime 1 s, ClosingBeginTime 2 s, ClosingDuration 1
                // s. The first line gives 5 - 1 = 4 and the second adds 5 + 2 - 5 + 1 = 3, for a
                // total of 7 s. The hold time cancels out of the second term, leaving
                // ClosingBeginTime + ClosingDuration.
                if (MyHoldTime != null)
                {
                    MyRenderTimeSpan = MyHoldTime.Value - OpeningBeginTime; //subtract the beginning time, in case opening overlaps
                    MyRenderTimeSpan += MyHoldTime.Value + ClosingBeginTime - MyHoldTime.Value + ClosingDuration;
                }

                // Reached when the hold time is null or the sum above is exactly zero. The length
                // then becomes the latest EndTime among the animated children, or zero when none
                // of them animate.
                if (MyRenderTimeSpan == TimeSpan.Zero) //try to see if other animations can be rendered (text or images)
                {
                    #region Calculate Length of other items
                    TimeSpanHelper Longest = null;
                    foreach (TimeSpanHelper Time in GetAnimationsList())
                    {
                        // The first entry seeds the running maximum.
                        if (Longest == null)
                        {
                            Longest = Time;
                            continue;
                        }
                        //Calculate the end time.
                        if (Longest.EndTime < Time.EndTime)
                            Longest = Time;
                    }

                    // ReSharper disable once MergeConditionalExpression
                    MyRenderTimeSpan = Longest == null ? TimeSpan.Zero : Longest.EndTime;
                    #endregion
                }


                return MyRenderTimeSpan;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Copied into the live-data and simple text controls created while loading.
        /// </summary>
        public bool IsVirtualPixel { get; set; }
        ///<summary>
        /// Saves the current frame to a config file, all values
        ///</summary>
        public void SaveToConfigStream(TagReader TagReader)
        {
            // Tags are written as open/close pairs: frame, then background wrapping the brush,
            // then hold time, transition and each child control, and finally the closing frame
            // tag.
            TagReader.SaveTagRoot("frame", true);
            #region Background
            TagReader.SaveTagRoot("background", true);
            MyBackground.SaveDesignerBrush(TagReader);
            TagReader.SaveTagRoot("background", false);
            #endregion
            
            MyHoldTime.SaveTimeSpan(TagReader, "holdtime");
            
            MyTransition.SaveTransition(TagReader);

            #region Save Controls
            // Each child must implement IPvSavable. One that does not throws InvalidCastException
            // at that point, and the tags already written stay written while the closing frame tag
            // is not.
            foreach (UserControl Control in MyUserControls)
            {
                //Check if this is a IPvSavable
                var Savable = Control as IPvSavable;

                if (!(Control is IPvSavable))
                    throw new InvalidCastException("PvFrameControl:SaveToConfigStream: Saving type of '" +
                                                   Control.GetType() + "'");

                Savable.SaveToConfigStream(TagReader);
            }
            #endregion

            TagReader.SaveTagRoot("frame", false); //all stored!
        }

        ///<summary>
        /// Reads from the current frame to a config file, all values
        ///</summary>
        public void LoadFromConfigStream(TagReaderDataTypes Reader)
        {
            // Children get no designer pane when the frame has no parent.
            DesignerPane MyDesignerPane = MyParent == null ? null : MyParent.paneDesign;

            // Reads until the stream ends, a result is invalid or the closing frame tag appears.
            // Tags may come in any order, and tags not listed in the switch are skipped.
            while (Reader.ReadNextTag())
            {
                // ReSharper disable once InconsistentNaming
                var Results = Reader.Results;
                if (!Results.ResultValid || Results.Tag == "/frame")
                    break;

                switch (Results.Tag)
                {
                    case "background":
                        Reader.LoadDesignerBrush(this, MyBackgroundProperty);
                        break;
                    case "holdtime":
                        MyHoldTime = Reader.LoadTimeSpan();
                        break;
                    case "transition":
                        // The transition is built for the current frame size.
                        MyTransition = TransitionHelper.LoadTransition(MySize, Reader);
                        break;
                    case "textblock":
                        // Each child is constructed with the frame's size before it reads its own
                        // tags, and is appended in file order.
                        PvTextBlockControl TextBlock = new PvTextBlockControl(MyDesignerPane, MySize, IsRendering);
                        TextBlock.LoadFromConfigStream(Reader);
                        MyUserControls.Add(TextBlock);
                        break;
                    case "image":
                        PvImageControl Image = new PvImageControl(MyDesignerPane, MySize);
                        Image.LoadFromConfigStream(Reader);
                        MyUserControls.Add(Image);
                        break;
                    case "movie":
                        PvMovieControl Movie = new PvMovieControl(MyDesignerPane, MySize);
                        Movie.LoadFromConfigStream(Reader);
                        MyUserControls.Add(Movie);
                        break;
                    case "live":
                        // The virtual-pixel flag is set through an initializer after construction
                        // and before loading; the simple text control instead takes it as a
                        // constructor argument.
                        PvLiveDataControl LiveDataControl = new PvLiveDataControl(MyDesignerPane, MySize, IsRendering)
                        {
                            IsVirtualPixel = IsVirtualPixel
                        };
                        LiveDataControl.LoadFromConfigStream(Reader);
                        MyUserControls.Add(LiveDataControl);
                        break;
                    case "scrollingtext":
                        PvScrollingText SCControl = new PvScrollingText(MyDesignerPane, MySize, IsRendering);
                        SCControl.LoadFromConfigStream(Reader);
                        MyUserControls.Add(SCControl);
                        break;
                    case "simple":
                        PvSimpleTextBlockControl STCControl = new PvSimpleTextBlockControl(MyDesignerPane, MySize, IsRendering, IsVirtualPixel);
                        STCControl.LoadFromConfigStream(Reader);
                        MyUserControls.Add(STCControl);
                        break;

                }
            }

        }

        /// <summary>
        /// The parent's size wins; the stored frame size is used only when there is no parent.
        /// </summary>
        public Size MySize
        {
            get
            {
                if (MyParent != null)
                    return MyParent.MySize;
                else
                    return MyFrameSize;
            }
        }

        /// <summary>
        /// Setting true replaces any thumbnail effect with the monochrome shader using white as its
        /// filter colour; setting false removes the effect entirely.
        /// </summary>
        private bool IsMonochrome
        {
            get { return _ismonochrome; }
            set
            {
                _ismonochrome = value;
                if (value)
                {
                    Thumbnail.Effect = new PvPixelShaderMonochrome
                    {
                        FilterColor = Colors.White
                    };
                }
                else
                {
                    Thumbnail.Effect = null;
                }
            }
        }
        /// <summary>
        /// Gates the property-changed notifications below. It starts true and is changed only by
        /// RegisterEvents and UnregisterEvents.
        /// </summary>
        bool RegisteredEvents = true;
        // ReSharper disable once InconsistentNaming
        private bool _ismonochrome;

        /// <summary>
        /// Editor constructor: reads virtual-pixel mode, monochrome mode and the default hold time
        /// from the parent window. The parent's DefaultSlideHoldTime, in seconds, overrides the
        /// 10-second property default.
        /// </summary>
        public PvFrameControl(MainWindow MyParent, Size ParentSize)
        {
            InitializeComponent();

            IsVirtualPixel = MyParent.IsVirtualPixel;

            MyUserControls = new List<IPvUserControl>();

            // All four opening and closing times start at zero, which feeds straight into
            // MyRenderLength.
            OpeningBeginTime = new TimeSpan();
            OpeningDuration = new TimeSpan();
            ClosingBeginTime = new TimeSpan();
            ClosingDuration = new TimeSpan();
            this.MyParent = MyParent;
            MyFrameSize = ParentSize;

            BorderTransistion.MouseEnter += BorderTransistion_MouseEnter;
            BorderTransistion.MouseLeave += BorderTransistion_MouseLeave;

            TransitionButton.Click += TransitionButton_Click;

            if (MyParent != null)
                IsMonochrome = MyParent.IsMonochrome;

            #region Default Hold time
            MyHoldTime = TimeSpan.FromSeconds(MyParent.DefaultSlideHoldTime);
            #endregion
        }

        /// <summary>
        /// Parentless constructor: MySize comes from the given size, the hold time keeps its
        /// 10-second default, and no monochrome effect is applied.
        /// </summary>
        public PvFrameControl(Size MyFrameSize, bool IsVirtualPixel)
        {
            InitializeComponent();
            this.IsVirtualPixel = IsVirtualPixel;

            MyUserControls = new List<IPvUserControl>();


            OpeningBeginTime = new TimeSpan();
            OpeningDuration = new TimeSpan();
            ClosingBeginTime = new TimeSpan();
            ClosingDuration = new TimeSpan();

            this.MyFrameSize = MyFrameSize;

            BorderTransistion.MouseEnter += BorderTransistion_MouseEnter;
            BorderTransistion.MouseLeave += BorderTransistion_MouseLeave;

            TransitionButton.Click += TransitionButton_Click;
        }

        #region Transition Events

        /// <summary>
        /// Hovering the transition icon gives it a white glow; leaving removes the effect again.
        /// </summary>
        void BorderTransistion_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            var Drop = new DropShadowEffect
            {
                RenderingBias = RenderingBias.Performance,
                BlurRadius = 30,
                Color = Colors.White,
                Opacity = .8
            };

            BorderTransistion.Effect = Drop;
        }

        void BorderTransistion_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            BorderTransistion.Effect = null;
        }

        #endregion

        /// <summary>
        /// Calls Closing on every child, whether or not it animates.
        /// </summary>
        public void Close() //used when it has no animation
        {
            foreach (IPvUserControl MyItem in MyUserControls)
                MyItem.Closing(); //notify any animations exiting should be done.
        }
        #region Timing
        public TimeSpan OpeningDuration { get; set; }
        public TimeSpan OpeningBeginTime { get; set; }

        public TimeSpan ClosingDuration { get; set; }
        public TimeSpan ClosingBeginTime { get; set; }
        #region List of all the Length of animations
        /// <summary>
        /// Collects one entry per child that implements IPvAnimatedUserControl and reports
        /// HasAnimation, and skips the rest. BeginTime is read through Value, so an animated child
        /// must have a begin time set.
        /// </summary>
        public List<TimeSpanHelper> GetAnimationsList()
        {
            var MyAnimationList = new List<TimeSpanHelper>();
            foreach(var MyControl in MyUserControls)
            {
                var AnimatedControl = MyControl as IPvAnimatedUserControl;
                if (AnimatedControl == null)
                    continue;

                if (!AnimatedControl.HasAnimation)
                    continue;

                //check and add
                var Helper = new TimeSpanHelper
                {
                    BeginTime = AnimatedControl.BeginTime.Value,
                    Duration = AnimatedControl.Duration,
                    Animated = true
                };
                MyAnimationList.Add(Helper);
            }
            return MyAnimationList;
        }

        /// <summary>
        /// Sends the same offset to every animated child; children that are not animated are
        /// skipped.
        /// </summary>
        public void UpdateTime(TimeSpan Offset)
        {
            foreach (var MyControl in MyUserControls)
            {
                var AnimatedControl = MyControl as IPvAnimatedUserControl;
                if (AnimatedControl != null)
                    AnimatedControl.UpdateTime(Offset);
            }
        }
        #endregion

        #endregion
        private void RegisterEvents()
        {
            RegisteredEvents = true;
        }


        private void UnregisterEvents()
        {
            RegisteredEvents = false;
        }

        #region DependencyProperty OnControlChanged

        #region Static Properties

        /// <summary>
        /// Catch-all bubbling event, raised when a specific change event is left unhandled.
        /// </summary>
        private static readonly RoutedEvent ControlChangedEvent =
            EventManager.RegisterRoutedEvent("OnControlChanged",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(PvFrameControl));
        #endregion

        #region Event Wrapper

        public event RoutedEventHandler OnControlChanged
        {
            add { AddHandler(ControlChangedEvent, value); }
            remove { RemoveHandler(ControlChangedEvent, value); }
        }

        #endregion

        #region Event Trigger
        private void CallPropertyChangedEvent()
        {
            var Event = new RoutedEventArgs(ControlChangedEvent);
            RaiseEvent(Event);
        }
        #endregion

        #endregion


        #region Background

        // ReSharper disable once InconsistentNaming
        public static readonly DependencyProperty MyBackgroundProperty =
            DependencyProperty.Register("MyBackground", typeof (IPvDesignerBrush), typeof (PvFrameControl),
                                        new PropertyMetadata(new PvSolidColorBrush(Brushes.Black),
                                                             OnMyBackgroundPropertyChanged));

        public IPvDesignerBrush MyBackground
        {
            get { return (IPvDesignerBrush) GetValue(MyBackgroundProperty); }
            set { SetValue(MyBackgroundProperty, value); }
        }

        /// <summary>
        /// Calls the CLR event only when it has subscribers and notifications are enabled; unlike
        /// the other properties, no routed event is raised here.
        /// </summary>
        private static void OnMyBackgroundPropertyChanged(DependencyObject DependencyObject,
                                                          DependencyPropertyChangedEventArgs e)
        {
            var MyControl = DependencyObject as PvFrameControl;
            if (MyControl.MyBackgroundPropertyChanged != null && MyControl.RegisteredEvents)
                MyControl.MyBackgroundPropertyChanged(DependencyObject, e);
        }

        public event PropertyChangedCallback MyBackgroundPropertyChanged;

        #endregion

        #region Hold Time

        // ReSharper disable once InconsistentNaming
        public static readonly DependencyProperty MyHoldTimeProperty =
            DependencyProperty.Register("MyHoldTime", typeof(TimeSpan?), typeof(PvFrameControl),
                                        new PropertyMetadata(TimeSpan.FromSeconds(10),
                                                             OnMyHoldTimePropertyChanged));
        /// <summary>
        /// The args for this event are created with the old hold time as their source.
        /// </summary>
        private static readonly RoutedEvent MyHoldTimePropertyChangedEvent =
           EventManager.RegisterRoutedEvent("MyHoldTimePropertyChanged",
               RoutingStrategy.Bubble, typeof(RoutedEventHandler),
               typeof(PvFrameControl));

        public TimeSpan? MyHoldTime
        {
            get { return (TimeSpan?) GetValue(MyHoldTimeProperty); }
            set { SetValue(MyHoldTimeProperty, value); }
        }

        /// <summary>
        /// If a handler of the specific event marks it handled, the general OnControlChanged event
        /// is skipped; otherwise that event follows.
        /// </summary>
        private static void OnMyHoldTimePropertyChanged(DependencyObject DependencyObject,
                                                        DependencyPropertyChangedEventArgs e)
        {
            var MyControl = DependencyObject as PvFrameControl;
            if (MyControl.RegisteredEvents)
            {
                var Event = new RoutedEventArgs(MyHoldTimePropertyChangedEvent, e.OldValue);
                MyControl.RaiseEvent(Event);

                if (!Event.Handled)
                    MyControl.CallPropertyChangedEvent();
            }
        }

        public event RoutedEventHandler MyHoldTimePropertyChanged
        {
            add { AddHandler(MyHoldTimePropertyChangedEvent, value); }
            remove { RemoveHandler(MyHoldTimePropertyChangedEvent, value); }
        }

        #endregion

        #region Name

        public static readonly DependencyProperty MyNameProperty =
            DependencyProperty.Register("MyName", typeof(string), typeof(PvFrameControl),
            new PropertyMetadata("Frame", OnMyNamePropertyChanged));

        private static readonly RoutedEvent MyNamePropertyChangedEvent =
            EventManager.RegisterRoutedEvent("MyNamePropertyChanged",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(PvFrameControl));

        public string MyName
        {
            get { return (string)GetValue(MyNameProperty); }
            set { SetValue(MyNameProperty, value); }
        }

        private static void OnMyNamePropertyChanged(DependencyObject DependencyObject,
                                                      DependencyPropertyChangedEventArgs e)
        {
            var MyControl = DependencyObject as PvFrameControl;

            // Same pattern as the hold time, but the args carry the changed property rather than
            // the old value.
            if (MyControl.RegisteredEvents)
            {
                var Event = new RoutedEventArgs(MyNamePropertyChangedEvent, e.Property);
                MyControl.RaiseEvent(Event);

                if (!Event.Handled)
                    MyControl.CallPropertyChangedEvent();
            }
        }

        public event RoutedEventHandler MyNamePropertyChanged
        {
            add { AddHandler(MyNamePropertyChangedEvent, value); }
            remove { RemoveHandler(MyNamePropertyChangedEvent, value); }
        }

        #endregion

        #region Transitions

        // ReSharper disable once InconsistentNaming
        public static readonly DependencyProperty MyTransitionProperty =
            DependencyProperty.Register("MyTransition", typeof(TransitionHelper), typeof(PvFrameControl),
                                        new PropertyMetadata(new TransitionHelper(), OnMyTransitionPropertyChanged));
        private static readonly RoutedEvent MyTransitionPropertyChangedEvent =
            EventManager.RegisterRoutedEvent("MyTransitionPropertyChanged",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(PvFrameControl));

        public TransitionHelper MyTransition
        {
            get { return (TransitionHelper) GetValue(MyTransitionProperty); }
            set { SetValue(MyTransitionProperty, value); }
        }

        private static void OnMyTransitionPropertyChanged(DependencyObject DependencyObject,
                                                          DependencyPropertyChangedEventArgs e)
        {
            var MyControl = DependencyObject as PvFrameControl;
            // MyTransition must not be set to null, since the icon lookup reads its
            // TransitionType. The icon is refreshed even while notifications are disabled.
            MyControl.BorderTransistion.Background = new ImageBrush(TransitionIcons.GetIcon((e.NewValue as TransitionHelper).TransitionType));

            if (MyControl.RegisteredEvents)
            {
                var Event = new RoutedEventArgs(MyTransitionPropertyChangedEvent, e.Property);
                MyControl.RaiseEvent(Event);

                if (!Event.Handled)
                    MyControl.CallPropertyChangedEvent();
            }
        }

        public event RoutedEventHandler MyTransitionPropertyChanged
        {
            add { AddHandler(MyTransitionPropertyChangedEvent, value); }
            remove { RemoveHandler(MyTransitionPropertyChangedEvent, value); }
        }

        private static readonly RoutedEvent OnTransitionChangeClickEvent =
            EventManager.RegisterRoutedEvent("TransitionChangeClick",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(PvFrameControl));

        public event RoutedEventHandler TransitionChangeClick
        {
            add { AddHandler(OnTransitionChangeClickEvent, value); }
            remove { RemoveHandler(OnTransitionChangeClickEvent, value); }
        }

        /// <summary>
        /// Only announces the click as a bubbling TransitionChangeClick event; ancestors decide
        /// what to do with it.
        /// </summary>
        private void TransitionButton_Click(object sender, RoutedEventArgs e)
        {
            var Event = new RoutedEventArgs(OnTransitionChangeClickEvent);
            RaiseEvent(Event);
        }

        #endregion

        /// <summary>
        /// Makes the icon visible first, then fades its opacity to 1 over 200 ms after a 100 ms
        /// delay, starting from whatever opacity it currently has.
        /// </summary>
        public void ShowTransitions()
        {
            BorderTransistion.Visibility = Visibility.Visible;

            DoubleAnimation Anim = new DoubleAnimation()
            {
                BeginTime = TimeSpan.FromMilliseconds(100),
                To = (double)1,
                Duration = TimeSpan.FromMilliseconds(200)
            };

            BorderTransistion.BeginAnimation(OpacityProperty, Anim);
        }

        /// <summary>
        /// Same as ShowTransitions, but jumps to full opacity at once.
        /// </summary>
        public void ShowTransitions_Fast()
        {
            BorderTransistion.Visibility = Visibility.Visible;

            DoubleAnimation Anim = new DoubleAnimation()
            {
                To = (double)1,
                Duration = TimeSpan.FromMilliseconds(0)
            };

            BorderTransistion.BeginAnimation(OpacityProperty, Anim);
        }

        /// <summary>
        /// Drops the opacity to 0 at once and hides the icon when the animation completes. Because
        /// BeginAnimation replaces the running opacity animation, this also cancels a pending
        /// fade-in.
        /// </summary>
        public void HideTransitions()
        {
            DoubleAnimation Anim = new DoubleAnimation()
            {
                To = (double)0,
                Duration = TimeSpan.FromMilliseconds(0)
            };
            Anim.Completed += (sender, e) =>
            {
                BorderTransistion.Visibility = Visibility.Hidden;
            };

            BorderTransistion.BeginAnimation(OpacityProperty, Anim);
        }
    }
}
