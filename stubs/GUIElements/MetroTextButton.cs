// Stand-in for the GUIElements control library (the message editor's flat "metro" controls), which can't be had.
// A flat button; Click is the ordinary button click.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUIElements
{
    public class MetroTextButton : Button
    {
        public MetroTextButton()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C));
            Foreground = Brushes.White;
            BorderThickness = new Thickness(0);
        }
    }
}
