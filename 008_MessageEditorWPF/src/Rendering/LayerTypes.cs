/*
 * Layer kinds, each with a Description text for display, such as "Time Layer".
 */
using System.ComponentModel;

namespace MessageEditor_WPF.Rendering
{
    public enum LayerTypes
    {
        [Description("Graphic Layer")]
        GraphicalLayer,
        [Description("Time Layer")]
        TimeLayer
    }
}
