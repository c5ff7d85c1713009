/*
 * Names animated media formats; None is 0 and so the default value.
 */
namespace MessageEditor_WPF.DesignItems
{
    public enum AnimatedImageTypes
    {
        None,
        AVI,
        GIF,
        WMV
    }
}
