using System.Collections.Generic;

namespace gartaVia.Util.Sync.Model
{
    /// <summary>
    /// The server's answer to a batch commit: the new etag of each id it applied.
    /// </summary>
    public class BatchUpdateResult
    {
        public Dictionary<string, string> Id2etag { get; set; } = new Dictionary<string, string>();
    }
}
