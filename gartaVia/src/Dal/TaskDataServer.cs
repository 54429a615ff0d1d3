/*
 * Static helpers that attach a task's detail items and reminders and persist or load the task with
 * them. TaskBuilder fills the two child arrays from the local database unless callers pass them
 * in; QueryTaskListDBByIdAsync loads a task by id and fills its children the same way;
 * UploadTaskServer saves the children locally, pushes the task to the server, then saves the task
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Dal
{
    public class TaskDataServer
    {
        /// <summary>
        /// 补全taskServer内容
        /// </summary>
        public static async Task<TaskModel> TaskBuilder(TaskModel task, TaskDetailItemModel[] taskItem = null, TaskReminderModel[] taskReminder = null)
        {
            // Same reference, not a copy: the passed task is modified and then returned.
            TaskModel taskServer = task;
            // Only null triggers a database load; an empty array passed in is kept as-is.
            if (taskItem == null)
            {

                taskServer.items =
                    (await TaskDetailItemViewModel.taskDetailItemDataService.GetTaskDetailItemListDBByTaskServerIDAsync(
                        task.id)).ToArray();
            }
            else
            {
                taskServer.items = taskItem;
            }
            if (taskReminder == null)
            {

                taskServer.reminders = (await TaskReminderDao.GetTaskReminderListDBByTaskServerIDAsync(task.id)).ToArray();
            }
            else
            {
                taskServer.reminders = taskReminder;
            }
            return taskServer;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and are not told when the upload
        /// finishes.
        /// </summary>
        public static async void UploadTaskServer(TaskModel taskServer)
        {
            foreach (TaskDetailItemModel taskDetailItem in taskServer.items)
            {
                // Children without an id get a fresh GUID before the upsert, so the id sent to the
                // server matches the stored row.
                if (taskDetailItem.id == null || taskDetailItem.id == "")
                {
                    taskDetailItem.id = Utils.GetGuid();
                }
                await TaskDetailItemDao.UpdateOrInsertTaskDetailItemModelListDBByIDAsync(taskDetailItem);
            }
            foreach (TaskReminderModel taskDetailItem in taskServer.reminders)
            {
                if (taskDetailItem.id == null || taskDetailItem.id == "")
                {
                    taskDetailItem.id = Utils.GetGuid();
                }
                await TaskReminderDao.UpdateOrInsertTaskRemindeModelListDBByIDAsync(taskDetailItem);
            }
            // The remote update runs only after every child has been saved locally, and the task
            // row is written last.
            await Communicator.UpdatePUTTask(taskServer);
            await TaskDao.UpdateOrInsertTaskByIdListDBAsync(taskServer);
        }

        public static async Task<TaskModel> QueryTaskListDBByIdAsync(string id)
        {
            // The query and child loads run on a thread-pool thread; only the first row with this
            // id is used, and null is returned when none match.
            var x = await Task.Run(async () =>
            {
                List<TaskModel> query = await App.Connection.Table<TaskModel>()
                    .Where(v => v.id.Equals(id)).ToListAsync();

                if (query.Count != 0)
                {
                    query[0].items = (await TaskDetailItemViewModel.taskDetailItemDataService.GetTaskDetailItemListDBByTaskServerIDAsync(query[0].id)).ToArray();
                    query[0].reminders = (await TaskReminderDao.GetTaskReminderListDBByTaskServerIDAsync(query[0].id)).ToArray();
                    return query[0];
                }
                else
                {
                    return null;
                }
            });
            return x;

        }
    }
}
