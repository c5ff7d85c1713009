using System;
using System.Windows.Forms;

namespace E_ClientCS
{
    /// <summary>
    /// First-run setup that Form1 shows modally: where the content folder goes, whether content
    /// already there is kept, and whether the media folder joins a Windows library. CanceledSetup
    /// stays true unless Install is clicked.
    /// </summary>
    public partial class InstallWizard : Form
    {
        public bool CanceledSetup { get; private set; }
        public string InstallPath { get; private set; }
        public bool UseExistingFolder { get; private set; }
        public bool UseShellLibrary { get; private set; }

        /// <summary>
        /// The content folder Form1 creates under InstallPath.
        /// </summary>
        public string InstallFolder
        {
            get { return Form1.SAVE_DIRECTORY_NAME; }
        }

        /// <param name="savedLocation">Location found in the old program.cfg, or null.</param>
        public InstallWizard(string savedLocation)
        {
            InitializeComponent();
            CanceledSetup = true;
            tbInstallPath.Text = savedLocation ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = tbInstallPath.Text;
            if (fbd.ShowDialog(this) == DialogResult.OK)
            {
                tbInstallPath.Text = fbd.SelectedPath;
            }
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            if (tbInstallPath.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please choose a folder for the content.", "Setup");
                return;
            }

            // Form1 joins InstallFolder with "\\", so a trailing separator is dropped here.
            InstallPath = tbInstallPath.Text.Trim().TrimEnd('\\', '/');
            UseExistingFolder = cbUseExisting.Checked;
            UseShellLibrary = cbShellLibrary.Checked;
            CanceledSetup = false;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
