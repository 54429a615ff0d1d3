using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Service
{
    /// <summary>
    /// Task edits made from the screens; each part adds its own in a file of its own.
    /// </summary>
    public static partial class TaskService
    {
        /// <summary>
        /// Keeps the pomodoros planned for the task (summary.estimatedPomo) and marks the task changed for the sync.
        /// </summary>
        public static async Task SetTaskEstimatePomo(string taskId, PomodoroSummaryModel summary)
        {
            summary.taskId = taskId;
            var stored = await PomoSummaryDao.GetPomoByTaskId(taskId);
            if (stored != null)
            {
                summary._Id = stored._Id;
            }
            await PomoSummaryDao.UpdateOrInsertModelListDbAsync(summary);
            await SyncStatusDao.AddModifySyncStatus(taskId);
        }
    }
}
