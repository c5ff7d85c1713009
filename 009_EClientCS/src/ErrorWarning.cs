/*
 * Shows an error text in a borderless rich text box on a topmost, centred dialog that has no
 * control box, so its Close button is the way out. That button closes the form passed to the
 * constructor, when one was given, and then the dialog itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace E_ClientCS
{
    public class ErrorWarning : Form
    {
        Form CloseThisForm;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.RichTextBox rtbError;

        public ErrorWarning(Form CloseForm, string ShowErrorMessage)
        {
            InitializeComponent();

            CloseThisForm = CloseForm;

            rtbError.Text = ShowErrorMessage;

            // Setting Visible shows the dialog modelessly from inside the constructor, so callers
            // need not call Show.
            this.Visible = true;
        }

        private void ErrorWarning_Load(object sender, EventArgs e)
        {

        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (CloseThisForm != null)
            {
                CloseThisForm.Close();
            }
            this.Close();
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
            this.button1 = new System.Windows.Forms.Button();
            this.rtbError = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(109, 101);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // rtbError
            // 
            this.rtbError.BackColor = System.Drawing.SystemColors.Control;
            this.rtbError.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbError.Location = new System.Drawing.Point(12, 18);
            this.rtbError.Name = "rtbError";
            this.rtbError.Size = new System.Drawing.Size(268, 77);
            this.rtbError.TabIndex = 3;
            this.rtbError.Text = "";
            // 
            // ErrorWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 136);
            this.ControlBox = false;
            this.Controls.Add(this.rtbError);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "ErrorWarning";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Warning Error";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ErrorWarning_Load);
            this.ResumeLayout(false);
        }
    }
}
