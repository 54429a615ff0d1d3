/*
 * Holds scheduled reminder times saved locally and indexed by entity, together with reminder delay
 * changes. Delay changes are serialized under fixed JSON names. Their local UserId and SyncStatus
 * stay out of JSON.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace ObdaNo
{
    public class ReminderTimeModel : BaseModel
    {
        public ReminderTimeModel()
        {
        }

        /// <summary>
        /// A DateTime tick is 100 nanoseconds, so 600000000 ticks make one minute. The integer
        /// division cuts ticks down to the start of the minute, so 10:07:45 becomes 10:07:00.
        /// ReminderTime and Time hold this same rounded value. UserId is copied from global
        /// settings when the object is built.
        /// </summary>
        public ReminderTimeModel(string id, int type, long ticks)
        {
            ticks = ticks / 600000000 * 600000000;
            this.EntityId = id;
            this.Type = type;
            this.ReminderTime = ticks;
            this.UserId = GaldeTo.GlobalSettings.UserId;
            this.Time = new DateTime(ticks);
        }

        [Indexed]
        public string EntityId { get; set; }

        public int Type { get; set; }

        public long ReminderTime { get; set; }

        public string UserId { get; set; }

        public DateTime Time { get; set; }

        public bool IsEnd { get; set; } = false;
    }

    public class ReminderDelayModel : BaseModel
    {
        [JsonProperty("objId")]
        public string ObjId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        public string op { get; set; }

        [JsonProperty("remindTime")]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime? RemindTime { get; set; }

        [JsonProperty("nextTime")]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime? NextTime { get; set; }

        [JsonIgnore]
        public string UserId { get; set; }

        [JsonIgnore]
        public int SyncStatus { get; set; }
    }
}
