using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Reminders, looked up by their own id or by the server id of their task.
    /// </summary>
    public class TaskReminderDao : BaseDao<TaskReminderModel>
    {
        public static async Task<List<TaskReminderModel>> GetTaskReminderListDbByTaskServerIdAsync(string taskId)
        {
            return await App.Connection.Table<TaskReminderModel>().Where(r => r.taskserverid == taskId).ToListAsync();
        }

        public static Task<List<TaskReminderModel>> GetTaskReminderListDBByTaskServerIDAsync(string taskId)
        {
            return GetTaskReminderListDbByTaskServerIdAsync(taskId);
        }

        /// <summary>
        /// Updates the row with the reminder's id, or inserts the reminder when there is none.
        /// </summary>
        public static async Task<int> UpdateOrInsertTaskRemindeModelListDbByIdAsync(TaskReminderModel reminder)
        {
            var stored = await App.Connection.Table<TaskReminderModel>().Where(r => r.id == reminder.id).FirstOrDefaultAsync();
            if (stored != null)
            {
                reminder._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(reminder);
        }

        public static Task<int> UpdateOrInsertTaskRemindeModelListDBByIDAsync(TaskReminderModel reminder)
        {
            return UpdateOrInsertTaskRemindeModelListDbByIdAsync(reminder);
        }

        public static async Task<int> DeleteTaskReminderListDBByTaskIDAsync(string taskId)
        {
            return await App.Connection.ExecuteAsync("delete from TaskReminderModel where taskserverid = ?", taskId);
        }
    }
}
