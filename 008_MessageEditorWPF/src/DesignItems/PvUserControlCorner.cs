/*
 * Handle positions on a control: Center is 0, then the eight edge and corner points run clockwise
 * from TopLeft.
 */
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.DesignItems
{
    public enum PvUserControlCorner
    {
        Center,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        BottomLeft,
        Left
    }
}
