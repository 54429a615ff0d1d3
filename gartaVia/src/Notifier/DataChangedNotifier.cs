using System;

namespace gartaVia.Notifier
{
    /// <summary>
    /// Tells the open views that shared data changed: a task's focus records (by task id), the
    /// time format or the first day of the week.
    /// </summary>
    public static class DataChangedNotifier
    {
        public static event EventHandler<string> PomoChanged;

        public static event EventHandler TimeFormatChanged;

        public static event EventHandler WeekStartFromChanged;

        public static void NotifyPomoChanged(string taskId)
        {
            PomoChanged?.Invoke(null, taskId);
        }

        public static void NotifyTimeFormatChanged()
        {
            TimeFormatChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void NotifyWeekStartFromChanged()
        {
            WeekStartFromChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Tells the open views that focus records were added to tasks (by task id).
    /// </summary>
    public static class TaskChangeNotifier
    {
        public static event EventHandler<System.Collections.Generic.List<string>> PomoAdded;

        public static void NotifyPomoAdded(System.Collections.Generic.List<string> taskIds)
        {
            PomoAdded?.Invoke(null, taskIds);
        }
    }
}
