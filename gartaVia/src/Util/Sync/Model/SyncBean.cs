using System.Collections.Generic;
using gartaVia.Models;

namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// The server's answer to a batch check: the tasks added and updated since the check point, the
    /// lists changed since then, and the check point to ask from next time.
    /// </summary>
    public class SyncBean
    {
        public long checkPoint { get; set; }

        public SyncTaskBean syncTaskBean { get; set; }

        public List<ProjectModel> projects { get; set; } = new List<ProjectModel>();
    }

    public class SyncTaskBean
    {
        public List<TaskModel> Add { get; set; } = new List<TaskModel>();
        public List<TaskModel> Update { get; set; } = new List<TaskModel>();
    }
}
