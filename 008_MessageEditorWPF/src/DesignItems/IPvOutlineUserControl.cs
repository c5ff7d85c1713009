/*
 * Adds an outline to the design-control contract: a stroke brush and a thickness, a change event
 * for each, and the DependencyProperty object for each, for binding or watching.
 */
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.DesignItems
{
    public interface IPvOutlineUserControl : IPvUserControl, IPvMonochrome
    {
        IPvDesignerBrush MyStroke { get; set; }
        double MyStrokeThickness { get; set; }

        event RoutedEventHandler MyStrokePropertyChanged;
        event RoutedEventHandler MyStrokeThicknessPropertyChanged;

        DependencyProperty IMyStrokeProperty { get; }
        DependencyProperty IMyStrokeThicknessProperty { get; }
    }
}
