/*
 * Wraps one GradientStop for display as a list entry: the constructor creates the stop, Color and
 * Offset read and write it directly, and the Color setter also repaints the rectangle swatch so
 * the preview follows the stop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MessageEditor_WPF.DesignItems.Properties.PvBrushHelpers
{
    /// <summary>
    /// Interaction logic for ListBoxGradientStopItem.xaml
    /// </summary>
    public partial class ListBoxGradientStopItem : UserControl
    {
        public GradientStop GradientStop { get; protected set; }
        public Color Color
        {
            get { return GradientStop.Color; }
            set
            {
                GradientStop.Color = value;
                this.rectangle.Fill = new SolidColorBrush(this.GradientStop.Color);
            }
        }
        public double Offset
        {
            get { return GradientStop.Offset; }
            set
            {
                GradientStop.Offset = value;
            }
        }
        public string Header
        {
            get { return this.textBlock.Text; }
            set { this.textBlock.Text = value; }
        }
        public ListBoxGradientStopItem()
        {
            InitializeComponent();
            // The stop must exist before any Color or Offset access, because those accessors use
            // it directly.
            GradientStop = new GradientStop();
        }
    }
}
