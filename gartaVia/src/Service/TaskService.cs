using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Service {

    /// <summary>
    /// Task edits made from the screens; each part adds its own in a file of its own.
    /// </summary>
    public static partial class TaskService {
        /// <summary>
        /// Stores the title typed in the list and records the change for the next sync.
        /// </summary>
        public static async Task SaveTaskTitle(string taskId, string title) {
            var task = await TaskDao.GetThinTaskById(taskId);
            if (task == null) {
                return;
            }
            task.title = title;
            await TaskDao.SaveTaskModel(task);
            await SyncStatusDao.AddModifySyncStatus(task.id);
        }
    }

    /// <summary>
    /// Plain field holders with no constructors, so every field stays null until the sender assigns
    /// it.
    /// </summary>
    public class CheckItemCompleteExtra {
        public string ItemId;
        public TaskModel OriginalTask;
        public TaskModel RepeatTask;
    }

    public class TaskCompleteExtra {
        public TaskModel OriginalTask;
        public TaskModel RepeatTask;
    }

    public class TaskCopyExtra {
        public TaskModel OriginalTask;
        public TaskModel CopyTask;
    }

    public class TitleExtra {
        public string TaskId;
        public string ItemId;
        public string Text;
    }
}
