using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A member of a shared list, as the server lists them.
    /// </summary>
    [Serializable]
    public class ShareUserMode
    {
        public long userId { get; set; }
        public string userCode { get; set; }
        public string username { get; set; }
        public string displayName { get; set; }
        public string avatarUrl { get; set; }
        public bool isAccept { get; set; }
    }
}
