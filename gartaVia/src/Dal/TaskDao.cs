using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Tasks, looked up by their server id. A "thin" task is the row alone; a full one also
    /// carries its checklist items and reminders. A task in the trash has deleted = 1.
    /// </summary>
    public partial class TaskDao : BaseDao<TaskModel>
    {
        /// <summary>
        /// The gap left between the sort orders of tasks put at the top of a list.
        /// </summary>
        private const long SortOrderStep = 65536L;

        /// <summary>
        /// Updates the row with the task's server id, or inserts the task when there is none.
        /// Returns what UpdateOrInsertModelListDbAsync returns.
        /// </summary>
        public static async Task<int> UpdateOrInsertTaskByIdListDbAsync(TaskModel task)
        {
            var stored = await GetThinTaskById(task.id);
            if (stored != null)
            {
                task._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(task);
        }

        public static Task<int> UpdateOrInsertTaskByIdListDBAsync(TaskModel task)
        {
            return UpdateOrInsertTaskByIdListDbAsync(task);
        }

        public Task<int> UpdateOrInsertTaskByProjectsIdListDBAsync(TaskModel task)
        {
            return UpdateOrInsertTaskByIdListDbAsync(task);
        }

        public Task<int> UpdateOrInsertModelListDBAsync(TaskModel task)
        {
            return UpdateOrInsertModelListDbAsync(task);
        }

        public Task<bool> DeleteModelListDBAsync(int id)
        {
            return DeleteModelListDbAsync(id);
        }

        public static Task<int> SaveTaskModel(TaskModel task)
        {
            return UpdateOrInsertTaskByIdListDbAsync(task);
        }

        /// <summary>
        /// Saves like SaveTaskModel; a failure is dropped and gives false.
        /// </summary>
        public static async Task<bool> TrySaveTask(TaskModel task)
        {
            try
            {
                return await UpdateOrInsertTaskByIdListDbAsync(task) >= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<int> InsertTask(TaskModel task)
        {
            return await App.Connection.InsertAsync(task);
        }

        /// <summary>
        /// Moves the task to the trash: it stays stored with deleted = 1.
        /// </summary>
        public static async Task DeleteTaskToTrash(TaskModel task)
        {
            task.deleted = 1;
            await UpdateOrInsertTaskByIdListDbAsync(task);
        }

        /// <summary>
        /// Stores the time a snoozed reminder fires next as the task's remind time.
        /// </summary>
        public static async Task<int> UpdateTaskReminderTimeStatusByIdDBAsync(TaskDueModel due)
        {
            return await App.Connection.ExecuteAsync("update TaskModel set remindTime = ? where id = ?",
                due.dueDate, due.id);
        }

        public static async Task<TaskModel> GetThinTaskById(string id)
        {
            return await App.Connection.Table<TaskModel>().Where(t => t.id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The task with its checklist items and reminders, as TaskDataServer.QueryTaskListDBByIdAsync
        /// builds it; null when there is no such task.
        /// </summary>
        public static async Task<TaskModel> GetFullTaskById(string id)
        {
            var task = await GetThinTaskById(id);
            if (task != null)
            {
                task.items = (await TaskDetailItemDao.GetTaskDetailItemListDbByTaskServerIdAsync(task.id)).ToArray();
                task.reminders = (await TaskReminderDao.GetTaskReminderListDbByTaskServerIdAsync(task.id)).ToArray();
            }
            return task;
        }

        public static Task<TaskModel> QueryTaskListDBByIdAsync(string id)
        {
            return GetFullTaskById(id);
        }

        public static async Task<List<TaskModel>> GetTasksInTaskIds(List<string> ids)
        {
            return await App.Connection.Table<TaskModel>().Where(t => ids.Contains(t.id)).ToListAsync();
        }

        public static Task<List<TaskModel>> GetThinTaskInBatch(List<string> ids)
        {
            return GetTasksInTaskIds(ids);
        }

        public static async Task<List<TaskModel>> GetAllTaskWithoutDeleted()
        {
            return await App.Connection.Table<TaskModel>().Where(t => t.deleted == 0).ToListAsync();
        }

        public static async Task<List<TaskModel>> GetAllUncompletedTasks()
        {
            return await App.Connection.Table<TaskModel>().Where(t => t.deleted == 0 && t.status == 0).ToListAsync();
        }

        public static async Task<int> GetAllTaskCount()
        {
            return await App.Connection.Table<TaskModel>().Where(t => t.deleted == 0).CountAsync();
        }

        /// <summary>
        /// The number of open tasks of the list.
        /// </summary>
        public static async Task<int> GetProjectTaskCount(string projectId)
        {
            return await App.Connection.Table<TaskModel>()
                .Where(t => t.projectId == projectId && t.deleted == 0 && t.status == 0).CountAsync();
        }

        public static async Task<List<TaskModel>> GetTaskListDbByProjectsIdNotCompleteAsync(string projectId)
        {
            return await App.Connection.Table<TaskModel>()
                .Where(t => t.projectId == projectId && t.deleted == 0 && t.status == 0).ToListAsync();
        }

        public static Task<List<TaskModel>> GetTaskListDBByProjectsIDNotCompleteAsync(string projectId)
        {
            return GetTaskListDbByProjectsIdNotCompleteAsync(projectId);
        }

        public static async Task<List<TaskModel>> GetTaskListDbByProjectsIdNoDeletedAsync(string projectId)
        {
            return await App.Connection.Table<TaskModel>()
                .Where(t => t.projectId == projectId && t.deleted == 0).ToListAsync();
        }

        /// <summary>
        /// The moves waiting for the next sync, one per task.
        /// </summary>
        public static Task<List<SyncStatusModel>> GetNeedPostMovedTasks()
        {
            return SyncStatusDao.GetSyncStatusByType(SyncStatusDao.Move);
        }

        /// <summary>
        /// The text of every task in use, for reading tags out of it.
        /// </summary>
        public static async Task<List<TaskContentModel>> GetAllTaskContent()
        {
            return await App.Connection.QueryAsync<TaskContentModel>(
                "select id as TaskId, content as Content from TaskModel where deleted = 0");
        }

        /// <summary>
        /// The tags of the tags table, each written with its leading "#", in name order.
        /// </summary>
        public static async Task<List<string>> GetTagListAsync()
        {
            return (await TagDao.GetAllTags()).Select(t => "#" + t.name).ToList();
        }

        /// <summary>
        /// A sort order above every task of the list.
        /// </summary>
        public static async Task<long> GetNewTaskSortOrderInProject(string projectId)
        {
            var tasks = await App.Connection.Table<TaskModel>()
                .Where(t => t.projectId == projectId && t.deleted == 0).ToListAsync();
            return tasks.Count == 0 ? 0 : tasks.Min(t => t.sortOrder) - SortOrderStep;
        }

        /// <summary>
        /// A sort order that puts a task just completed at the top of the completed ones (status 2)
        /// of <paramref name="tasks"/>; 0 when none is completed.
        /// </summary>
        public static long GetMinSortOrderInCompletedSection(IEnumerable<TaskModel> tasks)
        {
            var completed = tasks?.Where(t => t.status == 2).ToList();
            return completed == null || completed.Count == 0 ? 0 : completed.Min(t => t.sortOrder) - SortOrderStep;
        }
    }

    /// <summary>
    /// The id and text of one task.
    /// </summary>
    public class TaskContentModel
    {
        public string TaskId { get; set; }
        public string Content { get; set; }
    }
}
