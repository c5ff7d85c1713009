/*
 * Edits a frame's hold time and background, and follows the frame's name in the window title. Hold
 * time lives in _HoldTime and is read as null when the automatic check box is checked. Background
 * changes go through a modeless brush selector given the frame itself, and the preview is
 * refreshed when that selector closes. After the window closes, callers read AcceptChanges,
 * HoldTime and the two apply-to-all flags; the name subscription made in the constructor is
 * removed on Closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MessageEditor_WPF.FrameManager;


namespace MessageEditor_WPF.Dialogs
{
    public partial class PvFramePropertiesWindow : Window
    {
        public bool ApplyToAllHoldTime { get; protected set; }
        public bool ApplyToAllBackground { get; protected set; }
        public bool AcceptChanges { get; protected set; }

        public PvFrameControl MyFrame { get; protected set; }

        /// <summary>
        /// Fallback hold time of 10 seconds, used when the frame has none and the user unchecks
        /// automatic.
        /// </summary>
        private TimeSpan _HoldTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Null means automatic. Setting null checks the box and leaves the stored _HoldTime
        /// unchanged, so unchecking later shows the previous value again.
        /// </summary>
        public TimeSpan? HoldTime
        {
            get
            {
                if (metroCheckHoldTime.IsChecked.Value)
                    return null;
                else
                    return _HoldTime;
            }
            protected set
            {
                if (value.HasValue)
                {
                    _HoldTime = value.Value;
                }
                else
                    metroCheckHoldTime.IsChecked = true;
            }
        }

        public PvFramePropertiesWindow(PvFrameControl MyFrame)
        {
            InitializeComponent();

            this.AcceptChanges = false;

            this.MyFrame = MyFrame;

            MyFrame.MyNamePropertyChanged += MyFrame_MyNamePropertyChanged;

            // A frame without a hold time opens in automatic mode. Otherwise its value is shown
            // rounded to two decimals, for example 12.3456 s as "12.35".
            if (MyFrame.MyHoldTime != null)
            {
                HoldTime = MyFrame.MyHoldTime.Value;
                textBoxHoldTime.Text = Math.Round(HoldTime.Value.TotalSeconds, 2).ToString();
            }
            else
                metroCheckHoldTime.IsChecked = true;

            borderBackground.Background = MyFrame.MyBackground.MyBrush;
        }

        private void UpdateFrame()
        {
            borderBackground.Background = MyFrame.MyBackground.MyBrush;
        }

        private void borderMetroButtonBackground_OnClick(object sender, RoutedEventArgs e)
        {
            // The selector gets the frame and its background property, plus the parent's
            // monochrome setting. Its Image and Movie tabs are hidden below, so only brush choices
            // remain.
            PvBrushSelectorDialog selectorDialog = new PvBrushSelectorDialog(MyFrame, PvFrameControl.MyBackgroundProperty, MyFrame.MyParent.IsMonochrome);

            // Show() makes the selector modeless, so the parent enables keyboard interop for it,
            // and owning it keeps it above this window.
            MyFrame.MyParent.EnableModelessKeyboardInterop(selectorDialog);
            selectorDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            selectorDialog.Owner = this;

            selectorDialog.tabImage.Visibility = Visibility.Collapsed;
            selectorDialog.tabMovie.Visibility = Visibility.Collapsed;

            selectorDialog.Show();
            // When the selector closes, the frame's current brush is read back into the preview.
            selectorDialog.Closed += selectorDialog_Closed;
        }

        void selectorDialog_Closed(object sender, EventArgs e)
        {
            UpdateFrame();
        }

        private void borderMetroButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            AcceptChanges = true;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MyFrame.MyNamePropertyChanged -= MyFrame_MyNamePropertyChanged;
        }

        void MyFrame_MyNamePropertyChanged(object sender, RoutedEventArgs e)
        {
            this.Title = "Frame Properties: " + MyFrame.MyName;
        }

        private void textBoxHoldTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            // "Automatic" is the placeholder shown while the box is disabled, so it is never
            // parsed.
            if (textBoxHoldTime.Text != "Automatic")
            {
                double holdTimeSeconds = double.NaN;

                try
                {
                    holdTimeSeconds = Convert.ToDouble(textBoxHoldTime.Text);
                }
                catch
                {
                    holdTimeSeconds = HoldTime.Value.TotalSeconds;
                }

                HoldTime = TimeSpan.FromSeconds(holdTimeSeconds);
            }
        }

        private void metroCheckHoldTime_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (metroCheckHoldTime.IsChecked.Value)
            {
                textBoxHoldTime.IsEnabled = false;
                textBoxHoldTime.Text = "Automatic";
            }
            else
            {
                textBoxHoldTime.IsEnabled = true;
                // The stored value is shown rounded to two decimals, for example 3.14159 s as
                // "3.14".
                textBoxHoldTime.Text = Math.Round(HoldTime.Value.TotalSeconds, 2).ToString();
            }
        }

        private void metroApplyToAll_CheckChanged(object sender, RoutedEventArgs e)
        {
            // These flags only record the check boxes; applying the values to other frames is left
            // to the caller.
            this.ApplyToAllHoldTime = metroApplyToAll.IsChecked.Value;
        }

        private void metroApplyToAllBackground_CheckChanged(object sender, RoutedEventArgs e)
        {
            this.ApplyToAllBackground = metroApplyToAllBackground.IsChecked.Value;
        }

    }
}
