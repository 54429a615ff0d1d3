using System;
using Newtonsoft.Json;

namespace gartaVia.Models
{
    /// <summary>
    /// One day's check-in of a habit; CheckinStamp is the day as yyyyMMdd, and the day counts as
    /// done when Value reaches Goal.
    /// </summary>
    [Serializable]
    public class HabitCheckInModel : BaseModel
    {
        [JsonProperty(PropertyName = "checkinStamp")]
        public string CheckinStamp { get; set; }
        [JsonProperty(PropertyName = "value")]
        public double Value { get; set; }
        [JsonProperty(PropertyName = "goal")]
        public double Goal { get; set; }
    }
}
