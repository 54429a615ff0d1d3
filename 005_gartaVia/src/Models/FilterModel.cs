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
    }
}
