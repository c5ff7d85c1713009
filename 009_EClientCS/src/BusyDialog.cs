/*
 * Shows a fixed "Saving..." tool window with no close box, kept on top and centred on a screen
 * point the caller gives.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace E_ClientCS
{
    /// <summary>
    /// Small top-most "Saving..." box centred on the given screen point, shown while the message
    /// editor saves in the background and closed by it when the save ends.
    /// </summary>
    public class BusyDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblBusy;

        public BusyDialog(int x, int y)
        {
            InitializeComponent();
            // Width and Height include the frame, so the whole window is centred, not just its
            // 200x60 client area; the Manual start position keeps this Location.
            this.Location = new Point(x - (this.Width / 2), y - (this.Height / 2));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblBusy = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblBusy
            // 
            this.lblBusy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblBusy.Location = new System.Drawing.Point(0, 0);
            this.lblBusy.Name = "lblBusy";
            this.lblBusy.Size = new System.Drawing.Size(200, 60);
            this.lblBusy.TabIndex = 0;
            this.lblBusy.Text = "Saving...";
            this.lblBusy.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BusyDialog
            // 
            this.ClientSize = new System.Drawing.Size(200, 60);
            this.ControlBox = false;
            this.Controls.Add(this.lblBusy);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "BusyDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Please wait";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
