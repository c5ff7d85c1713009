using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using FileInterface;
using FrameControl;

namespace E_ClientCS
{
    /// <summary>
    /// Sign launcher that Form1 opens. It reads the signs from config.cfg in the working
    /// directory (the format Form1.SaveSigns writes), lets the user add, edit and delete signs,
    /// and opens the organizer of the chosen sign in its own folder. Quit and closing this window
    /// end the program.
    /// </summary>
    public partial class start : Form
    {
        /// <summary>
        /// The signs of config.cfg. The organizer gets this same array, and Form1.SignConfigs
        /// reads it.
        /// </summary>
        public SignConfig[] scSigns;

        public ApplicationConfig MyApplicationConfig;

        private Form1 fTrack;
        private string sWorkingDirectory;

        /// <summary>
        /// Set by CloseForm, when Form1 is already closing the program.
        /// </summary>
        private bool bClosing;

        public start(Form1 fNewTrack)
        {
            InitializeComponent();
            fTrack = fNewTrack;
            sWorkingDirectory = fTrack.GetWorkingDirectory();
            MyApplicationConfig = new ApplicationConfig();
            scSigns = LoadSigns(sWorkingDirectory + "\\config.cfg");
            RefreshSignList();
        }

        public void CloseForm()
        {
            bClosing = true;
            Close();
        }

        /// <summary>
        /// Reads the application settings and every sign tag. A damaged file gives the signs read
        /// before the damage.
        /// </summary>
        private SignConfig[] LoadSigns(string sConfigFile)
        {
            List<SignConfig> liSigns = new List<SignConfig>();

            if (File.Exists(sConfigFile))
            {
                try
                {
                    using (Stream sConfig = File.Open(sConfigFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        TagReader trConfig = new TagReader(sConfig);
                        object[] oTag = trConfig.ReturnNextTag();
                        while (oTag != null)
                        {
                            if (((string)oTag[0]).Equals(ApplicationConfig.ConfigTag))
                            {
                                MyApplicationConfig.LoadFromReader(trConfig);
                            }
                            else if (((string)oTag[0]).Equals("sign"))
                            {
                                liSigns.Add(LoadSign(trConfig));
                            }

                            oTag = trConfig.ReturnNextTag();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return liSigns.ToArray();
        }

        /// <summary>
        /// Reads the tags of one sign up to "/sign". Every sign shares MyApplicationConfig, which
        /// the organizer reads.
        /// </summary>
        private SignConfig LoadSign(TagReader trConfig)
        {
            SignConfig scSign = new SignConfig();
            scSign.MyApplicationConfig = MyApplicationConfig;

            object[] oTag = trConfig.ReturnNextTag();
            while (oTag != null && !((string)oTag[0]).Equals("/sign"))
            {
                string sValue = oTag[1] as string;
                switch ((string)oTag[0])
                {
                    case "name": scSign.Name = sValue; break;
                    case "width": scSign.Width = Convert.ToInt32(sValue); break;
                    case "height": scSign.Height = Convert.ToInt32(sValue); break;
                    case "serial": scSign.Serial = sValue; break;
                    case "ip": scSign.IP = sValue; break;
                    case "port": scSign.Port = sValue; break;
                    // The file stores colour, the inverse of IsMonochrome.
                    case "color": scSign.IsMonochrome = !Convert.ToBoolean(sValue); break;
                    case "vp": scSign.IsVirtualPixel = Convert.ToBoolean(sValue); break;
                    case "serialnumber": scSign.SerialNumber = sValue; break;
                    case "widetaskview": scSign.bWideTaskView = Convert.ToBoolean(sValue); break;
                    case "pixelpitch": scSign.PixelPitch = Convert.ToDouble(sValue); break;
                    case "autozoom": scSign.AutoZoom = Convert.ToBoolean(sValue); break;
                    case "pixelperfect": scSign.PixelPerfect = Convert.ToBoolean(sValue); break;
                    case "holdtime": scSign.HoldTime = Convert.ToDouble(sValue); break;
                    case "lastPath": scSign.LastFilePath = sValue; break;
                    case "lastImage": scSign.LastImagePath = sValue; break;
                    case "lastVideo": scSign.LastVideoPath = sValue; break;
                    case "favoriteFont": scSign.FavoriteFontFamilies.Add(sValue); break;
                }

                oTag = trConfig.ReturnNextTag();
            }

            return scSign;
        }

        private void RefreshSignList()
        {
            lbSigns.Items.Clear();
            foreach (SignConfig scSign in scSigns)
            {
                lbSigns.Items.Add(scSign.Name + " (" + scSign.Width + " x " + scSign.Height + ")");
            }
            lbSigns_SelectedIndexChanged(null, null);
        }

        private void SaveSigns(SignConfig[] scNewSigns)
        {
            scSigns = scNewSigns;
            fTrack.SaveConfig(scSigns);
            RefreshSignList();
        }

        private void lbSigns_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOpen.Enabled = btnEdit.Enabled = btnDelete.Enabled = lbSigns.SelectedIndex >= 0;
        }

        /// <summary>
        /// Creates the sign's folder with the messages, pack, schedule and stats folders the rest
        /// of the program reads, then opens the organizer for it and hides.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (lbSigns.SelectedIndex < 0)
            {
                return;
            }

            SignConfig scSign = scSigns[lbSigns.SelectedIndex];
            string sSignDirectory = sWorkingDirectory + "\\" + scSign.Name;
            foreach (string sFolder in new string[] { "messages", "pack", "schedule", "stats" })
            {
                Directory.CreateDirectory(sSignDirectory + "\\" + sFolder);
            }

            MessageOrganizerV3 moOrganizer = new MessageOrganizerV3(sSignDirectory, scSign, fTrack, fTrack.GetProgramDirectory(), scSigns);
            moOrganizer.Show();
            Hide();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            SignConfig scSign = new SignConfig();
            scSign.MyApplicationConfig = MyApplicationConfig;

            SignPreferences spNew = new SignPreferences();
            spNew.NewSign = true;
            spNew.MyConfig = scSign;
            if (spNew.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // The name becomes the sign's folder name, so it must be a usable and unused one.
            bool bNameUsed = Array.Exists(scSigns, s => s.Name.Equals(scSign.Name, StringComparison.OrdinalIgnoreCase));
            if (scSign.Name.Length == 0 || bNameUsed || scSign.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("Please give the sign a name that no other sign has and that can name a folder.", "Add Sign");
                return;
            }

            List<SignConfig> liSigns = new List<SignConfig>(scSigns);
            liSigns.Add(scSign);
            SaveSigns(liSigns.ToArray());
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (lbSigns.SelectedIndex >= 0)
            {
                SignPreferences spEdit = new SignPreferences();
                spEdit.MyConfig = scSigns[lbSigns.SelectedIndex];
                if (spEdit.ShowDialog(this) == DialogResult.OK)
                {
                    SaveSigns(scSigns);
                }
            }
        }

        /// <summary>
        /// Removes the sign from config.cfg. Its folder and messages stay on disk.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            int iSelected = lbSigns.SelectedIndex;
            if (iSelected >= 0 && MessageBox.Show("Remove the sign \"" + scSigns[iSelected].Name + "\" from the list?", "Delete Sign", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                List<SignConfig> liSigns = new List<SignConfig>(scSigns);
                liSigns.RemoveAt(iSelected);
                SaveSigns(liSigns.ToArray());
            }
        }

        private void start_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bClosing)
            {
                bClosing = true;
                fTrack.Close();
            }
        }
    }
}
