using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util.DateParser;
using gartaVia.ViewModels;
using gartaVia.Views;

namespace gartaVia.Util
{
    /// <summary>
    /// The edits of tasks that the detail, the lists, the calendar and the quick add share. Each one
    /// saves through the DAOs and records the change for the next sync (SyncStatusDao: 0 changed,
    /// 4 added, 5 moved to the trash, 2 moved to another list). A task that is not stored is left
    /// alone.
    /// </summary>
    public static partial class TaskHelper
    {
        /// <summary>
        /// Completes the task, or opens it again when it is completed (see ToggleComplete). When its
        /// repeat goes on, the completed copy is stored as a new task with copies of the checklist,
        /// reminders and attachments.
        /// </summary>
        public static async Task<TaskCompleteExtra> CompleteTask(string taskId)
        {
            var task = await TaskDao.GetFullTaskById(taskId);
            if (task == null)
            {
                return new TaskCompleteExtra();
            }
            var now = DateTime.Now;
            var next = TaskDao.GetNextDate(task.repeatFlag, GetRepeatBaseDate(task, now));
            var extra = ToggleComplete(task, next, Utils.GetGuid(), now);
            var copy = extra.RepeatTask;
            if (copy != null)
            {
                await TaskDao.SaveTaskModel(copy);
                copy.items = await Utils.CopyCheckListItem(copy, task.items);
                copy.reminders = await Utils.CopyReminderItem(copy, task.reminders);
                copy.attachments = await Utils.CopyAttachmentItem(copy, task.id);
                await SyncStatusDao.AddSyncStatus(copy.id, UpdateKind.TaskAdded);
            }
            await SaveChanged(task);
            return extra;
        }

        /// <summary>
        /// Completes those of the tasks that are open.
        /// </summary>
        public static async Task BatchCompleteTasks(List<string> taskIds)
        {
            foreach (var task in await TaskDao.GetTasksInTaskIds(taskIds ?? new List<string>()))
            {
                if (task.status == 0)
                {
                    await CompleteTask(task.id);
                }
            }
        }

        /// <summary>
        /// The checklist's progress of the task (see CalculateProgress).
        /// </summary>
        public static async Task<int> CalculateProgress(string taskId)
        {
            return CalculateProgress(await TaskDetailItemDao.GetTaskDetailItemListDbByTaskServerIdAsync(taskId));
        }

        /// <summary>
        /// Stores a new task at the sortOrder that the caller gives; its reminders are stored by the caller.
        /// </summary>
        public static async Task AddTask(TaskModel task)
        {
            task.modifiedTime = DateTime.Now;
            await TaskDao.InsertTask(task);
            await SyncStatusDao.AddSyncStatus(task.id, UpdateKind.TaskAdded);
        }

        /// <summary>
        /// The dates, repeat and reminders chosen in the date dialog; <paramref name="withReminders"/>
        /// stores the dialog's reminders in place of the task's.
        /// </summary>
        public static async Task SetDate(string taskId, TimeData data, bool withReminders)
        {
            await Edit(taskId, async task =>
            {
                SetDates(task, data.StartDate, data.DueDate, data.IsAllDay, data.RepeatFlag, data.RepeatFrom);
                if (withReminders)
                {
                    await ReplaceReminders(task, GetRemindersFor(task.id, data.Reminders));
                }
            });
        }

        public static async Task BatchSetDate(List<string> taskIds, TimeData data)
        {
            foreach (var taskId in taskIds ?? new List<string>())
            {
                await SetDate(taskId, data, true);
            }
        }

        /// <summary>
        /// Takes the date, repeat and reminders away.
        /// </summary>
        public static async Task ClearDate(string taskId)
        {
            await Edit(taskId, async task =>
            {
                SetDates(task, null, null, true, string.Empty, string.Empty);
                await ReplaceReminders(task, new List<TaskReminderModel>());
            });
        }

        public static async Task BatchClearDate(List<string> taskIds)
        {
            foreach (var taskId in taskIds ?? new List<string>())
            {
                await ClearDate(taskId);
            }
        }

        /// <summary>
        /// Moves the task to the day chosen among the quick dates (see MoveToDay); gives the task as
        /// stored, or null when there is none.
        /// </summary>
        public static async Task<TaskModel> SetStartDate(string taskId, DateTime day)
        {
            return await Edit(taskId, task =>
            {
                MoveToDay(task, day);
                return Task.CompletedTask;
            });
        }

        public static async Task BatchSetStartDate(List<string> taskIds, DateTime day)
        {
            foreach (var taskId in taskIds ?? new List<string>())
            {
                await SetStartDate(taskId, day);
            }
        }

        /// <summary>
        /// The dates of a task dropped in the calendar; its reminders follow HandleReminderMode: one
        /// on time, none, or as they were.
        /// </summary>
        public static async Task SetDateTime(TimeDataModel model)
        {
            await Edit(model.TaskId, async task =>
            {
                SetDates(task, model.StartDate, model.DueDate, model.IsAllDay, model.RepeatFlag, model.RepeatFrom);
                switch (model.HandleReminderMode)
                {
                    case ReminderMode.OnTime:
                        await ReplaceReminders(task, new List<TaskReminderModel>
                            { new TaskReminderModel { trigger = ValvoNixDuration.ON_TIME, taskserverid = task.id } });
                        break;
                    case ReminderMode.Clear:
                        await ReplaceReminders(task, new List<TaskReminderModel>());
                        break;
                }
            });
        }

        /// <summary>
        /// The date of a checklist item dropped in the calendar; the change is recorded on its task.
        /// </summary>
        public static async Task SetCheckItemDate(string taskId, string itemId, TimeDataModel date)
        {
            var item = await TaskDetailItemDao.GetChecklistItemById(itemId);
            if (item == null)
            {
                return;
            }
            item.startDate = date.StartDate;
            await TaskDetailItemDao.UpdateOrInsertTaskDetailItemModelListDBByIDAsync(item);
            await SyncStatusDao.AddModifySyncStatus(taskId);
        }

        public static async Task SetPriority(string taskId, int priority)
        {
            await Edit(taskId, task =>
            {
                task.priority = priority;
                return Task.CompletedTask;
            });
        }

        public static async Task BatchSetPriority(List<string> taskIds, int priority)
        {
            foreach (var taskId in taskIds ?? new List<string>())
            {
                await SetPriority(taskId, priority);
            }
        }

        /// <summary>
        /// Assigns the task ("-1": to no one) here and on the server; when the server cannot be
        /// reached, the next sync sends it.
        /// </summary>
        public static async Task SetAssignee(string taskId, string assignee)
        {
            var task = await TaskDao.GetThinTaskById(taskId);
            if (task == null)
            {
                return;
            }
            task.assignee = assignee;
            await TaskDao.SaveTaskModel(task);
            if (await Communicator.SetAssign(task.projectId, task.id, assignee) == null)
            {
                await SyncStatusDao.AddModifySyncStatus(task.id);
            }
        }

        public static async Task BatchSetAssignee(List<string> taskIds, string assignee)
        {
            foreach (var taskId in taskIds ?? new List<string>())
            {
                await SetAssignee(taskId, assignee);
            }
        }

        /// <summary>
        /// Moves the task to the trash.
        /// </summary>
        public static async Task DeleteTask(string taskId)
        {
            var task = await TaskDao.GetThinTaskById(taskId);
            if (task == null)
            {
                return;
            }
            await TaskDao.DeleteTaskToTrash(task);
            await SyncStatusDao.AddTrashTaskStatus(task.id);
        }

        public static async Task BatchDeleteTask(List<string> taskIds)
        {
            foreach (var taskId in taskIds ?? new List<string>())
            {
                await DeleteTask(taskId);
            }
        }

        /// <summary>
        /// Moves the task to the list; the move keeps the list that it left for the sync.
        /// </summary>
        public static async Task MoveProject(string taskId, ProjectModel project)
        {
            var task = await TaskDao.GetThinTaskById(taskId);
            if (task == null || project == null || task.projectId == project.id)
            {
                return;
            }
            var fromProjectId = task.projectId;
            task.projectId = project.id;
            await TaskDao.SaveTaskModel(task);
            await SyncStatusDao.AddMoveProjectStatus(task.id, fromProjectId);
            await SyncStatusDao.AddModifySyncStatus(task.id);
        }

        public static async Task BatchMoveProject(List<string> taskIds, ProjectModel project)
        {
            foreach (var taskId in taskIds ?? new List<string>())
            {
                await MoveProject(taskId, project);
            }
        }

        /// <summary>
        /// Stores the tasks found on the server, with their checklists and reminders, that are new
        /// here or that the server has in another version (etag); a task with a change here that is
        /// not yet synced stays as it is. Tells whether any was stored.
        /// </summary>
        public static async Task<bool> MergeTasks(List<TaskModel> tasks)
        {
            var pending = await SyncStatusDao.GetEntityIdsByType(SyncStatusDao.Modify);
            pending.AddRange(await SyncStatusDao.GetEntityIdsByType(SyncStatusDao.Trash));
            var changed = false;
            foreach (var remote in tasks ?? new List<TaskModel>())
            {
                if (string.IsNullOrEmpty(remote?.id) || pending.Contains(remote.id))
                {
                    continue;
                }
                var local = await TaskDao.GetThinTaskById(remote.id);
                if (local != null && local.etag == remote.etag)
                {
                    continue;
                }
                await TaskDao.UpdateOrInsertTaskByIdListDbAsync(remote);
                if (remote.items != null)
                {
                    await TaskDetailItemDao.DeleteTaskDetailItemListDbByTaskIdAsync(remote.id);
                    foreach (var item in remote.items)
                    {
                        item.TaskId = remote._Id;
                        item.TaskServerId = remote.id;
                        await TaskDetailItemDao.UpdateOrInsertTaskDetailItemModelListDBByIDAsync(item);
                    }
                }
                if (remote.reminders != null)
                {
                    await ReplaceReminders(remote, GetRemindersFor(remote.id, remote.reminders));
                }
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Runs the edit on the stored task, then saves it as changed; gives the task, or null when
        /// there is none.
        /// </summary>
        private static async Task<TaskModel> Edit(string taskId, Func<TaskModel, Task> edit)
        {
            var task = await TaskDao.GetThinTaskById(taskId);
            if (task != null)
            {
                await edit(task);
                await SaveChanged(task);
            }
            return task;
        }

        private static async Task SaveChanged(TaskModel task)
        {
            await TaskDao.SaveTaskModel(task);
            await SyncStatusDao.AddModifySyncStatus(task.id);
        }

        /// <summary>
        /// Stores the reminders in place of the task's own; one without an id gets a new one.
        /// </summary>
        private static async Task ReplaceReminders(TaskModel task, List<TaskReminderModel> reminders)
        {
            await TaskReminderDao.DeleteTaskReminderListDBByTaskIDAsync(task.id);
            foreach (var reminder in reminders)
            {
                if (string.IsNullOrEmpty(reminder.id))
                {
                    reminder.id = Utils.GetGuid();
                }
                reminder._Id = 0;
                await TaskReminderDao.UpdateOrInsertTaskRemindeModelListDbByIdAsync(reminder);
            }
            task.reminders = reminders.ToArray();
            task.reminderCount = reminders.Count;
        }
    }
}
