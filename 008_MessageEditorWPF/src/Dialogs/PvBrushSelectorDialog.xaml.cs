/*
 * Lets the user pick a new brush for one dependency property, offering solid colour, monochrome
 * solid, two-stop gradient, image and movie tabs. The constructor first builds every colour tab's
 * channel menus and event wiring. It then reads the property's current value to choose the
 * starting tab and seed the editing fields, and Window_Loaded copies those seeds into the solid
 * and gradient pickers. Within each tab an HSV picker, per-channel context controls and text boxes
 * are kept in step by handlers that unsubscribe from one another while they write. A select button
 * writes a newly built brush back through DependencyObject.SetValue, records its type in
 * FinalSelectionBrushType and closes; the Closed handler uses that record to stop and dispose any
 * movie brush that did not end up in the property.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.DesignItems.Helpers;
using Microsoft.Win32;

namespace MessageEditor_WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for PvBrushSelectorDialog.xaml
    /// </summary>
    public partial class PvBrushSelectorDialog
    {
        /// <summary>
        /// Brush taken from the property when it held a PvSolidColorBrush; otherwise
        /// SelectDefaultTab sets it to Brushes.Red, so Window_Loaded always has a colour to seed
        /// the solid tab with.
        /// </summary>
        private SolidColorBrush MySolidColorBrush;
        /// <summary>
        /// Gradient read from the property, or a white-to-black horizontal LinearGradientBrush
        /// built in SelectDefaultTab; Window_Loaded reads its first two stops.
        /// </summary>
        private GradientBrush MyGradientBrush;
        /// <summary>
        /// Image brush shown in the image preview, set from the property or from a browsed file. If
        /// neither happened it stays null and the image select button writes nothing.
        /// </summary>
        private ImageBrush MyImageBrush;
        /// <summary>
        /// Movie brush that the property held when the dialog opened; comparing it with
        /// CurrentWorkingMovieBrush decides which of the two may be disposed.
        /// </summary>
        private MovieBrush MyMovieBrush;
        /// <summary>
        /// Stays null until a select button runs; PvBrushSelectorDialog_Closed treats null as
        /// cancel and otherwise only compares it with typeof(MovieBrush).
        /// </summary>
        private Type FinalSelectionBrushType;

        /// <summary>
        /// Context menu hosting the colour palette, opened under the template button on the solid
        /// tab.
        /// </summary>
        private ContextMenu paletteTemplatemenu;
        /// <summary>
        /// Each channel button gets its own ContextMenu holding one ContextColorChannelControl. The
        /// solid set (Red, Green, Blue, Alpha), the monochrome set (Alpha, Brightness) and the
        /// gradient set (five channels) are separate groups, each kept in step only by its own
        /// handlers.
        /// </summary>
        private ContextMenu ContextMenu_ButtonColorChannel_Red;
        private ContextMenu ContextMenu_ButtonColorChannel_Green;
        private ContextMenu ContextMenu_ButtonColorChannel_Blue;
        private ContextMenu ContextMenu_ButtonColorChannel_Alpha;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlRed;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlGreen;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlBlue;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlAlpha;
        private ContextMenu ContextMenu_ButtonColorChannel_AlphaMonochrome;
        private ContextMenu ContextMenu_ButtonColorChannel_BrightnessMonochrome;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlAlphaMonochrome;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlBrightnessMonochrome;
        private ContextMenu ContextMenu_ButtonColorChannel_Red_Gradient;
        private ContextMenu ContextMenu_ButtonColorChannel_Green_Gradient;
        private ContextMenu ContextMenu_ButtonColorChannel_Blue_Gradient;
        private ContextMenu ContextMenu_ButtonColorChannel_Alpha_Gradient;
        private ContextMenu ContextMenu_ButtonColorChannel_Brightness_Gradient;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlRed_Gradient;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlGreen_Gradient;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlBlue_Gradient;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlAlpha_Gradient;
        private GUIElements.PvColorPicker.ContextColorChannelControl controlBrightness_Gradient;
        /// <summary>
        /// Movie brush currently previewed on the movie tab: either the original MyMovieBrush or
        /// one created by browsing. Whichever is not written to the property is disposed on close
        /// or on the next browse.
        /// </summary>
        private MovieBrush CurrentWorkingMovieBrush;

        /// <summary>
        /// Target object and property passed to the constructor; every read of the current brush
        /// and every write of the chosen brush goes through this pair, and new movie brushes are
        /// bound to it too.
        /// </summary>
        public DependencyObject DependencyObject { get; protected set; }
        public DependencyProperty DependencyProperty { get; protected set; }
        /// <summary>
        /// When true, the solid tab is replaced by the monochrome tab and the gradient tab hides
        /// its RGB and HSV inputs in favour of a single brightness channel.
        /// </summary>
        public bool IsMonochrome { get; private set; }

        /// <summary>
        /// Only 1 and 2 are valid; the CurrentSelectedColorIndex setter throws
        /// NotImplementedException for any other value.
        /// </summary>
        private int _CurrentSelectedColorIndex = 1;
        private Color _Color1 = Colors.White;
        private Color _Color2 = Colors.Black;
        /// <summary>
        /// Initial text for the image URI; it only reaches the text box when the CurrentImageUri
        /// setter runs.
        /// </summary>
        private string _CurrentImageUri = "nothing selected...";

        public PvBrushSelectorDialog(DependencyObject DependencyObject, DependencyProperty DependencyProperty, bool IsMonochrome)
        {
            InitializeComponent();
            // InitializeTabs must run before SelectDefaultTab, because SelectDefaultTab can call
            // UpdateSafeValues_Monochrome, which writes to monochrome channel controls that
            // InitializeTabs creates. SelectDefaultTab also reads DependencyObject and
            // DependencyProperty, so those are assigned between the two calls.
            InitializeTabs();

            this.DependencyObject = DependencyObject;
            this.DependencyProperty = DependencyProperty;
            this.IsMonochrome = IsMonochrome;

            SelectDefaultTab();

            // When the edited object is an IPvUserControl, the dialog listens for its removal and
            // closes itself; other dependency objects get no such hook.
            var uc = DependencyObject as IPvUserControl;
            if (uc != null)
            {
                uc.OnSelfRemoved += myControl_OnSelfRemoved;
            }
        }

        /// <summary>
        /// Reads the property's current value and hides the tabs and gradient inputs that do not
        /// fit IsMonochrome. It then selects the tab matching the value's exact runtime type and
        /// seeds that tab's field, giving the other brush fields defaults. The value must be
        /// non-null, since GetType is called on it. It must also be exactly PvSolidColorBrush,
        /// PvGradientBrush, PvImageBrush or MovieBrush; a subclass or any other type ends in
        /// NotImplementedException.
        /// </summary>
        private void SelectDefaultTab()
        {
            var currentValueType = DependencyObject.GetValue(DependencyProperty).GetType();

            if (IsMonochrome)
            {
                // In monochrome mode the colour tab is collapsed and the gradient tab keeps only
                // its alpha and brightness inputs; the gradient HSV picker is Hidden rather than
                // Collapsed, so it still takes up its layout space.
                tabSolidColor.Visibility = Visibility.Collapsed;

                hSVControlGradient.Visibility = Visibility.Hidden;
                textBlockRedLabel.Visibility = Visibility.Collapsed;
                textBlockGreenLabel.Visibility = Visibility.Collapsed;
                textBlockBlueLabel.Visibility = Visibility.Collapsed;
                borderMetroTextBoxGradientRed.Visibility = Visibility.Collapsed;
                borderMetroTextBoxGradientGreen.Visibility = Visibility.Collapsed;
                borderMetroTextBoxGradientBlue.Visibility = Visibility.Collapsed;
                textBlockGradientHue.Visibility = Visibility.Collapsed;
                textBlockGradientSaturation.Visibility = Visibility.Collapsed;
                textBlockGradientBrightness.Visibility = Visibility.Collapsed;
                borderMetroButtonGradientRed.Visibility = Visibility.Collapsed;
                borderMetroButtonGradientGreen.Visibility = Visibility.Collapsed;
                borderMetroButtonGradientBlue.Visibility = Visibility.Collapsed;
                textBlockBrightnessLabel.Visibility = Visibility.Visible;
                borderMetroTextBoxGradientBrightness.Visibility = Visibility.Visible;
                borderMetroButtonGradientBrightness.Visibility = Visibility.Visible;
                
            }
            else
            {
                // In colour mode only the monochrome tab is removed; the gradient tab keeps its
                // full RGB and HSV inputs.
                tabSolidColorMonochrome.Visibility = Visibility.Collapsed;
            }

            // Exact type comparison; each branch reads the value again, casts it and takes the
            // wrapped WPF brush from MyBrush.
            if (currentValueType == typeof(PvSolidColorBrush))
            {
                var solidColorBrush = (PvSolidColorBrush) DependencyObject.GetValue(DependencyProperty);
                MySolidColorBrush = solidColorBrush.MyBrush as SolidColorBrush;
                // A monochrome dialog shows a solid brush on the monochrome tab and at once pushes
                // its colour into the monochrome previews, text boxes and channel controls; the
                // colour tab is seeded later, in Window_Loaded.
                if (IsMonochrome)
                {
                    tabSolidColorMonochrome.IsSelected = true;
                    UpdateSafeValues_Monochrome(MySolidColorBrush.Color);
                }
                else
                {
                    tabSolidColor.IsSelected = true;
                }
            }
            else if (currentValueType == typeof(PvGradientBrush))
            {
                var pvGradientBrush = (PvGradientBrush) DependencyObject.GetValue(DependencyProperty);
                MyGradientBrush = pvGradientBrush.MyBrush as GradientBrush;
                tabGradient.IsSelected = true;
            }
            else if (currentValueType == typeof(PvImageBrush))
            {
                var pvImageBrush = (PvImageBrush) DependencyObject.GetValue(DependencyProperty);
                MyImageBrush = pvImageBrush.MyBrush as ImageBrush;
                // The stored source URI reaches the text box through the CurrentImageUri setter,
                // and the brush itself becomes the preview background.
                CurrentImageUri = pvImageBrush.SourceURI;
                gridImagePreview.Background = MyImageBrush;
                tabImage.IsSelected = true;
            }
            else if (currentValueType == typeof (MovieBrush))
            {
                MyMovieBrush = DependencyObject.GetValue(DependencyProperty) as MovieBrush;
                // The original brush also starts as the working brush, so Closed and the browse
                // handler can tell whether a later browse replaced it.
                CurrentWorkingMovieBrush = MyMovieBrush;
                RegisterMovieEvents(CurrentWorkingMovieBrush);

                UpdateCurrentWorkingMovieBrush();
                tabMovie.IsSelected = true;
            }
            else
            {
                throw new NotImplementedException("Cannot find definition for: '" + currentValueType + "'");
            }

            // Defaults for the brush kinds not found in the property, so Window_Loaded can always
            // read a solid colour and two gradient stops.
            if (MySolidColorBrush == null)
            {
                MySolidColorBrush = Brushes.Red;
            }

            if (MyGradientBrush == null)
            {
                // Horizontal default whose start and end points match the GD0 geometry, so
                // Window_Loaded maps it to the GD0 button.
                MyGradientBrush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                };

                var stopA = new GradientStop {Offset = 0, Color = Colors.White};
                var stopB = new GradientStop {Offset = 1, Color = Colors.Black};

                // Clearing before adding leaves exactly stops 0 and 1, the two indexes
                // Window_Loaded reads.
                MyGradientBrush.GradientStops.Clear();
                MyGradientBrush.GradientStops.Add(stopA);
                MyGradientBrush.GradientStops.Add(stopB);

                // Goes through the Color1 and Color2 setters so the two stop swatch buttons are
                // painted; Window_Loaded sets both again from the stops.
                Color1 = Colors.White;
                Color2 = Colors.Black;
            }
        }

        /// <summary>
        /// Wires and builds the three colour tabs: solid, gradient and monochrome. Each
        /// CreateOptionsContextMenus call creates that tab's channel controls and subscribes their
        /// change handlers, so no channel control exists before this runs. RegisterEvents also
        /// hooks Closed, which the movie brush cleanup depends on.
        /// </summary>
        private void InitializeTabs()
        {
            RegisterEvents();
            CreateOptionsContextMenus();
            CreateColorPaletteControl();
            hSVControl1.OnColorChanged += hSVControl1_OnColorChanged;

            RegisterEvents_Gradient();
            CreateOptionsContextMenus_Gradient();
            hSVControlGradient.OnColorChanged += hSVControlGradient_OnColorChanged;

            RegisterEvents_Monochrome();
            CreateOptionsContextMenus_Monochrome();
        }

        /// <summary>
        /// Closes the dialog when the edited control reports that it removed itself; the IsLoaded
        /// check skips Close while the window is not loaded.
        /// </summary>
        private void myControl_OnSelfRemoved(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                Close();
            }
        }

        /// <summary>
        /// Disposes movie brushes that will not be used. After a non-movie selection the working
        /// movie brush is stopped and disposed even when it is the original, since the property now
        /// holds another brush. After a cancel only a brush created by browsing is disposed, and
        /// the original stays because it is still the property value. After a movie selection
        /// nothing is disposed here, as button_Video_Select_OnClick has already handled the
        /// original.
        /// </summary>
        private void PvBrushSelectorDialog_Closed(object sender, EventArgs e)
        {
            if (FinalSelectionBrushType != null)
            {
                if (FinalSelectionBrushType != typeof(MovieBrush) && CurrentWorkingMovieBrush != null)
                {
                    CurrentWorkingMovieBrush.Stop();
                    CurrentWorkingMovieBrush.Dispose();
                }
            }
            else //cancel button
            {
                if (MyMovieBrush != CurrentWorkingMovieBrush && CurrentWorkingMovieBrush != null)
                {
                    CurrentWorkingMovieBrush.Stop();
                    CurrentWorkingMovieBrush.Dispose();
                }
            }
        }

        #region Window Events

        /// <summary>
        /// Seeds the solid and gradient tabs from the fields set in SelectDefaultTab. The solid
        /// colour goes to controlAlpha, the control whose colour the solid select button writes,
        /// and to the HSV picker. The gradient needs at least two stops; only stops 0 and 1 are
        /// read, and the brush that GetCurrentGradientBrush later builds has just those two.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var alpha = MySolidColorBrush.Color;
            controlAlpha.CurrentColor = alpha;
            alpha.A = 255;
            hSVControl1.MyColor = MySolidColorBrush.Color;

            var myGradientStop0 = MyGradientBrush.GradientStops[0];
            var myGradientStop1 = MyGradientBrush.GradientStops[1];
            Color1 = myGradientStop0.Color;
            Color2 = myGradientStop1.Color;
            // Selecting stop 1 loads Color1 into the gradient alpha control and HSV picker, so the
            // gradient inputs start on the first stop.
            CurrentSelectedColorIndex = 1;

            // Maps the gradient's geometry back to a direction button. Linear brushes are compared
            // by exact points: (0,0)→(1,0) is GD0, (0,0)→(1,1) is GD45, (0,1)→(0,0) is GD90, and
            // any other pair shows as GD135. Any non-linear gradient shows as GD360, and each
            // assignment also redraws the preview.
            var myLinearGradientBrush = MyGradientBrush as LinearGradientBrush;
            if (myLinearGradientBrush != null)
            {
                if (myLinearGradientBrush.StartPoint == new Point(0, 0) && myLinearGradientBrush.EndPoint == new Point(1, 0))
                {
                    MyGradientBrushType = GradientBrushTypes.GD0;
                }
                else if (myLinearGradientBrush.StartPoint == new Point(0, 0) && myLinearGradientBrush.EndPoint == new Point(1, 1))
                {
                    MyGradientBrushType = GradientBrushTypes.GD45;
                }
                else if (myLinearGradientBrush.StartPoint == new Point(0, 1) && myLinearGradientBrush.EndPoint == new Point(0, 0))
                {
                    MyGradientBrushType = GradientBrushTypes.GD90;
                }
                else
                {
                    MyGradientBrushType = GradientBrushTypes.GD135;
                }
            }
            else
            {
                MyGradientBrushType = GradientBrushTypes.GD360;
            }
        }

        #endregion

        #region Monochrome Events

        /// <summary>
        /// Writes a solid brush built from controlAlpha.CurrentColor, which the HSV, swatch and
        /// channel handlers keep current with both RGB and alpha. FinalSelectionBrushType is set
        /// before Close so the Closed handler sees a selection rather than a cancel.
        /// </summary>
        private void borderMetroButtonSelect_OnClick(object sender, RoutedEventArgs e)
        {
            FinalSelectionBrushType = typeof(PvSolidColorBrush);
            var brush = new SolidColorBrush(controlAlpha.CurrentColor);
            DependencyObject.SetValue(DependencyProperty, new PvSolidColorBrush(brush));
            Close();
        }

        /// <summary>
        /// Same as the colour select, but the colour comes from controlAlphaMonochrome, which
        /// UpdateSafeValues_Monochrome sets to the full grey colour including its alpha.
        /// </summary>
        private void borderMetroButtonSelectMonochrome_OnClick(object sender, RoutedEventArgs e)
        {
            FinalSelectionBrushType = typeof(PvSolidColorBrush);
            var brush = new SolidColorBrush(controlAlphaMonochrome.CurrentColor);
            DependencyObject.SetValue(DependencyProperty, new PvSolidColorBrush(brush));
            Close();
        }

        /// <summary>
        /// Subscribes the shared handler on all four solid-tab channel controls;
        /// ChannelControl_OnColorChanged pairs it with UnregisterChannelSelecterEvents around its
        /// writes to the sibling controls.
        /// </summary>
        private void RegisterChannelSelecterEvents()
        {
            controlRed.OnColorChanged += ChannelControl_OnColorChanged;
            controlGreen.OnColorChanged += ChannelControl_OnColorChanged;
            controlBlue.OnColorChanged += ChannelControl_OnColorChanged;
            controlAlpha.OnColorChanged += ChannelControl_OnColorChanged;
        }

        private void UnregisterChannelSelecterEvents()
        {
            controlRed.OnColorChanged -= ChannelControl_OnColorChanged;
            controlGreen.OnColorChanged -= ChannelControl_OnColorChanged;
            controlBlue.OnColorChanged -= ChannelControl_OnColorChanged;
            controlAlpha.OnColorChanged -= ChannelControl_OnColorChanged;
        }

        /// <summary>
        /// Builds one context menu per solid-tab channel, each holding a ContextColorChannelControl
        /// set to that channel. The matching button is tagged with a ColorChannelButtons value that
        /// ButtonColorChannel_OnClick reads to pick the menu. Each menu takes its control's
        /// background, and the negative margin pulls the control out into the menu's padding. The
        /// handlers are subscribed last, once all four controls exist.
        /// </summary>
        private void CreateOptionsContextMenus()
        {
            ContextMenu_ButtonColorChannel_Red = new ContextMenu();
            ContextMenu_ButtonColorChannel_Green = new ContextMenu();
            ContextMenu_ButtonColorChannel_Blue = new ContextMenu();
            ContextMenu_ButtonColorChannel_Alpha = new ContextMenu();

            controlRed = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlGreen = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlBlue = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlAlpha = new GUIElements.PvColorPicker.ContextColorChannelControl();

            controlRed.Channel = GUIElements.PvColorPicker.ColorChannelType.Red;
            controlGreen.Channel = GUIElements.PvColorPicker.ColorChannelType.Green;
            controlBlue.Channel = GUIElements.PvColorPicker.ColorChannelType.Blue;
            controlAlpha.Channel = GUIElements.PvColorPicker.ColorChannelType.Alpha;

            controlRed.Margin = new Thickness(-2, -3, 0, -3);
            controlGreen.Margin = new Thickness(-2, -3, 0, -3);
            controlBlue.Margin = new Thickness(-2, -3, 0, -3);
            controlAlpha.Margin = new Thickness(-2, -3, 0, -3);

            ContextMenu_ButtonColorChannel_Red.Background = controlRed.Background;
            ContextMenu_ButtonColorChannel_Green.Background = controlGreen.Background;
            ContextMenu_ButtonColorChannel_Blue.Background = controlBlue.Background;
            ContextMenu_ButtonColorChannel_Alpha.Background = controlAlpha.Background;

            ContextMenu_ButtonColorChannel_Red.Width = 50;
            ContextMenu_ButtonColorChannel_Green.Width = 50;
            ContextMenu_ButtonColorChannel_Blue.Width = 50;
            ContextMenu_ButtonColorChannel_Alpha.Width = 50;

            borderMetroButtonRed.Tag = ColorChannelButtons.Red;
            borderMetroButtonGreen.Tag = ColorChannelButtons.Green;
            borderMetroButtonBlue.Tag = ColorChannelButtons.Blue;
            borderMetroButtonAlpha.Tag = ColorChannelButtons.Alpha;

            ContextMenu_ButtonColorChannel_Red.Items.Add(controlRed);
            ContextMenu_ButtonColorChannel_Green.Items.Add(controlGreen);
            ContextMenu_ButtonColorChannel_Blue.Items.Add(controlBlue);
            ContextMenu_ButtonColorChannel_Alpha.Items.Add(controlAlpha);

            RegisterChannelSelecterEvents();
        }

        /// <summary>
        /// Creates the palette menu once: a 262-wide palette inside a 270-wide menu. Its preview,
        /// select and end-preview events drive the palette preview rectangle and the HSV picker.
        /// </summary>
        private void CreateColorPaletteControl()
        {
            paletteTemplatemenu = new ContextMenu();
            var colorPaletteControl = new GUIElements.PvColorPicker.ColorPaletteControl { Width = 262 };
            paletteTemplatemenu.Background = colorPaletteControl.Background;
            paletteTemplatemenu.Items.Add(colorPaletteControl);
            paletteTemplatemenu.Width = 270;
            colorPaletteControl.Margin = new Thickness(-2, -3, 0, -3);
            colorPaletteControl.OnColorPreview += colorPaletteControl1_OnColorPreview;
            colorPaletteControl.OnColorSelected += colorPaletteControl1_OnColorSelected;
            colorPaletteControl.EndColorPreview += colorPaletteControl1_EndColorPreview;
        }

        /// <summary>
        /// Besides wiring the solid-tab channel buttons, this hooks Closed, so movie brush cleanup
        /// on close depends on it having run.
        /// </summary>
        private void RegisterEvents()
        {
            Closed += PvBrushSelectorDialog_Closed;

            borderMetroButtonRed.OnClick += ButtonColorChannel_OnClick;
            borderMetroButtonGreen.OnClick += ButtonColorChannel_OnClick;
            borderMetroButtonBlue.OnClick += ButtonColorChannel_OnClick;
            borderMetroButtonAlpha.OnClick += ButtonColorChannel_OnClick;
        }

        /// <summary>
        /// Values stored in channel buttons' Tag. The monochrome brightness button is tagged Green,
        /// which ButtonColorChannel_OnClick_Monochrome maps to the brightness menu, while the
        /// gradient brightness button uses Brightness.
        /// </summary>
        private enum ColorChannelButtons
        {
            Red,
            Green,
            Blue,
            Alpha,
            Brightness,
        }

        /// <summary>
        /// The Tag set in CreateOptionsContextMenus selects both the channel menu and the text box
        /// it is anchored to.
        /// </summary>
        private void ButtonColorChannel_OnClick(object sender, RoutedEventArgs e)
        {
            var btn = (ColorChannelButtons) ((sender as GUIElements.BorderMetroButton).Tag);

            ContextMenu menuToShow = null;
            GUIElements.BorderMetroTextBox textBoxTarget = null;

            switch (btn)
            {
                case ColorChannelButtons.Red:
                    menuToShow = ContextMenu_ButtonColorChannel_Red;
                    textBoxTarget = borderMetroTextBoxRed;
                    break;
                case ColorChannelButtons.Green:
                    menuToShow = ContextMenu_ButtonColorChannel_Green;
                    textBoxTarget = borderMetroTextBoxGreen;
                    break;
                case ColorChannelButtons.Blue:
                    menuToShow = ContextMenu_ButtonColorChannel_Blue;
                    textBoxTarget = borderMetroTextBoxBlue;
                    break;
                case ColorChannelButtons.Alpha:
                    menuToShow = ContextMenu_ButtonColorChannel_Alpha;
                    textBoxTarget = borderMetroTextBoxAlpha;
                    break;
            }

            // Placement Right against the text box opens the channel control beside the value it
            // edits, and setting IsOpen shows the menu on a normal click.
            menuToShow.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            menuToShow.PlacementTarget = textBoxTarget;
            menuToShow.IsOpen = true;
        }

        /// <summary>
        /// The picker's alpha is replaced by the one held in controlAlpha, so changing hue or
        /// brightness keeps the current transparency. For example, picking R=255, G=0, B=128 while
        /// controlAlpha has A=64 sends A=64, R=255, G=0, B=128 to all four channel controls and to
        /// the text boxes.
        /// </summary>
        private void hSVControl1_OnColorChanged(object sender, RoutedEventArgs e)
        { 
            var newColor = hSVControl1.MyColor;
            newColor.A = controlAlpha.CurrentColor.A;
            controlRed.CurrentColor = newColor;
            controlGreen.CurrentColor = newColor;
            controlBlue.CurrentColor = newColor;
            controlAlpha.CurrentColor = newColor; 
            UpdateSafeValues(newColor);
        }

        /// <summary>
        /// Refreshes the display only: one preview keeps the alpha, the other forces A=255 to show
        /// the opaque colour, and the text boxes show the raw channel bytes. The H, S and B labels
        /// read the picker rather than currentColor, so both callers set hSVControl1.MyColor first.
        /// Math.Round uses round-half-to-even, so a saturation of 0.125 shows as "S: 12%".
        /// </summary>
        private void UpdateSafeValues(Color currentColor)
        {
            Color solidColor = currentColor;
            solidColor.A = 255;

            rectanglePreviewAlpha.Fill = new SolidColorBrush(currentColor);
            rectanglePreview.Fill = new SolidColorBrush(solidColor);
            borderMetroTextBoxRed.Text = currentColor.R.ToString();
            borderMetroTextBoxGreen.Text = currentColor.G.ToString();
            borderMetroTextBoxBlue.Text = currentColor.B.ToString();
            borderMetroTextBoxAlpha.Text = currentColor.A.ToString();

            textBlockHue.Text = "H: " + Math.Round(hSVControl1.Hue, 0) + "°";
            textBlockBrightness.Text = "B: " + Math.Round(hSVControl1.Brightness * 100, 0) + "%";
            textBlockSaturation.Text = "S: " + Math.Round(hSVControl1.Saturation * 100, 0) + "%";
        }

        private string GetClosestColorName(Color color)
        {
            foreach (var propertyInfo in typeof(Colors).GetProperties())
            {
                if (Color.AreClose((Color)propertyInfo.GetValue(null, null), color))
                {
                    return propertyInfo.Name;
                }
            }

            return "";
        }

        /// <summary>
        /// Shows a hovered palette colour at full opacity. Passing null to BeginAnimation first
        /// removes any running or held fade from EndColorPreview; otherwise the animated opacity
        /// would override the local value of 1.
        /// </summary>
        private void colorPaletteControl1_OnColorPreview(object sender, RoutedEventArgs e)
        {
            var newColor = (Color)e.OriginalSource;
            rectanglePalettePreview.BeginAnimation(OpacityProperty, null);
            rectanglePalettePreview.Opacity = 1;
            rectanglePalettePreview.Fill = new SolidColorBrush(newColor);
        }

        /// <summary>
        /// Fades the palette preview to 0 over 200 ms; with the default HoldEnd fill behaviour the
        /// opacity stays at 0 until the next preview clears the animation.
        /// </summary>
        private void colorPaletteControl1_EndColorPreview(object sender, RoutedEventArgs e)
        {
            var newAnimation = new System.Windows.Media.Animation.DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200)
            };
            rectanglePalettePreview.BeginAnimation(OpacityProperty, newAnimation);
        }

        /// <summary>
        /// Selecting a palette colour only sets the HSV picker; the channel controls, text boxes
        /// and alpha update through hSVControl1_OnColorChanged if the picker raises OnColorChanged
        /// for that change.
        /// </summary>
        private void colorPaletteControl1_OnColorSelected(object sender, RoutedEventArgs e)
        {
            var newColor = (Color)e.OriginalSource;
            hSVControl1.MyColor = newColor;
        }

        /// <summary>
        /// Spreads a change from one channel menu to the rest of the solid tab. The picker's
        /// handler is detached while MyColor is set, so the picker does not push its colour back
        /// through hSVControl1_OnColorChanged. The channel handlers are detached while the other
        /// three controls are written, and the sender is skipped because it already holds the
        /// colour.
        /// </summary>
        private void ChannelControl_OnColorChanged(object sender, RoutedEventArgs e)
        {
            var senderChannelControl = sender as GUIElements.PvColorPicker.ContextColorChannelControl;
            var currentColor = senderChannelControl.CurrentColor;
            hSVControl1.OnColorChanged -= hSVControl1_OnColorChanged;
            hSVControl1.MyColor = currentColor;
            UpdateSafeValues(currentColor);
            hSVControl1.OnColorChanged += hSVControl1_OnColorChanged;

            UnregisterChannelSelecterEvents();
            if (controlRed != senderChannelControl)
            {
                controlRed.CurrentColor = currentColor;
            }
            if (controlGreen != senderChannelControl)
            {
                controlGreen.CurrentColor = currentColor;
            }
            if (controlBlue != senderChannelControl)
            {
                controlBlue.CurrentColor = currentColor;
            }
            if (controlAlpha != senderChannelControl)
            {
                controlAlpha.CurrentColor = currentColor;
            }
            RegisterChannelSelecterEvents();
        }

        #region Tabs

        #region Tab1

        /// <summary>
        /// Opens the palette menu under the template button; the menu was built once in
        /// CreateColorPaletteControl and is reused.
        /// </summary>
        private void borderMetroButtonTemplate_OnClick(object sender, RoutedEventArgs e)
        {
            paletteTemplatemenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            paletteTemplatemenu.PlacementTarget = borderMetroButtonTemplate;
            paletteTemplatemenu.IsOpen = true;
        }

        /// <summary>
        /// On a swatch click, controlAlpha gets the swatch colour with A forced to 255 before the
        /// HSV picker changes. If the picker's change handler runs, it then copies A=255 from
        /// controlAlpha, so a swatch always yields an opaque colour. The sender must be a Border
        /// whose Background is a SolidColorBrush.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var solidColorBrush = (sender as Border).Background as SolidColorBrush;
            controlAlpha.CurrentColor = Color.FromArgb(255, solidColorBrush.Color.R, solidColorBrush.Color.G, solidColorBrush.Color.B);
            hSVControl1.MyColor = solidColorBrush.Color;
        }

        private void borderMetroTextBox_OnValidatedText(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Subscribe and unsubscribe pair for the two monochrome controls, used by
        /// ChannelControlMonochrome_OnColorChanged and UpdateSafeValues_Monochrome around their own
        /// writes.
        /// </summary>
        private void RegisterMonochromeChannelSelecterEvents()
        {
            controlAlphaMonochrome.OnColorChanged += ChannelControlMonochrome_OnColorChanged;
            controlBrightnessMonochrome.OnColorChanged += ChannelControlMonochrome_OnColorChanged;
        }

        private void UnregisterMonochromeChannelSelecterEvents()
        {
            controlAlphaMonochrome.OnColorChanged -= ChannelControlMonochrome_OnColorChanged;
            controlBrightnessMonochrome.OnColorChanged -= ChannelControlMonochrome_OnColorChanged;
        }

        /// <summary>
        /// Builds the brightness (Gray channel) and alpha menus for the monochrome tab, with both
        /// controls starting at black. The brightness button's Tag is Green, the value
        /// ButtonColorChannel_OnClick_Monochrome maps to the brightness menu.
        /// </summary>
        private void CreateOptionsContextMenus_Monochrome()
        {
            ContextMenu_ButtonColorChannel_AlphaMonochrome = new ContextMenu();
            ContextMenu_ButtonColorChannel_BrightnessMonochrome = new ContextMenu();

            controlBrightnessMonochrome = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlAlphaMonochrome = new GUIElements.PvColorPicker.ContextColorChannelControl();

            controlBrightnessMonochrome.Channel = GUIElements.PvColorPicker.ColorChannelType.Gray;
            controlAlphaMonochrome.Channel = GUIElements.PvColorPicker.ColorChannelType.Alpha;

            controlBrightnessMonochrome.CurrentColor = Colors.Black;
            controlAlphaMonochrome.CurrentColor = Colors.Black;

            controlBrightnessMonochrome.Margin = new Thickness(-2, -3, 0, -3);
            controlAlphaMonochrome.Margin = new Thickness(-2, -3, 0, -3);

            ContextMenu_ButtonColorChannel_AlphaMonochrome.Background = controlAlphaMonochrome.Background;
            ContextMenu_ButtonColorChannel_BrightnessMonochrome.Background = controlBrightnessMonochrome.Background;

            ContextMenu_ButtonColorChannel_AlphaMonochrome.Width = 50;
            ContextMenu_ButtonColorChannel_BrightnessMonochrome.Width = 50;

            borderMetroButtonBrightnessMonochrome.Tag = ColorChannelButtons.Green;
            borderMetroButtonAlphaMonochrome.Tag = ColorChannelButtons.Alpha;

            ContextMenu_ButtonColorChannel_BrightnessMonochrome.Items.Add(controlBrightnessMonochrome);
            ContextMenu_ButtonColorChannel_AlphaMonochrome.Items.Add(controlAlphaMonochrome);

            RegisterMonochromeChannelSelecterEvents();
        }

        private void RegisterEvents_Monochrome()
        {
            borderMetroButtonBrightnessMonochrome.OnClick += ButtonColorChannel_OnClick_Monochrome;
            borderMetroButtonAlphaMonochrome.OnClick += ButtonColorChannel_OnClick_Monochrome;
        }

        /// <summary>
        /// Opens the monochrome brightness or alpha menu beside its text box; only the Green and
        /// Alpha tags set in CreateOptionsContextMenus_Monochrome are handled.
        /// </summary>
        private void ButtonColorChannel_OnClick_Monochrome(object sender, RoutedEventArgs e)
        {
            var btn = (ColorChannelButtons)((sender as GUIElements.BorderMetroButton).Tag);

            ContextMenu menuToShow = null;
            GUIElements.BorderMetroTextBox textBoxTarget = null;

            switch (btn)
            {
                case ColorChannelButtons.Green:
                    menuToShow = ContextMenu_ButtonColorChannel_BrightnessMonochrome;
                    textBoxTarget = borderMetroTextBoxBrightnessMonochrome;
                    break;
                case ColorChannelButtons.Alpha:
                    menuToShow = ContextMenu_ButtonColorChannel_AlphaMonochrome;
                    textBoxTarget = borderMetroTextBoxAlphaMonochrome;
                    break;
            }

            menuToShow.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            menuToShow.PlacementTarget = textBoxTarget;
            menuToShow.IsOpen = true;
        }

        /// <summary>
        /// A brightness change keeps the alpha held by the alpha control. For example, if the
        /// brightness control reports A=255, R=G=B=90 while the alpha control holds A=40, the
        /// result is A=40, R=G=B=90. An alpha change is used as reported. The display update comes
        /// first, then the non-sender control is set to the same colour with handlers detached.
        /// </summary>
        private void ChannelControlMonochrome_OnColorChanged(object sender, RoutedEventArgs e)
        {
            var senderChannelControl = sender as GUIElements.PvColorPicker.ContextColorChannelControl;
            var currentColor = senderChannelControl.CurrentColor;
            if (senderChannelControl == controlBrightnessMonochrome)
            {
                currentColor.A = controlAlphaMonochrome.CurrentColor.A;
            }
            UpdateSafeValues_Monochrome(currentColor);

            UnregisterMonochromeChannelSelecterEvents();
            if (controlBrightnessMonochrome != senderChannelControl)
            {
                controlBrightnessMonochrome.CurrentColor = currentColor;
            }
            if (controlAlphaMonochrome != senderChannelControl)
            {
                controlAlphaMonochrome.CurrentColor = currentColor;
            }
            RegisterMonochromeChannelSelecterEvents();
        }

        /// <summary>
        /// On a monochrome swatch click, the swatch colour, including its alpha, goes straight to
        /// the previews, text boxes and both channel controls. The sender must be a Border with a
        /// SolidColorBrush background.
        /// </summary>
        private void Border_MouseLeftButtonDown_Monochrome(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var solidColorBrush = (sender as Border).Background as SolidColorBrush;
            UpdateSafeValues_Monochrome(solidColorBrush.Color);
        }

        /// <summary>
        /// Sets every monochrome display from one colour. The brightness text shows only R, since
        /// the colour is expected to be grey with R=G=B. The alpha control gets the colour as is
        /// and the brightness control gets its opaque version; for example, A=128, R=G=B=200 shows
        /// "128" and "200" and gives the brightness control A=255, R=G=B=200. Handlers are detached
        /// around these writes, so any OnColorChanged they raise is not handled.
        /// </summary>
        private void UpdateSafeValues_Monochrome(Color currentColor)
        {
            Color solidColor = currentColor;
            solidColor.A = 255;

            rectangleMonochromePreviewAlpha.Fill = new SolidColorBrush(currentColor);
            rectangleMonochromePreview.Fill = new SolidColorBrush(solidColor);
            borderMetroTextBoxAlphaMonochrome.Text = currentColor.A.ToString();
            borderMetroTextBoxBrightnessMonochrome.Text = currentColor.R.ToString();

            UnregisterMonochromeChannelSelecterEvents();
            controlAlphaMonochrome.CurrentColor = currentColor;
            controlBrightnessMonochrome.CurrentColor = solidColor;
            RegisterMonochromeChannelSelecterEvents();
        }

        /// <summary>
        /// Rebuilds a grey colour from the two monochrome text boxes, repeating the brightness byte
        /// in R, G and B. Convert.ToInt32 throws FormatException on empty or non-numeric text. In
        /// the default unchecked context the byte cast keeps only the low eight bits, so 300
        /// becomes 44 and -1 becomes 255.
        /// </summary>
        private void borderMetroTextBox_OnValidatedText_Monochrome(object sender, RoutedEventArgs e)
        {
            byte alpha = (byte) Convert.ToInt32(borderMetroTextBoxAlphaMonochrome.Text);
            byte color = (byte) Convert.ToInt32(borderMetroTextBoxBrightnessMonochrome.Text);

            var newColor = Color.FromArgb(alpha, color, color, color);
            UpdateSafeValues_Monochrome(newColor);
        }

        #endregion

        #region Tab2

        /// <summary>
        /// Selects which gradient stop the gradient tab edits. It highlights only that stop's
        /// swatch button and loads the stop's stored colour into the alpha control and HSV picker.
        /// </summary>
        private int CurrentSelectedColorIndex
        {
            get { return _CurrentSelectedColorIndex; }
            set
            {
                _CurrentSelectedColorIndex = value;
                borderMetroButtonGradientColor1.IsSelected = false;
                borderMetroButtonGradientColor2.IsSelected = false;
                switch (value)
                {
                    case 1:
                        borderMetroButtonGradientColor1.IsSelected = true;
                        controlAlpha_Gradient.CurrentColor = Color1;
                        hSVControlGradient.MyColor = Color1;
                        break;
                    case 2:
                        borderMetroButtonGradientColor2.IsSelected = true;
                        controlAlpha_Gradient.CurrentColor = Color2;
                        hSVControlGradient.MyColor = Color2;
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Colour of the stop at offset 0; the setter also repaints the stop 1 swatch button.
        /// </summary>
        private Color Color1
        {
            get { return _Color1; }
            set
            {
                _Color1 = value;
                borderMetroButtonGradientColor1.Background = new SolidColorBrush(value);
            }
        }

        /// <summary>
        /// Colour of the stop at offset 1; the setter also repaints the stop 2 swatch button.
        /// </summary>
        private Color Color2
        {
            get { return _Color2; }
            set
            {
                _Color2 = value;
                borderMetroButtonGradientColor2.Background = new SolidColorBrush(value);
            }
        }

        /// <summary>
        /// Reads or writes Color1 or Color2 according to CurrentSelectedColorIndex, so channel and
        /// picker edits land on whichever stop is selected.
        /// </summary>
        private Color CurrentSelectedGradientColor
        {
            get
            {
                Color returnColor = Colors.Transparent;
                switch (CurrentSelectedColorIndex)
                {
                    case 1:
                        returnColor = Color1;
                        break;
                    case 2:
                        returnColor = Color2;
                        break;
                    default:
                        throw new NotImplementedException();
                }
                return returnColor;
            }
            set
            {
                switch (CurrentSelectedColorIndex)
                {
                    case 1:
                        Color1 = value;
                        break;
                    case 2:
                        Color2 = value;
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Starts at GD0; Window_Loaded sets the value derived from the loaded gradient.
        /// </summary>
        private GradientBrushTypes _MyGradientBrushType = GradientBrushTypes.GD0;

        /// <summary>
        /// Setting a direction highlights exactly its button and redraws the gradient preview from
        /// Color1, Color2 and the new direction.
        /// </summary>
        private GradientBrushTypes MyGradientBrushType
        {
            get { return _MyGradientBrushType; }
            set
            {
                _MyGradientBrushType = value;
                borderMetroButtonGradientTypeGD0.IsSelected = false;
                borderMetroButtonGradientTypeGD45.IsSelected = false;
                borderMetroButtonGradientTypeGD90.IsSelected = false;
                borderMetroButtonGradientTypeGD135.IsSelected = false;
                borderMetroButtonGradientTypeGD360.IsSelected = false;
                switch (value)
                {
                    case GradientBrushTypes.GD0:
                        borderMetroButtonGradientTypeGD0.IsSelected = true;
                        break;
                    case GradientBrushTypes.GD45:
                        borderMetroButtonGradientTypeGD45.IsSelected = true;
                        break;
                    case GradientBrushTypes.GD90:
                        borderMetroButtonGradientTypeGD90.IsSelected = true;
                        break;
                    case GradientBrushTypes.GD135:
                        borderMetroButtonGradientTypeGD135.IsSelected = true;
                        break;
                    case GradientBrushTypes.GD360:
                        borderMetroButtonGradientTypeGD360.IsSelected = true;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                rectangleGradientPreview.Fill = GetCurrentGradientBrush();
            }
        }

        /// <summary>
        /// Builds a new two-stop brush on each call, with Color1 at offset 0 and Color2 at offset
        /// 1, so the preview and the selected value never share an instance. Points use the default
        /// relative 0-to-1 box: GD0 runs left to right, GD45 top-left to bottom-right, GD90 bottom
        /// to top, and GD135 top-right to bottom-left. GD360 is a radial brush with the default
        /// centre and radii, so Color1 sits in the middle.
        /// </summary>
        private GradientBrush GetCurrentGradientBrush()
        {
            GradientBrush returnBrush = null;
            var stopA = new GradientStop { Offset = 0, Color = Color1 };
            var stopB = new GradientStop { Offset = 1, Color = Color2 };
            switch (MyGradientBrushType)
            {
                case GradientBrushTypes.GD0:
                    returnBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(1, 0),
                    };
                    break;
                case GradientBrushTypes.GD45:
                    returnBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(1, 1),
                    };
                    break;
                case GradientBrushTypes.GD90:
                    returnBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 1),
                        EndPoint = new Point(0, 0),
                    };
                    break;
                case GradientBrushTypes.GD135:
                    returnBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(1, 0),
                        EndPoint = new Point(0, 1),
                    };
                    break;
                case GradientBrushTypes.GD360:
                    returnBrush = new RadialGradientBrush();
                    break;
                default:
                    throw new NotImplementedException();
            }
            returnBrush.GradientStops.Add(stopA);
            returnBrush.GradientStops.Add(stopB);
            return returnBrush;
        }

        /// <summary>
        /// The colour buttons' Tag must convert to 1 or 2; any other value makes the
        /// CurrentSelectedColorIndex setter throw.
        /// </summary>
        private void borderMetroButtonGradientColorIndex_OnClick(object sender, RoutedEventArgs e)
        {
            int index = Convert.ToInt32((sender as GUIElements.BorderMetroButton).Tag);
            CurrentSelectedColorIndex = index;
        }

        /// <summary>
        /// Subscribe and unsubscribe pair for the five gradient channel controls, used by
        /// ChannelControl_OnColorChanged_Gradient around its sibling writes.
        /// </summary>
        private void RegisterChannelSelecterEvents_Gradient()
        {
            controlRed_Gradient.OnColorChanged += ChannelControl_OnColorChanged_Gradient;
            controlGreen_Gradient.OnColorChanged += ChannelControl_OnColorChanged_Gradient;
            controlBlue_Gradient.OnColorChanged += ChannelControl_OnColorChanged_Gradient;
            controlAlpha_Gradient.OnColorChanged += ChannelControl_OnColorChanged_Gradient;
            controlBrightness_Gradient.OnColorChanged += ChannelControl_OnColorChanged_Gradient;
        }

        private void UnregisterChannelSelecterEvents_Gradient()
        {
            controlRed_Gradient.OnColorChanged -= ChannelControl_OnColorChanged_Gradient;
            controlGreen_Gradient.OnColorChanged -= ChannelControl_OnColorChanged_Gradient;
            controlBlue_Gradient.OnColorChanged -= ChannelControl_OnColorChanged_Gradient;
            controlAlpha_Gradient.OnColorChanged -= ChannelControl_OnColorChanged_Gradient;
            controlBrightness_Gradient.OnColorChanged -= ChannelControl_OnColorChanged_Gradient;
        }

        /// <summary>
        /// Gradient version of CreateOptionsContextMenus, with a fifth Gray-channel brightness
        /// control, the only colour channel the gradient tab shows in monochrome mode. It also tags
        /// the five direction buttons with their GradientBrushTypes value for
        /// borderMetroButtonGradientTypeGD_OnClick.
        /// </summary>
        private void CreateOptionsContextMenus_Gradient()
        {
            ContextMenu_ButtonColorChannel_Red_Gradient = new ContextMenu();
            ContextMenu_ButtonColorChannel_Green_Gradient = new ContextMenu();
            ContextMenu_ButtonColorChannel_Blue_Gradient = new ContextMenu();
            ContextMenu_ButtonColorChannel_Alpha_Gradient = new ContextMenu();
            ContextMenu_ButtonColorChannel_Brightness_Gradient = new ContextMenu();

            controlRed_Gradient = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlGreen_Gradient = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlBlue_Gradient = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlAlpha_Gradient = new GUIElements.PvColorPicker.ContextColorChannelControl();
            controlBrightness_Gradient = new GUIElements.PvColorPicker.ContextColorChannelControl();

            controlRed_Gradient.Channel = GUIElements.PvColorPicker.ColorChannelType.Red;
            controlGreen_Gradient.Channel = GUIElements.PvColorPicker.ColorChannelType.Green;
            controlBlue_Gradient.Channel = GUIElements.PvColorPicker.ColorChannelType.Blue;
            controlAlpha_Gradient.Channel = GUIElements.PvColorPicker.ColorChannelType.Alpha;
            controlBrightness_Gradient.Channel = GUIElements.PvColorPicker.ColorChannelType.Gray;

            controlRed_Gradient.Margin = new Thickness(-2, -3, 0, -3);
            controlGreen_Gradient.Margin = new Thickness(-2, -3, 0, -3);
            controlBlue_Gradient.Margin = new Thickness(-2, -3, 0, -3);
            controlAlpha_Gradient.Margin = new Thickness(-2, -3, 0, -3);
            controlBrightness_Gradient.Margin = new Thickness(-2, -3, 0, -3);

            ContextMenu_ButtonColorChannel_Red_Gradient.Background = controlRed_Gradient.Background;
            ContextMenu_ButtonColorChannel_Green_Gradient.Background = controlGreen_Gradient.Background;
            ContextMenu_ButtonColorChannel_Blue_Gradient.Background = controlBlue_Gradient.Background;
            ContextMenu_ButtonColorChannel_Alpha_Gradient.Background = controlAlpha_Gradient.Background;
            ContextMenu_ButtonColorChannel_Brightness_Gradient.Background = controlBrightness_Gradient.Background;

            ContextMenu_ButtonColorChannel_Red_Gradient.Width = 50;
            ContextMenu_ButtonColorChannel_Green_Gradient.Width = 50;
            ContextMenu_ButtonColorChannel_Blue_Gradient.Width = 50;
            ContextMenu_ButtonColorChannel_Alpha_Gradient.Width = 50;
            ContextMenu_ButtonColorChannel_Brightness_Gradient.Width = 50;

            borderMetroButtonGradientRed.Tag = ColorChannelButtons.Red;
            borderMetroButtonGradientGreen.Tag = ColorChannelButtons.Green;
            borderMetroButtonGradientBlue.Tag = ColorChannelButtons.Blue;
            borderMetroButtonGradientAlpha.Tag = ColorChannelButtons.Alpha;
            borderMetroButtonGradientBrightness.Tag = ColorChannelButtons.Brightness;

            ContextMenu_ButtonColorChannel_Red_Gradient.Items.Add(controlRed_Gradient);
            ContextMenu_ButtonColorChannel_Green_Gradient.Items.Add(controlGreen_Gradient);
            ContextMenu_ButtonColorChannel_Blue_Gradient.Items.Add(controlBlue_Gradient);
            ContextMenu_ButtonColorChannel_Alpha_Gradient.Items.Add(controlAlpha_Gradient);
            ContextMenu_ButtonColorChannel_Brightness_Gradient.Items.Add(controlBrightness_Gradient);

            RegisterChannelSelecterEvents_Gradient();

            borderMetroButtonGradientTypeGD0.Tag = GradientBrushTypes.GD0;
            borderMetroButtonGradientTypeGD45.Tag = GradientBrushTypes.GD45;
            borderMetroButtonGradientTypeGD90.Tag = GradientBrushTypes.GD90;
            borderMetroButtonGradientTypeGD135.Tag = GradientBrushTypes.GD135;
            borderMetroButtonGradientTypeGD360.Tag = GradientBrushTypes.GD360;
        }

        private void RegisterEvents_Gradient()
        {
            borderMetroButtonGradientRed.OnClick += ButtonColorChannel_OnClick_Gradient;
            borderMetroButtonGradientGreen.OnClick += ButtonColorChannel_OnClick_Gradient;
            borderMetroButtonGradientBlue.OnClick += ButtonColorChannel_OnClick_Gradient;
            borderMetroButtonGradientAlpha.OnClick += ButtonColorChannel_OnClick_Gradient;
            borderMetroButtonGradientBrightness.OnClick += ButtonColorChannel_OnClick_Gradient;
        }

        /// <summary>
        /// Opens the gradient channel menu beside its text box; each of the five tags from
        /// CreateOptionsContextMenus_Gradient maps to one menu.
        /// </summary>
        private void ButtonColorChannel_OnClick_Gradient(object sender, RoutedEventArgs e)
        {
            var btn = (ColorChannelButtons)((sender as GUIElements.BorderMetroButton).Tag);

            ContextMenu menuToShow = null;
            GUIElements.BorderMetroTextBox textBoxTarget = null;

            switch (btn)
            {
                case ColorChannelButtons.Red:
                    menuToShow = ContextMenu_ButtonColorChannel_Red_Gradient;
                    textBoxTarget = borderMetroTextBoxGradientRed;
                    break;
                case ColorChannelButtons.Green:
                    menuToShow = ContextMenu_ButtonColorChannel_Green_Gradient;
                    textBoxTarget = borderMetroTextBoxGradientGreen;
                    break;
                case ColorChannelButtons.Blue:
                    menuToShow = ContextMenu_ButtonColorChannel_Blue_Gradient;
                    textBoxTarget = borderMetroTextBoxGradientBlue;
                    break;
                case ColorChannelButtons.Alpha:
                    menuToShow = ContextMenu_ButtonColorChannel_Alpha_Gradient;
                    textBoxTarget = borderMetroTextBoxGradientAlpha;
                    break;
                case ColorChannelButtons.Brightness:
                    menuToShow = ContextMenu_ButtonColorChannel_Brightness_Gradient;
                    textBoxTarget = borderMetroTextBoxGradientBrightness;
                    break;
            }

            menuToShow.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            menuToShow.PlacementTarget = textBoxTarget;
            menuToShow.IsOpen = true;
        }

        /// <summary>
        /// Uses the same alpha rule as the solid tab: the picker's colour takes the alpha held in
        /// controlAlpha_Gradient. Writing controlAlpha_Gradient before UpdateSafeValues_Gradient
        /// matters, because that method stores controlAlpha_Gradient's colour into the selected
        /// stop.
        /// </summary>
        private void hSVControlGradient_OnColorChanged(object sender, RoutedEventArgs e)
        {
            var newColor = hSVControlGradient.MyColor;
            newColor.A = controlAlpha_Gradient.CurrentColor.A;
            controlRed_Gradient.CurrentColor = newColor;
            controlGreen_Gradient.CurrentColor = newColor;
            controlBlue_Gradient.CurrentColor = newColor;
            controlAlpha_Gradient.CurrentColor = newColor;
            controlBrightness_Gradient.CurrentColor = newColor;
            UpdateSafeValues_Gradient(newColor);
        }

        /// <summary>
        /// Refreshes the gradient preview and texts, then stores controlAlpha_Gradient.CurrentColor
        /// into the selected stop, which also repaints that stop's swatch button. The brightness
        /// box shows R, matching a grey colour in monochrome mode.
        /// </summary>
        private void UpdateSafeValues_Gradient(Color currentColor)
        {
            Color solidColor = currentColor; solidColor.A = 255;

            rectangleGradientPreview.Fill = GetCurrentGradientBrush();
            borderMetroTextBoxGradientRed.Text = currentColor.R.ToString();
            borderMetroTextBoxGradientGreen.Text = currentColor.G.ToString();
            borderMetroTextBoxGradientBlue.Text = currentColor.B.ToString();
            borderMetroTextBoxGradientAlpha.Text = currentColor.A.ToString();
            borderMetroTextBoxGradientBrightness.Text = currentColor.R.ToString();

            textBlockGradientHue.Text = "H: " + Math.Round(hSVControlGradient.Hue, 0) + "°";
            textBlockGradientBrightness.Text = "B: " + Math.Round(hSVControlGradient.Brightness * 100, 0) + "%";
            textBlockGradientSaturation.Text = "S: " + Math.Round(hSVControlGradient.Saturation * 100, 0) + "%";

            CurrentSelectedGradientColor = controlAlpha_Gradient.CurrentColor;
        }

        /// <summary>
        /// Gradient version of the solid-tab channel handler. The HSV picker is updated with its
        /// change handler detached, then the other four channel controls get the colour while the
        /// channel handlers are detached. UpdateSafeValues_Gradient runs after those writes, so
        /// controlAlpha_Gradient already holds the new colour when it is stored in the selected
        /// stop.
        /// </summary>
        private void ChannelControl_OnColorChanged_Gradient(object sender, RoutedEventArgs e)
        {
            var senderChannelControl = sender as GUIElements.PvColorPicker.ContextColorChannelControl;
            var currentColor = senderChannelControl.CurrentColor;
            hSVControlGradient.OnColorChanged -= hSVControlGradient_OnColorChanged;
            hSVControlGradient.MyColor = currentColor;
            hSVControlGradient.OnColorChanged += hSVControlGradient_OnColorChanged;

            UnregisterChannelSelecterEvents_Gradient();
            if (controlRed_Gradient != senderChannelControl)
            {
                controlRed_Gradient.CurrentColor = currentColor;
            }
            if (controlGreen_Gradient != senderChannelControl)
            {
                controlGreen_Gradient.CurrentColor = currentColor;
            }
            if (controlBlue_Gradient != senderChannelControl)
            {
                controlBlue_Gradient.CurrentColor = currentColor;
            }
            if (controlAlpha_Gradient != senderChannelControl)
            {
                controlAlpha_Gradient.CurrentColor = currentColor;
            }
            if (controlBrightness_Gradient != senderChannelControl)
            {
                controlBrightness_Gradient.CurrentColor = currentColor;
            }
            UpdateSafeValues_Gradient(currentColor);
            RegisterChannelSelecterEvents_Gradient();
        }

        /// <summary>
        /// Writes a brush built from the current stops and direction, wrapped in PvGradientBrush,
        /// and marks the selection before closing.
        /// </summary>
        private void button_Gradient_Select_OnClick(object sender, RoutedEventArgs e)
        {
            FinalSelectionBrushType = typeof(PvGradientBrush);
            var brush = GetCurrentGradientBrush();
            DependencyObject.SetValue(DependencyProperty, new PvGradientBrush(brush));
            Close();
        }

        /// <summary>
        /// Direction choices: four linear angles named by degrees and GD360 for a radial gradient;
        /// the direction buttons' Tags hold these values.
        /// </summary>
        private enum GradientBrushTypes
        {
            GD0,
            GD45,
            GD90,
            GD135,
            GD360,
        }

        /// <summary>
        /// The Tag set in CreateOptionsContextMenus_Gradient picks the direction; the setter
        /// highlights its button and redraws the preview.
        /// </summary>
        private void borderMetroButtonGradientTypeGD_OnClick(object sender, RoutedEventArgs e)
        {
            var type = (GradientBrushTypes)((sender as GUIElements.BorderMetroButton).Tag);
            MyGradientBrushType = type;
            rectangleGradientPreview.Fill = GetCurrentGradientBrush();
        }

        #endregion

        #region Tab4

        /// <summary>
        /// Path shown on the image tab; the setter keeps borderMetroTextBoxImageUri in sync with
        /// it.
        /// </summary>
        string CurrentImageUri
        {
            get { return _CurrentImageUri; }
            set
            {
                _CurrentImageUri = value;
                borderMetroTextBoxImageUri.Text = value;
            }
        }
        
        /// <summary>
        /// When the user confirms a file, a new ImageBrush loaded from that path replaces
        /// MyImageBrush, scaled with UniformToFill and not tiled, and becomes the preview.
        /// Cancelling the file dialog leaves the previous brush and path untouched.
        /// </summary>
        private void borderMetroButtonImageBrowse_OnClick(object sender, RoutedEventArgs e)
        {
            var op = new OpenFileDialog();
            op.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            op.Filter = @"Image Files (*.BMP; *.JPG; *.GIF; *.PNG)|*.BMP;*.JPG;*.GIF;*.PNG|All Files |*.*";
            op.FilterIndex = 0;
            op.Multiselect = false;
            op.Title = @"Select an Image...";

            if (op.ShowDialog() == true)
            {
                MyImageBrush = new ImageBrush();
                MyImageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(op.FileName));
                MyImageBrush.Stretch = Stretch.UniformToFill;
                MyImageBrush.TileMode = TileMode.None;

                gridImagePreview.Background = MyImageBrush;
                CurrentImageUri = op.FileName;
            }
        }

        /// <summary>
        /// Writes the image only when a brush exists from the property or a browse. Otherwise it
        /// closes with FinalSelectionBrushType still null, which Closed treats as a cancel. Closed
        /// disposes the working movie brush for any non-null value other than typeof(MovieBrush).
        /// </summary>
        private void button_Image_Select_OnClick(object sender, RoutedEventArgs e)
        {
            if (MyImageBrush != null)
            {
                FinalSelectionBrushType = typeof (PvGradientBrush);
                DependencyObject.SetValue(DependencyProperty, new PvImageBrush(MyImageBrush));
            }
            Close();
        }

        #endregion

        #region Tab5
        
        /// <summary>
        /// Loads an AVI into a new working MovieBrush bound to the same target object and property.
        /// A previous working brush is disposed only when it is not the original MyMovieBrush,
        /// which must stay usable while the property still holds it. The new brush gets this
        /// dialog's play-state handler and becomes the movie preview.
        /// </summary>
        private void borderMetroButtonBrowse_OnClick(object sender, RoutedEventArgs e)
        {
            var op = new OpenFileDialog();
            op.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            op.Filter = @"Movie Files (*.AVI)|*.AVI";
            op.FilterIndex = 0;
            op.Multiselect = false;
            op.Title = @"Select a Movie...";

            if (op.ShowDialog() == true)
            {
                if (CurrentWorkingMovieBrush != MyMovieBrush)
                {
                    CurrentWorkingMovieBrush.Dispose();
                }
                CurrentWorkingMovieBrush = new MovieBrush(DependencyObject, DependencyProperty);
                CurrentWorkingMovieBrush.Source = new Uri(op.FileName);
                RegisterMovieEvents(CurrentWorkingMovieBrush);

                UpdateCurrentWorkingMovieBrush();
            }
        }

        /// <summary>
        /// Commits the working movie brush, disposing the original only if a browse replaced it.
        /// With no working brush (no movie in the property and none browsed) nothing is written,
        /// and Closed disposes nothing because the recorded type is MovieBrush.
        /// </summary>
        private void button_Video_Select_OnClick(object sender, RoutedEventArgs e)
        {
            FinalSelectionBrushType = typeof(MovieBrush);
            if (MyMovieBrush != null && MyMovieBrush != CurrentWorkingMovieBrush)
            {
                MyMovieBrush.Dispose();
            }
            if (CurrentWorkingMovieBrush != null)
            {
                // Removing the handler first means the stored brush keeps no subscription to this
                // closing dialog.
                UnregisterMovieEvents(CurrentWorkingMovieBrush);
                DependencyObject.SetValue(DependencyProperty, CurrentWorkingMovieBrush);
            }
            Close();
        }

        /// <summary>
        /// Attaches the dialog's play-state handler to a movie brush; UnregisterMovieEvents below
        /// detaches it.
        /// </summary>
        private void RegisterMovieEvents(MovieBrush movieBrush)
        {
            movieBrush.OnPlayStateChanged += MyMovieBrush_OnPlayStateChanged;
        }

        private void UnregisterMovieEvents(MovieBrush movieBrush)
        {
            movieBrush.OnPlayStateChanged -= MyMovieBrush_OnPlayStateChanged;
        }

        private void MyMovieBrush_OnPlayStateChanged(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Pauses the working movie whenever the movie tab's grid is unloaded, so playback does not
        /// continue while the grid is out of the visual tree.
        /// </summary>
        private void gridMovieTab_Unloaded(object sender, RoutedEventArgs e)
        {
            if (CurrentWorkingMovieBrush != null)
            {
                CurrentWorkingMovieBrush.Pause();
            }
        }

        /// <summary>
        /// Shows the working brush's file path and uses its MyBrush as the movie preview
        /// background. CurrentWorkingMovieBrush and its Source must be non-null, and Source must be
        /// absolute because Uri.LocalPath throws on a relative Uri.
        /// </summary>
        private void UpdateCurrentWorkingMovieBrush()
        {
            borderMetroTextBoxMovieUri.Text = CurrentWorkingMovieBrush.Source.LocalPath.ToString();
            gridMovie.Background = CurrentWorkingMovieBrush.MyBrush;
        }

        /// <summary>
        /// Starts playback of the working brush if one exists; with none loaded the click does
        /// nothing.
        /// </summary>
        private void borderMetroButtonPlay_OnClick(object sender, RoutedEventArgs e)
        {
            if (CurrentWorkingMovieBrush != null)
            {
                CurrentWorkingMovieBrush.Play();
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
