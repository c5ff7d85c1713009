/*
 * Enumerates the two transition parameter kinds, each with an explicit numeric value.
 */
namespace MessageEditor_WPF.AnimationItems.Transitions
{
    public enum TransitionParameterTypes
    {
        Slidebar = 0,
        ComboBox = 1,
    }
}
