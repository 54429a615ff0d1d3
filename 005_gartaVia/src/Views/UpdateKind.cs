using gartaVia.Resource;

namespace gartaVia.Views
{
    /// <summary>
    /// How a task changed, as recorded for its sync by SyncStatusDao.
    /// </summary>
    public static class UpdateKind
    {
        public const int TaskAdded = SyncStatus.Normal;
        public const int TaskUpdated = SyncStatus.Modify;
    }
}
