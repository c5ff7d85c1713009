/*
 * Packs every .amf message in the working directory's messages folder into the pack folder,
 * showing progress in a small dialog. PackMessages lists the messages and Convert starts a
 * one-shot thread-pool timer that runs MessageConvertStreamed, while the form's tConverter timer
 * polls static fields on the UI thread to update labels and progress bars. The worker first calls
 * SyncPackMessages to drop pack files with no source message, then packs only messages whose pack
 * file does not yet exist. In auto mode the dialog starts from Go, hides its buttons, and calls
 * the parent's PackDone and closes once every file has been processed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using FileInterface;
using FrameControl;

using Transitions;

namespace E_ClientCS
{
	public partial class Pack : System.Windows.Forms.Form
	{
		/// <summary>
		/// Static state is written by the worker thread and read by tConverter_Tick; nothing in the
		/// constructor resets the timing totals or iFramesLoaded, so the averages cover every frame
		/// packed since the class was loaded.
		/// </summary>
		static string sWorkingDirectory;

		static SignConfig scSign;
		static MessageBuilder mbMessage;
		System.Threading.Timer tMessageConverter;

		static string[] sMessages;

		static int iTotalFiles;
		static int iTotalFrameNumber;
		static int iFileBeingProccessed;
		static int iFrameBeingProccessed;

		static string sMessageBeingConverted;
		static bool bAuto;

		ServerUpdate suParent;

		static int iCurrentFramePercentDone;
		static bool bStopPack;
		static ulong ulFrameLoad;
		static ulong ulFramepack;
		static ulong ulFrameLoadTotal;
		static ulong ulFramepackTotal;
		static ulong ulFrameTotal;
		static ulong ulFrame;
		static DateTime dtFrame;
		static DateTime dtTotalTime;
		static int iFramesLoaded;



		/// <summary>
		/// In auto mode the Start and Cancel buttons are hidden, so packing can begin only through
		/// Go and ends only by running to completion.
		/// </summary>
		public Pack( string sNewWorkingDirectory, SignConfig scNewSign, bool bNewAuto, ServerUpdate suNewParent )
		{
			InitializeComponent();

            bStopPack = false;
			bAuto = bNewAuto;
			iFileBeingProccessed = 0;

			if( bAuto )
			{
				btnCancel.Visible = false;
				btnStart.Visible = false;
			}

			sWorkingDirectory = sNewWorkingDirectory;
			scSign = scNewSign;
			sMessageBeingConverted = "none";
			bAuto = bNewAuto;

			suParent = suNewParent;
		} //end of constructor

		/// <summary>
		/// In manual mode this does nothing, and packing waits for the Start button.
		/// </summary>
		public void Go( )
		{
			if( bAuto )
				PackMessages();
		} //end of function Go

		/// <summary>
		/// Disposing the timer does not stop a callback that is already running; that callback
		/// stops only when it reaches a bStopPack check, which deletes its half-written pack and
		/// temp files.
		/// </summary>
		private void btnCancel_Click( object sender, EventArgs e )
		{
            if (tMessageConverter != null)
                tMessageConverter.Dispose();

            bStopPack = true;
            this.Close();
		} // end of function btnCancel_Click

		/// <summary>
		/// Output for each message is built in two streams: frames go to a temp_ file while the
		/// header and font tables go to the pack file, and the temp content is then appended after
		/// them.
		/// </summary>
		static void MessageConvertStreamed( object state )
		{
			SyncPackMessages();

			int iWidth = scSign.GetWith();
			int iHeight = scSign.GetHeight();

			Stream streamIn = null;
			FrameEdit feCanvas = new FrameEdit( iWidth, iHeight, scSign.IsVP() );

			// The index only advances inside the branches, on open failure, on success, or when a
			// pack file already exists, so every path moves to the next message.
			for( int i = 0; ( sMessages != null ) && ( i < sMessages.Length ); )
			{
				int iFrameCount = 0;
				int iActualFrameCount = 0;
				bool bMultiframe = false;

				// A message whose same-named file is already in the pack folder is skipped; the
				// Re-Pack checkbox clears that folder first so everything is rebuilt.
				if( !File.Exists( sWorkingDirectory + "\\pack\\" + sMessages[i].Substring( sMessages[i].LastIndexOf( "\\" ) + 1 ) ) )
				{
					try
					{
						//Load message
						streamIn = File.Open( sMessages[i], FileMode.Open, FileAccess.Read, FileShare.Read );
						sMessageBeingConverted = sMessages[ i ].Substring( sMessages[i].LastIndexOf("\\") + 1 );
					}
					catch( System.Exception )
					{
						// An unreadable message is skipped; streamIn stays null so none of the
						// packing below runs for it.
						i++;
						streamIn = null;
					}

					if( streamIn != null )
					{
						if( mbMessage != null )
						{
							mbMessage.dispose();
							mbMessage = null;
						}

						if( feCanvas != null )
						{
							feCanvas.Dispose();
							feCanvas = null;
						}

						feCanvas = new FrameEdit( iWidth, iHeight, scSign.IsVP() );

						Bitmap bmCanvas = new Bitmap( iWidth,iHeight );

						mbMessage = new MessageBuilder( streamIn, feCanvas, iWidth, iHeight, scSign.IsVP() );

						// Element 3 of the header result is taken as the frame count; with 0, the
						// frame loop below never runs and the header is saved with zero frames.
						iFrameCount = mbMessage.LoadHeaderV2()[3];
						mbMessage.LoadFontTables();

						FrameEdit feLoad = new FrameEdit( iWidth, iHeight, scSign.IsVP() );
						// The first frame goes into feLoad, and its result decides whether any
						// frames are packed at all.
						bMultiframe = mbMessage.LoadArbitraryFrame( feLoad, true, 0 );

						//make a backup of message
						Stream outFilePack = File.Open( sWorkingDirectory + "\\pack\\" + sMessages[ i ].Substring( sMessages[ i ].LastIndexOf( "\\" ) + 1 ), FileMode.Create, FileAccess.ReadWrite, FileShare.Read );
						Stream outFile = File.Open( sWorkingDirectory + "\\temp_" + sMessages[ i ].Substring( sMessages[ i ].LastIndexOf( "\\" ) + 1 ), FileMode.Create, FileAccess.ReadWrite, FileShare.Read );
						
						TagReader trOut = new TagReader( outFilePack );
						TagReader trOutTemp = new TagReader( outFile );

						int iFramesPacked = 0;

						Bitmap bmFlat = null;

						if( bMultiframe )
						{
							iActualFrameCount = 0;
							
							int zOrderCount = 0;
							int lastdisp = 0;

							// Cancellation is checked once per message before its frames are
							// written; on stop the partial outputs are deleted and the whole
							// worker returns.
							if( bStopPack )
							{
								mbMessage.dispose();

								outFilePack.Close();
								outFile.Close();
								outFile.Dispose();
								outFilePack.Dispose();
								try
								{
									File.Delete( sWorkingDirectory + "\\pack\\" + sMessages[ i ].Substring( sMessages[ i ].LastIndexOf( "\\" ) + 1 ) );
									File.Delete( sWorkingDirectory + "\\temp_" + sMessages[ i ].Substring( sMessages[ i ].LastIndexOf( "\\" ) + 1 ) );
								}
								catch( System.Exception )
								{
								}

								return;
							}

							dtFrame = DateTime.Now;
							// Frames are packed until the header's count is reached or
							// LoadNextFrameV3 reports no further frame.
							while ( (iFrameCount > iActualFrameCount) && bMultiframe )
							{
								//Get current transition object
								Transitions.Transition eTransition = feLoad.GetTransition();

								//if this is a transition, we need to force the transition into the frameedit
								if( eTransition != null )
								{
									if( bmFlat == null )
										bmFlat = new Bitmap( scSign.GetWith(), scSign.GetHeight() );

									feCanvas.SetTransition( eTransition );
								}

								//get flattened frame
								bmFlat = feLoad.GetFlattenedImageNoScaleNoLiveText( scSign.IsVP() );

								DateTime packStart, packEnd;
								if( eTransition != null )
								{
									//if we have a transition, need to fill screen with a black frame first
									Bitmap bmBlack = new Bitmap( scSign.GetWith(), scSign.GetHeight() );
									Graphics graphicsBlack = Graphics.FromImage( bmBlack );
									SolidBrush brushBlack = new SolidBrush ( System.Drawing.Color.Black );
									graphicsBlack.FillRectangle( brushBlack, 0, 0, scSign.GetWith(), scSign.GetHeight() );
									graphicsBlack.Dispose();
									brushBlack.Dispose();

									bool frameLoaded = true;
									frameLoaded = false;
									
									while ( frameLoaded )
									{
										if( bStopPack )
										{
											mbMessage.dispose();

											outFilePack.Close();
											outFile.Close();
											outFile.Dispose();
											outFilePack.Dispose();
											try
											{
												File.Delete( sWorkingDirectory + "\\pack\\" + sMessages[ i ].Substring( sMessages[ i ].LastIndexOf( "\\" ) + 1 ) );
												File.Delete( sWorkingDirectory + "\\temp_" + sMessages[ i ].Substring( sMessages[ i ].LastIndexOf( "\\" ) + 1 ) );
											}
											catch( System.Exception )
											{
											}

											return;
										}

										FrameEdit feTransitionSave = new FrameEdit( scSign.GetWith(), scSign.GetHeight(), scSign.IsVP() );
										feTransitionSave.AddLayer( new Bitmap( bmBlack ), "Background" );
										feTransitionSave.AddLayer( eTransition.GetFrame(), "Transition Layer" );

										feTransitionSave.SetFrameHoldTime( 33 );
										mbMessage.SaveFrameVPMerged2( feTransitionSave, zOrderCount, trOutTemp, true, scSign.IsVP() );
										
										zOrderCount ++;
										feTransitionSave.Dispose();
										iFramesPacked++;
										frameLoaded = false;

										lastdisp++;

										// Gives the share of transition frames written so far,
										// capped at 100; with 30 transition frames and lastdisp 12
										// it is 40.
										int iPercentDone = (int)((double)lastdisp / (double)eTransition.GetFrameCount() * 100.0);
										if( iPercentDone > 100)
											iPercentDone = 100;

										iCurrentFramePercentDone = iPercentDone;
									}
								}

								//save real frame
								packStart = DateTime.Now;

								bool frameLoaded2 = true;

								feLoad.ResetScrollingOnAllLayers();

								// SaveFrameVPSingleLayer is called until it returns false; each
								// call gets the next zOrderCount and counts one packed frame
								// toward the header total.
								while( frameLoaded2 )
								{
									frameLoaded2 = mbMessage.SaveFrameVPSingleLayer( feLoad, zOrderCount++, trOutTemp, false, scSign.IsVP() );
									iFramesPacked++;
								}

								// iFramesLoaded is incremented before the averages below divide by
								// it, so the divisor is at least 1.
								iFramesLoaded++;
								packEnd = DateTime.Now;
								ulFramepackTotal += (ulong)(packEnd - packStart).TotalMilliseconds;
								// Running average in milliseconds: a total of 900 over 3 frames
								// gives 300, shown in lblPack.
								ulFramepack = ulFramepackTotal / (ulong)iFramesLoaded;

								//Delete frame edit and redefine
								feLoad = new FrameEdit( iWidth, iHeight, scSign.IsVP() );

								//Load next frame
								iCurrentFramePercentDone = 0;
								lastdisp = 0;
								DateTime loadStart = DateTime.Now;
								// A fresh FrameEdit receives the next frame; the frame index
								// passed is one past the frames already handled.
								bMultiframe = mbMessage.LoadNextFrameV3( feLoad, true, iActualFrameCount + 1 );
								DateTime loadEnd = DateTime.Now;
								ulFrameLoadTotal += (ulong)(loadEnd - loadStart).TotalMilliseconds;
								ulFrameLoad = ulFrameLoadTotal / (ulong)iFramesLoaded;
								iActualFrameCount++;

								ulFrameTotal += (ulong)(DateTime.Now - dtFrame).TotalMilliseconds;
								ulFrame = ulFrameTotal / (ulong)iFramesLoaded;

								dtFrame = DateTime.Now;
							}
						}

						// The header takes the count of frames actually written, which can differ
						// from the header count read at load time.
						mbMessage.SaveHeader( trOut, iFramesPacked );
                        
						mbMessage.SaveFontTablesCached( trOut );

						//add new frames to backup copy
						outFile.Position = 0;
						byte[] bBuffer = new byte[ 20000 ];
						long lCount = 0;

						// Copies the temp frames after the header in 20000-byte chunks; a
						// 45000-byte temp file is copied as 20000, 20000 and 5000.
						while( lCount < outFile.Length )
						{
							int sizeWritten = outFile.Read( bBuffer, 0, bBuffer.Length);
							outFilePack.Write( bBuffer, 0, sizeWritten );
							lCount += sizeWritten;
						}
						outFile.Close();
						outFilePack.Close();
						streamIn.Close();
						bmCanvas.Dispose();
						bmCanvas = null;
						i++;
					}
				} // end of big IF
				else
				{
					i++;
				}
				// Publishes progress for the UI timer; after the last message this equals
				// sMessages.Length, which tConverter_Tick treats as completion.
				iFileBeingProccessed = i;
			} // end of FOR loop
		} // end of function MessageConvertStreamed

		/// <summary>
		/// Starts the worker only while the UI timer is off, so a second call during polling is
		/// ignored; due time 0 and period -1 make the callback run once, at once.
		/// </summary>
		void Convert( )
		{
			if( tMessageConverter != null )
				tMessageConverter.Dispose();

			if( !tConverter.Enabled )
			{
				tMessageConverter = new System.Threading.Timer( new System.Threading.TimerCallback( MessageConvertStreamed ) );
				tMessageConverter.Change( 0,-1 );
				this.tConverter.Enabled = true;
			}
		} // end of function Convert

		/// <summary>
		/// The button text doubles as state: "Start" begins packing, "Done" closes, and while
		/// packing the button is disabled.
		/// </summary>
		private void btnStart_Click( object sender, EventArgs e )
		{
			iFileBeingProccessed = 0;

			dtTotalTime = DateTime.Now;

			if( btnStart.Text.Equals("Start") )
			{
				btnStart.Text = "Packing";
				btnStart.Enabled = false;
				if( cbRePack.Checked )
					DeletePackedMessages();

				PackMessages();
			}
			else if( btnStart.Text.Equals( "Done" ) )
			{
				Close();
			}
		} // end of function btnStart_Click

		/// <summary>
		/// Clears from the pack list each name that matches a source message (case-sensitive
		/// compare), then deletes what is left; with messages a.amf, b.amf and packs a.amf, c.amf,
		/// only c.amf is deleted.
		/// </summary>
		static void SyncPackMessages()
		{
			string[] sPacks = Directory.GetFiles( sWorkingDirectory + "\\pack", "*.amf" );
			string[] sOrigs = Directory.GetFiles( sWorkingDirectory + "\\messages", "*.amf" );

			int i = 0;
			bool bFound = false;

			if( ( sPacks != null ) && ( sPacks.Length > 0 ) )
			{
				while( ( sOrigs != null ) && ( sOrigs.Length > 0 ) && ( i < sOrigs.Length ) )
				{
					for( int j = 0; ( j < sPacks.Length ) && ( !bFound ); j ++ )
					{
						string sOrigFile = sOrigs[ i ].Substring( sOrigs[ i ].LastIndexOf( "\\" )  + 1);
						string sPackFile = sPacks[ j ].Substring( sPacks[ j ].LastIndexOf( "\\" ) + 1 );

						if( sOrigFile.Equals( sPackFile ) )
						{
							// Matched entries are blanked rather than removed; File.Exists on the
							// empty string is false, so the delete loop skips them.
							sPacks[ j ] = "";
							bFound = true;
						}
					}

					bFound = false;
					i++;
				}
			}

			if( ( sPacks != null ) && ( sPacks.Length > 0 ) )
			{
				i = 0;
				while( i < sPacks.Length )
				{
					try
					{
						if( File.Exists( sPacks[ i ] ) )
							File.Delete( sPacks[ i ] );

					}
					catch( System.Exception )
					{
					}
					i++;
				} // end of while
			} // end of big IF
		} // end of SyncPackMessages

		/// <summary>
		/// Delete failures are ignored, so a locked pack file survives and its message is then
		/// skipped as already packed.
		/// </summary>
		void DeletePackedMessages()
		{
			string[] sFiles = Directory.GetFiles( sWorkingDirectory + "\\pack", "*.amf" );

			for( int i = 0; ( sFiles != null ) && ( i < sFiles.Length ); i++ )
			{
				try
				{
					File.Delete( sFiles[ i ] );
				}
				catch
				{
				}
			}
		} // end of function DeletePackedMessages

		void PackMessages()
		{
			// sMessages is static and is read by the worker thread started through Convert.
			sMessages = Directory.GetFiles( sWorkingDirectory + "\\messages", "*.amf" );

			if( ( sMessages != null ) && ( sMessages.Length > 0 ) )
			{
				pbAllFiles.Maximum = sMessages.Length;
				iTotalFiles = sMessages.Length;
				Convert( );

			}
			else
			{
				// With no messages the total bar is shown full (5 of 5) and the run is finished at
				// once.
				pbAllFiles.Maximum = 5;
				pbAllFiles.Value = 5;
				btnStart.Text = "Done";
				btnStart.Enabled = true;

				if( bAuto )
				{
					suParent.PackDone();
					Close();
				}
			}
		} // end of function PackMessages

		/// <summary>
		/// Runs on the UI thread; exceptions from the message object are swallowed so one failed
		/// poll does not stop later ticks.
		/// </summary>
		private void tConverter_Tick( object sender, EventArgs e )
		{
			try
			{
				if( mbMessage != null )
				{
					lock( mbMessage )
					{
						lblFile.Text = sMessageBeingConverted;
						int i = mbMessage.GetHeaderFrameNumber();
						if( i > 0 )
						{
							// The per-file bar uses 100 units per frame; with 4 frames the maximum
							// is 400, and frame 2 at 30% gives 230.
							pbCurrentFile.Maximum = i * 100;
						}
						else
						{
							pbCurrentFile.Maximum = 1000;
						}

						i = mbMessage.GetFrameNumber();

						if( i > -1 )
						{
							// If frame progress exceeds the maximum, the maximum is raised instead
							// of setting a value above it.
							if( pbCurrentFile.Maximum >= ( ( i * 100 ) + iCurrentFramePercentDone ) )
								pbCurrentFile.Value = ( ( i * 100 ) + iCurrentFramePercentDone );
							else
								pbCurrentFile.Maximum = ( ( i * 100 ) + iCurrentFramePercentDone );
						}
						else
						{
							pbCurrentFile.Value = 0;
						}
					} // end of lock
				} // end of big IF
			}
			catch( System.Exception )
			{
			}

			if( iFileBeingProccessed <= pbAllFiles.Maximum )
				pbAllFiles.Value = iFileBeingProccessed;

			lblLoad.Text = ulFrameLoad.ToString();
			lblPack.Text = ulFramepack.ToString();
			lblTotal.Text = ulFrame.ToString();
			lblElapsedTime.Text = ( DateTime.Now - dtTotalTime ).ToString();

			// Completion requires a listed message set; in auto mode it signals the parent and
			// closes the dialog.
			if( ( sMessages != null ) && iFileBeingProccessed == iTotalFiles )
			{
				btnStart.Text = "Done";
				btnStart.Enabled = true;

				if( bAuto )
				{
					suParent.PackDone();
					Close();
				}
			}
		} // end of function tConverter_Tick
	} // end of Pack
} // end of namespace E_ClientCS
