/*
 * Lays out a fixed-size, always-on-top dialog with a warning label and three buttons. It attaches
 * no click handlers and sets no DialogResult, so what each button does depends entirely on what
 * the owner hooks onto the public fields.
 */
using System;
using System.Windows.Forms;

namespace E_ClientCS
{
    /// <summary>
    /// Asked when a message editor with unsaved changes is closed. The editor wires the three
    /// public buttons itself: Save, Cancel (keep editing) and Exit (close without saving).
    /// </summary>
    public class SaveWarning : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblWarning;
        public System.Windows.Forms.Button btnSave;
        public System.Windows.Forms.Button btnCancel;
        public System.Windows.Forms.Button btnExit;

        public SaveWarning()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ControlBox is turned off below, so the title bar has no close box and the buttons are
        /// the visible way out.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblWarning = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblWarning
            // 
            this.lblWarning.Location = new System.Drawing.Point(12, 12);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(300, 40);
            this.lblWarning.TabIndex = 0;
            this.lblWarning.Text = "This message has unsaved changes. Save them before closing?";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(12, 60);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(90, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(117, 60);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(222, 60);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(90, 23);
            this.btnExit.TabIndex = 3;
            this.btnExit.Text = "Don't Save";
            this.btnExit.UseVisualStyleBackColor = true;
            // 
            // SaveWarning
            // 
            this.ClientSize = new System.Drawing.Size(324, 95);
            this.ControlBox = false;
            this.Controls.Add(this.lblWarning);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SaveWarning";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Save Message";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
