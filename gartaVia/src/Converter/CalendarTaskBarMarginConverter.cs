/*
 * Turns a DateSpanType into the Thickness margin of a calendar task bar, so adjacent pieces of one
 * span meet without a gap. Full gets a 4-unit gap on both sides, Head only on the left, Tail only
 * on the right, and Body none. Top and bottom stay at 1 in every case. ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Converter
{
    public class CalendarTaskBarMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateSpanType)
            {
                var type = (DateSpanType) value;
                switch (type)
                {
                    case DateSpanType.Full:
                        return new Thickness(4, 1, 4, 1);
                    case DateSpanType.Head:
                        return new Thickness(4, 1, 0, 1);
                    case DateSpanType.Body:
                        return new Thickness(0, 1, 0, 1);
                    case DateSpanType.Tail:
                        return new Thickness(0, 1, 4, 1);
                    default:
                        return new Thickness(4, 1, 4, 1);
                }
            }
            // Reached for null and for any value that is not a DateSpanType; it gives the same
            // margin as Full.
            return new Thickness(4, 1, 4, 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
