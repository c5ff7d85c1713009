/*
 * Edits the drop shadow of an attached IPvUserControlEffect from a floating window. Setting
 * MyControl reads that control's DropShadowEffect into the UI: a direction button, the depth and
 * blur sliders and the Color property. If there is no effect, the remove button is selected
 * instead. The direction buttons, sliders and remove button then write back into that effect, and
 * a direction click creates one if needed. Colour choices go through the Color dependency
 * property, which is passed to a PvBrushSelectorDialog. Its change callback updates the effect and
 * the preview border, then raises ColorPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.DesignItems.Helpers;
using System.Windows.Media.Effects;
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.Ribbon.Controls;

namespace MessageEditor_WPF.Ribbon.ContextMenus
{
	/// <summary>
	/// Interaction logic for PvRibbonContextMenuDropShadow.xaml
	/// </summary>
	public partial class PvRibbonContextMenuDropShadow : Window, IPvContextMenu
	{
		/// <summary>
		/// Called with the colour dialog before the dialog is shown, so it must be set before the
		/// colour button is clicked.
		/// </summary>
		public EnableModelessKeyboardInteropDelegate StupidWindowsForms { get; set; }

		private PvBrushSelectorDialog _ColorDialog = null;

		IPvUserControlEffect _MyControl = null;

		/// <summary>
		/// True from opening the colour dialog until that dialog closes.
		/// </summary>
		public bool IsLeftOpen { get; set; }

		public IPvDesignerBrush Color
		{
			get { return (IPvDesignerBrush)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		/// <summary>
		/// The default is opaque black, and as a metadata default that one brush instance is shared
		/// by every window of this type.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
		  "Color",
		  typeof(IPvDesignerBrush),
		  typeof(PvRibbonContextMenuDropShadow),
		  new PropertyMetadata(new PvSolidColorBrush(Brushes.Black), new PropertyChangedCallback(OnColorPropertyChanged))
		);

		private static void OnColorPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
		{
			PvRibbonContextMenuDropShadow Sender = DependencyObject as PvRibbonContextMenuDropShadow;
			IPvDesignerBrush Brush = (IPvDesignerBrush)e.NewValue;

			// Only an existing DropShadowEffect is touched. Otherwise the new colour is stored,
			// but neither the effect nor the preview changes and no event is raised.
			if (Sender._MyControl != null)
			{
				if (Sender._MyControl.MyEffect is DropShadowEffect)
				{
					DropShadowEffect Effect = (Sender._MyControl.MyEffect as DropShadowEffect);
					// The brush is read as a SolidColorBrush. Its alpha is copied into Opacity, so
					// A=128 gives 128/255 ≈ 0.502.
					Effect.Color = (Brush.MyBrush as SolidColorBrush).Color;
					Effect.Opacity = (Brush.MyBrush as SolidColorBrush).Color.A / 255.0;
					Sender.borderPreview.Background = Brush.MyBrush;

					RoutedEventArgs eventArg = new RoutedEventArgs(ColorPropertyChangedEvent, e.Property);
					Sender.RaiseEvent(eventArg);
				}
			}

		}

		private static readonly RoutedEvent ColorPropertyChangedEvent = EventManager.RegisterRoutedEvent(
		  "ColorPropertyChanged",
		  RoutingStrategy.Bubble,
		  typeof(RoutedEventHandler),
		  typeof(PvRibbonContextMenuDropShadow)
		);

		public event RoutedEventHandler ColorPropertyChanged
		{
			add { AddHandler(ColorPropertyChangedEvent, value); }
			remove { RemoveHandler(ColorPropertyChangedEvent, value); }
		}

		public PvBrushSelectorDialog ColorDialog
		{
			get { return _ColorDialog; }
			protected set { _ColorDialog = value; }
		}

		public IPvUserControlEffect MyControl
		{
			get { return _MyControl; }
			set
			{
				_MyControl = value;

				this.buttonRight.IsSelected = false;
				this.buttonTopRight.IsSelected = false;
				this.buttonTop.IsSelected = false;
				this.buttonTopLeft.IsSelected = false;
				this.buttonLeft.IsSelected = false;
				this.buttonBottomLeft.IsSelected = false;
				this.buttonBottom.IsSelected = false;
				this.buttonBottomRight.IsSelected = false;
				this.buttonCenter.IsSelected = false;
				this.buttonRemoveShadow.IsSelected = false;

				if (_MyControl != null && _MyControl.MyEffect is DropShadowEffect)
				{
					DropShadowEffect Effect = (_MyControl.MyEffect as DropShadowEffect);
					// Depth 0 puts the shadow straight under the control, which is shown as the
					// center button with the depth slider locked.
					if (Effect.ShadowDepth == 0)
					{
						this.buttonCenter.IsSelected = true;
						this.sliderDropShadowDepth.IsEnabled = false;
					}
					else
					{
						// Directions map to buttons in 45° steps from 0 to 315. The value is
						// truncated to int, so any other direction selects no button.
						switch ((int)Effect.Direction)
						{
							case 0: { this.buttonRight.IsSelected = true; break; }
							case 45: { this.buttonTopRight.IsSelected = true; break; }
							case 90: { this.buttonTop.IsSelected = true; break; }
							case 135: { this.buttonTopLeft.IsSelected = true; break; }
							case 180: { this.buttonLeft.IsSelected = true; break; }
							case 225: { this.buttonBottomLeft.IsSelected = true; break; }
							case 270: { this.buttonBottom.IsSelected = true; break; }
							case 315: { this.buttonBottomRight.IsSelected = true; break; }
						}
					}
					Color tmp = Effect.Color;
					// Opacity is folded back into the alpha, rounded to nearest: 0.5 gives
					// (byte)(128.0) = 128. Setting Color then runs OnColorPropertyChanged, which
					// writes the colour back and refreshes the preview.
					tmp.A = (byte)(Effect.Opacity * 255 + 0.5);
					this.Color = new PvSolidColorBrush(new SolidColorBrush(tmp));
					// These assignments fire the slider ValueChanged handlers, which write the
					// same values back; the depth handler skips that while its slider is disabled.
					this.sliderDropShadowDepth.Value = Effect.ShadowDepth;
					this.sliderDropShadowRadius.Value = Effect.BlurRadius;
				}
				else
				{
					this.buttonRemoveShadow.IsSelected = true;
				}
			}
		}

		#region Constructor
		public PvRibbonContextMenuDropShadow()
		{
			InitializeComponent();
		}
		#endregion

		#region Window actions
		private void PvRibbonGroup_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
		{
			// Dragging the group header moves the whole window.
			this.DragMove();
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as PvRibbonBigButton;
			// A new effect is built when there is none. The slider values set here do not reach it
			// through the handlers, because those require MyControl to already hold a
			// DropShadowEffect.
			DropShadowEffect Effect = MyControl != null ? MyControl.MyEffect as DropShadowEffect : null;
			if (Effect == null)
			{
				Effect = new DropShadowEffect();
				Effect.Color = Colors.Black;
				Effect.ShadowDepth = 4;
				Effect.BlurRadius = 4;
				this.sliderDropShadowDepth.Value = 2;
				this.sliderDropShadowRadius.Value = 4;
			}

			this.buttonRight.IsSelected = false;
			this.buttonTopRight.IsSelected = false;
			this.buttonTop.IsSelected = false;
			this.buttonTopLeft.IsSelected = false;
			this.buttonLeft.IsSelected = false;
			this.buttonBottomLeft.IsSelected = false;
			this.buttonBottom.IsSelected = false;
			this.buttonBottomRight.IsSelected = false;
			this.buttonCenter.IsSelected = false;
			this.buttonRemoveShadow.IsSelected = false;

			button.IsSelected = true;

			// Coming back from the center button, the slider takes the effect's depth (4 for a new
			// effect) and is unlocked.
			if (this.sliderDropShadowDepth.IsEnabled == false)
			{
				this.sliderDropShadowDepth.Value = Effect.ShadowDepth;
				this.sliderDropShadowDepth.IsEnabled = true;
			}

			// A zero offset would hide any direction, so 2 is used. The effect then takes the
			// slider's depth, so a new effect with an enabled slider ends at 2 rather than 4.
			if (this.sliderDropShadowDepth.Value == 0)
			{
				this.sliderDropShadowDepth.Value = 2;
			}
			Effect.ShadowDepth = this.sliderDropShadowDepth.Value;

			// The clicked button is identified by its Name; any other name leaves Direction
			// unchanged.
			switch (button.Name.ToString())
			{
				case "buttonRight": { Effect.Direction = 0; break; }
				case "buttonTopRight": { Effect.Direction = 45; break; }
				case "buttonTop": { Effect.Direction = 90; break; }
				case "buttonTopLeft": { Effect.Direction = 135; break; }
				case "buttonLeft": { Effect.Direction = 180; break; }
				case "buttonBottomLeft": { Effect.Direction = 225; break; }
				case "buttonBottom": { Effect.Direction = 270; break; }
				case "buttonBottomRight": { Effect.Direction = 315; break; }
				case "buttonCenter":
					{
						// The slider is disabled before it is zeroed, so the depth handler does
						// not write; the effect's depth is set directly instead.
						this.sliderDropShadowDepth.IsEnabled = false;
						this.sliderDropShadowDepth.Value = 0;
						Effect.ShadowDepth = 0;
						break;
					}
				default: { break; }
			}

			// For an existing effect this reassigns the same object. A new effect is only applied
			// here, and it is dropped if no control is attached.
			if (MyControl != null)
			{
				MyControl.MyEffect = Effect;
			}
		}

		private void buttonRemoveShadow_Click(object sender, RoutedEventArgs e)
		{
			this.buttonRight.IsSelected = false;
			this.buttonTopRight.IsSelected = false;
			this.buttonTop.IsSelected = false;
			this.buttonTopLeft.IsSelected = false;
			this.buttonLeft.IsSelected = false;
			this.buttonBottomLeft.IsSelected = false;
			this.buttonBottom.IsSelected = false;
			this.buttonBottomRight.IsSelected = false;
			this.buttonCenter.IsSelected = false;
			this.buttonRemoveShadow.IsSelected = true;

			if (MyControl != null)
			{
				// Only the effect is cleared. A later direction click builds a fresh effect with
				// the defaults above.
				MyControl.MyEffect = null;
			}
		}
		#endregion

		#region Control actions
		private void sliderDropShadowRadius_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Value changes while the slider is disabled, or when there is no shadow, are ignored;
			// otherwise the current effect is edited in place.
			if (sliderDropShadowRadius.IsEnabled == true
				&& MyControl != null
				&& MyControl.MyEffect is DropShadowEffect)
			{
				(MyControl.MyEffect as DropShadowEffect).BlurRadius = sliderDropShadowRadius.Value;
			}
		}

		private void sliderDropShadowDepth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (sliderDropShadowDepth.IsEnabled == true
				&& MyControl != null
				&& MyControl.MyEffect is DropShadowEffect)
			{
				(MyControl.MyEffect as DropShadowEffect).ShadowDepth = sliderDropShadowDepth.Value;
			}
		}

		private void buttomColor_Click(object sender, RoutedEventArgs e)
		{
			// A click while the dialog is still loaded does nothing; after it has closed, a new
			// dialog is made. MyControl must be set, because its IsMonochrome is passed on.
			if (this.ColorDialog == null || this.ColorDialog.IsLoaded == false)
			{
				IsLeftOpen = true;
				this.ColorDialog = new PvBrushSelectorDialog(
					this,
					PvRibbonContextMenuDropShadow.ColorProperty,
					MyControl.IsMonochrome
				);
				StupidWindowsForms(this.ColorDialog);

				this.ColorDialog.Topmost = true;
				// Gradient, image and movie choices are hidden, because OnColorPropertyChanged
				// reads the chosen brush as a SolidColorBrush.
				this.ColorDialog.tabGradient.Visibility = Visibility.Collapsed;
				this.ColorDialog.tabImage.Visibility = Visibility.Collapsed;
				this.ColorDialog.tabMovie.Visibility = Visibility.Collapsed;
				this.ColorDialog.ShowActivated = true;
				this.ColorDialog.Show();
				this.ColorDialog.Closed += new EventHandler(ColorDialog_Closed);
			}
		}

		void ColorDialog_Closed(object sender, EventArgs e)
		{
			// Focus returns to this window once the dialog closes.
			this.Activate();
			IsLeftOpen = false;
		}
		#endregion
	}
}
