/*
 * Offers to download a media installer and run it silently. Clicking the second button disables
 * and dims both buttons, then a WebClient downloads the file asynchronously into the shared
 * Documents folder while its progress events drive the progress bar. When the download ends, both
 * buttons are usable again. A failed or cancelled download only shows a retry message, while a
 * successful one hides the download button, runs the installer with a silent switch, sets
 * AttemptedInstall and relabels the first button.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.Dialogs
{
	/// <summary>
	/// Interaction logic for AviFileError.xaml
	/// </summary>
	public partial class AviFileError : Window
	{
		/// <summary>
		/// Becomes true only after a successful download has been passed to the install command;
		/// callers can read it once the window closes.
		/// </summary>
		public bool AttemptedInstall { get; set; }

		public AviFileError()
		{
			InitializeComponent();
			AttemptedInstall = false;
		}

		private void borderMetroButton2_OnClick(object sender, RoutedEventArgs e)
		{
			// Both buttons stay disabled until Completed runs, so a second download cannot be
			// started and the close button cannot be used meanwhile.
			borderMetroButton1.IsEnabled = false;
			borderMetroButton2.IsEnabled = false;
			borderMetroButton1.Opacity = 0.4;
			borderMetroButton2.Opacity = 0.4;
			StartDownload();
		}

		private void borderMetroButton1_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void StartDownload()
		{
			WebClient webClient = new WebClient();
			webClient.DownloadFileCompleted += Completed;
			webClient.DownloadProgressChanged += ProgressChanged;
			string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
			UriBuilder installerUri = new UriBuilder(new Uri("http://downloads.sourceforge.net/project/ffdshow-tryout/Official%20releases/generic%20build%20%28stable%29/ffdshow_rev4422_20120409.exe?r=http%3A%2F%2Fsourceforge.net%2Fprojects%2Fffdshow-tryout%2Ffiles%2FOfficial%2520releases%2Fgeneric%2520build%2520%2528stable%2529%2Fffdshow_rev4422_20120409.exe%2Fdownload%3Fuse_mirror%3Diweb&ts=1345577752&use_mirror=iweb"));
			// The scheme is switched to HTTPS, and port -1 makes the builder drop the explicit
			// port so the HTTPS default applies.
			installerUri.Scheme = Uri.UriSchemeHttps;
			installerUri.Port = -1;
			webClient.DownloadFileAsync(installerUri.Uri, dir + @"\ffdShow-installer.exe");
			textBlockStatus.Visibility = Visibility.Visible;
			textBlockStatus.Text = "Downloading ffdShow Installer...";
		}

		private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			progressBar1.Value = e.ProgressPercentage;
		}

		private void Completed(object sender, AsyncCompletedEventArgs e)
		{
			borderMetroButton1.IsEnabled = true;
			borderMetroButton2.IsEnabled = true;
			borderMetroButton1.Opacity = 1;
			borderMetroButton2.Opacity = 1;
			if (e.Error != null || e.Cancelled)
			{
				textBlockStatus.Text = "Download failed. Please try again.";
				return;
			}
			borderMetroButton2.Visibility = Visibility.Hidden;
			// The path must match the one StartDownload saved to, since the file is located again
			// by the same folder and name.
			Utilities.CommandLine.ExecuteCommandSync(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\ffdShow-installer.exe" + " /silent");
			AttemptedInstall = true;
			textBlockStatus.Text = "Be sure to restart PrimeVue\nafter you save your work!";
			borderMetroButton1.Text = "Finished";
		}

	}
}
