/*
 * Records a single focus operation; the op list and lastPoint batch them for syncing. The time is
 * saved to SQLite as ticks through timeStamp and sent in JSON with milliseconds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SQLite;

namespace ObdaNo
{
    public class FocusOptionModel : BaseModel
    {
        public string id { get; set; }
        public string oId { get; set; }
        public int oType { get; set; }

        public string op { get; set; }

        public long duration { get; set; }

        public string firstFocusId { get; set; }
        public string focusOnTitle { get; set; }
        public string focusOnId { get; set; }
        public int focusOnType { get; set; }


        public int autoPomoLeft { get; set; }
        public int pomoCount { get; set; }

        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        [Ignore]
        public DateTime time { get; set; }

        /// <summary>
        /// Lets SQLite store the [Ignore]d time as ticks. JSON skips this property, so each store
        /// has exactly one form of the time.
        /// </summary>
        [JsonIgnore]
        public long timeStamp {
            get {return time.Ticks;}
            set {this.time = new DateTime(value);}
        }

        public bool manual { get; set; }
        public string note { get; set; }

        /// <summary>
        /// A shallow copy made with MemberwiseClone. Every field in the copy is a value or a
        /// string, so the copy stands on its own.
        /// </summary>
        public FocusOptionModel Copy(){
            return (FocusOptionModel)this.MemberwiseClone();
        }
    }
    public class FocusOptionBean
    {
        public List<FocusOptionModel> opList { get; set; }

        public long lastPoint { get; set; }
    }
}
