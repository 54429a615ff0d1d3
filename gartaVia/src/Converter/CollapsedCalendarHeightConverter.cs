/*
 * Halves a numeric height for WPF bindings: a boxed double 400.0 becomes 200.0, while null or any
 * other type, even a boxed int, yields null; ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace gartaVia.Converter
{
    public class CollapsedCalendarHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is double)
            {
                var height = (double)value;
                return height * 0.5;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
