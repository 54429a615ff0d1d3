using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Views.CustomControl
{
    /// <summary>
    /// A task's kind to the visibility of its check box (parameter "CheckBox", shown for "TEXT")
    /// or of the checklist mark that stands in its place (parameter "Path", shown for any other kind).
    /// </summary>
    public class TaskListTEXTORCHECKLISTConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isText = (value as string) == "TEXT";
            return isText == ((parameter as string) == "CheckBox") ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
