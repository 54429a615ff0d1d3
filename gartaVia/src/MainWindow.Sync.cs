using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EventBus;
using GaldeTo.Lang;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Sync;
using gartaVia.Util.Sync.Model;

namespace gartaVia
{
    public partial class MainWindow
    {
        /// <summary>
        /// Runs a sync on each SyncEvent that the pages post.
        /// </summary>
        private readonly SyncRunner _syncRunner = SyncRunner.Register();

        /// <summary>
        /// One sync at a time; a SyncEvent that comes while one runs is skipped. A sync sends the
        /// lists (ProjectSync) and the tasks with pending changes (SyncStatusDao), stores the lists
        /// and tasks the server changed, and tells the menu what changed. Nothing runs while no user
        /// is signed in.
        /// </summary>
        private class SyncRunner
        {
            private static readonly int[] PendingKinds = { SyncStatusDao.Modify, 4, SyncStatusDao.Trash, SyncStatusDao.Move };
            private static int _running;

            public static SyncRunner Register()
            {
                var runner = new SyncRunner();
                SimpleEventBus.GetDefaultEventBus().Register(runner);
                return runner;
            }

            [EventSubscriber]
            public void OnSyncEvent(SyncEvent e)
            {
                if (string.IsNullOrEmpty(Settings.Default.LoginUserAuth) || Interlocked.Exchange(ref _running, 1) == 1)
                {
                    return;
                }
                Task.Run(async () =>
                {
                    try
                    {
                        await Push();
                        var result = await Pull();
                        Application.Current?.Dispatcher.InvokeAsync(() =>
                            (Application.Current.MainWindow as MainWindow)?.ProjectMenu?.OnSyncFinished(result));
                    }
                    catch (Exception ex)
                    {
                        UtilLog.Error(ex);
                    }
                    finally
                    {
                        Interlocked.Exchange(ref _running, 0);
                    }
                });
            }

            /// <summary>
            /// Sends the marked lists, then each task with a pending change once, as stored (a trashed task with its
            /// deleted flag); its statuses go when the server accepts it. A task no longer stored
            /// can't be sent, and its statuses go too.
            /// </summary>
            private static async Task Push()
            {
                await ProjectSync.Push();
                foreach (var entry in await GetPending())
                {
                    var task = await TaskDao.GetFullTaskById(entry.Key);
                    if (task != null && !await Communicator.UpdatePUTTask(task))
                    {
                        UtilLog.Warn("Sync: the server did not take task " + entry.Key);
                        continue;
                    }
                    foreach (var kind in entry.Value)
                    {
                        await SyncStatusDao.DeleteSyncStatus(entry.Key, kind);
                    }
                }
            }

            /// <summary>
            /// The ids of the tasks with pending changes, each with its kinds of change.
            /// </summary>
            private static async Task<Dictionary<string, List<int>>> GetPending()
            {
                var pending = new Dictionary<string, List<int>>();
                foreach (var kind in PendingKinds)
                {
                    foreach (var id in await SyncStatusDao.GetEntityIdsByType(kind))
                    {
                        if (!pending.TryGetValue(id, out var kinds)) pending[id] = kinds = new List<int>();
                        kinds.Add(kind);
                    }
                }
                return pending;
            }

            /// <summary>
            /// Stores the tasks the server added or changed since the check point, with their
            /// checklist items and reminders; a task with a pending local change, or whose etag is
            /// the stored one, is left as it is.
            /// </summary>
            private static async Task<SyncResult> Pull()
            {
                var result = new SyncResult();
                var checkPoint = Settings.Default.CheckPoint;
                var bean = await Communicator.BatchCheck(checkPoint);
                if (bean?.syncTaskBean == null)
                {
                    UtilLog.Warn("Sync: no answer to the batch check");
                    return result;
                }
                result.UpdatedProjects = await ProjectSync.Pull(bean.projects);
                result.RemoteProjectsChanged = result.RemoteDataChanged = result.UpdatedProjects.Count > 0;
                var pending = await GetPending();
                var remote = (bean.syncTaskBean.Add ?? new List<TaskModel>()).Concat(bean.syncTaskBean.Update ?? new List<TaskModel>());
                foreach (var task in remote.Where(t => !string.IsNullOrEmpty(t?.id) && !pending.ContainsKey(t.id)))
                {
                    var stored = await TaskDao.GetThinTaskById(task.id);
                    if (stored != null && stored.etag == task.etag)
                    {
                        continue;
                    }
                    if (checkPoint > 0)
                    {
                        await NotifyTeamChange(stored, task);
                    }
                    await TaskDao.UpdateOrInsertTaskByIdListDbAsync(task);
                    await TaskDetailItemDao.DeleteTaskDetailItemListDbByTaskIdAsync(task.id);
                    foreach (var item in task.items ?? new TaskDetailItemModel[0])
                    {
                        item.TaskServerId = task.id;
                        await TaskDetailItemDao.UpdateOrInsertTaskDetailItemModelListDBByIDAsync(item);
                    }
                    await TaskReminderDao.DeleteTaskReminderListDBByTaskIDAsync(task.id);
                    foreach (var reminder in task.reminders ?? new TaskReminderModel[0])
                    {
                        reminder.taskserverid = task.id;
                        await TaskReminderDao.UpdateOrInsertTaskRemindeModelListDbByIdAsync(reminder);
                    }
                    result.RemoteTasksChanged = true;
                    result.RemoteDataChanged = true;
                }
                if (bean.checkPoint > checkPoint)
                {
                    Settings.Default.CheckPoint = bean.checkPoint;
                    Settings.Default.Save();
                }
                return result;
            }

            /// <summary>
            /// Tells of a change that another member made to a shared list's task, when the
            /// notification choices (LocalSettings.NotificationOptions, NotificationConfig) name its kind;
            /// the first pull (no check point yet) brings every task and tells of none.
            /// </summary>
            private static async Task NotifyTeamChange(TaskModel stored, TaskModel task)
            {
                var kind = task.deleted != 0 ? (stored != null && stored.deleted == 0 ? "DELETE" : null)
                    : stored == null ? "CREATE"
                    : stored.projectId != task.projectId ? "MOVE_OUT"
                    : stored.status != task.status ? (task.status == 0 ? "UNDONE" : "DONE") : null;
                if (kind == null || !LocalSettings.Settings.NotificationOptions.Split(';').Contains(kind))
                {
                    return;
                }
                var project = await ProjectDao.GetProjectById(stored?.projectId ?? task.projectId);
                if (project?.userCount > 1)
                {
                    var key = kind == "CREATE" ? "NotifyCreate" : kind.EndsWith("DONE") ? "NotifyDoneOrUndone" : "NotifyDeleteOrMoveOut";
                    Application.Current?.Dispatcher.InvokeAsync(() => Utils.Toast(project.name + ": " + Utils.GetString(key) + " - " + task.title));
                }
            }
        }
    }
}
