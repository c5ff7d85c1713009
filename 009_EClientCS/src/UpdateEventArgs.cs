/*
 * Event data for an update check, carrying an error text and the ClickOnce update check result.
 */
using System;
using System.Deployment.Application;

namespace E_ClientCS
{
    public class UpdateEventArgs : EventArgs
    {
        public String ErrorMessage
        {
            get;
            set;
        }

        public UpdateCheckInfo UpdateCheckInfo
        {
            get;
            set;
        }
    }
}
