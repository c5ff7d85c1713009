/*
 * Lets the user build a solid-color or linear-gradient brush, shown live in rectanglePreview,
 * starting from the brush passed to the constructor. The constructor fills the named-color combo
 * box, and Loaded opens the solid or gradient page to match OriginalBrush's type. The combo box,
 * transparency slider, R/G/B boxes, hex box and gradient-stop list all feed a color into
 * UpdateColorSelection. That method rewrites every input from the color, then either replaces the
 * solid preview brush or edits the selected gradient stop, depending on SelectedPage. Preview
 * changes raise OnBrushChanged, Select raises OnBrushSelected and closes, and Cancel or closing
 * the window raises OnBrushCanceled.
 */
using MessageEditor_WPF.DesignItems.Properties.PvBrushHelpers;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for BrushSelectionDialog.xaml
    /// </summary>
    public partial class BrushSelectionDialog : Window
    {
        /// <summary>
        /// Registered once for the type with bubbling routing; the CLR event wrapper adds and
        /// removes handlers on this window instance, so subscribers attach to the dialog itself.
        /// </summary>
        static readonly RoutedEvent BrushChangedEvent = EventManager.RegisterRoutedEvent("OnBrushChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrushSelectionDialog));
        public event RoutedEventHandler OnBrushChanged { add { AddHandler(BrushChangedEvent, value); } remove { RemoveHandler(BrushChangedEvent, value); } }
        
        static readonly RoutedEvent BrushSelectedEvent = EventManager.RegisterRoutedEvent("OnBrushSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrushSelectionDialog));
        public event RoutedEventHandler OnBrushSelected { add { AddHandler(BrushSelectedEvent, value); } remove { RemoveHandler(BrushSelectedEvent, value); } }

        static readonly RoutedEvent BrushCanceledEvent = EventManager.RegisterRoutedEvent("OnBrushCanceled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof( BrushSelectionDialog));
        public event RoutedEventHandler OnBrushCanceled { add { AddHandler(BrushCanceledEvent, value); } remove { RemoveHandler(BrushCanceledEvent, value); } }

        /// <summary>
        /// The combo box's first entry ("Custom"), whose swatch UpdateColorSelection repaints with
        /// the current color whenever the color is not the selected named color.
        /// </summary>
        ComboBoxColorItem customColorItem;

        /// <summary>
        /// Active page; UpdateColorSelection reads it to decide between replacing the whole solid
        /// brush and editing the selected gradient stop, so each Select*Brush method sets it before
        /// assigning SelectedBrush.
        /// </summary>
        BrushSelectionPages SelectedPage;

        public Brush OriginalBrush { get; set; }
        /// <summary>
        /// Backed by the preview rectangle's Fill rather than a field. A solid brush is routed
        /// through UpdateColorSelection so all inputs are refreshed. A linear gradient goes
        /// straight to the preview. Any other brush type throws, after Fill has already been
        /// assigned.
        /// </summary>
        public Brush SelectedBrush
        {
            get
            {
                return this.rectanglePreview.Fill;
            }
            set
            {
                this.rectanglePreview.Fill = value;

                SolidColorBrush brush = this.rectanglePreview.Fill as SolidColorBrush;
                LinearGradientBrush gradientBrush = this.rectanglePreview.Fill as LinearGradientBrush;

                if (brush != null)
                {
                    this.UpdateColorSelection(brush.Color);

                    return;
                }

                if (gradientBrush != null)
                {
                    this.UpdateBrushSelection(gradientBrush);

                    return;
                }

                throw new NotImplementedException("Not a SolidColorBrush: We cannot handle any other kind of brushes yet.");
            }
        }

        /// <summary>
        /// InitializeComponent must run first so the named controls exist, and OriginalBrush must
        /// be set before LoadColorsComboBox, which matches against it. Removing a handler that is
        /// not attached does nothing, so the unregister/register pair leaves exactly one
        /// subscription per input.
        /// </summary>
        public BrushSelectionDialog(Brush OriginalBrush)
        {
            this.InitializeComponent();

            this.OriginalBrush = OriginalBrush;

            this.LoadColorsComboBox();

            this.Loaded += new RoutedEventHandler(BrushSelectionDialog_Loaded);
            this.listBoxStops.SelectionChanged += new SelectionChangedEventHandler(listBoxStops_SelectionChanged);

            this.UnregisterEvents();
            this.RegisterEvents();
        }

        /// <summary>
        /// Paired with UnregisterEvents around programmatic writes in UpdateColorSelection.
        /// Delegates built from the same method and target compare equal, so -= with a fresh
        /// delegate removes the earlier one.
        /// </summary>
        void RegisterEvents()
        {
            this.slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);

            this.tbR.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(tbColors_LostKeyboardFocus);
            this.tbR.KeyUp += new KeyEventHandler(tbColors_KeyUp);
            this.tbG.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(tbColors_LostKeyboardFocus);
            this.tbG.KeyUp += new KeyEventHandler(tbColors_KeyUp);
            this.tbB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(tbColors_LostKeyboardFocus);
            this.tbB.KeyUp += new KeyEventHandler(tbColors_KeyUp);

            this.tbH.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(tbHex_LostKeyboardFocus);
            this.tbH.KeyUp += new KeyEventHandler(tbHex_KeyUp);
        }

        void UnregisterEvents()
        {
            this.slider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);

            this.tbR.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(tbColors_LostKeyboardFocus);
            this.tbR.KeyUp -= new KeyEventHandler(tbColors_KeyUp);
            this.tbG.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(tbColors_LostKeyboardFocus);
            this.tbG.KeyUp -= new KeyEventHandler(tbColors_KeyUp);
            this.tbB.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(tbColors_LostKeyboardFocus);
            this.tbB.KeyUp -= new KeyEventHandler(tbColors_KeyUp);

            this.tbH.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(tbHex_LostKeyboardFocus);
            this.tbH.KeyUp -= new KeyEventHandler(tbHex_KeyUp);
        }

        /// <summary>
        /// The highlighter starts off to the left at X = -300, so the first page selection animates
        /// it into place. A null or unrecognized brush type falls back to the solid page.
        /// </summary>
        void BrushSelectionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            TranslateTransform transform = new TranslateTransform();
            transform.X = -300;

            this.rectangleHighlighter.RenderTransform = transform;

            SolidColorBrush brush = this.OriginalBrush as SolidColorBrush;
            LinearGradientBrush gradientBrush = this.OriginalBrush as LinearGradientBrush;

            if (brush != null)
            {
                this.SelectSolidColorBrush();

                return;
            }

            if (gradientBrush != null)
            {
                this.SelectGradientBrush();

                return;
            }

            this.SelectSolidColorBrush();
        }

        /// <summary>
        /// Index 0 is the Custom entry, followed by one entry per static property of Brushes, read
        /// by reflection. selectedIndex takes the item count before each add, which is the index
        /// that entry receives; for example, if White is reached after 137 named entries plus
        /// Custom, its index is 138. Brush inherits reference equality from DependencyObject, so a
        /// match needs the very instance the Brushes property returns. When several properties
        /// match, the last one wins.
        /// </summary>
        void LoadColorsComboBox()
        {
            this.customColorItem = new
                ComboBoxColorItem
            {
                Header = "Custom",
                Color = gridNullImage.Background,
                Tag = null
            };

            ComboBoxItem customComboBoxItem = new ComboBoxItem
            {
                Content = customColorItem
            };

            this.comboBox.Items.Add(customComboBoxItem);

            int selectedIndex = 0;

            foreach (var prop in typeof(System.Windows.Media.Brushes).GetProperties())
            {
                Brush brush = prop.GetValue(null, null) as Brush;
                ComboBoxColorItem item = new
                    ComboBoxColorItem
                {
                    Header = prop.Name,
                    Color = brush
                };

                if (this.OriginalBrush != null)
                {
                    if (this.OriginalBrush.Equals(brush))
                    {
                        selectedIndex = this.comboBox.Items.Count;
                    }
                }
                else
                {
                    // With no starting brush, White is preselected.
                    if (prop.Name == "White")
                    {
                      selectedIndex = this.comboBox.Items.Count;
                    }
                }

                ComboBoxItem comboBoxItem = new ComboBoxItem
                {
                    Content = item
                };
                this.comboBox.Items.Add(comboBoxItem);
            }

            this.comboBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// The slider measures transparency in percent. Alpha = floor(255 - v/100*255), so v = 0
        /// gives 255 (opaque), v = 50 gives floor(127.5) = 127, and v = 100 gives 0. The channels
        /// are re-read from the text boxes.
        /// </summary>
        void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var A = (byte)System.Math.Floor(255 - this.slider.Value / 100 * 255);
            var rr = Convert.ToByte(tbR.Text);
            var gg = Convert.ToByte(tbG.Text);
            var bb = Convert.ToByte(tbB.Text);

            var color = Color.FromArgb(A, rr, gg, bb);

            UpdateColorSelection(color);
        }

        /// <summary>
        /// Only Enter commits. Other keys just edit the text, which is applied later on Enter or
        /// when focus leaves.
        /// </summary>
        void tbColors_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitColorChannels();
            }
        }

        void tbColors_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitColorChannels();
        }

        /// <summary>
        /// The base color comes from the solid preview brush on the solid page, or from the
        /// selected stop when the preview is a gradient. With neither, for example a gradient with
        /// no stop selected, nothing happens. Each channel is parsed on its own, and one that fails
        /// (non-numeric, or outside 0–255 such as "300") keeps the base value. Alpha is always kept
        /// from the base.
        /// </summary>
        void CommitColorChannels()
        {
            var solidBrush = this.SelectedBrush as SolidColorBrush;
            var stopItem = this.listBoxStops.SelectedItem as ListBoxGradientStopItem;
            if (solidBrush == null && stopItem == null)
            {
                return;
            }
            var color = solidBrush != null ? solidBrush.Color : stopItem.Color;
            var rt = tbR.Text.Trim();
            var gt = tbG.Text.Trim();
            var bt = tbB.Text.Trim();

            byte A = color.A;
            byte R = color.R;
            try
            {
                R = Convert.ToByte(rt);
            }
            catch
            {
            }
            byte G = color.G;
            try
            {
                G = Convert.ToByte(gt);
            }
            catch
            {
            }
            byte B = color.B;
            try
            {
                B = Convert.ToByte(bt);
            }
            catch
            {
            }

            var tempColor = Color.FromArgb(A, R, G, B);
            UpdateColorSelection(tempColor);
        }

        void tbHex_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitHexNumber();
            }
        }

        void tbHex_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitHexNumber();
        }

        /// <summary>
        /// Accepts only the nine-character form "#AARRGGBB", for example "#80FF0000" gives A=128,
        /// R=255, G=0, B=0. A shorter "#FF0000", a missing '#', or a non-hex pair restores the text
        /// from tbH.Tag, which UpdateColorSelection sets to the last applied value.
        /// </summary>
        void CommitHexNumber()
        {
            var A = this.tbH.Text.Trim();

            if ((A.Length > 0) && (A[0] == '#') && (A.Length == 9))
            {
                string AA = A.Substring(1, 2);
                string RR = A.Substring(3, 2);
                string GG = A.Substring(5, 2);
                string BB = A.Substring(7, 2);

                if ((IsHex(AA)) && (IsHex(RR)) && (IsHex(GG)) && (IsHex(BB)))
                {
                    // Convert.ToInt32 with base 16 accepts the "0x" prefix, and two hex digits
                    // never exceed 255, so the byte cast keeps the value.
                    byte aa = (byte)Convert.ToInt32("0x" + AA, 16);
                    byte rr = (byte)Convert.ToInt32("0x" + RR, 16);
                    byte gg = (byte)Convert.ToInt32("0x" + GG, 16);
                    byte bb = (byte)Convert.ToInt32("0x" + BB, 16);

                    var color = Color.FromArgb(aa, rr, gg, bb);
                    UpdateColorSelection(color);

                    return;
                }
                else
                {
                    this.tbH.Text = this.tbH.Tag.ToString();
                    return;
                }

            }
            this.tbH.Text = this.tbH.Tag.ToString();
        }

        /// <summary>
        /// Upper-cases first so lowercase a–f pass the letter test.
        /// </summary>
        bool IsHex(string ss)
        {
            ss = ss.ToUpper();
            foreach (var S in ss)
            {
                if (!char.IsDigit(S) && S != 'A' && S != 'B' && S != 'C' && S != 'D' && S != 'E' && S != 'F')
                {
                    return false;
                }
            }
            return true;
        }

        bool IsDecimal(string ss)
        {
            foreach (var S in ss)
            {
                if (!char.IsDigit(S))
                {
                    return false;
                }
            }
            
            return true;
        }

        private void buttonAddPalette_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Entries whose brush is not a SolidColorBrush fall back to opaque black, #FF000000.
        /// </summary>
        void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);

            var selectedColor = (((comboBox.SelectedItem as ComboBoxItem).Content as ComboBoxColorItem).Color as SolidColorBrush);
            if (selectedColor != null)
            {
                color = selectedColor.Color;
            }

            this.UpdateColorSelection(color);
        }

        /// <summary>
        /// OnBrushSelected is raised before OriginalBrush is overwritten, so handlers still see the
        /// starting brush there and the chosen one in SelectedBrush.
        /// </summary>
        void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(BrushSelectedEvent, this);
            RaiseEvent(args);

            this.OriginalBrush = this.SelectedBrush;

            this.Close();
        }

        /// <summary>
        /// Only raises the event; this handler does not close the window.
        /// </summary>
        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(BrushCanceledEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Raises OnBrushCanceled on every close this handler sees, with no check on whether Select
        /// triggered the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(BrushCanceledEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Loads the newly selected stop's color into the editors. UpdateAllGradientStops detaches
        /// this handler while it refills the list, so rebuilding does not fire it.
        /// </summary>
        void listBoxStops_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxGradientStopItem item = this.listBoxStops.SelectedItem as ListBoxGradientStopItem;

            this.UpdateColorSelection(item.Color);
        }

        void textButtonSolidColor_Click(object sender, RoutedEventArgs e)
        {
            this.SelectSolidColorBrush();
        }

        void textButtonGradientBrush_Click(object sender, RoutedEventArgs e)
        {
            this.SelectGradientBrush();
        }

        void textButtonImageBrush_Click(object sender, RoutedEventArgs e)
        {
            this.SelectImageBrush();
        }

        /// <summary>
        /// Shrinks the window, slides the highlighter to X = 0, then restores OriginalBrush only if
        /// its exact type is SolidColorBrush, otherwise black. SelectedPage is set first because
        /// the SelectedBrush setter reaches UpdateColorSelection, which rebuilds the preview only
        /// on the solid page.
        /// </summary>
        void SelectSolidColorBrush()
        {
            this.SelectedPage = BrushSelectionPages.Solid;

            this.ExpandWindowFromGradient();

            DoubleAnimation animation = new DoubleAnimation();
            animation.DecelerationRatio = 1;
            animation.Duration = TimeSpan.FromMilliseconds(300);
            animation.To = 0;
            (this.rectangleHighlighter.RenderTransform as TranslateTransform).BeginAnimation
            (
                TranslateTransform.XProperty,
                animation
            );

            if ((this.OriginalBrush != null) && (this.OriginalBrush.GetType() == typeof(SolidColorBrush)))
            {
                this.SelectedBrush = this.OriginalBrush;
            }
            else
            {
                this.SelectedBrush = System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Grows the window and slides the highlighter to 164. A LinearGradientBrush original is
        /// reused; otherwise a default horizontal black-to-white gradient with stops at 0 and 1 is
        /// built. The stop list is then refilled from whichever brush was chosen.
        /// </summary>
        void SelectGradientBrush()
        {
            this.SelectedPage = BrushSelectionPages.Gradient;

            this.ExpandWindowToGradient();

            DoubleAnimation animation = new DoubleAnimation();
            animation.DecelerationRatio = 1;
            animation.Duration = TimeSpan.FromMilliseconds(300);
            animation.To = 164;
            (this.rectangleHighlighter.RenderTransform as TranslateTransform).BeginAnimation
            (
                TranslateTransform.XProperty,
                animation
            );

            if ((this.OriginalBrush != null) && (this.OriginalBrush.GetType() == typeof(LinearGradientBrush)))
            {
                this.SelectedBrush = this.OriginalBrush;
                this.UpdateAllGradientStops(this.OriginalBrush as GradientBrush);
            }
            else
            {
                LinearGradientBrush brush = new LinearGradientBrush();
                brush.StartPoint = new System.Windows.Point(0, 0.5);
                brush.EndPoint = new System.Windows.Point(1, 0.5);
                brush.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
                brush.GradientStops.Add(new GradientStop(Colors.White, 1.0));

                this.SelectedBrush = brush;
                this.UpdateAllGradientStops(brush);
            };
        }

        /// <summary>
        /// Slides the highlighter to 164*2+9 = 337 and collapses the gradient area. The preview
        /// brush is left unchanged.
        /// </summary>
        void SelectImageBrush()
        {
            this.SelectedPage = BrushSelectionPages.Image;

            this.ExpandWindowFromGradient();

            DoubleAnimation animation = new DoubleAnimation();
            animation.DecelerationRatio = 1;
            animation.Duration = TimeSpan.FromMilliseconds(300);
            animation.To = 164 * 2 + 9;
            (this.rectangleHighlighter.RenderTransform as TranslateTransform).BeginAnimation
            (
                TranslateTransform.XProperty,
                animation
            );
        }

        /// <summary>
        /// Height grows to 500 over 500 ms. The gradient controls fade in from 200 ms to 500 ms, so
        /// they appear as the window finishes growing. Neither animation sets From, so an
        /// interrupted animation continues from the current value. Held end values mask later local
        /// Height assignments.
        /// </summary>
        void ExpandWindowToGradient()
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.To = 500;
            animation.Duration = TimeSpan.FromMilliseconds(500);
            animation.AccelerationRatio = 0.9;

            DoubleAnimation opacityAnimation = new DoubleAnimation();
            opacityAnimation.To = 1;
            opacityAnimation.BeginTime = TimeSpan.FromMilliseconds(200);
            opacityAnimation.Duration = TimeSpan.FromMilliseconds(300);

            this.BeginAnimation
            (
                Window.HeightProperty,
                animation
            );
            this.gridGradientStuff.BeginAnimation
            (
                Grid.OpacityProperty,
                opacityAnimation
            );
        }

        /// <summary>
        /// Height shrinks to 300 over 300 ms while the gradient controls fade out during the first
        /// 200 ms, so they vanish before the window finishes shrinking.
        /// </summary>
        void ExpandWindowFromGradient()
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.To = 300;
            animation.Duration = TimeSpan.FromMilliseconds(300);
            animation.AccelerationRatio = 0.9;

            DoubleAnimation opacityAnimation = new DoubleAnimation();
            opacityAnimation.To = 0;
            opacityAnimation.Duration = TimeSpan.FromMilliseconds(200);

            this.BeginAnimation
            (
                Window.HeightProperty,
                animation
            );
            this.gridGradientStuff.BeginAnimation
                (
                Grid.OpacityProperty,
                opacityAnimation
                );
        }

        /// <summary>
        /// Central sink for every color edit. Input handlers are detached for the whole method so
        /// its own writes to the slider and text boxes do not call back into it.
        /// </summary>
        void UpdateColorSelection(Color color)
        {
            this.UnregisterEvents();

            // If a named color is selected and differs from the new color, the combo box is
            // switched to Custom with its handler removed, so the switch does not re-enter this
            // method. If the color equals the named color, the combo box is left as is.
            if (this.comboBox.SelectedIndex != 0)
            {
                System.Windows.Media.Color temp = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);

                var selectedColor = (((comboBox.SelectedItem as ComboBoxItem).Content as ComboBoxColorItem).Color as SolidColorBrush);
                if (selectedColor != null)
                {
                    temp = selectedColor.Color;
                }

                if (color != temp)
                {
                    this.comboBox.SelectionChanged -= new SelectionChangedEventHandler(comboBox_SelectionChanged);
                    this.comboBox.SelectedIndex = 0;
                    this.comboBox.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);

                    // FromRgb forces alpha to 255, so the Custom swatch always shows the color
                    // opaque.
                    System.Windows.Media.Color tempColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);   //hack
                    this.customColorItem.Color = new System.Windows.Media.SolidColorBrush(tempColor);
                }
            }
            else
            {
                System.Windows.Media.Color tempColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);   //hack
                this.customColorItem.Color = new System.Windows.Media.SolidColorBrush(tempColor);
            }

            // Inverse of slider_ValueChanged, rounded to two decimals: A = 128 gives 100 - 50.196
            // = 49.80, and A = 255 gives 0.
            this.slider.Value = Math.Round(100 - ((double)color.A / 255d) * 100, 2);
            this.textBlockTransparencyValue.Text = this.slider.Value.ToString();

            this.tbR.Text = color.R.ToString();
            this.tbG.Text = color.G.ToString();
            this.tbB.Text = color.B.ToString();

            // For example, A=255, R=16, G=0, B=255 gives "#FF1000FF". Tag keeps it as the fallback
            // CommitHexNumber restores on bad input.
            this.tbH.Text = "#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            this.tbH.Tag = this.tbH.Text;

            // Only the solid page replaces the whole brush; both other pages edit the selected
            // gradient stop.
            if (this.SelectedPage == BrushSelectionPages.Solid)
            {
                this.UpdateBrushSelection(new SolidColorBrush(color));
            }
            else
            {
                this.UpdatedSelectedGradientStop(color);
            }

            this.RegisterEvents();
        }

        /// <summary>
        /// With no stop selected nothing changes. Otherwise the item's color is replaced and a new
        /// brush is built from every item's GradientStop in list order, always on the horizontal
        /// axis (0,0.5)–(1,0.5), then pushed to the preview.
        /// </summary>
        void UpdatedSelectedGradientStop(Color color)
        {
            ListBoxGradientStopItem item = this.listBoxStops.SelectedItem as ListBoxGradientStopItem;
            if (item != null)
            {
                item.Color = color;

                LinearGradientBrush brush = new LinearGradientBrush();
                brush.StartPoint = new System.Windows.Point(0, 0.5);
                brush.EndPoint = new System.Windows.Point(1, 0.5);

                foreach (ListBoxGradientStopItem loopItem in this.listBoxStops.Items)
                {
                    brush.GradientStops.Add(loopItem.GradientStop);
                }

                this.UpdateBrushSelection(brush);
            }
        }

        /// <summary>
        /// Rebuilds the list as "Stop 0", "Stop 1", … from the brush's stops and reapplies the
        /// previous SelectedIndex. It starts at -1, so a first fill leaves no stop selected. The
        /// selection handler is detached so clearing and reselecting do not load colors into the
        /// editors.
        /// </summary>
        void UpdateAllGradientStops(GradientBrush gradientBrush)
        {
            this.listBoxStops.SelectionChanged -= new SelectionChangedEventHandler(listBoxStops_SelectionChanged);
            
            int selectedIndex = this.listBoxStops.SelectedIndex;

            this.listBoxStops.Items.Clear();
            int i = -1;

            foreach (GradientStop stop in gradientBrush.GradientStops)
            {
                i++;
                ListBoxGradientStopItem item = new ListBoxGradientStopItem();
                item.Header = "Stop " + i.ToString();
                item.Color = stop.Color;
                item.Offset = stop.Offset;
                this.listBoxStops.Items.Add(item);
            }

            this.listBoxStops.SelectedIndex = selectedIndex; ;

            this.listBoxStops.SelectionChanged += new SelectionChangedEventHandler(listBoxStops_SelectionChanged);
        }

        /// <summary>
        /// Every preview change goes through here, and this is the only place OnBrushChanged is
        /// raised, with the dialog as source.
        /// </summary>
        void UpdateBrushSelection(Brush brush)
        {
            this.rectanglePreview.Fill = brush;

            RoutedEventArgs args = new RoutedEventArgs(BrushChangedEvent, this);
            RaiseEvent(args);
        }
    }
}
