/*
 * Shows the storyboard templates of the current animated control as rows in stackPanelAnimations,
 * and rebuilds them whenever CurrentItem is set or that control raises AnimationListChanged. Rows
 * built here keep their StoryboardTemplate in Tag, which the edit handler reads back. Clicking a
 * row leaves it as the only selected one, and clicking empty panel space clears the selection. The
 * edit button opens one EditAnimation window per template and refocuses a window that is already
 * open. BeginPreview and EndPreview raise bubbling routed events for ancestors to handle.
 */
using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.Panes.Animation;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.Panes
{
    /// <summary>
    /// Interaction logic for AnimationPane.xaml
    /// </summary>
    public partial class AnimationPane : UserControl
    {
        public IPvAnimatedUserControl CurrentItem
        {
            get { return _CurrentItem; }
            // The old control is unhooked before the swap so it can no longer trigger refreshes of
            // this pane. The list is then rebuilt, which leaves it empty when the value is null.
            set
            {
                if (_CurrentItem != null)
                {
                    _CurrentItem.AnimationListChanged -= new RoutedEventHandler(CurrentItem_AnimationListChanged);
                }

                _CurrentItem = value;

                if (_CurrentItem != null)
                {
                    _CurrentItem.AnimationListChanged += new RoutedEventHandler(CurrentItem_AnimationListChanged);
                }
                UpdateAnimationList();
            }
        }
        private IPvAnimatedUserControl _CurrentItem;

        public MainWindow MyParent { get; protected set; }

        public AnimationPane(MainWindow MyParent)
        {
            InitializeComponent();
            this.MyParent = MyParent;
        }

        #region Populate Animation List
        /// <summary>
        /// Rebuilds every row from scratch rather than patching existing rows, so any selection is
        /// lost on each refresh.
        /// </summary>
        void UpdateAnimationList()
        {
            ClearAnimationItems();
            if (CurrentItem != null)
            {
                foreach (StoryboardTemplate ST in CurrentItem.GetStoryboardTemplates())
                {
                    Timeline animation = ST.MyStoryboard;

                    // Create title for animation startup
                    string beginString = "0 sec";
                    // Values of one second or more are shown in seconds with two decimals, and
                    // shorter ones in whole milliseconds. For example, 1500 ms gives "1.50 sec"
                    // and 250 ms gives "250 ms".
                    if (animation.BeginTime.Value.TotalMilliseconds >= 1000)
                    {
                        beginString = Math.Round(animation.BeginTime.Value.TotalMilliseconds / 1000d, 2).ToString("0.00") + " sec";
                    }
                    else
                    {
                        beginString = animation.BeginTime.Value.TotalMilliseconds.ToString() + " ms";
                    }
                    
                    // Create title for animation runtime
                    string durationString = "0 sec";
                    // Uses the same formatting rule for the baked duration: 2500 ms gives "2.50
                    // sec" and 999 ms gives "999 ms".
                    if (ST.BakedDuration.TotalMilliseconds >= 1000)
                    {
                        durationString = Math.Round(ST.BakedDuration.TotalMilliseconds / 1000d, 2).ToString("0.00") + " sec";
                    }
                    else
                    {
                        durationString = ST.BakedDuration.TotalMilliseconds.ToString() + " ms";
                    }

                    // Add a new list item for this animation
                    ListBoxAnimationItem item = new ListBoxAnimationItem()
                    {
                        Title = ST.Title,
                        AnimationEnabled = ST.IsEnabled,
                        ToolTip = ST.Description,
                        BeginText = beginString,
                        DurationText = durationString,
                        Tag = ST
                    };
                    // Templates that are not editable get a disabled checkbox, so their enabled
                    // state can't be toggled from the row.
                    item.metroCheck1.IsEnabled = ST.IsEditable;
                    // New rows must match the current advanced-options toggle. The fast variant is
                    // used at build time, while the toggle handler calls the normal show and hide
                    // methods on rows that already exist.
                    if (metroCheckAdvancedOptions.IsChecked.Value)
                    {
                        item.ShowAdvanceSettingsFast();
                    }
                    AddAnimationItem(item);
                }
            }
        }

        /// <summary>
        /// Stripe colour depends on the child count right after the add. The first row (count 1)
        /// gets the lighter 250 grey and the second gets 235. It is set once here and not
        /// recomputed later.
        /// </summary>
        public void AddAnimationItem(ListBoxAnimationItem animationItem)
        {
            animationItem.MouseUp += AnimationItem_MouseUp;
            stackPanelAnimations.Children.Add(animationItem);
            if (stackPanelAnimations.Children.Count % 2 == 0)
            {
                animationItem.Background = new SolidColorBrush(Color.FromArgb(255, 235, 235, 235));
            }
            else
            {
                animationItem.Background = new SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
            }
        }

        public void RemoveAnimationItem(ListBoxAnimationItem animationItem)
        {
            animationItem.MouseUp -= AnimationItem_MouseUp;
            stackPanelAnimations.Children.Remove(animationItem);
        }

        /// <summary>
        /// Handlers are detached before clearing so removed rows no longer call back into this
        /// pane. The loop casts every child, so the panel must hold only ListBoxAnimationItem
        /// instances.
        /// </summary>
        public void ClearAnimationItems()
        {
            foreach (ListBoxAnimationItem item in stackPanelAnimations.Children)
            {
                item.MouseUp -= AnimationItem_MouseUp;
            }
            stackPanelAnimations.Children.Clear();
        }
        #endregion


        private void CurrentItem_AnimationListChanged(object sender, RoutedEventArgs e)
        {
            UpdateAnimationList();
        }

        #region Select And Deselect List Items On Mouse Up
        /// <summary>
        /// Marking the row as handled stops the event bubbling to stackPanelAnimations_MouseUp,
        /// which would otherwise deselect it straight away.
        /// </summary>
        void AnimationItem_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (ListBoxAnimationItem item in stackPanelAnimations.Children)
            {
                item.Selected = false;
            }
            (sender as ListBoxAnimationItem).Selected = true;
            e.Handled = true;
        }

        /// <summary>
        /// Reached only for clicks that no row handled, such as empty space, so it clears the
        /// selection.
        /// </summary>
        private void stackPanelAnimations_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (ListBoxAnimationItem item in stackPanelAnimations.Children)
            {
                item.Selected = false;
            }
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Applies the toggle to rows that already exist, while rows created later read the
        /// checkbox in UpdateAnimationList.
        /// </summary>
        private void metroCheckAdvancedOptions_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (metroCheckAdvancedOptions.IsChecked.Value)
            {
                foreach (ListBoxAnimationItem item in stackPanelAnimations.Children)
                {
                    item.ShowAdvanceSettings();
                }
            }
            else
            {
                foreach (ListBoxAnimationItem item in stackPanelAnimations.Children)
                {
                    item.HideAdvanceSettings();
                }
            }
        }

        #region Events
        /// <summary>
        /// Bubbling routing lets an ancestor element subscribe through OnBeginPreview without
        /// holding a reference to this pane.
        /// </summary>
        private static readonly RoutedEvent BeginPreviewEvent = EventManager.RegisterRoutedEvent("OnBeginPreview", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnimationPane));
        public event RoutedEventHandler OnBeginPreview
        {
            add { AddHandler(BeginPreviewEvent, value); }
            remove { RemoveHandler(BeginPreviewEvent, value); }
        }
        public void BeginPreview()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AnimationPane.BeginPreviewEvent);
            RaiseEvent(newEventArgs);
        }

        private static readonly RoutedEvent EndPreviewEvent = EventManager.RegisterRoutedEvent("OnEndPreview", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnimationPane));
        public event RoutedEventHandler OnEndPreview
        {
            add { AddHandler(EndPreviewEvent, value); }
            remove { RemoveHandler(EndPreviewEvent, value); }
        }
        public void EndPreview()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AnimationPane.EndPreviewEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        /// <summary>
        /// Holds the editor windows that are open, so a template never gets a second window while
        /// its first one is still open.
        /// </summary>
        List<EditAnimation> EditWindows = new List<EditAnimation>();

        /// <summary>
        /// Every row is scanned, so each selected editable template gets its own window, and
        /// templates are matched to open windows with ==.
        /// </summary>
        private void borderMetroButtonEdit_OnClick(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < stackPanelAnimations.Children.Count; i++) 
            {
                ListBoxAnimationItem item = stackPanelAnimations.Children[i] as ListBoxAnimationItem;
                StoryboardTemplate template = item.Tag as StoryboardTemplate;
                if (item.Selected && template.IsEditable)
                {
                    EditAnimation window = EditWindows.Find(win => win.MyStoryboardTemplate == template);
                    if (window != null)
                    {
                        window.Focus();
                    }
                    else
                    {
                        window = new EditAnimation(template);
                        EditWindows.Add(window);
                        window.Closed += window_Closed;
                        window.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Dropping the closed window lets the next edit of that template create a new one.
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            EditAnimation window = sender as EditAnimation;
            EditWindows.Remove(window);
        }
    }
}
