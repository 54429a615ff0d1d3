using System;

namespace gartaVia.Models
{
    /// <summary>
    /// The dates of a task, or of a checklist item (ItemId), that a calendar drag sets, and what
    /// that does to its reminders.
    /// </summary>
    public class TimeDataModel
    {
        public string TaskId { get; set; }
        public string ItemId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public bool? IsAllDay { get; set; }
        public string RepeatFlag { get; set; }
        public string RepeatFrom { get; set; }
        public ReminderMode HandleReminderMode { get; set; }
    }
}
