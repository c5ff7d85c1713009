/*
 * Holds one image layer of a frame: a bitmap or a VPBitmap together with its offset, its render
 * size and an optional travel animation. GetImage draws the stored bitmap scaled to the render
 * size. While an animation runs it instead returns a copy of the latest animation frame.
 * StartLayerEffect creates a LayerEffectTravel from the current image, position and sign size and
 * takes the first step. Each later StepAnimation call pulls the next frame and the new offset from
 * that effect until the effect reports it has finished. Dispose frees the owned bitmaps once.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace FrameControl
{
	[Serializable]
	public class EditLayer
	{
		/// <summary>
		/// Values passed in by the constructors and copied by the copy constructor; nothing in this
		/// class reads iLayerTransparent or iMaxWidth.
		/// </summary>
		protected int iLayerTransparent;
		protected int iLayerWidth;
		protected int iLayerHeight;
		protected int iLayerRelX;
		/// <summary>
		/// Vertical offset, paired with iLayerRelX; MoveLayer and the animation steps both change
		/// it.
		/// </summary>
		protected int ilayerRelY;
		protected string sLayerType;
		protected Bitmap bmLayer;
		protected VPBitmap vpbmLayer;
		protected int iMaxWidth;
		protected bool bSelected;
		public bool bVisible;
		protected string sName;
		protected LayerEffects leTransition;
		protected bool bAnimate;
		/// <summary>
		/// True once leTransition exists for the current animation; StepAnimation builds the effect
		/// lazily while this is false.
		/// </summary>
		protected bool bAnimateLoaded;
		protected int iSignWidth;
		protected int iSignHeight;
		/// <summary>
		/// Latest frame from the transition; GetImage returns a copy of it while bAnimate is true.
		/// </summary>
		protected Bitmap bmAnimate;
		protected bool bEffectUpdate;
		protected bool bRenderUpdate;
		/// <summary>
		/// True only for layers built from a VPBitmap; IsVP reports it.
		/// </summary>
		protected bool bvpLayer;
		protected bool bDisposed;
		protected bool bOutputDone;
		public bool OutputDone
		{
			get { return this.bOutputDone; }
		}

		/// <summary>
		/// Bitmap-backed layer starting at offset (0,0), visible and not animating; the layer takes
		/// the given bitmap as its own, and Dispose and SetImage dispose it.
		/// </summary>
		public EditLayer(int iWidth, int iHeight, int iTransparent, System.Drawing.Bitmap bmNewImage, int iNewMaxWidth, System.String sNewName, int iNewSignWidth, int iNewSignHeight)
		{
			iLayerRelX = 0;
			ilayerRelY = 0;
			bDisposed = false;
			iLayerWidth = iWidth;
			iLayerHeight = iHeight;
			iLayerTransparent = iTransparent;
			bmLayer = bmNewImage;
			sLayerType = "Graphic Layer";
			iMaxWidth = iNewMaxWidth;
			bSelected = false;
			bVisible = true;
			sName = sNewName;
			bAnimate = false;
			bAnimateLoaded = false;
			iSignWidth = iNewSignWidth;
			iSignHeight = iNewSignHeight;
			bmAnimate = null;
			bEffectUpdate = false;
			bRenderUpdate = false;
			this.bvpLayer = false;
			this.bOutputDone = true;
		}

		/// <summary>
		/// Copy constructor: both bitmaps are redrawn into new Bitmap objects, so disposing either
		/// layer leaves the other's images intact. The transition object is not carried over; a
		/// copy made mid-animation rebuilds it at its next StepAnimation.
		/// </summary>
		public EditLayer(EditLayer OldLayer)
		{
			bDisposed = false;
			iLayerRelX = OldLayer.iLayerRelX;
			ilayerRelY = OldLayer.ilayerRelY;
			iLayerWidth = OldLayer.iLayerWidth;
			iLayerHeight = OldLayer.iLayerHeight;
			iLayerTransparent = OldLayer.iLayerTransparent;
			if (OldLayer.bmLayer != null)
			{
				Bitmap bmNew = new Bitmap(OldLayer.bmLayer.Width, OldLayer.bmLayer.Height);
				Graphics bgfx = System.Drawing.Graphics.FromImage(bmNew);
				bgfx.DrawImage(OldLayer.bmLayer, 0, 0);

				bgfx.Dispose();
				bmLayer = bmNew;
			}
			sLayerType = "Graphic Layer";
			iMaxWidth = OldLayer.iMaxWidth;
			bSelected = OldLayer.bSelected;
			this.bVisible = OldLayer.bVisible;
			this.sName = OldLayer.sName;
			this.bAnimate = OldLayer.bAnimate;
			this.bAnimateLoaded = false;
			this.iSignWidth = OldLayer.iSignWidth;
			this.iSignHeight = OldLayer.iSignHeight;
			if (OldLayer.bmAnimate != null)
			{
				this.bmAnimate = new Bitmap(OldLayer.bmAnimate);
			}
			this.bEffectUpdate = OldLayer.bEffectUpdate;
			this.bRenderUpdate = OldLayer.bRenderUpdate;
			this.bvpLayer = OldLayer.bvpLayer;
			this.bOutputDone = OldLayer.bOutputDone;
		}

		/// <summary>
		/// VPBitmap-backed layer: the image is kept only in vpbmLayer and bvpLayer is set, so
		/// callers are expected to use IsVP and GetImageVP for it.
		/// </summary>
		public EditLayer(int iWidth, int iHeight, int iTransparent, VPBitmap bmNewImage, int iNewMaxWidth, System.String sNewName, int iNewSignWidth, int iNewSignHeight)
		{
			iLayerRelX = 0;
			bDisposed = false;
			ilayerRelY = 0;
			iLayerWidth = iWidth;
			iLayerHeight = iHeight;
			iLayerTransparent = iTransparent;
			this.vpbmLayer = bmNewImage;
			sLayerType = "Graphic Layer";
			iMaxWidth = iNewMaxWidth;
			bSelected = false;
			this.bVisible = true;
			this.sName = sNewName;
			bAnimate = false;
			bAnimateLoaded = false;
			iSignWidth = iNewSignWidth;
			iSignHeight = iNewSignHeight;
			bmAnimate = null;
			bEffectUpdate = false;
			bRenderUpdate = false;
			this.bvpLayer = true;
			this.bOutputDone = true;
		}

		/// <summary>
		/// Leaves every field at its default, for derived types that set their own state.
		/// </summary>
		protected EditLayer()
		{
		}

		public void Selected(bool bNewSelected)
		{
			bSelected = bNewSelected;
		}

		public bool IsVP()
		{
			return bvpLayer;
		}

		/// <summary>
		/// While animating, the caller gets its own copy of the current frame, so disposing it does
		/// not affect bmAnimate; otherwise a fresh scaled render of the stored bitmap.
		/// </summary>
		public virtual Bitmap GetImage()
		{
			Bitmap bOutput = null;
			if (bAnimate == true)
			{
				bOutput = new Bitmap(bmAnimate);
			}
			else
			{
				bOutput = this.GetImageInternal();
			}
			return bOutput;
		}

		public virtual VPBitmap GetImageVP()
		{
			return this.vpbmLayer;
		}

		/// <summary>
		/// Does nothing unless an animation is active. The effect returns an object array with the
		/// frame at index 1, the X and Y offsets at 2 and 3, and a still-running flag at 4. When
		/// that flag comes back false, bAnimate clears, GetImage falls back to the static image and
		/// AnimationDone turns true. The offset reached by the last step stays as the layer's
		/// position.
		/// </summary>
		public virtual void StepAnimation()
		{
			if (bAnimate == true)
			{
				if (bAnimateLoaded == false)
				{
					bAnimateLoaded = true;
					leTransition = new LayerEffectTravel(0, GetImageInternal(), iLayerRelX, ilayerRelY, iSignWidth, iSignHeight);
				}
				object[] oOutput = ((object[])(leTransition.GetNextStep()));
				bmAnimate = ((System.Drawing.Bitmap)(oOutput[1]));
				iLayerRelX = ((int)(oOutput[2]));
				ilayerRelY = ((int)(oOutput[3]));
				bAnimate = ((bool)(oOutput[4]));
			}
		}

		/// <summary>
		/// Stretches bmLayer into a new bitmap of the render size with nearest-neighbour sampling,
		/// so pixel edges stay sharp: after UpdateSize(20,10) on a 10x5 image, each source pixel
		/// becomes a 2x2 block. The lock on bmLayer serializes the draw with any other code that
		/// locks the same bitmap.
		/// </summary>
		protected virtual Bitmap GetImageInternal()
		{
			Bitmap bOutput = new Bitmap(iLayerWidth, iLayerHeight);
			Graphics gf = System.Drawing.Graphics.FromImage(bOutput);
			gf.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			gf.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			lock (bmLayer)
			{
				gf.DrawImage(bmLayer, 0, 0, iLayerWidth, iLayerHeight);
			}
			gf.Dispose();
			return bOutput;
		}

		/// <summary>
		/// Copies bmLayer at its own pixel size, skipping both the render size and any animation
		/// frame.
		/// </summary>
		public Bitmap GetImageFast()
		{
			Bitmap bmNewImage = new Bitmap(this.bmLayer);
			return bmNewImage;
		}

		/// <summary>
		/// Offsets add up; shifts of (3,-2) then (1,1) move a layer at (0,0) to (4,-1).
		/// </summary>
		public virtual void MoveLayer(int iXShift, int iYShift)
		{
			{
				iLayerRelX = iLayerRelX + iXShift;
				ilayerRelY = ilayerRelY + iYShift;
			}
		}

		/// <summary>
		/// Changes only the size GetImageInternal renders to; the stored bitmap is kept, and
		/// GetImageInternal stretches or shrinks it to the new size.
		/// </summary>
		public void UpdateSize(int Width, int Height)
		{
			iLayerWidth = Width;
			iLayerHeight = Height;
		}

		/// <summary>
		/// Hides Object.GetType with a string result; calls made through an object reference still
		/// reach the runtime Type method.
		/// </summary>
		public string GetType()
		{
			return sLayerType;
		}

		public int GetWidth()
		{
			return (iLayerWidth);
		}

		public int GetHeight()
		{
			return (iLayerHeight);
		}

		/// <summary>
		/// The old bitmap is disposed before the swap, so callers must not keep using it. The
		/// render size is reset to the new image's own size.
		/// </summary>
		public void SetImage(Bitmap bmNewImage)
		{
			bmLayer.Dispose();
			bmLayer = bmNewImage;
			iLayerWidth = bmNewImage.Width;
			iLayerHeight = bmNewImage.Height;
		}

		public Point GetRelativePosition()
		{
			Point pOut = new Point(iLayerRelX, ilayerRelY);
			return pOut;
		}

		/// <summary>
		/// Guarded by bDisposed, so a second call does nothing.
		/// </summary>
		public virtual void Dispose()
		{
			if (bDisposed == false)
			{
				bDisposed = true;
				if (bmLayer != null)
				{
					bmLayer.Dispose();
					bmLayer = null;
				}

				if (this.bmAnimate != null)
				{
					this.bmAnimate.Dispose();
				}
			}
		}

		public virtual System.String GetName()
		{
			return sName;
		}

		/// <summary>
		/// Builds the travel effect from the current image and offset, starts it, and steps once
		/// right away. That first step fills bmAnimate before GetImage can copy it; without it
		/// bmAnimate would still be null while bAnimate is true.
		/// </summary>
		public void StartLayerEffect()
		{
			bAnimate = true;
			leTransition = new LayerEffectTravel(0, GetImageInternal(), iLayerRelX, ilayerRelY, iSignWidth, iSignHeight);
			leTransition.StartAnimation();
			bAnimateLoaded = true;
			StepAnimation();
		}

		public bool AnimationDone()
		{
			return (bAnimate == false);
		}
	}
}
