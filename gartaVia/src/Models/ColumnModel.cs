using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A kanban column of a list; syncStatus is "done" once the server has it.
    /// </summary>
    [Serializable]
    public class ColumnModel : BaseModel
    {
        public string id { get; set; }
        public string projectId { get; set; }
        public string userId { get; set; }
        public string etag { get; set; }
        public string syncStatus { get; set; }
    }
}
