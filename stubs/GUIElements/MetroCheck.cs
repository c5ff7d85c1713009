// Stand-in for the GUIElements control library (the message editor's flat "metro" controls), which can't be had.
// A check box that raises CheckChanged whenever IsChecked changes, by the user or in code.
using System.Windows;
using System.Windows.Controls;

namespace GUIElements
{
    public class MetroCheck : CheckBox
    {
        public static readonly RoutedEvent CheckChangedEvent = EventManager.RegisterRoutedEvent("CheckChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MetroCheck));

        public event RoutedEventHandler CheckChanged
        {
            add { AddHandler(CheckChangedEvent, value); }
            remove { RemoveHandler(CheckChangedEvent, value); }
        }

        protected override void OnChecked(RoutedEventArgs e) { base.OnChecked(e); RaiseEvent(new RoutedEventArgs(CheckChangedEvent, this)); }

        protected override void OnUnchecked(RoutedEventArgs e) { base.OnUnchecked(e); RaiseEvent(new RoutedEventArgs(CheckChangedEvent, this)); }

        protected override void OnIndeterminate(RoutedEventArgs e) { base.OnIndeterminate(e); RaiseEvent(new RoutedEventArgs(CheckChangedEvent, this)); }
    }
}
