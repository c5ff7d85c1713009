/*
 * Lets the user pick a frame range in one-based numbers and a single hold time, clamps the
 * starting values to what the controls accept, and converts the range back to zero-based indices
 * when it is read.
 */
using System;
using System.Windows.Forms;
using FrameControl;

namespace E_ClientCS
{
    /// <summary>
    /// Sets one hold time for a range of frames. It opens on the message's current frame and its
    /// hold time; the editor wires btnSaveHT and reads GetHoldTime().
    /// </summary>
    public class FrameHoldTimeForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblFirst;
        private System.Windows.Forms.NumericUpDown nudFirst;
        private System.Windows.Forms.Label lblLast;
        private System.Windows.Forms.NumericUpDown nudLast;
        private System.Windows.Forms.Label lblHoldTime;
        private System.Windows.Forms.NumericUpDown nudHoldTime;
        public System.Windows.Forms.Button btnSaveHT;

        public FrameHoldTimeForm(int frameCount, MessageBuilder mbMessage)
        {
            InitializeComponent();
            // Math.Max keeps Maximum at least 1, the Minimum, even when the message has no frames.
            nudFirst.Maximum = Math.Max(1, frameCount);
            nudLast.Maximum = nudFirst.Maximum;
            // Shows the current frame one-based and clamps it to the last frame: index 4 in a
            // 3-frame message shows 3.
            int iCurrent = Math.Min(mbMessage.GetFrameNumber() + 1, (int)nudFirst.Maximum);
            nudFirst.Value = Math.Max(1, iCurrent);
            nudLast.Value = nudFirst.Value;
            // NumericUpDown.Value throws outside Minimum..Maximum, so the stored hold time is
            // clamped to 1..3600000 first.
            nudHoldTime.Value = Math.Min(Math.Max(mbMessage.GetFrameHoldTime(true), 1), (int)nudHoldTime.Maximum);
        }

        /// <summary>
        /// {first frame, last frame, hold time in ms}, frames counted from 0, as
        /// MessageBuilder.SetHoldTimes reads them.
        /// </summary>
        public int[] GetHoldTime()
        {
            // Min and Max allow a reversed range: from 5 to 2 gives {1, 4, hold}.
            int iFirst = (int)Math.Min(nudFirst.Value, nudLast.Value) - 1;
            int iLast = (int)Math.Max(nudFirst.Value, nudLast.Value) - 1;
            return new int[] { iFirst, iLast, (int)nudHoldTime.Value };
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
            this.lblFirst = new System.Windows.Forms.Label();
            this.nudFirst = new System.Windows.Forms.NumericUpDown();
            this.lblLast = new System.Windows.Forms.Label();
            this.nudLast = new System.Windows.Forms.NumericUpDown();
            this.lblHoldTime = new System.Windows.Forms.Label();
            this.nudHoldTime = new System.Windows.Forms.NumericUpDown();
            this.btnSaveHT = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudFirst)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHoldTime)).BeginInit();
            this.SuspendLayout();
            // 
            // lblFirst
            // 
            this.lblFirst.AutoSize = true;
            this.lblFirst.Location = new System.Drawing.Point(12, 14);
            this.lblFirst.Name = "lblFirst";
            this.lblFirst.Size = new System.Drawing.Size(60, 13);
            this.lblFirst.TabIndex = 0;
            this.lblFirst.Text = "From frame";
            // 
            // nudFirst
            // 
            this.nudFirst.Location = new System.Drawing.Point(110, 12);
            this.nudFirst.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudFirst.Name = "nudFirst";
            this.nudFirst.Size = new System.Drawing.Size(80, 20);
            this.nudFirst.TabIndex = 1;
            this.nudFirst.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // lblLast
            // 
            this.lblLast.AutoSize = true;
            this.lblLast.Location = new System.Drawing.Point(12, 40);
            this.lblLast.Name = "lblLast";
            this.lblLast.Size = new System.Drawing.Size(50, 13);
            this.lblLast.TabIndex = 2;
            this.lblLast.Text = "To frame";
            // 
            // nudLast
            // 
            this.nudLast.Location = new System.Drawing.Point(110, 38);
            this.nudLast.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudLast.Name = "nudLast";
            this.nudLast.Size = new System.Drawing.Size(80, 20);
            this.nudLast.TabIndex = 3;
            this.nudLast.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // lblHoldTime
            // 
            this.lblHoldTime.AutoSize = true;
            this.lblHoldTime.Location = new System.Drawing.Point(12, 66);
            this.lblHoldTime.Name = "lblHoldTime";
            this.lblHoldTime.Size = new System.Drawing.Size(80, 13);
            this.lblHoldTime.TabIndex = 4;
            this.lblHoldTime.Text = "Hold time (ms)";
            // 
            // nudHoldTime
            // 
            this.nudHoldTime.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            this.nudHoldTime.Location = new System.Drawing.Point(110, 64);
            this.nudHoldTime.Maximum = new decimal(new int[] { 3600000, 0, 0, 0 });
            this.nudHoldTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudHoldTime.Name = "nudHoldTime";
            this.nudHoldTime.Size = new System.Drawing.Size(80, 20);
            this.nudHoldTime.TabIndex = 5;
            this.nudHoldTime.Value = new decimal(new int[] { 2000, 0, 0, 0 });
            // 
            // btnSaveHT
            // 
            this.btnSaveHT.Location = new System.Drawing.Point(115, 96);
            this.btnSaveHT.Name = "btnSaveHT";
            this.btnSaveHT.Size = new System.Drawing.Size(75, 23);
            this.btnSaveHT.TabIndex = 6;
            this.btnSaveHT.Text = "Save";
            this.btnSaveHT.UseVisualStyleBackColor = true;
            // 
            // FrameHoldTimeForm
            // 
            this.AcceptButton = this.btnSaveHT;
            this.ClientSize = new System.Drawing.Size(204, 131);
            this.Controls.Add(this.lblFirst);
            this.Controls.Add(this.nudFirst);
            this.Controls.Add(this.lblLast);
            this.Controls.Add(this.nudLast);
            this.Controls.Add(this.lblHoldTime);
            this.Controls.Add(this.nudHoldTime);
            this.Controls.Add(this.btnSaveHT);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrameHoldTimeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Frame Hold Times";
            ((System.ComponentModel.ISupportInitialize)(this.nudFirst)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHoldTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
