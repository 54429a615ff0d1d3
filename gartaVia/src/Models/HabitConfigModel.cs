/*
 * Habit display flags mapped to camelCase JSON keys. Each flag is nullable, so an absent key
 * deserializes as null, distinct from an explicit false.
 */
using Newtonsoft.Json;
using System;

namespace gartaVia.Models
{
    [Serializable]
    public class HabitConfigModel : BaseModel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "showInCalendar")]
        public bool? ShowInCalendar { get; set; }
        [JsonProperty(PropertyName = "showInToday")]
        public bool? ShowInToday { get; set; }
        [JsonProperty(PropertyName = "countInBadge")]
        public bool? CountInBadge { get; set; }
        [JsonProperty(PropertyName = "recordEnabled")]
        public bool? RecordEnabled { get; set; }
    }
}
