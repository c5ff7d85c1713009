/*
 * Builds the designer frame every text item lives in and keeps it in step with the item's
 * properties. The constructor places the content slot (viewboxRotate inside gridReference) in
 * gridRoot, together with the selection border and the handle grids. It keeps RegisteredEvents
 * false until the derived constructor calls SetContent, which turns events on and runs the first
 * UpdateControl. After that, most property callbacks go through CallVisualChanged, which re-runs
 * the item's UpdateControl and raises bubbling change events. SaveCommon writes the shared tags
 * before the item's own; LoadUntil offers each tag read to LoadCommon first and to the item's
 * callback after.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using FileInterface;
using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.AnimationItems.StoryboardTemplates;
using MessageEditor_WPF.DesignItems.Helpers;
using MessageEditor_WPF.DesignItems.Properties;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Panes.Tools;
using MessageEditor_WPF.Saving;

namespace MessageEditor_WPF.DesignItems {
	/// <summary>
	/// What the four text items (PvTextBlockControl, PvScrollingText, PvLiveDataControl,
	/// PvSimpleTextBlockControl) share: the designer frame of PvImageControl (selection border,
	/// resize and rotate handles, a Viewbox holding the content), the transforms, the animation
	/// templates, the font, the colours and the common saved tags. Each item supplies its content.
	/// </summary>
	public abstract class PvTextBlockControlBase : UserControl, IPvUserControl {
		/// <summary>
		/// Kept so the EditingTool setter can tell when Rotate is entered or left. The frame starts
		/// in the non-Rotate layout, with the viewbox filling gridReference.
		/// </summary>
		private PvTools _EditingTool = PvTools.Movement;
		/// <summary>
		/// Starts true so property changes raise events; UpdateMove and UpdateRotateSize clear it
		/// for silent updates.
		/// </summary>
		protected bool RegisteredEvents = true;
		private readonly Border borderSelected;
		private readonly Grid gridScaleResize;
		private readonly Grid gridRotateControls;
		protected readonly Grid gridRoot;
		/// <summary>
		/// viewboxRotate stretches the content with Fill to whatever size it gets. Which of it and
		/// gridReference carries the explicit size depends on the tool, as set in EditingTool and
		/// OnMySizePropertyChanged.
		/// </summary>
		protected readonly Grid gridReference;
		protected readonly Viewbox viewboxRotate;
		/// <summary>
		/// Set once by SetContent. MyOriginalContentSize and MyEffect read it, so they need
		/// SetContent to have run.
		/// </summary>
		private FrameworkElement content;

		public abstract PvDesignItemType DesignItemType { get; }
		public bool IsMonochrome { get; set; }
		public bool hasBeenMoved { get; set; }
		public bool PvUserControlLoaded { get; protected set; }
		/// <summary>
		/// True while the item is built for the off-screen render: no editing helpers are made.
		/// </summary>
		public bool IsRendering { get; protected set; }
		public Size MyParentSize { get; protected set; }
		/// <summary>
		/// Natural size of the content, including its rotation LayoutTransform, before the viewbox
		/// stretches it to the box.
		/// </summary>
		public Size MyOriginalContentSize {
			get {
				content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				return content.DesiredSize;
			}
		}
		public bool IsMouseDragging { get; set; }
		public Point MouseDownPoint { get; set; }
		public double MouseDownAngleCache { get; set; }
		public Point MouseDownFrameCurrentLocation { get; set; }
		public Size MyCacheSize { get; set; }
		/// <summary>
		/// Rotation is a LayoutTransform on the content, so the content is what turns, and the
		/// viewbox is what holds the rotated bounds.
		/// </summary>
		public FrameworkElement RotatingElement => viewboxRotate;
		public FrameworkElement RotatingVisualElement => content;
		public DesignerPane MyDesignerPane { get; protected set; }
		public IisProperty DefaultProperty { get; protected set; }
		public TranslateTransform TransformTranslate { get; protected set; }
		public RotateTransform TransformRotate { get; protected set; }
		public ScaleTransform TransformScale { get; protected set; }
		public PvUserControlCorner ResizingCorner { get; set; }
		public RotateCorner RotatingCorner { get; set; }

		/// <summary>
		/// As in PvImageControl: entering Rotate pins the viewbox and lets gridReference grow to
		/// the rotated bounds; leaving it pins gridReference and lets the viewbox fill it.
		/// </summary>
		public PvTools EditingTool {
			get { return _EditingTool; }
			set {
				// Each handle grid shows only under its own tool; any other tool hides both.
				gridScaleResize.Visibility = value == PvTools.Scale ? Visibility.Visible : Visibility.Hidden;
				gridRotateControls.Visibility = value == PvTools.Rotate ? Visibility.Visible : Visibility.Hidden;
				// Copying ActualWidth and ActualHeight into explicit sizes keeps the laid-out size
				// at the moment of the switch, so the element that takes over keeps the size the
				// item had. OnMySizePropertyChanged then sizes the viewbox while Rotate is on and
				// gridReference otherwise.
				if (value == PvTools.Rotate && _EditingTool != PvTools.Rotate) {
					viewboxRotate.Width = viewboxRotate.ActualWidth;
					viewboxRotate.Height = viewboxRotate.ActualHeight;
					gridReference.Width = Double.NaN;
					gridReference.Height = Double.NaN;
				} else if (value != PvTools.Rotate && _EditingTool == PvTools.Rotate) {
					gridReference.Width = gridReference.ActualWidth;
					gridReference.Height = gridReference.ActualHeight;
					viewboxRotate.Width = Double.NaN;
					viewboxRotate.Height = Double.NaN;
				}
				_EditingTool = value;
			}
		}
		/// <summary>
		/// Selection is the visibility of the blue border itself. The setter reads the toolbar's
		/// tool through MyDesignerPane, so selecting an item needs a pane.
		/// </summary>
		public bool Selected {
			get { return borderSelected.Visibility == Visibility.Visible; }
			set {
				borderSelected.Visibility = value ? Visibility.Visible : Visibility.Hidden;
				EditingTool = MyDesignerPane.pvToolbar.SelectedTool;
			}
		}

		/// <summary>
		/// Bubbling routed events, so handlers on any ancestor of the item receive them as well as
		/// handlers on the item.
		/// </summary>
		private static readonly RoutedEvent ControlChangedEvent = EventManager.RegisterRoutedEvent("OnControlChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvTextBlockControlBase));
		public event RoutedEventHandler OnControlChanged {
			add { AddHandler(ControlChangedEvent, value); }
			remove { RemoveHandler(ControlChangedEvent, value); }
		}
		private static readonly RoutedEvent VisualControlChangedEvent = EventManager.RegisterRoutedEvent("OnVisualControlChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvTextBlockControlBase));
		public event RoutedEventHandler OnVisualControlChanged {
			add { AddHandler(VisualControlChangedEvent, value); }
			remove { RemoveHandler(VisualControlChangedEvent, value); }
		}
		public event RoutedEventHandler OnCanMoveChanged;
		public event RoutedEventHandler OnSelfRemoved;
		public bool CanMove { get; set; }

		public void Closing() {
			// Raised with the item as sender, for listeners to drop their references to it.
			OnSelfRemoved?.Invoke(this, new RoutedEventArgs());
		}
		public void InvalidateProperties() {
			CallPropertyChangedEvent();
		}
		protected void CallPropertyChangedEvent() {
			RaiseEvent(new RoutedEventArgs(ControlChangedEvent));
		}
		/// <summary>
		/// A change of what the item shows (text, font, colour) also redraws the slide thumbnail.
		/// </summary>
		protected void CallVisualChanged() {
			// Does nothing while RegisteredEvents is false, which covers the constructor before
			// SetContent and the silent updates. The content is restyled before the events are
			// raised, so listeners that redraw already see the new look.
			if (RegisteredEvents) {
				UpdateControl();
				RaiseEvent(new RoutedEventArgs(VisualControlChangedEvent));
				CallPropertyChangedEvent();
			}
		}
		/// <summary>
		/// Brings the content up to date with the properties.
		/// </summary>
		public abstract void UpdateControl();

		#region Animations
		/// <summary>
		/// Kept in the order added; BeginTime, Duration, UpdateTime and SaveCommon walk it in this
		/// order.
		/// </summary>
		private readonly List<StoryboardTemplate> MyStoryboardTemplates = new List<StoryboardTemplate>();
		private static readonly RoutedEvent AnimationListChangedEvent = EventManager.RegisterRoutedEvent("AnimationListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvTextBlockControlBase));
		public event RoutedEventHandler AnimationListChanged {
			add { AddHandler(AnimationListChangedEvent, value); }
			remove { RemoveHandler(AnimationListChangedEvent, value); }
		}
		public void AddStoryboardTemplate(StoryboardTemplate StoryboardTemplate) {
			// Subscribing here, and unsubscribing in RemoveStoryboardTemplate, makes any edit
			// inside a template bubble up as AnimationListChanged.
			StoryboardTemplate.MyPropertyChanged += StoryboardTemplate_MyPropertyChanged;
			MyStoryboardTemplates.Add(StoryboardTemplate);
			RaiseEvent(new RoutedEventArgs(AnimationListChangedEvent));
		}
		public void RemoveStoryboardTemplate(StoryboardTemplate StoryboardTemplate) {
			StoryboardTemplate.MyPropertyChanged -= StoryboardTemplate_MyPropertyChanged;
			// A template that was never added leaves the list unchanged, but AnimationListChanged
			// is still raised.
			MyStoryboardTemplates.Remove(StoryboardTemplate);
			RaiseEvent(new RoutedEventArgs(AnimationListChangedEvent));
		}
		private void StoryboardTemplate_MyPropertyChanged(object sender, RoutedEventArgs e) {
			RaiseEvent(new RoutedEventArgs(AnimationListChangedEvent));
		}
		public StoryboardTemplate[] GetStoryboardTemplates() {
			// A copy, so callers walk a snapshot that does not change as templates are added or
			// removed.
			return MyStoryboardTemplates.ToArray();
		}
		/// <summary>
		/// Derived items that override BeginTime change this too; the scrolling text returns zero,
		/// so it always counts as animated.
		/// </summary>
		public bool HasAnimation => BeginTime != null;
		/// <summary>
		/// Earliest template begin, or null when no template has one (as PvImageControl).
		/// </summary>
		public virtual TimeSpan? BeginTime {
			get {
				TimeSpan? lowest = null;
				foreach (StoryboardTemplate template in MyStoryboardTemplates) {
					TimeSpan? begin = template.MyStoryboard.BeginTime;
					// Templates without a begin time are skipped. Example: begins of 2 s, none and
					// 1 s give 1 s.
					if (begin != null && (lowest == null || begin < lowest))
						lowest = begin;
				}
				return lowest;
			}
		}
		/// <summary>
		/// Latest template end (begin plus BakedDuration), zero without templates.
		/// </summary>
		public virtual TimeSpan Duration {
			get {
				TimeSpan max = TimeSpan.Zero;
				foreach (StoryboardTemplate template in MyStoryboardTemplates) {
					TimeSpan? begin = template.MyStoryboard.BeginTime;
					// Example: a template at 1 s baked for 3 s and one at 2 s baked for 1 s give 4
					// s. A template with no begin time adds nothing.
					if (begin != null && max < begin.Value + template.BakedDuration)
						max = begin.Value + template.BakedDuration;
				}
				return max;
			}
		}
		public virtual void UpdateTime(TimeSpan CurrentTime) {
			// Each template applies its own animation to this item for the given slide time.
			// Overrides call this first and then place their own content.
			foreach (StoryboardTemplate template in MyStoryboardTemplates)
				template.UpdateTime(this, CurrentTime);
		}
		#endregion

		#region Properties
		public Size MySize {
			get { return (Size)GetValue(MySizeProperty); }
			set { SetValue(MySizeProperty, value); }
		}
		/// <summary>
		/// The NaN default leaves the sized element without an explicit size, so it takes its size
		/// from its content until a size is set.
		/// </summary>
		public static readonly DependencyProperty MySizeProperty =
				DependencyProperty.Register(nameof(MySize), typeof(Size), typeof(PvTextBlockControlBase),
						new PropertyMetadata(new Size(Double.NaN, Double.NaN), OnMySizePropertyChanged));
		static void OnMySizePropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvTextBlockControlBase control = DependencyObject as PvTextBlockControlBase;
			Size NewSize = (Size)e.NewValue;
			// Rotate sizes the viewbox, every other tool sizes gridReference, matching the pinning
			// done in EditingTool.
			FrameworkElement sized = control.EditingTool == PvTools.Rotate ? (FrameworkElement)control.viewboxRotate : control.gridReference;
			sized.Width = NewSize.Width;
			sized.Height = NewSize.Height;
			// The derived hook runs on every change, including the silent ones from
			// UpdateRotateSize; only the event after it depends on RegisteredEvents.
			control.OnMySizeChanged(NewSize);
			if (control.RegisteredEvents)
				control.CallPropertyChangedEvent();
		}
		/// <summary>
		/// Lets an item follow its box (the scrolling text sizes its strip to it).
		/// </summary>
		protected virtual void OnMySizeChanged(Size NewSize) {
		}

		public double MyAngle {
			get { return (double)GetValue(MyAngleProperty); }
			set { SetValue(MyAngleProperty, value); }
		}
		public static readonly DependencyProperty MyAngleProperty =
				DependencyProperty.Register(nameof(MyAngle), typeof(double), typeof(PvTextBlockControlBase),
						new PropertyMetadata(0.0, OnMyAngleChanged));
		static void OnMyAngleChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvTextBlockControlBase control = DependencyObject as PvTextBlockControlBase;
			// The angle goes straight to the content's rotation transform. There is no
			// UpdateControl and no visual event, only the property event.
			control.TransformRotate.Angle = (double)e.NewValue;
			if (control.RegisteredEvents)
				control.CallPropertyChangedEvent();
		}

		public Point MyLocation {
			get { return (Point)GetValue(MyLocationProperty); }
			set { SetValue(MyLocationProperty, value); }
		}
		public static readonly DependencyProperty MyLocationProperty =
				DependencyProperty.Register(nameof(MyLocation), typeof(Point), typeof(PvTextBlockControlBase),
						new PropertyMetadata(OnMyLocationPropertyChanged));
		static void OnMyLocationPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvTextBlockControlBase control = DependencyObject as PvTextBlockControlBase;
			Point NewLocation = (Point)e.NewValue;
			// Sets the attached Canvas position of the item itself, which only places it when its
			// parent is a Canvas.
			Canvas.SetLeft(control, NewLocation.X);
			Canvas.SetTop(control, NewLocation.Y);
			if (control.RegisteredEvents)
				control.CallPropertyChangedEvent();
		}

		public bool AlwaysOnTop {
			get { return (bool)GetValue(AlwaysOnTopProperty); }
			set { SetValue(AlwaysOnTopProperty, value); }
		}
		public static readonly DependencyProperty AlwaysOnTopProperty =
				DependencyProperty.Register(nameof(AlwaysOnTop), typeof(bool), typeof(PvTextBlockControlBase),
						new PropertyMetadata(false, (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));

		public FontFamily MyFontFamily {
			get { return (FontFamily)GetValue(MyFontFamilyProperty); }
			set { SetValue(MyFontFamilyProperty, value); }
		}
		public static readonly DependencyProperty MyFontFamilyProperty =
				DependencyProperty.Register(nameof(MyFontFamily), typeof(FontFamily), typeof(PvTextBlockControlBase),
						new PropertyMetadata(new FontFamily("Arial"), (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));

		public double MyFontSize {
			get { return (double)GetValue(MyFontSizeProperty); }
			set { SetValue(MyFontSizeProperty, value); }
		}
		public static readonly DependencyProperty MyFontSizeProperty =
				DependencyProperty.Register(nameof(MyFontSize), typeof(double), typeof(PvTextBlockControlBase),
						new PropertyMetadata(12d, (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));

		public string MyText {
			get { return (string)GetValue(MyTextProperty); }
			set { SetValue(MyTextProperty, value); }
		}
		public static readonly DependencyProperty MyTextProperty =
				DependencyProperty.Register(nameof(MyText), typeof(string), typeof(PvTextBlockControlBase),
						new PropertyMetadata("Text", (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));

		/// <summary>
		/// The text colour, set by the brush selector dialog; live data and the render need a
		/// solid colour.
		/// </summary>
		public IPvDesignerBrush MyForeground {
			get { return (IPvDesignerBrush)GetValue(MyForegroundProperty); }
			set { SetValue(MyForegroundProperty, value); }
		}
		public static readonly DependencyProperty MyForegroundProperty =
				DependencyProperty.Register(nameof(MyForeground), typeof(IPvDesignerBrush), typeof(PvTextBlockControlBase),
						new PropertyMetadata(null, OnMyForegroundPropertyChanged));
		static void OnMyForegroundPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvTextBlockControlBase control = DependencyObject as PvTextBlockControlBase;
			// The visual update comes first, then the plain event. The plain event is raised even
			// while RegisteredEvents is false, although nothing can have subscribed during the
			// constructor.
			control.CallVisualChanged();
			control.MyForegroundPropertyChanged?.Invoke(control, new RoutedEventArgs());
		}
		public event RoutedEventHandler MyForegroundPropertyChanged;

		public IPvDesignerBrush MyBackground {
			get { return (IPvDesignerBrush)GetValue(MyBackgroundProperty); }
			set { SetValue(MyBackgroundProperty, value); }
		}
		public static readonly DependencyProperty MyBackgroundProperty =
				DependencyProperty.Register(nameof(MyBackground), typeof(IPvDesignerBrush), typeof(PvTextBlockControlBase),
						new PropertyMetadata(null, OnMyBackgroundPropertyChanged));
		static void OnMyBackgroundPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvTextBlockControlBase control = DependencyObject as PvTextBlockControlBase;
			control.CallVisualChanged();
			control.MyBackgroundPropertyChanged?.Invoke(control, new RoutedEventArgs());
		}
		public event RoutedEventHandler MyBackgroundPropertyChanged;

		public bool Bold {
			get { return (bool)GetValue(BoldProperty); }
			set { SetValue(BoldProperty, value); }
		}
		public static readonly DependencyProperty BoldProperty =
				DependencyProperty.Register(nameof(Bold), typeof(bool), typeof(PvTextBlockControlBase),
						new PropertyMetadata(false, (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));
		public bool Italics {
			get { return (bool)GetValue(ItalicsProperty); }
			set { SetValue(ItalicsProperty, value); }
		}
		public static readonly DependencyProperty ItalicsProperty =
				DependencyProperty.Register(nameof(Italics), typeof(bool), typeof(PvTextBlockControlBase),
						new PropertyMetadata(false, (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));
		public bool Underline {
			get { return (bool)GetValue(UnderlineProperty); }
			set { SetValue(UnderlineProperty, value); }
		}
		public static readonly DependencyProperty UnderlineProperty =
				DependencyProperty.Register(nameof(Underline), typeof(bool), typeof(PvTextBlockControlBase),
						new PropertyMetadata(false, (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));
		/// <summary>
		/// Off draws the glyphs aliased, as the sign's pixels show them.
		/// </summary>
		public bool AntiAliasing {
			get { return (bool)GetValue(AntiAliasingProperty); }
			set { SetValue(AntiAliasingProperty, value); }
		}
		public static readonly DependencyProperty AntiAliasingProperty =
				DependencyProperty.Register(nameof(AntiAliasing), typeof(bool), typeof(PvTextBlockControlBase),
						new PropertyMetadata(true, (d, e) => (d as PvTextBlockControlBase).CallVisualChanged()));

		/// <summary>
		/// Outline of the glyphs (IPvOutlineUserControl); a zero thickness draws none.
		/// </summary>
		public IPvDesignerBrush MyStroke {
			get { return (IPvDesignerBrush)GetValue(MyStrokeProperty); }
			set { SetValue(MyStrokeProperty, value); }
		}
		public static readonly DependencyProperty MyStrokeProperty =
				DependencyProperty.Register(nameof(MyStroke), typeof(IPvDesignerBrush), typeof(PvTextBlockControlBase),
						new PropertyMetadata(null, (d, e) => (d as PvTextBlockControlBase).OnStrokeChanged(e.Property)));
		public event RoutedEventHandler MyStrokePropertyChanged;
		public double MyStrokeThickness {
			get { return (double)GetValue(MyStrokeThicknessProperty); }
			set { SetValue(MyStrokeThicknessProperty, value); }
		}
		/// <summary>
		/// The default thickness of 0 means a new item draws no outline even though its stroke
		/// brush is black.
		/// </summary>
		public static readonly DependencyProperty MyStrokeThicknessProperty =
				DependencyProperty.Register(nameof(MyStrokeThickness), typeof(double), typeof(PvTextBlockControlBase),
						new PropertyMetadata(0d, (d, e) => (d as PvTextBlockControlBase).OnStrokeChanged(e.Property)));
		public event RoutedEventHandler MyStrokeThicknessPropertyChanged;
		/// <summary>
		/// Lets code that only knows IPvOutlineUserControl reach the two dependency properties.
		/// </summary>
		public DependencyProperty IMyStrokeProperty => MyStrokeProperty;
		public DependencyProperty IMyStrokeThicknessProperty => MyStrokeThicknessProperty;
		private void OnStrokeChanged(DependencyProperty Property) {
			CallVisualChanged();
			// Both stroke properties share this handler, so the event raised is chosen by which
			// property changed.
			RoutedEventHandler handler = Property == MyStrokeProperty ? MyStrokePropertyChanged : MyStrokeThicknessPropertyChanged;
			handler?.Invoke(this, new RoutedEventArgs());
		}

		public System.Windows.Media.Effects.Effect MyEffect {
			// The effect is not a dependency property of the item; it lives on the content
			// element, so the setter raises the visual change by hand.
			get { return content.Effect; }
			set {
				content.Effect = value;
				CallVisualChanged();
			}
		}
		#endregion

		protected PvTextBlockControlBase(DesignerPane MyParent, Size ParentSize, bool IsRendering) {
			// Quiet until the item has set its content (SetContent).
			RegisteredEvents = false;
			// RegisterName below needs a name scope. Each item gets its own, so the same three
			// transform names can be registered in every item.
			NameScope.SetNameScope(this, new NameScope());
			this.IsRendering = IsRendering;
			// IsMonochrome is copied once from the pane. With no pane it stays false.
			if (MyParent != null) {
				IsMonochrome = MyParent.IsMonochrome;
			}
			MyParentSize = ParentSize;
			CanMove = true;
			MyDesignerPane = MyParent;
			// These setters run their callbacks, but CallVisualChanged returns at once while
			// RegisteredEvents is false. SetContent later styles the content with these values.
			MyForeground = new PvSolidColorBrush(new SolidColorBrush(Colors.White));
			MyBackground = new PvSolidColorBrush(new SolidColorBrush(Colors.Transparent));
			MyStroke = new PvSolidColorBrush(new SolidColorBrush(Colors.Black));

			// The -1 margin puts the one-pixel selection line just outside the item's bounds, not
			// over its content.
			borderSelected = new Border { BorderBrush = Brushes.DodgerBlue, BorderThickness = new Thickness(1), Margin = new Thickness(-1), Visibility = Visibility.Hidden };
			gridScaleResize = new Grid { Visibility = Visibility.Hidden };
			gridRotateControls = new Grid { Visibility = Visibility.Hidden };
			// Fill stretches the content on both axes to the box, so resizing the box scales the
			// text and can change its proportions.
			viewboxRotate = new Viewbox { Stretch = Stretch.Fill };
			gridReference = new Grid();
			gridReference.Children.Add(viewboxRotate);
			gridRoot = new Grid();
			// Later children of a Grid draw over earlier ones. gridReference, added last, covers
			// the border and handle grids, and the edit helper added in AddEditHelper covers the
			// content.
			gridRoot.Children.Add(borderSelected);
			gridRoot.Children.Add(gridScaleResize);
			gridRoot.Children.Add(gridRotateControls);
			gridRoot.Children.Add(gridReference);
			this.Content = gridRoot;

			// One handle per side and corner; each carries its corner in Tag.
			AddResizeHandle(PvUserControlCorner.TopLeft, HorizontalAlignment.Left, VerticalAlignment.Top, Cursors.SizeNWSE);
			AddResizeHandle(PvUserControlCorner.Top, HorizontalAlignment.Center, VerticalAlignment.Top, Cursors.SizeNS);
			AddResizeHandle(PvUserControlCorner.TopRight, HorizontalAlignment.Right, VerticalAlignment.Top, Cursors.SizeNESW);
			AddResizeHandle(PvUserControlCorner.Right, HorizontalAlignment.Right, VerticalAlignment.Center, Cursors.SizeWE);
			AddResizeHandle(PvUserControlCorner.BottomRight, HorizontalAlignment.Right, VerticalAlignment.Bottom, Cursors.SizeNWSE);
			AddResizeHandle(PvUserControlCorner.Bottom, HorizontalAlignment.Center, VerticalAlignment.Bottom, Cursors.SizeNS);
			AddResizeHandle(PvUserControlCorner.BottomLeft, HorizontalAlignment.Left, VerticalAlignment.Bottom, Cursors.SizeNESW);
			AddResizeHandle(PvUserControlCorner.Left, HorizontalAlignment.Left, VerticalAlignment.Center, Cursors.SizeWE);
			AddRotateHandle(RotateCorner.TopLeft, HorizontalAlignment.Left, VerticalAlignment.Top);
			AddRotateHandle(RotateCorner.TopRight, HorizontalAlignment.Right, VerticalAlignment.Top);
			AddRotateHandle(RotateCorner.BottomRight, HorizontalAlignment.Right, VerticalAlignment.Bottom);
			AddRotateHandle(RotateCorner.BottomLeft, HorizontalAlignment.Left, VerticalAlignment.Bottom);

			TransformTranslate = new TranslateTransform();
			TransformRotate = new RotateTransform() { CenterX = .5, CenterY = .5 };
			TransformScale = new ScaleTransform();
			// Registered in the item's own name scope so storyboards can find the transforms by
			// these names.
			RegisterName("TransformTranslate", TransformTranslate);
			RegisterName("TransformRotate", TransformRotate);
			RegisterName("TransformScale", TransformScale);
			// The translate is applied before the scale, and both work about the centre, so a
			// scale of 2 doubles the translate too: an offset of 10 then moves the item 20.
			RenderTransform = new TransformGroup();
			(RenderTransform as TransformGroup).Children.Add(TransformTranslate);
			(RenderTransform as TransformGroup).Children.Add(TransformScale);
			RenderTransformOrigin = new Point(.5, .5);
			// True once the frame exists; LoadUntil clears it while reading tags and sets it again
			// at the closing tag.
			PvUserControlLoaded = true;
		}
		/// <summary>
		/// Puts the item's content in the viewbox; rotation is a LayoutTransform on it, as in
		/// PvImageControl. Change events start from here.
		/// </summary>
		protected void SetContent(FrameworkElement Content) {
			content = Content;
			// Because the rotation is a layout transform inside the viewbox, the viewbox stretches
			// the rotated bounds, not the unrotated text.
			content.LayoutTransform = TransformRotate;
			viewboxRotate.Child = content;
			// From here on, property changes reach UpdateControl. The direct call applies all the
			// values set during construction, whose callbacks were skipped.
			RegisteredEvents = true;
			UpdateControl();
		}

		private void AddResizeHandle(PvUserControlCorner Corner, HorizontalAlignment Horizontal, VerticalAlignment Vertical, Cursor Cursor) {
			// A 12x12 transparent hit area with a -6 margin centres the handle on its edge or
			// corner. The whole area takes the mouse, while only an 8x8 square is drawn.
			var handle = new Grid { Width = 12, Height = 12, Margin = new Thickness(-6), HorizontalAlignment = Horizontal, VerticalAlignment = Vertical, Background = Brushes.Transparent, Cursor = Cursor, Tag = Corner };
			handle.Children.Add(new Border { Width = 8, Height = 8, Background = Brushes.White, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1) });
			// Pressing a handle only records which one was pressed.
			handle.MouseDown += (s, e) => ResizingCorner = Corner;
			gridScaleResize.Children.Add(handle);
		}
		private void AddRotateHandle(RotateCorner Corner, HorizontalAlignment Horizontal, VerticalAlignment Vertical) {
			// Same layout as the resize handles with a 14x14 hit area and a round mark. The cursor
			// comes from ArtworkHelper's per-corner cache.
			var handle = new Grid { Width = 14, Height = 14, Margin = new Thickness(-7), HorizontalAlignment = Horizontal, VerticalAlignment = Vertical, Background = Brushes.Transparent, Tag = Corner, Cursor = ArtworkHelper.GetRotateCursor(Corner) };
			handle.Children.Add(new Border { Width = 8, Height = 8, CornerRadius = new CornerRadius(4), Background = Brushes.White, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1) });
			handle.MouseDown += (s, e) => RotatingCorner = Corner;
			gridRotateControls.Children.Add(handle);
		}

		/// <summary>
		/// Moves without raising any change event.
		/// </summary>
		public void UpdateMove(double x, double y) {
			// The location callback moves the item but raises no event. RegisteredEvents is set
			// true afterwards whatever it was before.
			RegisteredEvents = false;
			MyLocation = new Point(x, y);
			RegisteredEvents = true;
		}
		public void UpdateRotateSize(double width, double height) {
			RegisteredEvents = false;
			// The size callback still resizes the frame and runs OnMySizeChanged; only the
			// property event is held back.
			MySize = new Size(width, height);
			RegisteredEvents = true;
		}

		/// <summary>
		/// Brush of a designer brush, or null while it is unset.
		/// </summary>
		protected static Brush BrushOf(IPvDesignerBrush DesignerBrush) {
			// A null brush leaves the element's text or background undrawn.
			return DesignerBrush == null ? null : DesignerBrush.MyBrush;
		}

		/// <summary>
		/// Gives a text element the item's text, font, colour and decorations, and draws the
		/// outline (if any) as the text's geometry in Outline.
		/// </summary>
		protected void StyleText(TextBlock Text, System.Windows.Shapes.Path Outline, TextAlignment Alignment) {
			// Every value is re-applied on each call, so the element always mirrors the current
			// properties whatever changed.
			Text.Text = MyText;
			Text.FontFamily = MyFontFamily;
			Text.FontSize = MyFontSize;
			Text.Foreground = BrushOf(MyForeground);
			Text.FontWeight = Bold ? FontWeights.Bold : FontWeights.Normal;
			Text.FontStyle = Italics ? FontStyles.Italic : FontStyles.Normal;
			Text.TextDecorations = Underline ? TextDecorations.Underline : null;
			Text.TextAlignment = Alignment;
			// Aliased draws hard-edged glyphs like the sign's pixels; Grayscale smooths them.
			TextOptions.SetTextRenderingMode(Text, AntiAliasing ? TextRenderingMode.Grayscale : TextRenderingMode.Aliased);
			if (Outline == null)
				return;
			// Cleared first, so an old outline does not stay once the thickness drops to 0 or the
			// text is emptied.
			Outline.Data = null;
			if (MyStrokeThickness > 0 && !String.IsNullOrEmpty(MyText)) {
				// The same typeface and size as the text block, so the outline geometry lines up
				// with the glyphs. Only the geometry is used, so the black brush is never seen.
				var formatted = new FormattedText(MyText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
						new Typeface(Text.FontFamily, Text.FontStyle, Text.FontWeight, FontStretches.Normal), Text.FontSize, Brushes.Black);
				formatted.MaxTextWidth = Math.Max(1, formatted.WidthIncludingTrailingWhitespace);
				formatted.TextAlignment = Alignment;
				if (Underline)
					formatted.SetTextDecorations(TextDecorations.Underline);
				// The geometry starts at the top-left of the grid cell it shares with the text
				// block.
				Outline.Data = formatted.BuildGeometry(new Point(0, 0));
			}
			// Brush and thickness are set even when no geometry was built; an empty path draws
			// nothing.
			Outline.Stroke = BrushOf(MyStroke);
			Outline.StrokeThickness = MyStrokeThickness;
		}

		/// <summary>
		/// In-place text editing (the item's DefaultProperty): the edit box shows over the item,
		/// each change goes to MyText, and Enter or leaving the box ends the edit.
		/// </summary>
		protected void AddEditHelper() {
			// Rendered items get no edit box, and their DefaultProperty stays unset here.
			if (IsRendering)
				return;
			// Hidden until an edit starts.
			var helper = new PvTextBlockEditHelper(this) { Visibility = Visibility.Collapsed };
			helper.textBoxMain.AcceptsReturn = true;
			// The edit box opens with the current text.
			helper.OnStartEditing += (s, e) => helper.textBoxMain.Text = MyText;
			helper.OnTextChanged += (s, e) => {
				// Changes made while the box is hidden are not written to MyText.
				if (helper.Visibility == Visibility.Visible)
					MyText = helper.textBoxMain.Text;
			};
			helper.OnEnterPressed += (s, e) => {
				// Shift+Enter is not handled, so with AcceptsReturn it adds a line break. A plain
				// Enter closes the box and is marked handled.
				if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) {
					helper.Visibility = Visibility.Collapsed;
					e.Handled = true;
				}
			};
			// Clicking or tabbing away from the box also ends the edit.
			helper.LostKeyboardFocus += (s, e) => helper.Visibility = Visibility.Collapsed;
			gridRoot.Children.Add(helper);
			DefaultProperty = helper;
		}

		#region Saving
		/// <summary>
		/// Writes the tags all four items share: location, size, rotation, font, colours, effect
		/// and animation templates.
		/// </summary>
		protected void SaveCommon(TagReader TagReader) {
			// Each value goes under a fixed tag name that LoadCommon switches on. The three
			// brushes are each wrapped in an opening and a closing root tag.
			SaveExtensions.SavePoint(MyLocation, TagReader, "location");
			SaveExtensions.SaveSize(MySize, TagReader, "size");
			TagReader.SaveTag("rotate", MyAngle.ToString());
			TagReader.SaveTag("fontfamily", MyFontFamily.Source);
			TagReader.SaveTag("fontsize", MyFontSize.ToString());
			TagReader.SaveTagRoot("foreground", true);
			MyForeground.SaveDesignerBrush(TagReader);
			TagReader.SaveTagRoot("foreground", false);
			TagReader.SaveTagRoot("background", true);
			MyBackground.SaveDesignerBrush(TagReader);
			TagReader.SaveTagRoot("background", false);
			TagReader.SaveTag("bold", Bold.ToString());
			TagReader.SaveTag("italics", Italics.ToString());
			TagReader.SaveTag("underline", Underline.ToString());
			TagReader.SaveTag("antialiasing", AntiAliasing.ToString());
			TagReader.SaveTag("strokethickness", MyStrokeThickness.ToString());
			TagReader.SaveTagRoot("stroke", true);
			MyStroke.SaveDesignerBrush(TagReader);
			TagReader.SaveTagRoot("stroke", false);
			// Written by MyEffect.Save; LoadCommon reads it back under the DropShadowEffect tag.
			MyEffect.Save(TagReader);
			foreach (StoryboardTemplate Item in GetStoryboardTemplates()) {
				// Null templates and Empty placeholders are not saved, so they are not restored on
				// load.
				if (Item != null && Item.GetType() != typeof(Empty)) {
					Item.SaveToConfigStream(TagReader);
				}
			}
		}
		/// <summary>
		/// Applies one of the shared tags; false for a tag the item reads itself.
		/// </summary>
		protected bool LoadCommon(TagReaderDataTypes Reader) {
			TagResults TagResults = Reader.Results;
			switch (TagResults.Tag) {
				case "location":
					MyLocation = Reader.LoadPoint();
					return true;
				case "size":
					MySize = Reader.LoadSize();
					return true;
				case "rotate":
					MyAngle = TagResults.DoubleResult;
					return true;
				case "fontfamily":
					MyFontFamily = new FontFamily(TagResults.StringResult);
					return true;
				case "fontsize":
					MyFontSize = TagResults.DoubleResult;
					return true;
				case "foreground":
					Reader.LoadDesignerBrush(this, MyForegroundProperty);
					return true;
				case "background":
					Reader.LoadDesignerBrush(this, MyBackgroundProperty);
					return true;
				case "bold":
					Bold = TagResults.BoolResult;
					return true;
				case "italics":
					Italics = TagResults.BoolResult;
					return true;
				case "underline":
					Underline = TagResults.BoolResult;
					return true;
				case "antialiasing":
					AntiAliasing = TagResults.BoolResult;
					return true;
				case "strokethickness":
					MyStrokeThickness = TagResults.DoubleResult;
					return true;
				case "stroke":
					Reader.LoadDesignerBrush(this, MyStrokeProperty);
					return true;
				case "DropShadowEffect":
					MyEffect = Reader.LoadEffect();
					return true;
				case "storyboardtemplate":
					// Each loaded template is built against the parent size and this item, then
					// added, which raises AnimationListChanged.
					AddStoryboardTemplate(StoryboardTemplate.LoadFromConfigStream(Reader, MyParentSize, this));
					return true;
			}
			// False hands the tag on to the item's own reader in LoadUntil.
			return false;
		}
		/// <summary>
		/// Reads the item's tags up to its closing tag, then lets the templates see the final
		/// values. LoadTag handles the item's own tags.
		/// </summary>
		protected void LoadUntil(TagReaderDataTypes Reader, string EndTag, Func<TagResults, bool> LoadTag) {
			// False while tags are read, so code checking PvUserControlLoaded can tell that a load
			// is under way.
			PvUserControlLoaded = false;
			// Reading stops at the end tag, at the end of input, or at an invalid result. In the
			// last two cases PvUserControlLoaded stays false and the templates get no
			// CallBeforePreview.
			while (Reader.ReadNextTag() && Reader.Results.ResultValid) {
				if (Reader.Results.Tag == EndTag) {
					PvUserControlLoaded = true;
					foreach (StoryboardTemplate template in MyStoryboardTemplates)
						template.CallBeforePreview();
					break;
				}
				// Shared tags are tried first, so a tag with a shared name never reaches the
				// item's own reader.
				if (!LoadCommon(Reader))
					LoadTag(Reader.Results);
			}
			// Runs however the loop ended, so the content shows whatever values were read.
			UpdateControl();
		}
		/// <summary>
		/// Copies the shared values onto a new item of the same kind (animations are not copied,
		/// as in PvImageControl).
		/// </summary>
		protected T CopyCommonTo<T>(T copy) where T : PvTextBlockControlBase {
			// Brushes and font family are assigned as the same objects, so the original and the
			// copy share them. The effect is cloned.
			copy.MyText = MyText;
			copy.MyFontFamily = MyFontFamily;
			copy.MyFontSize = MyFontSize;
			copy.MyForeground = MyForeground;
			copy.MyBackground = MyBackground;
			copy.MyStroke = MyStroke;
			copy.MyStrokeThickness = MyStrokeThickness;
			copy.Bold = Bold;
			copy.Italics = Italics;
			copy.Underline = Underline;
			copy.AntiAliasing = AntiAliasing;
			copy.MyLocation = MyLocation;
			// Setting the size on the copy runs its size callback, so derived items such as the
			// scrolling text resize their content too.
			copy.MySize = MySize;
			copy.MyAngle = MyAngle;
			if (MyEffect != null)
				copy.MyEffect = MyEffect.Clone();
			return copy;
		}
		#endregion
	}
}
