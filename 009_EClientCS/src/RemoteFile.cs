using System.Windows.Forms;

namespace E_ClientCS
{
    /// <summary>
    /// File download window that Form1 creates and wires to btnDownload_Click, whose body is
    /// empty. Nothing shows it.
    /// </summary>
    public class RemoteFile : Form
    {
        public Button btnDownload;

        public RemoteFile()
        {
            btnDownload = new Button();
            btnDownload.Location = new System.Drawing.Point(12, 12);
            btnDownload.Size = new System.Drawing.Size(75, 23);
            btnDownload.Text = "Download";
            Controls.Add(btnDownload);
            ClientSize = new System.Drawing.Size(200, 47);
            Text = "Remote Files";
        }
    }
}
