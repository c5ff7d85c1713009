/*
 * Drives the client's sign windows and managers against a separate Sign process started by
 * SignStandIn, checking what they show, what the sign logs and which files it ends up holding, and
 * also points them at an unused port to check how each one fails. xUnit builds a new instance for
 * each test, so every test gets its own process and folders from the field initialiser, and
 * Dispose tears them down. The helpers reach private members by reflection: Static reads a
 * non-public static field, and StartFirmwareUpload runs the private send method on a worker
 * thread. All waiting goes through SignStandIn.WaitFor, which pumps WinForms messages so timers
 * and UI updates keep running while the test polls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using E_ClientCS;
using FrameControl;
using FrameControl.Networking.PelderoconsoleDevelopment.Overlay;
using FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands;
using Xunit;

namespace Tests.Sign
{
    /// <summary>
    /// 009's TCPComV2 sign jobs (live view, firmware upload) against the sign stand-in, and every
    /// sign job with nothing listening. Run under Xvfb with MONO_IOMAP=all.
    /// </summary>
    public class ClientSignTests : IDisposable
    {
        /// <summary>
        /// Created once per test, because xUnit constructs the class for each test. Its constructor
        /// blocks until the process prints "Sign ready" and throws after 60 s.
        /// </summary>
        private readonly SignStandIn siSign = new SignStandIn();
        /// <summary>
        /// Written only by the upload worker's catch block and read only after that thread has been
        /// joined. Null therefore means no exception escaped the send method.
        /// </summary>
        private Exception exFirmware;

        /// <summary>
        /// Runs after each test. A second call, after a test has already disposed the sign itself,
        /// is harmless because SignStandIn.Dispose swallows errors from Kill and Delete.
        /// </summary>
        public void Dispose()
        {
            siSign.Dispose();
        }

        /// <summary>
        /// Searches the whole control tree, children included. Indexing [0] throws if no control
        /// has that name, and the cast throws if the control is of another type.
        /// </summary>
        private static T Find<T>(Control cParent, string sName) where T : Control
        {
            return (T)cParent.Controls.Find(sName, true)[0];
        }

        /// <summary>
        /// GetValue(null) works only for static fields. These values are shared by every window of
        /// that type in the process.
        /// </summary>
        private static object Static(Type t, string sField)
        {
            return t.GetField(sField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// What btnUpdate_Click does in firmware mode; the click itself can't run under Mono, as
        /// the same method names 008's WPF PackingWindow.
        /// </summary>
        private System.Threading.Thread StartFirmwareUpload(ServerUpdate suFirmware)
        {
            MethodInfo miSend = typeof(ServerUpdate).GetMethod("SendFirmwareUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
            // The worker's own exception is kept, as the client's crash report would see it.
            System.Threading.Thread tSend = new System.Threading.Thread(() => { try { miSend.Invoke(suFirmware, null); } catch (TargetInvocationException e) { exFirmware = e.InnerException; } });
            tSend.Start();
            ((Timer)typeof(ServerUpdate).GetField("tConsoleUpdate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(suFirmware)).Enabled = true;
            // Returned so the caller can Join the thread before reading exFirmware.
            return tSend;
        }

        [Fact]
        public void LiveFeedShowsTheSignsPictureUntilTheSignGoesAway()
        {
            using (Form fParent = new Form())
            {
                LiveFeed lfView = new LiveFeed(siSign.ClientDir, siSign.Config(siSign.ComPort), fParent);
                lfView.Show();
                lfView.GetLiveFeed();
                // Showing the live feed disables the parent form. The last assert checks that
                // closing the view enables it again.
                Assert.False(fParent.Enabled);
                Label lblStatus = Find<Label>(lfView, "lblConnecting");
                // The status shows the name the sign gave its frame.
                Assert.True(SignStandIn.WaitFor(() => lblStatus.Text == "liveframe.png", 30000), lblStatus.Text);
                // bmLiveFrame is a static field, so it is read through reflection rather than from
                // lfView. It is locked while read because a Bitmap must not be used by two threads
                // at once.
                Bitmap bmShown = (Bitmap)Static(typeof(LiveFeed), "bmLiveFrame");
                lock (bmShown)
                {
                    // 96 x 32 and red at (40, 20) match the frame SignStandIn writes to
                    // liveframe.png.
                    Assert.Equal(new Size(96, 32), bmShown.Size);
                    Assert.Equal(Color.Red.ToArgb(), bmShown.GetPixel(40, 20).ToArgb());
                }

                // Kills the sign process while the view is still running. The 35 s wait gives the
                // client time to notice the closed connection.
                siSign.Dispose();
                Assert.True(SignStandIn.WaitFor(() => lblStatus.Text == "Connection lost", 35000), lblStatus.Text);
                lfView.Close();
                Assert.True(fParent.Enabled);
            }
        }

        [Fact]
        public void FirmwareUploadSendsItsFilesThenReloadAndTheSignHoldsThem()
        {
            // The organizer's three firmware files, named as it names them.
            string[] sFiles = { siSign.ClientDir + "\\update.blob", siSign.ClientDir + "\\remoteupdate.exe", siSign.ClientDir + "\\update.cff" };
            for (int i = 0; i < sFiles.Length; i++)
            {
                // Files are 3000, 6000 and 9000 bytes long, and each byte depends on its file
                // index. For example, byte 40 of the second file is (40*7+1) mod 256 = 25. A
                // swapped or truncated file therefore fails the byte comparisons below.
                File.WriteAllBytes(sFiles[i], Enumerable.Range(0, 3000 * (i + 1)).Select(b => (byte)(b * 7 + i)).ToArray());
            }
            using (ServerUpdate suFirmware = new ServerUpdate(siSign.ClientDir, siSign.Config(siSign.ComPort), null))
            {
                suFirmware.SetToUpdateFirmware(sFiles);
                suFirmware.Show();
                Button btnUpdate = Find<Button>(suFirmware, "btnUpdate");
                StartFirmwareUpload(suFirmware);
                // Both conditions must hold: the sign has logged RELOAD and the button text has
                // turned to "Done".
                Assert.True(SignStandIn.WaitFor(() => siSign.Saw("Command RELOAD") && btnUpdate.Text == "Done", 30000));
                Assert.False((bool)Static(typeof(ServerUpdate), "bErrors"));
            }
            // The six log lines right after "Sign ready", in this order. update.cff is stored at
            // the top of the sign folder while the other two go under update/, matching the paths
            // read below.
            Assert.Equal(new[] { "Command STARTUPDATE", "Received update/update.blob", "Received update/remoteupdate.exe", "Received update.cff", "Command ENDUPDATE", "Command RELOAD" },
                siSign.Output.SkipWhile(s => s != "Sign ready").Skip(1).Take(6));
            Assert.Equal(File.ReadAllBytes(sFiles[0]), File.ReadAllBytes(Path.Combine(siSign.SignDir, "update", "update.blob")));
            Assert.Equal(File.ReadAllBytes(sFiles[1]), File.ReadAllBytes(Path.Combine(siSign.SignDir, "update", "remoteupdate.exe")));
            Assert.Equal(File.ReadAllBytes(sFiles[2]), File.ReadAllBytes(Path.Combine(siSign.SignDir, "update.cff")));
        }

        [Fact]
        public void WithNothingListeningEachJobReportsItsConnectionError()
        {
            // FreePort releases its listener before returning, so nothing is expected to accept on
            // this port.
            SignConfig scNobody = siSign.Config(SignStandIn.FreePort());
            SignUpdateManager sumUpdate = new SignUpdateManager(siSign.ClientDir, scNobody);
            sumUpdate.StartUpdate();
            SignUpdateManager sumTime = new SignUpdateManager(siSign.ClientDir, scNobody);
            sumTime.UpdateTime();
            // A new sign config has no IP yet; the run ends with an error instead of ending the program.
            SignEnvironmentControlManager secmNoIP = new SignEnvironmentControlManager(new SignConfig());
            secmNoIP.SendEnvControl(EnvControl.REINIT_PELDERO);
            // A test pattern asked for before any connect is reported as failed.
            TestPatternManager tpmUnconnected = new TestPatternManager();
            OverlayEventArgs oeaPattern = null;
            tpmUnconnected.ChangedToTestPattern += delegate (object o, OverlayEventArgs e) { oeaPattern = e; };
            tpmUnconnected.ChangeToTestPattern(TestPatterns.RED_FULL, 0, 0, 4, 4);
            using (Form fParent = new Form())
            using (ServerUpdate suFirmware = new ServerUpdate(siSign.ClientDir, scNobody, null))
            {
                LiveFeed lfView = new LiveFeed(siSign.ClientDir, scNobody, fParent);
                lfView.Show();
                lfView.GetLiveFeed();
                suFirmware.SetToUpdateFirmware(new[] { siSign.ClientDir + "\\update.cff" });
                suFirmware.Show();
                System.Threading.Thread tSend = StartFirmwareUpload(suFirmware);

                // TCPComV2 waits out its own 30 s connection timeout.
                Label lblStatus = Find<Label>(lfView, "lblConnecting");
                Assert.True(SignStandIn.WaitFor(() => lblStatus.Text == "Could not connect to the sign", 40000), lblStatus.Text);
                Assert.True(SignStandIn.WaitFor(() => Find<Label>(suFirmware, "lblSend").Text == "Done with errors", 5000));
                Assert.Contains("Error connecting...shutting down", Find<RichTextBox>(suFirmware, "tbConsole").Text);
                // The worker must end soon after the status shows. A null exFirmware means the
                // connection failure was handled inside the send method rather than thrown.
                Assert.True(tSend.Join(5000));
                Assert.Null(exFirmware);
                lfView.Close();
            }
            foreach (SignUpdateManager sum in new[] { sumUpdate, sumTime })
            {
                // Stage -1 together with ErrorsDuringUpdate marks a finished, failed run. The
                // connection error is the second console message, at index 1.
                Assert.Equal(-1, sum.Stage);
                Assert.True(sum.ErrorsDuringUpdate);
                Assert.StartsWith("Error connecting to sign: ", sum.ConsoleMessages.ElementAt(1));
            }
            // These results are polled rather than read at once, since both are checked only by
            // waiting for them.
            Assert.True(SignStandIn.WaitFor(() => secmNoIP.Stage == -1, 10000));
            Assert.True(secmNoIP.Error);
            Assert.True(SignStandIn.WaitFor(() => oeaPattern != null, 10000));
            Assert.False(oeaPattern.OverlayChangeSuccess);
        }
    }
}
