// Stand-in for the GUIElements control library (the message editor's flat "metro" controls), which can't be had.
// A bar that shows Value (0 to 1) as its filled part; the user sets it by pressing and dragging:
// OnMouseButtonStateChange when the button goes down or up (IsMouseDown), OnMouseValueChanged for each value the mouse sets.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GUIElements
{
    public class BorderMetroProgress : Border
    {
        public static readonly RoutedEvent MouseButtonStateChangeEvent = EventManager.RegisterRoutedEvent("OnMouseButtonStateChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderMetroProgress));
        public static readonly RoutedEvent MouseValueChangedEvent = EventManager.RegisterRoutedEvent("OnMouseValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderMetroProgress));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(BorderMetroProgress), new PropertyMetadata(0.0, (d, e) => ((BorderMetroProgress)d).UpdateBar()));

        readonly Rectangle bar = new Rectangle { Fill = new SolidColorBrush(Color.FromRgb(0x1B, 0xA1, 0xE2)), HorizontalAlignment = HorizontalAlignment.Left };

        public BorderMetroProgress()
        {
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x2D));
            MinHeight = 12;
            Child = bar;
            SizeChanged += (s, e) => UpdateBar();
        }

        public event RoutedEventHandler OnMouseButtonStateChange
        {
            add { AddHandler(MouseButtonStateChangeEvent, value); }
            remove { RemoveHandler(MouseButtonStateChangeEvent, value); }
        }

        public event RoutedEventHandler OnMouseValueChanged
        {
            add { AddHandler(MouseValueChangedEvent, value); }
            remove { RemoveHandler(MouseValueChangedEvent, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsMouseDown { get; private set; }

        void UpdateBar()
        {
            var inner = ActualWidth - BorderThickness.Left - BorderThickness.Right;
            bar.Width = Math.Max(0, inner * Math.Max(0, Math.Min(1, Value)));
        }

        void SetMouseDown(bool down)
        {
            if (IsMouseDown == down) return;
            IsMouseDown = down;
            RaiseEvent(new RoutedEventArgs(MouseButtonStateChangeEvent, this));
        }

        void SetValueFromMouse(MouseEventArgs e)
        {
            var inner = ActualWidth - BorderThickness.Left - BorderThickness.Right;
            if (inner <= 0) return;
            Value = Math.Max(0, Math.Min(1, (e.GetPosition(this).X - BorderThickness.Left) / inner));
            RaiseEvent(new RoutedEventArgs(MouseValueChangedEvent, this));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            CaptureMouse();
            SetMouseDown(true);
            SetValueFromMouse(e);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseDown) SetValueFromMouse(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            SetMouseDown(false);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            SetMouseDown(false);
        }
    }
}
