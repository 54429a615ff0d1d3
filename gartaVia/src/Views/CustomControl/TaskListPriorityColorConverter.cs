using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Views.CustomControl
{
    /// <summary>
    /// A task's priority (5 high, 3 medium, 1 low, else none) to the brush of its priority mark.
    /// </summary>
    public class TaskListPriorityColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as int?)
            {
                case 5: return Application.Current.TryFindResource("priority_high");
                case 3: return Application.Current.TryFindResource("priority_medium");
                case 1: return Application.Current.TryFindResource("priority_low");
                default: return Application.Current.TryFindResource("priority_none");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
