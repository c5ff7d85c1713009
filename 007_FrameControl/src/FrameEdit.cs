using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.Remoting;
using FileInterface;
using Transitions;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace FrameControl
{
    /// <summary>
    ///This class handles all the cut, paste, edit, moving, selecting, etc., of pictures to be sent
    ///to the sign. It is made up mostly from the old sign editor. This is the file that sends out 
    ///the full size prameters to the player. 
    /// </summary>
    public class FrameEdit
    {
        /// <summary>
        /// The elLayers contains all the layers for this frame. They do NOT sit on it's own thread though.
        /// Might be a good idea to start a thread if perfromance degrades.
        /// </summary>
        private EditLayer[] elLayers;

        /// <summary>
        /// These ints identify layer resizing.
        /// </summary>
        private const short UPPERLEFT = 1;
        private const short UPPERRIGHT = 2;
        private const short LOWERLEFT = 3;
        private const short LOWERRIGHT = 4;
        private const short MIDDLETOP = 5;
        private const short MIDDLEBOTTOM = 6;
        private const short MIDDLELEFT = 7;
        private const short MIDDELRIGHT = 8;

        /// <summary>
        /// The number of layers in the frame.
        /// </summary>
        private int iLayerNum;

        /// <summary>
        /// The current layer selected.
        /// </summary>
        private int iCurrentLayer;

        /// <summary>
        /// Scale of the canvas. 1=100%, 2=200%, 3=300%
        /// </summary>
        private float iScale;

        /// <summary>
        /// Width of the picture.
        /// </summary>
        private int iWidth;

        /// <summary>
        /// Height of the picture.
        /// </summary>
        private int iHeight;

        /// <summary>
        /// A graphics object to use for the rendering of the image.
        /// </summary> 
        private Graphics gRender;

        /// <summary>
        /// Horozontal length of the screen
        /// </summary>
        private int ScreenX;

        /// <summary>
        /// Vertical length of the screen
        /// </summary>
        private int ScreenY;
        
        /// <summary>
        /// Color depth of the picture.
        /// </summary>
        private int iColorDepth;

        /// <summary>
        /// Layer effects carried along when frames are copied.
        /// </summary>
        private LayerEffects leDebug;

        /// <summary>
        /// Used to verify if the class has been disposed.
        /// </summary>
        private bool bDisposed;

        VPBitmap vbmpCachedImage;
        bool bCacheValid;

        private System.Threading.Timer tEffectTimer;

        Transition tTransition;

        public bool MoreFrames
        {
            get
            {
                for (int iCount = 0, iLimit = iLayerNum; iCount < iLimit; iCount++)
                {
                    if (elLayers[iCount] != null && !elLayers[iCount].OutputDone)
                    {
                        bMoreFrames = true;
                        break;
                    }
                }

                return bMoreFrames;
            }
        }

        /// <summary>
        /// True once the frame has been disposed.
        /// </summary>
        public bool Disposed
        {
            get
            {
                return bDisposed;
            }
        }
        
        bool bMoreFrames;

        Bitmap bmCanvas;

        #region Background variables

        Bitmap bmBackground;

        Bitmap bmSelected;

        Bitmap bmForeGround;
        #endregion

        private int iFrameID;

        int iFrameHoldTime;

        int iTransitionFrameNumber;

        bool bNoGui;

        bool bVirtualPixelEnabled;

        /// <summary>
        /// The background color information before any prgrams are created.
        /// Should be black.
        /// </summary>
        Color cBackgroundColor;

        #region constructors

        /// <summary>
        /// The constructor for the FrameEdit. This is used for the main body. NOT USED BY THE PLAYER. For player use, the
        /// no graphics constructor is used.
        /// </summary>
        /// <param name="Width">Width of the actual picture.</param>
        /// <param name="Height">Height of the actual picture.</param>
        /// <param name="gNewRender">Graphics object used for rendering.</param>
        public FrameEdit(int Width, int Height, Graphics gNewRender, bool bNewVP, BufferedGraphics NewGrafx)
        {
            // The GUI canvas is created at scale 1; SetScale rebuilds it, together with gRender,
            // whenever the zoom changes.
            bmCanvas = new Bitmap(Width, Height);

            elLayers = new EditLayer[1];
            bDisposed = false;
            cBackgroundColor = Color.Black;
            iColorDepth = 24;

            iTransitionFrameNumber = 0;
    
            iWidth = Width;
            iHeight = Height;
            // -1 means no layer has ever been added. The first Add call moves it to 0, and every
            // add then increments it, so after one add it is 1.
            iLayerNum = -1;
            iCurrentLayer = -1;
            iFrameHoldTime = 2000;

            iScale = 1;

            bVirtualPixelEnabled = bNewVP;

            // These 32x32 placeholders only exist so the first Dispose call in the add, merge and
            // select paths has a bitmap to release.
            bmBackground = new Bitmap(32, 32);
            bmForeGround = new Bitmap(32, 32);
            bmSelected = new Bitmap(32, 32);

            bNoGui = false;

            // This brush is created and released straight away and has no effect on the canvas.
            Brush brLive = new SolidBrush(Color.DimGray);
            brLive.Dispose();

            gRender = Graphics.FromImage(bmCanvas);
            tTransition = null;
        }

        /// <summary>
        /// This is the constructor that does NOT initalize the graphics object and is meant for headless players.
        /// It is important that when this constructor is called that all instances of graphics interaction are removed.
        /// </summary>
        /// <param name="Width">Width of the frame.</param>
        /// <param name="Height">Height of the frame.</param>
        public FrameEdit(int Width, int Height, bool bNewVP)
        {
            // The headless constructor never creates bmCanvas or gRender. Every GUI path checks
            // bNoGui before touching them, and Dispose checks gRender for null.
            elLayers = new EditLayer[1];
            bDisposed = false;
            cBackgroundColor = Color.Black;
            iColorDepth = 24;
            iTransitionFrameNumber = 0;

            iWidth = Width;
            iHeight = Height;
            iLayerNum = -1;
            iCurrentLayer = -1;
            iFrameHoldTime = 2000;

            iScale = 1;

            bVirtualPixelEnabled = bNewVP;
            
            bmBackground = new Bitmap(32, 32);
            bmForeGround = new Bitmap(32, 32);
            bmSelected = new Bitmap(32, 32);

            // With bNoGui set, Rebuild, ReFresh and ReFreshCanvas skip all canvas drawing. The
            // flatten and Return methods still work.
            bNoGui = true;
        }

        #endregion

        /// <summary>
        /// Takes a frame and copies it to the calling class. This is so that current progress can be saved on an auto save before
        /// loading another file. The copied information becomes passive for editing being active. This method copies to the active 
        /// frame.
        /// </summary>
        /// <param name="fePassive">The FEdit to copy too.</param>
        public void CopyPassiveToActive(FrameEdit fePassive)
        {
            // Everything is copied field by field. The bitmaps are redrawn into new bitmaps so
            // each frame owns and disposes its own copies.
            int iLayerCount = 0;

            this.iLayerNum = fePassive.iLayerNum;
            this.iCurrentLayer = fePassive.iCurrentLayer;
            this.iScale = fePassive.iScale;
            this.iWidth = fePassive.iWidth;
            this.iHeight = fePassive.iHeight;
            this.iColorDepth = fePassive.iColorDepth;
            this.iFrameID = fePassive.iFrameID;
            this.iFrameHoldTime = fePassive.iFrameHoldTime;
            this.iTransitionFrameNumber = fePassive.iTransitionFrameNumber;
            this.tTransition = fePassive.tTransition;
            this.leDebug = fePassive.leDebug;

            if (fePassive.bmBackground != null)
            {
                Bitmap bmTemporaryBitmap = new Bitmap(fePassive.bmBackground.Width, fePassive.bmBackground.Height);
                Graphics gTemporaryBitmap = Graphics.FromImage(bmTemporaryBitmap);
                gTemporaryBitmap.DrawImage(fePassive.bmBackground, 0, 0);

                this.bmBackground = bmTemporaryBitmap;

                gTemporaryBitmap.Dispose();
            }
            if (fePassive.bmSelected != null)
            {
                Bitmap bmTemporaryBitmap = new Bitmap(fePassive.bmSelected.Width, fePassive.bmSelected.Height);
                Graphics gTemporaryBitmap = Graphics.FromImage(bmTemporaryBitmap);
                gTemporaryBitmap.DrawImage(fePassive.bmSelected, 0, 0);
                gTemporaryBitmap.Dispose();

                this.bmSelected = bmTemporaryBitmap;
            }
            if (fePassive.bmForeGround != null)
            {
                Bitmap bmTemporaryBitmap = new Bitmap(fePassive.bmForeGround.Width, fePassive.bmForeGround.Height);
                Graphics gTemporaryBitmap = Graphics.FromImage(bmTemporaryBitmap);
                gTemporaryBitmap.DrawImage(fePassive.bmForeGround, 0, 0);
                gTemporaryBitmap.Dispose();

                this.bmForeGround = bmTemporaryBitmap;
            }

            // Color is a struct, so this test is always true. The colour is rebuilt from its ARGB
            // value.
            if (fePassive.cBackgroundColor != null)
            {
                this.cBackgroundColor = Color.FromArgb(fePassive.cBackgroundColor.ToArgb());
            }

            // The layer array keeps the source length, spare slot included. A layer whose type
            // string is not one of the four known kinds stays null in the copy.
            if (fePassive.elLayers != null)
            {
                this.elLayers = new EditLayer[fePassive.elLayers.Length];
                bCacheValid = false;
                for (iLayerCount = 0; iLayerCount < elLayers.Length; iLayerCount++)
                {
                    if (fePassive.elLayers[iLayerCount] != null)
                    {
                        // EditLayer.GetType returns a layer-kind string here, not a System.Type,
                        // so comparing it to a string literal picks the copy constructor.
                        if (fePassive.elLayers[iLayerCount].GetType().Equals("Graphic Layer"))
                        {
                            this.elLayers[iLayerCount] = new EditLayer(fePassive.elLayers[iLayerCount]);
                        }
                        else if (fePassive.elLayers[iLayerCount].GetType().Equals("Text Layer"))
                        {
                            this.elLayers[iLayerCount] = new TextLayer((TextLayer)fePassive.elLayers[iLayerCount]);
                        }
                        else if (fePassive.elLayers[iLayerCount].GetType().Equals("Scroll Layer"))
                        {
                            this.elLayers[iLayerCount] = new ScrollingText((ScrollingText)fePassive.elLayers[iLayerCount]);
                        }
                        else if (fePassive.elLayers[iLayerCount].GetType().Equals("Time Layer"))
                        {
                            this.elLayers[iLayerCount] = new TimeLayer((TimeLayer)fePassive.elLayers[iLayerCount]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method takes the current frame and copies it to the passing frame. This method copies to the passive frame.
        /// Useful since the software passes around FrameEdits pretty regularly.
        /// </summary>
        /// <param name="feActive">The FEdit to copy from.</param>
        public void CopyActiveToPassive(FrameEdit feActive)
        {
            // This mirrors CopyPassiveToActive, except that at the end the receiving frame drops
            // its render target and becomes headless.
            int iLayerCount = 0;

            this.iLayerNum = feActive.iLayerNum;
            this.iCurrentLayer = feActive.iCurrentLayer;
            this.iScale = feActive.iScale;
            this.iWidth = feActive.iWidth;
            this.iHeight = feActive.iHeight;
            this.iColorDepth = feActive.iColorDepth;
            this.iFrameID = feActive.iFrameID;
            this.iFrameHoldTime = feActive.iFrameHoldTime;
            this.iTransitionFrameNumber = feActive.iTransitionFrameNumber;
            this.leDebug = feActive.leDebug;

            if (feActive.bmBackground != null)
            {
                Bitmap bmTemporaryBitmap = new Bitmap(feActive.bmBackground.Width, feActive.bmBackground.Height);
                Graphics gTemporaryBitmap = Graphics.FromImage(bmTemporaryBitmap);
                gTemporaryBitmap.DrawImage(feActive.bmBackground, 0, 0);
                gTemporaryBitmap.Dispose();

                this.bmBackground = bmTemporaryBitmap;
            }
            if (feActive.bmSelected != null)
            {
                Bitmap bmTemporaryBitmap = new Bitmap(feActive.bmSelected.Width, feActive.bmSelected.Height);
                Graphics gTemporaryBitmap = Graphics.FromImage(bmTemporaryBitmap);
                gTemporaryBitmap.DrawImage(feActive.bmSelected, 0, 0);
                gTemporaryBitmap.Dispose();

                this.bmSelected = bmTemporaryBitmap;
            }
            if (feActive.bmForeGround != null)
            {
                Bitmap bmTemporaryBitmap = new Bitmap(feActive.bmForeGround.Width, feActive.bmForeGround.Height);
                Graphics gTemporaryBitmap = Graphics.FromImage(bmTemporaryBitmap);
                gTemporaryBitmap.DrawImage(feActive.bmForeGround, 0, 0);
                gTemporaryBitmap.Dispose();

                this.bmForeGround = bmTemporaryBitmap;
            }

            if (feActive.cBackgroundColor != null)
            {
                this.cBackgroundColor = Color.FromArgb(feActive.cBackgroundColor.ToArgb());
            }

            if (feActive.elLayers != null)
            {
                elLayers = new EditLayer[feActive.elLayers.Length];
                bCacheValid = false;
                for (iLayerCount = 0; iLayerCount < elLayers.Length; iLayerCount++)
                {
                    if (feActive.elLayers[iLayerCount] != null)
                    {
                        if (feActive.elLayers[iLayerCount].GetType().Equals("Graphic Layer"))
                        {
                            elLayers[iLayerCount] = new EditLayer(feActive.elLayers[iLayerCount]);
                        }
                        else if (feActive.elLayers[iLayerCount].GetType().Equals("Text Layer"))
                        {
                            elLayers[iLayerCount] = new TextLayer((TextLayer)feActive.elLayers[iLayerCount]);
                        }
                        else if (feActive.elLayers[iLayerCount].GetType().Equals("Scroll Layer"))
                        {
                            elLayers[iLayerCount] = new ScrollingText((ScrollingText)feActive.elLayers[iLayerCount]);
                        }
                        else if (feActive.elLayers[iLayerCount].GetType().Equals("Time Layer"))
                        {
                            elLayers[iLayerCount] = new TimeLayer((TimeLayer)feActive.elLayers[iLayerCount]);
                        }
                    }
                }
            }

            // From here on the copy behaves like an instance built with the no-graphics
            // constructor.
            this.gRender = null;
            bNoGui = true;
        }

        /// <summary>
        /// Method to reinitalize the class. This method is used in place of setting all elements to null in the instance we
        /// need to reinitalize the class. This method cleans up everything to where it would be if we were to create a new instance
        /// of this class. This method should reset itself back to normal for use with the normal initalization procedure. 
        /// </summary>
        public void ReInit()
        {
            // This resets the layer state to what a constructor leaves: one empty slot, no layers
            // and no selection.
            elLayers = new EditLayer[1];
            bCacheValid = false;

            iColorDepth = 24;

            iLayerNum = -1;
            iCurrentLayer = -1;

            bmBackground = new Bitmap(32, 32);
            bmForeGround = new Bitmap(32, 32);
            bmSelected = new Bitmap(32, 32);

            // Only GUI instances measure the screens. ScreenX and ScreenY end up holding the
            // largest width and the largest height over all monitors, which may come from
            // different monitors.
            if (!bNoGui)
            {

                Screen[] myScreens = Screen.AllScreens;
                ScreenX = 0;
                ScreenY = 0;

                for (int iScreenCount = 0; iScreenCount < myScreens.Length; iScreenCount++)
                {
                    if (myScreens[iScreenCount].Bounds.Width > ScreenX)
                    {
                        ScreenX = myScreens[iScreenCount].Bounds.Width;
                    }
                    if (myScreens[iScreenCount].Bounds.Height > ScreenY)
                    {
                        ScreenY = myScreens[iScreenCount].Bounds.Height;
                    }
                }

                Brush brLive = new SolidBrush(Color.DimGray);
                // This lock is empty; it only waits for any thread currently drawing on gRender.
                lock (gRender)
                {
                }

                brLive.Dispose();

                tTransition = null;
            }
        }


        /// <summary>
        /// Returns if the current layer is a time or text layer.
        /// </summary>
        /// <returns>True if the current selected layer is a text/time layer.</returns>
        private bool TimeOrText(string sCheck)
        {
            bool bTimeOrText = false;

            // Text, Time and Scroll layers all count as text here. Callers rely on this to cast
            // any of them to TextLayer.
            if (sCheck.Equals("Text Layer") || sCheck.Equals("Time Layer") || sCheck.Equals("Scroll Layer"))
            {
                bTimeOrText = true;
            }

            return bTimeOrText;
        }

        /// <summary>
        /// Selects the first layer of an empty frame while it is being added, before the layer count includes it.
        /// </summary>
        private void SelectAddedFirstLayer()
        {
            iLayerNum++;
            SetSelectedLayer(0);
            iLayerNum--;
        }

        #region Layer Manipulation

        /// <summary>
        /// Retrieves the currently selected layer position.
        /// </summary>
        /// <returns>Point containing the location of the current layer. If there are no layers, it will return a negative 1, negative 1.</returns>
        public Rectangle GetCurrentlayerPosition()
        {
            Point pPointToReturn = new Point(-1, -1);

            int iWidth = -1;
            int iHeight = -1;

            // The selection must be a live layer index, 0 <= iCurrentLayer < iLayerNum. Otherwise
            // the result is the rectangle (-1,-1) with size (-1,-1).
            if (iCurrentLayer < iLayerNum && iCurrentLayer >= 0 && elLayers != null && elLayers[iCurrentLayer] != null)
            {
                pPointToReturn = elLayers[iCurrentLayer].GetRelativePosition();
                // The result is in preview pixels. A layer at (10,4) of size 20x8 at scale 2 gives
                // (20,8,40,16). The float scale is truncated, so 1.5 acts as 1.
                pPointToReturn.X *= (int)iScale;
                pPointToReturn.Y *= (int)iScale;

                iWidth = elLayers[iCurrentLayer].GetWidth() * (int)iScale;
                iHeight = elLayers[iCurrentLayer].GetHeight() * (int)iScale;
            }

            return new Rectangle(pPointToReturn, new Size(iWidth, iHeight));
        }

        #endregion

        #region Rendering Methods and everything associated with it.
        /// <summary>
        /// Placeholder for dumping the canvas to an output; it performs no drawing.
        /// </summary>
        public void Render()
        {
        }

        /// <summary>
        /// Adds a layer for this image.
        /// </summary>
        /// <param name="bmNewLayer">The new layer.</param>
        public void AddLayer(Bitmap bmNewLayer, string sNewname)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            // The array is always kept one slot longer than the layer count. With 3 layers it
            // holds 5 slots before the new layer is counted, then 4 layers sit in 5 slots.
            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            // Index 0 is drawn first and sits at the bottom; higher indices are drawn on top.
            elLayers[iLayerNum] = new EditLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, sNewname, iWidth, iHeight);
            bCacheValid = false;

            // Only the very first layer is selected automatically. Later adds leave the current
            // selection unchanged.
            if (iLayerNum == 0)
            {
                SelectAddedFirstLayer();
                bmSelected.Dispose();
                bmSelected = elLayers[iLayerNum].GetImage();
                // The selected-layer preview is stored already scaled, so a 16x8 layer at scale 3
                // becomes 48x24.
                int iScaledWidth = bmNewLayer.Width * (int)iScale;
                int iScaledHeight = bmNewLayer.Height * (int)iScale;
                Bitmap bmTempBitmap = new Bitmap(iScaledWidth, iScaledHeight);
                Graphics g = Graphics.FromImage(bmTempBitmap);

                // Nearest-neighbour sampling with high-quality pixel offset keeps enlarged sign
                // pixels as sharp square blocks instead of blurred edges.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                g.DrawImage(bmSelected, 0, 0, iScaledWidth, iScaledHeight);

                bmSelected.Dispose();
                bmSelected = bmTempBitmap;
                g.Dispose();
            }

            iLayerNum++;
        }

        /// <summary>
        /// Adds a layer for this image.
        /// </summary>
        /// <param name="bmNewLayer">The new layer.</param>
        public void AddLayerFast(Bitmap bmNewLayer, string sNewname)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);

            // The spare slot past the last layer may still hold an object left there earlier. It
            // is disposed before being overwritten.
            if (elLayers[iLayerNum] != null)
            {
                elLayers[iLayerNum].Dispose();
            }


            elLayers[iLayerNum] = new EditLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, sNewname, iWidth, iHeight);
            bCacheValid = false;

            iLayerNum++;
        }

        /// <summary>
        /// Adds a layer for this image with the VPBitmap incorporated.
        /// </summary>
        /// <param name="vpbmNewLayer">The new layer.</param>
        public void AddLayer(VPBitmap vpbmNewLayer, string sNewname)
        {
            // This does not update the selection or the previews, even for the first layer.
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new EditLayer(vpbmNewLayer.Width, vpbmNewLayer.Height, 0, vpbmNewLayer, iWidth, sNewname, iWidth, iHeight);
            bCacheValid = false;
            
            iLayerNum++;
        }


        /// <summary>
        /// Adds a text layer with a font and custom scaling.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        /// <param name="fNewFont">The font to render the new layer in.</param>
        /// <param name="sText">The text to be drawn.</param>
        public void AddTextLayer(Bitmap bmNewLayer, Font fNewFont, string sText)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new TextLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, fNewFont, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;

            if (iLayerNum == 0)
            {
                // For text-type first layers the background bitmap, not bmSelected, takes the
                // layer image.
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            iLayerNum++;
        }


        /// <summary>
        /// Adds a text layer with a font and custom scaling.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        /// <param name="fNewFont">The font to render the new layer in.</param>
        /// <param name="sText">The text to be drawn.</param>
        public void AddScrollingTextLayer(Bitmap bmNewLayer, Font fNewFont, string sText)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new ScrollingText(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, fNewFont, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            iLayerNum++;
        }

        /// <summary>
        /// Adds a time layer with a font and custom scaling.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        /// <param name="fNewFont">The font to render the new layer in.</param>
        /// <param name="sText">The text to be drawn.</param>
        public void AddTimeLayer(Bitmap bmNewLayer, Font fNewFont, string sText)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new TimeLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, fNewFont, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            iLayerNum++;
        }

        /// <summary>
        /// Adds a text layer.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        public void AddTextLayer(Bitmap bmNewLayer)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new TextLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            iLayerNum++;
        }

        /// <summary>
        /// Adds a scrolling text layer.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        public void AddScrollLayer(Bitmap bmNewLayer)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new ScrollingText(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            iLayerNum++;
            // Adding a scroll layer marks the frame as animated, so GetFrameHoldTime switches to
            // its short per-frame interval.
            bMoreFrames = true;
        }

        /// <summary>
        /// Adds a time layer.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        public void AddTimeLayer(Bitmap bmNewLayer)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new TimeLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            iLayerNum++;
        }

        /// <summary>
        /// Adds a text layer with custom sizing.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        /// <param name="ftNewTable">The font table to use. This is taken care of by the fontManager.</param>
        /// <param name="sText">The text to be drawn.</param>
        public void AddTextLayer(Bitmap bmNewLayer, FontTable ftNewTable, string sText)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            // In sign mode the text is set before the font table. The font table is applied last,
            // after the first-layer selection.
            elLayers[iLayerNum] = new TextLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;
            ((TextLayer)elLayers[iLayerNum]).SetTextVP(sText);
            ((TextLayer)elLayers[iLayerNum]).SetSignMode(true);

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            ((TextLayer)elLayers[iLayerNum]).SetFontTable(ftNewTable);
            iLayerNum++;
        }

        /// <summary>
        /// Adds a text layer with custom sizing.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        /// <param name="ftNewTable">The font table to use. This is taken care of by the fontManager.</param>
        /// <param name="sText">The text to be drawn.</param>
        public void AddScrollLayer(Bitmap bmNewLayer, FontTable ftNewTable, string sText)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new ScrollingText(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;
            ((TextLayer)elLayers[iLayerNum]).SetTextVP(sText);
            ((TextLayer)elLayers[iLayerNum]).SetSignMode(true);

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            ((TextLayer)elLayers[iLayerNum]).SetFontTable(ftNewTable);
            iLayerNum++;

            bMoreFrames = true;
        }

        /// <summary>
        /// Adds a text layer with custom sizing.
        /// </summary>
        /// <param name="bmNewLayer">THe new text layer to add.</param>
        /// <param name="ftNewTable">The font table to use. This is taken care of by the fontManager.</param>
        public void AddTimeLayer(Bitmap bmNewLayer, FontTable ftNewTable)
        {
            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = new TimeLayer(bmNewLayer.Width, bmNewLayer.Height, 0, bmNewLayer, iWidth, iWidth, iHeight, bVirtualPixelEnabled);
            bCacheValid = false;
            ((TimeLayer)elLayers[iLayerNum]).SetSignMode(true);

            if (iLayerNum == 0)
            {
                bmBackground.Dispose();
                bmBackground = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            ((TimeLayer)elLayers[iLayerNum]).SetFontTable(ftNewTable);
            iLayerNum++;
        }

        /// <summary>
        /// This method resizes the layer currently selected.
        /// </summary>
        /// <param name="iXShift">The X amount to resize the layer by.</param>
        /// <param name="iYShift">The Y amount to resize the layer by.</param>
        public void SelectedLayerResize(int iXShift, int iYShift, int iSelectionPoint)
        {
            int iNewWidth = 0;
            int iNewHeight = 0;

            // The shift is in preview pixels and is converted back to layer pixels before it is
            // subtracted. For example, width 40 with an X shift of 10 at scale 2 gives 40 - 5 =
            // 35. A drag toward the outside gives a negative shift and so grows the layer.
            iNewWidth =  elLayers[iCurrentLayer].GetWidth() - (int)((float)(iXShift / iScale));
            iNewHeight = elLayers[iCurrentLayer].GetHeight() - (int)((float)(iYShift / iScale));
           
            // A resize that would reach zero or a negative width or height is ignored entirely;
            // neither size nor position changes.
            if (iNewWidth > 0 && iNewHeight > 0)
            {
                Bitmap _bmSelected = elLayers[iCurrentLayer].GetImage();

                Bitmap _g = new Bitmap(iNewWidth * (int)iScale, iNewHeight * (int)iScale);
                Graphics g = Graphics.FromImage(_g);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                g.DrawImage(_bmSelected,0,0, iNewWidth * (int)iScale, iNewHeight * (int)iScale);
                _bmSelected.Dispose();
                bmSelected.Dispose();
                bmSelected = _g;
                g.Dispose();

                elLayers[iCurrentLayer].UpdateSize(iNewWidth, iNewHeight);
                bCacheValid = false;

                int iMoveX = 0;
                int iMoveY = 0;

                // The corner being dragged decides which edge stays fixed. Upper-left moves the
                // origin in both axes, upper-right moves only Y, lower-left only X, and
                // lower-right neither. The middle handles match none of these and never move the
                // layer.
                if (iSelectionPoint == UPPERLEFT)
                {
                    iMoveX = (int)(iXShift / iScale);
                    iMoveY = (int)(iYShift / iScale);
                }
                else if (iSelectionPoint == UPPERRIGHT)
                {
                    iMoveX = 0;
                    iMoveY = (int)(iYShift / iScale);
                }
                else if (iSelectionPoint == LOWERLEFT)
                {
                    iMoveY = 0;
                    iMoveX = (int)(iXShift / iScale);
                }
                else if (iSelectionPoint == LOWERRIGHT)
                {
                    iMoveY = 0;
                    iMoveX = 0;
                }

                elLayers[iCurrentLayer].MoveLayer(iMoveX, iMoveY);

                // ScaleChange at the current scale rebuilds the background, selection and
                // foreground previews after the size change.
                ScaleChange((int)iScale);
            }
        }

        /// <summary>
        /// This method resizes the current layer.
        /// </summary>
        /// <param name="x">New width to resize the image to.</param>
        /// <param name="y">New height to resize the image to.</param>
        public void UpdateSize(int x, int y)
        {
            elLayers[iCurrentLayer].UpdateSize(x, y);
            bCacheValid = false;
        }

        /// <summary>
        /// This method is the primary control for moving layers. It simply calculates the new position and relocates
        /// the layer. There exist other ways to move by providing a different data path to the edit layer.
        /// </summary>
        /// <param name="iXShift">The X amount to move the layer by.</param>
        /// <param name="iYShift">The Y amount to move the layer by.</param>
        public void MoveSelectedlayer(int iXShift, int iYShift)
        {
            // Mouse deltas are in preview pixels. At scale 3 a 7-pixel drag moves the layer by 2,
            // because integer truncation drops the remainder.
            int iMoveX = (int)(iXShift / iScale);
            int iMoveY = (int)(iYShift / iScale);  

            elLayers[iCurrentLayer].MoveLayer(iMoveX, iMoveY);
            bCacheValid = false;
        }

         /// <summary>
        /// This method is the primary control for moving layers. It simply calculates the new position and relocates
        /// the layer. Also causes a redraw.
        /// </summary>
        /// <param name="iXShift">The X amount to move the layer by.</param>
        /// <param name="iYShift">The Y amount to move the layer by.</param>
        public void MoveSelectedlayerWithUpdate(int iXShift, int iYShift)
        {
            int iMoveX = (int)(iXShift / iScale);
            int iMoveY = (int)(iYShift / iScale);

            elLayers[iCurrentLayer].MoveLayer(iMoveX, iMoveY);
            bCacheValid = false;

            // Only recomposites the cached background, selection and foreground; it does not
            // re-merge them. It assumes the current layer is still the one those caches were built
            // around.
            ReFresh();
        }

        /// <summary>
        /// This method is used to set the active image to perform resame and move. Using this path offers much better performance with
        /// resize and move. This path should only be called once when resize and move is initated. All layer manipulations can still 
        /// be callled in the same manner thereafter. 
        /// </summary>
        /// <param name="iLayerSelect">The layer to select for manipulation.</param>
        public void SetUpdateSizeMove(int iLayerSelect)
        {
            // Out-of-range indices are ignored and leave the previous selection in place.
            if (iLayerSelect < iLayerNum && iLayerSelect >= 0)
            {
                if (iCurrentLayer >= 0)
                {
                    elLayers[iCurrentLayer].Selected(false);
                }

                iCurrentLayer = iLayerSelect;
                elLayers[iCurrentLayer].Selected(true);

                bmSelected.Dispose();
                // The image is fetched here and then replaced by a copy at preview scale, so drags
                // can redraw it without rescaling on every move.
                bmSelected = elLayers[iCurrentLayer].GetImage();


                Bitmap _mBmSelected = new Bitmap(elLayers[iCurrentLayer].GetWidth() * (int)iScale,
                    elLayers[iCurrentLayer].GetHeight() * (int)iScale);

                Graphics g = Graphics.FromImage(_mBmSelected);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                g.DrawImage(bmSelected, 0, 0, elLayers[iCurrentLayer].GetWidth() * (int)iScale,
                    elLayers[iCurrentLayer].GetHeight() * (int)iScale);

                bmSelected.Dispose();
                bmSelected = _mBmSelected;
                g.Dispose();
            }
        }

        /// <summary>
        /// This method rebuilds the current image.
        /// </summary>
        private void Rebuild()
        {
            // Order matters. The layers below the selection are merged first, the scaled selection
            // is drawn over them, and the layers above go on last, which keeps the stacking order
            // in the preview.
            MergeBackground();
            if (!bNoGui)
            {
                Brush brClear = new SolidBrush(Color.DimGray);
                lock (gRender)
                {
                }

                brClear.Dispose();

                lock (gRender)
                {
                    lock (bmBackground)
                    {
                        gRender.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);
                    }
                }

                if (!(iCurrentLayer == -1))
                {
                    if (elLayers[iCurrentLayer].bVisible)
                    {
                        int iXPosition = elLayers[iCurrentLayer].GetRelativePosition().X;
                        int iYPosition = elLayers[iCurrentLayer].GetRelativePosition().Y;
                        lock (gRender)
                        {
                            lock (bmSelected)
                            {
                                gRender.DrawImage(bmSelected, new Point(iXPosition * (int)iScale, iYPosition * (int)iScale));
                            }
                        }
                    }
                }
            }
            // When nothing is selected (-1) this is always true, and MergeForeGround starts at
            // layer 0.
            if (iLayerNum > iCurrentLayer)
            {
                MergeForeGround();
                if (!bNoGui)
                {
                    lock (gRender)
                    {
                        lock (bmForeGround)
                        {
                            // The foreground is drawn with the background's size. Both are built
                            // at iWidth*scale by iHeight*scale, so they match.
                            gRender.DrawImage(bmForeGround, 0, 0, bmBackground.Width, bmBackground.Height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the refresh call called by all resizes, moves, text change etc. It creates and draws all the pieces
        /// created by the prior rebuild into one nice picture. The canvasskip was replaced with ftMod which is the time
        /// scale modifier. This should all be done at the FEDIT level so the only thing left is the scale of the image.
        /// </summary>
        public void ReFresh()
        {
            // This redraws from the cached merged bitmaps only. Call Rebuild or ScaleChange first
            // if layers changed.
            if (!bNoGui)
            {
                lock (gRender)
                {
                    lock (bmBackground)
                    {
                        gRender.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);
                    }
                }

                if (!(iCurrentLayer == -1))
                {
                    if (elLayers[iCurrentLayer].bVisible)
                    {
                        int iXPosition = elLayers[iCurrentLayer].GetRelativePosition().X;
                        int iYPosition = elLayers[iCurrentLayer].GetRelativePosition().Y;
                        lock (gRender)
                        {
                            lock (bmSelected)
                            {
                                gRender.DrawImage(bmSelected, new Point(iXPosition * (int)iScale, iYPosition * (int)iScale));
                            }
                        }
                    }
                }
            }
            if (iLayerNum >iCurrentLayer)
            {
                if (!bNoGui)
                {
                    lock (gRender)
                    {
                        lock (bmForeGround)
                        {
                            gRender.DrawImage(bmForeGround, 0, 0, bmBackground.Width, bmBackground.Height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method pane for pane gets applied all effects to prepare the graphics canvas for output.
        /// </summary>
        public void ReFreshCanvas()
        {
            // The composite is built off-screen at preview size and then copied to bmCanvas in one
            // draw.
            Bitmap bmTempCanvas = new Bitmap(iWidth * (int)iScale, iHeight * (int)iScale);
            Graphics gTempCanvas = Graphics.FromImage(bmTempCanvas);
            bool bScroll = false;

            if (!bNoGui)
            {
                 lock (bmBackground)
                 {
                     gTempCanvas.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);
                 }

                if (!(iCurrentLayer == -1))
                {
                    if (elLayers[iCurrentLayer].bVisible)
                    {
                        int iXPosition = elLayers[iCurrentLayer].GetRelativePosition().X;
                        int iYPosition = elLayers[iCurrentLayer].GetRelativePosition().Y;

                        Bitmap bmTempGrafx = elLayers[iCurrentLayer].GetImage();
                        if (elLayers[iCurrentLayer].GetType().Equals("Scroll Layer"))
                        {
                            ScrollingText st = (ScrollingText)elLayers[iCurrentLayer];
                            if (!st.OutputDone)
                            {
                                bScroll = true;
                            }
                        }

                        Bitmap bmTempBitmap = new Bitmap(bmTempGrafx.Width * (int)iScale, bmTempGrafx.Height * (int)iScale);
                        Graphics gScaler = Graphics.FromImage(bmTempBitmap);
                        gScaler.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        gScaler.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                        gScaler.DrawImage(bmTempGrafx, 0, 0, bmTempBitmap.Width, bmTempBitmap.Height);

                        gScaler.Dispose();
                        bmTempGrafx.Dispose();

                        // The handles are drawn onto the scaled copy only; the layer's own image
                        // never receives them.
                        DrawBoundingBox(bmTempBitmap);

                        gTempCanvas.DrawImage(bmTempBitmap, new Point(iXPosition * (int)iScale, iYPosition * (int)iScale));
                        bmTempBitmap.Dispose();
                    }
                }
            }
            if (iLayerNum > iCurrentLayer)
            {
                if (!bNoGui)
                {
                    lock (bmForeGround)
                    {
                        gTempCanvas.DrawImage(bmForeGround, 0, 0, bmBackground.Width, bmBackground.Height);
                    }
                }
            }

            gTempCanvas.Dispose();
            gTempCanvas = Graphics.FromImage(bmCanvas);
            gTempCanvas.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            gTempCanvas.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            gTempCanvas.DrawImage(bmTempCanvas, 0, 0, iWidth * (int)iScale, iHeight * (int)iScale);

            gTempCanvas.Dispose();
            bmTempCanvas.Dispose();
        }

        /// <summary>
        /// This method pane for pane gets applied all effects to prepare the graphics canvas for output.
        /// </summary>
        public Bitmap FullReFreshCanvasNoScale()
        {
            // This method iterates over every layer, but it only draws anything when a GUI is
            // present. A headless instance gets an empty bitmap of frame size.
            Bitmap bmTempCanvas = new Bitmap(iWidth, iHeight);
            Graphics gTempCanvas = Graphics.FromImage(bmTempCanvas);
            bool bScroll = false;

            if (!bNoGui)
            {
                for (int iLayerCount = 0; iLayerCount < iLayerNum; iLayerCount++)
                {
                    if (elLayers[iLayerCount].bVisible)
                    {
                        int iXPosition = elLayers[iLayerCount].GetRelativePosition().X;
                        int iYPosition = elLayers[iLayerCount].GetRelativePosition().Y;
                        Bitmap bmTempGrafx = elLayers[iLayerCount].GetImage();

                        // The scroll check looks at the current layer, not the layer being drawn,
                        // so bScroll reflects the selection only.
                        if (elLayers[iCurrentLayer].GetType().Equals("Scroll Layer"))
                        {
                            ScrollingText st = (ScrollingText)elLayers[iCurrentLayer];
                            if (!st.OutputDone)
                            {
                                bScroll = true;
                            }
                        }

                        Bitmap bmTempBitmap = new Bitmap(bmTempGrafx.Width * (int)iScale, bmTempGrafx.Height * (int)iScale);
                        Graphics gScaler = Graphics.FromImage(bmTempBitmap);
                        gScaler.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        gTempCanvas.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                        gScaler.DrawImage(bmTempGrafx, 0, 0, bmTempBitmap.Width, bmTempBitmap.Height);

                        gScaler.Dispose();
                        bmTempGrafx.Dispose();

                        DrawBoundingBox(bmTempBitmap);

                        gTempCanvas.DrawImage(bmTempBitmap, new Point(iXPosition * (int)iScale, iYPosition * (int)iScale));
                        bmTempBitmap.Dispose();
                    }
                }
            }

            gTempCanvas.Dispose();

            // This only ever sets bMoreFrames, never clears it.
            if (bScroll)
            {
                bMoreFrames = true;
            }

            return bmTempCanvas;
        }

        /// <summary>
        /// Merges all the layers under the selected layer together.
        /// </summary>
        private void MergeBackground()
        {
            int iCount = 0;

            // With no selection every layer counts as background. With layer k selected, layers 0
            // to k-1 are merged.
            int iPassedLayer = iCurrentLayer;
            if (iPassedLayer < 0)
            {
                iPassedLayer = iLayerNum;
            }
            // Layers are merged at full frame size and only then enlarged once. Scaling the
            // finished merge avoids seams between separately scaled layers.
            Bitmap bmTempBack = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmTempBack);

            while (iCount < iLayerNum && iCount < iPassedLayer)
            {
                if (elLayers[iCount].bVisible)
                {
                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    g.DrawImage(bmTempGrafx, elLayers[iCount].GetRelativePosition());
                    bmTempGrafx.Dispose();
                }
                iCount++;
            }

            g.Dispose();
            
            bmBackground.Dispose();

            bmBackground = bmTempBack;


            int iScaledWidth = this.iWidth * (int)iScale;
            int iScaledHeight = this.iHeight * (int)iScale;
            bmTempBack = new Bitmap(iScaledWidth, iScaledHeight);
            g = Graphics.FromImage(bmTempBack);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;


            g.DrawImage(bmBackground, 0, 0, iScaledWidth, iScaledHeight);

            bmBackground.Dispose();

            bmBackground = bmTempBack;

            g.Dispose();
        }

        /// <summary>
        /// Flattens the meged layers all tor egular sized bitmap.
        /// </summary>
        /// <returns>A bitmap flattened and ready to scale.</returns>
        private Bitmap Flatten()
        {
            int iCount = 0;

            Bitmap bmTempBack = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmTempBack);
            
            // This stops one layer short of iLayerNum, so the top layer is left out of the merge.
            while (iCount < (iLayerNum - 1))
            {
                if (elLayers[iCount].bVisible)
                {
                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();

                    g.DrawImage(bmTempGrafx, elLayers[iCount].GetRelativePosition());
                    bmTempGrafx.Dispose();
                }
                iCount++;
            }

            g.Dispose();

            int iScaledWidth = this.iWidth * (int)iScale;
            int iScaledHeight = this.iHeight * (int)iScale;
            bmTempBack = new Bitmap(iScaledWidth, iScaledHeight);
            g = Graphics.FromImage(bmTempBack);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            // The scaled result is drawn from bmBackground, not from the merge built just above.
            g.DrawImage(bmBackground, 0, 0, iScaledWidth, iScaledHeight);

            g.Dispose();
            return bmTempBack;
        }

        /// <summary>
        /// Merges all the forground layers after the selected layer, and flattens it to an image.
        /// </summary>
        private void MergeForeGround()
        {
            // Only the layers strictly above the selection are merged here; the selection itself
            // belongs to neither merge.
            int iLayerCounter = iCurrentLayer + 1;
            Bitmap bmTempCanvas = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmTempCanvas);
            while (iLayerCounter < iLayerNum)
            {
                if (elLayers[iLayerCounter].bVisible)
                {
                    Bitmap bmTempGrafx = elLayers[iLayerCounter].GetImage();
                   
                    g.DrawImage(bmTempGrafx ,elLayers[iLayerCounter].GetRelativePosition());
                    bmTempGrafx.Dispose();
                    bmTempGrafx = null;
                }
                iLayerCounter++;
            }

            g.Dispose();
            bmForeGround.Dispose();
            bmForeGround = bmTempCanvas;

            bmTempCanvas = null;
            int iScaledWidth = this.iWidth * (int)iScale;
            int iScaledHeight = this.iHeight * (int)iScale;
            bmTempCanvas = new Bitmap(iScaledWidth, iScaledHeight);
            g = Graphics.FromImage(bmTempCanvas);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            g.DrawImage(bmForeGround, 0, 0, iScaledWidth, iScaledHeight);
            bmForeGround.Dispose();
            bmForeGround = bmTempCanvas;

            g.Dispose();
        }
        
        #endregion commented

        /// <summary>
        /// This scales the image and all associated oeprations. Used for new initalizations, scale changes, etc. 
        /// Should only be called when nothing is changing or the image is being moved, resized, etc. 
        /// Arguements: New scaling
        /// </summary>
        /// <param name="newScale">The new scale 1-full,2,3</param>
        private void ScaleChange(int newScale)
        {
            if (!bNoGui)
            {
                // When shrinking, the smaller new image would leave old pixels showing around its
                // edges, so the render target is cleared first.
                if (newScale < iScale)
                {
                    Brush brClear = new SolidBrush(Color.DimGray);
                    Bitmap bmTempBitmap = new Bitmap(bmBackground.Width, bmBackground.Height);
                    lock (gRender)
                    {
                        gRender.FillRectangle(brClear, new Rectangle(0, 0, bmBackground.Width, bmBackground.Height));
                    }
                    bmTempBitmap.Dispose();
                    brClear.Dispose();
                }

                // This runs only after the first layer has been added. Before that, iLayerNum is
                // -1 and the scale is not stored.
                if (iLayerNum >= 0)
                {
                    iScale = newScale;
                    int iTempNewWidth = 0;
                    int iTempNewHeight = 0;

                    
                    // Both branches size the background from layer 0 at the new scale.
                    if (TimeOrText(elLayers[0].GetType()))
                    {
                        iTempNewWidth = elLayers[0].GetWidth() * (int)iScale;
                        iTempNewHeight = elLayers[0].GetHeight() * (int)iScale;
                    }
                    else
                    {
                        iTempNewWidth = elLayers[0].GetWidth() * (int)iScale;
                        iTempNewHeight = elLayers[0].GetHeight() * (int)iScale;
                    }
                    // The background bitmap becomes a black rectangle the size of scaled layer 0.
                    // Rebuild later replaces it through MergeBackground.
                    Bitmap bmTempBitmap = new Bitmap(iTempNewWidth, iTempNewHeight);
                    Graphics g = Graphics.FromImage(bmTempBitmap);

                    Bitmap _bmTemp = new Bitmap(iTempNewWidth, iTempNewHeight);
                    Graphics _g = Graphics.FromImage(_bmTemp);

                    SolidBrush bgbrush = new SolidBrush(Color.Black);
                    _g.FillRectangle(bgbrush, 0, 0, iTempNewWidth, iTempNewHeight);
                    _g.Dispose();
                    bgbrush.Dispose();


                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    g.DrawImage(_bmTemp, 0, 0, iTempNewWidth, iTempNewHeight);

                    _bmTemp.Dispose();
                    _bmTemp = null;

                    bmBackground.Dispose();
                    bmBackground = bmTempBitmap;

                    int iBGCanvasScale = 0;
                    // With no selection the selection preview is built from layer 0.
                    if (iCurrentLayer < 0)
                    {
                        iBGCanvasScale = 0;
                    }
                    else
                    {
                        iBGCanvasScale = iCurrentLayer;
                    }

                    if (elLayers != null && iBGCanvasScale < elLayers.Length)
                    {
                        iTempNewWidth = elLayers[iBGCanvasScale].GetWidth() * (int)iScale;
                        iTempNewHeight = elLayers[iBGCanvasScale].GetHeight() * (int)iScale;

                        bmTempBitmap = new Bitmap(iTempNewWidth, iTempNewHeight);

                        g.Dispose();
                        g = Graphics.FromImage(bmTempBitmap);
                        Bitmap _bmSelected = elLayers[iBGCanvasScale].GetImage();

                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        g.DrawImage(_bmSelected, 0, 0,  iTempNewWidth, iTempNewHeight);

                        bmSelected.Dispose();
                        bmSelected = bmTempBitmap;
                        // Handles are only drawn when the selection is above layer 0, so the
                        // bottom layer gets no bounding box.
                        if (iBGCanvasScale > 0)
                        {
                            DrawBoundingBox();
                        }
                        _bmSelected.Dispose();

                    }
                    g.Dispose();
                    Rebuild();
                }
            }
        }
        /// <summary>
        /// This method returns the current background.
        /// </summary>
        /// <returns>The Bitmap currently on the background layer.</returns>
        public Bitmap GetBackground()
        {
            // A copy is returned so the caller can dispose it without touching the cached
            // background.
            Bitmap bmTempBack = new Bitmap(bmBackground.Width, bmBackground.Height);
            Graphics g = Graphics.FromImage(bmTempBack);
            g.DrawImage(bmBackground, 0, 0);
            g.Dispose();
            return bmTempBack;
        }

        /// <summary>
        /// This method returns the scaled selected layer.
        /// </summary>
        /// <returns>The Bitmapscaled of the layer currently selected.</returns>
        public Bitmap GetCurrentLayer()
        {
            Bitmap bmTempBack = new Bitmap(bmSelected.Width, bmSelected.Height);
            Graphics g = Graphics.FromImage(bmTempBack);
            g.DrawImage(bmSelected, 0, 0);
            g.Dispose();
            return bmTempBack;
        }

        /// <summary>
        /// This method returns the new image scaled oto the correct unit.
        /// </summary>
        /// <param name="iLayer">Layer to return unscaled.</param>
        /// <returns>Bitmap of the scaled image.</returns>
        public Bitmap GetLayerUnscaled(int iLayer)
        {
            Bitmap bmTempBack = elLayers[iLayer].GetImage();

            // Reading a scroll layer updates bMoreFrames, setting it to true while scrolling and
            // false once output is done, whatever the other layers are doing.
            if (elLayers[iLayer].GetType().Equals("Scroll Layer"))
            {
                ScrollingText sm = (ScrollingText)elLayers[iLayer];
                if (sm.OutputDone)
                {
                    bMoreFrames = false;
                }
                else
                {
                    bMoreFrames = true;
                }
            }

            return bmTempBack;
        }

        /// <summary>
        /// This method returns the new image scaled oto the correct unit.
        /// </summary>
        /// <param name="iLayer">Layer to return unscaled.</param>
        /// <returns>Bitmap of the scaled image.</returns>
        public Bitmap GetLayerFast(int iLayer)
        {
            return elLayers[iLayer].GetImageFast();
        }

        /// <summary>
        /// Gets the byte size of the specified layer.
        /// </summary>
        /// <param name="iLayer">The layer selected id.</param>
        /// <returns>The byte size of pixel information off the graphics object.</returns>
        public int GetLayerByteSize(int iLayer)
        {
            // This assumes 3 bytes per pixel (24-bit colour). A 96x16 layer gives 96 * 16 * 3 =
            // 4608.
            int iReturn = elLayers[iLayer].GetHeight() * elLayers[iLayer].GetWidth() * 3;

            return iReturn;
        }

        /// <summary>
        /// This method scales the image up or down by iterating to a new scale. The scale must be 1, 2, or 3.
        /// </summary>
        /// <param name="newScale">The new scale to resize the image to.</param>
        public void SetScale(float newScale)
        {
            // The old canvas and render target are released before new ones are made; gRender must
            // exist, so this is only valid on GUI instances.
            gRender.Dispose();
            bmCanvas.Dispose();

            // Scales below 1 fall back to 1. Otherwise the value is truncated to an integer, so a
            // canvas of 96x16 at scale 3 becomes 288x48.
            if (newScale < 1)
            {
                bmCanvas = new Bitmap(iWidth, iHeight);
                gRender = Graphics.FromImage(bmCanvas);
                ScaleChange(1);
            }
            else
            {
                bmCanvas = new Bitmap(iWidth * (int)newScale, iHeight * (int)newScale);
                gRender = Graphics.FromImage(bmCanvas);

                ScaleChange((int)newScale);
            }
        }


        /// <summary>
        /// This method refreshes the current image. If called outside the drawing stack,
        /// Most likely a crash will result.
        /// </summary>
        public void Update()
        {
            ScaleChange((int)iScale);
            Render();
        }
        /// <summary>
        /// This method selects the selected layer for manipulation.
        /// </summary>
        /// <param name="iLayerSelect">The layer selected.</param>
        public void SetSelectedLayer(int iLayerSelect)
        {
            // Selecting an out-of-range index is ignored. Exactly one layer is marked Selected
            // after a valid call.
            if (iLayerSelect < iLayerNum && iLayerSelect >= 0)
            {
                if (iCurrentLayer >= 0)
                {
                    elLayers[iCurrentLayer].Selected(false);
                }

                iCurrentLayer = iLayerSelect;
                elLayers[iCurrentLayer].Selected(true);

                if (bmSelected != null)
                {
                    bmSelected.Dispose();
                }
                bmSelected = elLayers[iCurrentLayer].GetImage();
            }
        }

        /// <summary>
        /// This method updates the current layer with a new image layer. The new image is coming from the passing point.
        /// </summary>
        /// <param name="LayerNum"></param>
        /// <param name="bmNewImage"></param>
        public void UpdateLayer(int LayerNum, Bitmap bmNewImage)
        {   
            elLayers[LayerNum].SetImage(bmNewImage);
            bCacheValid = false;
        }

        /// <summary>
        /// Gets the number of layers.
        /// </summary>
        /// <returns>Int value of the number of layers.</returns>
        public int GetLayerNum()
        {
            return iLayerNum;
        }

        /// <summary>
        /// Gets the current scale.
        /// </summary>
        /// <returns></returns>
        public int GetScale()
        {
            return (int)iScale;
        }


        /// <summary>
        /// This method draws the bounding box on the current layer.
        /// </summary>
        private void DrawBoundingBox()
        {
            Graphics g = Graphics.FromImage(bmSelected);

            // Handles are 5x5 squares at each corner, with a one-pixel white fill inside. Edge
            // lines run 3 pixels in from each side between them, so a layer needs to be at least
            // about 12 pixels wide and high for the box to read correctly.
            int iMaxX = bmSelected.Width;
            int iMaxY = bmSelected.Height;
            
            SolidBrush sbWhiteBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
            SolidBrush sbBlackBrush = new SolidBrush(Color.FromArgb(0, 0, 0));
            
            Pen brPause = new Pen(sbBlackBrush, 1);

            g.DrawRectangle(brPause, new Rectangle(0, 0, 5, 5));

            g.DrawRectangle(brPause, new Rectangle(iMaxX - 6, 0, 5, 5));
            
            g.DrawRectangle(brPause, new Rectangle(0, iMaxY - 6, 5, 5));

            g.DrawRectangle(brPause, new Rectangle(iMaxX - 6, iMaxY - 6, 5, 5));
   
            brPause.Color = Color.White;

            g.DrawLine(brPause, new System.Drawing.Point(6, 3), new System.Drawing.Point(iMaxX - 6, 3));
            g.DrawLine(brPause, new System.Drawing.Point(3, 6), new System.Drawing.Point(3, iMaxY - 6));
            g.DrawLine(brPause, new System.Drawing.Point(6, iMaxY - 3), new System.Drawing.Point(iMaxX - 6, iMaxY - 3));
            g.DrawLine(brPause, new System.Drawing.Point(iMaxX - 3, 6), new System.Drawing.Point(iMaxX - 3, iMaxY - 6));

            // The dash style is set after the white solid lines, so the black pass below draws
            // dashes over white, giving a marching-ants border.
            brPause.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

            g.FillRectangle(sbWhiteBrush, new Rectangle(1, 1, 4, 4));
            
            g.FillRectangle(sbWhiteBrush, new Rectangle(iMaxX - 5, 1, 4, 4));
            
            g.FillRectangle(sbWhiteBrush, new Rectangle(1, iMaxY - 5, 4, 4));
            
            g.FillRectangle(sbWhiteBrush, new Rectangle(iMaxX - 5, iMaxY - 5, 4, 4));
            
            
            brPause.Color = Color.Black;
            g.DrawLine(brPause, new System.Drawing.Point(6, 3), new System.Drawing.Point(iMaxX - 6, 3));
            g.DrawLine(brPause, new System.Drawing.Point(3, 6), new System.Drawing.Point(3, iMaxY - 6));
            g.DrawLine(brPause, new System.Drawing.Point(6, iMaxY - 3), new System.Drawing.Point(iMaxX - 6, iMaxY - 3));
            g.DrawLine(brPause, new System.Drawing.Point(iMaxX - 3, 6), new System.Drawing.Point(iMaxX - 3, iMaxY - 6));

            brPause.Dispose();
            sbWhiteBrush.Dispose();
            sbBlackBrush.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// This method draws the bounding box on the current layer.
        /// </summary>
        private void DrawBoundingBox(Bitmap bmLayer)
        {
            Graphics g = Graphics.FromImage(bmLayer);

            // The box is sized from bmSelected, not from bmLayer. The two have the same size only
            // when bmLayer is the scaled current layer.
            int iMaxX = bmSelected.Width;
            int iMaxY = bmSelected.Height;

            SolidBrush sbWhiteBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
            SolidBrush sbBlackBrush = new SolidBrush(Color.FromArgb(0, 0, 0));

            Pen brPause = new Pen(sbBlackBrush, 1);

            g.DrawRectangle(brPause, new Rectangle(0, 0, 5, 5));

            g.DrawRectangle(brPause, new Rectangle(iMaxX - 6, 0, 5, 5));

            g.DrawRectangle(brPause, new Rectangle(0, iMaxY - 6, 5, 5));

            g.DrawRectangle(brPause, new Rectangle(iMaxX - 6, iMaxY - 6, 5, 5));

            brPause.Color = Color.White;

   
            g.DrawLine(brPause, new System.Drawing.Point(6, 3), new System.Drawing.Point(iMaxX - 6, 3));
            g.DrawLine(brPause, new System.Drawing.Point(3, 6), new System.Drawing.Point(3, iMaxY - 6));
            g.DrawLine(brPause, new System.Drawing.Point(6, iMaxY - 3), new System.Drawing.Point(iMaxX - 6, iMaxY - 3));
            g.DrawLine(brPause, new System.Drawing.Point(iMaxX - 3, 6), new System.Drawing.Point(iMaxX - 3, iMaxY - 6));

            brPause.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            g.FillRectangle(sbWhiteBrush, new Rectangle(1, 1, 4, 4));

            g.FillRectangle(sbWhiteBrush, new Rectangle(iMaxX - 5, 1, 4, 4));

            g.FillRectangle(sbWhiteBrush, new Rectangle(1, iMaxY - 5, 4, 4));

            g.FillRectangle(sbWhiteBrush, new Rectangle(iMaxX - 5, iMaxY - 5, 4, 4));

            brPause.Color = Color.Black;

            g.DrawLine(brPause, new System.Drawing.Point(6, 3), new System.Drawing.Point(iMaxX - 6, 3));
            g.DrawLine(brPause, new System.Drawing.Point(3, 6), new System.Drawing.Point(3, iMaxY - 6));
            g.DrawLine(brPause, new System.Drawing.Point(6, iMaxY - 3), new System.Drawing.Point(iMaxX - 6, iMaxY - 3));
            g.DrawLine(brPause, new System.Drawing.Point(iMaxX - 3, 6), new System.Drawing.Point(iMaxX - 3, iMaxY - 6));

            brPause.Dispose();
            sbWhiteBrush.Dispose();
            sbBlackBrush.Dispose();
            g.Dispose();
        }

        private void CreateCurrentLayerTransparency()
        {
        }
        #region Text manipulation.
        /// <summary>
        /// This method add text to the Layer provided the layer is a text layer. If the layer is not a text layer, nothing is added.
        /// </summary>
        /// <param name="sNewText">The new text to add.</param>
        /// <param name="FontColor">The new color to add.</param>
        public void AddText(string sNewText, Color FontColor, Font fFont)
        {
            if (iCurrentLayer != -1 && elLayers[iCurrentLayer] != null)
            {
                // The cast assumes the selected layer is a TextLayer or one of its subclasses; the
                // caller must check the layer kind first.
                TextLayer tLayer = (TextLayer)elLayers[iCurrentLayer];
                tLayer.AppendText(sNewText, fFont, FontColor);
            }
        }

        /// <summary>
        /// This method add text to the Layer provided the layer is a text layer. If the layer is not a text layer, nothing is added.
        /// </summary>
        /// <param name="sNewText">The new text to add.</param>
        /// <param name="FontColor">The new color to add.</param>
        public void AddText(string sNewText, Color FontColor)
        {
            if (iCurrentLayer != -1 && elLayers[iCurrentLayer] != null)
            {
                TextLayer tLayer = (TextLayer)elLayers[iCurrentLayer];
                tLayer.AppendText(sNewText, FontColor);
            }
        }
        
        /// <summary>
        /// Sets the display options for the selected live text layer.
        /// </summary>
        public void SetLiveTextOptions(bool bNewYear, bool bNewMonth, bool bNewDay, bool bNewHour, bool bNewMin, bool bNewSecond, bool bNewAMPM, bool bNewTemp)
        {
            if (iCurrentLayer != -1 && elLayers[iCurrentLayer] != null)
            {
                TimeLayer tLayer = (TimeLayer)elLayers[iCurrentLayer];
                tLayer.SetOptions(bNewYear, bNewMonth, bNewDay, bNewHour, bNewMin, bNewSecond, bNewAMPM, bNewTemp);
            }
        }

        /// <summary>
        /// Sets the time string for the selected live text layer.
        /// </summary>
        /// <param name="sNewText">The new string to be rendered.</param>
        /// <param name="FontColor">The new text color.</param>
        public void AddTime(String sNewText, Color FontColor)
        {
            if (iCurrentLayer != -1 && elLayers[iCurrentLayer] != null)
            {
                TimeLayer tLayer = (TimeLayer)elLayers[iCurrentLayer];
                tLayer.AppendText(sNewText, FontColor);
            }
        }

        /// <summary>
        /// This method add text to the Layer provided the layer is a text layer. If the layer is not a text layer, nothing is added.
        /// </summary>
        /// <param name="sNewText">The new text to add.</param>
        /// <param name="FontColor">The new color to add.</param>
        public void AddTextVP(string sNewText, Color FontColor)
        {
            if (iCurrentLayer != -1 && elLayers[iCurrentLayer] != null)
            {
                TextLayer tLayer = (TextLayer)elLayers[iCurrentLayer];
                tLayer.AppendText(sNewText, FontColor);
            }
        }

        public bool TimeLayerUseDate(int iLayer)
        {
            bool bReturn = false;

            // The guard checks iLayer. The cast requires iLayer to be a
            // time layer.
            if (elLayers[iLayer] != null)
            {
                TimeLayer tLayer = (TimeLayer)elLayers[iLayer];
                bReturn = tLayer.GetUseDate();
            }

            return bReturn;
        }

        public bool TimeLayerUseTime(int iLayer)
        {
            bool bReturn = false;

            if (elLayers[iLayer] != null)
            {
                TimeLayer tLayer = (TimeLayer)elLayers[iLayer];
                bReturn = tLayer.GetUseTime();
            }

            return bReturn;
        }

        public bool TimeLayerUseTemp(int iLayer)
        {
            bool bReturn = false;

            if (elLayers[iLayer] != null)
            {
                TimeLayer tLayer = (TimeLayer)elLayers[iLayer];
                bReturn = tLayer.GetUseTemp();
            }

            return bReturn;
        }

        #endregion

        /// <summary>
        /// Returns the current selected layer.
        /// </summary>
        /// <returns></returns>
        public int GetSelectedLayerNum()
        {
            return iCurrentLayer;
        }

        /// <summary>
        /// Sets the selected layer to SEND.
        /// </summary>
        /// <param name="iNewSelectedLayer"></param>
        public void SetSelected(int iNewSelectedLayer)
        {
            // This sets the index directly, then selects. Because iCurrentLayer already equals the
            // target, SetSelectedLayer clears the Selected flag on the new layer, not the old one,
            // before setting it again.
            iCurrentLayer = iNewSelectedLayer;
            SetSelectedLayer(iNewSelectedLayer);
        }


        /// <summary>
        /// Returns the color of the current layer, if it is a text layer.
        /// </summary>
        /// <returns></returns>
        public Color GetLayerTextColor()
        {
            Color cReturn = Color.Empty;

            if (iCurrentLayer > -1)
            {
                if (TimeOrText(elLayers[iCurrentLayer].GetType()))
                {
                    cReturn = ((TextLayer)elLayers[iCurrentLayer]).GetTextColor();
                }
                else
                {
                    cReturn = Color.Empty;
                }
            }

            return cReturn;
        }

        /// <summary>
        /// Returns the color of the current layer, if it is a text layer.
        /// </summary>
        /// <returns></returns>
        public Color GetLayerTextColor(int iLayerNum)
        {
            Color cReturn;

            if (TimeOrText(elLayers[iLayerNum].GetType()))
            {
                cReturn = ((TextLayer)elLayers[iLayerNum]).GetTextColor();
            }
            else
            {
                cReturn = Color.Empty;
            }

            return cReturn;
        }


        /// <summary>
        /// Returns the rec x and y position.
        /// </summary>
        /// <returns></returns>
        public Rectangle GetlayerRec(int iSelectNum)
        {
            Rectangle rReturn = new Rectangle();

            if (elLayers != null && elLayers.Length > iSelectNum && elLayers[iSelectNum] != null)
            {
                rReturn.X = elLayers[iSelectNum].GetRelativePosition().X * (int)iScale;
                rReturn.Y = elLayers[iSelectNum].GetRelativePosition().Y  * (int)iScale;

                rReturn.Width = elLayers[iSelectNum].GetWidth() * (int)iScale;
                rReturn.Height = elLayers[iSelectNum].GetHeight() * (int)iScale;
            }

            return rReturn;
        }


        /// <summary>
        /// This method sends the select layer to the front.
        /// </summary>
        public void BringSelectedLayerToFront()
        {
            // Order current layers in order
            int iCount = iCurrentLayer;

            EditLayer eTempLayer = elLayers[iCount];

            // The selected layer moves to the top index, iLayerNum-1, and every layer above it
            // shifts down by one.
            while (iCount < iLayerNum - 1)
            {
                elLayers[iCount] = elLayers[iCount + 1];
                iCount++;
            }

            elLayers[iCount] = eTempLayer;
            bCacheValid = false;

            SetSelectedLayer(iCount);
        }

        /// <summary>
        /// This method takes the selected layer and send it back.
        /// </summary>
        public void SendSelectedlayerToBack()
        {
            // Order current layers in order
            int iCount = iCurrentLayer;

            EditLayer eTempLayer = elLayers[iCount];

            // The loop stops at index 1, so layer 0 is never displaced. The selected layer lands
            // at index 1, directly above it. A selection already at 0 stays at 0.
            while (iCount > 1)
            {
                elLayers[iCount] = elLayers[iCount - 1];
                iCount--;
            }
            elLayers[iCount] = eTempLayer;
            bCacheValid = false;
            SetSelectedLayer(iCount);
        }

        #region Memory Cleanup

        /// <summary>
        /// This method handles all the disoposing and boundary management. This method explicity disposes the objects in the
        /// array since the object do not have finailize methods themselves.
        /// </summary>
        public void Dispose()
        {
            if (!bDisposed)
            {
                bDisposed = true;
                
                int iCount = 0;
                // Only counted layers are disposed; anything left in the spare slot is not.
                while (iCount < iLayerNum && iCount < elLayers.Length)
                {
                    if (elLayers[iCount] != null)
                    {
                        elLayers[iCount].Dispose();
                        elLayers[iCount] = null;
                    }
                    iCount++;
                }

                // Only GUI instances own bmCanvas, and its existence goes with gRender.
                if (gRender != null)
                {
                    gRender.Dispose();
                    gRender = null;
                    bmCanvas.Dispose();
                    bmCanvas = null;
                }

                if (bmBackground != null)
                {
                    bmBackground.Dispose();
                    bmBackground = null;
                }

                if (bmForeGround != null)
                {
                    bmForeGround.Dispose();
                    bmForeGround = null;
                }

                if (bmSelected != null)
                {
                    bmSelected.Dispose();
                    bmSelected = null;
                }

                bmBackground = null;
                bmForeGround = null;
                bmSelected = null;

                if (tTransition != null)
                {
                    tTransition.dispose();
                    tTransition = null;
                }
            }
        }

        /// <summary>
        /// Deletes the current selected layer.
        /// </summary>
        public void DeleteLayer()
        {
            int iCount = 0;

            iCount = iCurrentLayer;
            // With no selection, the bottom layer is the one deleted.
            if (iCount == -1)
            {
                iCount = 0;
            }

            if (iCount >= 0 && iCount < iLayerNum)
            {
                elLayers[iCount].Dispose();

                // Later layers shift down one place, and the slots they leave are cleared.
                while (iCount < iLayerNum - 1)
                {
                    elLayers[iCount] = elLayers[iCount + 1];
                    elLayers[iCount + 1] = null;
                    iCount++;
                }

                iLayerNum--;
                bCacheValid = false;

                if (iLayerNum >= 0)
                {
                    // After a delete the selection always returns to layer 0, if any layer
                    // remains.
                    SetSelectedLayer(0);
                }
            }
        }

        /// <summary>
        /// This method is used to enabled or disable the current layer.
        /// </summary>
        /// <param name="bNewVisiblity">The status to set the layer visibilty.</param>
        public void SelectedLayerVisible(bool bNewVisiblity)
        {
            if (iCurrentLayer >= 0)
            {
                elLayers[iCurrentLayer].bVisible = bNewVisiblity;
            }
        }

        /// <summary>
        /// Reports the visibility of a layer; every layer is reported as visible.
        /// </summary>
        /// <param name="iLayerNumber">The layer number to check.</param>
        /// <returns>Always true.</returns>
        public bool GetLayerVisibility(int iLayerNumber)
        {
            return true;
        }


        #endregion

        public void InitTransition(int iLayer)
        {
            // Text-type layers start their effect through the TextLayer override; graphic layers
            // use the base version.
            if (TimeOrText(elLayers[iLayer].GetType()))
            {
                ((TextLayer)elLayers[iLayer]).StartLayerEffect();
            }
            else
            {
                elLayers[iLayer].StartLayerEffect();
            }
        }

        public void ExecuteTransition(int iLayer)
        {
            elLayers[iLayer].StepAnimation();
        }

        /// <summary>
        /// Gets the fonname of the current layer, if applicable. Returns null if the fon is incorrect.
        /// </summary>
        /// <returns>Name of the font.</returns>
        public Font GetLayerFont()
        {
            Font fTemp;
            if (TimeOrText(elLayers[iCurrentLayer].GetType()))
            {
                fTemp = ((TextLayer)elLayers[iCurrentLayer]).GetFont();
            }
            else
            {
                fTemp = null;
            }
            return fTemp;
        }

        /// <summary>
        /// Gets the fonname of the current layer, if applicable. Returns null if the fon is incorrect.
        /// </summary>
        /// <returns>Name of the font.</returns>
        public Font GetLayerFont(int iLayerNum)
        {
            Font fTemp;
            if (TimeOrText(elLayers[iLayerNum].GetType()))
            {
                fTemp = ((TextLayer)elLayers[iLayerNum]).GetFont();
            }
            else
            {
                fTemp = null;
            }
            return fTemp;
        }

        /// <summary>
        /// Returns a string indicating the type of the layer. Graphic, Time, Scroll, or Text.
        /// </summary>
        /// <param name="iLayer">The selected layer number.</param>
        /// <returns>The type.</returns>
        public string GetLayerType(int iLayer)
        {
            return elLayers[iLayer].GetType();
        }


        /// <summary>
        /// Returns the font ID if the layer is not a graphic layer, else it returns a -1.
        /// </summary>
        /// <param name="iLayer">The requesting layer.</param>
        /// <returns>Font ID, -1 if no ID.</returns>
        public int GetLayerFontID(int iLayer)
        {
            int iReturn = -1;

            if (TimeOrText(elLayers[iLayer].GetType()))
            {
                iReturn = ((TextLayer)(elLayers[iLayer])).GetFontID();
            }

            return iReturn;
        }


        /// <summary>
        /// Returns the FEdit frame size in a point with the form Point(X - Width, y - Height).
        /// </summary>
        /// <returns>The point with the Width in the X member and the height in the Y member.</returns>
        public Point GetFrameSize()
        {
            Point pReturn = new Point(iWidth, iHeight);
            return pReturn;
        }

        /// <summary>
        /// Returns the predominate color depth.
        /// </summary>
        /// <returns>Int value of color depth.</returns>
        public int GetColorDepth()
        {
            return iColorDepth;
        }

        /// <summary>
        /// Returns the relative position of the specified layer. Can be used to set an absolute position given you know the base
        /// absolute position for an image frame.
        /// </summary>
        /// <param name="iLayer">The layer to get.</param>
        /// <returns>Point the position with the format: Point (.X = horzontal, .Y = vertical) </returns>
        public Point GetLayerPosition(int iLayer)
        {
            return elLayers[iLayer].GetRelativePosition();
        }

        /// <summary>
        /// Returns the layer size of this layer number with the format point.
        /// P.X = width, P.Y = Height
        /// </summary>
        /// <param name="iLayer">The layer number.</param>
        /// <returns></returns>
        public Point GetLayerSize(int iLayer)
        {
            Point pReturn = new Point(elLayers[iLayer].GetWidth(), elLayers[iLayer].GetHeight());
            return pReturn;
        }

        /// <summary>
        /// Gets the layer name. 
        /// </summary>
        /// <param name="iLayer">The layer number to get.</param>
        /// <returns>The layer name.</returns>
        public string GetlayerName(int iLayer)
        {
            return elLayers[iLayer].GetName();
        }

        /// <summary>
        /// Returns a full sized flatten image the is ready for scaling together.
        /// </summary>
        /// <returns>Bitmap of the image.</returns>
        public Bitmap GetFlattenedImageNoScale()
        {
            int iCount = 0;

            Bitmap bmTempBack = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmTempBack);

            while (iCount < iLayerNum)
            {
                if (elLayers[iCount].bVisible)
                {
                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();

                    g.DrawImage(bmTempGrafx, elLayers[iCount].GetRelativePosition());
                    bmTempGrafx.Dispose();
                }
                iCount++;
            }

            g.Dispose();
            return bmTempBack;
        }


        public Bitmap GetFlattenedImageNoScaleNoLiveText(bool bisVP)
        {
            int iCount = 0;

            Bitmap bmTempBack = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmTempBack);

            while (iCount < iLayerNum)
            {
                if (elLayers[iCount].bVisible && !elLayers[iCount].GetType().Equals("Time Layer") 
                    && !elLayers[iCount].GetType().Equals("Scroll Layer"))
                {
                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();
                    Point pTempLoc = elLayers[iCount].GetRelativePosition();

                    g.DrawImage(bmTempGrafx, pTempLoc);
                    
                    bmTempGrafx.Dispose();
                }
                iCount++;
            }

            g.Dispose();
            return bmTempBack;
        }


        /// <summary>
        /// Returns a full sized image without the time layers.
        /// </summary>
        /// <returns></returns>
        public Bitmap GetFlattenedImageNoScaleNoTimeText()
        {
            int iCount = 0;

            Bitmap bmTempBack = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmTempBack);
   
            bMoreFrames = false;
            while (iCount < iLayerNum)
            {
                if (elLayers[iCount].bVisible && !elLayers[iCount].GetType().Equals("Time Layer"))
                {
                                                        
                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();
                    Point pTempLoc = elLayers[iCount].GetRelativePosition();

                    g.DrawImage(bmTempGrafx, pTempLoc);

                    bmTempGrafx.Dispose();
                }
                iCount++;
            }

            g.Dispose();
            return bmTempBack;
        }

        /// <summary>
        /// This method returns a VP vitmap of the image single bitmap representing the entire frame at the full size.
        /// </summary>
        /// <returns></returns>
        public VPBitmap GetVPImageNoScale()
        {
            int iCount = 0;

            VPBitmap vbmReturn = new VPBitmap(iWidth, iHeight);
            VPBitmap vbmTempBitmap;
            bool bScroll = false;

            // The merged frame is cached only when the frame has no text, time or scroll layer.
            // Those can render differently on every call, so frames that contain them are rebuilt
            // each time.
            if (!bCacheValid || vbmpCachedImage == null)
            {
                while (iCount < iLayerNum)
                {
                    vbmTempBitmap = elLayers[iCount].GetImageVP();

                    if (TimeOrText(elLayers[iCount].GetType()))
                    {
                        bScroll = true;
                    }

                    int iDstX = 0, iDstY = 0;

                    Point pRelLoc = elLayers[iCount].GetRelativePosition();
                    iDstX = pRelLoc.X;
                    iDstY = pRelLoc.Y;

                    // Negative positions are clamped to 0. A layer partly off the left or top edge
                    // is therefore drawn shifted to the border, not cropped.
                    if (iDstX < 0)
                    {
                        iDstX = 0;
                    }

                    if (iDstY < 0)
                    {
                        iDstY = 0;
                    }

                    // Text-type layers are blended with alpha so their empty pixels keep the
                    // layers underneath. Graphic layers overwrite the area.
                    if (TimeOrText(elLayers[iCount].GetType()))
                    {
                        vbmReturn.DrawRectangleWithAlpha(iDstX, iDstY, vbmTempBitmap);
                    }
                    else
                    {
                        vbmReturn.DrawRectangle(iDstX, iDstY, vbmTempBitmap);
                    }
                    iCount++;
                }

                if (!bScroll)
                {
                    vbmpCachedImage = vbmReturn;
                    bCacheValid = true;
                }
            }
            else
            {
                // The cached object itself is returned, not a copy, so callers share it.
                vbmReturn = vbmpCachedImage;
            }

            return vbmReturn;
        }

        /// <summary>
        /// This method returns a VP vitmap of the image single bitmap representing the entire frame at the full size.
        /// </summary>
        /// <returns></returns>
        public VPBitmap GetVPImageNoScale(int iXPos, int iYPos, int iClipWidth, int iClipHeight)
        {
            int iCount = 0;

            // This result has the size of the clip. Layer positions are frame-relative and are
            // placed relative to the clip origin (iXPos,iYPos).
            VPBitmap vbmReturn = new VPBitmap(iClipWidth, iClipHeight);


            while (iCount < iLayerNum)
            {
                VPBitmap vbmTempBitmap = elLayers[iCount].GetImageVP();

                int iDstX = 0, iDstY = 0;

                int iSrcWidth = vbmTempBitmap.Width;
                int iSrcHeight = vbmTempBitmap.Height;

                Point pRelLoc = elLayers[iCount].GetRelativePosition();
                iDstX = pRelLoc.X;
                iDstY = pRelLoc.Y;


                int iSrcX = iXPos, iSrcY = iYPos;

                if (iDstX < 0)
                {
                    iDstX = 0;
                }

                if (iDstY < 0)
                {
                    iDstY = 0;
                }


                iSrcX = Math.Max(iXPos - iDstX, 0);
                iSrcY = Math.Max(iYPos - iDstY, 0);
                iDstX = Math.Max(iDstX - iXPos, 0);
                iDstY = Math.Max(iDstY - iYPos, 0);
                int iRowDstX = iDstX, iRowSrcX = iSrcX;

                while (iDstY < vbmReturn.Height && iSrcY < iSrcHeight)
                {
                    while (iDstX < vbmReturn.Width && iSrcX < iSrcWidth)
                    {
                        Color pixel = vbmTempBitmap.GetPixel(iSrcX, iSrcY);

                        if (TimeOrText(elLayers[iCount].GetType()))
                        {
                            // For text-type layers, a pixel whose ARGB is 0 (fully transparent
                            // black) is skipped so lower layers show through.
                            if (pixel.ToArgb() != 0)
                            {
                                try
                                {
                                    vbmReturn.SetPixel(iDstX, iDstY, pixel);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("Error: 100 - x/y out of bounds: x=" + iDstX.ToString() + " y=" + iDstY.ToString());
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                vbmReturn.SetPixel(iDstX, iDstY, pixel);
                            }
                            catch (Exception)
                            {
                                throw new Exception("Error: 101 - x/y out of bounds: x=" + iDstX.ToString() + " y=" + iDstY.ToString());
                            }
                        }

                        iDstX++;
                        iSrcX++;
                    }

                    // At the end of each row the destination and source columns go back to where
                    // the row started.
                    iDstX = iRowDstX;
                    if (iDstX < 0)
                    {
                        iDstX = 0;
                    }

                    iSrcX = iRowSrcX;

                    iDstY++;
                    iSrcY++;
                }

                iCount++;
            }

            return vbmReturn;
        }


        /// <summary>
        /// Returns a full sized image with the graphic layers only.
        /// </summary>
        /// <returns></returns>
        public Bitmap GetFlattenedImageNoScaleBackground()
        {
            int iCount = 0;

            Bitmap bmTempBack = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmTempBack);

            // This stops at the first text-type layer, so it relies on graphic layers coming
            // first, as ReOrderlayers arranges.
            while (iCount < iLayerNum && !TimeOrText(elLayers[iCount].GetType()))
            {
                if (elLayers[iCount].bVisible)
                {

                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();

                    g.DrawImage(bmTempGrafx, elLayers[iCount].GetRelativePosition());

                    bmTempGrafx.Dispose();
                }
                iCount++;
            }

            g.Dispose();
            return bmTempBack;
        }

        /// <summary>
        /// Returns a half sized image with the text layers only.
        /// </summary>
        /// <returns></returns>
        public Bitmap GetFlattenedImageNoScaleTextLayers()
        {
            int iCount = 0;

            bool bOnText = false;
            // The output is half the frame size, and positions are halved too: a layer at (20,6)
            // lands at (10,3) in a 48x8 bitmap for a 96x16 frame.
            Bitmap bmTempBack = new Bitmap(iWidth / 2, iHeight / 2);
            Graphics g = Graphics.FromImage(bmTempBack);

            while (iCount < iLayerNum && !bOnText)
            {
                if (TimeOrText(elLayers[iCount].GetType()))
                {
                    bOnText = true;
                }
                iCount++;
            }

            // This steps back onto the first text-type layer found by the loop above. Only the
            // contiguous run of text-type layers from there is drawn.
            iCount--;
            while (bOnText && iCount < iLayerNum && TimeOrText(elLayers[iCount].GetType()))
            {
                if (elLayers[iCount].bVisible && elLayers[iCount].GetType().Equals("Text Layer"))
                {
                    ((TextLayer)elLayers[iCount]).SetSignMode(true);
                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();

                    g.DrawImage(bmTempGrafx, elLayers[iCount].GetRelativePosition().X / 2, elLayers[iCount].GetRelativePosition().Y / 2);

                    bmTempGrafx.Dispose();

                }
                iCount++;
            }

            g.Dispose();
            return bmTempBack;
        }

        /// <summary>
        /// This method returns the fonttable associated with the frame..
        /// </summary>
        /// <returns>null if no fonttable, else the font table of the frame.</returns>
        public FontTable[] GetFrameFontTables()
        {
            // The array is sized to the number of text-type layers and follows their order in the
            // stack. It is null when there are none.
            FontTable[] ftReturn = null;

            int iFontFrameNum = 0, iCount = 0;
            while (iCount < iLayerNum)
            {
                if (TimeOrText(elLayers[iCount].GetType()))
                {
                    iFontFrameNum++;
                }
                iCount++;
            }

            iCount = 0;
            if (iFontFrameNum > 0)
            {
                ftReturn = new FontTable[iFontFrameNum];
                int iFontCounter = 0;
                while (iCount < iLayerNum)
                {
                    if (TimeOrText(elLayers[iCount].GetType()))
                    {
                        ftReturn[iFontCounter++] = ((TextLayer)elLayers[iCount]).GetTextlayerFontTable();
                    }
                    iCount++;
                }
            }

            return ftReturn;
        }

        /// <summary>
        /// Sets the current selected text layers font. If it is not a text layer this command is ignored.
        /// </summary>
        /// <param name="fNewFont"></param>
        public void SetSelectedTextLayerFont(Font fNewFont)
        {
            if (iCurrentLayer >= 0)
            {
                if (TimeOrText(elLayers[iCurrentLayer].GetType()))
                {
                    ((TextLayer)elLayers[iCurrentLayer]).ChangeFont(fNewFont);
                }
            }
        }

        /// <summary>
        /// Kept for callers that set the text layer color; it has no effect.
        /// Use SetSelectedTimeOrTextLayerColor instead.
        /// </summary>
        /// <param name="cNewColor"></param>
        public void SetSelectedTextLayerColor(Color cNewColor)
        {
        }

        /// <summary>
        /// Sets the current selected text layers color. If it is not a text layer this command is ignored.
        /// </summary>
        /// <param name="cNewColor">TextLayer and timelayer only.</param>
        public void SetSelectedTimeOrTextLayerColor(Color cNewColor)
        {
            if (iCurrentLayer >= 0)
            {
                if (TimeOrText(elLayers[iCurrentLayer].GetType()))
                {
                    ((TextLayer)elLayers[iCurrentLayer]).SetColor(cNewColor);
                }
            }
        }

        /// <summary>
        /// This method returns if the animation is complete on the selected layer.
        /// </summary>
        /// <param name="iLayer">The selected layer.</param>
        /// <returns>Return true if complete.</returns>
        public bool LayerAnimationDone(int iLayer)
        {
            return elLayers[iLayer].AnimationDone();
        }


        private void ExecuteEffectTimer(Object state)
        {
            System.Threading.Timer tImageGet = (System.Threading.Timer)state;
        }

        /// <summary>
        /// Sets the FontTable of the selected layer.
        /// </summary>
        /// <param name="ftNewFontTable">The new table.</param>
        /// <param name="iLayerNumber">The layer number.e</param>
        public void SetFontTable(FontTable ftNewFontTable, int iLayerNumber)
        {
            if (TimeOrText(elLayers[iLayerNumber].GetType()))
            {
                ((TextLayer)elLayers[iLayerNumber]).SetLayerFontTable(ftNewFontTable);
            }
        }

        /// <summary>
        /// This method sets the frame number. This is required by the player to identify frames for scheduling.
        /// </summary>
        /// <param name="iNewFrameID">The new frame ID.</param>
        public void SetFrameID(int iNewFrameID)
        {
            iFrameID = iNewFrameID;
        }

        /// <summary>
        /// This method returns the frame ID.
        /// </summary>
        /// <returns>The current frame ID.</returns>
        public int GetFrameID()
        {
            return iFrameID;
        }

        /// <summary>
        /// Sets the amount of time this frame should be held for. Used by player.
        /// </summary>
        /// <param name="iNewFrameTime">The new amount of time in MS to hold the current frame for.</param>
        public void SetFrameHoldTime(int iNewFrameTime)
        {
            iFrameHoldTime = iNewFrameTime;
        }

        /// <summary>
        /// Gets the amount of time this frame should be held for. Used by player.
        /// </summary>
        /// <returns>Int value representing the time to hold in MS.</returns>
        public int GetFrameHoldTime(bool bActualTime)
        {
            int iReturn = -1;

            if (MoreFrames && !bActualTime)
            {
                // While anything is still animating, the player is told to come back after 33 ms,
                // roughly 30 frames per second. Passing true always returns the configured hold
                // time.
                iReturn = 33;
            }
            else
            {
                iReturn = iFrameHoldTime;
            }

            return iReturn;
        }

        /// <summary>
        /// Sets the selected layer tracking.
        /// </summary>
        /// <param name="iNewTracking"></param>
        public void SetCurrentLayerTracking(int iNewTracking)
        {
            if (elLayers != null && iCurrentLayer >= 0 && elLayers.Length > iCurrentLayer)
            {
                if (TimeOrText(elLayers[iCurrentLayer].GetType()))
                {
                    ((TextLayer)(elLayers[iCurrentLayer])).SetTracking(iNewTracking);
                }
            }
        }

        /// <summary>
        /// This method returns the transition for the frame.
        /// </summary>
        /// <returns>The Transition object associated with the frame.</returns>
        public Transition GetTransition()
        {
            return tTransition;
        }

        /// <summary>
        /// Replaces the transition of the frame, disposing the previous one.
        /// </summary>
        /// <param name="tNewTransition"></param>
        public void SetTransition(Transition tNewTransition)
        {
            if(tTransition != null)
            {
                // Any previous transition is disposed here, so callers must not keep using one
                // they have replaced.
                tTransition.dispose();
                tTransition = null;

            }

            tTransition = tNewTransition;

            if (tTransition != null)
            {
                // The transition frame count is cached here and left unchanged when null is
                // passed.
                iTransitionFrameNumber = tTransition.GetFrameCount();
            }
        }

        public FontTable GetLayerFontTable(int iLayer)
        {
            FontTable ftReturn = null;

            if (TimeOrText(elLayers[iLayer].GetType()))
            {
                ftReturn = ((TextLayer)elLayers[iLayer]).GetFontTable();
            }

            return ftReturn;
        }

        /// <summary>
        /// Gets the number of frames the transition should use for transition count.
        /// </summary>
        /// <returns>The number of frames the transition should use.</returns>
        public int GetTransitionFrameNumber()
        {
            return iTransitionFrameNumber;
        }

        /// <summary>
        /// Sets a new background color.
        /// </summary>
        /// <param name="cNewBackgroundColor">New color to set the background too.</param>
        public void SetBackgroundColor(Color cNewBackgroundColor)
        {
            cBackgroundColor = cNewBackgroundColor;
            Bitmap bmTemp = new Bitmap(iWidth, iHeight);

            Graphics g = Graphics.FromImage(bmTemp);
            Brush b = new SolidBrush(cNewBackgroundColor);

            g.FillRectangle(b, 0, 0, iWidth , iHeight);
            g.Dispose();
            b.Dispose();

            // The background colour is applied as the image of layer 0, so layer 0 serves as the
            // frame background and at least one layer must exist.
            UpdateLayer(0, bmTemp);
        }

        /// <summary>
        /// Returns the background color of the frame.
        /// </summary>
        /// <returns>The background color of the frame.</returns>
        public Color GetBackgroundColor()
        {
            return cBackgroundColor;
        }

        public Bitmap GetCurrentGraphicsFrame()
        {
            return bmCanvas;
        }

        public void CurrentLayerActive(bool bActive)
        {
            if (elLayers[iCurrentLayer].GetType().Equals("Scroll Layer"))
            {
                ScrollingText s = (ScrollingText)elLayers[iCurrentLayer];

                s.Selected = bActive;
            }
            
        }

        public void EnableScrollingOnSelectedFrame()
        {
            // The frame is marked animated even if the selection is not a scroll layer. A finished
            // scroll layer is restarted.
            bMoreFrames = true;
            if (elLayers != null && elLayers.Length > iCurrentLayer && iCurrentLayer >= 0 
                && elLayers[iCurrentLayer] != null && elLayers[iCurrentLayer].GetType().Equals("Scroll Layer"))
            {
                
                ScrollingText sl = (ScrollingText)elLayers[iCurrentLayer];

                if (sl.OutputDone)
                {
                    sl.EnableScroll();
                }
            }
        }

        public void CurrentLayerChangeScrollTime(int iNewTime)
        {
            if (elLayers[iCurrentLayer].GetType().Equals("Scroll Layer"))
            {

                ScrollingText sl = (ScrollingText)elLayers[iCurrentLayer];
                // Zero and negative scroll times are ignored here. SetScrollLayerTargetSpeed
                // applies any value.
                if (iNewTime > 0)
                {
                    sl.ScrollTransitionTime = iNewTime;
                }
            }
        }

        public void SetScrollLayerTargetSpeed(int TargetSpeed, int iLayer)
        {
            if (elLayers[iLayer].GetType().Equals("Scroll Layer"))
            {

                ScrollingText sl = (ScrollingText)elLayers[iLayer];
                sl.ScrollTransitionTime = TargetSpeed;
                
            }
        }

        public int GetLayerScrollSpeed(int iLayer)
        {
            int iReturn = -1;
            if (elLayers[iLayer].GetType().Equals("Scroll Layer"))
            {

                ScrollingText sl = (ScrollingText)elLayers[iLayer];
                iReturn = sl.ScrollTransitionTime;
               

            }

            return iReturn;
        }

        public Bitmap ReturnGraphicsLayers()
        {
            Bitmap bmGraphics = new Bitmap(iWidth, iHeight);
            Graphics g = Graphics.FromImage(bmGraphics);

            int iCount = 0;
            // Only the leading run of graphic layers is drawn; the loop stops at the first null or
            // non-graphic layer.
            while (iCount < iLayerNum && elLayers[iCount] != null && elLayers[iCount].GetType().Equals("Graphic Layer"))
            {
                if (elLayers[iCount].bVisible)
                {
                    int iXPosition = elLayers[iCount].GetRelativePosition().X;
                    int iYPosition = elLayers[iCount].GetRelativePosition().Y;
                    Bitmap bmTempGrafx = elLayers[iCount].GetImage();

                    Bitmap bmTempBitmap = new Bitmap(bmTempGrafx.Width * (int)iScale, bmTempGrafx.Height * (int)iScale);
                    Graphics gScaler = Graphics.FromImage(bmTempBitmap);
                    gScaler.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    // The pixel offset mode is set on the output graphics, not on gScaler.
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    gScaler.DrawImage(bmTempGrafx, 0, 0, bmTempBitmap.Width, bmTempBitmap.Height);

                    gScaler.Dispose();
                    bmTempGrafx.Dispose();

                    g.DrawImage(bmTempBitmap, new Point(iXPosition * (int)iScale, iYPosition * (int)iScale));
                    bmTempBitmap.Dispose();
                }
                iCount++;
            }

            g.Dispose();

            return bmGraphics;
        }

        public VPBitmap ReturnTextLayers()
        {
            VPBitmap vbTextLayers = new VPBitmap(iWidth, iHeight);
            
            bool bOnText = false;
            bool bScroll = false;
            bool bMore = false;

            int iCount = 0;

            // The leading graphic layers are skipped. Everything after them is treated as text and
            // cast to TextLayer.
            while (iCount < iLayerNum && elLayers[iCount] != null && elLayers[iCount].GetType().Equals("Graphic Layer"))
            {
                iCount++;
            }
            while (iCount < iLayerNum)
            {
                 bScroll = false;
                if (elLayers[iCount].bVisible && !elLayers[iCount].GetType().Equals("Time Layer"))
                {
                    int iXPosition = elLayers[iCount].GetRelativePosition().X;
                    int iYPosition = elLayers[iCount].GetRelativePosition().Y;

                    // With virtual pixels, positions are halved to match the half-resolution text
                    // bitmaps: (40,10) becomes (20,5).
                    if (bVirtualPixelEnabled)
                    {
                        iXPosition /= 2;
                        iYPosition /= 2;
                    }

                    ((TextLayer)elLayers[iCount]).SetSignMode(true);

                    if (elLayers[iCount].GetType().Equals("Scroll Layer"))
                    {
                        bScroll = true;
                    }

                    VPBitmap bmTempGrafx = null; 
                    // Only the first scroll layer whose end is not yet visible is drawn. Each
                    // later scroll layer is reset, so scroll layers play one after another rather
                    // than together.
                    if (bScroll && !bOnText)
                    {
                        bmTempGrafx = elLayers[iCount].GetImageVP();
                        vbTextLayers.DrawRectangleWithAlpha(iXPosition, iYPosition, bmTempGrafx);
                    }
                    else if (bScroll & bOnText)
                    {
                        ScrollingText st = (ScrollingText)elLayers[iCount];
                        st.EnableScroll();
                    }
                    else if (!bScroll)
                    {
                        bmTempGrafx = elLayers[iCount].GetImageVP();

                        vbTextLayers.DrawRectangleWithAlpha(iXPosition, iYPosition, bmTempGrafx);
                    }

                    if (elLayers[iCount].GetType().Equals("Scroll Layer"))
                    {
                        ScrollingText st = (ScrollingText)elLayers[iCount];

                        if (!st.OutputDone)
                        {
                            bMore = true;
                        }

                        // Once a scroll layer has not finished showing its end, all following
                        // scroll layers are held back on this pass.
                        if (!st.ScrollEndVisible)
                        {
                            bOnText = true;
                        }
                    }
                    
                }
                iCount++;
     
            }

            // Unlike the MoreFrames getter, this sets bMoreFrames to false when no scroll layer is
            // still running.
            if (bMore)
            {
                bMoreFrames = true;
            }
            else
            {
                bMoreFrames = false;
            }

            return vbTextLayers;
        }

        public Bitmap ReturnTextLayersBitmap(bool bSign)
        {
            Bitmap bmTextLayers = new Bitmap(iWidth, iHeight);

            bool bOnText = false;
            bool bScroll = false;
            bool bMore = false;

            int iCount = 0;

            while (iCount < iLayerNum && elLayers[iCount] != null && elLayers[iCount].GetType().Equals("Graphic Layer"))
            {
                iCount++;
            }
            while (iCount < iLayerNum)
            {
                bScroll = false;
                if (elLayers[iCount].bVisible)
                {
                    int iXPosition = elLayers[iCount].GetRelativePosition().X;
                    int iYPosition = elLayers[iCount].GetRelativePosition().Y;

                    ((TextLayer)elLayers[iCount]).SetSignMode(bSign);

                    if (elLayers[iCount].GetType().Equals("Scroll Layer"))
                    {
                        bScroll = true;
                    }

                    Bitmap bmTempGrafx = null;
                    if (bScroll && !bOnText)
                    {
                        bmTempGrafx = elLayers[iCount].GetImage();
                        Graphics g = Graphics.FromImage(bmTextLayers);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                        g.DrawImage(bmTempGrafx, iXPosition, iYPosition);
                        g.Dispose();
                        bmTempGrafx.Dispose();
                    }
                    else if (bScroll & bOnText)
                    {
                        ScrollingText st = (ScrollingText)elLayers[iCount];
                        st.EnableScroll();
                    }
                    else if (!bScroll)
                    {
                        bmTempGrafx = elLayers[iCount].GetImage();
                        Graphics g = Graphics.FromImage(bmTextLayers);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        g.DrawImage(bmTempGrafx, iXPosition, iYPosition);
                        g.Dispose();
                        bmTempGrafx.Dispose();

                    }

                    if (elLayers[iCount].GetType().Equals("Scroll Layer"))
                    {
                        ScrollingText st = (ScrollingText)elLayers[iCount];

                        if (!st.OutputDone)
                        {
                            bMore = true;
                        }

                        if (!st.ScrollEndVisible)
                        {
                            bOnText = true;
                        }
                    }

                }
                iCount++;

            }

            if (bMore)
            {
                bMoreFrames = true;
            }
            else
            {
                bMoreFrames = false;
            }

            return bmTextLayers;
        }

        public Bitmap ReturnMergedLayers(bool bSign)
        {
            // Text is composited over the graphic layers, and the text bitmap is released once it
            // has been merged.
            Bitmap bmGraphics = ReturnGraphicsLayers();
            Bitmap bmText = ReturnTextLayersBitmap(bSign);

            Graphics g = Graphics.FromImage(bmGraphics);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.DrawImage(bmText, 0, 0);
            g.Dispose();
            bmText.Dispose();

            return bmGraphics;
        }

        public void ReOrderlayers()
        {
            bool bNeedReset = false;

            // This needs at least one layer and the spare slot; otherwise the order is left
            // unchanged.
            if (elLayers != null && iLayerNum > 0 && iLayerNum < elLayers.Length)
            {
                int iCount = 0;


                EditLayer[] elTemp = elLayers;

                elLayers = new EditLayer[elTemp.Length];
                bCacheValid = false;
               
                int iDestCount = 0;
                // Layers are regrouped as graphic, then text, then scroll, then time. Within each
                // group the original order is kept. The selection index follows its layer to its
                // new position.
                while (iCount < iLayerNum)
                {
                    if (elTemp[iCount] != null && elTemp[iCount].GetType().Equals("Graphic Layer"))
                    {
                        if (iCurrentLayer == iCount && !bNeedReset)
                        {
                            iCurrentLayer = iDestCount;
                            bNeedReset = true;
                        }

                        elLayers[iDestCount++] = elTemp[iCount];
                    }
                    iCount++;
                }

                iCount = 0;
                while (iCount < iLayerNum)
                {
                    if (elTemp[iCount] != null && elTemp[iCount].GetType().Equals("Text Layer"))
                    {
                        if (iCurrentLayer == iCount && !bNeedReset)
                        {
                            iCurrentLayer = iDestCount;
                            bNeedReset = true;
                        }

                        elLayers[iDestCount++] = elTemp[iCount];
                    }
                    iCount++;
                }

                iCount = 0;
                while (iCount < iLayerNum)
                {
                    if (elTemp[iCount] != null && elTemp[iCount].GetType().Equals("Scroll Layer"))
                    {
                        if (iCurrentLayer == iCount && !bNeedReset)
                        {
                            iCurrentLayer = iDestCount;
                            bNeedReset = true;
                        }

                        elLayers[iDestCount++] = elTemp[iCount];
                    }
                    iCount++;
                }

                iCount = 0;
                while (iCount < iLayerNum)
                {
                    if (elTemp[iCount] != null && elTemp[iCount].GetType().Equals("Time Layer"))
                    {
                        if (iCurrentLayer == iCount && !bNeedReset)
                        {
                            iCurrentLayer = iDestCount;
                            bNeedReset = true;
                        }

                        elLayers[iDestCount++] = elTemp[iCount];
                    }
                    iCount++;
                }

                // This pass fills any remaining slots, left by null or unknown layers, from the
                // old array at the running index.
                iCount = iDestCount;
                while (iCount < iLayerNum)
                {
                    if (iCurrentLayer == iCount && !bNeedReset)
                    {
                        iCurrentLayer = iDestCount;
                        bNeedReset = true;
                    }
                    elLayers[iCount] = elTemp[iDestCount];
                    iCount++;
                    iDestCount++;
                }

            }
        }

        public int ReturnLiveTextLayerNum()
        {
            int iTimeCount = 0;
            for (int iCount = 0; iCount < iLayerNum; iCount++)
            {
                if (elLayers != null)
                {
                    if (elLayers[iCount] != null && elLayers[iCount].GetType().Equals("Time Layer"))
                    {
                        iTimeCount++;
                    }
                }
            }
            return iTimeCount;
        }

        public void ResetScrollingOnAllLayers()
        {

            if (elLayers != null)
            {

                for (int iCount = 0; iCount < iLayerNum; iCount++)
                {
                    if (elLayers[iCount] != null && elLayers[iCount].GetType().Equals("Scroll Layer"))
                    {
                        ScrollingText st = (ScrollingText)elLayers[iCount];
                        st.EnableScroll();
                    }
                }
            }
        }

        public EditLayer CopySelectedLayer()
        {
            EditLayer eTempLayer = null;

            // The copy is made with the layer's own copy constructor, so the result is independent
            // of the frame. It is null when the selection is invalid or of an unknown kind.
            if (elLayers != null && elLayers.Length > iCurrentLayer && elLayers[iCurrentLayer] != null)
            {
                EditLayer eCopiedLayer = elLayers[iCurrentLayer];

                if (eCopiedLayer.GetType().Equals("Graphic Layer"))
                {
                    eTempLayer = new EditLayer(eCopiedLayer);
                }
                else if (eCopiedLayer.GetType().Equals("Text Layer"))
                {
                    eTempLayer = new TextLayer((TextLayer)eCopiedLayer);
                }
                else if (eCopiedLayer.GetType().Equals("Time Layer"))
                {
                    eTempLayer = new TimeLayer((TimeLayer)eCopiedLayer);
                }
                else if (eCopiedLayer.GetType().Equals("Scroll Layer"))
                {
                    eTempLayer = new ScrollingText((ScrollingText)eCopiedLayer);
                }
            }

            return eTempLayer;
        }

        public void PasteLayer(EditLayer elPaste)
        {
            EditLayer eTempLayer = null;

            // The pasted layer is copied again, so the same clipboard layer can be pasted more
            // than once.
            if (elPaste.GetType().Equals("Graphic Layer"))
            {
                eTempLayer = new EditLayer(elPaste);
            }
            else if (elPaste.GetType().Equals("Text Layer"))
            {
                eTempLayer = new TextLayer((TextLayer)elPaste);
            }
            else if (elPaste.GetType().Equals("Time Layer"))
            {
                eTempLayer = new TimeLayer((TimeLayer)elPaste);
            }
            else if (elPaste.GetType().Equals("Scroll Layer"))
            {
                eTempLayer = new ScrollingText((ScrollingText)elPaste);
            }

            if (iLayerNum == -1)
            {
                iLayerNum = 0;
            }

            // The new layer is appended on top, following the same spare-slot rule as the Add
            // methods.
            Array.Resize<EditLayer>(ref elLayers, iLayerNum + 2);
            elLayers[iLayerNum] = eTempLayer;
            bCacheValid = false;

            // Pasting into an empty frame selects the new layer. Otherwise the selection is kept.
            if (iLayerNum == 0)
            {
                bmSelected.Dispose();
                bmSelected = elLayers[iLayerNum].GetImage();
                SelectAddedFirstLayer();
            }

            iLayerNum++;
        }
    }
}
