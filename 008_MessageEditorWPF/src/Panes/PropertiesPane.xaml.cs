/*
 * Hosts a side pane whose only content here is one AnimationPane, created in the constructor and
 * added to gridMain once the parent window first loads, when the design pane's selection changes
 * are also hooked. Each selection change hands the selected control to the animation pane and
 * hides the pane when the control is not animatable. Tab buttons clear gridMain and put the
 * animation pane back only for the Animations tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GUIElements;
using MessageEditor_WPF.DesignItems;

namespace MessageEditor_WPF.Panes
{
    /// <summary>
    /// Interaction logic for PropertiesPane.xaml
    /// </summary>
    public partial class PropertiesPane
    {
        /// <summary>
        /// Created once and reused across tab switches, so its CurrentItem survives removal from
        /// gridMain.
        /// </summary>
        public AnimationPane paneAnimation;

        public MainWindow myParent { get; protected set; }

        public PropertiesPane(MainWindow myParent)
        {
            this.myParent = myParent;
            InitializeComponent();

            InitializePages();

            myParent.OnFirstLoad += myParent_OnFirstLoad;
        }

        private void InitializePages()
        {
            paneAnimation = new AnimationPane(myParent);
        }


        private void myParent_OnFirstLoad(object sender, RoutedEventArgs e)
        {
            gridMain.Children.Add(paneAnimation);

            myParent.paneDesign.OnSelectionChange += paneDesign_OnSelectionChange;
        }

        private void paneDesign_OnSelectionChange(object sender, RoutedEventArgs e)
        {
            paneAnimation.CurrentItem = myParent.paneDesign.SelectedPvUserControl as IPvAnimatedUserControl;
            // Hidden rather than Collapsed keeps its layout space; null covers both no selection
            // and a control that does not implement IPvAnimatedUserControl.
            paneAnimation.Visibility = paneAnimation.CurrentItem != null ? Visibility.Visible : Visibility.Hidden;
        }

        #region Pane Switches
        private void buttonTabs_OnClick(object sender, RoutedEventArgs e)
        {
            // The button's Name picks the tab, so it must match a case label below.
            UpdatePaneType((sender as BorderMetroButton).Name);
        }

        private void UpdatePaneType(string Name)
        {
            buttonProperties.FontSize = 12;
            buttonAnimations.FontSize = 12;
            buttonLayout.FontSize = 12;

            buttonProperties.Background = Brushes.DarkGray;
            buttonAnimations.Background = Brushes.DarkGray;
            buttonLayout.Background = Brushes.DarkGray;

            buttonProperties.IsEnabled = true;
            buttonAnimations.IsEnabled = true;
            buttonLayout.IsEnabled = true;

            // This also removes the animation pane, so the Properties and Layout tabs leave the
            // grid empty.
            gridMain.Children.Clear();

            switch (Name)
            {
                case "buttonProperties":
                {
                    buttonProperties.Background = Brushes.Transparent;
                    buttonProperties.FontSize = 17;
                    // Disabling the active tab keeps it from being clicked again.
                    buttonProperties.IsEnabled = false;
                    break;
                }

                case "buttonAnimations":
                {
                    buttonAnimations.Background = Brushes.Transparent;
                    buttonAnimations.FontSize = 17;
                    buttonAnimations.IsEnabled = false;
                    gridMain.Children.Add(paneAnimation);
                    break;
                }

                case "buttonLayout":
                {
                    buttonLayout.Background = Brushes.Transparent;
                    buttonLayout.FontSize = 17;
                    buttonLayout.IsEnabled = false;
                    break;
                }
            }
        }
        #endregion

        private void buttonClose_OnClick(object sender, RoutedEventArgs e)
        {
            // The parent owns the pane's visibility, so closing only flips its flag.
            myParent.IsShowingRightPane = false;
        }
    }
}
