using System;
using System.Threading;

namespace E_ClientCS
{
    internal static class SafeThread
    {
        /// <summary>
        /// Returns an unstarted thread; any exception thrown by start is routed to Handler instead
        /// of ending the thread silently.
        /// </summary>
        public static Thread Create(ParameterizedThreadStart start, object obj)
        {
            return new Thread(() => SafeExecute(start, obj, Handler));
        }

        /// <summary>
        /// Zabezpieczenie przed błędem - zamyka aplikację i informuje próbę raportu
        /// błędu - inaczej użytkownik korzystający z wątków, które się zakończą wyjątkiem
        /// nie będzie wiedział, co się dzieje z aplikacją.
        /// </summary>
        private static void Handler(Exception exception)
        {
            var os = Environment.OSVersion;
            var dlg = new ErrorReporter();
            dlg.Message = "Message: " + exception.Message;
            dlg.Message += "\r\nVersion: " + Form1.APPLICATION_VERSION;
            dlg.Message += "\r\nWindows: " + os.VersionString;
            // The stack trace is cut to its first 1400 characters to keep the report short.
            if(exception.StackTrace.Length >1400)
                dlg.Message += "\r\n\r\n" + exception.StackTrace.Substring(0, 1400);
            else 
                dlg.Message += "\r\n\r\n" + exception.StackTrace;
            // The dialog blocks here, so shutdown only begins after the user closes the report.
            dlg.ShowDialog();

            System.Windows.Forms.Application.Exit();
        }

        private static void SafeExecute(ParameterizedThreadStart test, object obj, Action<Exception> handler)
        {
            try
            {
                test(obj);
            }
            catch (Exception ex)
            {
                handler(ex);
            }
        }
    }
}
