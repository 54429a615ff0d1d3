namespace gartaVia.Resource
{
    /// <summary>
    /// Kinds of pending change that SyncStatusDao records for a task; the same kinds as
    /// Constants.SyncStatus and UpdateKind, so that all of them can be handed to it.
    /// </summary>
    public static class SyncStatus
    {
        public const int Normal = 0;
        public const int Modify = 1;
    }
}
