using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Shapes;

namespace gartaVia.Views.CustomControl
{
    /// <summary>
    /// A task's priority to the geometry of its priority mark: the medium and low marks for 3 and 1,
    /// the high mark for any other value.
    /// </summary>
    public class TaskDetailPriorityIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = (value as int?) == 3 ? "ic_svg_path_priority_m" : (value as int?) == 1 ? "ic_svg_path_priority_l" : "ic_svg_path_priority_h";
            return (Application.Current.TryFindResource(key) as Path)?.Data;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
