/*
 * Shows a single image on a designer canvas and keeps its source path, size, angle, location and
 * always-on-top flag in dependency properties. Each property's change callback applies the new
 * value to the visual tree. Unless RegisteredEvents has been switched off, it then raises a
 * matching per-property event and, if no handler marks it handled, the bubbling control-changed
 * event. The editing tool decides which handles are visible and which of two inner elements
 * carries the explicit size. A list of storyboard templates supplies the begin time, duration and
 * time updates of the animation, and the whole state is written to and read back from a tag
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MessageEditor_WPF.Panes.Tools;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.DesignItems.Properties;
using MessageEditor_WPF.Saving;
using FileInterface;
using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.AnimationItems.StoryboardTemplates;

namespace MessageEditor_WPF.DesignItems {
	/// <summary>
	/// Interaction logic for PvImageControl.xaml
	/// </summary>
	public partial class PvImageControl : UserControl, IPvUserControl, IPvMonochrome, IPvSavable, IPvDuplicable, IPvAnimatedUserControl {
		private PvTools _EditingTool = PvTools.Movement;
		/// <summary>
		/// Starts true so property changes notify by default; UpdateMove, UpdateSize and
		/// UpdateRotateSize clear it around a single assignment so that programmatic moves and
		/// resizes change nothing beyond the visuals.
		/// </summary>
		private bool RegisteredEvents = true;

		public PvDesignItemType DesignItemType => PvDesignItemType.Image;

		public bool IsMonochrome { get; set; }

		public bool hasBeenMoved { get; set; }

		public bool PvUserControlLoaded { get; protected set; }

		public Size MyParentSize {
			get;
			protected set;
		}
		/// <summary>
		/// Natural width and height of the image currently shown, read from imagebox.Source, which
		/// may be the placeholder picture set after a failed load.
		/// </summary>
		public Size MyOriginalContentSize => new Size(imagebox.Source.Width, imagebox.Source.Height);
		public bool IsMouseDragging { get; set; }
		public Point MouseDownPoint { get; set; }
		public double MouseDownAngleCache { get; set; }
		public Point MouseDownFrameCurrentLocation { get; set; }
		public Size MyCacheSize { get; set; }
		public FrameworkElement RotatingElement => viewboxRotate;
		public FrameworkElement RotatingVisualElement => imagebox;
		public DesignerPane MyDesignerPane { get; protected set; }
		public PvTools EditingTool {
			get { return _EditingTool; }
			// Only one of gridReference and viewboxRotate holds a fixed size at a time; the other
			// is set to NaN so it sizes to its content. Leaving Rotate pins gridReference at its
			// current rendered size and frees the viewbox, and entering Rotate does the reverse,
			// so the control keeps the same on-screen size across the switch.
			set {
				switch (value) {
					case PvTools.Movement:
						gridScaleResize.Visibility = Visibility.Hidden;
						gridRotateControls.Visibility = Visibility.Hidden;
						if (_EditingTool == PvTools.Rotate) {
							gridReference.Width = gridReference.ActualWidth;
							gridReference.Height = gridReference.ActualHeight;
							viewboxRotate.Width = Double.NaN;
							viewboxRotate.Height = Double.NaN;
						}

						break;
					case PvTools.Scale:
						gridScaleResize.Visibility = Visibility.Visible;
						gridRotateControls.Visibility = Visibility.Hidden;
						if (_EditingTool == PvTools.Rotate) {
							gridReference.Width = gridReference.ActualWidth;
							gridReference.Height = gridReference.ActualHeight;
							viewboxRotate.Width = Double.NaN;
							viewboxRotate.Height = Double.NaN;
						}
						break;
					case PvTools.Rotate:
						gridScaleResize.Visibility = Visibility.Hidden;
						gridRotateControls.Visibility = Visibility.Visible;
						// Guarded so that reselecting Rotate while already rotating does not
						// re-pin the viewbox to an ActualWidth that may lag behind.
						if (_EditingTool != PvTools.Rotate) {
							viewboxRotate.Width = viewboxRotate.ActualWidth;
							viewboxRotate.Height = viewboxRotate.ActualHeight;
							gridReference.Width = Double.NaN;
							gridReference.Height = Double.NaN;
						}
						break;
				}

				// Stored last, because each case above compares against the previous tool.
				_EditingTool = value;
			}
		}
		public PvUserControlCorner ResizingCorner { get; set; }
		public RotateCorner RotatingCorner { get; set; }
		public bool Selected {
			get {
				return (this.borderSelected.Visibility == Visibility.Visible);
			}
			set {
				borderSelected.Visibility = (value ? Visibility.Visible : Visibility.Hidden);
				// Every selection change re-syncs the editing tool with the designer toolbar, so
				// MyDesignerPane must be set before Selected is assigned.
				this.EditingTool = this.MyDesignerPane.pvToolbar.SelectedTool;

			}
		}
		public IisProperty DefaultProperty { get; protected set; }
		public TranslateTransform TransformTranslate { get; protected set; }
		public RotateTransform TransformRotate { get; protected set; }
		public ScaleTransform TransformScale { get; protected set; }
		/// <summary>
		/// Bubbling routed event raised by CallPropertyChangedEvent, so containers above this
		/// control can react to any property edit.
		/// </summary>
		private static readonly RoutedEvent ControlChangedEvent = EventManager.RegisterRoutedEvent("OnControlChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvImageControl));
		public event RoutedEventHandler OnControlChanged {
			add { AddHandler(ControlChangedEvent, value); }
			remove { RemoveHandler(ControlChangedEvent, value); }
		}
		private static readonly RoutedEvent VisualControlChangedEvent = EventManager.RegisterRoutedEvent("OnVisualControlChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvImageControl));
		public event RoutedEventHandler OnVisualControlChanged {
			add { AddHandler(VisualControlChangedEvent, value); }
			remove { RemoveHandler(VisualControlChangedEvent, value); }
		}

		/// <summary>
		/// Plain CLR events, unlike the routed ones above; they reach only direct subscribers and
		/// do not bubble.
		/// </summary>
		public event RoutedEventHandler OnCanMoveChanged;
		public event RoutedEventHandler OnSelfRemoved;

		public void Closing() {
			if (this.OnSelfRemoved != null) {
				OnSelfRemoved(this, new RoutedEventArgs());
			}
		}
		public bool CanMove { get; set; }
		private void CallCanMoveChanged() {
			if (OnCanMoveChanged != null) {
				OnCanMoveChanged(this, new RoutedEventArgs());
			}
		}

		private List<StoryboardTemplate> MyStoryboardTemplates { get; set; }
		public event RoutedEventHandler AnimationListChanged {
			add { AddHandler(AnimationListChangedEvent, value); }
			remove { RemoveHandler(AnimationListChangedEvent, value); }
		}
		private static readonly RoutedEvent AnimationListChangedEvent = EventManager.RegisterRoutedEvent("AnimationListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvImageControl));
		private void CallAnimationListChanged() {
			this.RaiseEvent(new RoutedEventArgs(PvImageControl.AnimationListChangedEvent));
		}
		/// <summary>
		/// Subscribes to the template's own change event so that later edits inside the template
		/// also raise AnimationListChanged. The list allows duplicates, and adding the same
		/// template twice subscribes twice.
		/// </summary>
		public void AddStoryboardTemplate(StoryboardTemplate StoryboardTemplate) {
			StoryboardTemplate.MyPropertyChanged += this.StoryboardTemplate_MyPropertyChanged;
			this.MyStoryboardTemplates.Add(StoryboardTemplate);
			this.CallAnimationListChanged();
		}
		/// <summary>
		/// Unsubscribes before removing, so a removed template no longer triggers list-change
		/// notifications; only the first matching entry is removed.
		/// </summary>
		public void RemoveStoryboardTemplate(StoryboardTemplate StoryboardTemplate) {
			StoryboardTemplate.MyPropertyChanged -= this.StoryboardTemplate_MyPropertyChanged;
			this.MyStoryboardTemplates.Remove(StoryboardTemplate);
			this.CallAnimationListChanged();
		}
		private void StoryboardTemplate_MyPropertyChanged(object sender, RoutedEventArgs e) {
			this.CallAnimationListChanged();
		}
		public StoryboardTemplate[] GetStoryboardTemplates() {
			return this.MyStoryboardTemplates.ToArray();
		}
		public bool HasAnimation => this.BeginTime != null;
		/// <summary>
		/// Earliest non-null BeginTime across all templates, or null when no template has one. For
		/// example, begin times of 2 s, null and 1 s give 1 s. HasAnimation relies on this null.
		/// </summary>
		public TimeSpan? BeginTime {
			get {
				TimeSpan? LowestTimeSpan = null;
				foreach (StoryboardTemplate storyboardTemplate in this.MyStoryboardTemplates) {
					Timeline element = storyboardTemplate.MyStoryboard;
					if (element.BeginTime == null) {
						continue;
					}
					// Keeps the current minimum unless the candidate is strictly earlier, so ties
					// keep the first one found.
					if (LowestTimeSpan != null && !(LowestTimeSpan > element.BeginTime.Value)) {
						continue;
					}
					LowestTimeSpan = element.BeginTime.Value;
				}
				return LowestTimeSpan;
			}
		}
		/// <summary>
		/// End of the latest template, computed as BeginTime plus BakedDuration and skipping
		/// templates without a begin time. For example, 1 s + 3 s and 2 s + 1 s give 4 s; with no
		/// timed templates the result is zero.
		/// </summary>
		public TimeSpan Duration {
			get {
				TimeSpan MaxTimeSpan = TimeSpan.Zero;
				foreach (StoryboardTemplate storyboardTemplate in this.MyStoryboardTemplates) {
					Storyboard storyboard = storyboardTemplate.MyStoryboard;
					if (storyboard.BeginTime == null) {
						continue;
					}
					TimeSpan Length = storyboard.BeginTime.Value + storyboardTemplate.BakedDuration;
					if (storyboard.BeginTime != null && MaxTimeSpan < Length) {
						MaxTimeSpan = Length;
					}
				}
				return MaxTimeSpan;
			}
		}
		/// <summary>
		/// Passes the playhead time to every template together with this control as the target to
		/// animate.
		/// </summary>
		public void UpdateTime(TimeSpan CurrentTime) {
			foreach (StoryboardTemplate storyboardTemplate in this.MyStoryboardTemplates) {
				storyboardTemplate.UpdateTime(this, CurrentTime);
			}
		}

		public string MySource {
			get { return (string)this.GetValue(MySourceProperty); }
			set { this.SetValue(MySourceProperty, value); }
		}

		public static readonly DependencyProperty MySourceProperty =
				DependencyProperty.Register(nameof(MySource), typeof(string), typeof(PvImageControl),
						new PropertyMetadata("Invalid Source", OnMySourcePropertyChanged));

		/// <summary>
		/// The default value "Invalid Source" marks that no image is loaded. Assigning it returns
		/// early and raises no events. Any other value is parsed as an absolute URI and loaded as a
		/// bitmap. A relative path or an unreadable file ends in the catch block, which shows the
		/// built-in placeholder picture and writes the marker back.
		/// </summary>
		static void OnMySourcePropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvImageControl PvImageControl = DependencyObject as PvImageControl;
			bool IsSuccessfulSourceChange = true;
			if (((string)e.NewValue) == "Invalid Source") {
				IsSuccessfulSourceChange = false;
				return;
			}
			try {
				BitmapImage BitmapImage = new BitmapImage(new Uri((e.NewValue as string), UriKind.Absolute));
				if (BitmapImage == null) {
					throw (new System.NullReferenceException());
				}
				PvImageControl.imagebox.Source = BitmapImage;
				// NaN width and height let the image take its natural size, so UpdateLayout gives
				// a meaningful RenderSize for the first-load sizing below.
				PvImageControl.imagebox.Width = Double.NaN;
				PvImageControl.imagebox.Height = Double.NaN;
				PvImageControl.UpdateLayout();
				// Only the first real image adopts its rendered size as MySize; later source
				// changes keep the size the user set. Callers that also restore a size, such as
				// SelfCopy and LoadFromConfigStream, set MySource before MySize so that the stored
				// size wins.
				if (((string)e.OldValue) == "Invalid Source") {
					PvImageControl.MySize = PvImageControl.imagebox.RenderSize;
				}
			} catch (Exception) {
				IsSuccessfulSourceChange = false;
			}
			if (!IsSuccessfulSourceChange) {
				BitmapImage BitmapImage = new BitmapImage(new Uri("pack://application:,,,/MessageEditor;component/Artwork/PvControlImage2.png"));
				PvImageControl.imagebox.Source = BitmapImage;
				// This assignment re-enters this callback with the marker value, which returns at
				// once. The notifications below therefore run only in the outer call.
				PvImageControl.MySource = "Invalid Source";
			}

			if (PvImageControl.RegisteredEvents) {
				RoutedEventArgs NewEventArgs = new RoutedEventArgs();

				if (PvImageControl.MySourcePropertyChanged != null) {
					PvImageControl.MySourcePropertyChanged(DependencyObject, NewEventArgs);
				}

				if (!NewEventArgs.Handled) {
					PvImageControl.CallPropertyChangedEvent();
				}
			}
		}
		public event RoutedEventHandler MySourcePropertyChanged;

		public Size MySize {
			get { return (Size)this.GetValue(MySizeProperty); }
			set { this.SetValue(MySizeProperty, value); }
		}

		// Using a DependencyProperty as the backing store for MySize.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty MySizeProperty =
				DependencyProperty.Register(nameof(MySize), typeof(Size), typeof(PvImageControl),
						new PropertyMetadata(new Size(150, 100), OnMySizePropertyChanged));

		/// <summary>
		/// The new size goes to whichever element the current toolbar tool leaves pinned:
		/// viewboxRotate while rotating, otherwise gridReference, matching the EditingTool setter.
		/// Without a designer pane, gridReference is always used.
		/// </summary>
		static void OnMySizePropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvImageControl PvImageControl = DependencyObject as PvImageControl;
			Size NewSize = (Size)e.NewValue;

			if (PvImageControl.MyDesignerPane != null) {
				if (PvImageControl.MyDesignerPane.pvToolbar.SelectedTool == PvTools.Rotate) {
					PvImageControl.viewboxRotate.Width = NewSize.Width;
					PvImageControl.viewboxRotate.Height = NewSize.Height;
				} else {
					PvImageControl.gridReference.Width = NewSize.Width;
					PvImageControl.gridReference.Height = NewSize.Height;
				}
			} else {
				PvImageControl.gridReference.Width = NewSize.Width;
				PvImageControl.gridReference.Height = NewSize.Height;
			}

			if (PvImageControl.RegisteredEvents) {
				RoutedEventArgs NewEventArgs = new RoutedEventArgs();

				if (PvImageControl.MySizePropertyChanged != null) {
					PvImageControl.MySizePropertyChanged(DependencyObject, NewEventArgs);
				}

				if (!NewEventArgs.Handled) {
					PvImageControl.CallPropertyChangedEvent();
				}
			}
		}
		public event RoutedEventHandler MySizePropertyChanged;

		public double MyAngle {
			get { return (double)this.GetValue(MyAngleProperty); }
			set { this.SetValue(MyAngleProperty, value); }
		}

		// Using a DependencyProperty as the backing store for MyAngle.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty MyAngleProperty =
				DependencyProperty.Register(nameof(MyAngle), typeof(double), typeof(PvImageControl),
						new PropertyMetadata(0.0, OnMyAngleChanged));

		/// <summary>
		/// Only the rotate transform on imagebox changes. Because it is a LayoutTransform, the
		/// image's layout bounds grow to fit the rotated picture.
		/// </summary>
		static void OnMyAngleChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvImageControl PvImageControl = DependencyObject as PvImageControl;
			PvImageControl.TransformRotate.Angle = (double)e.NewValue;

			if (PvImageControl.RegisteredEvents) {
				RoutedEventArgs NewEventArgs = new RoutedEventArgs();

				if (PvImageControl.MyAnglePropertyChanged != null) {
					PvImageControl.MyAnglePropertyChanged(DependencyObject, NewEventArgs);
				}

				if (!NewEventArgs.Handled) {
					PvImageControl.CallPropertyChangedEvent();
				}
			}
		}
		public event RoutedEventHandler MyAnglePropertyChanged;

		public Point MyLocation {
			get { return (Point)GetValue(MyLocationProperty); }
			set { SetValue(MyLocationProperty, value); }
		}

		// Using a DependencyProperty as the backing store for MyLocation.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty MyLocationProperty =
				DependencyProperty.Register(nameof(MyLocation), typeof(Point), typeof(PvImageControl),
						new PropertyMetadata(OnMyLocationPropertyChanged));

		/// <summary>
		/// Position is applied through Canvas.Left and Canvas.Top, so it only takes effect when the
		/// control's parent is a Canvas.
		/// </summary>
		static void OnMyLocationPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvImageControl PvImageControl = DependencyObject as PvImageControl;
			Point NewLocation = (Point)e.NewValue;
			Canvas.SetLeft(PvImageControl, NewLocation.X);
			Canvas.SetTop(PvImageControl, NewLocation.Y);

			if (PvImageControl.RegisteredEvents) {
				RoutedEventArgs NewEventArgs = new RoutedEventArgs();

				if (PvImageControl.MyLocationPropertyChanged != null) {
					PvImageControl.MyLocationPropertyChanged(DependencyObject, NewEventArgs);
				}

				if (!NewEventArgs.Handled) {
					PvImageControl.CallPropertyChangedEvent();
				}
			}
		}
		public event RoutedEventHandler MyLocationPropertyChanged;

		public bool AlwaysOnTop {
			get { return (bool)this.GetValue(AlwaysOnTopProperty); }
			set { this.SetValue(AlwaysOnTopProperty, value); }
		}

		// Using a DependencyProperty as the backing store for AlwaysOnTop.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty AlwaysOnTopProperty =
				DependencyProperty.Register(nameof(AlwaysOnTop), typeof(bool), typeof(PvImageControl),
						new PropertyMetadata(false, OnAlwaysOnTopPropertyChanged));

		/// <summary>
		/// Unlike the other properties, this one raises a bubbling routed event carrying the
		/// changed property. Any handler up the tree can mark it handled to suppress the general
		/// control-changed event.
		/// </summary>
		static void OnAlwaysOnTopPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e) {
			PvImageControl PvImageControl = DependencyObject as PvImageControl;

			if (PvImageControl.RegisteredEvents) {
				RoutedEventArgs NewEventArgs = new RoutedEventArgs(AlwaysOnTopPropertyChangedEvent, e.Property);
				PvImageControl.RaiseEvent(NewEventArgs);

				if (!NewEventArgs.Handled) {
					PvImageControl.CallPropertyChangedEvent();
				}
			}
		}

		static readonly RoutedEvent AlwaysOnTopPropertyChangedEvent = EventManager.RegisterRoutedEvent("AlwaysOnTopPropertyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvImageControl));
		public event RoutedEventHandler AlwaysOnTopPropertyChanged {
			add { AddHandler(AlwaysOnTopPropertyChangedEvent, value); }
			remove { RemoveHandler(AlwaysOnTopPropertyChangedEvent, value); }
		}

		/// <summary>
		/// The RenderTransform group holds translate, then scale, around the centre (0.5, 0.5).
		/// Rotation is applied separately as a LayoutTransform on the image. The transforms are
		/// registered by name in this control's namescope so storyboards can target them by name.
		/// </summary>
		public PvImageControl(DesignerPane MyParent, Size ParentSize) {
			InitializeComponent();
			// Runs before MyDesignerPane and the other fields are assigned; it only builds the
			// file-browser property and hooks its commit event.
			CreatePropertyItems();
			if (MyParent != null) {
				this.IsMonochrome = MyParent.IsMonochrome;
			}
			// Set to true here and cleared only while LoadFromConfigStream is reading.
			PvUserControlLoaded = true;
			MyParentSize = ParentSize;
			CanMove = true;
			MyDesignerPane = MyParent;
			MyStoryboardTemplates = new List<StoryboardTemplate>();
			TransformTranslate = new TranslateTransform();
			TransformRotate = new RotateTransform() { CenterX = .5, CenterY = .5 };
			TransformScale = new ScaleTransform();
			RegisterName("TransformTranslate", TransformTranslate);
			RegisterName("TransformRotate", TransformRotate);
			RegisterName("TransformScale", TransformScale);
			RenderTransform = new TransformGroup();
			(RenderTransform as TransformGroup).Children.Add(TransformTranslate);
			(RenderTransform as TransformGroup).Children.Add(TransformScale);
			RenderTransformOrigin = new Point(.5, .5);
			imagebox.LayoutTransform = TransformRotate;

			// Each resize handle carries its corner in Tag so one shared handler can record which
			// handle was pressed. The border handles and grid handles map to the same eight
			// corners.
			borderLeftTop.Tag = PvUserControlCorner.TopLeft;
			borderTop.Tag = PvUserControlCorner.Top;
			borderRightTop.Tag = PvUserControlCorner.TopRight;
			borderRight.Tag = PvUserControlCorner.Right;
			borderRightBottom.Tag = PvUserControlCorner.BottomRight;
			borderBottom.Tag = PvUserControlCorner.Bottom;
			borderLeftBottom.Tag = PvUserControlCorner.BottomLeft;
			borderLeft.Tag = PvUserControlCorner.Left;

			borderLeftTop.MouseDown += border_MouseDown;
			borderTop.MouseDown += border_MouseDown;
			borderRightTop.MouseDown += border_MouseDown;
			borderRight.MouseDown += border_MouseDown;
			borderRightBottom.MouseDown += border_MouseDown;
			borderBottom.MouseDown += border_MouseDown;
			borderLeftBottom.MouseDown += border_MouseDown;
			borderLeft.MouseDown += border_MouseDown;

			gridTopLeft.Tag = PvUserControlCorner.TopLeft;
			gridTop.Tag = PvUserControlCorner.Top;
			gridTopRight.Tag = PvUserControlCorner.TopRight;
			gridRight.Tag = PvUserControlCorner.Right;
			gridBottomRight.Tag = PvUserControlCorner.BottomRight;
			gridBottom.Tag = PvUserControlCorner.Bottom;
			gridBottomLeft.Tag = PvUserControlCorner.BottomLeft;
			gridLeft.Tag = PvUserControlCorner.Left;

			gridTopLeft.MouseDown += grid_MouseDown;
			gridTop.MouseDown += grid_MouseDown;
			gridTopRight.MouseDown += grid_MouseDown;
			gridRight.MouseDown += grid_MouseDown;
			gridBottomRight.MouseDown += grid_MouseDown;
			gridBottom.MouseDown += grid_MouseDown;
			gridBottomLeft.MouseDown += grid_MouseDown;
			gridLeft.MouseDown += grid_MouseDown;

			SetDefaultRotateCursors();

			// The four rotate handles share one handler in the same way, reading their
			// RotateCorner from Tag.
			gridRotateLeftBottom.MouseDown += gridRotate_MouseDown;
			gridRotateRightBottom.MouseDown += gridRotate_MouseDown;
			gridRotateLeftTop.MouseDown += gridRotate_MouseDown;
			gridRotateRightTop.MouseDown += gridRotate_MouseDown;

			gridRotateLeftBottom.Tag = RotateCorner.BottomLeft;
			gridRotateRightBottom.Tag = RotateCorner.BottomRight;
			gridRotateLeftTop.Tag = RotateCorner.TopLeft;
			gridRotateRightTop.Tag = RotateCorner.TopRight;
		}
		/// <summary>
		/// Copies source, location, size and angle only; storyboard templates and AlwaysOnTop are
		/// not carried over. MySource is listed before MySize, so the copied size overrides the
		/// size adopted on the first image load.
		/// </summary>
		public object SelfCopy() {
			return new PvImageControl(MyDesignerPane, MyParentSize) {
				MySource = MySource,
				MyLocation = MyLocation,
				MySize = MySize,
				MyAngle = MyAngle
			};
		}
		/// <summary>
		/// The browser is exposed as DefaultProperty; a committed
		/// dialog sets MySource to the chosen file.
		/// </summary>
		void CreatePropertyItems() {
			// The dialog object itself is handed to the browser property, and its FileName is read
			// back when the value is committed.
			PvPropertyFileBrowser prop_FileBrowser = new PvPropertyFileBrowser(
					new Microsoft.Win32.OpenFileDialog {
						Title = "Select an Image...",
						Filter = "Image Files (*.BMP; *.JPG; *.GIF; *.PNG)|*.BMP;*.JPG;*.GIF;*.PNG|All Files |*.*",
						FilterIndex = 0,
						Multiselect = false,
						InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
						RestoreDirectory = true
					});
			prop_FileBrowser.OnValueCommited += prop_FileBrowser_OnValueCommited;
			this.DefaultProperty = prop_FileBrowser;
		}
		/// <summary>
		/// Raises the control-changed event directly, without touching RegisteredEvents.
		/// </summary>
		public void InvalidateProperties() {
			this.CallPropertyChangedEvent();
		}
		void CallPropertyChangedEvent() {
			var args = new RoutedEventArgs(ControlChangedEvent);
			RaiseEvent(args);
		}
		/// <summary>
		/// Ignores commits from anything other than a file browser holding an OpenFileDialog. The
		/// chosen path goes through the MySource callback, which shows the placeholder picture if
		/// it cannot be loaded.
		/// </summary>
		void prop_FileBrowser_OnValueCommited(object sender, EventArgs e) {
			PvPropertyFileBrowser prop_FileBrowser = sender as PvPropertyFileBrowser;
			if (prop_FileBrowser != null && prop_FileBrowser.Value is Microsoft.Win32.OpenFileDialog) {
				Microsoft.Win32.OpenFileDialog OpenFileDialog = prop_FileBrowser.Value as Microsoft.Win32.OpenFileDialog;
				this.MySource = OpenFileDialog.FileName;
			}
		}

		/// <summary>
		/// Notifications are suppressed only for this assignment, so a drag does not raise a change
		/// event on every step; RegisteredEvents ends up true afterwards whatever it was before.
		/// </summary>
		public void UpdateMove(double x, double y) {
			UnregisterEvents();
			MyLocation = new Point(x, y);
			RegisterEvents();
		}
		/// <summary>
		/// Forces the toolbar to Scale first, so the size callback writes into gridReference. Each
		/// side is clamped to at least 4, so a request of 2 by 10 becomes 4 by 10.
		/// </summary>
		public void UpdateSize(double width, double height) {
			if (MyDesignerPane.pvToolbar.SelectedTool != PvTools.Scale) {
				MyDesignerPane.pvToolbar.SelectedTool = PvTools.Scale;
			}
			UnregisterEvents();
			if (width < 4)
				width = 4;
			if (height < 4)
				height = 4;
			MySize = new Size(width, height);
			RegisterEvents();
		}
		/// <summary>
		/// Sets the size unclamped and without changing the tool, so while rotating the size
		/// callback writes into viewboxRotate.
		/// </summary>
		public void UpdateRotateSize(double width, double height) {
			UnregisterEvents();
			MySize = new Size(width, height);
			RegisterEvents();
		}
		/// <summary>
		/// Shows only the text after the last backslash, so "pics\a.png" gives Image: "a.png", and
		/// the marker value gives Image: "Invalid Source".
		/// </summary>
		public override string ToString() {
			return "Image: \"" + MySource.Split('\\')[MySource.Split('\\').Length - 1] + "\"";
		}
		#region Resizing

		/// <summary>
		/// Only records which corner was grabbed; the resizing itself is driven elsewhere through
		/// ResizingCorner.
		/// </summary>
		void border_MouseDown(object sender, MouseButtonEventArgs e) {
			Border SelectedBorder = (sender as Border);
			this.ResizingCorner = (PvUserControlCorner)SelectedBorder.Tag;
			return;
		}
		void grid_MouseDown(object sender, MouseButtonEventArgs e) {
			Grid SelectedGrid = (sender as Grid);
			this.ResizingCorner = (PvUserControlCorner)SelectedGrid.Tag;
			return;
		}

		#endregion
		#region Rotating

		/// <summary>
		/// Each rotate handle gets the cursor matching its own corner.
		/// </summary>
		void SetDefaultRotateCursors() {
			this.gridRotateLeftBottom.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.BottomLeft);
			this.gridRotateRightBottom.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.BottomRight);
			this.gridRotateLeftTop.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.TopLeft);
			this.gridRotateRightTop.Cursor = ArtworkHelper.GetRotateCursor(RotateCorner.TopRight);
		}
		void gridRotate_MouseDown(object sender, MouseButtonEventArgs e) {
			Grid gridRotateCorner = (sender as Grid);

			this.RotatingCorner = (RotateCorner)gridRotateCorner.Tag;
		}

		#endregion
		#region Saving
		/// <summary>
		/// Writes an opening image tag, then location, size, angle and source, then each storyboard
		/// template. Null templates and those of type Empty are skipped. A closing image tag
		/// follows, which LoadFromConfigStream uses as its end marker.
		/// </summary>
		public void SaveToConfigStream(TagReader TagReader) {
			// Save Parent Tag Open
			TagReader.SaveTagRoot("image", true);

			// Save Location
			SaveExtensions.SavePoint(MyLocation, TagReader, "location");

			// Save ActualSize
			SaveExtensions.SaveSize(MySize, TagReader, "size");

			// Save Rotate
			TagReader.SaveTag("rotate", MyAngle.ToString());

			// Save ImageURI
			TagReader.SaveTag("imageuri", MySource);

			// Save StoryboardTemplates
			foreach (StoryboardTemplate Item in this.GetStoryboardTemplates()) {
				if (Item == null ? false : Item.GetType() != typeof(Empty)) {
					Item.SaveToConfigStream(TagReader);
				}
			}

			// Save Parent Tag Close
			TagReader.SaveTagRoot("image", false);
		}
		/// <summary>
		/// Values are collected while tags are read and applied only when the closing "/image" tag
		/// arrives. Storyboard templates are added immediately as they are read.
		/// PvUserControlLoaded stays false throughout, and stays false if the stream ends or yields
		/// an invalid tag before the closing tag, in which case the collected values are not
		/// applied.
		/// </summary>
		public void LoadFromConfigStream(TagReaderDataTypes Reader) {
			PvUserControlLoaded = false;

			Point? Location = null;
			Size? ImageSize = null;
			double? Angle = null;

			string ImageSource = null;

			while (Reader.ReadNextTag()) {
				TagResults TagResults = Reader.Results;
				if (!(TagResults.ResultValid)) {
					break;
				}
				switch (TagResults.Tag) {
					case "/image":
						if (Location != null)
							MyLocation = (Point)Location;

						// Source is applied after location and before size and angle, so a stored
						// size replaces the size adopted from a first image load.
						if (ImageSource != null)
							MySource = ImageSource;

						if (ImageSize != null)
							MySize = (Size)ImageSize;

						if (Angle != null)
							MyAngle = (double)Angle;

						PvUserControlLoaded = true;

						// Called on each template only after all values are in place.
						foreach (var item in this.MyStoryboardTemplates) {
							item.CallBeforePreview();
						}

						this.UpdateControl();
						return;

					case "location":
						Location = SaveExtensions.LoadPoint(Reader);
						break;
					case "size":
						ImageSize = SaveExtensions.LoadSize(Reader);
						break;
					case "rotate":
						Angle = TagResults.DoubleResult;
						break;
					case "imageuri":
						ImageSource = TagResults.StringResult;
						break;
					case "storyboardtemplate":
						StoryboardTemplate StoryboardTemplate = StoryboardTemplate.LoadFromConfigStream(Reader, MyParentSize, this);
						this.AddStoryboardTemplate(StoryboardTemplate);
						break; // StoryboardTemplate
				}
			}
			this.UpdateControl();
		}
		#endregion

		void RegisterEvents() {
			RegisteredEvents = true;
		}
		void UnregisterEvents() {
			RegisteredEvents = false;
		}

		public void UpdateControl() {
		}
	}
}
