using System;
using Newtonsoft.Json;

namespace gartaVia.Models
{
    /// <summary>
    /// A habit; Type is "Boolean" or "Real", RepeatRule an RRULE.
    /// </summary>
    [Serializable]
    public class HabitModel : BaseModel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "color")]
        public string Color { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "repeatRule")]
        public string RepeatRule { get; set; }
    }
}
