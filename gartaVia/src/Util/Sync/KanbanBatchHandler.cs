/*
 * Keeps local Kanban columns in step with the server in both directions. CommitToServer gathers
 * locally pending columns, sends them as one batch of adds, updates and deletes, and passes the
 * returned etags back for local bookkeeping. Both MergeWithServer overloads apply server columns
 * locally. Columns unknown locally are added. A known column whose etag differs or is missing is
 * overwritten only when its local copy is marked "done", so unsent local edits are kept. The bean
 * overload deletes the columns the server lists, while the project overload deletes synced local
 * columns the server no longer returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Util.Sync.Model;
using gartaVia.Models;

namespace gartaVia.Util.Sync
{
    public class KanbanBatchHandler : BatchHandler
    {
        public KanbanBatchHandler(string userId, SyncResult syncResult) : base(userId, syncResult)
        {
        }

        public static async Task CommitToServer()
        {
            Dictionary<string, string> noPostColumns = await ColumnDao.GetNeedPostColumns();
            if (noPostColumns != null && noPostColumns.Any())
            {
                SyncColumnBean columnBean = await ColumnTransfer.DescribeSyncColumnBean(noPostColumns);
                // The server is contacted only when at least one of the three lists has entries.
                if (columnBean.Add.Any() || columnBean.Update.Any() || columnBean.Deleted.Any())
                {
                    var batchResult = await Communicator.BatchUpdateColumns(columnBean);
                    // A null result leaves local state untouched, so the same columns are picked
                    // up again on the next commit.
                    if (batchResult != null)
                    {
                        await ColumnTransfer.HandleCommitResult(batchResult.Id2etag, batchResult.Id2etag);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when anything was added, updated or deleted locally.
        /// </summary>
        public static async Task<bool> MergeWithServer(SyncColumnBean bean)
        {
            List<ColumnModel> added = new List<ColumnModel>();
            List<ColumnModel> updated = new List<ColumnModel>();

            List<ColumnModel> serverColumns = new List<ColumnModel>();
            // Adds and updates are handled alike: whether a column is new is decided by the local
            // map, not by which list the server put it in.
            serverColumns.AddRange(bean.Add ?? new List<ColumnModel>());
            serverColumns.AddRange(bean.Update ?? new List<ColumnModel>());
            if (serverColumns.Any())
            {
                var localMap = await ColumnDao.GetLocalSyncedColumnMap();

                foreach (ColumnModel info in serverColumns)
                {
                    // Server rows with no owner are assigned to the current user before saving.
                    if (string.IsNullOrEmpty(info.userId))
                    {
                        info.userId = Utils.GetCurrentUserId().ToString();
                    }
                    if (localMap.ContainsKey(info.id))
                    {
                        ColumnModel local = localMap[info.id];
                        localMap.Remove(info.id);
                        //if the data has been changed during sync, skip
                        if (string.IsNullOrEmpty(local.etag) || string.IsNullOrEmpty(info.etag) || local.etag != info.etag)
                        {
                            // For example, with local etag "a", server etag "b" and local status
                            // "done", the server copy replaces the local one. With any other local
                            // status the server copy is dropped, so pending local changes win.
                            if (local.syncStatus.Equals("done"))
                            {
                                // Carrying over the local _Id ties the server copy to the existing
                                // local row.
                                info._Id = local._Id;
                                info.syncStatus = "done";
                                updated.Add(info);
                            }
                        }
                    }
                    else
                    {
                        //handle new
                        info.syncStatus = "done";
                        added.Add(info);
                    }
                }
            }

            if (bean.Deleted != null && bean.Deleted.Any())
            {
                // Deletions are applied here, which is why the save below gets an empty deleted
                // list.
                await ColumnDao.DeleteColumns(bean.Deleted);
            }

            if (added.Count > 0 || updated.Count > 0)
            {
                await ColumnDao.SaveServerMergeData(added, updated, new List<ColumnModel>());
            }

            return (added.Count > 0 || updated.Count > 0 || (bean.Deleted != null && bean.Deleted.Any()));
        }

        public static async Task<bool> MergeWithServer(string projectId)
        {
            List<ColumnModel> added = new List<ColumnModel>();
            List<ColumnModel> updated = new List<ColumnModel>();

            // A null or empty server list returns false without touching local data, so nothing is
            // deleted in that case.
            List<ColumnModel> serverColumns = await Communicator.GetRemoteColumnsByProjectId(projectId);
            if (serverColumns != null && serverColumns.Any())
            {
                var localMap = await ColumnDao.GetLocalSyncedColumnMap(projectId);

                foreach (ColumnModel info in serverColumns)
                {
                    if (string.IsNullOrEmpty(info.userId))
                    {
                        info.userId = Utils.GetCurrentUserId().ToString();
                    }
                    if (localMap.ContainsKey(info.id))
                    {
                        ColumnModel local = localMap[info.id];
                        // Removing matched ids leaves in localMap only the columns the server did
                        // not return, which become the deletion candidates below.
                        localMap.Remove(info.id);
                        //if the data has been changed during sync, skip
                        if (string.IsNullOrEmpty(local.etag) || string.IsNullOrEmpty(info.etag) || local.etag != info.etag)
                        {
                            if (local.syncStatus.Equals("done"))
                            {
                                info._Id = local._Id;
                                info.syncStatus = "done";
                                updated.Add(info);
                            }
                        }
                    }
                    else
                    {
                        //handle new
                        info.syncStatus = "done";
                        added.Add(info);
                    }
                }
                
                // Only synced local columns are deleted. Columns with any other status, such as
                // ones not yet posted, survive the merge.
                List<ColumnModel> deleted = localMap.Values.Where(project => (project.syncStatus == "done")).ToList();
                if (added.Count > 0 || updated.Count > 0 || deleted.Count > 0)
                {
                    await ColumnDao.SaveServerMergeData(added, updated, deleted);
                    // True means at least one add, update or delete was saved.
                    return true;
                }

            }
            return false;
        }
    }
}
