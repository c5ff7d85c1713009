/*
 * Wraps a mouse-driven progress element as a property editor whose value is a double, and shows an
 * elapsed time as separate digit text blocks. Mouse value changes on the progress element are
 * re-raised as a bubbling commit event, and mouse button changes as a bubbling mouse-changed
 * event, so ancestors can listen without knowing the inner element. Value converts any input to a
 * double and falls back to zero, while SafeSet needs an exact double. Setting ElaspedTime redraws
 * the clock, dimming leading zero digits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyPosition.xaml
    /// </summary>
    public partial class PvPropertyPosition : UserControl, IisProperty
    {
        /// <summary>
        /// Both events use the Bubble strategy with this control as owner type, so a handler on any
        /// ancestor element receives them when this control raises them.
        /// </summary>
        private static readonly RoutedEvent ValueCommitedEvent = EventManager.RegisterRoutedEvent("OnValueCommit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyPosition));
        private static readonly RoutedEvent MouseChangedEvent = EventManager.RegisterRoutedEvent("OnMouseChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyPosition));

        /// <summary>
        /// Event that is Fired when the slider value has been locked in
        /// </summary>
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }

        /// <summary>
        /// Event that is fired when the state of the mouse has changed
        /// </summary>
        public event RoutedEventHandler OnMouseChanged
        {
            add { AddHandler(MouseChangedEvent, value); }
            remove { RemoveHandler(MouseChangedEvent, value); }
        }

        /// <summary>
        /// Lets OnMouseChanged listeners read whether the button is now pressed or released, since
        /// that event's arguments carry no state.
        /// </summary>
        public bool MouseIsDown
        {
            get { return borderMetroProgress1.IsMouseDown; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PvPropertyPosition()
        {
            InitializeComponent();

            // Hooked after InitializeComponent because borderMetroProgress1 is only created by it.
            borderMetroProgress1.OnMouseButtonStateChange += borderMetroProgress1_OnMouseButtonStateChange;
            borderMetroProgress1.OnMouseValueChanged += borderMetroProgress1_OnMouseValueChanged;
        }

        /// <summary>
        /// Runs each time the progress element reports a mouse value change, so listeners get a
        /// commit per change and can read the new number through Value.
        /// </summary>
        private void borderMetroProgress1_OnMouseValueChanged(object sender, RoutedEventArgs e)
        {
            //Update Value
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PvPropertyPosition.ValueCommitedEvent);
            this.RaiseEvent(newEventArgs);
        }

        private void borderMetroProgress1_OnMouseButtonStateChange(object sender, RoutedEventArgs e)
        {
            //Send Mouse State bubble
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PvPropertyPosition.MouseChangedEvent);
            this.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Should be exactly a double
        /// </summary>
        public object Value 
        { 
            get { return borderMetroProgress1.Value; } 
            set
            {
                //Make sure it's a double value
                try
                {
                    borderMetroProgress1.Value = Convert.ToDouble(value);
                }
                catch
                {
                    //Set as Zero
                    borderMetroProgress1.Value = 0.0;
                }
            } 
        }

        /// <summary>
        /// Header not implemented
        /// </summary>
        public string Header { get { return ""; } set { /* Do Nothing */ } }

        /// <summary>
        /// How much width for Header / Viewer - Not implemented
        /// </summary>
        public double SetPixelWidth { set { /* Do nothing */ } }

        /// <summary>
        /// Returns the amount of pixels the text block requires to view - always 0 since header isn't implemented.-
        /// </summary>
        public double GetHeaderWidth { get { return 0.0; } }

        /// <summary>
        /// Gets/Sets the owner User Control
        /// </summary>
        public UserControl MyOwner { get; protected set; }

        /// <summary>
        /// Safely Sets the object
        /// </summary>
        /// <param name="SafeObject">Needs to be a double</param>
        public void SafeSet(object SafeObject)
        {
            // Unlike Value, this is a direct unboxing cast: a boxed int such as 5, a string or
            // null throws instead of being converted.
            borderMetroProgress1.Value = (double)SafeObject;
        }

        /// <summary>
        /// This control can't be focused, so focusing is not supported
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public void FocusProperty()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Backing store for ElaspedTime; the brushes colour digits white when shown, red for the
        /// last millisecond digit, and two grays for dimmed leading digits.
        /// </summary>
        TimeSpan _ElaspedTime = TimeSpan.Zero;
        Brush TextBlockEnabled = Brushes.White;
        Brush TextBlockEnabled_Bold = Brushes.Red;
        Brush TextBlockDisabled = Brushes.DarkGray;
        Brush TextBlockDisabled_Bold = Brushes.Gray;


        /// <summary>
        /// Every set redraws the digits, even when the new value equals the old one.
        /// </summary>
        public TimeSpan ElaspedTime
        {
            get { return _ElaspedTime; }
            set { _ElaspedTime = value; UpdateElaspedTime(); }
        }

        private void UpdateElaspedTime()
        {
            TimeSpan ts = _ElaspedTime;

            // TimeSpan.Hours is only the 0 to 23 hour part, so whole days are not shown; minutes
            // and seconds are padded to two characters so indexing [0] and [1] is in range, and
            // milliseconds to three.
            string Hour = ts.Hours.ToString("0");
            string Minutes = ts.Minutes.ToString("00");
            string Min1 = Minutes[0].ToString();
            string Min0 = Minutes[1].ToString();
            string Seconds = ts.Seconds.ToString("00");
            string Sec1 = Seconds[0].ToString();
            string Sec0 = Seconds[1].ToString();
            string MS = ts.Milliseconds.ToString("000");

            // Dimming cascades from the most significant digit: a digit, and the colon after a
            // zero hour or zero minutes, is gray only while it and every digit before it are zero,
            // and all later digits turn white once one is nonzero. For 0:00:07.300, hour, both
            // colons, both minute digits and Sec1 are gray, Sec0 is white and the millisecond
            // digit is red.
            if (Hour == "0")
            {
                textBlockHour.Foreground = TextBlockDisabled;
                textBlockColonHourMin.Foreground = TextBlockDisabled;

                //Look into Minutes
                if (Min1 == "0")
                {
                    textBlockMin1.Foreground = TextBlockDisabled;

                    if (Min0 == "0")
                    {
                        textBlockMin0.Foreground = TextBlockDisabled;
                        textBlockColonMinSec.Foreground = TextBlockDisabled;

                        if (Sec1 == "0")
                        {
                            textBlockSec1.Foreground = TextBlockDisabled;

                            if (Sec0 == "0")
                            {
                                textBlockSec0.Foreground = TextBlockDisabled;

                                // Only a time of exactly zero dims the millisecond digit, using
                                // the gray bold brush.
                                if (MS == "000")
                                {
                                    textBlockCurrentMS1.Foreground = TextBlockDisabled_Bold;
                                }
                                else
                                {
                                    textBlockCurrentMS1.Foreground = TextBlockEnabled_Bold;
                                }
                            }
                            else
                            {
                                textBlockSec0.Foreground = TextBlockEnabled;
                                textBlockCurrentMS1.Foreground = TextBlockEnabled_Bold;
                            }
                        }
                        else
                        {
                            textBlockSec1.Foreground = TextBlockEnabled;
                            textBlockSec0.Foreground = TextBlockEnabled;
                            textBlockCurrentMS1.Foreground = TextBlockEnabled_Bold;
                        }

                    }
                    else
                    {
                        textBlockMin0.Foreground = TextBlockEnabled;
                        textBlockColonMinSec.Foreground = TextBlockEnabled;
                        textBlockSec1.Foreground = TextBlockEnabled;
                        textBlockSec0.Foreground = TextBlockEnabled;
                        textBlockCurrentMS1.Foreground = TextBlockEnabled_Bold;
                    }


                }
                else
                {
                    textBlockMin1.Foreground = TextBlockEnabled;
                    textBlockMin0.Foreground = TextBlockEnabled;
                    textBlockColonMinSec.Foreground = TextBlockEnabled;
                    textBlockSec1.Foreground = TextBlockEnabled;
                    textBlockSec0.Foreground = TextBlockEnabled;
                    textBlockCurrentMS1.Foreground = TextBlockEnabled_Bold;
                }

            }
            else
            {
                textBlockHour.Foreground = TextBlockEnabled;
                textBlockColonHourMin.Foreground = TextBlockEnabled;
                textBlockMin1.Foreground = TextBlockEnabled;
                textBlockMin0.Foreground = TextBlockEnabled;
                textBlockColonMinSec.Foreground = TextBlockEnabled;
                textBlockSec1.Foreground = TextBlockEnabled;
                textBlockSec0.Foreground = TextBlockEnabled;
                textBlockCurrentMS1.Foreground = TextBlockEnabled_Bold;
            }


            // Texts are written after the colours and for every value, so the digits update even
            // when their colours stay the same.
            textBlockHour.Text = Hour;
            textBlockMin1.Text = Min1;
            textBlockMin0.Text = Min0;
            textBlockSec1.Text = Sec1;
            textBlockSec0.Text = Sec0;
            // Millisecond digits are placed in reverse: MS1 gets the ones digit and MS3 the
            // hundreds; for "042", MS1 shows 2, MS2 shows 4 and MS3 shows 0.
            textBlockCurrentMS1.Text = MS[2].ToString();
            textBlockCurrentMS2.Text = MS[1].ToString();
            textBlockCurrentMS3.Text = MS[0].ToString();
        }
    }
}
