/*
 * Keeps every reminder row from the app's database in a shared static list and filters it by task
 * server id; the synchronous lookup sees only what the last reload stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using gartaVia.Models;

namespace gartaVia.Util.KotlinUtils
{

    public class TaskReminderCache
    {
        public static List<TaskReminderModel> Reminders;

        public static async Task<List<TaskReminderModel>> GetReminderByTaskIdInDb(string taskId)
        {
            await SetRemindersInDb();
            return Reminders?.Where(r => r.taskserverid == taskId).ToList();
        }
        public static List<TaskReminderModel> GetReminderByTaskId(string taskId)
        {
            // Returns null, not an empty list, until a load has run.
            return Reminders?.Where(r => r.taskserverid == taskId).ToList();
        }
        public static async Task SetRemindersInDb()
        {
                Reminders = await App.Connection.Table<TaskReminderModel>().ToListAsync();
        }

    }
}
