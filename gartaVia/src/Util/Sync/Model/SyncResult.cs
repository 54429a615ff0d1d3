using System.Collections.Generic;
using gartaVia.Models;

namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// What a sync brought from the server, for the screens to reload what changed.
    /// </summary>
    public class SyncResult
    {
        public bool RemoteDataChanged { get; set; }
        public bool RemoteProjectsChanged { get; set; }
        public bool RemoteFiltersChanged { get; set; }
        public bool RemoteTasksChanged { get; set; }
        public List<ProjectModel> UpdatedProjects { get; set; } = new List<ProjectModel>();
        public List<FilterModel> UpdatedFilters { get; set; } = new List<FilterModel>();
    }
}
