using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Kanban columns. A column whose syncStatus is not "done" has changes that the server lacks.
    /// </summary>
    public class ColumnDao : BaseDao<ColumnModel>
    {
        private const string Done = "done";

        /// <summary>
        /// The columns by id, of one list when <paramref name="projectId"/> is given.
        /// </summary>
        public static async Task<Dictionary<string, ColumnModel>> GetLocalSyncedColumnMap(string projectId = null)
        {
            var columns = await App.Connection.Table<ColumnModel>().ToListAsync();
            var map = new Dictionary<string, ColumnModel>();
            foreach (var column in columns.Where(c => projectId == null || c.projectId == projectId))
            {
                if (!string.IsNullOrEmpty(column.id) && !map.ContainsKey(column.id))
                    map.Add(column.id, column);
            }
            return map;
        }

        /// <summary>
        /// The columns not yet synced: column id to its syncStatus.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetNeedPostColumns()
        {
            var map = new Dictionary<string, string>();
            foreach (var column in (await GetLocalSyncedColumnMap()).Values.Where(c => c.syncStatus != Done))
            {
                map.Add(column.id, column.syncStatus);
            }
            return map;
        }

        public static async Task SaveServerMergeData(List<ColumnModel> added, List<ColumnModel> updated, List<ColumnModel> deleted)
        {
            await App.Connection.RunInTransactionAsync(connection =>
            {
                connection.InsertAll(added);
                connection.UpdateAll(updated);
                foreach (var column in deleted)
                    connection.Delete(column);
            });
        }

        public static async Task DeleteColumns(List<string> ids)
        {
            foreach (var id in ids)
            {
                await App.Connection.ExecuteAsync("delete from ColumnModel where id = ?", id);
            }
        }
    }
}
