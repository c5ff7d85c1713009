/*
 * Exposes the comboBox element and the Text of textBlock from the XAML layout, the latter through
 * the Header property.
 */
using System.Windows.Controls;

namespace MessageEditor_WPF.Panes.Animation.OptionHelpers {
    /// <summary>
    /// Interaction logic for ComboAnimationItem.xaml
    /// </summary>
    public partial class ComboAnimationItem : UserControl {
        public ComboBox ComboBox => this.comboBox;

        public string Header
        {
            get => this.textBlock.Text;
            set => this.textBlock.Text = value;
        }

        public ComboAnimationItem() {
            // Builds the named elements that ComboBox and Header read and write.
            this.InitializeComponent();
        }
    }
}
