namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// Base of the handlers that commit one kind of local change to the server and merge its
    /// answer: the signed-in user and the result of the sync that runs them.
    /// </summary>
    public class BatchHandler
    {
        protected readonly string UserId;
        protected readonly SyncResult SyncResult;

        public BatchHandler(string userId, SyncResult syncResult)
        {
            UserId = userId;
            SyncResult = syncResult;
        }
    }
}
