/*
 * Decides whether the snooze notice is shown for a task: visible only when start date, remind time
 * and reminders all exist and the remind time matches none of the scheduled reminder times.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Converter
{
    public class previewSnoozeTextBlockVisibilityConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TaskModel task = (TaskModel)value;
            if (task == null)
            {
                // Visibility is returned as its member name in a string.
                return "Collapsed";
            }
            // Example: start 10:00 with one reminder whose trigger maps to 15 minutes gives 09:45;
            // a remindTime of 09:50 matches neither check, so the loop ends and "Visible" is
            // returned.
            if (!Utils.IsEmptyDate(task.startDate) && !Utils.IsEmptyDate(task.remindTime) && task.reminders != null&& task.reminders.Length!=0)
            {
                foreach (TaskReminderModel reminder in task.reminders)
                {
                    if (task.startDate.Value == task.remindTime)
                    {
                        return "Collapsed";
                    }
                    else if(task.startDate.Value - Utils.TRIGGER2TimeSpan(reminder.trigger) == task.remindTime)
                    {
                        return "Collapsed";
                    }
                }
                return "Visible";
                
            }
            else
            {
                return "Collapsed";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
