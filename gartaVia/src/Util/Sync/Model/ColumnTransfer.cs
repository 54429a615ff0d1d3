using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// Turns the local kanban column changes into a batch for the server and stores its answer. A
    /// column's syncStatus is "done" once the server has it, <see cref="New"/> when the server has
    /// never had it, <see cref="Deleted"/> when it is deleted here, and anything else when changed.
    /// </summary>
    public static class ColumnTransfer
    {
        public const string New = "new";
        public const string Deleted = "deleted";
        private const string Done = "done";

        /// <summary>
        /// The batch for the columns given (column id to syncStatus); an id with no column left is
        /// sent only when it is deleted.
        /// </summary>
        public static async Task<SyncColumnBean> DescribeSyncColumnBean(Dictionary<string, string> needPostColumns)
        {
            var bean = new SyncColumnBean();
            var local = await ColumnDao.GetLocalSyncedColumnMap();
            foreach (var pair in needPostColumns)
            {
                if (pair.Value == Deleted)
                {
                    bean.Deleted.Add(pair.Key);
                }
                else if (local.TryGetValue(pair.Key, out var column))
                {
                    (pair.Value == New ? bean.Add : bean.Update).Add(column);
                }
            }
            return bean;
        }

        /// <summary>
        /// Columns in <paramref name="updated"/> take their new etag and are done; columns deleted
        /// here whose id is in <paramref name="deleted"/> are gone on the server too, and their rows
        /// go. The other columns keep their status for the next commit.
        /// </summary>
        public static async Task HandleCommitResult(Dictionary<string, string> updated, Dictionary<string, string> deleted)
        {
            var local = await ColumnDao.GetLocalSyncedColumnMap();
            var saved = new List<ColumnModel>();
            var removed = new List<ColumnModel>();
            foreach (var pair in updated ?? new Dictionary<string, string>())
            {
                if (local.TryGetValue(pair.Key, out var column) && column.syncStatus != Deleted)
                {
                    column.etag = pair.Value;
                    column.syncStatus = Done;
                    saved.Add(column);
                }
            }
            foreach (var id in (deleted ?? new Dictionary<string, string>()).Keys)
            {
                if (local.TryGetValue(id, out var column) && column.syncStatus == Deleted)
                {
                    removed.Add(column);
                }
            }
            await ColumnDao.SaveServerMergeData(new List<ColumnModel>(), saved, removed);
        }
    }
}
