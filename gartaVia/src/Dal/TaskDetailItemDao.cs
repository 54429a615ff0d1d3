using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Checklist items, looked up by their own id or by the server id of their task.
    /// </summary>
    public class TaskDetailItemDao : BaseDao<TaskDetailItemModel>
    {
        /// <summary>
        /// The items of the task in sort order.
        /// </summary>
        public static async Task<List<TaskDetailItemModel>> GetTaskDetailItemListDbByTaskServerIdAsync(string taskId)
        {
            return await App.Connection.Table<TaskDetailItemModel>().Where(i => i.TaskServerId == taskId)
                .OrderBy(i => i.sortOrder).ToListAsync();
        }

        public Task<List<TaskDetailItemModel>> GetTaskDetailItemListDBByTaskServerIDAsync(string taskId)
        {
            return GetTaskDetailItemListDbByTaskServerIdAsync(taskId);
        }

        public static async Task<TaskDetailItemModel> GetChecklistItemById(string id)
        {
            return await App.Connection.Table<TaskDetailItemModel>().Where(i => i.id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Updates the row with the item's id, or inserts the item when there is none.
        /// </summary>
        public static async Task<int> UpdateOrInsertTaskDetailItemModelListDBByIDAsync(TaskDetailItemModel item)
        {
            var stored = await GetChecklistItemById(item.id);
            if (stored != null)
            {
                item._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(item);
        }

        public static async Task<int> InsertChecklistItem(TaskDetailItemModel item)
        {
            return await App.Connection.InsertAsync(item);
        }

        public static async Task<int> BatchInsertChecklists(List<TaskDetailItemModel> items)
        {
            return await App.Connection.InsertAllAsync(items);
        }

        public static async Task<int> DeleteChecklistItem(string id)
        {
            return await App.Connection.ExecuteAsync("delete from TaskDetailItemModel where id = ?", id);
        }

        public static async Task<int> DeleteTaskDetailItemListDbByTaskIdAsync(string taskId)
        {
            return await App.Connection.ExecuteAsync("delete from TaskDetailItemModel where TaskServerId = ?", taskId);
        }
    }
}
