/*
 * Chooses an item's background brush from a multi-binding's values. Selection takes priority over
 * hover or an active editor. Missing, short or non-bool input falls back to a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class ItemBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With fewer than five values all checks are skipped and the result is transparent.
            // The first three values must each be a bool, or the result is transparent.
            if (values != null && values.Length >= 5)
            {
                if (!(values[0] is bool)) return new SolidColorBrush(Colors.Transparent);
                var selected = (bool) values[0];
                if (!(values[1] is bool)) return new SolidColorBrush(Colors.Transparent);
                var isMouseOver = (bool) values[1];
                if (!(values[2] is bool)) return new SolidColorBrush(Colors.Transparent);
                var isEditorActive = (bool) values[2];

                if (selected)
                {
                    return ThemeUtil.GetColor("ItemSelectedColor");
                }
                if (isMouseOver || isEditorActive)
                {
                    // A non-bool fifth value counts as false. With hover and values[4] null, the
                    // hover color is returned; with values[4] true, the brush stays transparent.
                    var isNew = values[4] is bool && (bool) values[4];
                    return isNew ? new SolidColorBrush(Colors.Transparent) : ThemeUtil.GetColor("TaskItemHoverColor");
                }
            }
            return new SolidColorBrush(Colors.Transparent);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
