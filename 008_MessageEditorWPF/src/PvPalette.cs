/*
 * Holds shared fonts and brushes for the editor's look. The font sizes and families are plain
 * static fields, so any caller can change them for the whole program.
 */
using System.Windows;
using System.Windows.Media;

namespace MessageEditor_WPF
{
    internal static class PvPalette
    {
        public static double MainMenuFontSize = 18d;
        public static FontFamily MainMenuFontFamily = new FontFamily("Segoe UI Light");

        public static double MenuItemFontSize = 12d;
        public static FontFamily MenuItemFontFamily = new FontFamily("Segoe UI");

        /// <summary>
        /// Every brush getter builds a new SolidColorBrush on each read, so a caller may change or
        /// freeze the brush it gets without touching any other user of the same colour.
        /// </summary>
        public static Brush DefaultEditorBackground
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 226, 226, 248));
            }
        }

        public static Brush DefaultBorder
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 212, 212, 212));
            }
        }

        public static Brush ButtonItemBackground
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 177, 200, 255));
            }
        }

        public static Brush MainMenuBarBackground
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 93, 93, 177));
            }
        }

        public static Brush ToolbarBackground
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 137, 137, 222));
            }
        }
    }
}
