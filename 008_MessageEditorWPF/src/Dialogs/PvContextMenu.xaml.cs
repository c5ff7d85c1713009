using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MessageEditor_WPF.Dialogs
{
    /// <summary>
    /// The file menu that drops from the main window's round button: New, Open, Save, Save As and
    /// Exit. The window wires each button's Click.
    /// </summary>
    public partial class PvContextMenu : Window
    {
        public PvContextMenu()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// A flat menu button whose text colour is TextForeground.
    /// </summary>
    public class PvContextMenuButton : Button
    {
        public static readonly DependencyProperty TextForegroundProperty = DependencyProperty.Register(
            "TextForeground", typeof(Brush), typeof(PvContextMenuButton), new PropertyMetadata(Brushes.White));

        public Brush TextForeground
        {
            get { return (Brush)GetValue(TextForegroundProperty); }
            set { SetValue(TextForegroundProperty, value); }
        }
    }
}
