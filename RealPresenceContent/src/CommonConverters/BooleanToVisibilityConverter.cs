/*
 * Maps a bool to Visible or Hidden for WPF bindings, and maps Visible back to true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RealPresenceContent.CommonConverters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the bound value is null or not a bool.
            bool v = (bool)value;
            Visibility vValue = Visibility.Visible;
            if (v)
            {
                vValue = Visibility.Visible;
            }
            else
            {
                // Hidden, not Collapsed, so the element keeps its layout space while it is
                // invisible.
                vValue = Visibility.Hidden;
            }
            return vValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to false.
            if ((Visibility)value == Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
