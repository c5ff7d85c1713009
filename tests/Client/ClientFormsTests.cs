/*
 * Tests the client's WinForms dialogs and the schedule and message code behind them by creating
 * each form directly, setting its controls by name and clicking its buttons with PerformClick.
 * xUnit builds a new instance for each test, so every test gets its own temporary folder, with
 * messages, schedule and pack subfolders, and Dispose deletes it afterwards. Find looks a control
 * up by name at any depth. Work that would wait on a timer or a background job is driven by hand:
 * Preview's private tick handler is invoked through reflection, and the Pack test pumps the
 * message loop until its button reads Done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using E_ClientCS;
using FileInterface;
using FrameControl;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// 009's WinForms dialogs, created directly (Form1 and the organizer need WPF, which Mono
    /// can't load). Run under Xvfb with MONO_IOMAP=all.
    /// </summary>
    public class ClientFormsTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a new folder
        /// name that can be used safely in a path.
        /// </summary>
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "client_" + Guid.NewGuid().ToString("N"));

        public ClientFormsTests()
        {
            Directory.CreateDirectory(Path.Combine(sDir, "messages"));
            Directory.CreateDirectory(Path.Combine(sDir, "schedule"));
            Directory.CreateDirectory(Path.Combine(sDir, "pack"));
        }

        public void Dispose()
        {
            // The recursive delete also removes the files the tests write, such as the schedule
            // and the pack output.
            Directory.Delete(sDir, true);
        }

        private static T Find<T>(Control cParent, string sName) where T : Control
        {
            // Passing true searches all nested children. Indexing [0] throws
            // IndexOutOfRangeException when no control has the name, so a renamed control fails
            // the test here; a control of another type fails the cast.
            return (T)cParent.Controls.Find(sName, true)[0];
        }

        [Fact]
        public void ErrorReporterShowsMessageAndRestartOnlyWhenAllowed()
        {
            // Each value gets a fresh reporter, so the false case can't inherit the button state
            // of the true case.
            foreach (bool bAllow in new[] { true, false })
            {
                using (ErrorReporter erReport = new ErrorReporter())
                {
                    erReport.AllowRestart = bAllow;
                    erReport.Message = "Message: boom";
                    // Showing the form matters: a child's Visible reads true only while its
                    // parents are shown, so without Show the true case would also read false.
                    erReport.Show();
                    Assert.Equal("Message: boom", Find<TextBox>(erReport, "tbMessage").Text);
                    Assert.Equal(bAllow, Find<Button>(erReport, "btnRestart").Visible);
                    erReport.Close();
                }
            }
        }

        [Fact]
        public void InstallWizardGivesBackTheChoicesOrCancel()
        {
            using (InstallWizard iwSetup = new InstallWizard("C:\\Old"))
            {
                iwSetup.Show();
                Assert.Equal("C:\\Old", Find<TextBox>(iwSetup, "tbInstallPath").Text);
                // The trailing backslash is added on purpose: the next assertions expect
                // InstallPath to come back as sDir without it.
                Find<TextBox>(iwSetup, "tbInstallPath").Text = sDir + "\\";
                Find<CheckBox>(iwSetup, "cbUseExisting").Checked = false;
                Find<CheckBox>(iwSetup, "cbShellLibrary").Checked = true;
                Find<Button>(iwSetup, "btnInstall").PerformClick();
                Assert.False(iwSetup.CanceledSetup);
                Assert.Equal(sDir, iwSetup.InstallPath);
                Assert.False(iwSetup.UseExistingFolder);
                Assert.True(iwSetup.UseShellLibrary);
            }
            // Closing without clicking Install counts as cancelling, even when no old path was
            // given.
            using (InstallWizard iwSetup = new InstallWizard(null))
            {
                iwSetup.Show();
                iwSetup.Close();
                Assert.True(iwSetup.CanceledSetup);
            }
        }

        [Fact]
        public void EditThreadV2NewTaskIsSavedAndLoadedBackAndEditingKeepsItsId()
        {
            // Two empty .amf files give the message list the items a.amf and b.amf. Only b.amf
            // gets checked, so it is the only name expected after the reload.
            File.WriteAllText(Path.Combine(sDir, "messages", "a.amf"), "");
            File.WriteAllText(Path.Combine(sDir, "messages", "b.amf"), "");
            SignConfig scSign = new SignConfig();

            EditThreadV2 etNew = new EditThreadV2(sDir, false, null, scSign, new[] { scSign });
            Find<TextBox>(etNew, "tbName").Text = "Morning";
            CheckedListBox clbMessages = Find<CheckedListBox>(etNew, "clbMessages");
            // IndexOf matches on the item text; a missing name gives -1, and SetItemChecked then
            // throws.
            clbMessages.SetItemChecked(clbMessages.Items.IndexOf("b.amf"), true);
            Find<DateTimePicker>(etNew, "dtpStartDate").Value = new DateTime(2030, 1, 2);
            Find<DateTimePicker>(etNew, "dtpStartTime").Value = new DateTime(2030, 1, 2, 8, 30, 0);
            Find<DateTimePicker>(etNew, "dtpStopDate").Value = new DateTime(2030, 1, 9);
            Find<DateTimePicker>(etNew, "dtpStopTime").Value = new DateTime(2030, 1, 9, 17, 0, 0);
            // Only Saturday is cleared, so the reloaded active days have seven flags with only the
            // last one false.
            Find<CheckBox>(etNew, "cbSat").Checked = false;
            Find<RadioButton>(etNew, "rbExclusive").Checked = true;
            Assert.False(etNew.GetIsEdit());

            ScheduleBuilder sbSave = new ScheduleBuilder(null, null, null, sDir, sDir);
            sbSave.LoadShedule(sDir);
            sbSave.AddThread(etNew.GetThread(0));
            sbSave.AddThread(new ScheduleThread(DateTime.Today, DateTime.Today.AddDays(1), "Other", 1));
            // The new task is added first and "Other" second, so they sit at indexes 0 and 1 when
            // the schedule is read back.
            Assert.True(sbSave.SaveSchedule(sDir));

            ScheduleBuilder sbLoad = new ScheduleBuilder(null, null, null, sDir, sDir);
            // A fresh builder reads back what SaveSchedule wrote, so these checks go through the
            // saved file rather than memory.
            Assert.True(sbLoad.LoadShedule(sDir));
            ScheduleThread stBack = sbLoad.GetThread(0);
            Assert.Equal("Morning", stBack.GetName());
            // The date pickers supply the day and the time pickers supply the hour: 2 Jan 2030
            // plus 08:30 gives 2030-01-02 08:30.
            Assert.Equal(new DateTime(2030, 1, 2, 8, 30, 0), stBack.GetStartDate());
            Assert.Equal(new DateTime(2030, 1, 9, 17, 0, 0), stBack.GetStopDate());
            Assert.Equal(new[] { "b.amf" }, stBack.GetMessageNameList());
            Assert.Equal(new[] { true, true, true, true, true, true, false }, stBack.GetActiveDays());
            Assert.Equal("ex", stBack.GetThreadType());

            // The organizer passes the hidden list's index (often -1); the task keeps its own ID.
            EditThreadV2 etEdit = new EditThreadV2(sDir, sbLoad.GetThread(1), new[] { scSign }, scSign, null);
            Assert.True(etEdit.GetIsEdit());
            Find<TextBox>(etEdit, "tbName").Text = "Evening";
            sbLoad.ReplaceThread(etEdit.GetThread(-1));
            // The task at index 0 must be untouched, which shows that only the edited task was
            // replaced.
            Assert.Equal("Morning", sbLoad.GetThread(0).GetName());
            Assert.Equal("Evening", sbLoad.GetThread(1).GetName());
        }

        [Fact]
        public void DeleteMenuGivesTheChoiceClicked()
        {
            ScheduleThread stEmpty = new ScheduleThread(DateTime.Today, DateTime.Today.AddDays(1), "Empty", 0);
            DeleteMenu dmAsk = new DeleteMenu(null, stEmpty, sDir, 3);
            dmAsk.Show();
            Find<CheckBox>(dmAsk, "cbRepeat").Checked = true;
            // Clicking Edit task with Repeat ticked must give selection 3, and the menu must hand
            // back the very same thread object.
            Find<Button>(dmAsk, "btnEditTask").PerformClick();
            Assert.Equal(3, dmAsk.GetSelection());
            Assert.True(dmAsk.Repeat());
            Assert.Same(stEmpty, dmAsk.GetThread());

            DeleteMenu dmClosed = new DeleteMenu(null, stEmpty, sDir, 1);
            dmClosed.Show();
            dmClosed.Close();
            // Closing without a click gives 0, whatever value the constructor was given.
            Assert.Equal(0, dmClosed.GetSelection());
        }

        [Fact]
        public void PreviewShowsPackedFramesInOrderWithTheirHoldTimes()
        {
            // Packed as 009's Pack does: header, font tables, then each frame as one layer.
            using (Stream sPack = File.Open(Path.Combine(sDir, "pack", "m.amf"), FileMode.Create))
            {
                MessageBuilder mbPack = new MessageBuilder(sPack, new FrameEdit(16, 8, false), 16, 8, false);
                TagReader trPack = new TagReader(sPack);
                mbPack.SaveHeader(trPack, 2);
                mbPack.SaveFontTablesCached(trPack);
                // The hold times are 500 + 100 * i, so the red frame holds 500 ms and the lime
                // frame 600 ms.
                Color[] cFrames = { Color.Red, Color.Lime };
                for (int i = 0; i < cFrames.Length; i++)
                {
                    Bitmap bmFrame = new Bitmap(16, 8);
                    using (Graphics g = Graphics.FromImage(bmFrame))
                    {
                        g.Clear(cFrames[i]);
                    }
                    FrameEdit feFrame = new FrameEdit(16, 8, false);
                    feFrame.AddLayer(bmFrame, "background");
                    feFrame.SetFrameHoldTime(500 + 100 * i);
                    mbPack.SaveFrameVPSingleLayer(feFrame, i, trPack, false, false);
                }
            }

            // The sign size is 16 x 8, matching the frames packed above.
            SignConfig scSign = new SignConfig(16, 8, 32, "S", "", "127.0.0.1", "1772", true, false, "", false, new ApplicationConfig());
            using (Preview pvPlay = new Preview(sDir, scSign, "m.amf"))
            {
                // The handler and the timer are private. Invoking the tick directly steps one
                // frame at a time without waiting on the timer.
                MethodInfo miTick = typeof(Preview).GetMethod("tFrame_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
                PictureBox pbFrame = Find<PictureBox>(pvPlay, "pbFrame");
                FieldInfo fiTimer = typeof(Preview).GetField("tFrame", BindingFlags.NonPublic | BindingFlags.Instance);
                // The third tick starts the message again.
                foreach (var expected in new[] { Tuple.Create(Color.Red, 500), Tuple.Create(Color.Lime, 600), Tuple.Create(Color.Red, 500) })
                {
                    miTick.Invoke(pvPlay, new object[] { null, EventArgs.Empty });
                    // The pixel colours are compared with ToArgb because Color equality also
                    // compares named-ness, so Color.Red and a pixel read back as the same ARGB
                    // value would not be Equal. Pixel (3, 3) lies inside the 16 x 8 frame.
                    Assert.Equal(expected.Item1.ToArgb(), ((Bitmap)pbFrame.Image).GetPixel(3, 3).ToArgb());
                    // This is the WinForms Timer. After each tick its Interval must equal the hold
                    // time of the frame just shown: 500, then 600, then 500 again.
                    Assert.Equal(expected.Item2, ((Timer)fiTimer.GetValue(pvPlay)).Interval);
                }
            }
        }

        [Fact]
        public void PackMessagesPacksAnAmfMessageWithItsFramesAndHoldTimes()
        {
            Tests.FrameControl.MessageTests.BuildMessage(sDir, Path.Combine(sDir, "messages", "m.amf"), false);
            // Mono joins Directory.GetFiles' names with '/', so the name Pack cuts at the last
            // backslash is "messages/m.amf": its pack and temp files go below these folders.
            Directory.CreateDirectory(Path.Combine(sDir, "pack", "messages"));
            Directory.CreateDirectory(Path.Combine(sDir, "temp_messages"));
            SignConfig scSign = new SignConfig(32, 16, 32, "S", "", "127.0.0.1", "1772", true, false, "", false, new ApplicationConfig());
            // As File > Pack Messages shows it: by hand (Start, then Done), no ServerUpdate parent.
            using (Pack pkMessages = new Pack(sDir, scSign, false, null))
            {
                pkMessages.Show();
                Button btnStart = Find<Button>(pkMessages, "btnStart");
                btnStart.PerformClick();
                // The loop polls for up to 30 seconds and calls DoEvents so that the packing can
                // update the button. If Done never appears, the assertion below fails instead of
                // the test hanging.
                DateTime dtEnd = DateTime.Now.AddSeconds(30);
                while (btnStart.Text != "Done" && DateTime.Now < dtEnd)
                    Application.DoEvents();
                Assert.Equal("Done", btnStart.Text);
                // Clicking Done must hide the dialog.
                btnStart.PerformClick();
                Assert.False(pkMessages.Visible);
            }
            List<object[]> tags = Tests.FrameControl.MessageTests.Tags(Path.Combine(sDir, "pack", "messages", "m.amf"));
            Assert.Equal("2", tags.First(t => (string)t[0] == "framenumber")[1]);
            // Tag values are compared as strings, and the hold values in the order they appear in
            // the packed file.
            Assert.Equal(new[] { "3000", "5000" }, tags.Where(t => (string)t[0] == "hold").Select(t => (string)t[1]));
        }
    }
}
