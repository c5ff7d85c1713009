/*
 * Runs the editor's main window: it hosts the designer, timeline, properties and toolbox panes,
 * builds the classic menus in code, wires the ribbon to whatever design item is selected, and
 * tracks unsaved changes through a save manager. Construction always goes through MainWindow_Init,
 * which loads the XAML, creates the save manager, builds the menus and only then creates the
 * panes, because the pane event handlers write to those menu fields. On the first Loaded event the
 * ribbon handlers are attached, the left and right panes are collapsed, OnFirstLoad is raised and
 * the screen DPI is captured for positioning popup menus. Side and bottom panes collapse and
 * expand by animating double dependency properties whose change callbacks copy the value into the
 * root grid's column and row sizes. Ribbon handlers are detached while selection changes are
 * pushed into ribbon controls, so those programmatic updates do not write back into the newly
 * selected item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

using MessageEditor_WPF.Rendering;
using MessageEditor_WPF.Ribbon.Controls;
using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.DesignItems.Properties.PvFontHelpers;
using MessageEditor_WPF.DesignItems.Helpers;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.DesignItems.Properties;

using MessageEditor_WPF.Utilities;
using MessageEditor_WPF.FrameManager;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using GUIElements;
using ContextMenus = MessageEditor_WPF.Ribbon.ContextMenus;

namespace MessageEditor_WPF
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The code version
        /// </summary>
        public static double FILE_VERSION = 0.5;

        /// <summary>
        /// If this is set to true, asserts are active.
        /// This variable is passed to rendering DLLs
        /// </summary>
        public static bool DEBUG = false;

        /// <summary>
        /// URL for specifying feedback
        /// </summary>
        public static string URL_REPORT_FEEDBACK = "https://docs.google.com/a/signsupport.example/spreadsheet/viewform?formkey=YOUR_REPORT_FORM_KEY";

        /// <summary>
        /// The release version created in the UPDATE_VERSIONS batch file
        /// </summary>
        public static string RELEASE_VERSION;

        /// <summary>
        /// The Bug release version. This is only set for bug fixes and will be null most of the time
        /// </summary>
        public static string BUG_RELEASE_VERSION;

        /// <summary>
        /// The result of the AVI file check, null if AVI files work
        /// </summary>
        public static Exception AVIFILE_CHECK_EXCEPTION;

        /// <summary>
        /// This is the EULA that is pulled from the embedded resources
        /// </summary>
        public static string EULA
        {
            // Nothing is cached: each read reopens the manifest resource stream and reads the
            // whole text again, so callers that need it repeatedly should keep the returned
            // string.
            get
            {
                // The name must match the embedded resource exactly, default namespace prefix
                // included; if it does not, GetManifestResourceStream returns null and the
                // StreamReader constructor throws ArgumentNullException.
                using (Stream s = System.Reflection.Assembly.GetAssembly(typeof(MainWindow)).GetManifestResourceStream("MessageEditor_WPF.EULA.txt"))
                {
                    using (StreamReader sr = new StreamReader(s))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// True when desktop composition is not available
        /// </summary>
        public static bool IsLegacyRendering
        {
            // Any exception from the composition query is treated the same as composition being
            // off, so the property never throws and reports legacy rendering in both cases.
            get
            {
                try
                {
                    return !GlassingExtension.DwmIsCompositionEnabled();
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <remarks>
        /// This is only used for loading error messages later
        /// </remarks>
        private static readonly RoutedEvent FirstLoadEvent = EventManager.RegisterRoutedEvent(
            name: "OnFirstLoad",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(MainWindow));

        /// <summary>
        /// A double property is used because DoubleAnimation cannot animate a GridLength; the
        /// change callback converts each animated value into a pixel GridLength for column 2.
        /// </summary>
        public static readonly DependencyProperty RightColumnWidthProperty =
            DependencyProperty.Register("RightColumnWidth", typeof(double), typeof(MainWindow),
            new PropertyMetadata(RightColumnWidthChanged));

        /// <summary>
        /// Same mechanism as RightColumnWidthProperty, but drives column 0 of RootLayout, which
        /// holds the toolbox frame.
        /// </summary>
        public static readonly DependencyProperty LeftColumnWidthProperty =
            DependencyProperty.Register("LeftColumnWidth", typeof(double), typeof(MainWindow),
            new PropertyMetadata(LeftColumnWidthChanged));

        /// <summary>
        /// Same mechanism for row 2 of RootLayout, which holds the bottom frame; the callback
        /// writes RowDefinitions[2].Height.
        /// </summary>
        public static readonly DependencyProperty BottomRowHeightProperty =
            DependencyProperty.Register("BottomRowHeight", typeof(double), typeof(MainWindow),
            new PropertyMetadata(BottomRowHeightChanged));

        /// <summary>
        /// Backed by the bubbling FirstLoadEvent, which MyMainWindow_FirstLoaded raises once after
        /// the window's first Loaded; handlers added later than that are not called.
        /// </summary>
        public event RoutedEventHandler OnFirstLoad
        {
            add { AddHandler(FirstLoadEvent, value); }
            remove { RemoveHandler(FirstLoadEvent, value); }
        }
        /// <summary>
        /// The image and movie insert handlers check these folders with Directory.Exists and fall
        /// back to the common Pictures or Videos folder when one is null or missing, then store the
        /// folder of the chosen file.
        /// </summary>
        public string LastPathToImage { get; set; }
        public string LastPathToVideo { get; set; }
        public string LastPathToFile { get; set; }

        /// <summary>
        /// Set to a fresh GUID in MainWindow_Init and used as the subfolder name under
        /// MediaContentFolderPath when inserted media files are copied.
        /// </summary>
        public string MyGUID { get; set; }
        /// <summary>
        /// When true, inserted images and movies are copied into MediaContentFolderPath plus a
        /// MyGUID subfolder; MediaContentFolderPath must then be set, because the path is built by
        /// plain concatenation.
        /// </summary>
        public bool EnableMediaContent { get; set; }
        public string MediaContentFolderPath { get; set; }
        /// <summary>
        /// Set to true only at the end of MainWindow_Closing, after the save prompt has not
        /// cancelled the close and just before the designer pane is closed.
        /// </summary>
        public bool IsClosing { get; protected set; }
        /// <summary>
        /// Message size in sign pixels, already doubled when IsVirtualPixel is on; it is handed to
        /// the designer pane, new slides, new items and storyboard templates, and is the limit the
        /// insert handlers compare against before auto-fitting.
        /// </summary>
        public Size MySize { get; protected set; }
        public bool IsVirtualPixel { get; set; }
        public bool ShowFeedbackPopup { get; set; }
        /// <summary>
        /// The slider strips animate between these two widths: 16 means the pane is shown or a show
        /// is hinted on hover, 6 means hidden or a hide is hinted.
        /// </summary>
        private const double PANEL_SLIDER_MAX_WIDTH = 16.0;   // Max width of the visible slider piece
        private const double PANEL_SLIDER_MIN_WIDTH = 6.0;    // Min width of the visible slider piece

        /// <summary>
        /// Fullscreen is read back only from WindowStyle, so any other code that sets WindowStyle
        /// to None will also make this report true.
        /// </summary>
        public bool IsFullscreen
        {
            get
            {
                return ((WindowStyle == System.Windows.WindowStyle.None) ? true : false);
            }
            set
            {
                // Entering fullscreen maximizes, removes the border and disables resizing; leaving
                // restores a normal bordered, resizable window, and each branch keeps the View
                // menu check mark in step.
                if (value)
                {
                    WindowState = System.Windows.WindowState.Maximized;
                    WindowStyle = System.Windows.WindowStyle.None;
                    ResizeMode = System.Windows.ResizeMode.NoResize;

                    // The 8-pixel margin on TopmostRoot applies only in fullscreen and is reset to
                    // zero in the other branch.
                    TopmostRoot.Margin = new Thickness(8, 8, 8, 8);
                    this.itemFullscreen.IsChecked = true;
                }
                else
                {
                    WindowState = System.Windows.WindowState.Normal;
                    WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    ResizeMode = System.Windows.ResizeMode.CanResize;

                    TopmostRoot.Margin = new Thickness(0, 0, 0, 0);
                    this.itemFullscreen.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Created in MainWindow_Init before the menus and panes, because the Closing, KeyDown and
        /// save-state handlers all go through it.
        /// </summary>
        public Saving.PvSaveManager MySaveManager { get; protected set; }

        /// <remarks>
        /// SignDirectory stores the sign directory passed in from Jukebox.  If the sign directory is null,
        /// then WorkingDirectory will also be null
        /// </remarks>
        public string SignDirectory { get; set; }

        /// <remarks>
        /// Ee store the SignDirectory in the messages folder.  This is because when we save our messages,
        /// we want the FS format saved to the proper place.  This value can be null, in which case we prompt
        /// the user for the save location.  If this value is present, we will save to SignDirectory\messages
        /// without prompting
        /// </remarks>
        /// <returns>
        /// Directory path if present, null if not
        /// </returns>
        public string WorkingDirectory
        {
            // Plain string concatenation with a backslash: a SignDirectory of C:\sign yields
            // C:\sign\messages, and a null SignDirectory yields null rather than a relative path.
            get
            {
                if (SignDirectory != null)
                {
                    return SignDirectory + @"\messages";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The constructor that takes a working directory also copies this flag into the designer
        /// pane; the other constructors only set this property.
        /// </summary>
        public bool IsMonochrome { get; set; }

        /// <summary>
        /// Ordered most recent first; after RegisterNewRibbonEvents the font combobox mirrors it at
        /// rows 1 to Count, with a title row at 0, and the family selection handler reorders the
        /// list and those rows together.
        /// </summary>
        public List<string> FavoriteFontFamilies { get; private set; }

        /// <summary>
        /// This is the current DPI for the control.  This is actually constant across the app
        /// </summary>
        public Point MyDPI;

        /// <summary>
        /// A new About dialog is created for every click, so this field only holds the most recent
        /// one.
        /// </summary>
        private Dialogs.About dialogAbout;
        /// <summary>
        /// Reused while it is still loaded; once closed it is replaced, because a closed WPF window
        /// cannot be shown again.
        /// </summary>
        private Dialogs.RecentChanges dialogRecent;

        /// <summary>
        /// All four panes are created in CreatePanes and are null before MainWindow_Init reaches
        /// that call.
        /// </summary>
        internal Panes.Toolbox paneToolBox;
        internal Panes.TimeLinePane paneTimeline;
        internal Panes.PropertiesPane paneProperties;
        internal Panes.DesignerPane paneDesign;

        /// <summary>
        /// Guards MyMainWindow_FirstLoaded so the one-time ribbon wiring, pane collapse and DPI
        /// capture run only on the first Loaded event.
        /// </summary>
        private bool _IsLoaded = false;

        /// <summary>
        /// Kept as fields so the selection, clipboard and save-state handlers can enable or disable
        /// them after PopulateMenuItems has built the menus.
        /// </summary>
        MenuItem itemSave;
        MenuItem itemCut;
        MenuItem itemCopy;
        MenuItem itemPaste;
        MenuItem itemDuplicate;
        MenuItem itemDelete;
        MenuItem itemMoveUp;
        MenuItem itemMoveDown;
        MenuItem itemMoveToTop;
        MenuItem itemMoveToBottom;

        MenuItem itemShowBoundingBox;

        MenuItem itemRightPaneShowing;
        MenuItem itemLeftPaneShowing;
        MenuItem itemBottomPaneShowing;
        MenuItem itemFullscreen;

        /// <summary>
        /// Each cache holds a pane's size at the moment it was hidden, so showing restores it; the
        /// left pane starts at 300, while the others start at 0 and are raised to their minimum on
        /// the first show.
        /// </summary>
        private double _pane_right_cache;
        private double _pane_left_cache = 300.0;
        private double _pane_bottom_cache;

        /// <summary>
        /// All three flags start true to match the initial layout, but MyMainWindow_FirstLoaded
        /// sets the left and right panes to hidden on the first load.
        /// </summary>
        private bool _IsShowingLeftPane = true;
        private bool _IsShowingRightPane = true;
        private bool _IsShowingBottomPane = true;

        #region PANE CONTROL SHOW/HIDE


        /// <summary>
        /// Setting this property animates column 0 instead of toggling visibility, and the getter
        /// returns the requested state immediately, even while the animation is still running.
        /// </summary>
        public bool IsShowingLeftPane
        {
            get
            {
                return _IsShowingLeftPane;
            }
            set
            {
                // The flag is stored before any animation starts so that UpdateViewPanelMenuItems,
                // called at the end, already sees the new state.
                _IsShowingLeftPane = value;
                if (value)
                {
                    Animation_IconLeftPanel_Show();

                    gridSplitterLeft.IsEnabled = true;
                    // A pane hidden while it was narrower than 220 reopens at 220, the same value
                    // used as the column's MinWidth once it is open.
                    if (_pane_left_cache < 220.0) _pane_left_cache = 220.0;
                    // The animation always starts from 0, so showing the pane while a hide
                    // animation is still running restarts the column from zero width.
                    DoubleAnimation dAnim = new DoubleAnimation
                    {
                        DecelerationRatio = 1.0,
                        From = 0.0,
                        To = _pane_left_cache,
                        Duration = TimeSpan.FromMilliseconds(250),
                    };
                    // MinWidth is restored only after the animation completes; setting it first
                    // would clamp the column to 220 from the first frame and skip the growing part
                    // of the animation.
                    dAnim.Completed += (object sender, EventArgs e) =>
                    {
                        RootLayout.ColumnDefinitions[0].MinWidth = 220.0;
                    };

                    // Each animation tick goes through LeftColumnWidthChanged, which writes a
                    // pixel GridLength into ColumnDefinitions[0].
                    BeginAnimation(LeftColumnWidthProperty, dAnim);
                }
                else
                {
                    Animation_IconLeftPanel_Hide();

                    gridSplitterLeft.IsEnabled = false;
                    // The current pixel width is cached before collapsing so the next show can
                    // return to the width the user dragged to.
                    _pane_left_cache = RootLayout.ColumnDefinitions[0].Width.Value;
                    // MinWidth must be cleared before the animation runs, otherwise the column
                    // could not shrink below 220 to zero.
                    RootLayout.ColumnDefinitions[0].MinWidth = 0.0;
                    DoubleAnimation dAnim = new DoubleAnimation
                    {
                        DecelerationRatio = 1.0,
                        From = _pane_left_cache,
                        To = 0.0,
                        Duration = TimeSpan.FromMilliseconds(150),
                    };
                    // The finished animation keeps holding LeftColumnWidth at 0 until the next
                    // show replaces it with a new animation.
                    BeginAnimation(LeftColumnWidthProperty, dAnim);
                }
                UpdateViewPanelMenuItems();
            }
        }
        /// <summary>
        /// Mirrors IsShowingLeftPane for column 2 (the properties frame), with 280 as both the
        /// minimum reopen width and the MinWidth restored after expanding.
        /// </summary>
        public bool IsShowingRightPane
        {
            get
            {
                return _IsShowingRightPane;
            }
            set
            {
                _IsShowingRightPane = value;
                if (value)
                {
                    Animation_IconRightPanel_Show();
                    gridSplitterRight.IsEnabled = true;
                    // For example, a right pane hidden at 250 wide reopens at 280, while one
                    // hidden at 400 reopens at 400.
                    if (_pane_right_cache < 280.0) _pane_right_cache = 280.0;
                    DoubleAnimation dAnim = new DoubleAnimation
                    {
                        DecelerationRatio = 1.0,
                        From = 0.0,
                        To = _pane_right_cache,
                        Duration = TimeSpan.FromMilliseconds(250),
                    };
                    // As on the left side, MinWidth is set only after the grow animation so it
                    // cannot clamp the first frames.
                    dAnim.Completed += (object sender, EventArgs e) =>
                    {
                        RootLayout.ColumnDefinitions[2].MinWidth = 280.0;
                    };
                    BeginAnimation(RightColumnWidthProperty, dAnim);
                }
                else
                {
                    Animation_IconRightPanel_Hide();
                    gridSplitterRight.IsEnabled = false;
                    // The current width of column 2 becomes the value the next show animates back
                    // to.
                    _pane_right_cache = RootLayout.ColumnDefinitions[2].Width.Value;
                    RootLayout.ColumnDefinitions[2].MinWidth = 0.0;
                    DoubleAnimation dAnim = new DoubleAnimation
                    {
                        DecelerationRatio = 1.0,
                        From = _pane_right_cache,
                        To = 0.0,
                        Duration = TimeSpan.FromMilliseconds(150),
                    };
                    BeginAnimation(RightColumnWidthProperty, dAnim);
                }
                // Also updates the ribbon's animation list button, which UpdateViewPanelMenuItems
                // ties to the right pane's state.
                UpdateViewPanelMenuItems();
            }
        }
        /// <summary>
        /// Mirrors the other panes for row 2 (the bottom frame), with 100 as the minimum reopen
        /// height and the MinHeight restored once expanded.
        /// </summary>
        public bool IsShowingBottomPane
        {
            get
            {
                return _IsShowingBottomPane;
            }
            set
            {
                _IsShowingBottomPane = value;
                if (value)
                {
                    Animation_IconBottomPanel_Show();
                    gridSplitterBottom.IsEnabled = true;
                    if (_pane_bottom_cache < 100.0) _pane_bottom_cache = 100.0;
                    DoubleAnimation dAnim = new DoubleAnimation
                    {
                        DecelerationRatio = 1.0,
                        From = 0.0,
                        To = _pane_bottom_cache,
                        Duration = TimeSpan.FromMilliseconds(250),
                    };
                    dAnim.Completed += (object sender, EventArgs e) =>
                    {
                        // The frame's height goes back to NaN (automatic) so it follows the row
                        // size again after the grow animation has finished.
                        frameBottom.Height = double.NaN;
                        RootLayout.RowDefinitions[2].MinHeight = 100.0;
                    };
                    BeginAnimation(BottomRowHeightProperty, dAnim);
                }
                else
                {
                    Animation_IconBottomPanel_Hide();
                    gridSplitterBottom.IsEnabled = false;
                    _pane_bottom_cache = RootLayout.RowDefinitions[2].Height.Value;
                    // During collapse the frame is pinned to its current pixel height, so the
                    // shrinking row clips it instead of laying its content out again at every
                    // step.
                    frameBottom.Height = frameBottom.ActualHeight;
                    RootLayout.RowDefinitions[2].MinHeight = 0.0;
                    DoubleAnimation dAnim = new DoubleAnimation
                    {
                        DecelerationRatio = 1.0,
                        From = _pane_bottom_cache,
                        To = 0.0,
                        Duration = TimeSpan.FromMilliseconds(150),
                    };
                    BeginAnimation(BottomRowHeightProperty, dAnim);
                }
                // Keeps the Slide Manager menu check mark in step with the new bottom pane state.
                UpdateViewPanelMenuItems();
            }
        }

        /// <remarks>
        /// Animations BEGIN
        /// </remarks>
        #region  RIGHT
        private void Animation_IconRightPanel_Show()
        {
            // Only To is set, so the width animates from whatever value the slider currently has;
            // an interrupted hover animation continues smoothly instead of jumping.
            DoubleAnimation daExpand = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(200),
                To = PANEL_SLIDER_MAX_WIDTH,
                DecelerationRatio = 0.9,
            };
            borderRightSlider.BeginAnimation(FrameworkElement.WidthProperty, daExpand);
        }
        /// <summary>
        /// Contracts to PANEL_SLIDER_MIN_WIDTH, accelerating toward the end, the opposite easing of
        /// the show animation.
        /// </summary>
        private void Animation_IconRightPanel_Hide()
        {
            DoubleAnimation daContract = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(200),
                To = PANEL_SLIDER_MIN_WIDTH,
                AccelerationRatio = 0.9,
            };
            borderRightSlider.BeginAnimation(FrameworkElement.WidthProperty, daContract);
        }
        #endregion
        #region  LEFT
        /// <summary>
        /// Same as the right-side show animation, applied to borderLeftSlider.
        /// </summary>
        private void Animation_IconLeftPanel_Show()
        {
            DoubleAnimation daExpand = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(200),
                To = PANEL_SLIDER_MAX_WIDTH,
                DecelerationRatio = 0.9,
            };
            borderLeftSlider.BeginAnimation(FrameworkElement.WidthProperty, daExpand);
        }
        /// <summary>
        /// Same as the right-side hide animation, applied to borderLeftSlider.
        /// </summary>
        private void Animation_IconLeftPanel_Hide()
        {
            DoubleAnimation daContract = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(200),
                To = PANEL_SLIDER_MIN_WIDTH,
                AccelerationRatio = 0.9,
            };
            borderLeftSlider.BeginAnimation(FrameworkElement.WidthProperty, daContract);
        }
        #endregion
        #region  BOTTOM
        /// <summary>
        /// The bottom slider lies horizontally, so these animations drive Height instead of Width
        /// while reusing the same limits.
        /// </summary>
        private void Animation_IconBottomPanel_Show()
        {
            DoubleAnimation daExpand = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(200),
                To = PANEL_SLIDER_MAX_WIDTH,
                DecelerationRatio = 0.9,
            };
            borderBottomSlider.BeginAnimation(FrameworkElement.HeightProperty, daExpand);
        }
        /// <summary>
        /// Contracts the bottom slider's height to PANEL_SLIDER_MIN_WIDTH.
        /// </summary>
        private void Animation_IconBottomPanel_Hide()
        {
            DoubleAnimation daContract = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(200),
                To = PANEL_SLIDER_MIN_WIDTH,
                AccelerationRatio = 0.9,
            };
            borderBottomSlider.BeginAnimation(FrameworkElement.HeightProperty, daContract);
        }
        #endregion
        /// <remarks>
        /// Animations END
        /// </remarks>


        /// <remarks>
        /// Right Panel Methods and events BEGIN
        /// </remarks>
        private void borderRightPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering previews what a click will do: the strip shrinks over a shown pane and
            // grows over a hidden one.
            if (IsShowingRightPane)
            {
                Animation_IconRightPanel_Hide();
            }
            else
            {
                Animation_IconRightPanel_Show();
            }
        }
        private void borderRightPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the strip restores the width that matches the real pane state and clears the
            // press highlight in case the button was never released over the strip.
            if (IsShowingRightPane)
            {
                Animation_IconRightPanel_Show();
            }
            else
            {
                Animation_IconRightPanel_Hide();
            }
            borderRightPanelHighlight.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// The highlight shown here is hidden again by MouseUp or MouseLeave.
        /// </summary>
        private void borderRightPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            borderRightPanelHighlight.Visibility = System.Windows.Visibility.Visible;
        }
        private void borderRightPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The slider is animated toward the opposite state here, and the IsShowingRightPane
            // setter then starts the same animation; the second BeginAnimation replaces the first,
            // so the strip ends at the same width either way.
            if (IsShowingRightPane)
            {
                DoubleAnimation daContract = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = PANEL_SLIDER_MIN_WIDTH,
                    AccelerationRatio = 0.9,
                };
                borderRightSlider.BeginAnimation(FrameworkElement.WidthProperty, daContract);
            }
            else
            {
                DoubleAnimation daExpand = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = PANEL_SLIDER_MAX_WIDTH,
                    DecelerationRatio = 0.9,
                };
                borderRightSlider.BeginAnimation(FrameworkElement.WidthProperty, daExpand);
            }
            // Toggling the property performs the actual column animation and menu synchronisation
            // in its setter.
            IsShowingRightPane = !IsShowingRightPane;
            borderRightPanelHighlight.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <remarks>
        /// Right Panel Methods and events END
        /// </remarks>


        /// <remarks>
        /// Left Panel Methods and events BEGIN
        /// </remarks>
        private void borderLeftPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Left strip hover preview, same logic as the right strip.
            if (IsShowingLeftPane)
            {
                Animation_IconLeftPanel_Hide();
            }
            else
            {
                Animation_IconLeftPanel_Show();
            }
        }
        /// <summary>
        /// Restores the left slider to match the pane state and hides the press highlight.
        /// </summary>
        private void borderLeftPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsShowingLeftPane)
            {
                Animation_IconLeftPanel_Show();
            }
            else
            {
                Animation_IconLeftPanel_Hide();
            }
            borderLeftPanelHighlight.Visibility = System.Windows.Visibility.Hidden;
        }
        private void borderLeftPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            borderLeftPanelHighlight.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Left strip click: animates the slider to the opposite state and then toggles the pane
        /// through its property setter.
        /// </summary>
        private void borderLeftPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsShowingLeftPane)
            {
                DoubleAnimation daContract = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = PANEL_SLIDER_MIN_WIDTH,
                    AccelerationRatio = 0.9,
                };
                borderLeftSlider.BeginAnimation(FrameworkElement.WidthProperty, daContract);
            }
            else
            {
                DoubleAnimation daExpand = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = PANEL_SLIDER_MAX_WIDTH,
                    DecelerationRatio = 0.9,
                };
                borderLeftSlider.BeginAnimation(FrameworkElement.WidthProperty, daExpand);
            }
            IsShowingLeftPane = !IsShowingLeftPane;
            borderLeftPanelHighlight.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <remarks>
        /// left Panel Methods and events END
        /// </remarks>


        /// <remarks>
        /// Bottom Panel Methods and events BEGIN
        /// </remarks>
        private void borderBottomPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Bottom strip hover preview, driving the slider's height.
            if (IsShowingBottomPane)
            {
                Animation_IconBottomPanel_Hide();
            }
            else
            {
                Animation_IconBottomPanel_Show();
            }
        }
        /// <summary>
        /// Restores the bottom slider to match the pane state and hides the press highlight.
        /// </summary>
        private void borderBottomPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsShowingBottomPane)
            {
                Animation_IconBottomPanel_Show();
            }
            else
            {
                Animation_IconBottomPanel_Hide();
            }
            borderBottomPanelHighlight.Visibility = System.Windows.Visibility.Hidden;
        }
        private void borderBottomPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            borderBottomPanelHighlight.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Bottom strip click: animates the slider's height to the opposite state and then toggles
        /// the bottom pane.
        /// </summary>
        private void borderBottomPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsShowingBottomPane)
            {
                DoubleAnimation daContract = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = PANEL_SLIDER_MIN_WIDTH,
                    AccelerationRatio = 0.9,
                };
                borderBottomSlider.BeginAnimation(FrameworkElement.HeightProperty, daContract);
            }
            else
            {
                DoubleAnimation daExpand = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = PANEL_SLIDER_MAX_WIDTH,
                    DecelerationRatio = 0.9,
                };
                borderBottomSlider.BeginAnimation(FrameworkElement.HeightProperty, daExpand);
            }
            IsShowingBottomPane = !IsShowingBottomPane;
            borderBottomPanelHighlight.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <remarks>
        /// Bottom Panel Methods and events END
        /// </remarks>
        #endregion



        #region LOADING OVERLAY
        public void ShowLoadingOverlay(String Title)
        {
            // Removing any running fade with a null animation is needed because an active
            // animation would override the local Opacity of 1.0 set on the next line.
            textBlockLoadingTitle.Text = Title;
            GridLoading.BeginAnimation(OpacityProperty, null);
            GridLoading.Opacity = 1.0;
            GridLoading.Visibility = System.Windows.Visibility.Visible;
            // Forces a layout pass right away so the overlay and its title are measured and
            // arranged before the caller continues with its work.
            this.UpdateLayout();
        }

        public void HideLoadingOverlay()
        {
            // Fades out over 300 ms; the Completed handler then collapses the grid so it stops
            // taking part in layout and hit testing.
            DoubleAnimation daFade = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(300), To = 0.0 };
            daFade.Completed += daFade_Completed;
            GridLoading.BeginAnimation(OpacityProperty, daFade);
        }

        private void daFade_Completed(object sender, EventArgs e)
        {
            GridLoading.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void buttonFeedback_Click(object sender, RoutedEventArgs e)
        {
            SubmitUserFeedback();
        }
        /// <summary>
        /// Opens a fixed form address through the shell's default handler via Process.Start; it
        /// does not read URL_REPORT_FEEDBACK.
        /// </summary>
        public void SubmitUserFeedback()
        {
            Process.Start("https://docs.google.com/a/signsupport.example/spreadsheet/viewform?formkey=YOUR_FEEDBACK_FORM_KEY");
        }
        #endregion


        /// <summary>
        /// Never returns null: when no delegate has been set, a no-op delegate is returned, so the
        /// brush dialogs and effect menus can call it unconditionally.
        /// </summary>
        public EnableModelessKeyboardInteropDelegate EnableModelessKeyboardInterop
        {
            get
            {
                if (_EnableModelessKeyboardInterop == null) return new EnableModelessKeyboardInteropDelegate((Window window) => { });
                return _EnableModelessKeyboardInterop;
            }
            set
            {
                _EnableModelessKeyboardInterop = value;
            }
        }
        private EnableModelessKeyboardInteropDelegate _EnableModelessKeyboardInterop;

        /// <summary>
        /// Creates a 384x192 message with no sign directory; the favorites list is created before
        /// MainWindow_Init, which fills it with defaults because it is empty.
        /// </summary>
        public MainWindow()
        {
            FavoriteFontFamilies = new List<string>(); 

            // INITIALIZE ALL SIZEABLE CONTROLS AND DOCK CONTROL BOXES
            MainWindow_Init(384, 192);

            // SET WORKING DIRECTORY TO NULL, THIS IS FOR THE STAND-ALONE APP
            SignDirectory = null;

            IsMonochrome = false;
        }

        /// <summary>
        /// The Width and Height parameters shadow the window's own properties, so the doubling here
        /// only changes the message size passed on; a 192x96 sign with virtual pixels gives a
        /// 384x192 MySize.
        /// </summary>
        public MainWindow(int Width, int Height, bool isVirtualPixel, string version, bool IsMonochrome, List<string> FavoriteFontFamilies)
        {
            RELEASE_VERSION = version;
            // The caller's list is stored by reference and must not be null, because
            // MainWindow_Init reads its Count and may add the default fonts to it.
            this.FavoriteFontFamilies = FavoriteFontFamilies;
            IsVirtualPixel = isVirtualPixel;
            if (IsVirtualPixel)
            {
                Width = Width * 2;
                Height = Height * 2;
            }

            // INITIALIZE ALL SIZEABLE CONTROLS AND DOCK CONTROL BOXES
            MainWindow_Init(Width, Height);


            // SET WORKING DIRECTORY TO NULL, THIS IS FOR THE STAND-ALONE APP   
            SignDirectory = null;

            // SET OTHER GLOBAL VARIABLES THAT ARE PASSED
            // The parameter has the same name as the property, hence this.
            this.IsMonochrome = IsMonochrome;
        }
        /// <summary>
        /// Same as the previous constructor, but stores the caller's directory in SignDirectory
        /// (the parameter shadows the WorkingDirectory property), so WorkingDirectory becomes that
        /// directory plus \messages.
        /// </summary>
        public MainWindow(int Width, int Height, String WorkingDirectory, bool isVirtualPixel, string version, bool IsMonochrome, List<string> FavoriteFontFamilies)
        {
            RELEASE_VERSION = version;
            this.FavoriteFontFamilies = FavoriteFontFamilies;
            IsVirtualPixel = isVirtualPixel;
            if (IsVirtualPixel)
            {
                Width = Width * 2;
                Height = Height * 2;
            }

            // INITIALIZE ALL SIZEABLE CONTROLS AND DOCK CONTROL BOXES
            MainWindow_Init(Width, Height);

            // SET WORKING DIRECTORY TO THE STORED VALUE SENT FROM CALLER
            SignDirectory = WorkingDirectory;

            // SET OTHER GLOBAL VARIABLES THAT ARE PASSED
            this.IsMonochrome = IsMonochrome;
            // This constructor alone pushes the monochrome flag into the designer pane; it has to
            // come after MainWindow_Init, which creates paneDesign.
            paneDesign.IsMonochrome = IsMonochrome;
        }

        /// <summary>
        /// InitializeComponent must run first, because every later step touches named XAML elements
        /// such as RootLayout, the menus, the frames and the Ribbon.
        /// </summary>
        public void MainWindow_Init(int Width, int Height)
        {
            InitializeComponent();
            DataContext = this;

            // Make the window borderless
            System.Windows.Shell.WindowChrome chrome = new System.Windows.Shell.WindowChrome();

            //Code to manipulate WindowChrome properties    
            chrome.ResizeBorderThickness = new Thickness(6);
            // Attaching a WindowChrome with a 6-pixel resize border keeps the window resizable
            // from its edges while the window draws its own caption area.
            System.Windows.Shell.WindowChrome.SetWindowChrome(this, chrome);

            // The window starts fully transparent; MainWindow_Loaded fades it in.
            this.Opacity = 0.0;

            // INITIALIZE THE MY SAVE SYSTEM IF THEIR ARE UNSAVED PROCESS
            MySaveManager = new Saving.PvSaveManager(this);
            // A fresh window counts as saved, so closing it without edits does not prompt.
            MySaveManager.HasBeenSaved = true;
            MySaveManager.OnSaveStateChanged += new RoutedEventHandler(MySaveManager_OnSaveStateChanged);

            IsClosing = false;

            // MySize has to be set before CreatePanes, because the designer pane is created with
            // it.
            MySize = new Size(Width, Height);
            try
            {
                // If glassing throws, the window keeps running and only its title shows legacy
                // mode.
                GlassingExtension.GlassBackground(this);
            }
            catch
            {
                this.Title = "Message Editor [Legacy Mode]";
            }

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // When the caller's list is empty, six defaults are added directly to that list, so
            // the caller sees them too.
            if (FavoriteFontFamilies.Count == 0)
            {
                FavoriteFontFamilies.Add("Arial");
                FavoriteFontFamilies.Add("Calibri");
                FavoriteFontFamilies.Add("Comic Sans MS");
                FavoriteFontFamilies.Add("Impact");
                FavoriteFontFamilies.Add("Segoe UI");
                FavoriteFontFamilies.Add("Times New Roman");
            }

            // Window-level handlers; KeyDown gives the Ctrl+S shortcuts and Closing gives the
            // unsaved-changes prompt.
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            Closing += new CancelEventHandler(MainWindow_Closing);

            // Menus are built before panes because CreatePanes subscribes handlers that enable and
            // disable itemCut, itemPaste and the other menu fields.
            PopulateMenuItems();
            CreatePanes();

            // Each window gets its own GUID, so media copied from different editor sessions land
            // in separate subfolders.
            MyGUID = Guid.NewGuid().ToString();

            // This is here because it only has to be done one time per program execution
            //
            // We need to check for AVIfile validity here come what may.
            // The message editor may not have loaded any AVIFile content into the message, but
            // the user may surely add these to a loaded message (or create a new one).  Then auto-fit
            // would cause a crash that we need to preempt.
            AVIFILE_CHECK_EXCEPTION = AviFileCheck.CheckAviFileWorks();

            // Defaults for later use: a 10-second slide hold time and a pixel pitch of 20.
            DefaultSlideHoldTime = 10.0;
            SignPixelPitch = 20.0;
        }


        public double DefaultSlideHoldTime { get; set; }

        public double SignPixelPitch { get; set; }

        public bool IsAutoZoomEnabled { get; set; }
        public bool IsPixelPerfectShaderEnabled { get; set; }

        /// <summary>
        /// Prompts only when the save manager reports unsaved changes; a saved window goes straight
        /// to the closing steps.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!MySaveManager.HasBeenSaved)
            {
                MessageBoxResult result = MessageBoxResult.Cancel;

                // define a try/catch loop here because a weird Windows 8 issue in IsolatedStorageFile
                // causes a crash.  We just don't want the persistence features support no matter what happens
                // so just make sure the program exits even if the language settings are messed up
                try
                {
                    // If showing the message box throws, the handler returns without cancelling,
                    // so the window closes without saving and IsClosing and paneDesign.Close are
                    // skipped.
                    result = MessageBox.Show(this, "Save message before closing?", "Save", MessageBoxButton.YesNoCancel);
                }
                catch
                {
                    return;
                }
                if (result == MessageBoxResult.Cancel)
                {
                    // Cancelling keeps the window open and leaves IsClosing false.
                    e.Cancel = true;
                    return;
                }
                if (result == MessageBoxResult.Yes)
                {
                    // After Save the handler falls through to the same closing steps as No.
                    MySaveManager.Save();
                }
            }
            IsClosing = true;
            // The designer pane is closed last, after IsClosing is set.
            paneDesign.Close();
        }

        /// <summary>
        /// First-load setup runs before the entrance animation; both animations wait 200 ms, then
        /// the window fades in over 300 ms while sliding down 30 pixels to its final Top.
        /// </summary>
        public void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_IsLoaded) MyMainWindow_FirstLoaded();

            // Makes sure a TranslateTransform is the render transform, replacing any other
            // transform.
            if (!(this.RenderTransform is TranslateTransform))
                this.RenderTransform = new TranslateTransform();

            TranslateTransform tTrans = this.RenderTransform as TranslateTransform;
            DoubleAnimation fade = new DoubleAnimation
            {
                BeginTime = TimeSpan.FromMilliseconds(200),
                Duration = TimeSpan.FromMilliseconds(300),
                From = 0.0,
                To = 1.0,
                AccelerationRatio = 1.0,
            };
            BeginAnimation(OpacityProperty, fade);

            DoubleAnimation down = new DoubleAnimation
            {
                BeginTime = TimeSpan.FromMilliseconds(200),
                Duration = TimeSpan.FromMilliseconds(400),
                From = Top - 30,
                To = Top,
                DecelerationRatio = 1.0,
            };
            // The Top animation keeps holding its final value afterwards, so the window's
            // effective Top stays at that value until the animation is removed.
            BeginAnimation(Window.TopProperty, down);
            _IsLoaded = true;
        }

        /// <summary>
        /// RegisterNewRibbonEvents must come first so the ribbon is wired, and its font list built,
        /// before the panes are collapsed and OnFirstLoad subscribers run.
        /// </summary>
        private void MyMainWindow_FirstLoaded()
        {
            RegisterNewRibbonEvents();

            // Collapsing the left and right panes here animates them from their cached widths down
            // to zero on startup.
            this.IsShowingLeftPane = false;
            this.IsShowingRightPane = false;

            RoutedEventArgs eArgs = new RoutedEventArgs(FirstLoadEvent);
            RaiseEvent(eArgs);

            paneDesign.Focus();
            // Any committed edit on the designer or any timeline change marks the message unsaved.
            paneDesign.OnItemChangeCommitted += new RoutedEventHandler(paneDesign_OnItemChangeCommitted);
            paneTimeline.OnTimelineChanged += new RoutedEventHandler(paneTimeline_OnTimelineChanged);

            PresentationSource source = PresentationSource.FromVisual(this);

            // TransformToDevice scales device-independent units to pixels, so a factor of 1.25
            // gives 120 DPI; MyDPI is later used to place popup menus.
            double dpiX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
            double dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
            MyDPI = new Point(dpiX, dpiY);
        }
        /// <summary>
        /// Timeline edits such as adding or removing slides clear the saved state.
        /// </summary>
        private void paneTimeline_OnTimelineChanged(object sender, RoutedEventArgs e)
        {
            MySaveManager.HasBeenSaved = false;
        }
        private void paneDesign_OnItemChangeCommitted(object sender, RoutedEventArgs e)
        {
            MySaveManager.HasBeenSaved = false;
        }

        /// <summary>
        /// When maximized, the window is moved and sized to the working area of the monitor
        /// NativeMethods returns, then redrawn.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                MonitorInfo info = NativeMethods.CurrentMonitor(this, DefaultMonitor.Primary).GetMonitorInfo();
                NativeMethods.ForceWindowMove(this, info.WorkingArea, true);
                this.InvalidateVisual();
            }
        }
        #region KEYBOARD EVENTS

        /// <summary>
        /// Handled keys are marked so they do not bubble further; F11, Ctrl+N and Ctrl+O, with or
        /// without Shift, are only consumed here and start no action.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F11:
                    {
                        e.Handled = true;
                        return;
                    }
                case Key.N:
                    {
                        if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
                            {
                                e.Handled = true;
                                return;
                            }
                            e.Handled = true;
                            return;
                        }
                        e.Handled = false;
                        return;
                    }
                case Key.O:
                    {
                        if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
                            {
                                e.Handled = true;
                                return;
                            }
                            e.Handled = true;
                            return;
                        }
                        e.Handled = false;
                        return;
                    }
                case Key.S:
                    {
                        if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            // Ctrl+Shift+S always opens Save As.
                            if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
                            {
                                MySaveManager.SaveAs();
                                e.Handled = true;
                                return;
                            }
                            else
                            {
                                // Plain Ctrl+S saves in place when the manager reports it savable
                                // and falls back to Save As otherwise.
                                if (MySaveManager.IsSavable)
                                {
                                    MySaveManager.Save();
                                    e.Handled = true;
                                    return;
                                }
                                else
                                {
                                    MySaveManager.SaveAs();
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        // S without Ctrl is left unhandled so it can reach text input.
                        e.Handled = false;
                        return;
                    }
                default:
                    e.Handled = false;
                    return;
            }
        }
        #endregion

        #region BUTTON EVENTS
        /// <summary>
        /// Capturing the mouse makes the matching button-up arrive at this TextBlock even if the
        /// pointer is released outside it.
        /// </summary>
        private void text_WindowState_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            tb.CaptureMouse();
        }
        private void text_WindowState_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // The action fires only if the pointer is still over the TextBlock on release, so
            // pressing and dragging off cancels it, like a normal button.
            if (tb.IsMouseCaptured)
            {
                tb.ReleaseMouseCapture();
                if (tb.IsMouseOver)
                {
                    // The action is chosen by the XAML element name, so renaming one of these
                    // TextBlocks silently turns it into a no-op.
                    switch (tb.Name)
                    {
                        case "text_WindowState_Minimize":
                            this.WindowState = WindowState.Minimized;
                            break;
                        case "text_WindowState_Maximize":
                            this.WindowState = WindowState.Maximized;
                            break;
                        case "text_WindowState_Normalize":
                            this.WindowState = WindowState.Normal;
                            break;
                        case "text_WindowState_Close":
                            this.Close();
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// w is the shortcut column width shared by most headers; the fullscreen item uses the
        /// narrower shortWidth because its shortcut text is short.
        /// </summary>
        private void PopulateMenuItems()
        {
            double w = 108.0;

            // this is only for the default fullscreen mode
            double shortWidth = 40;

            // Debug-only entries are added before the standard items, so they appear at the top of
            // the File menu when DEBUG is true.
            if (DEBUG)
            {
                MenuItem itemSaveCurrentItem = new MenuItem();
                {
                    itemSaveCurrentItem.Header = "Save Current Item...";
                    itemSaveCurrentItem.FontFamily = PvPalette.MenuItemFontFamily;
                    itemSaveCurrentItem.FontSize = PvPalette.MenuItemFontSize;
                    itemSaveCurrentItem.Foreground = Brushes.Black;
                    itemSaveCurrentItem.ToolTip = "Non-Functional";
                    itemSaveCurrentItem.Click += new RoutedEventHandler(itemSaveCurrentItem_Click);
                }
                MenuItem itemLoadTextBlock = new MenuItem();
                {
                    itemLoadTextBlock.Header = "Load Text Block...";
                    itemLoadTextBlock.FontFamily = PvPalette.MenuItemFontFamily;
                    itemLoadTextBlock.FontSize = PvPalette.MenuItemFontSize;
                    itemLoadTextBlock.Foreground = Brushes.Black;
                    itemLoadTextBlock.ToolTip = "Non-Functional";
                    itemLoadTextBlock.Click += new RoutedEventHandler(itemLoadTextBlock_Click);
                }

                menuFile.Items.Add(itemLoadTextBlock);
                menuFile.Items.Add(itemSaveCurrentItem);
            }

            // Of the New submenu entries, only New Message has a click handler; the insert entries
            // have none.
            MenuItem IVI = new MenuItem();
            {
                IVI.Header = "New";
                IVI.FontFamily = PvPalette.MenuItemFontFamily;
                IVI.FontSize = PvPalette.MenuItemFontSize;
                IVI.Foreground = Brushes.Black;

                MenuItem itemNew = new MenuItem()
                {
                    Header = new PvHeader()
                    {
                        Title = "New Message",
                        Shortcut = "Ctrl + N",
                        ShortcutWidth = w,
                    },
                    FontFamily = PvPalette.MenuItemFontFamily,
                    FontSize = PvPalette.MenuItemFontSize,
                    Foreground = Brushes.Black,
                };
                itemNew.Click += new RoutedEventHandler(itemNewMessage_Click);

                MenuItem itemPage = new MenuItem()
                {
                    Header = new PvHeader()
                    {
                        Title = "Insert Slide",
                        Shortcut = "Ctrl + Shift + F",
                        ShortcutWidth = w,
                    },
                    FontFamily = PvPalette.MenuItemFontFamily,
                    FontSize = PvPalette.MenuItemFontSize,
                    Foreground = Brushes.Black,
                    ToolTip = "Non-Functional",
                };

                MenuItem itemText = new MenuItem()
                {
                    Header = new PvHeader()
                    {
                        Title = "Insert Text",
                        Shortcut = "Ctrl + Shift + T",
                        ShortcutWidth = w,
                    },
                    FontFamily = PvPalette.MenuItemFontFamily,
                    FontSize = PvPalette.MenuItemFontSize,
                    Foreground = Brushes.Black,
                    ToolTip = "Non-Functional",
                };

                MenuItem itemImage = new MenuItem()
                {
                    Header = new PvHeader()
                    {
                        Title = "Insert Image",
                        Shortcut = "Ctrl + Shift + I",
                        ShortcutWidth = w,
                    },
                    FontFamily = PvPalette.MenuItemFontFamily,
                    FontSize = PvPalette.MenuItemFontSize,
                    Foreground = Brushes.Black,
                    ToolTip = "Non-Functional",
                };


                IVI.Items.Add(itemNew);
                IVI.Items.Add(new Separator());
                IVI.Items.Add(itemPage);
                IVI.Items.Add(itemText);
                IVI.Items.Add(itemImage);
            }

            MenuItem itemOpen = new MenuItem();
            {
                itemOpen.Header = new PvHeader()
                {
                    Title = "Open",
                    Shortcut = "Ctrl + O",
                    ShortcutWidth = w,
                };
                itemOpen.FontFamily = PvPalette.MenuItemFontFamily;
                itemOpen.FontSize = PvPalette.MenuItemFontSize;
                itemOpen.Foreground = Brushes.Black;
                itemOpen.Click += new RoutedEventHandler(itemOpen_Click);
            }

            // Save starts disabled; its header's Foreground is set on the PvHeader itself, so
            // itemSave_IsEnabledChanged recolours the header rather than the item.
            itemSave = new MenuItem();
            {
                itemSave.Header = new PvHeader()
                {
                    Title = "Save",
                    Shortcut = "Ctrl + S",
                    ShortcutWidth = w,
                    Foreground = Brushes.Gray,
                };
                itemSave.FontFamily = PvPalette.MenuItemFontFamily;
                itemSave.FontSize = PvPalette.MenuItemFontSize;
                itemSave.Foreground = Brushes.Black;
                itemSave.Click += new RoutedEventHandler(itemSave_Click);
                itemSave.IsEnabledChanged += new DependencyPropertyChangedEventHandler(itemSave_IsEnabledChanged);
                // Disabled after the handler is attached, so the handler runs for this change.
                itemSave.IsEnabled = false;
            }

            MenuItem itemSaveAs = new MenuItem();
            {
                itemSaveAs.Header = new PvHeader()
                {
                    Title = "Save As..",
                    Shortcut = "Ctrl + Shift + S",
                    ShortcutWidth = w,
                };
                itemSaveAs.FontFamily = PvPalette.MenuItemFontFamily;
                itemSaveAs.FontSize = PvPalette.MenuItemFontSize;
                itemSaveAs.Foreground = Brushes.Black;
                itemSaveAs.Click += new RoutedEventHandler(itemSaveAs_Click);
            }

            menuFile.Items.Add(IVI);
            menuFile.Items.Add(itemOpen);
            menuFile.Items.Add(new Separator());
            menuFile.Items.Add(itemSave);
            menuFile.Items.Add(itemSaveAs);

            if (DEBUG)
            {
                MenuItem itemManifest = new MenuItem()
                {
                    Header = new PvHeader()
                    {
                        Title = "Message Manifest",
                        Shortcut = "Ctrl + Shift + D",
                        ShortcutWidth = w,
                    },
                    FontFamily = PvPalette.MenuItemFontFamily,
                    FontSize = PvPalette.MenuItemFontSize,
                    Foreground = Brushes.Black,
                    ToolTip = "Non-Functional",
                };
                menuFile.Items.Add(new Separator());
                menuFile.Items.Add(itemManifest);
            }

            if (DEBUG)
            {
                MenuItem itemImport = new MenuItem()
                {
                    Header = "Import...",
                    FontFamily = PvPalette.MenuItemFontFamily,
                    FontSize = PvPalette.MenuItemFontSize,
                    Foreground = Brushes.Black,
                    ToolTip = "Non-Functional",
                };
                MenuItem itemExport = new MenuItem()
                {
                    Header = "Export...",
                    FontFamily = PvPalette.MenuItemFontFamily,
                    FontSize = PvPalette.MenuItemFontSize,
                    Foreground = Brushes.Black,
                    ToolTip = "Non-Functional",
                };
                menuFile.Items.Add(new Separator());
                menuFile.Items.Add(itemImport);
                menuFile.Items.Add(itemExport);
            }

            MenuItem itemExit = new MenuItem() 
            {
                Header = new PvHeader()
                {
                    Title = "Exit",
                    Shortcut = "Alt + F4",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemExit.Click += new RoutedEventHandler(itemExit_Click);
            menuFile.Items.Add(new Separator());
            menuFile.Items.Add(itemExit);

            // The edit items share item_IsEnabledChanged, which greys the item's Foreground when
            // it is disabled.
            itemCut = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Cut",
                    Shortcut = "Ctrl + X",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemCut.Click += new RoutedEventHandler(itemCut_Click);
            itemCut.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemCopy = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Copy",
                    Shortcut = "Ctrl + C",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemCopy.Click += new RoutedEventHandler(itemCopy_Click);
            itemCopy.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemPaste = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Paste",
                    Shortcut = "Ctrl + V",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemPaste.Click += new RoutedEventHandler(itemPaste_Click);
            itemPaste.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemDuplicate = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Duplicate",
                    Shortcut = "Ctrl + D",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemDuplicate.Click += new RoutedEventHandler(itemDuplicate_Click);
            itemDuplicate.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemDelete = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Delete",
                    Shortcut = "Del",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemDelete.Click += new RoutedEventHandler(itemDelete_Click);
            itemDelete.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            // All edit items start disabled; selection changes enable Cut, Copy, Duplicate and
            // Delete, and clipboard changes enable Paste.
            itemCut.IsEnabled = false;
            itemCopy.IsEnabled = false;
            itemPaste.IsEnabled = false;
            itemDuplicate.IsEnabled = false;
            itemDelete.IsEnabled = false;

            menuEdit.Items.Add(itemCut);
            menuEdit.Items.Add(itemCopy);
            menuEdit.Items.Add(itemPaste);
            menuEdit.Items.Add(new Separator());
            menuEdit.Items.Add(itemDuplicate);
            menuEdit.Items.Add(itemDelete);

            // The move items start disabled and are enabled together with the edit items when the
            // designer has a selection.
            itemMoveUp = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Item Up",
                    Shortcut = "Alt + Wheel Up",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemMoveUp.Click += new RoutedEventHandler(itemMoveUp_Click);
            itemMoveUp.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemMoveDown = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Item Down",
                    Shortcut = "Alt + Wheel Down",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemMoveDown.Click += new RoutedEventHandler(itemMoveDown_Click);
            itemMoveDown.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemMoveToTop = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Item To Top",
                    Shortcut = "Alt + Page Up",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemMoveToTop.Click += new RoutedEventHandler(itemMoveToTop_Click);
            itemMoveToTop.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemMoveToBottom = new MenuItem()
            {
                Header = new PvHeader()
                {
                    Title = "Item to Bottom",
                    Shortcut = "Alt + Page Down",
                    ShortcutWidth = w,
                },
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemMoveToBottom.Click += new RoutedEventHandler(itemMoveToBottom_Click);
            itemMoveToBottom.IsEnabledChanged += new DependencyPropertyChangedEventHandler(item_IsEnabledChanged);

            itemMoveUp.IsEnabled = false;
            itemMoveDown.IsEnabled = false;
            itemMoveToTop.IsEnabled = false;
            itemMoveToBottom.IsEnabled = false;

            menuEdit.Items.Add(new Separator());
            menuEdit.Items.Add(itemMoveUp);
            menuEdit.Items.Add(itemMoveDown);
            menuEdit.Items.Add(itemMoveToTop);
            menuEdit.Items.Add(itemMoveToBottom);

            // Its check mark is not initialised here and is only set when clicked, from the
            // designer pane's new state.
            itemShowBoundingBox = new MenuItem()
            {
                Header = "Slide Bounding Box",
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemShowBoundingBox.Click += new RoutedEventHandler(itemShowBoundingBox_Click);

            menuView.Items.Add(itemShowBoundingBox);

            if (DEBUG)
            {
                MenuItem itemInsertGuideV = new MenuItem();
                itemInsertGuideV.Header = "Add Vertical Guide";
                itemInsertGuideV.Click += new RoutedEventHandler(itemInsertVerticalLine_Click);
                itemInsertGuideV.FontFamily = PvPalette.MenuItemFontFamily;
                itemInsertGuideV.FontSize = PvPalette.MenuItemFontSize;
                itemInsertGuideV.Foreground = Brushes.Black;

                MenuItem itemInsertGuideH = new MenuItem();
                itemInsertGuideH.Header = "Add Horizontal Guide";
                itemInsertGuideH.Click += new RoutedEventHandler(itemInsertHorizontalLine_Click);
                itemInsertGuideH.FontFamily = PvPalette.MenuItemFontFamily;
                itemInsertGuideH.FontSize = PvPalette.MenuItemFontSize;
                itemInsertGuideH.Foreground = Brushes.Black;

                menuView.Items.Add(itemInsertGuideV);
                menuView.Items.Add(itemInsertGuideH);
            }

            // Properties Pane and Slide Manager start checked and Toolbox does not;
            // UpdateViewPanelMenuItems rewrites all three whenever a pane is toggled, including
            // the first-load collapse.
            itemRightPaneShowing = new MenuItem()
            {
                Header = "Properties Pane",
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
                IsChecked = true,
            };
            itemRightPaneShowing.Click += new RoutedEventHandler(itemRightPaneShowing_Click);

            itemBottomPaneShowing = new MenuItem()
            {
                Header = "Slide Manager",
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
                IsChecked = true,
            };
            itemBottomPaneShowing.Click += new RoutedEventHandler(itemBottomPaneShowing_Click);

            itemLeftPaneShowing = new MenuItem()
            {
                Header = "Toolbox",
                FontFamily = PvPalette.MenuItemFontFamily,
                FontSize = PvPalette.MenuItemFontSize,
                Foreground = Brushes.Black,
            };
            itemLeftPaneShowing.Click += new RoutedEventHandler(itemLeftPaneShowing_Click);

            // Its click handler, itemPixelPerfect_Click, has an empty body.
            MenuItem itemPixelPerfectRendering = new MenuItem();
            {
                itemPixelPerfectRendering.Header = "Render Sign Pixels";
                itemPixelPerfectRendering.FontFamily = PvPalette.MenuItemFontFamily;
                itemPixelPerfectRendering.FontSize = PvPalette.MenuItemFontSize;
                itemPixelPerfectRendering.Foreground = Brushes.Black;
                itemPixelPerfectRendering.Click += new RoutedEventHandler(itemPixelPerfect_Click);
            }


            // Clicking toggles IsFullscreen, whose setter also updates this item's check mark.
            itemFullscreen = new MenuItem();
            {
                itemFullscreen.Header = new PvHeader()
                {
                    Title = "Fullscreen",
                    Shortcut = "F11",
                    ShortcutWidth = shortWidth,
                };
                itemFullscreen.FontFamily = PvPalette.MenuItemFontFamily;
                itemFullscreen.FontSize = PvPalette.MenuItemFontSize;
                itemFullscreen.Foreground = Brushes.Black;
                itemFullscreen.Click += new RoutedEventHandler(itemFullscreen_Click);
            }

            menuView.Items.Add(new Separator());
            menuView.Items.Add(itemRightPaneShowing);
            menuView.Items.Add(itemBottomPaneShowing);
            menuView.Items.Add(itemLeftPaneShowing);
            menuView.Items.Add(new Separator());
            menuView.Items.Add(itemPixelPerfectRendering);
            menuView.Items.Add(new Separator());
            menuView.Items.Add(itemFullscreen);

            // Help menu: About opens a new modal dialog each time, while Recent Changes reuses its
            // dialog while it is still loaded.
            MenuItem itemAbout = new MenuItem();
            {
                itemAbout.Header = "About Message Editor";
                itemAbout.Click += new RoutedEventHandler(itemAbout_Click);
                itemAbout.FontFamily = PvPalette.MenuItemFontFamily;
                itemAbout.FontSize = PvPalette.MenuItemFontSize;
                itemAbout.Foreground = Brushes.Black;
            }
            menuHelp.Items.Add(itemAbout);

            MenuItem itemRecent = new MenuItem();
            {
                itemRecent.Header = "Recent Changes...";
                itemRecent.Click += new RoutedEventHandler(itemRecentChanges_Click);
                itemRecent.FontFamily = PvPalette.MenuItemFontFamily;
                itemRecent.FontSize = PvPalette.MenuItemFontSize;
                itemRecent.Foreground = Brushes.Black;
            }
            menuHelp.Items.Add(itemRecent);

            // IF IN DEBUG MODE - ADD THE DEBUG MENU TO THE MAIN MENU
            if (DEBUG)
            {
                // The debug menu sits on the main menu bar, so it uses the main menu font and a
                // white foreground instead of the item styling.
                MenuItem itemDebug = new MenuItem();
                {
                    itemDebug.Header = "Debug";
                    itemDebug.Foreground = Brushes.White;
                    itemDebug.FontFamily = PvPalette.MainMenuFontFamily;
                    itemDebug.FontSize = PvPalette.MainMenuFontSize;

                    MenuItem itemBrushDemo = new MenuItem();
                    {
                        itemBrushDemo.Header = "Brush Selector...";
                        itemBrushDemo.Click += new RoutedEventHandler(itemBrushSelect_Click);
                        itemBrushDemo.Foreground = Brushes.Black;
                        itemBrushDemo.FontFamily = PvPalette.MenuItemFontFamily;
                        itemBrushDemo.FontSize = PvPalette.MenuItemFontSize;
                    }
                    itemDebug.Items.Add(itemBrushDemo);
                }
                menubar.Items.Add(itemDebug);
            }
        }

        /// <summary>
        /// Toolbox, timeline and properties panes are placed in frames; the designer pane goes
        /// straight into grid cell (row 1, column 1) of RootLayout.
        /// </summary>
        private void CreatePanes()
        {

            paneToolBox = new Panes.Toolbox();

            paneTimeline = new Panes.TimeLinePane(this);

            paneProperties = new Panes.PropertiesPane(this);

            // The designer is created with MySize and this window, and its selection and clipboard
            // events drive the classic menu items.
            paneDesign = new Panes.DesignerPane(MySize, this);
            paneDesign.OnClipboardChanged += new RoutedEventHandler(paneDesign_OnClipboardChanged);
            paneDesign.OnSelectionChange += new RoutedEventHandler(paneDesign_OnSelectionChange);

            frameLeft.Navigate(paneToolBox);
            frameBottom.Navigate(paneTimeline);
            frameRight.Navigate(paneProperties);

            Grid.SetColumn(paneDesign, 1);
            Grid.SetRow(paneDesign, 1);
            RootLayout.Children.Add(paneDesign);
        }

        #region MENU ITPEM CLICK HANDLER

        private void itemNewMessage_Click(object sender, RoutedEventArgs e)
        {
            MySaveManager.New();
        }

        private void itemOpen_Click(object sender, RoutedEventArgs e)
        {
            MySaveManager.Load();
        }

        private void itemSave_Click(object sender, RoutedEventArgs e)
        {
            MySaveManager.Save();
        }

        /// <summary>
        /// The Save menu item follows the save manager's IsSavable flag each time the save state
        /// changes.
        /// </summary>
        void MySaveManager_OnSaveStateChanged(object sender, RoutedEventArgs e)
        {
            itemSave.IsEnabled = MySaveManager.IsSavable;
        }

        private void itemSave_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The header is cast to PvHeader, so this handler requires itemSave's header to stay a
            // PvHeader.
            PvHeader header = (itemSave.Header as PvHeader);
            header.Foreground = (itemSave.IsEnabled) ? Brushes.Black : Brushes.Gray;
        }

        private void itemSaveAs_Click(object sender, RoutedEventArgs e)
        {
            MySaveManager.SaveAs();
        }

        private void itemLoadTextBlock_Click(object sender, RoutedEventArgs e)
        {

        }

        private void itemSaveCurrentItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void itemExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// With no selected item every selection-based menu item is disabled; Paste is left alone
        /// because it follows the clipboard instead.
        /// </summary>
        private void paneDesign_OnSelectionChange(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl == null)
            {
                itemCut.IsEnabled = false;
                itemCopy.IsEnabled = false;
                itemDuplicate.IsEnabled = false;
                itemDelete.IsEnabled = false;
                itemMoveUp.IsEnabled = false;
                itemMoveDown.IsEnabled = false;
                itemMoveToTop.IsEnabled = false;
                itemMoveToBottom.IsEnabled = false;
            }
            else
            {
                itemCut.IsEnabled = true;
                itemCopy.IsEnabled = true;
                itemDuplicate.IsEnabled = true;
                itemDelete.IsEnabled = true;
                itemMoveUp.IsEnabled = true;
                itemMoveDown.IsEnabled = true;
                itemMoveToTop.IsEnabled = true;
                itemMoveToBottom.IsEnabled = true;
            }
        }

        private void paneDesign_OnClipboardChanged(object sender, RoutedEventArgs e)
        {
            // Paste is enabled whenever the designer reports a non-empty clipboard, whatever is
            // selected.
            if (paneDesign.IsClipboardEmpty)
            {
                itemPaste.IsEnabled = false;
            }
            else
            {
                itemPaste.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shared by the edit and move items; it only changes the item's Foreground.
        /// </summary>
        private void item_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item.IsEnabled)
            {
                item.Foreground = Brushes.Black;
            }
            else
            {
                item.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Each edit command acts on the designer's current selection; the menu items are disabled
        /// while that selection is null.
        /// </summary>
        private void itemCut_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Cut(paneDesign.SelectedPvUserControl);
        }

        private void itemCopy_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Copy(paneDesign.SelectedPvUserControl);
        }

        private void itemPaste_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Paste();
        }

        private void itemDuplicate_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Duplicate(paneDesign.SelectedPvUserControl);
        }

        private void itemDelete_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Delete(paneDesign.SelectedPvUserControl);
        }

        private void itemMoveUp_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.MoveUp(paneDesign.SelectedPvUserControl);
        }
        private void itemMoveDown_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.MoveDown(paneDesign.SelectedPvUserControl);
        }
        private void itemMoveToTop_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.MoveToTop(paneDesign.SelectedPvUserControl);
        }
        private void itemMoveToBottom_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.MoveToBottom(paneDesign.SelectedPvUserControl);
        }

        private void itemShowBoundingBox_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the designer's flag and copies the result into the check mark, so the mark
            // reflects the designer state rather than a local toggle.
            paneDesign.IsShowingBoundingBox = !paneDesign.IsShowingBoundingBox;
            itemShowBoundingBox.IsChecked = paneDesign.IsShowingBoundingBox;
        }

        private void itemInsertVerticalLine_Click(object sender, RoutedEventArgs e)
        {

        }

        private void itemInsertHorizontalLine_Click(object sender, RoutedEventArgs e)
        {

        }

        private void itemRightPaneShowing_Click(object sender, RoutedEventArgs e)
        {
            IsShowingRightPane = !IsShowingRightPane;
        }
        private void itemBottomPaneShowing_Click(object sender, RoutedEventArgs e)
        {
            IsShowingBottomPane = !IsShowingBottomPane;
        }
        private void itemLeftPaneShowing_Click(object sender, RoutedEventArgs e)
        {
            IsShowingLeftPane = !IsShowingLeftPane;
        }

        /// <summary>
        /// Ribbon.buttonAnimationsShowList also shows the right pane state, because the animation
        /// list is shown in that pane.
        /// </summary>
        private void UpdateViewPanelMenuItems()
        {
            Ribbon.buttonAnimationsShowList.IsSelected = IsShowingRightPane;
            itemLeftPaneShowing.IsChecked = IsShowingLeftPane;
            itemBottomPaneShowing.IsChecked = IsShowingBottomPane;
            itemRightPaneShowing.IsChecked = IsShowingRightPane;
        }

        private void itemPixelPerfect_Click(object sender, RoutedEventArgs e)
        {
        }

        private void itemFullscreen_Click(object sender, RoutedEventArgs e)
        {
            IsFullscreen = !IsFullscreen;
        }

        private void itemAbout_Click(object sender, RoutedEventArgs e)
        {
            dialogAbout = new Dialogs.About();
            dialogAbout.Owner = this;
            dialogAbout.ShowDialog();
        }

        /// <summary>
        /// A closed dialog reports IsLoaded false, so this recreates it before showing it again as
        /// a modal dialog.
        /// </summary>
        private void itemRecentChanges_Click(object sender, RoutedEventArgs e)
        {
            if (dialogRecent == null || !dialogRecent.IsLoaded)
            {
                dialogRecent = new Dialogs.RecentChanges();
                dialogRecent.Owner = this;
            }
            dialogRecent.ShowDialog();
        }

        private void itemBrushSelect_Click(object sender, RoutedEventArgs e)
        {
            // Debug tool: the dialog is shown modeless with a null argument.
            Dialogs.BrushSelectionDialog it = new Dialogs.BrushSelectionDialog(null);
            it.Owner = this;
            it.Show();
        }

        #endregion

        #region FONT METHODS

        internal static string FamilyNameToFriendlyName(string familyName)
        {
            // Percent is escaped first so the %23 produced for '#' is not escaped again; for
            // example A,B#1 becomes A,,B%231.
            return familyName.Replace("%", "%25").Replace("#", "%23").Replace(",", ",,");
        }

        /// <summary>
        /// Converts each animated double into a pixel GridLength for column 2; d is cast to
        /// MainWindow without a check.
        /// </summary>
        private static void RightColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainWindow).RootLayout.ColumnDefinitions[2].Width = new GridLength((double)e.NewValue);
        }

        public double RightColumnWidth
        {
            get { return (double)GetValue(RightColumnWidthProperty); }
            set { SetValue(RightColumnWidthProperty, value); }
        }

        private static void LeftColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainWindow).RootLayout.ColumnDefinitions[0].Width = new GridLength((double)e.NewValue);
        }

        public double LeftColumnWidth
        {
            get { return (double)GetValue(LeftColumnWidthProperty); }
            set { SetValue(LeftColumnWidthProperty, value); }
        }

        private static void BottomRowHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainWindow).RootLayout.RowDefinitions[2].Height = new GridLength((double)e.NewValue);
        }

        public double BottomRowHeight
        {
            get { return (double)GetValue(BottomRowHeightProperty); }
            set { SetValue(BottomRowHeightProperty, value); }
        }
        #endregion

        #region RIBBON

        /// <summary>
        /// _registered_ribbon_events lets Register and Unregister be called in pairs without
        /// double-subscribing; _create_font_items makes the font list a one-time build.
        /// </summary>
        private bool _registered_ribbon_events = false;
        private bool _create_font_items = false;

        #region RIBBON EVENTS
        /// <summary>
        /// Subscribing twice would double every handler, hence the flag; Ribbon_SelectionChanged
        /// and the live data type handler call Unregister and then this method to silence handlers
        /// while they update ribbon controls.
        /// </summary>
        private void RegisterNewRibbonEvents()
        {
            if (!_registered_ribbon_events)
            {
                paneDesign.OnSelectionChange += new RoutedEventHandler(Ribbon_SelectionChanged);
                paneDesign.OnClipboardChanged += new RoutedEventHandler(Ribbon_ClipboardChanged);
                paneDesign.PixelPerfectPropertyChanged += new PropertyChangedCallback(Ribbon_PixelPerfectPropertyChanged);
                // The toolbar's auto-size event keeps the ribbon's auto-zoom button in step when
                // the toolbar changes state on its own.
                paneDesign.pvToolbar.OnAutoSizeStateChanged += pvToolbar_OnAutoSizeStateChanged;

                Ribbon.buttonSlidesOpen.Click += new RoutedEventHandler(buttonSlidesOpen_Click);
                Ribbon.buttonSlidesNew.Click += new RoutedEventHandler(Ribbon_buttonSlidesNew_Click);
                Ribbon.buttonSlidesRemove.Click += new RoutedEventHandler(Ribbon_buttonSlidesRemove_Click);
                Ribbon.buttonSlidesProperties.Click += new RoutedEventHandler(Ribbon_buttonSlidesProperties_Click);

                Ribbon.buttonClipboardPaste.Click += new RoutedEventHandler(Ribbon_buttonClipboardPaste_Click);
                Ribbon.buttonClipboardCopy.Click += new RoutedEventHandler(Ribbon_buttonClipboardCopy_Click);
                Ribbon.buttonClipboardCut.Click += new RoutedEventHandler(Ribbon_buttonClipboardCut_Click);

                Ribbon.comboBoxFontsFontFamily.SelectionChanged += new SelectionChangedEventHandler(Ribbon_comboBoxFontsFontFamily_SelectionChanged);
                Ribbon.comboBoxFontsFontSize.SelectionChanged += new SelectionChangedEventHandler(Ribbon_comboBoxFontsFontSize_SelectionChanged);
                // Font size input is read on KeyUp, after the key has been applied, so the
                // combobox Text already contains the typed character.
                Ribbon.comboBoxFontsFontSize.KeyUp += new KeyEventHandler(Ribbon_comboBoxFontsFontSize_KeyDown);

                Ribbon.buttonFontsFontDecorationBold.Click += new RoutedEventHandler(Ribbon_buttonFontsFontDecorationBold_Click);
                Ribbon.buttonFontsFontDecorationItalics.Click += new RoutedEventHandler(Ribbon_buttonFontsFontDecorationItalics_Click);
                Ribbon.buttonFontsFontDecorationUnderline.Click += new RoutedEventHandler(Ribbon_buttonFontsFontDecorationUnderline_Click);

                Ribbon.buttonFontsFontBackground.Click += new RoutedEventHandler(Ribbon_buttonFontsFontBackground_Click);
                Ribbon.buttonFontsFontForeground.Click += new RoutedEventHandler(Ribbon_buttonFontsFontForeground_Click);
                
                Ribbon.buttonFontsJustifyLeft.Click += new RoutedEventHandler(Ribbon_ButtonJustify_Click);
                Ribbon.buttonFontsJustifyCenter.Click += new RoutedEventHandler(Ribbon_ButtonJustify_Click);
                Ribbon.buttonFontsJustifyRight.Click += new RoutedEventHandler(Ribbon_ButtonJustify_Click);

                Ribbon.buttonFontAntiAliasing.Click += new RoutedEventHandler(Ribbon_buttonFontAntiAliasing_Click);
                Ribbon.buttonFontShadow.Click += new RoutedEventHandler(buttonFontShadow_Click);
                Ribbon.buttonFontOutline.Click += new RoutedEventHandler(buttonFontOutline_Click);

                Ribbon.AlignmentButton1.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton2.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton3.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton4.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton5.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton6.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton7.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton8.Click += new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton9.Click += new RoutedEventHandler(AlignmentButton_Click);

                Ribbon.buttonAlignmentAlignMenu.Click += new RoutedEventHandler(buttonAlignmentAlignMenu_Click);
                Ribbon.buttonAlignmentResizeMenu.Click += new RoutedEventHandler(buttonAlignmentResizeMenu_Click);

                Ribbon.buttonEditorZoomAuto.Click += new RoutedEventHandler(Ribbon_buttonEditorZoomAuto_Click);
                Ribbon.buttonEditorZoomPlus.Click += new RoutedEventHandler(Ribbon_buttonEditorZoomPlus_Click);
                Ribbon.buttonEditorZoomMinus.Click += new RoutedEventHandler(Ribbon_buttonEditorZoomMinus_Click);
                Ribbon.buttonEditorShowPixels.Click += new RoutedEventHandler(Ribbon_buttonEditorShowPixels_Click);
                Ribbon.buttonEditorBoundingBorder.Click += new RoutedEventHandler(Ribbon_buttonEditorBoundingBorder_Click);

                Ribbon.buttonInsertImage.Click += new RoutedEventHandler(Ribbon_buttonInsertImage_Click);
                Ribbon.buttonInsertLiveData.Click += new RoutedEventHandler(Ribbon_buttonInsertLiveData_Click);
                Ribbon.buttonInsertMovie.Click += new RoutedEventHandler(Ribbon_buttonInsertMovie_Click);
                Ribbon.buttonInsertText.Click += new RoutedEventHandler(Ribbon_buttonInsertText_Click);
                Ribbon.buttonInsertScrollingText.Click += new RoutedEventHandler(buttonInsertScrollingText_Click);
                Ribbon.buttonInsertSimpleText.Click += new RoutedEventHandler(buttonInsertSimpleText_Click);

                Ribbon.comboBoxLiveDataType.SelectionChanged += new SelectionChangedEventHandler(Ribbon_comboBoxLiveDataType_SelectionChanged);

                Ribbon.AnimationItemClicked += new RoutedEventHandler(Ribbon_AnimationItemClicked);
                Ribbon.buttonAnimationsShowList.Click += new RoutedEventHandler(Ribbon_buttonAnimationsShowList_Click);
                Ribbon.buttonAnimationsPreview.Click += new RoutedEventHandler(Ribbon_buttonAnimationsPreview_Click);

                Ribbon.buttonVideoPlay.Click += new RoutedEventHandler(Ribbon_buttonVideoPlay_Click);
                Ribbon.buttonVideoStop.Click += new RoutedEventHandler(Ribbon_buttonVideoStop_Click);

                // Checked and Unchecked share one handler, which reads the current IsChecked value
                // to decide the state.
                Ribbon.checkScrollingTextAutomaticDuration.Checked += new RoutedEventHandler(checkScrollingTextAutomaticDuration_Checked);
                Ribbon.checkScrollingTextAutomaticDuration.Unchecked += new RoutedEventHandler(checkScrollingTextAutomaticDuration_Checked);
                Ribbon.checkScrollingTextRepeat.Checked += new RoutedEventHandler(checkScrollingTextRepeat_Checked);
                Ribbon.checkScrollingTextRepeat.Unchecked += new RoutedEventHandler(checkScrollingTextRepeat_Checked);
                Ribbon.textBoxScrollingTextDuration.TextChanged += new TextChangedEventHandler(textBoxScrollingTextDuration_TextChanged);
                Ribbon.comboBoxScrollingTextDirection.SelectionChanged += new SelectionChangedEventHandler(comboBoxScrollingTextDirection_SelectionChanged);
                Ribbon.buttonScrollingTextEdit.Click += new RoutedEventHandler(buttonScrollingTextEdit_Click);

                _registered_ribbon_events = true;
            }

            // Builds the combobox rows once: title at 0, favorites at 1 to Count, a second title,
            // then every system font; with the six defaults, the System Fonts title sits at row 7.
            if (!_create_font_items)
            {
                Ribbon.comboBoxFontsFontFamily.Items.Add(new PvFontHelperTitle { Title = "Recently Used Fonts:" });
                foreach (var f in this.FavoriteFontFamilies)
                {
                    PvFontHelper n = new PvFontHelper()
                    {
                        Width = 300.0,
                        Height = 24.0,
                        MyFontFamily = new FontFamily(f),
                    };
                    Ribbon.comboBoxFontsFontFamily.Items.Add(n);
                }

                Ribbon.comboBoxFontsFontFamily.Items.Add(new PvFontHelperTitle { Title = "System Fonts:" });
                List<string> systemFonts = new List<string>();
                foreach (var s in Fonts.SystemFontFamilies)
                {
                    systemFonts.Add(s.Source);
                }
                // Sorted with the default string comparer, so the system font rows are in
                // alphabetical order under the second title.
                systemFonts.Sort();
                for (int x = 0; x < systemFonts.Count; x++)
                {
                    string f = systemFonts[x];
                    PvFontHelper n = new PvFontHelper()
                    {
                        Width = 300.0,
                        Height = 24.0,
                        MyFontFamily = new FontFamily(f),
                    };
                    Ribbon.comboBoxFontsFontFamily.Items.Add(n);
                }
                _create_font_items = true;
            }
        }

        /// <summary>
        /// Removing uses new delegate instances, which still works because delegates compare equal
        /// when they have the same target and method.
        /// </summary>
        private void UnregisterNewRibbonEvents()
        {
            if (_registered_ribbon_events)
            {
                paneDesign.OnSelectionChange -= new RoutedEventHandler(Ribbon_SelectionChanged);
                paneDesign.OnClipboardChanged -= new RoutedEventHandler(Ribbon_ClipboardChanged);
                paneDesign.PixelPerfectPropertyChanged -= new PropertyChangedCallback(Ribbon_PixelPerfectPropertyChanged);
                paneDesign.pvToolbar.OnAutoSizeStateChanged -= pvToolbar_OnAutoSizeStateChanged;

                Ribbon.buttonSlidesOpen.Click -= new RoutedEventHandler(buttonSlidesOpen_Click);
                Ribbon.buttonSlidesNew.Click -= new RoutedEventHandler(Ribbon_buttonSlidesNew_Click);
                Ribbon.buttonSlidesRemove.Click -= new RoutedEventHandler(Ribbon_buttonSlidesRemove_Click);
                Ribbon.buttonSlidesProperties.Click -= new RoutedEventHandler(Ribbon_buttonSlidesProperties_Click);

                Ribbon.buttonClipboardPaste.Click -= new RoutedEventHandler(Ribbon_buttonClipboardPaste_Click);
                Ribbon.buttonClipboardCopy.Click -= new RoutedEventHandler(Ribbon_buttonClipboardCopy_Click);
                Ribbon.buttonClipboardCut.Click -= new RoutedEventHandler(Ribbon_buttonClipboardCut_Click);

                Ribbon.comboBoxFontsFontFamily.SelectionChanged -= new SelectionChangedEventHandler(Ribbon_comboBoxFontsFontFamily_SelectionChanged);
                Ribbon.comboBoxFontsFontSize.SelectionChanged -= new SelectionChangedEventHandler(Ribbon_comboBoxFontsFontSize_SelectionChanged);
                Ribbon.comboBoxFontsFontSize.KeyUp -= new KeyEventHandler(Ribbon_comboBoxFontsFontSize_KeyDown);

                Ribbon.buttonFontsFontDecorationBold.Click -= new RoutedEventHandler(Ribbon_buttonFontsFontDecorationBold_Click);
                Ribbon.buttonFontsFontDecorationItalics.Click -= new RoutedEventHandler(Ribbon_buttonFontsFontDecorationItalics_Click);
                Ribbon.buttonFontsFontDecorationUnderline.Click -= new RoutedEventHandler(Ribbon_buttonFontsFontDecorationUnderline_Click);

                Ribbon.buttonFontsFontBackground.Click -= new RoutedEventHandler(Ribbon_buttonFontsFontBackground_Click);
                Ribbon.buttonFontsFontForeground.Click -= new RoutedEventHandler(Ribbon_buttonFontsFontForeground_Click);
                
                Ribbon.buttonFontsJustifyLeft.Click -= new RoutedEventHandler(Ribbon_ButtonJustify_Click);
                Ribbon.buttonFontsJustifyCenter.Click -= new RoutedEventHandler(Ribbon_ButtonJustify_Click);
                Ribbon.buttonFontsJustifyRight.Click -= new RoutedEventHandler(Ribbon_ButtonJustify_Click);

                Ribbon.buttonFontAntiAliasing.Click -= new RoutedEventHandler(Ribbon_buttonFontAntiAliasing_Click);
                Ribbon.buttonFontShadow.Click -= new RoutedEventHandler(buttonFontShadow_Click);
                Ribbon.buttonFontOutline.Click -= new RoutedEventHandler(buttonFontOutline_Click);

                Ribbon.AlignmentButton1.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton2.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton3.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton4.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton5.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton6.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton7.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton8.Click -= new RoutedEventHandler(AlignmentButton_Click);
                Ribbon.AlignmentButton9.Click -= new RoutedEventHandler(AlignmentButton_Click);

                Ribbon.buttonAlignmentAlignMenu.Click -= new RoutedEventHandler(buttonAlignmentAlignMenu_Click);
                Ribbon.buttonAlignmentResizeMenu.Click -= new RoutedEventHandler(buttonAlignmentResizeMenu_Click);

                Ribbon.buttonEditorZoomAuto.Click -= new RoutedEventHandler(Ribbon_buttonEditorZoomAuto_Click);
                Ribbon.buttonEditorZoomPlus.Click -= new RoutedEventHandler(Ribbon_buttonEditorZoomPlus_Click);
                Ribbon.buttonEditorZoomMinus.Click -= new RoutedEventHandler(Ribbon_buttonEditorZoomMinus_Click);
                Ribbon.buttonEditorShowPixels.Click -= new RoutedEventHandler(Ribbon_buttonEditorShowPixels_Click);
                Ribbon.buttonEditorBoundingBorder.Click -= new RoutedEventHandler(Ribbon_buttonEditorBoundingBorder_Click);

                Ribbon.buttonInsertImage.Click -= new RoutedEventHandler(Ribbon_buttonInsertImage_Click);
                Ribbon.buttonInsertLiveData.Click -= new RoutedEventHandler(Ribbon_buttonInsertLiveData_Click);
                Ribbon.buttonInsertMovie.Click -= new RoutedEventHandler(Ribbon_buttonInsertMovie_Click);
                Ribbon.buttonInsertText.Click -= new RoutedEventHandler(Ribbon_buttonInsertText_Click);
                Ribbon.buttonInsertScrollingText.Click -= new RoutedEventHandler(buttonInsertScrollingText_Click);
                Ribbon.buttonInsertSimpleText.Click -= new RoutedEventHandler(buttonInsertSimpleText_Click);

                Ribbon.comboBoxLiveDataType.SelectionChanged -= new SelectionChangedEventHandler(Ribbon_comboBoxLiveDataType_SelectionChanged);

                Ribbon.AnimationItemClicked -= new RoutedEventHandler(Ribbon_AnimationItemClicked);
                Ribbon.buttonAnimationsShowList.Click -= new RoutedEventHandler(Ribbon_buttonAnimationsShowList_Click);
                Ribbon.buttonAnimationsPreview.Click -= new RoutedEventHandler(Ribbon_buttonAnimationsPreview_Click);

                Ribbon.buttonVideoPlay.Click -= new RoutedEventHandler(Ribbon_buttonVideoPlay_Click);
                Ribbon.buttonVideoStop.Click -= new RoutedEventHandler(Ribbon_buttonVideoStop_Click);

                Ribbon.checkScrollingTextAutomaticDuration.Checked -= new RoutedEventHandler(checkScrollingTextAutomaticDuration_Checked);
                Ribbon.checkScrollingTextAutomaticDuration.Unchecked -= new RoutedEventHandler(checkScrollingTextAutomaticDuration_Checked);
                Ribbon.checkScrollingTextRepeat.Checked -= new RoutedEventHandler(checkScrollingTextRepeat_Checked);
                Ribbon.checkScrollingTextRepeat.Unchecked -= new RoutedEventHandler(checkScrollingTextRepeat_Checked);
                Ribbon.textBoxScrollingTextDuration.TextChanged -= new TextChangedEventHandler(textBoxScrollingTextDuration_TextChanged);
                Ribbon.comboBoxScrollingTextDirection.SelectionChanged -= new SelectionChangedEventHandler(comboBoxScrollingTextDirection_SelectionChanged);
                Ribbon.buttonScrollingTextEdit.Click -= new RoutedEventHandler(buttonScrollingTextEdit_Click);

                _registered_ribbon_events = false;
            }
        }
        /// <summary>
        /// ************************************** SELECTION CHANGED IN THE GUI *************************************************
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void Ribbon_SelectionChanged(object source, RoutedEventArgs e)
        {
            UnregisterNewRibbonEvents();
            // Updates the animation buttons' selected state for the new selection before the rest
            // of the ribbon is updated.
            Ribbon_UdpateAnimationItems();

            // update the live data tab as well since its custom
            Ribbon.TabLiveData.Visibility = Visibility.Collapsed;

            // Only one of the four text type tests can be true for a given selection;
            // genericAnimation is checked independently.
            Boolean isDrawable = (paneDesign.SelectedPvUserControl != null);
            var isText = (paneDesign.SelectedPvUserControl is PvTextBlockControl);
            var isLiveData = (paneDesign.SelectedPvUserControl is PvLiveDataControl);
            var isScrollingText = (paneDesign.SelectedPvUserControl is PvScrollingText);
            var isSimpleText = (paneDesign.SelectedPvUserControl is PvSimpleTextBlockControl);
            var isVideo = (paneDesign.SelectedPvUserControl is PvMovieControl);
            var genericAnimation = (paneDesign.SelectedPvUserControl is IPvAnimatedUserControl);

            if (isDrawable)
            {
                Ribbon.buttonClipboardCopy.IsEnabled = true;
                Ribbon.buttonClipboardCut.IsEnabled = true;
            }
            else
            {
                Ribbon.buttonClipboardCopy.IsEnabled = false;
                Ribbon.buttonClipboardCut.IsEnabled = false;
            }

            // Reset the font controls to a neutral state; each text branch below then enables or
            // fills in what applies to that type.
            Ribbon.buttonFontAntiAliasing.IsSelected = false;
            Ribbon.buttonFontsJustifyLeft_Selected.Visibility = Visibility.Collapsed;
            Ribbon.buttonFontsJustifyCenter_Selected.Visibility = Visibility.Collapsed;
            Ribbon.buttonFontsJustifyRight_Selected.Visibility = Visibility.Collapsed;
            Ribbon.buttonFontsJustifyLeft.IsEnabled = true;
            Ribbon.buttonFontsJustifyCenter.IsEnabled = true;
            Ribbon.buttonFontsJustifyRight.IsEnabled = true;
            Ribbon.buttonFontOutline.IsEnabled = true;
            Ribbon.buttonFontShadow.IsEnabled = true;
            Ribbon.comboBoxFontsFontFamily.Text = "";
            if (isText || isLiveData || isScrollingText || isSimpleText)
            {
                Ribbon.GroupFonts.IsEnabled = true;
                Ribbon.buttonFontsFontDecorationBold.IsEnabled = true;
                Ribbon.buttonFontsFontDecorationItalics.IsEnabled = true;
                Ribbon.buttonFontsFontDecorationUnderline.IsEnabled = true;
                if (isText)
                {
                    var localControl = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                    // The family is read through the dependency property and cast to FontFamily;
                    // its Source string is what the combobox shows.
                    Ribbon.comboBoxFontsFontFamily.Text = (localControl.GetValue(PvTextBlockControl.MyFontFamilyProperty) as FontFamily).Source;
                    // Rich text blocks have no single font size, so the size box shows n/a.
                    Ribbon.comboBoxFontsFontSize.Text = "n/a";
                    Ribbon.previewFontsFontBackground.Fill = localControl.MyBackground.MyBrush;
                    Ribbon.previewFontsFontForeground.Fill = localControl.MyForground.MyBrush;
                    // Justify throws NotImplementedException here; Left, Center and Right each
                    // show the matching selection marker.
                    switch (localControl.MyTextAlignment)
                    {
                        case TextAlignment.Justify:
                            throw new NotImplementedException("RIBBON ERROR: Text Alignment Justify not supported.");
                        case TextAlignment.Left:
                            Ribbon.buttonFontsJustifyLeft_Selected.Visibility = Visibility.Visible;
                            break;
                        case TextAlignment.Center:
                            Ribbon.buttonFontsJustifyCenter_Selected.Visibility = Visibility.Visible;
                            break;
                        case TextAlignment.Right:
                            Ribbon.buttonFontsJustifyRight_Selected.Visibility = Visibility.Visible;
                            break;
                    }
                    Ribbon.buttonFontAntiAliasing.IsEnabled = true;
                    Ribbon.buttonFontAntiAliasing.IsSelected = localControl.AntiAliasing;
                }
                else if (isLiveData)
                {
                    // Live data supports only family, size and colour, so decorations,
                    // justification, outline, shadow and anti-aliasing are disabled.
                    Ribbon.buttonFontOutline.IsEnabled = false;
                    Ribbon.buttonFontShadow.IsEnabled = false;
                    Ribbon.buttonFontsFontDecorationBold.IsEnabled = false;
                    Ribbon.buttonFontsFontDecorationItalics.IsEnabled = false;
                    Ribbon.buttonFontsFontDecorationUnderline.IsEnabled = false;
                    Ribbon.buttonFontsJustifyLeft_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyCenter_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyRight_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyLeft.IsEnabled = false;
                    Ribbon.buttonFontsJustifyCenter.IsEnabled = false;
                    Ribbon.buttonFontsJustifyRight.IsEnabled = false;

                    var localControl = paneDesign.SelectedPvUserControl as PvLiveDataControl;
                    Ribbon.comboBoxFontsFontFamily.Text = (localControl.GetValue(PvLiveDataControl.MyFontFamilyProperty) as FontFamily).Source;
                    Ribbon.comboBoxFontsFontSize.Text = ((Double)localControl.GetValue(PvLiveDataControl.MyFontSizeProperty)).ToString();
                    Ribbon.buttonFontAntiAliasing.IsEnabled = false;
                    Ribbon.buttonFontAntiAliasing.IsSelected = false;
                    // Showing the tab here overrides the collapse done before the type checks.
                    Ribbon.TabLiveData.Visibility = Visibility.Visible;
                }
                else if (isScrollingText)
                {
                    var localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                    Ribbon.buttonFontOutline.IsEnabled = true;
                    Ribbon.buttonFontsJustifyLeft_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyCenter_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyRight_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyLeft.IsEnabled = false;
                    Ribbon.buttonFontsJustifyCenter.IsEnabled = false;
                    Ribbon.buttonFontsJustifyRight.IsEnabled = false;

                    Ribbon.comboBoxFontsFontFamily.Text = (localControl.GetValue(PvScrollingText.MyFontFamilyProperty) as FontFamily).Source;
                    Ribbon.comboBoxFontsFontSize.Text = "n/a";
                    Ribbon.previewFontsFontBackground.Fill = localControl.MyBackground.MyBrush;
                    Ribbon.previewFontsFontForeground.Fill = localControl.MyForground.MyBrush;
                    Ribbon.buttonFontAntiAliasing.IsEnabled = true;
                    Ribbon.buttonFontAntiAliasing.IsSelected = localControl.AntiAliasing;

                    // A null ScrollingDuration means automatic, shown as a checked box and a
                    // disabled, grey text box reading Automatic.
                    Ribbon.checkScrollingTextAutomaticDuration.IsChecked = localControl.ScrollingDuration == null;
                    if (Ribbon.checkScrollingTextAutomaticDuration.IsChecked.Value)
                    {
                        Ribbon.textBoxScrollingTextDuration.IsEnabled = false;
                        Ribbon.textBoxScrollingTextDuration.Foreground = Brushes.DimGray;
                        Ribbon.textBoxScrollingTextDuration.Text = "Automatic";
                    }
                    else
                    {
                        Ribbon.textBoxScrollingTextDuration.IsEnabled = true;
                        Ribbon.textBoxScrollingTextDuration.Foreground = Brushes.Black;
                        // A manual duration is shown in seconds, for example a 12.5-second
                        // TimeSpan appears as 12.5.
                        Ribbon.textBoxScrollingTextDuration.Text = localControl.ScrollingDuration.Value.TotalSeconds.ToString();
                    }

                    // LeftToRight maps to index 1 and RightToLeft to index 0, so the combobox
                    // items must stay in that order; any other value throws
                    // NotImplementedException.
                    switch (localControl.ScrollingDirection)
                    {
                        case FlowDirection.LeftToRight:
                            Ribbon.comboBoxScrollingTextDirection.SelectedIndex = 1;
                            break;
                        case FlowDirection.RightToLeft:
                            Ribbon.comboBoxScrollingTextDirection.SelectedIndex = 0;
                            break;
                        default:
                            throw new NotImplementedException("Loading Scrolling Text Direction: Value not suported: " + localControl.ScrollingDirection);
                    }
                    Ribbon.checkScrollingTextRepeat.IsChecked = localControl.Loop;
                }
                else if (isSimpleText)
                {
                    // Simple text keeps shadow but disables outline, justification, decorations
                    // and anti-aliasing.
                    Ribbon.buttonFontOutline.IsEnabled = false;
                    Ribbon.buttonFontShadow.IsEnabled = true;
                    Ribbon.buttonFontsJustifyLeft_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyCenter_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyRight_Selected.Visibility = Visibility.Collapsed;
                    Ribbon.buttonFontsJustifyLeft.IsEnabled = false;
                    Ribbon.buttonFontsJustifyCenter.IsEnabled = false;
                    Ribbon.buttonFontsJustifyRight.IsEnabled = false;
                    Ribbon.buttonFontsFontDecorationBold.IsEnabled = false;
                    Ribbon.buttonFontsFontDecorationItalics.IsEnabled = false;
                    Ribbon.buttonFontsFontDecorationUnderline.IsEnabled = false;

                    var localControl = paneDesign.SelectedPvUserControl as PvSimpleTextBlockControl;
                    Ribbon.comboBoxFontsFontFamily.Text = (localControl.GetValue(PvSimpleTextBlockControl.MyFontFamilyProperty) as FontFamily).Source;
                    Ribbon.comboBoxFontsFontSize.Text = ((Double)localControl.GetValue(PvSimpleTextBlockControl.MyFontSizeProperty)).ToString();
                    Ribbon.buttonFontAntiAliasing.IsEnabled = false;
                    Ribbon.buttonFontAntiAliasing.IsSelected = false;
                }
            }
            else
            {
                Ribbon.GroupFonts.IsEnabled = false;
            }

            // The size box can only be edited for live data and simple text.
            Ribbon.comboBoxFontsFontSize.IsEnabled = isLiveData || isSimpleText;

            // Animation buttons are usable only when the selection implements
            // IPvAnimatedUserControl.
            Ribbon.groupAnimatedList.IsEnabled = genericAnimation;

            if (isDrawable)
            {
                Ribbon.GroupAlignment.IsEnabled = true;
            }
            else
            {
                Ribbon.GroupAlignment.IsEnabled = false;
            }

            // The Video and Scrolling Text tabs are contextual and shown only for their own item
            // types.
            Ribbon.TabVideo.Visibility = isVideo ? Visibility.Visible : Visibility.Collapsed;
            Ribbon.TabScrollingText.Visibility = isScrollingText ? Visibility.Visible : Visibility.Collapsed;

            // If a contextual tab that was selected has just been collapsed, Home is selected so
            // the ribbon does not stay on a hidden tab.
            if (Ribbon.TabLiveData.IsSelected && Ribbon.TabLiveData.Visibility == Visibility.Collapsed) Ribbon.TabHome.IsSelected = true;
            if (Ribbon.TabVideo.IsSelected && Ribbon.TabVideo.Visibility == Visibility.Collapsed) Ribbon.TabHome.IsSelected = true;
            if (Ribbon.TabScrollingText.IsSelected && Ribbon.TabScrollingText.Visibility == Visibility.Collapsed) Ribbon.TabHome.IsSelected = true;

            // Re-attaches the handlers now that the ribbon controls match the new selection.
            RegisterNewRibbonEvents();
        }
        /// <summary>
        /// The ribbon Paste button follows the designer's clipboard, just like the classic Paste
        /// menu item.
        /// </summary>
        private void Ribbon_ClipboardChanged(object source, RoutedEventArgs e)
        {
            if (paneDesign.IsClipboardEmpty)
            {
                Ribbon.buttonClipboardPaste.IsEnabled = false;
            }
            else
            {
                Ribbon.buttonClipboardPaste.IsEnabled = true;
            }
        }
        #region Slide Manager
        private void Ribbon_buttonSlidesNew_Click(object source, RoutedEventArgs e)
        {
            // A new slide gets this window and the current message size.
            paneTimeline.AddPage(new PvFrameControl(this, MySize));
        }
        private void Ribbon_buttonSlidesRemove_Click(object sender, RoutedEventArgs e)
        {
            paneTimeline.DeleteCurrentPageWithWarning();
        }
        private void Ribbon_buttonSlidesProperties_Click(object sender, RoutedEventArgs e)
        {
            paneTimeline.ShowFramePropertiesDialog();
        }
        /// <summary>
        /// Same action as File &gt; Open: the save manager loads a message.
        /// </summary>
        private void buttonSlidesOpen_Click(object sender, RoutedEventArgs e)
        {
            MySaveManager.Load();
        }
        #endregion

        #region Clip Board
        private void Ribbon_buttonClipboardPaste_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Paste();
        }
        private void Ribbon_buttonClipboardCopy_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Copy(paneDesign.SelectedPvUserControl);
        }
        private void Ribbon_buttonClipboardCut_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.Cut(paneDesign.SelectedPvUserControl);
        }
        #endregion

        #region FontCombos
        /// <summary>
        /// Ignored when nothing is selected, which also covers the SelectionChanged raised when the
        /// selected row is removed further down.
        /// </summary>
        private void Ribbon_comboBoxFontsFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox item = sender as ComboBox;
            if (item.SelectedItem != null)
            {
                if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
                {
                    var localControl = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                    if (item.SelectedItem is PvFontHelper)
                    {
                        PvFontHelper fontHelper = item.SelectedItem as PvFontHelper;

                        // The font is applied before the list is reordered, so the item changes
                        // even if the row handling below does not.
                        localControl.MyFontFamily = fontHelper.MyFontFamily;

                        // RETURN AND CHECK IF FAVORITE
                        int fontIndex = FavoriteFontFamilies.IndexOf(fontHelper.MyFontFamily.Source);
                        // Not yet a favorite: the oldest favorite is dropped and the new one goes
                        // to the front; this path expects at least one favorite to exist.
                        if (fontIndex < 0)
                        {
                            // if the item isn't a favorite yet, drop the last favorite and add it at the top
                            FavoriteFontFamilies.RemoveAt(FavoriteFontFamilies.Count - 1);
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);
                            PvFontHelper newFontHelper = new PvFontHelper() { MyFontFamily = fontHelper.MyFontFamily };
                            // The list length is unchanged, so Count is the row of the old last
                            // favorite; with six favorites and a pick such as Verdana from the
                            // system fonts, row 6 is removed and a new Verdana row is inserted at
                            // row 1.
                            item.Items.RemoveAt(FavoriteFontFamilies.Count);
                            item.Items.Insert(1, newFontHelper);
                            // Setting SelectedIndex raises SelectionChanged synchronously, so the
                            // handler is detached around it to avoid running this logic again.
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            item.SelectedIndex = 1;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                        else
                        {
                            // if the item does exist, its index is most likely correct
                            // move it to the top of the list

                            // remove that font from favorites
                            FavoriteFontFamilies.RemoveAt(fontIndex);

                            // add this font to the top of the list
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);

                            // move its line in the list to the top
                            PvFontHelper selectedFontFamily = item.Items[fontIndex + 1] as PvFontHelper;
                            item.Items.RemoveAt(fontIndex + 1);
                            item.Items.Insert(1, selectedFontFamily);

                            // change both the indexes
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            // The selection is cleared and Text set instead, so the box shows the
                            // family name without keeping a row selected.
                            item.SelectedIndex = -1;
                            item.Text = fontHelper.MyFontFamily.Source;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                    }
                    else
                    {
                        // if the user selects a header, restore the current font
                        item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        item.SelectedIndex = -1;
                        item.Text = localControl.MyFontFamily.Source;
                        item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                    }
                }
                else if (paneDesign.SelectedPvUserControl is PvLiveDataControl)
                {
                    var localControl = paneDesign.SelectedPvUserControl as PvLiveDataControl;
                    if (item.SelectedItem is PvFontHelper)
                    {
                        PvFontHelper fontHelper = item.SelectedItem as PvFontHelper;

                        localControl.MyFontFamily = fontHelper.MyFontFamily;
                        // RETURN AND CHECK IF FAVORITE
                        int fontIndex = FavoriteFontFamilies.IndexOf(fontHelper.MyFontFamily.Source);
                        if (fontIndex < 0)
                        {
                            // if the item isn't a favorite yet, drop the last favorite and add it at the top
                            FavoriteFontFamilies.RemoveAt(FavoriteFontFamilies.Count - 1);
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);
                            PvFontHelper newFontHelper = new PvFontHelper() { MyFontFamily = fontHelper.MyFontFamily };
                            item.Items.RemoveAt(FavoriteFontFamilies.Count);
                            item.Items.Insert(1, newFontHelper);
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            item.SelectedIndex = 1;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                        else
                        {
                            // if the item does exist, its index is most likely correct
                            // move it to the top of the list

                            // remove that font from favorites
                            FavoriteFontFamilies.RemoveAt(fontIndex);

                            // add this font to the top of the list
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);

                            // move its line in the list to the top
                            PvFontHelper selectedFontFamily = item.Items[fontIndex + 1] as PvFontHelper;
                            item.Items.RemoveAt(fontIndex + 1);
                            item.Items.Insert(1, selectedFontFamily);

                            // change both the indexes
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            item.SelectedIndex = -1;
                            item.Text = fontHelper.MyFontFamily.Source;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                    }
                    else
                    {
                        // if the user selects a header, restore the current font
                        item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        item.SelectedIndex = -1;
                        item.Text = localControl.MyFontFamily.Source;
                        item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                    }
                }
                else if (paneDesign.SelectedPvUserControl is PvScrollingText)
                {
                    var localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                    if (item.SelectedItem is PvFontHelper)
                    {
                        PvFontHelper fontHelper = item.SelectedItem as PvFontHelper;

                        localControl.MyFontFamily = fontHelper.MyFontFamily;
                        // RETURN AND CHECK IF FAVORITE
                        int fontIndex = FavoriteFontFamilies.IndexOf(fontHelper.MyFontFamily.Source);
                        if (fontIndex < 0)
                        {
                            // if the item isn't a favorite yet, drop the last favorite and add it at the top
                            FavoriteFontFamilies.RemoveAt(FavoriteFontFamilies.Count - 1);
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);
                            PvFontHelper newFontHelper = new PvFontHelper() { MyFontFamily = fontHelper.MyFontFamily };
                            item.Items.RemoveAt(FavoriteFontFamilies.Count);
                            item.Items.Insert(1, newFontHelper);
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            item.SelectedIndex = 1;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                        else
                        {
                            // if the item does exist, its index is most likely correct
                            // move it to the top of the list

                            // remove that font from favorites
                            FavoriteFontFamilies.RemoveAt(fontIndex);

                            // add this font to the top of the list
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);

                            // move its line in the list to the top
                            PvFontHelper selectedFontFamily = item.Items[fontIndex + 1] as PvFontHelper;
                            item.Items.RemoveAt(fontIndex + 1);
                            item.Items.Insert(1, selectedFontFamily);

                            // change both the indexes
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            item.SelectedIndex = -1;
                            item.Text = fontHelper.MyFontFamily.Source;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                    }
                    else
                    {
                        // if the user selects a header, restore the current font
                        item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        item.SelectedIndex = -1;
                        item.Text = localControl.MyFontFamily.Source;
                        item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                    }
                }
                else if (paneDesign.SelectedPvUserControl is PvSimpleTextBlockControl)
                {
                    var localControl = paneDesign.SelectedPvUserControl as PvSimpleTextBlockControl;
                    if (item.SelectedItem is PvFontHelper)
                    {
                        PvFontHelper fontHelper = item.SelectedItem as PvFontHelper;

                        localControl.MyFontFamily = fontHelper.MyFontFamily;
                        // RETURN AND CHECK IF FAVORITE
                        int fontIndex = FavoriteFontFamilies.IndexOf(fontHelper.MyFontFamily.Source);
                        if (fontIndex < 0)
                        {
                            // if the item isn't a favorite yet, drop the last favorite and add it at the top
                            FavoriteFontFamilies.RemoveAt(FavoriteFontFamilies.Count - 1);
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);
                            PvFontHelper newFontHelper = new PvFontHelper() { MyFontFamily = fontHelper.MyFontFamily };
                            item.Items.RemoveAt(FavoriteFontFamilies.Count);
                            item.Items.Insert(1, newFontHelper);
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            item.SelectedIndex = 1;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                        else
                        {
                            // if the item does exist, its index is most likely correct
                            // move it to the top of the list

                            // remove that font from favorites
                            FavoriteFontFamilies.RemoveAt(fontIndex);

                            // add this font to the top of the list
                            FavoriteFontFamilies.Insert(0, fontHelper.MyFontFamily.Source);

                            // move its line in the list to the top
                            PvFontHelper selectedFontFamily = item.Items[fontIndex + 1] as PvFontHelper;
                            item.Items.RemoveAt(fontIndex + 1);
                            item.Items.Insert(1, selectedFontFamily);

                            // change both the indexes
                            item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                            item.SelectedIndex = -1;
                            item.Text = fontHelper.MyFontFamily.Source;
                            item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        }
                    }
                    else
                    {
                        // if the user selects a header, restore the current font
                        item.SelectionChanged -= Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                        item.SelectedIndex = -1;
                        item.Text = localControl.MyFontFamily.Source;
                        item.SelectionChanged += Ribbon_comboBoxFontsFontFamily_SelectionChanged;
                    }
                }
            }
        }
        private void Ribbon_comboBoxFontsFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AdjustFontSize(sender as ComboBox);
        }
        /// <summary>
        /// Despite its name, this handler is attached to KeyUp, so typed text is read after the
        /// keystroke is applied.
        /// </summary>
        private void Ribbon_comboBoxFontsFontSize_KeyDown(object sender, KeyEventArgs e)
        {
            AdjustFontSize(sender as ComboBox);
        }
        /// <summary>
        /// Rich text blocks are skipped; for the other types a selected list entry is tried first,
        /// then the typed text, and the size stays unchanged when both fail.
        /// </summary>
        private void AdjustFontSize(ComboBox comboBox)
        {
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                // the font size of text blocks is not set from the ribbon
            }
            else if (paneDesign.SelectedPvUserControl is PvLiveDataControl)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvLiveDataControl;
                Double size = Double.NaN;
                try
                {
                    // With no selected ListBoxItem the cast yields null and the access throws,
                    // which sends control to parsing the typed Text; typing 24 sets a size of 24.
                    size = Convert.ToDouble((comboBox.SelectedItem as ListBoxItem).Content);
                }
                catch
                {
                    try
                    {
                        size = Convert.ToDouble(comboBox.Text);
                    }
                    catch { }
                }
                // NaN marks that neither source parsed, so the control keeps its current size.
                if (!Double.IsNaN(size)) localControl.MyFontSize = size;
            }
            else if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                // Same parsing order for scrolling text.
                var localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                Double size = Double.NaN;
                try
                {
                    size = Convert.ToDouble((comboBox.SelectedItem as ListBoxItem).Content);
                }
                catch
                {
                    try
                    {
                        size = Convert.ToDouble(comboBox.Text);
                    }
                    catch { }
                }
                if (!Double.IsNaN(size)) localControl.MyFontSize = size;
            }
            else if (paneDesign.SelectedPvUserControl is PvSimpleTextBlockControl)
            {
                // Same parsing order for simple text.
                var localControl = paneDesign.SelectedPvUserControl as PvSimpleTextBlockControl;
                Double size = Double.NaN;
                try
                {
                    size = Convert.ToDouble((comboBox.SelectedItem as ListBoxItem).Content);
                }
                catch
                {
                    try
                    {
                        size = Convert.ToDouble(comboBox.Text);
                    }
                    catch { }
                }
                if (!Double.IsNaN(size)) localControl.MyFontSize = size;
            }
        }
        #endregion
        #region FontButtons
        /// <summary>
        /// Only rich text and scrolling text toggle bold; for other selections the click does
        /// nothing.
        /// </summary>
        private void Ribbon_buttonFontsFontDecorationBold_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                localControl.Bold = !localControl.Bold;
            }
            else if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                localControl.Bold = !localControl.Bold;
            }
        }
        private void Ribbon_buttonFontsFontDecorationItalics_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                localControl.Italics = !localControl.Italics;
            }
            else if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                localControl.Italics = !localControl.Italics;
            }
        }
        private void Ribbon_buttonFontsFontDecorationUnderline_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                localControl.Underline = !localControl.Underline;
            }
            else if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                localControl.Underline = !localControl.Underline;
            }
        }
        /// <summary>
        /// Opens a modeless brush dialog bound to the item's background property; the preview
        /// swatch is refreshed on the first property change and again when the dialog closes.
        /// </summary>
        private void Ribbon_buttonFontsFontBackground_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                var workingObject = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                var localDialog = new Dialogs.PvBrushSelectorDialog(workingObject, PvTextBlockControl.MyBackgroundProperty, workingObject.IsMonochrome);
                // The host-supplied interop hook is applied before Show; it is a no-op when no
                // host delegate was set.
                EnableModelessKeyboardInterop(localDialog);
                localDialog.Owner = this;
                localDialog.Show();
                // This handler removes itself after the first change, so later changes made while
                // the dialog is open show up in the preview only when it closes.
                workingObject.MyBackgroundPropertyChanged += workingTextBlock_MyBackgroundPropertyChanged;
                localDialog.Closed += Background_BrushSelector_Closed;
            }
            else if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                var workingObject = paneDesign.SelectedPvUserControl as PvScrollingText;
                var localDialog = new Dialogs.PvBrushSelectorDialog(workingObject, PvScrollingText.MyBackgroundProperty, workingObject.IsMonochrome);
                EnableModelessKeyboardInterop(localDialog);
                localDialog.Owner = this;
                localDialog.Show();
                workingObject.MyBackgroundPropertyChanged += workingTextBlock_MyBackgroundPropertyChanged;
                localDialog.Closed += Background_BrushSelector_Closed;
            }
        }
        /// <summary>
        /// Refreshes the background preview once and unsubscribes, whichever of the two supported
        /// types raised the event.
        /// </summary>
        void workingTextBlock_MyBackgroundPropertyChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PvTextBlockControl)
            {
                var localControl = sender as PvTextBlockControl;
                localControl.MyBackgroundPropertyChanged -= workingTextBlock_MyBackgroundPropertyChanged;
                Ribbon.previewFontsFontBackground.Fill = localControl.MyBackground.MyBrush;
            }
            else if (sender is PvScrollingText)
            {
                var localControl = sender as PvScrollingText;
                localControl.MyBackgroundPropertyChanged -= workingTextBlock_MyBackgroundPropertyChanged;
                Ribbon.previewFontsFontBackground.Fill = localControl.MyBackground.MyBrush;
            }
        }
        /// <summary>
        /// The dialog's DependencyObject is the item it edited, so the handler is removed from that
        /// same item and the final brush is shown in the preview.
        /// </summary>
        void Background_BrushSelector_Closed(object sender, EventArgs e)
        {
            Dialogs.PvBrushSelectorDialog colorSelectionWindow = sender as Dialogs.PvBrushSelectorDialog;
            if (colorSelectionWindow.DependencyObject is PvTextBlockControl)
            {
                var localControl = colorSelectionWindow.DependencyObject as PvTextBlockControl;
                localControl.MyBackgroundPropertyChanged -= workingTextBlock_MyBackgroundPropertyChanged;
                Ribbon.previewFontsFontBackground.Fill = localControl.MyBackground.MyBrush;
            }
            else if (colorSelectionWindow.DependencyObject is PvScrollingText)
            {
                var localControl = colorSelectionWindow.DependencyObject as PvScrollingText;
                localControl.MyBackgroundPropertyChanged -= workingTextBlock_MyBackgroundPropertyChanged;
                Ribbon.previewFontsFontBackground.Fill = localControl.MyBackground.MyBrush;
            }

            // Returns activation to the editor after the modeless dialog closes.
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        /// <summary>
        /// Opens the foreground brush dialog for the selected item; live data and simple text get a
        /// restricted dialog with the alpha control disabled and hidden.
        /// </summary>
        private void Ribbon_buttonFontsFontForeground_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                var workingObject = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                var localDialog = new Dialogs.PvBrushSelectorDialog(workingObject, PvTextBlockControl.MyForgroundProperty, workingObject.IsMonochrome);
                EnableModelessKeyboardInterop(localDialog);
                localDialog.Owner = this;
                localDialog.Show();
                workingObject.MyForegroundPropertyChanged += TextBlock_WorkingObject_MyForegroundPropertyChanged;
                localDialog.Closed += Forground_TextBlock_BrushSelector_Closed;
            }
            else if (paneDesign.SelectedPvUserControl is PvLiveDataControl)
            {
                var workingObject = paneDesign.SelectedPvUserControl as PvLiveDataControl;
                var localDialog = new Dialogs.PvBrushSelectorDialog(workingObject, PvLiveDataControl.MyForegroundProperty, workingObject.IsMonochrome);
                EnableModelessKeyboardInterop(localDialog);
                // Live data foreground allows only solid colours, so the gradient, image and movie
                // tabs are hidden.
                localDialog.tabGradient.Visibility = Visibility.Collapsed;
                localDialog.tabImage.Visibility = Visibility.Collapsed;
                localDialog.tabMovie.Visibility = Visibility.Collapsed;
                localDialog.borderMetroButtonAlpha.IsEnabled = false;
                localDialog.borderHideAlpha.Visibility = Visibility.Visible;
                localDialog.borderHideAlphaMonochrome.Visibility = Visibility.Visible;

                workingObject.MyForegroundPropertyChanged += TextBlock_WorkingObject_MyForegroundPropertyChanged;
                localDialog.Owner = this;
                // For live data and simple text, Closed is attached before Show; for the other
                // types it is attached after.
                localDialog.Closed += Forground_TextBlock_BrushSelector_Closed;
                localDialog.Show();
            }
            else if (paneDesign.SelectedPvUserControl is PvSimpleTextBlockControl)
            {
                var workingObject = paneDesign.SelectedPvUserControl as PvSimpleTextBlockControl;
                var localDialog = new Dialogs.PvBrushSelectorDialog(workingObject, PvSimpleTextBlockControl.MyForegroundProperty, workingObject.IsMonochrome);

                // Sandox started crashing sometime after version 4.5.2 version of .NET.  This will fix it
                EnableModelessKeyboardInterop(localDialog);

                localDialog.borderMetroButtonAlpha.IsEnabled = false;
                localDialog.borderHideAlpha.Visibility = Visibility.Visible;
                localDialog.borderHideAlphaMonochrome.Visibility = Visibility.Visible;
                workingObject.MyForegroundPropertyChanged += TextBlock_WorkingObject_MyForegroundPropertyChanged;
                localDialog.Owner = this;
                localDialog.Closed += Forground_TextBlock_BrushSelector_Closed;
                localDialog.Show();
            }
            else if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                var workingObject = paneDesign.SelectedPvUserControl as PvScrollingText;
                var localDialog = new Dialogs.PvBrushSelectorDialog(workingObject, PvScrollingText.MyForgroundProperty, workingObject.IsMonochrome);

                EnableModelessKeyboardInterop(localDialog);
                localDialog.Owner = this;
                localDialog.Show();
                workingObject.MyForegroundPropertyChanged += TextBlock_WorkingObject_MyForegroundPropertyChanged;
                localDialog.Closed += Forground_TextBlock_BrushSelector_Closed;
            }
        }
        /// <summary>
        /// Simple text is not handled here, so its foreground preview is refreshed only by the
        /// Closed handler.
        /// </summary>
        private void TextBlock_WorkingObject_MyForegroundPropertyChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PvTextBlockControl)
            {
                var localControl = sender as PvTextBlockControl;
                localControl.MyForegroundPropertyChanged -= TextBlock_WorkingObject_MyForegroundPropertyChanged;
                Ribbon.previewFontsFontForeground.Fill = localControl.MyForground.MyBrush;
            }
            else if (sender is PvLiveDataControl)
            {
                var localControl = sender as PvLiveDataControl;
                localControl.MyForegroundPropertyChanged -= TextBlock_WorkingObject_MyForegroundPropertyChanged;
                Ribbon.previewFontsFontForeground.Fill = localControl.MyForeground.MyBrush;
            }
            else if (sender is PvScrollingText)
            {
                var localControl = sender as PvScrollingText;
                localControl.MyForegroundPropertyChanged -= TextBlock_WorkingObject_MyForegroundPropertyChanged;
                Ribbon.previewFontsFontForeground.Fill = localControl.MyForground.MyBrush;
            }
        }
        /// <summary>
        /// Removes the change handler from the edited item and shows its final foreground, covering
        /// all four text types.
        /// </summary>
        private void Forground_TextBlock_BrushSelector_Closed(object sender, EventArgs e)
        {
            Dialogs.PvBrushSelectorDialog colorSelectionWindow = sender as Dialogs.PvBrushSelectorDialog;
            if (colorSelectionWindow.DependencyObject is PvTextBlockControl)
            {
                var localControl = colorSelectionWindow.DependencyObject as PvTextBlockControl;
                localControl.MyForegroundPropertyChanged -= TextBlock_WorkingObject_MyForegroundPropertyChanged;
                Ribbon.previewFontsFontForeground.Fill = localControl.MyForground.MyBrush;
            }
            else if (colorSelectionWindow.DependencyObject is PvLiveDataControl)
            {
                var localControl = colorSelectionWindow.DependencyObject as PvLiveDataControl;
                localControl.MyForegroundPropertyChanged -= TextBlock_WorkingObject_MyForegroundPropertyChanged;
                Ribbon.previewFontsFontForeground.Fill = localControl.MyForeground.MyBrush;
            }
            else if (colorSelectionWindow.DependencyObject is PvSimpleTextBlockControl)
            {
                var localControl = colorSelectionWindow.DependencyObject as PvSimpleTextBlockControl;
                localControl.MyForegroundPropertyChanged -= TextBlock_WorkingObject_MyForegroundPropertyChanged;
                Ribbon.previewFontsFontForeground.Fill = localControl.MyForeground.MyBrush;
            }
            else if (colorSelectionWindow.DependencyObject is PvScrollingText)
            {
                var localControl = colorSelectionWindow.DependencyObject as PvScrollingText;
                localControl.MyForegroundPropertyChanged -= TextBlock_WorkingObject_MyForegroundPropertyChanged;
                Ribbon.previewFontsFontForeground.Fill = localControl.MyForground.MyBrush;
            }
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        /// <summary>
        /// All three markers are cleared first; the alignment comes from the button's name and
        /// defaults to Center for an unknown name.
        /// </summary>
        private void Ribbon_ButtonJustify_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PvRibbonSmallButton;
            Ribbon.buttonFontsJustifyLeft_Selected.Visibility = Visibility.Collapsed;
            Ribbon.buttonFontsJustifyCenter_Selected.Visibility = Visibility.Collapsed;
            Ribbon.buttonFontsJustifyRight_Selected.Visibility = Visibility.Collapsed;
            var justify = TextAlignment.Center;
            switch (button.Name)
            {
                case "buttonFontsJustifyLeft":
                    justify = TextAlignment.Left;
                    break;
                case "buttonFontsJustifyCenter":
                    justify = TextAlignment.Center;
                    break;
                case "buttonFontsJustifyRight":
                    justify = TextAlignment.Right;
                    break;
            }

            // Only rich text blocks take the alignment, and only then is the marker named after
            // the clicked button plus _Selected shown; other types leave all markers hidden.
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                var workingObject = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                workingObject.MyTextAlignment = justify;
                (Ribbon.FindName(button.Name + "_Selected") as System.Windows.Shapes.Rectangle).Visibility = Visibility.Visible;
            }
        }
        #region Anti-Aliasing
        /// <summary>
        /// Toggles anti-aliasing on rich or scrolling text and mirrors the new value on the ribbon
        /// button.
        /// </summary>
        private void Ribbon_buttonFontAntiAliasing_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvTextBlockControl)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvTextBlockControl;
                localControl.AntiAliasing = !localControl.AntiAliasing;
                Ribbon.buttonFontAntiAliasing.IsSelected = localControl.AntiAliasing;
            }
            else if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                localControl.AntiAliasing = !localControl.AntiAliasing;
                Ribbon.buttonFontAntiAliasing.IsSelected = localControl.AntiAliasing;
            }
        }
        #endregion
        #endregion
        #region Align Buttons

        #region Menu Simple Actions

        /// <summary>
        /// The alignment is chosen by the button's Tag string set in XAML; an unknown tag does
        /// nothing, and GroupAlignment is disabled while nothing is selected.
        /// </summary>
        private void AlignmentButton_Click(object sender, RoutedEventArgs e)
        {
            PvRibbonSmallButton ribbonButton = sender as PvRibbonSmallButton;
            var localControl = paneDesign.SelectedPvUserControl  as IPvUserControl;
            switch (ribbonButton.Tag as String)
            {
                case "TOP_LEFT":
                    LayoutDesignHelper.Function_AlignTopLeft(localControl, this);
                    break;
                case "TOP":
                    LayoutDesignHelper.Function_AlignTop(localControl, this);
                    break;
                case "TOP_RIGHT":
                    LayoutDesignHelper.Function_AlignTopRight(localControl, this);
                    break;
                case "LEFT":
                    LayoutDesignHelper.Function_AlignLeft(localControl, this);
                    break;
                case "CENTER":
                    LayoutDesignHelper.Function_AlignCenter(localControl, this);
                    break;
                case "RIGHT":
                    LayoutDesignHelper.Function_AlignRight(localControl, this);
                    break;
                case "BOTTOM_LEFT":
                    LayoutDesignHelper.Function_AlignBottomLeft(localControl, this);
                    break;
                case "BOTTOM":
                    LayoutDesignHelper.Function_AlignBottom(localControl, this);
                    break;
                case "BOTTOM_RIGHT":
                    LayoutDesignHelper.Function_AlignBottomRight(localControl, this);
                    break;
            }
        }

        #endregion
        #region Editor Zoom
        /// <summary>
        /// Toggles toolbar auto-size and mirrors it on the ribbon button.
        /// </summary>
        private void Ribbon_buttonEditorZoomAuto_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.pvToolbar.IsAutoSize = !paneDesign.pvToolbar.IsAutoSize;
            Ribbon.buttonEditorZoomAuto.IsSelected = paneDesign.pvToolbar.IsAutoSize;
        }
        /// <summary>
        /// Keeps the ribbon button in step when the toolbar changes auto-size itself.
        /// </summary>
        void pvToolbar_OnAutoSizeStateChanged(object sender, RoutedEventArgs e)
        {
            Ribbon.buttonEditorZoomAuto.IsSelected = paneDesign.pvToolbar.IsAutoSize;
        }

        /// <summary>
        /// This code is for the edit zoom + and - controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ribbon_buttonEditorZoomPlus_Click(object sender, RoutedEventArgs e)
        {
            // A manual zoom step first leaves auto-size mode and clears the ribbon button, then
            // changes the slider by one; the slider keeps the value within its own range.
            if (paneDesign.pvToolbar.IsAutoSize)
            {
                paneDesign.pvToolbar.IsAutoSize = false;
                Ribbon.buttonEditorZoomAuto.IsSelected = paneDesign.pvToolbar.IsAutoSize;
            }
            paneDesign.pvToolbar.slider1.Value += 1.0;
        }
        private void Ribbon_buttonEditorZoomMinus_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.pvToolbar.IsAutoSize)
            {
                paneDesign.pvToolbar.IsAutoSize = false;
                Ribbon.buttonEditorZoomAuto.IsSelected = paneDesign.pvToolbar.IsAutoSize;
            }
            // Zoom out mirrors zoom in, stepping the slider down by one.
            paneDesign.pvToolbar.slider1.Value -= 1.0;
        }
        #endregion
        #region Editor Pixel Perfect
        private void Ribbon_buttonEditorShowPixels_Click(object sender, RoutedEventArgs e)
        {
            // Only the designer flag is toggled here; the ribbon button is updated by
            // Ribbon_PixelPerfectPropertyChanged.
            paneDesign.PixelPerfect = !paneDesign.PixelPerfect;
        }
        private void Ribbon_PixelPerfectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ribbon.buttonEditorShowPixels.IsSelected = paneDesign.PixelPerfect;
        }
        private void Ribbon_buttonEditorBoundingBorder_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PvRibbonSmallButton;
            // The ribbon button takes its state from the designer, while the classic menu item is
            // updated only by its own click handler.
            paneDesign.IsShowingBoundingBox = !paneDesign.IsShowingBoundingBox;
            button.IsSelected = paneDesign.IsShowingBoundingBox;
        }
        #endregion


        private void buttonAlignmentResizeMenu_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            // PointFromScreen of the screen origin gives the origin in the button's coordinates;
            // negating it gives the button's top-left on screen, and adding ActualHeight moves to
            // its bottom-left.
            Point pos = item.PointFromScreen(new Point(0, 0));
            pos.X = -pos.X;
            pos.Y = -pos.Y + item.ActualHeight;
            // The screen position is converted with TransformFromDevice before the DPI factor is
            // applied again below.
            Point transformed = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(pos);
            ContextMenus.PvRibbonContextMenuResize context = new ContextMenus.PvRibbonContextMenuResize();
            context.buttonDeveloperStretch.Click += buttonDeveloperStretch_Click;
            context.buttonDeveloperStretchHorizontal.Click += buttonDeveloperStretchHorizontal_Click;
            context.buttonDeveloperStretchVertical.Click += buttonDeveloperStretchVertical_Click;

            // The popup closes when it loses activation, unless it is an IPvContextMenu that
            // reports IsLeftOpen.
            context.Deactivated += contextMenu_Deactivated;
            // Traced at 120 DPI: a point of (400, 260) becomes (320, 208) after the transform,
            // then Left = 321 * 1.25 = 401.25 and Top = 207 * 1.25 = 258.75.
            context.Left = (transformed.X + 1.0) * (this.MyDPI.X / 96.0);
            context.Top = (transformed.Y - 1.0) * (this.MyDPI.Y / 96.0);
            context.AllowsTransparency = true;
            // Loaded starts the shared fade-and-slide entrance animation.
            context.Loaded += contextMenu_Loaded;
            context.Show();
        }
        private void buttonAlignmentAlignMenu_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            Point pos = item.PointFromScreen(new Point(0, 0));
            pos.X = -pos.X;
            pos.Y = -pos.Y + item.ActualHeight;
            Point transformed = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(pos);
            ContextMenus.PvRibbonContextMenuAlign context = new ContextMenus.PvRibbonContextMenuAlign();
            context.buttonDeveloperFit.Click += buttonDeveloperFit_Click;
            context.buttonDeveloperFitHorizontal.Click += buttonDeveloperFitHorizontal_Click;
            context.buttonDeveloperFitVertical.Click += buttonDeveloperFitVertical_Click;

            context.Deactivated += contextMenu_Deactivated;
            context.Left = (transformed.X + 1.0) * (this.MyDPI.X / 96.0);
            context.Top = (transformed.Y - 1.0) * (this.MyDPI.Y / 96.0);
            context.AllowsTransparency = true;
            context.Loaded += contextMenu_Loaded;
            context.Show();
        }
        private void buttonFontShadow_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            Point pos = item.PointFromScreen(new Point(0, 0));
            pos.X = -pos.X;
            pos.Y = -pos.Y + item.ActualHeight;
            Point transformed = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(pos);
            ContextMenus.PvRibbonContextMenuDropShadow context = new ContextMenus.PvRibbonContextMenuDropShadow();
            // The interop delegate is handed to the menu through its StupidWindowsForms property
            // for any windows it opens.
            context.StupidWindowsForms = EnableModelessKeyboardInterop;

            context.Deactivated += contextMenu_Deactivated;

            // Only items implementing IPvUserControlEffect get the shadow menu; for any other
            // selection the method returns before the menu is shown.
            if (paneDesign.SelectedPvUserControl is IPvUserControlEffect) context.MyControl = (paneDesign.SelectedPvUserControl as IPvUserControlEffect);
            else return;

            context.Left = (transformed.X + 1.0) * (this.MyDPI.X / 96.0);
            context.Top = (transformed.Y - 1.0) * (this.MyDPI.Y / 96.0);
            context.AllowsTransparency = true;
            context.Loaded += contextMenu_Loaded;
            // Shown as topmost so the menu stays above the editor while it is open.
            context.Topmost = true;
            context.Show();
        }
        private void buttonFontOutline_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            Point pos = item.PointFromScreen(new Point(0, 0));
            pos.X = -pos.X;
            pos.Y = -pos.Y + item.ActualHeight;
            Point transformed = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(pos);
            ContextMenus.PvRibbonContextMenuOutline context = new ContextMenus.PvRibbonContextMenuOutline();
            context.StupidWindowsForms = EnableModelessKeyboardInterop;

            context.Deactivated += contextMenu_Deactivated;
            // The selection is cast with as, so a non-outline item passes null to the menu.
            context.MyControl = paneDesign.SelectedPvUserControl as IPvOutlineUserControl;
            context.Left = (transformed.X + 1.0) * (this.MyDPI.X / 96.0);
            context.Top = (transformed.Y - 1.0) * (this.MyDPI.Y / 96.0);
            context.AllowsTransparency = true;
            context.Loaded += contextMenu_Loaded;
            context.Topmost = true;
            context.Show();
        }
        #region ALIGNMENT

        #region Resize
        /// <summary>
        /// Live data items are excluded from stretching and return before the window is
        /// re-activated.
        /// </summary>
        private void buttonDeveloperStretchVertical_Click(object sender, RoutedEventArgs e)
        {
            var localControl = paneDesign.SelectedPvUserControl as IPvUserControl;
            if (localControl is PvLiveDataControl)
            {
                return;
            }
            LayoutDesignHelper.Function_StretchVertical(localControl, this);
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        private void buttonDeveloperStretchHorizontal_Click(object sender, RoutedEventArgs e)
        {
            var localControl = paneDesign.SelectedPvUserControl as IPvUserControl;
            if (localControl is PvLiveDataControl)
            {
                return;
            }
            LayoutDesignHelper.Function_StretchHorizontal(localControl, this);
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        private void buttonDeveloperStretch_Click(object sender, RoutedEventArgs e)
        {
            var localControl = paneDesign.SelectedPvUserControl as IPvUserControl;
            if (localControl is PvLiveDataControl)
            {
                return;
            }
            LayoutDesignHelper.Function_StretchFill(localControl, this);
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        #endregion

        #region Align
        /// <summary>
        /// The fit commands follow the same pattern: live data is excluded, then the layout helper
        /// runs and the editor is activated again.
        /// </summary>
        private void buttonDeveloperFitVertical_Click(object sender, RoutedEventArgs e)
        {
            var localControl = paneDesign.SelectedPvUserControl as IPvUserControl;
            if (localControl is PvLiveDataControl)
            {
                return;
            }
            LayoutDesignHelper.Function_FitVertical(localControl, this);
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        private void buttonDeveloperFitHorizontal_Click(object sender, RoutedEventArgs e)
        {
            var localControl = paneDesign.SelectedPvUserControl as IPvUserControl;
            if (localControl is PvLiveDataControl)
            {
                return;
            }
            LayoutDesignHelper.Function_FitHorizontal(localControl, this);
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        private void buttonDeveloperFit_Click(object sender, RoutedEventArgs e)
        {
            var localControl = paneDesign.SelectedPvUserControl as IPvUserControl;
            if (localControl is PvLiveDataControl)
            {
                return;
            }
            LayoutDesignHelper.Function_FitAuto(localControl, this);
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        #endregion
        #endregion

        /// <summary>
        /// The image control is added to the designer before the file dialog opens; the dialog
        /// result only sets its source afterwards.
        /// </summary>
        private void Ribbon_buttonInsertImage_Click(object sender, RoutedEventArgs e)
        {
            PvImageControl wImageOutput = new PvImageControl(paneDesign, MySize);
            // One-shot handler: when the first source loads, the image is fitted if it is larger
            // than the message.
            wImageOutput.MySourcePropertyChanged += myNewItem_MySourcePropertyChanged;
            paneDesign.AddNewItem(wImageOutput);

            // Directory.Exists returns false for null, so the first insert starts in the common
            // Pictures folder.
            if (!Directory.Exists(this.LastPathToImage))
            {
                this.LastPathToImage = Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures);
            }
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "Select an Image...",
                Filter = "Image Files (*.BMP; *.JPG; *.GIF; *.PNG)|*.BMP;*.JPG;*.GIF;*.PNG|All Files |*.*",
                FilterIndex = 0,
                Multiselect = false,
                InitialDirectory = this.LastPathToImage,
                RestoreDirectory = false,
            };
            var result = dialog.ShowDialog();

            if (result.Value)
            {
                // The chosen file's folder is remembered for the next insert.
                wImageOutput.MySource = dialog.FileName;
                this.LastPathToImage = Path.GetDirectoryName(dialog.FileName);

                // save the file if not already set to
                if (wImageOutput.MySource != "Invalid Source" &&
                    EnableMediaContent &&
                    !wImageOutput.MySource.Contains(MediaContentFolderPath))
                {
                    string myGUID = MyGUID;
                    // For example, with a media folder M:\media the copy goes to M:\media plus a
                    // backslash and the window's GUID; the folder is created and added to a
                    // library the first time.
                    string subdirectory = MediaContentFolderPath + "\\" + myGUID;
                    if (!Directory.Exists(subdirectory))
                    {
                        Directory.CreateDirectory(subdirectory);
                        WindowsApi.AddFolderToLibrary("PrimeVue Media", subdirectory);
                    }
                    // Only the bare file name is kept, and an existing file with that name is left
                    // in place rather than overwritten.
                    string destination = subdirectory + "\\" + dialog.SafeFileName;
                    if (!File.Exists(destination))
                        File.Copy(dialog.FileName, destination);
                }
            }
        }

        /// <summary>
        /// Removes itself on first use, so the auto-fit happens only when the source is first set.
        /// </summary>
        void myNewItem_MySourcePropertyChanged(object sender, RoutedEventArgs e)
        {
            PvImageControl control = sender as PvImageControl;
            control.MySourcePropertyChanged -= myNewItem_MySourcePropertyChanged;
            if (control.ActualWidth > MySize.Width || control.ActualHeight > MySize.Height)
            {
                LayoutDesignHelper.Function_FitAuto(control, this);
            }
        }

        /// <summary>
        /// Opens the live data type popup under the button, positioned the same way as the
        /// alignment menus.
        /// </summary>
        private void Ribbon_buttonInsertLiveData_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            Point pos = item.PointFromScreen(new Point(0, 0));
            pos.X = -pos.X;
            pos.Y = -pos.Y + item.ActualHeight;
            Point transformed = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(pos);
            ContextMenus.PvRibbonContextMenuLiveDataTypes context = new ContextMenus.PvRibbonContextMenuLiveDataTypes();
            context.buttonInsertDate.Click += buttonInsertDate_Click;
            context.buttonInsertTemp.Click += buttonInsertTemp_Click;
            context.buttonInsertTime.Click += buttonInsertTime_Click;

            context.Deactivated += contextMenu_Deactivated;
            context.Left = (transformed.X + 1.0) * (this.MyDPI.X / 96.0);
            context.Top = (transformed.Y - 1.0) * (this.MyDPI.Y / 96.0);
            context.AllowsTransparency = true;
            context.Loaded += contextMenu_Loaded;
            context.Show();
        }
        /// <summary>
        /// Each live data insert uses the window's virtual pixel setting and a fixed data type.
        /// </summary>
        private void buttonInsertDate_Click(object sender, RoutedEventArgs e)
        {
            PvLiveDataControl wLiveDataOutput = new PvLiveDataControl(paneDesign, MySize, false);
            wLiveDataOutput.IsVirtualPixel = IsVirtualPixel;
            wLiveDataOutput.MyLiveDataType = LiveDataTypes.Date;
            paneDesign.AddNewItem(wLiveDataOutput);
        }
        private void buttonInsertTime_Click(object sender, RoutedEventArgs e)
        {
            PvLiveDataControl wLiveDataOutput = new PvLiveDataControl(paneDesign, MySize, false);
            wLiveDataOutput.IsVirtualPixel = IsVirtualPixel;
            wLiveDataOutput.MyLiveDataType = LiveDataTypes.Time;
            paneDesign.AddNewItem(wLiveDataOutput);
        }
        private void buttonInsertTemp_Click(object sender, RoutedEventArgs e)
        {
            PvLiveDataControl wLiveDataOutput = new PvLiveDataControl(paneDesign, MySize, false);
            wLiveDataOutput.IsVirtualPixel = IsVirtualPixel;
            wLiveDataOutput.MyLiveDataType = LiveDataTypes.Temperature;
            paneDesign.AddNewItem(wLiveDataOutput);
        }

        /// <summary>
        /// Same flow as image insert but for AVI and GIF movies; the copy condition here has no
        /// check of the media folder path.
        /// </summary>
        private void Ribbon_buttonInsertMovie_Click(object sender, RoutedEventArgs e)
        {
            PvMovieControl wImageOutput = new PvMovieControl(paneDesign, MySize);
            wImageOutput.MySourcePropertyChanged += Movie_myNewItem_MySourcePropertyChanged;
            paneDesign.AddNewItem(wImageOutput);

            if (!Directory.Exists(this.LastPathToVideo))
            {
                this.LastPathToVideo = Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos);
            }
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "Select a Movie...",
                Filter = "Movies (*.AVI; *.GIF)|*.AVI;*.GIF",
                FilterIndex = 0,
                Multiselect = false,
                InitialDirectory = this.LastPathToVideo,
                RestoreDirectory = true,
            };
            // RestoreDirectory is true here, so the dialog restores the process's current
            // directory afterwards, unlike image insert.
            var result = dialog.ShowDialog();
            if (result.Value)
            {
                wImageOutput.MySource = dialog.FileName;
                this.LastPathToVideo = Path.GetDirectoryName(dialog.FileName);

                if (wImageOutput.MySource != "Invalid Source" &&
                    EnableMediaContent)
                {
                    string myGUID = MyGUID;
                    string subdirectory = MediaContentFolderPath + "\\" + myGUID;
                    if (!Directory.Exists(subdirectory))
                    {
                        Directory.CreateDirectory(subdirectory);
                        WindowsApi.AddFolderToLibrary("PrimeVue Media", subdirectory);
                    }
                    string destination = subdirectory + "\\" + dialog.SafeFileName;
                    if (!File.Exists(destination))
                        File.Copy(dialog.FileName, destination);
                }
            }
        }

        /// <summary>
        /// One-shot fit for movies, the same as for images.
        /// </summary>
        void Movie_myNewItem_MySourcePropertyChanged(object sender, RoutedEventArgs e)
        {
            PvMovieControl control = sender as PvMovieControl;
            control.MySourcePropertyChanged -= Movie_myNewItem_MySourcePropertyChanged;
            if (control.ActualWidth > MySize.Width || control.ActualHeight > MySize.Height)
            {
                LayoutDesignHelper.Function_FitAuto(control, this);
            }
        }

        #endregion

        /// <summary>
        /// Rich text is created here; scrolling and simple text are created by the designer pane
        /// itself.
        /// </summary>
        private void Ribbon_buttonInsertText_Click(object sender, RoutedEventArgs e)
        {
            PvTextBlockControl wImageOutput = new PvTextBlockControl(paneDesign, MySize, false);
            paneDesign.AddNewItem(wImageOutput);
        }
        private void buttonInsertScrollingText_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.AddScrollingText();
        }
        private void buttonInsertSimpleText_Click(object sender, RoutedEventArgs e)
        {
            paneDesign.AddSimpleText();
        }
        #region LiveData
        /// <summary>
        /// Handlers are silenced while the type changes; the item's text must exactly match a
        /// LiveDataTypes member name, otherwise Enum.Parse throws ArgumentException.
        /// </summary>
        private void Ribbon_comboBoxLiveDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UnregisterNewRibbonEvents();
            ComboBox item = sender as ComboBox;

            if (paneDesign.SelectedPvUserControl is PvLiveDataControl)
            {
                var localControl = paneDesign.SelectedPvUserControl as PvLiveDataControl;
                localControl.MyLiveDataType = (LiveDataTypes)Enum.Parse(typeof(LiveDataTypes), (item.SelectedItem as ComboBoxItem).Content.ToString());
            }
            RegisterNewRibbonEvents();
        }
        #endregion
        /// <summary>
        /// The cast assumes a movie is selected, which holds because the Video tab is only visible
        /// for movie items.
        /// </summary>
        private void Ribbon_buttonVideoPlay_Click(object sender, RoutedEventArgs e)
        {
            (paneDesign.SelectedPvUserControl as PvMovieControl).Play();
            Ribbon.buttonVideoPlay.IsSelected = true;
            Ribbon.buttonVideoStop.IsSelected = false;
        }
        /// <summary>
        /// Stop mirrors Play and flips the two buttons' selected states.
        /// </summary>
        private void Ribbon_buttonVideoStop_Click(object sender, RoutedEventArgs e)
        {
            (paneDesign.SelectedPvUserControl as PvMovieControl).Stop();
            Ribbon.buttonVideoPlay.IsSelected = false;
            Ribbon.buttonVideoStop.IsSelected = true;
        }

        #region Animatio
        /// <summary>
        /// The animation list lives in the right pane, so this toggles that pane and mirrors its
        /// state.
        /// </summary>
        private void Ribbon_buttonAnimationsShowList_Click(object sender, RoutedEventArgs e)
        {
            this.IsShowingRightPane = !IsShowingRightPane;
            Ribbon.buttonAnimationsShowList.IsSelected = this.IsShowingRightPane;
        }

        /// <summary>
        /// Each storyboard template first gets its CallBeforePreview call, then its storyboard
        /// starts; this requires an animated item to be selected.
        /// </summary>
        private void Ribbon_buttonAnimationsPreview_Click(object sender, RoutedEventArgs e)
        {
            var x = paneDesign.SelectedPvUserControl as IPvAnimatedUserControl;
            foreach (var y in x.GetStoryboardTemplates())
            {
                y.CallBeforePreview();
                y.MyStoryboard.Begin();
            }
        }

        /// <summary>
        /// The button Tag names a class in the StoryboardTemplates namespace; Type.GetType is
        /// called without throwing and ignoring case, and an unknown name does nothing.
        /// </summary>
        private void Ribbon_AnimationItemClicked(object sender, RoutedEventArgs e)
        {
            PvRibbonBigButton button = e.OriginalSource as PvRibbonBigButton;
            String myTypeName = "MessageEditor_WPF.AnimationItems.StoryboardTemplates." + button.Tag;
            var animatedControl = paneDesign.SelectedPvUserControl as IPvAnimatedUserControl;
            Type myType = Type.GetType(myTypeName, false, true);
            if (myType != null)
            {
                StoryboardTemplate boardTemplate = null;
                // Looks for a template of that exact type already on the item, so each animation
                // type appears at most once.
                foreach (var l in animatedControl.GetStoryboardTemplates())
                {
                    if (l.GetType() == myType)
                    {
                        boardTemplate = l;
                        break;
                    }
                }
                // Selected means the template is being added; clicking again finds it and removes
                // it.
                button.IsSelected = boardTemplate == null;
                if (boardTemplate == null)
                {
                    // Created by name with the item and MySize as constructor arguments, through
                    // reflection in the calling assembly.
                    boardTemplate = Activator.CreateInstance(null, myTypeName, true, System.Reflection.BindingFlags.CreateInstance, null, new object[] { animatedControl as IPvUserControl, MySize }, null, null).Unwrap() as StoryboardTemplate;
                    animatedControl.AddStoryboardTemplate(boardTemplate);
                }
                else
                {
                    animatedControl.RemoveStoryboardTemplate(boardTemplate);
                }
            }
        }

        /// <summary>
        /// Each animation button is marked selected exactly when the item has a template of its
        /// type; with no animated item the buttons keep their previous state.
        /// </summary>
        private void Ribbon_UdpateAnimationItems()
        {
            var localIPvAnimatedUsercontrol = paneDesign.SelectedPvUserControl as IPvAnimatedUserControl;
            if (localIPvAnimatedUsercontrol != null)
            {
                foreach (var y in this.Ribbon.AnimationButtonList.Children)
                {
                    var z = y as PvRibbonBigButton;
                    Type myType = Type.GetType("MessageEditor_WPF.AnimationItems.StoryboardTemplates." + z.Tag, false, true);
                    bool isBatched = false;
                    foreach (var l in localIPvAnimatedUsercontrol.GetStoryboardTemplates())
                    {
                        if (l.GetType() == myType)
                        {
                            isBatched = true;
                            break;
                        }
                    }
                    z.IsSelected = isBatched;
                }
            }
        }
        #endregion

        /// <summary>
        /// The item's direction is chosen from the combobox entry's text, and any other text throws
        /// NotImplementedException.
        /// </summary>
        private void comboBoxScrollingTextDirection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                var scrolly = paneDesign.SelectedPvUserControl as PvScrollingText;
                var boxDirection = (Ribbon.comboBoxScrollingTextDirection.SelectedItem as ComboBoxItem).Content.ToString();
                switch (boxDirection)
                {
                    case "Left-to-Right":
                        scrolly.ScrollingDirection = FlowDirection.LeftToRight;
                        break;
                    case "Right-to-Left":
                        scrolly.ScrollingDirection = FlowDirection.RightToLeft;
                        break;
                    default:
                        throw new NotImplementedException("Scrolling Text Direction: Value not suported: " + boxDirection);
                }
            }
        }

        /// <summary>
        /// Only manual durations are parsed; text that does not parse falls back to the item's
        /// current duration or, when there is none, the selected slide's render length.
        /// </summary>
        private void textBoxScrollingTextDuration_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                PvScrollingText localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                if (!Ribbon.checkScrollingTextAutomaticDuration.IsChecked.Value)
                {
                    double num = Double.NaN;
                    try
                    {
                        num = Convert.ToDouble(Ribbon.textBoxScrollingTextDuration.Text);
                    }
                    catch
                    {
                        // For example, typing abc while the duration is 8 seconds keeps 8 seconds,
                        // though the text box still shows abc.
                        if (localControl.ScrollingDuration.HasValue)
                            num = localControl.ScrollingDuration.Value.TotalSeconds;
                        else
                            num = paneTimeline.SelectedFrame.MyRenderLength.TotalSeconds;
                    }
                    if (!Double.IsNaN(num)) localControl.ScrollingDuration = TimeSpan.FromSeconds(num);
                }
            }
        }

        /// <summary>
        /// Checking sets the duration back to automatic (null); unchecking starts from the selected
        /// slide's render length, and the text written here also passes through the TextChanged
        /// handler.
        /// </summary>
        private void checkScrollingTextAutomaticDuration_Checked(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                PvScrollingText localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                if (Ribbon.checkScrollingTextAutomaticDuration.IsChecked.Value)
                {
                    localControl.ScrollingDuration = null;
                    Ribbon.textBoxScrollingTextDuration.Text = "Automatic";
                    Ribbon.textBoxScrollingTextDuration.IsEnabled = false;
                    Ribbon.textBoxScrollingTextDuration.Foreground = Brushes.DimGray;
                }
                else
                {
                    localControl.ScrollingDuration = paneTimeline.SelectedFrame.MyRenderLength;
                    Ribbon.textBoxScrollingTextDuration.Text = paneTimeline.SelectedFrame.MyRenderLength.TotalSeconds.ToString();
                    Ribbon.textBoxScrollingTextDuration.IsEnabled = true;
                    Ribbon.textBoxScrollingTextDuration.Foreground = Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Moves focus to the scrolling text item's default property for editing.
        /// </summary>
        private void buttonScrollingTextEdit_Click(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                PvScrollingText localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                localControl.DefaultProperty.FocusProperty();
            }
        }

        /// <summary>
        /// The Repeat box maps directly to the item's Loop flag.
        /// </summary>
        private void checkScrollingTextRepeat_Checked(object sender, RoutedEventArgs e)
        {
            if (paneDesign.SelectedPvUserControl is PvScrollingText)
            {
                PvScrollingText localControl = paneDesign.SelectedPvUserControl as PvScrollingText;
                if (Ribbon.checkScrollingTextRepeat.IsChecked.Value)
                {
                    localControl.Loop = true;
                }
                else
                {
                    localControl.Loop = false;
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Holds the last omni menu so the Open and Save As handlers can detach its Deactivated
        /// handler and close it themselves.
        /// </summary>
        Dialogs.PvContextMenu contextMenu;
        private void omniButton_Click(object sender, RoutedEventArgs e)
        {
            Point pos = omniButton.PointFromScreen(new Point(0, 0));
            pos.X = -pos.X;
            pos.Y = -pos.Y + omniButton.ActualHeight;
            Point transformed = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(pos);
            contextMenu = new Dialogs.PvContextMenu();

            #region New Slideshow
            contextMenu.buttonNew.Click += RibbonContextMenu_buttonNew_Click; ;
            #endregion
            #region Open
            contextMenu.buttonOpen.Click += RibbonContextMenu_buttonOpen_Click; ;
            #endregion
            #region Save As
            contextMenu.buttonSaveAs.Click += RibbonContextMenu_buttonSaveAs_Click; ;
            #endregion
            #region Save
            contextMenu.buttonSave.Click += RibbonContextMenu_buttonSave_Click; ;
            // Save is enabled only when the save manager reports the message savable, and its text
            // colour follows that state.
            contextMenu.buttonSave.IsEnabled = MySaveManager.IsSavable;
            if (contextMenu.buttonSave.IsEnabled)
            {
                contextMenu.buttonSave.TextForeground = Brushes.White;
            }
            else
            {
                contextMenu.buttonSave.TextForeground = Brushes.Gray;
            }
            #endregion
            #region Exit
            contextMenu.buttonExit.Click += RibbonContextMenu_buttonExit_Click;
            #endregion

            contextMenu.Left = (transformed.X + 1.0) * (this.MyDPI.X / 96.0);
            contextMenu.Top = (transformed.Y - 1.0) * (this.MyDPI.Y / 96.0);
            contextMenu.AllowsTransparency = true;
            contextMenu.Loaded += contextMenu_Loaded;
            contextMenu.Deactivated += contextMenu_Deactivated;
            contextMenu.Show();
        }

        /// <summary>
        /// An IPvContextMenu that reports IsLeftOpen stays open when it loses activation; other
        /// popup windows close.
        /// </summary>
        void contextMenu_Deactivated(object sender, EventArgs e)
        {
            // if the preview or other small things are open, then the "alt tab out of this app leaves the lockout"
            Window window = sender as Window;
            if (window is ContextMenus.IPvContextMenu)
            {
                if (!(window as ContextMenus.IPvContextMenu).IsLeftOpen)
                    window.Close();
            }
            else
            {
                window.Close();
            }
        }

        /// <summary>
        /// New leaves the menu attached to Deactivated, so it closes when activation moves away.
        /// </summary>
        void RibbonContextMenu_buttonNew_Click(object sender, RoutedEventArgs e)
        {
            MySaveManager.New();
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        void RibbonContextMenu_buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            // Detached first so the file dialog taking activation does not close the menu during
            // Load; it is closed explicitly once Load returns.
            contextMenu.Deactivated -= contextMenu_Deactivated;
            MySaveManager.Load();
            contextMenu.Close();
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        void RibbonContextMenu_buttonSave_Click(object sender, RoutedEventArgs e)
        {
            MySaveManager.Save();
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        void RibbonContextMenu_buttonSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Same detach-then-close order as Open, around the Save As dialog.
            contextMenu.Deactivated -= contextMenu_Deactivated;
            MySaveManager.SaveAs();
            contextMenu.Close();
            this.Activate(); // https://github.com/dotnet/wpf/issues/48 - Alt-tab broken, 
        }
        /// <summary>
        /// The editor is activated before Close, so the unsaved-changes prompt from
        /// MainWindow_Closing appears on the editor.
        /// </summary>
        void RibbonContextMenu_buttonExit_Click(object sender, RoutedEventArgs e)
        {
            Activate();
            Close();
        }

        /// <summary>
        /// Every popup fades in over 150 ms while sliding from 80 pixels above its final place down
        /// to it.
        /// </summary>
        void contextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = sender as Window;
            if (!(window.RenderTransform is TranslateTransform))
                window.RenderTransform = new TranslateTransform();

            TranslateTransform tTrans = window.RenderTransform as TranslateTransform;
            DoubleAnimation fade = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(150),
                From = 0.0,
                To = 1.0,
                AccelerationRatio = 1.0,
            };
            window.BeginAnimation(OpacityProperty, fade);

            DoubleAnimation down = new DoubleAnimation
            {
                Duration = TimeSpan.FromMilliseconds(150),
                From = -80,
                To = 0.0,
                DecelerationRatio = 1.0,
            };
            tTrans.BeginAnimation(TranslateTransform.YProperty, down);
        }
    }
}
