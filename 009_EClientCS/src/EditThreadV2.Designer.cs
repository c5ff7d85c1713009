namespace E_ClientCS
{
    partial class EditThreadV2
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
            this.lblMessages = new System.Windows.Forms.Label();
            this.clbMessages = new System.Windows.Forms.CheckedListBox();
            this.lblStart = new System.Windows.Forms.Label();
            this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
            this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.lblStop = new System.Windows.Forms.Label();
            this.dtpStopDate = new System.Windows.Forms.DateTimePicker();
            this.dtpStopTime = new System.Windows.Forms.DateTimePicker();
            this.lblDays = new System.Windows.Forms.Label();
            this.cbSun = new System.Windows.Forms.CheckBox();
            this.cbMon = new System.Windows.Forms.CheckBox();
            this.cbTue = new System.Windows.Forms.CheckBox();
            this.cbWed = new System.Windows.Forms.CheckBox();
            this.cbThu = new System.Windows.Forms.CheckBox();
            this.cbFri = new System.Windows.Forms.CheckBox();
            this.cbSat = new System.Windows.Forms.CheckBox();
            this.rbAdditive = new System.Windows.Forms.RadioButton();
            this.rbExclusive = new System.Windows.Forms.RadioButton();
            this.btnColor = new System.Windows.Forms.Button();
            this.btnScheduleOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(12, 15);
            this.lblName.Text = "Task name:";
            this.lblName.Name = "lblName";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(100, 12);
            this.tbName.Size = new System.Drawing.Size(300, 20);
            this.tbName.TabIndex = 0;
            this.tbName.Name = "tbName";
            // 
            // lblMessages
            // 
            this.lblMessages.AutoSize = true;
            this.lblMessages.Location = new System.Drawing.Point(12, 41);
            this.lblMessages.Text = "Messages:";
            this.lblMessages.Name = "lblMessages";
            // 
            // clbMessages
            // 
            this.clbMessages.CheckOnClick = true;
            this.clbMessages.Location = new System.Drawing.Point(100, 41);
            this.clbMessages.Size = new System.Drawing.Size(300, 124);
            this.clbMessages.TabIndex = 1;
            this.clbMessages.Name = "clbMessages";
            // 
            // lblStart
            // 
            this.lblStart.AutoSize = true;
            this.lblStart.Location = new System.Drawing.Point(12, 177);
            this.lblStart.Text = "Starts:";
            this.lblStart.Name = "lblStart";
            // 
            // dtpStartDate
            // 
            this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStartDate.Location = new System.Drawing.Point(100, 174);
            this.dtpStartDate.Size = new System.Drawing.Size(150, 20);
            this.dtpStartDate.TabIndex = 2;
            this.dtpStartDate.Name = "dtpStartDate";
            // 
            // dtpStartTime
            // 
            this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpStartTime.Location = new System.Drawing.Point(256, 174);
            this.dtpStartTime.ShowUpDown = true;
            this.dtpStartTime.Size = new System.Drawing.Size(144, 20);
            this.dtpStartTime.TabIndex = 3;
            this.dtpStartTime.Name = "dtpStartTime";
            // 
            // lblStop
            // 
            this.lblStop.AutoSize = true;
            this.lblStop.Location = new System.Drawing.Point(12, 203);
            this.lblStop.Text = "Ends:";
            this.lblStop.Name = "lblStop";
            // 
            // dtpStopDate
            // 
            this.dtpStopDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStopDate.Location = new System.Drawing.Point(100, 200);
            this.dtpStopDate.Size = new System.Drawing.Size(150, 20);
            this.dtpStopDate.TabIndex = 4;
            this.dtpStopDate.Name = "dtpStopDate";
            // 
            // dtpStopTime
            // 
            this.dtpStopTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpStopTime.Location = new System.Drawing.Point(256, 200);
            this.dtpStopTime.ShowUpDown = true;
            this.dtpStopTime.Size = new System.Drawing.Size(144, 20);
            this.dtpStopTime.TabIndex = 5;
            this.dtpStopTime.Name = "dtpStopTime";
            // 
            // lblDays
            // 
            this.lblDays.AutoSize = true;
            this.lblDays.Location = new System.Drawing.Point(12, 229);
            this.lblDays.Text = "Days:";
            this.lblDays.Name = "lblDays";
            // 
            // cbSun
            // 
            this.cbSun.AutoSize = true;
            this.cbSun.Checked = true;
            this.cbSun.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSun.Location = new System.Drawing.Point(100, 228);
            this.cbSun.TabIndex = 6;
            this.cbSun.Text = "Sun";
            this.cbSun.UseVisualStyleBackColor = true;
            this.cbSun.Name = "cbSun";
            // 
            // cbMon
            // 
            this.cbMon.AutoSize = true;
            this.cbMon.Checked = true;
            this.cbMon.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMon.Location = new System.Drawing.Point(143, 228);
            this.cbMon.TabIndex = 7;
            this.cbMon.Text = "Mon";
            this.cbMon.UseVisualStyleBackColor = true;
            this.cbMon.Name = "cbMon";
            // 
            // cbTue
            // 
            this.cbTue.AutoSize = true;
            this.cbTue.Checked = true;
            this.cbTue.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTue.Location = new System.Drawing.Point(186, 228);
            this.cbTue.TabIndex = 8;
            this.cbTue.Text = "Tue";
            this.cbTue.UseVisualStyleBackColor = true;
            this.cbTue.Name = "cbTue";
            // 
            // cbWed
            // 
            this.cbWed.AutoSize = true;
            this.cbWed.Checked = true;
            this.cbWed.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbWed.Location = new System.Drawing.Point(229, 228);
            this.cbWed.TabIndex = 9;
            this.cbWed.Text = "Wed";
            this.cbWed.UseVisualStyleBackColor = true;
            this.cbWed.Name = "cbWed";
            // 
            // cbThu
            // 
            this.cbThu.AutoSize = true;
            this.cbThu.Checked = true;
            this.cbThu.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbThu.Location = new System.Drawing.Point(272, 228);
            this.cbThu.TabIndex = 10;
            this.cbThu.Text = "Thu";
            this.cbThu.UseVisualStyleBackColor = true;
            this.cbThu.Name = "cbThu";
            // 
            // cbFri
            // 
            this.cbFri.AutoSize = true;
            this.cbFri.Checked = true;
            this.cbFri.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbFri.Location = new System.Drawing.Point(315, 228);
            this.cbFri.TabIndex = 11;
            this.cbFri.Text = "Fri";
            this.cbFri.UseVisualStyleBackColor = true;
            this.cbFri.Name = "cbFri";
            // 
            // cbSat
            // 
            this.cbSat.AutoSize = true;
            this.cbSat.Checked = true;
            this.cbSat.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSat.Location = new System.Drawing.Point(358, 228);
            this.cbSat.TabIndex = 12;
            this.cbSat.Text = "Sat";
            this.cbSat.UseVisualStyleBackColor = true;
            this.cbSat.Name = "cbSat";
            // 
            // rbAdditive
            // 
            this.rbAdditive.AutoSize = true;
            this.rbAdditive.Checked = true;
            this.rbAdditive.Location = new System.Drawing.Point(100, 254);
            this.rbAdditive.TabIndex = 13;
            this.rbAdditive.TabStop = true;
            this.rbAdditive.Text = "Play with other tasks";
            this.rbAdditive.UseVisualStyleBackColor = true;
            this.rbAdditive.Name = "rbAdditive";
            // 
            // rbExclusive
            // 
            this.rbExclusive.AutoSize = true;
            this.rbExclusive.Location = new System.Drawing.Point(256, 254);
            this.rbExclusive.TabIndex = 14;
            this.rbExclusive.Text = "Play only this task";
            this.rbExclusive.UseVisualStyleBackColor = true;
            this.rbExclusive.Name = "rbExclusive";
            // 
            // btnColor
            // 
            this.btnColor.Location = new System.Drawing.Point(12, 290);
            this.btnColor.Size = new System.Drawing.Size(75, 23);
            this.btnColor.TabIndex = 15;
            this.btnColor.Text = "Colour...";
            this.btnColor.UseVisualStyleBackColor = false;
            this.btnColor.Name = "btnColor";
            this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
            // 
            // btnScheduleOK
            // 
            this.btnScheduleOK.Location = new System.Drawing.Point(244, 290);
            this.btnScheduleOK.Size = new System.Drawing.Size(75, 23);
            this.btnScheduleOK.TabIndex = 16;
            this.btnScheduleOK.Text = "OK";
            this.btnScheduleOK.UseVisualStyleBackColor = true;
            this.btnScheduleOK.Name = "btnScheduleOK";
            this.btnScheduleOK.Click += new System.EventHandler(this.btnScheduleOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(325, 290);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 17;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // EditThreadV2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(412, 325);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Schedule Task";
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnScheduleOK);
            this.Controls.Add(this.btnColor);
            this.Controls.Add(this.rbExclusive);
            this.Controls.Add(this.rbAdditive);
            this.Controls.Add(this.cbSat);
            this.Controls.Add(this.cbFri);
            this.Controls.Add(this.cbThu);
            this.Controls.Add(this.cbWed);
            this.Controls.Add(this.cbTue);
            this.Controls.Add(this.cbMon);
            this.Controls.Add(this.cbSun);
            this.Controls.Add(this.lblDays);
            this.Controls.Add(this.dtpStopTime);
            this.Controls.Add(this.dtpStopDate);
            this.Controls.Add(this.lblStop);
            this.Controls.Add(this.dtpStartTime);
            this.Controls.Add(this.dtpStartDate);
            this.Controls.Add(this.lblStart);
            this.Controls.Add(this.clbMessages);
            this.Controls.Add(this.lblMessages);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.lblName);
            this.Name = "EditThreadV2";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label lblMessages;
        private System.Windows.Forms.CheckedListBox clbMessages;
        private System.Windows.Forms.Label lblStart;
        private System.Windows.Forms.DateTimePicker dtpStartDate;
        private System.Windows.Forms.DateTimePicker dtpStartTime;
        private System.Windows.Forms.Label lblStop;
        private System.Windows.Forms.DateTimePicker dtpStopDate;
        private System.Windows.Forms.DateTimePicker dtpStopTime;
        private System.Windows.Forms.Label lblDays;
        private System.Windows.Forms.CheckBox cbSun;
        private System.Windows.Forms.CheckBox cbMon;
        private System.Windows.Forms.CheckBox cbTue;
        private System.Windows.Forms.CheckBox cbWed;
        private System.Windows.Forms.CheckBox cbThu;
        private System.Windows.Forms.CheckBox cbFri;
        private System.Windows.Forms.CheckBox cbSat;
        private System.Windows.Forms.RadioButton rbAdditive;
        private System.Windows.Forms.RadioButton rbExclusive;
        private System.Windows.Forms.Button btnColor;
        public System.Windows.Forms.Button btnScheduleOK;
        public System.Windows.Forms.Button btnCancel;
    }
}
