using System;

namespace gartaVia.Models
{
    /// <summary>
    /// The settings of one desktop widget: what it shows (type, e.g. "tag") and which one
    /// (identity, e.g. the tag's name).
    /// </summary>
    [Serializable]
    public class WidgetSettingModel : BaseModel
    {
        public string type { get; set; }
        public string identity { get; set; }
    }
}
