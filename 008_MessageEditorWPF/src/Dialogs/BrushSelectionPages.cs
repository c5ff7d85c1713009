/*
 * Pages of the brush selection dialog: solid, gradient and image.
 */
namespace MessageEditor_WPF.Dialogs
{
    public enum BrushSelectionPages
    {
        Solid,
        Gradient,
        Image
    }
}
