/*
 * Contract for an item whose monochrome flag can be read and set.
 */
using System.Windows.Controls;
using System.Windows;

namespace MessageEditor_WPF.DesignItems
{
    public interface IPvMonochrome
    {
        bool IsMonochrome { get; set; }
    }
}
