/*
 * Edits a number as text and keeps the last accepted value in _Value. Typed text is checked when
 * the box loses focus or Return is pressed. Text that parses, or "Auto" when IsNullable is set,
 * becomes the new value and raises OnValueCommit; anything else restores the previous value.
 * SafeSet loads a double without validation or event, and the Value setter routes its text through
 * the same check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyNumber.xaml
    /// </summary>
    public partial class PvPropertyNumber : UserControl, IisProperty
    {
        // Declare a routed event for value changed
        private static readonly RoutedEvent ValueCommitedEvent =
            EventManager.RegisterRoutedEvent("OnValueCommit",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyNumber));
        // Provide CLR accessors for the event 
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }

        /// <summary>
        /// Last accepted number; NaN stands for "Auto", and the field starts at 0.
        /// </summary>
        private double _Value;
        public Object Value
        {
            get { return this._Value; }
            set
            {
                // Only text that differs from what the box already shows triggers validation, so
                // setting the same value again raises no commit.
                if (this.textBoxValue.Text != value.ToString())
                {
                    this.textBoxValue.Text = value.ToString();
                    CheckValueValidity();
                }
            }
        }

        public void SafeSet(Object SafeObject)
        {
            // SafeObject must be a boxed double, because any other type throws on the unboxing
            // cast. The box shows the value rounded to 2 places, so 3.14159 shows "3.14", while
            // _Value keeps all its digits.
            double s= (double)SafeObject;
            _Value=s;
            this.textBoxValue.Text = Math.Round(_Value,2).ToString();
        }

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

        public bool IsNullable
        {
            get;
            set;
        }
        /// <summary>
        /// Holds a reference to the owner of this property (should be set in consturctor)
        /// </summary>
        public UserControl MyOwner
        {
            get;
            protected set;
        }

        public PvPropertyNumber()
        {
            InitializeComponent();
            this.MyOwner = null;

            this.textBoxValue.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(textBoxValue_GotKeyboardFocus);
            this.textBoxValue.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textBoxValue_LostKeyboardFocus);
            this.textBoxValue.KeyUp += new KeyEventHandler(textBoxValue_KeyUp);
        }
        public PvPropertyNumber(UserControl Owner)
        {
            InitializeComponent();
            this.MyOwner = Owner;
            this.textBoxValue.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(textBoxValue_GotKeyboardFocus);
            this.textBoxValue.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textBoxValue_LostKeyboardFocus);
            this.textBoxValue.KeyUp += new KeyEventHandler(textBoxValue_KeyUp);
        }
        private void CheckValueValidity()
        {
            string e = this.textBoxValue.Text;
            double d = Double.NaN;
            bool valueBad = false;
            try
            {
                d = Convert.ToDouble(e);
            }
            catch
            {
                // Case is ignored, so "auto" and "AUTO" are accepted, but only when IsNullable is
                // set.
                if (IsNullable && e.ToLower() == "auto")
                {
                    valueBad = false;
                }
                else { valueBad = true; }
            }
            if (valueBad)
            {
                // Rejected text is replaced by the previous value: "Auto" if that was NaN, or else
                // the value rounded to 2 places, so "abc" after 3.14159 shows "3.14". No event is
                // raised on this path.
                if (double.IsNaN(_Value))
                {
                    this.textBoxValue.Text = "Auto";
                    return;
                }
                this.textBoxValue.Text = Math.Round(_Value, 2).ToString();
                return;
            }
            if (Double.IsNaN(d))
            {
                this.textBoxValue.Text = "Auto";      //Default size
            }
            else
            {
                // Accepted text is rewritten in its standard form, so "012.50" becomes "12.5".
                this.textBoxValue.Text = d.ToString();
            }
            this._Value = d;
            {
                RoutedEventArgs args = new RoutedEventArgs(ValueCommitedEvent, this);
                this.RaiseEvent(args);
            }
        }
        void textBoxValue_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBoxValue.SelectAll();
        }
        void textBoxValue_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CheckValueValidity();
            // Raised on every loss of focus, also when the check above rejected the text or
            // already raised its own commit.
            RoutedEventArgs args = new RoutedEventArgs(ValueCommitedEvent, this);
            this.RaiseEvent(args);
        }
        void textBoxValue_KeyUp(object sender, KeyEventArgs e)
        {
            // Return runs the focus-loss path without moving focus; the handler ignores its
            // arguments.
            if (e.Key == Key.Return) textBoxValue_LostKeyboardFocus(null, null);
        }
        public void FocusProperty()
        {
            this.textBoxValue.Focus();
        }
    }
}
