/*
 * Turns a ShowMode into the string form of a color resource. Today gets the primary color, the
 * current month gets the 85 text resource, and the last and next months both get the 25 text
 * resource.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Data;
using gartaVia.Util;
using gartaVia.Views.Time;

namespace gartaVia.Converter
{
    public class DayTextColorConverter : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                // A non-null value that is not a ShowMode makes this cast throw. A ShowMode
                // outside the four cases skips the switch and takes the fallback at the end.
                ShowMode showMode = (ShowMode) values;
                switch (showMode)
                {
                    case ShowMode.Today:
                        // ToString is called on each result, so the target receives text, not the
                        // resource object.
                        return ThemeUtil.FindColorInResource("color_primary").ToString();
                    case ShowMode.CurrentMonth:
                        return ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
                    case ShowMode.LastMonth:
                        return ThemeUtil.FindColorInResource("text_foreground_black_25").ToString();
                    case ShowMode.NextMonth:
                        return ThemeUtil.FindColorInResource("text_foreground_black_25").ToString();
                }
            }

            // A null value lands here too and gets the current-month color.
            return ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
