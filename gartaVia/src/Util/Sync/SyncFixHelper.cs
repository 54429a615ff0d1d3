/*
 * Reconciles uncompleted local tasks with the server: any task missing from the batch check's
 * added and updated lists is fetched individually, refreshed from the result and saved back in one
 * bulk update. Nothing happens when the batch result has no task section.
 */
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util.Sync.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace gartaVia.Util.Sync
{
    public static class SyncFixHelper
    {
        public static async Task ManuallyAdjustLocalTasks()
        {
            var targets = new List<TaskModel>();
            var remoteUpdated = new List<TaskModel>();

            var syncBean = await Communicator.BatchCheck(0);
            var localTasks = await TaskDao.GetAllUncompletedTasks();
            if (syncBean.syncTaskBean != null)
            {
                var onlineTaskList = new List<TaskModel>();

                if (syncBean.syncTaskBean.Add.Any())
                    onlineTaskList.AddRange(syncBean.syncTaskBean.Add);
                if (syncBean.syncTaskBean.Update.Any())
                    onlineTaskList.AddRange(syncBean.syncTaskBean.Update);

                foreach (var localTask in localTasks)
                {
                    // Matching is by id only; for example, local ids 1, 2, 3 against online ids 1,
                    // 3 leaves only task 2 as a target.
                    if (onlineTaskList.FirstOrDefault(task => task.id == localTask.id) == null)
                    {
                        targets.Add(localTask);
                    }
                }

                if (targets.Any())
                {
                    foreach (var task in targets)
                    {
                        var bean = await Communicator.GetTask(task.id, task.projectId, false);
                        // A null result is treated as the task no longer existing remotely, so it
                        // is flagged deleted locally rather than removed.
                        if (bean == null)
                        {
                            task.deleted = 1;
                            remoteUpdated.Add(task);
                        }
                        else
                        {
                            task.status = bean.status;
                            task.deleted = bean.deleted;
                            task.projectId = bean.projectId;

                            remoteUpdated.Add(task);

                        }
                    }

                    // Both branches above add every target, so this runs whenever targets is
                    // non-empty.
                    if (remoteUpdated.Any())
                    {
                        await App.Connection.UpdateAllAsync(remoteUpdated);
                    }
                }
            }

        }
    }
}
