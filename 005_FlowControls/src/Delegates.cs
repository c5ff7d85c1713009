/*
 * Delegate signatures for changing the selected item, a left-button press on an item, and single
 * and double item clicks.
 */
using System.Windows.Input;

namespace FlowControls
{
    public delegate bool ChangeSelectedEvent(FlowItem NewItem);
    public delegate void FlowItem_LeftButtonMouseDownEvent(FlowItem sender);
    public delegate void OnItemSingleClickedEvent(object sender, MouseButtonEventArgs e);
    public delegate void OnItemDoubleClickedEvent(object sender, MouseButtonEventArgs e);
}
