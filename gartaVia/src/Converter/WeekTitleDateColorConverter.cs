/*
 * Colors a week header date with the primary resource when the bound date, shifted by the
 * parameter's day offset, falls on today. Every other case uses the 36 text resource.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Data;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class WeekTitleDateColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-DateTime value becomes default(DateTime), but the check below skips it anyway.
            DateTime dateTime = value is DateTime ? (DateTime) value : default(DateTime);
            if (value is DateTime && parameter != null)
            {
                // The parameter must parse as an integer or int.Parse throws. Example: a bound
                // Monday with "2" tests Wednesday.
                int day = int.Parse(parameter.ToString());
                // Both sides are compared by date only, so the time of day is ignored.
                if (dateTime.AddDays(day).Date == DateTime.Today)
                {
                    return ThemeUtil.FindColorInResource("color_primary");
                }
            }

            return ThemeUtil.FindColorInResource("text_foreground_black_36");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
