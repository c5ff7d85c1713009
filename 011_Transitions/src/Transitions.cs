/*
 * Renders step-by-step image transitions between a previous and a next bitmap with GDI+.
 * Transition is the entry point: CreateTransition picks a BaseTransition subclass by display name
 * and keeps the three integer parameters. Callers then call CalculateNextFrame with both bitmaps
 * and read each composed image through GetFrame; CalculateNextFrame returns false once the effect
 * has finished. Radar, Fade, Slide and Zoom track progress in their own counters plus the
 * inherited bmWaiting and bDone, and rebuild bmWaiting from fresh copies of the inputs on every
 * call. GetParameters describes, through TransitionParameter, the numeric range or label list each
 * transition's parameters accept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Transitions {
	/// <summary>
	/// The control kind of a TransitionParameter: a slider over Min..Max, or a list of labels.
	/// </summary>
	public enum ControlDisplay {
		Increments = 0,
		List = 1
	}

	/// <summary>
	/// Read-only description of one transition parameter, built only by Transition.GetParameters
	/// and exposed through accessor methods rather than properties.
	/// </summary>
	public class TransitionParameter {
		private int min;
		private int max;
		private int type;
		private string description;
		private string[] list;

		/// <summary>
		/// Type holds a ControlDisplay value cast to int; List carries the labels for
		/// ControlDisplay.List entries and is null for slider entries, where Min and Max bound the
		/// value.
		/// </summary>
		public TransitionParameter( int Type, int Min, int Max, string Description, string[] List ) {
			min = Min;
			max = Max;
			description = Description;
			type = Type;
			list = List;
		}

		public int Type() { return type; }
		public int Min() { return min; }
		public int Max() { return max; }
		public string Description() { return description; }
		public string[] List() { return list; }
	}

	/// <summary>
	/// Sweeps a pie-shaped sector textured with the next frame around the frame centre, growing the
	/// sector on each call until a full turn has passed, then holds for a few extra calls before
	/// showing the plain next frame.
	/// </summary>
	class Radar : BaseTransition {
		bool bSuccess;
		bool bFullTurn;
		int iSpeed;
		/// <summary>
		/// iTheta is the sweep, in degrees, that must be reached before the finish countdown can
		/// begin; iThetaHalf is the start angle handed to FillPie.
		/// </summary>
		int iTheta;
		int iThetaHalf;
		int iExtraFrames;
		int iTail;
		/// <summary>
		/// Sweep angle, in degrees, that has accumulated across all previous calls.
		/// </summary>
		double dTheta;
		int dRadius;
		int iMoveAmount;
		/// <summary>
		/// Degrees added to the sweep per pie drawn, taken from the tail-length setting.
		/// </summary>
		double dTailLength;

		/// <summary>
		/// Speed and length are clamped to 1..5 so the tail switch below and the GetFrameCount
		/// table always find a case.
		/// </summary>
		public Radar( Size FrameSize, int getSpeed, int length, int getDegree ) {
			if( length < 1 ) length = 1;
			if( length > 5 ) length = 5;

			if( getSpeed < 1 ) getSpeed = 1;
			if( getSpeed > 5 ) getSpeed = 5;

			bSuccess = true;

			// Turns the requested angle into a sweep target, e.g. 0 gives 360 and 90 gives 270.
			iTheta = Math.Abs(getDegree - 360);
			dTheta = 0;
			iThetaHalf = iTheta;

			dRadius = FrameSize.Height + FrameSize.Width;
			iSpeed = getSpeed;
			iExtraFrames = 0;
			bFullTurn = false;

			iTail = length;
			// Length 3 maps to a larger step than length 4, so the tail steps do not rise in the
			// same order as the setting.
			switch( length ) {
				case 1: dTailLength = 0.5; break;
				case 2: dTailLength = 0.8; break;
				case 3: dTailLength = 1.2; break;
				case 4: dTailLength = 1.0; break;
				case 5: dTailLength = 2.0; break;
			}
			// Number of pies drawn per call. Because each pie widens the sweep by dTailLength,
			// dividing by dTailLength keeps the degrees gained per call roughly the same for every
			// tail setting, and adding 0.9 before truncation rounds any fraction of at least 0.1
			// up.
			iMoveAmount = (int)((360.0 - dTailLength * 100) * (getSpeed * RATIO) / dTailLength + 0.9);
			bDone = false;
		}

		/// <summary>
		/// Works on private copies of both inputs, so the caller's bitmaps are never drawn on, and
		/// disposes them before returning. Returns false without drawing once bDone is set.
		/// </summary>
		public override bool CalculateNextFrame( Bitmap NextFrame, Bitmap PrevFrame ) {
			Bitmap bmNextFrame = new Bitmap( NextFrame );
			Bitmap bmPrevFrame = new Bitmap( PrevFrame );
			Bitmap bmNextFrameCopy = new Bitmap( NextFrame );
			bSuccess = false;
			
			if( !bDone ) {
				if( bmWaiting != null ) {
					bmWaiting.Dispose();
					bmWaiting = null;
				}
				
				// Starts each frame from the previous image, so only sectors drawn in this call
				// show the next frame.
				bmWaiting = new Bitmap( bmNextFrame.Width, bmNextFrame.Height );

				Graphics grWaiting = Graphics.FromImage( bmWaiting );
				grWaiting.DrawImage( bmPrevFrame, 0, 0 );

				// The brush tiles the next frame from the origin, so every filled sector reveals
				// the next frame's pixels in their own positions.
				TextureBrush tbRadarClock = new TextureBrush( bmNextFrame );
				Pen penRadarClock = new Pen( tbRadarClock, 10 );

				double dPosTheta = dTheta;
				// Draws pies of growing sweep from dTheta onward, one dTailLength step apart. Once
				// the sweep reaches 360 degrees, each further pie also turns the start angle by
				// 180.
				for( int i = 0; i < iMoveAmount; ++i ) {
					if( dPosTheta >= 360 ) {
						bFullTurn = true;
						iThetaHalf += 180;
					}

					// The bounding rectangle is twice the frame size and centred on the frame, so
					// the pie's arc lies outside the frame and the sector reaches every corner.
					grWaiting.FillPie( tbRadarClock, (int)(-bmNextFrame.Width * 0.5), (int)(-bmNextFrame.Height * 0.5),
							bmNextFrame.Width * 2, bmNextFrame.Height * 2, (float)iThetaHalf, (float)dPosTheta );

					dPosTheta += dTailLength;
				}

				// Carries the sweep forward so the next call continues where this loop stopped.
				dTheta += iMoveAmount * dTailLength;

				// Counts finishing calls only after the sweep target is reached and a full turn
				// has happened. With tail length 1 (dTailLength 0.5) the limit is (int)3.33 +
				// (int)1.25 = 4 extra calls.
				if( dTheta >= iTheta && bFullTurn ) {
					iExtraFrames++;
					if( iExtraFrames >= (int)(dTailLength * 20 / 3) + (int)(dTailLength * 2.5) ) {
						bDone = true;

						grWaiting.Dispose();
						grWaiting = null;

						if( bmWaiting != null ) {
							bmWaiting.Dispose();
							bmWaiting = null;
						}
						// On the finishing call the output becomes an unmodified copy of the next
						// frame.
						bmWaiting = new Bitmap( bmNextFrameCopy );
					}
				}

				bmPrevFrame.Dispose();
				bmPrevFrame = new Bitmap( bmWaiting );

				penRadarClock.Dispose();
				tbRadarClock.Dispose();
				if( grWaiting != null ) {
					grWaiting.Dispose();
					grWaiting = null;
				}

				bSuccess = true;
			}

			if( bmNextFrame != null ) bmNextFrame.Dispose();
			if( bmPrevFrame != null ) bmPrevFrame.Dispose();
			if( bmNextFrameCopy != null ) bmNextFrameCopy.Dispose();

			return bSuccess;
		}

		public override Bitmap GetFrame() {
			return new Bitmap( bmWaiting );
		}

		/// <summary>
		/// Fixed frame counts for each speed and tail pair. Because the constructor clamps both
		/// values to 1..5, a case always matches and 0 is never returned.
		/// </summary>
		public override int GetFrameCount() {
			int iCount = 0;
			switch( iSpeed ) {
				case 1: 
					switch( iTail ) {
						case 1: iCount = 106; break;
						case 2: iCount = 119; break;
						case 3: iCount = 111; break;
						case 4: iCount = 128; break;
						case 5: iCount = 198; break;
					}
					break;
				case 2:
					switch( iTail ) {
						case 1: iCount = 55; break;
						case 2: iCount = 63; break;
						case 3: iCount = 71; break;
						case 4: iCount = 68; break;
						case 5: iCount = 108; break;
					}
					break;
				case 3:
					switch( iTail ) {
						case 1: iCount = 38; break;
						case 2: iCount = 44; break;
						case 3: iCount = 54; break;
						case 4: iCount = 48; break;
						case 5: iCount = 78; break;
					}
					break;
				case 4:
					switch( iTail ) {
						case 1: iCount = 29; break;
						case 2: iCount = 35; break;
						case 3: iCount = 44; break;
						case 4: iCount = 38; break;
						case 5: iCount = 63; break;
					}
					break;
				case 5:
					switch( iTail ) {
						case 1: iCount = 25; break;
						case 2: iCount = 29; break;
						case 3: iCount = 38; break;
						case 4: iCount = 32; break;
						case 5: iCount = 54; break;
					}
					break;
			}
			return iCount;
		}

		public override void dispose() {
			if( bmWaiting != null ) bmWaiting.Dispose();
		}
	}

	/// <summary>
	/// Cross-fades by drawing the next frame over the previous one with an alpha that grows on
	/// every call.
	/// </summary>
	class Fade : BaseTransition {
		Bitmap bmWaitingF;
		int iSpeed;
		int iIteration;
		double dMoveAmount;
		bool bLastFrame;

		/// <summary>
		/// Speed is not clamped, so GetFrameCount returns 0 for values outside 1..5.
		/// </summary>
		public Fade( int getSpeed ) {
			iIteration = 0;
			iSpeed = getSpeed;
			dMoveAmount = iSpeed * RATIO;
			bLastFrame = false;
		}

		/// <summary>
		/// Like the other effects, draws onto copies of the inputs and returns false once bDone has
		/// been set by an earlier call.
		/// </summary>
		public override bool CalculateNextFrame( Bitmap NextFrame, Bitmap PrevFrame ) {
			Bitmap bmNextFrame = new Bitmap( NextFrame );
			Bitmap bmPrevFrame = new Bitmap( PrevFrame );
			bool bSuccess = false;

			if( !bDone ) {
				if( bmWaiting != null ) {
					bmWaiting.Dispose();
					bmWaiting = null;
				}
				if( bmWaitingF != null ) {
					bmWaitingF.Dispose();
					bmWaitingF = null;
				}
				// bmWaiting starts as the previous frame and bmWaitingF holds the next frame that
				// is blended over it.
				bmWaiting = new Bitmap( bmPrevFrame );
				bmWaitingF = new Bitmap( bmNextFrame );

				// A new ColorMatrix is the identity, so setting only Matrix33 scales the alpha
				// channel and leaves the colours unchanged.
				ColorMatrix matrixItem = new ColorMatrix();
				ImageAttributes imageAtt = new ImageAttributes();

				// Opacity is 0.05 on the first call, grows by dMoveAmount per call and is capped
				// at 1.
				double dMatrix33 = (float)(dMoveAmount * iIteration + 0.05);
				if( dMatrix33 > 1 ) {
					dMatrix33 = 1;
				}
				matrixItem.Matrix33 = (float)dMatrix33;
				imageAtt.SetColorMatrix( matrixItem );

				Graphics g = Graphics.FromImage( bmWaiting );
				g.DrawImage( bmWaitingF, new Rectangle( 0, 0, bmWaitingF.Width, bmWaitingF.Height ),
					0, 0, bmWaitingF.Width, bmWaitingF.Height, GraphicsUnit.Pixel, imageAtt );

				imageAtt.Dispose();
				g.Dispose();

				iIteration++;
				// The check runs after the increment, so the call that reaches full opacity also
				// sets bLastFrame below.
				if( iIteration * dMoveAmount > 1 ) {
					bDone = true;
					bLastFrame = true;
				}
				bSuccess = true;
			}
			
			// On the finishing call the blend is replaced by an exact copy of the next frame, so
			// the final image carries no blending error.
			if( bLastFrame ) {
				if( bmWaiting != null ) {
					bmWaiting.Dispose();
					bmWaiting = null;
				}
				bmWaiting = new Bitmap( bmNextFrame );
				bLastFrame = false;

				bSuccess = true;
			}

			if( bmNextFrame != null ) bmNextFrame.Dispose();
			if( bmPrevFrame != null ) bmPrevFrame.Dispose();

			return bSuccess;
		}

		public override Bitmap GetFrame() {
			return new Bitmap( bmWaiting );
		}

		/// <summary>
		/// Fixed frame counts per speed; any other speed yields 0.
		/// </summary>
		public override int GetFrameCount() {
			int iCount = 0;
			switch( iSpeed ) {
				case 1: 
					iCount = 92;
					break;
				case 2:
					iCount = 46;
					break;
				case 3:
					iCount = 31;
					break;
				case 4:
					iCount = 23;
					break;
				case 5:
					iCount = 19;
					break;
			}
			return iCount;
		}
		
		public override void dispose() {
			if( bmWaiting != null ) bmWaiting.Dispose();
			if( bmWaitingF != null ) bmWaitingF.Dispose();
		}
	}

	/// <summary>
	/// Moves the next frame in from one edge over the previous frame, a fixed step per call, until
	/// it covers the frame.
	/// </summary>
	class Slide : BaseTransition {
		int iIteration;
		int iSpeed;
		int iControl;
		float dhMoveAmount;
		float dvMoveAmount;
		int iFrameCount;

		public Slide() {
		}

		/// <summary>
		/// The step per call is the frame size times iSpeed × 0.01098. iIteration starts at 1 and
		/// is incremented before each draw, so the first drawn offset already uses step 2.
		/// </summary>
		public Slide( Size FrameSize, int getSpeed, int getControl ) {
			iSpeed = getSpeed;
			iControl = getControl;
			iIteration = 1;
			// For a width of 1000 at speed 1 the step is 10.98 pixels; completion needs 10.98 × i
			// ≥ 1000, reached at i = 92, so iterations 2..92 take 91 calls, the count
			// GetFrameCount gives for speed 1.
			dhMoveAmount = FrameSize.Width * (iSpeed * 0.01098f);
			dvMoveAmount = FrameSize.Height * (iSpeed * 0.01098f);
		}

		/// <summary>
		/// iControl selects the edge, from 0 to 3. Any other value draws nothing over the previous
		/// frame and never sets bDone.
		/// </summary>
		public override bool CalculateNextFrame( Bitmap NextFrame, Bitmap PrevFrame ) {
			Bitmap bmNextFrame = new Bitmap( NextFrame );
			Bitmap bmPrevFrame = new Bitmap( PrevFrame );
			bool bSuccess = false;
			
			if( !bDone ) {
				if( bmWaiting != null ) {
					bmWaiting.Dispose();
				}
				bmWaiting = new Bitmap( bmPrevFrame );
				Graphics g = Graphics.FromImage( bmWaiting );

				//Slide Left
				if( iControl == 0 ) {
					// x = i × step − width is negative and rises to 0, so the next frame enters
					// from the left edge moving right.
					iIteration++;
					if( iIteration * dhMoveAmount - bmNextFrame.Width >= 0 ) {
						bDone = true;
						g.DrawImage( bmNextFrame, 0, 0 );
					} else {
						g.DrawImage( bmNextFrame, iIteration * dhMoveAmount - bmNextFrame.Width, 0 );
					}
				}

				//Slide Up
				if( iControl == 1 ) {
					iIteration++;
					// y = height − i × step begins below the frame and falls to 0, so the image
					// rises from the bottom edge.
					if( bmNextFrame.Height - iIteration * dvMoveAmount <= 0 ) {
						bDone = true;
						g.DrawImage( bmNextFrame, 0, 0 );
					} else {
						g.DrawImage( bmNextFrame, 0, bmNextFrame.Height - iIteration * dvMoveAmount );
					}
				}

				//Slide Right
				if( iControl == 2 ) {
					// x = width − i × step begins at the right edge and falls to 0, so the image
					// moves left.
					iIteration++;
					if( bmNextFrame.Width - iIteration * dhMoveAmount <= 0 ) {
						bDone = true;
						g.DrawImage( bmNextFrame, 0, 0 );
					} else {
						g.DrawImage( bmNextFrame, bmNextFrame.Width - iIteration * dhMoveAmount, 0 );
					}
				}

				//Slide Down
				if( iControl == 3 ) {
					iIteration++;
					// y = i × step − height rises from above the frame to 0, so the image drops in
					// from the top.
					if( iIteration * dvMoveAmount - bmNextFrame.Height >= 0 ) {
						bDone = true;
						g.DrawImage( bmNextFrame, 0, 0 );
					} else {
						g.DrawImage( bmNextFrame, 0, iIteration * dvMoveAmount - bmNextFrame.Height );
					}
				}

				g.Dispose();
				bSuccess = true;
			}
			
			if( bmNextFrame != null ) bmNextFrame.Dispose();
			if( bmPrevFrame != null ) bmPrevFrame.Dispose();

			return bSuccess;
		}

		public override Bitmap GetFrame() {
			return new Bitmap( bmWaiting );
		}

		/// <summary>
		/// Fixed counts per speed, matching the traced step counts; speeds outside 1..5 give 0.
		/// </summary>
		public override int GetFrameCount() {
			int iCount = 0;
			switch( iSpeed ) {
				case 1: 
					iCount = 91;
					break;
				case 2:
					iCount = 45;
					break;
				case 3:
					iCount = 30;
					break;
				case 4:
					iCount = 22;
					break;
				case 5:
					iCount = 18;
					break;
			}
			return iCount;
		}

		public override void dispose() {
			if( bmWaiting != null ) {
				bmWaiting.Dispose();
				bmWaiting = null;
			}
		}
	}

	/// <summary>
	/// Facade that owns one BaseTransition at a time and forwards frame calls to it.
	/// CreateTransition must run before GetFrame or GetFrameCount, because both dereference
	/// transition without a null check.
	/// </summary>
	public class Transition {

		private const int NUM = 14;
		private const int NUMD = 0;
		private string type;
		private BaseTransition transition;
		private int[] parameters;
		private bool bDebug;

		public Transition() {
			bDebug = false;
		}

		public Transition(bool DebugModeOn) {
			bDebug = DebugModeOn;
		}

		/// <summary>
		/// Builds a new array on each call, so callers may change the returned array freely.
		/// </summary>
		public string[] GetTransitionList() {
			string[] strList = {
				"None",
				"Bars",
				"Blur",
				"Building Blocks",
				"Circles",
				"Fade In",
				"Radar Sweep",
				"Rain",
				"Shatter",
				"Slide In",
				"Spin",
				"Window Blinds",
				"Zoom In"
			};
			return strList;
		}

		/// <summary>
		/// Picks the effect by exact, case-sensitive name match and passes on only as many of the
		/// three parameters as that constructor takes. Parameters are stored before the match, so
		/// an unknown name still overwrites them before the exception.
		/// </summary>
		public void CreateTransition( string TransitionType, Size FrameSize, int IntParameter1, int IntParameter2, int IntParameter3 ) {
			type = TransitionType;

			parameters = new int[3];
			parameters[0] = IntParameter1;
			parameters[1] = IntParameter2;
			parameters[2] = IntParameter3;

			if( type == "Window Blinds" ) {
				transition = new Blinds( FrameSize, IntParameter1, IntParameter2, IntParameter3 );
			} else if( type == "Fade In" ) {
				transition = new Fade( IntParameter1 );
			} else if( type == "Radar Sweep" ) {
				transition = new Radar( FrameSize, IntParameter1, IntParameter2, IntParameter3 );
			} else if( type == "Slide In" ) {
				transition = new Slide( FrameSize, IntParameter1, IntParameter2 );
			} else if( type == "Peel Back" ) {
				transition = new Peel( FrameSize, IntParameter1 );
			} else if( type == "Zoom In" ) {
				transition = new Zoom( FrameSize, IntParameter1, IntParameter2, IntParameter3 );
			} else if( type == "Bars" ) {
				transition = new Bars( FrameSize, IntParameter1, IntParameter2 );
			} else if( type == "Circles" ) {
				transition = new Circle( FrameSize, IntParameter1, IntParameter2, IntParameter3 );
			} else if( type == "Rain" ) {
				transition = new Rain( FrameSize, IntParameter1, IntParameter2 );
			} else if( type == "Spin" ) {
				transition = new Spin( FrameSize, IntParameter1, IntParameter2, IntParameter3 );
			} else if( type == "Shatter" ) {
				transition = new Shatter( FrameSize, IntParameter1, IntParameter2, IntParameter3 );
			} else if( type == "Building Blocks" ) {
				transition = new Tetris( FrameSize, IntParameter1, IntParameter2, IntParameter3 );
			} else if( type == "Blur" ) {
				transition = new Blur( FrameSize, IntParameter1, IntParameter2 );

			} else if( type == "None" ) {
				transition = new None();

			} else {
				throw new Exception( "'" + type + "' is an unknown transition type." );			
			}
		}

		/// <summary>
		/// Builds every descriptor array on each call and returns the one whose name matches. Names
		/// not handled by any branch throw, like CreateTransition.
		/// </summary>
		public TransitionParameter[] GetParameters( string TransitionType ) {
			string[] strDirection = { "Right", "Up", "Left", "Down" };
			string[] strRotateDirection = { "Counter-Clockwise", "Clockwise" };
			string[] strOrientation = { "Vertical", "Horizontal" };
			string[] strSize = { "Large", "Medium", "Small" };
			string[] strStyle = { "Retro", "Modern" };

			TransitionParameter[] radar = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Length of Tail", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 0, 359, "Angle", null )
			};

			TransitionParameter[] slide = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.List, 0, 3, "Direction", strDirection)
			};
			
			TransitionParameter[] blinds = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 20, "Number of Bars", null ),
				new TransitionParameter( (int)ControlDisplay.List, 0, 3, "Direction", strDirection)
			};

			TransitionParameter[] fade = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
			};

			TransitionParameter[] peel = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
			};

			TransitionParameter[] zoom = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.List, 0, 1, "Rotate Direction", strRotateDirection),
				new TransitionParameter( (int)ControlDisplay.Increments, 0, 900, "Rotate Speed", null)
			};

			TransitionParameter[] circles = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.List, 0, 1, "Direction Orientation", strOrientation)
			};

			TransitionParameter[] blur = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 10, "Columns", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 10, "Rows", null )
			};

			TransitionParameter[] rain = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 5, 100, "Number of Bars", null )
			};

			TransitionParameter[] spin = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 3, 15, "Vertical Blocks", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 3, 15, "Horizontal Blocks", null )
			};

			TransitionParameter[] shatter = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 5, 32, "Vertical Blocks", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 5, 32, "Horizontal Blocks", null )
			};

			TransitionParameter[] building = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.List, 0, 2, "Block Size", strSize),
				new TransitionParameter( (int)ControlDisplay.List, 0, 1, "Block Style", strStyle)
			};

			TransitionParameter[] triVision = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Speed", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 20, "Number of Bars", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 0, 3, "Direction", null )
			};

			TransitionParameter[] none = {};

			TransitionParameter[] blurDirection = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.List, 0, 3, "Direction", strDirection)
			};

			TransitionParameter[] debugMode = {
				new TransitionParameter( (int)ControlDisplay.Increments, 0, 100, "Test 1", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 0, 100, "Test 2", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 0, 100, "Test 3", null ),
			};

			TransitionParameter[] cardShuffle = {
				new TransitionParameter( (int)ControlDisplay.Increments, 1, 5, "Transition Length", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, 2, 20, "Number of Cards", null ),
				new TransitionParameter( (int)ControlDisplay.Increments, -5, 5, "Zoom", null ),
			};

			if( TransitionType == "Window Blinds" ) {
				return blinds;
			} else if( TransitionType == "Fade In" ) {
				return fade;
			} else if( TransitionType == "Radar Sweep" ) {
				return radar;
			} else if( TransitionType == "Slide In" ) {
				return slide;
			} else if( TransitionType == "Peel Back" ) {
				return peel;
			} else if( TransitionType == "Zoom In" ) {
				return zoom;
			} else if( TransitionType == "Bars" ) {
				return circles;
			} else if( TransitionType == "Circles" ) {
				return blur;
			} else if( TransitionType == "Rain" ) {
				return rain;
			} else if( TransitionType == "Spin" ) {
				return spin;
			} else if( TransitionType == "Shatter" ) {
				return shatter;
			} else if( TransitionType == "Building Blocks" ) {
				return building;
			} else if( TransitionType == "AdTech TriVision" ) {
				return triVision;

			} else if( TransitionType == "None" ) {
				return none;

			} else if( TransitionType == "Blur" ) {
				return blurDirection;

			} else if( TransitionType == "HDR Filter Test" ) {
				return debugMode;

			} else if( TransitionType == "Card Shuffle" ) {
				return cardShuffle;

			} else {
				throw new Exception( "'" + TransitionType + "' is an unknown transition type." );			
			}
		}

		public string GetTransitionType() {
			return type;
		}

		/// <summary>
		/// Returns false when no transition has been created or after dispose, so a caller loop
		/// stops instead of failing.
		/// </summary>
		public bool CalculateNextFrame( Bitmap NextFrame, Bitmap PrevFrame ) {
			bool bResult = false;
			if( transition != null ) {
				bResult = transition.CalculateNextFrame( NextFrame, PrevFrame );
			}

			return bResult;
		}

		/// <summary>
		/// Returns the wrapped effect's copy of its current frame; the caller owns and must dispose
		/// it.
		/// </summary>
		public Bitmap GetFrame() {
			return transition.GetFrame();
		}

		public int GetFrameCount() {
			return transition.GetFrameCount();
		}

		/// <summary>
		/// Releases the effect's bitmaps and drops the reference; CreateTransition must be called
		/// again before the next use.
		/// </summary>
		public void dispose() {
			if( transition != null ) {
				transition.dispose();
				transition = null;
			}
		}

		/// <summary>
		/// Returns the stored array itself rather than a copy, so changes by the caller show up in
		/// later calls.
		/// </summary>
		public int[] GetParameterValues() {
			return parameters;
		}
	}

	/// <summary>
	/// Grows a rotated copy of the next frame from the centre until it covers the frame, turning it
	/// from its start angle back to upright.
	/// </summary>
	class Zoom : BaseTransition {
		Bitmap bmRotate;
		double dX, dY;
		double dAngle;
		int iStartAngle;
		int iIteration;
		int iSpeed;
		int iRotateWidth;
		bool bLastFrame;

		private Zoom() {
		}

		/// <summary>
		/// Clockwise is 1 for clockwise and any other value for counter-clockwise; Degree is the
		/// starting rotation.
		/// </summary>
		public Zoom( Size FrameSize, int Speed, int Clockwise, int Degree ) {
			iSpeed = Speed;
			// The canvas is the frame diagonal plus 10 pixels, so the frame fits at any rotation;
			// 1920×1080 gives (int)(2202.9 + 0.5) + 10 = 2213.
			iRotateWidth = (int)(Math.Sqrt( Math.Pow(FrameSize.Height, 2) + Math.Pow(FrameSize.Width, 2) ) + 0.5) + 10;
			// The drawn size grows by 2 × dX per call, so the number of calls to reach the canvas
			// width depends only on iSpeed × RATIO.
			dX = iRotateWidth * 0.5 * (iSpeed * RATIO);
			dY = iRotateWidth * 0.5 * (iSpeed * RATIO);
			// dAngle × i reaches about Degree when the image reaches full size, so rotation =
			// dAngle × i − (iStartAngle % 360) ends near a multiple of 360, leaving the image
			// upright.
			if( Clockwise == 1 ) {
				iStartAngle = Degree;
				dAngle = Degree * (iSpeed * RATIO);
			} else {
				iStartAngle = -Degree;
				dAngle = -(double)Degree * (iSpeed * RATIO);
			}
			iIteration = 0;
			bDone = false;
			bLastFrame = false;
		}

		/// <summary>
		/// Draws onto copies of the inputs and returns false once an earlier call has set bDone.
		/// </summary>
		public override bool CalculateNextFrame( Bitmap NextFrame, Bitmap PrevFrame ) {
			Bitmap bmNextFrame = new Bitmap( NextFrame );
			Bitmap bmPrevFrame = new Bitmap( PrevFrame );
			bool bSuccess = false;
			
			if( !bDone ) {
				if( bmWaiting != null ) {
					bmWaiting.Dispose();
					bmWaiting = null;
				}
				if( bmRotate != null ) {
					bmRotate.Dispose();
					bmRotate = null;
				}

				bmWaiting = new Bitmap( bmPrevFrame );
				// bmRotate is square, so the frame can be rotated about its centre without
				// clipping.
				bmRotate = new Bitmap( iRotateWidth, iRotateWidth );

				Graphics gDraw = Graphics.FromImage( bmWaiting );
				Graphics gZoom = Graphics.FromImage( bmRotate );

				//Zoom the Rotated Image
				gZoom.TranslateTransform( bmRotate.Width * 0.5f, bmRotate.Height * 0.5f );
				// The angle starts at −(Degree % 360) on the first call (iIteration 0) and moves
				// toward upright as iIteration grows.
				gZoom.RotateTransform( (float)dAngle * iIteration - (iStartAngle % 360) );
				gZoom.TranslateTransform( (float)-bmRotate.Width * 0.5f, (float)-bmRotate.Height * 0.5f );
				gZoom.DrawImage( bmNextFrame, bmRotate.Width * 0.5f - bmNextFrame.Width * 0.5f, 
					bmRotate.Height * 0.5f - bmNextFrame.Height * 0.5f, bmNextFrame.Width, bmNextFrame.Height );
				gZoom.Dispose();
				
				// Draws the rotated canvas centred on the frame with a side of 2 × i × dX; on the
				// first call the size is 0, so only the previous frame shows.
				gDraw.DrawImage( bmRotate, bmNextFrame.Width * 0.5f - iIteration * (float)dX, bmNextFrame.Height * 0.5f - iIteration * (float)dY, 
					iIteration * (float)dX * 2, iIteration * (float)dY * 2 );
				gDraw.Dispose();

				iIteration++;
				// Tested after the increment, so the finishing call also sets bLastFrame, which
				// replaces the scaled image with an exact copy of the next frame.
				if( (int)(iIteration * dX * 2) >= iRotateWidth ) {
					bDone = true;
					bLastFrame = true;
				}
				
				bSuccess = true;
			}

			if( bLastFrame ) {
				bLastFrame = false;
				
				bSuccess = true;
				if( bmWaiting != null ) {
					bmWaiting.Dispose();
					bmWaiting = null;
				}
				bmWaiting = new Bitmap( bmNextFrame );
			}

			if( bmNextFrame != null ) bmNextFrame.Dispose();
			if( bmPrevFrame != null ) bmPrevFrame.Dispose();

			return bSuccess;
		}

		public override Bitmap GetFrame() {
			return new Bitmap( bmWaiting );
		}

		/// <summary>
		/// Fixed frame counts per speed; Speed is not clamped, so other values give 0.
		/// </summary>
		public override int GetFrameCount() {
			int iCount = 0;
			switch( iSpeed ) {
				case 1: 
					iCount = 92;
					break;
				case 2:
					iCount = 46; 
					break;
				case 3:
					iCount = 31;
					break;
				case 4:
					iCount = 23;
					break;
				case 5:
					iCount = 19;
					break;
			}

			return iCount;
		}

		public override void dispose() {
			if( bmWaiting != null ) bmWaiting.Dispose();
			if( bmRotate != null ) bmRotate.Dispose();
		}

	}
}
