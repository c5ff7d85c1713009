/*
 * Animation template that drops a layer in from above with a bouncing ease while it also slides in
 * from the right. Both moves run over the time chosen by the single speed setting. CreateAnimation
 * builds them from the control's current location and size and the parent width, and they are
 * rebuilt when those values or the speed change. The speed is exposed through a combo box from
 * StoryboardConfigurationControls and is written to and read from the config stream by its enum
 * name.
 */
using System;
using System.Windows;
using MessageEditor_WPF.DesignItems;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    public class Bounce : StoryboardTemplate
    {
        public static String THUMBNAIL_SOURCE = @"pack://application:,,,/MessageEditor;component/Artwork/AnimationIcons/Down.png";
        public static String TITLE = "Bounce";
        public static String DESCRIPTION = "Bounces a layer onto the slide.";

        /// <summary>
        /// InitializeStoryboardTemplate must come first. Setting MyParentSize can call
        /// CreateAnimation, which needs the storyboard, and RegisterControls adds to the settings
        /// list it creates.
        /// </summary>
        public Bounce(IPvUserControl selectedControl, Size ParentSize)
        {
            InitializeStoryboardTemplate(selectedControl);
            MyUserControl = selectedControl;
            MyParentSize = ParentSize;

            RegisterControls();


            ThumbnailSource = THUMBNAIL_SOURCE;
            Title = TITLE;
            Description = DESCRIPTION;


            IsEditable = true;
            IsEnabled = true;
        }


        protected override void ClearAnimation()
        {
            mover1 = null;
            mover2 = null;

            this.MyStoryboard.Children.Clear();
        }
        /// <summary>
        /// The vertical offset starts at -(Y + Height), so the layer's bottom edge sits at the
        /// parent's top. For example, Y = 50 and Height = 100 give From = -150, putting the top at
        /// -100 and the bottom at 0. The horizontal offset starts at the parent width minus X: 800
        /// - 100 = 700 places the left edge on the parent's right edge. Both end at 0, the layer's
        /// own position.
        /// </summary>
        protected override void CreateAnimation() 
        {

            mover1 = new DoubleAnimation()
            {
                From = 0 - (MyUserControl.MyLocation.Y + MyUserControl.MySize.Height),
                To = 0,
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed)
            };

            mover2 = new DoubleAnimation()
            {
                From = MyParentSize.Width - MyUserControl.MyLocation.X,
                To = 0,
                DecelerationRatio = 1,
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed)
            };

            // Three bounces with bounciness 2 apply to the vertical move only; the horizontal move
            // instead decelerates over its whole duration.
            mover1.EasingFunction = new BounceEase()
            {
                Bounces = 3,
                Bounciness = 2
            };
            
            // Both moves target X and Y on the first child of the control's RenderTransform. That
            // transform must therefore be a group whose first child has X and Y properties, such
            // as a TranslateTransform.
            Storyboard.SetTarget(mover1, MyUserControl as System.Windows.Controls.UserControl);
            Storyboard.SetTargetProperty(mover1, new PropertyPath("RenderTransform.Children[0].Y", new object[] { }));

            Storyboard.SetTarget(mover2, MyUserControl as System.Windows.Controls.UserControl);
            Storyboard.SetTargetProperty(mover2, new PropertyPath("RenderTransform.Children[0].X", new object[] { }));

            this.MyStoryboard.Children.Add(mover1);
            this.MyStoryboard.Children.Add(mover2);
        }
        private DoubleAnimation mover1, mover2;


        /// <summary>
        /// The type tag carries the class name that LoadFromConfigStream turns back into this
        /// class, and the speed is written as its enum name.
        /// </summary>
        public override void SaveToConfigStream(FileInterface.TagReader Reader)
        {
            Reader.SaveTagRoot("storyboardtemplate", true);

            Reader.SaveTag("type", (typeof(Bounce).Name));
            Reader.SaveTag("speed", MySpeed.ToString());

            Reader.SaveTagRoot("storyboardtemplate", false);
        }
        /// <summary>
        /// The base has already consumed the 'type' tag, so this reads on until the closing tag.
        /// Setting MySpeed here goes through its change callback and rebuilds if the control is
        /// loaded. Any tag other than speed or the close throws, and the base wraps that exception.
        /// </summary>
        protected override void LoadStoryboardFromConfigStream(FileInterface.TagReaderDataTypes Reader)
        {
            while (Reader.ReadNextTag())
            {
                switch (Reader.Results.Tag)
                {
                    case "/storyboardtemplate":
                        {
                            return;
                        }

                    case "speed":
                        {
                            String GradientDirectionS = Reader.Results.StringResult;
                            // Enum.Parse takes the name written by SaveToConfigStream; a name that
                            // is not in the enum throws.
                            Object GradientDirectionO = Enum.Parse(typeof(StoryboardConfigurationSpeeds), Reader.Results.StringResult);
                            this.MySpeed = (StoryboardConfigurationSpeeds)GradientDirectionO;
                            break;
                        }

                    default:
                        {
                            throw new NotImplementedException("ERROR LOADING - [StoryboardTemplate-" + typeof(Bounce).Name + "]: Developer has not implemented definition for tag '" + Reader.Results.Tag + "'");
                        }
                }
            }
        }

        #region Storyboard Properties
        public StoryboardConfigurationSpeeds MySpeed
        {
            get { return (StoryboardConfigurationSpeeds)GetValue(MySpeedProperty); }
            set { SetValue(MySpeedProperty, value); }
        }
        /// <summary>
        /// Defaults to Normal. The casts to and from int here and in the combo handlers assume the
        /// enum's values match the speed combo's item indices.
        /// </summary>
        public static readonly DependencyProperty MySpeedProperty = DependencyProperty.Register("MySpeed", typeof(StoryboardConfigurationSpeeds), typeof(Bounce),
            new PropertyMetadata(StoryboardConfigurationSpeeds.Normal, OnMySpeedPropertyChanged));
        /// <summary>
        /// Follows the same pattern as the parent size callback: rebuild if loaded, then raise
        /// MySpeedPropertyChanged and, if unhandled, MyPropertyChanged with MySpeedProperty as
        /// source.
        /// </summary>
        private static void OnMySpeedPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Bounce obj = DependencyObject as Bounce;
            StoryboardConfigurationSpeeds currentProperty = (StoryboardConfigurationSpeeds)e.NewValue;

            if (obj.MyUserControl != null && obj.MyUserControl.PvUserControlLoaded)
            {
                obj.ClearAnimation();
                obj.CreateAnimation();

            }

            if (obj.RegisteredEvents)
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs();
                if (obj.MySpeedPropertyChanged != null)
                {
                    obj.MySpeedPropertyChanged(obj, newEventArgs);
                }

                if (newEventArgs.Handled == false)
                {
                    obj.CallPropertyChangedEvent(MySpeedProperty);
                }
            }
        }
        public event RoutedEventHandler MySpeedPropertyChanged;
        #endregion


        protected void RegisterControls()
        {
            {
                ComboBox tr = StoryboardConfigurationControls.CreateSpeedComboBox();
                tr.Loaded += new RoutedEventHandler(speed_Loaded);
                tr.Unloaded += new RoutedEventHandler(speed_Unloaded);
                this.ConfiuragtionControls.Add(tr);
            }
        }

        /// <summary>
        /// Syncs the combo to the current speed before subscribing to SelectionChanged, so this
        /// first selection is not written back as a change. Unloaded removes the handler so a
        /// reloaded combo does not subscribe twice.
        /// </summary>
        void speed_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            combo.SelectedIndex = ((Int32)this.MySpeed);
            combo.SelectionChanged += new SelectionChangedEventHandler(speed_SelectionChanged);
        }
        void speed_Unloaded(object sender, RoutedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            combo.SelectionChanged -= new SelectionChangedEventHandler(speed_SelectionChanged);
        }
        /// <summary>
        /// An empty selection has no speed to map to, so it throws.
        /// </summary>
        void speed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo.SelectedIndex == -1)
            {
                throw new NotSupportedException("You have performed an action which does not follow internal logic. Please report to the developers as ERROR: 3301");
            }


            this.MySpeed = (StoryboardConfigurationSpeeds)combo.SelectedIndex;
        }
    }
}
