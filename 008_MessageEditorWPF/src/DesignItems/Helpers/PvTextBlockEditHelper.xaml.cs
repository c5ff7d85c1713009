/*
 * Provides an in-place text box for editing a text block control. It copies the owner's font
 * settings into textBoxMain and turns the box's activity into three bubbling routed events: text
 * changed, editing started, and Enter pressed. When the owner is an IPvUserControl, the helper
 * subscribes to OnControlChanged so the font settings are copied again after each change to the
 * owner. FocusProperty shows the box and starts an edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.DesignItems.Properties;

namespace MessageEditor_WPF.DesignItems.Helpers
{
    /// <summary>
    /// Interaction logic for PvTextBlockEditHelper.xaml
    /// </summary>
    public partial class PvTextBlockEditHelper : UserControl, IisProperty
    {
        /// <summary>
        /// The three events are registered once per type because the fields are static. Bubbling
        /// lets an ancestor handle them without holding a reference to this instance.
        /// </summary>
        private static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("OnTextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvTextBlockEditHelper));
        public event RoutedEventHandler OnTextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }
        private static readonly RoutedEvent StartEditingEvent = EventManager.RegisterRoutedEvent("OnStartEditing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvTextBlockEditHelper));
        public event RoutedEventHandler OnStartEditing
        {
            add { AddHandler(StartEditingEvent, value); }
            remove { RemoveHandler(StartEditingEvent, value); }
        }
        private static readonly RoutedEvent OnEnterPressedEvent = EventManager.RegisterRoutedEvent("OnEnterPressed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvTextBlockEditHelper));
        public event RoutedEventHandler OnEnterPressed
        {
            add { AddHandler(OnEnterPressedEvent, value); }
            remove { RemoveHandler(OnEnterPressedEvent, value); }
        }
        public object Value {get;set;}
        public string Header { get; set; }
        /// <summary>
        /// An owner that is not an IPvUserControl gets no change subscription, so its fonts are
        /// copied only when FocusProperty runs.
        /// </summary>
        public PvTextBlockEditHelper(UserControl MyOwner)
        {
            InitializeComponent();
            this.MyOwner = MyOwner;
            IPvUserControl MyUC = MyOwner as IPvUserControl;
            if (MyUC != null)
            {//Register that we want to be updated when the control is updated
                MyUC.OnControlChanged += new RoutedEventHandler(iuc_OnControlChanged);
            }
        }

        public void SafeSet(object SafeObject)
        {
        }
        #region IisProperty Members

        public double SetPixelWidth { get; set; }

        public double GetHeaderWidth { get; set; }

        public UserControl MyOwner{get;set;}

        #endregion

        /// <summary>
        /// The order matters: fonts are matched first so the text appears already styled, and the
        /// box is made visible and laid out before Focus, because WPF does not give keyboard focus
        /// to an element that is not visible. StartEditing is raised last, so its handlers see the
        /// box already focused.
        /// </summary>
        public void FocusProperty()
        {
            Update_MatchOwnerProperties();

            this.Visibility = Visibility.Visible;
            this.UpdateLayout();
            textBoxMain.Focus();


            RoutedEventArgs RaiseArgs = new RoutedEventArgs(StartEditingEvent);
            this.RaiseEvent(RaiseArgs);
        }

        /// <summary>
        /// Re-raises the inner box's change as this control's own routed event; the event carries
        /// no text, so handlers read it from the box.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(TextChangedEvent);
            RaiseEvent(args);
        }
        /// <summary>
        /// Only a PvTextBlockControl owner is copied, and any other owner leaves the box unchanged.
        /// Decorations are cleared before copying so repeated syncs do not pile up duplicates, and
        /// a null decoration collection leaves the box with none.
        /// </summary>
        private void Update_MatchOwnerProperties()
        {
            PvTextBlockControl MyOwnerPvTextBlock = (MyOwner as PvTextBlockControl);
            if (MyOwnerPvTextBlock != null)
            {
                textBoxMain.FontFamily = MyOwnerPvTextBlock.textBlock.FontFamily;
                textBoxMain.FontSize = MyOwnerPvTextBlock.textBlock.FontSize;
                textBoxMain.FontWeight = MyOwnerPvTextBlock.textBlock.FontWeight;

                textBoxMain.TextDecorations.Clear();
                if (MyOwnerPvTextBlock.textBlock.TextDecorations != null)
                {
                    foreach (TextDecoration MyDecoration in MyOwnerPvTextBlock.textBlock.TextDecorations)
                    {
                        textBoxMain.TextDecorations.Add(MyDecoration);
                    }
                }
                textBoxMain.FontStyle = MyOwnerPvTextBlock.textBlock.FontStyle;
                textBoxMain.FontWeight = MyOwnerPvTextBlock.textBlock.FontWeight;
            }
        }
        #region IPvUserControl Event Handling
        void iuc_OnControlChanged(object sender, RoutedEventArgs e)
        {
            Update_MatchOwnerProperties();
        }
        #endregion

        /// <summary>
        /// Being a preview handler, this runs before the text box processes the key. For keys other
        /// than Return the args are never raised, so Handled stays false and the key reaches the
        /// box. For Return, a handler that marks the args handled also stops the key from reaching
        /// the box.
        /// </summary>
        private void textBoxMain_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(OnEnterPressedEvent);
            if (e.Key == System.Windows.Input.Key.Return)
            {
                RaiseEvent(args);
            }
            e.Handled = args.Handled;
        }

    }
}
