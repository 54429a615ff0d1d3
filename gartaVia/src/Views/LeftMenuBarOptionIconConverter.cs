/*
 * Turns a left-menu option's string tag into an icon by appending "DrawingImage" and looking the
 * name up with Utils.GetImageSource; ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace gartaVia.Views  //添加设置项的图标示意图
{
    public class LeftMenuBarOptionIconConverter : IMultiValueConverter
    {
        #region IMultiValueConverter 成员

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Two bound values are required, but only the first is read; a wrong count, a
                // non-string tag or a throwing lookup all yield null, so no icon shows.
                if (values.Length == 2)
                {
                    if (values[0] is string tag)
                    {
                        return Util.Utils.GetImageSource(tag + "DrawingImage");
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
