/*
 * Contract with one member, FocusProperty, for asking a property object to take focus.
 */
using MessageEditor_WPF.Panes.Tools;

namespace MessageEditor_WPF.DesignItems.Properties
{
    public interface IisProperty
    {
        void FocusProperty();
    }
}
