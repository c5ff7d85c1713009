using System;
using System.Windows.Forms;

namespace E_ClientCS
{
    /// <summary>
    /// Crash report shown by Program and SafeThread. It shows Message, and offers Restart only
    /// when AllowRestart is set.
    /// </summary>
    public partial class ErrorReporter : Form
    {
        public ErrorReporter()
        {
            InitializeComponent();
            AllowRestart = false;
        }

        public string Message
        {
            get { return tbMessage.Text; }
            set { tbMessage.Text = value; }
        }

        /// <summary>
        /// Kept in its own field, because a button's Visible reads false while the form is hidden.
        /// </summary>
        private bool bAllowRestart;

        public bool AllowRestart
        {
            get { return bAllowRestart; }
            set
            {
                bAllowRestart = value;
                btnRestart.Visible = value;
            }
        }

        private void btnRestart_Click(object sender, EventArgs e)
        {
            Close();
            Application.Restart();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
