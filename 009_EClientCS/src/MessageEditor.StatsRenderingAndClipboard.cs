/*
 * Saves editor preferences and a per-message statistics file through TagReader, repaints the
 * editing canvas and the transition preview through buffered graphics, and handles the form's
 * events for layers, frames and saving. Most handlers follow the same pattern: change
 * feCurrentFrame or mbMessage, set bDirtyFrame and bDirtyMessage, then call
 * feCurrentFrame.Update() and UpdateVisibleCanvas. UpdateVisibleCanvas draws into gRender and then
 * calls Render, which composes bmRender into grafx and paints it to gCanvas. tRefreshCavas_Tick
 * repeats that composition whenever bRenderNewFrame is set. Both paths lock grafx first and then
 * bmRender. tSaveTimer_Tick polls bSaveActive and finishes a save once it clears.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FrameControl;
using E_ClientCS;
using  System.IO;
using FileInterface;

namespace E_ClientCS
{
	/// <summary>
	/// Summary description for MessageEditor.
	/// </summary>
	public partial class MessageEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Save preferences, transition defaults, custom colors, etc
		/// </summary>
		private void SavePreferences()
		{
			// The stream stays null if the open fails, and that skips all writing below.
			FileStream fReader = null;

			try
			{
				// FileMode.Create truncates any existing preferences.cfg. Any exception is
				// swallowed, so preferences can fail to save without notice.
				fReader = File.Open(sWorkingDirectory + "\\preferences.cfg",FileMode.Create,FileAccess.ReadWrite,FileShare.Read);
			}
			catch (Exception)
			{
			}

			if (fReader != null)
			{
				try
				{
					// Writes a preferences root that holds a transitions block, then an optional
					// custom_colors block. Every SaveTagRoot(name, true) is closed by a matching
					// SaveTagRoot(name, false) in reverse order.
					TagReader trToWrite = new TagReader(fReader);
			
					trToWrite.SaveTagRoot("preferences", true);

					trToWrite.SaveTagRoot("transitions", true);
					// The null test sits in the loop condition, so a null tdTransitionDefaults
					// still writes an empty transitions element.
					for(int i =0; (tdTransitionDefaults!=null) &&(i<tdTransitionDefaults.Length); i++)
					{
						trToWrite.SaveTagRoot("transition", true);
						
						trToWrite.SaveTag("name",tdTransitionDefaults[i].sName);
						trToWrite.SaveTag("param1",tdTransitionDefaults[i].iParam1.ToString());
						trToWrite.SaveTag("param2",tdTransitionDefaults[i].iParam2.ToString());
						trToWrite.SaveTag("param3",tdTransitionDefaults[i].iParam3.ToString());

						trToWrite.SaveTagRoot("transition", false);
					}
					trToWrite.SaveTagRoot("transitions", false);

					//save custom colors
					if ((iCustomColors != null) && (iCustomColors.Length==16))
					{
						// This block is written only when there are exactly 16 custom colors. Any
						// other length leaves it out of the file.
						trToWrite.SaveTagRoot("custom_colors", true);

						// The index is advanced inside the indexer, so each of the 16 colors is
						// written once, in order.
						for(int i = 0; i < iCustomColors.Length ; )
						{
							trToWrite.SaveTag("color",iCustomColors[i++].ToString());
						}

						trToWrite.SaveTagRoot("custom_colors", false);
					}

					// An exception partway through is swallowed, so the file may be left partly
					// written. The close below still runs.
					trToWrite.SaveTagRoot("preferences", false);
				}
				catch (Exception)
				{
				}

				//close the file
				try
				{
					// This runs whether or not the writes succeeded.
					fReader.Close();
					fReader.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Persistance
		/// </summary>
		private void SetTransitionPref(string sName, int iParam1, int iParam2, int iParam3)
		{
			// A null table or a null name makes the call do nothing.
			if ((tdTransitionDefaults != null)  &&(sName != null))
			{
				// k counts down from Length while i counts up, so each entry is visited once. The
				// first entry whose name matches exactly (case-sensitive) gets the three
				// parameters and the search stops. An unknown name changes nothing.
				for(int i = 0, k = tdTransitionDefaults.Length ; k--> 0 ;i++)
				{
					if (tdTransitionDefaults[i].sName.Equals(sName))
					{
						tdTransitionDefaults[i].iParam1 = iParam1;
						tdTransitionDefaults[i].iParam2 = iParam2;
						tdTransitionDefaults[i].iParam3 = iParam3;
						break;
					}
				}
			}
		}

        /// <summary>
        /// Writes a stat file for the loaded message under the stats subfolder of the working
        /// directory. Nothing is written when no file name is loaded.
        /// </summary>
        private void SaveStats()
        {
            if ((sLoadedFileName != null) && (sLoadedFileName != ""))
            {
                // The title is the file name after the last backslash, cut at its first dot, so
                // "C:\msgs\Shop.v2.msg" gives "Shop". A name with no dot is used whole.
                string sTitle = sLoadedFileName.Substring(sLoadedFileName.LastIndexOf("\\") + 1);

                if (sTitle.IndexOf('.') >= 0)
                    sTitle = sTitle.Substring(0, sTitle.IndexOf('.'));

				FileStream fr = null;

                try
                {
				// FileMode.Create overwrites an earlier stat file of the same title. If the stats
				// folder does not exist, the open throws and is caught, and no file is written.
				fr = File.Open(sWorkingDirectory + "\\stats\\" + sTitle + ".stat", FileMode.Create,FileAccess.ReadWrite,FileShare.Read);
                } 
				
				catch (Exception)
                {
                    //failed to open the file
                }

                if (fr != null)
                {
					//create basic statistics file for packager
					TagReader trTest = new TagReader(fr);

					// Writes a title and then eight stat entries, each a name and info pair. Only
					// the frame count and the last-modified time come from live values. The other
					// entries carry fixed text.
					trTest.SaveTagRoot("stats", true);//Open <stats>
					trTest.SaveTag("title", sTitle + " Summary");

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "Number of Times Played");
					trTest.SaveTag("info", "0");
					trTest.SaveTagRoot("stat", false);//Close </stat>

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "Number of Frames");
					// The frame count comes from the message header.
					trTest.SaveTag("info", mbMessage.GetHeaderFrameNumber().ToString());
					trTest.SaveTagRoot("stat", false);//Close </stat>

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "Total Play Time");
					trTest.SaveTag("info", "N/A Sec");
					trTest.SaveTagRoot("stat", false);//Close </stat>

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "File Size");
					trTest.SaveTag("info", "N/A");
					trTest.SaveTagRoot("stat", false);//Close </stat>

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "Packed File Size");
					trTest.SaveTag("info", "N/A");
					trTest.SaveTagRoot("stat", false);//Close </stat>

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "Last Modified");
					// DateTime.Now.ToString() formats the time in the current culture.
					trTest.SaveTag("info", DateTime.Now.ToString());
					trTest.SaveTagRoot("stat", false);//Close </stat>

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "Date Packed");
					trTest.SaveTag("info", "N/A");
					trTest.SaveTagRoot("stat", false);//Close </stat>

					trTest.SaveTagRoot("stat", true);//Open <stat>
					trTest.SaveTag("name", "Message Currently Packed");
					trTest.SaveTag("info", "No");
					trTest.SaveTagRoot("stat", false);//Close </stat>



					//close the file
					fr.Close();
					fr.Dispose();
					fr = null;
                }
                    
            }

        }

        #region EVENT HANDLERS
		/// <summary>
		/// the message editor is being maximized/normal that occured lets adjust the form
		/// </summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="e">provoking event</param>
		private void MessageEditor_MaximumSizeChanged(object sender, System.EventArgs e)
		{
			//set the scale to max able size
			SetScale();
            // The scale is recomputed first, so the frame image is rebuilt at the new size before
            // it is pushed to the screen.
            feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
		}

		/// <summary>
		/// if we are switching to maximized we need to adjust the scale
		/// </summary>
		private void MessageEditor_SizeChanged(object sender, System.EventArgs e)
		{
			//set the scale to max able size
			SetScale();
            feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
		}


		/// <summary>
		/// Does nothing while bSaveActive is true. When bSaveActive is false and bSaveCleanup is
		/// set, it finishes the save once. In either case it closes the progress dialog and
		/// re-enables the form.
		/// </summary>
		private void tSaveTimer_Tick(object sender, System.EventArgs e)
		{
			if (bSaveActive == false)
			{
				if (bSaveCleanup == true)
				{
					// The timer is stopped and the flag cleared before DoSaveB runs, so a later
					// tick cannot repeat the cleanup.
					tSaveTimer.Enabled = false;
					bSaveCleanup = false;
										
					DoSaveB(true);

                    if (bdSaving != null)
                    {
                        bdSaving.Close();
                        bdSaving = null;
                    }
                    this.Enabled = true;
                    this.Focus();

                    if (bSaveClose == true)
                    {
                        // The dirty flag is cleared before Close, the same pattern btnExit_Click
                        // uses to avoid saving on exit.
                        bDirtyMessage = false;
                        Close();
                    }
				}
				else
				{
					// No cleanup is pending, so this only stops polling and returns control to the
					// user.
					tSaveTimer.Enabled = false;

					if (bdSaving != null)
					{
						bdSaving.Close();
						bdSaving = null;
					}

					this.Enabled = true;
					this.Focus();
				}
			}
		}
        #endregion

		#region EVENT HANDLERS FOR ToolStrip items

		/// <summary>
		/// Center the Selected Horizontally
		/// </summary>
		private void centerHorizontallyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Bitmap bmCurrent = feCurrentFrame.GetCurrentLayer();
			if(bmCurrent != null)
			{
				// The layer bitmap is in scaled pixels and dividing by iScale gives sign units.
				// Example with sign width 96, iScale 4 and a 160-pixel layer: the layer is 40
				// units, so iCenterX is (96-40)/2 = 28. A layer at left 40 px is at unit 10,
				// giving a move of 18 units, or 72 px.
				int iLayerWidth = bmCurrent.Width / (int)(iScale);
				Rectangle rCurrent = feCurrentFrame.GetCurrentlayerPosition();

				int iCenterX = (scSign.GetWith()-iLayerWidth ) /2;
				int iTranslationValue = 0;
				int iCurrentX = rCurrent.Left/(int)(iScale);
				
				// Both branches produce iCenterX - iCurrentX. The result is negative when the
				// layer must move left.
				if(iCenterX > iCurrentX)
				{
					iTranslationValue = iCenterX - iCurrentX;
				}
				else
				{
					iTranslationValue = -(iCurrentX - iCenterX);
				}
				
				iTranslationValue *= (int)(this.iScale);
				// Snaps the move to a multiple of twice the frame's scale. C# % keeps the sign of
				// the dividend, so the move shrinks toward zero. If GetScale() returned 4, 72 % 8
				// = 0 and the full 72 px move is kept, while 70 would become 64.
				iTranslationValue -= iTranslationValue % (feCurrentFrame.GetScale()*2);

				this.feCurrentFrame.MoveSelectedlayer(iTranslationValue, 0);

                bDirtyFrame = true;
                bDirtyMessage = true;

				this.feCurrentFrame.Update();
                UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
			}


		}

		/// <summary>
		/// Center the selected layer Vertically
		/// </summary>
		private void centerVerticallyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Bitmap bmCurrent = feCurrentFrame.GetCurrentLayer();
			if(bmCurrent != null)
			{
				// This is the vertical counterpart of horizontal centering, using heights and the
				// layer's Top. Snapping works the same way.
				int iLayerHeight = bmCurrent.Height / (int)(iScale);
				Rectangle rCurrent = feCurrentFrame.GetCurrentlayerPosition();

				int iCenterY = (scSign.GetHeight()-iLayerHeight ) /2 ;
				int iTranslationValue = 0;
				int iCurrentY = rCurrent.Top/(int)(iScale);
				
				if(iCenterY > iCurrentY)
				{
					iTranslationValue = iCenterY - iCurrentY;
				}
				else
				{
					iTranslationValue = -(iCurrentY - iCenterY);
				}
				iTranslationValue *= (int)(this.iScale);
				iTranslationValue -= iTranslationValue % (feCurrentFrame.GetScale()*2);

				this.feCurrentFrame.MoveSelectedlayer(0, iTranslationValue);
				bDirtyFrame = true;
                bDirtyMessage = true;
				this.feCurrentFrame.Update();
                UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
			}
		}

		#endregion

		#region message editor menustrip event handlers

		private void btnSetHoldTime_Click(object sender, System.EventArgs e)
		{
            // The hold-time dialog gets the current header frame number and the message. Its save
            // button is wired to btnSaveHT_Click. Show is non-modal, so the editor stays usable
            // meanwhile.
            FrameHoldTimeForm frhtHoldTimeForm = new FrameHoldTimeForm(iHeaderFrameNumber, mbMessage);
			frhtHoldTimeForm.btnSaveHT.Click+=new EventHandler(btnSaveHT_Click);
			frhtHoldTimeForm.Show();
		}

        #endregion

        #region Graphics


        /// <summary>
        /// Responsible for flipping back buffer to front for display
        /// </summary>
		private void tRefreshCavas_Tick(object sender, System.EventArgs e)
		{
			// The timer is paused during the repaint and re-enabled at the end whether or not a
			// frame was drawn.
			this.tRefreshCanvas.Enabled = false;

			if (bRenderNewFrame == true)
			{
				//draw the graphics
				lock(grafx)	
				{
					// Locks are taken in the same order as in Render (grafx, then bmRender), so
					// the two paths acquire them consistently.
					lock(bmRender)
					{
						// Centers the sign image in panel4. Example: a panel 800 wide, sign 96 and
						// scale 4 give X = (800-384)/2 = 208. A sign wider than the panel gives a
						// negative offset.
						int X = (this.panel4.Width - (scSign.GetWith()*(int)(this.iScale)))/2;
						int Y = (this.panel4.Height-(scSign.GetHeight()*(int)(this.iScale)))/2;
						Brush br = new SolidBrush(Color.Gray);
			
						//Main window
						grafx.Graphics.FillRectangle(
							br,
							0,
							0,
							panel4.Width,
							panel4.Height);
						br.Dispose();

						//boarder outside frame
						Pen p = new Pen(Color.Black, 1);
			
						// The one-pixel border is drawn just outside the image, one pixel larger
						// on each side.
						grafx.Graphics.DrawRectangle(
							p,
							X-1,
							Y-1,
							bmRender.Width +1,
							bmRender.Height+1);
						p.Dispose();
                        
						//get the image to render from the FrameControl
						grafx.Graphics.DrawImage(bmRender, X, Y, bmRender.Width, bmRender.Height);
					} //monitor exit
				}//monitor exit

				// The composed buffer is copied to the visible canvas while panel4 is locked.
				lock (this.panel4)
				{
					grafx.Render(this.gCanvas);
				}

				//reset
				bRenderNewFrame = false;
			}
				
			this.tRefreshCanvas.Enabled = true;

		}


		/// <summary>
		/// Update the visible canvas
		/// </summary>
		/// <param name="bmUpdate">THe bitmap (frame) to update the canvas with</param>
		private void UpdateVisibleCanvas(Bitmap bmUpdate)
		{
            
			// Before gRender exists, calls are ignored and nothing is drawn.
			if (gRender != null)
			{
				lock(gRender)
				{
					// The frame is drawn at the origin, then Render recomposes and repaints the
					// whole panel immediately instead of waiting for the refresh timer.
					gRender.DrawImage(bmUpdate, 0, 0);
					Render();
				}
			}
		}

        /// <summary>
        /// Update the visible canvas
        /// </summary>
        /// <param name="bmUpdate">THe bitmap (frame) to update the canvas with</param>
        private void UpdateVisibleCanvasPreview(Bitmap bmUpdate)
        {

            // This is the preview counterpart of UpdateVisibleCanvas. It draws into gRenderPreview
            // and repaints through RenderPreview.
            if (gRenderPreview != null)
            {
                lock (gRenderPreview)
                {
                    gRenderPreview.DrawImage(bmUpdate, 0, 0);
                    RenderPreview();
                }
            }
        }

		private void RenderPreview()
		{
			// Composes bmRenderPreview at the top-left of the preview buffer and paints it to
			// gCanvasPreview. Any exception is discarded, so a failed paint leaves the previous
			// image showing.
			try
			{
				lock(grafxPreview)
				{
					lock(bmRenderPreview)
					{
						int X = 0;
						int Y = 0;
						Brush br = new SolidBrush(Color.Gray);
			
						//Main window
						grafxPreview.Graphics.FillRectangle(
							br,
							0,
							0,
							pTransitionPreview.Width,
							pTransitionPreview.Height);
						br.Dispose();

						//boarder outside frame
						Pen p = new Pen(Color.Black, 1);
			
						grafxPreview.Graphics.DrawRectangle(
							p,
							X-1,
							Y-1,
							bmRenderPreview.Width +1,
							bmRenderPreview.Height+1);
						p.Dispose();


						//get the image to render from the FrameControl
						grafxPreview.Graphics.DrawImage(bmRenderPreview, X, Y, bmRenderPreview.Width, bmRenderPreview.Height);
					} //monitor exit

				}//monitor exit

				lock (this.pTransitionPreview)
				{
					//draw to the screen
					grafxPreview.Render(this.gCanvasPreview);
				}

			
			}
			catch(Exception)
			{}
		}


		private void Render()
		{
			// Does the same composition as tRefreshCavas_Tick, but synchronously and inside a try.
			// Errors are discarded, so a failed paint leaves the old screen.
			try
			{
				lock(grafx)
				{
					lock(bmRender)
					{
						int X = (this.panel4.Width - (scSign.GetWith()*(int)(this.iScale)))/2;
						int Y = (this.panel4.Height-(scSign.GetHeight()*(int)(this.iScale)))/2;
						Brush br = new SolidBrush(Color.Gray);
			
						//Main window
						grafx.Graphics.FillRectangle(
							br,
							0,
							0,
							panel4.Width,
							panel4.Height);
						br.Dispose();

						//boarder outside frame
						Pen p = new Pen(Color.Black, 1);
			
						grafx.Graphics.DrawRectangle(
							p,
							X-1,
							Y-1,
							bmRender.Width +1,
							bmRender.Height+1);
						p.Dispose();


						//get the image to render from the FrameControl
						grafx.Graphics.DrawImage(bmRender, X, Y, bmRender.Width, bmRender.Height);
					} //monitor exit

				}//monitor exit

				lock (this.panel4)
				{
					//draw to the screen
					grafx.Render(this.gCanvas);
				}

			
			}
			catch(Exception)
			{}
		}

        #endregion

        #region HandleSaving
     
		/// <summary>
		/// Tears down the save prompt and closes the editor without saving, because bDirtyMessage
		/// is cleared first. swDialog must still exist when this runs.
		/// </summary>
		private void btnExit_Click(object sender, System.EventArgs e)
		{
			swDialog.Visible = false;
			swDialog.Close();
			swDialog.Dispose();
			swDialog = null;

			//avoid saving on exit
			bDirtyMessage = false;
			Close();
		}

		/// <summary>
		/// Only dismisses the save prompt. The editor stays open with its unsaved state.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			swDialog.Visible = false;
			swDialog.Close();
			swDialog.Dispose();
			swDialog = null;
		}
        #endregion

        #region frameTools
		private void tsFrameDelete_Click(object sender, System.EventArgs e)
		{
			// A frame is deleted only when more than one exists, so a message always keeps at
			// least one frame.
			if (mbMessage.GetHeaderFrameNumber()>1)
			{
				mbMessage.DeleteFrame(mbMessage.GetFrameNumber());
				// A fresh FrameEdit is built and the message loads its now-current frame into it.
				// If the deleted frame was the last, PrevFrame below steps back to a valid frame.
				feCurrentFrame = new FrameEdit(iSignSizeX, iSignSizeY,null, scSign.IsVP(),null);
				mbMessage.ReloadCurrentFrame(feCurrentFrame, true);
				
				//check if we should move back a frame
				if (mbMessage.GetFrameNumber() >= mbMessage.GetHeaderFrameNumber())
					this.PrevFrame();

                this.UpdateTransitionWidget();
				UpdatePreviewFrames();

                // layer
                this.clbLayers.Items.Clear();
                // The layer list is rebuilt from the message's names. Graphic layers show the
                // plain name, and other types show it in quotes. The names and feCurrentFrame's
                // layer types are matched by index.
                string[] sLayerNames = mbMessage.GetLayerNames();
                for (int i = 0; i < sLayerNames.Length; i++)
                {
                    if (feCurrentFrame.GetLayerType(i).Equals("Graphic Layer") == true)
                        this.clbLayers.Items.Add(sLayerNames[i]);
                    else
                        this.clbLayers.Items.Add( "'"+sLayerNames[i]+"'");
                }
                this.clbLayers.SelectedIndex = 0;
                this.iLayerNum = feCurrentFrame.GetLayerNum();

				// image displayed
				feCurrentFrame.SetScale(iScale);
				feCurrentFrame.Update();
                UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
				SetHoldTime();
				// The label is 1-based, while GetFrameNumber is 0-based.
				this.tslblFrameCounter.Text = "Frame: " + (mbMessage.GetFrameNumber()+1);
			}
		}

		#endregion

		#region layers

        private void scrollingTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bDirtyFrame = true;
            bDirtyMessage = true;

            // Deactivates the current layer, then adds a scrolling text layer. The layer is half
            // the sign size when scSign.IsVP() is true, otherwise full size.
            this.feCurrentFrame.CurrentLayerActive(false);

            Bitmap bmToAdd = null;

            //get the view port size and create the layer
            if (scSign.IsVP() == true)
                bmToAdd = new Bitmap((int)(iSignSizeX * .5), (int)(iSignSizeY * .5));
            else
                bmToAdd = new Bitmap(iSignSizeX, iSignSizeY);

            //prepare with a white square
            Graphics g = Graphics.FromImage(bmToAdd);
            // An alpha of 125 out of 255 makes the layer's white background about half
            // transparent.
            Brush b = new SolidBrush(Color.FromArgb(125, Color.White));
            g.FillRectangle(b, new Rectangle(0, 0, bmToAdd.Width, bmToAdd.Height));

            //set the font etc..
            Font fnt = GetFont();

            //draw the initial text of the layer
            string sInitialText = "";

            //add the scrolling layer and then enter the text
            feCurrentFrame.AddScrollingTextLayer(bmToAdd, fnt, "");
            // The new layer is appended, so index GetLayerNum()-1 selects it.
            feCurrentFrame.SetSelectedLayer(feCurrentFrame.GetLayerNum()-1);
            feCurrentFrame.AddText(sInitialText,  cTextColor, fnt);

            iLayerNum++;
            clbLayers.Items.Add(iLayerNum + " - '" + sInitialText + "'");
            clbLayers.SetItemCheckState(clbLayers.Items.Count - 1, CheckState.Checked);
            clbLayers.SelectedIndex  = clbLayers.Items.Count - 1;
            // ReOrderLayers clears and rebuilds clbLayers, so the entry added just above is
            // replaced. The selection then follows the frame's selected layer.
            ReOrderLayers();
            
            //allow font editing as text border starts up.
            bEnterText = true;
            // Focusing panel4 routes key input to it, where panel4_PreviewKeyDown also handles
            // Delete, Ctrl+C and Ctrl+V.
            panel4.Focus();

            bEnterText = true;
            tsFontList.Enabled = true;
            tsbtnBold.Enabled = true;
            tsbtnItalic.Enabled = true;
            tsbtnUnderline.Enabled = true;
            tsFontColor.Enabled = true;
            tsFontSize.Enabled = true;
            tbSpacing.Enabled = true;
            this.tsFontList.Visible =true;
            this.tsbtnBold.Visible = true;
            this.tsbtnItalic.Visible = true;
            this.tsbtnUnderline.Visible = true;
            this.tsFontColor.Visible = true;
            this.tsFontSize.Visible = true;
            this.btnScrollTextSpeed.Visible = true;

            // Starts tScrollingText, which keeps redrawing the frame for as long as
            // bAnimateScrollText stays true.
            bAnimateScrollText = true;
            this.tScrollingText.Enabled = true;
        }

        private void tScrollingText_Tick(object sender, EventArgs e)
        {
            // The timer is stopped during the redraw and restarted only while bAnimateScrollText
            // is true. Clearing that flag ends the animation after the current tick.
            tScrollingText.Enabled = false;
            feCurrentFrame.ReFreshCanvas();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());

            if (bAnimateScrollText == true)
                tScrollingText.Enabled = true;

            this.feCurrentFrame.EnableScrollingOnSelectedFrame();
        }


        private void slowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mediumToolStripMenuItem.Checked = false;
            fastToolStripMenuItem.Checked = false;
            slowToolStripMenuItem.Checked = true;
            // Slow passes 6, medium 3 and fast 2 to SetScrollLayerTargetSpeed, for the selected
            // layer only. The three menu checks are kept mutually exclusive.
            this.feCurrentFrame.SetScrollLayerTargetSpeed(6, this.feCurrentFrame.GetSelectedLayerNum());
            bDirtyFrame = true;
            bDirtyMessage = true;
        }

        private void mediumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mediumToolStripMenuItem.Checked = true;
            fastToolStripMenuItem.Checked = false;
            slowToolStripMenuItem.Checked = false;
            this.feCurrentFrame.SetScrollLayerTargetSpeed(3, this.feCurrentFrame.GetSelectedLayerNum());
            bDirtyFrame = true;
            bDirtyMessage = true;
        }

        private void fastToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mediumToolStripMenuItem.Checked = false;
            fastToolStripMenuItem.Checked = true;
            slowToolStripMenuItem.Checked = false;
            this.feCurrentFrame.SetScrollLayerTargetSpeed(2, this.feCurrentFrame.GetSelectedLayerNum());
            bDirtyFrame = true;
            bDirtyMessage = true;
        }

        private void ReOrderLayers()
        {
			//reorder layers
			this.feCurrentFrame.ReOrderlayers();

			//list them
			this.clbLayers.Items.Clear();
			// i is incremented inside the call, so entries are numbered from 1. Layer 0 is listed
			// as "1 - 'name'".
			for(int i = 0;i <this.feCurrentFrame.GetLayerNum(); )
			{
				string currentName = this.feCurrentFrame.GetlayerName(i++);
				this.clbLayers.Items.Add(i + " - '" + currentName+ "'");
			}

			//update image
			this.clbLayers.SelectedIndex = this.feCurrentFrame.GetSelectedLayerNum();
			this.feCurrentFrame.Update();
            UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
        }


		private void reorderLayersToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			ReOrderLayers();
		}


		private void copyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			CopyLayer();
		}

        private void CopyLayer()
        {
            // The Paste item's enabled state mirrors the result of the most recent copy.
            if (mbMessage.CopySelectedLayer() == true)
                pasteToolStripMenuItem.Enabled = true;
            else
                pasteToolStripMenuItem.Enabled = false;
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            pasteLayer();
        }
        private void pasteLayer()
        {
            // Paste is gated on the menu item being enabled, so Ctrl+V does nothing until a copy
            // has succeeded.
            if (pasteToolStripMenuItem.Enabled == true)
            {
                mbMessage.PasteLayer();                
                // iLayerNum is bumped to count the pasted layer. The list is then rebuilt and the
                // preview frames refreshed.
                iLayerNum++;

                ReOrderLayers();
                UpdatePreviewFrames();

                this.bDirtyFrame = true;
                bDirtyMessage = true;
            }
        }

        private void panel4_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Delete removes the selected layer, and Ctrl+C and Ctrl+V copy and paste a layer.
            // Control.ModifierKeys reads the live modifier state. bCancelKeyPress is set for each
            // handled key.
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedLayer();
                this.bCancelKeyPress = true;
            }
            else if (((Control.ModifierKeys&Keys.Control)==Keys.Control) && (e.KeyCode == Keys.C))
            {
                this.CopyLayer();
                this.bCancelKeyPress = true;
            }
            else if (((Control.ModifierKeys & Keys.Control) == Keys.Control) && (e.KeyCode == Keys.V))
            {
                this.pasteLayer();
                this.bCancelKeyPress = true;
            }
        }





		private void tsFontSize_TextChanged(object sender, System.EventArgs e)
		{
			// Each text change, including partial typing, applies a new font size.
			ChangeFontSize();
		}

        #endregion

        protected override void Dispose(bool disposing)
        {
            // This is the standard form teardown: the designer's components container is disposed
            // only on an explicit dispose, then the base form is disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

	} //end class
} //end namespace
