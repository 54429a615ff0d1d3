using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A list as stored in SQLite: the server's fields plus the owner and the local sync mark
    /// (Constants.SyncStatus as text).
    /// </summary>
    [Serializable]
    public class ProjectModel : ProjectServerModel
    {
        public string userid { get; set; }
        public string sync_status { get; set; }
        /// <summary>
        /// Deleted here and not yet on the server.
        /// </summary>
        public bool delete_status { get; set; }
        public bool needPullTask { get; set; }
    }
}
