/*
 * Returns Visible only when there are two values, the first is the tag "CheckUpdate" and the
 * second is true. Any other tag, a false value, wrong types or a count other than two give
 * Collapsed, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Views  //左侧菜单栏有更新时显示红点
{
    public class ShowUpdateDotConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2)
            {
                if (values[0] is string tag && values[1] is bool isHighestVersion)
                {
                    if (tag == "CheckUpdate" && isHighestVersion)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
