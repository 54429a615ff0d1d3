using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A closed section (by name) of a list or folder (Identity).
    /// </summary>
    [Serializable]
    public class SectionStatusModel : BaseModel
    {
        public string Identity { get; set; }
        public string SectionName { get; set; }
    }
}
