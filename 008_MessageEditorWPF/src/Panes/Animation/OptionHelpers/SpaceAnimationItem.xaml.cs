/*
 * Exposes the Height of grid2 and the Text of textBlock from the XAML layout as settable
 * properties.
 */
using System.Windows.Controls;

namespace MessageEditor_WPF.Panes.Animation.OptionHelpers {
    /// <summary>
    /// Interaction logic for SpacerAnimationItem.xaml
    /// </summary>
    public partial class SpacerAnimationItem : UserControl {
        /// <summary>
        /// Passes straight through to grid2.Height, so an unset height reads as NaN, the WPF
        /// default.
        /// </summary>
        public double HeightSpacer
        {
            get => this.grid2.Height;
            set => this.grid2.Height = value;
        }

        public string Header
        {
            get => this.textBlock.Text;
            set => this.textBlock.Text = value;
        }

        public SpacerAnimationItem() {
            this.InitializeComponent();
        }
    }
}
