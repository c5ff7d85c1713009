/*
 * Runs application startup. It checks the registry for the C++ runtime and offers to install it,
 * loads a program config from the machine-wide application-data folder, compares the stored
 * version with APPLICATION_VERSION, and runs the install wizard on a first install or when no
 * content path is stored. On success it sets the working directory to the content path plus
 * SAVE_DIRECTORY_NAME, keeps itself hidden and hands control to the start launcher window; on a
 * failed path it closes itself as soon as it is shown. Afterwards other windows call back into it
 * for directories, to save sign configurations as nested tags through TagReader, and to reopen the
 * launcher. The static sWorkingDirectory and MEDIA_CONTENT_FOLDER are filled in by the
 * constructor, so their readers depend on a Form1 having been built.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Xml.Schema;
using System.Threading;
using Communications;
using FrameControl;
using FileInterface;
using Transitions;
using MessageEditor_WPF.Utilities;

namespace E_ClientCS
{
    public class Form1 : Form
    {

        #region Variables and Actions

        /// <summary>
        /// Compared with the config's "Version" item by TestApplicationVersion and written back on
        /// a fresh install; its trailing letter is a modifier that also takes part in the
        /// comparison.
        /// </summary>
        public static string APPLICATION_VERSION = "2.1.2a";
        /// <summary>
        /// Folder created under the chosen content path; the constructor appends it, so after a
        /// successful startup sWorkingDirectory ends in this name.
        /// </summary>
        public static string SAVE_DIRECTORY_NAME = "PrimeVue2";
        private RemoteFile rfDownloadWindow;
        /// <summary>
        /// Static, so every instance and GetWorkingDirectory share one value; it holds the raw
        /// content path while the constructor runs and the path including SAVE_DIRECTORY_NAME
        /// afterwards.
        /// </summary>
        private static string sWorkingDirectory;
        /// <summary>
        /// Process current directory captured at startup, not the executable's folder, so it
        /// depends on how the program was launched.
        /// </summary>
        private string sProgramDirectory;
        /// <summary>
        /// File name joined to sWorkingDirectory by SaveConfig and LoadConfig; unset until startup
        /// succeeds.
        /// </summary>
        private string sConfigFileName;
        /// <summary>
        /// Launcher window, created in the constructor and replaced by SwitchSigns. It stays null
        /// when startup fails, so members that reach through it would throw then.
        /// </summary>
        private start sLauncher;
        private TCPComV2 Client1;

        /// <summary>
        /// Set from the "EnableShellLibrary" config item, or to true by the wizard path that
        /// creates the shell library.
        /// </summary>
        public static bool ENABLE_MEDIA_CONTENT_FOLDER = false;
        /// <summary>
        /// Set by the constructor to the working directory plus a media subfolder; empty until
        /// then.
        /// </summary>
        public static string MEDIA_CONTENT_FOLDER = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox tbConsole;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.Timer tConverter;
        private System.Windows.Forms.Button btnEncrypt;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnLiveView;

        /// <summary>
        /// Reads straight through to the current launcher, so after SwitchSigns it reflects the new
        /// launcher's signs.
        /// </summary>
        public SignConfig[] SignConfigs { get { return sLauncher.scSigns; } }

        /// <summary>
        /// Private setter: assigned once in the constructor before DefaultApplicationInstall can
        /// run, which relies on it.
        /// </summary>
        public Config.ConfigManager ConfigManager { get; private set; }

        /// <summary>
        /// Runs once before any Form1 code, so the editor window's static version fields already
        /// hold APPLICATION_VERSION.
        /// </summary>
        static Form1()
        {
            MessageEditor_WPF.MainWindow.RELEASE_VERSION = APPLICATION_VERSION;
            MessageEditor_WPF.MainWindow.BUG_RELEASE_VERSION = APPLICATION_VERSION;
        }

        public Form1()
        {
            InitializeComponent();

            // The registry value is read as a nullable int; a missing entry comes back null,
            // which, like 0, counts as not installed.
            int? SoftwareInstalled = (int?)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\VisualStudio\\10.0\\VC\\VCRedist\\x86", "Installed", null);

            if (!SoftwareInstalled.HasValue || SoftwareInstalled.Value == 0)
            {
                if (MessageBox.Show("You need to install VC++ 2010 before you can use PrimeVue. Would you like to install it now?", "Dependency Required: VC++ 2010", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Runs the bundled redistributable synchronously and branches on its exit
                    // code; /passive shows progress without prompts and /norestart defers any
                    // reboot to the question below.
                    int exitCode = CommandLine.ExecuteCommandSync(".\\redist\\vcredist_2010_x86.exe /passive /norestart");
                    switch (exitCode)
                    {
                        case 0:
                            break;
                        // 3010 is the Windows Installer code for success that needs a reboot;
                        // startup stops here even when the user declines the reboot.
                        case 3010:
                            if (MessageBox.Show("VC++ 2010 Installation Completed Successfully. Requires restart.\r\n\r\n Would you like to restart now?", "Installation Complete: Restart Required", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                Process.Start("shutdown", "/r /t 0");
                            }
                            // Each early exit subscribes this handler and returns, so the form
                            // closes itself when first shown and the rest of the constructor,
                            // including config loading, is skipped.
                            this.Shown += new EventHandler(ERROR_Form1_CloseOnShown);
                            return;
                        default:
                            MessageBox.Show("VC++ 2010 Failed to Install. Please contact Technical Support.", "Installation Failed");
                            this.Shown += new EventHandler(ERROR_Form1_CloseOnShown);
                            return;
                    }
                }
                else
                {
                    this.Shown += new EventHandler(ERROR_Form1_CloseOnShown);
                    return;
                }
            }

            // Tracks whether startup can go on; it becomes true once the config loads or the
            // install wizard succeeds, and the launcher is created only when it ends true.
            bool bReadConfig = false;
            // Machine-wide application-data folder shared by all users; DefaultApplicationInstall
            // builds the same path and creates it when missing.
            string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Belbetor\\PrimeVue\\program.cfg";

            ConfigManager = new Config.ConfigManager(ConfigPath);

            // A failed load, such as a missing file, is swallowed and leaves bReadConfig false for
            // the checks below.
            try
            {
                ConfigManager.Load();
                bReadConfig = true;
            }
            catch { }

            // Test if this is an older version
            string previousVersion = (string)ConfigManager.GetItem("Version", "0.0.0");
            // Receives the stored version's numeric parts, e.g. "2.0.5" gives {2, 0, 5}; a string
            // that does not parse gives {0, 0, 0}.
            int[] versionBuild;
            bool isUpdated = TestApplicationVersion(previousVersion, out versionBuild);

            // A stored 2.0.x version is treated like no version at all, so such configs go through
            // the install wizard again.
            if (versionBuild[0] == 2 && versionBuild[1] == 0)
            {
                previousVersion = "0.0.0";
            }

            // First install or a 2.0.x config: the wizard runs and its result replaces
            // bReadConfig, so cancelling it ends startup.
            if (previousVersion == "0.0.0")
            {
                bReadConfig = DefaultApplicationInstall();
                if (bReadConfig)
                {
                    ConfigManager.Save();
                }
            }
            else if (!isUpdated)
            {
                // Reached when the stored version is newer, e.g. stored "2.1.3" against "2.1.2a";
                // startup still continues after the warning.
                MessageBox.Show("It appears that you have or had a newer version on your system at one point. It is highly recommended to update your application to the latest version or you will lose some of your changes.");
            }

            // Convert.ToBoolean accepts a stored bool or a "True"/"False" string; false is passed
            // as the fallback value.
            ENABLE_MEDIA_CONTENT_FOLDER = Convert.ToBoolean(ConfigManager.GetItem("EnableShellLibrary", false));
            // The as cast yields null for any non-string value; null here sends a config that did
            // load into the wizard below.
            sWorkingDirectory = ConfigManager.GetItem("ContentPath") as string;

            // A config that loaded but has no usable content path gets the wizard; when loading
            // failed, bReadConfig is already false and this is skipped.
            if (bReadConfig && sWorkingDirectory == null)
            {
                bReadConfig = DefaultApplicationInstall();
                if (bReadConfig)
                {
                    ConfigManager.Save();
                }
            }

            if (sWorkingDirectory != null)
            {
                // The path is normalised and stripped of a trailing separator so the "\\" joins
                // below give a single separator, e.g. "C:\Data\" becomes "C:\Data". A drive root
                // keeps its separator in the config, e.g. "C:\". The config is rewritten only when
                // this changes the stored value.
                string fullPathToWorkingDir = Path.GetFullPath(sWorkingDirectory);
                string storedWorkingDir = fullPathToWorkingDir == Path.GetPathRoot(fullPathToWorkingDir) ? fullPathToWorkingDir : fullPathToWorkingDir.TrimEnd(Path.DirectorySeparatorChar);
                // The in-memory copy is trimmed even for a drive root, e.g. "C:\" becomes "C:",
                // because each later use appends "\\" itself.
                fullPathToWorkingDir = fullPathToWorkingDir.TrimEnd(Path.DirectorySeparatorChar);

                if (storedWorkingDir != sWorkingDirectory)
                {
                    ConfigManager.UpdateItem("ContentPath", storedWorkingDir);
                    ConfigManager.Save();
                }
                sWorkingDirectory = fullPathToWorkingDir;
            }

            if (bReadConfig)
            {
                sProgramDirectory = Directory.GetCurrentDirectory();

                // CreateDirectory also creates any missing parent folders, so the content path
                // itself need not exist yet.
                if (!Directory.Exists(sWorkingDirectory + "\\" + SAVE_DIRECTORY_NAME))
                {
                    Directory.CreateDirectory(sWorkingDirectory + "\\" + SAVE_DIRECTORY_NAME);
                }

                // From here on the working directory includes the save folder, and every file path
                // built by this class is relative to it.
                sWorkingDirectory = sWorkingDirectory + "\\" + SAVE_DIRECTORY_NAME;

                // The media folder path is only computed here; nothing in this constructor creates
                // it.
                MEDIA_CONTENT_FOLDER = sWorkingDirectory + "\\PrimeVue Media";

                sConfigFileName = "config.cfg";
                rfDownloadWindow = new RemoteFile();
                rfDownloadWindow.btnDownload.Click += new EventHandler(btnDownload_Click);
                // The launcher gets a reference to this form; its Quit button is wired below to
                // Quit_Click, which closes both.
                sLauncher = new start(this);

                // Kept minimised and hidden; Form1_Shown hides it again on first show so only the
                // launcher is visible.
                this.WindowState = FormWindowState.Minimized;
                this.Hide();

                sLauncher.btnQuit.Click += new EventHandler(Quit_Click);
                sLauncher.Visible = true;
                this.Shown += new EventHandler(Form1_Shown);
            }
            else
            {
                // Any failed path, including a cancelled wizard, closes the form once shown.
                this.Shown += new EventHandler(ERROR_Form1_CloseOnShown);
            }
        }

        /// <summary>
        /// Returns true when APPLICATION_VERSION is the same as or newer than the given version,
        /// comparing major, minor, internal build and then the first suffix letter. Both strings
        /// are parsed by the same pattern, and anything that fails to match counts as 0.0.0 with no
        /// suffix. Example: stored "2.1.2" against "2.1.2a" ties on numbers and 'a' is not below
        /// the empty suffix, so the result is true; stored "2.1.2b" gives false.
        /// </summary>
        private bool TestApplicationVersion(string version, out int[] versionBuild)
        {
            versionBuild = new int[3];

            Regex versionRegex = new Regex(@"^(\d+)\.(\d+)\.(\d+)(\w*)");
            Match versionMatch = versionRegex.Match(version);

            int versionMatch_MajorBuild = 0;
            int versionMatch_MinorBuild = 0;
            int versionMatch_InternalBuild = 0;
            char versionMatch_VersionModifier = '\0';
            if (versionMatch.Success)
            {
                int matchId = 0;
                // Groups start with group 0, the whole match, so matchId 0 is skipped and 1 to 4
                // map to the captured parts in order.
                foreach (Group groupMatch in versionMatch.Groups)
                {
                    // Cutting the input by the group's index and length gives the same text as the
                    // group's Value.
                    string matchValue = version.Substring(groupMatch.Index, groupMatch.Length);
                    switch (matchId++)
                    {
                        // A numeric part too large for int makes Convert.ToInt32 throw an
                        // OverflowException out of this method.
                        case 1: versionMatch_MajorBuild = Convert.ToInt32(matchValue); break;
                        case 2: versionMatch_MinorBuild = Convert.ToInt32(matchValue); break;
                        case 3: versionMatch_InternalBuild = Convert.ToInt32(matchValue); break;
                        case 4:
                            // The suffix group always matches, possibly empty; only its first
                            // character is compared, so "a" and "ab" rank equal.
                            if (matchValue.Length > 0)
                            {
                                versionMatch_VersionModifier = matchValue[0];
                            }
                            break;
                    }
                }
            }

            versionBuild[0] = versionMatch_MajorBuild;
            versionBuild[1] = versionMatch_MinorBuild;
            versionBuild[2] = versionMatch_InternalBuild;

            Regex localVersionRegex = new Regex(@"^(\d+)\.(\d+)\.(\d+)(\w*)");
            Match localVersionMatch = localVersionRegex.Match(APPLICATION_VERSION);

            int localVersionMatch_MajorBuild = 0;
            int localVersionMatch_MinorBuild = 0;
            int localVersionMatch_InternalBuild = 0;
            char localVersionMatch_VersionModifier = '\0';
            if (localVersionMatch.Success)
            {
                int matchId = 0;
                foreach (Group groupMatch in localVersionMatch.Groups)
                {
                    string matchValue = APPLICATION_VERSION.Substring(groupMatch.Index, groupMatch.Length);
                    switch (matchId++)
                    {
                        case 1: localVersionMatch_MajorBuild = Convert.ToInt32(matchValue); break;
                        case 2: localVersionMatch_MinorBuild = Convert.ToInt32(matchValue); break;
                        case 3: localVersionMatch_InternalBuild = Convert.ToInt32(matchValue); break;
                        case 4:
                            if (matchValue.Length > 0)
                            {
                                localVersionMatch_VersionModifier = matchValue[0];
                            }
                            break;
                    }
                }
            }

            // A tie at each level falls through to the next, ending at the suffix character, where
            // only a smaller local suffix returns false.
            if (localVersionMatch_MajorBuild < versionMatch_MajorBuild)
            {
                return false;
            }
            else if (localVersionMatch_MajorBuild > versionMatch_MajorBuild)
            {
                return true;
            }
            else if (localVersionMatch_MinorBuild < versionMatch_MinorBuild)
            {
                return false;
            }
            else if (localVersionMatch_MinorBuild > versionMatch_MinorBuild)
            {
                return true;
            }
            else if (localVersionMatch_InternalBuild < versionMatch_InternalBuild)
            {
                return false;
            }
            else if (localVersionMatch_InternalBuild > versionMatch_InternalBuild)
            {
                return true;
            }
            else if (localVersionMatch_VersionModifier < versionMatch_VersionModifier)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the install wizard and records its choices in ConfigManager (version, shell-library
        /// flag, content path) and in sWorkingDirectory. Any exception, including the user
        /// cancelling, returns false, and every error other than cancellation is shown in a message
        /// box. The caller saves the config only after a true result.
        /// </summary>
        private bool DefaultApplicationInstall()
        {
            try
            {

                string DataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string programPath = DataPath + "\\Belbetor\\PrimeVue\\program.cfg";

                // Creates both levels of the shared data folder and an empty config file, so the
                // reader below never fails for a missing file.
                if (!Directory.Exists(DataPath + "\\Belbetor")) { Directory.CreateDirectory(DataPath + "\\Belbetor"); }
                if (!Directory.Exists(DataPath + "\\Belbetor\\PrimeVue")) { Directory.CreateDirectory(DataPath + "\\Belbetor\\PrimeVue"); }

                if (!File.Exists(DataPath + "\\Belbetor\\PrimeVue\\program.cfg"))
                {
                    using (FileStream stream = File.Create(DataPath + "\\Belbetor\\PrimeVue\\program.cfg"))
                    {
                        stream.Close();
                    }
                }

                ConfigManager.UpdateItem("Version", APPLICATION_VERSION);

                // Search if we already have a value saved for safe keeping
                string savedLocation = null;
                // Only the first line is examined for a previous location, which the wizard is
                // given as a starting point.
                using (StreamReader reader = new StreamReader(DataPath + "\\Belbetor\\PrimeVue\\program.cfg"))
                {
                    string line = reader.ReadLine();
                    if (line != null && line.Contains("<location>") && line.Contains("</location>"))
                    {
                        // Assumes the line starts with "<location>" (10 characters) and ends with
                        // "</location>" (11), so 21 characters are dropped; e.g.
                        // "<location>D:\X</location>" gives "D:\X".
                        savedLocation = line.Substring(10, line.Length - 21);
                    }
                    reader.Close();
                }

                InstallWizard installWizard = new InstallWizard(savedLocation);
                installWizard.ShowDialog();
                if (installWizard.CanceledSetup)
                {
                    // This exact message is the cancel marker the catch below tests for, so both
                    // strings must stay identical.
                    throw new Exception("Canceled by user.");
                }

                // Only InstallPath becomes the content path; the constructor later appends
                // SAVE_DIRECTORY_NAME, while InstallFolder is used only for the folders below.
                string location = installWizard.InstallPath;

                if (!installWizard.UseExistingFolder)
                {
                    // When the user did not choose to reuse the folder, any existing
                    // InstallPath\InstallFolder is deleted with all its contents.
                    if (Directory.Exists(installWizard.InstallPath + "\\" + installWizard.InstallFolder))
                    {
                        Directory.Delete(installWizard.InstallPath + "\\" + installWizard.InstallFolder, true);
                    }
                }

                ConfigManager.UpdateItem("EnableShellLibrary", installWizard.UseShellLibrary);
                // Shell library path: creates the media library, the media and All Users folders
                // under the install folder, adds the latter to the library, then runs the helper
                // installer on the folder.
                if (installWizard.UseShellLibrary)
                {
                    ENABLE_MEDIA_CONTENT_FOLDER = true;
                    WindowsApi.AddLibrary("PrimeVue Media", false);
                    if (!Directory.Exists(installWizard.InstallPath + "\\" + installWizard.InstallFolder + "\\PrimeVue Media"))
                    {
                        Directory.CreateDirectory(installWizard.InstallPath + "\\" + installWizard.InstallFolder + "\\PrimeVue Media");
                    }
                    if (!Directory.Exists(installWizard.InstallPath + "\\" + installWizard.InstallFolder + "\\PrimeVue Media\\All Users"))
                    {
                        Directory.CreateDirectory(installWizard.InstallPath + "\\" + installWizard.InstallFolder + "\\PrimeVue Media\\All Users");
                    }
                    WindowsApi.AddFolderToLibrary("PrimeVue Media", installWizard.InstallPath + "\\" + installWizard.InstallFolder + "\\PrimeVue Media\\All Users");

                    // A nonzero exit code from the helper is taken as missing rights, and the
                    // exception aborts the install with this message shown.
                    if (CommandLine.ExecuteCommandSync("PrimeVueInstaller.exe \"" + installWizard.InstallPath + "\\" + installWizard.InstallFolder + "\"") != 0)
                    {
                        throw new Exception("This program requires a higher level execution. \n\nTry running with \"Run as administrator\" option.");
                    }
                }

                // Content path is set last, so an earlier failure leaves the previous ContentPath
                // item and sWorkingDirectory unchanged.
                ConfigManager.UpdateItem("ContentPath", location);
                sWorkingDirectory = location;
            }
            catch (Exception ex)
            {
                // Cancellation returns false silently; other failures show their message first.
                if (ex.Message != "Canceled by user.")
                {
                    MessageBox.Show("Error: Could not install PrimeVue\nMessage: " + ex.Message, "A Fatal Error has Occured", MessageBoxButtons.OK);
                }
                return false;
            }

            return true;
        }

        private void ERROR_Form1_CloseOnShown(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Hides the form on first show, keeping it invisible while the launcher runs.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }
        /// <summary>
        /// Replaces sLauncher with a new launcher window, which SignConfigs and SaveSigns then read
        /// from.
        /// </summary>
        public void SwitchSigns()
        {
            sLauncher = new start(this);
            sLauncher.btnQuit.Click += new EventHandler(Quit_Click);
            sLauncher.Visible = true;
        }

        /// <summary>
        /// Writes the sign list to config.cfg in the working directory by deleting any old file,
        /// creating a new one and passing the stream to SaveSigns; this method owns and closes the
        /// stream. The result is false if the delete or the open throws, otherwise it is SaveSigns'
        /// result.
        /// </summary>
        public bool SaveConfig(SignConfig[] scSigns)
        {
            bool bSucess = false;
            bool bFailed = false;
            Stream sNewStream = null;

            if (File.Exists(sWorkingDirectory + "\\" + sConfigFileName))
            {
                try
                {
                    File.Delete(sWorkingDirectory + "\\" + sConfigFileName);
                }
                catch (Exception)
                {
                    bSucess = false;
                    bFailed = true;
                }
            }

            try
            {
                // FileMode.Create creates or truncates the file; the stream stays null if this
                // throws.
                sNewStream = File.Open(sWorkingDirectory + "\\" + sConfigFileName, FileMode.Create);
            }
            catch
            {
                bSucess = false;
                bFailed = true;
            }

            if (!bFailed)
            {
                bSucess = SaveSigns(sNewStream, scSigns);
            }

            // Closing here, after SaveSigns, flushes the FileStream holding the written tags.
            if (sNewStream != null)
            {
                sNewStream.Close();
                sNewStream.Dispose();
            }

            return bSucess;
        }

        /// <summary>
        /// Writes a "config" root holding the launcher's application config, then a "signs" block
        /// with one "sign" entry per element, closing tags in reverse order of opening. A null
        /// stream returns false; otherwise the result comes from the final closing of "config".
        /// </summary>
        private bool SaveSigns(Stream sNewStream, SignConfig[] scSigns)
        {
            bool bSuccess = false;

            if (sNewStream != null)
            {
                TagReader trSaveFile = new TagReader(sNewStream);

                trSaveFile.SaveTagRoot("config", true);
                // Application settings go inside "config" before the signs block; this needs
                // sLauncher, so saving works only after a successful startup.
                sLauncher.MyApplicationConfig.SaveToReader(trSaveFile);

                trSaveFile.SaveTagRoot("signs", true);

                for (int i = 0; i < scSigns.Length; i++)
                {
                    SaveSign(trSaveFile, i, scSigns);
                }

                bSuccess = trSaveFile.SaveTagRoot("signs", false);
                bSuccess = trSaveFile.SaveTagRoot("config", false);
            }

            return bSuccess;
        }

        /// <summary>
        /// Writes one "sign" entry for scSigns[iSelect] as flat tags; the index must lie within the
        /// array. Returns true in every case.
        /// </summary>
        private bool SaveSign(TagReader writer, int iSelect, SignConfig[] scSigns)
        {
            SignConfig scSign = scSigns[iSelect];

            writer.SaveTagRoot("sign", true);

            writer.SaveTag("name", scSign.Name);
            writer.SaveTag("width", scSign.Width.ToString());
            writer.SaveTag("height", scSign.Height.ToString());
            writer.SaveTag("serial", scSign.Serial);
            writer.SaveTag("ip", scSign.IP);
            writer.SaveTag("port", scSign.Port);
            // Stored as color, the inverse of IsMonochrome, so a monochrome sign writes "False".
            writer.SaveTag("color", (!scSign.IsMonochrome).ToString());
            writer.SaveTag("vp", scSign.IsVirtualPixel.ToString());
            writer.SaveTag("serialnumber",scSign.SerialNumber);
            writer.SaveTag("widetaskview", scSign.bWideTaskView.ToString());
            // Missing last-used folders are filled with the user's documents, pictures and videos
            // folders before writing; this changes the SignConfig object itself, not just the
            // file.
            if(scSign.LastFilePath == null)
                scSign.LastFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if(scSign.LastImagePath == null)
                scSign.LastImagePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (scSign.LastVideoPath == null)
                scSign.LastVideoPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

            writer.SaveTag("pixelpitch", scSign.PixelPitch.ToString());
            writer.SaveTag("autozoom", scSign.AutoZoom.ToString());
            writer.SaveTag("pixelperfect", scSign.PixelPerfect.ToString());
            writer.SaveTag("holdtime", scSign.HoldTime.ToString());
            writer.SaveTag("lastPath", scSign.LastFilePath);
            writer.SaveTag("lastImage", scSign.LastImagePath);
            writer.SaveTag("lastVideo", scSign.LastVideoPath);
            // One favoriteFont tag per family in list order; an empty list writes none, and a null
            // list throws.
            foreach (string configFont in scSign.FavoriteFontFamilies)
                writer.SaveTag("favoriteFont", configFont);

            writer.SaveTagRoot("sign", false);

            return true;
        }

        #endregion

        #region METHODS PUBLIC
        /// <summary>
        /// After a successful startup this is the content path plus SAVE_DIRECTORY_NAME without a
        /// trailing separator; it is null when no content path was found or chosen.
        /// </summary>
        public string GetWorkingDirectory()
        {
            return sWorkingDirectory;
        }

        public string GetProgramDirectory()
        {
            return sProgramDirectory;
        }

        #endregion

        #region NOT USED

        private void btnTestConnection_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the launcher first, then this form.
        /// </summary>
        private void Quit_Click(object sender, System.EventArgs e)
        {
            sLauncher.CloseForm();
            this.Close();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {

        }

        private void btnListFiles_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reads exactly 3 bytes as a little-endian value, e.g. {0x01, 0x02, 0x03} gives 0x030201 =
        /// 197121; any other length gives 0.
        /// </summary>
        private static int ByteArrayToInt(Byte[] bArray) 
        {
            int value = 0;
            if (bArray.Length == 3)
            {
                value = bArray[2];
                value <<= 8;
                value |= bArray[1];
                value <<= 8;
                value |= bArray[0];
            }

            return value;
        }

        /// <summary>
        /// Same as ByteArrayToInt for exactly 4 bytes, e.g. {0xFF, 0, 0, 0x80} gives 0x800000FF =
        /// 2147483903; other lengths give 0.
        /// </summary>
        private static uint ByteArrayToUInt(Byte[] bArray)
        {
            uint value = 0;
            if (bArray.Length == 4)
            {
                value = bArray[3];
                value <<= 8;
                value |= bArray[2];
                value <<= 8;
                value |= bArray[1];
                value <<= 8;
                value |= bArray[0];
            }

            return value;
        }

        /// <summary>
        /// Reads exactly 8 bytes little-endian: the loop ORs bytes 7 down to 1, shifting left 8
        /// after each, then ORs byte 0 unshifted. E.g. byte 7 = 1 and the rest 0 gives 1 &lt;&lt;
        /// 56 = 72057594037927936; a byte 7 of 0x80 or more gives a negative long. Other lengths
        /// give 0.
        /// </summary>
        private static long ByteArrayToLong(Byte[] bArray)
        {
            long value = 0;
            if (bArray.Length == 8)
            {
                for (int i = 7; i > 0; i--)
                {
                    value |= bArray[i];
                    value <<= 8;
                }
                value |= bArray[0];
            }

            return value;
        }
        #endregion // NOT USED

        #region FILE FUNCTIONS

        private void ListFilesForDownload()
        {
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
        }

        #endregion //FILE FUNCTIONS

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void btnSerial_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens config.cfg with read-write access while others may only read, scans tags until the
        /// reader returns null and hands each "signs" tag to GetSigns; any exception is swallowed
        /// and ends the scan.
        /// </summary>
        private void LoadConfig(int trash)
        {
            Stream sNewStream = null;

            if (File.Exists(sWorkingDirectory + "\\" + sConfigFileName))
            {
                try
                {
                    sNewStream = File.Open(sWorkingDirectory + "\\" + sConfigFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                    
                    if (sNewStream != null)
                    {
                        TagReader trConfig = new TagReader(sNewStream);

                        object[] oTag;
                        bool bSucessfulRead = false;
                        oTag = trConfig.ReturnNextTag();
                        while (oTag != null && !bSucessfulRead)
                        {
                            // oTag[0] holds the tag name as a string.
                            if (((string)oTag[0]).Equals("signs"))
                            {
                                GetSigns(trConfig);
                            }

                            oTag = trConfig.ReturnNextTag();
                        }

                        sNewStream.Close();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Walks tags after an opening "signs" until "/signs", the end of input or a sign reported
        /// as read, passing each "sign" tag to GetSign. With no tag left at all the result is true;
        /// otherwise it is the last GetSign result, or false.
        /// </summary>
        private bool GetSigns(TagReader trConfig)
        {
            bool bSucessfulRead = true;
            string strTag = "";

            object[] oTag = trConfig.ReturnNextTag();
            if (oTag != null)
            {
                strTag = (string)oTag[0];
                bSucessfulRead = false;
            }

            while (oTag != null && (!strTag.Equals("/signs") && !bSucessfulRead))
            {
                bSucessfulRead = false;

                strTag = (string)oTag[0];
                if (strTag.Equals("sign"))
                {
                    bSucessfulRead = GetSign(trConfig);
                }

                oTag = trConfig.ReturnNextTag();
            }

            return bSucessfulRead;
        }

        /// <summary>
        /// Consumes the tags of one sign until the name "/sign" has been seen or the reader returns
        /// null.
        /// </summary>
        private bool GetSign(TagReader trConfig)
        {
            bool bSucessfulRead = false;
            string strTag = "";

            object[] oTag = trConfig.ReturnNextTag();
            while (oTag != null && (!strTag.Equals("/sign") && !bSucessfulRead))
            {
                if (oTag != null)
                {
                    strTag = (string)oTag[0];
                    if (strTag.Equals("width"))
                    {

                    }
                    oTag = trConfig.ReturnNextTag();
                }
                else
                {
                    bSucessfulRead = true;
                }
            }

            return bSucessfulRead;
        }

        private void cbSigns_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void btnRestart_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Double-clicking the tray icon restores the hidden form to normal size and shows it.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            this.Show();
        }

        /// <summary>
        /// Lets other windows bring the hidden status form back up, same as the tray double-click.
        /// </summary>
        public void UpdateSign()
        {
            this.WindowState = FormWindowState.Normal;
            this.Show();
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
        }

        private void tConverter_Tick(object sender, EventArgs e)
        {
        }

        private static void MessageConvert(object state)
        {
        }

        private static void MessageConvertStreamed(object state)
        {
        }

        /// <summary>
        /// Demonstrates an RSA key-exchange round trip in the console box: theirRSA's public key is
        /// imported into myRSA, the phrase is encrypted with that public key and decrypted with
        /// theirRSA's private key, and each stage is printed.
        /// </summary>
        private void btnEncrypt_Click(object sender, EventArgs e)
        {
            RSA myRSA = RSA.Create();
            RSA theirRSA = RSA.Create();
            RSAPKCS1KeyExchangeFormatter myFormatter = new RSAPKCS1KeyExchangeFormatter();
            

            string originalPhrase = "A phrase to be encoded.";

            myRSA.FromXmlString(theirRSA.ToXmlString(false));

            myFormatter.SetKey(myRSA);

            RNGCryptoServiceProvider myRNG = new RNGCryptoServiceProvider();
            myFormatter.Rng = myRNG;

            // ToXmlString(false) exports only the public modulus and exponent; the true call below
            // also includes the private parameters.
            tbConsole.AppendText("Parameters: " + myRSA.ToXmlString(false) + "\r\n");

            RSAPKCS1KeyExchangeDeformatter theirDeformatter = new RSAPKCS1KeyExchangeDeformatter();
            
            theirDeformatter.SetKey(theirRSA);


            tbConsole.AppendText("Parameters: " + theirRSA.ToXmlString(true) + "\r\n");

            tbConsole.AppendText("Encoding the following message:");
            tbConsole.AppendText(originalPhrase + "\r\n");

            byte[] encodedMessage = EncodeMessage(originalPhrase, myRSA, theirRSA);

            tbConsole.AppendText("Resulting message encoded:");
            // The ciphertext is shown through the ASCII decoder, so bytes above 0x7F appear as
            // '?'; PKCS#1 v1.5 padding is random, so this text differs on every click.
            tbConsole.AppendText(ASCIIEncoding.ASCII.GetString(encodedMessage) + "\r\n");

            string decodedMessage = DecodeMessage(encodedMessage, myRSA, theirRSA);

            tbConsole.AppendText("Resulting message decoded:");
            tbConsole.AppendText(decodedMessage + "\r\n");

            return;
        }

        /// <summary>
        /// Decrypts with the key given last to SetKey, here PrivateKey replacing the constructor's
        /// rsaKey; on any exception the error goes to the console box and null is returned.
        /// </summary>
        private string DecodeMessage(byte[] encodedMessage, RSA rsaKey, RSA PrivateKey)
        {
            string phrase = null;
            try
            {
                
                RSAPKCS1KeyExchangeDeformatter dec = new RSAPKCS1KeyExchangeDeformatter(rsaKey);
                dec.SetKey(PrivateKey);
                
                byte[] dekey = dec.DecryptKeyExchange(encodedMessage);
                phrase = ASCIIEncoding.ASCII.GetString(dekey);
                
            }
            catch (Exception e)
            {
                tbConsole.AppendText("Unexpected exception caught:" + e.ToString());
            }
            return phrase;
        }

        /// <summary>
        /// Encrypts the ASCII bytes of message under PublicKey, which replaces the constructor's
        /// rsaKey, using PKCS#1 v1.5; the message must be at least 11 bytes shorter than the key,
        /// e.g. at most 117 bytes for a 1024-bit key. On failure it writes to standard output and
        /// returns null.
        /// </summary>
        private byte[] EncodeMessage(string message, RSA rsaKey, RSA PublicKey)
        {
            byte[] enKey = null;
            try
            {
                RSAPKCS1KeyExchangeFormatter enc = new RSAPKCS1KeyExchangeFormatter(rsaKey);
                enc.SetKey(PublicKey);
                // Create an encryption key, phrase
                byte[] PhraseAsByteArray = UnicodeEncoding.ASCII.GetBytes(message);
                enKey = enc.CreateKeyExchange(PhraseAsByteArray);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unexpected exception caught:" + e.ToString());
            }
            return enKey;
        }

        /// <summary>
        /// Encrypts plainText with Rijndael using the given key and IV and the class defaults
        /// (128-bit block, CBC, PKCS7 padding), e.g. "hello" is 5 UTF-8 bytes and comes out as one
        /// 16-byte block. Null or empty input throws ArgumentNullException.
        /// </summary>
        private byte[] encryptStringToBytes_AES(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");

            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");

            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("Key");


            MemoryStream msEncrypt = null;
            CryptoStream csEncrypt = null;
            StreamWriter swEncrypt = null;

            RijndaelManaged rmAES = null;

            try
            {
                rmAES = new RijndaelManaged();
                rmAES.Key = Key;
                rmAES.IV = IV;

                ICryptoTransform encryptor = rmAES.CreateEncryptor(rmAES.Key, rmAES.IV);

                msEncrypt = new MemoryStream();
                csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                swEncrypt = new StreamWriter(csEncrypt);

                // The text is only buffered here; the final padded block reaches msEncrypt when
                // the writer and crypto stream close in finally.
                swEncrypt.Write(plainText);
            }
            finally
            {
                // Close order matters: writer, then crypto stream, then memory stream; Clear then
                // releases the key material held by rmAES.
                if (swEncrypt != null)
                    swEncrypt.Close();

                if (csEncrypt != null)
                    csEncrypt.Close();

                if (msEncrypt != null)
                    msEncrypt.Close();

                if (rmAES != null)
                    rmAES.Clear();
            }

            // MemoryStream.ToArray still returns the bytes after the stream is closed.
            return msEncrypt.ToArray();
        }

        /// <summary>
        /// Reverses encryptStringToBytes_AES with the same key and IV; exceptions from a wrong key
        /// or damaged data reach the caller after finally closes the streams.
        /// </summary>
        private string decryptStringFromBytes_AES(byte[] cipherText, byte[] Key, byte[] IV)
        {
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");

            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");

            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("Key");

            MemoryStream msDecrypt = null;
            CryptoStream csDecrypt = null;
            StreamReader srDecrypt = null;

            RijndaelManaged rmAES = null;
            string decryptedPlainText = null;

            try
            {
                rmAES = new RijndaelManaged();
                rmAES.Key = Key;
                rmAES.IV = IV;

                ICryptoTransform decryptor = rmAES.CreateDecryptor(rmAES.Key, rmAES.IV);

                msDecrypt = new MemoryStream(cipherText);
                csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
                srDecrypt = new StreamReader(csDecrypt);

                // Reading to the end drains the crypto stream, which strips the padding from the
                // last block.
                decryptedPlainText = srDecrypt.ReadToEnd();
            }
            finally
            {
                if (srDecrypt != null)
                    srDecrypt.Close();

                if (csDecrypt != null)
                    csDecrypt.Close();

                if (msDecrypt != null)
                    msDecrypt.Close();

                if (rmAES != null)
                    rmAES.Clear();
            }

            return decryptedPlainText;
        }

        /// <summary>
        /// The null check comes first so Connected is never called on a missing client; an open
        /// connection is shut down before the form closes.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Client1 != null)
                if (Client1.Connected())
                    Client1.Shutdown();
        }

        /// <summary>
        /// Ok hides the status window instead of closing it, so it can be shown again from the tray
        /// icon or UpdateSign.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Opens a live view for a sign configuration built here, using the working directory and
        /// the launcher's application config; the window is shown before GetLiveFeed is called.
        /// </summary>
        private void btnLiveView_Click(object sender, EventArgs e)
        {
            LiveFeed lvView = new LiveFeed(sWorkingDirectory, new SignConfig(384, 256, 24, "Set", "111", "192.168.16.21", "1772", true, true, "000000", false, sLauncher.MyApplicationConfig), this);
            lvView.Show();
            lvView.GetLiveFeed();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.tbConsole = new System.Windows.Forms.TextBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.tConverter = new System.Windows.Forms.Timer(this.components);
            this.btnEncrypt = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnLiveView = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbConsole
            // 
            this.tbConsole.Location = new System.Drawing.Point(12, 49);
            this.tbConsole.Multiline = true;
            this.tbConsole.Name = "tbConsole";
            this.tbConsole.ReadOnly = true;
            this.tbConsole.Size = new System.Drawing.Size(408, 81);
            this.tbConsole.TabIndex = 16;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // tConverter
            // 
            this.tConverter.Tick += new System.EventHandler(this.tConverter_Tick);
            // 
            // btnEncrypt
            // 
            this.btnEncrypt.Location = new System.Drawing.Point(12, 136);
            this.btnEncrypt.Name = "btnEncrypt";
            this.btnEncrypt.Size = new System.Drawing.Size(75, 23);
            this.btnEncrypt.TabIndex = 37;
            this.btnEncrypt.Text = "Encrypt";
            this.btnEncrypt.UseVisualStyleBackColor = true;
            this.btnEncrypt.Visible = false;
            this.btnEncrypt.Click += new System.EventHandler(this.btnEncrypt_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(345, 136);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 38;
            this.btnOK.Text = "Ok";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnLiveView
            // 
            this.btnLiveView.Location = new System.Drawing.Point(264, 136);
            this.btnLiveView.Name = "btnLiveView";
            this.btnLiveView.Size = new System.Drawing.Size(75, 23);
            this.btnLiveView.TabIndex = 39;
            this.btnLiveView.Text = "Live View";
            this.btnLiveView.UseVisualStyleBackColor = true;
            this.btnLiveView.Visible = false;
            this.btnLiveView.Click += new System.EventHandler(this.btnLiveView_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(446, 165);
            this.ControlBox = false;
            this.Controls.Add(this.btnLiveView);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnEncrypt);
            this.Controls.Add(this.tbConsole);
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "PrimeVue Status";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
