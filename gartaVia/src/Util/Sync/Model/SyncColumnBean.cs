using System.Collections.Generic;
using gartaVia.Models;

namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// Kanban column changes, sent to the server in one batch: columns added, columns updated and
    /// the ids of the columns deleted.
    /// </summary>
    public class SyncColumnBean
    {
        public List<ColumnModel> Add { get; set; } = new List<ColumnModel>();
        public List<ColumnModel> Update { get; set; } = new List<ColumnModel>();
        public List<string> Deleted { get; set; } = new List<string>();
    }
}
