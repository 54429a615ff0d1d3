using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A saved filter shown as a list.
    /// </summary>
    [Serializable]
    public class FilterModel : BaseModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public long sortOrder { get; set; }
        public string sortType { get; set; }
        /// <summary>
        /// 0 not yet on the server, 1 changed since the last sync.
        /// </summary>
        public int syncStatus { get; set; }
        /// <summary>
        /// 1 once deleted here; the row stays until the deletion is synced.
        /// </summary>
        public int deleted { get; set; }
        /// <summary>
        /// Which tasks the filter shows: a FilterRule as JSON.
        /// </summary>
        public string rule { get; set; }
    }
}
