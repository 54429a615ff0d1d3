using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A tag, keyed by name; one with status 2 cannot be edited offline.
    /// </summary>
    [Serializable]
    public class TagModel : BaseModel
    {
        public string name { get; set; }
        public bool collapsed { get; set; }
        public int status { get; set; }

        public string GetDisplayName()
        {
            return name;
        }
    }
}
