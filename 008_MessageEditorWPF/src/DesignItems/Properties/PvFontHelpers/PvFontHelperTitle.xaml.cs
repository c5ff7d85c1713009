using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.DesignItems.Properties.PvFontHelpers {
    /// <summary>
    /// Interaktionslogik für PvFontHelperTitle.xaml
    /// </summary>
    public partial class PvFontHelperTitle : UserControl {

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get { return textBlockTitle.Text; } set { textBlockTitle.Text = value; } }


        /// <summary>
        /// Initializes a new instance of the <see cref="PvFontHelperTitle"/> class.
        /// </summary>
        public PvFontHelperTitle() {
            // Title has no storage of its own; it works only once InitializeComponent has created
            // textBlockTitle.
            InitializeComponent();
        }
    }
}
