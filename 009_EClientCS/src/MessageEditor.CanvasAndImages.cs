/*
 * Handles the message editor's canvas: dragging and resizing a text box, blending colors,
 * advancing the timers, importing images as layers, adding text layers and building their font.
 * The MouseDown and MouseMove handlers of panel4 share state. MouseDown hit-tests the selected
 * layer's rectangle and sets bPanel4MoveSelected, or bPanel4Resize with iSelectionGrabPoint, plus
 * the grab offset pPanel4MouseDown. MouseMove reads these to move or resize the layer through
 * feCurrentFrame, so MouseDown must run first. pictureBox1_MouseMove works the same way from
 * pMouseClickLocation and the bMove, bResize and iSelector flags, snapping positions to multiples
 * of iScale.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FrameControl;

namespace E_ClientCS
{
	public partial class MessageEditor : System.Windows.Forms.Form
	{
        /// <summary>
        /// Sets the cursor from where the mouse sits over pbActiveTextControl, then acts on an
        /// active drag. When resizing, it swaps in a blank bitmap of the snapped size and moves the
        /// box. When moving or resizing, it rebuilds the box's background from the matching part of
        /// pbCurrentFrame and redraws the translucent face, the corner handles and the dashed
        /// border. Offsets are measured from pMouseClickLocation in the control's own coordinates.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{

			// The 6-pixel corner zones match the 5x5 handles drawn below. Top-left and
			// bottom-right give the NWSE cursor, the other two corners NESW, and anywhere else
			// SizeAll.
			if( (e.X < 6) && (e.Y < 6) )
				this.pbActiveTextControl.Cursor = Cursors.SizeNWSE;
			else if( (e.X > (this.pbActiveTextControl.Width-6)) && (e.Y > (this.pbActiveTextControl.Height-6)) )
				this.pbActiveTextControl.Cursor = Cursors.SizeNWSE;
			else if( (e.X < 6) && (e.Y > (this.pbActiveTextControl.Height-6)) )
				this.pbActiveTextControl.Cursor = Cursors.SizeNESW;
			else if( (e.X > (this.pbActiveTextControl.Width-6)) && (e.Y < 6) )
				this.pbActiveTextControl.Cursor = Cursors.SizeNESW;
			else
				this.pbActiveTextControl.Cursor = Cursors.SizeAll;

			// New location is the current one shifted by how far the mouse has moved from the
			// click point. Location (40,20), click (10,10), mouse (25,13) gives (55,23).
			int iNewX = this.pbActiveTextControl.Location.X + (e.X - this.pMouseClickLocation.X);
			int iNewY = this.pbActiveTextControl.Location.Y + (e.Y - this.pMouseClickLocation.Y);

			// Integer division truncates toward zero onto the grid, and (int)iScale drops any
			// fraction. With scale 4, (55,23) becomes (52,20), and -5 becomes -4 rather than -8.
			iNewX = (iNewX/(int)iScale)*(int)iScale;
			iNewY = (iNewY/(int)iScale)*(int)iScale;


			if(this.bResize)
			{
				// Moves of one grid step or less in both axes are ignored, so jitter near the
				// click point neither resizes nor redraws.
				if( Math.Abs(e.X - this.pMouseClickLocation.X) > iScale || Math.Abs(e.Y - this.pMouseClickLocation.Y) > iScale)
				{
					int iResizeX = 0;
					int iResizeY = 0;
					int dx = e.X - this.pMouseClickLocation.X;
					int dy = e.Y - this.pMouseClickLocation.Y;
					int newX = this.pbActiveTextControl.Location.X;
					int newY = this.pbActiveTextControl.Location.Y;

					// Selector 2: the top edge follows dy and the height shrinks by it, while the
					// width follows the mouse x. Width 40, e.X 30, scale 4: 40-30=10, 10/4=2.5
					// rounds to 2, giving 8, and the width is 40-8=32.
					if(this.iSelector == 2)
					{
						newY += dy;
						// Math.Round with 0 digits rounds midpoints to even. newY 10 at scale 4
						// gives 2.5, which becomes 2, so newY is 8, not 12.
						newY = (int)(Math.Round((double)newY/(double)iScale,0)*(double)iScale);
						iResizeY = this.pbActiveTextControl.Height -dy;
						iResizeY = (int)(Math.Round((double)iResizeY/(double)iScale,0)*(double)iScale);

						newX = this.pbActiveTextControl.Location.X;
						iResizeX = this.pbActiveTextControl.Width - e.X;
						iResizeX = (int)(Math.Round((double)iResizeX/(double)iScale, 0)*(double)iScale);
						iResizeX = this.pbActiveTextControl.Width-iResizeX;


					}
					else if(this.iSelector == 3)
					{
						// Selector 3 mirrors selector 2: the left edge follows dx and the width
						// shrinks by it, while the height follows the mouse y.
						newX += dx;
						newX = (int)(Math.Round((double)newX/(double)iScale, 0)*(double)iScale);
						iResizeX = this.pbActiveTextControl.Width - dx;
						iResizeX = (int)(Math.Round((double)iResizeX/(double)iScale, 0)*(double)iScale);


						newY = this.pbActiveTextControl.Location.Y;
						iResizeY = this.pbActiveTextControl.Height - e.Y;
						iResizeY = (int)(Math.Round((double)iResizeY/(double)iScale,0)*(double)iScale);
						iResizeY = this.pbActiveTextControl.Height-iResizeY;
					}
					else if(this.iSelector == 4)
					{
						// Selector 4 keeps the location and takes both width and height from the
						// mouse position, each snapped to the grid.
						newY = this.pbActiveTextControl.Location.Y;
						iResizeY = this.pbActiveTextControl.Height - e.Y;
						iResizeY = (int)(Math.Round((double)iResizeY/(double)this.iScale, 0)*(double)this.iScale);
						iResizeY = this.pbActiveTextControl.Height-iResizeY;

						newX = this.pbActiveTextControl.Location.X;
						iResizeX = this.pbActiveTextControl.Width - e.X;
						iResizeX = (int)(Math.Round((double)iResizeX/(double)iScale, 0)*(double)iScale);
						iResizeX = this.pbActiveTextControl.Width-iResizeX;

					}
					else
					{
						// Every other selector value moves the top-left corner by (dx,dy) and
						// shrinks the size by the same amount, so the opposite corner stays put.
						newX += dx;
						newY += dy;
						newX = (int)(Math.Round((double)newX/(double)iScale,0)*(double)iScale);
						newY = (int)(Math.Round((double)newY/(double)iScale,0)*(double)iScale);

						iResizeX = this.pbActiveTextControl.Width - dx;
						iResizeY = this.pbActiveTextControl.Height - dy;
						iResizeX = (int)(Math.Round((double)iResizeX/(double)iScale, 0)*(double)iScale);
						iResizeY = (int)(Math.Round((double)iResizeY/(double)iScale,0)*(double)iScale);
					}



					// The new bitmap takes the snapped size. A zero or negative size from a drag
					// past the opposite edge is ignored, and the box keeps its size.
					if(iResizeX <= 0 || iResizeY <= 0)
						return;
					// The new image starts blank; its content is redrawn by the move/resize block
					// below at the control's size.
					Bitmap bmResized = new Bitmap(iResizeX, iResizeY);
					Bitmap bm = new Bitmap(this.pbActiveTextControl.Image);
					// Stored in grid cells from the control's current pixel size, e.g. 40 pixels
					// at scale 4 gives 10.
					this.iActiveTextControlWidth = this.pbActiveTextControl.Width/(int)iScale;
					this.iActiveTextControlHeight = this.pbActiveTextControl.Height/(int)iScale;
					// The old image is disposed only after the control points at the new one, so
					// the control never holds a disposed image.
					Image imgOldResized = this.pbActiveTextControl.Image;
					this.pbActiveTextControl.Image = bmResized;
					if(imgOldResized != null)
						imgOldResized.Dispose();
					bm.Dispose();

					// The relative position is kept in grid cells, e.g. pixel 52 at scale 4
					// becomes 13.
					this.pbActiveTextControl.Location = new Point(newX, newY);
					this.iActiveTextControlRelX = newX/(int)iScale;
					this.iActiveTextControlRelY = newY/(int)iScale;

					// The snapped resize location replaces the move location computed above, so
					// the redraw below samples the background at the right place.
					iNewX = newX;
					iNewY = newY;
				}
			}

			// Both moving and resizing rebuild the box's images, because the background under the
			// box changes with either.
			if(this.bMove || this.bResize)
			{
				if( Math.Abs(e.X - this.pMouseClickLocation.X) > iScale || Math.Abs(e.Y - this.pMouseClickLocation.Y) > iScale)
				{
					Bitmap bm = new Bitmap(pbActiveTextControl.Image);
					Bitmap bmBackGround = new Bitmap(this.pbCurrentFrame.Image);
					// Converts the box position into pbCurrentFrame's image coordinates.
					int iBackgroundX = iNewX - this.pbCurrentFrame.Location.X;
					int iBackgroundY = iNewY - this.pbCurrentFrame.Location.Y;

					// Only the part of the box that overlaps the frame image is sampled. A box
					// wholly outside gives an empty rectangle, tbBack stays null and the
					// background stays blank.
					System.Drawing.Rectangle rBack = System.Drawing.Rectangle.Intersect(new System.Drawing.Rectangle(iBackgroundX, iBackgroundY, this.pbActiveTextControl.Width, this.pbActiveTextControl.Height), new System.Drawing.Rectangle(0, 0, this.pbCurrentFrame.Image.Width, this.pbCurrentFrame.Image.Height));
					TextureBrush tbBack = null;
					if(rBack.Width > 0 && rBack.Height > 0)
						tbBack = new TextureBrush(this.pbCurrentFrame.Image, rBack);
					Bitmap bmTemp = new Bitmap(pbActiveTextControl.Width, pbActiveTextControl.Height);
					Image imgOldBack = this.pbActiveTextControl.BackgroundImage;
					// The control gets its own copy of the blank bitmap, and the old background is
					// disposed after the swap.
					this.pbActiveTextControl.BackgroundImage = new Bitmap(bmTemp);
					if(imgOldBack != null)
						imgOldBack.Dispose();
					bmTemp.Dispose();
					Graphics grpBack = Graphics.FromImage(this.pbActiveTextControl.BackgroundImage);
					if(tbBack != null)
					{
						// Shifts the texture so the frame pixel at rBack's corner lands at the
						// same offset inside the box. With the box at frame x -8 and rBack.X 0,
						// drawing starts at box x 8.
						tbBack.TranslateTransform(rBack.X - iBackgroundX, rBack.Y - iBackgroundY);
						grpBack.FillRectangle(tbBack, new System.Drawing.Rectangle(rBack.X - iBackgroundX, rBack.Y - iBackgroundY, rBack.Width, rBack.Height));
						tbBack.Dispose();
					}
					grpBack.Dispose();

					// The face is white with alpha iTransparent over the whole box, so the
					// background shows through tinted.
					Bitmap bmOut = new Bitmap(pbActiveTextControl.Width, pbActiveTextControl.Height);
					Image imgOldOut = this.pbActiveTextControl.Image;
					this.pbActiveTextControl.Image = bmOut;
					if(imgOldOut != null)
						imgOldOut.Dispose();

					Graphics grp = Graphics.FromImage(bmOut);
					Brush br = new SolidBrush(Color.FromArgb(iTransparent, Color.White));
					grp.FillRectangle(br, new System.Drawing.Rectangle(0,0, this.pbActiveTextControl.Width, this.pbActiveTextControl.Height));
					br.Dispose();
					grp.Dispose();

					// Handle and border positions come from bm, the copy taken at the top of this
					// block, so they follow the size set by any resize step above.
					Graphics grp2 = Graphics.FromImage(this.pbActiveTextControl.Image);
					SolidBrush sbWhite = new SolidBrush(Color.FromArgb(255, 255,255));
					SolidBrush sbBlack = new SolidBrush(Color.FromArgb(0, 0, 0));
					System.Drawing.Pen pen = new System.Drawing.Pen(sbBlack, 1);

					// Black 5x5 outlines mark the four corners, later filled with white 4x4
					// squares to form the grab handles.
					grp2.DrawRectangle(pen, new System.Drawing.Rectangle(0, 0, 5, 5));
					grp2.DrawRectangle(pen, new System.Drawing.Rectangle(bm.Width-6, 0, 5, 5));
					grp2.DrawRectangle(pen, new System.Drawing.Rectangle(0, bm.Height-6, 5, 5));
					grp2.DrawRectangle(pen, new System.Drawing.Rectangle(bm.Width-6, bm.Height-6, 5, 5));


					// The border lines sit 3 pixels in from each edge. They are drawn solid white
					// first, then dashed black over the same paths, so the border alternates black
					// and white.
					pen.Color = Color.White;
					grp2.DrawLine(pen, 6, 3, bm.Width-6, 3);
					grp2.DrawLine(pen, 3, 6, 3, bm.Height-6);

					grp2.DrawLine(pen, 6, bm.Height-3, bm.Width-6, bm.Height-3);
					grp2.DrawLine(pen, bm.Width-3, 6, bm.Width-3, bm.Height-6);

					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

					grp2.FillRectangle(sbWhite, new System.Drawing.Rectangle(1, 1, 4, 4));
					grp2.FillRectangle(sbWhite, new System.Drawing.Rectangle(bm.Width-5, 1, 4, 4));
					grp2.FillRectangle(sbWhite, new System.Drawing.Rectangle(1, bm.Height-5, 4, 4));
					grp2.FillRectangle(sbWhite, new System.Drawing.Rectangle(bm.Width-5, bm.Height-5, 4, 4));


					pen.Color = Color.Black;
					grp2.DrawLine(pen, 6, 3, bm.Width-6, 3);
					grp2.DrawLine(pen, 3, 6, 3, bm.Height-6);

					grp2.DrawLine(pen, 6, bm.Height-3, bm.Width-6, bm.Height-3);
					grp2.DrawLine(pen, bm.Width-3, 6, bm.Width-3, bm.Height-6);
					pen.Dispose();
					sbWhite.Dispose();
					sbBlack.Dispose();
					grp2.Dispose();
					bm.Dispose();
					bmBackGround.Dispose();


					// Only a move sets the location here; a resize has already placed the box.
					if(this.bMove)
					{
						this.pbActiveTextControl.Location = new System.Drawing.Point(iNewX, iNewY);
						iActiveTextControlRelX = iNewX/(int)iScale;
						iActiveTextControlRelY = iNewY/(int)iScale;
					}

					this.pbActiveTextControl.Refresh();
				}

			}


		}

		/// <summary>
		/// Blends two colors channel by channel with CalcTransColor and returns an opaque color;
		/// both alpha bytes are ignored. The red, green and blue bytes are masked out and shifted
		/// down to 0–255 first.
		/// </summary>
		private int CalcTransARG(int iTrans, int iARGBTop, int iARGBBottom)
		{
			int rt = (iARGBTop & 0x00FF0000);
			int gt = (iARGBTop & 0x0000FF00);
			int bt = (iARGBTop & 0x000000FF);

			rt = rt >> 16;
			gt = gt >> 8;

			int rb = (iARGBBottom & 0x00FF0000);
			int gb = (iARGBBottom & 0x0000FF00);
			int bb = (iARGBBottom & 0x000000FF);

			rb = rb >> 16;
			gb = gb >> 8;

			int colR = CalcTransColor(iTrans, rt, rb);
			int colG = CalcTransColor(iTrans, gt, gb);
			int colB = CalcTransColor(iTrans, bt, bb);

			// With each channel in 0–255 the sum equals OR-ing the bytes in. Red 175, green 0,
			// blue 0 gives alpha FF and red AF.
			return unchecked((int)0xFF000000) + (colR << 16) + (colG << 8) + colB;

		}

		/// <summary>
		/// Moves from iTop toward iBottom by iTrans percent of their difference and truncates. iTop
		/// 200, iBottom 100, iTrans 25: d=100*0.25=25, giving 175. iTrans 0 returns iTop and 100
		/// returns iBottom.
		/// </summary>
		private int CalcTransColor(double iTrans, int iTop, int iBottom)
		{
			double d = Math.Abs(iTop - iBottom);
			d *= (iTrans*.01); 

			// The difference is taken as an absolute value, so the direction is restored here.
			if(iBottom > iTop)
				d = iTop+d;
			else
				d = iTop-d;

			return (int)d;

		}
		/// <summary>
		/// On each tick, redraws the frame background into a bitmap the size of pbCurrentlayer and
		/// draws a red vertical line at iTestCursorLocation. It shows the copy, then advances the
		/// line by one scale step and wraps it to 0 once it passes the width.
		/// </summary>
		private void tActiveText_Tick(object sender, System.EventArgs e)
		{
			try
			{
				Bitmap bmTemp = new Bitmap( (int)(pbCurrentlayer.Width*1d), (int)(pbCurrentlayer.Height*1d));
				Graphics graph = Graphics.FromImage((Image)bmTemp);
				graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
				graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				// Nearest-neighbour interpolation keeps the pixels blocky when the background is
				// stretched to the box.
				graph.DrawImage(feCurrentFrame.GetBackground(), 0,0, (int)(pbCurrentlayer.Width*1d), (int)(pbCurrentlayer.Height*1d));

				
				SolidBrush brushRed = new SolidBrush(Color.Red);
				// The pen is one scale step wide (truncated to whole pixels), so the line covers
				// one sign column.
				Pen penRed = new Pen(brushRed, (float)((int)((double)feCurrentFrame.GetScale()*1d)));
				graph.DrawLine(penRed, iTestCursorLocation, 0, iTestCursorLocation, feCurrentFrame.GetCurrentLayer().Height);
				penRed.Dispose();
				brushRed.Dispose();

				Bitmap bmNew = new Bitmap(pbCurrentlayer.Width, pbCurrentlayer.Height);
				System.Drawing.Graphics graph2 = System.Drawing.Graphics.FromImage((Image)bmNew);
				graph2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
				graph2.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				graph2.DrawImage(bmTemp, 0,0, this.pbCurrentlayer.Width, this.pbCurrentlayer.Height);

				
				pbCurrentlayer.Image = bmNew;
				pbCurrentlayer.Refresh();

				this.iTestCursorLocation += feCurrentFrame.GetScale();
				if(iTestCursorLocation > (pbCurrentlayer.Width*1))
					this.iTestCursorLocation = 0;
			}
			catch(Exception ex)
			{
			}
		
		}

		private void pbCurrentFrame_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{

		}
		/// <summary>
		/// Steps bmCurrentFrameRealSize through bmArray in a loop. With length 3 and counter 2,
		/// frame 2 is shown, the counter becomes 3 and is reset to 0.
		/// </summary>
		private void tAnimation_Tick(object sender, System.EventArgs e)
		{
			try
			{
				this.bmCurrentFrameRealSize = (Bitmap)this.bmArray[this.iAnimationCounter++];

				if(this.iAnimationCounter >= this.bmArray.Length)
					this.iAnimationCounter = 0;

			}
			catch(Exception ex)
			{
			}

		}

		private void nudFont_ValueChanged(object sender, System.EventArgs e)
		{

		}








		/// <summary>
		/// Imports a file into the current frame. AVI and WMV files go to ImportMovie. Any other
		/// file is decoded as an image, and each of its frames becomes a layer named after the
		/// file, in its own frame. bLoading is raised for the whole import, and the layers are
		/// reordered even when the dialog is cancelled.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			bLoading = true;
			openFileDialog1.Filter = "jpg files (*.jpg)|*.jpg|avi files (*.avi)|*.avi|wmv files (*.wmv)|*.wmv|Bitmap files (*.bmp)|*.bmp|Gif files (*.gif)|*.gif|All files (*.*)|*.*" ;
			openFileDialog1.FilterIndex = 1 ;
			openFileDialog1.RestoreDirectory = true ;
			

			if(openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				feCurrentFrame.CurrentLayerActive(false);
				Stream myStream;
				string fileName = openFileDialog1.FileName;
				fileName = fileName.ToLower();
				// The extension test uses a lowercased copy, so ".AVI" matches, while the original
				// name is passed on.
				if(openFileDialog1.FileName != null && (fileName.EndsWith(".avi") || fileName.EndsWith(".wmv")))
					this.ImportMovie(openFileDialog1.FileName);
				else if((myStream = openFileDialog1.OpenFile()) != null)
				{
					System.Drawing.Image imageFile = null;
					try
					{
						imageFile = System.Drawing.Image.FromStream(myStream);
					}
					catch(Exception ex)
					{
						ErrorWarning ow = new ErrorWarning(null, "Invalid image format");
						ow.Show();
					}
					if(imageFile != null)
					{
						// Frames are counted along the image's first frame dimension, e.g. the
						// frames of an animated GIF.
						FrameDimension dimension = new FrameDimension(imageFile.FrameDimensionsList[0]);

						MessageBuilder mbTemp = new MessageBuilder((Stream)null, iSignSizeX, iSignSizeY, scSign.IsVP());
						mbTemp.SetWorkingDirectory(sWorkingDirectory);

						for(int iCount = 0; iCount < imageFile.GetFrameCount(dimension); iCount++)
						{
							// Selecting the frame changes what the Bitmap constructor copies from
							// imageFile.
							imageFile.SelectActiveFrame(dimension, iCount);
							Bitmap bmTemp = new Bitmap(imageFile);

							if(bmTemp != null)
							{
								// Keeps the text after the last backslash, so pics\logo.gif
								// becomes logo.gif.
								string sTemp = openFileDialog1.FileName.Substring(openFileDialog1.FileName.LastIndexOf("\\")+1);
								
								// Monochrome signs get gray layers, converted in place before the
								// layer is added.
								if(!scSign.IsColor())
									GrayScale(bmTemp);

								feCurrentFrame.AddLayer(bmTemp, sTemp);
								this.iLayerNum += 1;
								this.clbLayers.Items.Add(iLayerNum.ToString()+" - "+ openFileDialog1.FileName.Substring(openFileDialog1.FileName.LastIndexOf("\\")+1));
								clbLayers.SetItemCheckState(clbLayers.Items.Count - 1, CheckState.Checked);
								clbLayers.SetSelected(clbLayers.Items.Count - 1, true);
								
								float fTempScale = ((float)this.panel4.Width/(float)iSignSizeX);
								if(this.panel4.Height/this.iSignSizeY < fTempScale)
									fTempScale = ((float)this.panel4.Height/(float)iSignSizeY);

								if(fTempScale < 1.0f)
								{
									fTempScale = 1.0f;
								}
								fTempScale = (int)fTempScale;
								feCurrentFrame.SetSelectedLayer(iLayerNum-1);

								int iSizeX = bmTemp.Width;
								int iSizeY = bmTemp.Height;
								// Fit factor: one less than the sign size on each axis over the
								// image size, taking the smaller. Sign 96x32 and image 200x50:
								// 95/200=0.475 and 31/50=0.62, so 0.475 is used and the image
								// becomes 95x23. This local iScale hides the field within this
								// block.
								double iScaleWidth = ((double)(iSignSizeX-1))/((double)iSizeX);
								double iScaleHeight = ((double)(iSignSizeY-1))/((double)iSizeY);

								double iScale = 1.0;

								if(iScaleWidth > iScaleHeight)
									iScale = iScaleHeight;
								else
									iScale = iScaleWidth;

								// Images that already fit on both axes keep their own size.
								if(iSizeX > iSignSizeX || iSizeY > iSignSizeY)
								{
									iSizeX = (int)((double)iSizeX*iScale);
									iSizeY = (int)((double)iSizeY*iScale);
								}

								feCurrentFrame.UpdateSize(iSizeX, iSizeY);
						
								this.bDirtyFrame = true;
								this.bDirtyMessage = true;
								// A new frame is opened after every image frame but the last, so
								// the last one stays current.
								if((iCount+1) < imageFile.GetFrameCount(dimension))
									this.NewFrame();

								// The text tools are hidden because the new layer is an image
								// layer.
								this.tsFontList.Visible = false;
								this.tsbtnBold.Visible = false;
								this.tsbtnItalic.Visible = false;
								this.tsbtnUnderline.Visible = false;

								this.tsFontColor.Visible = false;
								this.tsFontSize.Visible = false;
								this.tbSpacing.Visible = false;
								this.btnScrollTextSpeed.Visible = false;
								this.bAnimateScrollText = false;
								this.copyToolStripMenuItem.Enabled = true;

							}
						}
					}
					myStream.Close();
				}
			}
			// Cleared for all dialog results.
			bLoading = false;
			this.ReOrderLayers();
		}

		/// <summary>
		/// Replaces each pixel in place with a gray equal to its HSL lightness times 255, and drops
		/// the alpha. Pure red has lightness 0.5, so it becomes (127,127,127).
		/// </summary>
		private void GrayScale(Bitmap bmTemp)
		{
			if(bmTemp != null)
			{
				for(int w =0 ; w < bmTemp.Width; w++)
				{
					for(int h =0 ; h < bmTemp.Height; h++)
					{
						int iAvg = (int)((double)255*bmTemp.GetPixel(w, h).GetBrightness());
						bmTemp.SetPixel(w, h, Color.FromArgb(iAvg, iAvg, iAvg));
					}
				}

			}
		}

		/// <summary>
		/// Adds an image layer and a checked, selected list entry. It then sets the frame scale to
		/// the largest whole zoom at which the sign fits panel4, with a minimum of 1.
		/// </summary>
		private void AddBmpLayer(Bitmap bmTemp, string sName)
		{
			if(bmTemp != null)
			{
				feCurrentFrame.AddLayer(bmTemp, sName);
				this.iLayerNum += 1;
				this.clbLayers.Items.Add(iLayerNum.ToString()+" - "+sName);
				clbLayers.SetItemCheckState(clbLayers.Items.Count - 1, CheckState.Checked);
				clbLayers.SetSelected(clbLayers.Items.Count - 1, true);
				
				// Panel 600x300 and sign 96x32: 600/96=6.25, and 300/32 in integers is 9, which is
				// not less, so the scale stays 6.25 and is truncated to 6.
				float fTempScale = ((float)this.panel4.Width/(float)iSignSizeX);
				// The height test uses integer division. Panel height 190 gives 5, which is less
				// than 6.25, so the float 5.94 is used and truncated to 5.
				if(this.panel4.Height/this.iSignSizeY < fTempScale)
					fTempScale = ((float)this.panel4.Height/(float)iSignSizeY);

				if(fTempScale < 1.0f)
				{
					fTempScale = 1.0f;
				}
				fTempScale = (int)fTempScale;
				feCurrentFrame.SetScale(fTempScale);
				feCurrentFrame.SetSelectedLayer(iLayerNum-1);

			
				int iSizeX = bmTemp.Width;
				int iSizeY = bmTemp.Height;
				if(iSizeX > iSignSizeX)
					iSizeX = iSignSizeX;
				if(iSizeY > iSignSizeY)
					iSizeY = iSignSizeY;

			}
		}

		/// <summary>
		/// Click and MouseUp raise and lower bCurrentlayerClick.
		/// </summary>
		private void pbCurrentlayer_MouseClick(object sender, MouseEventArgs e)
		{
			bCurrentlayerClick = true;
		}
        
		private void pbCurrentlayer_MouseUp(object sender, MouseEventArgs e)
		{
			bCurrentlayerClick = false;
		}
        
		/// <summary>
		/// Paints a 2x2 red dot into the displayed image at each mouse position, whether or not a
		/// button is held.
		/// </summary>
		private void pbCurrentlayer_MouseMove(object sender, MouseEventArgs e)
		{
			Graphics grp = Graphics.FromImage(pbCurrentlayer.Image);
			Brush brush = new SolidBrush(Color.Red);
			grp.FillRectangle(brush, new Rectangle(e.X, e.Y, 2, 2));
			pbCurrentlayer.Refresh();
		}
		/// <summary>
		/// Each repaint renders the frame again and pushes it to the visible canvas.
		/// </summary>
		private void panel4_Paint(object sender, PaintEventArgs e)
		{
			this.feCurrentFrame.Render();
			this.UpdateVisibleCanvas(this.feCurrentFrame.GetCurrentGraphicsFrame());
		}

		/// <summary>
		/// Adds an empty text layer. Its bitmap is half-white over the sign area, or half the sign
		/// size on VP signs. The layer is selected and listed, the font tools are shown and
		/// enabled, and panel4 gets focus so typing goes to the canvas.
		/// </summary>
		private void toolStripButton1_Click(object sender, System.EventArgs e)
		{
			feCurrentFrame.CurrentLayerActive(false);
			this.bDirtyFrame = true;
			this.bDirtyMessage = true;
			Bitmap bmTemp = null;
			// VP signs get a bitmap of half the sign's width and height, e.g. 96x32 becomes 48x16.
			if(scSign.IsVP())
			{
				bmTemp = new Bitmap((int)((double)this.iSignSizeX*.5), (int)((double)this.iSignSizeY*.5));
			}
			else
			{
				bmTemp = new Bitmap(iSignSizeX, this.iSignSizeY);
			}
			Graphics grp = Graphics.FromImage(bmTemp);
			// Alpha 125 of 255 makes the text box background about half transparent.
			Brush brush = new SolidBrush(Color.FromArgb(125, Color.White));
			grp.FillRectangle(brush, new Rectangle(0,0, bmTemp.Width, bmTemp.Height));

			Font fTemp = GetFont();
			feCurrentFrame.AddTextLayer(bmTemp, fTemp, "");
			this.feCurrentFrame.SetSelectedLayer(feCurrentFrame.GetLayerNum()-1);

			string sTemp = "";
			feCurrentFrame.AddText(sTemp, cTextColor, fTemp);
			this.iLayerNum += 1;
			this.clbLayers.Items.Add(iLayerNum.ToString()+" - '"+sTemp +"'");
			clbLayers.SetItemCheckState(clbLayers.Items.Count - 1, CheckState.Checked);
			clbLayers.SelectedIndex = clbLayers.Items.Count - 1;
			this.ReOrderLayers();
			this.bEnterText = true;

			this.panel4.Focus();

			this.bEnterText = true;

			this.tsFontList.Enabled = true;
			this.tsbtnBold.Enabled = true;
			this.tsbtnItalic.Enabled = true;
			this.tsbtnUnderline.Enabled = true;
			this.tsFontColor.Enabled = true;
			this.tsFontSize.Enabled = true;
			this.tbSpacing.Enabled = true;

			this.tsFontList.Visible = true;
			this.tsbtnBold.Visible = true;
			this.tsbtnItalic.Visible = true;
			this.tsbtnUnderline.Visible = true;

			this.tsFontColor.Visible = true;
			this.tsFontSize.Visible = true;
			this.btnScrollTextSpeed.Visible = false;
			this.bAnimateScrollText = false;

			feCurrentFrame.Update();
			this.UpdateVisibleCanvas(this.feCurrentFrame.GetCurrentGraphicsFrame());
			this.copyToolStripMenuItem.Enabled = true;
		
		}
		/// <summary>
		/// Builds the font from the toolbar. The family defaults to Arial, and the base style is
		/// the first of regular, bold or italic the family has. Bold replaces the base style, while
		/// italic and underline are added to it, each only if the family supports it. An unparsable
		/// size becomes 8, and a font that cannot be built falls back to Arial 8.
		/// </summary>
		private Font GetFont()
		{
			FontStyle fStyle = FontStyle.Regular;
			FontFamily fFamily = new FontFamily("Arial");
			if(tsFontList != null && tsFontList.SelectedItem != null)
			{
				fFamily = new FontFamily(tsFontList.SelectedItem.ToString());
			}

			if(fFamily.IsStyleAvailable(FontStyle.Regular))
				fStyle = FontStyle.Regular;
			else if(fFamily.IsStyleAvailable(FontStyle.Bold))
				fStyle = FontStyle.Bold;
			else if(fFamily.IsStyleAvailable(FontStyle.Italic))
				fStyle = FontStyle.Italic;

			// Bold and Italic checked on a family with all styles gives Bold|Italic; Bold checked
			// on an italic-only family gives that family's Italic style.
			if(this.tsbtnBold.Checked &&fFamily.IsStyleAvailable(FontStyle.Bold))
				fStyle = FontStyle.Bold;
			if(this.tsbtnItalic.Checked && fFamily.IsStyleAvailable(FontStyle.Italic))
				fStyle = fStyle | FontStyle.Italic;
			if(this.tsbtnUnderline.Checked &&fFamily.IsStyleAvailable(FontStyle.Underline))
				fStyle = fStyle | FontStyle.Underline;

			string sFontSize = this.tsFontSize.Text;
			Font fTemp = null;
			float fSize = 8;
			if(sFontSize != null)
			{
				try
				{
					fSize = (float)Convert.ToDouble(sFontSize);
				}
				catch(Exception ex)
				{
				}
			}

			try
			{
				fTemp = new Font(fFamily, fSize, fStyle);
			}
			catch(Exception ex)
			{
				fTemp = new Font("Arial", 8);
			}
			return fTemp;

		}

		/// <summary>
		/// Moves or resizes the selected layer while a panel4 drag is active, and otherwise sets
		/// the cursor by where the mouse is over the layer. Nothing happens when the selected layer
		/// is hidden.
		/// </summary>
		private void panel4_MouseMove(object sender, MouseEventArgs e1)
		{
			Rectangle rCurrentLayerPosition = feCurrentFrame.GetCurrentlayerPosition();
			// The sign is centred in panel4, so the margin is removed. Panel 700 wide, sign 96 at
			// scale 6: (700-576)/2=62, and mouse x 100 becomes sign pixel 38.
			Point pMouseMove = new Point(e1.X-((this.panel4.Width-(scSign.GetWith()*(int)this.iScale))/2), e1.Y-((this.panel4.Height-(scSign.GetHeight()*(int)this.iScale))/2));
			if(feCurrentFrame.GetLayerVisibility(feCurrentFrame.GetSelectedLayerNum()))
			{
				// Layers for which TimeOrText is true are not resized, and while a resize drag is
				// active the cursor branches below are skipped.
				if(bPanel4Resize && iSelectionGrabPoint > 0)
				{
					if(!TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum())))
					{
						int dx = 0;
						int dy = 0;
						// Grab point 1 (top-left): the offset from the layer origin less the grab
						// offset. Layer at (10,10), grab offset (2,3), mouse (20,15): dx=8, dy=2.
						if(iSelectionGrabPoint == 1)
						{
							dx = pMouseMove.X-rCurrentLayerPosition.X-this.pPanel4MouseDown.X;
							dy = pMouseMove.Y-rCurrentLayerPosition.Y-this.pPanel4MouseDown.Y;
						}
						else if(iSelectionGrabPoint == 2)
						{
							// Grab points 2 to 4 measure an axis from the right or bottom edge
							// when that is the edge held, matching the offsets MouseDown stored
							// for that corner.
							dx = rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMouseMove.X+this.pPanel4MouseDown.X;
							dy = pMouseMove.Y-rCurrentLayerPosition.Y-this.pPanel4MouseDown.Y;
						}
						else if(iSelectionGrabPoint == 3)
						{
							dy = rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMouseMove.Y+this.pPanel4MouseDown.Y;
							dx = pMouseMove.X-rCurrentLayerPosition.X-this.pPanel4MouseDown.X;

						}
						else if(iSelectionGrabPoint == 4)
						{
							dy = rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMouseMove.Y+this.pPanel4MouseDown.Y;
							dx = rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMouseMove.X+this.pPanel4MouseDown.X;

						}

						feCurrentFrame.SelectedLayerResize(dx, dy, iSelectionGrabPoint);
						feCurrentFrame.Update();
						this.UpdateVisibleCanvas(this.feCurrentFrame.GetCurrentGraphicsFrame());
						this.bDirtyFrame = true;
						this.bDirtyMessage = true;
						return;
					}
				}
				//
				//	Check to see if we are in the corner of the rectange
				//
				else if( rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMouseMove.Y >= 0 && 
					rCurrentLayerPosition.Height+rCurrentLayerPosition.Y-pMouseMove.Y < 6 && 
					rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMouseMove.X >= 0 &&
					rCurrentLayerPosition.Width+rCurrentLayerPosition.X-pMouseMove.X < 6)
				{
					// The corner tests run bottom-right, bottom-left, top-left, then top-right,
					// each within 6 pixels; TimeOrText layers keep their cursor.
					if(!TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum())))
						this.panel4.Cursor = Cursors.SizeNWSE;
				}
				else if( rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMouseMove.Y >= 0 && 
					rCurrentLayerPosition.Height+rCurrentLayerPosition.Y-pMouseMove.Y < 6 && 
					pMouseMove.X-rCurrentLayerPosition.X >= 0 &&
					pMouseMove.X-rCurrentLayerPosition.X < 6)
				{
					if(!TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum())))
						this.panel4.Cursor = Cursors.SizeNESW;
				}
				else if( pMouseMove.X-rCurrentLayerPosition.X >= 0 && 
					pMouseMove.X-rCurrentLayerPosition.X < 6 && 
					pMouseMove.Y-rCurrentLayerPosition.Y >= 0 && 
					pMouseMove.Y-rCurrentLayerPosition.Y < 6)
				{
					if(!TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum())))
						this.panel4.Cursor = Cursors.SizeNWSE;
				}
				else if( rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMouseMove.X >= 0 && 
					rCurrentLayerPosition.Width+rCurrentLayerPosition.X-pMouseMove.X < 6 && 
					pMouseMove.Y-rCurrentLayerPosition.Y >= 0 && 
					pMouseMove.Y-rCurrentLayerPosition.Y < 6)
				{
					if(!TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum())))
						this.panel4.Cursor = Cursors.SizeNESW;
				}
				else if( pMouseMove.X >= rCurrentLayerPosition.X && 
					pMouseMove.X <= (rCurrentLayerPosition.Width+rCurrentLayerPosition.X) && 
					pMouseMove.Y >= rCurrentLayerPosition.Y && 
					pMouseMove.Y <= (rCurrentLayerPosition.Height+rCurrentLayerPosition.Y) ||
					bPanel4MoveSelected)
				{
					// The layer at index 0 gets no move cursor and is not moved.
					if(feCurrentFrame.GetSelectedLayerNum() != 0)
					{
						this.panel4.Cursor = Cursors.SizeAll;
						if(bPanel4MoveSelected)
						{
							// Offset from the grab point; the layer moves once it exceeds one
							// scale step on either axis.
							int dx = (pMouseMove.X-rCurrentLayerPosition.X)-this.pPanel4MouseDown.X;
							int dy = (pMouseMove.Y-rCurrentLayerPosition.Y)-this.pPanel4MouseDown.Y;
							if(Math.Abs(dx) > feCurrentFrame.GetScale() || Math.Abs(dy) > feCurrentFrame.GetScale())
							{
								// don't move in x direction if not multiple of 2, causes font issues.
								// same with y
								if(TimeOrText(feCurrentFrame.GetLayerType(feCurrentFrame.GetSelectedLayerNum())) && scSign.IsVP())
								{
									// Rounds toward zero to a multiple of twice the scale. At
									// scale 6, dx 17 becomes 12 and dx -17 becomes -12.
									dx = dx - dx%(feCurrentFrame.GetScale()*2);
									dy = dy - dy%(feCurrentFrame.GetScale()*2);
								}
								feCurrentFrame.MoveSelectedlayerWithUpdate(dx, dy);
								this.UpdateVisibleCanvas(this.feCurrentFrame.GetCurrentGraphicsFrame());
								this.bDirtyFrame = true;
								this.bDirtyMessage = true;
							}
						}
					}
				}
				else
					this.panel4.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Starts a drag on panel4 by hit-testing the selected layer's rectangle in sign
		/// coordinates. The interior, inset 6 pixels, starts a move or with the right button
		/// attaches the layer menu. The 6-pixel corner squares set grab points 1–4 (top-left,
		/// top-right, bottom-left, bottom-right). Each stores its offset from the held corner in
		/// pPanel4MouseDown.
		/// </summary>
		private void panel4_MouseDown(object sender, MouseEventArgs e1)
		{
			this.bAnimateScrollText = false;
			this.panel4.Focus();
            // Same centring as in panel4_MouseMove, so both handlers agree on coordinates.
            Point pMosueDown = new Point(e1.X - ((this.panel4.Width - (scSign.GetWith() * (int)this.iScale)) / 2), e1.Y - ((this.panel4.Height - (scSign.GetHeight() * (int)this.iScale)) / 2));
			Rectangle rCurrentLayerPosition = feCurrentFrame.GetCurrentlayerPosition();

			pLayerSelect = new Point(pMosueDown.X, pMosueDown.Y);
            this.panel4.ContextMenuStrip = null;
			// The interior test comes first. Clicks in the 6-pixel border band outside the corner
			// squares start nothing.
			if( pMosueDown.X >= (rCurrentLayerPosition.X+6) && pMosueDown.X <= rCurrentLayerPosition.Width-6+rCurrentLayerPosition.X &&
				pMosueDown.Y >= rCurrentLayerPosition.Y+6 && pMosueDown.Y <= rCurrentLayerPosition.Height-6+rCurrentLayerPosition.Y)
			{
				// Right clicks attach cmsLayerOptions only over the interior, since the menu is
				// cleared on every press.
				if(e1.Button == MouseButtons.Right)
				{
					this.panel4.ContextMenuStrip = this.cmsLayerOptions;
				}
				else
				{
					this.bPanel4MoveSelected = true;
					pPanel4MouseDown.X = pMosueDown.X-rCurrentLayerPosition.X;
					pPanel4MouseDown.Y = pMosueDown.Y-rCurrentLayerPosition.Y;
				}

			}
			else if(pMosueDown.X-rCurrentLayerPosition.X >= 0 && pMosueDown.X-rCurrentLayerPosition.X < 6 && 
				pMosueDown.Y-rCurrentLayerPosition.Y >= 0 && pMosueDown.Y-rCurrentLayerPosition.Y < 6)
			{
				// Top-left offsets are measured from the layer origin.
				iSelectionGrabPoint = 1;
				this.bPanel4Resize = true;
				pPanel4MouseDown.X = pMosueDown.X-rCurrentLayerPosition.X;
				pPanel4MouseDown.Y = pMosueDown.Y-rCurrentLayerPosition.Y;
			}
			else if( rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMosueDown.X >= 0 && 
				rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMosueDown.X < 6 && 
				pMosueDown.Y-rCurrentLayerPosition.Y >= 0 && 
				pMosueDown.Y-rCurrentLayerPosition.Y < 6)
			{
				// Top-right stores the distance from the right edge in X, which panel4_MouseMove
				// adds back for grab point 2.
				iSelectionGrabPoint = 2;
				this.bPanel4Resize = true;
				pPanel4MouseDown.X = rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMosueDown.X;
				pPanel4MouseDown.Y = pMosueDown.Y-rCurrentLayerPosition.Y;
			}
			else if( rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMosueDown.Y >= 0 && 
				rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMosueDown.Y < 6 && 
				pMosueDown.X-rCurrentLayerPosition.X >= 0 && 
				pMosueDown.X-rCurrentLayerPosition.X < 6 )
			{
				iSelectionGrabPoint = 3;
				this.bPanel4Resize = true;
				pPanel4MouseDown.Y = rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMosueDown.Y;
				pPanel4MouseDown.X = pMosueDown.X-rCurrentLayerPosition.X;
			}
			else if(rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMosueDown.Y >= 0 && 
				rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMosueDown.Y < 6 && 
				rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMosueDown.X >= 0 && 
				rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMosueDown.X < 6 )
			{
				iSelectionGrabPoint = 4;
				this.bPanel4Resize = true;
				pPanel4MouseDown.Y = rCurrentLayerPosition.Y+rCurrentLayerPosition.Height-pMosueDown.Y;
				pPanel4MouseDown.X = rCurrentLayerPosition.X+rCurrentLayerPosition.Width-pMosueDown.X;
			}
			
		}
	}
}
