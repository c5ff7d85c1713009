// Stand-in for the GUIElements control library (the message editor's flat "metro" controls), which can't be had.
// A bordered text box. OnTextChanged: any change of Text; OnCharChanged: a change the user typed;
// OnValidatedText: the text was confirmed (Enter or leaving the box).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GUIElements
{
    public class BorderMetroTextBox : Border
    {
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("OnTextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderMetroTextBox));
        public static readonly RoutedEvent CharChangedEvent = EventManager.RegisterRoutedEvent("OnCharChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderMetroTextBox));
        public static readonly RoutedEvent ValidatedTextEvent = EventManager.RegisterRoutedEvent("OnValidatedText", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BorderMetroTextBox));

        readonly TextBox textBox = new TextBox { BorderThickness = new Thickness(0), Background = Brushes.Transparent, Foreground = Brushes.White, CaretBrush = Brushes.White, VerticalContentAlignment = VerticalAlignment.Center };
        bool typing;

        public BorderMetroTextBox()
        {
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x2D));
            Child = textBox;
            Focusable = true;
            textBox.PreviewTextInput += (s, e) => typing = true;
            textBox.PreviewKeyDown += (s, e) => typing = e.Key == Key.Back || e.Key == Key.Delete;
            textBox.TextChanged += textBox_TextChanged;
            textBox.KeyDown += (s, e) => { if (e.Key == Key.Return) Validate(); };
            textBox.LostKeyboardFocus += (s, e) => Validate();
        }

        public event RoutedEventHandler OnTextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event RoutedEventHandler OnCharChanged
        {
            add { AddHandler(CharChangedEvent, value); }
            remove { RemoveHandler(CharChangedEvent, value); }
        }

        public event RoutedEventHandler OnValidatedText
        {
            add { AddHandler(ValidatedTextEvent, value); }
            remove { RemoveHandler(ValidatedTextEvent, value); }
        }

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public int CaretIndex
        {
            get { return textBox.CaretIndex; }
            set { textBox.CaretIndex = value; }
        }

        public void SelectAll()
        {
            textBox.SelectAll();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this) textBox.Focus();
        }

        void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
            if (typing)
            {
                typing = false;
                RaiseEvent(new RoutedEventArgs(CharChangedEvent, this));
            }
        }

        void Validate()
        {
            RaiseEvent(new RoutedEventArgs(ValidatedTextEvent, this));
        }
    }
}
