/*
 * Static helpers, not converters, that return a background for a task from its project color,
 * status, selection and drag state. Callers must pass these themselves. Each method branches on
 * whether the color is empty and on whether status is zero.
 */
using gartaVia.Util;

namespace gartaVia.Converter
{
    public static class TaskColorProvider
    {
        /// <summary>
        /// This method reads only color and status; selected and dragging do not change the result.
        /// </summary>
        public static object WidgetCalendarProjectBackgroundColor(bool selected, string color, int status, bool dragging)
        {
            // A nonzero status with an empty color returns the uncompleted background resource. A
            // set color calls the alpha helper with 36.
            if (status != 0)
            {
                if (ThemeUtil.IsEmptyColor(color))
                    return ThemeUtil.FindColorInResource("CalendarUncompletedTaskBackground");
                
                var solidColorBrush = ThemeUtil.GetAlphaColor(color, 36);
                return solidColorBrush;
            }
            
            // At status zero, an empty color uses the primary resource and any other color is
            // converted directly.
            if (ThemeUtil.IsEmptyColor(color))
                return ThemeUtil.FindColorInResource("color_primary");

            return ThemeUtil.GetColorInString(color);
        }
        
        /// <summary>
        /// Checks run in this order: selection, then status, then dragging. Alpha arguments are 40
        /// for selected and completed, and 24 for unselected and completed or dragged.
        /// </summary>
        public static object CalendarProjectBackgroundColor(bool selected, string color, int status, bool dragging)
        {
            // 被选中的情况
            if (selected)
            {
                // 空颜色
                if (ThemeUtil.IsEmptyColor(color))
                {
                    // 完成
                    if (status != 0)
                        return ThemeUtil.FindColorInResource("PrimaryColor40");
                    // 未完成
                    return ThemeUtil.FindColorInResource("color_primary");
                }
                // 正常颜色
                if (status != 0)
                    return ThemeUtil.GetAlphaColor(color, 40);

                // A selected, uncompleted task with a set color uses the plain color conversion.
                return ThemeUtil.GetColorInString(color);
            }

            // 未被选中
            // 已完成的任务
            if (status != 0)
            {
                // 空颜色
                if (ThemeUtil.IsEmptyColor(color))
                    return ThemeUtil.FindColorInResource("CalendarCompletedTaskBackground");
                // 清单颜色
                return ThemeUtil.GetAlphaColor(color, 24);
            }

            // 未被选中 && 未完成
            // 拖拽
            if (dragging)
            {
                // 空颜色
                if (ThemeUtil.IsEmptyColor(color))
                    return ThemeUtil.FindColorInResource("CalendarCompletedTaskBackground");
                // 清单颜色的情况下要模拟完成
                return ThemeUtil.GetAlphaColor(color, 24);
            }

            // 没拖拽
            if (ThemeUtil.IsEmptyColor(color))
                return ThemeUtil.FindColorInResource("CalendarUncompletedTaskBackground");

            // An unselected task that is neither completed nor dragged goes through a dedicated
            // calendar helper instead of the plain color conversion.
            return ThemeUtil.GetCalendarProjectBackgroundColor(color);
        }
    }
}
