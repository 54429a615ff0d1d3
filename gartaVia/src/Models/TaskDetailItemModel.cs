using System;

namespace gartaVia.Models
{
    /// <summary>
    /// One checklist item of a task.
    /// </summary>
    [Serializable]
    public class TaskDetailItemModel : BaseModel
    {
        public string id { get; set; }
        public string title { get; set; }
        /// <summary>
        /// 0 open, 1 completed.
        /// </summary>
        public int status { get; set; }
        public long sortOrder { get; set; }
        public DateTime? startDate { get; set; }
        /// <summary>
        /// The local _Id of the task.
        /// </summary>
        public int TaskId { get; set; }
        /// <summary>
        /// The server id of the task.
        /// </summary>
        public string TaskServerId { get; set; }
        public int op { get; set; }
    }
}
