// Stand-in for the GUIElements control library (the message editor's flat "metro" controls), which can't be had.
// A bordered button: shows Text or its Child, raises OnClick on a left click; its border lights up under the mouse
// and stays lit while IsSelected. Background and FontSize are the caller's.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GUIElements
{
    public class BorderMetroButton : Border
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("OnClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderMetroButton));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(BorderMetroButton), new PropertyMetadata(null, (d, e) => ((BorderMetroButton)d).ShowText()));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(BorderMetroButton), new PropertyMetadata(false, (d, e) => ((BorderMetroButton)d).UpdateLook()));

        static readonly Brush HoverBrush = Brushes.White;
        static readonly Brush SelectedBrush = new SolidColorBrush(Color.FromRgb(0x1B, 0xA1, 0xE2));
        bool pressed;

        public BorderMetroButton()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C));
            BorderThickness = new Thickness(1);
            TextElement.SetForeground(this, Brushes.White);
            Cursor = Cursors.Hand;
            UpdateLook();
        }

        public event RoutedEventHandler OnClick
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public double FontSize
        {
            get { return TextElement.GetFontSize(this); }
            set { TextElement.SetFontSize(this, value); }
        }

        void ShowText()
        {
            Child = new TextBlock { Text = Text, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
        }

        void UpdateLook()
        {
            BorderBrush = IsSelected ? SelectedBrush : IsMouseOver ? HoverBrush : Brushes.Gray;
        }

        protected override void OnMouseEnter(MouseEventArgs e) { base.OnMouseEnter(e); UpdateLook(); }

        protected override void OnMouseLeave(MouseEventArgs e) { base.OnMouseLeave(e); pressed = false; UpdateLook(); }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            pressed = true;
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!pressed || !IsEnabled) return;
            pressed = false;
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
