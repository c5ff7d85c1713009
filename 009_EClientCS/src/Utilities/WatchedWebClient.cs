/*
 * Extends WebClient to raise IsBusyChanged once a file download has finished and IsBusy has
 * cleared. The completion arguments are kept in ReturnArgs so the listener can read them.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Windows.Threading;

namespace E_ClientCS.Utilities
{
    public class WatchedWebClient : WebClient
    {
        public event EventHandler IsBusyChanged;
        public AsyncCompletedEventArgs ReturnArgs { get; protected set; }

        private DispatcherTimer watcher;

        public WatchedWebClient()
        {
            watcher = new DispatcherTimer();
            watcher.Interval = TimeSpan.FromMilliseconds(100);

            watcher.Tick += watcher_Tick;
            DownloadFileCompleted += WatchedWebClient_DownloadFileCompleted;
        }

        void WatchedWebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ReturnArgs = e;

            // If the client still reports busy inside the completion handler, the 100 ms timer
            // polls until it clears rather than raising the event now.
            if (IsBusy)
            {
                watcher.Start();
                return;
            }

            if (IsBusyChanged != null)
                IsBusyChanged.Invoke(this, new EventArgs());
        }

        private void watcher_Tick(object sender, EventArgs e)
        {
            if (IsBusy) return;
            
            if (IsBusyChanged != null)
                IsBusyChanged.Invoke(this, new EventArgs());

            // Stopping right after the raise makes the event fire once per completed download.
            watcher.Stop();
        }
    }
}
