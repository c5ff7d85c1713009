// Stand-in for the GUIElements control library (the message editor's colour picker), which can't be had.
// A vertical slider over one channel of CurrentColor (Red, Green, Blue, Alpha, or Gray = R, G and B together).
// Moving it changes that channel and raises OnColorChanged; setting CurrentColor in code raises nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUIElements.PvColorPicker
{
    public enum ColorChannelType
    {
        Red,
        Green,
        Blue,
        Alpha,
        Gray,
    }

    public class ContextColorChannelControl : Border
    {
        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent("OnColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextColorChannelControl));

        readonly Slider slider = new Slider { Orientation = Orientation.Vertical, Minimum = 0, Maximum = 255, Height = 160, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Center };
        ColorChannelType channel;
        Color currentColor = Colors.Black;
        bool settingSlider;

        public ContextColorChannelControl()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x2D));
            Child = slider;
            slider.ValueChanged += slider_ValueChanged;
            UpdateSlider();
        }

        public event RoutedEventHandler OnColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        public ColorChannelType Channel
        {
            get { return channel; }
            set { channel = value; UpdateSlider(); }
        }

        public Color CurrentColor
        {
            get { return currentColor; }
            set { currentColor = value; UpdateSlider(); }
        }

        void UpdateSlider()
        {
            settingSlider = true;
            switch (channel)
            {
                case ColorChannelType.Red: slider.Value = currentColor.R; break;
                case ColorChannelType.Green: slider.Value = currentColor.G; break;
                case ColorChannelType.Blue: slider.Value = currentColor.B; break;
                case ColorChannelType.Alpha: slider.Value = currentColor.A; break;
                default: slider.Value = currentColor.R; break;
            }
            settingSlider = false;
        }

        void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (settingSlider) return;
            var v = (byte)Math.Round(e.NewValue);
            var c = currentColor;
            switch (channel)
            {
                case ColorChannelType.Red: c.R = v; break;
                case ColorChannelType.Green: c.G = v; break;
                case ColorChannelType.Blue: c.B = v; break;
                case ColorChannelType.Alpha: c.A = v; break;
                default: c.R = c.G = c.B = v; break;
            }
            currentColor = c;
            RaiseEvent(new RoutedEventArgs(ColorChangedEvent, this));
        }
    }
}
