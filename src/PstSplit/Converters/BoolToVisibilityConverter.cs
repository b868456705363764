/*
 * Maps a bool to WPF Visibility for bindings: true shows the element and anything else collapses
 * it, and ConvertBack gives true only for Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PstSplit.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or non-bool input collapses rather than throws.
            return (value is bool b && b) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility v && v == Visibility.Visible;
        }
    }
}
