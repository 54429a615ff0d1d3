/*
 * Reads and writes timer rows for the user in GlobalSettings.UserId, and keeps a key-value table
 * of timer statistics. SyncStatus tracks sync state: SaveEtag sets 2, SetDeleteStatus sets -1, an
 * edit turns any non-zero status into 1, and GetNeedPostTimers returns every row not at 2. Most
 * edits go through SaveLocalTimer, which loads the row in a transaction, skips deleted or -1 rows,
 * applies the caller's change and marks the row dirty. A few raw SQL updates bypass that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using ObdaNo;
using GaldeTo;

namespace CalleBex
{
    public class TimerDao : BaseDao<TimerModel>
    {
        /// <summary>
        /// A null or empty id returns null without querying; otherwise the first row with this Id
        /// is returned, for any user.
        /// </summary>
        public static async Task<TimerModel> GetTimerById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return await Connection.DbConnection.Table<TimerModel>().Where(t => t.Id == id).FirstOrDefaultAsync();
        }


        public static async Task<TimerModel> GetTimerByObjId(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return await Connection.DbConnection.Table<TimerModel>().Where(t => t.ObjId == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The current user's non-deleted timers in ascending SortOrder.
        /// </summary>
        public static async Task<List<TimerModel>> GetDisplayTimersAsync()
        {
            var uid = GlobalSettings.UserId;
            return await Connection.DbConnection.Table<TimerModel>()
                .Where(t => t.UserId == uid && t.Deleted == false)
                .OrderBy(t => t.SortOrder)
                .ToListAsync();
        }

        /// <summary>
        /// Counts the current user's non-deleted timers whose Status is 0. The alias num fills
        /// IntModel.num, and an empty result gives 0.
        /// </summary>
        public static async Task<int> GetActiveTimerCountAsync()
        {
            var sql = "SELECT count(*) as num from TimerModel where UserId = ? and Deleted = false and Status = 0";
            var list = await Connection.DbConnection.QueryAsync<IntModel>(sql, GlobalSettings.UserId);
            return list?.FirstOrDefault()?.num ?? 0;
        }


        /// <summary>
        /// Smallest SortOrder across all rows, whatever their user or Deleted flag; an empty table
        /// gives 0.
        /// </summary>
        public static async Task<long> GetMinSortOrder()
        {
            var sql ="select SortOrder from TimerModel Order By SortOrder limit 1";
            var list = await Connection.DbConnection.QueryAsync<OrderModel>(sql);
            return list?.FirstOrDefault()?.SortOrder??0;
        }


        /// <summary>
        /// Every row of the current user not at SyncStatus 2, including deleted rows at -1.
        /// </summary>
        public static async Task<List<TimerModel>> GetNeedPostTimers()
        {
            var uid = GlobalSettings.UserId;
            return await Connection.DbConnection.Table<TimerModel>().Where(t => t.UserId == uid && t.SyncStatus != 2).ToListAsync();
        }


        public static async Task SaveSortOrder(string id, long sortOrder)
        {
            await SaveLocalTimer(id, timer =>
            {
                timer.SortOrder = sortOrder;
            });
        }

        /// <summary>
        /// Sets the row to synced status 2, except rows at -1, which keep their deletion status.
        /// </summary>
        public static async Task SaveEtag(string id, string etag)
        {
            var sql = "UPDATE TimerModel SET Etag=?, SyncStatus=2 WHERE Id=? AND UserId=? AND SyncStatus<>-1";
            await Connection.DbConnection.ExecuteAsync(sql, etag, id, GlobalSettings.UserId);
        }

        public static async Task SaveName(string id, string title)
        {
            await SaveLocalTimer(id, timer =>
            {
                timer.Name = title;
            });
        }

        /// <summary>
        /// markDirty is false because the dirty step would turn -1 into 1. ModifiedTime is
        /// therefore set here instead.
        /// </summary>
        public static async Task SetDeleteStatus(string id)
        {
            await SaveLocalTimer(id, timer =>
            {
                timer.Deleted = true;
                timer.SyncStatus = -1;
                timer.ModifiedTime = DateTime.Now;
            }, markDirty: false);
        }

        /// <summary>
        /// Toggles Status. A value of 0 becomes 1 and ArchivedTime is set to now. A value of 1, or
        /// any other value, becomes 0 and ArchivedTime is cleared.
        /// </summary>
        public static async Task ChangeArchiveStatus(string id, long sortOrder)
        {
            await SaveLocalTimer(id, timer =>
            {
                timer.SortOrder = sortOrder;
                timer.Status = timer.Status == 0 ? 1 : 0;
                timer.ArchivedTime = timer.Status == 1 ? (DateTime?)DateTime.Now : null;
            });
        }

        /// <summary>
        /// Returns the updated row. It returns null when the row is missing, belongs to another
        /// user, is Deleted, or has SyncStatus -1. The read, edit and Update run in one
        /// transaction, so they commit together or not at all.
        /// </summary>
        public static async Task<TimerModel> SaveLocalTimer(string id, Action<TimerModel> edit, bool markDirty = true)
        {
            var uid = GlobalSettings.UserId;
            TimerModel saved = null;
            await Connection.DbConnection.RunInTransactionAsync(connection =>
            {
                var timer = connection.Table<TimerModel>().FirstOrDefault(t => t.Id == id && t.UserId == uid);
                if (timer == null || timer.Deleted || timer.SyncStatus == -1) return;
                edit(timer);
                if (markDirty)
                {
                    // A status of 0 stays 0 and any other status becomes 1. For example, a synced
                    // row at 2 drops to 1, so GetNeedPostTimers picks it up again. A row at -1
                    // never reaches this line.
                    timer.SyncStatus = timer.SyncStatus != 0 ? 1 : 0;
                    timer.ModifiedTime = DateTime.Now;
                }
                connection.Update(timer);
                saved = timer;
            });
            return saved;
        }


        public static async Task DeleteByIds(List<string> ids)
        {
            // Builds one placeholder per id: three ids give "in (?,?,?)", bound in order from the
            // array.
            var sql = $"Delete From TimerModel where Id in ({string.Join(",", ids.Select(i => "?"))})";
            await Connection.DbConnection.ExecuteAsync(sql, ids.Cast<object>().ToArray());
        }

        public static async Task SaveOverview(string timerId, string overview)
        {
            // Bypasses SaveLocalTimer: it matches by Id alone and leaves SyncStatus and
            // ModifiedTime unchanged.
            var sql = "Update TimerModel Set Overview = ? where Id = ?";
            await Connection.DbConnection.ExecuteAsync(sql, overview, timerId);
        }

        public static async Task<TimerStatisticsModel> GetStatistics(string key)
        {
            return await Connection.DbConnection.Table<TimerStatisticsModel>().Where(m => m.Key == key).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Upsert by Key. It inserts when no row has this Key; otherwise it calls UpdateAsync,
        /// which finds the row by the model's primary key.
        /// </summary>
        public static async Task SaveStatistics(string key, string statisticsString)
        {
            var model = new TimerStatisticsModel() { Key = key, Value = statisticsString };
            var exist = await GetStatistics(key);
            if (exist == null)
            {
                await Connection.DbConnection.InsertAsync(model);
            }
            else
            {
                await Connection.DbConnection.UpdateAsync(model);
            }
        }


        public static async Task<List<string>> GetObjIds()
        {
            // The alias Text maps the column onto StringModel.Text; null or empty ObjIds are
            // dropped afterwards.
            var sql = "SELECT ObjId as Text from TimerModel where Deleted = false and UserId = ?";
            var result = await Connection.DbConnection.QueryAsync<StringModel>(sql, GlobalSettings.UserId);
            return result?.Select(m => m.Text)?.Where(i => !string.IsNullOrEmpty(i))?.ToList();
        }

        public static async Task<TimerModel> GetTimerByIdOrObjId(string id)
        {
            // Matches either column for any user; when several rows match, only the first returned
            // is used.
            var sql = "SELECT * from TimerModel where Id = ? or ObjId = ? ";
            var list = await Connection.DbConnection.QueryAsync<TimerModel>(sql, id, id);
            return list?.FirstOrDefault();
        }

        public static async Task SetTimerSyncStatus(string timerId, int status)
        {
            // Writes SyncStatus directly by Id for any user, without the -1 checks used by
            // SaveEtag and SaveLocalTimer.
            var sql = "Update TimerModel Set SyncStatus = ? where Id = ?";
            await Connection.DbConnection.ExecuteAsync(sql, status, timerId);
        }
    }
}
