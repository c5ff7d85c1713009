namespace E_ClientCS
{
    partial class MessageEditor
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tTransitionTimer = new System.Windows.Forms.Timer(this.components);
            this.tAnimation = new System.Windows.Forms.Timer(this.components);
            this.tAutoSave = new System.Windows.Forms.Timer(this.components);
            this.tSaveTimer = new System.Windows.Forms.Timer(this.components);
            this.tRefreshCanvas = new System.Windows.Forms.Timer(this.components);
            this.tScrollingText = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiNewMessage = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSave = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCloseMessage = new System.Windows.Forms.ToolStripMenuItem();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TSMIImportMovie = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteFrameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.selectedLayerToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.entireFrameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newFrameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.liveTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tempToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.formatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.centerHorizontallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.centerVerticallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmToolBars = new System.Windows.Forms.ToolStripMenuItem();
            this.textOptionBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.frameControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmSideControlPanel = new System.Windows.Forms.ToolStripMenuItem();
            this.holdTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmPreferences = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.tsFontOption = new System.Windows.Forms.ToolStrip();
            this.tsbInsertText = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.textLayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.graphicsLayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.liveTextToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.timeToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.tempToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.dateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scrollingTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFontList = new System.Windows.Forms.ToolStripComboBox();
            this.tsFontSize = new System.Windows.Forms.ToolStripComboBox();
            this.tsbtnBold = new System.Windows.Forms.ToolStripButton();
            this.tsbtnItalic = new System.Windows.Forms.ToolStripButton();
            this.tsbtnUnderline = new System.Windows.Forms.ToolStripButton();
            this.tsFontColor = new System.Windows.Forms.ToolStripButton();
            this.btnAA = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tbSpacing = new System.Windows.Forms.ToolStripComboBox();
            this.lblScrollTime = new System.Windows.Forms.ToolStripLabel();
            this.btnScrollTextSpeed = new System.Windows.Forms.ToolStripSplitButton();
            this.slowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mediumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fastToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsFrameControl = new System.Windows.Forms.ToolStrip();
            this.tsFrameFirst = new System.Windows.Forms.ToolStripButton();
            this.tsFrameBack = new System.Windows.Forms.ToolStripButton();
            this.tsFramePlay = new System.Windows.Forms.ToolStripButton();
            this.tsFrameNext = new System.Windows.Forms.ToolStripButton();
            this.tsFrameLast = new System.Windows.Forms.ToolStripButton();
            this.tsFrameNew = new System.Windows.Forms.ToolStripButton();
            this.tsFrameDelete = new System.Windows.Forms.ToolStripButton();
            this.tslblFrameCounter = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.tstbGotoFrame = new System.Windows.Forms.ToolStripTextBox();
            this.tsbtnGoto = new System.Windows.Forms.ToolStripButton();
            this.panel4 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pbCurrentlayer = new System.Windows.Forms.PictureBox();
            this.pbBackLayer = new System.Windows.Forms.PictureBox();
            this.pbActiveTextControl = new System.Windows.Forms.PictureBox();
            this.pbCurrentFrame = new System.Windows.Forms.PictureBox();
            this.tbSideControlPanel = new System.Windows.Forms.TabControl();
            this.tpLayers = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.clbLayers = new System.Windows.Forms.CheckedListBox();
            this.pbLayerPreview = new System.Windows.Forms.PictureBox();
            this.gbHoldTime = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nudHoldTime = new System.Windows.Forms.Label();
            this.btnSetHoldTime = new System.Windows.Forms.Button();
            this.tpTransitions = new System.Windows.Forms.TabPage();
            this.lbTransitions = new System.Windows.Forms.ListBox();
            this.pTransitionPreview = new System.Windows.Forms.Panel();
            this.lblTControl1 = new System.Windows.Forms.Label();
            this.hsbTControl1 = new System.Windows.Forms.HScrollBar();
            this.cbTControl1 = new System.Windows.Forms.ComboBox();
            this.lblTControl2 = new System.Windows.Forms.Label();
            this.hsbTControl2 = new System.Windows.Forms.HScrollBar();
            this.cbTControl2 = new System.Windows.Forms.ComboBox();
            this.lblTControl3 = new System.Windows.Forms.Label();
            this.hsbTControl3 = new System.Windows.Forms.HScrollBar();
            this.cbTControl3 = new System.Windows.Forms.ComboBox();
            this.btnTransitionGo = new System.Windows.Forms.Button();
            this.btnSetTransition = new System.Windows.Forms.Button();
            this.lblText = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pbPrevious = new System.Windows.Forms.PictureBox();
            this.pbCurrent = new System.Windows.Forms.PictureBox();
            this.pbNext = new System.Windows.Forms.PictureBox();
            this.cmsLayerOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.bringToFrontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendToBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BottomToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.TopToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.RightToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.LeftToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.ContentPanel = new System.Windows.Forms.ToolStripContentPanel();
            this.menuStrip1.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.tsFontOption.SuspendLayout();
            this.tsFrameControl.SuspendLayout();
            this.panel4.SuspendLayout();
            this.tbSideControlPanel.SuspendLayout();
            this.tpLayers.SuspendLayout();
            this.gbHoldTime.SuspendLayout();
            this.tpTransitions.SuspendLayout();
            this.panel1.SuspendLayout();
            this.cmsLayerOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // tTransitionTimer
            // 
            this.tTransitionTimer.Interval = 50;
            this.tTransitionTimer.Tick += new System.EventHandler(this.tTransitionTimer_Tick);
            // 
            // tAnimation
            // 
            this.tAnimation.Tick += new System.EventHandler(this.tAnimation_Tick);
            this.tAnimation.Tick += new System.EventHandler(this.tAnimation_Tick_1);
            // 
            // tAutoSave
            // 
            this.tAutoSave.Interval = 60000;
            this.tAutoSave.Tick += new System.EventHandler(this.tAutoSave_Tick);
            // 
            // tSaveTimer
            // 
            this.tSaveTimer.Tick += new System.EventHandler(this.tSaveTimer_Tick);
            // 
            // tRefreshCanvas
            // 
            this.tRefreshCanvas.Enabled = true;
            this.tRefreshCanvas.Interval = 50;
            this.tRefreshCanvas.Tick += new System.EventHandler(this.tRefreshCavas_Tick);
            // 
            // tScrollingText
            // 
            this.tScrollingText.Interval = 50;
            this.tScrollingText.Tick += new System.EventHandler(this.tScrollingText_Tick);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.insertToolStripMenuItem,
            this.formatToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(800, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiNewMessage,
            this.loadToolStripMenuItem,
            this.tsmiSave,
            this.tsmiSaveAs,
            this.tsmiCloseMessage,
            this.importToolStripMenuItem,
            this.TSMIImportMovie,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // tsmiNewMessage
            // 
            this.tsmiNewMessage.Name = "tsmiNewMessage";
            this.tsmiNewMessage.Text = "&New";
            this.tsmiNewMessage.Click += new System.EventHandler(this.tsmiNewMessage_Click);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.Text = "&Open...";
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.LoadMessage_Click);
            // 
            // tsmiSave
            // 
            this.tsmiSave.Enabled = false;
            this.tsmiSave.Name = "tsmiSave";
            this.tsmiSave.Text = "&Save";
            this.tsmiSave.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // tsmiSaveAs
            // 
            this.tsmiSaveAs.Name = "tsmiSaveAs";
            this.tsmiSaveAs.Text = "Save &As...";
            this.tsmiSaveAs.Click += new System.EventHandler(this.tsmiSaveAs_Click);
            // 
            // tsmiCloseMessage
            // 
            this.tsmiCloseMessage.Enabled = false;
            this.tsmiCloseMessage.Name = "tsmiCloseMessage";
            this.tsmiCloseMessage.Text = "&Close";
            this.tsmiCloseMessage.Click += new System.EventHandler(this.tsmiCloseMessage_Click);
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Text = "&Import...";
            this.importToolStripMenuItem.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // TSMIImportMovie
            // 
            this.TSMIImportMovie.Name = "TSMIImportMovie";
            this.TSMIImportMovie.Text = "Import &Movie";
            this.TSMIImportMovie.Click += new System.EventHandler(this.TSMIImportMovie_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteFrameToolStripMenuItem1});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Text = "&Edit";
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Enabled = false;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Text = "&Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Enabled = false;
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Text = "&Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // deleteFrameToolStripMenuItem1
            // 
            this.deleteFrameToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectedLayerToolStripMenuItem2,
            this.entireFrameToolStripMenuItem});
            this.deleteFrameToolStripMenuItem1.Name = "deleteFrameToolStripMenuItem1";
            this.deleteFrameToolStripMenuItem1.Text = "&Delete";
            // 
            // selectedLayerToolStripMenuItem2
            // 
            this.selectedLayerToolStripMenuItem2.Name = "selectedLayerToolStripMenuItem2";
            this.selectedLayerToolStripMenuItem2.Text = "Selected Layer";
            this.selectedLayerToolStripMenuItem2.Click += new System.EventHandler(this.selectedLayerToolStripMenuItem2_Click);
            // 
            // entireFrameToolStripMenuItem
            // 
            this.entireFrameToolStripMenuItem.Name = "entireFrameToolStripMenuItem";
            this.entireFrameToolStripMenuItem.Text = "Entire Frame";
            this.entireFrameToolStripMenuItem.Click += new System.EventHandler(this.tsFrameDelete_Click);
            // 
            // insertToolStripMenuItem
            // 
            this.insertToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newFrameToolStripMenuItem,
            this.liveTextToolStripMenuItem});
            this.insertToolStripMenuItem.Name = "insertToolStripMenuItem";
            this.insertToolStripMenuItem.Text = "&Insert";
            // 
            // newFrameToolStripMenuItem
            // 
            this.newFrameToolStripMenuItem.Name = "newFrameToolStripMenuItem";
            this.newFrameToolStripMenuItem.Text = "New Frame";
            this.newFrameToolStripMenuItem.Click += new System.EventHandler(this.tsFrameNew_Click);
            // 
            // liveTextToolStripMenuItem
            // 
            this.liveTextToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.timeToolStripMenuItem,
            this.tempToolStripMenuItem,
            this.dayToolStripMenuItem});
            this.liveTextToolStripMenuItem.Name = "liveTextToolStripMenuItem";
            this.liveTextToolStripMenuItem.Text = "Live Text";
            // 
            // timeToolStripMenuItem
            // 
            this.timeToolStripMenuItem.Name = "timeToolStripMenuItem";
            this.timeToolStripMenuItem.Text = "Time";
            this.timeToolStripMenuItem.Click += new System.EventHandler(this.timeToolStripMenuItem_Click);
            // 
            // tempToolStripMenuItem
            // 
            this.tempToolStripMenuItem.Name = "tempToolStripMenuItem";
            this.tempToolStripMenuItem.Text = "Temperature";
            this.tempToolStripMenuItem.Click += new System.EventHandler(this.tempToolStripMenuItem_Click);
            // 
            // dayToolStripMenuItem
            // 
            this.dayToolStripMenuItem.Name = "dayToolStripMenuItem";
            this.dayToolStripMenuItem.Text = "Date";
            this.dayToolStripMenuItem.Click += new System.EventHandler(this.dayToolStripMenuItem_Click);
            // 
            // formatToolStripMenuItem
            // 
            this.formatToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.centerHorizontallyToolStripMenuItem,
            this.centerVerticallyToolStripMenuItem,
            this.backgroundColorToolStripMenuItem});
            this.formatToolStripMenuItem.Name = "formatToolStripMenuItem";
            this.formatToolStripMenuItem.Text = "F&ormat";
            // 
            // centerHorizontallyToolStripMenuItem
            // 
            this.centerHorizontallyToolStripMenuItem.Name = "centerHorizontallyToolStripMenuItem";
            this.centerHorizontallyToolStripMenuItem.Text = "Center Horizontally";
            this.centerHorizontallyToolStripMenuItem.Click += new System.EventHandler(this.centerHorizontallyToolStripMenuItem_Click);
            // 
            // centerVerticallyToolStripMenuItem
            // 
            this.centerVerticallyToolStripMenuItem.Name = "centerVerticallyToolStripMenuItem";
            this.centerVerticallyToolStripMenuItem.Text = "Center Vertically";
            this.centerVerticallyToolStripMenuItem.Click += new System.EventHandler(this.centerVerticallyToolStripMenuItem_Click);
            // 
            // backgroundColorToolStripMenuItem
            // 
            this.backgroundColorToolStripMenuItem.Name = "backgroundColorToolStripMenuItem";
            this.backgroundColorToolStripMenuItem.Text = "Background Color...";
            this.backgroundColorToolStripMenuItem.Click += new System.EventHandler(this.backgroundColorToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmToolBars,
            this.tsmSideControlPanel,
            this.holdTimeToolStripMenuItem,
            this.tsmPreferences,
            this.toolStripMenuItem1});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // tsmToolBars
            // 
            this.tsmToolBars.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.textOptionBarToolStripMenuItem,
            this.frameControlToolStripMenuItem});
            this.tsmToolBars.Name = "tsmToolBars";
            this.tsmToolBars.Text = "Tool Bars";
            // 
            // textOptionBarToolStripMenuItem
            // 
            this.textOptionBarToolStripMenuItem.Checked = true;
            this.textOptionBarToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.textOptionBarToolStripMenuItem.Name = "textOptionBarToolStripMenuItem";
            this.textOptionBarToolStripMenuItem.Text = "Text Options";
            this.textOptionBarToolStripMenuItem.Click += new System.EventHandler(this.textOptionBarToolStripMenuItem_Click);
            // 
            // frameControlToolStripMenuItem
            // 
            this.frameControlToolStripMenuItem.Checked = true;
            this.frameControlToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.frameControlToolStripMenuItem.Name = "frameControlToolStripMenuItem";
            this.frameControlToolStripMenuItem.Text = "Frame Control";
            this.frameControlToolStripMenuItem.Click += new System.EventHandler(this.frameControlToolStripMenuItem_Click);
            // 
            // tsmSideControlPanel
            // 
            this.tsmSideControlPanel.Checked = true;
            this.tsmSideControlPanel.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmSideControlPanel.Name = "tsmSideControlPanel";
            this.tsmSideControlPanel.Text = "Side Control Panel";
            this.tsmSideControlPanel.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // holdTimeToolStripMenuItem
            // 
            this.holdTimeToolStripMenuItem.Name = "holdTimeToolStripMenuItem";
            this.holdTimeToolStripMenuItem.Text = "Hold Times...";
            this.holdTimeToolStripMenuItem.Click += new System.EventHandler(this.holdTimeToolStripMenuItem_Click);
            // 
            // tsmPreferences
            // 
            this.tsmPreferences.Name = "tsmPreferences";
            this.tsmPreferences.Text = "Preferences";
            this.tsmPreferences.Click += new System.EventHandler(this.tsmPreferences_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Text = "toolStripMenuItem1";
            this.toolStripMenuItem1.Visible = false;
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click_1);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.panel4);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.tbSideControlPanel);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(800, 486);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 24);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(800, 536);
            this.toolStripContainer1.TabIndex = 1;
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.tsFrameControl);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.tsFontOption);
            // 
            // tsFontOption
            // 
            this.tsFontOption.Dock = System.Windows.Forms.DockStyle.None;
            this.tsFontOption.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbInsertText,
            this.toolStripDropDownButton1,
            this.tsFontList,
            this.tsFontSize,
            this.tsbtnBold,
            this.tsbtnItalic,
            this.tsbtnUnderline,
            this.tsFontColor,
            this.btnAA,
            this.toolStripLabel1,
            this.tbSpacing,
            this.lblScrollTime,
            this.btnScrollTextSpeed});
            this.tsFontOption.Location = new System.Drawing.Point(3, 0);
            this.tsFontOption.Name = "tsFontOption";
            this.tsFontOption.Size = new System.Drawing.Size(700, 25);
            this.tsFontOption.TabIndex = 0;
            // 
            // tsbInsertText
            // 
            this.tsbInsertText.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbInsertText.Name = "tsbInsertText";
            this.tsbInsertText.Text = "Text";
            this.tsbInsertText.ToolTipText = "Insert a text layer";
            this.tsbInsertText.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.textLayerToolStripMenuItem,
            this.graphicsLayerToolStripMenuItem,
            this.liveTextToolStripMenuItem1,
            this.scrollingTextToolStripMenuItem});
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Text = "Insert Layer";
            // 
            // textLayerToolStripMenuItem
            // 
            this.textLayerToolStripMenuItem.Name = "textLayerToolStripMenuItem";
            this.textLayerToolStripMenuItem.Text = "Text Layer";
            this.textLayerToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // graphicsLayerToolStripMenuItem
            // 
            this.graphicsLayerToolStripMenuItem.Name = "graphicsLayerToolStripMenuItem";
            this.graphicsLayerToolStripMenuItem.Text = "Graphics Layer...";
            this.graphicsLayerToolStripMenuItem.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // liveTextToolStripMenuItem1
            // 
            this.liveTextToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.timeToolStripMenuItem1,
            this.tempToolStripMenuItem1,
            this.dateToolStripMenuItem});
            this.liveTextToolStripMenuItem1.Name = "liveTextToolStripMenuItem1";
            this.liveTextToolStripMenuItem1.Text = "Live Text";
            // 
            // timeToolStripMenuItem1
            // 
            this.timeToolStripMenuItem1.Name = "timeToolStripMenuItem1";
            this.timeToolStripMenuItem1.Text = "Time";
            this.timeToolStripMenuItem1.Click += new System.EventHandler(this.timeToolStripMenuItem_Click);
            // 
            // tempToolStripMenuItem1
            // 
            this.tempToolStripMenuItem1.Name = "tempToolStripMenuItem1";
            this.tempToolStripMenuItem1.Text = "Temperature";
            this.tempToolStripMenuItem1.Click += new System.EventHandler(this.tempToolStripMenuItem_Click);
            // 
            // dateToolStripMenuItem
            // 
            this.dateToolStripMenuItem.Name = "dateToolStripMenuItem";
            this.dateToolStripMenuItem.Text = "Date";
            this.dateToolStripMenuItem.Click += new System.EventHandler(this.dayToolStripMenuItem_Click);
            // 
            // scrollingTextToolStripMenuItem
            // 
            this.scrollingTextToolStripMenuItem.Name = "scrollingTextToolStripMenuItem";
            this.scrollingTextToolStripMenuItem.Text = "Scrolling Text";
            this.scrollingTextToolStripMenuItem.Click += new System.EventHandler(this.scrollingTextToolStripMenuItem_Click);
            // 
            // tsFontList
            // 
            this.tsFontList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsFontList.Name = "tsFontList";
            this.tsFontList.Size = new System.Drawing.Size(140, 25);
            this.tsFontList.SelectedIndexChanged += new System.EventHandler(this.tsFontList_SelectedIndexChanged);
            this.tsFontList.Click += new System.EventHandler(this.tsFontList_Click);
            // 
            // tsFontSize
            // 
            this.tsFontSize.Items.AddRange(new object[] {
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "14",
            "16",
            "18",
            "20",
            "24",
            "28",
            "32",
            "36",
            "48",
            "72"});
            this.tsFontSize.Name = "tsFontSize";
            this.tsFontSize.Size = new System.Drawing.Size(50, 25);
            this.tsFontSize.SelectedIndexChanged += new System.EventHandler(this.tsFontSize_SelectedIndexChanged);
            this.tsFontSize.Click += new System.EventHandler(this.tsFontSize_Click);
            this.tsFontSize.TextChanged += new System.EventHandler(this.tsFontSize_TextChanged);
            // 
            // tsbtnBold
            // 
            this.tsbtnBold.CheckOnClick = true;
            this.tsbtnBold.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbtnBold.Name = "tsbtnBold";
            this.tsbtnBold.Text = "B";
            this.tsbtnBold.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // tsbtnItalic
            // 
            this.tsbtnItalic.CheckOnClick = true;
            this.tsbtnItalic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbtnItalic.Name = "tsbtnItalic";
            this.tsbtnItalic.Text = "I";
            this.tsbtnItalic.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // tsbtnUnderline
            // 
            this.tsbtnUnderline.CheckOnClick = true;
            this.tsbtnUnderline.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbtnUnderline.Name = "tsbtnUnderline";
            this.tsbtnUnderline.Text = "U";
            this.tsbtnUnderline.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // tsFontColor
            // 
            this.tsFontColor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsFontColor.Name = "tsFontColor";
            this.tsFontColor.Text = "Text Color";
            this.tsFontColor.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // btnAA
            // 
            this.btnAA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnAA.Name = "btnAA";
            this.btnAA.Text = "AA";
            this.btnAA.ToolTipText = "Anti-alias";
            this.btnAA.Click += new System.EventHandler(this.toolStripButton1_Click_1);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "Spacing:";
            // 
            // tbSpacing
            // 
            this.tbSpacing.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.tbSpacing.Name = "tbSpacing";
            this.tbSpacing.Size = new System.Drawing.Size(40, 25);
            this.tbSpacing.SelectedIndexChanged += new System.EventHandler(this.tbSpacing_SelectedIndexChanged);
            this.tbSpacing.TextChanged += new System.EventHandler(this.toolStripTextBox1_TextChanged_1);
            // 
            // lblScrollTime
            // 
            this.lblScrollTime.Name = "lblScrollTime";
            this.lblScrollTime.Text = "";
            // 
            // btnScrollTextSpeed
            // 
            this.btnScrollTextSpeed.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnScrollTextSpeed.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.slowToolStripMenuItem,
            this.mediumToolStripMenuItem,
            this.fastToolStripMenuItem});
            this.btnScrollTextSpeed.Name = "btnScrollTextSpeed";
            this.btnScrollTextSpeed.Text = "Scroll Speed";
            this.btnScrollTextSpeed.Visible = false;
            // 
            // slowToolStripMenuItem
            // 
            this.slowToolStripMenuItem.Name = "slowToolStripMenuItem";
            this.slowToolStripMenuItem.Text = "Slow";
            this.slowToolStripMenuItem.Click += new System.EventHandler(this.slowToolStripMenuItem_Click);
            // 
            // mediumToolStripMenuItem
            // 
            this.mediumToolStripMenuItem.Checked = true;
            this.mediumToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mediumToolStripMenuItem.Name = "mediumToolStripMenuItem";
            this.mediumToolStripMenuItem.Text = "Medium";
            this.mediumToolStripMenuItem.Click += new System.EventHandler(this.mediumToolStripMenuItem_Click);
            // 
            // fastToolStripMenuItem
            // 
            this.fastToolStripMenuItem.Name = "fastToolStripMenuItem";
            this.fastToolStripMenuItem.Text = "Fast";
            this.fastToolStripMenuItem.Click += new System.EventHandler(this.fastToolStripMenuItem_Click);
            // 
            // tsFrameControl
            // 
            this.tsFrameControl.Dock = System.Windows.Forms.DockStyle.None;
            this.tsFrameControl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsFrameFirst,
            this.tsFrameBack,
            this.tsFramePlay,
            this.tsFrameNext,
            this.tsFrameLast,
            this.tsFrameNew,
            this.tsFrameDelete,
            this.tslblFrameCounter,
            this.toolStripSeparator1,
            this.toolStripLabel2,
            this.tstbGotoFrame,
            this.tsbtnGoto});
            this.tsFrameControl.Location = new System.Drawing.Point(3, 25);
            this.tsFrameControl.Name = "tsFrameControl";
            this.tsFrameControl.Size = new System.Drawing.Size(500, 25);
            this.tsFrameControl.TabIndex = 1;
            // 
            // tsFrameFirst
            // 
            this.tsFrameFirst.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsFrameFirst.Name = "tsFrameFirst";
            this.tsFrameFirst.Text = "|<";
            this.tsFrameFirst.ToolTipText = "First frame";
            this.tsFrameFirst.Click += new System.EventHandler(this.tsFrameFirst_Click);
            // 
            // tsFrameBack
            // 
            this.tsFrameBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsFrameBack.Name = "tsFrameBack";
            this.tsFrameBack.Text = "<";
            this.tsFrameBack.ToolTipText = "Previous frame";
            this.tsFrameBack.Click += new System.EventHandler(this.tsFrameBack_Click);
            // 
            // tsFramePlay
            // 
            this.tsFramePlay.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsFramePlay.Name = "tsFramePlay";
            this.tsFramePlay.Text = "Play";
            this.tsFramePlay.Click += new System.EventHandler(this.tsFramePlay_Click);
            // 
            // tsFrameNext
            // 
            this.tsFrameNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsFrameNext.Name = "tsFrameNext";
            this.tsFrameNext.Text = ">";
            this.tsFrameNext.ToolTipText = "Next frame";
            this.tsFrameNext.Click += new System.EventHandler(this.tsFrameNext_Click);
            // 
            // tsFrameLast
            // 
            this.tsFrameLast.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsFrameLast.Name = "tsFrameLast";
            this.tsFrameLast.Text = ">|";
            this.tsFrameLast.ToolTipText = "Last frame";
            this.tsFrameLast.Click += new System.EventHandler(this.tsFrameLast_Click);
            // 
            // tsFrameNew
            // 
            this.tsFrameNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsFrameNew.Name = "tsFrameNew";
            this.tsFrameNew.Text = "New Frame";
            this.tsFrameNew.Click += new System.EventHandler(this.tsFrameNew_Click);
            // 
            // tsFrameDelete
            // 
            this.tsFrameDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsFrameDelete.Name = "tsFrameDelete";
            this.tsFrameDelete.Text = "Delete Frame";
            this.tsFrameDelete.Click += new System.EventHandler(this.tsFrameDelete_Click);
            // 
            // tslblFrameCounter
            // 
            this.tslblFrameCounter.Name = "tslblFrameCounter";
            this.tslblFrameCounter.Text = "Frame:1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Text = "Go to:";
            // 
            // tstbGotoFrame
            // 
            this.tstbGotoFrame.Name = "tstbGotoFrame";
            this.tstbGotoFrame.Size = new System.Drawing.Size(40, 25);
            this.tstbGotoFrame.Text = "1";
            this.tstbGotoFrame.TextChanged += new System.EventHandler(this.toolStripTextBox1_TextChanged);
            // 
            // tsbtnGoto
            // 
            this.tsbtnGoto.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbtnGoto.Name = "tsbtnGoto";
            this.tsbtnGoto.Text = "Go";
            this.tsbtnGoto.Click += new System.EventHandler(this.tsbtnGoto_Click);
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.Gray;
            this.panel4.Controls.Add(this.pictureBox1);
            this.panel4.Controls.Add(this.pbCurrentlayer);
            this.panel4.Controls.Add(this.pbBackLayer);
            this.panel4.Controls.Add(this.pbActiveTextControl);
            this.panel4.Controls.Add(this.pbCurrentFrame);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(580, 486);
            this.panel4.TabIndex = 0;
            this.panel4.Paint += new System.Windows.Forms.PaintEventHandler(this.panel4_Paint);
            this.panel4.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel4_MouseDown);
            this.panel4.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel4_MouseMove);
            this.panel4.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel4_MouseUp);
            this.panel4.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.panel4_PreviewKeyDown);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(50, 20);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // pbCurrentlayer
            // 
            this.pbCurrentlayer.Location = new System.Drawing.Point(0, 0);
            this.pbCurrentlayer.Name = "pbCurrentlayer";
            this.pbCurrentlayer.Size = new System.Drawing.Size(50, 20);
            this.pbCurrentlayer.TabIndex = 1;
            this.pbCurrentlayer.TabStop = false;
            this.pbCurrentlayer.Visible = false;
            this.pbCurrentlayer.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pbCurrentlayer_MouseClick);
            this.pbCurrentlayer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbCurrentlayer_MouseMove);
            this.pbCurrentlayer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbCurrentlayer_MouseUp);
            // 
            // pbBackLayer
            // 
            this.pbBackLayer.Location = new System.Drawing.Point(0, 0);
            this.pbBackLayer.Name = "pbBackLayer";
            this.pbBackLayer.Size = new System.Drawing.Size(50, 20);
            this.pbBackLayer.TabIndex = 2;
            this.pbBackLayer.TabStop = false;
            this.pbBackLayer.Visible = false;
            // 
            // pbActiveTextControl
            // 
            this.pbActiveTextControl.Location = new System.Drawing.Point(0, 0);
            this.pbActiveTextControl.Name = "pbActiveTextControl";
            this.pbActiveTextControl.Size = new System.Drawing.Size(50, 20);
            this.pbActiveTextControl.TabIndex = 3;
            this.pbActiveTextControl.TabStop = false;
            this.pbActiveTextControl.Visible = false;
            // 
            // pbCurrentFrame
            // 
            this.pbCurrentFrame.Image = new System.Drawing.Bitmap(1, 1);
            this.pbCurrentFrame.Location = new System.Drawing.Point(0, 0);
            this.pbCurrentFrame.Name = "pbCurrentFrame";
            this.pbCurrentFrame.Size = new System.Drawing.Size(50, 20);
            this.pbCurrentFrame.TabIndex = 4;
            this.pbCurrentFrame.TabStop = false;
            this.pbCurrentFrame.Visible = false;
            this.pbCurrentFrame.Paint += new System.Windows.Forms.PaintEventHandler(this.pbCurrentFrame_Paint);
            // 
            // tbSideControlPanel
            // 
            this.tbSideControlPanel.Controls.Add(this.tpLayers);
            this.tbSideControlPanel.Controls.Add(this.tpTransitions);
            this.tbSideControlPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.tbSideControlPanel.Location = new System.Drawing.Point(580, 0);
            this.tbSideControlPanel.Name = "tbSideControlPanel";
            this.tbSideControlPanel.SelectedIndex = 0;
            this.tbSideControlPanel.Size = new System.Drawing.Size(220, 486);
            this.tbSideControlPanel.TabIndex = 1;
            // 
            // tpLayers
            // 
            this.tpLayers.Controls.Add(this.label3);
            this.tpLayers.Controls.Add(this.clbLayers);
            this.tpLayers.Controls.Add(this.pbLayerPreview);
            this.tpLayers.Controls.Add(this.gbHoldTime);
            this.tpLayers.Location = new System.Drawing.Point(4, 22);
            this.tpLayers.Name = "tpLayers";
            this.tpLayers.Size = new System.Drawing.Size(212, 460);
            this.tpLayers.TabIndex = 0;
            this.tpLayers.Text = "Layers";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Layers";
            // 
            // clbLayers
            // 
            this.clbLayers.Location = new System.Drawing.Point(6, 24);
            this.clbLayers.Name = "clbLayers";
            this.clbLayers.Size = new System.Drawing.Size(200, 214);
            this.clbLayers.TabIndex = 1;
            this.clbLayers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbLayers_ItemCheck);
            this.clbLayers.SelectedIndexChanged += new System.EventHandler(this.clbLayers_SelectedIndexChanged);
            // 
            // pbLayerPreview
            // 
            this.pbLayerPreview.Location = new System.Drawing.Point(6, 244);
            this.pbLayerPreview.Name = "pbLayerPreview";
            this.pbLayerPreview.Size = new System.Drawing.Size(200, 60);
            this.pbLayerPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLayerPreview.TabIndex = 2;
            this.pbLayerPreview.TabStop = false;
            // 
            // gbHoldTime
            // 
            this.gbHoldTime.Controls.Add(this.label1);
            this.gbHoldTime.Controls.Add(this.nudHoldTime);
            this.gbHoldTime.Controls.Add(this.btnSetHoldTime);
            this.gbHoldTime.Location = new System.Drawing.Point(6, 310);
            this.gbHoldTime.Name = "gbHoldTime";
            this.gbHoldTime.Size = new System.Drawing.Size(200, 50);
            this.gbHoldTime.TabIndex = 3;
            this.gbHoldTime.TabStop = false;
            this.gbHoldTime.Text = "Frame Hold Time";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(60, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "ms";
            // 
            // nudHoldTime
            // 
            this.nudHoldTime.Location = new System.Drawing.Point(6, 22);
            this.nudHoldTime.Name = "nudHoldTime";
            this.nudHoldTime.Size = new System.Drawing.Size(50, 13);
            this.nudHoldTime.TabIndex = 0;
            this.nudHoldTime.Text = "2000";
            this.nudHoldTime.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.nudHoldTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.nudHoldTime_KeyPress);
            // 
            // btnSetHoldTime
            // 
            this.btnSetHoldTime.Location = new System.Drawing.Point(110, 17);
            this.btnSetHoldTime.Name = "btnSetHoldTime";
            this.btnSetHoldTime.Size = new System.Drawing.Size(84, 23);
            this.btnSetHoldTime.TabIndex = 2;
            this.btnSetHoldTime.Text = "Set...";
            this.btnSetHoldTime.Click += new System.EventHandler(this.btnSetHoldTime_Click);
            // 
            // tpTransitions
            // 
            this.tpTransitions.Controls.Add(this.pTransitionPreview);
            this.tpTransitions.Controls.Add(this.lbTransitions);
            this.tpTransitions.Controls.Add(this.lblTControl1);
            this.tpTransitions.Controls.Add(this.hsbTControl1);
            this.tpTransitions.Controls.Add(this.cbTControl1);
            this.tpTransitions.Controls.Add(this.lblTControl2);
            this.tpTransitions.Controls.Add(this.hsbTControl2);
            this.tpTransitions.Controls.Add(this.cbTControl2);
            this.tpTransitions.Controls.Add(this.lblTControl3);
            this.tpTransitions.Controls.Add(this.hsbTControl3);
            this.tpTransitions.Controls.Add(this.cbTControl3);
            this.tpTransitions.Controls.Add(this.btnTransitionGo);
            this.tpTransitions.Controls.Add(this.btnSetTransition);
            this.tpTransitions.Controls.Add(this.lblText);
            this.tpTransitions.Controls.Add(this.panel1);
            this.tpTransitions.Location = new System.Drawing.Point(4, 22);
            this.tpTransitions.Name = "tpTransitions";
            this.tpTransitions.Size = new System.Drawing.Size(212, 460);
            this.tpTransitions.TabIndex = 1;
            this.tpTransitions.Text = "Transitions";
            // 
            // lbTransitions
            // 
            this.lbTransitions.Location = new System.Drawing.Point(6, 6);
            this.lbTransitions.Name = "lbTransitions";
            this.lbTransitions.Size = new System.Drawing.Size(200, 134);
            this.lbTransitions.TabIndex = 0;
            this.lbTransitions.SelectedIndexChanged += new System.EventHandler(this.lbTransitions_SelectedIndexChanged);
            // 
            // pTransitionPreview
            // 
            this.pTransitionPreview.Location = new System.Drawing.Point(6, 6);
            this.pTransitionPreview.Name = "pTransitionPreview";
            this.pTransitionPreview.Size = new System.Drawing.Size(200, 134);
            this.pTransitionPreview.TabIndex = 14;
            this.pTransitionPreview.Visible = false;
            // 
            // lblTControl1
            // 
            this.lblTControl1.Location = new System.Drawing.Point(6, 146);
            this.lblTControl1.Name = "lblTControl1";
            this.lblTControl1.Size = new System.Drawing.Size(200, 13);
            this.lblTControl1.TabIndex = 1;
            this.lblTControl1.Visible = false;
            // 
            // hsbTControl1
            // 
            this.hsbTControl1.LargeChange = 1;
            this.hsbTControl1.Location = new System.Drawing.Point(6, 162);
            this.hsbTControl1.Name = "hsbTControl1";
            this.hsbTControl1.Size = new System.Drawing.Size(200, 17);
            this.hsbTControl1.TabIndex = 2;
            this.hsbTControl1.Visible = false;
            // 
            // cbTControl1
            // 
            this.cbTControl1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTControl1.Location = new System.Drawing.Point(6, 162);
            this.cbTControl1.Name = "cbTControl1";
            this.cbTControl1.Size = new System.Drawing.Size(200, 21);
            this.cbTControl1.TabIndex = 3;
            this.cbTControl1.Visible = false;
            // 
            // lblTControl2
            // 
            this.lblTControl2.Location = new System.Drawing.Point(6, 190);
            this.lblTControl2.Name = "lblTControl2";
            this.lblTControl2.Size = new System.Drawing.Size(200, 13);
            this.lblTControl2.TabIndex = 4;
            this.lblTControl2.Visible = false;
            // 
            // hsbTControl2
            // 
            this.hsbTControl2.LargeChange = 1;
            this.hsbTControl2.Location = new System.Drawing.Point(6, 206);
            this.hsbTControl2.Name = "hsbTControl2";
            this.hsbTControl2.Size = new System.Drawing.Size(200, 17);
            this.hsbTControl2.TabIndex = 5;
            this.hsbTControl2.Visible = false;
            // 
            // cbTControl2
            // 
            this.cbTControl2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTControl2.Location = new System.Drawing.Point(6, 206);
            this.cbTControl2.Name = "cbTControl2";
            this.cbTControl2.Size = new System.Drawing.Size(200, 21);
            this.cbTControl2.TabIndex = 6;
            this.cbTControl2.Visible = false;
            // 
            // lblTControl3
            // 
            this.lblTControl3.Location = new System.Drawing.Point(6, 234);
            this.lblTControl3.Name = "lblTControl3";
            this.lblTControl3.Size = new System.Drawing.Size(200, 13);
            this.lblTControl3.TabIndex = 7;
            this.lblTControl3.Visible = false;
            // 
            // hsbTControl3
            // 
            this.hsbTControl3.LargeChange = 1;
            this.hsbTControl3.Location = new System.Drawing.Point(6, 250);
            this.hsbTControl3.Name = "hsbTControl3";
            this.hsbTControl3.Size = new System.Drawing.Size(200, 17);
            this.hsbTControl3.TabIndex = 8;
            this.hsbTControl3.Visible = false;
            // 
            // cbTControl3
            // 
            this.cbTControl3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTControl3.Location = new System.Drawing.Point(6, 250);
            this.cbTControl3.Name = "cbTControl3";
            this.cbTControl3.Size = new System.Drawing.Size(200, 21);
            this.cbTControl3.TabIndex = 9;
            this.cbTControl3.Visible = false;
            // 
            // btnTransitionGo
            // 
            this.btnTransitionGo.Location = new System.Drawing.Point(6, 280);
            this.btnTransitionGo.Name = "btnTransitionGo";
            this.btnTransitionGo.Size = new System.Drawing.Size(95, 23);
            this.btnTransitionGo.TabIndex = 10;
            this.btnTransitionGo.Text = "Preview";
            this.btnTransitionGo.Click += new System.EventHandler(this.btnTransitionGo_Click);
            // 
            // btnSetTransition
            // 
            this.btnSetTransition.Location = new System.Drawing.Point(111, 280);
            this.btnSetTransition.Name = "btnSetTransition";
            this.btnSetTransition.Size = new System.Drawing.Size(95, 23);
            this.btnSetTransition.TabIndex = 11;
            this.btnSetTransition.Text = "Set Transition";
            this.btnSetTransition.Click += new System.EventHandler(this.btnSetTransition_Click);
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.Location = new System.Drawing.Point(6, 312);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(134, 13);
            this.lblText.TabIndex = 12;
            this.lblText.Text = "Previous / Current / Next";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pbPrevious);
            this.panel1.Controls.Add(this.pbCurrent);
            this.panel1.Controls.Add(this.pbNext);
            this.panel1.Location = new System.Drawing.Point(6, 330);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(200, 64);
            this.panel1.TabIndex = 13;
            // 
            // pbPrevious
            // 
            this.pbPrevious.Location = new System.Drawing.Point(0, 0);
            this.pbPrevious.Name = "pbPrevious";
            this.pbPrevious.Size = new System.Drawing.Size(64, 64);
            this.pbPrevious.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbPrevious.TabIndex = 0;
            this.pbPrevious.TabStop = false;
            // 
            // pbCurrent
            // 
            this.pbCurrent.Location = new System.Drawing.Point(68, 0);
            this.pbCurrent.Name = "pbCurrent";
            this.pbCurrent.Size = new System.Drawing.Size(64, 64);
            this.pbCurrent.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbCurrent.TabIndex = 1;
            this.pbCurrent.TabStop = false;
            // 
            // pbNext
            // 
            this.pbNext.Location = new System.Drawing.Point(136, 0);
            this.pbNext.Name = "pbNext";
            this.pbNext.Size = new System.Drawing.Size(64, 64);
            this.pbNext.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbNext.TabIndex = 2;
            this.pbNext.TabStop = false;
            this.pbNext.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pbNext_MouseClick);
            this.pbNext.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbNext_MouseDown);
            this.pbNext.MouseLeave += new System.EventHandler(this.pbNext_MouseLeave);
            this.pbNext.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbNext_MouseUp);
            // 
            // cmsLayerOptions
            // 
            this.cmsLayerOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bringToFrontToolStripMenuItem,
            this.sendToBackToolStripMenuItem});
            this.cmsLayerOptions.Name = "cmsLayerOptions";
            this.cmsLayerOptions.Size = new System.Drawing.Size(150, 48);
            // 
            // bringToFrontToolStripMenuItem
            // 
            this.bringToFrontToolStripMenuItem.Name = "bringToFrontToolStripMenuItem";
            this.bringToFrontToolStripMenuItem.Text = "Bring to Front";
            this.bringToFrontToolStripMenuItem.Click += new System.EventHandler(this.bringToFrontToolStripMenuItem_Click);
            // 
            // sendToBackToolStripMenuItem
            // 
            this.sendToBackToolStripMenuItem.Name = "sendToBackToolStripMenuItem";
            this.sendToBackToolStripMenuItem.Text = "Send to Back";
            this.sendToBackToolStripMenuItem.Click += new System.EventHandler(this.sendToBackToolStripMenuItem_Click);
            // 
            // BottomToolStripPanel
            // 
            this.BottomToolStripPanel.Location = new System.Drawing.Point(0, 0);
            this.BottomToolStripPanel.Name = "BottomToolStripPanel";
            this.BottomToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.BottomToolStripPanel.Size = new System.Drawing.Size(0, 0);
            // 
            // TopToolStripPanel
            // 
            this.TopToolStripPanel.Location = new System.Drawing.Point(0, 0);
            this.TopToolStripPanel.Name = "TopToolStripPanel";
            this.TopToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.TopToolStripPanel.Size = new System.Drawing.Size(0, 0);
            // 
            // RightToolStripPanel
            // 
            this.RightToolStripPanel.Location = new System.Drawing.Point(0, 0);
            this.RightToolStripPanel.Name = "RightToolStripPanel";
            this.RightToolStripPanel.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.RightToolStripPanel.Size = new System.Drawing.Size(0, 0);
            // 
            // LeftToolStripPanel
            // 
            this.LeftToolStripPanel.Location = new System.Drawing.Point(0, 0);
            this.LeftToolStripPanel.Name = "LeftToolStripPanel";
            this.LeftToolStripPanel.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.LeftToolStripPanel.Size = new System.Drawing.Size(0, 0);
            // 
            // ContentPanel
            // 
            this.ContentPanel.Size = new System.Drawing.Size(800, 486);
            // 
            // MessageEditor
            // 
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MessageEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Message Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MessageEditor_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MessageEditor_FormClosed);
            this.ResizeEnd += new System.EventHandler(this.MessageEditor_ResizeEnd);
            this.MaximumSizeChanged += new System.EventHandler(this.MessageEditor_MaximumSizeChanged);
            this.SizeChanged += new System.EventHandler(this.MessageEditor_SizeChanged);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MessageEditor_KeyPress);
            this.Resize += new System.EventHandler(this.MessageEditor_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.tsFontOption.ResumeLayout(false);
            this.tsFontOption.PerformLayout();
            this.tsFrameControl.ResumeLayout(false);
            this.tsFrameControl.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.tbSideControlPanel.ResumeLayout(false);
            this.tpLayers.ResumeLayout(false);
            this.tpLayers.PerformLayout();
            this.gbHoldTime.ResumeLayout(false);
            this.gbHoldTime.PerformLayout();
            this.tpTransitions.ResumeLayout(false);
            this.tpTransitions.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.cmsLayerOptions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
