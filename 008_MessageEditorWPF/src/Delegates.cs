/*
 * Declares two delegate types: one taking a Window, one taking nothing.
 */
using System.Windows;

namespace MessageEditor_WPF
{
    public delegate void EnableModelessKeyboardInteropDelegate(Window window);

    public delegate void RenderingMessageCloseHandle();
}
