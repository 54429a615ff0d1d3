/*
 * Reads and deletes calendar connection rows, limiting both lookups to rows whose userId matches
 * GlobalSettings.UserId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using ObdaNo;
using GaldeTo;

namespace CalleBex
{
    public class CalendarConnectInfoDao : BaseDao<CalendarConnectInfo>
    {
        public static async Task<List<CalendarConnectInfo>> GetAllConnectsAsync()
        {
            return await Connection.DbConnection.Table<CalendarConnectInfo>()
                .Where(c => c.userId == GlobalSettings.UserId).ToListAsync();
        }

        public static async Task DeleteConnectsAsync(List<CalendarConnectInfo> connects)
        {
            // Each row is deleted in its own awaited call, in list order; an exception stops the
            // loop, and rows deleted before it stay deleted.
            foreach (var connectInfo in connects)
            {
                await Connection.DbConnection.DeleteAsync(connectInfo);
            }
        }

        public static async Task<CalendarConnectInfo> GetInfoByIdAsync(string id)
        {
            // FirstOrDefaultAsync yields null when no row of the current user has this id.
            return await Connection.DbConnection.Table<CalendarConnectInfo>()
                .Where(c => c.userId == GlobalSettings.UserId && c.id == id).FirstOrDefaultAsync();
        }
    }
}
