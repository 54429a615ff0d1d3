/*
 * Picks an icon color from three bound values: when the first signals a match and the third is a
 * ResourceDictionary, it returns ThemeUtil.GetColor for "PrimaryColor" from that dictionary;
 * otherwise it returns "IconColorSecondary".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Converter
{
    /// <summary>
    /// 关键字高亮
    /// </summary>
    public class HighlightIconColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 3)
            {
                bool match = false;
                // A bool is used as-is, and a string list counts as a match only when it is
                // non-empty, so an empty list, null or any other type leaves match false.
                if (values[0] is bool matchValue)
                {
                    match = matchValue;
                }
                else if (values[0] is List<string> matchStringList && matchStringList.Count > 0)
                {
                    match = true;
                }

                if (values[2] is ResourceDictionary dictionary && match)
                {
                    return ThemeUtil.GetColor(dictionary, "PrimaryColor");
                }
            }

            // Reached on any count other than three, on no match, or on no dictionary in the third
            // slot.
            return ThemeUtil.GetColor("IconColorSecondary", (SolidColorBrush)null);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
