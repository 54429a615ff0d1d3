/*
 * Maps a WPF binding value to a display color. A non-empty string array wins, and its first entry
 * goes to ThemeUtil.GetColorInString. Otherwise a string parameter picks a fixed color for known
 * style names. Anything else gets ThemeUtil.GetPrimaryColor(1). Converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class NormalStyleColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only element 0 is used, so { "#FF0000", "#00FF00" } passes "#FF0000" on. A null or
            // empty array falls through to the parameter checks.
            if (value is string[] && ((string[])value).Length > 0)
            {
                return ThemeUtil.GetColorInString(((string[])value)[0]);
            }

            // A non-string parameter, or an unmatched string, reaches the final fallback.
            if (parameter is string param)
            {
                if (param == "normal" || param == "calendar")
                {
                    return ThemeUtil.GetPrimaryColor(1);
                }
                if (param == "fullscreen_image" || param == "fullscreen_image")
                {
                    return new SolidColorBrush(Colors.White);
                }
                if (param == "two_color_card")
                {
                    return ThemeUtil.GetColorInString("#546382");
                }
                if (param == "dopamine")
                {
                    return ThemeUtil.GetColorInString("#92ACFF");
                }
                if (param == "cartoon")
                {
                    return ThemeUtil.GetColorInString("#5F85FF");
                }
            }

            return ThemeUtil.GetPrimaryColor(1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
