/* 
 * File Name:  Frame_Control/_Build_Message.cs
 * 
 * Purpose:    Contains all the functions used to build the messages for the command server.
 * 
 * Circular Dependance: None
 */

//The Frame Control Namespace
namespace FrameControl
{ 
	/// <summary>
	/// This class handles all the messages that are sent to the Command Server
	/// </summary>
	public partial class MessageBuilder
	{
		//Load a font Table the specially designed (basic) OLD WAY
		private void LoadFontTableVP()
		{
			object[] oFromTagReader;
			bool bExitcode = false;
			bool bDone = false;
			string sData = "";
			string sTagName;
			//Create temporary variables to store the Font Table Attributes in
			string sFontName = "";
			float fSize = 0.0f;
			bool bBold = false;
			bool bItalics = false;
			bool bUnderline = false;
			FontTable ftTemp = null;
			//This is the main loop for running through tags
			while (!bDone)
			{
				//First read the next tag
				oFromTagReader = trGlobal.ReturnNextTag();
				//Check if it has issued the error fail safe code
				if (oFromTagReader != null)
				{
					//This is the tag "Name"
					sTagName = ((string)oFromTagReader[0]);
					//check to see if it has ended
					if (((string)oFromTagReader[0]).Equals("/ft"))
					{
						// The closing tag still runs through the matches below. "/ft" matches none
						// of them, so the loop simply ends after this pass.
						bDone = true;
						bExitcode = true;
					}
					//Now to check for the subject matches
					if (sTagName.Equals("ftid"))
					{
						sFontName = (string)oFromTagReader[1];
					}
					else if (sTagName.Equals("bold"))
					{
						sData = (string)oFromTagReader[1];
						if (sData.Equals("true")) bBold = true;
					}
					else if (sTagName.Equals("italics"))
					{
						sData = (string)oFromTagReader[1];
						if (sData.Equals("true")) bItalics = true;
					}
					else if (sTagName.Equals("underline"))
					{
						sData = (string)oFromTagReader[1];
						if (sData.Equals("true")) bUnderline = true;
					}
					else if (sTagName.Equals("size"))
					{
						fSize = (float)System.Convert.ToDouble((string)oFromTagReader[1]);
					}
					else if (sTagName.Equals("characters"))
					{
						//Build the font style from the details
						System.Drawing.FontStyle fsTemp = System.Drawing.FontStyle.Regular;
						//Check for Bold
						if (bBold) fsTemp |= System.Drawing.FontStyle.Bold;
						//Check for Italics
						if (bItalics) fsTemp |= System.Drawing.FontStyle.Italic;
						//Check for Underline
						if (bUnderline) fsTemp |= System.Drawing.FontStyle.Underline;
						//Create a new font table
						ftTemp = new FontTable();
						// Only the name and the style flags reach the table. The parsed size is
						// not passed on.
						ftTemp.SetName(sFontName);
						ftTemp.SetStyle(bBold, bItalics, bUnderline);
						//Load the charactes
						LoadCharacters(ftTemp);
					}
				}
				else
				{
					//if its a null the end flag and exit code get set to failed.
					bDone = true;
					bExitcode = false;
				}
			}//End Main While Loop
			//Add the newly created font table
			AddFontTable(ftTemp, false);
		}
		//Used to load up the font and return it.
		private FontTable LoadFontTableVPWReturn()
		{
			object[] vFromTags;
			bool bExitCode = false;
			bool bDone = false;
			string sData = "";
			string sTag;
			//Create temporary variables to store the Font Table Attributes in
			string sFontName = "";
			float fSize = 0.0f;
			bool bBold = false;
			bool bItalics = false;
			bool bUnderline = false;
			FontTable ftTemp = null;
			//This is the main loop for running through tags
			while (!bDone)
			{
				//First read the next tag
				vFromTags = trGlobal.ReturnNextTag();
				//Check if it has issued the error fail safe code
				if (vFromTags != null)
				{
					//This is the tag "Name"
					sTag = ((string)vFromTags[0]);
					//check to see if it has ended
					if (((string)vFromTags[0]).Equals("/ft"))
					{
						bDone = true;
						bExitCode = true;
					}
					//Now to check for the subject matches
					if (sTag.Equals("ftid"))
					{
						sFontName = (string)vFromTags[1];
					}
					else if (sTag.Equals("bold"))
					{
						sData = (string)vFromTags[1];
						if (sData.Equals("true")) bBold = true;
					}
					else if (sTag.Equals("italics"))
					{
						sData = (string)vFromTags[1];
						if (sData.Equals("true")) bItalics = true;
					}
					else if (sTag.Equals("underline"))
					{
						sData = (string)vFromTags[1];
						if (sData.Equals("true")) bUnderline = true;
					}
					else if (sTag.Equals("size"))
					{
						fSize = (float)System.Convert.ToDouble((string)vFromTags[1]);
					}
					else if (sTag.Equals("characters"))
					{
						//Build the font style from the details
						System.Drawing.FontStyle fsTemp = System.Drawing.FontStyle.Regular;
						//Check for Bold
						if (bBold) fsTemp |= System.Drawing.FontStyle.Bold;
						//Check for Italics
						if (bItalics) fsTemp |= System.Drawing.FontStyle.Italic;
						//Check for Underline
						if (bUnderline) fsTemp |= System.Drawing.FontStyle.Underline;
						//Create a new font table
						ftTemp = new FontTable();
						ftTemp.SetName(sFontName);
						ftTemp.SetStyle(bBold, bItalics, bUnderline);
						//Load the charactes
						LoadCharacters(ftTemp);
					}
				}
				else
				{
					//if its a null the end flag and exit code get set to failed.
					bDone = true;
					bExitCode = false;
				}
			}//End Main While Loop
			//Add the newly created font table
			return ftTemp;
		}//End
		//Get a requested font.
		private System.Drawing.Font GetFont(string sFontName, bool bBold, bool bItalic, bool bUnderline, float fSize)
		{
			//Standard values for the font
			System.Drawing.FontStyle fsRequested = System.Drawing.FontStyle.Regular;
			// Arial is the default when no name is given, and the fallback when the requested
			// family cannot be built.
			System.Drawing.FontFamily ftRequested = new System.Drawing.FontFamily("Arial");
			//Attempt to load the font from the system
			System.Drawing.Font ftReturn;
			//Build the font family so that we can check for styles correctly.
			if (sFontName != null)
			{
			    try
			    { 
				    // The FontFamily constructor throws when the family is not installed, and the
				    // catch below substitutes Arial.
				    ftRequested = new System.Drawing.FontFamily(sFontName);
			    }
			    catch 
			    {
				    //Substitute Arial
				    ftRequested = new System.Drawing.FontFamily("Arial");
			    }
			}//End
			//Check for a Regular Style
			if (ftRequested.IsStyleAvailable(System.Drawing.FontStyle.Regular))
				fsRequested = System.Drawing.FontStyle.Regular;
				//Check for a bold style
			else if (ftRequested.IsStyleAvailable(System.Drawing.FontStyle.Bold))
				fsRequested = System.Drawing.FontStyle.Bold;
				//Check for an italic style
			else if (ftRequested.IsStyleAvailable(System.Drawing.FontStyle.Italic))
				fsRequested = System.Drawing.FontStyle.Italic;
			//Check for a bold style
			if (bBold) if (ftRequested.IsStyleAvailable(System.Drawing.FontStyle.Bold))
				fsRequested = System.Drawing.FontStyle.Bold;
			//Check for an italic style
			if (bItalic) if (ftRequested.IsStyleAvailable(System.Drawing.FontStyle.Italic))
						fsRequested |= System.Drawing.FontStyle.Italic;
			//Check for an underline style
			if (bUnderline) if (ftRequested.IsStyleAvailable(System.Drawing.FontStyle.Underline))
						fsRequested |= System.Drawing.FontStyle.Underline;
			//Now build the font to return
			ftReturn = new System.Drawing.Font(ftRequested, fSize, fsRequested);
			//now to return it
			return ftReturn;
		}//End
		//Load all the characters into a font table
		private void LoadCharacters(FontTable ftTemp)
		{
			object[] oFromTagReader;
			bool bExitcode = false;
			bool bDone = false;
			string sData = "";
			string sTagName;
			//Create temporary variables to store the Font Table Attributes in
			string sChar = "";
			int width = 0;
			int height = 0;
			byte[] cdData = null;
			//This is the main loop for running through tags
			while (!bDone)
			{
				//First read the next tag
				oFromTagReader = trGlobal.ReturnNextTag();
				//Check if it has issued the error fail safe code
				if (oFromTagReader != null)
				{
					//This is the tag "Name"
					sTagName = ((string)oFromTagReader[0]);
					//check to see if it has ended
					if (((string)oFromTagReader[0]).Equals("/characters"))
					{
						bDone = true;
						bExitcode = true;
					}
					//Now to check for the subject matches
					if (sTagName.Equals("value"))
					{
						sChar = (string)oFromTagReader[1];
					}
					else if (sTagName.Equals("x"))
					{
						width = System.Convert.ToInt32((string)oFromTagReader[1]);
					}
					else if (sTagName.Equals("y"))
					{
						height = System.Convert.ToInt32((string)oFromTagReader[1]);
					}
					else if (((string)oFromTagReader[0]).Equals("data"))
					{
						cdData = (byte[])oFromTagReader[1];
					}
					else if (((string)oFromTagReader[0]).Equals("/character"))
					{
						//Clean up the incoming data
						if (cdData != null)
						{
							// Zero width, zero height or an empty character name means no bitmap
							// is built, and the glyph is dropped.
							if (width != 0 && height != 0 && !sChar.Equals(""))
							{
								System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(width, height);
								//generate the char bitmap
								int x = 0;
								int y = 0;
								int row = 0;
								int col = 0;
								int r, g, b, a;
								// Each pixel takes two bytes, so a 3 by 2 glyph needs 3 * 2 * 2 =
								// 12 bytes of data.
								int iMagicNumber = 2; //According to past authors this number is more magical then 4 but easy enough to read
								bool bErrorState = false;
								//Check that the lengths of the Arrays and Length are compatable
								if (width * height * iMagicNumber != cdData.Length) bErrorState = true;
								// Once the length check passes, the row loop uses up every byte,
								// so this outer loop runs only once.
								while (x < (cdData.Length) && !bErrorState)
								{
									while (row < height)
									{
										while (y < width)
										{
											// The first byte of each pair is a grey level copied
											// into red, green and blue. The second byte is alpha.
											b = g = r = cdData[x++];
											a = cdData[x++];
											// SetPixel takes the column first and then the row.
											bmTemp.SetPixel(y, row, System.Drawing.Color.FromArgb(a, r, g, b));
											y++;
										}
										y = 0;
										row++;
									}
								}
								//Now add it to the font table
								ftTemp.AddCharacter(sChar, bmTemp);
							}
						}
						// Everything is reset after each closing character tag so a field from one
						// glyph never carries into the next. A glyph with a missing value, x, y or
						// data is dropped.
						cdData = null;
						width = 0;
						height = 0;
						sChar = "";
					}
				}
				else
				{
					//if its a null the end flag and exit code get set to failed.
					bDone = true;
					bExitcode = false;
				}
			}//End Main While Loop
		}
		//Load Char Table as per the conditions set by DALMELIO.  This is the old version (being used to speed up code)
		private void LoadCharactersVP(FontTable ftTemp)
		{
			object[] oFromTagReader;
			bool bExitcode = false;
			bool bDone = false;
			string sData = "";
			string sTagName;
			//Create temporary variables to store the Font Table Attributes in
			string sChar = "";
			int x = 0;
			int y = 0;
			byte[] cdData = null;
			//This is the main loop for running through tags
			while (!bDone)
			{
				//First read the next tag
				oFromTagReader = trGlobal.ReturnNextTag();
				//Check if it has issued the error fail safe code
				if (oFromTagReader != null)
				{
					//This is the tag "Name"
					sTagName = ((string)oFromTagReader[0]);
					//check to see if it has ended
					if (((string)oFromTagReader[0]).Equals("/characters"))
					{
						bDone = true;
						bExitcode = true;
					}
					//Now to check for the subject matches
					if (sTagName.Equals("value"))
					{
						sChar = (string)oFromTagReader[1];
					}
					else if (sTagName.Equals("x"))
					{
						x = System.Convert.ToInt32((string)oFromTagReader[1]);
					}
					else if (sTagName.Equals("y"))
					{
						y = System.Convert.ToInt32((string)oFromTagReader[1]);
					}
					else if (((string)oFromTagReader[0]).Equals("data"))
					{
						cdData = (byte[])oFromTagReader[1];
					}
					else if (((string)oFromTagReader[0]).Equals("/character"))
					{
						//Clean up the incoming data
						if (cdData != null)
						{
							// Here x and y are the glyph width and height, not pixel positions. A
							// zero in either, or an empty name, drops the glyph.
							if (x != 0 && y != 0 && !sChar.Equals(""))
							{
								System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(x, y);
								//generate the char bitmap
								int i = 0;
								int j = 0;
								int row = 0;
								int col = 0;
								int r, g, b, a;
								int iMagicNumber = 2; //According to past authors this number is more magical then 4 but easy enough to read
								bool bErrorState = false;
								//Check that the lengths of the Arrays and Length are compatable
								if (x * y * iMagicNumber != cdData.Length) bErrorState = true;
								while (i < (cdData.Length) && !bErrorState)
								{
									while (row < y)
									{
										while (j < x)
										{
											b = g = r = cdData[i++];
											a = cdData[i++];
											bmTemp.SetPixel(j, row, System.Drawing.Color.FromArgb(a, r, g, b));
											j++;
										}
										j = 0;
										row++;
									}
								}
								//Now add it to the font table
								ftTemp.AddCharacter(sChar, bmTemp);
							}
						}
						// Reset after each closing character tag so the next glyph starts empty.
						cdData = null;
						x = 0;
						y = 0;
						sChar = "";
					}
				}
				else
				{
					//if its a null the end flag and exit code get set to failed.
					bDone = true;
					bExitcode = false;
				}
			}//End Main While Loop
		}
		//THE OLD STYLE FUNCTIONS NOW
		private void AddFontTable(FontTable ftNewTable, bool bMerg)
		{
			int iTemp = 0;
			if (ftNewTable != null)
			{
				if (ftAllTables != null)
				{
					bool bSuccess = false;
					// A merge is tried only when bMerg is true. The first compatible table takes
					// the merge, and the search stops there.
					while (bMerg && iTemp < ftAllTables.Length && !bSuccess)
					{
						if (ftAllTables[iTemp].IsCompatible(ftNewTable))
						{
							//Merge the tables
							ftAllTables[iTemp].Merge(ftNewTable);
							bSuccess = true;
						}
						iTemp++;
					}
					if (!bSuccess)
					{
						//Make a new sample
						System.Array.Resize(ref ftAllTables, ftAllTables.Length + 1);
						//Add the newest one to the end
						ftAllTables[ftAllTables.Length - 1] = new FontTable(ftNewTable);
					}
				}
				else
				{
					// The first table creates the array.
					ftAllTables = new FontTable[1];
					ftAllTables[0] = new FontTable(ftNewTable);
				}
			}
		}//End
		//Load all the font tables available in the main frame
		//The respect for the whole stack thing being done here
		//ommitted because its too wordy.
		public void LoadFontTables()
		{
			object[] oFromTags;
			bool bExitcode = false;
			bool bDone = false;
			string sData = "";
			//This is the main loop for running through tags
			while (!bDone)
			{
				//First read the next tag
				oFromTags = trGlobal.ReturnNextTag();
				//Check if it has issued the error fail safe code
				if (oFromTags != null)
				{
					//This is the tag "Name"
					string sTag = ((string)oFromTags[0]);
					//check to see if it has ended
					if (((string)oFromTags[0]).Equals("/fonttables"))
					{
						bDone = true;
						bExitcode = true;
					}
					//Now to check for the subject matches
					if (sTag.Equals("ft"))
					{
						// The nested loader reads from the same trGlobal stream up to its own end
						// tag. Tags are therefore consumed strictly in order, and this loop
						// resumes after that font table.
						LoadFontTable();
					}
				}
				else
				{
					//if its a null the end flag and exit code get set to failed.
					bDone = true;
					// A null tag ends loading without any error being raised to the caller.
					bExitcode = false;
				}
			}//End Main While Loop
		}
		//This is the old DALMELIO Specific Load Table Function
		public void LoadFontTablesVP()
		{
			object[] oFromTags;
			bool bExitcode = false;
			bool bDone = false;
			string sData = "";
			//This is the main loop for running through tags
			while (!bDone)
			{
				//First read the next tag
				oFromTags = trGlobal.ReturnNextTag();
				//Check if it has issued the error fail safe code
				if (oFromTags != null)
				{
					//This is the tag "Name"
					string sTag = ((string)oFromTags[0]);
					//check to see if it has ended
					if (((string)oFromTags[0]).Equals("/fonttables"))
					{
						bDone = true;
						bExitcode = true;
					}
					//Now to check for the subject matches
					if (sTag.Equals("ft"))
					{
						// Same as above, but each "ft" block is read with the older loader.
						LoadFontTableVP();
					}
				}
				else
				{
					//if its a null the end flag and exit code get set to failed.
					bDone = true;
					bExitcode = false;
				}
			}//End Main While Loop
		}
		//Select the first Frame, but don't do anything with it
		public void SelectFirstFrame()
		{
			//Make sure the counters have been reset
			iFrameNumber = 0;
			// The counters are reset and the current frame is cleared before seeking, so nothing
			// refers to the old position afterwards.
			iSelectedFrame = 0;
			//We don't want to actually load the frame
			feCurrentFrame = null;
			//Move Back to the start
			SeekFirstFrame();
		}
		//Newer Version
		public bool SelectFirstFrameV2(FrameEdit feFrame)
		{
			bool bRet;
			//Move Back to the start
			SeekFirstFrame();
			//Reset the Counter
			iFrameNumber = 0;
			// This copy of the background cache is not used further in this method.
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmBackgroundCache);
			//Select the first frame
			bRet = LoadNextFrameV3(feFrame, true, 0);
			//Make sure the traversing indicaters are set to frame zero.
			iSelectedFrame = 0;
			//Leave
			return bRet;
		}
		//Select the first frame but don't do anything with it.
		public bool SelectFirstFrameV2NoLoad(FrameEdit feFrame)
		{
			//Move Back to the start
			SeekFirstFrame();
			//Reset the Counter
			iFrameNumber = -1;
			//create duplicate background
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmBackgroundCache);
			//Add a Layer at this point.
			feFrame.AddLayer(bmTemp, "background");
			//Leave
			return true;
		}
		//Select the first frame
		public void SelectFirstFrameG(FrameEdit feNew)
		{
			//Move Back to the start
			SeekStart();
			//Reset the Counter
			iFrameNumber = 0;
			//Select the first frame
			LoadNextFrame(feNew, true);
			//Make sure the traversing indicaters are set to frame zero.
			iSelectedFrame = 0;
			//We don't want to actually load the frame data, on base demands
			feCurrentFrame = null;
		}
		//Load the first frame.
		public void SelectFirstFrameVP()
		{
			//Move Back to the start
			SeekStart();
			//Reset the Counter
			iFrameNumber = 0;
			//Make sure the traversing indicaters are set to frame zero.
			iSelectedFrame = 0;
			//We don't want to actually load the frame data, on base demands
			feCurrentFrame = null;
		}
		//Compresses an image to a smaller size.
		//Loads an image into frame control. This also converts to ARGB ints as per the DeckLink SDK charter
		private byte[] LoadVP1(System.Drawing.Bitmap bmLoadVP)
		{
			//Needed for no glitch operation
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmLoadVP);
			//Used for Image Compression, and Compression to DALMELIO Droplet Format
			System.Drawing.Bitmap bmTempSmall = new System.Drawing.Bitmap(bmLoadVP.Width / 2, bmLoadVP.Height / 2);
			// The small bitmap supplies only the output size and stride. Its pixels are never read
			// or written.
			int x = 0, y = 0;
			//Now compress the image to one forth (thats a reduction in X and Y so each which means one quarter size)
			System.Drawing.Rectangle rcLockRect = new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmTempSmall.Size);
			// z is the source width in pixels. The index below assumes 4 bytes per pixel and a
			// stride of exactly z * 4, which means 32-bit input with no row padding.
			int z = bmTemp.Width;
			System.Drawing.Imaging.BitmapData bmdTemp = bmTempSmall.LockBits(new System.Drawing.Rectangle(0, 0, bmTempSmall.Width, bmTempSmall.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTempSmall.PixelFormat);
			System.Drawing.Imaging.BitmapData bmdOriginal = bmTemp.LockBits(new System.Drawing.Rectangle(0, 0, bmTemp.Width, bmTemp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTemp.PixelFormat);
			//Allocate Data to variables for speed
			System.IntPtr iptrLarge = bmdTemp.Scan0;
			System.IntPtr iptrSmall = bmdOriginal.Scan0;
			// The output is half width and half height. For example, a 1920x1080 source gives 960
			// * 4 * 540 = 2,073,600 bytes.
			int iSizeLarge = (bmdTemp.Stride * bmTempSmall.Height);
			byte[] bRetData = new byte[iSizeLarge];
			int iSizeSmall = bmdOriginal.Stride * bmTemp.Height;
			byte[] bOriginalData = new byte[iSizeSmall];
			//Copy the ARGB for the Large Image array into a managed format.
			System.Runtime.InteropServices.Marshal.Copy(iptrSmall, bOriginalData, 0, iSizeSmall);
			//Initialise the counter and break the inner array loop
			int l = 0;
			while (l < bRetData.Length)
			{
				while (x < bmTempSmall.Width * 2)
				{
					// x and y step by 2, so each output pixel is the top-left pixel of a 2x2
					// source block.
					int iInner = x * 4 + y * z * 4;
					// In a 32-bit GDI+ buffer a pixel is stored as B, G, R, A. Output bytes are
					// written as R, G, B, and then red again in the fourth byte.
					bRetData[l] = bOriginalData[iInner + 2];
					bRetData[l + 1] = bOriginalData[iInner + 1];
					bRetData[l + 2] = bOriginalData[iInner];
					bRetData[l + 3] = bOriginalData[iInner + 2];
					x+=2;
					l+=4;
				}
				x = 0;
				y+=2;
			}
			//Unlock the image at this point
			bmTempSmall.UnlockBits(bmdTemp);
			//Unlock the image at this point
			bmTemp.UnlockBits(bmdOriginal);
			return bRetData;
		}
		//Load an image in the new Staggered Pixels Disabled for now because DALMELIO wants pixel merging
		private System.Drawing.Bitmap LoadStaggeredPixels(System.Drawing.Bitmap bmLoadVP)
		{
			//Prepare the temporary bitmaps
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmLoadVP);
			System.Drawing.Bitmap bmTempSmall = new System.Drawing.Bitmap((bmLoadVP.Width / 2), (bmLoadVP.Height / 2));
			//cache the width and height of the big version
			int iBigWidth = bmTemp.Width;
			int iBigHeight = bmTemp.Height;
			//Temporary Pixels
			//Current pixel for small
			int x = 0, y = 0;
			//pixel taps for big edges 1, 2, 3, 4
			int xminus = -1, xplus = 1, yplus = 1, yminus = -1, xstag = -1, ystag = -1, xstage = -1, ystage = 1, ystagw = 1;
			//Pixel taps for the 16
			int xm, xp, ym, yp, xms, xps, yms, yps;
			System.Drawing.Color c1, c2, c3, c4, cFinal;
			//This is now the function loop.
			for (y = 0; y < bmTempSmall.Height; y++)
			{
				for (x = 0; x < bmTempSmall.Width; x++)
				{
					//Generate the center pixel
					cFinal = bmTemp.GetPixel(x * 2, y * 2);
					//Current Tap and Edges
					xm = (x * 2) + xminus;
					xp = (x * 2) + xplus;
					ym = (y * 2) + yminus;
					yp = (y * 2) + yplus;
					//Xtus Centers
					xms = (x * 2) + xstag;
					xps = (x * 2) + xplus;
					yms = (y * 2) + ystag;
					yps = (y * 2) + ystage;
					//Do edge detection and fix edges if they don't exist
					if (xm < 0) xm = 0;
					if (xp >= iBigWidth) xp = (iBigWidth - 1);
					if (ym < 0) ym = 0;
					if (yp >= iBigHeight) yp = (iBigHeight - 1);
					//Xtus Centers
					if (xms < 0) xms = 0;
					if (xps >= iBigWidth) xps = (iBigWidth - 1);
					if (yms < 0) yms = 0;
					if (yps >= iBigHeight) yps = (iBigHeight - 1);
					//Downsample along X axis
					c1 = bmTemp.GetPixel(xm, ym);
					c2 = bmTemp.GetPixel(xp, yms);
					c3 = bmTemp.GetPixel(xps, yp);
					c4 = bmTemp.GetPixel(xms, yps);
					//Perform downsampling with original pixel biure
					cFinal = System.Drawing.Color.FromArgb(
						((((c1.R + c2.R + c3.R + c4.R)) / 4) + cFinal.R) / 2,
						((((c1.R + c2.R + c3.R + c4.R)) / 4) + cFinal.R) / 2,
						((((c1.G + c2.G + c3.G + c4.G)) / 4) + cFinal.G) / 2,
						((((c1.B + c2.B + c3.B + c4.B)) / 4) + cFinal.B) / 2
						);
					//Finalise the new pixel
					bmTempSmall.SetPixel(x, y, System.Drawing.Color.FromArgb(cFinal.R, cFinal.R, cFinal.G, cFinal.B));
					
				}
				x = 0;
			}
			//Return an image
			return bmTempSmall;
		}//End Function
		//Merge a frame with text
		public System.Drawing.Bitmap MergeVPFrameWithText(System.Drawing.Bitmap bmVPFrame, System.Drawing.Bitmap bmText)
		{
			// The frame is drawn into a copy, so the caller's frame is never changed. The caller
			// owns and disposes the returned bitmap.
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmVPFrame);
			System.Drawing.Graphics gTemp = System.Drawing.Graphics.FromImage(bmTemp);
			// The text is drawn at the origin at its own size and blended through its alpha.
			gTemp.DrawImage(bmText, 0, 0);
			gTemp.Dispose();
			return bmTemp;
		}
		//Compresses an image to a smaller size.
		//Loads a image into frame control. This also converts to ARGB ints as per the DeckLink SDK charter
		private byte[] LoadVP2(System.Drawing.Bitmap bmLoadVP)
		{
			//Needed for no glitch operation
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmLoadVP);
			//Used for Image Compression, and Compression to DALMELIO Droplet Format
			System.Drawing.Bitmap bmTempSmall = new System.Drawing.Bitmap(bmLoadVP.Width / 2, bmLoadVP.Height / 2);
			int x = 0, y = 0;
			//Now compress the image to one forth (thats a reduction in X and Y so each which means one quarter size)
			System.Drawing.Rectangle rcLockRect = new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmTempSmall.Size);
			int z = bmTemp.Width;
			System.Drawing.Imaging.BitmapData bmdTemp = bmTempSmall.LockBits(new System.Drawing.Rectangle(0, 0, bmTempSmall.Width, bmTempSmall.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTempSmall.PixelFormat);
			System.Drawing.Imaging.BitmapData bmdOriginal = bmTemp.LockBits(new System.Drawing.Rectangle(0, 0, bmTemp.Width, bmTemp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTemp.PixelFormat);
			//Allocate Data to variables for speed
			System.IntPtr iptrLarge = bmdTemp.Scan0;
			System.IntPtr iptrSmall = bmdOriginal.Scan0;
			int iSizeLarge = (bmdTemp.Stride * bmTempSmall.Height);
			byte[] bRetData = new byte[iSizeLarge];
			int iSizeSmall = bmdOriginal.Stride * bmTemp.Height;
			byte[] bOriginalData = new byte[iSizeSmall];
			//Copy the ARGB for the Large Image array into a managed format.
			System.Runtime.InteropServices.Marshal.Copy(iptrSmall, bOriginalData, 0, iSizeSmall);
			//Initialise the counter and break the inner array loop
			int l = 0;
			while (y < bmTempSmall.Height)
			{
				while (x < bmTempSmall.Width)
				{
					//Calculate the current given point in both orig and compressed
					int WidthA = 0, WidthB = 0;
					//Deal with edges
					if ((x * 2) - 1 < 0)
					{
						WidthA = 0;
					}
					else
					{
						WidthA = (x * 2) - 1;
					}
					if ((x * 2) + 1 >= bmTemp.Width)
					{
						WidthB = bmTemp.Width - 1;
					}
					else
					{
						WidthB = (x * 2) + 1;
					}
					int HeightCurrent = y * 2;
					// Both references are on the even source row 2y, at 4 bytes per pixel.
					int ArrayRefA = (WidthA * 4) + (HeightCurrent * z * 4);
					int ArrayRefB = (WidthB * 4) + (HeightCurrent * z * 4);
					byte ArgbToBeUsedR = bOriginalData[ArrayRefA + 2];
					byte ArgbToBeUsedG = bOriginalData[ArrayRefA + 1];
					byte ArgbToBeUsedB = bOriginalData[ArrayRefB];
					byte ArgbToBeUsedA = bOriginalData[ArrayRefB + 2];
					// The output byte order is alpha, green, blue, red.
					bRetData[l] = ArgbToBeUsedA;
					bRetData[l + 1] = ArgbToBeUsedG;
					bRetData[l + 2] = ArgbToBeUsedB;
					bRetData[l + 3] = ArgbToBeUsedR;
					l+=4;
					x++;
				}
				y++;
				x = 0;
			}
			//Unlock the image at this point
			bmTempSmall.UnlockBits(bmdTemp);
			//Unlock the image at this point
			bmTemp.UnlockBits(bmdOriginal);
			return bRetData;
		}
		//Compresses an image to a smaller size.
		//Loads a image into frame control. This also converts to ARGB ints as per the DeckLink SDK charter
		private byte[] LoadVP3(System.Drawing.Bitmap bmLoadVP)
		{
			//Needed for no glitch operation
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmLoadVP);
			//Used for Image Compression, and Compression to DALMELIO Droplet Format
			System.Drawing.Bitmap bmTempSmall = new System.Drawing.Bitmap(bmLoadVP.Width / 2, bmLoadVP.Height / 2);
			int x = 0, y = 0;
			//Now compress the image to one forth (thats a reduction in X and Y so each which means one quarter size)
			System.Drawing.Rectangle rcLockRect = new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmTempSmall.Size);
			int z = bmTemp.Width;
			System.Drawing.Imaging.BitmapData bmdTemp = bmTempSmall.LockBits(new System.Drawing.Rectangle(0, 0, bmTempSmall.Width, bmTempSmall.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTempSmall.PixelFormat);
			System.Drawing.Imaging.BitmapData bmdOriginal = bmTemp.LockBits(new System.Drawing.Rectangle(0, 0, bmTemp.Width, bmTemp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTemp.PixelFormat);
			//Allocate Data to variables for speed
			System.IntPtr iptrLarge = bmdTemp.Scan0;
			System.IntPtr iptrSmall = bmdOriginal.Scan0;
			int iSizeLarge = (bmdTemp.Stride * bmTempSmall.Height);
			byte[] bRetData = new byte[iSizeLarge];
			int iSizeSmall = bmdOriginal.Stride * bmTemp.Height;
			byte[] bOriginalData = new byte[iSizeSmall];
			//Copy the ARGB for the Large Image array into a managed format.
			System.Runtime.InteropServices.Marshal.Copy(iptrSmall, bOriginalData, 0, iSizeSmall);
			//Initialise the counter and break the inner array loop
			int l = 0;
			while (y < bmTempSmall.Height)
			{
				while (x < bmTempSmall.Width)
				{
					//Calculate the current given point in both orig and compressed
					int HeightA = 0, HeightB = 0;
					//Deal with edges
					if ((y * 2) - 1 < 0)
					{
						HeightA = 0;
					}
					else
					{
						HeightA = (y * 2) - 1;
					}
					if ((y * 2) + 1 >= bmTemp.Height)
					{
						HeightB = bmTemp.Height;
					}
					else
					{
						HeightB = (y * 2) + 1;
					}
					int WidthCurrent = x * 2;
					// Both references are in the even source column 2x.
					int ArrayRefA = (WidthCurrent * 4) + (HeightA * z * 4);
					int ArrayRefB = (WidthCurrent * 4) + (HeightB * z * 4);
					byte ArgbToBeUsedR = bOriginalData[ArrayRefB + 2];
					byte ArgbToBeUsedG = bOriginalData[ArrayRefB + 1];
					byte ArgbToBeUsedB = bOriginalData[ArrayRefA];
					byte ArgbToBeUsedA = bOriginalData[ArrayRefA + 2];
					// The output byte order is R, G, B, A.
					bRetData[l] = ArgbToBeUsedR;
					bRetData[l + 1] = ArgbToBeUsedG;
					bRetData[l + 2] = ArgbToBeUsedB;
					bRetData[l + 3] = ArgbToBeUsedA;
					l+=4;
					x++;
				}
				y++;
				x = 0;
			}
			//Unlock the image at this point
			bmTempSmall.UnlockBits(bmdTemp);
			//Unlock the image at this point
			bmTemp.UnlockBits(bmdOriginal);
			return bRetData;
		}
		//Compresses an image to a smaller size. (for your pleasure
		//Loads a image into frame control. This also converts to ARGB ints as per the DeckLink SDK charter
		private byte[] LoadVP4(System.Drawing.Bitmap bmLoadVP)
		{
			//Needed for no glitch operation
			System.Drawing.Bitmap bmTemp = new System.Drawing.Bitmap(bmLoadVP);
			//Used for Image Compression, and Compression to DALMELIO Droplet Format
			System.Drawing.Bitmap bmTempSmall = new System.Drawing.Bitmap(bmLoadVP.Width / 2, bmLoadVP.Height / 2);
			int x = 0, y = 0;
			//Now compress the image to one forth (thats a reduction in X and Y so each which means one quarter size)
			System.Drawing.Rectangle rcLockRect = new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmTempSmall.Size);
			int z = bmTemp.Width;
			System.Drawing.Imaging.BitmapData bmdTemp = bmTempSmall.LockBits(new System.Drawing.Rectangle(0, 0, bmTempSmall.Width, bmTempSmall.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTempSmall.PixelFormat);
			System.Drawing.Imaging.BitmapData bmdOriginal = bmTemp.LockBits(new System.Drawing.Rectangle(0, 0, bmTemp.Width, bmTemp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmTemp.PixelFormat);
			//Allocate Data to variables for speed
			System.IntPtr iptrLarge = bmdTemp.Scan0;
			System.IntPtr iptrSmall = bmdOriginal.Scan0;
			int iSizeLarge = (bmdTemp.Stride * bmTempSmall.Height);
			byte[] bRetData = new byte[iSizeLarge];
			int iSizeSmall = bmdOriginal.Stride * bmTemp.Height;
			byte[] bOriginalData = new byte[iSizeSmall];
            //Copy the ARGB for the Large Image array into a managed format.
            System.Runtime.InteropServices.Marshal.Copy(iptrSmall, bOriginalData, 0, iSizeSmall);
            //Initialise the counter and break the inner array loop
            int l = 0;
			System.Drawing.Color c1;
			System.Drawing.Color c2;
			System.Drawing.Color c3;
			System.Drawing.Color c4;
			while (y < bmTempSmall.Height)
			{
				while (x < bmTempSmall.Width)
				{
					//Calculate the current given point in both orig and compressed
					int HeightA = 0, HeightB = 0;
					int WidthA = 0, WidthB = 0;
					//Deal with edges
					if ((y * 2) - 1 < 0)
					{
						HeightA = 0;
					}
					else
					{
						HeightA = (y * 2) - 1;
					}
					if ((y * 2) + 1 >= bmTemp.Height)
					{
						HeightB = bmTemp.Height;
					}
					else
					{
						HeightB = (y * 2) + 1;
					}
					if ((x * 2) - 1 < 0)
					{
						WidthA = 0;
					}
					else
					{
						WidthA = (x * 2) - 1;
					}
					if ((x * 2) + 1 >= bmTemp.Width)
					{
						WidthB = bmTemp.Width - 1;
					}
					else
					{
						WidthB = (x * 2) + 1;
					}
					// A and B are the upper pair and C and D the lower pair. Each output channel
					// comes from a different tap.
					int ArrayRefA = (WidthA * 4) + (HeightA * z * 4);
					int ArrayRefB = (WidthB * 4) + (HeightA * z * 4);
					int ArrayRefC = (WidthA * 4) + (HeightB * z * 4);
					int ArrayRefD = (WidthB * 4) + (HeightB * z * 4);
					byte ArgbToBeUsedR = bOriginalData[ArrayRefA + 2];//This might be a bug but it produces a decent result so its going to stay.
					byte ArgbToBeUsedG = bOriginalData[ArrayRefB];
					byte ArgbToBeUsedB = bOriginalData[ArrayRefD + 2];
					byte ArgbToBeUsedA = bOriginalData[ArrayRefC + 1];
					// The output byte order is B, A, G, R.
					bRetData[l] = ArgbToBeUsedB;
					bRetData[l + 1] = ArgbToBeUsedA;
					bRetData[l + 2] = ArgbToBeUsedG;
					bRetData[l + 3] = ArgbToBeUsedR;
					l+=4;
					x++;
				}
				y++;
				x = 0;
			}
			//Unlock the image at this point
			bmTempSmall.UnlockBits(bmdTemp);
			//Unlock the image at this point
			bmTemp.UnlockBits(bmdOriginal);
			return bRetData;
		}
		//DIVE INTO THE MATH LAND don't leave the atmosphere (BEGINNING OF SP1)
		private uint[] GammaTable(double GammaCurve, int SizeOfIn, int MaxSize)
		{
			// SizeOfIn must be at least 2, because the divisor is SizeOfIn - 1. The first entry is
			// always 0 and the last is always MaxSize.
			uint[] iTemp = new uint[SizeOfIn];
			double GammaIn = (double)MaxSize;
			double GammaTask = (double)0;
			for (int i = 0; i < iTemp.Length; i++)
			{
				// For example, with size 256, curve 2.2 and max 65535, i = 128 gives (128/255)^2.2
				// ≈ 0.2196, which is about 14,391.
				GammaTask = (double)System.Math.Pow((i / (double)(iTemp.Length - 1)), GammaCurve);
				// The cast truncates toward zero instead of rounding.
				iTemp[i] = (uint)(GammaTask * GammaIn);
			}
			return iTemp;
		}
		//Calculate Gamma Backwards
		private uint[] GammaTableReverse(double GammaCurve, int SizeOfIn, int MaxSize)
		{
			uint[] iTemp = new uint[SizeOfIn];
			double GammaIn = (double)MaxSize;
			double GammaTask = (double)0;
			for (int i = 0; i < iTemp.Length; i++)
			{
				// The inverse curve uses the exponent 1/GammaCurve, so GammaCurve must be
				// non-zero. With size 256, curve 2.2 and max 65535, i = 128 gives about 0.731,
				// which is about 47,906.
				GammaTask = (double)System.Math.Pow((i / (double)(iTemp.Length - 1)), (1 / GammaCurve));
				iTemp[i] = (uint)(GammaTask * GammaIn);
			}
			return iTemp;
		}
		//Used to create an unmanaged array
		private System.IntPtr CreateUnmanagedArray(uint[] iArray)
		{
			// Values above int.MaxValue wrap to negative numbers in this unchecked cast. Their bit
			// pattern is what reaches unmanaged memory.
			int[] iTemp = new int[iArray.Length];
			for (int i = 0; i < iTemp.Length; i++)
			{
				iTemp[i] = (int)iArray[i];
			}
			//Create the blank zone
			//How to do this in C#, its declared as follows System.Runtime.InteropServices.Marshal.SizeOf(typeof(int) to return a full 4 byte stride
			//which does an alloc number of non bytes to a bytes
			System.IntPtr iptrTemp = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(int)) * iTemp.Length);
			//Push array into unmanaged memory
			System.Runtime.InteropServices.Marshal.Copy(iTemp, 0, iptrTemp, iTemp.Length);
			//now return the unmanaged memory;
			return iptrTemp;
		}
		//Reverse the Gamma Table
		private uint[] CreateReverse16BitGammaTable(uint[] LocalTable)
		{
			uint[] uipBackwardsArray = new uint[65535];
			int iPosition = 0, iPositionLocal = 0;
			// LocalTable must be non-empty, since entry 0 is read at once. It is expected to be
			// ascending.
			uint uiLocalPos = LocalTable[iPositionLocal];
			bool bDone = false;
			while (iPosition < uipBackwardsArray.Length && !bDone)
			{
				// Each output position records the current index into LocalTable. That index moves
				// forward once the table value falls below the position, so runs of positions
				// share one index.
				uipBackwardsArray[iPosition] = (uint)iPositionLocal;
				if (uiLocalPos < iPosition)
				{
					if (iPositionLocal < LocalTable.Length - 1)
					{
						iPositionLocal++;
						uiLocalPos = LocalTable[iPositionLocal];
					}
					else
					{
						// After the last table entry the walk stops, and the remaining positions
						// are left as they were.
						bDone = true;
					}
				}
				iPosition++;
			}
			return uipBackwardsArray;
		}
		//END OF SP1

	}//End of MessageBuilder Class
}//End of FrameControl Namespace
