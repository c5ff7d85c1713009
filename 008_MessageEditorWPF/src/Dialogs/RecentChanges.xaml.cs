/*
 * Shows the program's change log, read from a text file embedded in the assembly, and offers
 * buttons that close the window or open a web form.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

using System.Reflection;

namespace MessageEditor_WPF.Dialogs
{
    public partial class RecentChanges : Window
    {
        public RecentChanges()
        {
            this.InitializeComponent();

            this.textBox1.Text = LogText;
        }

        /// <summary>
        /// Static, so the log can be read without creating the window. It loads
        /// MessageEditor_WPF.RecentChanges.txt from the assembly that holds MainWindow, and reads
        /// the whole stream on each call.
        /// </summary>
        public static string LogText
        {
            get
            {
                using(Stream resourceManifestStream = Assembly.GetAssembly(typeof(MainWindow)).GetManifestResourceStream("MessageEditor_WPF.RecentChanges.txt"))
                {
                    // If the resource name is not found, the stream is null and the StreamReader
                    // constructor throws ArgumentNullException.
                    using(StreamReader reader = new StreamReader(resourceManifestStream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        private void borderMetroButton1_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void borderMetroButton2_OnClick(object sender, RoutedEventArgs e)
        {
            // Process.Start with a web address opens it in the default browser, after which the
            // window closes.
            System.Diagnostics.Process.Start("https://docs.google.com/a/vendorsupport.example/spreadsheet/viewform?formkey=YOUR_FORM_KEY");
            Close();
        }
    }
}
