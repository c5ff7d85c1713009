/*
 * A list row showing an animation's title, start time and duration, with a selection marker and an
 * enable checkbox, plus an advanced-options area that opens and closes by animating the row's
 * height and the grid's opacity. The text and flag properties read and write the named XAML
 * elements directly, so they hold no state of their own. The Show and Hide methods only start
 * animations; the row's size and the grid's visibility come from whichever of them ran last.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.Panes.Animation
{
    /// <summary>
    /// Interaction logic for ListBoxAnimationItem.xaml
    /// </summary>
    public partial class ListBoxAnimationItem : UserControl
    {
        public string Title
        {
            get
            {
                return textBlockTitle.Text;
            }
            set
            {
                textBlockTitle.Text = value;
            }
        }
        public string BeginText
        {
            get
            {
                return textBlockBeginTime.Text;
            }
            set
            {
                textBlockBeginTime.Text = value;
            }
        }
        public string DurationText
        {
            get
            {
                return textBlockLength.Text;
            }
            set
            {
                textBlockLength.Text = value;
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed keeps the rectangle's layout space, so toggling selection
        /// never shifts the row's contents.
        /// </summary>
        public bool Selected
        {
            get
            {
                return (rectangleSelected.Visibility == Visibility.Visible);
            }
            set
            {
                rectangleSelected.Visibility = (value) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool AnimationEnabled
        {
            get
            {
                return metroCheck1.IsChecked.Value;
            }
            set
            {
                metroCheck1.IsChecked = value;
            }
        }

        public ListBoxAnimationItem()
        {
            InitializeComponent();
            IsEnabledChanged += ListBoxAnimationItem_IsEnabledChanged;
        }

        /// <summary>
        /// Runs only when IsEnabled changes, not at construction. Disabled rows gray both the
        /// checkbox and its label, and enabled rows turn them back to black.
        /// </summary>
        void ListBoxAnimationItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsEnabled)
            {
                metroCheck1.Foreground = Brushes.Black;
                textBlockEnabled.Foreground = Brushes.Black;
            }
            else
            {
                metroCheck1.Foreground = Brushes.Gray;
                textBlockEnabled.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Expands the row to 56 and fades the advanced grid in over 300 ms. An AccelerationRatio
        /// of 0.9 makes the height change start slowly and finish fast. Starting a new animation on
        /// the same property replaces the running one, so calling Hide partway through continues
        /// from the current animated height.
        /// </summary>
        public void ShowAdvanceSettings()
        {
            DoubleAnimation shrink = new DoubleAnimation();
            shrink.Duration = TimeSpan.FromMilliseconds(300);
            shrink.AccelerationRatio = 0.9;
            shrink.To = 56;
            // Once finished, the animation keeps holding Height at 56, so a later plain assignment
            // to Height has no visible effect until another animation replaces it.
            this.BeginAnimation(FrameworkElement.HeightProperty, shrink);
            DoubleAnimation display = new DoubleAnimation();
            display.Duration = TimeSpan.FromMilliseconds(300);
            display.To = 1;
            gridAdvanceOptions.BeginAnimation(Grid.OpacityProperty, display);
        }
        /// <summary>
        /// Same end state as ShowAdvanceSettings, but with zero durations, so height 56 and opacity
        /// 1 apply at once without visible motion.
        /// </summary>
        public void ShowAdvanceSettingsFast()
        {
            DoubleAnimation shrink = new DoubleAnimation();
            shrink.Duration = TimeSpan.FromMilliseconds(000);
            shrink.AccelerationRatio = 0.9;
            shrink.To = 56;
            this.BeginAnimation(FrameworkElement.HeightProperty, shrink);
            DoubleAnimation display = new DoubleAnimation();
            display.Duration = TimeSpan.FromMilliseconds(000);
            display.To = 1;
            gridAdvanceOptions.BeginAnimation(Grid.OpacityProperty, display);
        }

        /// <summary>
        /// Reverses ShowAdvanceSettings: height goes back to 28, half the expanded 56, and the
        /// advanced grid fades to opacity 0 over the same 300 ms.
        /// </summary>
        public void HideAdvanceSettings()
        {
            DoubleAnimation shrink = new DoubleAnimation();
            shrink.Duration = TimeSpan.FromMilliseconds(300);
            shrink.AccelerationRatio = 0.9;
            shrink.To = 28;
            this.BeginAnimation(FrameworkElement.HeightProperty, shrink);
            DoubleAnimation display = new DoubleAnimation();
            display.Duration = TimeSpan.FromMilliseconds(300);
            display.To = 0;
            gridAdvanceOptions.BeginAnimation(Grid.OpacityProperty, display);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
