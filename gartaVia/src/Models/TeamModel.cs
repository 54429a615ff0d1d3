using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A team; the lists of an expired team can no longer be changed.
    /// </summary>
    [Serializable]
    public class TeamModel : BaseModel
    {
        public string id { get; set; }
        public bool expired { get; set; }
        public bool open { get; set; }
        public string name { get; set; }
    }
}
