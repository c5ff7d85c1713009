/*
 * A WPF list that lays out item frames in a single row or column on a Canvas and scrolls them by
 * animating TranslateTransforms. Dragging, the mouse wheel, flicks, resizes and removals all move
 * dPosition, the scroll offset along the main axis. The offset is 0 at the start and falls toward
 * Right at the far end. Each move builds a DoubleAnimation from the old offset to the new one, and
 * SelectElementsToAnimate hangs one shared transform on just the frames that are in view during
 * that move. If the offset ends outside the range from Right to 0, dAnimate_CompletedTooFar
 * springs it back, and bFixing is set while that correction runs. Items can be added at once, with
 * a slide-in, or one at a time by a timer. They leave with fades and delayed removal from the
 * canvas, and selection passes through the OnChangeSelected delegate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FlowControls
{
    /// <summary>
    /// Owns the canvas event handlers, the item list and all scroll state, so every method reads
    /// and writes the same dPosition and bFixing fields.
    /// </summary>
    public class FlowControl
    {
        #region Construction

        /// <summary>
        /// Items is the size of each tile, Bezel is the margin from the canvas edges on each axis,
        /// and Spacing is the gap between tiles. One slot along the main axis is the tile size plus
        /// Spacing.
        /// </summary>
        public FlowControl(Canvas MainCanvas, Orientation Orientation, Size Items, Point Bezel, double Spacing)
        {
            // The canvas is required because every event hookup, layout call and animation below
            // goes through it.
            if (MainCanvas == null)
                throw new ArgumentNullException("MainCanvas", "Parameter cannot be null.  Initialize the object before using it as a parameter.");
            if (MainCanvas == null)
                throw new ArgumentNullException("MainCanvas", "Parameter cannot be null.  Initialize the object before using it as a parameter.");
            // Installs a default selection handler that animates the highlight and accepts every
            // change, so the Selected setter works without any caller setup.
            OnChangeSelected = new ChangeSelectedEvent(ChangeSelected_Default);
            orientation = Orientation;
            canvas = MainCanvas;
            itemSize = Items;
            bezeling = Bezel;
            spacing = Spacing;
            flickItems = new List<FlowItem>();
            lastUpdate = new DateTime();
            // With two samples, momentum is the difference between the last two recorded mouse
            // positions, and CircularBuffer clamps each axis to plus or minus MaxMomentum.
            iMouseBuffer = 2;
            mouseBuffer = new CircularBuffer(iMouseBuffer, MaxMomentum);
            dPosition = 0;
            bFixing = false;
            itemsToRemove = new Queue<FlowItem>();

            // (-1, -1) marks that no press has been recorded yet.
            pFlickItemClickedFirst = new Point(-1, -1);
            canvasFlickItemClicked = null;

            //Attach event handlers to the drawing area
            MainCanvas.MouseMove += MainCanvas_MouseMove;
            // Preview (tunnelling) events reach the canvas before the item frames' bubbling
            // MouseDown. Frame_MouseDown therefore runs after the canvas handler and can overwrite
            // the press point with the frame that was hit.
            MainCanvas.PreviewMouseLeftButtonDown += MainCanvas_MouseLeftButtonDown;
            MainCanvas.PreviewMouseLeftButtonUp += MainCanvas_MouseLeftButtonUp;
            MainCanvas.MouseLeave += MainCanvas_MouseLeave;
            MainCanvas.MouseEnter += MainCanvas_MouseEnter;
            MainCanvas.SizeChanged += MainCanvas_SizeChanged;
            MainCanvas.PreviewMouseWheel += MainCanvas_PreviewMouseWheel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Besides capping flick momentum, this value is also the length in milliseconds of the
        /// highlight fade in ChangeSelected_Default.
        /// </summary>
        private const double MaxMomentum = 100;

        public Orientation Orientation
        {
            get
            {
                return orientation;
            }
        }

        /// <summary>
        /// The most negative allowed offset, which puts the end of the last item at the far edge.
        /// Example for a vertical list with 10 items of height 50, spacing 10, canvas height 400
        /// and bezel Y 5: -10*60 + 400 - 5 - 10 = -215. With only 3 items it is -180 + 385 = 205, a
        /// positive value. The handlers read "0 &lt; Right" as "all items fit", and in that case
        /// they pin the offset to 0.
        /// </summary>
        public double Right
        {
            get
            {
                if (orientation == Orientation.Vertical)
                    return -flickItems.Count*(itemSize.Height + spacing) +
                           canvas.ActualHeight - bezeling.Y - spacing;
                else
                    return -flickItems.Count*(itemSize.Width + spacing) +
                           canvas.ActualWidth - bezeling.X - spacing;
            }
        }

        public int Count
        {
            get
            {
                return flickItems.Count;
            }
        }

        /// <summary>
        /// The setter stores the new value only when OnChangeSelected returns true. If that
        /// delegate is null, d stays false and the selection never changes.
        /// </summary>
        public FlowItem Selected
        {
            get
            {
                return iSelected;
            }
            set
            {
                bool d = false;
                if (OnChangeSelected != null)
                {
                    d = OnChangeSelected(value);
                }

                if (d)
                {
                    iSelected = value;
                }
            }
        }

        /// <summary>
        /// The extent needed across the scroll axis: for a vertical list, the tile width plus the
        /// bezel on both sides.
        /// </summary>
        public double MinLength
        {
            get
            {
                if (orientation == Orientation.Vertical)
                    return itemSize.Width + bezeling.X*2;
                else return itemSize.Height + bezeling.Y*2;
            }
        }

        /// <summary>
        /// A read-only wrapper over the live list, so later adds and removals show through it.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<FlowItem> Items
        {
            get
            {
                return flickItems.AsReadOnly();
            }
        }


        /// <summary>
        /// Clear and RemoveAt reset this field directly, without calling OnChangeSelected, so no
        /// highlight fade runs for those resets.
        /// </summary>
        private FlowItem iSelected = null;

        public bool AllowPaging = false;
        private bool isPaging = false;
        private bool isScrolling = false;

        #endregion

        #region Events

        /// <summary>
        /// Each wheel step moves 0.6 px per unit of Delta; a standard notch of 120 gives 72 px. The
        /// target is clamped so the wheel never overscrolls. A positive target becomes 0. When all
        /// items fit, the target is pinned to 0. A target below Right becomes Right. Example:
        /// offset -100, Delta -120 and Right -150 give -172, which is clamped to -150 and then
        /// animated over 300 ms.
        /// </summary>
        void MainCanvas_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double d = dPosition + e.Delta * 0.6;
            double bounceHeight;
            var tt = new TranslateTransform();
            var dAnimate = new DoubleAnimation();

            dAnimate.DecelerationRatio = 0.7;

            TimeSpan Time = TimeSpan.FromMilliseconds(300);
            if (orientation == Orientation.Vertical)
            {
                bounceHeight = canvas.ActualHeight / 5;
            }
            else
            {
                bounceHeight = canvas.ActualWidth / 5;
            }

            if (d > 0)
            {
                d = 0;
            }
            else if (0 < Right)
            {
                if (d < bounceHeight)
                {
                    d = 0;
                }
            }
            else if (d < Right)
            {
                d = Right;
            }

            dAnimate.From = dPosition;
            dAnimate.To = d;
            dAnimate.Duration = Time;

            // The offset is set as soon as the animation starts, not when it ends, so the next
            // event computes from the target.
            SelectElementsToAnimate(dAnimate, tt);
            dPosition = d;
        }

        /// <summary>
        /// If the pointer leaves while the list is overscrolled and no correction is running, the
        /// spring-back starts here, because the button-up that would normally trigger it may happen
        /// outside the canvas.
        /// </summary>
        void MainCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!bFixing && (dPosition > 0 || dPosition < Right))
            {
                bFixing = true;
                dAnimate_CompletedTooFar(null, null);
            }
        }

        /// <summary>
        /// Resets the drag reference point on re-entry, so the next move does not jump by the
        /// distance the pointer travelled outside the canvas.
        /// </summary>
        void MainCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            isPaging = false;
            isScrolling = false;
            lastLocation = e.GetPosition(canvas);

            if (canvasFlickItemClicked == null)
            {
                pFlickItemClickedFirst = e.GetPosition(canvas);

                bMouseEventCanceled = false;
            }
        }

        /// <summary>
        /// Returns the proposed new offset, not a distance. Normally it is the offset plus the
        /// pointer movement. When a drag pushes further past a bound, the movement is divided by a
        /// tenth of the overscroll, so resistance grows the further out it goes. The check m == 0
        /// stops a division by zero at the bound itself.
        /// </summary>
        private double MouseMovedAmount(MouseEventArgs e)
        {
            double d;
            if (orientation == Orientation.Vertical)
                d = e.GetPosition(canvas).Y - lastLocation.Y;
            else
                d = e.GetPosition(canvas).X - lastLocation.X;

            double position;
            double m;
            if (orientation == Orientation.Vertical)
            {
                position = dPosition + d;
                // at top
                if (dPosition > 0 && d > 0)
                {
                    // Past the start: at offset 50, m is 5, so a 10 px drag forward adds only 2
                    // px.
                    m = dPosition/10;
                    if (m == 0) m = 1;
                    position = dPosition - (lastLocation.Y - e.GetPosition(canvas).Y)/m;
                }
                    // at bottom
                else if (dPosition <= 0 && 0 < Right && e.GetPosition(canvas).Y - lastLocation.Y < 0)
                {
                    // When all items fit, dragging backward is damped by the distance below 0; at
                    // an offset of exactly 0, m becomes 1.
                    m = -dPosition/10;
                    if (m == 0) m = 1;
                    position = dPosition + (e.GetPosition(canvas).Y - lastLocation.Y)/m;
                }
                else if (dPosition < Right && e.GetPosition(canvas).Y - lastLocation.Y < 0)
                {
                    // Past Right, m is negative. Example: offset Right - 40 gives m = -4, and an 8
                    // px backward drag gives -8 / -4 = 2, so the offset moves only 2 px further.
                    m = (dPosition - Right)/10;
                    if (m == 0) m = 1;
                    position = dPosition - (e.GetPosition(canvas).Y - lastLocation.Y)/m;
                }
            }
            else
            {
                // Same three damping cases as the vertical branch, using X instead of Y.
                position = dPosition + e.GetPosition(canvas).X - lastLocation.X;
                // at top
                if (dPosition > 0 && e.GetPosition(canvas).X - lastLocation.X > 0)
                {
                    m = dPosition/10;
                    if (m == 0) m = 1;
                    position = dPosition - (lastLocation.X - e.GetPosition(canvas).X)/m;
                }
                    // at bottom
                else if (dPosition <= 0 && 0 < Right && e.GetPosition(canvas).X - lastLocation.X < 0)
                {
                    m = -dPosition/10;
                    if (m == 0) m = 1;
                    position = dPosition + (e.GetPosition(canvas).X - lastLocation.X)/m;
                }
                else if (dPosition < Right && e.GetPosition(canvas).X - lastLocation.X < 0)
                {
                    m = (dPosition - Right)/10;
                    if (m == 0) m = 1;
                    position = dPosition - (e.GetPosition(canvas).X - lastLocation.X)/m;
                }
            }
            return position;
        }

        void MainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Drags are ignored while staggered adds are still running, so the slide-in animations
            // are not disturbed.
            if (dtTimerStaggered == null || dtTimerStaggered != null && !dtTimerStaggered.IsEnabled)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Moving more than 20 px on either axis from the press point turns the gesture
                    // into a scroll, so the later button-up will not select anything.
                    if (Math.Abs(e.GetPosition(canvas).X - pFlickItemClickedFirst.X) > 20 ||
                        Math.Abs(e.GetPosition(canvas).Y - pFlickItemClickedFirst.Y) > 20)
                    {
                        bMouseEventCanceled = true;
                    }

                    var dAnimate = new DoubleAnimation();
                    var tt = new TranslateTransform();
                    double d = MouseMovedAmount(e);

                    dAnimate.From = dPosition;
                    dAnimate.To = d;
                    // A zero-length animation makes the content follow the pointer at once, while
                    // still going through SelectElementsToAnimate so the visible frames share the
                    // transform.
                    dAnimate.Duration = TimeSpan.FromMilliseconds(0);
                    dAnimate.DecelerationRatio = 0.7;
                    SelectElementsToAnimate(dAnimate, tt);

                    // The time and position recorded here feed the flick test in
                    // MainCanvas_MouseLeftButtonUp, which requires the last move to be under 50 ms
                    // old.
                    lastUpdate = DateTime.Now;
                    lastLocation = e.GetPosition(canvas);
                    mouseBuffer.Write(lastLocation);
                    dPosition = d;
                    // A live drag takes over from any spring-back, so the flag is cleared to allow
                    // a flick or a correction on release.
                    bFixing = false;
                }
            }
        }

        /// <summary>
        /// Attached to each item frame, so sender is that frame's Canvas. On a double-click it
        /// looks up the item whose Frame is that canvas and passes it to the handler.
        /// </summary>
        void MainCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                FlowItem CurrentItem = Find(item => item.Frame == (Canvas)sender);
                if (OnItemDoubleClickedEvent_Handle != null) OnItemDoubleClickedEvent_Handle(CurrentItem, e);
            }
        }

        /// <summary>
        /// Handles both click selection and release momentum. The press state is reset afterwards
        /// in every case, so each gesture starts clean.
        /// </summary>
        void MainCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isPaging = false;
            isScrolling = false;
            if (!bMouseEventCanceled)
            {
                if (e.ClickCount == 1)
                {
                    if (canvasFlickItemClicked != null)
                    {
                        // Relies on the frame's Tag holding its FlowItem; Frame_MouseDown is what
                        // records which frame was pressed.
                        Selected = (FlowItem)(canvasFlickItemClicked.Tag);
                        if (OnItemSingleClickedEvent_Handle != null) OnItemSingleClickedEvent_Handle(sender, e);
                    }
                    else
                    {
                        // A click on empty canvas clears the selection and raises the single-click
                        // handler with a null sender.
                        Selected = null;
                        if (OnItemSingleClickedEvent_Handle != null) OnItemSingleClickedEvent_Handle(null, e);
                    }
                }
            }

            pFlickItemClickedFirst = new Point(-1, -1);
            canvasFlickItemClicked = null;
            bMouseEventCanceled = false;

            // A flick needs the last drag move within 50 ms, no correction running, and the offset
            // strictly between Right and 0. When all items fit, Right is positive, so this test
            // fails and no flick starts.
            if (DateTime.Now - lastUpdate < TimeSpan.FromMilliseconds(50) && !bFixing && dPosition < 0 && dPosition > Right)
            {
                double bounceHeight;
                if (orientation == Orientation.Vertical)
                {
                    bounceHeight = canvas.ActualHeight / 5;
                }
                else
                {
                    bounceHeight = canvas.ActualWidth / 5;
                }

                var tt = new TranslateTransform();
                var dAnimate = new DoubleAnimation();
                dAnimate.DecelerationRatio = 0.7;

                double visualTranslation;
                if (orientation == Orientation.Vertical)
                    visualTranslation = mouseBuffer.GetMomentum().Y;
                else
                    visualTranslation = mouseBuffer.GetMomentum().X;
                // The duration grows with speed as 6 * |v|^1.1 ms. At the cap of 100 that is about
                // 951 ms; at v = 20 it is about 162 ms, which the floor below raises to 200 ms.
                TimeSpan Time = TimeSpan.FromMilliseconds(6 * Math.Pow(Math.Abs(visualTranslation), 1.1));

                double currentPosition;
                // The glide target is 25 times the momentum. Example: v = -40 from offset -300
                // aims at -1300, and that value is then checked against the bounds.
                currentPosition = (double)25 * visualTranslation + dPosition;

                // Overshooting the start sets bFixing and chains dAnimate_CompletedTooFar to
                // spring back when the glide ends. If the overshoot exceeds a fifth of the
                // viewport, it is capped there with a shorter, less eased glide; durations stay
                // under one second, so Milliseconds holds the whole value.
                if (currentPosition > 0)
                {
                    bFixing = true;
                    dAnimate.Completed += dAnimate_CompletedTooFar;
                    if (currentPosition > bounceHeight)
                    {
                        currentPosition = bounceHeight;
                        Time = TimeSpan.FromMilliseconds(Time.Milliseconds / 2d);
                        dAnimate.DecelerationRatio = 0.4;
                    }
                }
                else if (0 < Right)
                {
                    bFixing = true;
                    dAnimate.Completed += dAnimate_CompletedTooFar;
                    if (currentPosition < bounceHeight)
                    {
                        currentPosition = -bounceHeight;
                        Time = TimeSpan.FromMilliseconds(Time.Milliseconds / 2d);
                        dAnimate.DecelerationRatio = 0.4;
                    }
                }
                else if (currentPosition < Right)
                {
                    // Overshooting the far end works the same way, capped a fifth of the viewport
                    // past Right.
                    bFixing = true;
                    dAnimate.Completed += dAnimate_CompletedTooFar;
                    if (currentPosition < Right - bounceHeight)
                    {
                        currentPosition = Right - bounceHeight;
                        Time = TimeSpan.FromMilliseconds(Time.Milliseconds / 2d);
                        dAnimate.DecelerationRatio = 0.4;
                    }
                }

                if (Time < TimeSpan.FromMilliseconds(200)) Time = TimeSpan.FromMilliseconds(200);

                dAnimate.From = dPosition;
                dAnimate.To = currentPosition;
                dAnimate.Duration = Time;

                SelectElementsToAnimate(dAnimate, tt);
                dPosition = currentPosition;
                // A fresh buffer reports zero momentum until two new samples are written, so a
                // stale drag cannot start another flick.
                mouseBuffer = new CircularBuffer(iMouseBuffer, MaxMomentum);
            }
            else if (!bFixing && (dPosition > 0 || dPosition < Right))
            {
                bFixing = true;
                dAnimate_CompletedTooFar(null, null);
            }
        }

        /// <summary>
        /// Used both as an animation Completed handler and as a direct call, and it reads neither
        /// argument. It animates the offset back to 0 or to Right over 300 ms, and
        /// dAnimate_CompletedFixing clears bFixing when that finishes. If the offset is already
        /// within range, it starts nothing and leaves bFixing as it is.
        /// </summary>
        void dAnimate_CompletedTooFar(object sender, EventArgs e)
        {
            var tt = new TranslateTransform();
            var dAnimate = new DoubleAnimation();

            if (dPosition > 0)
            {
                dAnimate.From = dPosition;
                dAnimate.To = 0;
                dAnimate.Duration = TimeSpan.FromMilliseconds(300);
                dAnimate.DecelerationRatio = 0.9;
                dAnimate.Completed += dAnimate_CompletedFixing;
                SelectElementsToAnimate(dAnimate, tt);
                dPosition = 0;
            }
            else if (0 < Right)
            {
                dAnimate.From = dPosition;
                dAnimate.To = 0;
                dAnimate.Duration = TimeSpan.FromMilliseconds(300);
                dAnimate.DecelerationRatio = 0.9;
                dAnimate.Completed += dAnimate_CompletedFixing;
                SelectElementsToAnimate(dAnimate, tt);
                dPosition = 0;
            }
            else if (dPosition < Right)
            {
                dAnimate.From = dPosition;
                dAnimate.To = Right;
                dAnimate.Duration = TimeSpan.FromMilliseconds(300);
                dAnimate.DecelerationRatio = 0.9;
                dAnimate.Completed += dAnimate_CompletedFixing;
                SelectElementsToAnimate(dAnimate, tt);
                dPosition = Right;
            }
        }

        /// <summary>
        /// Marks the end of a correction, which allows flicks and new corrections again.
        /// </summary>
        void dAnimate_CompletedFixing(object sender, EventArgs e)
        {
            bFixing = false;
        }

        /// <summary>
        /// Records the drag origin for MouseMovedAmount. The press point is only taken here when no
        /// frame press has been recorded; the frame handler that runs next may replace it.
        /// </summary>
        void MainCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lastLocation = e.GetPosition(canvas);

            if (canvasFlickItemClicked == null)
            {
                pFlickItemClickedFirst = e.GetPosition(canvas);

                bMouseEventCanceled = false;
            }
        }

        /// <summary>
        /// Negates From and To into content coordinates and orders them, then finds the items
        /// visible at either end of the move. The first index comes from the smaller position, and
        /// the last from the larger position plus the viewport. Example: slot 60, bezel 5, canvas
        /// 400, move from -100 to -220: start = 95/60 = 1, end = 620/60 = 10. Only those frames get
        /// the shared transform, so frames outside the range keep whatever transform they had
        /// before.
        /// </summary>
        private void SelectElementsToAnimate(DoubleAnimation dAnimate, TranslateTransform ttAnimate)
        {
            double from;
            double to;
            if (-dAnimate.From < -dAnimate.To && dAnimate.From != null && dAnimate.To != null)
            {
                from = -(double)dAnimate.From;
                to = -(double)dAnimate.To;
            }
            else
            {
                from = -(double)dAnimate.To;
                to = -(double)dAnimate.From;
            }
            int start, end;
            if (orientation == Orientation.Vertical)
            {
                start = (int)((from - bezeling.Y) / (itemSize.Height + spacing));
                end = (int)((to + canvas.ActualHeight) / (itemSize.Height + spacing));
            }
            else
            {
                start = (int)((from - bezeling.X) / (itemSize.Width + spacing));
                end = (int)((to + canvas.ActualWidth) / (itemSize.Width + spacing));
            }

            // The range is clipped to the list. With no items, or a range wholly outside the list,
            // nothing is animated.
            if (start < 0) start = 0;
            if (end >= flickItems.Count) end = flickItems.Count - 1;
            if (start >= flickItems.Count || end < 0) return;

            for (int i = start; i <= end; i++)
                flickItems[i].Frame.RenderTransform = ttAnimate;

            if (orientation == Orientation.Vertical)
                ttAnimate.BeginAnimation(TranslateTransform.YProperty, dAnimate);
            else
                ttAnimate.BeginAnimation(TranslateTransform.XProperty, dAnimate);
        }

        /// <summary>
        /// Runs after the canvas preview handler for the same press and records which frame was
        /// hit, so button-up selects it unless the pointer moves too far.
        /// </summary>
        void Frame_MouseDown(object sender, MouseButtonEventArgs e)
        {
            pFlickItemClickedFirst = e.GetPosition(canvas);
            canvasFlickItemClicked = (Canvas)sender;

            bMouseEventCanceled = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Places the new frame in the next slot in layout coordinates, then gives it its own
        /// transform that slides it in from one viewport length beyond the current offset to that
        /// offset over 300 ms.
        /// </summary>
        public void Add(FlowItem Item)
        {
            if (Item == null)
                throw new ArgumentNullException("Item", "FlowControl.Add(FlowItem): Parameter cannot be null.");

            Item.Frame.MouseDown += Frame_MouseDown;

            // Hooks the double-click handler, as FastAdd also does, so the tile raises
            // double-click events.
            Item.Frame.PreviewMouseDown += MainCanvas_PreviewMouseDown;

            // The index is the item's slot at insertion; placement below multiplies it by the slot
            // size.
            Item.index = flickItems.Count;
            flickItems.Add(Item);

            canvas.Children.Add(Item.Frame);

            if (orientation == Orientation.Vertical)
            {
                Canvas.SetTop(Item.Frame, Item.index * (itemSize.Height + spacing) + bezeling.Y);
                Canvas.SetLeft(Item.Frame, bezeling.X);
            }
            else
            {
                Canvas.SetTop(Item.Frame, bezeling.Y);
                Canvas.SetLeft(Item.Frame, Item.index * (itemSize.Width + spacing) + bezeling.X);
            }
            var tt = new TranslateTransform();
            var dAnimate = new DoubleAnimation();
            if (orientation == Orientation.Vertical)
                dAnimate.From = dPosition + canvas.ActualHeight;
            else
                dAnimate.From = dPosition + canvas.ActualWidth;
            dAnimate.To = dPosition;
            dAnimate.Duration = TimeSpan.FromMilliseconds(300);
            dAnimate.DecelerationRatio = 0.9;
            Item.Frame.RenderTransform = tt;
            if (orientation == Orientation.Vertical)
                tt.BeginAnimation(TranslateTransform.YProperty, dAnimate);

            else
                tt.BeginAnimation(TranslateTransform.XProperty, dAnimate);
        }

        /// <summary>
        /// Same layout as Add, but the zero-length animation only sets the frame's transform to the
        /// current offset, so it appears at once in line with the scrolled items.
        /// </summary>
        public void FastAdd(FlowItem Item)
        {
            if (Item == null)
                throw new ArgumentNullException("Item", "Flick.ADD(Item): Parameter cannot be null.");

            Item.Frame.MouseDown += Frame_MouseDown;
            Item.Frame.PreviewMouseDown += MainCanvas_PreviewMouseDown;

            Item.index = flickItems.Count;
            flickItems.Add(Item);

            canvas.Children.Add(Item.Frame);

            if (orientation == Orientation.Vertical)
            {
                Canvas.SetTop(Item.Frame, Item.index * (itemSize.Height + spacing) + bezeling.Y);
                Canvas.SetLeft(Item.Frame, bezeling.X);
            }
            else
            {
                Canvas.SetTop(Item.Frame, bezeling.Y);
                Canvas.SetLeft(Item.Frame, Item.index * (itemSize.Width + spacing) + bezeling.X);
            }
            var tt = new TranslateTransform();
            var dAnimate = new DoubleAnimation();
            dAnimate.From = dPosition;
            dAnimate.To = dPosition;
            dAnimate.Duration = TimeSpan.FromMilliseconds(0);
            dAnimate.DecelerationRatio = 0.9;
            Item.Frame.RenderTransform = tt;
            if (orientation == Orientation.Vertical)
                tt.BeginAnimation(TranslateTransform.YProperty, dAnimate);
            else
                tt.BeginAnimation(TranslateTransform.XProperty, dAnimate);
        }

        /// <summary>
        /// Initializes and starts the 'Clear' transition.
        /// </summary>
        public void Clear()
        {
            // Stops pending staggered adds first, so queued items do not reappear after the clear.
            StaggeredAnimationReset();

            if (flickItems.Count != 0)
            {
                // A copy is needed because flickItems is emptied at once, while the frames stay on
                // the canvas until the timer removes them.
                var potentialFlickItems = new List<FlowItem>(flickItems);
                var tt = new TranslateTransform();
                var dAnimate = new DoubleAnimation();
                // Moves the content back by one viewport plus one slot past the current offset,
                // accelerating, so the visible items slide off the near edge.
                if (orientation == Orientation.Vertical)
                    dAnimate.To = -canvas.ActualHeight - itemSize.Height - spacing + dPosition;
                else
                    dAnimate.To = -canvas.ActualWidth - itemSize.Width - spacing + dPosition;
                dAnimate.From = dPosition;
                dAnimate.Duration = TimeSpan.FromMilliseconds(300);
                dAnimate.AccelerationRatio = 0.9;

                // Blocks flicks and spring-backs until dtRemoveItems_Tick clears the flag, which
                // happens after the 800 ms delay and so after the 300 ms slide.
                bFixing = true;

                SelectElementsToClear(dAnimate, tt);
                flickItems.Clear();
                dPosition = 0;
                iSelected = null;

                // remove after animation
                var dtTimer = new DispatcherTimer();
                dtTimer.Interval = TimeSpan.FromMilliseconds(800);
                dtTimer.Tick += dtRemoveItems_Tick;
                dtTimer.Tag = potentialFlickItems;
                dtTimer.Start();
            }
        }

        /// <summary>
        /// Same range logic as SelectElementsToAnimate, but the last index comes from the far
        /// position alone, minus one. Example: offset -100, slot 60, bezel 5, canvas 400, moving to
        /// -560: start = 95/60 = 1, end = 560/60 - 1 = 8.
        /// </summary>
        private void SelectElementsToClear(DoubleAnimation dAnimate, TranslateTransform ttAnimate)
        {
            double from;
            double to;
            if (-dAnimate.From < -dAnimate.To && dAnimate.From != null && dAnimate.To != null)
            {
                from = -(double)dAnimate.From;
                to = -(double)dAnimate.To;
            }
            else
            {
                from = -(double)dAnimate.To;
                to = -(double)dAnimate.From;
            }

            int start, end;
            if (orientation == Orientation.Vertical)
            {
                start = (int)((from - bezeling.Y) / (itemSize.Height + spacing));
                end = (int)(to / (itemSize.Height + spacing)) - 1;
            }
            else
            {
                start = (int)((from - bezeling.X) / (itemSize.Width + spacing));
                end = (int)(to / (itemSize.Width + spacing)) - 1;
            }

            if (start < 0) start = 0;
            if (end >= flickItems.Count) end = flickItems.Count - 1;
            if (start >= flickItems.Count || end < 0) return;

            for (int i = start; i <= end; i++)
                flickItems[i].Frame.RenderTransform = ttAnimate;

            if (orientation == Orientation.Vertical)
                ttAnimate.BeginAnimation(TranslateTransform.YProperty, dAnimate);
            else
                ttAnimate.BeginAnimation(TranslateTransform.XProperty, dAnimate);
        }

        /// <summary>
        /// Very quickly uninitializes the Flowcontrol.  To do this it atomatically fades out the items, then removes them.
        /// </summary>
        public void FastClear()
        {
            // Offset and staggered state are reset before the fade. Each frame's opacity fades 1
            // to 0 over 300 ms, and the timer removes the frames after 400 ms.
            StaggeredAnimationReset();
            dPosition = 0;

            var potentialFlickItems = new List<FlowItem>(flickItems);
            DoubleAnimation doubleAnimate;
            foreach (FlowItem item in potentialFlickItems)
            {
                doubleAnimate = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(300));
                item.Frame.BeginAnimation(UIElement.OpacityProperty, doubleAnimate);
            }
            flickItems.Clear();

            var dtTimer = new DispatcherTimer();
            dtTimer.Interval = TimeSpan.FromMilliseconds(400);
            dtTimer.Tick += dtRemoveItems_Tick;
            dtTimer.Tag = potentialFlickItems;
            dtTimer.Start();
        }

        /// <summary>
        /// Both clear methods use this as a one-shot tick. It stops its timer first, because a
        /// DispatcherTimer repeats, then takes the frames off the canvas and ends the blocking that
        /// Clear set.
        /// </summary>
        void dtRemoveItems_Tick(object sender, EventArgs e)
        {
            var potentialItems = (List<FlowItem>)((DispatcherTimer)sender).Tag;
            ((DispatcherTimer)sender).Stop();

            foreach (FlowItem item in potentialItems)
            {
                canvas.Children.Remove(item.Frame);
            }
            potentialItems.Clear();
            bFixing = false;
        }

        void dAnimate_CompletedClear(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Out-of-range indexes are ignored. The removal path depends on IsOnScreen. Later items
        /// are always moved back one slot in layout coordinates; only on-screen and above-view
        /// removals also reset their transform, in ways that hide or keep that jump.
        /// </summary>
        public void RemoveAt(int Index)
        {
            if (Index >= 0 && Index < flickItems.Count)
            {
                iSelected = null;
                if (IsOnScreen(Index) == 0)
                {
                    // The frame stays on the canvas while it fades and is queued so
                    // dAnimateFade_Completed can remove it; the list entry is removed at once
                    // below.
                    itemsToRemove.Enqueue(flickItems[Index]);
                    // Fade animation for deleted item
                    var sb = new Storyboard();
                    var tt = new TranslateTransform();
                    var dAnimate = new DoubleAnimation();

                    var fade = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(300));
                    fade.AccelerationRatio = 0.3;
                    Storyboard.SetTarget(fade, flickItems[Index].Frame);
                    Storyboard.SetTargetProperty(fade, new PropertyPath("Opacity"));
                    sb.Children.Add(fade);
                    fade.Completed += dAnimateFade_Completed;
                    sb.Begin();

                    // The later items get a shared transform that starts one slot ahead of the
                    // offset. Their layout has just moved back one slot, so they look still and
                    // then slide into the gap over 300 ms.
                    dAnimate.To = dPosition;
                    dAnimate.Duration = TimeSpan.FromMilliseconds(300);
                    if (orientation == Orientation.Vertical)
                        dAnimate.From = dPosition + itemSize.Height + spacing;
                    else
                        dAnimate.From = dPosition + itemSize.Width + spacing;
                    dAnimate.AccelerationRatio = 0.7;
                    for (int i = Index + 1; i < flickItems.Count; i++)
                    {
                        flickItems[i].Frame.RenderTransform = tt;
                        if (orientation == Orientation.Vertical)
                            Canvas.SetTop(flickItems[i].Frame,
                                          Canvas.GetTop(flickItems[i].Frame) - itemSize.Height - spacing);
                        else
                            Canvas.SetLeft(flickItems[i].Frame,
                                           Canvas.GetLeft(flickItems[i].Frame) - itemSize.Width - spacing);
                    }

                    // After the slide, the offset is checked against the new, larger Right;
                    // removing items near the end can leave the list overscrolled.
                    dAnimate.Completed += dAnimate_CompletedTooFar;

                    if (orientation == Orientation.Vertical)
                        tt.BeginAnimation(TranslateTransform.YProperty, dAnimate);
                    else
                        tt.BeginAnimation(TranslateTransform.XProperty, dAnimate);
                    flickItems.RemoveAt(Index);
                }
                else if (IsOnScreen(Index) < 0)
                {
                    var tt = new TranslateTransform();
                    var dAnimate = new DoubleAnimation();
                    for (int i = Index + 1; i < flickItems.Count; i++)
                    {
                        flickItems[i].Frame.RenderTransform = tt;
                        if (orientation == Orientation.Vertical)
                            Canvas.SetTop(flickItems[i].Frame,
                                          Canvas.GetTop(flickItems[i].Frame) - itemSize.Height - spacing);
                        else
                            Canvas.SetLeft(flickItems[i].Frame,
                                           Canvas.GetLeft(flickItems[i].Frame) - itemSize.Width - spacing);
                    }
                    // An item above the view: the later items move back one slot in layout, and
                    // the offset grows by one slot to cancel that out, so nothing visible moves.
                    if (orientation == Orientation.Vertical)
                        dPosition += itemSize.Height + spacing;
                    else
                        dPosition += itemSize.Width + spacing;
                    dAnimate.From = dPosition;
                    dAnimate.To = dPosition;
                    dAnimate.Duration = TimeSpan.FromMilliseconds(0);
                    if (orientation == Orientation.Vertical)
                        tt.BeginAnimation(TranslateTransform.YProperty, dAnimate);
                    else
                        tt.BeginAnimation(TranslateTransform.XProperty, dAnimate);
                    canvas.Children.Remove(flickItems[Index].Frame);
                    flickItems.RemoveAt(Index);
                    // The shorter list may now be overscrolled, so the correction check runs right
                    // away.
                    dAnimate_CompletedTooFar(1, new EventArgs());
                }
                else
                {
                    // An item below the view: only layout positions shift, since none of those
                    // frames are visible, and its frame is dropped at once.
                    for (int i = Index + 1; i < flickItems.Count; i++)
                    {
                        if (orientation == Orientation.Vertical)
                            Canvas.SetTop(flickItems[i].Frame,
                                          Canvas.GetTop(flickItems[i].Frame) - itemSize.Height - spacing);
                        else
                            Canvas.SetLeft(flickItems[i].Frame,
                                           Canvas.GetLeft(flickItems[i].Frame) - itemSize.Width - spacing);
                    }
                    canvas.Children.Remove(flickItems[Index].Frame);
                    flickItems.RemoveAt(Index);
                }
            }
        }

        /// <summary>
        /// Returns the first matching item, or null if there is none.
        /// </summary>
        public FlowItem Find(Predicate<FlowItem> match)
        {
            return flickItems.Find(match);
        }

        /// <summary>
        /// Items not in the list are ignored.
        /// </summary>
        public void Remove(FlowItem Item)
        {
            int index = flickItems.IndexOf(Item);
            if (index < 0)
            {
                return;
            }
            RemoveAt(index);
        }

        /// <summary>
        /// Removes the oldest queued frame. Every fade lasts 300 ms, so fades finish in the order
        /// they started and each one matches its queued item.
        /// </summary>
        void dAnimateFade_Completed(object sender, EventArgs e)
        {
            if (itemsToRemove.Count > 0)
            {
                FlowItem item = itemsToRemove.Dequeue();
                canvas.Children.Remove(item.Frame);
            }
        }

        /// <summary>
        /// Returns the Item vertical offset from the top of canvas area.
        /// Returns 0 if the Item is in view
        /// Returns -1 or smaller if the Item is above the view and
        /// Returns 1 or bigger if the Item is below the view.
        /// </summary>
        /// <remarks>
        /// Sighting if the Item relative to View.
        /// </remarks>
        /// <param name="Index">Index of the Item to test</param>
        private int IsOnScreen(int Index)
        {
            // Builds the visible range the same way as SelectElementsToAnimate, moving from the
            // current offset to one slot further. The start++ below leaves out the first, partly
            // hidden item. Example: offset -130, slot 60, bezel 5, canvas 400: min 70 and max 130,
            // so start = 65/60 + 1 = 2 and end = 530/60 = 8.
            double myTop = dPosition;
            double myBottom;
            if (orientation == Orientation.Vertical)
                myBottom = dPosition + itemSize.Height + spacing;
            else
                myBottom = dPosition + itemSize.Width + spacing;

            double min;
            double max;
            if (-myBottom < -myTop)
            {
                min = -myBottom;
                max = -myTop;
            }
            else
            {
                min = -myTop;
                max = -myBottom;
            }

            int start;
            int end;
            if (orientation == Orientation.Vertical)
            {
                start = (int)((min - bezeling.Y) / (itemSize.Height + spacing));
                end = (int)((max + canvas.ActualHeight) / (itemSize.Height + spacing));
            }
            else
            {
                start = (int)((min - bezeling.X) / (itemSize.Width + spacing));
                end = (int)((max + canvas.ActualWidth) / (itemSize.Width + spacing));
            }

            start++;
            if (start < 0) start = 0;
            // With an empty list, end becomes -1, so every index counts as below the view.
            if (end >= flickItems.Count) end = flickItems.Count - 1;

            if (Index <= end && Index >= start)
            {
                return 0;
            }
            else if (Index > end)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Creates the 100 ms timer on first use, then queues the item and makes sure the timer is
        /// running. Each tick adds one queued item with the slide-in of Add.
        /// </summary>
        public void AddStaggered(FlowItem flowItem)
        {
            if (dtTimerStaggered == null)
            {
                dtTimerStaggered = new DispatcherTimer();
                dtTimerStaggered.Tick += dtTimerStaggered_Tick;
                dtTimerStaggered.Interval = TimeSpan.FromMilliseconds(100);
            }
            flowItemsStaggered.Enqueue(flowItem);
            if (!dtTimerStaggered.IsEnabled) dtTimerStaggered.IsEnabled = true;
        }

        void dtTimerStaggered_Tick(object sender, EventArgs e)
        {
            // Ticks are counted since the last StaggeredAnimationReset, not per batch. Ticks 1 to
            // 30 add one item each. On tick 31 every remaining item is added with FastAdd.
            // Example: with 50 queued, 30 slide in over about 3 s and 20 appear together.
            iflowItemsStaggered++;
            if (iflowItemsStaggered > 30)
            {
                while (flowItemsStaggered.Count > 0)
                {
                    FastAdd(flowItemsStaggered.Dequeue());
                }
                ((DispatcherTimer)sender).Stop();
            }
            else if (flowItemsStaggered.Count > 0)
                Add(flowItemsStaggered.Dequeue());
            else
                ((DispatcherTimer)sender).Stop();
        }

        /// <summary>
        /// Stops the timer, discards queued items that were never added, and restarts the tick
        /// count, so the next staggered batch animates again.
        /// </summary>
        public void StaggeredAnimationReset()
        {
            if (dtTimerStaggered != null)
                dtTimerStaggered.Stop();
            flowItemsStaggered.Clear();
            flowItemsStaggered = new Queue<FlowItem>();
            iflowItemsStaggered = 0;
        }

        /// <summary>
        /// Fades the frame's opacity from 1 to 0.5 over 400 ms and back again, 800 ms in total.
        /// </summary>
        public void BlinkItem(FlowItem item)
        {
            var dAnimate = new DoubleAnimation(1, 0.5, TimeSpan.FromMilliseconds(400));
            dAnimate.AutoReverse = true;
            item.Frame.BeginAnimation(UIElement.OpacityProperty, dAnimate);
        }

        #endregion

        #region Circular Buffer

        /// <summary>
        /// A mutable struct held in a non-readonly field, so calls through mouseBuffer change the
        /// field itself. The buffer keeps the last size points: n is the next slot to write, and w
        /// counts writes, capped at size.
        /// </summary>
        struct CircularBuffer
        {
            private int n;
            public int w;
            private int size;
            private double max;
            private Point[] points;

            public CircularBuffer(int BufferSize, double MaxMomentum)
            {
                n = 0;
                w = 0;
                size = BufferSize;
                points = new Point[BufferSize];
                max = MaxMomentum;
            }

            public void Write(Point point)
            {
                points[n] = point;
                if (++w > size)
                    w = size;
                if (++n >= size)
                    n = 0;
            }

            /// <summary>
            /// Returns zero until the buffer is full. It starts one slot past n and walks size
            /// slots, summing each point minus the next, so n ends where it began. With size 2 the
            /// result is the newest point minus the older one; for example, (100,300) then
            /// (100,260) gives (0,-40). Each axis is then clamped to plus or minus max.
            /// </summary>
            public Point GetMomentum()
            {
                if (w < size) return new Point(0, 0);

                double totalX = 0;
                double totalY = 0;
                double difX;
                double difY;
                // get first point
                if (++n >= size)
                    n = 0;
                difX = points[n].X;
                difY = points[n].Y;

                // read n - size; first point was read previously
                for (int i = 0; i < size - 1; i++)
                {
                    if (++n >= size)
                        n = 0;

                    difX = difX - points[n].X;
                    difY = difY - points[n].Y;
                    totalX += difX;
                    totalY += difY;

                    // new comparison
                    difX = points[n].X;
                    difY = points[n].Y;
                }

                if (totalX > max)
                    totalX = max;
                if (totalY > max)
                    totalY = max;
                if (totalX < -max)
                    totalX = -max;
                if (totalY < -max)
                    totalY = -max;

                return new Point(totalX, totalY);
            }

        }

        #endregion

        /// <summary>
        /// Re-applies the current offset to the frames visible at the new size, then chains the
        /// range check, because Right depends on the canvas size and a resize can leave the offset
        /// out of range.
        /// </summary>
        void MainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DoubleAnimation dAnimate = new DoubleAnimation(dPosition, dPosition, TimeSpan.FromMilliseconds(0));
            var tt = new TranslateTransform();
            dAnimate.Completed += dAnimate_CompletedTooFar;
            // straighten animated elements
            SelectElementsToAnimate(dAnimate, tt);
        }

        /// <summary>
        /// Always returns true, so every selection change is accepted. When the new item differs
        /// from the current one by Frame, or either is null, the new item's rectSelected background
        /// fades in to a blue with alpha 40 over 100 ms, and the previous one fades back to
        /// transparent. Selecting the same item again does nothing.
        /// </summary>
        private bool ChangeSelected_Default(FlowItem NewItem)
        {
            if (iSelected == null || NewItem == null || NewItem.Frame != iSelected.Frame) // new item
            {
                var rectSelectedBrush = new SolidColorBrush();
                var rectSelectedAnimate = new ColorAnimation(Color.FromArgb(0, 0, 0, 255), Color.FromArgb(40, 0, 0, 255), TimeSpan.FromMilliseconds(MaxMomentum));

                var NewrectSelectedBrush = new SolidColorBrush();
                var NewrectSelectedAnimate = new ColorAnimation(Color.FromArgb(40, 0, 0, 255), Color.FromArgb(0, 0, 0, 255), TimeSpan.FromMilliseconds(MaxMomentum));
                if (NewItem != null)
                {
                    NewItem.rectSelected.Background = rectSelectedBrush;
                    rectSelectedBrush.BeginAnimation(SolidColorBrush.ColorProperty, rectSelectedAnimate);
                }
                if (iSelected != null)
                {
                    iSelected.rectSelected.Background = NewrectSelectedBrush;
                    NewrectSelectedBrush.BeginAnimation(SolidColorBrush.ColorProperty, NewrectSelectedAnimate);
                }
            }
            return true;
        }

        /// <summary>
        /// Set once the pointer has moved more than 20 px from the press; while set, button-up
        /// selects nothing.
        /// </summary>
        private bool bMouseEventCanceled;
        /// <summary>
        /// The canvas point where the current press began, or (-1, -1) when there is none.
        /// </summary>
        private Point pFlickItemClickedFirst;
        /// <summary>
        /// The item frame under the current press, or null when the press landed on empty canvas.
        /// </summary>
        private Canvas canvasFlickItemClicked;
        private Orientation orientation;
        private Canvas canvas;
        private List<FlowItem> flickItems;
        private CircularBuffer mouseBuffer;
        private int iMouseBuffer;
        private DateTime lastUpdate;
        private Point lastLocation;
        /// <summary>
        /// The scroll offset along the main axis. It is 0 at the start and negative as the content
        /// moves back; it lies between Right and 0 except during overscroll.
        /// </summary>
        private double dPosition;
        /// <summary>
        /// Layout values: frames are placed from these when they are added, and all index and range
        /// arithmetic uses them.
        /// </summary>
        internal Size itemSize;
        internal Point bezeling;
        internal double spacing;
        /// <summary>
        /// True while a spring-back or clear is running; it suppresses flicks and new corrections
        /// until it is reset.
        /// </summary>
        private bool bFixing;
        /// <summary>
        /// Frames that are fading out after RemoveAt, removed in order as their fades complete.
        /// </summary>
        private Queue<FlowItem> itemsToRemove;

        /// <summary>
        /// Optional callbacks; each is checked for null before it is called.
        /// </summary>
        public OnItemDoubleClickedEvent OnItemDoubleClickedEvent_Handle;
        public OnItemSingleClickedEvent OnItemSingleClickedEvent_Handle;
        /// <summary>
        /// Decides whether a new selection is accepted. If it is null, Selected can never change.
        /// </summary>
        public ChangeSelectedEvent OnChangeSelected;

        /// <summary>
        /// Created by the first AddStaggered. MainCanvas_MouseMove also reads it to ignore drags
        /// while it runs.
        /// </summary>
        private DispatcherTimer dtTimerStaggered;
        private Queue<FlowItem> flowItemsStaggered = new Queue<FlowItem>();
        /// <summary>
        /// Tick count since the last reset; after 30 ticks, queued items are added all at once.
        /// </summary>
        private int iflowItemsStaggered = 0;
    }
}
