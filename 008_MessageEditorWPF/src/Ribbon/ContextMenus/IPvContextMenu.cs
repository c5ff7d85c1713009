/*
 * Contract for a context menu exposing a settable IsLeftOpen flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.Ribbon.ContextMenus
{
    public interface IPvContextMenu
    {
        bool IsLeftOpen { get; set; }
    }
}
