using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyString.xaml
    /// </summary>
    public partial class PvPropertyString : UserControl, IisProperty
    {

        // Declare a routed event for value changed
        private static readonly RoutedEvent ValueCommitedEvent =
            EventManager.RegisterRoutedEvent("OnValueCommit",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyString));
        // Provide CLR accessors for the event 
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }

        /// <summary>
        /// The value is the raw text. Assignment calls ToString on the value and always raises a
        /// commit.
        /// </summary>
        public Object Value
        {
            get { return this.textBoxValue.Text; }
            set { this.textBoxValue.Text = value.ToString(); RoutedEventArgs args = new RoutedEventArgs(ValueCommitedEvent, this); this.RaiseEvent(args); }
        }

        /// <summary>
        /// Directly(!) sets the value to the object from an object
        /// </summary>
        /// <param name="SafeObject"></param>
        public void SafeSet(Object SafeObject)
        {
            // Only strings or null pass the cast; anything else throws InvalidCastException. This
            // method raises no commit itself.
            this.textBoxValue.Text = (String)SafeObject;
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

        public PvPropertyString(UserControl MyOwner)
        {
            InitializeComponent();
            this.MyOwner = MyOwner;
            this.textBoxValue.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(textBoxValue_GotKeyboardFocus);
            this.textBoxValue.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textBoxValue_LostKeyboardFocus);
            this.textBoxValue.KeyUp += new KeyEventHandler(textBoxValue_KeyUp);
            // With this subscription, a commit is raised whenever the text box raises
            // OnTextChanged, as well as on focus loss and Enter.
            this.textBoxValue.OnTextChanged += new RoutedEventHandler(textBoxValue_OnTextChanged);
        }

        void textBoxValue_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBoxValue.SelectAll();
        }
        void textBoxValue_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Raised on every focus loss, whether or not the text changed.
            RoutedEventArgs args = new RoutedEventArgs(ValueCommitedEvent, this);
            this.RaiseEvent(args);
        }
        void textBoxValue_OnTextChanged(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(ValueCommitedEvent, this);
            this.RaiseEvent(args);
        }
        void textBoxValue_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter commits without moving focus; the handler ignores its arguments, so nulls are
            // passed.
            if (e.Key == Key.Return) textBoxValue_LostKeyboardFocus(null, null);
        }
        public void FocusProperty()
        {
            this.textBoxValue.Focus();
        }
    }
}
