/*
 * Negates a bool in both directions, for two-way WPF bindings.
 */
using System;
using System.Windows.Data;

namespace PstSplit.converter
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing null or a non-bool value throws here, unlike BoolToVisibilityConverter.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
