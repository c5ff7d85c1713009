namespace E_ClientCS
{
    partial class InstallWizard
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblPath = new System.Windows.Forms.Label();
            this.tbInstallPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.cbUseExisting = new System.Windows.Forms.CheckBox();
            this.cbShellLibrary = new System.Windows.Forms.CheckBox();
            this.btnInstall = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(12, 15);
            this.lblPath.Name = "lblPath";
            this.lblPath.Text = "Store messages and schedules in:";
            // 
            // tbInstallPath
            // 
            this.tbInstallPath.Location = new System.Drawing.Point(12, 34);
            this.tbInstallPath.Name = "tbInstallPath";
            this.tbInstallPath.Size = new System.Drawing.Size(330, 20);
            this.tbInstallPath.TabIndex = 0;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(348, 32);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // cbUseExisting
            // 
            this.cbUseExisting.AutoSize = true;
            this.cbUseExisting.Checked = true;
            this.cbUseExisting.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbUseExisting.Location = new System.Drawing.Point(12, 64);
            this.cbUseExisting.Name = "cbUseExisting";
            this.cbUseExisting.TabIndex = 2;
            this.cbUseExisting.Text = "Keep the content already in this folder";
            this.cbUseExisting.UseVisualStyleBackColor = true;
            // 
            // cbShellLibrary
            // 
            this.cbShellLibrary.AutoSize = true;
            this.cbShellLibrary.Location = new System.Drawing.Point(12, 87);
            this.cbShellLibrary.Name = "cbShellLibrary";
            this.cbShellLibrary.TabIndex = 3;
            this.cbShellLibrary.Text = "Add a media folder to the Windows libraries (needs administrator rights)";
            this.cbShellLibrary.UseVisualStyleBackColor = true;
            // 
            // btnInstall
            // 
            this.btnInstall.Location = new System.Drawing.Point(267, 120);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(75, 23);
            this.btnInstall.TabIndex = 4;
            this.btnInstall.Text = "Install";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(348, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // InstallWizard
            // 
            this.AcceptButton = this.btnInstall;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(435, 155);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.cbShellLibrary);
            this.Controls.Add(this.cbUseExisting);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.tbInstallPath);
            this.Controls.Add(this.lblPath);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "First Time Setup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblPath;
        private System.Windows.Forms.TextBox tbInstallPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.CheckBox cbUseExisting;
        private System.Windows.Forms.CheckBox cbShellLibrary;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Button btnCancel;
    }
}
