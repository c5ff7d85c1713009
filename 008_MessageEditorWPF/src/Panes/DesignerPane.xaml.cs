/*
 * Runs the slide design surface: a canvas named Layout holds the items of the timeline's selected
 * frame, surrounded by a toolbar, context menus, a status bar and shader effects. Items enter
 * through AddNewItem, or through AddNewItem_Fast when a frame is loaded, and each one gets mouse,
 * key and change handlers. Pressing an item sets SelectedPvUserControl, which swaps menus, focus
 * and the status bar and raises OnSelectionChange. Mouse moves over UnderLayout then move, resize
 * or rotate that item according to the toolbar tool, raising OnItemUpdate while dragging and
 * OnItemChangeCommitted on release. When the timeline changes frame, the canvas children are saved
 * into the outgoing frame and the new frame's items are loaded; frames not on screen get their
 * thumbnails rendered offscreen through LayoutShadow. The context menus are built only when the
 * parent raises its first-load event, so they are null before that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using MessageEditor_WPF.Effects;
using System.Windows.Media.Animation;
using MessageEditor_WPF.Rendering;
using Microsoft.Win32;
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.Utilities;
using System.Windows.Shell;
using MessageEditor_WPF.DesignItems;
using System.Windows.Interop;
using MessageEditor_WPF.Panes.Tools;
using MessageEditor_WPF.FrameManager;

namespace MessageEditor_WPF.Panes
{
    public partial class DesignerPane : UserControl
    {
        #region Globals

        #region Constants

        /// <summary>
        /// Margin around the view box while auto zoom is off. It also enters the initial scroll
        /// offset computed on first load, so the canvas starts centred.
        /// </summary>
        private const double VIEWBOX_NONAUTO_MARGIN = 100;

        #endregion

        #region Locals

        /// <summary>
        /// Backing flag for IsMonochrome; the getter returns this flag and does not inspect
        /// GridMonochrome's effect.
        /// </summary>
        private bool _ismonochrome = false;

        /// <summary>
        /// Backing field of SelectedPvUserControl. Assign it only through the property, so the
        /// status-bar subscription, menus and selection flags stay in step.
        /// </summary>
        private UserControl _SelectedPvUserControl = null;

        public MainWindow myParent { get; protected set; }

        /// <summary>
        /// Holds a copy made by SelfCopy, never the control that sits on the canvas. Paste copies
        /// it again, so one clipboard entry can be pasted many times. Writing this field directly
        /// skips the OnClipboardChanged event that the ucClipboard property raises.
        /// </summary>
        public UserControl _ucClipboard = null;

        /// <summary>
        /// Menu items kept as fields because their menus' Loaded handlers refresh them on every
        /// opening. The paste items follow IsClipboardEmpty, the move and change items get one
        /// entry per frame, and the tool items are bolded for the active tool.
        /// </summary>
        private MenuItem itemPaste_Item, itemPaste_Item_U, itemPaste_Layout, itemMove, itemMoveToNew, itemMove_U, itemMoveToNew_U, itemChange,
            itemToolsMovement, itemToolsScale, itemToolsRotate;

        /// <summary>
        /// Backing flag for IsShowingBoundingBox; it holds the requested state even while the fade
        /// animation is still running.
        /// </summary>
        private bool _IsShowingBoundingBox = false;

        #endregion

        #region Properties

        /// <summary>
        /// Slide size in canvas units, fixed at construction. Zoom multiplies it to size the view
        /// box, and Layout is given exactly this width and height.
        /// </summary>
        public Size MyCanvasSize { get; protected set; }

        /// <summary>
        /// Menu attached to the selected item only; its handlers act on SelectedPvUserControl.
        /// </summary>
        public ContextMenu MyItemsContextMenu { get; protected set; }

        /// <summary>
        /// Menu attached to every other item on the canvas. DeselectAll resets all children to it,
        /// and its handlers act on the right-clicked item through PlacementTarget.
        /// </summary>
        public ContextMenu MyUnselectedItemsContextMenu { get; protected set; }

        /// <summary>
        /// Tool chooser opened by the middle mouse button, placed over the main window.
        /// </summary>
        public ContextMenu MyTools { get; protected set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised by the SelectedPvUserControl setter after every assignment, null and unchanged
        /// values included. The event bubbles, so listeners higher in the visual tree can catch it
        /// as well as subscribers of the wrapper below.
        /// </summary>
        private static readonly RoutedEvent SelectionChangeEvent = EventManager.RegisterRoutedEvent("OnSelectionChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignerPane));

        public event RoutedEventHandler OnSelectionChange
        {
            add { AddHandler(SelectionChangeEvent, value); }
            remove { RemoveHandler(SelectionChangeEvent, value); }
        }

        /// <summary>
        /// Raised when items are added or removed and on every drag step. The pane listens to it
        /// itself, through DesignerPane_OnItemUpdate, to refresh the selected item.
        /// </summary>
        private static readonly RoutedEvent ItemUpdateEvent = EventManager.RegisterRoutedEvent("OnItemUpdate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignerPane));

        public event RoutedEventHandler OnItemUpdate
        {
            add { AddHandler(ItemUpdateEvent, value); }
            remove { RemoveHandler(ItemUpdateEvent, value); }
        }

        /// <summary>
        /// Raised on each assignment to the ucClipboard property, even when the same value is
        /// written again.
        /// </summary>
        private static readonly RoutedEvent ClipboardChangedEvent = EventManager.RegisterRoutedEvent("OnClipboardChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignerPane));

        public event RoutedEventHandler OnClipboardChanged
        {
            add { AddHandler(ClipboardChangedEvent, value); }
            remove { RemoveHandler(ClipboardChangedEvent, value); }
        }



        /// <summary>
        /// Raised after an item is added, after a mouse release on an item, and whenever an item
        /// reports OnControlChanged. This marks an edit as finished, as opposed to the continuous
        /// OnItemUpdate raised during drags.
        /// </summary>
        private static readonly RoutedEvent ItemChangeCommittedEvent = EventManager.RegisterRoutedEvent("OnItemChangeCommitted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignerPane));

        public event RoutedEventHandler OnItemChangeCommitted
        {
            add { AddHandler(ItemChangeCommittedEvent, value); }
            remove { RemoveHandler(ItemChangeCommittedEvent, value); }
        }

        #endregion

        #endregion

        /// <summary>
        /// Cursor given to each item as it is added, through AssignControlValues. SetCursor changes
        /// this value and every existing child together.
        /// </summary>
        public Cursor CurrentCursor = Cursors.Hand;

        /// <summary>
        /// Turning this on takes the monochrome shader from the resources, sets its filter colour
        /// to white and applies it to GridMonochrome; turning it off removes the effect altogether.
        /// </summary>
        public bool IsMonochrome
        {
            get { return _ismonochrome; }
            set
            {
                _ismonochrome = value;

                if (value)
                {
                    PvPixelShaderMonochrome myEffect = FindResource("ShaderEffect_Monochrome") as PvPixelShaderMonochrome;
                    myEffect.FilterColor = Colors.White;

                    GridMonochrome.Effect = myEffect;
                }
                else
                {
                    GridMonochrome.Effect = null;
                }
            }
        }

        /// <summary>
        /// Sizes Layout to the slide, wires the toolbar's tool, auto-size, zoom and undock events,
        /// and subscribes to the parent's first-load and frame-change events. Anything that needs
        /// actual sizes waits for myParent_OnFirstLoad.
        /// </summary>
        public DesignerPane(Size MyCanvasSize, MainWindow myParent)
        {
            InitializeComponent();

            this.myParent = myParent;
            this.MyCanvasSize = MyCanvasSize;
            this.Layout.Width = MyCanvasSize.Width;
            this.Layout.Height = MyCanvasSize.Height;

            myParent.OnFirstLoad += myParent_OnFirstLoad;

            pvToolbar.OnToolSelectionChanged += new RoutedEventHandler(pvToolbar_OnToolSelectionChanged);
            pvToolbar.OnAutoSizeStateChanged += new RoutedEventHandler(pvToolbar_OnAutoSizeStateChanged);
            pvToolbar.OnZoomLevelChanged += new RoutedEventHandler(pvToolbar_OnZoomLevelChanged);
            pvToolbar.OnRequestSeparateWindowEvent += new RoutedEventHandler(pvToolbar_OnRequestSeparateWindowEvent);

            // The virtual-pixel menu item is usable only when the parent works in virtual pixels.
            if (myParent.IsVirtualPixel)
            {
                itemVirtualPixels.IsEnabled = true;
            }
            else
            {
                itemVirtualPixels.IsEnabled = false;
            }

            // This parameterless overload hooks the pane and UnderLayout; the per-item overload
            // with the same name hooks single items.
            RegisterMouseEvents();

            // Starts in the non-auto layout. The first-load handler then settles the real
            // auto-size state.
            MyViewBox.Margin = new Thickness(VIEWBOX_NONAUTO_MARGIN);

            // Frame swaps on the canvas are driven entirely by the timeline's selection event.
            myParent.paneTimeline.OnSelectedFrameChanged += paneTimeline_OnSelectedFrameChanged;
        }

        /// <summary>
        /// Runs once the window is laid out, because the brush viewbox and the centring below need
        /// ActualWidth and ActualHeight.
        /// </summary>
        private void myParent_OnFirstLoad(object sender, RoutedEventArgs e)
        {
            #region Set Pixel Perfect Filter

            // PixelPerfectFrame is painted with a VisualBrush of Layout, so the pixelate shader on
            // that frame works on a rendered copy of the canvas rather than on the canvas itself.
            VisualBrush myBrush = new VisualBrush(Layout);
            myBrush.AutoLayoutContent = true;
            // An absolute viewbox covering the whole canvas maps exactly the canvas area into the
            // brush, whatever the bounds of the content.
            myBrush.Viewbox = new Rect(new Size(Layout.ActualWidth, Layout.ActualHeight));
            myBrush.ViewboxUnits = BrushMappingMode.Absolute;

            this.PixelPerfectFrame.Background = myBrush;

            #endregion

            CreateItemsContextMenu();

            // Centres the scroll position: offset = half the canvas + margin − half the pane. For
            // a 1000×500 canvas in an 800×600 pane, horizontal = 500 + 100 − 400 = 200 and
            // vertical = 250 + 100 − 300 = 50.
            double currentWidth = this.MyCanvasSize.Width / 2 + VIEWBOX_NONAUTO_MARGIN - this.ActualWidth / 2;
            double currentHeight = this.MyCanvasSize.Height / 2 + VIEWBOX_NONAUTO_MARGIN - this.ActualHeight / 2;

            sViewer.ScrollToHorizontalOffset(currentWidth);
            sViewer.ScrollToVerticalOffset(currentHeight);

            // Auto size is set true before the parent's saved preference is applied at the end, so
            // the toolbar starts from a known state.
            pvToolbar.IsAutoSize = true;

            // Scale is the default tool, and the bounding box is shown from the start.
            pvToolbar.SelectedTool = PvTools.Scale;
            this.IsShowingBoundingBox = true;

            pvToolbar.IsAutoSize = myParent.IsAutoZoomEnabled;
            // PixelPerfect is a dependency property, so its callback runs only if the saved value
            // differs from the default false.
            this.PixelPerfect = myParent.IsPixelPerfectShaderEnabled;
        }

        /// <summary>
        /// Returns a new VisualBrush of Layout framed to its current actual size. A VisualBrush
        /// keeps drawing the live canvas, which is how the selected frame's thumbnail follows edits
        /// after paneTimeline_OnSelectedFrameChanged assigns it.
        /// </summary>
        public Brush RenderCurrentView()
        {
            VisualBrush myPreview = new VisualBrush(Layout);
            myPreview.AutoLayoutContent = true;
            myPreview.Viewbox = new Rect(new Size(Layout.ActualWidth, Layout.ActualHeight));
            myPreview.ViewboxUnits = BrushMappingMode.Absolute;

            return myPreview;
        }

        /// <summary>
        /// Renders a frame that is not on screen into a fixed bitmap thumbnail. Its items are
        /// parented to LayoutShadow for the moment, the thumbnail gets a brush of that canvas,
        /// layout is forced, and the frame's render grid is captured into a bitmap that replaces
        /// the brush.
        /// </summary>
        public void RenderOffscreenView(PvFrameControl frame)
        {
            // The selected frame's items already live in Layout. A WPF element can have only one
            // visual parent, so adding them to LayoutShadow would fail.
            if (frame == myParent.paneTimeline.SelectedFrame)
            {
                throw new Exception("RenderOffscreenView cannot render a view that is currently showing!");
            }

            foreach (IPvUserControl uc in frame.MyUserControls)
            {
                UserControl ucc = uc as UserControl;
                this.LayoutShadow.Children.Add(ucc);
            }

            // An earlier bitmap thumbnail from a previous capture is handed to
            // CaptureImage.Dispose before it is replaced.
            ImageBrush old = frame.Thumbnail.Background as ImageBrush;
            if (old != null)
            {
                RenderTargetBitmap myImage = old.ImageSource as RenderTargetBitmap;
                CaptureImage.Dispose(myImage);
            }

            // The temporary brush shows LayoutShadow, which now holds this frame's items, so
            // gridRender draws them when it is captured.
            VisualBrush myPreview = new VisualBrush(LayoutShadow);
            myPreview.AutoLayoutContent = true;
            myPreview.Viewbox = new Rect(new Size(LayoutShadow.ActualWidth, LayoutShadow.ActualHeight));
            myPreview.ViewboxUnits = BrushMappingMode.Absolute;

            frame.Thumbnail.Background = myPreview;

            // Forces measure and arrange now, so the shadow canvas and the thumbnail have content
            // and sizes before the capture.
            this.UpdateLayout();

            // The capture result is used as a RenderTargetBitmap; the next call to this method
            // disposes it through the ImageBrush check above.
            ImageSource source = CaptureImage.RenderVisualToImageSource(frame.gridRender);
            RenderTargetBitmap renderedImage = source as RenderTargetBitmap;

            ImageBrush brush = new ImageBrush(renderedImage);
            frame.Thumbnail.Background = brush;

            // Clearing detaches the items, so Layout can parent them again when this frame is
            // selected.
            LayoutShadow.Children.Clear();
        }

        /// <summary>
        /// The only entry point for selection. The setter clears every selection flag, unhooks the
        /// status-bar listener from the previous item, then either focuses the underlay and hides
        /// the status bar (null) or gives the new item its menu, keyboard focus and a live status
        /// bar.
        /// </summary>
        public UserControl SelectedPvUserControl
        {
            get { return _SelectedPvUserControl; }
            set
            {
                // Runs before the assignment, so every child, the new one included, is set to
                // deselected with the unselected menu; the new item's flag is set again at the
                // end.
                DeselectAll();

                IPvUserControl oldControl = _SelectedPvUserControl as IPvUserControl;
                if (oldControl != null)
                {
                    // Removing through a new delegate works because C# delegate equality compares
                    // target and method, so this cancels the subscription made when that item was
                    // selected.
                    oldControl.OnControlChanged -= new RoutedEventHandler(StatusBar_OnControlChanged);
                }

                // The backing field is updated before ShowStatusBar and UpdateStatusBar run,
                // because those read SelectedPvUserControl.
                _SelectedPvUserControl = value;
                if (value == null)
                {
                    // Keyboard focus goes back to UnderLayout inside the pane, so the pane's
                    // KeyDown handler still receives Tab and the Ctrl shortcuts.
                    UnderLayout.Focus();
                    HideStatusBar();
                }
                else
                {
                    value.ContextMenu = MyItemsContextMenu;

                    // With keyboard focus on the item, its own control_KeyDown sees copy, cut,
                    // duplicate, delete and arrow keys before the pane does.
                    Keyboard.Focus(value);

                    ShowStatusBar();
                    UpdateStatusBar();

                    (value as IPvUserControl).OnControlChanged += new RoutedEventHandler(StatusBar_OnControlChanged);
                }

                // Marks the new selection, which DeselectAll had just cleared; a null value skips
                // this step.
                IPvUserControl control = value as IPvUserControl;
                if (control != null)
                {
                    control.Selected = true;
                }

                // The pane is the event source, so handlers can read the new selection from it.
                RoutedEventArgs newEventArgs = new RoutedEventArgs(DesignerPane.SelectionChangeEvent, this);
                RaiseEvent(newEventArgs);
            }
        }

        /// <summary>
        /// Every child of Layout must implement IPvUserControl, since the foreach casts each one to
        /// that interface and the cast throws otherwise.
        /// </summary>
        public void DeselectAll()
        {
            foreach (IPvUserControl control in Layout.Children)
            {
                (control as UserControl).ContextMenu = MyUnselectedItemsContextMenu;
                control.Selected = false;
            }
        }

        /// <summary>
        /// Setup shared by both add paths: the current tool cursor, hit testing and focusability so
        /// the item can be clicked and receive keys, and the unselected menu.
        /// </summary>
        private void AssignControlValues(UserControl Control)
        {
            Control.Cursor = CurrentCursor;
            Control.IsHitTestVisible = true;
            Control.Focusable = true;
            Control.ContextMenu = MyUnselectedItemsContextMenu;
        }

        /// <summary>
        /// Re-adds an existing item when a frame is loaded. It keeps the item's saved canvas
        /// position and raises no events. It skips the movie check, the size setup, the
        /// visual-change hook and the auto-selection that AddNewItem performs.
        /// </summary>
        private void AddNewItem_Fast(UserControl Control)
        {
            // NaN means no position was ever set, and writing 0 gives later moves a number to
            // start from. A position that is already set is left unchanged.
            if (Double.IsNaN(Canvas.GetLeft(Control)))
            {
                Canvas.SetLeft(Control, 0);
            }

            if (Double.IsNaN(Canvas.GetTop(Control)))
            {
                Canvas.SetTop(Control, 0);
            }

            (Control as IPvUserControl).OnControlChanged += new RoutedEventHandler(UserControl_OnControlChanged);

            // The same hooks as AddNewItem, so items loaded from a frame can be clicked, dragged
            // and edited with keys like new ones.
            AssignControlValues(Control);
            RegisterMouseEvents(Control);

            Layout.Children.Add(Control);
        }

        /// <summary>
        /// Adds a brand-new item. Movies first pass a video-support check. The item is placed at
        /// the origin, hooked up and added to the canvas, and new text items get their measured
        /// size. OnItemUpdate and OnItemChangeCommitted are then raised, and the item is selected
        /// with the Scale tool.
        /// </summary>
        public void AddNewItem(UserControl Control)
        {
            // Movie items need working AVI support. If the stored check holds an exception, a
            // dialog is shown and the check is rerun when the user attempted an install; if it
            // still fails, the item is dropped without any event.
            if (Control.GetType() == typeof(PvMovieControl) && MainWindow.AVIFILE_CHECK_EXCEPTION != null)
            {
                AviFileError dialog = new AviFileError();
                dialog.ShowDialog();

                if (dialog.AttemptedInstall)
                {
                    MainWindow.AVIFILE_CHECK_EXCEPTION = AviFileCheck.CheckAviFileWorks();
                }

                if (MainWindow.AVIFILE_CHECK_EXCEPTION != null)
                {
                    return;
                }
            }

            // New items always start at the canvas origin, whatever position the caller set
            // before.
            Canvas.SetLeft(Control, 0);
            Canvas.SetTop(Control, 0);

            (Control as IPvUserControl).OnControlChanged += new RoutedEventHandler(UserControl_OnControlChanged);
            (Control as IPvUserControl).OnVisualControlChanged += UserControl_OnVisualControlChanged;

            AssignControlValues(Control);
            RegisterMouseEvents(Control);

            // The item must be on the canvas before its size is read below.
            Layout.Children.Add(Control);

            // A new text item starts with its measured size, so it can be scaled and aligned.
            PvTextBlockControlBase textItem = Control as PvTextBlockControlBase;
            // NaN width means no size has been set yet. Pasted or duplicated text that already
            // carries a size keeps that size.
            if (textItem != null && Double.IsNaN(textItem.MySize.Width))
            {
                textItem.MySize = textItem.MyOriginalContentSize;
            }

            // Forces layout so the new item has actual sizes before the update listeners and the
            // status bar read them.
            this.UpdateLayout();

            // The update event makes DesignerPane_OnItemUpdate refresh whatever item is selected
            // at this moment, which is still the previous selection.
            RoutedEventArgs Wnewevent = new RoutedEventArgs(DesignerPane.ItemUpdateEvent);
            RaiseEvent(Wnewevent);

            RoutedEventArgs Wnewevent_2 = new RoutedEventArgs(DesignerPane.ItemChangeCommittedEvent);
            RaiseEvent(Wnewevent_2);

            // The tool is set before selection, so the new item is selected with Scale active.
            pvToolbar.SelectedTool = PvTools.Scale;

            this.SelectedPvUserControl = Control;
        }

        /// <summary>
        /// Every change an item reports counts as a committed edit. It is re-raised from the pane,
        /// so listeners subscribe here and not to each item.
        /// </summary>
        void UserControl_OnControlChanged(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEvent = new RoutedEventArgs(DesignerPane.ItemChangeCommittedEvent);
            RaiseEvent(newEvent);
        }

        void UserControl_OnVisualControlChanged(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Clears the selection first if this item is selected, releasing the status-bar
        /// subscription and focus before the item leaves the canvas. The control is not closed
        /// here: Delete calls Closing before this, while frame moves reuse the control.
        /// </summary>
        public void RemoveItem(UserControl Control)
        {
            // Comparing against the property means the setter runs only when the removed item is
            // the selected one.
            if (Control == SelectedPvUserControl)
            {
                SelectedPvUserControl = null;
            }

            // Removal comes before unhooking; the order does not matter for the handlers, because
            // the item is no longer on the canvas either way.
            Layout.Children.Remove(Control);

            UnregisterMouseEvents(Control);
            (Control as IPvUserControl).OnControlChanged -= new RoutedEventHandler(UserControl_OnControlChanged);

            // Forces layout, so listeners of the update event see the canvas without the item.
            this.UpdateLayout();

            RoutedEventArgs newEvent = new RoutedEventArgs(DesignerPane.ItemUpdateEvent);
            RaiseEvent(newEvent);
        }

        #region Control Mouse events

        /// <summary>
        /// Per-item input hooks. UnregisterMouseEvents must mirror this list, so that an item taken
        /// off the canvas no longer drives the pane.
        /// </summary>
        private void RegisterMouseEvents(UserControl control)
        {
            control.MouseLeftButtonUp += new MouseButtonEventHandler(PvUserControl_MouseUp);
            control.MouseLeftButtonDown += new MouseButtonEventHandler(PvUserControl_MouseDown);
            control.MouseDoubleClick += new MouseButtonEventHandler(control_MouseDoubleClick);
            control.KeyDown += new KeyEventHandler(control_KeyDown);
        }

        /// <summary>
        /// Each removal uses a new delegate, which matches the one added in RegisterMouseEvents by
        /// target and method.
        /// </summary>
        private void UnregisterMouseEvents(UserControl control)
        {
            control.MouseLeftButtonUp -= new MouseButtonEventHandler(PvUserControl_MouseUp);
            control.MouseLeftButtonDown -= new MouseButtonEventHandler(PvUserControl_MouseDown);
            control.MouseDoubleClick -= new MouseButtonEventHandler(control_MouseDoubleClick);

            control.KeyDown -= new KeyEventHandler(control_KeyDown);
        }

        #endregion

        /// <summary>
        /// Each assignment raises OnClipboardChanged. The context menus read IsClipboardEmpty each
        /// time they open, to enable Paste.
        /// </summary>
        public UserControl ucClipboard
        {
            get { return _ucClipboard; }
            set
            {
                _ucClipboard = value;

                RoutedEventArgs newEvent = new RoutedEventArgs(DesignerPane.ClipboardChangedEvent);
                RaiseEvent(newEvent);
            }
        }

        /// <summary>
        /// True only while the clipboard holds null; any stored copy counts as content.
        /// </summary>
        public bool IsClipboardEmpty
        {
            get
            {
                return ucClipboard == null ? true : false;
            }
        }

        #region UI Action Manipulators

        /// <summary>
        /// The sender must implement IPvDuplicable. The clipboard receives a copy, so later edits
        /// to the original do not change what is pasted. A null sender does nothing.
        /// </summary>
        public void Copy(object sender)
        {
            if (sender != null)
            {
                UserControl output = (sender as MessageEditor_WPF.Saving.IPvDuplicable).SelfCopy() as UserControl;
                ucClipboard = output;
            }
        }

        /// <summary>
        /// Pastes a fresh copy of the clipboard each time, so the stored copy never enters the
        /// canvas itself. AddNewItem already selects the item; the assignment after it raises
        /// OnSelectionChange once more.
        /// </summary>
        public void Paste()
        {
            if (ucClipboard != null)
            {
                pvToolbar.SelectedTool = PvTools.Scale;

                // Copying again here is what allows repeated pastes of the same clipboard entry.
                UserControl output = (ucClipboard as MessageEditor_WPF.Saving.IPvDuplicable).SelfCopy() as UserControl;
                this.AddNewItem(output);

                // A second selection of the same item, which repeats the setter's deselect, focus
                // and status-bar work.
                this.SelectedPvUserControl = output;
            }
        }

        /// <summary>
        /// Copies the item to the clipboard, takes it off the canvas directly through
        /// Layout.Children, and clears the selection.
        /// </summary>
        public void Cut(object sender)
        {
            if (sender != null)
            {
                UserControl output = (sender as MessageEditor_WPF.Saving.IPvDuplicable).SelfCopy() as UserControl;
                ucClipboard = output;

                // Works on Layout.Children directly rather than through RemoveItem, so no
                // OnItemUpdate is raised for this removal.
                Layout.Children.Remove(sender as UserControl);
                this.SelectedPvUserControl = null;
            }
        }

        /// <summary>
        /// Places a copy of the item through AddNewItem, so the duplicate starts at the origin and
        /// becomes the selection; the clipboard is left unchanged.
        /// </summary>
        public void Duplicate(object sender)
        {
            if (sender != null)
            {
                UserControl output = (sender as MessageEditor_WPF.Saving.IPvDuplicable).SelfCopy() as UserControl;

                pvToolbar.SelectedTool = PvTools.Scale;

                this.AddNewItem(output);

                this.SelectedPvUserControl = output;
            }
        }

        /// <summary>
        /// Unlike Cut and the frame moves, this calls the item's Closing before RemoveItem, because
        /// the control is discarded for good.
        /// </summary>
        public void Delete(object sender)
        {
            if (sender != null)
            {
                (sender as IPvUserControl).Closing();
                this.RemoveItem(sender as UserControl);
            }
        }

        /// <summary>
        /// Adds a text block with default text at the origin. The two overloads below fill in the
        /// missing text or location.
        /// </summary>
        public void AddTextBlockItem()
        {
            string myText = @"Text Block";

            Point myPoint = new Point(0, 0);

            AddTextBlockItem(myText, myPoint);
        }

        public void AddTextBlockItem(string Text)
        {
            Point myPoint = new Point(0, 0);

            AddTextBlockItem(Text, myPoint);
        }

        /// <summary>
        /// NaN width and height let the text block size itself to its content; the position goes
        /// through MyLocation.
        /// </summary>
        public void AddTextBlockItem(string Text, Point Location)
        {
            PvTextBlockControl control = new PvTextBlockControl(this, myParent.MySize, false);

            // MySize stays unset here, so AddNewItem gives the text its measured content size.
            control.Width = double.NaN;
            control.Height = double.NaN;

            control.MyText = Text;
            control.MyLocation = Location;

            this.AddNewItem(control);
        }

        private void AddImageItem()
        {
            string value = "";
            Point myPoint = new Point(0, 0);

            AddImageItem(value, myPoint);
        }

        private void AddImageItem(string ImageUri)
        {
            Point myPoint = new Point(0, 0);

            AddImageItem(ImageUri, myPoint);
        }

        /// <summary>
        /// The image control gets NaN width and height, so it sizes itself. Its position is set
        /// through the Canvas attached properties, and AddNewItem then places it at the origin.
        /// </summary>
        private void AddImageItem(string ImageUri, Point Location)
        {
            PvImageControl control = new PvImageControl(this, myParent.MySize);

            control.Width = double.NaN;
            control.Height = double.NaN;

            control.MySource = ImageUri;

            Canvas.SetLeft(control, Location.X);
            Canvas.SetTop(control, Location.Y);

            this.AddNewItem(control);
        }

        /// <summary>
        /// Adds a movie at the origin. It goes through AddNewItem's video-support check, so it may
        /// not be added at all.
        /// </summary>
        private void AddMovie()
        {
            PvMovieControl control = new PvMovieControl(this, myParent.MySize);

            control.Width = double.NaN;
            control.Height = double.NaN;

            Canvas.SetLeft(control, 0);
            Canvas.SetTop(control, 0);

            this.AddNewItem(control);
        }

        /// <summary>
        /// The live-data item follows the parent's virtual-pixel mode and starts out showing the
        /// date.
        /// </summary>
        public void AddLiveDataItem()
        {
            PvLiveDataControl control = new PvLiveDataControl(this, myParent.MySize, false);
            control.IsVirtualPixel = myParent.IsVirtualPixel;
            control.MyLocation = new Point(0, 0);
            control.MyLiveDataType = LiveDataTypes.Date;

            this.AddNewItem(control);
        }

        /// <summary>
        /// Scrolling text is added at the origin with its default content.
        /// </summary>
        public void AddScrollingText()
        {
            PvScrollingText control = new PvScrollingText(this, myParent.MySize, false);

            control.MyLocation = new Point(0, 0);

            this.AddNewItem(control);
        }

        /// <summary>
        /// The simple text block also takes the parent's virtual-pixel mode in its constructor.
        /// </summary>
        public void AddSimpleText()
        {
            PvSimpleTextBlockControl control = new PvSimpleTextBlockControl(this, myParent.MySize, false, myParent.IsVirtualPixel);

            control.MyLocation = new Point(0, 0);


            this.AddNewItem(control);
        }

        #endregion

        #region ContextMenu

        /// <summary>
        /// Builds four menus once, at first load: MyItemsContextMenu for the selected item,
        /// MyUnselectedItemsContextMenu for the other items, a fixed menu on UnderLayout for the
        /// empty canvas, and the MyTools chooser. In the item menus, the plain handlers act on
        /// SelectedPvUserControl and the _U handlers act on the menu's PlacementTarget.
        /// </summary>
        private void CreateItemsContextMenu()
        {
            #region MyItemsContextMenu

            this.MyItemsContextMenu = new ContextMenu();

            // Create the MenuItem for Editing.
            MenuItem itemEdit = new MenuItem() { Header = "Edit" };

            // Create the MenuItem for Cutting.
            MenuItem itemCut = new MenuItem() { Header = "Cut" };

            // Create the MenuItem for Copying.
            MenuItem itemCopy = new MenuItem() { Header = "Copy" };

            // Create the MenuItem for Pasting.
            MenuItem itemPaste = new MenuItem() { Header = "Paste" };
            // Kept so that MyItemsContextMenu_Loaded can enable it only when the clipboard has
            // content.
            itemPaste_Item = itemPaste;

            // Create the MenuItem for Deletion.
            MenuItem itemDeletion = new MenuItem() { Header = "Remove" };

            // Create the MenuItem for Duplicating.
            MenuItem itemDuplicate = new MenuItem() { Header = "Duplicate" };

            #region Ordering

            // Create the MenuItem for Ordering.
            MenuItem itemOrdering = new MenuItem() { Header = "Order" };

            // Create the MenuItem for Moving Forward.
            MenuItem itemMoveForward = new MenuItem() { Header = "Move Forward" };

            // Create the MenuItem for Moving Backward.
            MenuItem itemMoveBackward = new MenuItem() { Header = "Move Backward" };


            // Create the MenuItem for Moving To Front.
            MenuItem itemToTop = new MenuItem() { Header = "To Front" };

            // Create the MenuItem for Moving To Back.
            MenuItem itemToBottom = new MenuItem() { Header = "To Back" };

            #endregion

            #region Frame Shift

            // Submenu rebuilt from the timeline's frames on every opening; the New Slide entry is
            // put back at its head each time.
            itemMove = new MenuItem() { Header = "Move Item To" };
            itemMoveToNew = new MenuItem() { Header = "New Slide" };

            #endregion

            // Loaded fires each time the menu opens, so the paste state and the frame list are
            // refreshed then.
            MyItemsContextMenu.Loaded += new RoutedEventHandler(MyItemsContextMenu_Loaded);

            itemEdit.Click += new RoutedEventHandler(itemEdit_Click);
            itemCut.Click += new RoutedEventHandler(itemCut_Click);
            itemCopy.Click += new RoutedEventHandler(itemCopy_Click);
            itemPaste.Click += new RoutedEventHandler(itemPaste_Click);
            itemDeletion.Click += new RoutedEventHandler(itemDelete_Click);
            itemDuplicate.Click += new RoutedEventHandler(itemDuplicate_Click);

            itemMoveForward.Click += new RoutedEventHandler(itemMoveUp_Click);
            itemMoveBackward.Click += new RoutedEventHandler(itemMoveDown_Click);
            itemToTop.Click += new RoutedEventHandler(itemToTop_Click);
            itemToBottom.Click += new RoutedEventHandler(itemToBottom_Click);

            itemMoveToNew.Click += itemMoveToNew_Click;

            itemOrdering.Items.Add(itemMoveForward);
            itemOrdering.Items.Add(itemMoveBackward);
            itemOrdering.Items.Add(itemToTop);
            itemOrdering.Items.Add(itemToBottom);

            MyItemsContextMenu.Items.Add(itemEdit);
            MyItemsContextMenu.Items.Add(new Separator());
            MyItemsContextMenu.Items.Add(itemCut);
            MyItemsContextMenu.Items.Add(itemCopy);
            MyItemsContextMenu.Items.Add(itemPaste);
            MyItemsContextMenu.Items.Add(new Separator());
            MyItemsContextMenu.Items.Add(itemDeletion);
            MyItemsContextMenu.Items.Add(itemDuplicate);
            MyItemsContextMenu.Items.Add(new Separator());
            MyItemsContextMenu.Items.Add(itemOrdering);
            MyItemsContextMenu.Items.Add(itemMove);
            #endregion

            #region MyUnselectedItemsContextMenu

            // Same layout as the selected-item menu, with Select in place of Edit at the top.
            this.MyUnselectedItemsContextMenu = new ContextMenu();

            #region Initializing Items

            // Create the MenuItem for Selecting.
            MenuItem itemSelect = new MenuItem() { Header = "Select" };

            // Create the MenuItem for Editing.
            MenuItem itemEdit_U = new MenuItem();
            itemEdit_U.Header = "Edit";

            // Create the MenuItem for Cutting.
            MenuItem itemCut_U = new MenuItem() { Header = "Cut" };

            // Create the MenuItem for Copying.
            MenuItem itemCopy_U = new MenuItem() { Header = "Copy" };

            // Create the MenuItem for Pasting.
            MenuItem itemPaste_U = new MenuItem() { Header = "Paste" };
            // Kept for MyUnselectedItemsContextMenu_Loaded, which enables it only when the
            // clipboard has content.
            itemPaste_Item_U = itemPaste_U;

            // Create the MenuItem for Deletion.
            MenuItem itemDelete_U = new MenuItem() { Header = "Remove" };

            // Create the MenuItem for Duplicating.
            MenuItem itemDuplicate_U = new MenuItem() { Header = "Duplicate" };

            #region Ordering

            // Create the MenuItem for Ordering.
            MenuItem itemOrdering_U = new MenuItem() { Header = "Order" };

            // Create the MenuItem for Moving Forward.
            MenuItem itemMoveForward_U = new MenuItem() { Header = "Move Forward" };

            // Create the MenuItem for Moving Backward.
            MenuItem itemMoveBackward_U = new MenuItem() { Header = "Move Backward" };


            // Create the MenuItem for Moving To Front.
            MenuItem itemToTop_U = new MenuItem() { Header = "To Front" };

            // Create the MenuItem for Moving To Back.
            MenuItem itemToBottom_U = new MenuItem() { Header = "To Back" };

            #endregion

            #region Frame Shift

            // Separate move items are needed because one MenuItem cannot sit in two menus at once.
            itemMove_U = new MenuItem() { Header = "Move Item To" };
            itemMoveToNew_U = new MenuItem() { Header = "New Slide" };

            #endregion

            #endregion

            // Refreshes paste and the frame list each time any unselected item's menu opens.
            MyUnselectedItemsContextMenu.Loaded += new RoutedEventHandler(MyUnselectedItemsContextMenu_Loaded);

            itemCut_U.Click += new RoutedEventHandler(itemCut_U_Click);
            itemEdit_U.Click += itemEdit_U_Click;
            itemCopy_U.Click += new RoutedEventHandler(itemCopy_U_Click);
            itemPaste_U.Click += new RoutedEventHandler(itemPaste_U_Click);
            itemSelect.Click += new RoutedEventHandler(itemSelect_U_Click);
            itemDelete_U.Click += new RoutedEventHandler(itemDelete_U_Click);
            itemDuplicate_U.Click += new RoutedEventHandler(itemDuplicate_U_Click);

            itemMoveForward_U.Click += new RoutedEventHandler(itemMoveUp_U_Click);
            itemMoveBackward_U.Click += new RoutedEventHandler(itemMoveDown_U_Click);
            itemToTop_U.Click += new RoutedEventHandler(itemToTop_U_Click);
            itemToBottom_U.Click += new RoutedEventHandler(itemToBottom_U_Click);

            itemMoveToNew_U.Click += new RoutedEventHandler(itemMoveToNew_U_Click);

            itemOrdering_U.Items.Add(itemMoveForward_U);
            itemOrdering_U.Items.Add(itemMoveBackward_U);
            itemOrdering_U.Items.Add(itemToTop_U);
            itemOrdering_U.Items.Add(itemToBottom_U);

            MyUnselectedItemsContextMenu.Items.Add(itemSelect);
            MyUnselectedItemsContextMenu.Items.Add(new Separator());
            MyUnselectedItemsContextMenu.Items.Add(itemCut_U);
            MyUnselectedItemsContextMenu.Items.Add(itemCopy_U);
            MyUnselectedItemsContextMenu.Items.Add(itemPaste_U);
            MyUnselectedItemsContextMenu.Items.Add(new Separator());
            MyUnselectedItemsContextMenu.Items.Add(itemDelete_U);
            MyUnselectedItemsContextMenu.Items.Add(itemDuplicate_U);
            MyUnselectedItemsContextMenu.Items.Add(new Separator());
            MyUnselectedItemsContextMenu.Items.Add(itemOrdering_U);
            MyUnselectedItemsContextMenu.Items.Add(itemMove_U);

            #endregion

            #region UnderLayout ContextMenu

            // Menu for a right-click on the empty canvas: paste, jump to another slide, or open
            // the slide properties.
            System.Windows.Controls.ContextMenu myContextMenu = new System.Windows.Controls.ContextMenu();

            MenuItem itemPaste_Layout = new MenuItem() { Header = "Paste" };
            this.itemPaste_Layout = itemPaste_Layout;

            MenuItem itemChange = new MenuItem() { Header = "Change Slide To" };
            this.itemChange = itemChange;

            MenuItem itemProperty = new MenuItem() { Header = "Slide Properties" };

            myContextMenu.Loaded += new RoutedEventHandler(menuUnderLayout_Loaded);

            // Shares itemPaste_Click with the selected-item menu; both only call Paste.
            itemPaste_Layout.Click += new RoutedEventHandler(itemPaste_Click);
            itemProperty.Click += new RoutedEventHandler(itemProperties_Click);

            myContextMenu.Items.Add(itemPaste_Layout);
            myContextMenu.Items.Add(new Separator());
            myContextMenu.Items.Add(itemChange);
            myContextMenu.Items.Add(itemProperty);

            UnderLayout.ContextMenu = myContextMenu;

            #endregion

            #region Tools

            // Tool chooser opened by the middle mouse button; each entry sets the toolbar tool.
            this.MyTools = new ContextMenu();

            // Pack URIs load the icons from the application's own resources.
            Uri movementImageUri = new Uri("pack://application:,,,/MessageEditor;component/Artwork/Tools/movement(black).png",
                UriKind.Absolute);

            Uri scaleImageUri = new Uri("pack://application:,,,/MessageEditor;component/Artwork/Tools/scale(black).png",
                UriKind.Absolute);

            Uri rotateImageUri = new Uri("pack://application:,,,/MessageEditor;component/Artwork/Tools/rotate(black).png",
                UriKind.Absolute);

            // Width and height, in device-independent units, shared by all three tool icons.
            double toolsImageSize = 23;

            Image toolsMovement = new Image()
            {
                Source = new BitmapImage(movementImageUri),
                Width = toolsImageSize,
                Height = toolsImageSize
            };

            Image toolsScale = new Image()
            {
                Source = new BitmapImage(scaleImageUri),
                Width = toolsImageSize,
                Height = toolsImageSize
            };

            Image toolsRotate = new Image()
            {
                Source = new BitmapImage(rotateImageUri),
                Width = toolsImageSize,
                Height = toolsImageSize
            };

            // Each tool item carries its PvTools value in Tag, so a single click handler serves
            // all three.
            MenuItem itemToolsMovement = new MenuItem()
            {
                Header = "Movement",
                Icon = toolsMovement,
                Tag = PvTools.Movement
            };
            this.itemToolsMovement = itemToolsMovement;

            MenuItem itemToolsScale = new MenuItem()
            {
                Header = "Resize",
                Icon = toolsScale,
                Tag = PvTools.Scale
            };
            this.itemToolsScale = itemToolsScale;

            MenuItem itemToolsRotate = new MenuItem()
            {
                Header = "Rotate",
                Icon = toolsRotate,
                Tag = PvTools.Rotate
            };
            this.itemToolsRotate = itemToolsRotate;

            // The Loaded handler bolds the active tool each time the menu opens.
            this.MyTools.Loaded += new RoutedEventHandler(MyTools_Loaded);

            itemToolsMovement.Click += new RoutedEventHandler(itemTools_Click);
            itemToolsScale.Click += itemTools_Click;
            itemToolsRotate.Click += itemTools_Click;

            this.MyTools.Items.Add(itemToolsMovement);
            this.MyTools.Items.Add(new Separator());
            this.MyTools.Items.Add(itemToolsScale);
            this.MyTools.Items.Add(new Separator());
            this.MyTools.Items.Add(itemToolsRotate);

            #endregion
        }

        /// <summary>
        /// Appends one entry per timeline frame, numbered in timeline order and tagged with the
        /// frame. The selected frame is shown checked and disabled, with no click handler. Every
        /// other frame gets a thumbnail tooltip and the handler passed in.
        /// </summary>
        private void LoadFramesIntoItem(MenuItem item, RoutedEventHandler item_Click)
        {
            int FrameCounter = 0;

            foreach (PvFrameControl frame in this.myParent.paneTimeline.Frames)
            {
                MenuItem it = new MenuItem();
                // Pre-increment numbers the first frame 1: with three frames the headers read
                // Slide 1, Slide 2, Slide 3.
                it.Header = "Slide " + ++FrameCounter;
                it.Tag = frame;

                MenuItem it2 = it;

                if (this.myParent.paneTimeline.SelectedFrame != frame)
                {
                    // The preview is 200 wide at the canvas aspect ratio: a 640×320 canvas gives a
                    // height of 200 / 640 × 320 = 100. It reuses the frame's thumbnail brush.
                    it2.ToolTip = new ToolTip()
                    {
                        Content = new Grid()
                        {
                            Background = frame.Thumbnail.Background,
                            Width = 200,
                            Height = 200 / this.Layout.ActualWidth * this.Layout.ActualHeight
                        }
                    };

                    it2.Click += item_Click;
                }
                else
                {
                    // The frame on screen can't be a move or change target, so it is shown only as
                    // the current one.
                    it2.IsChecked = true;
                    it2.IsEnabled = false;
                }

                item.Items.Add(it2);
            }
        }

        #region Item ContextMenu

        /// <summary>
        /// Runs on every opening: enables paste according to the clipboard and rebuilds the move
        /// submenu, so its frames match the timeline.
        /// </summary>
        private void MyItemsContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            this.itemPaste_Item.IsEnabled = !IsClipboardEmpty;

            // Clearing first keeps repeated openings from stacking duplicate entries.
            this.itemMove.Items.Clear();
            this.itemMove.Items.Add(this.itemMoveToNew);
            this.itemMove.Items.Add(new Separator());

            LoadFramesIntoItem(this.itemMove, this.itemMoveToFrame_Num_Click);
        }

        /// <summary>
        /// Moves the selected item into another frame. It is added to that frame's list, removed
        /// from the canvas, the selection is cleared, and the target's thumbnail is rendered
        /// offscreen. Removal must come before RenderOffscreenView, since that method parents the
        /// item to LayoutShadow.
        /// </summary>
        private void itemMoveToFrame_Num_Click(object sender, RoutedEventArgs e)
        {
            PvFrameControl frame = (sender as MenuItem).Tag as PvFrameControl;
            // The item is added to the target frame before RemoveItem, because RemoveItem clears
            // the selection this line reads.
            frame.MyUserControls.Add(this.SelectedPvUserControl as IPvUserControl);

            this.RemoveItem(this.SelectedPvUserControl);

            this.SelectedPvUserControl = null;

            this.RenderOffscreenView(frame);
        }

        /// <summary>
        /// Puts the selected item into a new frame and hands it to the timeline with AddPage. The
        /// unselected-item variant uses AddPageWithoutNavigation followed by an offscreen render
        /// instead.
        /// </summary>
        private void itemMoveToNew_Click(object sender, RoutedEventArgs e)
        {
            PvFrameControl frame = new PvFrameControl(myParent, myParent.MySize);
            frame.MyUserControls.Add(this.SelectedPvUserControl as IPvUserControl);

            this.RemoveItem(this.SelectedPvUserControl);

            // The item is already off the canvas, so the new frame is its only owner.
            myParent.paneTimeline.AddPage(frame);
        }

        /// <summary>
        /// Focuses the default property editor of the selected item if it has one; otherwise
        /// nothing happens.
        /// </summary>
        private void itemEdit_Click(object sender, RoutedEventArgs e)
        {
            IPvUserControl item = this.SelectedPvUserControl as IPvUserControl;

            if (item.DefaultProperty != null)
            {
                item.DefaultProperty.FocusProperty();
            }
        }

        /// <summary>
        /// This menu hangs only on the selected item, so these handlers pass SelectedPvUserControl
        /// to the shared actions.
        /// </summary>
        private void itemCut_Click(object sender, RoutedEventArgs e)
        {
            Cut(this.SelectedPvUserControl);
        }

        private void itemCopy_Click(object sender, RoutedEventArgs e)
        {
            Copy(this.SelectedPvUserControl);
        }

        private void itemPaste_Click(object sender, RoutedEventArgs e)
        {
            Paste();
        }

        private void itemDelete_Click(object sender, RoutedEventArgs e)
        {
            Delete(this.SelectedPvUserControl);
        }

        private void itemDuplicate_Click(object sender, RoutedEventArgs e)
        {
            Duplicate(this.SelectedPvUserControl);
        }

        /// <summary>
        /// Move Forward raises the item one place in z-order within Layout.Children; Move Backward
        /// lowers it one place.
        /// </summary>
        private void itemMoveUp_Click(object sender, RoutedEventArgs e)
        {
            this.MoveUp(SelectedPvUserControl);
        }

        private void itemMoveDown_Click(object sender, RoutedEventArgs e)
        {
            this.MoveDown(SelectedPvUserControl);
        }

        /// <summary>
        /// To Front and To Back jump straight to the last or first index of Layout.Children.
        /// </summary>
        private void itemToTop_Click(object sender, RoutedEventArgs e)
        {
            this.MoveToTop(SelectedPvUserControl);
        }

        private void itemToBottom_Click(object sender, RoutedEventArgs e)
        {
            this.MoveToBottom(SelectedPvUserControl);
        }

        #endregion

        #region Unselected Item ContextMenu

        /// <summary>
        /// Same refresh as the selected-item menu, applied to the unselected-item copies.
        /// </summary>
        private void MyUnselectedItemsContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            this.itemPaste_Item_U.IsEnabled = !IsClipboardEmpty;

            this.itemMove_U.Items.Clear();
            this.itemMove_U.Items.Add(this.itemMoveToNew_U);
            this.itemMove_U.Items.Add(new Separator());

            LoadFramesIntoItem(itemMove_U, this.itemMoveToFrame_Num_U_Click);
        }

        /// <summary>
        /// The clicked entry sits in itemMove_U, which sits in the context menu, so two Parent hops
        /// reach the menu whose PlacementTarget is the right-clicked item. That item need not be
        /// the selection.
        /// </summary>
        private void itemMoveToFrame_Num_U_Click(object sender, RoutedEventArgs e)
        {
            MenuItem it = sender as MenuItem;

            // Reference to the user control
            UserControl uc = ((it.Parent as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;

            // Reference to the frame being moved to
            PvFrameControl frame = it.Tag as PvFrameControl;
            frame.MyUserControls.Add(uc as IPvUserControl);

            this.RemoveItem(uc);
            this.SelectedPvUserControl = null;

            this.RenderOffscreenView(frame);
        }

        /// <summary>
        /// Puts the right-clicked item into a new frame. The frame is added through
        /// AddPageWithoutNavigation and then rendered offscreen; RenderOffscreenView throws if that
        /// frame is the selected one.
        /// </summary>
        private void itemMoveToNew_U_Click(object sender, RoutedEventArgs e)
        {
            // Reference to the user control
            UserControl uc = (((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;

            PvFrameControl frame = new PvFrameControl(myParent, myParent.MySize);
            frame.MyUserControls.Add(uc as IPvUserControl);

            this.RemoveItem(uc);

            // The frame is added to the timeline first, then rendered, so its items are off Layout
            // when LayoutShadow takes them.
            myParent.paneTimeline.AddPageWithoutNavigation(frame);
            RenderOffscreenView(frame);
        }

        /// <summary>
        /// Top-level entries of this menu need one Parent hop to reach the menu; the Order and Move
        /// entries sit in submenus and need two.
        /// </summary>
        private void itemSelect_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            SelectedPvUserControl = uc;
        }

        private void itemEdit_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;

            IPvUserControl item = uc as IPvUserControl;

            if (item.DefaultProperty != null)
            {
                item.DefaultProperty.FocusProperty();
            }
        }

        private void itemCut_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            Cut(uc);
        }

        private void itemCopy_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            Copy(uc);
        }

        private void itemPaste_U_Click(object sender, RoutedEventArgs e)
        {
            Paste();
        }

        private void itemDelete_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            Delete(uc);
        }

        private void itemDuplicate_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            Duplicate(uc);
        }

        /// <summary>
        /// Ordering entries sit inside the Order submenu, hence the extra Parent hop.
        /// </summary>
        private void itemMoveUp_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = (((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            this.MoveUp(uc);
        }

        private void itemMoveDown_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = (((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            this.MoveDown(uc);
        }

        private void itemToTop_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = (((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            this.MoveToTop(uc);
        }

        private void itemToBottom_U_Click(object sender, RoutedEventArgs e)
        {
            UserControl uc = (((sender as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget as UserControl;
            this.MoveToBottom(uc);
        }

        #endregion

        #region UnderLayout Context Menu and Tools ContextMenu + Events

        /// <summary>
        /// Rebuilds the slide list and refreshes paste each time the underlay menu opens.
        /// </summary>
        private void menuUnderLayout_Loaded(object sender, RoutedEventArgs e)
        {
            this.itemPaste_Layout.IsEnabled = !IsClipboardEmpty;

            itemChange.Items.Clear();

            LoadFramesIntoItem(itemChange, new RoutedEventHandler(itemChange_Click));
        }

        /// <summary>
        /// Changes the timeline's selected frame. The swap on the canvas happens in
        /// paneTimeline_OnSelectedFrameChanged, which listens for that change.
        /// </summary>
        private void itemChange_Click(object sender, RoutedEventArgs e)
        {
            PvFrameControl frameToNavigateTo = (sender as MenuItem).Tag as PvFrameControl;
            myParent.paneTimeline.SelectedFrame = frameToNavigateTo;
        }

        private void itemProperties_Click(object sender, RoutedEventArgs e)
        {
            myParent.paneTimeline.ShowFramePropertiesDialog();
        }

        /// <summary>
        /// All three items are reset to regular weight first, so only the current tool ends up
        /// bold.
        /// </summary>
        private void MyTools_Loaded(object sender, RoutedEventArgs e)
        {
            this.itemToolsMovement.FontWeight = FontWeights.Regular;
            this.itemToolsRotate.FontWeight = FontWeights.Regular;
            this.itemToolsScale.FontWeight = FontWeights.Regular;

            switch (this.pvToolbar.SelectedTool)
            {
                case PvTools.Movement:
                    this.itemToolsMovement.FontWeight = FontWeights.Bold;
                    break;
                case PvTools.Rotate:
                    this.itemToolsRotate.FontWeight = FontWeights.Bold;
                    break;
                case PvTools.Scale:
                    this.itemToolsScale.FontWeight = FontWeights.Bold;
                    break;
            }
        }

        /// <summary>
        /// Reads the PvTools value stored in Tag when the menu was built.
        /// </summary>
        private void itemTools_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            pvToolbar.SelectedTool = (PvTools)item.Tag;
        }

        #endregion

        #endregion

        #region Mouse Events, Keyboard Events and Functional Code

        /// <summary>
        /// UnderLayout handles drag moves and releases in the preview (tunnelling) phase, so they
        /// run before any item handler. Its left-press handler clears the selection only when no
        /// item marked the press handled.
        /// </summary>
        private void RegisterMouseEvents()
        {
            this.UnderLayout.PreviewMouseUp += new MouseButtonEventHandler(DesignerPane_PreviewMouseUp);
            this.UnderLayout.MouseLeftButtonDown += new MouseButtonEventHandler(DesignerPane_MouseDown);
            this.UnderLayout.MouseLeave += new MouseEventHandler(DesignerPane_MouseLeave);
            this.UnderLayout.PreviewMouseMove += new MouseEventHandler(DesignerPane_PreviewMouseMove);
            // Keys that items leave unhandled bubble up to the pane's Layout_KeyDown.
            this.KeyDown += new KeyEventHandler(Layout_KeyDown);

            this.OnItemUpdate += new RoutedEventHandler(DesignerPane_OnItemUpdate);
        }

        private void Layout_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // This fixes the scrolling issue where if we change the selected item inside of a frame
            // it causes the underlaying ScrollViewer to jump around, as the Canvas interprets
            // it as a request by an item to be brought into view.
            e.Handled = true;
        }

        /// <summary>
        /// A middle press anywhere opens the tool chooser over the main window, and is marked
        /// handled so items never see it.
        /// </summary>
        private void UnderLayout_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            #region Toolbox

            if (e.ChangedButton == MouseButton.Middle)
            {
                this.MyTools.PlacementTarget = myParent;
                this.MyTools.IsOpen = true;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// Wheel with modifiers. Shift scrolls sideways, Ctrl moves the zoom slider one step when
        /// auto size is off, Alt raises or lowers the selected item in z-order, and the plain wheel
        /// scrolls two lines per notch.
        /// </summary>
        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // A positive Delta means the wheel turned away from the user, which scrolls left
                // here and up in the plain branch.
                if (e.Delta > 0)
                {
                    sViewer.LineLeft();
                    sViewer.LineLeft();
                }
                else
                {
                    sViewer.LineRight();
                    sViewer.LineRight();
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // In auto-size mode the view fills the window, so Ctrl with the wheel does
                // nothing.
                if (pvToolbar.IsAutoSize == false)
                {
                    if (e.Delta > 0)
                    {
                        pvToolbar.slider1.Value += 1;
                    }
                    else
                    {
                        pvToolbar.slider1.Value -= 1;
                    }
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                // With nothing selected, Alt with the wheel does nothing.
                if (SelectedPvUserControl != null)
                {
                    if (e.Delta > 0)
                    {
                        this.MoveUp(SelectedPvUserControl);
                    }
                    else
                    {
                        this.MoveDown(SelectedPvUserControl);
                    }
                }
            }
            else
            {
                if (e.Delta > 0)
                {
                    sViewer.LineUp();
                    sViewer.LineUp();
                }
                else
                {
                    sViewer.LineDown();
                    sViewer.LineDown();
                }
            }

            // The event is always handled, so the ScrollViewer's own wheel scrolling never runs.
            e.Handled = true;
        }

        /// <summary>
        /// Asks the selected item to refresh after each OnItemUpdate, including the many raised
        /// during drags.
        /// </summary>
        void DesignerPane_OnItemUpdate(object sender, RoutedEventArgs e)
        {
            IPvUserControl item = this.SelectedPvUserControl as IPvUserControl;

            if (item != null)
            {
                item.UpdateControl();
            }
        }

        /// <summary>
        /// Ends a drag on the item. A click without movement toggles Scale to Rotate, and turns any
        /// other tool to Scale. The release always raises OnItemChangeCommitted.
        /// </summary>
        private void PvUserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as IPvUserControl).IsMouseDragging = false;
            IPvUserControl control = sender as IPvUserControl;

            e.Handled = true;

            sViewer.CanContentScroll = false;
            sViewer.Focusable = false;

            // hasBeenMoved is reset on press and set by the move handler, so only a true click
            // toggles the tool.
            if (control.hasBeenMoved == false)
            {
                if (pvToolbar.SelectedTool == PvTools.Scale)
                {
                    pvToolbar.SelectedTool = PvTools.Rotate;
                }
                else
                {
                    pvToolbar.SelectedTool = PvTools.Scale;
                }
            }

            // The pane is the source, so listeners see the commit as coming from the designer.
            RoutedEventArgs newEvent = new RoutedEventArgs(DesignerPane.ItemChangeCommittedEvent, this);
            RaiseEvent(newEvent);
        }

        /// <summary>
        /// Starts a drag. It caches the press point inside the item, the item's actual size, its
        /// canvas position and its rotation angle; the move handler uses these as fixed references
        /// for resizing and rotation.
        /// </summary>
        private void PvUserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IPvUserControl control = sender as IPvUserControl;

            UserControl uc = sender as UserControl;

            // Cleared first, so only movement after this press counts as a drag.
            control.hasBeenMoved = false;

            // An item with CanMove false is neither dragged nor selected, yet the press is still
            // handled, so the underlay does not clear the selection.
            if (control.CanMove == true)
            {
                control.IsMouseDragging = true;
                control.MouseDownPoint = e.GetPosition(uc);

                control.MyCacheSize = new Size(uc.ActualWidth, uc.ActualHeight);
                // This cached position is what rotation recentres against, so it must be taken
                // before any move changes MyLocation.
                control.MouseDownFrameCurrentLocation = new Point(Canvas.GetLeft(uc), Canvas.GetTop(uc));

                control.MouseDownAngleCache = control.TransformRotate.Angle;

                SelectedPvUserControl = sender as UserControl;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Double-clicking an item focuses its default property editor; the event is marked handled
        /// only when such an editor exists.
        /// </summary>
        private void control_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IPvUserControl item = sender as IPvUserControl;

            if (item != null)
            {
                MessageEditor_WPF.DesignItems.Properties.IisProperty control =
                    item.DefaultProperty;

                if (control != null)
                {
                    control.FocusProperty();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Any release on the underlay ends every drag and resets each item's active resize and
        /// rotate corner to Center. A middle release opens the tool chooser instead and skips this
        /// reset.
        /// </summary>
        private void DesignerPane_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            #region Toolbox

            if (e.ChangedButton == MouseButton.Middle)
            {
                this.MyTools.PlacementTarget = myParent;
                this.MyTools.IsOpen = true;
                e.Handled = true;
                return;
            }

            #endregion

            // Sets the pane's own cursor; each item keeps the cursor assigned by
            // AssignControlValues.
            Cursor = Cursors.Arrow;

            foreach (IPvUserControl control in Layout.Children)
            {
                control.IsMouseDragging = false;
                control.ResizingCorner = PvUserControlCorner.Center;
                control.RotatingCorner = RotateCorner.Center;
            }
        }

        /// <summary>
        /// Leaving the underlay ends all drags. Otherwise IsMouseDragging would stay true and the
        /// item would follow the mouse again when it came back with the button up.
        /// </summary>
        private void DesignerPane_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;

            foreach (IPvUserControl control in Layout.Children)
            {
                control.IsMouseDragging = false;
                control.ResizingCorner = PvUserControlCorner.Center;
                control.RotatingCorner = RotateCorner.Center;
            }
        }

        /// <summary>
        /// Reached only when no item handled the press, so a click on empty canvas clears the
        /// selection.
        /// </summary>
        private void DesignerPane_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectedPvUserControl = null;
        }

        /// <summary>
        /// Drives all direct manipulation of the selected item while the mouse button is down,
        /// branching on the toolbar tool. ResizingCorner and RotatingCorner pick the edge or corner
        /// that follows the mouse; this pane only ever resets them to Center.
        /// </summary>
        private void DesignerPane_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            UserControl uc = this.SelectedPvUserControl;
            IPvUserControl control = this.SelectedPvUserControl as IPvUserControl;

            // Only a selected, movable item in mid-drag is changed. The drag flag is set on press
            // and cleared on release or when the mouse leaves.
            if (control != null && uc != null && control.IsMouseDragging && control.CanMove == true)
            {
                // Any move counts as a drag, so the release will not toggle the tool.
                control.hasBeenMoved = true;
                Point mouseLocationInCanvas = e.GetPosition(Layout);
                Point mouseDownPoint = control.MouseDownPoint;

                #region Positioning

                if (pvToolbar.SelectedTool == PvTools.Movement)
                {
                    #region Location

                    // Keeps the grab offset: the item's top-left goes to the mouse minus the point
                    // grabbed inside it, rounded to whole units. Grabbing at (10,5) with the mouse
                    // at (110,55) on the canvas places the item at (100,50).
                    Point controlLocation =
                        new Point(
                            Math.Round((mouseLocationInCanvas.X - mouseDownPoint.X)),
                            Math.Round((mouseLocationInCanvas.Y - mouseDownPoint.Y)));

                    control.MyLocation = controlLocation;

                    #endregion
                }
                else if (pvToolbar.SelectedTool == PvTools.Scale)
                {
                    #region Changing Size

                    #region Calculations

                    // Resizing starts from the item's current logical size, not the size cached at
                    // press time.
                    Size currentSize = control.MySize;

                    // Read relative to the item, not the canvas, so the difference from
                    // MouseDownPoint is the drag since the last stored point.
                    Point mouseLocation = e.GetPosition(uc);

                    // Sn sizes are for dragging a left or top edge, which grows when the mouse
                    // moves left or up. Do sizes are for a right or bottom edge. Width 100, stored
                    // x 100, mouse x 120: Sn = 80, Do = 120.
                    double newWidthSn = currentSize.Width - (mouseLocation.X - mouseDownPoint.X);
                    double newWidthDo = currentSize.Width + (mouseLocation.X - mouseDownPoint.X);

                    double newHeightSn = currentSize.Height - (mouseLocation.Y - mouseDownPoint.Y);
                    double newHeightDo = currentSize.Height + (mouseLocation.Y - mouseDownPoint.Y);

                    // Clamping at zero stops a dragged edge from crossing the opposite one; a
                    // negative Size would throw.
                    if (newWidthSn < 0)
                    {
                        newWidthSn = 0;
                    }

                    if (newWidthDo < 0)
                    {
                        newWidthDo = 0;
                    }

                    if (newHeightSn < 0)
                    {
                        newHeightSn = 0;
                    }

                    if (newHeightDo < 0)
                    {
                        newHeightDo = 0;
                    }

                    #endregion

                    // Right and bottom edges move MouseDownPoint to the current mouse, so each
                    // step applies only the new delta. Left and top edges instead move the item so
                    // that edge follows the mouse on the canvas.
                    switch (control.ResizingCorner)
                    {
                        // Only the height changes; the top edge stays where it is.
                        case PvUserControlCorner.Bottom:
                            {
                                control.MySize = new Size(currentSize.Width, newHeightDo);
                                control.MouseDownPoint = mouseLocation;

                                break;
                            }
                        // The left edge follows the mouse horizontally, and only the Y of the
                        // stored press point advances, since the bottom edge is dragged by delta.
                        case PvUserControlCorner.BottomLeft:
                            {
                                control.MyLocation =
                                    new Point(mouseLocationInCanvas.X - mouseDownPoint.X,
                                        control.MyLocation.Y);
                                control.MySize = new Size(newWidthSn, newHeightDo);
                                control.MouseDownPoint = new Point(control.MouseDownPoint.X, mouseLocation.Y);

                                break;
                            }
                        case PvUserControlCorner.BottomRight:
                            {
                                control.MySize = new Size(newWidthDo, newHeightDo);
                                control.MouseDownPoint = mouseLocation;

                                break;
                            }
                        // The left edge follows the mouse on the canvas and the width comes from
                        // the item-relative delta; MouseDownPoint stays, because the item itself
                        // moved under the mouse.
                        case PvUserControlCorner.Left:
                            {
                                control.MyLocation =
                                    new Point(mouseLocationInCanvas.X - mouseDownPoint.X,
                                        control.MyLocation.Y);
                                control.MySize = new Size(newWidthSn, currentSize.Height);

                                break;
                            }
                        case PvUserControlCorner.Right:
                            {
                                control.MySize = new Size(newWidthDo, currentSize.Height);
                                control.MouseDownPoint = mouseLocation;

                                break;
                            }
                        // The top edge follows the mouse vertically and the height shrinks or
                        // grows from the item-relative delta.
                        case PvUserControlCorner.Top:
                            {
                                control.MyLocation =
                                    new Point(control.MyLocation.X, mouseLocationInCanvas.Y - mouseDownPoint.Y);
                                control.MySize = new Size(currentSize.Width, newHeightSn);

                                break;
                            }
                        // Both the left and top edges follow the mouse, like Left and Top
                        // combined.
                        case PvUserControlCorner.TopLeft:
                            {
                                control.MyLocation =
                                    new Point(mouseLocationInCanvas.X - mouseDownPoint.X,
                                        mouseLocationInCanvas.Y - mouseDownPoint.Y);
                                control.MySize = new Size(newWidthSn, newHeightSn);

                                break;
                            }
                        // The top edge follows the mouse and the right edge grows by delta, so
                        // only the X of the stored point advances.
                        case PvUserControlCorner.TopRight:
                            {
                                control.MyLocation =
                                    new Point(control.MyLocation.X, mouseLocationInCanvas.Y - mouseDownPoint.Y);
                                control.MySize = new Size(newWidthDo, newHeightSn);
                                control.MouseDownPoint = new Point(mouseLocation.X, control.MouseDownPoint.Y);

                                break;
                            }
                        // No handle grabbed: the item moves like the Movement tool, but without
                        // rounding.
                        case PvUserControlCorner.Center:
                            {
                                control.MyLocation =
                                    new Point(mouseLocationInCanvas.X - mouseDownPoint.X,
                                        mouseLocationInCanvas.Y - mouseDownPoint.Y);

                                break;
                            }
                    }

                    #endregion
                }
                else if (pvToolbar.SelectedTool == PvTools.Rotate)
                {
                    #region Rotation

                    #region Obtain Control Center

                    // Rotation measures angles from the item's centre, computed from its logical
                    // location and actual size.
                    double centerLeft = control.MyLocation.X;
                    double centerTop = control.MyLocation.Y;

                    // NaN means the location was never set, and it is taken as the origin.
                    if (double.IsNaN(centerLeft))
                    {
                        centerLeft = 0;
                    }

                    if (double.IsNaN(centerTop))
                    {
                        centerTop = 0;
                    }

                    // For an item at (100,50) that is 80×40, the centre is (140,70).
                    Point controlCenter = new Point(centerLeft + uc.ActualWidth / 2, centerTop + uc.ActualHeight / 2);
                    // Angle of the mouse seen from the centre, in degrees, with Y negated because
                    // screen Y grows downward. A mouse 10 units right of the centre gives Atan2(0,
                    // −10) = 180, and the corner cases below subtract 180, giving 0.
                    double currentAngle = Math.Atan2(
                        -(controlCenter.Y - mouseLocationInCanvas.Y),
                        controlCenter.X - mouseLocationInCanvas.X) * 180d / Math.PI;

                    #endregion

                    // Difference between the mouse angle and the grabbed corner's starting angle;
                    // it stays 0 for a centre drag.
                    double AngleLocationCorrection = 0;

                    switch (control.RotatingCorner)
                    {
                        // angleCache is the corner's angle from the centre of the unrotated item
                        // in the same convention: 45 for a 100×100 item. With the mouse exactly on
                        // that corner the mouse angle is −135 − 180 = −315, and the correction 45
                        // − (−315) = 360 wraps to no change.
                        case RotateCorner.TopRight:
                            {
                                double angleCache = Math.Atan2(
                                    (control.MyCacheSize.Height),
                                    (control.MyCacheSize.Width)) * 180d / Math.PI;

                                currentAngle = currentAngle - 180;
                                AngleLocationCorrection = angleCache - currentAngle;

                                break;
                            }
                        // Same scheme with the corner's signs: a 100×100 item gives Atan2(100,
                        // −100) = 135.
                        case RotateCorner.TopLeft:
                            {
                                double angleCache = Math.Atan2(
                                    (control.MyCacheSize.Height),
                                    (-control.MyCacheSize.Width)) * 180d / Math.PI;

                                currentAngle = currentAngle - 180;
                                AngleLocationCorrection = angleCache - currentAngle;

                                break;
                            }
                        // For a 100×100 item the bottom-right corner angle is Atan2(−100, 100) =
                        // −45.
                        case RotateCorner.BottomRight:
                            {
                                double angleCache = Math.Atan2(
                                    (-control.MyCacheSize.Height),
                                    (control.MyCacheSize.Width)) * 180d / Math.PI;

                                currentAngle = currentAngle - 180;
                                AngleLocationCorrection = angleCache - currentAngle;

                                break;
                            }
                        // For a 100×100 item the bottom-left corner angle is Atan2(−100, −100) =
                        // −135.
                        case RotateCorner.BottomLeft:
                            {
                                double angleCache = Math.Atan2(
                                    (-control.MyCacheSize.Height),
                                    (-(control.MyCacheSize.Width))) * 180d / Math.PI;

                                currentAngle = currentAngle - 180;
                                AngleLocationCorrection = angleCache - currentAngle;

                                break;
                            }
                        // Dragging the body while the Rotate tool is active moves the item instead
                        // of turning it.
                        case RotateCorner.Center:
                            {
                                control.MyLocation =
                                    new Point(mouseLocationInCanvas.X - mouseDownPoint.X,
                                        mouseLocationInCanvas.Y - mouseDownPoint.Y);
                                break;
                            }
                    }

                    // Angle, cursor, size and position are recomputed only when a corner is being
                    // dragged.
                    if (control.RotatingCorner != RotateCorner.Center)
                    {
                        // The correction is added to the angle cached at press time, so the
                        // rotation is relative to where the drag began and does not pile up with
                        // each move.
                        double newAngle = control.MouseDownAngleCache + AngleLocationCorrection;

                        // Wraps into (−180, 180]: 370 becomes 10, and −180 becomes 180.
                        while (newAngle > 180)
                        {
                            newAngle -= 360;
                        }

                        while (newAngle <= -180)
                        {
                            newAngle += 360;
                        }

                        control.MyAngle = newAngle;

                        // The cursor is picked by quadrant. Exactly 0, ±90 or 180 match no branch
                        // and keep the previous cursor.
                        if (newAngle > 0 && newAngle < 90)
                        {
                            Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.BottomRight);
                        }
                        else if (newAngle > 90 && newAngle < 180)
                        {
                            Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.BottomLeft);
                        }
                        else if (newAngle < 0 && newAngle > -90)
                        {
                            Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.TopRight);
                        }
                        else if (newAngle < -90 && newAngle > -180)
                        {
                            Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.TopLeft);
                        }


                        // Reads the ScaleTransform on the first visual child of RotatingElement;
                        // the cast requires that child to be a ContainerVisual carrying a
                        // ScaleTransform.
                        ScaleTransform myST = (VisualTreeHelper.GetChild(control.RotatingElement, 0) as ContainerVisual).Transform as ScaleTransform;

                        // Creates the original rectangle, rotates it and obtains the new Point[] to generate it.
                        #region Recalculation regarding Location and Size

                        double rActualWidth = myST.ScaleX * control.RotatingVisualElement.ActualWidth;
                        // The rendered size is the scaled size of the rotating element, not the
                        // item's logical size.
                        double rActualHeight = myST.ScaleY * control.RotatingVisualElement.ActualHeight;

                        // A rectangle centred on the origin; Rect orders its two corner points, so
                        // it spans −w/2..w/2 and −h/2..h/2.
                        Rect myRect = new Rect(
                            new Point(-rActualWidth / 2, rActualHeight / 2),
                            new Point(rActualWidth / 2, -rActualHeight / 2));

                        // The angle is converted from degrees to radians for Math.Sin and
                        // Math.Cos.
                        Point[] myRectPointList = RotateRectangle(myRect, newAngle * Math.PI / 180);

                        // The bounding box of the rotated corners becomes the item's size: a
                        // 100×50 rectangle at 90 yields 50×100.
                        Size newSize = GetSizeFromRotatedRectangle(myRectPointList);
                        control.MySize = newSize;

                        // Shifts by half the size change, so the box stays centred where it was at
                        // press time. From 100×50 cached to 50×100, X moves by (100 − 50)/2 = +25
                        // and Y by (50 − 100)/2 = −25.
                        double rLocationX = control.MouseDownFrameCurrentLocation.X + (control.MyCacheSize.Width - newSize.Width) / 2;
                        double rLocationY = control.MouseDownFrameCurrentLocation.Y + (control.MyCacheSize.Height - newSize.Height) / 2;

                        control.MyLocation = new Point(rLocationX, rLocationY);

                        #endregion
                    }

                    #endregion
                }

                #endregion

                // Raised on every drag step, so the selected item refreshes continuously through
                // DesignerPane_OnItemUpdate.
                RoutedEventArgs newEvent = new RoutedEventArgs(DesignerPane.ItemUpdateEvent, this);
                RaiseEvent(newEvent);
            }
        }

        /// <summary>
        /// Rotates the four corners about the origin by an angle in radians. The result order is
        /// top-left, top-right, bottom-left, bottom-right.
        /// </summary>
        private Point[] RotateRectangle(Rect rect, double angle)
        {
            Point P1 = new Point(
                Get_RotX(rect.TopLeft, angle),
                Get_RotY(rect.TopLeft, angle));

            Point P2 = new Point(
            Get_RotX(rect.TopRight, angle),
            Get_RotY(rect.TopRight, angle));

            Point P3 = new Point(
            Get_RotX(rect.BottomLeft, angle),
            Get_RotY(rect.BottomLeft, angle));

            Point P4 = new Point(
            Get_RotX(rect.BottomRight, angle),
            Get_RotY(rect.BottomRight, angle));

            return new Point[] {P1, 
                P2,
                P3,
                P4
                               };
        }

        /// <summary>
        /// Standard rotation matrix: x' = x·cos − y·sin. The point (1,0) at π/2 gives x' = 0.
        /// </summary>
        private double Get_RotX(Point point, double angle)
        {
            return Math.Cos(angle) * point.X - Math.Sin(angle) * point.Y;
        }

        /// <summary>
        /// y' = x·sin + y·cos, so the point (1,0) at π/2 gives y' = 1.
        /// </summary>
        private double Get_RotY(Point point, double angle)
        {
            return Math.Sin(angle) * point.X + Math.Cos(angle) * point.Y;
        }

        /// <summary>
        /// Shifts the points so the smallest X and Y become zero. Offsets start at 0, so points
        /// that are already non-negative are left unshifted. Exactly four points are read.
        /// </summary>
        private Point[] OffsetRotatedRectangle(Point[] points)
        {
            double offsetX = 0;
            double offsetY = 0;

            foreach (Point p in points)
            {
                if (offsetX > p.X)
                {
                    offsetX = p.X;
                }

                if (offsetY > p.Y)
                {
                    offsetY = p.Y;
                }
            }

            // Abs turns the most negative coordinate into the shift amount: a minimum X of −53
            // shifts every X by +53.
            offsetX = Math.Abs(offsetX);
            offsetY = Math.Abs(offsetY);

            Point[] output = new Point[4];

            for (int i = 0; i < 4; i++)
            {
                output[i] = new Point(points[i].X + offsetX, points[i].Y + offsetY);
            }

            return output;
        }

        /// <summary>
        /// After the shift, the largest X and Y are the width and height of the axis-aligned box
        /// around the rotated rectangle. A 100×50 rectangle at 45 has corner X values up to about
        /// ±53.03, giving roughly 106.07×106.07.
        /// </summary>
        private Size GetSizeFromRotatedRectangle(Point[] points)
        {
            Point[] newPoints = this.OffsetRotatedRectangle(points);

            double maxWidth = 0;
            double maxHeight = 0;

            // Maxima start at 0, which works because the shift already made every coordinate
            // non-negative.
            foreach (Point p in newPoints)
            {
                if (maxWidth < p.X)
                {
                    maxWidth = p.X;
                }

                if (maxHeight < p.Y)
                {
                    maxHeight = p.Y;
                }
            }

            return new Size(maxWidth, maxHeight);
        }

        #region Layout-related keyboard events

        /// <summary>
        /// Pane-level keys, reached when no item handled the key. Ctrl+S, Ctrl+W and Ctrl+R pick
        /// Scale, Movement and Rotate, Ctrl+V pastes, and Tab cycles the selection through Layout's
        /// children.
        /// </summary>
        private void Layout_KeyDown(object sender, KeyEventArgs e)
        {
            IPvUserControl control = this.SelectedPvUserControl as IPvUserControl;

            // With nothing selected the keys still work, but a selected item with CanMove false
            // blocks them all, Tab included.
            if (control == null || control.CanMove == true)
            {
                switch (e.Key)
                {
                    // T and U are matched and then left unhandled.
                    case Key.T:
                    case Key.U:
                        {
                            break;
                        }
                    // Without Ctrl, S and the other letters fall through unhandled.
                    case Key.S:
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                pvToolbar.SelectedTool = PvTools.Scale;
                                e.Handled = true;
                                return;
                            }

                            break;
                        }
                    case Key.W:
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                pvToolbar.SelectedTool = PvTools.Movement;
                                e.Handled = true;
                                return;
                            }

                            break;
                        }
                    case Key.R:
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                pvToolbar.SelectedTool = PvTools.Rotate;
                                e.Handled = true;
                                return;
                            }

                            break;
                        }
                    case Key.V:
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                this.Paste();
                                e.Handled = true;
                                return;
                            }

                            break;
                        }
                    // Switching between controls.
                    case Key.Tab:
                        {
                            // Tab goes forward through z-order and Shift+Tab goes back, wrapping
                            // at both ends. With three items and index 2 selected, Tab selects
                            // index 0; with index 0 selected, Shift+Tab selects index 2.
                            if (this.Layout.Children.Count > 0)
                            {
                                int moveBy = 1;

                                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                {
                                    moveBy = -1;
                                }

                                int draw = 0;

                                // With nothing selected, the step is not applied, so both Tab and
                                // Shift+Tab start at index 0.
                                if (this.SelectedPvUserControl != null)
                                {
                                    draw = this.Layout.Children.IndexOf(this.SelectedPvUserControl);
                                    draw += moveBy;
                                }

                                // IndexOf returns −1 for a selection that is not on the canvas;
                                // adding a step can also step past either end, and these two
                                // checks wrap the result.
                                if (draw < 0)
                                {
                                    draw = this.Layout.Children.Count - 1;
                                }

                                if (draw >= this.Layout.Children.Count)
                                {
                                    draw = 0;
                                }

                                this.SelectedPvUserControl = this.Layout.Children[draw] as UserControl;

                                e.Handled = true;
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Item-level keys. Ctrl+C, Ctrl+X and Ctrl+D copy, cut and duplicate the sending item,
        /// Delete or Backspace removes it, and the arrow keys nudge the selected item.
        /// </summary>
        private void control_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Copy(sender);
                    e.Handled = true;
                    return;
                }
            }

            if (e.Key == Key.X)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Cut(sender);
                    e.Handled = true;
                    return;
                }
            }

            if (e.Key == Key.D)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Duplicate(sender);
                    e.Handled = true;
                    return;
                }
            }

            // Delete and Backspace need no modifier, and each removes the item for good through
            // Delete.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                Delete(sender);
                e.Handled = true;
                return;
            }

            // Arrow nudges act on SelectedPvUserControl rather than on the sender. Other keys fall
            // through unhandled to the pane.
            IPvUserControl caller = this.SelectedPvUserControl as IPvUserControl;
            Point location = caller.MyLocation;
            double moveBy = 1;

            // In virtual-pixel mode live-data items move 2 canvas units per press, which
            // ConvertToUnits reports as one pixel.
            if (myParent.IsVirtualPixel && caller is PvLiveDataControl)
            {
                moveBy = 2;
            }

            // Shift sets the step to 10 in every case, overriding the 2 above.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                moveBy = 10;
            }

            switch (e.Key)
            {
                case Key.Left:
                    {
                        caller.MyLocation = new Point(location.X - moveBy, location.Y);
                        e.Handled = true;
                        break;
                    }
                case Key.Right:
                    {
                        caller.MyLocation = new Point(location.X + moveBy, location.Y);
                        e.Handled = true;
                        break;
                    }
                case Key.Up:
                    {
                        caller.MyLocation = new Point(location.X, location.Y - moveBy);
                        e.Handled = true;
                        break;
                    }
                case Key.Down:
                    {
                        caller.MyLocation = new Point(location.X, location.Y + moveBy);
                        e.Handled = true;
                        break;
                    }
            }
        }

        #endregion

        #endregion

        #region Functional Events and Functions

        #region Event

        /// <summary>
        /// While docked, the toolbar fades to full opacity over 300 ms on hover.
        /// </summary>
        private void pvToolbar_MouseEnter(object sender, MouseEventArgs e)
        {
            if (pvToolbar.IsShowingToolbarInWindow == false)
            {
                DoubleAnimation myDA = new DoubleAnimation()
                {
                    To = 1,
                    Duration = TimeSpan.FromMilliseconds(300)
                };

                pvToolbar.BeginAnimation(FrameworkElement.OpacityProperty, myDA);
            }
        }

        /// <summary>
        /// Two seconds after the mouse leaves, the docked toolbar fades back to 0.2 over 300 ms.
        /// </summary>
        private void pvToolbar_MouseLeave(object sender, MouseEventArgs e)
        {
            if (pvToolbar.IsShowingToolbarInWindow == false)
            {
                DoubleAnimation myDA = new DoubleAnimation()
                {
                    BeginTime = TimeSpan.FromSeconds(2),
                    To = 0.2,
                    Duration = TimeSpan.FromMilliseconds(300)
                };

                pvToolbar.BeginAnimation(FrameworkElement.OpacityProperty, myDA);
            }
        }

        /// <summary>
        /// Pushes the new tool to every item on the canvas.
        /// </summary>
        private void pvToolbar_OnToolSelectionChanged(object sender, RoutedEventArgs e)
        {
            this.SetToolsControls(pvToolbar.SelectedTool);
        }

        /// <summary>
        /// Stores the cursor for items added later and applies it to the present ones.
        /// </summary>
        private void SetCursor(Cursor cursor)
        {
            CurrentCursor = cursor;

            foreach (UserControl child in Layout.Children)
            {
                child.Cursor = cursor;
            }
        }


        /// <summary>
        /// Every child must implement IPvUserControl; the foreach cast throws otherwise.
        /// </summary>
        private void SetToolsControls(PvTools EditingTool)
        {
            foreach (IPvUserControl child in Layout.Children)
            {
                child.EditingTool = EditingTool;
            }
        }

        /// <summary>
        /// Undocks the toolbar into its own window at the mouse position and starts dragging that
        /// window at once. pvToolbarWindow_Closed reverses each step.
        /// </summary>
        private void pvToolbar_OnRequestSeparateWindowEvent(object sender, RoutedEventArgs e)
        {
            // Unsubscribed while the toolbar is out, so a second request cannot undock it twice;
            // the closed handler subscribes again.
            pvToolbar.OnRequestSeparateWindowEvent -= pvToolbar_OnRequestSeparateWindowEvent;

            RootLayout.Children.Remove(pvToolbar);
            pvToolbar.MaxToolbarFast();
            pvToolbar.textBlockTitle.Visibility = Visibility.Hidden;
            pvToolbar.Margin = new Thickness(-2, -2, -2, -26);

            // The collection initializer on RootLayout.Children places the toolbar inside the new
            // window.
            PvToolbarWindow myToolbarWindow = new PvToolbarWindow()
            {
                RootLayout =
				{
					Children = { pvToolbar }
				}
            };
            myToolbarWindow.Closed += new EventHandler(pvToolbarWindow_Closed);

            // An owned window stays above the main window and closes along with it.
            myToolbarWindow.Owner = myParent;

            // Obtain mouse position in pixels, then convert to device-independant units
            // as we're supposed to be.
            Point mousePosition = MouseUtilities.GetMousePosition();
            // GetMousePosition gives device pixels, and multiplying by 96 over the DPI converts
            // them to WPF units. At 144 DPI, pixel 300 becomes 200, and the window is placed 5
            // units above and 25 left of that point.
            myToolbarWindow.Top = (mousePosition.Y * 96 / myParent.MyDPI.Y) - 5;
            myToolbarWindow.Left = (mousePosition.X * 96 / myParent.MyDPI.X) - 25;

            myToolbarWindow.Show();
            // DragMove requires the left mouse button to be down when it is called.
            myToolbarWindow.DragMove();

            pvToolbar.IsShowingToolbarInWindow = true;

            // Passing null removes any running opacity animation, which would otherwise keep
            // overriding the local Opacity set next.
            pvToolbar.BeginAnimation(Window.OpacityProperty, null);
            pvToolbar.Opacity = 1;
        }

        /// <summary>
        /// Puts the toolbar back in the pane unless the main window is closing. It restores the
        /// title, the margin for the current auto-size state and the undock subscription.
        /// </summary>
        private void pvToolbarWindow_Closed(object sender, EventArgs e)
        {
            if (myParent.IsClosing == false)
            {
                (sender as PvToolbarWindow).RootLayout.Children.Remove(pvToolbar);
                RootLayout.Children.Add(pvToolbar);

                pvToolbar.textBlockTitle.Visibility = Visibility.Visible;

                pvToolbar.OnRequestSeparateWindowEvent += new RoutedEventHandler(pvToolbar_OnRequestSeparateWindowEvent);

                // The docked margins match those set by the auto-size handler: 6 all round in auto
                // mode, 26 on the right otherwise.
                if (pvToolbar.IsAutoSize)
                {
                    pvToolbar.Margin = new Thickness(6);
                }
                else
                {
                    pvToolbar.Margin = new Thickness(6, 6, 26, 6);
                }

                pvToolbar.IsShowingToolbarInWindow = false;

                this.UpdateLayout();

                // If the mouse is already over the toolbar it keeps its current opacity; otherwise
                // it starts faded, as after a MouseLeave.
                if (System.Windows.Input.Mouse.DirectlyOver != pvToolbar)
                {
                    pvToolbar.BeginAnimation(Window.OpacityProperty, null);
                    pvToolbar.Opacity = 0.2;
                }
            }
        }

        #region OnZoomLevelChanged

        /// <summary>
        /// The view box size is the slide size times the zoom factor: 640×320 at 1.5 gives 960×480.
        /// </summary>
        private void pvToolbar_OnZoomLevelChanged(object sender, RoutedEventArgs e)
        {
            double newScaleValue = pvToolbar.ZoomLevel;

            this.MyViewBox.Width = MyCanvasSize.Width * newScaleValue;
            this.MyViewBox.Height = MyCanvasSize.Height * newScaleValue;
        }

        #endregion

        #region OnAutoSizeStateChanged

        /// <summary>
        /// Auto size lets the view box fill the visible area with a margin of 10 and hidden scroll
        /// bars. Turning it off restores the fixed margin, the zoomed size and automatic scroll
        /// bars. The toolbar margin changes only while it is docked.
        /// </summary>
        private void pvToolbar_OnAutoSizeStateChanged(object sender, RoutedEventArgs e)
        {
            if (pvToolbar.IsAutoSize == true)
            {
                MyViewBox.Width = Double.NaN;
                MyViewBox.Height = Double.NaN;

                MyViewBox.Margin = new Thickness(10);

                // Pinning UnderLayout to the ScrollViewer's actual size gives the auto-sized view
                // box a fixed area to fill.
                this.UnderLayout.Width = sViewer.ActualWidth;
                this.UnderLayout.Height = sViewer.ActualHeight;

                sViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                sViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                if (pvToolbar.IsShowingToolbarInWindow == false)
                {
                    pvToolbar.Margin = new Thickness(6);
                }
            }
            else
            {
                // NaN lets UnderLayout size to its content again, so the zoomed view box plus
                // margin sets the scroll extent.
                this.UnderLayout.Width = Double.NaN;
                this.UnderLayout.Height = Double.NaN;

                MyViewBox.Margin = new Thickness(VIEWBOX_NONAUTO_MARGIN);

                SizeLayoutToScale(pvToolbar.ZoomLevel);

                sViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                sViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                if (pvToolbar.IsShowingToolbarInWindow == false)
                {
                    pvToolbar.Margin = new Thickness(6, 6, 26, 6);
                }
            }
        }

        /// <summary>
        /// Keeps UnderLayout matched to the viewport when the pane is resized in auto mode; in the
        /// other mode it is left alone.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (pvToolbar.IsAutoSize == true)
            {
                this.UnderLayout.Width = sViewer.ActualWidth;
                this.UnderLayout.Height = sViewer.ActualHeight;
            }
        }

        /// <summary>
        /// The same size calculation as the zoom handler, used when leaving auto mode.
        /// </summary>
        private void SizeLayoutToScale(double scale)
        {
            this.MyViewBox.Width = MyCanvasSize.Width * scale;
            this.MyViewBox.Height = MyCanvasSize.Height * scale;
        }

        #endregion

        /// <summary>
        /// Swaps the canvas from the outgoing frame to the newly selected one. The event's
        /// OriginalSource is treated as the frame being left: its thumbnail becomes a bitmap, its
        /// item list is replaced by the canvas children, and the selected frame's items are loaded.
        /// </summary>
        private void paneTimeline_OnSelectedFrameChanged(object sender, RoutedEventArgs e)
        {
            // Does nothing when the event has no source or the timeline has no selection.
            if (e.OriginalSource != null && myParent.paneTimeline.SelectedFrame != null)
            {
                // Clearing the selection first unhooks the status bar and leaves every item
                // deselected before it is saved.
                this.SelectedPvUserControl = null;
                this.UpdateLayout();

                PvFrameControl frame = e.OriginalSource as PvFrameControl;
                if (frame != null)
                {
                    // The capture happens while the outgoing items are still on the canvas and
                    // shown in the live brush.
                    ImageSource source = CaptureImage.RenderVisualToImageSource(frame.gridRender);
                    RenderTargetBitmap renderedImage = source as RenderTargetBitmap;

                    ImageBrush brush = new ImageBrush(renderedImage);
                    frame.Thumbnail.Background = brush;

                    // Save the qualities independently of our index
                    frame.MyUserControls.Clear();
                    // The list is rebuilt from Layout.Children in z-order, bottom item first, so
                    // reloading keeps the stacking.
                    foreach (IPvUserControl uc in Layout.Children)
                    {
                        frame.MyUserControls.Add(uc);
                    }

                    // Looping over the frame's list rather than Layout.Children avoids changing
                    // the collection being enumerated while RemoveItem takes each item off.
                    foreach (UserControl uc in frame.MyUserControls)
                    {
                        this.RemoveItem(uc);
                    }

                    // The fast path keeps each saved position and raises no update or commit
                    // events.
                    foreach (UserControl uc in myParent.paneTimeline.SelectedFrame.MyUserControls)
                    {
                        this.AddNewItem_Fast(uc);
                    }

                    // Both canvases get the frame's background, so offscreen renders through
                    // LayoutShadow match the visible canvas.
                    this.Layout.Background = myParent.paneTimeline.SelectedFrame.MyBackground.MyBrush;
                    this.LayoutShadow.Background = myParent.paneTimeline.SelectedFrame.MyBackground.MyBrush;

                    // A live brush rather than a bitmap, so the selected frame's thumbnail follows
                    // edits until the frame is left.
                    myParent.paneTimeline.SelectedFrame.Thumbnail.Background = RenderCurrentView();

                    pvToolbar.SelectedTool = PvTools.Scale;

                    // Cleared again, so the frame switch ends with nothing selected.
                    this.SelectedPvUserControl = null;
                }
            }
        }

        #endregion

        #region Layering Functions

        /// <summary>
        /// Raises the item one place in z-order; later children of Layout draw on top. The top item
        /// is left alone, and an item not on the canvas throws. With [A,B,C], MoveUp(A) gives
        /// [B,A,C].
        /// </summary>
        public void MoveUp(UserControl control)
        {
            int index = this.Layout.Children.IndexOf(control);

            if (index > -1)
            {
                if (index + 1 == Layout.Children.Count)
                {
                    return;
                }

                this.Layout.Children.RemoveAt(index);
                this.Layout.Children.Insert(index + 1, control);
            }
            else
            {
                throw new IndexOutOfRangeException("MoveUp: Control not on Layout!");
            }

        }

        /// <summary>
        /// Lowers the item one place: with [A,B,C], MoveDown(C) gives [A,C,B]. The item at index 0
        /// stays.
        /// </summary>
        public void MoveDown(UserControl control)
        {
            int index = this.Layout.Children.IndexOf(control);

            if (index > -1)
            {
                if (index == 0)
                {
                    return;
                }

                this.Layout.Children.RemoveAt(index);
                this.Layout.Children.Insert(index - 1, control);
            }
            else
            {
                throw new IndexOutOfRangeException("MoveDown: Control not on Layout!");
            }
        }

        /// <summary>
        /// Moves the item to the end of Layout.Children, drawing it above all others: with [A,B,C],
        /// MoveToTop(A) gives [B,C,A].
        /// </summary>
        public void MoveToTop(UserControl control)
        {
            int index = this.Layout.Children.IndexOf(control);

            if (index > -1)
            {
                if (index + 1 == Layout.Children.Count)
                {
                    return;
                }

                this.Layout.Children.RemoveAt(index);
                this.Layout.Children.Add(control);
            }
            else
            {
                throw new IndexOutOfRangeException("MoveToTop: Control not on Layout!");
            }
        }

        /// <summary>
        /// Moves the item to index 0, drawing it below all others: with [A,B,C], MoveToBottom(C)
        /// gives [C,A,B].
        /// </summary>
        public void MoveToBottom(UserControl control)
        {
            int index = this.Layout.Children.IndexOf(control);

            if (index > -1)
            {
                if (index == 0)
                {
                    return;
                }

                this.Layout.Children.RemoveAt(index);
                this.Layout.Children.Insert(0, control);
            }
            else
            {
                throw new IndexOutOfRangeException("MoveToBottom: Control not on Layout!");
            }
        }

        #endregion

        #region Always on Top Functions

        private void CorrectForAlwaysOnTop()
        {
        }

        #endregion

        #endregion

        #region ShowBoundingBox/HideBoundingBox Functions

        /// <summary>
        /// Passes straight through to the border of borderBoundingBox.
        /// </summary>
        public Brush BoundingBoxBrush
        {
            get
            {
                return this.borderBoundingBox.BorderBrush;
            }
            set
            {
                this.borderBoundingBox.BorderBrush = value;
            }
        }

        /// <summary>
        /// Fades the bounding border in or out over 300 ms according to the value written.
        /// </summary>
        public bool IsShowingBoundingBox
        {
            get { return _IsShowingBoundingBox; }
            set
            {
                _IsShowingBoundingBox = value;

                if (value == true)
                {
                    ShowBoundingBox();
                }
                else
                {
                    HideBoundingBox();
                }
            }
        }

        /// <summary>
        /// Animates to full opacity from whatever value is current, so it also works partway
        /// through a fade-out.
        /// </summary>
        private void ShowBoundingBox()
        {
            DoubleAnimation myDA = new DoubleAnimation()
            {
                To = 1,
                Duration = TimeSpan.FromMilliseconds(300)
            };

            borderBoundingBox.BeginAnimation(FrameworkElement.OpacityProperty, myDA);
        }

        /// <summary>
        /// Animates to zero; the border stays in the layout and only becomes invisible.
        /// </summary>
        private void HideBoundingBox()
        {
            DoubleAnimation myDA = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(300)
            };

            borderBoundingBox.BeginAnimation(FrameworkElement.OpacityProperty, myDA);
        }

        #endregion

        #region Pixel Perfect

        /// <summary>
        /// Dependency property, so it can be bound; setting it runs OnPixelPerfectPropertyChanged
        /// only when the value changes.
        /// </summary>
        public bool PixelPerfect
        {
            get { return (bool)GetValue(PixelPerfectProperty); }
            set { SetValue(PixelPerfectProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so the shader is absent until it is turned on.
        /// </summary>
        public static readonly DependencyProperty PixelPerfectProperty =
            DependencyProperty.Register("PixelPerfect", typeof(bool), typeof(DesignerPane), new PropertyMetadata(false, new PropertyChangedCallback(OnPixelPerfectPropertyChanged)));

        /// <summary>
        /// Turning on fetches the pixelate shader resource, gives it the parent's sign size as its
        /// original width and height, and applies it to PixelPerfectFrame; turning off removes the
        /// effect. The instance's PixelPerfectPropertyChanged event is then passed the same
        /// arguments.
        /// </summary>
        private static void OnPixelPerfectPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            DesignerPane thisInstance = DependencyObject as DesignerPane;

            if ((bool)e.NewValue)
            {
                PvShaderPixelate myPP = thisInstance.FindResource("ShaderEffect_Pixelate") as PvShaderPixelate;
                myPP.OriginalWidth = thisInstance.myParent.MySize.Width;
                myPP.OriginalHeight = thisInstance.myParent.MySize.Height;

                // Set
                thisInstance.PixelPerfectFrame.Effect = myPP;
            }
            else
            {
                thisInstance.PixelPerfectFrame.Effect = null;
            }

            // The instance event lets other code react after the effect has been applied or
            // removed.
            if (thisInstance.PixelPerfectPropertyChanged != null)
            {
                thisInstance.PixelPerfectPropertyChanged(DependencyObject, e);
            }
        }

        /// <summary>
        /// Raised after each actual change of PixelPerfect, with the standard dependency-property
        /// change arguments.
        /// </summary>
        public event PropertyChangedCallback PixelPerfectPropertyChanged;


        #endregion

        /// <summary>
        /// Shuts the pane down. Closing is called on each canvas item that implements
        /// IPvUserControl, both canvases are emptied, and every timeline frame is closed.
        /// </summary>
        public void Close()
        {
            foreach (UserControl control in Layout.Children)
            {
                if (control is IPvUserControl)
                {
                    (control as IPvUserControl).Closing();
                }
            }

            // The items are detached from both canvases before the frames are closed.
            Layout.Children.Clear();
            LayoutShadow.Children.Clear();

            // Frames are closed through the timeline's list, including the frame currently on
            // screen.
            foreach (PvFrameControl frame in myParent.paneTimeline.Frames)
            {
                frame.Close();
            }
        }

        #region Status Bar

        /// <summary>
        /// Fades in over 300 ms and turns on hit testing, so the bar can take input.
        /// </summary>
        private void ShowStatusBar()
        {
            DoubleAnimation myDA = new DoubleAnimation()
            {
                Duration = TimeSpan.FromMilliseconds(300),
                To = 1
            };

            borderDetails.IsHitTestVisible = true;
            borderDetails.BeginAnimation(FrameworkElement.OpacityProperty, myDA);
        }

        /// <summary>
        /// Hit testing is turned off at once, so the bar stops taking clicks while it fades out.
        /// </summary>
        private void HideStatusBar()
        {
            DoubleAnimation myDA = new DoubleAnimation()
            {
                Duration = TimeSpan.FromMilliseconds(300),
                To = 0
            };

            borderDetails.IsHitTestVisible = false;
            borderDetails.BeginAnimation(FrameworkElement.OpacityProperty, myDA);
        }

        /// <summary>
        /// Shows the selected item's type, size and location in the unit chosen in comboUnits,
        /// rounded to one decimal place. A selection that is not an IPvUserControl shows "unknown"
        /// texts.
        /// </summary>
        private void UpdateStatusBar()
        {
            if (this.SelectedPvUserControl is IPvUserControl)
            {
                IPvUserControl item = this.SelectedPvUserControl as IPvUserControl;
                int round = 1;
                string unit = "";

                // Index 0 adds an inch mark and index 1 adds cm; the two pixel choices show bare
                // numbers.
                if (comboUnits.SelectedIndex == 0)
                {
                    unit = "\"";
                }
                else if (comboUnits.SelectedIndex == 1)
                {
                    unit = "cm";
                }

                // The item's ToString supplies the type label.
                textItemType.Text = item.ToString();
                textItemSize.Text = "Size: " + Math.Round(ConvertToUnits(item.MySize.Width), round) + unit + ", " +
                    Math.Round(ConvertToUnits(item.MySize.Height), round) + unit;
                textItemLocation.Text = "Location: " + Math.Round(ConvertToUnits(item.MyLocation.X), round) + unit + ", " +
                    Math.Round(ConvertToUnits(item.MyLocation.Y), round) + unit;
            }
            else
            {
                textItemType.Text = "Unknown";
                textItemSize.Text = "Size: unknown";
                textItemLocation.Text = "Location: unknown";
            }
        }

        /// <summary>
        /// Called on every change of the selected item, so the sizes and location stay current
        /// while dragging.
        /// </summary>
        private void StatusBar_OnControlChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateStatusBar();
        }

        /// <summary>
        /// Switching units redraws the status bar with the values converted again.
        /// </summary>
        private void comboUnits_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateStatusBar();
        }

        /// <summary>
        /// Converts canvas units to the chosen unit. Dividing the pitch by 10 gives centimetres per
        /// pixel, and dividing that by 2.54 gives inches. With pitch 10 and 64 units without
        /// virtual pixels: 64 × 1 = 64 cm, or 64 / 2.54 ≈ 25.2 inches. Any index outside 0 to 3
        /// throws.
        /// </summary>
        private double ConvertToUnits(double input)
        {
            double output = 0;

            switch (comboUnits.SelectedIndex)
            {
                case 0:
                    {
                        // Convert pixels to inches
                        if (myParent.IsVirtualPixel)
                        {
                            // In virtual-pixel mode two canvas units make one sign pixel, so the
                            // input is halved first: 64 units become 32 pixels before scaling.
                            output = (input / 2) * ((myParent.SignPixelPitch / 10) / 2.54);
                        }
                        else
                        {
                            output = input * ((myParent.SignPixelPitch / 10) / 2.54);
                        }
                        break;
                    }
                case 1:
                    {
                        // Convert pixels to centimeters
                        if (myParent.IsVirtualPixel)
                        {
                            output = (input / 2) * ((myParent.SignPixelPitch / 10));
                        }
                        else
                        {
                            output = input * ((myParent.SignPixelPitch / 10));
                        }
                        break;
                    }
                case 2:
                    {
                        // Virtual Pixel
                        if (myParent.IsVirtualPixel)
                        {
                            output = input / 2;
                        }
                        else
                        {
                            output = input;
                        }
                        break;
                    }
                case 3:
                    {
                        // Physical Pixel
                        output = input;
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("Unit conversion type unknown.");
                    }
            }

            return output;
        }

        #endregion
    }
}
