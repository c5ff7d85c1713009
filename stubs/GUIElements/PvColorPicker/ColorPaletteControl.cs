// Stand-in for the GUIElements control library (the message editor's colour picker), which can't be had.
// A grid of colour swatches: pointing at one raises OnColorPreview, leaving the palette EndColorPreview,
// clicking one OnColorSelected. The colour rides in the event's OriginalSource.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GUIElements.PvColorPicker
{
    public class ColorPaletteControl : Border
    {
        public static readonly RoutedEvent ColorPreviewEvent = EventManager.RegisterRoutedEvent("OnColorPreview", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPaletteControl));
        public static readonly RoutedEvent ColorSelectedEvent = EventManager.RegisterRoutedEvent("OnColorSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPaletteControl));
        public static readonly RoutedEvent EndColorPreviewEvent = EventManager.RegisterRoutedEvent("EndColorPreview", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPaletteControl));

        static readonly Color[] Hues = { Colors.Red, Colors.OrangeRed, Colors.Orange, Colors.Gold, Colors.Yellow, Colors.YellowGreen, Colors.Lime, Colors.Green, Colors.Cyan, Colors.Blue, Colors.BlueViolet, Colors.Magenta };

        public ColorPaletteControl()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x2D));
            var panel = new WrapPanel { Margin = new Thickness(4) };
            // Greys first, then each hue from dark to light.
            for (int i = 0; i < Hues.Length; i++) panel.Children.Add(Swatch(Color.FromRgb((byte)(255 * i / 11), (byte)(255 * i / 11), (byte)(255 * i / 11))));
            foreach (var factor in new[] { 0.5, 0.75, 1.0 })
                foreach (var hue in Hues) panel.Children.Add(Swatch(Color.FromRgb((byte)(hue.R * factor), (byte)(hue.G * factor), (byte)(hue.B * factor))));
            foreach (var hue in Hues) panel.Children.Add(Swatch(Color.FromRgb((byte)((hue.R + 255) / 2), (byte)((hue.G + 255) / 2), (byte)((hue.B + 255) / 2))));
            Child = panel;
            MouseLeave += (s, e) => RaiseEvent(new RoutedEventArgs(EndColorPreviewEvent, this));
        }

        public event RoutedEventHandler OnColorPreview
        {
            add { AddHandler(ColorPreviewEvent, value); }
            remove { RemoveHandler(ColorPreviewEvent, value); }
        }

        public event RoutedEventHandler OnColorSelected
        {
            add { AddHandler(ColorSelectedEvent, value); }
            remove { RemoveHandler(ColorSelectedEvent, value); }
        }

        public event RoutedEventHandler EndColorPreview
        {
            add { AddHandler(EndColorPreviewEvent, value); }
            remove { RemoveHandler(EndColorPreviewEvent, value); }
        }

        Border Swatch(Color color)
        {
            var swatch = new Border { Width = 19, Height = 19, Margin = new Thickness(1), Background = new SolidColorBrush(color), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Cursor = Cursors.Hand };
            swatch.MouseEnter += (s, e) => RaiseEvent(new RoutedEventArgs(ColorPreviewEvent, color));
            swatch.MouseLeftButtonUp += (s, e) => RaiseEvent(new RoutedEventArgs(ColorSelectedEvent, color));
            return swatch;
        }
    }
}
