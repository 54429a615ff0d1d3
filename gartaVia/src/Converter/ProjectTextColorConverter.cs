/*
 * Picks the brush for a project's title text. From exactly four bound values it reads a system
 * dark-theme flag, a colour string and a flag at index 2 that chooses between the two palettes.
 * The app-level dark-mode setting in ThemeUtil can override the system flag. The colour string,
 * with any "#" removed, becomes a resource key suffix looked up through ThemeUtil. A black result
 * is swapped for a translucent brush, and every other case falls back to the default title colour.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class ProjectTextColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool darkMode, isSystemDark = default(bool);
            if (values != null && values.Length == 4)
            {
                if (values[0] is bool b)
                {
                    isSystemDark = b;
                }

                // CurrentDarkMode 1 forces dark and -1 follows the system flag; any other value
                // means light, so 0 with isSystemDark true still gives light.
                darkMode = ThemeUtil.CurrentDarkMode == 1 || (ThemeUtil.CurrentDarkMode == -1 && isSystemDark);
                
                var color = values[1] as string;
                // This unboxing cast throws if values[2] is null or not a bool.
                var hideCompletedColor = (bool)values[2];
                // Strips every "#", so "#FF8800" becomes the suffix "FF8800"; a null colour stays
                // null and adds no suffix to the key.
                color = color?.Replace("#", "");
                if (hideCompletedColor)
                {
                    if (darkMode)
                    {
                        return ThemeUtil.GetColor("DarkDefaultTitleColor");
                    }
                    else
                    {
                        var colorBrush = ThemeUtil.GetColor("project_text_dark_color_" + color);
                        // On this path a black lookup result is replaced by white at 85% opacity.
                        if (colorBrush.Color == System.Windows.Media.Colors.Black)
                        {
                            return new SolidColorBrush(System.Windows.Media.Colors.White) {Opacity = 0.85};
                        }

                        return colorBrush;
                    }
                }
                else
                {
                    if (darkMode)
                    {
                        var colorBrush = ThemeUtil.GetColor("project_text_light_color_" + color);
                        if (colorBrush.Color == System.Windows.Media.Colors.Black)
                        {
                            return new SolidColorBrush(System.Windows.Media.Colors.Black) {Opacity = 0.7};
                        }

                        return colorBrush;
                    }
                }

            }

            // Reached for a null or wrong-sized array, and in light mode when the index 2 flag is
            // false.
            return ThemeUtil.GetColor("DefaultTitleColor");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
