namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// One task's move from one list to another, as committed to the server.
    /// </summary>
    public class MoveProject
    {
        public string TaskId { get; set; }
        public string FromProjectId { get; set; }
        public string ToProjectId { get; set; }
        public long SortOrder { get; set; }
    }
}
