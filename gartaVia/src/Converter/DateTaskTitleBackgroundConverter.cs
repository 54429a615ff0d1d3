/*
 * Chooses the title brush for a date task using three bound values, in this order: dragging flag,
 * integer status and color string. Its logic and resource keys match the calendar title converter,
 * so a change to one title style may need the same change here.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Converter
{
    /// <summary>
    /// 日历，栏的标题颜色
    /// </summary>
    public class DateTaskTitleBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With any count other than three, the uncompleted title resource is used. The element
            // types must match the casts below.
            if (values != null && values.Length == 3)
            {
                bool isDragging = (bool) values[0];
                int status = (int) values[1];
                string color = (string) values[2];
                // A dragged title is white whatever its status or color.
                if (isDragging)
                    return new SolidColorBrush(Colors.White);
                
                // A nonzero status with a non-empty color calls the alpha helper with 40.
                if (status != 0)
                {
                    if (ThemeUtil.IsEmptyColor(color))
                        return ThemeUtil.FindColorInResource("CalendarCompletedTaskTitleColor");
                    return ThemeUtil.GetProjectTitleAlphaColor(color, 40);
                }
                if (!ThemeUtil.IsEmptyColor(color))
                    return ThemeUtil.GetProjectTitleColor(color);
                return ThemeUtil.FindColorInResource("CalendarUncompletedTaskTitleColor");
            }
            return ThemeUtil.FindColorInResource("CalendarUncompletedTaskTitleColor");
        }

        /// <summary>
        /// This converter has no reverse mapping.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
