/*
 * Three monitor choices with fixed numbers; None is the zero default.
 */
namespace MessageEditor_WPF
{
    public enum DefaultMonitor
    {
        None = 0,
        Primary = 1,
        Nearest = 2,
    }
}
