/*
 * Shared base for the directional slide-in templates, adding speed and easing settings to
 * StoryboardTemplate. Both settings are WPF dependency properties. Their change callbacks rebuild
 * the subclass's animation through ClearAnimation then CreateAnimation once the target control has
 * loaded. They then raise a per-property event and, unless a handler marks it handled,
 * CallPropertyChangedEvent. RegisterControls adds two combo boxes whose selected index is cast
 * straight to and from the enum values, and the settings round-trip as tags between
 * SaveToConfigStream and LoadStoryboardFromConfigStream.
 */
using FileInterface;
using MessageEditor_WPF.DesignItems;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    /// <summary>
    /// The subclasses shown override only MyRealType, CreateAnimation and ClearAnimation, and call
    /// RegisterControls from their constructors.
    /// </summary>
    public abstract class DirectionStoryboardTemplate : StoryboardTemplate
    {
        /// <summary>
        /// Concrete template type; its Name is written as the saved type tag and appears in load
        /// error messages.
        /// </summary>
        protected abstract Type MyRealType { get; }

        #region SaveLoad
        /// <summary>
        /// Writes type, speed and easing between an opening and a closing storyboardtemplate root;
        /// speed and easing are saved as enum names such as Fast or None.
        /// </summary>
        public override void SaveToConfigStream(TagReader Reader)
        {
            Reader.SaveTagRoot("storyboardtemplate", true);
            Reader.SaveTag("type", MyRealType.Name);
            Reader.SaveTag("speed", MySpeed.ToString());
            Reader.SaveTag("easing", MyEasing.ToString());
            Reader.SaveTagRoot("storyboardtemplate", false);
        }
        /// <summary>
        /// Reads tags until the closing storyboardtemplate tag or the end of input; any tag other
        /// than speed or easing throws.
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
                        // Enum.Parse takes the name SaveToConfigStream wrote, e.g. "Fast" gives
                        // Fast (2), and throws on an unknown name; assigning MySpeed then fires
                        // its change callback.
                        object tSpeed = Enum.Parse(typeof(StoryboardConfigurationSpeeds), Reader.Results.StringResult);
                        MySpeed = (StoryboardConfigurationSpeeds)tSpeed;
                        break;
                    case "easing":
                        MyEasing = (StoryboardConfigurationEasing)Enum.Parse(typeof(StoryboardConfigurationEasing), Reader.Results.StringResult);
                        break;
                    default:
                        throw new NotImplementedException("ERROR LOADING - [StoryboardTemplate-" + MyRealType.Name + "]: Developer has not implemented definition for tag '" + Reader.Results.Tag + "'");
                }
            }
        }
        #endregion

        #region Dependency Properties

        #region MySpeed DP
        /// <summary>
        /// Defaults to Normal (index 1); the callback runs whenever the effective value changes.
        /// </summary>
        public static readonly DependencyProperty MySpeedProperty = DependencyProperty.Register("MySpeed", typeof(StoryboardConfigurationSpeeds), typeof(DirectionStoryboardTemplate), new PropertyMetadata(StoryboardConfigurationSpeeds.Normal, new PropertyChangedCallback(OnMySpeedPropertyChanged)));

        public StoryboardConfigurationSpeeds MySpeed
        {
            get { return (StoryboardConfigurationSpeeds)GetValue(MySpeedProperty); }
            set { SetValue(MySpeedProperty, value); }
        }

        private static void OnMySpeedPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            DirectionStoryboardTemplate Panel = DependencyObject as DirectionStoryboardTemplate;
            StoryboardConfigurationSpeeds NewValue = (StoryboardConfigurationSpeeds)e.NewValue;

            // Rebuilding waits until the control is loaded because the subclasses' CreateAnimation
            // reads its location and size; ClearAnimation runs first so the storyboard holds only
            // the new animation.
            if ((Panel.MyUserControl != null) && Panel.MyUserControl.PvUserControlLoaded)
            {
                Panel.ClearAnimation();
                Panel.CreateAnimation();
            }

            // Events go out only while RegisteredEvents is set; a MySpeedPropertyChanged handler
            // that sets Handled suppresses the generic CallPropertyChangedEvent.
            if (Panel.RegisteredEvents)
            {
                RoutedEventArgs args = new RoutedEventArgs();
                if (Panel.MySpeedPropertyChanged != null)
                {
                    Panel.MySpeedPropertyChanged(Panel, args);
                }

                if (!args.Handled)
                {
                    Panel.CallPropertyChangedEvent(DirectionStoryboardTemplate.MySpeedProperty);
                }
            }
        }

        public event RoutedEventHandler MySpeedPropertyChanged;
        #endregion

        #region MyEasing DP
        /// <summary>
        /// Defaults to None, value 2, which is also the combo box index selected for it.
        /// </summary>
        public static readonly DependencyProperty MyEasingProperty = DependencyProperty.Register("MyEasing", typeof(StoryboardConfigurationEasing), typeof(DirectionStoryboardTemplate), new PropertyMetadata(StoryboardConfigurationEasing.None, new PropertyChangedCallback(OnMyEasingPropertyChanged)));

        public StoryboardConfigurationEasing MyEasing
        {
            get { return (StoryboardConfigurationEasing)GetValue(MyEasingProperty); }
            set { SetValue(MyEasingProperty, value); }
        }

        private static void OnMyEasingPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            DirectionStoryboardTemplate Panel = DependencyObject as DirectionStoryboardTemplate;
            StoryboardConfigurationEasing NewValue = (StoryboardConfigurationEasing)e.NewValue;

            // Same rebuild-then-notify sequence as the speed callback, so easing changes reach the
            // storyboard the same way.
            if ((Panel.MyUserControl != null) && Panel.MyUserControl.PvUserControlLoaded)
            {
                Panel.ClearAnimation();
                Panel.CreateAnimation();
            }

            if (Panel.RegisteredEvents)
            {
                RoutedEventArgs args = new RoutedEventArgs();
                if (Panel.MyEasingPropertyChanged != null)
                {
                    Panel.MyEasingPropertyChanged(Panel, args);
                }

                if (!args.Handled)
                {
                    Panel.CallPropertyChangedEvent(DirectionStoryboardTemplate.MyEasingProperty);
                }
            }
        }

        public event RoutedEventHandler MyEasingPropertyChanged;
        #endregion

        #endregion

        #region Control Events
        /// <summary>
        /// Builds the speed and easing combo boxes and adds them to ConfiuragtionControls; subclass
        /// constructors call it after InitializeStoryboardTemplate.
        /// </summary>
        protected void RegisterControls()
        {
            ComboBox x = StoryboardConfigurationControls.CreateSpeedComboBox();
            x.Loaded += speed_Loaded;
            x.Unloaded += speed_Unloaded;
            ConfiuragtionControls.Add(x);

            ComboBox y = StoryboardConfigurationControls.CreateEasingComboBox();
            y.Loaded += easing_Loaded;
            y.Unloaded += easing_Unloaded;
            ConfiuragtionControls.Add(y);
        }
        /// <summary>
        /// Selects the current speed before subscribing to SelectionChanged, so this initial
        /// selection is not written back into MySpeed; Unloaded detaches the handler so a later
        /// Loaded does not subscribe twice.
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
            // Index -1 means nothing is selected and has no enum value, so it is rejected.
            if (ComboBox.SelectedIndex == -1)
            {
                /* NOT SUPPORTED ERROR: 3301 */
                throw new NotSupportedException("You have performed an action which does not follow internal logic. Please report to the developers as ERROR: 3301");
            }

            // The index converts directly to the enum, e.g. index 3 becomes Extreme.
            this.MySpeed = (StoryboardConfigurationSpeeds)ComboBox.SelectedIndex;
        }
        private void easing_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SelectedIndex = (int)MyEasing;
            (sender as ComboBox).SelectionChanged += easing_SelectionChanged;
        }
        private void easing_Unloaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SelectionChanged -= easing_SelectionChanged;
        }
        private void easing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox ComboBox = sender as ComboBox;
            if (ComboBox.SelectedIndex == -1)
            {
                /* NOT SUPPORTED ERROR: 3301 */
                throw new NotSupportedException("You have performed an action which does not follow internal logic. Please report to the developers as ERROR: 3301");
            }

            // Same direct mapping, e.g. index 0 becomes ExtremeAcceleration.
            this.MyEasing = (StoryboardConfigurationEasing)ComboBox.SelectedIndex;
        }
        #endregion
    }
}
