/*
 * Event data that carries one settable message string to its handlers.
 */
using System;

namespace MessageEditor_WPF.Rendering.VirtualPixels
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
