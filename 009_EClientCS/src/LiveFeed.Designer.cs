namespace E_ClientCS
{
    partial class LiveFeed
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveFeed));
            this.pBackground = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.tUpdateBackground = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.lblConnecting = new System.Windows.Forms.Label();
            this.pBackground.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pBackground
            // 
            this.pBackground.BackColor = System.Drawing.Color.Black;
            this.pBackground.Controls.Add(this.panel1);
            this.pBackground.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pBackground.Location = new System.Drawing.Point(0, 0);
            this.pBackground.Name = "pBackground";
            this.pBackground.Size = new System.Drawing.Size(557, 377);
            this.pBackground.TabIndex = 0;
            this.pBackground.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            this.pBackground.MouseHover += new System.EventHandler(this.LiveFeed_MouseHover);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Gray;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnClose.ForeColor = System.Drawing.Color.White;
            this.btnClose.Location = new System.Drawing.Point(489, 1);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // tUpdateBackground
            // 
            this.tUpdateBackground.Tick += new System.EventHandler(this.tHideControls_Tick);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.lblConnecting);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(-11, 351);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(576, 27);
            this.panel1.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(15, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Status:";
            // 
            // lblConnecting
            // 
            this.lblConnecting.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblConnecting.AutoSize = true;
            this.lblConnecting.ForeColor = System.Drawing.Color.White;
            this.lblConnecting.Location = new System.Drawing.Point(61, 6);
            this.lblConnecting.Name = "lblConnecting";
            this.lblConnecting.Size = new System.Drawing.Size(10, 13);
            this.lblConnecting.TabIndex = 1;
            this.lblConnecting.Text = "-";
            // 
            // LiveFeed
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(557, 377);
            this.Controls.Add(this.pBackground);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LiveFeed";
            this.Text = "Live View";
            this.MouseLeave += new System.EventHandler(this.LiveFeed_MouseLeave);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LiveFeed_FormClosing);
            this.Resize += new System.EventHandler(this.LiveFeed_Resize);
            this.MouseHover += new System.EventHandler(this.LiveFeed_MouseHover);
            this.pBackground.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pBackground;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Timer tUpdateBackground;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblConnecting;
        private System.Windows.Forms.Label label1;
    }
}
