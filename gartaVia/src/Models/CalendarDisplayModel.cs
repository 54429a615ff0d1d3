using System;

namespace gartaVia.Models
{
    /// <summary>
    /// One thing the calendar shows on its dates: a task (type 0, id and taskId are the task's id)
    /// or a checklist item (type 1, id is the item's, taskId its task's). A derivative model is built
    /// for the view and never stored, and is only drawn: a later occurrence of a repeating task, or an
    /// event of a subscribed calendar (with no id or taskId).
    /// </summary>
    public partial class CalendarDisplayModel
    {
        public string id { get; set; }
        public string taskId { get; set; }
        public int type { get; set; }
        public string title { get; set; }
        public DateTime? startDate { get; set; }
        public DateTime? dueDate { get; set; }
        public bool? isAllDay { get; set; }
        /// <summary>
        /// 0 open; anything else completed.
        /// </summary>
        public int status { get; set; }
        public string color { get; set; }
        public string repeatFlag { get; set; }
        public string repeatFrom { get; set; }
        /// <summary>
        /// A checklist item shows only while its task is open.
        /// </summary>
        public bool showItem { get; set; } = true;
        public bool derivative { get; set; }
        /// <summary>
        /// Added by quick add in the calendar, which redraws it itself.
        /// </summary>
        public bool newAdd { get; set; }

        public static CalendarDisplayModel Build(TaskModel task)
        {
            return new CalendarDisplayModel
            {
                id = task.id,
                taskId = task.id,
                type = 0,
                title = task.title,
                startDate = task.startDate,
                dueDate = task.dueDate,
                isAllDay = task.isAllDay,
                status = task.status,
                color = task.Color,
                repeatFlag = task.repeatFlag,
                repeatFrom = task.repeatFrom
            };
        }
    }
}
