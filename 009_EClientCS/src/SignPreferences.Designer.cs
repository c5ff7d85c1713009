namespace E_ClientCS
{
    partial class SignPreferences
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
            this.lblName = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.lblWidth = new System.Windows.Forms.Label();
            this.nudWidth = new System.Windows.Forms.NumericUpDown();
            this.lblHeight = new System.Windows.Forms.Label();
            this.nudHeight = new System.Windows.Forms.NumericUpDown();
            this.lblIP = new System.Windows.Forms.Label();
            this.tbIP = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.tbPort = new System.Windows.Forms.TextBox();
            this.lblSerialNumber = new System.Windows.Forms.Label();
            this.tbSerialNumber = new System.Windows.Forms.TextBox();
            this.lblHoldTime = new System.Windows.Forms.Label();
            this.nudHoldTime = new System.Windows.Forms.NumericUpDown();
            this.lblPixelPitch = new System.Windows.Forms.Label();
            this.nudPixelPitch = new System.Windows.Forms.NumericUpDown();
            this.cbColor = new System.Windows.Forms.CheckBox();
            this.cbVirtualPixel = new System.Windows.Forms.CheckBox();
            this.cbAutoZoom = new System.Windows.Forms.CheckBox();
            this.cbPixelPerfect = new System.Windows.Forms.CheckBox();
            this.cbWideTaskView = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(12, 15);
            this.lblName.Text = "Name:";
            this.lblName.Name = "lblName";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(120, 12);
            this.tbName.Size = new System.Drawing.Size(150, 20);
            this.tbName.TabIndex = 0;
            this.tbName.Name = "tbName";
            // 
            // lblWidth
            // 
            this.lblWidth.AutoSize = true;
            this.lblWidth.Location = new System.Drawing.Point(12, 41);
            this.lblWidth.Text = "Width:";
            this.lblWidth.Name = "lblWidth";
            // 
            // nudWidth
            // 
            this.nudWidth.Location = new System.Drawing.Point(120, 38);
            this.nudWidth.Size = new System.Drawing.Size(150, 20);
            this.nudWidth.TabIndex = 1;
            this.nudWidth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudWidth.Maximum = new decimal(new int[] { 4096, 0, 0, 0 });
            this.nudWidth.Name = "nudWidth";
            // 
            // lblHeight
            // 
            this.lblHeight.AutoSize = true;
            this.lblHeight.Location = new System.Drawing.Point(12, 67);
            this.lblHeight.Text = "Height:";
            this.lblHeight.Name = "lblHeight";
            // 
            // nudHeight
            // 
            this.nudHeight.Location = new System.Drawing.Point(120, 64);
            this.nudHeight.Size = new System.Drawing.Size(150, 20);
            this.nudHeight.TabIndex = 2;
            this.nudHeight.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudHeight.Maximum = new decimal(new int[] { 4096, 0, 0, 0 });
            this.nudHeight.Name = "nudHeight";
            // 
            // lblIP
            // 
            this.lblIP.AutoSize = true;
            this.lblIP.Location = new System.Drawing.Point(12, 93);
            this.lblIP.Text = "IP Address:";
            this.lblIP.Name = "lblIP";
            // 
            // tbIP
            // 
            this.tbIP.Location = new System.Drawing.Point(120, 90);
            this.tbIP.Size = new System.Drawing.Size(150, 20);
            this.tbIP.TabIndex = 3;
            this.tbIP.Name = "tbIP";
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(12, 119);
            this.lblPort.Text = "Port:";
            this.lblPort.Name = "lblPort";
            // 
            // tbPort
            // 
            this.tbPort.Location = new System.Drawing.Point(120, 116);
            this.tbPort.Size = new System.Drawing.Size(150, 20);
            this.tbPort.TabIndex = 4;
            this.tbPort.Name = "tbPort";
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.AutoSize = true;
            this.lblSerialNumber.Location = new System.Drawing.Point(12, 145);
            this.lblSerialNumber.Text = "Serial Number:";
            this.lblSerialNumber.Name = "lblSerialNumber";
            // 
            // tbSerialNumber
            // 
            this.tbSerialNumber.Location = new System.Drawing.Point(120, 142);
            this.tbSerialNumber.Size = new System.Drawing.Size(150, 20);
            this.tbSerialNumber.TabIndex = 5;
            this.tbSerialNumber.Name = "tbSerialNumber";
            // 
            // lblHoldTime
            // 
            this.lblHoldTime.AutoSize = true;
            this.lblHoldTime.Location = new System.Drawing.Point(12, 171);
            this.lblHoldTime.Text = "Hold Time (s):";
            this.lblHoldTime.Name = "lblHoldTime";
            // 
            // nudHoldTime
            // 
            this.nudHoldTime.Location = new System.Drawing.Point(120, 168);
            this.nudHoldTime.Size = new System.Drawing.Size(150, 20);
            this.nudHoldTime.TabIndex = 6;
            this.nudHoldTime.DecimalPlaces = 1;
            this.nudHoldTime.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
            this.nudHoldTime.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.nudHoldTime.Name = "nudHoldTime";
            // 
            // lblPixelPitch
            // 
            this.lblPixelPitch.AutoSize = true;
            this.lblPixelPitch.Location = new System.Drawing.Point(12, 197);
            this.lblPixelPitch.Text = "Pixel Pitch (mm):";
            this.lblPixelPitch.Name = "lblPixelPitch";
            // 
            // nudPixelPitch
            // 
            this.nudPixelPitch.Location = new System.Drawing.Point(120, 194);
            this.nudPixelPitch.Size = new System.Drawing.Size(150, 20);
            this.nudPixelPitch.TabIndex = 7;
            this.nudPixelPitch.DecimalPlaces = 1;
            this.nudPixelPitch.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPixelPitch.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.nudPixelPitch.Name = "nudPixelPitch";
            // 
            // cbColor
            // 
            this.cbColor.AutoSize = true;
            this.cbColor.Location = new System.Drawing.Point(120, 220);
            this.cbColor.TabIndex = 8;
            this.cbColor.Text = "Colour sign";
            this.cbColor.UseVisualStyleBackColor = true;
            this.cbColor.Name = "cbColor";
            // 
            // cbVirtualPixel
            // 
            this.cbVirtualPixel.AutoSize = true;
            this.cbVirtualPixel.Location = new System.Drawing.Point(120, 243);
            this.cbVirtualPixel.TabIndex = 9;
            this.cbVirtualPixel.Text = "Virtual pixels";
            this.cbVirtualPixel.UseVisualStyleBackColor = true;
            this.cbVirtualPixel.Name = "cbVirtualPixel";
            // 
            // cbAutoZoom
            // 
            this.cbAutoZoom.AutoSize = true;
            this.cbAutoZoom.Location = new System.Drawing.Point(120, 266);
            this.cbAutoZoom.TabIndex = 10;
            this.cbAutoZoom.Text = "Zoom to fit";
            this.cbAutoZoom.UseVisualStyleBackColor = true;
            this.cbAutoZoom.Name = "cbAutoZoom";
            // 
            // cbPixelPerfect
            // 
            this.cbPixelPerfect.AutoSize = true;
            this.cbPixelPerfect.Location = new System.Drawing.Point(120, 289);
            this.cbPixelPerfect.TabIndex = 11;
            this.cbPixelPerfect.Text = "Pixel perfect";
            this.cbPixelPerfect.UseVisualStyleBackColor = true;
            this.cbPixelPerfect.Name = "cbPixelPerfect";
            // 
            // cbWideTaskView
            // 
            this.cbWideTaskView.AutoSize = true;
            this.cbWideTaskView.Location = new System.Drawing.Point(120, 312);
            this.cbWideTaskView.TabIndex = 12;
            this.cbWideTaskView.Text = "Wide task view";
            this.cbWideTaskView.UseVisualStyleBackColor = true;
            this.cbWideTaskView.Name = "cbWideTaskView";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(114, 343);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 13;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(195, 343);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Name = "btnCancel";
            // 
            // SignPreferences
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 378);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sign Preferences";
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cbWideTaskView);
            this.Controls.Add(this.cbPixelPerfect);
            this.Controls.Add(this.cbAutoZoom);
            this.Controls.Add(this.cbVirtualPixel);
            this.Controls.Add(this.cbColor);
            this.Controls.Add(this.nudPixelPitch);
            this.Controls.Add(this.lblPixelPitch);
            this.Controls.Add(this.nudHoldTime);
            this.Controls.Add(this.lblHoldTime);
            this.Controls.Add(this.tbSerialNumber);
            this.Controls.Add(this.lblSerialNumber);
            this.Controls.Add(this.tbPort);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.tbIP);
            this.Controls.Add(this.lblIP);
            this.Controls.Add(this.nudHeight);
            this.Controls.Add(this.lblHeight);
            this.Controls.Add(this.nudWidth);
            this.Controls.Add(this.lblWidth);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.lblName);
            this.Name = "SignPreferences";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label lblWidth;
        private System.Windows.Forms.NumericUpDown nudWidth;
        private System.Windows.Forms.Label lblHeight;
        private System.Windows.Forms.NumericUpDown nudHeight;
        private System.Windows.Forms.Label lblIP;
        private System.Windows.Forms.TextBox tbIP;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox tbPort;
        private System.Windows.Forms.Label lblSerialNumber;
        private System.Windows.Forms.TextBox tbSerialNumber;
        private System.Windows.Forms.Label lblHoldTime;
        private System.Windows.Forms.NumericUpDown nudHoldTime;
        private System.Windows.Forms.Label lblPixelPitch;
        private System.Windows.Forms.NumericUpDown nudPixelPitch;
        private System.Windows.Forms.CheckBox cbColor;
        private System.Windows.Forms.CheckBox cbVirtualPixel;
        private System.Windows.Forms.CheckBox cbAutoZoom;
        private System.Windows.Forms.CheckBox cbPixelPerfect;
        private System.Windows.Forms.CheckBox cbWideTaskView;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
