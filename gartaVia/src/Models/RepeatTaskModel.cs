using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A repeating task, with what the calendar needs to draw its later occurrences.
    /// </summary>
    public class RepeatTaskModel
    {
        public string TaskId { get; set; }
        public string Title { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public bool? IsAllDay { get; set; }
        public string Color { get; set; }
        public string RepeatFlag { get; set; }
        public string RepeatFrom { get; set; }
    }
}
