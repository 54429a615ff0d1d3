/*
 * Builds move commits for tasks whose project change still has to be posted, then applies the
 * server's batch result to them. GetCommits pairs each pending task with the project it left,
 * taken from the Move-type sync status records, and the project it now belongs to.
 * HandleCommitResult goes over the same Move-type records, stores each returned etag on its task
 * and deletes the record once the server has acknowledged that id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util.Sync.Model;

namespace gartaVia.Util.Sync
{
    public class MoveProjectBatchHandler : BatchHandler
    {
        public MoveProjectBatchHandler(string userId, SyncResult syncResult) : base(userId, syncResult)
        {

        }

        public static async Task<MoveProject[]> GetCommits()
        {
            // Null or an empty list means nothing to post, and the method then returns null rather
            // than an empty array.
            var updatedTasks = await TaskDao.GetNeedPostMovedTasks();
            if (updatedTasks != null && updatedTasks.Count > 0)
            {
                var moveStatus = await SyncStatusDao.GetSyncStatusByType(IdMapType.Move);
                // Maps task id to the project it was moved from. If two status records share an
                // entity id, the first one is kept and later ones are skipped, which avoids the
                // exception Add would throw on a duplicate key.
                var moveFromDict = new Dictionary<string, string>();
                if (moveStatus != null && moveStatus.Count > 0)
                {
                    foreach (var s in moveStatus)
                    {
                        if (!string.IsNullOrEmpty(s.EntityId) && !moveFromDict.ContainsKey(s.EntityId))
                        {
                            moveFromDict.Add(s.EntityId, s.MoveFromId);
                        }
                    }
                }
                // The array is sized to the pending list. A slot stays null when its task can no
                // longer be loaded, so callers can get null entries.
                var taskCommits = new MoveProject[updatedTasks.Count];
                for (var i = 0; i < updatedTasks.Count; i++)
                {
                    var t = await TaskDao.GetFullTaskById(updatedTasks[i].EntityId);
                    if (t != null)
                    {
                        var commit = new MoveProject
                        {
                            TaskId = t.id,
                            FromProjectId = moveFromDict.ContainsKey(t.id) ? moveFromDict[t.id] : t.projectId,
                            SortOrder = t.sortOrder,
                            ToProjectId = t.projectId
                        };
                        taskCommits[i] = commit;
                    }
                }
                return taskCommits;
            }
            return null;
        }

        public static async void HandleCommitResult(BatchUpdateResult result)
        {
            // Works from the Move status records rather than from the result, so ids the server
            // returned that have no pending move are not touched here.
            var types = await SyncStatusDao.GetEntityIdsByType(IdMapType.Move);
            if (types != null)
            {
                foreach (var id in types)
                {
                    await UpdateEtag(result, id);
                    // The status record is removed only when the result contains this id. Records
                    // the server did not acknowledge stay and are posted again by a later
                    // GetCommits.
                    if (result?.Id2etag != null && result.Id2etag.Count != 0 && result.Id2etag.Keys.Contains(id))
                    {
                        await SyncStatusDao.DeleteSyncStatus(id, IdMapType.Move);
                    }
                }
            }

        }

        private static async Task UpdateEtag(BatchUpdateResult result, string taskSid)
        {
            // Checks the key before indexing Id2etag, so a missing id or a null result leaves the
            // task unchanged.
            if (result?.Id2etag != null && result.Id2etag.ContainsKey(taskSid))
            {
                var task = await TaskDao.GetFullTaskById(taskSid);
                if (task != null)
                {
                    task.etag = result.Id2etag[taskSid];
                    await TaskDao.TrySaveTask(task);
                }
            }
        }
    }
}
