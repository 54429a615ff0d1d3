using System;
using System.Reflection;
using SQLite;

namespace gartaVia.Models
{
    /// <summary>
    /// A task row as stored in SQLite and as sent to and from the server (the JSON keys are the
    /// property names). Checklist items, reminders and attachments are kept in their own tables and
    /// are only carried here.
    /// </summary>
    [Serializable]
    public class TaskModel : BaseModel
    {
        public TaskModel()
        {
        }

        /// <summary>
        /// Copies every stored and carried value of <paramref name="task"/>.
        /// </summary>
        public TaskModel(TaskModel task)
        {
            if (task == null) return;
            foreach (var property in typeof(TaskModel).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite)
                    property.SetValue(this, property.GetValue(task));
            }
        }

        public string id { get; set; }
        public string projectId { get; set; }
        public int projectintId { get; set; }
        public long sortOrder { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string desc { get; set; }
        public DateTime? startDate { get; set; }
        public DateTime? dueDate { get; set; }
        public bool? isAllDay { get; set; }
        public string reminder { get; set; }
        public string repeatFlag { get; set; }
        /// <summary>
        /// DATE_COMPLETION, ON_DRAG or ON_DATES.
        /// </summary>
        public string repeatFrom { get; set; }
        public DateTime? completedTime { get; set; }
        public int priority { get; set; }
        /// <summary>
        /// Percent done, set in the detail or worked out from the checklist.
        /// </summary>
        public int? progress { get; set; }
        /// <summary>
        /// 0 open, 2 completed.
        /// </summary>
        public int status { get; set; }
        public DateTime modifiedTime { get; set; }
        public string etag { get; set; }
        public int deleted { get; set; }
        public DateTime? remindTime { get; set; }
        public string kind { get; set; }
        public string assignee { get; set; }
        public string commentCount { get; set; }
        public string tag { get; set; }
        public string Color { get; set; }
        public int reminderCount { get; set; }
        public int attachmentCount { get; set; }

        [Ignore]
        public TaskDetailItemModel[] items { get; set; }

        [Ignore]
        public TaskReminderModel[] reminders { get; set; }

        [Ignore]
        public AttachmentModel[] attachments { get; set; }

        /// <summary>
        /// A shallow copy: the arrays of items, reminders and attachments are shared.
        /// </summary>
        public TaskModel Clone()
        {
            return (TaskModel)MemberwiseClone();
        }
    }
}
