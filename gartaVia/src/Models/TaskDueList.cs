using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleBex;
using GaldeTo;
using ObdaNo;

namespace gartaVia.Models
{
    /// <summary>
    /// The reminders snoozed in ToastWindow (App._TaskDueList). Each is kept through CalleBex until it
    /// falls due: a ReminderDelayModel (the snooze, for the sync) and a ReminderTimeModel of type
    /// SnoozeType, which the due check reads beside the tasks' own reminder times (type TaskType).
    /// </summary>
    public class TaskDueList
    {
        public const int TaskType = 0;
        public const int SnoozeType = 1;
        public const string DelayType = "task";

        public void Add(TaskDueModel due)
        {
            _ = Snooze(due);
        }

        /// <summary>
        /// The task's reminder comes again at due.dueDate (to the minute), in place of any earlier snooze.
        /// </summary>
        public static async Task Snooze(TaskDueModel due)
        {
            await ReminderDelayDao.AddModelAsync(new ReminderDelayModel
            {
                ObjId = due.id,
                Type = DelayType,
                op = "snooze",
                RemindTime = DateTime.Now,
                NextTime = due.dueDate,
                UserId = GlobalSettings.UserId
            });
            await ReminderTimeDao.DeleteReminderTimeByIdAndType(due.id, SnoozeType);
            await ReminderTimeDao.AddReminderTimes(new List<ReminderTimeModel> { new ReminderTimeModel(due.id, SnoozeType, due.dueDate.Ticks) });
        }

        /// <summary>
        /// The reminder times after <paramref name="from"/> up to <paramref name="to"/>; the snoozes
        /// among them are done with and dropped.
        /// </summary>
        public static async Task<List<ReminderTimeModel>> TakeDue(DateTime from, DateTime to)
        {
            var due = await ReminderTimeDao.GetReminderTimeModelBetweenTime(from.AddTicks(1), to);
            foreach (var snooze in due.Where(d => d.Type == SnoozeType))
            {
                await ReminderDelayDao.DeleteByIdAsync(snooze.EntityId, DelayType);
                await ReminderTimeDao.DeleteReminderTimeByIdAndType(snooze.EntityId, SnoozeType);
            }
            return due;
        }
    }
}
