using System.Windows;

namespace MessageEditor_WPF.Panes.Tools
{
    /// <summary>
    /// The small window the designer's toolbar floats in; the designer puts the toolbar into
    /// RootLayout and takes it back when the window closes.
    /// </summary>
    public partial class PvToolbarWindow : Window
    {
        public PvToolbarWindow()
        {
            InitializeComponent();
        }
    }
}
