using System.Collections.Generic;
using gartaVia.Models;

namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// The server's answer to a batch check: the tasks added and updated since the check point.
    /// </summary>
    public class SyncBean
    {
        public SyncTaskBean syncTaskBean { get; set; }
    }

    public class SyncTaskBean
    {
        public List<TaskModel> Add { get; set; } = new List<TaskModel>();
        public List<TaskModel> Update { get; set; } = new List<TaskModel>();
    }
}
