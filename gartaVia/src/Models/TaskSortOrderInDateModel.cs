using System;

namespace gartaVia.Models
{
    /// <summary>
    /// The order of a task among the tasks of one date in one list.
    /// </summary>
    [Serializable]
    public class TaskSortOrderInDateModel : BaseModel
    {
        public string userid { get; set; }
        public string date { get; set; }
        public string taskid { get; set; }
        public string taskName { get; set; }
        public string projectid { get; set; }
        public long sortOrder { get; set; }
    }
}
