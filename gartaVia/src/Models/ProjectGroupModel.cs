using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A folder of lists.
    /// </summary>
    [Serializable]
    public class ProjectGroupModel : BaseModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public bool open { get; set; }
        public long sortOrder { get; set; }
        public string sortType { get; set; }
        public string etag { get; set; }
        public int userId { get; set; }
        public string sync_status { get; set; }
        public string teamId { get; set; }
    }
}
