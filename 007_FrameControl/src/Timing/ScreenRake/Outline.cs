#region Using directives
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace FrameControl.Timing.ScreenRake
{
    /// <summary>
    /// Borderless window drawn round the screen-rake capture area: a one-pixel red frame with a
    /// see-through middle, so the user sees what is being sent to the sign.
    /// </summary>
    public class Outline : Form
    {
        public Outline(int x, int y, int width, int height, string appCheck, int delay, bool onTop, SignSettingsData settings)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Bounds = new Rectangle(x, y, width, height);
            TopMost = onTop;
            BackColor = Color.Magenta;
            TransparencyKey = Color.Magenta;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(Pens.Red, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
    }
}
