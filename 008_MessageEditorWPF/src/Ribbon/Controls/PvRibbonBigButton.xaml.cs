/*
 * Implements a ribbon-style button whose clickable face is the RootLayout element from its XAML,
 * with a title, an image source and a selected flag held as dependency properties. Mouse handlers
 * on RootLayout are attached on Loaded and detached on Unloaded, so they are only active while the
 * control is in a live tree. Hover and press tint the background with translucent white, and a
 * press captures the mouse so the release is seen even outside the control. A bubbling Click is
 * raised only when the left button is released while the pointer is still over RootLayout.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace MessageEditor_WPF.Ribbon.Controls
{
	[System.ComponentModel.DefaultEvent("Click")]
	public partial class PvRibbonBigButton : UserControl
	{
		/// <summary>
		/// Registered as bubbling so that containers such as RibbonControl can handle Click from
		/// any nested button through AddHandler or XAML attributes.
		/// </summary>
		private static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
			"Click",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(PvRibbonBigButton));
		public event RoutedEventHandler Click
		{
			add { AddHandler(ClickEvent, value); }
			remove { RemoveHandler(ClickEvent, value); }
		}

		/// <summary>
		/// Defaults to "Button" when no title is set.
		/// </summary>
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(
				"Title",
				typeof(string),
				typeof(PvRibbonBigButton),
				new PropertyMetadata("Button"));
		[System.ComponentModel.Category("Common")]
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.Register(
				"IsSelected",
				typeof(bool),
				typeof(PvRibbonBigButton),
				new PropertyMetadata(false));
		[System.ComponentModel.Category("Common")]
		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// Registered without metadata, so the image is null until it is set.
		/// </summary>
		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.Register(
			"Source",
			typeof(ImageSource),
			typeof(PvRibbonBigButton));
		[System.ComponentModel.Category("Common")]
		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public PvRibbonBigButton()
		{
			this.InitializeComponent();

			// Hooking mouse events in Loaded rather than here pairs with Unloaded, so a control
			// that is removed and re-added to the tree does not keep or double its handlers.
			this.Loaded += new RoutedEventHandler(this.loaded);
			this.Unloaded += new RoutedEventHandler(this.unloaded);
		}

		private void loaded(object sender, RoutedEventArgs e)
		{
			this.RootLayout.MouseEnter += new MouseEventHandler(this.mouse_enter);
			this.RootLayout.MouseLeave += new MouseEventHandler(this.mouse_leave);
			this.RootLayout.MouseLeftButtonDown += new MouseButtonEventHandler(this.mouse_down);
			this.RootLayout.MouseLeftButtonUp += new MouseButtonEventHandler(this.mouse_up);
		}

		private void unloaded(object sender, RoutedEventArgs e)
		{
			// Removing with a new delegate works because delegates compare equal by target and
			// method.
			this.RootLayout.MouseEnter -= new MouseEventHandler(this.mouse_enter);
			this.RootLayout.MouseLeave -= new MouseEventHandler(this.mouse_leave);
			this.RootLayout.MouseLeftButtonDown -= new MouseButtonEventHandler(this.mouse_down);
			this.RootLayout.MouseLeftButtonUp -= new MouseButtonEventHandler(this.mouse_up);
		}

		private void mouse_enter(object sender, MouseEventArgs e)
		{
			// An alpha of 0x10 out of 0xFF gives a faint white wash over whatever is behind the
			// button.
			this.RootLayout.Background = new SolidColorBrush(Color.FromArgb(0x10, 0xFF, 0xFF, 0xFF));
		}

		private void mouse_leave(object sender, MouseEventArgs e)
		{
			this.RootLayout.Background = Brushes.Transparent;
		}

		private void mouse_down(object sender, MouseButtonEventArgs e)
		{
			// Capture keeps MouseLeftButtonUp routed to RootLayout even if the pointer leaves
			// before the release, and mouse_up depends on it.
			this.RootLayout.Background = new SolidColorBrush(Color.FromArgb(0x30, 0xFF, 0xFF, 0xFF));
			this.RootLayout.CaptureMouse();
		}

		private void mouse_up(object sender, MouseButtonEventArgs e)
		{
			// A release with no prior press on this button has no capture and is ignored.
			if (this.RootLayout.IsMouseCaptured == true)
			{
				this.RootLayout.ReleaseMouseCapture();
				// Dragging off before the release cancels the click and clears the highlight.
				if (this.RootLayout.IsMouseOver == true)
				{
					this.RootLayout.Background = new SolidColorBrush(Color.FromArgb(0x10, 0xFF, 0xFF, 0xFF));
					RaiseEvent(new RoutedEventArgs(ClickEvent));
				}
				else
				{
					this.RootLayout.Background = Brushes.Transparent;
				}
			}
		}
	}
}
