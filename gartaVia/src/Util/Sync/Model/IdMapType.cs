using gartaVia.Dal;

namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// The kinds of pending change that SyncStatusDao records, under the names the sync uses.
    /// </summary>
    public static class IdMapType
    {
        public const int Move = SyncStatusDao.Move;
    }
}
