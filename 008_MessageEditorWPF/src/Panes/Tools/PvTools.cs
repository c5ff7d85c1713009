/*
 * Editing tools for design items; None is 0, the default, meaning no tool.
 */
namespace MessageEditor_WPF.Panes.Tools
{
    public enum PvTools
    {
        None,
        Movement,
        Scale,
        Rotate
    }
}
