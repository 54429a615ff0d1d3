/*
 * Shared static async SQLite connection; assign it before any query runs.
 */
using SQLite;

namespace CalleBex
{
    public static class Connection
    {
        public static SQLiteAsyncConnection DbConnection;
    }
}
