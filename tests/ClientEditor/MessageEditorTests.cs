/*
 * Drives the message editor form and the grey-level colour picker through their real controls.
 * Controls and tool-strip items are found by name and pressed the way a user would. Each test gets
 * its own temporary directory with messages, pack and stats subfolders, created in the constructor
 * and deleted in Dispose. Messages are written by answering the Save As dialog from a timer, then
 * reopened in a fresh editor with LoadMessage to check that frames, text layers, hold times and
 * transitions read back. Keystrokes reach the editor by calling the protected OnKeyPress through
 * reflection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using E_ClientCS;
using FrameControl;
using Xunit;

namespace Tests.ClientEditor
{
    /// <summary>
    /// 009's legacy message editor (MessageEditor) driven through its own controls under Mono and
    /// Xvfb (MONO_IOMAP=all), and its grey-level picker.
    /// </summary>
    public class MessageEditorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own directory; the "N"
        /// format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "editor_" + Guid.NewGuid().ToString("N"));

        public MessageEditorTests()
        {
            // The last test checks that saving drops a .stat file into the stats folder.
            foreach (string sSub in new[] { "messages", "pack", "stats" })
                Directory.CreateDirectory(Path.Combine(sDir, sSub));
        }

        public void Dispose()
        {
            // The directory and everything in it are deleted. An IOException, for example from a
            // file still held open, is swallowed so cleanup never fails a test; other exceptions
            // still propagate.
            try { Directory.Delete(sDir, true); } catch (IOException) { }
        }

        private static T Find<T>(Control cParent, string sName) where T : Control
        {
            // Searching all children reaches controls nested in panels and tabs. With no match,
            // [0] throws IndexOutOfRangeException, and a control of another type throws
            // InvalidCastException, so a wrong name fails the test right here.
            return (T)cParent.Controls.Find(sName, true)[0];
        }

        private static ToolStripItem Item(Form fForm, string sStrip, string sItem)
        {
            // Tool-strip items are not controls, so Controls.Find cannot reach them. The strip is
            // found first and the item is taken from its Items by Name, which gives null when no
            // item has that name.
            return Find<ToolStrip>(fForm, sStrip).Items[sItem];
        }

        private static Control[] All(Control cParent)
        {
            // Flattens the control tree depth-first, with each control followed by its
            // descendants. This is used on the file dialog, whose controls are picked by type and
            // text rather than by name.
            return cParent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
        }

        // Answers the Save As dialog (Mono's managed file dialog form) with sPath once it shows.
        private static void AnswerSaveAs(string sPath)
        {
            // A Windows Forms timer ticks on the UI thread. The modal dialog runs its own message
            // loop, so these ticks fire while the Save As click is still blocked waiting for the
            // dialog.
            Timer tWait = new Timer { Interval = 50 };
            tWait.Tick += (s, e) =>
            {
                // The dialog is matched by its runtime type name, and Visible skips an instance
                // that is not on screen.
                Form fDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
                if (fDialog != null)
                {
                    // Stopping first means a later tick cannot fill in the dialog a second time
                    // while it closes.
                    tWait.Stop();
                    // The path goes into the first combo box, in tree order, whose style lets the
                    // user type.
                    All(fDialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = sPath;
                    // Dropping "&" lets the mnemonic form "&Save" match.
                    All(fDialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick();
                }
            };
            // This must start before the Save As click, because that click does not return until
            // the dialog closes.
            tWait.Start();
        }

        private static void Type(Form fForm, string sText)
        {
            // OnKeyPress is protected on Control, so it is reached through reflection. Each
            // character raises the form's KeyPress as if it were typed. An exception thrown inside
            // arrives wrapped in a TargetInvocationException.
            MethodInfo miKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in sText)
                miKeyPress.Invoke(fForm, new object[] { new KeyPressEventArgs(c) });
        }

        [Fact]
        public void NewMessageSavedReopenedAndSavedAgainKeepsFramesTextHoldTimeAndTransition()
        {
            SignConfig scSign = new SignConfig(32, 16, 8, "Test", "", "127.0.0.1", "1772", true, false, "", false, null);
            // The path uses backslashes, which MONO_IOMAP=all maps for Mono.
            string sFile = sDir + "\\messages\\new.amf";
            using (Form fParent = new Form())
            {
                MessageEditor meEdit = new MessageEditor(scSign, sDir, fParent);
                meEdit.Show();
                Item(meEdit, "tsFontOption", "tsbInsertText").PerformClick();
                Type(meEdit, "Hi");
                // The second frame is created here, so the transition and hold time set next
                // belong to frame 2. After reopening, frame 1 is expected to keep 2000.
                Item(meEdit, "tsFrameControl", "tsFrameNew").PerformClick();
                TabControl tcSide = Find<TabControl>(meEdit, "tbSideControlPanel");
                // The transition list is used on the side panel's second tab, and the hold-time
                // button on the first.
                tcSide.SelectedIndex = 1;
                Find<ListBox>(meEdit, "lbTransitions").SelectedItem = "Slide In";
                Find<Button>(meEdit, "btnSetTransition").PerformClick();
                tcSide.SelectedIndex = 0;
                Find<Button>(meEdit, "btnSetHoldTime").PerformClick();
                // Single fails when the hold-time dialog did not open or when more than one is
                // open.
                FrameHoldTimeForm fHold = Application.OpenForms.OfType<FrameHoldTimeForm>().Single();
                Find<NumericUpDown>(fHold, "nudHoldTime").Value = 3500;
                fHold.btnSaveHT.PerformClick();
                Assert.Equal("3500", Find<Label>(meEdit, "nudHoldTime").Text);

                AnswerSaveAs(sFile);
                ((ToolStripMenuItem)Item(meEdit, "menuStrip1", "fileToolStripMenuItem")).DropDownItems["tsmiSaveAs"].PerformClick();
                // The dialog is modal, so the file is already written when the click returns.
                Assert.True(File.Exists(sFile));
                meEdit.SupressSave = true;
                meEdit.Close();

                // A fresh editor on the same parent proves the values come from the file and not
                // from leftover state.
                meEdit = new MessageEditor(scSign, sDir, fParent);
                meEdit.Show();
                meEdit.LoadMessage(sFile, true);
                CheckedListBox clbLayers = Find<CheckedListBox>(meEdit, "clbLayers");
                Assert.Contains(clbLayers.Items.Cast<string>(), s => s.Contains("Hi"));
                Assert.Equal("2000", Find<Label>(meEdit, "nudHoldTime").Text);
                Item(meEdit, "tsFrameControl", "tsFrameNext").PerformClick();
                // The counter is one-based.
                Assert.Equal("Frame: 2", Item(meEdit, "tsFrameControl", "tslblFrameCounter").Text);
                Assert.Equal("3500", Find<Label>(meEdit, "nudHoldTime").Text);
                Assert.Equal("Slide In", Find<ListBox>(meEdit, "lbTransitions").SelectedItem);

                // A change saved with File > Save (the opened file is written over) reads back.
                Find<Button>(meEdit, "btnSetHoldTime").PerformClick();
                fHold = Application.OpenForms.OfType<FrameHoldTimeForm>().Single();
                Find<NumericUpDown>(fHold, "nudHoldTime").Value = 4500;
                fHold.btnSaveHT.PerformClick();
                ((ToolStripMenuItem)Item(meEdit, "menuStrip1", "fileToolStripMenuItem")).DropDownItems["tsmiSave"].PerformClick();
                // The editor is waited on until it is enabled again. The loop pumps messages for
                // up to 20 seconds, and the assertion below fails on timeout.
                DateTime dtEnd = DateTime.Now.AddSeconds(20);
                while (!meEdit.Enabled && DateTime.Now < dtEnd)
                    Application.DoEvents();
                Assert.True(meEdit.Enabled);
                meEdit.SupressSave = true;
                meEdit.Close();

                meEdit = new MessageEditor(scSign, sDir, fParent);
                meEdit.Show();
                meEdit.LoadMessage(sFile, true);
                Item(meEdit, "tsFrameControl", "tsFrameNext").PerformClick();
                // 4500 replaced 3500, so Save wrote over the opened file.
                Assert.Equal("4500", Find<Label>(meEdit, "nudHoldTime").Text);
                meEdit.SupressSave = true;
                meEdit.Close();
            }
        }

        [Fact]
        public void GrayscalePickerGivesOnlyGrey()
        {
            using (ColorPicker_Grayscale cpgPick = new ColorPicker_Grayscale(0, 0))
            {
                // A custom colour in ColorDialog's 0x00BBGGRR form: pure red.
                cpgPick.CustomColors = new int[] { 0x0000FF };
                // The dialog is modal inside GetColor, so the clicks are hooked to Shown and run
                // once it is open.
                cpgPick.Shown += (s, e) =>
                {
                    Find<Button>(cpgPick, "btnCustom0").PerformClick();
                    Find<Button>(cpgPick, "btnOK").PerformClick();
                };
                Assert.True(cpgPick.GetColor());
                // GetBrightness is the HSL lightness. For pure red the maximum component is 1 and
                // the minimum 0, giving 0.5. Then 0.5 * 255 = 127.5 truncates to 127, so the
                // expected result is (127, 127, 127).
                int iGrey = (int)(Color.Red.GetBrightness() * 255);
                Assert.Equal(Color.FromArgb(iGrey, iGrey, iGrey), cpgPick.cResult);
                // Picking a custom colour leaves the CustomColors list as it was.
                Assert.Equal(new int[] { 0x0000FF }, cpgPick.CustomColors);
            }
        }

        // Saves a new message with one text layer per frame ("A", "B", ...) as sFile.
        private static void SaveTextFrames(SignConfig scSign, string sDir, Form fParent, string sFile, params string[] sTexts)
        {
            MessageEditor meEdit = new MessageEditor(scSign, sDir, fParent);
            meEdit.Show();
            for (int i = 0; i < sTexts.Length; i++)
            {
                // A new editor already has one frame, so a frame is added only from the second
                // text on. "A", "B", "C" needs two clicks for three frames.
                if (i > 0)
                    Item(meEdit, "tsFrameControl", "tsFrameNew").PerformClick();
                Item(meEdit, "tsFontOption", "tsbInsertText").PerformClick();
                Type(meEdit, sTexts[i]);
            }
            AnswerSaveAs(sFile);
            ((ToolStripMenuItem)Item(meEdit, "menuStrip1", "fileToolStripMenuItem")).DropDownItems["tsmiSaveAs"].PerformClick();
            meEdit.SupressSave = true;
            meEdit.Close();
        }

        [Fact]
        public void FrameButtonsShowTheFrameTheCounterNamesAndKeepItsEdits()
        {
            SignConfig scSign = new SignConfig(32, 16, 8, "Test", "", "127.0.0.1", "1772", true, false, "", false, null);
            string sFile = sDir + "\\messages\\abc.amf";
            string sCopy = sDir + "\\messages\\abc2.amf";
            using (Form fParent = new Form())
            {
                SaveTextFrames(scSign, sDir, fParent, sFile, "A", "B", "C");
                MessageEditor meEdit = new MessageEditor(scSign, sDir, fParent);
                meEdit.Show();
                meEdit.LoadMessage(sFile, true);
                CheckedListBox clbLayers = Find<CheckedListBox>(meEdit, "clbLayers");
                ToolStripItem tsiCounter = Item(meEdit, "tsFrameControl", "tslblFrameCounter");
                // The editor moves to frame 3 so that First is pressed from a frame other than the
                // first.
                Item(meEdit, "tsFrameControl", "tsFrameNext").PerformClick();
                Item(meEdit, "tsFrameControl", "tsFrameNext").PerformClick();

                Item(meEdit, "tsFrameControl", "tsFrameFirst").PerformClick();
                Assert.Equal("Frame: 1", tsiCounter.Text);
                Assert.Contains(clbLayers.Items.Cast<string>(), s => s.Contains("A"));
                // "Z" goes onto frame 1 so the test can later check that Goto and Next kept it.
                Item(meEdit, "tsFontOption", "tsbInsertText").PerformClick();
                Type(meEdit, "Z");

                // Goto takes the number the counter shows: after "2", Next shows frame 3.
                Item(meEdit, "tsFrameControl", "tstbGotoFrame").Text = "2";
                Item(meEdit, "tsFrameControl", "tsbtnGoto").PerformClick();
                Item(meEdit, "tsFrameControl", "tsFrameNext").PerformClick();
                // The counter and the "C" layer together show that the counter and the displayed
                // frame agree.
                Assert.Equal("Frame: 3", tsiCounter.Text);
                Assert.Contains(clbLayers.Items.Cast<string>(), s => s.Contains("C"));
                // The result is saved to a copy so the file loaded above stays unchanged.
                AnswerSaveAs(sCopy);
                ((ToolStripMenuItem)Item(meEdit, "menuStrip1", "fileToolStripMenuItem")).DropDownItems["tsmiSaveAs"].PerformClick();
                meEdit.SupressSave = true;
                meEdit.Close();

                // The text typed on frame 1 before Goto was kept.
                meEdit = new MessageEditor(scSign, sDir, fParent);
                meEdit.Show();
                meEdit.LoadMessage(sCopy, true);
                Assert.Contains(Find<CheckedListBox>(meEdit, "clbLayers").Items.Cast<string>(), s => s.Contains("Z"));
                meEdit.SupressSave = true;
                meEdit.Close();
            }
        }

        // The layer that Import Movie adds is kept when the user leaves the frame and comes back.
        [Fact]
        public void ImportMovieLayerStaysOnTheFrame()
        {
            SignConfig scSign = new SignConfig(32, 16, 8, "Test", "", "127.0.0.1", "1772", true, false, "", false, null);
            string sFile = sDir + "\\messages\\movie.amf";
            using (Form fParent = new Form())
            {
                SaveTextFrames(scSign, sDir, fParent, sFile, "A", "B");
                MessageEditor meEdit = new MessageEditor(scSign, sDir, fParent);
                meEdit.Show();
                meEdit.LoadMessage(sFile, true);
                CheckedListBox clbLayers = Find<CheckedListBox>(meEdit, "clbLayers");
                // This is the layer count on frame 1 before the import.
                int iLayers = clbLayers.Items.Count;
                ((ToolStripMenuItem)Item(meEdit, "menuStrip1", "fileToolStripMenuItem")).DropDownItems["TSMIImportMovie"].PerformClick();
                // As the movie importer's closing does.
                meEdit.Enabled = true;
                meEdit.Visible = true;
                // Leaving frame 1 and coming back shows its layers again, so the count is compared
                // after this round trip.
                Item(meEdit, "tsFrameControl", "tsFrameNext").PerformClick();
                Item(meEdit, "tsFrameControl", "tsFrameFirst").PerformClick();
                // Exactly one layer is added.
                Assert.Equal(iLayers + 1, clbLayers.Items.Count);
                meEdit.SupressSave = true;
                meEdit.Close();
            }
        }

        [Fact]
        public void SavingAMessageWhoseNameHasNoDotWritesItsStats()
        {
            SignConfig scSign = new SignConfig(32, 16, 8, "Test", "", "127.0.0.1", "1772", true, false, "", false, null);
            string sFile = sDir + "\\messages\\plain";
            using (Form fParent = new Form())
            {
                // The file is saved as plain.amf and then renamed, so the loaded file name has no
                // dot.
                SaveTextFrames(scSign, sDir, fParent, sFile + ".amf", "A");
                File.Move(Path.Combine(sDir, "messages", "plain.amf"), Path.Combine(sDir, "messages", "plain"));
                MessageEditor meEdit = new MessageEditor(scSign, sDir, fParent);
                meEdit.Show();
                meEdit.LoadMessage(sFile, true);
                ((ToolStripMenuItem)Item(meEdit, "menuStrip1", "fileToolStripMenuItem")).DropDownItems["tsmiSave"].PerformClick();
                DateTime dtEnd = DateTime.Now.AddSeconds(20);
                while (!meEdit.Enabled && DateTime.Now < dtEnd)
                    Application.DoEvents();
                Assert.True(meEdit.Enabled);
                // The stats file takes the message file name plus ".stat", in the stats folder:
                // "plain" becomes stats/plain.stat.
                Assert.True(File.Exists(Path.Combine(sDir, "stats", "plain.stat")));
                meEdit.SupressSave = true;
                meEdit.Close();
            }
        }
    }
}
