/*
 * Implements the message editor window, where a sign message is built frame by frame from bitmap
 * layers, transitions and text, with a scratch file behind it. The constructor hides and disables
 * the parent form, then sizes the render bitmaps and off-screen buffers. It loads the transition
 * names, fonts and editor preferences, creates the working FrameEdit and opens the message.cff
 * scratch stream that MessageBuilder writes the message header into. Static fields hold the
 * message builder, render targets and save flags, so every open editor shares them. The mouse
 * handlers on the active text picture box choose a corner resize or a move from where the press
 * lands, and the resize handler rescales the canvas when the window is maximized or restored.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Timers;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using System.Deployment;
using System.Deployment.Application;
using Microsoft.Win32;
using Transitions;
using Communications;
using FrameControl;

namespace E_ClientCS
{
    public partial class MessageEditor : System.Windows.Forms.Form
    {
        /// <summary>
        /// Selector codes stored in iSelector to record which grab handle of the active text
        /// control was pressed; 0 means none, which is a plain move.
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
        /// Holds one of the selector codes above; pictureBox1_MouseDown resets it to 0 on every
        /// press before testing the corners.
        /// </summary>
        private int iSelector;
        private Bitmap bmCurrentFrame;
        /// <summary>
        /// Unscaled copy of the frame image at sign resolution; SizeToPanel enlarges it by iScale
        /// for display.
        /// </summary>
        private Bitmap bmCurrentFrameRealSize;
        private bool bMove;
        private bool bResize;
        private Point pMouseClickLocation;
        private bool bActiveTextCursor;
        /// <summary>
        /// Fixed array of 100 bitmap slots; it is allocated once in the constructor and is not
        /// resized here.
        /// </summary>
        private Bitmap[] bmArray;
        private int iAnimationCounter;
        /// <summary>
        /// Display magnification; float-typed, but SizeToPanel truncates it to a whole number of at
        /// least 1, so every sign pixel becomes an exact square block on screen.
        /// </summary>
        private float iScale;
        private int iTransparent;
        private int iActiveTextControlWidth;
        private int iActiveTextControlHeight;
        /// <summary>
        /// Position of the active text control in unscaled sign pixels; SizeToPanel multiplies it
        /// by iScale to place the picture box.
        /// </summary>
        private int iActiveTextControlRelX;
        private int iActiveTextControlRelY;
        private int iSignSizeX;
        private int iSignSizeY;
        private FrameEdit feCurrentFrame;
        private int iTestCursorLocation;
        private bool bCurrentlayerClick;
        private bool bPanel4MoveSelected;
        /// <summary>
        /// (-1,-1) marks that no mouse press on panel4 is being tracked.
        /// </summary>
        private Point pPanel4MouseDown;
        /// <summary>
        /// -1 means no selection grab point is held.
        /// </summary>
        private int iSelectionGrabPoint;
        private bool bPanel4Resize;
        private FontFamily[] fontFamilies;
        private bool bEnterText;
        private Color cTextColor;
        private Bitmap bmTextColor;
        private int iLayerNum;
        private Point pLayerSelect;
        private bool bTransitionInit;
        /// <summary>
        /// Static, so it is shared by all editor instances; each constructor replaces it with a
        /// builder on its own scratch stream.
        /// </summary>
        private static MessageBuilder mbMessage;
        private string sWorkingDirectory;
        private LayerEffectsInterface leiCurrectFrame;
        private TrackBar tbTest;
        private string sVersionNumber;
        private SignConfig scSign;
        /// <summary>
        /// Both frame numbers start at -1 and are set to 1 once the scratch file and back layer are
        /// ready.
        /// </summary>
        private int iHeaderFrameNumber;
        private int iLoadedFrameNumber;
        private Bitmap bmBack;
        private bool bDirtyFrame;
        /// <summary>
        /// True while the constructor is still setting up; cleared just before the first SetScale
        /// call.
        /// </summary>
        private bool bLoading;
        private int[] iCustomColors;
        private string sGotoFrame;
        private string sTracking;
        private string sLoadedFileName;
        private Transition tTransitionLoader;
        private int iFrameHoldTime;
        private FrameEdit feTransitionPreview;
        private Transition tCurrentTransition;
        private string sTitle;
        private TransitionDefaults[] tdTransitionDefaults;
        /// <summary>
        /// Remembers whether the window was last maximized, so MessageEditor_Resize rescales only
        /// on a change into or out of that state.
        /// </summary>
        private bool bWindowState;
        private string sDirtyFileFullPath;
        /// <summary>
        /// Save state kept static, so it is shared across editor instances rather than held per
        /// window.
        /// </summary>
        private static bool bSaveActive;
        private static bool bSaveCleanup;
        private static Stream staticSaveStream;
        private BusyDialog bdSaving;
        /// <summary>
        /// Off-screen buffers for the main canvas and the transition preview; allocated in the
        /// constructor and shared statically.
        /// </summary>
        private static BufferedGraphics grafx;
        private static BufferedGraphics grafxPreview;
        private static Graphics gRender;
        private static Bitmap bmRender;
        private static Graphics gRenderPreview;
        private static Bitmap bmRenderPreview;
        private static bool bRenderNewFrame;
        private Graphics gCanvas;
        private Graphics gCanvasPreview;
        private bool bDirtyMessage;
        private SaveWarning swDialog;
        private static bool bSaveClose;
        private bool bAnimateScrollText;
        private ColorDialog cdTextColor;
        private ColorPicker_Grayscale cpg_Hold;
        private Form fParent;
        private bool bCancelKeyPress;
        public bool bVideoImportClosed;
        private int iOldSelectedLayer;
        private bool bSelectingLayer;
        private bool bSupressSave = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer tTransitionTimer;
        private System.Windows.Forms.Timer tAnimation;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripMenuItem tsmiSave;
        private ToolStripMenuItem importToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private MenuStrip menuStrip1;
        private ToolStrip tsFontOption;
        private ToolStripButton tsbInsertText;
        private ToolStripComboBox tsFontList;
        private ToolStripButton tsbtnBold;
        private ToolStripButton tsbtnItalic;
        private ToolStripButton tsbtnUnderline;
        private ToolStripButton tsFontColor;
        private ToolStripContainer toolStripContainer1;
        private ToolStripComboBox tsFontSize;
        private ToolStrip tsFrameControl;
        private ToolStripButton tsFrameFirst;
        private ToolStripButton tsFrameBack;
        private ToolStripButton tsFrameNext;
        private ToolStripButton tsFrameLast;
        private ToolStripButton tsFramePlay;
        private ToolStripMenuItem tsmToolBars;
        private ToolStripMenuItem textOptionBarToolStripMenuItem;
        private ToolStripMenuItem frameControlToolStripMenuItem;
        private PictureBox pictureBox1;
        private PictureBox pbCurrentlayer;
        private PictureBox pbBackLayer;
        private PictureBox pbActiveTextControl;
        private PictureBox pbCurrentFrame;
        private Label label1;
        private PictureBox pbLayerPreview;
        private TabControl tbSideControlPanel;
        private TabPage tpLayers;
        private TabPage tpTransitions;
        private Label label3;
        private CheckedListBox clbLayers;
        private ContextMenuStrip cmsLayerOptions;
        private ToolStripMenuItem bringToFrontToolStripMenuItem;
        private ToolStripMenuItem sendToBackToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem deleteFrameToolStripMenuItem1;
        private ToolStripMenuItem selectedLayerToolStripMenuItem2;
        private ToolStripMenuItem entireFrameToolStripMenuItem;
        private ToolStripMenuItem tsmSideControlPanel;
        private ToolStripMenuItem tsmiNewMessage;
        private ToolStripMenuItem tsmiCloseMessage;
        private ToolStripMenuItem tsmiSaveAs;
        private ToolStripButton tsFrameNew;
        private ToolStripButton tsFrameDelete;
        private ToolStripMenuItem insertToolStripMenuItem;
        private ToolStripMenuItem newFrameToolStripMenuItem;
        private ToolStripMenuItem tsmPreferences;
        private System.Windows.Forms.Timer tAutoSave;
        private GroupBox gbHoldTime;
        private ToolStripMenuItem TSMIImportMovie;
        private ToolStripLabel tslblFrameCounter;
        private ToolStripMenuItem toolStripMenuItem1;
        internal Panel panel4;
        private ToolStripButton btnAA;
        private ToolStripMenuItem holdTimeToolStripMenuItem;
        private ToolStripTextBox tstbGotoFrame;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbtnGoto;
        private ToolStripPanel BottomToolStripPanel;
        private ToolStripPanel TopToolStripPanel;
        private ToolStripPanel RightToolStripPanel;
        private ToolStripPanel LeftToolStripPanel;
        private ToolStripContentPanel ContentPanel;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox tbSpacing;
        private ToolStripMenuItem liveTextToolStripMenuItem;
        private ToolStripMenuItem timeToolStripMenuItem;
        private ToolStripMenuItem tempToolStripMenuItem;
        private Button btnTransitionGo;
        private ListBox lbTransitions;
        private Label lblTControl3;
        private Label lblTControl2;
        private Label lblTControl1;
        private HScrollBar hsbTControl3;
        private HScrollBar hsbTControl2;
        private HScrollBar hsbTControl1;
        private ComboBox cbTControl3;
        private ComboBox cbTControl2;
        private ComboBox cbTControl1;
        private Panel panel1;
        private PictureBox pbPrevious;
        private PictureBox pbNext;
        private PictureBox pbCurrent;
        private ToolStripMenuItem dayToolStripMenuItem;
        private Label lblText;
        private Button btnSetTransition;
        private Panel pTransitionPreview;
        private ToolStripMenuItem backgroundColorToolStripMenuItem;
        private System.Windows.Forms.Timer tSaveTimer;
        private ToolStripMenuItem formatToolStripMenuItem;
        private ToolStripMenuItem centerHorizontallyToolStripMenuItem;
        private ToolStripMenuItem centerVerticallyToolStripMenuItem;
        private Button btnSetHoldTime;
        private System.Windows.Forms.Timer tRefreshCanvas;
        private Label nudHoldTime;
        private ToolStripLabel toolStripLabel2;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem textLayerToolStripMenuItem;
        private ToolStripMenuItem graphicsLayerToolStripMenuItem;
        private ToolStripMenuItem liveTextToolStripMenuItem1;
        private ToolStripMenuItem timeToolStripMenuItem1;
        private ToolStripMenuItem tempToolStripMenuItem1;
        private ToolStripMenuItem dateToolStripMenuItem;
        private ToolStripMenuItem scrollingTextToolStripMenuItem;
        private System.Windows.Forms.Timer tScrollingText;
        private ToolStripLabel lblScrollTime;
        private ToolStripSplitButton btnScrollTextSpeed;
        private ToolStripMenuItem slowToolStripMenuItem;
        private ToolStripMenuItem mediumToolStripMenuItem;
        private ToolStripMenuItem fastToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;

        /// <summary>
        /// Exposes the bSupressSave flag, which starts false, so callers can read or set it.
        /// </summary>
        public bool SupressSave
        {
            get
            {
                return this.bSupressSave;
            }

            set
            {
                bSupressSave = value;
            }
        }

        /// <summary>
        /// Takes the sign configuration that fixes the canvas size and type, the directory for the
        /// scratch file, and the form to hide while the editor is open.
        /// </summary>
        public MessageEditor(SignConfig scCurrentSign, string sNewWorkingDirectory, Form fNewParent)
        {
            fParent = fNewParent;
            try
            {
                // The parent is disabled and hidden for as long as the editor runs; any exception
                // here is ignored so construction goes on.
                fParent.Enabled = false;
                fParent.Visible = false;
            }
            catch (Exception eError)
            {
                //Just swallow it
                string sTemp;
                sTemp = eError.Message;
                sTemp = "";
            }
            bVideoImportClosed = false;
            iOldSelectedLayer = -1;
            bCancelKeyPress = false;
            bDirtyMessage = false;
            bSaveClose = false;
            bSelectingLayer = false;
            // Render bitmap at the sign's own resolution, with a Graphics kept open on it for
            // later drawing.
            bmRender = new Bitmap(scCurrentSign.GetWith(), scCurrentSign.GetHeight());
            gRender = Graphics.FromImage(bmRender);
            bDirtyFrame = false;
            // bLoading stays true through the rest of construction and is cleared near the end,
            // before SetScale.
            bLoading = true;
            bRenderNewFrame = false;
            sGotoFrame = "1";
            sTracking = "1";
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            bAnimateScrollText = false;
            // Finds the widest width and the tallest height over all screens, taken separately, so
            // the buffer covers any monitor the window can maximize on; screens of 1920x1080 and
            // 1280x1440 give a 1920x1440 buffer.
            Screen[] sTempScreen = Screen.AllScreens;
            int iCounter = 0;
            int iMaxX = 0;
            int iMaxY = 0;
            for (; iCounter < sTempScreen.Length; iCounter++)
            {
                if (sTempScreen[iCounter].Bounds.Width > iMaxX)
                    iMaxX = sTempScreen[iCounter].Bounds.Width;
                if (sTempScreen[iCounter].Bounds.Height > iMaxY)
                    iMaxY = sTempScreen[iCounter].Bounds.Height;
            }
            grafx = BufferedGraphicsManager.Current.Allocate(CreateGraphics(), new Rectangle(0, 0, iMaxX, iMaxY));
            // The preview buffer only needs to match the pTransitionPreview panel, since that is
            // all it paints.
            grafxPreview = BufferedGraphicsManager.Current.Allocate(CreateGraphics(), new Rectangle(0, 0, pTransitionPreview.Width, pTransitionPreview.Height));
            bSaveActive = false;
            bSaveCleanup = false;
            if (WindowState == FormWindowState.Maximized)
                bWindowState = true;
            else
                bWindowState = false;
            sTitle = this.Text;
            tTransitionLoader = new Transition();
            // One TransitionDefaults entry is made per transition name; with a null or empty list
            // the array is left unset.
            string[] sTransitionList = tTransitionLoader.GetTransitionList();
            iCounter = 0;
            if (sTransitionList != null)
            {
                if (sTransitionList.Length > 0)
                {
                    tdTransitionDefaults = new TransitionDefaults[sTransitionList.Length];
                    for (; iCounter < tdTransitionDefaults.Length; iCounter++)
                    {
                        tdTransitionDefaults[iCounter] = new TransitionDefaults();
                        tdTransitionDefaults[iCounter].sName = sTransitionList[iCounter];
                    }
                }
            }
            int jCounter;
            // List box filling stops at the first null name, so names after a null entry are not
            // shown even though they have defaults.
            for (jCounter = 0; sTransitionList != null && jCounter < sTransitionList.Length && sTransitionList[jCounter] != null; jCounter++)
            {
                lbTransitions.Items.Add(sTransitionList[jCounter]);
            }
            // Spacing, font size and font list indexes need that many items in each combo box, or
            // setting them throws ArgumentOutOfRangeException.
            tbSpacing.SelectedIndex = 1;
            sVersionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            scSign = scCurrentSign;
            iHeaderFrameNumber = -1;
            iLoadedFrameNumber = -1;
            // Title shows the executing assembly's version followed by New Message until a file is
            // loaded.
            this.Text = "Message Editor " + sVersionNumber + ": New Message";

            sWorkingDirectory = sNewWorkingDirectory;
            // Standalone track bar, placed and shown here but not added to a control collection in
            // this constructor.
            tbTest = new TrackBar();
            tbTest.Location = new Point(6, 228);
            tbTest.Width = 177;
            tbTest.Show();
            bTransitionInit = false;
            // Copies the picture box's starting image so the unscaled frame exists before any
            // scaling.
            bmCurrentFrameRealSize = new Bitmap(pbCurrentFrame.Image);
            bMove = false;
            bResize = false;
            bActiveTextCursor = false;
            iScale = 1.0f;
            bmArray = new Bitmap[100];
            iActiveTextControlHeight = 0;
            iActiveTextControlWidth = 0;
            iActiveTextControlRelX = 0;
            iActiveTextControlRelY = 0;
            iSelector = 0;
            // Sign dimensions are cached here and used for the working frame, the scratch builder
            // and the back layer below.
            iSignSizeX = scSign.GetWith();
            iSignSizeY = scSign.GetHeight();
            iTestCursorLocation = 0;
            bCurrentlayerClick = false;
            bPanel4MoveSelected = false;
            pPanel4MouseDown = new Point(-1, -1);
            iSelectionGrabPoint = -1;
            bPanel4Resize = false;
            bEnterText = false;
            iLayerNum = 0;
            cTextColor = Color.White;
            // Default text colour is white; SetTextColor is called at once so the colour button
            // matches it.
            SetTextColor(cTextColor);
            // Key presses on the canvas panel go to the same handler as the form's.
            panel4.KeyPress += new KeyPressEventHandler(MessageEditor_KeyPress);

            System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
            fontFamilies = fonts.Families;

            iCounter = 0;
            // Fills the font list with every installed family name before index 0 is selected
            // below; with no fonts installed that selection would throw.
            for (; iCounter < fontFamilies.Length; iCounter++)
            {
                this.tsFontList.Items.Add(fontFamilies[iCounter].Name);
            }

            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // Working frame at sign size; the IsVP flag from the sign configuration is passed to
            // it and to MessageBuilder below.
            feCurrentFrame = new FrameEdit(iSignSizeX, iSignSizeY, null, scSign.IsVP(), null);
            iAnimationCounter = 0;

            tsFontSize.SelectedIndex = 2;
            tsFontList.SelectedIndex = 0;

            //Open a file handle for creating header during editing
            System.IO.FileStream fStreamReader = System.IO.File.Open(sWorkingDirectory + "\\message.cff", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
            System.IO.Stream streamTest = fStreamReader;
            if (fStreamReader != null)
            {
                //Load scratch file as storage for the frame
                mbMessage = new MessageBuilder(streamTest, feCurrentFrame, iSignSizeX, iSignSizeY, scSign.IsVP());
                mbMessage.SetWorkingDirectory(sWorkingDirectory);
            }
            else
                Close();
            leiCurrectFrame = new LayerEffectsInterface();
            TreeNode tTest = new TreeNode("Test");
            TreeNode[] tnTest = new TreeNode[1];
            tnTest[0] = tTest;
            TreeNode tLayerTest = new TreeNode("Parent", tnTest);
            // Every new message starts with an opaque black layer the size of the sign, named
            // Back, as its lowest layer.
            Bitmap bmBackLayer = new Bitmap(scSign.GetWith(), scSign.GetHeight());
            Brush bTemp = new SolidBrush(Color.Black);
            Graphics gTemp = Graphics.FromImage(bmBackLayer);
            gTemp.FillRectangle(bTemp, 0, 0, scSign.GetWith(), scSign.GetHeight());
            AddBmpLayer(bmBackLayer, "Back");
            // The Graphics and brush are released only after the layer is added; the bitmap itself
            // is handed to AddBmpLayer and left alive.
            gTemp.Dispose();
            bTemp.Dispose();
            // iAnimationCounter is zero-based, so the label reads Frame:1 for the first frame.
            tslblFrameCounter.Text = "Frame:" + (iAnimationCounter + 1);
            // Separate black bitmap at sign size, kept in bmBack.
            bmBack = new Bitmap(iSignSizeX, iSignSizeY);
            Graphics gBmBack = Graphics.FromImage(bmBack);
            Brush bBack = new SolidBrush(Color.Black);
            gBmBack.FillRectangle(bBack, 0, 0, bmBack.Width, bmBack.Height);
            gBmBack.Dispose();
            bBack.Dispose();
            iHeaderFrameNumber = 1;
            iLoadedFrameNumber = 1;
            // The scratch file is initialised only after the back layer and frame numbers are set.
            mbMessage.InitScratchFile();
            LoadEditorPreferences();

            //Handle the in place transition display
            gCanvas=panel4.CreateGraphics();
            bmRenderPreview=new Bitmap(pTransitionPreview.Width,pTransitionPreview.Height);
            gRenderPreview = Graphics.FromImage(bmRenderPreview);
            gCanvasPreview=pTransitionPreview.CreateGraphics();
            // Loading is marked finished before SetScale so the scaling code runs as a normal
            // update.
            bLoading = false;
            SetScale();

            // Paste is enabled at start-up only if the clipboard holds a copied editor layer in
            // the custom E-Client Layer format or an ordinary bitmap.
            if (Clipboard.ContainsData("E-Client Layer") || Clipboard.ContainsData(DataFormats.Bitmap))
            {
                pasteToolStripMenuItem.Enabled = true;
            }
            UpdateTransitionWidget();
        }

        /// <summary>
        /// Returns true only for the exact, case-sensitive layer type names Text Layer, Time Layer
        /// and Scroll Layer; null and any other string give false.
        /// </summary>
        private bool TimeOrText(string sCheck)
        {
            bool bReturn = false;
            if (sCheck != null)
            {
                if (sCheck.Equals("Text Layer") || sCheck.Equals("Time Layer") || sCheck.Equals("Scroll Layer"))
                    bReturn = true;
            }
            return bReturn;
        }

        private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            //need to add a text layer
            if (iSignSizeX > 0 && iSignSizeY > 0)
            {
                // Placeholder text layer at half the sign size, truncated; a 96x32 sign gives
                // 48x16.
                Bitmap TempCanvasHold = new Bitmap((int)(iSignSizeX * .5), (int)(iSignSizeY * .5));
                Graphics Graph = Graphics.FromImage(TempCanvasHold);
                // Alpha 125 of 255 makes the placeholder roughly half transparent white, so the
                // layers below it stay visible.
                Brush background = new SolidBrush(Color.FromArgb(125, Color.White));
                Graph.FillRectangle(background, new Rectangle(0, 0, TempCanvasHold.Width, TempCanvasHold.Height));

                try
                {
                    feCurrentFrame.AddLayer(TempCanvasHold, "Text Layer");
                    // Selects index GetLayerNum() - 1, the highest layer index, right after adding
                    // the layer.
                    feCurrentFrame.SetSelectedLayer(feCurrentFrame.GetLayerNum() - 1);
                    // Only the top-left area the size of the new layer is repainted, which matches
                    // where pbCurrentlayer is placed next.
                    panel4.Invalidate(new Rectangle(0, 0, TempCanvasHold.Width, TempCanvasHold.Height));
                    pbCurrentlayer.Location = new Point(0, 0);
                }
                catch (Exception eError)
                {
                    //suppress for now
                    string sTemp;
                    sTemp = eError.Message;
                    sTemp = "";
                }
            }
        }

        /// <summary>
        /// Rebuilds the displayed frame from bmCurrentFrameRealSize at the current integer scale
        /// and, when the active text control is shown, rescales its image and position by the same
        /// factor.
        /// </summary>
        private void SizeToPanel()
        {
            if (bmCurrentFrameRealSize != null)
            {
                try
                {
                    Bitmap bmTempBitmap = new Bitmap(bmCurrentFrameRealSize);
                    //need new proper height and width
                    int iNewX = 0;
                    int iNewY = 0;
                    iScale = (float)iNewX / (float)bmCurrentFrameRealSize.Width;
                    if (((iNewY) / bmCurrentFrameRealSize.Height) < iScale)
                        iScale = (float)iNewY / (float)bmCurrentFrameRealSize.Height;
                    
                    // Scale is clamped to at least 1 and then truncated, so the frame is never
                    // shown smaller than sign size and only grows by whole multiples; 2.7 becomes
                    // 2.
                    if (iScale < 1.0f)
                        iScale = 1.0f;
                    
                    iScale = (int)iScale;
                    // Output size is the real size times the scale; a 96x32 frame at scale 3
                    // becomes 288x96.
                    Bitmap newRealSize = new Bitmap((int)(bmCurrentFrameRealSize.Width * iScale), (int)(bmCurrentFrameRealSize.Height * iScale));
                    Graphics gHoldGraphicsSize = Graphics.FromImage(newRealSize);
                    // Nearest-neighbour with a high-quality pixel offset copies each sign pixel
                    // into a sharp square block instead of blurring across neighbours.
                    gHoldGraphicsSize.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    gHoldGraphicsSize.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    gHoldGraphicsSize.DrawImage((Bitmap)bmTempBitmap, 0, 0, newRealSize.Width, newRealSize.Height);
                    pbCurrentFrame.Location = new Point(0, 0);
                    pbCurrentFrame.Image = newRealSize;

                    if (pbActiveTextControl.Visible)
                    {
                        Point pActiveTextLocal = pbActiveTextControl.Location;
                        // Text control size comes from the stored unscaled width and height, not
                        // the current picture box size, so repeated calls do not compound the
                        // scaling.
                        int iNewTextControlX = iActiveTextControlWidth * (int)iScale;
                        int iNewTestControlY = iActiveTextControlHeight * (int)iScale;

                        bmTempBitmap = new Bitmap(pbActiveTextControl.Image);
                        Bitmap bmActiveTextHold = new Bitmap(iNewTextControlX, iNewTestControlY);
                        Graphics gActiveTextHold = Graphics.FromImage(bmActiveTextHold);
                        gActiveTextHold.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        gActiveTextHold.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        gActiveTextHold.DrawImage((Bitmap)bmTempBitmap, 0, 0, bmActiveTextHold.Width, bmActiveTextHold.Height);
                        pbActiveTextControl.Image = bmActiveTextHold;

                        // Position is rebuilt from the unscaled relative offsets; RelX 10 at scale
                        // 3 puts the control at X 30.
                        pActiveTextLocal.X = iActiveTextControlRelX * (int)iScale;
                        pActiveTextLocal.Y = iActiveTextControlRelY * (int)iScale;
                        pbActiveTextControl.Location = pActiveTextLocal;
                    }
                }
                catch (Exception eError)
                {
                    string sTemp;
                    sTemp = eError.Message;
                    sTemp = "";
                }
            }
        }

        /// <summary>
        /// Rescales the canvas, then starts the transition timer.
        /// </summary>
        private void button5_Click(object sender, System.EventArgs e)
        {
            SizeToPanel();
            tTransitionTimer.Enabled = true;
        }

        private void MessageEditor_Resize(object sender, EventArgs e)
        {
            try
            {
                // Every resize while maximized rescales and redraws, and bWindowState records that
                // the window was maximized.
                if (WindowState == FormWindowState.Maximized)
                {
                    //maximized
                    SetScale();
                    feCurrentFrame.Update();
                    UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
                    bWindowState = true;
                }
                else
                {
                    //not
                    if (bWindowState)
                    {
                        bWindowState = false;
                        SetScale();
                        feCurrentFrame.Update();
                        UpdateVisibleCanvas(feCurrentFrame.GetCurrentGraphicsFrame());
                    }
                }
            }
            catch (Exception eError)
            {
                string sTemp;
                sTemp = eError.Message;
                sTemp = "";
            }
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            iSelector = 0;
            //upper left corner
            if (e.X < 6 && e.Y < 6)
            {
                bMove = false;
                bResize = true;
                // The press point is kept so the drag that follows can measure how far the corner
                // has moved.
                pMouseClickLocation = new Point(e.X, e.Y);
                iSelector = UPPERLEFT;
                return;
            }
            //upper right corner
            if (pbActiveTextControl.Width - e.X < 6 && e.Y < 6)
            {
                bMove = false;
                bResize = true;
                pMouseClickLocation = new Point(e.X, e.Y);
                iSelector = UPPERRIGHT;
                return;
            }
            //lower left corner
            if (pbActiveTextControl.Height - e.Y < 6 && e.X < 6)
            {
                bMove = false;
                bResize = true;
                pMouseClickLocation = new Point(e.X, e.Y);
                iSelector = LOWERLEFT;
                return;
            }
            //lower right corner
            if (pbActiveTextControl.Width - e.X < 6 && pbActiveTextControl.Height - e.Y < 6)
            {
                bMove = false;
                bResize = true;
                pMouseClickLocation = new Point(e.X, e.Y);
                iSelector = LOWERRIGHT;
                return;
            }
            // A press outside all four corner zones starts a move, with iSelector left at 0.
            bMove = true;
            bResize = false;
            pMouseClickLocation = new Point(e.X, e.Y);
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the button ends either a move or a resize.
            bMove = false;
            bResize = false;
        }
    }
}
