namespace gartaVia.Views
{
    /// <summary>
    /// How a task changed, as the kind that SyncStatusDao records: 4 added, 0 changed (the
    /// callers' literal kinds).
    /// </summary>
    public static class UpdateKind
    {
        public const int TaskAdded = 4;
        public const int TaskUpdated = 0;
    }
}
