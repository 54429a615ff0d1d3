using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaldeTo;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// The changes waiting for the next sync, one row per entity and kind of change, for the
    /// signed-in user. Kinds: 0 content changed, 4 task added, 5 task moved to the trash,
    /// <see cref="Move"/> task moved to another list.
    /// </summary>
    public class SyncStatusDao : BaseDao<SyncStatusModel>
    {
        public const int Modify = 0;
        public const int Trash = 5;
        public const int Move = 2;

        /// <summary>
        /// Adds one status per kind given (kind 0 when none is given); a kind the entity already
        /// has is not added twice. A null or empty id adds nothing.
        /// </summary>
        public static async Task AddSyncStatus(string entityId, params int[] types)
        {
            if (string.IsNullOrEmpty(entityId)) return;
            foreach (var type in types.Length == 0 ? new[] { Modify } : types)
            {
                var existing = await GetStatus(entityId, type);
                if (existing == null)
                {
                    await App.Connection.InsertAsync(new SyncStatusModel
                        { EntityId = entityId, Type = type, UserId = GlobalSettings.UserId });
                }
            }
        }

        public static Task AddModifySyncStatus(string entityId)
        {
            return AddSyncStatus(entityId, Modify);
        }

        public static Task AddTrashTaskStatus(string entityId)
        {
            return AddSyncStatus(entityId, Trash);
        }

        /// <summary>
        /// Records that the task left <paramref name="fromProjectId"/>. A task moved again before
        /// the sync keeps the list it first left.
        /// </summary>
        public static async Task AddMoveProjectStatus(string entityId, string fromProjectId)
        {
            if (string.IsNullOrEmpty(entityId)) return;
            if (await GetStatus(entityId, Move) == null)
            {
                await App.Connection.InsertAsync(new SyncStatusModel
                    { EntityId = entityId, Type = Move, MoveFromId = fromProjectId, UserId = GlobalSettings.UserId });
            }
        }

        public static async Task<List<SyncStatusModel>> GetSyncStatusByType(int type)
        {
            var userId = GlobalSettings.UserId;
            return await App.Connection.Table<SyncStatusModel>()
                .Where(s => s.Type == type && s.UserId == userId).ToListAsync();
        }

        public static async Task<List<string>> GetEntityIdsByType(int type)
        {
            return (await GetSyncStatusByType(type)).Select(s => s.EntityId)
                .Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
        }

        public static async Task DeleteSyncStatus(string entityId, int type)
        {
            await App.Connection.ExecuteAsync(
                "delete from SyncStatusModel where EntityId = ? and Type = ? and UserId is ?",
                entityId, type, GlobalSettings.UserId);
        }

        private static async Task<SyncStatusModel> GetStatus(string entityId, int type)
        {
            var userId = GlobalSettings.UserId;
            return await App.Connection.Table<SyncStatusModel>()
                .Where(s => s.EntityId == entityId && s.Type == type && s.UserId == userId)
                .FirstOrDefaultAsync();
        }
    }
}
