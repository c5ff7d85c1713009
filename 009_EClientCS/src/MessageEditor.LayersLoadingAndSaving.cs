/*
 * Lets the user pick and edit layers of the current sign frame on the canvas panel, and loads and
 * saves whole message files. A load opens the file, hands the stream to a new MessageBuilder,
 * loads frame 0 into feCurrentFrame and rebuilds the clbLayers list, whose indexes match the
 * frame's layer indexes. Edits set bDirtyFrame and bDirtyMessage. Saving first pushes the current
 * frame into the builder, then writes a temp file on a thread-pool timer, and DoSaveB copies it
 * over the loaded file. Layer 0 is the background: it cannot be selected, and DeleteSelectedLayer
 * skips it. bLoading and bSelectingLayer stop the handlers from redrawing or reselecting while
 * code fills the controls.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading; 
using FrameControl;

namespace E_ClientCS
{
	public partial class MessageEditor : Form
	{
		/// <summary>
		/// Turns a mouse release on the canvas into canvas coordinates. It subtracts the margin
		/// that centres the scaled sign image in the panel: with a panel 500 wide, a sign 96 wide
		/// and scale 4, the image is 384 wide and the margin is (500-384)/2=58, so a click at X=100
		/// becomes 42. Any button release ends a move or resize, because those flags are cleared
		/// before the button is checked.
		/// </summary>
		private void panel4_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e1)
		{
			Point OffsetPointer = new Point(((e1.X - ((panel4.Width-(scSign.GetWith()*(int)(iScale)))/2))),(e1.Y-((panel4.Height-(scSign.GetHeight()*(int)(iScale)))/2)));
			
			bPanel4MoveSelected = false;
			bPanel4Resize = false;
			iSelectionGrabPoint = -1;
			if(e1.Button == MouseButtons.Left)
			{
				// A release at the same point stored in pLayerSelect counts as a click rather than
				// a drag, so only then is a layer hit-tested.
				if(((OffsetPointer.X == pLayerSelect.X)&&(OffsetPointer.Y == pLayerSelect.Y)))
				{

					Rectangle LayerRec;
					// Walks from the highest layer index down, so the topmost layer under the
					// pointer wins. Rectangle edges count as inside.
					for(int i = iLayerNum-1;i>=0;i--)
					{
						LayerRec = feCurrentFrame.GetlayerRec(i);
						if(OffsetPointer.X >= LayerRec.X && OffsetPointer.X <= (LayerRec.X + LayerRec.Width))
						{
							if(OffsetPointer.Y >= LayerRec.Y && OffsetPointer.Y <= (LayerRec.Y + LayerRec.Height))
							{
								if(feCurrentFrame.GetLayerVisibility(i)==true)
								{
									SelectLayer(i);
								}
								// The search stops at the first layer that contains the point,
								// even a hidden one. A hidden top layer therefore blocks selection
								// of visible layers beneath it.
								break;
							}
						}
					}
				}
				else
				{
					// After a drag, a selected scroll layer has its scrolling animation restarted.
					if(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum()).Equals("Scroll Layer"))
					{
						bAnimateScrollText=true;
						tScrollingText.Enabled=true;
					}
				}
			}
			UpdatePreviewFrames();
		}
		/// <summary>
		/// Makes a layer the active one and sets the toolbars to match it. Layer 0 and the already
		/// selected layer skip the setup block but still get the redraw and scroll handling at the
		/// end.
		/// </summary>
		private void SelectLayer(int Layer)
		{
			int LayerN = Layer;
			if(LayerN == 0)
			{
			}
			else
			{
				if(LayerN!=feCurrentFrame.GetSelectedLayerNum())
				{
					feCurrentFrame.CurrentLayerActive(false);
					feCurrentFrame.SetSelectedLayer(LayerN);
					// While true, ChangeFontSize and toolStripButton3_Click skip their redraw, so
					// that filling the font controls below does not trigger repeated renders.
					bSelectingLayer=true;
					copyToolStripMenuItem.Enabled=true;
					// Time and text layers show and enable the font toolbar, with the style
					// buttons mirroring the layer's current font. Any other layer type hides it
					// and turns off keyboard text entry.
					if(TimeOrText(feCurrentFrame.GetLayerType(LayerN))==true)
					{
						bEnterText=true;
						Font TempFont = feCurrentFrame.GetLayerFont();
						if(TempFont.Bold==true)
						{
							tsbtnBold.Checked=true;
						}
						else
						{
							tsbtnBold.Checked=false;
						}
						if(TempFont.Italic==true)
						{
							tsbtnItalic.Checked=true;
						}
						else
						{
							tsbtnItalic.Checked=false;
						}
						if(TempFont.Underline==true)
						{
							tsbtnUnderline.Checked=true;
						}
						else
						{
							tsbtnUnderline.Checked=false;
						}
						tsFontList.Enabled=true;
						tsbtnBold.Enabled=true;
						tsbtnItalic.Enabled=true;
						tsbtnUnderline.Enabled=true;
						tsFontColor.Enabled=true;
						tsFontSize.Enabled=true;
						tbSpacing.Enabled=true;
						tsFontList.Visible=true;
						tsbtnBold.Visible=true;
						tsbtnItalic.Visible=true;
						tsbtnUnderline.Visible=true;
						tsFontColor.Visible=true;
						tsFontSize.Visible=true;
						tbSpacing.Visible=true;
						if(feCurrentFrame.GetLayerType(LayerN).Equals("Scroll Layer"))
						{
							btnScrollTextSpeed.Visible=true;
							// Scroll speeds 2, 3 and 6 map to fast, medium and slow. Any other
							// value leaves the previous menu checks as they were.
							int iScrollTextSpeed = feCurrentFrame.GetLayerScrollSpeed(LayerN);
							if(iScrollTextSpeed == 2)
							{
								fastToolStripMenuItem.Checked = true;
								mediumToolStripMenuItem.Checked = false;
								slowToolStripMenuItem.Checked = false;
							}
							else if(iScrollTextSpeed == 3)
							{
								fastToolStripMenuItem.Checked = false;
								mediumToolStripMenuItem.Checked = true;
								slowToolStripMenuItem.Checked = false;
							}
							else if(iScrollTextSpeed == 6)
							{
								fastToolStripMenuItem.Checked = false;
								mediumToolStripMenuItem.Checked = false;
								slowToolStripMenuItem.Checked = true;
							}
						}
						else
						{
							btnScrollTextSpeed.Visible=false;
						}
					}
					else
					{
						bEnterText=false;
						tsFontList.Enabled=false;
						tsbtnBold.Enabled=false;
						tsbtnItalic.Enabled=false;
						tsbtnUnderline.Enabled=false;
						tsFontColor.Enabled=false;
						tsFontSize.Enabled=false;
						tbSpacing.Enabled=false;
					    tsFontList.Visible=false;
						tsbtnBold.Visible=false;
						tsbtnItalic.Visible=false;
						tsbtnUnderline.Visible=false;
						tsFontColor.Visible=false;
						tsFontSize.Visible=false;
						tbSpacing.Visible=false;
						btnScrollTextSpeed.Visible=false;
					}
					// Setting this raises clbLayers_SelectedIndexChanged, which calls SelectLayer
					// again with the same index. That inner call finds the layer already selected
					// and skips this block.
					clbLayers.SelectedIndex=LayerN;
					// Font name and size are restored only for layers that have a text color, and
					// only when the font name is one of the entries in tsFontList.
					if(feCurrentFrame.GetLayerTextColor()!=Color.Empty)
					{
						SetTextColor(feCurrentFrame.GetLayerTextColor());
						Font TempFont = feCurrentFrame.GetLayerFont();
						if(TempFont!=null)
						{
							if(tsFontList.Items.Contains(TempFont.Name))
							{
								tsFontSize.Text = TempFont.Size.ToString();
								tsFontList.SelectedIndex = tsFontList.Items.IndexOf(TempFont.Name);
								
							}
						}
					}
					bSelectingLayer=false;
				}
			}
			feCurrentFrame.Update();
			UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
			// A scroll layer starts its animation timer and is marked active. Other layers only
			// clear the animation flag, and the timer itself is left running.
			if(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum()).Equals("Scroll Layer"))
			{
				bAnimateScrollText=true;
				tScrollingText.Enabled=true;
				feCurrentFrame.CurrentLayerActive(true);
			}
			else
			{
				bAnimateScrollText=false;
			}
		}
		/// <summary>
		/// Picks the text color. Color signs use the standard ColorDialog; other signs use the
		/// grayscale picker. Custom colors are kept in iCustomColors, so they carry over between
		/// picks and between the two dialogs.
		/// </summary>
		private void toolStripButton4_Click(object sender, System.EventArgs e)
		{
			if(scSign.IsColor()==true)
			{
				if(cdTextColor==null)
				{
					cdTextColor = new ColorDialog();
				}
				cdTextColor.FullOpen=true;
				cdTextColor.SolidColorOnly=true;
				if(iCustomColors!=null)
				{
					cdTextColor.CustomColors=iCustomColors;
				}
				if(cdTextColor.ShowDialog()==DialogResult.OK)
				{
					Color cTemp = cdTextColor.Color;
					if(scSign.IsColor()==false)
					{
						int iTemp = (int) (cTemp.GetBrightness()*255);
						if(iTemp == 0)
						{
							iTemp=1;
						}
						cTemp = Color.FromArgb(iTemp,iTemp,iTemp);
					}
					// Pure black with any alpha becomes 1,1,1 with the same alpha, so the text
					// color never holds exact zero RGB.
					if(cTemp.R==0&&cTemp.G==0&&cTemp.B==0&&cTemp.A>0)
					{
						cTemp=Color.FromArgb(cTemp.A,1,1,1);
					}
					SetTextColor(cTemp);
					iCustomColors=cdTextColor.CustomColors;

				}
				// Runs even when the dialog was cancelled. Only time and text layers are
				// re-rendered with the current color and font, and only they mark the frame and
				// message dirty.
				if(TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum()))==true)
				{
					feCurrentFrame.AddText("",cTextColor,GetFont());
					feCurrentFrame.Update();
					UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
					bDirtyFrame = true;
					bDirtyMessage = true;
				}
			}
			else
			{
				// The grayscale picker is created once and reused, so it keeps the position of the
				// form at the time it was first created.
				if(cpg_Hold==null)
				{
					cpg_Hold = new ColorPicker_Grayscale(this.Left,this.Top);
					cpg_Hold.CustomColors=iCustomColors;
				}
				ColorPicker_Grayscale dlgHold = cpg_Hold;
				if(dlgHold.GetColor()==true)
				{
					Color cValue = dlgHold.cResult;
					SetTextColor(cValue);
					iCustomColors=dlgHold.CustomColors;
					if(TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum()))==true)
					{
						feCurrentFrame.AddText("",cTextColor,GetFont());
						feCurrentFrame.Update();
						UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
						bDirtyFrame = true;
						bDirtyMessage = true;
					}
				}
			}
		}

		/// <summary>
		/// Sends each typed character, backspace included, to the selected text layer, and mirrors
		/// the text in that layer's list label. The label keeps the typed text before a closing
		/// apostrophe: for a label ending in 'ab', typing c strips the apostrophe and appends c' to
		/// give 'abc'. bCancelKeyPress suppresses a single key press, because it is reset on every
		/// call.
		/// </summary>
		private void MessageEditor_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if((bEnterText==true)&&(bCancelKeyPress==false))
			{
				string sValue = e.KeyChar.ToString();
				Font f = GetFont();
				feCurrentFrame.AddText(sValue,cTextColor,f);
				string sTemp = (string)clbLayers.Items[feCurrentFrame.GetSelectedLayerNum()];
				if(e.KeyChar.ToString().Equals("\b"))
				{
					// For backspace, the first apostrophe marks where the text starts. The last
					// two characters, the closing apostrophe and the last typed character, are
					// removed only when at least one character lies between the apostrophes. For
					// example, "2 - Text 'a'" has its quote at index 9 and length 12; since 12 >
					// 11 it becomes "2 - Text ''", which then stays unchanged.
					int iLastChar = sTemp.IndexOf('\'');
					if(iLastChar<0)
					{
						iLastChar=0;
					}
					
					if(sTemp.Length>(iLastChar+2))
					{
						sTemp=sTemp.Substring(0,sTemp.Length-2);
						clbLayers.Items[feCurrentFrame.GetSelectedLayerNum()] = sTemp+"'";
					}
				}
				else
				{
					if(sTemp!=null)
					{
						if(sTemp.Length>1)
						{
							sTemp = sTemp.Substring(0,sTemp.Length-1);
						}
					}
					clbLayers.Items[feCurrentFrame.GetSelectedLayerNum()]=sTemp+sValue+"'";
				}

				feCurrentFrame.SetScale(iScale);
				UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
			}
			bCancelKeyPress=false;
		}

		private void btnPlay_Click(object sender, System.EventArgs e)
		{
			feCurrentFrame.AddText("Play",cTextColor,new Font("Ariel",8));
			feCurrentFrame.SetScale(iScale);
			UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
		}
		/// <summary>
		/// Stores the text color and draws it as a 32x32 swatch with a black border for the
		/// font-color button. ToArgb only matches opaque black, which is replaced by 1,1,1. A
		/// translucent black passes through unchanged.
		/// </summary>
		private void SetTextColor(Color NewColor)
		{
			if(NewColor.ToArgb()==Color.Black.ToArgb())
			{
				NewColor = Color.FromArgb(1,1,1);
			}
			bmTextColor = new Bitmap(32,32);
			cTextColor = NewColor;

			Graphics g = Graphics.FromImage(bmTextColor);//Get a Graphics object from the image.
			Brush b = new SolidBrush(cTextColor); //Create a brush of the color of the rectangle.
			int temp1,temp2;
			temp1=32;
			temp2=32;
			g.FillRectangle(b,new Rectangle(0,0,temp1,temp2));
			Pen p = new Pen(Color.Black);
			p.Width = 1;
			// The border is drawn 30x30 so that its right and bottom edges fall inside the 32x32
			// bitmap.
			g.DrawRectangle(p, 0, 0, temp1-2, temp2-2);
			tsFontColor.Image = bmTextColor;
			p.Dispose();
			b.Dispose();
			g.Dispose();
		}
		
		private void textOptionBarToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(textOptionBarToolStripMenuItem.Checked==true)
			{
				textOptionBarToolStripMenuItem.Checked=false;
				tsFontOption.Visible=false;
			}
			else
			{
				textOptionBarToolStripMenuItem.Checked=true;
				tsFontOption.Visible=true;
			}
		}

		private void frameControlToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(frameControlToolStripMenuItem.Checked==true)
			{
				frameControlToolStripMenuItem.Checked=false;
				tsFrameControl.Visible=false;
			}
			else
			{
				frameControlToolStripMenuItem.Checked=true;
				tsFrameControl.Visible=true;
			}
		}

		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			MessageEditor_WPF.Dialogs.About aboutbox = new MessageEditor_WPF.Dialogs.About();
			aboutbox.Show();
		}

		/// <summary>
		/// Does nothing while bLoading is set. Choosing index 0 (the background) or clearing the
		/// selection bounces back to the last valid layer, with bLoading raised so the bounce does
		/// not re-enter this handler. Focus returns to the canvas panel afterwards.
		/// </summary>
		private void clbLayers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(bLoading==false)
			{
				if(clbLayers.SelectedIndex>0)
				{
					SelectLayer(clbLayers.SelectedIndex);
					iOldSelectedLayer=clbLayers.SelectedIndex;
				}
				else
				{
					if(iOldSelectedLayer>0)
						if(iOldSelectedLayer<clbLayers.Items.Count)
						{
							bLoading=true;
							clbLayers.SelectedIndex = iOldSelectedLayer;
							bLoading=false;
						}
				}
				panel4.Focus();
			}
		}
		private void tsFontList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			panel4.Focus();
		}

		private void bringToFrontToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			feCurrentFrame.BringSelectedLayerToFront();
			ReOrderLayers();
		}

		private void sendToBackToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			feCurrentFrame.SendSelectedlayerToBack();
			ReOrderLayers();
		}

		private void selectedLayerToolStripMenuItem2_Click(object sender, System.EventArgs e)
		{
			DeleteSelectedLayer();
		}
		/// <summary>
		/// Removes the selected layer. Layer 0 can never be deleted. The list item at the same
		/// index is removed, so list and frame indexes stay aligned. Setting the selection to 0
		/// then makes clbLayers_SelectedIndexChanged reselect iOldSelectedLayer, if that index is
		/// still within the list.
		/// </summary>
		private void DeleteSelectedLayer()
		{
			int iLayer = feCurrentFrame.GetSelectedLayerNum();
			if(iLayer>0)
			{
				feCurrentFrame.DeleteLayer();
				feCurrentFrame.Update();
				UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
				mbMessage.SetAsDirtyFrame();
				bDirtyMessage = true;
				bDirtyFrame = true;
				if(clbLayers.Items.Count>0)
				{
					iLayerNum--;
					clbLayers.Items.RemoveAt(iLayer);
					clbLayers.SelectedIndex = 0;
				}
			}		
		}

		/// <summary>
		/// CurrentValue is the state before the click, so an item going from unchecked to checked
		/// makes the layer visible.
		/// </summary>
		private void clbLayers_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			if(e.CurrentValue==CheckState.Unchecked)
			{
				feCurrentFrame.SelectedLayerVisible(true);
			}
			else
			{
				feCurrentFrame.SelectedLayerVisible(false);
			}
		}
		/// <summary>
		/// The canvas panel widens or narrows by the side panel's width, and SetScale recomputes
		/// the zoom for the new size.
		/// </summary>
		private void toolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			if(tsmSideControlPanel.Checked == true)
			{	tsmSideControlPanel.Checked=false;
				tbSideControlPanel.Visible=false;
				panel4.Width=panel4.Width+(tbSideControlPanel.Width);
				SetScale();
			}
			else
			{	
				tsmSideControlPanel.Checked=true;
				tbSideControlPanel.Visible=true;
				panel4.Width=panel4.Width-(tbSideControlPanel.Width);
				SetScale();
			}
		}

		/// <summary>
		/// Computes a whole-number zoom that fits the sign into the canvas panel, with a minimum of
		/// 1, and rebuilds the render bitmap at that size. For example, a 500x100 panel and a 96x32
		/// sign give a width ratio of 5.2 and a height ratio of 3.125, so the zoom is 3 and the
		/// bitmap is 288x96.
		/// </summary>
		public void SetScale()
		{
			try
			{
			if(feCurrentFrame!=null)
			{
				int Right = feCurrentFrame.GetBackground().Width;
				int Bottom = feCurrentFrame.GetBackground().Height;
				feCurrentFrame.GetScale();
				float fScaleX = (float)panel4.Width/(float)iSignSizeX;
				
				if(panel4.Height/iSignSizeY<fScaleX)
				{
					fScaleX=((float)panel4.Height)/((float)iSignSizeY);
					iScale=fScaleX;
				}
				if(fScaleX<1)
				{
					fScaleX=1;
					iScale=fScaleX;
				}
				fScaleX=(int) fScaleX;
				iScale=fScaleX;
				feCurrentFrame.SetScale(fScaleX);
				if(gRender!=null)
				{
					gRender.Dispose();
					gRender=null;
				}
				if(bmRender!=null)
				{
					bmRender.Dispose();
					bmRender=null;
				}
				bmRender = new Bitmap(scSign.GetWith()*(int)iScale,scSign.GetHeight()*(int)iScale);
				gRender = Graphics.FromImage(bmRender);
			}
			}
			catch(Exception e)
			{
			}
		}
		/// <summary>
		/// Toggles the frame animation timer and flips the button between Play and Stop.
		/// </summary>
		private void tsFramePlay_Click(object sender, System.EventArgs e)
		{
			if(tsFramePlay.Checked==false)
			{
				tAnimation.Enabled=true;
				tsFramePlay.Checked=true;
				tsFramePlay.Text="Stop";
			}
			else
			{
				tAnimation.Enabled=false;
				tsFramePlay.Checked=false;
				tsFramePlay.Text="Play";
			}
		}

		/// <summary>
		/// Advances the transition one step per tick and redraws. The timer stops once
		/// LayerAnimationDone reports the animation is finished.
		/// </summary>
		private void tTransitionTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				feCurrentFrame.ExecuteTransition(1); 
				feCurrentFrame.Update();
				UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
				if(feCurrentFrame.LayerAnimationDone(1))
				{
					tTransitionTimer.Enabled=false;
				}
			}
			catch(Exception q)
			{
			}
		}
		
		private void tsFontSize_Click(object sender, System.EventArgs e)
		{
		}

		private void tsFontSize_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ChangeFontSize();
		}
		/// <summary>
		/// Applies the font chosen in the toolbar to the selected text layer and re-renders it. The
		/// redraw is skipped while SelectLayer is filling the controls.
		/// </summary>
		private void ChangeFontSize()
		{

			try
			{
				Font f = GetFont();
				feCurrentFrame.SetSelectedTextLayerFont(f);
				feCurrentFrame.AddText("",cTextColor,GetFont());
				if(bSelectingLayer==false)
				{
					feCurrentFrame.Update();
					UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
				}
				bDirtyFrame = true;
				bDirtyMessage = true;
			}
			catch(Exception q)
			{
			}
		}

		private void toolStripButton3_Click(object sender, System.EventArgs e)
		{
			Font f = GetFont();
			feCurrentFrame.SetSelectedTextLayerFont(f);
			feCurrentFrame.AddText("",cTextColor,GetFont());
			if(bSelectingLayer==false)
			{
				feCurrentFrame.Update();
				UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
			}
			panel4.Focus();
			bDirtyFrame = true;
			bDirtyMessage = true;
		}

		/// <summary>
		/// LoadMessageShared enables Save when a load succeeds, so passing false here disables it
		/// again after the load.
		/// </summary>
		public void LoadMessage(string sMessage,bool EnableSave)
		{
			LoadMessageShared(sMessage);
			tsmiSave.Enabled = EnableSave;
		}
		private void LoadMessage_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofdMessage = new OpenFileDialog();
			ofdMessage.InitialDirectory = sWorkingDirectory+"\\messages";
			ofdMessage.Filter = "Message files (*.amf)|*.amf|All files (*.*)|*.*" ;
			ofdMessage.FilterIndex = 1 ;
			ofdMessage.RestoreDirectory = true ;
			if(ofdMessage.ShowDialog()==DialogResult.OK)
			{
				LoadMessageShared(ofdMessage.FileName);
			}
		}
		/// <summary>
		/// Opens a message file and rebuilds the editor state from it. The stream is opened
		/// read-write with read sharing and handed to MessageBuilder without being closed here. If
		/// opening fails, fs stays null and the current message is left as it was. bLoading keeps
		/// the layer-list handlers quiet while the list is rebuilt.
		/// </summary>
		private void LoadMessageShared(String sFilename)
		{
			Stream fs = null;
			bool bFrameCreation=false;
			bLoading=true;
			try
			{
				fs = File.Open(sFilename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
				string sShortFileName = sFilename.Substring(sFilename.LastIndexOf("\\")+1);
				this.Text="Message Editor "+sVersionNumber+": "+sFilename;
			}
			catch(Exception merror)
			{
			}
			if(fs!=null)
			{
				sLoadedFileName = sFilename;
				if(mbMessage!=null)
				{
					mbMessage.dispose();
				}
				feCurrentFrame = new FrameEdit(iSignSizeX,iSignSizeY,null,scSign.IsVP(),null);
				mbMessage = new MessageBuilder(fs,feCurrentFrame,iSignSizeX,iSignSizeY,scSign.IsVP());
				mbMessage.SetWorkingDirectory(sWorkingDirectory);
				tsmiSave.Enabled = true;
				tsmiCloseMessage.Enabled = true;
				// Element 3 of the header result is taken as the message's frame count.
				int[] HeaderResults = mbMessage.LoadHeaderV2();
				iHeaderFrameNumber = HeaderResults[3];
				mbMessage.LoadFontTables();
				feCurrentFrame = new FrameEdit(iSignSizeX,iSignSizeY,null,scSign.IsVP(),null);
				Bitmap bmpTempy = new Bitmap(bmBack);
				// Frame 0 is loaded into a fresh FrameEdit, and that FrameEdit becomes the frame
				// being edited.
				mbMessage.LoadArbitraryFrame(feCurrentFrame,true,0);
				bDirtyFrame = false;
				bDirtyMessage=true;
				SetHoldTime();
				if(bFrameCreation==true)
				{
					
					iLoadedFrameNumber=1;
					tslblFrameCounter.Text = "Frame: "+(iLoadedFrameNumber+1);
				}
				iLayerNum = feCurrentFrame.GetLayerNum();
				// Every layer is marked inactive, so no layer starts in the active state after a
				// load.
				for(int i=0;i<iLayerNum;i++)
				{
					feCurrentFrame.SetSelectedLayer(i);
					feCurrentFrame.CurrentLayerActive(false);
				}
				int j=0;
				feCurrentFrame.SetSelectedLayer(1);
				clbLayers.Items.Clear();
				// List labels number layers from 1, while their indexes stay 0-based. Every layer
				// starts checked.
				while(j<iLayerNum)
				{
					clbLayers.Items.Add((j+1)+" - "+feCurrentFrame.GetlayerName(j));
					clbLayers.SetItemCheckState(clbLayers.Items.Count-1,CheckState.Checked);
					j++;
				}
				feCurrentFrame.SetSelectedLayer(0);
				UpdateTransitionWidget();
				UpdatePreviewFrames();
				SetScale();
			}
			bLoading=false;
		}
		/// <summary>
		/// Shows the previous, current and next frame thumbnails from slots 0, 1 and 2 of
		/// GetFrames. An empty slot gets its own copy of a beige 32x32 placeholder. A non-null
		/// array needs at least three entries.
		/// </summary>
		private void UpdatePreviewFrames()
		{

			if(mbMessage!=null)
			{
				Bitmap bmTemp = new Bitmap(32,32);
				Graphics g = Graphics.FromImage(bmTemp);
				SolidBrush b = new SolidBrush(Color.Beige);
				g.FillRectangle(b ,0,0,32,32);
				g.Dispose();
				b.Dispose();
				Bitmap[] frames = mbMessage.GetFrames();
				if(frames!=null)
				{
					if(frames[0]!=null)
					{
						pbPrevious.Image=frames[0];
					}
					else
					{
						pbPrevious.Image = new Bitmap(bmTemp);
					}
					if(frames[1]!=null)
					{
						pbCurrent.Image=frames[1];
					}
					else
					{
						pbCurrent.Image = new Bitmap(bmTemp);
					}
					if(frames[2]!=null)
					{
						pbNext.Image=frames[2];
					}
					else
					{
						pbNext.Image = new Bitmap(bmTemp);
					}
				}
			}
		}
		private void saveToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			DoSave();
		}
		/// <summary>
		/// Runs on a thread-pool thread and writes the whole message to staticSaveStream. Clearing
		/// bSaveActive signals that the write has finished, and the write's result is left in
		/// bSaveCleanup.
		/// </summary>
		private static void SaveWork(object state)
		{
			bSaveCleanup = mbMessage.SaveMessageJPGCached(staticSaveStream);
			bSaveActive = false;
		}
		/// <summary>
		/// Starts a background save. The hold time shown in nudHoldTime is copied into the frame
		/// when it differs, and a dirty frame is pushed into the builder. The form is disabled and
		/// a busy dialog is shown while the write runs. Convert.ToInt32 throws if the hold-time
		/// text is not a number.
		/// </summary>
		private void DoSave()
		{
			if(iFrameHoldTime!=Convert.ToInt32(nudHoldTime.Text))
			{
				bDirtyFrame=true;
				bDirtyMessage=true;
				iFrameHoldTime = (int) Convert.ToInt32(nudHoldTime.Text);
				feCurrentFrame.SetFrameHoldTime(iFrameHoldTime);
			}
			if(bDirtyFrame)
			{
				mbMessage.UpdateCurrentFrame();
				bDirtyFrame=false;
			}
			// Picks a random .tmp name in the messages folder that is not in use. The message is
			// written there first and later copied over the loaded file.
			Random rSaveID = new System.Random();
			string sTemp = rSaveID.Next().ToString();
			sDirtyFileFullPath = sWorkingDirectory+"\\messages\\"+sTemp+".tmp";
			while(File.Exists(sDirtyFileFullPath)==true)
			{
				sTemp = rSaveID.Next().ToString();
				sDirtyFileFullPath = sWorkingDirectory+"\\messages\\"+sTemp+".tmp";
			}
			try
			{
				staticSaveStream = File.Open(sWorkingDirectory+"\\messages\\"+sTemp+".tmp", FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			}
			catch(Exception event_e)
			{
			}
			if(staticSaveStream!=null)
			{
				int j = mbMessage.GetFrameNumber();
				
				
				bdSaving=new BusyDialog(this.Left+(this.Width/2),this.Top+(this.Height/2));
				bdSaving.TopMost=true;
				bdSaving.Visible=true;
				this.Enabled=false;
				System.Threading.Timer l;
				l = new System.Threading.Timer(new TimerCallback(SaveWork));
				// Set before the save starts, so a save that ends at once still clears it.
				bSaveActive = true;
				// A due time of 0 and a period of -1 make the callback run once, immediately, on
				// the thread pool.
				l.Change(0,-1);
				tSaveTimer.Enabled=true;
			}
		}
		/// <summary>
		/// Finishes a background save: replaces the loaded file with the temp file and reloads it.
		/// If the copy fails, the loaded file is kept, a message is shown and the temp file is loaded instead.
		/// </summary>
		private void DoSaveB(bool bContinue)
		{
			if(bContinue)
			{
				mbMessage.dispose();
				
					// When the loaded file no longer exists, nothing is copied or reloaded, and
					// the temp file stays where it is.
					if(File.Exists(sLoadedFileName))
					{
						try
						{
							File.Copy(sDirtyFileFullPath,sLoadedFileName,true);
						}
						catch(Exception event_e)
						{
							bContinue=false;
						}
						if(bContinue)
						{
							try
							{
								File.Delete(sDirtyFileFullPath);
							}
							catch(Exception event_e)
							{
							}
							LoadMessage(sLoadedFileName,true);
						}
						else
						{
							MessageBox.Show("The message could not be written to "+sLoadedFileName+". It was kept in "+sDirtyFileFullPath+".");
							LoadMessage(sDirtyFileFullPath,true);
						}
					}
				// After any continued save, a file with the same short name in the pack folder is
				// deleted.
				string sShortFileName = sLoadedFileName.Substring(sLoadedFileName.LastIndexOf("\\")+1);
				if(File.Exists(sWorkingDirectory+"\\pack\\"+sShortFileName))
				{
					try
					{
						File.Delete(sWorkingDirectory+"\\pack\\"+sShortFileName);
					}
					catch(Exception event_e)
					{
					}
				}
			}
			
				// Statistics are saved whether or not the background write was continued.
				SaveStats();
		}
		/// <summary>
		/// Disables Save and Close and closes the builder. feCurrentFrame and the canvas are left
		/// as they are.
		/// </summary>
		private void tsmiCloseMessage_Click(object sender, System.EventArgs e)
		{
			tsmiSave.Enabled = false;
			tsmiCloseMessage.Enabled = false;
			mbMessage.Close();
		}

		private void tsmiSaveAs_Click(object sender, System.EventArgs e)
		{
			DoSaveAs();
		}

		/// <summary>
		/// Saving under the loaded file's name goes through the background DoSave. Any other name
		/// is written synchronously on this thread, and the new name becomes the loaded file. The
		/// same-named pack file is deleted either way, and the canvas is redrawn even if the dialog
		/// was cancelled.
		/// </summary>
		private void DoSaveAs()
		{
			if(iFrameHoldTime!=Convert.ToInt32(nudHoldTime.Text))
			{
				bDirtyFrame=true;
				bDirtyMessage=true;
				iFrameHoldTime = (int) Convert.ToInt32(nudHoldTime.Text);
				feCurrentFrame.SetFrameHoldTime(iFrameHoldTime);
			}
			if(bDirtyFrame)
			{
				mbMessage.UpdateCurrentFrame();
				bDirtyFrame=false;
			}
			Stream fs = null;
			SaveFileDialog sdMessage = new SaveFileDialog();
			sdMessage.InitialDirectory = sWorkingDirectory+"\\messages" ;
			sdMessage.Filter = "Message files (*.amf)|*.amf" ;
			if(sdMessage.ShowDialog()==DialogResult.OK)
			{
				if(sdMessage.FileName.Equals(sLoadedFileName))
				{
					DoSave();
				}
				else
				{
					string sShortFileName = sdMessage.FileName.Substring(sdMessage.FileName.LastIndexOf("\\")+1);
					if(File.Exists(sWorkingDirectory+"\\pack\\"+sShortFileName))
					{
						try
						{
							File.Delete(sWorkingDirectory+"\\pack\\"+sShortFileName);
						}
						catch(Exception event_e)
						{
						}
					}
					fs = File.Open(sdMessage.FileName, FileMode.Create, FileAccess.ReadWrite,FileShare.Read);
					if(fs!=null)
					{
						sLoadedFileName = sdMessage.FileName;
						mbMessage.GetFrameNumber();
						mbMessage.SaveMessageJPGCached(fs);
						fs.Dispose();
						fs=null;
						tsmiSave.Enabled = true;
					}
				}
				SaveStats();
			}
			feCurrentFrame.Update();
			UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
		}

		/// <summary>
		/// After adding a frame, the font controls are disabled, because the new frame has only its
		/// background layer selected.
		/// </summary>
		private void tsFrameNew_Click(object sender, System.EventArgs e)
		{
			NewFrame();
			tsFontList.Enabled=false;
			tsbtnBold.Enabled=false;
			tsbtnItalic.Enabled=false;
			tsbtnUnderline.Enabled=false;
			tsFontColor.Enabled=false;
			tsFontSize.Enabled=false;
			tbSpacing.Enabled=false;
		}
		/// <summary>
		/// Pushes a dirty frame into the builder, then appends a new frame whose only layer is a
		/// black "Back" bitmap of the sign's size. This becomes layer 0. The frame counters, frame
		/// ID and hold time are updated, and the new frame is marked dirty so it is stored on the
		/// next flush.
		/// </summary>
		private void NewFrame()
		{
			if(bDirtyFrame)
			{
				mbMessage.UpdateCurrentFrame();
				bDirtyFrame=false;
			}
			feCurrentFrame = new FrameEdit(iSignSizeX,iSignSizeY,null,scSign.IsVP(),null);
			iLayerNum=0;
			mbMessage.AddFrameOne(feCurrentFrame);
			clbLayers.Items.Clear();
			Bitmap bmp = new Bitmap(scSign.GetWith(),scSign.GetHeight());
			Brush bTemp = new SolidBrush(Color.Black);
			Graphics g = Graphics.FromImage(bmp);
			g.FillRectangle(bTemp,0,0,scSign.GetWith(),scSign.GetHeight());
			AddBmpLayer(bmp,"Back");
			g.Dispose();
			bTemp.Dispose();
			tslblFrameCounter.Text="Frame:"+(mbMessage.GetFrameNumber()+1);
			bDirtyFrame=true;
			bDirtyMessage=true;
			iHeaderFrameNumber++;
			iLoadedFrameNumber++;
			mbMessage.SetFrameID();
			SetHoldTime();
			bEnterText=false;
			UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
			UpdatePreviewFrames();
			UpdateTransitionWidget();
		}
		private void tAutoSave_Tick(object sender, System.EventArgs e)
		{
			Stream fs = null;
			bool bFrameCreation = false;
			try
			{
				fs = File.Open("messageautosave.amf", FileMode.Create, FileAccess.ReadWrite,FileShare.Read);
			}
			catch(Exception event_e)
			{
				bFrameCreation=true;
			}
		}

		/// <summary>
		/// Works only while the frame toolbar is enabled. The current frame's hold time and edits
		/// are saved into the builder before it moves on. New Frame is enabled when the shown frame
		/// is the last one, since the frame number is 0-based.
		/// </summary>
		private void tsFrameNext_Click(object sender, System.EventArgs e)
		{
			if(tsFrameControl.Enabled==true)
			{
				if(iFrameHoldTime!=Convert.ToInt32(nudHoldTime.Text))
				{
					bDirtyFrame=true;
					bDirtyMessage=true;
					iFrameHoldTime = (int) Convert.ToInt32(nudHoldTime.Text);
					feCurrentFrame.SetFrameHoldTime(iFrameHoldTime);
				}
				if(bDirtyFrame)
				{
					mbMessage.UpdateCurrentFrame();
					bDirtyFrame=false;
				}
				NextFrame();
				UpdateTransitionWidget();
				UpdatePreviewFrames();
				if(mbMessage.GetFrameNumber()==mbMessage.GetHeaderFrameNumber()-1)
				{
					tsFrameNew.Enabled=true;
				}
			}
		}
		/// <summary>
		/// Sets the transition list and up to three parameter controls to match the current frame's
		/// transition. Parameters the transition lacks stay -1.
		/// </summary>
		private void UpdateTransitionWidget()
		{
			Transitions.Transition mtTemp;
			mtTemp = feCurrentFrame.GetTransition();
			if(mtTemp == null)
			{
				lbTransitions.SelectedIndex=0;
			}
			int p0 = -1;
			int p1 = -1;
			int p2 = -1;
			if(mtTemp != null)
			{
				String sTemp = mtTemp.GetTransitionType();
				int[] iPTemp = mtTemp.GetParameterValues();
				if(iPTemp!=null)
				{
					if(iPTemp.Length>0)
					{
						p0=iPTemp[0];
					}
					if(iPTemp.Length>1)
					{
						p1=iPTemp[1];
					}
					if(iPTemp.Length>2)
					{
						p2=iPTemp[2];
					}
				}
				int j=0;
				string[] sTransitionList = mtTemp.GetTransitionList();
				bool bFound = false;
				// j ends one past the matching entry, which is why j-1 is used. If the second of
				// three names matches, j stops at 2 and the selection becomes 1.
				while((j<sTransitionList.Length)&&!bFound)
				{
					if(sTemp.Equals(sTransitionList[j]))
					{
						bFound=true;
					}
					j++;
				}
				lbTransitions.SelectedIndex=j-1;
				// Each parameter goes to whichever of its two controls is visible, combo box or
				// scrollbar. A combo box is set only when the value is below its item count.
				if(cbTControl1.Visible==true)
				{
					if(cbTControl1.Items.Count>p0)
					{
						cbTControl1.SelectedIndex=p0;
					}
				}
				else if(hsbTControl1.Visible==true)
				{
					hsbTControl1.Value=p0;
				}
				if(cbTControl2.Visible==true)
				{
					if(cbTControl2.Items.Count>p1)
					{
						cbTControl2.SelectedIndex=p1;
					}
				}
				else if(hsbTControl2.Visible==true)
				{
					hsbTControl2.Value=p1;
				}
				if(cbTControl3.Visible==true)
				{
					if(cbTControl3.Items.Count>p2)
					{
						cbTControl3.SelectedIndex=p2;
					}
				}
				else if(hsbTControl3.Visible==true)
				{
					hsbTControl3.Value=p2;
				}
			}
		}
	}
}
