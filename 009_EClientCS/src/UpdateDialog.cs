/*
 * When shown, the dialog first checks whether the program was network-deployed. If so, it queues
 * the update query on a pool thread. The outcome comes back in an UpdateEventArgs, which
 * ShowResult moves onto the UI thread before touching controls. The Update button stays disabled
 * unless the result reports an available version. Pressing it installs synchronously and then
 * offers a restart.
 */
using System;
using System.Deployment.Application;
using System.Threading;
using System.Windows.Forms;

namespace E_ClientCS
{
    /// <summary>
    /// Checks the program's deployment location for a newer version and installs it on request.
    /// A copy that was not installed from a deployment location says so and checks nothing.
    /// </summary>
    public partial class UpdateDialog : Form
    {
        public UpdateDialog()
        {
            InitializeComponent();
        }

        private void UpdateDialog_Shown(object sender, EventArgs e)
        {
            if (!ApplicationDeployment.IsNetworkDeployed)
            {
                lblStatus.Text = "This copy of the program was not installed from an update location, so it cannot check for updates.";
                return;
            }

            lblStatus.Text = "Checking for updates...";
            // The check starts from Shown rather than the constructor, so the window handle
            // already exists when ShowResult calls BeginInvoke.
            ThreadPool.QueueUserWorkItem(CheckForUpdate);
        }

        /// <summary>
        /// Runs off the UI thread, because the check waits on the network.
        /// </summary>
        private void CheckForUpdate(object state)
        {
            UpdateEventArgs ueaResult = new UpdateEventArgs();
            try
            {
                ueaResult.UpdateCheckInfo = ApplicationDeployment.CurrentDeployment.CheckForDetailedUpdate();
            }
            catch (Exception ex)
            {
                ueaResult.ErrorMessage = ex.Message;
            }
            // Only one of ErrorMessage or UpdateCheckInfo is set here, and ShowResult tests
            // ErrorMessage first.
            ShowResult(ueaResult);
        }

        private void ShowResult(UpdateEventArgs ueaResult)
        {
            // On the pool thread this re-posts itself to the UI thread and returns. The IsDisposed
            // check skips posting when the dialog has already closed.
            if (InvokeRequired)
            {
                if (!IsDisposed)
                {
                    BeginInvoke(new Action<UpdateEventArgs>(ShowResult), ueaResult);
                }
                return;
            }

            if (ueaResult.ErrorMessage != null)
            {
                lblStatus.Text = "The update check failed: " + ueaResult.ErrorMessage;
            }
            else if (ueaResult.UpdateCheckInfo.UpdateAvailable)
            {
                lblStatus.Text = "Version " + ueaResult.UpdateCheckInfo.AvailableVersion + " is available.";
                btnUpdate.Enabled = true;
            }
            else
            {
                lblStatus.Text = "This is the latest version.";
            }
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            btnUpdate.Enabled = false;
            lblStatus.Text = "Updating...";
            try
            {
                // This blocks the UI thread until the install finishes. On failure the button
                // stays disabled and the dialog remains open.
                ApplicationDeployment.CurrentDeployment.Update();
            }
            catch (Exception ex)
            {
                lblStatus.Text = "The update failed: " + ex.Message;
                return;
            }

            if (MessageBox.Show("The update is installed. Restart the program now to use it?", "Update", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Application.Restart();
            }
            Close();
        }
    }
}
