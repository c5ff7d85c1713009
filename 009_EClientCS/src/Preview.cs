using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FrameControl;

namespace E_ClientCS
{
    /// <summary>
    /// Plays a message from the sign's pack folder as the sign would: frame after frame, each for
    /// its hold time, starting again after the last. It reads the packed file the way the sign's
    /// player does (header, font tables, then LoadNextFrameVP), at the size the sign shows, and
    /// stretches it to the sign's size on screen.
    /// </summary>
    public partial class Preview : Form
    {
        private Stream sPackedFile;
        private MessageBuilder mbPlayer;

        /// <summary>
        /// Size of the packed frames: virtual pixel signs hold half the width and height.
        /// </summary>
        private int iFrameWidth;
        private int iFrameHeight;

        /// <param name="sPackedName">File name of the message in the pack folder.</param>
        public Preview(string sWorkingDirectory, SignConfig scSign, string sPackedName)
        {
            InitializeComponent();
            Text = "Preview: " + sPackedName;
            ClientSize = new Size(scSign.Width, scSign.Height);
            iFrameWidth = scSign.IsVP() ? scSign.Width / 2 : scSign.Width;
            iFrameHeight = scSign.IsVP() ? scSign.Height / 2 : scSign.Height;

            try
            {
                sPackedFile = File.Open(sWorkingDirectory + "\\pack\\" + sPackedName, FileMode.Open, FileAccess.Read, FileShare.Read);
                mbPlayer = new MessageBuilder(sPackedFile, new FrameEdit(iFrameWidth, iFrameHeight, false), iFrameWidth, iFrameHeight, false);
                mbPlayer.DebugLoadHeader();
                mbPlayer.LoadFontTablesVP();
                mbPlayer.SelectFirstFrameVP();
                tFrame.Interval = 1;
                tFrame.Enabled = true;
            }
            catch (Exception)
            {
                Text = "Preview: could not open " + sPackedName;
            }
        }

        /// <summary>
        /// Shows the next frame and waits its hold time. After the last frame it starts again.
        /// </summary>
        private void tFrame_Tick(object sender, EventArgs e)
        {
            FrameEdit feFrame = new FrameEdit(iFrameWidth, iFrameHeight, false);
            bool bLoaded = mbPlayer.LoadNextFrameVP(feFrame);
            if (!bLoaded)
            {
                mbPlayer.SelectFirstFrameVP();
                feFrame = new FrameEdit(iFrameWidth, iFrameHeight, false);
                bLoaded = mbPlayer.LoadNextFrameVP(feFrame);
            }

            if (!bLoaded)
            {
                tFrame.Enabled = false;
                return;
            }

            Image imOld = pbFrame.Image;
            pbFrame.Image = feFrame.GetVPImageNoScale().GetBitmap();
            if (imOld != null)
            {
                imOld.Dispose();
            }

            tFrame.Interval = Math.Max(1, feFrame.GetFrameHoldTime(false));
        }

        private void Preview_FormClosed(object sender, FormClosedEventArgs e)
        {
            tFrame.Enabled = false;
            if (sPackedFile != null)
            {
                sPackedFile.Close();
            }
        }
    }
}
