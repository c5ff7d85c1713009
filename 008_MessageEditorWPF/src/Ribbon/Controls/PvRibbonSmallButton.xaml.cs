/*
 * A small ribbon button built on a UserControl that tracks the mouse on RootLayout itself.
 * Hovering and pressing tint the background. Click is raised only when a release follows a press
 * on this button and the pointer is still over it. Mouse handlers are attached on Loaded and
 * detached on Unloaded, so they come and go with the button's place in the tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MessageEditor_WPF.Ribbon.Controls
{
	/// <summary>
	/// Interaction logic for PvRibbonSmallButton.xaml
	/// </summary>
	[System.ComponentModel.DefaultEvent("Click")]
	public partial class PvRibbonSmallButton : UserControl
	{
		/// <summary>
		/// Click bubbles, so containers can handle clicks from any small button inside them. It is
		/// raised only from mouse_up.
		/// </summary>
		private static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
			"Click",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(PvRibbonSmallButton)
		);

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title",
			typeof(string),
			typeof(PvRibbonSmallButton),
			new PropertyMetadata("Button")
			);

		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected",
			typeof(bool),
			typeof(PvRibbonSmallButton),
			new PropertyMetadata(false)
			);

		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
			"Source",
			typeof(ImageSource),
			typeof(PvRibbonSmallButton)
			);

		public event RoutedEventHandler Click
		{
			add { AddHandler(ClickEvent, value); }
			remove { RemoveHandler(ClickEvent, value); }
		}

		[System.ComponentModel.Category("Common")]
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		[System.ComponentModel.Category("Common")]
		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		[System.ComponentModel.Category("Common")]
		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		#region Constructor
		public PvRibbonSmallButton()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(loaded);
			this.Unloaded += new RoutedEventHandler(unloaded);
		}

		private void loaded(object sender, RoutedEventArgs e)
		{
			this.RootLayout.MouseEnter += new MouseEventHandler(mouse_enter);
			this.RootLayout.MouseLeave += new MouseEventHandler(mouse_leave);
			this.RootLayout.MouseLeftButtonDown += new MouseButtonEventHandler(mouse_down);
			this.RootLayout.MouseLeftButtonUp += new MouseButtonEventHandler(mouse_up);
		}

		private void unloaded(object sender, RoutedEventArgs e)
		{
			// Removing with new delegate instances works because delegates compare equal by target
			// and method.
			this.RootLayout.MouseEnter -= new MouseEventHandler(mouse_enter);
			this.RootLayout.MouseLeave -= new MouseEventHandler(mouse_leave);
			this.RootLayout.MouseLeftButtonDown -= new MouseButtonEventHandler(mouse_down);
			this.RootLayout.MouseLeftButtonUp -= new MouseButtonEventHandler(mouse_up);
		}
		#endregion

		#region Button actions
		private void mouse_enter(object sender, MouseEventArgs e)
		{
			// Hover tint: white at alpha 16 of 255, about 6%.
			RootLayout.Background = new SolidColorBrush(Color.FromArgb(16, 255, 255, 255));
		}

		private void mouse_leave(object sender, MouseEventArgs e)
		{
			RootLayout.Background = Brushes.Transparent;
		}

		private void mouse_down(object sender, MouseButtonEventArgs e)
		{
			// The press tint is stronger (alpha 48). Capturing the mouse makes sure the release
			// still arrives here after the pointer leaves.
			RootLayout.Background = new SolidColorBrush(Color.FromArgb(48, 255, 255, 255));
			RootLayout.CaptureMouse();
		}

		private void mouse_up(object sender, MouseButtonEventArgs e)
		{
			// A release is ignored unless a press on this button captured the mouse first.
			if (RootLayout.IsMouseCaptured == true)
			{
				RootLayout.ReleaseMouseCapture();
				// Releasing outside the button cancels the click: the background is cleared and
				// Click is not raised.
				if (RootLayout.IsMouseOver)
				{
					RootLayout.Background = new SolidColorBrush(Color.FromArgb(16, 255, 255, 255));
					RaiseEvent(new RoutedEventArgs(ClickEvent));
				}
				else
				{
					RootLayout.Background = Brushes.Transparent;
				}
			}
		}
		#endregion
	}

}
