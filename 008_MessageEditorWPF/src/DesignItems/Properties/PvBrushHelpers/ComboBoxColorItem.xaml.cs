namespace MessageEditor_WPF.DesignItems.Properties.PvBrushHelpers {
    /// <summary>
    /// Interaktionslogik für ComboBoxColorItem.xaml
    /// </summary>
    public partial class ComboBoxColorItem : System.Windows.Controls.UserControl {
        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public System.Windows.Media.Brush Color { get { return rectangleColor.Fill; } set { rectangleColor.Fill = value; } }
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>The header.</value>
        public string Header { get { return textBlockTitle.Text; } set { textBlockTitle.Text = value; } }
        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxColorItem"/> class.
        /// </summary>
        public ComboBoxColorItem() {
            // InitializeComponent must run first, because Color and Header read and write the
            // XAML's named rectangle and text block directly and keep no value of their own.
            InitializeComponent();
        }
    }
}
