using System;
using System.Linq;
using gartaVia.Cache;
using gartaVia.ViewModels;

namespace gartaVia.Models
{
    /// <summary>
    /// The models of a task and a checklist item as the detail edits them.
    /// </summary>
    public partial class CalendarDisplayModel
    {
        public static CalendarDisplayModel Build(TaskDetailViewModel task)
        {
            return new CalendarDisplayModel
            {
                id = task.TaskId,
                taskId = task.TaskId,
                type = 0,
                title = task.Title,
                startDate = task.StartDate,
                dueDate = task.DueDate,
                isAllDay = task.IsAllDay,
                status = task.Status,
                color = CacheManager.GetProjects().FirstOrDefault(p => p.id == task.ProjectId)?.color,
                repeatFlag = task.RepeatFlag,
                repeatFrom = task.RepeatFrom
            };
        }

        /// <summary>
        /// An item has no all-day mark of its own: a date at midnight is a whole day.
        /// </summary>
        public static CalendarDisplayModel Build(CheckItemViewModel item)
        {
            return new CalendarDisplayModel
            {
                id = item.Id,
                taskId = item.TaskServerId,
                type = 1,
                title = item.Title,
                startDate = item.StartDate,
                isAllDay = item.StartDate?.TimeOfDay == TimeSpan.Zero,
                status = item.Status == 0 ? 0 : 2,
                color = item.Color
            };
        }
    }
}
