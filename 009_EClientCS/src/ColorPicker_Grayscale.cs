/*
 * Lets the user pick a grey level from 0 to 255, either on a slider with a preview panel or from
 * swatches made by reducing ColorDialog-style custom colours to grey. GetColor builds the
 * swatches, opens the form modally and writes the chosen grey to cResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace E_ClientCS
{
    /// <summary>
    /// Colour picker for monochrome signs: it offers grey levels only. A level comes from the
    /// slider or from one of the custom colours, which are shown (and picked) as their grey.
    /// </summary>
    public class ColorPicker_Grayscale : Form
    {
        public Color cResult;
        /// <summary>
        /// May be null or empty, which just gives no swatches.
        /// </summary>
        private int[] iCustomColors;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TrackBar tbLevel;
        private System.Windows.Forms.Panel pPreview;
        private System.Windows.Forms.FlowLayoutPanel flpCustom;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public ColorPicker_Grayscale(int left, int top)
        {
            InitializeComponent();
            this.Location = new Point(left, top);
            cResult = Color.White;
        }

        /// <summary>
        /// The custom colours in ColorDialog's form (0x00BBGGRR), kept as given.
        /// </summary>
        public int[] CustomColors
        {
            get { return iCustomColors; }
            set { iCustomColors = value; }
        }

        /// <summary>
        /// Shows the picker modally; true when a grey was chosen, which is then in cResult.
        /// </summary>
        public bool GetColor()
        {
            // The swatches are rebuilt on each call, so repeated calls do not stack them.
            flpCustom.Controls.Clear();
            for (int i = 0; iCustomColors != null && i < iCustomColors.Length; i++)
            {
                int c = iCustomColors[i];
                Button bSwatch = new Button();
                bSwatch.Name = "btnCustom" + i;
                bSwatch.Size = new Size(20, 20);
                bSwatch.FlatStyle = FlatStyle.Flat;
                // The bytes are read low to high as red, green and blue. For example, 0x000000FF
                // is pure red, whose HSL brightness of 0.5 gives grey level 127.
                bSwatch.BackColor = Grey(Color.FromArgb(c & 0xFF, (c >> 8) & 0xFF, (c >> 16) & 0xFF));
                bSwatch.Click += new EventHandler(bSwatch_Click);
                flpCustom.Controls.Add(bSwatch);
            }
            // The slider starts at the last result's red channel, which is 255 for the initial
            // white.
            tbLevel.Value = cResult.R;
            // Called directly because setting Value raises ValueChanged only when the value
            // actually changes.
            ShowPreview();
            // Cancelling or closing the window leaves cResult unchanged.
            if (ShowDialog() != DialogResult.OK)
                return false;
            cResult = Color.FromArgb(tbLevel.Value, tbLevel.Value, tbLevel.Value);
            return true;
        }

        private static Color Grey(Color c)
        {
            int iLevel = (int)(c.GetBrightness() * 255);
            return Color.FromArgb(iLevel, iLevel, iLevel);
        }

        private void bSwatch_Click(object sender, EventArgs e)
        {
            // Swatch backgrounds are already grey, so R is the level and always lies within the
            // slider's 0-255 range.
            tbLevel.Value = ((Button)sender).BackColor.R;
        }

        private void ShowPreview()
        {
            pPreview.BackColor = Color.FromArgb(tbLevel.Value, tbLevel.Value, tbLevel.Value);
        }

        private void tbLevel_ValueChanged(object sender, EventArgs e)
        {
            ShowPreview();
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
            this.tbLevel = new System.Windows.Forms.TrackBar();
            this.pPreview = new System.Windows.Forms.Panel();
            this.flpCustom = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.tbLevel)).BeginInit();
            this.SuspendLayout();
            // 
            // tbLevel
            // 
            this.tbLevel.Location = new System.Drawing.Point(12, 12);
            this.tbLevel.Maximum = 255;
            this.tbLevel.Name = "tbLevel";
            this.tbLevel.Size = new System.Drawing.Size(200, 45);
            this.tbLevel.TabIndex = 0;
            this.tbLevel.TickFrequency = 16;
            this.tbLevel.ValueChanged += new System.EventHandler(this.tbLevel_ValueChanged);
            // 
            // pPreview
            // 
            this.pPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pPreview.Location = new System.Drawing.Point(222, 12);
            this.pPreview.Name = "pPreview";
            this.pPreview.Size = new System.Drawing.Size(45, 45);
            this.pPreview.TabIndex = 1;
            // 
            // flpCustom
            // 
            this.flpCustom.Location = new System.Drawing.Point(12, 63);
            this.flpCustom.Name = "flpCustom";
            this.flpCustom.Size = new System.Drawing.Size(255, 52);
            this.flpCustom.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(111, 121);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(192, 121);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ColorPicker_Grayscale
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(279, 156);
            this.Controls.Add(this.tbLevel);
            this.Controls.Add(this.pPreview);
            this.Controls.Add(this.flpCustom);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColorPicker_Grayscale";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Grey Level";
            ((System.ComponentModel.ISupportInitialize)(this.tbLevel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
