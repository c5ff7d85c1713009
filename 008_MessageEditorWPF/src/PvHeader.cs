/*
 * Lays out the title and shortcut text blocks in a two-column grid, with the second column's width
 * as the only layout setting exposed to callers.
 */
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF
{
    /// <summary>
    /// A menu item's header: the title on the left and its shortcut in a column of ShortcutWidth
    /// on the right, both in the header's Foreground.
    /// </summary>
    public class PvHeader : UserControl
    {
        private readonly TextBlock textBlockTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// The 12-pixel left margin keeps the shortcut apart from a title that fills its whole
        /// column.
        /// </summary>
        private readonly TextBlock textBlockShortcut = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
        private readonly ColumnDefinition shortcutColumn = new ColumnDefinition { Width = GridLength.Auto };

        public PvHeader()
        {
            var grid = new Grid();
            // With no width given, this column is star-sized and takes all the space the shortcut
            // column leaves.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(shortcutColumn);
            Grid.SetColumn(textBlockShortcut, 1);
            grid.Children.Add(textBlockTitle);
            grid.Children.Add(textBlockShortcut);
            Content = grid;
        }

        public string Title
        {
            get { return textBlockTitle.Text; }
            set { textBlockTitle.Text = value; }
        }

        public string Shortcut
        {
            get { return textBlockShortcut.Text; }
            set { textBlockShortcut.Text = value; }
        }

        public double ShortcutWidth
        {
            // Reads the GridLength's Value, which is 1 while the column is still Auto rather than
            // its laid-out width.
            get { return shortcutColumn.Width.Value; }
            // Replaces Auto with a fixed pixel width; a negative, NaN or infinite value makes
            // GridLength throw.
            set { shortcutColumn.Width = new GridLength(value); }
        }
    }
}
