using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;

namespace gartaVia.Util
{
    /// <summary>
    /// The task rules that work on the models alone, with no database and no WPF type; TaskHelper.cs
    /// loads the tasks, runs these and saves what they change.
    /// </summary>
    public static partial class TaskHelper
    {
        /// <summary>
        /// The repeatFrom of a repeat that counts from the day the task is completed rather than
        /// from its date.
        /// </summary>
        private const string RepeatFromCompletion = "1";

        /// <summary>
        /// The percent of the checklist's items that are checked (status other than 0); 0 without
        /// items.
        /// </summary>
        public static int CalculateProgress(ICollection<TaskDetailItemModel> items)
        {
            if (items == null || items.Count == 0)
            {
                return 0;
            }
            return items.Count(item => item.status != 0) * 100 / items.Count;
        }

        /// <summary>
        /// The date that the task's repeat goes on from when it is completed at
        /// <paramref name="now"/>: its start; for a repeat from completion, today at the start's
        /// time, or now when it has no start.
        /// </summary>
        public static DateTime? GetRepeatBaseDate(TaskModel task, DateTime now)
        {
            var start = task.startDate;
            if (task.repeatFrom != RepeatFromCompletion)
            {
                return start;
            }
            return IsDate(start) ? new DateTime(now.Year, now.Month, now.Day, start.Value.Hour, start.Value.Minute, 0) : now;
        }

        /// <summary>
        /// Completes an open task or opens a completed one again; either way its snooze is dropped.
        /// An open task whose repeat goes on (<paramref name="next"/>, the repeat's next date after
        /// GetRepeatBaseDate, falls on another day than its start) stays open and moves to that date,
        /// its due date keeping its distance; the RepeatTask of the result, a completed copy without
        /// the repeat under <paramref name="copyId"/>, stands for the time that was done.
        /// </summary>
        public static TaskCompleteExtra ToggleComplete(TaskModel task, DateTime next, string copyId, DateTime now)
        {
            var extra = new TaskCompleteExtra { OriginalTask = task };
            task.remindTime = null;
            if (task.status != 0)
            {
                task.status = 0;
                task.completedTime = null;
            }
            else if (string.IsNullOrEmpty(task.repeatFlag) || !IsDate(next)
                     || (task.startDate.HasValue && task.startDate.Value.Date == next.Date))
            {
                task.status = 2;
                task.completedTime = now;
            }
            else
            {
                extra.RepeatTask = new TaskModel(task)
                {
                    _Id = 0,
                    id = copyId,
                    etag = null,
                    status = 2,
                    repeatFlag = "",
                    completedTime = now,
                    modifiedTime = now
                };
                if (IsDate(task.startDate) && task.dueDate.HasValue)
                {
                    task.dueDate = next + (task.dueDate.Value - task.startDate.Value);
                }
                task.startDate = next;
            }
            return extra;
        }

        /// <summary>
        /// Gives the task these dates and repeat; the snooze of the old date is dropped.
        /// </summary>
        public static void SetDates(TaskModel task, DateTime? startDate, DateTime? dueDate, bool? isAllDay,
            string repeatFlag, string repeatFrom)
        {
            task.startDate = startDate;
            task.dueDate = dueDate;
            task.isAllDay = isAllDay;
            task.repeatFlag = repeatFlag;
            task.repeatFrom = repeatFrom;
            task.remindTime = null;
        }

        /// <summary>
        /// Moves the task to the day: a timed task keeps its time of day, a span keeps its length,
        /// any other task becomes an all-day task of that day.
        /// </summary>
        public static void MoveToDay(TaskModel task, DateTime day)
        {
            var start = task.startDate;
            var timed = IsDate(start) && task.isAllDay == false;
            var newStart = timed ? day.Date + start.Value.TimeOfDay : day.Date;
            var dueDate = IsDate(start) && task.dueDate.HasValue ? newStart + (task.dueDate.Value - start.Value) : (DateTime?)null;
            SetDates(task, newStart, dueDate, !timed, task.repeatFlag, task.repeatFrom);
        }

        /// <summary>
        /// The reminders to store for the task: its own keep their ids; those of another task, or of
        /// none, become copies for this task without an id, so that each task of a batch gets rows
        /// of its own.
        /// </summary>
        public static List<TaskReminderModel> GetRemindersFor(string taskId, IEnumerable<TaskReminderModel> reminders)
        {
            return (reminders ?? Enumerable.Empty<TaskReminderModel>())
                .Select(reminder => reminder.taskserverid == taskId && !string.IsNullOrEmpty(reminder.id)
                    ? reminder
                    : new TaskReminderModel { trigger = reminder.trigger, taskserverid = taskId })
                .ToList();
        }

        private static bool IsDate(DateTime? date)
        {
            return date.HasValue && date.Value.Year > 1;
        }
    }
}
