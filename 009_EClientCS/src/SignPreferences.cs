using System;
using System.Windows.Forms;
using FrameControl;

namespace E_ClientCS
{
    /// <summary>
    /// Edits the settings of one sign in place: OK writes the controls back into MyConfig, Cancel
    /// leaves it as it was. The organizer saves config.cfg after it closes.
    /// </summary>
    public partial class SignPreferences : Form
    {
        private SignConfig scConfig;

        public SignPreferences()
        {
            InitializeComponent();
            NewSign = false;
        }

        public SignConfig MyConfig
        {
            get { return scConfig; }
            set
            {
                scConfig = value;
                tbName.Text = value.Name;
                nudWidth.Value = Clamp(value.Width, nudWidth);
                nudHeight.Value = Clamp(value.Height, nudHeight);
                tbIP.Text = value.IP;
                tbPort.Text = value.Port;
                tbSerialNumber.Text = value.SerialNumber;
                nudHoldTime.Value = Clamp((decimal)value.HoldTime, nudHoldTime);
                nudPixelPitch.Value = Clamp((decimal)value.PixelPitch, nudPixelPitch);
                cbColor.Checked = value.IsColor();
                cbVirtualPixel.Checked = value.IsVirtualPixel;
                cbAutoZoom.Checked = value.AutoZoom;
                cbPixelPerfect.Checked = value.PixelPerfect;
                cbWideTaskView.Checked = value.bWideTaskView;
            }
        }

        /// <summary>
        /// Only a sign that is being added may change its name, size and pixel kind: its folder
        /// and the messages in it are made for them.
        /// </summary>
        public bool NewSign
        {
            get { return tbName.Enabled; }
            set { tbName.Enabled = nudWidth.Enabled = nudHeight.Enabled = cbColor.Enabled = cbVirtualPixel.Enabled = value; }
        }

        private static decimal Clamp(decimal value, NumericUpDown nud)
        {
            return Math.Max(nud.Minimum, Math.Min(nud.Maximum, value));
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            scConfig.Name = tbName.Text.Trim();
            scConfig.Width = (int)nudWidth.Value;
            scConfig.Height = (int)nudHeight.Value;
            scConfig.IP = tbIP.Text.Trim();
            scConfig.Port = tbPort.Text.Trim();
            scConfig.SerialNumber = tbSerialNumber.Text.Trim();
            scConfig.HoldTime = (double)nudHoldTime.Value;
            scConfig.PixelPitch = (double)nudPixelPitch.Value;
            scConfig.IsMonochrome = !cbColor.Checked;
            scConfig.IsVirtualPixel = cbVirtualPixel.Checked;
            scConfig.AutoZoom = cbAutoZoom.Checked;
            scConfig.PixelPerfect = cbPixelPerfect.Checked;
            scConfig.bWideTaskView = cbWideTaskView.Checked;
            DialogResult = DialogResult.OK;
        }
    }
}
