using System;
using System.Windows;
using System.Windows.Controls;

using GUIElements;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyButtons.xaml
    /// </summary>
    public partial class PvPropertyButtons : UserControl, IisProperty
    {
        /// <summary>
        /// OnValueCommit is registered once per owner type; each property control registers its own
        /// under the same name, because registering one name twice for the same owner type throws.
        /// </summary>
        private static readonly RoutedEvent ValueCommitedEvent = EventManager.RegisterRoutedEvent("OnValueCommit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyButtons));

        /// <summary>
        /// Event that is Fired when the value has been locked in
        /// </summary>
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }

        /// <summary>
        /// Header
        /// </summary>
        public string Header 
        {
            get
            {
                return textBlockTitle.Text;
            }
            set
            {
                textBlockTitle.Text = value;
            }
        }

        /// <summary>
        /// Should be exactly a string
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The object is stored exactly as given, with no type check; the buttons themselves never
        /// read it.
        /// </summary>
        public void SafeSet(object obj)
        {
            Value = obj;
        }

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

        /// <summary>
        /// Default
        /// </summary>
        public PvPropertyButtons()
        {
            // This must run before Header or SetPixelWidth are used, because both reach named XAML
            // elements.
            InitializeComponent();

            //No Owner
            MyOwner = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="MyOwner">Parent User Control Owner</param>
        public PvPropertyButtons(UserControl MyOwner)
        {
            InitializeComponent();

            this.MyOwner = MyOwner;
        }

        /// <summary>
        /// Quickly add a button to the panel
        /// </summary>
        /// <param name="Header"></param>
        /// <param name="OnClickHandle"></param>
        public void AddButton(string Header, RoutedEventHandler OnClickHandle)
        {
            // Every call appends another button with no duplicate check, so adding the same header
            // twice shows two buttons.
            BorderMetroButton btn = new BorderMetroButton() { Text = Header, Margin = new Thickness(2) };
            btn.OnClick += OnClickHandle;
            wrapPanel.Children.Add(btn);
        }

        /// <summary>
        /// Focusing is not supported by this control
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public void FocusProperty()
        {
            // This always throws, so hosts must not focus this control.
            throw new NotImplementedException("Please let us know what you would like to happen here!");
        }
    }
}
