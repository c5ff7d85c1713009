/*
 * Converts a boolean to Visible or Collapsed for WPF bindings and back, so false hides the element
 * without keeping its layout space.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MessageEditor_WPF.Converters
{
    public class Boolean_ToVisibility : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible converts back to true; Hidden and Collapsed both give false.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
