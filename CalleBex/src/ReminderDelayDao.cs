/*
 * Manages reminder delay rows for the current user, keyed by ObjId and Type, with a SyncStatus
 * field that decides how deletion is handled. Lookups filter on GlobalSettings.UserId.
 * AddModelAsync replaces earlier rows for the same object and type. DeleteByIdAsync either removes
 * rows or marks them so that GetNeedSyncModelsAsync still returns them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObdaNo;
using GaldeTo;

namespace CalleBex
{
    public class ReminderDelayDao : BaseDao<ReminderDelayModel>
    {
        public static async Task<List<ReminderDelayModel>> GetDelayModelById(string id, string type)
        {
            return await Connection.DbConnection.Table<ReminderDelayModel>()
                .Where(m => m.ObjId == id && m.UserId == GlobalSettings.UserId && m.Type == type)
                .ToListAsync();
        }

        public static async Task<List<ReminderDelayModel>> GetDelayModelByType(string type)
        {
            return await Connection.DbConnection.Table<ReminderDelayModel>()
                .Where(m => m.UserId == GlobalSettings.UserId && m.Type == type)
                .ToListAsync();
        }

        public static async Task<List<ReminderDelayModel>> GetAllModelsAsync()
        {
            return await Connection.DbConnection.Table<ReminderDelayModel>()
                .Where(m => m.UserId == GlobalSettings.UserId)
                .ToListAsync();
        }

        public static async Task<List<ReminderDelayModel>> GetNeedSyncModelsAsync()
        {
            // Rows with SyncStatus 2 are left out; every other value, including -1, counts as
            // needing sync.
            return await Connection.DbConnection.Table<ReminderDelayModel>()
                .Where(m => m.UserId == GlobalSettings.UserId && m.SyncStatus != 2)
                .ToListAsync();
        }

        public static async Task AddModelAsync(ReminderDelayModel model)
        {
            // Deleting the current user's prior rows with the same ObjId and Type before inserting
            // leaves the new model as the only one for that pair.
            var list = await GetDelayModelById(model.ObjId, model.Type);
            foreach (var delayModel in list)
            {
                await DeleteAsync(delayModel);
            }

            await InsertAsync(model);
        }

        public static async Task DeleteByIdAsync(string modelId, string type)
        {
            var modelList = await GetDelayModelById(modelId, type);
            if (modelList.Any())
            {
                foreach (var model in modelList)
                {
                    // Status 0 rows are deleted outright; any other status is set to -1 and
                    // updated, e.g. a row with status 2 becomes -1 and reappears in
                    // GetNeedSyncModelsAsync.
                    if (model.SyncStatus != 0)
                    {
                        model.SyncStatus = -1;
                        await UpdateAsync(model);
                    }
                    else
                    {
                        await DeleteAsync(model);
                    }
                }
            }
        }
    }
}
