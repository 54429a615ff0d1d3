/*
 * Formats a bound DateTime as text through DateUtils.FormatHourMinute; any other value, including
 * null, gives an empty string, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class HourMinuteTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                return DateUtils.FormatHourMinute((DateTime) value);
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
