/*
 * A WPF window that appends each message on a new line to its Output text, optionally prefixed
 * with the local time.
 */
using System;
using System.Windows.Controls;

namespace MessageEditor_WPF.Rendering.VirtualPixels
{
    /// <summary>
    /// Interaction logic for CL_DebugConsole.xaml
    /// </summary>
    public partial class CL_DebugConsole : System.Windows.Window
    {
        public CL_DebugConsole()
        {
            InitializeComponent();

        }

        public void WriteMessage(string Message)
        {
            Output.Text += '\n' + Message;
        }

        public void WriteMessageTimeStamp(string Message)
        {
            // The time follows the current culture's long time pattern.
            Output.Text += '\n' + DateTime.Now.ToLongTimeString() + ": " + Message;
        }
    }
}
