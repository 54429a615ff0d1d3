/*
 * Builds a task icon from five bound values (display type, kind string, priority, assign and a
 * resource dictionary) by passing them to ThemeUtil.GetTaskIconImage.
 */
using System;
using System.Windows;
using System.Windows.Data;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Converter
{
    public class WidgetItemIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 5)
            {
                // Each slot with an unexpected type falls back to a default: Task, priority 0,
                // assign 0, kind "TEXT" and an empty ResourceDictionary. For example, a null
                // values[2] leaves priority at 0 while the other slots are still read.
                var type = DisplayType.Task;
                var priority = 0;
                var assign = 0;
                var kind = "TEXT";
                ResourceDictionary resource = new ResourceDictionary();
                if (values[0] is DisplayType)
                {
                    type = (DisplayType)values[0];
                }
                if (values[1] is string)
                {
                    kind = values[1].ToString();
                }
                if (values[2] is int)
                {
                    priority = (int)values[2];
                }
                if (values[3] is int)
                {
                    assign = (int)values[3];
                }
                if (values[4] is ResourceDictionary)
                {
                    resource = (ResourceDictionary)values[4];
                }

                return ThemeUtil.GetTaskIconImage(type, priority, assign, kind, resource);
            }

            // A null array or any count other than five yields the "checkbox01DrawingImage" source
            // instead.
            return Utils.GetImageSource("checkbox01DrawingImage");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
