namespace E_ClientCS
{
    partial class ServerUpdate
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.pbAllFiles = new System.Windows.Forms.ProgressBar();
            this.tbConsole = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.tsbtnArrow = new System.Windows.Forms.Button();
            this.lblSending = new System.Windows.Forms.Label();
            this.lblSend = new System.Windows.Forms.Label();
            this.tConsoleUpdate = new System.Windows.Forms.Timer(this.components);
            this.cbDateTime = new System.Windows.Forms.CheckBox();
            this.tUpdate = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(260, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(179, 4);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 1;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // pbAllFiles
            // 
            this.pbAllFiles.Location = new System.Drawing.Point(12, 43);
            this.pbAllFiles.Name = "pbAllFiles";
            this.pbAllFiles.Size = new System.Drawing.Size(323, 23);
            this.pbAllFiles.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbAllFiles.TabIndex = 2;
            // 
            // tbConsole
            // 
            this.tbConsole.Location = new System.Drawing.Point(12, 80);
            this.tbConsole.Name = "tbConsole";
            this.tbConsole.ReadOnly = true;
            this.tbConsole.Size = new System.Drawing.Size(323, 186);
            this.tbConsole.TabIndex = 3;
            this.tbConsole.Text = "";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(180)))), ((int)(((byte)(209)))));
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.tsbtnArrow);
            this.panel1.Controls.Add(this.btnUpdate);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Location = new System.Drawing.Point(0, 272);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(349, 30);
            this.panel1.TabIndex = 4;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(86, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(42, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Details:";
            // 
            // tsbtnArrow
            // 
            this.tsbtnArrow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tsbtnArrow.BackColor = System.Drawing.SystemColors.Control;
            this.tsbtnArrow.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.tsbtnArrow.Location = new System.Drawing.Point(133, 4);
            this.tsbtnArrow.Name = "tsbtnArrow";
            this.tsbtnArrow.Size = new System.Drawing.Size(40, 23);
            this.tsbtnArrow.TabIndex = 6;
            this.tsbtnArrow.Text = ">>";
            this.tsbtnArrow.UseVisualStyleBackColor = false;
            this.tsbtnArrow.Click += new System.EventHandler(this.tsbtnArrow_Click);
            // 
            // lblSending
            // 
            this.lblSending.AutoSize = true;
            this.lblSending.Location = new System.Drawing.Point(12, 27);
            this.lblSending.Name = "lblSending";
            this.lblSending.Size = new System.Drawing.Size(49, 13);
            this.lblSending.TabIndex = 5;
            this.lblSending.Text = "Sending:";
            // 
            // lblSend
            // 
            this.lblSend.AutoSize = true;
            this.lblSend.Location = new System.Drawing.Point(67, 27);
            this.lblSend.Name = "lblSend";
            this.lblSend.Size = new System.Drawing.Size(44, 13);
            this.lblSend.TabIndex = 6;
            this.lblSend.Text = "Nothing";
            // 
            // tConsoleUpdate
            // 
            this.tConsoleUpdate.Interval = 250;
            this.tConsoleUpdate.Tick += new System.EventHandler(this.tConsoleUpdate_Tick);
            // 
            // cbDateTime
            // 
            this.cbDateTime.AutoSize = true;
            this.cbDateTime.Checked = true;
            this.cbDateTime.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbDateTime.Location = new System.Drawing.Point(212, 23);
            this.cbDateTime.Name = "cbDateTime";
            this.cbDateTime.Size = new System.Drawing.Size(123, 17);
            this.cbDateTime.TabIndex = 7;
            this.cbDateTime.Text = "Sync Date and Time";
            this.cbDateTime.UseVisualStyleBackColor = true;
            // 
            // tUpdate
            // 
            this.tUpdate.Tick += new System.EventHandler(this.tUpdate_Tick);
            // 
            // ServerUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(347, 302);
            this.ControlBox = false;
            this.Controls.Add(this.cbDateTime);
            this.Controls.Add(this.lblSend);
            this.Controls.Add(this.lblSending);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tbConsole);
            this.Controls.Add(this.pbAllFiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ServerUpdate";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update Sign";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.ProgressBar pbAllFiles;
        private System.Windows.Forms.RichTextBox tbConsole;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblSending;
        private System.Windows.Forms.Label lblSend;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button tsbtnArrow;
        private System.Windows.Forms.Timer tConsoleUpdate;
        private System.Windows.Forms.CheckBox cbDateTime;
        private System.Windows.Forms.Timer tUpdate;
    }
}
