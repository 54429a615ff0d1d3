/*
 * Chooses a task title brush from four bound values: selected flag, dragging flag, integer status
 * and color string. Selection is checked before dragging. When not selected, the logic is the same
 * as the calendar title converter, with the same resource keys.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class TaskBarTitleBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the calendar converter, this one expects four values. Status is at index 2,
            // not index 1.
            if (values != null && values.Length == 4)
            {
                bool isSelected = (bool) values[0];
                int status = (int) values[2];
                // A selected title ignores color and dragging. It is white at status zero and uses
                // the empty-text resource for any other status.
                if (isSelected)
                {
                    if(status == 0)
                        return new SolidColorBrush(Colors.White);
                    return ThemeUtil.FindColorInResource("WidgetEmptyTextColor");
                }

                // The dragging flag and color are read only after selection is ruled out, so when
                // a title is selected their types do not matter.
                bool isDragging = (bool) values[1];
                string color = (string) values[3];
                if (isDragging)
                    return new SolidColorBrush(Colors.White);
                
                // Nonzero status: an empty color uses the completed resource, and a set color
                // calls the alpha helper with 40.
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
        /// No reverse conversion is supplied.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
