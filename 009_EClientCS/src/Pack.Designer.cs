namespace E_ClientCS
{
	partial class Pack
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pbCurrentFile = new System.Windows.Forms.ProgressBar();
			this.pbAllFiles = new System.Windows.Forms.ProgressBar();
			this.lblFile = new System.Windows.Forms.Label();
			this.lblLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tConverter = new System.Windows.Forms.Timer( this.components );
			this.btnStart = new System.Windows.Forms.Button();
			this.cbRePack = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lblLoad = new System.Windows.Forms.Label();
			this.lblPack = new System.Windows.Forms.Label();
			this.lblTotal = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.lbl1 = new System.Windows.Forms.Label();
			this.lblElapsedTime = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pbCurrentFile
			// 
			this.pbCurrentFile.Location = new System.Drawing.Point( 28, 89 );
			this.pbCurrentFile.Name = "pbCurrentFile";
			this.pbCurrentFile.Size = new System.Drawing.Size( 333, 23 );
			this.pbCurrentFile.TabIndex = 0;
			// 
			// pbAllFiles
			// 
			this.pbAllFiles.Location = new System.Drawing.Point( 28, 137 );
			this.pbAllFiles.Name = "pbAllFiles";
			this.pbAllFiles.Size = new System.Drawing.Size( 333, 23 );
			this.pbAllFiles.TabIndex = 1;
			// 
			// lblFile
			// 
			this.lblFile.AutoSize = true;
			this.lblFile.Location = new System.Drawing.Point( 92, 73 );
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size( 31, 13 );
			this.lblFile.TabIndex = 2;
			this.lblFile.Text = "none";
			// 
			// lblLabel
			// 
			this.lblLabel.AutoSize = true;
			this.lblLabel.Location = new System.Drawing.Point( 25, 73 );
			this.lblLabel.Name = "lblLabel";
			this.lblLabel.Size = new System.Drawing.Size( 61, 13 );
			this.lblLabel.TabIndex = 3;
			this.lblLabel.Text = "Converting:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 25, 121 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 75, 13 );
			this.label1.TabIndex = 4;
			this.label1.Text = "Total Progress";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point( 25, 26 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 335, 13 );
			this.label2.TabIndex = 5;
			this.label2.Text = "Messages must be packed before they can be transmitted to the sign.";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point( 25, 39 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 172, 13 );
			this.label3.TabIndex = 6;
			this.label3.Text = "This proccess may take some time.";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point( 285, 175 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
			// 
			// tConverter
			// 
			this.tConverter.Tick += new System.EventHandler( this.tConverter_Tick );
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point( 204, 175 );
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size( 75, 23 );
			this.btnStart.TabIndex = 8;
			this.btnStart.Text = "Start";
			this.btnStart.UseVisualStyleBackColor = true;
			this.btnStart.Click += new System.EventHandler( this.btnStart_Click );
			// 
			// cbRePack
			// 
			this.cbRePack.AutoSize = true;
			this.cbRePack.Location = new System.Drawing.Point( 228, 66 );
			this.cbRePack.Name = "cbRePack";
			this.cbRePack.Size = new System.Drawing.Size( 133, 17 );
			this.cbRePack.TabIndex = 9;
			this.cbRePack.Text = "Re-Pack All Messages";
			this.cbRePack.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point( 10, 175 );
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size( 60, 13 );
			this.label4.TabIndex = 10;
			this.label4.Text = "Load Time:";
			this.label4.Visible = false;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point( 10, 188 );
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size( 61, 13 );
			this.label5.TabIndex = 11;
			this.label5.Text = "Pack Time:";
			this.label5.Visible = false;
			// 
			// lblLoad
			// 
			this.lblLoad.AutoSize = true;
			this.lblLoad.Location = new System.Drawing.Point( 76, 175 );
			this.lblLoad.Name = "lblLoad";
			this.lblLoad.Size = new System.Drawing.Size( 13, 13 );
			this.lblLoad.TabIndex = 12;
			this.lblLoad.Text = "0";
			this.lblLoad.Visible = false;
			// 
			// lblPack
			// 
			this.lblPack.AutoSize = true;
			this.lblPack.Location = new System.Drawing.Point( 76, 188 );
			this.lblPack.Name = "lblPack";
			this.lblPack.Size = new System.Drawing.Size( 13, 13 );
			this.lblPack.TabIndex = 13;
			this.lblPack.Text = "0";
			this.lblPack.Visible = false;
			// 
			// lblTotal
			// 
			this.lblTotal.AutoSize = true;
			this.lblTotal.Location = new System.Drawing.Point( 171, 175 );
			this.lblTotal.Name = "lblTotal";
			this.lblTotal.Size = new System.Drawing.Size( 13, 13 );
			this.lblTotal.TabIndex = 15;
			this.lblTotal.Text = "0";
			this.lblTotal.Visible = false;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point( 105, 175 );
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size( 60, 13 );
			this.label7.TabIndex = 14;
			this.label7.Text = "Total Time:";
			this.label7.Visible = false;
			// 
			// lbl1
			// 
			this.lbl1.AutoSize = true;
			this.lbl1.Location = new System.Drawing.Point( 92, 188 );
			this.lbl1.Name = "lbl1";
			this.lbl1.Size = new System.Drawing.Size( 74, 13 );
			this.lbl1.TabIndex = 16;
			this.lbl1.Text = "Elasped Time:";
			this.lbl1.Visible = false;
			// 
			// lblElapsedTime
			// 
			this.lblElapsedTime.AutoSize = true;
			this.lblElapsedTime.Location = new System.Drawing.Point( 172, 188 );
			this.lblElapsedTime.Name = "lblElapsedTime";
			this.lblElapsedTime.Size = new System.Drawing.Size( 13, 13 );
			this.lblElapsedTime.TabIndex = 17;
			this.lblElapsedTime.Text = "0";
			this.lblElapsedTime.Visible = false;
			// 
			// Pack
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 397, 203 );
			this.ControlBox = false;
			this.Controls.Add( this.lblElapsedTime );
			this.Controls.Add( this.lbl1 );
			this.Controls.Add( this.lblTotal );
			this.Controls.Add( this.label7 );
			this.Controls.Add( this.lblPack );
			this.Controls.Add( this.lblLoad );
			this.Controls.Add( this.label5 );
			this.Controls.Add( this.label4 );
			this.Controls.Add( this.cbRePack );
			this.Controls.Add( this.btnStart );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.lblLabel );
			this.Controls.Add( this.lblFile );
			this.Controls.Add( this.pbAllFiles );
			this.Controls.Add( this.pbCurrentFile );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "Pack";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Message Packing";
			this.TopMost = true;
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		private System.Windows.Forms.ProgressBar pbCurrentFile;
		private System.Windows.Forms.ProgressBar pbAllFiles;
		private System.Windows.Forms.Label lblFile;
		private System.Windows.Forms.Label lblLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Timer tConverter;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.CheckBox cbRePack;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lblLoad;
		private System.Windows.Forms.Label lblPack;
		private System.Windows.Forms.Label lblTotal;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lbl1;
		private System.Windows.Forms.Label lblElapsedTime;
	}
}
