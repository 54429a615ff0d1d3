using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace gartaVia.Views.CustomControl
{
    /// <summary>
    /// A task's kind to its mode icon (parameter "Path": text mode for "TEXT", checklist mode for
    /// any other kind), or to the fill of a mode's entry in the mode popup (parameter
    /// "TextModePath" or "SubtaskModePath": the primary colour for the task's own mode).
    /// </summary>
    public class TaskDetailModePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isText = (value as string) == "TEXT";
            switch (parameter as string)
            {
                case "Path":
                    return Application.Current.TryFindResource(isText ? "ic_svg_path_text_mode" : "ic_svg_path_subtask_mode");
                case "TextModePath":
                    return Application.Current.TryFindResource(isText ? "color_primary" : "icon_fill");
                case "SubtaskModePath":
                    return Application.Current.TryFindResource(isText ? "icon_fill" : "color_primary");
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
