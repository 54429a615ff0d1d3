using System;
using System.Globalization;
using System.Windows.Data;

namespace gartaVia.Views.CustomControl
{
    /// <summary>
    /// A task's status to its check box: checked unless the task is open (0).
    /// </summary>
    public class TaskListCheckBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int status && status != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
