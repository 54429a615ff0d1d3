/*
 * Turns an angle into a bool: true below 180, false at 180 or more, and true when the value is not
 * a double. For example, 90 gives true and 270 gives false; ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Views.Misc
{
    public class AngleIsLargeArcConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                double angle = (double)value;
                return angle < 180;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
