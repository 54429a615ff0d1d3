/*
 * Wraps an SQLite connection with a per-connection lock. Lock returns an IDisposable that enters
 * the monitor when it is created and exits it on Dispose, so callers hold it in a using block.
 * CreateTablesResult maps each table type to an int result. Its constructor is internal, so only
 * this assembly can create one.
 */
using System.Threading;
using System;


namespace SQLite
{
    public class CreateTablesResult
    {
        public System.Collections.Generic.Dictionary<System.Type, int> Results { get; private set; }

        internal CreateTablesResult ()
        {
            Results = new System.Collections.Generic.Dictionary<System.Type, int>();
        }
    }

    internal class SQLiteConnectionWithLock : SQLiteConnection
    {
        readonly object _lockPoint = new object ();

        public SQLiteConnectionWithLock (SQLiteConnectionString connectionString, SQLiteOpenFlags openFlags)
            : base (connectionString.DatabasePath, openFlags, connectionString.StoreDateTimeAsTicks)
        {

        }

        private class LockWrapper : IDisposable
        {
            private object _lockPoint;

            /// <summary>
            /// Monitor.Enter blocks until the lock is free. The same thread can enter again, and
            /// each entry needs its own Dispose.
            /// </summary>
            public LockWrapper (object lockPoint) {
                this._lockPoint = lockPoint;
                Monitor.Enter (this._lockPoint);
            }

            /// <summary>
            /// Dispose must run on the thread that created the wrapper, because Monitor.Exit throws
            /// SynchronizationLockException when the calling thread does not own the lock.
            /// </summary>
            public void Dispose () {
                Monitor.Exit (this._lockPoint);
            }
        }

        public IDisposable Lock ()
        {
            return new LockWrapper (_lockPoint);
        }
    }
}
