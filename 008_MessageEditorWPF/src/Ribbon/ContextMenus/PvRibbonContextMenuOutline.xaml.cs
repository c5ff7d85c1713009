/*
 * A floating window for editing the outline of a bound control: a slider sets its stroke
 * thickness, a button opens a brush selector for the stroke, and a preview border shows the
 * current brush. Assigning MyControl moves the stroke-change subscription from the old control to
 * the new one and loads that control's thickness and brush into the window. IsLeftOpen is true
 * while the brush dialog opened here is showing.
 */
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.Ribbon.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MessageEditor_WPF.Ribbon.ContextMenus
{
	/// <summary>
	/// 枠線の設定メニュー
	/// </summary>
	public partial class PvRibbonContextMenuOutline : Window, IPvContextMenu
	{
		IPvOutlineUserControl _MyControl;
		PvBrushSelectorDialog _ColorDialog;

		public EnableModelessKeyboardInteropDelegate StupidWindowsForms { get; set; }

		public bool IsLeftOpen { get; set; }

		#region プロパティ

		public IPvOutlineUserControl MyControl
		{
			get
			{
				return _MyControl; 
			}
			set
			{
				// Unsubscribe from the previous control first, so its stroke changes stop updating
				// this window's preview.
				if (_MyControl != null)
				{
					_MyControl.MyStrokePropertyChanged -= new RoutedEventHandler(_MyControl_MyStrokePropertyChanged);
				}

				_MyControl = value;

				if (_MyControl != null)
				{
					// Assigning the slider can raise slider_thickness_valueChanged, which clears
					// the remove button's selection, so the zero check below must run after this
					// line for its selection to stay.
					sliderThickness.Value = _MyControl.MyStrokeThickness;
					borderPreview.Background = _MyControl.MyStroke.MyBrush;

					if (_MyControl.MyStrokeThickness == 0)
					{
						buttonRemoveShadow.IsSelected = true;
					}
				}

				if (_MyControl != null)
				{
					_MyControl.MyStrokePropertyChanged += new RoutedEventHandler(_MyControl_MyStrokePropertyChanged);
				}
			}
		}

		DependencyProperty MyProperty { get; set; }

		#endregion

		#region dialog

		public PvBrushSelectorDialog ColorDialog
		{
			get { return _ColorDialog; }
			protected set
			{
				_ColorDialog = value;
			}
		}

		#endregion

		#region イベント処理

		/// <summary>
		/// Keeps the preview in step with brush changes made elsewhere, such as in the brush
		/// dialog.
		/// </summary>
		void _MyControl_MyStrokePropertyChanged(object sender, RoutedEventArgs e)
		{
			borderPreview.Background = MyControl.MyStroke.MyBrush;
		}

		#endregion

		#region コンストラクタ

		public PvRibbonContextMenuOutline()
		{
			InitializeComponent();
		}

		#endregion

		#region メソッド

		#region イベント処理

		// Windowを移動させる
		private void grip_move(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		// 枠線の太さを変更
		private void slider_thickness_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (MyControl != null)
			{
				this.MyControl.MyStrokeThickness = this.sliderThickness.Value;
				this.buttonRemoveShadow.IsSelected = false;
			}
		}

		private void buttonColor_Click(object sender, RoutedEventArgs e)
		{
			if (this.MyControl != null)
			{
				// A new dialog is created only when none exists or the last one is no longer
				// loaded, so clicks while one is open do nothing.
				if (this.ColorDialog == null || !this.ColorDialog.IsLoaded)
				{
					this.IsLeftOpen = true;

					this.ColorDialog = new PvBrushSelectorDialog(
						MyControl as UserControl, MyControl.IMyStrokeProperty, MyControl.MyDesignerPane.myParent.IsMonochrome);

					// StupidWindowsForms must be assigned before this button is clicked.
					StupidWindowsForms.Invoke(this.ColorDialog);

					this.ColorDialog.Topmost = true;
					// Only the dialog's remaining tabs stay visible for picking the outline brush.
					this.ColorDialog.tabGradient.Visibility = System.Windows.Visibility.Collapsed;
					this.ColorDialog.tabImage.Visibility = System.Windows.Visibility.Collapsed;
					this.ColorDialog.tabMovie.Visibility = System.Windows.Visibility.Collapsed;

					this.ColorDialog.ShowActivated = true;

					this.ColorDialog.Show();

					this.ColorDialog.Closed += new EventHandler(ColorDialog_Closed);
				}
			}
		}

		void ColorDialog_Closed(object sender, EventArgs e)
		{
			// Gives focus back to this window once the brush dialog closes.
			Activate();

			this.IsLeftOpen = false;
		}

		private void buttonRemoveShadow_Click(object sender, RoutedEventArgs e)
		{
			buttonRemoveShadow.IsSelected = true;
			// Routes zero thickness to the control through the slider's change handler.
			this.sliderThickness.Value = 0;
		}

		#endregion

		#endregion
	}
}
