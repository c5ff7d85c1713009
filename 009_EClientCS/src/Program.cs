/*
 * Runs the main window and turns a crash into an error report window. Three global handlers record
 * the exception in a shared static field. UI-thread exceptions and unobserved task exceptions
 * close the main form, so Main continues past Application.Run, builds a report and shows it on a
 * new STA thread with restart allowed. The AppDomain handler instead builds its own report, shows
 * it modally without restart, then asks the application to exit.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;

namespace E_ClientCS
{
    static class Program
    {
        /// <summary>
        /// Shared by Main and every handler; a non-null value after Application.Run returns is what
        /// makes Main build a report.
        /// </summary>
        private static Exception exception_from_thread = null;
        private static Form1 app = null;
        /// <summary>
        /// Set after the AppDomain handler has shown its dialog, so that handler shows it at most
        /// once.
        /// </summary>
        private static bool ShowOnce = false;

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static int Main()
        {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // UI-thread exceptions raise this event instead of the default WinForms error dialog.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            app = new Form1();
            try
            {
                Application.Run(app);
            }
            catch (Exception ex)
            {
                // An exception already stored by a handler wins over one that escapes
                // Application.Run.
                if (exception_from_thread == null)
                {
                    exception_from_thread = ex;
                }
            }

            if (exception_from_thread != null)
            {
                OperatingSystem os = Environment.OSVersion;
                ErrorReporter report_bug = new ErrorReporter();
                report_bug.AllowRestart = true;
                report_bug.Message = "Message: " + GetInnerErrorMessage(exception_from_thread);
                report_bug.Message += "\r\nVersion: " + Form1.APPLICATION_VERSION;
                try
                {
                    string bit = "";
                    // Maps the architecture to a short label, with "x??" for any other value; if
                    // any OS query throws, the whole line becomes "Unknown Windows Version".
                    switch (MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorBits)
                    {
                        case MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorArchitecture.x32:
                            bit = "x32";
                            break;
                        case MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorArchitecture.x64:
                            bit = "x64";
                            break;
                        case MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorArchitecture.i64:
                            bit = "i64";
                            break;
                        default:
                            bit = "x??";
                            break;
                    }
                    report_bug.Message += "\r\n" + MessageEditor_WPF.Utilities.OSVersionInfo.Name + " " + MessageEditor_WPF.Utilities.OSVersionInfo.Edition + " " + bit + " " + MessageEditor_WPF.Utilities.OSVersionInfo.VersionString;
                }
                catch
                {
                    report_bug.Message += "\r\nUnknown Windows Version";
                }



                // The stack trace is capped at 1400 characters, and a null trace is checked before
                // Length is read.
                if (exception_from_thread.StackTrace != null && exception_from_thread.StackTrace.Length > 1400)
                {
                    report_bug.Message += "\r\n\r\n" + exception_from_thread.StackTrace.Substring(0, 1400);
                }
                else
                {
                    report_bug.Message += "\r\n\r\n" + exception_from_thread.StackTrace;
                }

                // The report form gets its own STA thread and message loop, because the main loop
                // has already ended. Main returns 0 right after Start, while this foreground
                // thread keeps the process alive until the report closes.
                var t = new Thread(
               (obj) =>
               {
                   Application.Run(report_bug);
               });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
            return 0;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Unsubscribing first means an exception raised while this report is being built or
            // shown does not re-enter the handler.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            exception_from_thread = (Exception)e.ExceptionObject;
            OperatingSystem os = Environment.OSVersion;

            ErrorReporter report_bug = new ErrorReporter();
            report_bug.AllowRestart = false;
            report_bug.Message = "Message: " + GetInnerErrorMessage(exception_from_thread);
            report_bug.Message += "\r\nVersion: " + Form1.APPLICATION_VERSION;
            try
            {
                string bit = "";
                switch (MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorBits)
                {
                    case MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorArchitecture.x32:
                        bit = "x32";
                        break;
                    case MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorArchitecture.x64:
                        bit = "x64";
                        break;
                    case MessageEditor_WPF.Utilities.OSVersionInfo.ProcessorArchitecture.i64:
                        bit = "i64";
                        break;
                    default:
                        bit = "x??";
                        break;
                }
                report_bug.Message += "\r\n" + MessageEditor_WPF.Utilities.OSVersionInfo.Name + " " + MessageEditor_WPF.Utilities.OSVersionInfo.Edition + " " + bit + " " + MessageEditor_WPF.Utilities.OSVersionInfo.VersionString;
            }
            catch
            {
                report_bug.Message += "\r\nUnknown Windows Version";
            }

            // Unlike Main, this reads StackTrace.Length without a null check.
            if (exception_from_thread.StackTrace.Length > 1400)
            {
                report_bug.Message += "\r\n\r\n" + exception_from_thread.StackTrace.Substring(0, 1400);
            }
            else
            {
                report_bug.Message += "\r\n\r\n" + exception_from_thread.StackTrace;
            }

            if (!ShowOnce)
            {

                // ShowDialog blocks the thread that raised the exception until the user closes the
                // report.
                report_bug.ShowDialog();
                ShowOnce = true;

            }

            try
            {
                // Any exception from Exit is swallowed, so the handler itself does not throw.
                Application.Exit();
            }
            catch { }
        }
        static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            exception_from_thread = e.Exception;
            // This event may be raised off the UI thread, so Close is marshalled with BeginInvoke.
            // If the form has no handle yet, the exception is only recorded and the form keeps
            // running.
            if (app.IsHandleCreated)
                app.BeginInvoke(new MethodInvoker(app.Close));
        }
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            exception_from_thread = e.Exception;
            // This event is raised on the UI thread, so Close is called directly. Run then returns
            // and Main reports the stored exception.
            app.Close();
        }
        /// <summary>
        /// Joins the messages of the whole InnerException chain, outermost first. For example, "A"
        /// wrapping "B" wrapping "C" gives "A; B; C".
        /// </summary>
        private static string GetInnerErrorMessage(Exception ex)
        {
            if (ex.InnerException != null)
                return ex.Message + "; " + Program.GetInnerErrorMessage(ex.InnerException);
            return ex.Message;
        }
    }
}
