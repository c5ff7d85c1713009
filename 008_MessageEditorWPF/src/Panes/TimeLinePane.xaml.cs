/*
 * Shows the message's slides as a horizontal strip of PvFrameControl children in stackPanel1,
 * where they can be selected, dragged into a new order, added, deleted, saved and loaded.
 * Selection goes through SelectedFrame, which raises OnSelectedFrameChanged. Structural edits
 * raise OnTimelineChanged and then call UpdatePageTransitions, so the first slide never shows an
 * incoming transition. Dragging uses shared state: oldIndex is recorded on mouse down and read by
 * StackPanel_Drop. Adding a page uses BeginTimeWaver, which staggers the slide-in animations of
 * pages added close together.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using FileInterface;
using MessageEditor_WPF.AnimationItems.Transitions;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.FrameManager;
using MessageEditor_WPF.Saving;
using MessageEditor_WPF.Utilities;


#endregion

namespace MessageEditor_WPF.Panes
{
	/// <summary>
	///     Interaction logic for TimeLinePane.xaml
	/// </summary>
	public partial class TimeLinePane : Page, IPvSavable
	{
		/// <summary>
		/// Owning window; supplies the slide size, the message GUID and the design pane that
		/// renders thumbnails.
		/// </summary>
		private MainWindow MyParent;


		public TimeLinePane(MainWindow MyParent)
		{
			InitializeComponent();

			Focusable = true;
			this.MyParent = MyParent;
			// The first blank slide is created only when the parent's first-load event fires, not
			// in the constructor.
			MyParent.OnFirstLoad += MyParent_OnFirstLoad;

			RootLayout.MouseDown += RootLayout_MouseDown;
			stackPanel1.AllowDrop = true;
			stackPanel1.Drop += StackPanel_Drop;
		}

		/// <summary>
		/// Gives the timeline its first empty slide, sized to the parent's message size.
		/// </summary>
		private void MyParent_OnFirstLoad(object sender, RoutedEventArgs e)
		{
			AddPage(new PvFrameControl(MyParent, MyParent.MySize));
		}

		#region Enumerate Children

		/// <summary>
		/// Lazily yields only the children that are PvFrameControl and skips anything else in the
		/// panel.
		/// </summary>
		public IEnumerable<PvFrameControl> Frames
		{
			get
			{
				foreach (var item in stackPanel1.Children)
				{
					var frm = item as PvFrameControl;
					if (frm != null)
						yield return frm;
				}
			}
		}

		#endregion


		private void paneDesign_OnItemUpdate(object sender, RoutedEventArgs e)
		{
			RenderCurrentFrame();
		}

		/// <summary>
		/// Replaces the selected slide's thumbnail with a fresh render of the design pane; a slide
		/// must be selected when this is called.
		/// </summary>
		public void RenderCurrentFrame()
		{
			// Forces a layout pass so the render reflects the latest layout.
			UpdateLayout();

			PvFrameControl myFrame = SelectedFrame;
			// Only bitmap renders are disposed through CaptureImage before they are replaced;
			// other brushes are simply dropped.
			var oldBrush = myFrame.Thumbnail.Background as ImageBrush;
			if (oldBrush != null)
			{
				var oldImage = oldBrush.ImageSource as RenderTargetBitmap;
				if (oldImage != null) CaptureImage.Dispose(oldImage);
			}
			myFrame.Thumbnail.Background = MyParent.paneDesign.RenderCurrentView();
		}

		#region Frames

		#region Moving Frames
		/// <summary>
		/// x-axis of the frame is shifted right/left by this number when you drag a frame around
		/// </summary>
		private readonly double DRAGENTER_MOVETO = 32;

		/// <summary>
		/// Child index of the slide being dragged, set on mouse down and read by StackPanel_Drop;
		/// -1 means no drag source.
		/// </summary>
		private int oldIndex = -1;
		/// <summary>
		/// Running start delay for slide-in animations: each AddPage adds 100 ms and each finished
		/// animation takes 100 ms back off.
		/// </summary>
		private TimeSpan BeginTimeWaver = TimeSpan.FromMilliseconds(0);

		/// <summary>
		/// Starts a drag of the clicked slide; sender is the slide's GridMover, two Parent steps
		/// below the PvFrameControl.
		/// </summary>
		private void myFrame_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var myFrameChild = (((sender as Grid).Parent as Grid).Parent as PvFrameControl);
			oldIndex = stackPanel1.Children.IndexOf(myFrameChild);
			if (oldIndex < 0) return;

			var myFrame = stackPanel1.Children[oldIndex] as PvFrameControl;
			if (myFrame == null) return;

			// Fades the dragged slide to 30% opacity while it is being dragged.
			DoubleAnimation da_opacity = new DoubleAnimation()
			{
				To = 0.3,
				Duration = TimeSpan.FromMilliseconds(MS_TIMEDELAY_ANIMATION),
			};
			myFrame.GridMover.BeginAnimation(OpacityProperty, da_opacity);
			// A Transparent background, unlike null, is hit-testable in WPF, so every slide can
			// receive DragEnter and DragLeave during the drag.
			foreach (var item in stackPanel1.Children)
			{
				((PvFrameControl)item).Background = System.Windows.Media.Brushes.Transparent;
			}
			DragDropEffects de = DragDropEffects.Move;
			// DoDragDrop blocks until the drop ends; the dragged slide is selected only if the
			// drop was accepted.
			if (DragDrop.DoDragDrop(stackPanel1, myFrame, de) != DragDropEffects.None)
			{
				SelectedFrame = myFrame;
			}
			// Restores opacity, then sets backgrounds back to null once the drag is over.
			DoubleAnimation da_opacity2 = new DoubleAnimation()
			{
				To = 1,
				Duration = TimeSpan.FromMilliseconds(400),
			};
			myFrame.GridMover.BeginAnimation(OpacityProperty, da_opacity2);
			foreach (var item in stackPanel1.Children)
			{
				((PvFrameControl)item).Background = null;
			}

		}

		/// <summary>
		/// Moves the dragged slide to the index under the drop point, then renumbers every slide
		/// and resets its drag visuals.
		/// </summary>
		private void StackPanel_Drop(object sender, DragEventArgs e)
		{
			// Transitions are captured by position before the move and reassigned by position
			// afterwards, so they stay with the slots, not the slides. For example, with A, B and
			// C holding tA, tB and tC, dragging A from 0 to 2 gives B with tA, C with tB and A
			// with tC.
			List<TransitionHelper> Transitions = new List<TransitionHelper>();
			foreach (PvFrameControl frame in stackPanel1.Children)
			{
				Transitions.Add(frame.MyTransition);
			}
			// Nothing moves when no drag source was recorded, when the pointer is left of the
			// first slide, or when the slot is unchanged.
			if (oldIndex < 0) return;
			int NewIndex = GetCurrentIndex(e.GetPosition(stackPanel1).X);
			if (NewIndex < 0) return;
			if (NewIndex == oldIndex) return;

			var frmControl = stackPanel1.Children[oldIndex] as PvFrameControl;
			stackPanel1.Children.RemoveAt(oldIndex);
			stackPanel1.Children.Insert(NewIndex, frmControl);
			for (int i = 0; i < stackPanel1.Children.Count; i++)
			{
				var frm = stackPanel1.Children[i] as PvFrameControl;
				var tt = frm.GridMover.RenderTransform as TranslateTransform;
				// Passing null removes the running DragEnter/DragLeave animation, which would
				// otherwise override the local X = 0.
				tt.BeginAnimation(TranslateTransform.XProperty, null);
				tt.X = 0;
				frm.BorderAddRight.Visibility = Visibility.Hidden;
				frm.BorderAddLeft.Visibility = Visibility.Hidden;

				// Names are rebuilt from the new order as one-based labels.
				frm.textBlockFrameName.Text = "Slide: " + (i + 1);

				frm.MyTransition = Transitions[i];
			}

			// The fast variant of the transition display is used after a reorder.
			UpdatePageTransitions(true);
		}

		/// <summary>
		/// Gets the index of the frame for the current X pos. If the mouse is not within the frames returns -1
		/// </summary>
		/// <param name="XPos"></param>
		/// <returns></returns>
		private int GetCurrentIndex(double XPos)
		{
			// Returns -1 when there are no slides or the first slide reports a negative width.
			if (
				(stackPanel1.Children.Count == 0)
				|| ((stackPanel1.Children[0] as PvFrameControl).ActualWidth < 0)
			)
			{
				return -1;
			}

			double frameWidth = ((stackPanel1.Children[0] as PvFrameControl).ActualWidth);
			// Assumes every slide is as wide as the first. For example, with a width of 200, X =
			// 450 gives floor(2.25) = 2; a negative X gives a negative index.
			int Index = (int)Math.Floor(XPos / frameWidth);

			// Points to the right of the last slide are clamped to the last index.
			if (Index >= stackPanel1.Children.Count)
			{
				Index = stackPanel1.Children.Count - 1;
			}
			return Index;
		}

		/// <summary>
		/// Slides the hovered slide back to its resting X and hides both insertion markers.
		/// </summary>
		private void myFrame_DragLeave(object sender, DragEventArgs e)
		{
			PvFrameControl frame = sender as PvFrameControl;
			if (frame != null)
			{
				DoubleAnimation doubleAnimationX = new DoubleAnimation()
				{
					To = 0,
					DecelerationRatio = 1,
					Duration = TimeSpan.FromMilliseconds(200),
				};
				var trans = frame.GridMover.RenderTransform as TranslateTransform;
				trans.BeginAnimation(TranslateTransform.XProperty, doubleAnimationX);
				frame.BorderAddRight.Visibility = Visibility.Hidden;
				frame.BorderAddLeft.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Opens a gap by sliding the hovered slide away from the drag source and shows the marker
		/// on the side where the dragged slide would land.
		/// </summary>
		private void myFrame_DragEnter(object sender, DragEventArgs e)
		{
			PvFrameControl frame = sender as PvFrameControl;
			if (frame != null)
			{
				int CurrentIndex = stackPanel1.Children.IndexOf(frame);
				// Slides after the source move left by DRAGENTER_MOVETO and show their right
				// marker; slides before it move right and show their left marker; the source slide
				// itself does not move.
				if (CurrentIndex > oldIndex)
				{
					DoubleAnimation doubleAnimationX = new DoubleAnimation()
					{
						To = -DRAGENTER_MOVETO,
						DecelerationRatio = 1,
						Duration = TimeSpan.FromMilliseconds(200),
					};
					(frame.GridMover.RenderTransform as TranslateTransform).BeginAnimation(TranslateTransform.XProperty, doubleAnimationX);
					frame.BorderAddRight.Visibility = Visibility.Visible;
				}
				else if (CurrentIndex < oldIndex)
				{

					DoubleAnimation doubleAnimationX = new DoubleAnimation()
					{
						To = DRAGENTER_MOVETO,
						DecelerationRatio = 1,
						Duration= TimeSpan.FromMilliseconds(200),
					};
					(frame.GridMover.RenderTransform as TranslateTransform).BeginAnimation(TranslateTransform.XProperty, doubleAnimationX);
					frame.BorderAddLeft.Visibility = Visibility.Visible;
				}

			}
		}

		#endregion

		#region Selecting Frames
		/// <summary>
		/// Bubbling routed event raised on every assignment to SelectedFrame, including assigning
		/// the same slide again.
		/// </summary>
		public event RoutedEventHandler OnSelectedFrameChanged
		{
			add { AddHandler(SelectedFrameChangedEvent, value); }
			remove { RemoveHandler(SelectedFrameChangedEvent, value); }
		}
		static readonly RoutedEvent SelectedFrameChangedEvent = EventManager.RegisterRoutedEvent("OnSelectedFrameChanged",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeLinePane));

		private PvFrameControl _SelectedFrame = null;
		/// <summary>
		/// Selected slide; the setter clears IsSelected on all children and sets it only on the new
		/// value.
		/// </summary>
		public PvFrameControl SelectedFrame
		{
			get { return _SelectedFrame; }
			set
			{
				// The event args are built before the field changes, so their source is the
				// previously selected slide (null on the first selection).
				RoutedEventArgs routedEvent = new RoutedEventArgs(SelectedFrameChangedEvent, _SelectedFrame);

				_SelectedFrame = value;
				DeselectAllFrames();
				if (value != null) value.IsSelected = true;
				RaiseEvent(routedEvent);
			}
		}

		/// <summary>
		/// Child index of SelectedFrame, or -1 when nothing is selected or the selected slide is no
		/// longer a child.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return stackPanel1.Children.IndexOf(SelectedFrame);
			}
		}

		private void DeselectAllFrames()
		{
			foreach (PvFrameControl item in stackPanel1.Children)
			{
				item.IsSelected = false;
			}
		}

		#endregion

		#region Events

		public event RoutedEventHandler OnTimelineChanged
		{
			add { AddHandler(TimelineChangedEvent, value); }
			remove { RemoveHandler(TimelineChangedEvent, value); }
		}
		static readonly RoutedEvent TimelineChangedEvent = EventManager.RegisterRoutedEvent("OnTimelineChanged",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeLinePane));

		/// <summary>
		/// Wired to GridMover.MouseUp, so a slide becomes selected when the button is released over
		/// it.
		/// </summary>
		private void myFrame_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var frm = (((sender as Grid).Parent as Grid).Parent as PvFrameControl);
			SelectedFrame = frm;
		}

		#endregion

		#region Transitions
		/// <summary>
		/// Dependency property for the transition before the first slide; its change callback
		/// redraws borderStartTransition's icon.
		/// </summary>
		public static readonly DependencyProperty MyStartTransitionProperty = DependencyProperty.Register("MyStartTransition", typeof(TransitionHelper),
			typeof(TimeLinePane), new PropertyMetadata(new TransitionHelper(), OnMyStartTransitionPropertyChanged));

		/// <summary>
		/// WPF does not call this for the metadata default, so the icon appears only after a value
		/// is first set.
		/// </summary>
		private static void OnMyStartTransitionPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
		{
			TimeLinePane sender = DependencyObject as TimeLinePane;
			Border bd = sender.borderStartTransition;
			TransitionHelper transH = e.NewValue as TransitionHelper;

			bd.Background = new ImageBrush(TransitionIcons.GetIcon(transH.TransitionType));

		}
		/// <summary>
		/// The transition to use before the message plays
		/// </summary>
		public TransitionHelper MyStartTransition
		{
			get { return (TransitionHelper)GetValue(MyStartTransitionProperty); }
			set { SetValue(MyStartTransitionProperty, value); }
		}

		public static readonly DependencyProperty MyEndTransitionProperty = DependencyProperty.Register("MyEndTransition", typeof(TransitionHelper),
			typeof(TimeLinePane), new PropertyMetadata(new TransitionHelper(), OnMyEndTransitionPropertyChanged));

		/// <summary>
		/// Same as the start callback, but redraws borderEndTransition.
		/// </summary>
		private static void OnMyEndTransitionPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
		{
			TimeLinePane sender = DependencyObject as TimeLinePane;
			Border bd = sender.borderEndTransition;
			TransitionHelper transH = e.NewValue as TransitionHelper;

			bd.Background = new ImageBrush(TransitionIcons.GetIcon(transH.TransitionType));

		}
		/// <summary>
		/// The transition to use at the end of the message
		/// </summary>
		public TransitionHelper MyEndTransition
		{
			get { return (TransitionHelper)GetValue(MyEndTransitionProperty); }
			set { SetValue(MyEndTransitionProperty, value); }
		}
		#endregion

		#region IPvSavable

		/// <summary>
		/// Writes a "frames" block: the GUID, the start transition, each slide in child order, then
		/// the end transition.
		/// </summary>
		public void SaveToConfigStream(TagReader TagReader)
		{
			TagReader.SaveTagRoot("frames", true);
			TagReader.SaveTag("guid", MyParent.MyGUID);

			TagReader.SaveTagRoot("startTransition", true);
			MyStartTransition.SaveTransition(TagReader);
			TagReader.SaveTagRoot("startTransition", false);

			foreach (PvFrameControl frame in Frames)
			{
				// The selected slide's control list is rebuilt from the design pane's live layout
				// children before saving, so it matches what is being edited.
				if (frame == SelectedFrame)
				{
					frame.MyUserControls.Clear();
					foreach (UserControl uc in MyParent.paneDesign.Layout.Children)
					{
						frame.MyUserControls.Add(uc as IPvUserControl);
					}
				}
				IPvSavable pvAcc = frame as IPvSavable;
				// Every child must implement IPvSavable; otherwise saving stops with
				// InvalidCastException naming the type.
				if (pvAcc == null) throw new InvalidCastException("TimeLinePane:SaveToConfigStream: Saving type of '" + frame.GetType().ToString() + "'");
				pvAcc.SaveToConfigStream(TagReader);
			}

			TagReader.SaveTagRoot("endTransition", true);
			MyEndTransition.SaveTransition(TagReader);
			TagReader.SaveTagRoot("endTransition", false);

			TagReader.SaveTagRoot("frames", false);
		}

		/// <summary>
		/// Reads tags until a "/frame" tag or an invalid result and appends each loaded slide after
		/// any existing children.
		/// </summary>
		public void LoadFromConfigStream(TagReaderDataTypes Reader)
		{
			while (Reader.ReadNextTag())
			{
				TagResults results = Reader.Results;
				if (!results.ResultValid) break;
				// At the end tag, either the first slide is selected or, if nothing was loaded, a
				// blank slide is added so the timeline is never empty.
				if (results.Tag == "/frame")
				{
					if (stackPanel1.Children.Count > 0)
					{
						SelectedFrame = Frames.First();
					}
					else
					{
						AddPage(new PvFrameControl(MyParent, MyParent.MySize));
					}

					break;
				}
				else if (results.Tag == "guid")
				{
					MyParent.MyGUID = results.StringResult;
				}
				else if (results.Tag == "startTransition")
				{
					// Advances exactly one tag and loads a transition only if that tag is
					// "transition".
					Reader.ReadNextTag();
					if (results.Tag == "transition")
					{
						MyStartTransition = TransitionHelper.LoadTransition(MyParent.MySize, Reader);
					}
				}
				else if (results.Tag == "endTransition")
				{
					Reader.ReadNextTag();
					if (results.Tag == "transition")
					{
						MyEndTransition = TransitionHelper.LoadTransition(MyParent.MySize, Reader);
					}
				}
				else
				{
					switch (results.Tag)
					{
						// Each slide reads its own contents and is then added through AddPage,
						// which animates it in and selects it.
						case "frame":
							var frame = new PvFrameControl(MyParent, MyParent.MySize);
							frame.LoadFromConfigStream(Reader);
							AddPage(frame);
							break;
					}
				}
			}
		}

		#endregion

		#region Adding and Deleting... Before Animations
		/// <summary>
		/// Time to advance between the animating timelineitems
		/// </summary>
		private const double MS_TIMEDELAY_ANIMATION= 100;
		private void buttonDelete_OnClick(object sender, RoutedEventArgs e)
		{
			DeleteCurrentPageWithWarning();
		}

		/// <summary>
		/// Asks for confirmation, removes the selected slide and its thumbnail bitmap, then selects
		/// a neighbour or creates a new blank slide.
		/// </summary>
		public void DeleteCurrentPageWithWarning()
		{
			if (MessageBox.Show(MyParent, "Are you certain you want to permanently delete 'Frame" + (SelectedIndex + 1) + "'?", "WARNING",
								MessageBoxButton.YesNo)
				== MessageBoxResult.No)
			{
				return;
			}

			// With no selection (-1), nothing is removed, but the renumbering, transition update
			// and change event below still run.
			int index = SelectedIndex;
			if (index > -1)
			{
				var frm = stackPanel1.Children[index] as PvFrameControl;
				// A bitmap thumbnail is disposed through CaptureImage before the slide is closed
				// and removed.
				var imgBrush = frm.Thumbnail.Background as ImageBrush;
				// if the old frame was a solid render, dispose of it
				if (imgBrush != null)
				{
					var oldImage = imgBrush.ImageSource as RenderTargetBitmap;
					CaptureImage.Dispose(oldImage);
				}

				frm.Close();


				stackPanel1.Children.RemoveAt(SelectedIndex);

				// Removing the last slide adds a fresh one, and AddPage selects it.
				if (stackPanel1.Children.Count == 0)
				{
					AddPage(new PvFrameControl(MyParent, MyParent.MySize));
				}
				else
				{
					// Selects the slide before the deleted one. For example, deleting index 3 of 5
					// selects index 2, and deleting index 0 selects the new index 0.
					if (index != 0) index--;
					SelectedFrame = stackPanel1.Children[index] as PvFrameControl;
				}
			}



			// Renumbers every remaining slide as a one-based label.
			for (int i = 0; i < stackPanel1.Children.Count; i++)
			{
				var item = stackPanel1.Children[i] as PvFrameControl;
				item.textBlockFrameName.Text = "Slide: " + (i + 1);
			}

			UpdatePageTransitions(false);
			RaiseEvent(new RoutedEventArgs(TimelineChangedEvent));
		}

		private void buttonAdd_OnClick(object sender, RoutedEventArgs e)
		{
			AddPage(new PvFrameControl(MyParent, MyParent.MySize));
		}

		#endregion

		#region Adding Pages

		/// <summary>
		/// Sizes a new slide's thumbnail, labels it and wires all its input and change events; it
		/// must run before the slide is added.
		/// </summary>
		private void RegisterFrameEvents(PvFrameControl myFrame)
		{
			myFrame.Thumbnail.Width = MyParent.MySize.Width;
			myFrame.Thumbnail.Height = MyParent.MySize.Height;

			// Called before the slide joins the panel, so Count + 1 is its one-based position at
			// the end.
			myFrame.textBlockFrameName.Text = "Slide: " + (stackPanel1.Children.Count + 1);



			myFrame.Cursor = Cursors.Hand;

			myFrame.GridMover.MouseEnter += myFrame_MouseEnter;
			myFrame.GridMover.MouseLeave += myFrame_MouseLeave;
			// Selection is on mouse up, while PreviewMouseLeftButtonDown starts the drag.
			myFrame.GridMover.MouseUp += myFrame_MouseDown;
			myFrame.GridMover.PreviewMouseLeftButtonDown += myFrame_PreviewMouseLeftButtonDown;

			myFrame.DragEnter += myFrame_DragEnter;
			myFrame.DragLeave += myFrame_DragLeave;

			myFrame.MyBackgroundPropertyChanged += myFrame_MyBackgroundPropertyChanged;
			myFrame.TransitionChangeClick += myFrame_TransitionChangeClick;
			myFrame.OnControlChanged += myFrame_OnControlChanged;
		}

		private void myFrame_OnControlChanged(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(TimelineChangedEvent));
		}

		/// <summary>
		/// Re-assigning the selected slide to itself re-raises OnSelectedFrameChanged when that
		/// slide's background changes.
		/// </summary>
		private void myFrame_MyBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sender = d as PvFrameControl;
			if (sender.IsSelected)
			{
				SelectedFrame = SelectedFrame;
			}
		}

		

		/// <summary>
		/// Appends a slide with a slide-in animation, scrolls to the end, selects it, renders its
		/// thumbnail and raises OnTimelineChanged.
		/// </summary>
		public void AddPage(PvFrameControl myFrame)
		{
			RegisterFrameEvents(myFrame);

			// The slide starts one panel height below its place and rises to Y = 0 with an elastic
			// ease.
			TranslateTransform tt = new TranslateTransform();
			tt.Y = stackPanel1.ActualHeight;

			myFrame.GridMover.RenderTransform = tt;

			// Staggers rapid additions: three AddPage calls in a row start at 100, 200 and 300 ms,
			// and each completion subtracts 100 ms again.
			BeginTimeWaver = BeginTimeWaver.Add(TimeSpan.FromMilliseconds(MS_TIMEDELAY_ANIMATION));

			DoubleAnimation doubleAnimationY = new DoubleAnimation()
			{
				To = 0,
				DecelerationRatio = 0.9,
				Duration = TimeSpan.FromMilliseconds(1100),
				BeginTime = BeginTimeWaver.Add(TimeSpan.Zero),
			};
			doubleAnimationY.EasingFunction = new ElasticEase
			{
				Oscillations = 2,
				Springiness = 4,
			};
			doubleAnimationY.Completed += (sender, a) =>
			{
				BeginTimeWaver = BeginTimeWaver.Subtract(TimeSpan.FromMilliseconds(MS_TIMEDELAY_ANIMATION));
			};
			tt.BeginAnimation(TranslateTransform.YProperty, doubleAnimationY);

			stackPanel1.Children.Add(myFrame);

			// Layout must update first so ScrollableWidth includes the new slide.
			UpdateLayout(); // update all the layouts

			// Scroll duration equals the current stagger delay, so more pending additions give a
			// longer scroll, starting 400 ms in.
			DoubleAnimation da = new DoubleAnimation()
			{
				DecelerationRatio = 1,
				From = scrollViewer1.HorizontalOffset,
				To = scrollViewer1.ScrollableWidth,
				Duration = BeginTimeWaver,
				BeginTime = TimeSpan.FromMilliseconds(400),
			};
			// Animates the proxy property because ScrollViewer.HorizontalOffset is read-only and
			// cannot be animated directly.
			BeginAnimation(ScrollHorizontalOffsetProperty, da);

			// Selection happens before the thumbnail render, which comes from the design pane's
			// current view.
			SelectedFrame = myFrame;
			myFrame.Thumbnail.Background = MyParent.paneDesign.RenderCurrentView();

			UpdatePageTransitions(false);
			RaiseEvent(new RoutedEventArgs(TimelineChangedEvent));
		}

		/// <summary>
		/// Same slide-in animation as AddPage, but without scrolling, selection, thumbnail render
		/// or OnTimelineChanged.
		/// </summary>
		public void AddPageWithoutNavigation(PvFrameControl myFrame)
		{
			RegisterFrameEvents(myFrame);

			TranslateTransform tt = new TranslateTransform();
			tt.Y = stackPanel1.ActualHeight;

			myFrame.GridMover.RenderTransform = tt;

			BeginTimeWaver = BeginTimeWaver.Add(TimeSpan.FromMilliseconds(MS_TIMEDELAY_ANIMATION));

			DoubleAnimation doubleAnimationY = new DoubleAnimation()
			{
				To = 0,
				DecelerationRatio = 0.9,
				Duration = TimeSpan.FromMilliseconds(1100),
				BeginTime = BeginTimeWaver.Add(TimeSpan.Zero),
				
			};
			doubleAnimationY.EasingFunction = new ElasticEase
			{
				Oscillations = 2,
				Springiness = 4,
			};
			doubleAnimationY.Completed += (sender, a) =>
			{
				BeginTimeWaver = BeginTimeWaver.Subtract(TimeSpan.FromMilliseconds(MS_TIMEDELAY_ANIMATION));
			};
			tt.BeginAnimation(TranslateTransform.YProperty, doubleAnimationY);

			stackPanel1.Children.Add(myFrame);

			UpdatePageTransitions(false);
		}

		/// <summary>
		/// Adds a slide with no animation, scrolling, selection or change event.
		/// </summary>
		public void AddPageNoUpdate(PvFrameControl myFrame)
		{
			RegisterFrameEvents(myFrame);
			stackPanel1.Children.Add(myFrame);
			UpdatePageTransitions(false);
		}
		#endregion

		#region Delete All Pages
		/// <summary>
		/// Clears the timeline and starts again with one selected blank slide.
		/// </summary>
		public void NewMessage()
		{
			DeleteAllFrames();
			AddPage(new PvFrameControl(MyParent, MyParent.MySize));
			UpdatePageTransitions(false);
		}
		/// <summary>
		/// Leaves no slides, so UpdatePageTransitions must not run until at least one is added
		/// again.
		/// </summary>
		public void DeleteAllFrames()
		{
			stackPanel1.Children.Clear();
		}

		#endregion

		#region Scroll Bar

		/// <summary>
		/// Animatable proxy for scrollViewer1's horizontal offset; every change is pushed into the
		/// viewer by its callback.
		/// </summary>
		public static readonly DependencyProperty ScrollHorizontalOffsetProperty =
			DependencyProperty.Register("ScrollHorizontalOffset", typeof(double),
										typeof(TimeLinePane), new PropertyMetadata(ScrollHorizontalOffsetChanged));

		public double ScrollHorizontalOffset
		{
			get { return (double)GetValue(ScrollHorizontalOffsetProperty); }
			set { SetValue(ScrollHorizontalOffsetProperty, value); }
		}

		private static void ScrollHorizontalOffsetChanged(DependencyObject d,
							DependencyPropertyChangedEventArgs e)
		{
			((TimeLinePane)d).scrollViewer1.ScrollToHorizontalOffset((double)e.NewValue);
		}

		private void myFrame_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(((sender as Grid).Parent as Grid).Parent as PvFrameControl).IsMouseHoverOver = false;
		}

		private void myFrame_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(((sender as Grid).Parent as Grid).Parent as PvFrameControl).IsMouseHoverOver = true;
		}

		/// <summary>
		/// Wheel toward the user (negative delta) scrolls two lines right; any other delta,
		/// including zero, scrolls two lines left.
		/// </summary>
		private void scrollViewer1_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta < 0)
			{
				scrollViewer1.LineRight();
				scrollViewer1.LineRight();
			}
			else
			{
				scrollViewer1.LineLeft();
				scrollViewer1.LineLeft();
			}
		}

		private void RootLayout_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		#endregion

		#region Transitions
		/// <summary>
		/// Opens a modal transition picker bound to this slide's MyTransition property.
		/// </summary>
		private void myFrame_TransitionChangeClick(object sender, RoutedEventArgs e)
		{
			var frame = sender as PvFrameControl;
			var currentTrans = frame.MyTransition;

			TransitionSelection selection = new TransitionSelection(frame, PvFrameControl.MyTransitionProperty);
			MyParent.EnableModelessKeyboardInterop(selection);
			selection.Owner = MyParent;

			selection.Closing += myWindow_Closing;
			selection.ShowDialog();
		}

		/// <summary>
		/// Writes the chosen transition into whichever object and property the dialog was opened
		/// for, but only if the user accepted.
		/// </summary>
		private void myWindow_Closing(object sender, CancelEventArgs e)
		{
			TransitionSelection selection = sender as TransitionSelection;

			if (selection.AcceptChanges)
			{
				selection.MyDependencyObject.SetValue(selection.MyDependencyProperty, selection.GetNewTransitionHelper(MyParent.MySize));
			}
		}

		/// <summary>
		/// Shows transition markers on every slide but the first; the first slide has its markers
		/// hidden and its transition reset, since nothing comes before it.
		/// </summary>
		private void UpdatePageTransitions(bool UpdateFast)
		{
			for (int i = 1; i < stackPanel1.Children.Count; i++)
			{
				var curFrm = stackPanel1.Children[i] as PvFrameControl;
				if (UpdateFast)
				{
					curFrm.ShowTransitions_Fast();
				}
				else
				{
					curFrm.ShowTransitions();
				}
			}
			// Indexes child 0 directly, so at least one slide must exist when this is called.
			var firstFrm = stackPanel1.Children[0] as PvFrameControl;
			firstFrm.HideTransitions();
			firstFrm.MyTransition = new TransitionHelper();
		}

		#endregion

		/// <summary>
		/// Shows the selected slide's properties dialog, then applies hold time and, optionally,
		/// background to that slide or to all slides.
		/// </summary>
		public void ShowFramePropertiesDialog()
		{
			if (SelectedFrame != null)
			{
				var frameProp = new Dialogs.PvFramePropertiesWindow(SelectedFrame);

				frameProp.Owner = MyParent;
				frameProp.ShowDialog();
				// Hold time goes either to every slide or only to the selected one.
				if(frameProp.ApplyToAllHoldTime)
				{
					foreach(PvFrameControl frame in Frames)
					{
						frame.MyHoldTime = frameProp.HoldTime;
					}
				}else{ 
					SelectedFrame.MyHoldTime = frameProp.HoldTime;
				}

				// Other slides get the selected slide's background and are re-rendered offscreen
				// so their stored renders match.
				if (frameProp.ApplyToAllBackground)
				{
					foreach (PvFrameControl frame in Frames)
					{
						if (frame != SelectedFrame)
						{
							frame.MyBackground = SelectedFrame.MyBackground;
							// update the layout tells the frame to update its render, for universal saving
							frame.UpdateLayout();
							MyParent.paneDesign.RenderOffscreenView(frame);
						}
					}
				}
			}

		}


		/// <summary>
		/// Hover glow for the start and end transition borders; MouseLeave removes it.
		/// </summary>
		private void BorderTransition_MouseEnter(object sender, MouseEventArgs e)
		{
			var border = sender as Border;
			DropShadowEffect dse = new DropShadowEffect()
			{
				RenderingBias = RenderingBias.Performance,
				BlurRadius = 30,
				Color = Colors.White,
				Opacity = 0.8,
			};
			border.Effect = dse;
		}

		private void BorderTransition_MouseLeave(object sender, MouseEventArgs e)
		{
			var border = sender as Border;
			border.Effect = null;
		}

		/// <summary>
		/// Captures the mouse so the matching button-up reaches this border even if it is released
		/// elsewhere.
		/// </summary>
		private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			(sender as Border).CaptureMouse();
		}

		/// <summary>
		/// Treats it as a click only if the capture is still held and the pointer is over the
		/// border, so pressing and then dragging off cancels.
		/// </summary>
		private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var border = sender as Border;
			if (border.IsMouseCaptured)
			{
				border.ReleaseMouseCapture();
				if (border.IsMouseOver)
				{
					DependencyProperty prop;
					// The border's XAML name selects which transition property the picker edits;
					// any other name opens nothing.
					switch (border.Name)
					{
						case "borderStartTransition": prop = MyStartTransitionProperty; break;
						case "borderEndTransition": prop = MyEndTransitionProperty; break;
						default: return;
					}

					TransitionSelection selection = new TransitionSelection(this, prop);
					MyParent.EnableModelessKeyboardInterop(selection);
					selection.Owner = MyParent;

					selection.Closing += myWindow_Closing;
					selection.ShowDialog();
				}
			}
		}
		#endregion

	}
}
