/*
 * Lets the user pick a transition type and up to three parameters, edit them and preview the
 * result. On load the type list is filled from TransitionTypes descriptions and the current
 * transition is selected. Each selection maps the description back to an enum value, and
 * UpdateParameters builds combo box or slider rows from that type's parameter definitions.
 * GetNewTransitionHelper reads the visible controls back into a new TransitionHelper, which the
 * preview and the slider duration label both use. The preview runs on a DispatcherTimer that
 * captures two sample panels as bitmaps and shows generated frames until it is stopped or the
 * window closes, which releases the bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MessageEditor_WPF.AnimationItems.Transitions;
using MessageEditor_WPF.Utilities;
using Size = System.Windows.Size;

namespace MessageEditor_WPF.Dialogs
{
	/// <summary>
	/// Interaction logic for TransitionSelection.xaml
	/// </summary>
	public partial class TransitionSelection : Window
	{
		public bool AcceptChanges { get; protected set; }
		public bool HasDependencyObject { get; protected set; }
		public DependencyObject MyDependencyObject { get; protected set; }
		public DependencyProperty MyDependencyProperty { get; protected set; }
		/// <summary>
		/// Stays true until Window_Loaded has made its first selection, so UpdateParameters seeds
		/// controls from MyTransition's saved values only for that first selection and uses
		/// defaults afterwards.
		/// </summary>
		private bool FirstLoaded = true;
		/// <summary>
		/// Holds the transition being edited; its Parameters supply starting values for the
		/// controls and GetOldTransitionHelper returns it unchanged.
		/// </summary>
		private TransitionHelper MyTransition;

		public TransitionSelection()
		{
			InitializeComponent();
			AcceptChanges = false;
			MyTransition = new TransitionHelper();
			HasDependencyObject = false;
		}
		public TransitionSelection(TransitionHelper Transition)
		{
			InitializeComponent();
			AcceptChanges = false;
			this.MyTransition = Transition;
			HasDependencyObject = false;
		}
		public TransitionSelection(DependencyObject CurrentObject, DependencyProperty CurrentProperty)
		{
			InitializeComponent();
			AcceptChanges = false;
			this.MyDependencyProperty = CurrentProperty;
			this.MyTransition = CurrentObject.GetValue(CurrentProperty) as TransitionHelper;
			HasDependencyObject = true;
			this.MyDependencyObject = CurrentObject;
		}

		public TransitionHelper GetNewTransitionHelper(Size FrameSize)
		{
			// Each of the three slots takes the selected index of a visible combo box or the
			// rounded value of a visible slider, e.g. a slider at 12.6 gives 13; a slot showing
			// neither throws.
			int[] Parameters = new int[3];
			for (int i = 1; i <= 3; i++)
			{
				ComboBox box = RootLayout.FindName("comboBoxParameter" + i) as ComboBox;
				Slider slider = RootLayout.FindName("sliderParameter" + i) as Slider;
				if (box.Visibility == Visibility.Visible)
				{
					Parameters[i - 1] = box.SelectedIndex;
				}
				else if (slider.Visibility == Visibility.Visible)
				{
					Parameters[i - 1] = Convert.ToInt32(slider.Value);
				}
				else
				{
					throw new NotImplementedException("There is a new type of selection tool that needs to be implemented.");
				}
			}
			string value = comboBoxTransitions.SelectedItem.ToString();
			return new TransitionHelper(FrameSize, value, Parameters);
		}

		public TransitionHelper GetOldTransitionHelper()
		{
			return MyTransition;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			foreach (var item in Enum.GetValues(typeof(TransitionTypes)))
			{
				comboBoxTransitions.Items.Add(EnumDescriptions.GetDescription((Enum)item));
			}
			if (FirstLoaded)
			{
				// The handler is attached before selecting the current type so that selection
				// immediately calls UpdateParameters while FirstLoaded is still true.
				comboBoxTransitions.SelectionChanged += new SelectionChangedEventHandler(comboBoxTransitions_SelectionChanged);
				comboBoxTransitions.SelectedItem = MyTransition.TransitionType;
				FirstLoaded = false;
			}
		}

		private void comboBoxTransitions_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxTransitions.SelectedItem != null)
			{
				string BoxValue = comboBoxTransitions.SelectedItem.ToString();
				// Types are found by comparing descriptions, since the list holds description
				// strings; an unmatched string falls back to TransitionTypes.None.
				TransitionTypes[] list = (TransitionTypes[])Enum.GetValues(typeof(TransitionTypes));
				TransitionTypes SelectedType = TransitionTypes.None;
				foreach (TransitionTypes item in list)
				{
					if (EnumDescriptions.GetDescription((Enum)item) == BoxValue)
					{
						SelectedType = item;
						break;
					}
				}
				textBlockTransitionTypeTitle.Text = "Options for Transition '" + EnumDescriptions.GetDescription(SelectedType) + "'";
				UpdateParameters(SelectedType);
			}
		}

		private void UpdateParameters(TransitionTypes SelectedType)
		{
			Transitions.TransitionParameter[] parameters;
			Transitions.Transition m_Transition = new Transitions.Transition();
			string EffectDescription = EnumDescriptions.GetDescription((Enum)SelectedType);
			parameters = m_Transition.GetParameters(EffectDescription);
			gridParameter1.Visibility = Visibility.Hidden;
			gridParameter2.Visibility = Visibility.Hidden;
			gridParameter3.Visibility = Visibility.Hidden;

			int count = 0;
			foreach (Transitions.TransitionParameter param in parameters)
			{				
				// count is still zero-based here and indexes the saved parameters; after the
				// increment it becomes the one-based suffix of the control names.
				int ExistingValue = Convert.ToInt32(MyTransition.Parameters[count]);
				count++;
				TransitionParameterTypes paramType = (TransitionParameterTypes)param.Type();
				Grid parameterGrid = RootLayout.FindName("gridParameter" + count) as Grid;
				TextBlock textBlockParameter = RootLayout.FindName("textBlockParameter" + count) as TextBlock;
				ComboBox comboBoxParameter = RootLayout.FindName("comboBoxParameter" + count) as ComboBox;
				Slider sliderParameter = RootLayout.FindName("sliderParameter" + count) as Slider;
				TextBlock textBlockValueParameter = RootLayout.FindName("textBlockValueParameter" + count) as TextBlock;
				parameterGrid.Visibility = Visibility.Visible;
				comboBoxParameter.Visibility = Visibility.Hidden;
				sliderParameter.Visibility = Visibility.Hidden;
				textBlockValueParameter.Visibility = Visibility.Hidden;
				textBlockParameter.Text = param.Description() + ":";
				switch (paramType)
				{
					case TransitionParameterTypes.ComboBox:
						comboBoxParameter.Visibility = Visibility.Visible;
						comboBoxParameter.Items.Clear();
						foreach (var item in param.List())
						{
							comboBoxParameter.Items.Add(item);
						}
						if (FirstLoaded)
							comboBoxParameter.SelectedIndex = ExistingValue;
						else
							comboBoxParameter.SelectedIndex = 0;
						break;
					case TransitionParameterTypes.Slidebar:
						// The handler is detached while range and value are set so the duration
						// label is not recomputed for each intermediate change, then reattached.
						sliderParameter.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(sliderParameter_ValueChanged);
						sliderParameter.Visibility = Visibility.Visible;
						textBlockValueParameter.Visibility = Visibility.Visible;
						sliderParameter.Minimum = param.Min();
						sliderParameter.Maximum = param.Max();
						if (FirstLoaded)
							sliderParameter.Value = ExistingValue;
						else
							sliderParameter.Value = sliderParameter.Minimum;
						sliderParameter.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliderParameter_ValueChanged);
						break;
					default:
						throw new NotImplementedException("Transitions_UpdateParameters: Cannot find definition for '" + EnumDescriptions.GetDescription((Enum)paramType) + "'");
				}
			}
			// Refreshes the duration label once after all rows are set; the handler ignores its
			// event argument, so null is passed.
			sliderParameter_ValueChanged(RootLayout.FindName("sliderParameter1") as Slider, null);
		}

		private void buttonOK_OnClick(object sender, RoutedEventArgs e)
		{
			this.AcceptChanges = true;
			this.Close();
		}

		private void buttonCancel_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			// Stopping the preview here disposes the captured bitmaps and the shown image and
			// halts the timer.
			borderMetroButtonStopPreview_OnClick(this, null);
			base.OnClosed(e);
		}

		private TransitionHelper MyPreviewTransition
		{
			get
			{
				if (_MyPreviewTransition == null)
				{
					// Built lazily at 300 by 150; setting the backing field to null makes the next
					// read build a new one from the current control values.
					_MyPreviewTransition = GetNewTransitionHelper(new Size(300, 150));
				}
				return _MyPreviewTransition;
			}
		}
		private DispatcherTimer timerPreview;
		private Bitmap bitmapFrom;
		private Bitmap bitmapTo;
		private TransitionHelper _MyPreviewTransition;
		private TimeSpan CurrentTime;

		private void borderMetroButtonPreview_OnClick(object sender, RoutedEventArgs e)
		{
			gridTransitionPreview.Visibility = Visibility.Visible;
			_MyPreviewTransition = null;
			CurrentTime = new TimeSpan();

			if (timerPreview == null)
			{
				timerPreview = new DispatcherTimer();
				// A 16 ms interval gives roughly 60 ticks per second; the first click creates and
				// enables the timer, later clicks restart it.
				timerPreview.Interval = TimeSpan.FromMilliseconds(16);
				timerPreview.IsEnabled = true;
				timerPreview.Tick += timerPreview_Tick;
			}
			else
			{
				timerPreview.Start();
			}
		}

		private void borderMetroButtonStopPreview_OnClick(object sender, RoutedEventArgs e)
		{
			if (bitmapFrom != null)
			{
				bitmapFrom.Dispose();
				bitmapFrom = null;
			}
			if (bitmapTo != null)
			{
				bitmapTo.Dispose();
				bitmapTo = null;
			}
			if (borderPreview.Background is ImageBrush)
			{
				ImageBrush bmBorder = borderPreview.Background as ImageBrush;
				borderPreview.Background = null;
				if (bmBorder.ImageSource is System.Windows.Media.Imaging.BitmapSource)
					MessageEditor_WPF.Utilities.CaptureImage.Dispose(bmBorder.ImageSource as System.Windows.Media.Imaging.BitmapSource);
			}
			if (timerPreview != null)
				timerPreview.Stop();
			gridTransitionPreview.Visibility = Visibility.Hidden;
		}

		void timerPreview_Tick(object sender, EventArgs e)
		{
			// Time advances a fixed 16 ms per tick rather than by real elapsed time; the bar shows
			// the fraction of the 4-second loop, e.g. 125 ticks give 2000 ms and a value of 0.5.
			CurrentTime += TimeSpan.FromMilliseconds(16);
			double ms = CurrentTime.TotalMilliseconds;
			double Value = (ms / TimeSpan.FromSeconds(4).TotalMilliseconds);
			progressBarPreview.Value = Value;

			// Both panels are captured once and reused until the preview is stopped.
			if (bitmapFrom == null)
			{
				bitmapFrom = CaptureImage.BitmapSource2Bitmap(CaptureImage.GetRenderImageClipped(borderFrom, 1.0));
			}
			if (bitmapTo == null)
			{
				bitmapTo = CaptureImage.BitmapSource2Bitmap(CaptureImage.GetRenderImageClipped(borderTo, 1.0));
			}
			// The previous tick's image is released before a new brush replaces it.
			if (borderPreview.Background is ImageBrush)
			{
				ImageBrush image = borderPreview.Background as ImageBrush;
				borderPreview.Background = null;
				if (image.ImageSource is System.Windows.Media.Imaging.BitmapSource)
					MessageEditor_WPF.Utilities.CaptureImage.Dispose(image.ImageSource as System.Windows.Media.Imaging.BitmapSource);
			}
			// For the first 0.6 seconds the source image is shown unchanged.
			if (CurrentTime < TimeSpan.FromSeconds(0.6))
			{
				borderPreview.Background = new ImageBrush()
				{
					ImageSource = MessageEditor_WPF.Utilities.CaptureImage.Bitmap2BitmapSource(bitmapFrom),
				};
			}
			else if (CurrentTime > TimeSpan.FromSeconds(4))
			{
				// Past 4 seconds the time and the transition are reset so the loop starts over.
				CurrentTime = new TimeSpan();
				_MyPreviewTransition = null;
			}
			else
			{
				Bitmap bitmap = MyPreviewTransition.GetNextFrame(bitmapTo, bitmapFrom);
				// A null frame is treated as the end of the transition, so the target image is
				// shown.
				if (bitmap == null)
				{
					borderPreview.Background = new ImageBrush()
					{
						ImageSource = MessageEditor_WPF.Utilities.CaptureImage.Bitmap2BitmapSource(bitmapTo),
					};
					return;
				}
				borderPreview.Background = new ImageBrush()
				{
					ImageSource = MessageEditor_WPF.Utilities.CaptureImage.Bitmap2BitmapSource(bitmap),
				};
				// The frame bitmap is disposed once converted into the brush's image source.
				bitmap.Dispose();
				bitmap = null;
			}
		}

		private void sliderParameter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Slider box = sender as Slider;
			// The parameter number is the last character of the slider's name, e.g.
			// sliderParameter1 gives 1; only parameter 1 updates the duration label.
			int ParameterNum = Convert.ToInt32(box.Name.Substring(box.Name.Length - 1, 1));
			if (ParameterNum == 1)
			{
				double width = 100;
				double height = 30;
				// A throwaway 100 by 30 transition is built only to count frames; dividing by 30.3
				// gives seconds, e.g. 61 frames give 2.01 sec.
				TransitionHelper transition = GetNewTransitionHelper(new Size((int)width, (int)height));
				double frames = transition.GetFrameCount();
				double Time = frames / 30.3;
				(RootLayout.FindName("textBlockValueParameter1") as TextBlock).Foreground = System.Windows.Media.Brushes.White;
				(RootLayout.FindName("textBlockValueParameter1_Time") as TextBlock).Text = Math.Round(Time, 2) + " sec";
			}
		}

		private void comboBoxParameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}
	}
}
