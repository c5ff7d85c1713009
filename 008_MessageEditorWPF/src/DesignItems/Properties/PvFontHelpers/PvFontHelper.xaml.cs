/*
 * Shows one font family as a list item, with its name drawn in that font and a larger sample
 * sentence in a tooltip, and orders such items by family name. Setting MyFontFamily updates the
 * title, the preview and the tooltip together. Before a family is set, sorting uses the source
 * name of the control's own FontFamily.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MessageEditor_WPF.DesignItems.Properties.PvFontHelpers {
    /// <summary>
    /// Interaktionslogik für PvFontHelper.xaml
    /// </summary>
    public partial class PvFontHelper : UserControl, IComparable {
        private FontFamily _MyFontFamily;

        /// <summary>
        /// Gets or sets the font family.
        /// </summary>
        /// <value>The font family.</value>
        public FontFamily MyFontFamily {
            get {
                return _MyFontFamily;
            }
            set {
              _MyFontFamily = value;
              textBlockTitle.Text = value.Source;
              textBlockPreview.Text = value.Source;
              textBlockPreview.FontFamily = value;

              TextBlock myTip = new TextBlock() { Text = "The quick brown fox jumps\nover the lazy dog.", FontFamily = value, FontSize=24, Foreground = Brushes.Black, Background = Brushes.White,
                Padding = new Thickness(16, 8, 16, 8 )};

              ToolTipService.SetInitialShowDelay(myTip, 0);
              ToolTipService.SetShowDuration(myTip, Int32.MaxValue);
              ToolTipService.SetBetweenShowDelay(myTip, 1);

              this.ToolTip = new ToolTip() {
                Padding = new Thickness(2), Background = Brushes.White, Content = myTip
              };


            }
        }

        private string SortName {
          get { return _MyFontFamily != null ? _MyFontFamily.Source : this.FontFamily.Source; }
        }

        public PvFontHelper() {
            InitializeComponent();
        }

        
        public int CompareTo( object obj ) {
          // Uses culture-sensitive string ordering of SortName; an obj that is not a PvFontHelper
          // becomes null through the as cast, and reading its SortName throws.
          return this.SortName.CompareTo((obj as PvFontHelper).SortName );
        }

        /// <summary>
        /// A comparer that accepts null: two nulls are equal and null sorts first, so (null, item)
        /// gives -1 and (item, null) gives 1.
        /// </summary>
        public static int CompareFontHelpers( PvFontHelper x, PvFontHelper y ) {
          if (x == null) {
            if (y == null) {
              return 0; 
            }
            else {
              return -1;
            }
          }
          else {
            if (y == null) {
              return 1;
            }
            else {
              return x.SortName.CompareTo(y.SortName);
            }
          }
        }

        public override string ToString() {
          return MyFontFamily.Source;
        }
    }
}
