using System;

namespace gartaVia.Models
{
    /// <summary>
    /// One reminder of a task; trigger is an iCalendar trigger such as "TRIGGER:PT0S".
    /// </summary>
    [Serializable]
    public class TaskReminderModel : BaseModel
    {
        public string id { get; set; }
        public string trigger { get; set; }
        /// <summary>
        /// The server id of the task.
        /// </summary>
        public string taskserverid { get; set; }
    }
}
