using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GUIElements;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyMultilineString.xaml
    /// </summary>
    public partial class PvPropertyMultilineString : UserControl, IisProperty
    {
        /// <summary>
        /// Each property control registers OnValueCommit against its own type, so the shared name
        /// does not collide.
        /// </summary>
        private static readonly RoutedEvent ValueCommitedEvent = EventManager.RegisterRoutedEvent("OnValueCommit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyMultilineString));

        /// <summary>
        /// Event that is Fired when the value has been locked in
        /// </summary>
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }

        /// <summary>
        /// Should be exactly a string
        /// </summary>
        public object Value
        {
            get {
                return textBoxValue.Text;
            }
            set {
                // A null value throws here. Non-strings are stored as their ToString() text.
                textBoxValue.Text = value.ToString();

                //Forcibly call value commited
                RoutedEventArgs newEventArgs = new RoutedEventArgs(PvPropertyMultilineString.ValueCommitedEvent, this);
                // Every assignment commits, even if the text did not change. SafeSet is the way to
                // fill the box without raising the event.
                this.RaiseEvent(newEventArgs); 
            }
        }

        public void SafeSet(object SafeObject)
        {
            // Only a string works here; any other type throws InvalidCastException. No commit
            // event is raised.
            textBoxValue.Text = (string)SafeObject;
        }

        /// <summary>
        /// Header
        /// </summary>
        public string Header { get { return textBlockTitle.Text; } set { textBlockTitle.Text = value; } }

        /// <summary>
        /// How much width for Header / Viewer
        /// </summary>
        public double SetPixelWidth { set { RootLayout.ColumnDefinitions[0].Width = new GridLength(value); } }

        /// <summary>
        /// Returns the amount of pixels the text block requires to view.
        /// </summary>
        public double GetHeaderWidth { get { return textBlockTitle.ActualWidth; } }

        /// <summary>
        /// Gets/Sets the owner User Control
        /// </summary>
        public UserControl MyOwner
        {
            get;
            protected set;
        }

        public PvPropertyMultilineString(UserControl MyOwner)
        {
            InitializeComponent();

            this.MyOwner = MyOwner;

            //Hook events
            textBoxValue.GotKeyboardFocus += textBoxValue_GotKeyboardFocus;
            textBoxValue.LostKeyboardFocus += textBoxValue_LostKeyboardFocus;
            textBoxValue.KeyUp += textBoxValue_KeyUp;
            // Commits fire on each character change and again on losing focus, so hosts receive
            // many commits per edit.
            textBoxValue.OnCharChanged += textBoxValue_OnCharChanged;
        }

        void textBoxValue_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selecting everything on focus means the first keystroke replaces the whole text.
            textBoxValue.SelectAll();
        }

        void textBoxValue_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PvPropertyMultilineString.ValueCommitedEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        void textBoxValue_OnCharChanged(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PvPropertyMultilineString.ValueCommitedEvent, this);
            this.RaiseEvent(newEventArgs);
        }


        void textBoxValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The caret is saved first because replacing Text moves it. Example: "ab" with the
                // caret at 1 becomes "a\nb" with the caret at 2. Only a bare line feed is
                // inserted, and any selection is left in place.
                int CaretPossition = textBoxValue.CaretIndex;
                string FrontSide = textBoxValue.Text.Substring(0, textBoxValue.CaretIndex);
                string BackSide = textBoxValue.Text.Substring(textBoxValue.CaretIndex);

                textBoxValue.Text = FrontSide + "\n" + BackSide;
                textBoxValue.CaretIndex = CaretPossition + 1;
            }
        }

        /// <summary>
        /// Gives the text box the focus so the user can type their text value
        /// </summary>
        public void FocusProperty()
        {
            textBoxValue.Focus();
        }
    }
}
