using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// The order of tasks within one date of one list, one row per user, date, list and task.
    /// </summary>
    public class TaskSortOrderInDateDao : BaseDao<TaskSortOrderInDateModel>
    {
        public static async Task<int> UpdateOrInsertTaskSortOrderInDateAsync(TaskSortOrderInDateModel model)
        {
            var stored = await App.Connection.Table<TaskSortOrderInDateModel>()
                .Where(m => m.userid == model.userid && m.date == model.date && m.projectid == model.projectid && m.taskid == model.taskid)
                .FirstOrDefaultAsync();
            if (stored != null)
            {
                model._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(model);
        }

        public static async Task<List<TaskSortOrderInDateModel>> GetTaskSortOrderInDates(string projectId)
        {
            return await App.Connection.Table<TaskSortOrderInDateModel>().Where(m => m.projectid == projectId).ToListAsync();
        }

        public static async Task<int> DeleteTaskSortOrderInDateDbByProjectIdAsync(string projectId)
        {
            return await App.Connection.ExecuteAsync("delete from TaskSortOrderInDateModel where projectid = ?", projectId);
        }

        public static Task<int> DeleteTaskSortOrderInDateDBByProjectIdAsync(string projectId)
        {
            return DeleteTaskSortOrderInDateDbByProjectIdAsync(projectId);
        }
    }
}
