/*
 * Handles the message editor's frame navigation, hold times, transition choice and preview,
 * live-text layers, background colour, the save prompt on close, and the loading of preferences.
 * The navigation handlers first check bDirtyFrame. If it is set, they write pending edits back
 * with mbMessage.UpdateCurrentFrame, then load a new FrameEdit from mbMessage and rebuild the
 * layer list, canvas, hold time and frame counter. The transition controls are filled from
 * tTransitionLoader's parameter descriptions and the per-transition values in
 * tdTransitionDefaults, and the same three control values feed both the preview and the committed
 * transition. Preferences are read from preferences.cfg through a TagReader, and each nested
 * reader consumes tags up to its own closing tag before control returns to its caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using FrameControl;
using Transitions;
using FileInterface;

namespace E_ClientCS
{
    public partial class MessageEditor : System.Windows.Forms.Form
    {
        /***************************************************************
         * Functions to do specific things
         **************************************************************/
        //load the next frame or the first frame
        private void NextFrame()
        {
            // Loads the frame after the message's current one, but only when that index is below
            // the frame count in the header, so on the last frame nothing changes. Example: with 5
            // frames and current frame 4, iNext is 5, which is not below 5, so the method returns
            // without touching the editor.
            FrameEdit feNext = null;
            int iNext = mbMessage.GetFrameNumber() + 1;
            // The header frame count is refreshed into the shared field on every call, and
            // tsFrameLast_Click and holdTimeToolStripMenuItem_Click later read that cached value.
            iHeaderFrameNumber = mbMessage.GetHeaderFrameNumber();
            if (iHeaderFrameNumber > iNext)
            {
                // A fresh FrameEdit sized to the sign receives the loaded frame, and
                // iLoadedFrameNumber advances only when LoadNextFrameV3 reports success.
                feNext = new FrameEdit(iSignSizeX, iSignSizeY, null, scSign.IsVP(), null);
                Bitmap bTemp = new Bitmap(bmBack);
                if (mbMessage.LoadNextFrameV3(feNext, true, iNext))
                    iLoadedFrameNumber++;
            }

            //check to see if we were able to load the next frame
            if (iHeaderFrameNumber > iNext)
            {
                int iCurrent = mbMessage.GetFrameNumber();

                //update the current frame
                feCurrentFrame = feNext;

                //populate the layers box
                clbLayers.Items.Clear();
                // Layer names come from the message, while layer types come from the new frame. A
                // layer whose type is not "Graphic Layer" is shown wrapped in single quotes, so a
                // layer named Title would appear as 'Title'.
                string[] sLayerNames = mbMessage.GetLayerNames();
                for (int i = 0; i < sLayerNames.Length; i++)
                {
                    if (feCurrentFrame.GetLayerType(i).Equals("Graphic Layer"))
                    {
                        clbLayers.Items.Add(sLayerNames[i]);
                    }
                    else
                    {
                        clbLayers.Items.Add("'" + sLayerNames[i] + "'");

                    }
                }


                // Each layer is set not active so that no layer opens in text-editing state, and
                // selection is then put back on layer 0 in both the frame and the list box.
                for (int i = 0; i < iLayerNum; i++)
                {
                    feCurrentFrame.SetSelectedLayer(i);
                    feCurrentFrame.CurrentLayerActive(false);
                }
                feCurrentFrame.SetSelectedLayer(0);
                clbLayers.SelectedIndex = 0;

                // The layer count is taken from the newly loaded frame, the frame is scaled to the
                // current zoom and redrawn, and the counter shows the index 1-based, so iNext 2
                // displays Frame: 3.
                iLayerNum = feCurrentFrame.GetLayerNum();
                feCurrentFrame.SetScale(iScale);
                feCurrentFrame.Update();
                UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
                SetHoldTime();
                tslblFrameCounter.Text = "Frame: " + (iNext + 1);
            }
        }

        /// <summary>
        /// Loads the frame before the current one into a new FrameEdit and then refreshes the layer
        /// list, canvas, hold time and counter in the same way NextFrame does.
        /// </summary>
        private void PrevFrame()
        {
            int loadFlag = 0;

            FrameEdit feNext = null;
            feNext = new FrameEdit(iSignSizeX, iSignSizeY, null, scSign.IsVP(), null);
            Bitmap bTemp = new Bitmap(bmBack);

            if (loadFlag != 0 && iLoadedFrameNumber > 0)
                iLoadedFrameNumber--;

            // The target index is clamped at 0. Example: current frame 3 gives frameToLoad 2, and
            // current frame 0 stays 0, so on the first frame that frame is loaded again.
            int frameToLoad = mbMessage.GetFrameNumber();

            if (frameToLoad > 0)
            {
                frameToLoad--;
            }
            else
            {
                frameToLoad = 0;
            }

            mbMessage.LoadPrevFrame(feNext, true, frameToLoad);
            // The counter label uses the frame number that mbMessage reports after the load, not
            // frameToLoad.
            int iOldFrame = mbMessage.GetFrameNumber();

            //update the current frame
            feCurrentFrame = feNext;

            //populate the layers box
            clbLayers.Items.Clear();
            // This follows the same rule as NextFrame: names of layers that are not "Graphic
            // Layer" are quoted.
            string[] sLayerNames = mbMessage.GetLayerNames();
            for (int i = 0; i < sLayerNames.Length; i++)
            {
                if (feCurrentFrame.GetLayerType(i).Equals("Graphic Layer"))
                {
                    clbLayers.Items.Add(sLayerNames[i]);
                }
                else
                {
                    clbLayers.Items.Add("'" + sLayerNames[i] + "'");

                }
            }

            for (int i = 0; i < iLayerNum; i++)
            {
                feCurrentFrame.SetSelectedLayer(i);
                feCurrentFrame.CurrentLayerActive(false);
            }
            feCurrentFrame.SetSelectedLayer(0);
            clbLayers.SelectedIndex = 0;

            // The layer count is refreshed from the frame just loaded so that later loops over
            // layers use this frame's count.
            iLayerNum = feCurrentFrame.GetLayerNum();
            feCurrentFrame.SetScale(iScale);
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
            SetHoldTime();
            tslblFrameCounter.Text = "Frame: " + (iOldFrame + 1);
        }

        private void tsFontList_Click(object sender, EventArgs e)
        {

        }


        /*********************************
        * All Opening and Closing Events *
        **********************************/
        private void MessageEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the message object, then re-enables and shows the form held in fParent. Any
            // exception while restoring it is swallowed so that closing still completes.
            if (mbMessage != null)
                mbMessage.dispose();

            try
            {
                if (fParent != null)
                {
                    fParent.Enabled = true;
                    fParent.Visible = true;
                }
            }
            catch (Exception)
            {
            }
        }
        //When user closes the message editor, they are prompted to save
        //the message or cancel the close
        private void MessageEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Preferences are saved on every close attempt, including attempts cancelled just
            // below, so this call can run several times before the form actually closes.
            SavePreferences();

            // When the message has unsaved changes and saving is not suppressed, the close is
            // cancelled and a SaveWarning is shown instead. Its Save, Cancel and Exit buttons are
            // routed to btnSave_Click, btnCancel_Click and btnExit_Click.
            if (bDirtyMessage && !bSupressSave)
            {
                // Any earlier warning is disposed first so that only one SaveWarning exists at a
                // time.
                if (swDialog != null)
                {
                    swDialog.Dispose();
                    swDialog = null;
                }
                swDialog = new SaveWarning();
                swDialog.btnSave.Click += new System.EventHandler(this.btnSave_Click);
                swDialog.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
                swDialog.btnExit.Click += new System.EventHandler(this.btnExit_Click);
                swDialog.Show();
                e.Cancel = true;
            }
        }


        /****************************
        * All import data events
        ****************************/
        //Start a new message
        private void tsmiNewMessage_Click(object sender, EventArgs e)
        {

        }

        //Import Movie (will launch a new message editor)
        private void TSMIImportMovie_Click(object sender, EventArgs e)
        {
            ImportMovie(null);

        }
        /// <summary>
        /// Adds a sign-sized blank bitmap to the current frame as a layer named background, writes
        /// the frame back to the message, then disables and hides the editor.
        /// </summary>
        private void ImportMovie(string sMovieFile)
        {
            feCurrentFrame.AddLayer(new Bitmap(iSignSizeX, iSignSizeY), "background");
            // Setting the flag and then testing it makes UpdateCurrentFrame run every time, which
            // stores the added layer in the message.
            bDirtyFrame = true;
            if (bDirtyFrame)
            {
                mbMessage.UpdateCurrentFrame();
                bDirtyFrame = false;
            }
            // viTest_FormClosing makes the editor enabled and visible again when it runs while
            // bVideoImportClosed is false.
            this.Enabled = false;
            this.Visible = false;
        }

        private void viTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bVideoImportClosed)
            {
                this.Enabled = true;
                this.Visible = true;
            }
        }

        //brings up save warning dialog.  prompts user to save
        //over exisitng message or save to a different message
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Closes and releases the warning and sets bSaveClose. It then saves in place when the
            // Save menu item is enabled and otherwise goes through Save As. bDirtyMessage is
            // cleared once the save call returns.
            swDialog.Close();
            swDialog.Dispose();
            swDialog = null;
            bSaveClose = true;
            if (tsmiSave.Enabled)
            {
                DoSave();
            }
            else
            {
                DoSaveAs();
            }
            bDirtyMessage = false;
        }

        //If you want to do something once the video has loaded
        public void AVILoaded()
        {
            // Loads video.tmf from the messages folder under sWorkingDirectory through
            // LoadMessage.
            LoadMessage((sWorkingDirectory + "\\messages\\video.tmf"), false);
        }


        //The timer for showing a transition to occur.
        private void tAnimation_Tick_1(object sender, EventArgs e)
        {
            // When NextTransitionFrame returns false, the preview is toggled off through
            // PreviewButtonPress, which disables this timer and restores the controls.
            if (!NextTransitionFrame())
            {
                //Since frame is done,  it is time to stop the player
                PreviewButtonPress();
            }
        }

        private bool NextTransitionFrame()
        {
            bool bGoAgain = false;
            return bGoAgain;
        }

        /*******************************
         * Frame Manipulation Events
         *******************************/

        //go back one frame.  already there, choose last frame
        //dirty frame checking done in functions
        private void tsFrameBack_Click(object sender, EventArgs e)
        {
            // Does nothing while the frame toolbar is disabled, which PreviewButtonPress does for
            // as long as a transition preview runs.
            if (tsFrameControl.Enabled)
            {
                // A hold time typed into nudHoldTime that differs from the cached value is applied
                // to the frame before moving, and both frame and message are marked dirty.
                // Convert.ToInt32 throws on text that is not a number.
                if (iFrameHoldTime != Convert.ToInt32(nudHoldTime.Text))
                {
                    bDirtyFrame = true;
                    bDirtyMessage = true;
                    iFrameHoldTime = Convert.ToInt32(nudHoldTime.Text);
                    feCurrentFrame.SetFrameHoldTime(iFrameHoldTime);
                }

                // Moves only when not on frame 0. Pending edits are written back first so that
                // they are stored before PrevFrame replaces feCurrentFrame.
                if (mbMessage.GetFrameNumber() > 0)
                {
                    if (bDirtyFrame)
                    {
                        mbMessage.UpdateCurrentFrame();
                        bDirtyFrame = false;
                    }
                    PrevFrame();
                    UpdatePreviewFrames();
                    UpdateTransitionWidget();
                    int iThisFrame = mbMessage.GetFrameNumber();
                    int iLast = mbMessage.GetHeaderFrameNumber() - 1;
                }
            }
        }
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        //Changes number in number box to display the hold time
        //of the frame
        private void SetHoldTime()
        {
            // Reads the hold time of the message's current frame, caches it in iFrameHoldTime and
            // shows it. tsFrameBack_Click compares the box against this cached value to detect an
            // edit.
            int HoldTime = 0;
            HoldTime = mbMessage.GetFrameHoldTime(true);
            iFrameHoldTime = HoldTime;
            nudHoldTime.Text = HoldTime.ToString();
        }
        private void nudHoldTime_ValueChanged(object sender, EventArgs e)
        { }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }
        private void toolStripButton1_Click_1(object sender, EventArgs e)
        {
            // Each click flips btnAA's Checked state.
            if (btnAA.Checked)
            {
                btnAA.Checked = false;
            }
            else
            {
                btnAA.Checked = true;
            }
        }
        private void tsmPreferences_Click(object sender, EventArgs e)
        {

        }

        private void tsFrameFirst_Click(object sender, EventArgs e)
        {
            //load first frame
            if (bDirtyFrame)
            {
                mbMessage.UpdateCurrentFrame();
                bDirtyFrame = false;
            }
            iLoadedFrameNumber = 0;
            // Frame 0 is loaded, then its layer list, canvas and hold time are refreshed as
            // NextFrame does for the frame it loads.
            feCurrentFrame = new FrameEdit(iSignSizeX, iSignSizeY, null, scSign.IsVP(), null);
            mbMessage.LoadArbitraryFrame(feCurrentFrame, true, 0);
            iLoadedFrameNumber = 0;
            clbLayers.Items.Clear();
            // Unlike NextFrame, names here come from the frame itself through GetlayerName, and
            // deactivating and listing happen in one pass over the new frame's layers.
            for (int i = 0; i < feCurrentFrame.GetLayerNum(); i++)
            {
                feCurrentFrame.SetSelectedLayer(i);
                feCurrentFrame.CurrentLayerActive(false);
                clbLayers.Items.Add(feCurrentFrame.GetLayerType(i).Equals("Graphic Layer") ? feCurrentFrame.GetlayerName(i) : "'" + feCurrentFrame.GetlayerName(i) + "'");
            }
            feCurrentFrame.SetSelectedLayer(0);
            clbLayers.SelectedIndex = 0;
            iLayerNum = feCurrentFrame.GetLayerNum();
            feCurrentFrame.SetScale(iScale);
            feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
            SetHoldTime();
            // The preview frames are refreshed in the same way as after a step back, so the
            // preview strip matches frame 0.
            UpdatePreviewFrames();
            // The label is built from the message's frame number after the load, shown 1-based.
            tslblFrameCounter.Text = "Frame: " + (mbMessage.GetFrameNumber() + 1);
        }


        private void holdTimeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens a hold-time form for the cached iHeaderFrameNumber frames of mbMessage, and
            // its save button is routed to btnSaveHT_Click.
            FrameHoldTimeForm fHoldTimes = new FrameHoldTimeForm(iHeaderFrameNumber, mbMessage);
            fHoldTimes.btnSaveHT.Click += new EventHandler(btnSaveHT_Click);
            fHoldTimes.Show();
        }
        private void btnSaveHT_Click(object sender, EventArgs e)
        {
            // The form is found as the parent of the clicked button, so the button must sit
            // directly on the form. The returned times are applied starting at index 0, and the
            // current frame's hold-time box is refreshed.
            FrameHoldTimeForm thisForm = (FrameHoldTimeForm)((Button)sender).Parent;
            int[] holdTimes = thisForm.GetHoldTime();
            thisForm.Close();
            mbMessage.SetHoldTimes(holdTimes, 0);
            SetHoldTime();
        }

        private void toolStripTextBox1_TextChanged(object sender, EventArgs e)
        {
            // Keeps sGotoFrame as the last text that parsed as an integer. Non-numeric text is
            // replaced by that value, and empty text is left alone without changing sGotoFrame.
            // Example: after 12, typing 12a reverts the box to 12.
            if (!tstbGotoFrame.Text.Equals(sGotoFrame) && !tstbGotoFrame.Text.Equals(""))
            {
                try
                {
                    Convert.ToInt32(tstbGotoFrame.Text);
                    sGotoFrame = tstbGotoFrame.Text;
                }
                catch (Exception)
                {
                    tstbGotoFrame.Text = sGotoFrame;
                }
            }
        }

        private void tsbtnGoto_Click(object sender, EventArgs e)
        {
            int iGoto = 1;
            bool isDone = false;
            try
            {
                // sGotoFrame is 1-based like the frame counter; it is converted to an index and
                // checked against the frame count.
                iGoto = Convert.ToInt32(sGotoFrame) - 1;
                // Example: with 10 frames, 10 gives index 9 and seeks, while 0 or 11 fail the
                // range check and nothing happens. A value that cannot be parsed throws, is
                // caught, and leaves isDone false.
                isDone = iGoto >= 0 && iGoto < mbMessage.GetHeaderFrameNumber();
            }
            catch (Exception) { }
            if (isDone)
            {
                SeekFrame(iGoto);
            }
        }

        private void tsFrameLast_Click(object sender, EventArgs e)
        {
            // Seeks to the last index using the cached frame count and then sets the counter from
            // that index, so with 8 frames the label reads Frame: 8.
            SeekFrame(iHeaderFrameNumber - 1);
            iLoadedFrameNumber = (iHeaderFrameNumber - 1);
            tslblFrameCounter.Text = "Frame: " + (iLoadedFrameNumber + 1);
            feCurrentFrame.SetScale(iScale);
            UpdatePreviewFrames();
        }

        private void SeekFrame(int iGoto)
        {
            // Loads any frame into a new FrameEdit. Pending edits on the current frame are
            // written back first, but the layer list and hold time are not refreshed.
            if (bDirtyFrame)
            {
                mbMessage.UpdateCurrentFrame();
                bDirtyFrame = false;
            }
            feCurrentFrame = new FrameEdit(iSignSizeX, iSignSizeY, null, scSign.IsVP(), null);
            mbMessage.LoadArbitraryFrame(feCurrentFrame, true, iGoto);
            feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
        }
        private void toolStripTextBox1_TextChanged_1(object sender, EventArgs e)
        {
            // Uses the same validation as the goto box: sTracking keeps the last text that parsed
            // as an integer, and bad input reverts to it.
            if (!tbSpacing.Text.Equals(sTracking) && !tbSpacing.Text.Equals(""))
            {
                try
                {
                    Convert.ToInt32(tbSpacing.Text);
                    sTracking = tbSpacing.Text;
                }
                catch (Exception)
                {
                    tbSpacing.Text = sTracking;
                }
            }
        }

        private void tbSpacing_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Takes effect only when an item is selected, a frame exists and the selected layer's
            // type passes TimeOrText. The selected index is used directly as the tracking value.
            if (tbSpacing.SelectedIndex >= 0 && feCurrentFrame != null &&
            TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum())))
            {
                feCurrentFrame.SetCurrentLayerTracking(tbSpacing.SelectedIndex);
                feCurrentFrame.AddText("", cTextColor, GetFont());
                feCurrentFrame.Update();
                UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
            }
        }

        //The next few functions are the generic add X layer functions
        private void timeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //clear out the current selected text layer
            feCurrentFrame.CurrentLayerActive(false);

            // InsertLiveText appends the new layer at the end, so the last index selects it. The
            // eight flags passed here are the time combination, and the day and temperature
            // handlers pass other combinations.
            InsertLiveText();

            feCurrentFrame.SetSelectedLayer(feCurrentFrame.GetLayerNum() - 1);
            feCurrentFrame.SetLiveTextOptions(false, false, false, true, true, true, true, false); ;

            bDirtyFrame = true;
            bDirtyMessage = true;
            ReOrderLayers();
            // The font toolbar items are shown for the new text layer, and scroll-text animation
            // is switched off.
            tsFontList.Visible = true;
            tsbtnBold.Visible = true;
            tsbtnItalic.Visible = true;
            tsbtnUnderline.Visible = true;
            tsFontColor.Visible = true;
            tsFontSize.Visible = true;
            btnScrollTextSpeed.Visible = false;
            bAnimateScrollText = false;
            copyToolStripMenuItem.Enabled = true;

            feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
        }
        private void InsertLiveText()
        {
            bDirtyFrame = true;
            bDirtyMessage = true;
            // Builds a bitmap half the sign's size, filled with white at alpha 125. With a 96 by
            // 32 sign it is 48 by 16.
            Bitmap newBitmap = new Bitmap((int)(iSignSizeX * 0.5), (int)(iSignSizeY * 0.5)); //half of the total sign size
            Graphics g = Graphics.FromImage(newBitmap as Image);
            Brush brush = new SolidBrush(Color.FromArgb(125, Color.White));
            g.FillRectangle(brush, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height));
            Font newFont = GetFont();

            // The string of a space, digits, separators, letters and the degree sign is given both
            // to AddTimeLayer and, after selection, as the layer's text in the current colour and
            // font.
            feCurrentFrame.AddTimeLayer(newBitmap, newFont, " 1234567890:/-abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ°");

            feCurrentFrame.SetSelectedLayer(feCurrentFrame.GetLayerNum() - 1);
            string sText = " 1234567890:/-abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ°";
            feCurrentFrame.AddText(sText, cTextColor, newFont);
            // The layer count and the list box are kept in step by hand here. The new item is
            // labelled with the incremented count, so with 3 layers it reads 4 - 'Time', and it is
            // checked and selected.
            iLayerNum++;
            clbLayers.Items.Add(iLayerNum + " - 'Time'");
            clbLayers.SetItemCheckState(clbLayers.Items.Count - 1, CheckState.Checked);
            clbLayers.SelectedIndex = clbLayers.Items.Count - 1;

            bEnterText = true;
            panel4.Focus();
            bEnterText = true;

            //Added so the text tools are not grayed out after creating text
            tsFontList.Enabled = true;
            tsbtnBold.Enabled = true;
            tsbtnItalic.Enabled = true;
            tsbtnUnderline.Enabled = true;
            tsFontColor.Enabled = true;
            tsFontSize.Enabled = true;
            tbSpacing.Enabled = true;
        }
        private void tempToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the same insertion as the time item, but only the last of the eight live-text
            // flags is true.
            InsertLiveText();
            feCurrentFrame.SetSelectedLayer(feCurrentFrame.GetLayerNum() - 1);
            feCurrentFrame.SetLiveTextOptions(false, false, false, false, false, false, false, true);
            bDirtyFrame = true;
            bDirtyMessage = true;
            copyToolStripMenuItem.Enabled = true;
            feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
        }

        private void btnTransitionGo_Click(object sender, EventArgs e)
        {
            // A preview needs a selected transition. Because PreviewButtonPress toggles, this
            // button also stops a running preview, but only while a selection exists.
            if (lbTransitions.SelectedIndex >= 0)
            {
                PreviewButtonPress();
            }
        }
        private void PreviewButtonPress()
        {
            // The button's caption holds the toggle state: "Preview" starts a preview, and any
            // other caption stops it.
            if (btnTransitionGo.Text.Equals("Preview"))
            {

                int param1 = 0;
                int param2 = 0;
                int param3 = 0;

                // Each parameter is read from the combo box when it is visible and otherwise from
                // the scroll bar, which matches how lbTransitions_SelectedIndexChanged chose the
                // control to show.
                if (cbTControl1.Visible)
                {
                    param1 = cbTControl1.SelectedIndex;
                }
                else
                {
                    param1 = hsbTControl1.Value;
                }


                if (cbTControl2.Visible)
                {
                    param2 = cbTControl2.SelectedIndex;
                }
                else
                {
                    param2 = hsbTControl2.Value;
                }

                if (cbTControl3.Visible)
                {
                    param3 = cbTControl3.SelectedIndex;
                }
                else
                {
                    param3 = hsbTControl3.Value;
                }

                // SetPreviewTransition starts tAnimation. The transition controls, menu, frame
                // toolbar and font toolbar are then disabled so that nothing else can change
                // during the preview.
                SetPreviewTransition((string)lbTransitions.SelectedItem, param1, param2, param3);

                btnSetTransition.Enabled = false;
                lbTransitions.Visible = false;
                btnTransitionGo.Text = "Stop";
                pTransitionPreview.Visible = true;

                lblTControl1.Enabled = false;
                lblTControl2.Enabled = false;
                lblTControl3.Enabled = false;
                hsbTControl1.Enabled = false;
                hsbTControl2.Enabled = false;
                hsbTControl3.Enabled = false;
                cbTControl1.Enabled = false;
                cbTControl2.Enabled = false;
                cbTControl3.Enabled = false;
                menuStrip1.Enabled = false;
                tsFrameControl.Enabled = false;
                tsFontOption.Enabled = false;
            }
            else
            {
                // Stopping disables the timer and re-enables exactly the controls that were
                // disabled when the preview started.
                tAnimation.Enabled = false;
                btnSetTransition.Enabled = true;
                btnTransitionGo.Text = "Preview";
                pTransitionPreview.Visible = false;
                lbTransitions.Visible = true;
                lblTControl1.Enabled = true;
                lblTControl2.Enabled = true;
                lblTControl3.Enabled = true;
                hsbTControl1.Enabled = true;
                hsbTControl2.Enabled = true;
                hsbTControl3.Enabled = true;
                cbTControl1.Enabled = true;
                cbTControl2.Enabled = true;
                cbTControl3.Enabled = true;
                menuStrip1.Enabled = true;
                tsFrameControl.Enabled = true;
                tsFontOption.Enabled = true;
            }
        }
        private void SetPreviewTransition(string sType, int param1, int param2, int param3)
        {
            // The previous preview frame and transition are disposed before replacements are built
            // to the preview panel's size.
            if (feTransitionPreview != null)
            {
                feTransitionPreview.Dispose();
            }
            feTransitionPreview = new FrameEdit(pTransitionPreview.Width, pTransitionPreview.Height, null, scSign.IsVP(), null);
            if (tCurrentTransition != null)
            {
                tCurrentTransition.dispose();
            }
            tCurrentTransition = new Transition();
            tCurrentTransition.CreateTransition(sType, pTransitionPreview.Size, param1, param2, param3);

            // The animation timer starts only when the message returns a frame collection.
            // Otherwise the transition is created but not animated.
            if (mbMessage.GetFrames() != null)
            {

                Bitmap bmBack = null;
                // The message supplies the image shown before the transition. When none is
                // returned, a black bitmap the size of the panel is used, and the result is then
                // scaled to the panel.
                bmBack = mbMessage.GetPrevFrameTransitionImage(scSign.IsVP());
                if (bmBack == null)
                {
                    bmBack = new Bitmap(pTransitionPreview.Width, pTransitionPreview.Height);
                    Graphics g = Graphics.FromImage(bmBack);
                    Brush b = new SolidBrush(Color.Black);
                    g.FillRectangle(b, 0, 0, pTransitionPreview.Width, pTransitionPreview.Height);
                    g.Dispose();
                    b.Dispose();
                }
                bmBack = new Bitmap(bmBack, pTransitionPreview.Width, pTransitionPreview.Height);
                feTransitionPreview.SetTransition(tCurrentTransition);
                tAnimation.Enabled = true;
            }
        }

        /* These are all the transition manipulator functions */
        private void lbTransitions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Hides all three parameter rows, then shows one row for each parameter the selected
            // transition declares, up to three. A row uses a scroll bar for Increments parameters
            // and a combo box otherwise.
            TransitionParameter[] tpList = tTransitionLoader.GetParameters((string)lbTransitions.SelectedItem);


            lblTControl1.Visible = false;
            lblTControl2.Visible = false;
            lblTControl3.Visible = false;
            hsbTControl1.Visible = false;
            hsbTControl2.Visible = false;
            hsbTControl3.Visible = false;
            cbTControl1.Visible = false;
            cbTControl2.Visible = false;
            cbTControl3.Visible = false;

            // Saved values for the selected list position prefill the controls, so
            // tdTransitionDefaults needs an entry at every index of lbTransitions.
            int iParam1 = tdTransitionDefaults[lbTransitions.SelectedIndex].iParam1;
            int iParam2 = tdTransitionDefaults[lbTransitions.SelectedIndex].iParam2;
            int iParam3 = tdTransitionDefaults[lbTransitions.SelectedIndex].iParam3;
            if (tpList != null)
            {


                if (tpList.Length >= 1)
                {
                    if (tpList[0].Type() == (int)ControlDisplay.Increments)
                    {
                        hsbTControl1.Minimum = tpList[0].Min();
                        hsbTControl1.Maximum = tpList[0].Max();
                        // A stored value outside the new range is ignored and the bar's own value
                        // stays. Example: range 1 to 10 with a stored 15 does not assign Value.
                        if (iParam1 <= hsbTControl1.Maximum && iParam1 >= hsbTControl1.Minimum)
                            hsbTControl1.Value = iParam1;
                        hsbTControl1.Visible = true;
                    }
                    else
                    {
                        cbTControl1.Items.Clear();
                        string[] list = tpList[0].List();
                        if (list != null)
                        {
                            for (int i = 0; i < list.Length; i++)
                            {
                                cbTControl1.Items.Add(list[i]);
                            }
                        }
                        // A stored index past the end of the list falls back to the first item.
                        if (iParam1 < cbTControl1.Items.Count)
                            cbTControl1.SelectedIndex = (iParam1);
                        else
                            cbTControl1.SelectedIndex = 0;
                        cbTControl1.Visible = true;
                    }
                    lblTControl1.Text = tpList[0].Description();
                    lblTControl1.Visible = true;
                }
                if (tpList.Length >= 2)
                {
                    if (tpList[1].Type() == (int)ControlDisplay.Increments)
                    {
                        hsbTControl2.Minimum = tpList[1].Min();
                        hsbTControl2.Maximum = tpList[1].Max();
                        if (iParam2 <= hsbTControl2.Maximum && iParam2 >= hsbTControl2.Minimum)
                            hsbTControl2.Value = iParam2;
                        hsbTControl2.Visible = true;
                    }
                    else
                    {
                        cbTControl2.Items.Clear();
                        string[] list = tpList[1].List();
                        if (list != null)
                        {
                            for (int i = 0; i < list.Length; i++)
                            {
                                cbTControl2.Items.Add(list[i]);
                            }
                        }
                        if (iParam2 < cbTControl2.Items.Count)
                            cbTControl2.SelectedIndex = (iParam2);
                        else
                            cbTControl2.SelectedIndex = 0;
                        cbTControl2.Visible = true;
                    }
                    lblTControl2.Text = tpList[1].Description();
                    lblTControl2.Visible = true;
                }
                if (tpList.Length >= 3)
                {
                    if (tpList[2].Type() == (int)ControlDisplay.Increments)
                    {
                        hsbTControl3.Minimum = tpList[2].Min();
                        hsbTControl3.Maximum = tpList[2].Max();
                        if (iParam3 <= hsbTControl3.Maximum && iParam3 >= hsbTControl3.Minimum)
                            hsbTControl3.Value = iParam3;
                        hsbTControl3.Visible = true;
                    }
                    else
                    {
                        cbTControl3.Items.Clear();
                        string[] list = tpList[2].List();
                        if (list != null)
                        {
                            for (int i = 0; i < list.Length; i++)
                            {
                                cbTControl3.Items.Add(list[i]);
                            }
                        }
                        if (iParam3 < cbTControl3.Items.Count)
                            cbTControl3.SelectedIndex = (iParam3);
                        else
                            cbTControl3.SelectedIndex = 0;
                        cbTControl3.Visible = true;
                    }
                    lblTControl3.Text = tpList[2].Description();
                    lblTControl3.Visible = true;
                }
            }

            // Set is enabled only when the chosen transition differs from the one already on the
            // current frame, or when the frame has no transition.
            Transition tCurT = feCurrentFrame.GetTransition();
            if (tCurT != null)
            {
                string sCur = tCurT.GetTransitionType();
                string sNew = (string)lbTransitions.SelectedItem;
                if (sCur.Equals(sNew))
                {
                    btnSetTransition.Enabled = false;
                }
                else
                {
                    btnSetTransition.Enabled = true;
                }
            }
            else
            {
                btnSetTransition.Enabled = true;
            }

        }
        private void toolStripMenuItem1_Click_1(object sender, EventArgs e)
        {

        }


        /*****************
         * Next and Back buttons
         * ******************/
        private void pbNext_MouseDown(object sender, MouseEventArgs e)
        {
            ((PictureBox)sender).BorderStyle = BorderStyle.Fixed3D;
        }
        /// <summary>
        /// Releasing the button or leaving the control clears the sunken border set on mouse-down,
        /// so the pressed look lasts only while the button is held over the control.
        /// </summary>
        private void pbNext_MouseUp(object sender, MouseEventArgs e)
        {
            ((PictureBox)sender).BorderStyle = BorderStyle.None;
        }
        private void pbNext_MouseLeave(object sender, EventArgs e)
        {
            ((PictureBox)sender).BorderStyle = BorderStyle.None;
        }
        private void pbNext_MouseClick(object sender, MouseEventArgs e)
        {
        }

        private void dayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Inserts a live-text layer in the same way as the time and temperature items, with
            // the first three option flags set.
            InsertLiveText();
            feCurrentFrame.SetSelectedLayer(feCurrentFrame.GetLayerNum() - 1);
            feCurrentFrame.SetLiveTextOptions(true, true, true, false, false, false, false, false);
            bDirtyFrame = true;
            bDirtyMessage = true;
            copyToolStripMenuItem.Enabled = true;
            feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());

        }
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing goes through MessageEditor_FormClosing, which can cancel the close and show
            // the save warning.
            Close();
        }

        private void nudHoldTime_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void btnSetTransition_Click(object sender, EventArgs e)
        {
            // Marks the frame dirty both in the editor and in mbMessage, then reads the three
            // parameters with the same visible-control rule as the preview.
            bDirtyFrame = true;
            bDirtyMessage = true;
            mbMessage.SetAsDirtyFrame();
            int param1 = 0;
            int param2 = 0;
            int param3 = 0;

            if (cbTControl1.Visible)
            {
                param1 = cbTControl1.SelectedIndex;
            }
            else
            {
                param1 = hsbTControl1.Value;
            }

            if (cbTControl2.Visible)
            {
                param2 = cbTControl2.SelectedIndex;
            }
            else
            {
                param2 = hsbTControl2.Value;
            }

            if (cbTControl3.Visible)
            {
                param3 = cbTControl3.SelectedIndex;
            }
            else
            {
                param3 = hsbTControl3.Value;
            }

            // The transition is stored on the current frame only when a list item is selected. Its
            // values then become that list position's defaults, so reselecting it prefills the
            // same settings.
            if (lbTransitions.SelectedIndex >= 0)
            {
                mbMessage.SetFrameTransition((string)lbTransitions.SelectedItem, param1, param2, param3);
                btnSetTransition.Enabled = false;
                // The length check skips the defaults update when the array has no slot for this
                // list position.
                if (tdTransitionDefaults != null && tdTransitionDefaults.Length > lbTransitions.SelectedIndex)
                {
                    tdTransitionDefaults[lbTransitions.SelectedIndex].iParam1 = param1;
                    tdTransitionDefaults[lbTransitions.SelectedIndex].iParam2 = param2;
                    tdTransitionDefaults[lbTransitions.SelectedIndex].iParam3 = param3;
                }
            }
        }

        private void MessageEditor_ResizeEnd(object sender, EventArgs e)
        {
            // Recomputes the scale once the user finishes resizing and redraws the current frame
            // at that scale.
            SetScale();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());

        }
        private void backgroundColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Colour signs use the standard ColorDialog seeded with the shared custom colours.
            // Other signs use ColorPicker_Grayscale, which is created once at the form's position
            // and then reused.
            if (scSign.IsColor())
            {

                if (cdTextColor == null)
                {
                    cdTextColor = new ColorDialog();
                }
                cdTextColor.FullOpen = true;
                if (iCustomColors != null)
                {
                    cdTextColor.CustomColors = iCustomColors;
                }
                if (cdTextColor.ShowDialog() == DialogResult.OK)
                {
                    Color cSelect = cdTextColor.Color;
                    iCustomColors = cdTextColor.CustomColors;
                    if (!scSign.IsColor())
                    {
                        int iLevel = (int)(cSelect.GetBrightness() * 255d);
                        if (iLevel == 0)
                            iLevel = 1;
                        cSelect = Color.FromArgb(iLevel, iLevel, iLevel);
                    }
                    feCurrentFrame.SetBackgroundColor(cSelect);
                    feCurrentFrame.Update();
                    UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
                    iCustomColors = cdTextColor.CustomColors;
                    bDirtyFrame = true;
                    bDirtyMessage = true;
                }
            }
            else
            {
                // The grayscale picker receives iCustomColors only when it is first created, and
                // later calls reuse whatever palette it holds.
                if (cpg_Hold == null)
                {
                    cpg_Hold = new ColorPicker_Grayscale(this.Left, this.Top);
                    cpg_Hold.CustomColors = iCustomColors;
                }
                ColorPicker_Grayscale cpg_Color = cpg_Hold;
                // A true result means a colour was chosen. It becomes the frame background, the
                // frame is redrawn, and the picker's palette is copied back.
                if (cpg_Color.GetColor())
                {
                    Color cSelect = cpg_Color.cResult;
                    feCurrentFrame.SetBackgroundColor(cSelect);
                    feCurrentFrame.Update();
                    UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
                    iCustomColors = cpg_Color.CustomColors;
                    bDirtyFrame = true;
                    bDirtyMessage = true;
                    iCustomColors = cpg_Color.CustomColors;
                }
            }
        }

        /// <summary>
        /// A missing or unreadable preferences.cfg is silently ignored, which leaves the current
        /// transition defaults and custom colours unchanged.
        /// </summary>
        private void LoadEditorPreferences()
        {
            FileStream fs = null;
            try
            {
                fs = File.Open(sWorkingDirectory + "\\preferences.cfg", FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
            }

            if (fs != null)
            {
                // Tags are read in order. The transitions and custom_colors sections are handled
                // only after a preferences tag has been seen, and reading stops at /preferences or
                // when ReturnNextTag returns null. Each section reader consumes its own closing
                // tag, so this loop continues after it.
                TagReader tgLoad = new TagReader(fs);
                bool bDone = false;
                object[] oTag = null;
                string sTag = "";
                bool bInPrefs = false;
                while (!bDone)
                {
                    oTag = tgLoad.ReturnNextTag();
                    if (oTag != null)
                    {
                        sTag = (string)oTag[0];
                        if (sTag.Equals("/preferences"))
                        {
                            bDone = true;
                        }
                        else if (sTag.Equals("preferences"))
                        {
                            bInPrefs = true;
                        }
                        else if(bInPrefs && sTag.Equals("transitions"))
                        {
                            LoadTransitionsPreferences(tgLoad);
                        }
                        else if(bInPrefs && sTag.Equals("custom_colors"))
                        {
                            LoadColorPreferences(tgLoad);
                        }
                    }
                    else
                    {
                        bDone = true;
                    }
                }

                fs.Close();
                fs.Dispose();
            }
        }

        private void LoadTransitionsPreferences(TagReader tgLoad)
        {
            // Passes each transition element to LoadTransitionPref until /transitions or end of
            // input, and skips any other tag.
            bool bDone = false;
            object[] oTag = null;
            string sTag = "";
            while (!bDone)
            {
                oTag = tgLoad.ReturnNextTag();
                if (oTag != null)
                {
                    sTag = (string)oTag[0];
                    if (sTag.Equals("/transitions"))
                    {
                        bDone = true;
                    }
                    else if (sTag.Equals("transition"))
                    {
                        LoadTransitionPref(tgLoad);
                    }
                }
                else
                {
                    bDone = true;
                }
            }
        }

        private void LoadColorPreferences(TagReader tgLoad)
        {
            bool bDone = false;
            object[] oTag = null;
            string sTag = "";
            int iColorInde = 0;

            // The palette is kept at 16 entries, the size ColorDialog.CustomColors uses. An array
            // of any other length is replaced, and an existing 16-entry array is overwritten in
            // place from index 0.
            if (iCustomColors == null || iCustomColors.Length != 16)
            {
                iCustomColors = new int[16];
            }
            while (!bDone)
            {
                oTag = tgLoad.ReturnNextTag();
                if (oTag != null)
                {
                    sTag = (string)oTag[0];
                    if (sTag.Equals("/custom_colors"))
                    {
                        bDone = true;
                    }
                    else if (sTag.Equals("color") && iColorInde < 16)
                    {
                        string sColor = (string)oTag[1];
                        try
                        {
                            int iCurColor = Convert.ToInt32(sColor);
                            iCustomColors[iColorInde++] = iCurColor;
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    bDone = true;
                }
            }
        }
        /// <summary>
        /// Load the individual transtion prerences
        /// 
        /// Preferences are the last settings selected for each transtion
        /// </summary>
        /// <param name="tgLoad"></param>
        private void LoadTransitionPref(TagReader tgLoad)
        {
            bool bDone = false;
            object[] oTag = null;
            string sTag = "";
            string sName = "";
            // The name defaults to empty and the parameters to 0 when their tags are missing or
            // cannot be parsed.
            int iParam1 = 0;
            int iParam2 = 0;
            int iParam3 = 0;

            while (!bDone)
            {
                oTag = tgLoad.ReturnNextTag();
                if (oTag != null)
                {
                    sTag = (string)oTag[0];
                    if (sTag.Equals("/transition"))
                    {
                        bDone = true;
                        // The preference is applied only when /transition is reached, so a
                        // transition whose input ends before its closing tag is dropped.
                        SetTransitionPref(sName, iParam1, iParam2, iParam3);
                    }
                    else if (sTag.Equals("name"))
                    {
                        sName = (string)oTag[1];
                    }
                    else if (sTag.Equals("param1"))
                    {
                        string sParam = (string)oTag[1];
                        try
                        {
                            iParam1 = Convert.ToInt32(sParam);
                        }
                        catch (Exception) { }
                    }
                    else if (sTag.Equals("param2"))
                    {
                        string sParam = (string)oTag[1];
                        try
                        {
                            iParam2 = Convert.ToInt32(sParam);
                        }
                        catch (Exception) { }
                    }
                    else if (sTag.Equals("param3"))
                    {
                        string sParam = (string)oTag[1];
                        try
                        {
                            iParam3 = Convert.ToInt32(sParam);
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    bDone = true;
                }
            }
        }
    }//end of class
}
