/*
 * Zoom-in template that scales the control from nothing to full size on both axes. It derives
 * straight from StoryboardTemplate, with its own speed property and combo box and no easing. A
 * speed change rebuilds the two scale animations once the control has loaded, then raises change
 * events. Only the speed is saved and loaded.
 */
using FileInterface;
using MessageEditor_WPF.DesignItems;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    public class ZoomIn : StoryboardTemplate
    {
        /// <summary>
        /// Icon, title and description copied into the panel by the constructor.
        /// </summary>
        public static string THUMBNAIL_SOURCE = "pack://application:,,,/MessageEditor;component/Artwork/AnimationIcons/Down.png";
        public static string TITLE = "Zoom In";
        public static string DESCRIPTION = "Zooms into a layer.";

        /// <summary>
        /// The two animations currently in MyStoryboard, both null after ClearAnimation.
        /// </summary>
        DoubleAnimation mover1;
        DoubleAnimation mover2;

        /// <summary>
        /// Runs InitializeStoryboardTemplate first, then stores the target and parent size and adds
        /// the speed combo box; no animation is built here.
        /// </summary>
        public ZoomIn(IPvUserControl selectedControl, Size ParentSize)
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
        /// Both fields and the storyboard children are cleared so a rebuild does not leave four
        /// scale animations.
        /// </summary>
        protected override void ClearAnimation()
        {
            mover1 = null;
            mover2 = null;
            MyStoryboard.Children.Clear();
        }

        /// <summary>
        /// Both animations share one duration from the speed index, e.g. Fast passes 2, and run
        /// from scale 0 to 1, so the two axes grow together with no easing.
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
            mover2 = new DoubleAnimation()
            {
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed),
                From = 0,
                To = 1
            };

            /* Add Storyboards to Story Host */
            Storyboard.SetTarget(mover1, MyUserControl as UserControl);
            // The second child of the control's RenderTransform must expose ScaleX and ScaleY,
            // such as a ScaleTransform in a TransformGroup; the first child is the one the move
            // templates translate.
            Storyboard.SetTargetProperty(mover1, new PropertyPath("RenderTransform.Children[1].ScaleY"));
            Storyboard.SetTarget(mover2, MyUserControl as UserControl);
            Storyboard.SetTargetProperty(mover2, new PropertyPath("RenderTransform.Children[1].ScaleX"));
            MyStoryboard.Children.Add(mover1);
            MyStoryboard.Children.Add(mover2);
        }

        #region SaveLoad
        /// <summary>
        /// Writes only type and speed; no easing tag exists for this template.
        /// </summary>
        public override void SaveToConfigStream(TagReader Reader)
        {
            Reader.SaveTagRoot("storyboardtemplate", true);
            Reader.SaveTag("type", typeof(ZoomIn).Name);
            Reader.SaveTag("speed", MySpeed.ToString());
            Reader.SaveTagRoot("storyboardtemplate", false);
        }
        /// <summary>
        /// Reads until the closing tag; any tag other than speed throws, naming ZoomIn in the
        /// message.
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
                        // Turns the saved name back into the enum, e.g. "Extreme" gives 3;
                        // Enum.Parse throws on an unknown name.
                        object tSpeed = Enum.Parse(typeof(StoryboardConfigurationSpeeds), Reader.Results.StringResult);
                        MySpeed = (StoryboardConfigurationSpeeds)tSpeed;
                        break;
                    default:
                        throw new NotImplementedException("ERROR LOADING - [StoryboardTemplate-" + typeof(ZoomIn).Name + "]: Developer has not implemented definition for tag '" + Reader.Results.Tag + "'");
                }
            }
        }
        #endregion

        #region Dependency Properties

        #region MySpeed DP
        /// <summary>
        /// Owned by ZoomIn alone and separate from the other templates' speed properties; defaults
        /// to Normal.
        /// </summary>
        public static readonly DependencyProperty MySpeedProperty = DependencyProperty.Register("MySpeed", typeof(StoryboardConfigurationSpeeds), typeof(ZoomIn), new PropertyMetadata(StoryboardConfigurationSpeeds.Normal, new PropertyChangedCallback(OnMySpeedPropertyChanged)));

        public StoryboardConfigurationSpeeds MySpeed
        {
            get { return (StoryboardConfigurationSpeeds)GetValue(MySpeedProperty); }
            set { SetValue(MySpeedProperty, value); }
        }

        private static void OnMySpeedPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ZoomIn Panel = DependencyObject as ZoomIn;
            StoryboardConfigurationSpeeds NewValue = (StoryboardConfigurationSpeeds)e.NewValue;

            // Rebuild waits for a loaded control, and ClearAnimation runs first so only the new
            // pair remains.
            if ((Panel.MyUserControl != null) && Panel.MyUserControl.PvUserControlLoaded)
            {
                Panel.ClearAnimation();
                Panel.CreateAnimation();
            }

            // Nothing is raised while RegisteredEvents is false; a handler setting Handled
            // suppresses CallPropertyChangedEvent.
            if (Panel.RegisteredEvents)
            {
                RoutedEventArgs args = new RoutedEventArgs();
                if (Panel.MySpeedPropertyChanged != null)
                {
                    Panel.MySpeedPropertyChanged(Panel, args);
                }

                if (!args.Handled)
                {
                    Panel.CallPropertyChangedEvent(ZoomIn.MySpeedProperty);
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
        /// Sets the selection before subscribing, so loading the combo box does not write MySpeed
        /// back; Unloaded detaches so a reload does not attach twice.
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
            // Index -1 has no speed value, so it throws instead of casting.
            if (ComboBox.SelectedIndex == -1)
            {
                /* NOT SUPPORTED ERROR: 3301 */
                throw new NotSupportedException("You have performed an action which does not follow internal logic. Please report to the developers as ERROR: 3301");
            }

            // Index converts directly, e.g. 0 becomes Slow.
            this.MySpeed = (StoryboardConfigurationSpeeds)ComboBox.SelectedIndex;
        }
        #endregion
    }
}
