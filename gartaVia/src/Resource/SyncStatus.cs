namespace gartaVia.Resource
{
    /// <summary>
    /// Kinds of pending change that SyncStatusDao records for a task: both names record a plain
    /// change of the task (kind 0), as the callers' literal 0 does.
    /// </summary>
    public static class SyncStatus
    {
        public const int Normal = 0;
        public const int Modify = 0;
    }
}
