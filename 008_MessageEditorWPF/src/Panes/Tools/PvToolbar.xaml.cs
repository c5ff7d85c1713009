using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MessageEditor_WPF.Panes.Tools
{
    /// <summary>
    /// The designer's floating toolbar: picks the editing tool, switches fit-to-window zoom on and
    /// off, and sets the zoom level (the designer scales the canvas by ZoomLevel). Clicking the
    /// title folds the body away; dragging the title asks for a separate window.
    /// </summary>
    public partial class PvToolbar : UserControl
    {
        public static readonly RoutedEvent ToolSelectionChangedEvent = EventManager.RegisterRoutedEvent("OnToolSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvToolbar));
        public static readonly RoutedEvent AutoSizeStateChangedEvent = EventManager.RegisterRoutedEvent("OnAutoSizeStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvToolbar));
        public static readonly RoutedEvent ZoomLevelChangedEvent = EventManager.RegisterRoutedEvent("OnZoomLevelChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvToolbar));
        public static readonly RoutedEvent RequestSeparateWindowEvent = EventManager.RegisterRoutedEvent("OnRequestSeparateWindowEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvToolbar));

        private PvTools selectedTool = PvTools.None;
        private Point? titlePressedAt;

        public PvToolbar()
        {
            InitializeComponent();
            UpdateZoomText();
        }

        public event RoutedEventHandler OnToolSelectionChanged
        {
            add { AddHandler(ToolSelectionChangedEvent, value); }
            remove { RemoveHandler(ToolSelectionChangedEvent, value); }
        }

        public event RoutedEventHandler OnAutoSizeStateChanged
        {
            add { AddHandler(AutoSizeStateChangedEvent, value); }
            remove { RemoveHandler(AutoSizeStateChangedEvent, value); }
        }

        public event RoutedEventHandler OnZoomLevelChanged
        {
            add { AddHandler(ZoomLevelChangedEvent, value); }
            remove { RemoveHandler(ZoomLevelChangedEvent, value); }
        }

        public event RoutedEventHandler OnRequestSeparateWindowEvent
        {
            add { AddHandler(RequestSeparateWindowEvent, value); }
            remove { RemoveHandler(RequestSeparateWindowEvent, value); }
        }

        /// <summary>
        /// Raises OnToolSelectionChanged when the tool changes.
        /// </summary>
        public PvTools SelectedTool
        {
            get { return selectedTool; }
            set
            {
                if (selectedTool == value) return;
                selectedTool = value;
                radioMovement.IsChecked = value == PvTools.Movement;
                radioScale.IsChecked = value == PvTools.Scale;
                radioRotate.IsChecked = value == PvTools.Rotate;
                RaiseEvent(new RoutedEventArgs(ToolSelectionChangedEvent, this));
            }
        }

        /// <summary>
        /// Fit the canvas to the pane instead of zooming by ZoomLevel; the zoom slider is off
        /// meanwhile. Raises OnAutoSizeStateChanged when it changes.
        /// </summary>
        public bool IsAutoSize
        {
            get { return checkAutoSize.IsChecked == true; }
            set { checkAutoSize.IsChecked = value; }
        }

        /// <summary>
        /// Set by the designer while the toolbar sits in its own window.
        /// </summary>
        public bool IsShowingToolbarInWindow { get; set; }

        public double ZoomLevel
        {
            get { return slider1.Value; }
        }

        /// <summary>
        /// Unfolds the body at once.
        /// </summary>
        public void MaxToolbarFast()
        {
            stackPanelBody.Visibility = Visibility.Visible;
        }

        private void radioTool_Checked(object sender, RoutedEventArgs e)
        {
            SelectedTool = sender == radioMovement ? PvTools.Movement : sender == radioScale ? PvTools.Scale : PvTools.Rotate;
        }

        private void checkAutoSize_Changed(object sender, RoutedEventArgs e)
        {
            slider1.IsEnabled = !IsAutoSize;
            UpdateZoomText();
            RaiseEvent(new RoutedEventArgs(AutoSizeStateChangedEvent, this));
        }

        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateZoomText();
            RaiseEvent(new RoutedEventArgs(ZoomLevelChangedEvent, this));
        }

        private void UpdateZoomText()
        {
            textBlockZoom.Text = IsAutoSize ? "Zoom: fit" : "Zoom: " + slider1.Value + "x";
        }

        private void textBlockTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            titlePressedAt = e.GetPosition(this);
        }

        private void textBlockTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (titlePressedAt == null || e.LeftButton != MouseButtonState.Pressed) return;
            Vector moved = e.GetPosition(this) - titlePressedAt.Value;
            if (System.Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || System.Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                // The button is still down, so the new window can take over the drag.
                titlePressedAt = null;
                RaiseEvent(new RoutedEventArgs(RequestSeparateWindowEvent, this));
            }
        }

        private void textBlockTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (titlePressedAt == null) return;
            titlePressedAt = null;
            stackPanelBody.Visibility = stackPanelBody.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
