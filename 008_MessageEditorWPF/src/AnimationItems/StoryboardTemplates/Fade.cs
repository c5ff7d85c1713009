/*
 * Opacity fade-in template that derives straight from StoryboardTemplate, so it registers its own
 * speed dependency property and speed combo box, with no easing. The constructor sets the target
 * control and parent size and adds the combo box. A speed change rebuilds the single opacity
 * animation once the control has loaded, then raises change events. Only speed is saved and
 * loaded.
 */
using FileInterface;
using MessageEditor_WPF.DesignItems;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    public class Fade : StoryboardTemplate
    {
        /// <summary>
        /// Icon, title and description shown for this template, copied into the panel's properties
        /// by the constructor.
        /// </summary>
        public static string THUMBNAIL_SOURCE = "pack://application:,,,/MessageEditor;component/Artwork/AnimationIcons/Fade(End).png";
        public static string TITLE = "Fade";
        public static string DESCRIPTION = "Fades a layer onto the slide.";

        /// <summary>
        /// The one animation currently in MyStoryboard, or null after ClearAnimation.
        /// </summary>
        DoubleAnimation mover1;

        /// <summary>
        /// InitializeStoryboardTemplate runs before anything else is set; the animation itself is
        /// not built here.
        /// </summary>
        public Fade(IPvUserControl selectedControl, Size ParentSize)
        {
            InitializeStoryboardTemplate(selectedControl);
            /* Hook-In Your Parameters Here */
            MyUserControl = selectedControl;
            MyParentSize = ParentSize;

            RegisterControls();

            /* Configure Panel Icon */
            ThumbnailSource = THUMBNAIL_SOURCE;

            /* Configure Panel Lable */
            Title = TITLE;

            /* Configure Panel Description */
            Description = DESCRIPTION;

            /* Set Edit Mode to TRUE */
            IsEditable = true;

            /* Set Panel to Enabled for Animations */
            IsEnabled = true;
        }

        /// <summary>
        /// Emptying MyStoryboard.Children before CreateAnimation keeps old and new animations from
        /// both running.
        /// </summary>
        protected override void ClearAnimation()
        {
            mover1 = null;
            MyStoryboard.Children.Clear();
        }

        /// <summary>
        /// Duration comes from the speed's numeric index, e.g. Normal passes 1 to
        /// GetSpeedFromIndex; opacity runs from 0 to 1 with no acceleration or deceleration ratio
        /// set.
        /// </summary>
        protected override void CreateAnimation()
        {
            /* Define our Game Objects Storyboard Animations */
            mover1 = new DoubleAnimation()
            {
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed),
                From = 0,
                To = 1
            };
            

            /* Add Storyboards to Story Host */
            Storyboard.SetTarget(mover1, MyUserControl as UserControl);
            // Targets the control's own Opacity, so no render transform is required.
            Storyboard.SetTargetProperty(mover1, new PropertyPath("Opacity"));
            MyStoryboard.Children.Add(mover1);
        }

        #region SaveLoad
        /// <summary>
        /// Writes only type and speed; there is no easing tag for this template.
        /// </summary>
        public override void SaveToConfigStream(TagReader Reader)
        {
            Reader.SaveTagRoot("storyboardtemplate", true);
            Reader.SaveTag("type", typeof(Fade).Name);
            Reader.SaveTag("speed", MySpeed.ToString());
            Reader.SaveTagRoot("storyboardtemplate", false);
        }
        /// <summary>
        /// Reads until the closing tag; any tag except speed, including easing, throws
        /// NotImplementedException.
        /// </summary>
        protected override void LoadStoryboardFromConfigStream(TagReaderDataTypes Reader)
        {
            while (Reader.ReadNextTag())
            {
                switch (Reader.Results.Tag)
                {
                    case "/storyboardtemplate":
                        return;
                    case "speed":
                        string speed = Reader.Results.StringResult;
                        // Parses the saved enum name, e.g. "Slow" gives 0; an unknown name makes
                        // Enum.Parse throw.
                        object tSpeed = Enum.Parse(typeof(StoryboardConfigurationSpeeds), Reader.Results.StringResult);
                        MySpeed = (StoryboardConfigurationSpeeds)tSpeed;
                        break;
                    default:
                        throw new NotImplementedException("ERROR LOADING - [StoryboardTemplate-" + typeof(Fade).Name + "]: Developer has not implemented definition for tag '" + Reader.Results.Tag + "'");
                }
            }
        }
        #endregion

        #region Dependency Properties

        #region MySpeed DP
        /// <summary>
        /// Registered with Fade as owner, independent of the property of the same name on
        /// DirectionStoryboardTemplate; defaults to Normal.
        /// </summary>
        public static readonly DependencyProperty MySpeedProperty = DependencyProperty.Register("MySpeed", typeof(StoryboardConfigurationSpeeds), typeof(Fade), new PropertyMetadata(StoryboardConfigurationSpeeds.Normal, new PropertyChangedCallback(OnMySpeedPropertyChanged)));

        public StoryboardConfigurationSpeeds MySpeed
        {
            get { return (StoryboardConfigurationSpeeds)GetValue(MySpeedProperty); }
            set { SetValue(MySpeedProperty, value); }
        }

        private static void OnMySpeedPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Fade Panel = DependencyObject as Fade;
            StoryboardConfigurationSpeeds NewValue = (StoryboardConfigurationSpeeds)e.NewValue;

            // Rebuild only after the control has loaded; ClearAnimation must come first or the
            // storyboard would hold two opacity animations.
            if ((Panel.MyUserControl != null) && Panel.MyUserControl.PvUserControlLoaded)
            {
                Panel.ClearAnimation();
                Panel.CreateAnimation();
            }

            // A handler that sets Handled stops the generic CallPropertyChangedEvent; nothing is
            // raised while RegisteredEvents is false.
            if (Panel.RegisteredEvents)
            {
                RoutedEventArgs args = new RoutedEventArgs();
                if (Panel.MySpeedPropertyChanged != null)
                {
                    Panel.MySpeedPropertyChanged(Panel, args);
                }

                if (!args.Handled)
                {
                    Panel.CallPropertyChangedEvent(Fade.MySpeedProperty);
                }
            }
        }

        public event RoutedEventHandler MySpeedPropertyChanged;
        #endregion

        #endregion

        #region Control Events
        protected void RegisterControls()
        {
            ComboBox x = StoryboardConfigurationControls.CreateSpeedComboBox();
            x.Loaded += speed_Loaded;
            x.Unloaded += speed_Unloaded;
            ConfiuragtionControls.Add(x);
        }
        /// <summary>
        /// Selects the current speed before subscribing, so the initial selection does not write
        /// back; Unloaded removes the handler so reloading does not attach it twice.
        /// </summary>
        private void speed_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SelectedIndex = (int)MySpeed;
            (sender as ComboBox).SelectionChanged += speed_SelectionChanged;
        }
        private void speed_Unloaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SelectionChanged -= speed_SelectionChanged;
        }
        private void speed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox ComboBox = sender as ComboBox;
            // Index -1 has no matching speed, so it throws rather than casting.
            if (ComboBox.SelectedIndex == -1)
            {
                /* NOT SUPPORTED ERROR: 3301 */
                throw new NotSupportedException("You have performed an action which does not follow internal logic. Please report to the developers as ERROR: 3301");
            }

            // Index converts directly, e.g. 2 becomes Fast.
            this.MySpeed = (StoryboardConfigurationSpeeds)ComboBox.SelectedIndex;
        }
        #endregion
    }
}
