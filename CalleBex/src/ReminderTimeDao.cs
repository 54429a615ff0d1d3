/*
 * Stores and clears reminder time rows, filling in the current user where missing, and scopes each
 * delete and the time-range query to GlobalSettings.UserId through ? placeholders. It does not
 * derive from BaseDao and works with the connection directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObdaNo;
using GaldeTo;

namespace CalleBex
{
    public class ReminderTimeDao
    {
        public static async Task AddReminderTimes(List<ReminderTimeModel> models)
        {
            if (models == null)
            {
                return;
            }

            var uniqueModels = models.ToList(); // 生成新的 List 对象避免 ConcurrentModification
            foreach (var reminderTimeDbModel in uniqueModels)
            {
                // Only rows with a null or empty UserId get the current user; rows that already
                // carry one keep it, and null entries are skipped by this check.
                if (reminderTimeDbModel != null && string.IsNullOrEmpty(reminderTimeDbModel.UserId))
                {
                    reminderTimeDbModel.UserId = GlobalSettings.UserId;
                }
            }
             
            await Connection.DbConnection.InsertAllAsync(uniqueModels);


        }




        public static async Task DeleteReminderTimeByIdAndType(string id, int type)
        {
            await Connection.DbConnection.ExecuteAsync(
                "DELETE FROM ReminderTimeModel WHERE EntityId=? and Type=? and UserId=?", id, type,
                GlobalSettings.UserId);
        }

        public static async Task DeleteReminderTimeByType(int type)
        {
            await Connection.DbConnection.ExecuteAsync("DELETE FROM ReminderTimeModel WHERE Type=? and UserId=?", type,
                GlobalSettings.UserId);
        }

        public static async Task DeleteAllReminderTime()
        {
            await Connection.DbConnection.ExecuteAsync("DELETE FROM ReminderTimeModel WHERE UserId=?",
                GlobalSettings.UserId);
        }

        public static async Task<List<ReminderTimeModel>> GetReminderTimeModelBetweenTime(System.DateTime start,
            System.DateTime end)
        {
            var fromTime = start.Ticks;
            var toTime = end.Ticks;
            // ReminderTime is compared as DateTime ticks with both bounds inclusive, so a reminder
            // exactly at end is returned; e.g. equal start and end match only reminders at that
            // exact tick.
            var sql = $"Select * from ReminderTimeModel Where ReminderTime >= {fromTime} and ReminderTime <= {toTime} and UserId=? ";
            return await Connection.DbConnection.QueryAsync<ReminderTimeModel>(sql, GlobalSettings.UserId);
        }
    }
}
