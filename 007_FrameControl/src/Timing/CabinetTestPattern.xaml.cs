/*
 * Shows a user control whose constructor only builds the interface declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FrameControl.Timing
{
    /// <summary>
    /// Interaction logic for CabinetTestPattern.xaml
    /// </summary>
    public partial class CabinetTestPattern : UserControl
    {
        public CabinetTestPattern()
        {
            InitializeComponent();
        }
    }
}
