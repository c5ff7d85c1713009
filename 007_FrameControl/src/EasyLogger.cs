using System;
using System.Collections.Generic;

namespace FrameControl
{
    /// <summary>
    /// This class is intended to easily log application messages to the user
    /// </summary>
    public class EasyLogger
    {
        Queue<string> Messages;
        public bool LogVerboseMessages;        

        public bool MessagesWaiting
        {
            get
            {
                bool bMessages=false;
                // Reads the count without taking the lock, so the answer may be out of date by the
                // time it is used.
                if (Messages.Count > 0) bMessages = true;
                return bMessages;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public EasyLogger(bool Verbose)
        {
            LogVerboseMessages = Verbose;
            Messages = new Queue<string>();
        }

        /// <summary>
        /// This function is intended to easily add key message regardless of the verbose setting
        /// </summary>
        /// <param name="message"></param>
        public void AddMessage(string message)
        {
            lock (Messages)
            {
                // Prefixed with the local date and short time, for example "1/2/2024 3:04 PM:
                // text" under the en-US culture.
                Messages.Enqueue(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + ": " + message);
            }
        }
        /// <summary>
        /// This function is intended to easily add verbose messages that only get displayed depending on the verbose bool setting
        /// </summary>
        /// <param name="message"></param>
        public void AddVerboseMessage(string message)
        {
            if (LogVerboseMessages)
            {
                lock (Messages)
                {
                    Messages.Enqueue(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + ": " + message);
                }
            }
        }
        /// <summary>
        /// This function gets the next message  in the qqueue, currently this is used in the UI
        /// </summary>
        /// <returns></returns>
        public string GetNextMessage()
        {
            // Returns null when the queue is empty.
            string sRet = null;

            lock (Messages)
            {
                if (Messages.Count > 0)
                {
                    sRet = Messages.Dequeue();
                }
            }
            return sRet;
        }
    }
}
