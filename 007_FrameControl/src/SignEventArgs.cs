using System;

namespace FrameControl
{
    /// <summary>
    /// SignEvents Arguments form the propery way the comm library can send status to the GUI. 
    /// </summary>
    public class SignEventArgs : EventArgs
    {
        string sMessage;
        bool bClearError;
        /// <summary>
        /// This is true if the current error can beed cleared in the comm libr
        /// </summary>
        public bool ClearError { get { return bClearError; } }
        /// <summary>
        /// This is whatever message we want to display on the status bar of the GUI for within the comm...
        /// </summary>
        public string Message { get { return sMessage; } }
        /// <summary>
        /// Constructor
        /// </summary>
        public SignEventArgs() : base()
        {
            sMessage = "";
            bClearError = false;
        }
        /// <summary>
        ///  Constructor - Use this One!
        /// </summary>
        /// <param name="clear"></param>
        /// <param name="message"></param>
        public SignEventArgs(bool clear, string message)
            : base()
        {
            sMessage = message;
            bClearError = clear;
        }
    }
}
