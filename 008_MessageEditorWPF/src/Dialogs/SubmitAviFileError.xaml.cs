using System.Windows;

namespace MessageEditor_WPF.Dialogs
{
    /// <summary>
    /// Shows the media report of a video that failed to open, and lets the user send it: the
    /// report goes to the clipboard and the report form (MainWindow.URL_REPORT_FEEDBACK) opens.
    /// </summary>
    public partial class SubmitAviFileError : Window
    {
        public SubmitAviFileError()
        {
            InitializeComponent();
        }

        public string ErrorReport
        {
            get { return textBoxReport.Text; }
            set { textBoxReport.Text = value; }
        }

        private void buttonSend_OnClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(ErrorReport ?? "");
            System.Diagnostics.Process.Start(MainWindow.URL_REPORT_FEEDBACK);
            Close();
        }

        private void buttonClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
