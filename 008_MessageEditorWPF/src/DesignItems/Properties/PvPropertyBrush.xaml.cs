/*
 * Edits a brush property in the designer. Value stores the brush, paints the preview rectangle,
 * shows the matching Brushes name or "Custom", and raises OnValueCommit. The button opens the
 * PvBrushSelectorDialog held in pvNewDialog, placing it against the owner's designer window when
 * one is known. A commit from that dialog raises OnValueCommit again with the stored brush. The
 * same file also holds two converters that map a WindowState to a Visibility for binding.
 */
using MessageEditor_WPF.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyBrush.xaml
    /// </summary>
    public partial class PvPropertyBrush : UserControl, IisProperty
    {

        // Declare a routed event for value changed
        private static readonly RoutedEvent ValueCommitedEvent =
            EventManager.RegisterRoutedEvent("OnValueCommit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyBrush));
        // Provide CLR accessors for the event 
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }
        // Declare a routed event for preview value changed
        private static readonly RoutedEvent PreviewValueCommitedEvent =
            EventManager.RegisterRoutedEvent("OnPreviewValueCommit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyBrush));

        // Provide CLR accessors for the event 
        public event RoutedEventHandler OnPreviewValueCommit
        {
            add { AddHandler(PreviewValueCommitedEvent, value); }
            remove { RemoveHandler(PreviewValueCommitedEvent, value); }
        }
         /// <summary>
        /// Property Title
        /// </summary>
        public string Header
        {
            get { return textBlockTitle.Text; }
            set { textBlockTitle.Text = value; }
        }
        /// <summary>
        /// Backing store for Value; it is null when the value given was not a Brush.
        /// </summary>
        private Brush brush;
        /// <summary>
        /// (model) Property value.
        /// </summary>
        public Object Value//(Brush)
        {
            get { return this.brush; }
            set
            {
                // A value that is not a Brush becomes null through the as cast, which leaves the
                // preview empty and the label "Custom".
                this.brush = value as Brush;
                rectanglePreview.Fill = brush;
                string s = "Custom";
                // Looks the brush up among the static Brushes properties using Equals, and the
                // first match supplies the label: a brush equal to the Red property shows "Red". A
                // null brush never matches, so it shows "Custom".
                foreach (System.Reflection.PropertyInfo p in typeof(Brushes).GetProperties())
                {
                    if ((p.GetValue(null, null) as Brush).Equals(this.brush))
                    {
                        s = p.Name;
                        break;
                    }
                }
                textBoxValue.Text = s;
                // Every set of Value raises OnValueCommit, including sets made through SafeSet,
                // with the brush as the event source.
                RoutedEventArgs args = new RoutedEventArgs(ValueCommitedEvent, brush);
                RaiseEvent(args);
            }
        }
        public void SafeSet(Object obj)
        {
            this.Value = obj;
        }
        /// <summary>
        /// Slipt the width of the item to adjust the perfrated columns
        /// </summary>
        public double SetPixelWidth
        {
            set
            {
                this.RootLayout.ColumnDefinitions[0].Width = new GridLength(value);
            }
        }
        /// <summary>
        /// Get the desired with
        /// </summary>
        public double GetHeaderWidth
        {
            get { return this.textBlockTitle.ActualWidth; }
        }

        /// <summary>
        /// Holds a reference to the owner of this property (should be set in consturctor)
        /// </summary>
        public UserControl MyOwner
        {
            get;
            protected set;
        }

        /// <summary>
        /// Supplied from outside; while it is null, the button does nothing.
        /// </summary>
        public PvBrushSelectorDialog pvNewDialog;
        public PvPropertyBrush()
        {
            InitializeComponent();
            this.MyOwner = null;
        }
        public PvPropertyBrush(UserControl MyOwner)
        {
            InitializeComponent();
            this.MyOwner = MyOwner;
        }
        //Show the PvBrushSelectorDialog!
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Shows the dialog held in pvNewDialog. Skips while none is set or it is already
            // loaded, so repeated clicks don't show it again.
            if (pvNewDialog != null && pvNewDialog.IsLoaded == false)
            {
                pvNewDialog.Title = "";
                IPvUserControl fe = (this.MyOwner as IPvUserControl);
                if (fe != null && fe.MyDesignerPane.myParent != null)
                {
                    pvNewDialog.WindowStartupLocation = WindowStartupLocation.Manual;
                    pvNewDialog.Top = fe.MyDesignerPane.myParent.Top + 6d + 100;
                    // Aligns the dialog near the right edge of the owner window. With Left 100,
                    // Width 800 and a dialog layout 300 wide, Left is 100 + 800 - 300 - 14 = 586,
                    // and Top sits 106 below the window top.
                    pvNewDialog.Left = fe.MyDesignerPane.myParent.Left + fe.MyDesignerPane.myParent.Width - pvNewDialog.RootLayout.Width - 14d;
                }
                else
                {
                    // Without an owner window, the dialog is centered on the screen instead.
                    pvNewDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                pvNewDialog.Show();
            }
        }
        //If the Brush/Color modified
        private void pvNewDialog_OnColorCommited(object sender, RoutedEventArgs e)
        {
            // Raises OnValueCommit with the brush held here, not with any value read from the
            // dialog.
            RoutedEventArgs args = new RoutedEventArgs(ValueCommitedEvent, brush);
            RaiseEvent(args);
        }


        private void pvNewDialog_OnColorChanged(object sender, RoutedEventArgs e)
        {

        }

        private void pvNewDialog_OnColorCanceled(object sender, RoutedEventArgs e)
        {

        }

        private void properties_OnPropertyChanged(object sender, RoutedEventArgs e)
        {

        }
        public void FocusProperty()
        {
            // Focusing the property opens the dialog; the handler ignores its arguments, so
            // passing null is allowed.
            button1_Click(null, null);
        }
    }
}

namespace MessageEditor_WPF.Converters
{
    /// <summary>
    /// Shows an element only while the window is Normal; Maximized and Minimized both give
    /// Collapsed. ConvertBack maps Visible to Normal and anything else to Maximized. Both methods
    /// cast value directly, so a null or a mismatched type throws.
    /// </summary>
    public class WindowsState_NormalMaximize_ToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (((WindowState)value) == WindowState.Normal) ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (WindowState)(((Visibility)value) == Visibility.Visible ? WindowState.Normal : WindowState.Maximized);
        }
    }
    /// <summary>
    /// Mirror of the converter above: Visible only while Maximized. ConvertBack maps Visible to
    /// Maximized and anything else to Normal.
    /// </summary>
    public class WindowsState_NormalMaximize_ToVisibilityInverse : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((((WindowState)value)) == WindowState.Maximized) ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (WindowState)(((Visibility)value) == Visibility.Visible ? WindowState.Maximized : WindowState.Normal);
        }
    }
}
