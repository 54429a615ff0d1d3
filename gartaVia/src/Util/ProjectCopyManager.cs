using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Views;

namespace gartaVia.Util
{
    /// <summary>
    /// Copies a task, or a list with its open tasks, under new ids; each copy is saved and marked
    /// for the next sync as added.
    /// </summary>
    public static class ProjectCopyManager
    {
        /// <summary>
        /// A copy of the list named "name (copy)", after the list, holding copies of its open tasks.
        /// </summary>
        public static async Task<ProjectModel> Copy(string projectId)
        {
            var project = await ProjectDao.QueryProjectListDbByIdAsync(projectId);
            if (project == null)
            {
                return null;
            }
            var copy = new ProjectModel
            {
                id = Utils.GetGuid(),
                name = project.name + " " + Utils.GetString("ProjectCopy"),
                color = project.color,
                Colorindex = project.Colorindex,
                groupId = project.groupId,
                inAll = project.inAll,
                sortType = project.sortType,
                closed = false,
                isOwner = true,
                userCount = 1,
                userid = project.userid,
                sortOrder = project.sortOrder + 1,
                sync_status = Constants.SyncStatus.SYNC_NEW.ToString()
            };
            await ProjectDao.UpdateOrInsertProjectListDbAsync(copy);
            foreach (var task in await TaskDao.GetTaskListDbByProjectsIdNotCompleteAsync(projectId))
            {
                await CopyTask(new TaskModel(task) { assignee = string.Empty }, copy.id, false);
            }
            return copy;
        }

        /// <summary>
        /// Saves <paramref name="task"/> in <paramref name="projectId"/> as a new task, with copies
        /// of the source task's checklist items and reminders and, with
        /// <paramref name="withAttachments"/>, of its attachments.
        /// </summary>
        public static async Task<TaskModel> CopyTask(TaskModel task, string projectId, bool withAttachments)
        {
            var sourceId = task.id;
            task._Id = 0;
            task.id = Utils.GetGuid();
            task.projectId = projectId;
            task.etag = null;
            task.commentCount = null;
            await TaskDao.InsertTask(task);
            var sortOrder = 0L;
            foreach (var item in await TaskDetailItemDao.GetTaskDetailItemListDbByTaskServerIdAsync(sourceId))
            {
                item._Id = 0;
                item.id = Utils.GetGuid();
                item.TaskId = task._Id;
                item.TaskServerId = task.id;
                item.sortOrder = sortOrder;
                sortOrder += ChecklistUtils.SortOrderStep;
                await TaskDetailItemDao.InsertChecklistItem(item);
            }
            foreach (var reminder in await TaskReminderDao.GetTaskReminderListDbByTaskServerIdAsync(sourceId))
            {
                reminder._Id = 0;
                reminder.id = Utils.GetGuid();
                reminder.taskserverid = task.id;
                await TaskReminderDao.UpdateOrInsertTaskRemindeModelListDbByIdAsync(reminder);
            }
            if (withAttachments)
            {
                foreach (var attachment in (await AttachmentDao.GetTaskAttachments(sourceId)).Where(a => a.deleted == 0))
                {
                    attachment._Id = 0;
                    attachment.id = Utils.GetGuid();
                    attachment.taskId = task.id;
                    attachment.sync_status = ((int)AttachmentModel.syncStatus.NEW).ToString();
                    await AttachmentDao.InsertAttachment(attachment);
                }
            }
            await SyncStatusDao.AddSyncStatus(task.id, UpdateKind.TaskAdded);
            return task;
        }
    }
}
