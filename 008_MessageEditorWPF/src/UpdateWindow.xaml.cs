/*
 * Shows an update's progress in a window that its owner drives by setting dependency properties.
 * Each property's change callback writes a formatted string or value into one named control from
 * the XAML. The owner reports the outcome through Finished or Failed, and listens for the Canceled
 * and RetryUpdate routed events that the buttons raise. Two flags, _safeclose and _failed, decide
 * whether the window may close and whether Cancel closes it at once; the button handlers and
 * CancelOrSafeClose read and set them. Loading starts a repeating sweep animation and unloading
 * stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace MessageEditor_WPF
{
    public partial class UpdateWindow : Window
    {
        /// <summary>
        /// Each property below pairs a registration with a static callback. WPF calls the callback
        /// only when the value actually changes, not for the registered default, so the text blocks
        /// keep their XAML content until the first real change.
        /// </summary>
        public static readonly DependencyProperty CurrentActionProperty = DependencyProperty.Register("CurrentAction",
                                                                                    typeof(string),
                                                                                    typeof(UpdateWindow),
                                                                                    new PropertyMetadata("Current Action:",
                                                                                        new PropertyChangedCallback(OnCurrentActionPropertyChanged)));
        [Category("Common")]
        public string CurrentAction
        {
            get { return (string)GetValue(CurrentActionProperty); }
            set { SetValue(CurrentActionProperty, value); }
        }

        private static void OnCurrentActionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for UpdateWindow, so the cast holds; the new value
            // goes into the label as it is.
            UpdateWindow state = sender as UpdateWindow;
            string value = (string)e.NewValue;
            state.TextBlockCurrentAction.Text = value;
        }

        public static readonly DependencyProperty CurrentActionDescriptionProperty = DependencyProperty.Register("CurrentActionDescription",
                                                                            typeof(string),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata("",
                                                                                new PropertyChangedCallback(OnCurrentActionDescriptionPropertyChanged)));
        [Category("Common")]
        public string CurrentActionDescription
        {
            get { return (string)GetValue(CurrentActionDescriptionProperty); }
            set { SetValue(CurrentActionDescriptionProperty, value); }
        }

        private static void OnCurrentActionDescriptionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            string value = (string)e.NewValue;
            state.TextBlockCurrentActionDescription.Text = value;
        }

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status",
                                                                            typeof(string),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata("Waiting on update...",
                                                                                new PropertyChangedCallback(OnStatusPropertyChanged)));
        [Category("Common")]
        public string Status
        {
            get { return (string)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        private static void OnStatusPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            string value = (string)e.NewValue;
            state.StatusTextDescription.Text = value;
        }


        public static readonly DependencyProperty DownloadProperty = DependencyProperty.Register("Download",
                                                                            typeof(int?),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata(null,
                                                                                new PropertyChangedCallback(OnDownloadPropertyChanged)));
        [Category("Common")]
        public int? Download
        {
            get { return (int?)GetValue(DownloadProperty); }
            set { SetValue(DownloadProperty, value); }
        }

        private static void OnDownloadPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            int? value = (int?)e.NewValue;
            // A null value shows "D: n/a" and 512 shows "D: 512KB/s". The number is printed as
            // given, with no unit conversion.
            if (value != null)
                state.TextBlockDownloadRate.Text = "D: " + (int)value + "KB/s";
            else
                state.TextBlockDownloadRate.Text = "D: n/a";
        }

        public static readonly DependencyProperty UploadProperty = DependencyProperty.Register("Upload",
                                                                            typeof(int?),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata(null,
                                                                                new PropertyChangedCallback(OnUploadPropertyChanged)));
        [Category("Common")]
        public int? Upload
        {
            get { return (int?)GetValue(UploadProperty); }
            set { SetValue(UploadProperty, value); }
        }

        private static void OnUploadPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            int? value = (int?)e.NewValue;
            // Same as the download callback: null gives "U: n/a" and 64 gives "U: 64KB/s".
            if (value != null)
                state.TextBlockUploadRate.Text = "U: " + (int)value + "KB/s";
            else
                state.TextBlockUploadRate.Text = "U: n/a";
        }

        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress",
                                                                            typeof(double),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata((double)0,
                                                                                new PropertyChangedCallback(OnProgressPropertyChanged)));
        [Category("Common")]
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        private static void OnProgressPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            double value = (double)e.NewValue;

            // The value is passed to the progress bar unchanged, so it is read against whatever
            // range the bar has.
            state.ProgressBarCounter.Value = value;
        }


        public static readonly DependencyProperty TotalTasksProperty = DependencyProperty.Register("TotalTasks",
                                                                            typeof(int),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata(0,
                                                                                new PropertyChangedCallback(OnTotalTasksPropertyChanged)));
        [Category("Common")]
        public int TotalTasks
        {
            get { return (int)GetValue(TotalTasksProperty); }
            set { SetValue(TotalTasksProperty, value); }
        }

        private static void OnTotalTasksPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            int value = (int)e.NewValue;

            // Both task callbacks rebuild the whole line from both properties, so the two can be
            // set in either order. The new value in e goes unused. CurrentTask 2 with TotalTasks 5
            // gives "Tasks: 2 of 5".
            state.TextBlockTasks.Text = string.Format("Tasks: {0} of {1}", state.CurrentTask, state.TotalTasks);
        }

        public static readonly DependencyProperty CurrentTaskProperty = DependencyProperty.Register("CurrentTask",
                                                                            typeof(int),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata(0,
                                                                                new PropertyChangedCallback(OnCurrentTaskPropertyChanged)));
        [Category("Common")]
        public int CurrentTask
        {
            get { return (int)GetValue(CurrentTaskProperty); }
            set { SetValue(CurrentTaskProperty, value); }
        }

        private static void OnCurrentTaskPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            int value = (int)e.NewValue;

            // Same line as the TotalTasks callback, so whichever property changes last leaves both
            // numbers current.
            state.TextBlockTasks.Text = string.Format("Tasks: {0} of {1}", state.CurrentTask, state.TotalTasks);
        }


        public static readonly DependencyProperty TotalBytesProperty = DependencyProperty.Register("TotalBytes",
                                                                            typeof(long?),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata(null,
                                                                                new PropertyChangedCallback(OnTotalBytesPropertyChanged)));
        [Category("Common")]
        public long? TotalBytes
        {
            get { return (long?)GetValue(TotalBytesProperty); }
            set { SetValue(TotalBytesProperty, value); }
        }

        private static void OnTotalBytesPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            long? value = (long?)e.NewValue;

            // A null or zero total blanks both counters, which also keeps the division from
            // running on a zero total. With CurrentBytes 524288 and TotalBytes 2097152 the text is
            // "512/2048 KB" and "25%". The KB figures use integer division, and Math.Round rounds
            // halves to even, so 12.5 percent shows as 12%.
            if (value != null && value != 0)
            {
                double percent = ((double)state.CurrentBytes / (double)state.TotalBytes) * 100f;
                state.TextBlockBytesCounter.Text = (state.CurrentBytes / 1024) + "/" + (value / 1024) + " KB";
                state.TextBlockPercentCounter.Text = (Math.Round(percent)).ToString() + "%";
            }
            else
            {
                state.TextBlockBytesCounter.Text = "";
                state.TextBlockPercentCounter.Text = "";
            }
        }

        public static readonly DependencyProperty CurrentBytesProperty = DependencyProperty.Register("CurrentBytes",
                                                                            typeof(long),
                                                                            typeof(UpdateWindow),
                                                                            new PropertyMetadata((long)0,
                                                                                new PropertyChangedCallback(OnCurrentBytesPropertyChanged)));
        [Category("Common")]
        public long CurrentBytes
        {
            get { return (long)GetValue(CurrentBytesProperty); }
            set { SetValue(CurrentBytesProperty, value); }
        }

        private static void OnCurrentBytesPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateWindow state = sender as UpdateWindow;
            long value = (long)e.NewValue;

            // Formats the same way as the total callback, with one more guard: a current value of
            // 0 blanks both counters. Setting TotalBytes while CurrentBytes is 0 shows "0/... KB"
            // and "0%" instead, so the display at zero depends on which of the two was set last.
            if (value != 0 && state.TotalBytes != null && state.TotalBytes != 0)
            {
                double percent = ((double)state.CurrentBytes / (double)state.TotalBytes) * 100f;
                state.TextBlockBytesCounter.Text = (value / 1024) + "/" + (state.TotalBytes / 1024) + " KB";
                state.TextBlockPercentCounter.Text = (Math.Round(percent)).ToString() + "%";
            }
            else
            {
                state.TextBlockBytesCounter.Text = "";
                state.TextBlockPercentCounter.Text = "";
            }
        }

        /// <summary>
        /// This property has no change callback, so no code here copies it into a control.
        /// </summary>
        public static readonly DependencyProperty ConsoleProperty = DependencyProperty.Register("Console",
                                                                        typeof(string),
                                                                        typeof(UpdateWindow),
                                                                        new PropertyMetadata(""));
        [Category("Common")]
        public string Console
        {
            get { return (string)GetValue(ConsoleProperty); }
            set { SetValue(ConsoleProperty, value); }
        }

        /// <summary>
        /// Both routed events bubble and are raised by the window itself, so handlers added through
        /// the Canceled and RetryUpdate accessors on this window receive them.
        /// </summary>
        static readonly RoutedEvent CanceledEvent = EventManager.RegisterRoutedEvent("Canceled",
                                                                     RoutingStrategy.Bubble,
                                                                     typeof(RoutedEventHandler),
                                                                     typeof(UpdateWindow));
        public event RoutedEventHandler Canceled
        {
            add { AddHandler(CanceledEvent, value); }
            remove { RemoveHandler(CanceledEvent, value); }
        }

        static readonly RoutedEvent RetryUpdateEvent = EventManager.RegisterRoutedEvent("RetryUpdate",
                                                                     RoutingStrategy.Bubble,
                                                                     typeof(RoutedEventHandler),
                                                                     typeof(UpdateWindow));
        public event RoutedEventHandler RetryUpdate
        {
            add { AddHandler(RetryUpdateEvent, value); }
            remove { RemoveHandler(RetryUpdateEvent, value); }
        }

        /// <summary>
        /// While _safeclose is false, the Closing handler cancels every close request, including
        /// the one from Close(). It is set by Finished and by the second branch of
        /// CancelOrSafeClose.
        /// </summary>
        bool _safeclose = false;
        /// <summary>
        /// Failed sets _failed and the Retry click clears it. Together with _safeclose, it lets a
        /// Cancel click close the window directly.
        /// </summary>
        bool _failed = false;


        public UpdateWindow()
        {
            InitializeComponent();
            
            Closing += new CancelEventHandler(UpdateWindow_Closing);
            Loaded += new RoutedEventHandler(loaded);
            Unloaded += new RoutedEventHandler(unloaded);
        }
        
        void UpdateWindow_Closing(object sender, CancelEventArgs e)
        {
            // Blocks any close until _safeclose is set, so the window stays open while an update
            // runs.
            if (!_safeclose)
                e.Cancel = true;
        }

        void unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes what loaded attached and stops the sweep, so loading the window again does
            // not stack a second drag handler.
            TitleLayout.MouseLeftButtonDown -= TitleLayout_MouseLeftButtonDown;
            EndWorkingAnimation();
        }

        void loaded(object sender, RoutedEventArgs e)
        {
            TitleLayout.MouseLeftButtonDown += new MouseButtonEventHandler(TitleLayout_MouseLeftButtonDown);
            BeginWorkingAnimation();
        }

        void TitleLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by its title area. DragMove needs the left button held
            // down, and this event guarantees that.
            DragMove();
        }

        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before the check. So when _safeclose or _failed is set,
            // CancelOrSafeClose takes its closing branch and the window closes. Otherwise the
            // window stays open with a disabled Cancel button until the owner calls Finished,
            // Failed or CancelOrSafeClose. Canceled is raised in both cases, after the close when
            // one happens.
            LayoutBorder.BorderBrush = Brushes.Red;
            ButtonCancel.Content = "Canceling";
            ButtonCancel.IsEnabled = false;


            if (_safeclose || _failed)
            {
                CancelOrSafeClose();
            }
            RaiseEvent(new RoutedEventArgs(CanceledEvent));
        }

        void ButtonRetry_Click(object sender, RoutedEventArgs e)
        {
            // Resets the border, hides Retry and clears _failed, then asks the owner to start
            // again. Cancel stays enabled, as Failed left it.
            LayoutBorder.BorderBrush = Brushes.CornflowerBlue;
            ButtonRetry.Visibility = System.Windows.Visibility.Hidden;
            _failed = false;
            RaiseEvent(new RoutedEventArgs(RetryUpdateEvent));
        }

        public void BeginWorkingAnimation()
        {
            WorkingHighlighter.Visibility = System.Windows.Visibility.Visible;
            WorkingHighlighterMirror.Visibility = System.Windows.Visibility.Visible;

            // One animation instance drives both highlighters, so they move in step. X goes from 0
            // to 600 over two seconds, speeding up for 90% of that time, and restarts forever.
            DoubleAnimation sizeAnimation = new DoubleAnimation
                                            {
                                                RepeatBehavior = RepeatBehavior.Forever,
                                                From = 0.0,
                                                To = 600.0,
                                                Duration = TimeSpan.FromSeconds(2),
                                                AccelerationRatio = 0.9
                                            };

            //Animates a fast sweep to go across the card indicating something is going on
            if (!(WorkingHighlighter.RenderTransform is TranslateTransform))
            {
                // BeginAnimation on TranslateTransform.XProperty needs a TranslateTransform, so
                // one is installed when the current transform is of another type. Only
                // WorkingHighlighter's transform is tested; the mirror's is replaced in the same
                // branch.
                WorkingHighlighter.RenderTransform = new TranslateTransform();
                WorkingHighlighterMirror.RenderTransform = new TranslateTransform();
            }
            WorkingHighlighter.RenderTransform.BeginAnimation(TranslateTransform.XProperty, sizeAnimation);
            WorkingHighlighterMirror.RenderTransform.BeginAnimation(TranslateTransform.XProperty, sizeAnimation);

        }

        public void EndWorkingAnimation()
        {
            WorkingHighlighter.Visibility = System.Windows.Visibility.Hidden;
            WorkingHighlighterMirror.Visibility = System.Windows.Visibility.Hidden;
            if (!(WorkingHighlighter.RenderTransform is TranslateTransform))
            {
                WorkingHighlighter.RenderTransform = new TranslateTransform();
                WorkingHighlighterMirror.RenderTransform = new TranslateTransform();
            }
            // Passing null removes the running animation, so X falls back to its base value.
            WorkingHighlighter.RenderTransform.BeginAnimation(TranslateTransform.XProperty, null);
            WorkingHighlighterMirror.RenderTransform.BeginAnimation(TranslateTransform.XProperty, null);
        }

        public void CancelOrSafeClose()
        {
            // Works in two steps. While Cancel is enabled, it acts like a click: it disables the
            // button and raises Canceled. Once the button is disabled, a further call sets
            // _safeclose so the Closing handler lets Close through.
            if (ButtonCancel.IsEnabled == true)
            {
                ButtonCancel.Content = "Canceling";
                ButtonCancel.IsEnabled = false;
                RaiseEvent(new RoutedEventArgs(CanceledEvent));
            }
            else
            {
                _safeclose = true;
                Close();
            }
        }

        public void Finished()
        {
            // After this, a Cancel click reaches CancelOrSafeClose with the button already
            // disabled, so the window closes.
            _safeclose = true;
            LayoutBorder.BorderBrush = Brushes.LimeGreen;
            ButtonCancel.Content = "Close";
            ButtonCancel.IsEnabled = true;
        }

        public void Failed()
        {
            _failed = true;
            LayoutBorder.BorderBrush = Brushes.Red;
            // Retry takes the window's own visibility, so it appears whenever the window is shown.
            // Re-enabling Cancel lets a click close the window, since _failed is now set.
            ButtonRetry.Visibility = this.Visibility;
            ButtonCancel.IsEnabled = true;
        }

        void ButtonShowConsole_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the console panel. The window height and the panel height change by the same
            // 200 in each direction.
            if (ConsoleLayout.Visibility == Visibility.Visible)
            {
                DoubleAnimation heightAnimation = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(300),
                    From = 436,
                    To = 236,
                    DecelerationRatio = 1.0
                };

                DoubleAnimation heightAnimation2 = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(120),
                    From = 200,
                    To = 0.0,
                    AccelerationRatio = 0.5
                };

                // The panel is hidden only after its collapse finishes, so the shrink stays
                // visible. Window.HeightProperty is the field inherited from FrameworkElement, the
                // same property the other branch animates.
                heightAnimation2.Completed += delegate(object animation, EventArgs args) { ConsoleLayout.Visibility = Visibility.Hidden; };
                ConsoleLayout.BeginAnimation(Window.HeightProperty, heightAnimation2);
                this.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
            }
            else
            {
                // The panel is made visible before it grows from 0, because a hidden element is
                // not drawn during the animation.
                ConsoleLayout.Visibility = Visibility.Visible;

                DoubleAnimation heightAnimation = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(300),
                    From = 236,
                    To = 436,
                    DecelerationRatio = 1.0
                };
                DoubleAnimation heightAnimation2 = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(250),
                    From = 0.0,
                    To = 200,
                    AccelerationRatio = 0.5
                };
                // Animations keep their final value after they finish, so both heights hold their
                // end values until the next toggle.
                ConsoleLayout.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation2);
                this.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
            }
        }

    }
}
