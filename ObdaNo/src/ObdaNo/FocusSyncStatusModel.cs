/*
 * Describes the focus state from a sync reply along with its task, focus-on and pause logs. The
 * helper methods sort copies of the log arrays by time and leave the arrays themselves unsorted.
 * From those copies they work out pause seconds, the most recent pause, the current focus target
 * and the net focus length. FocusSyncResultBean wraps the current state and its updates, plus the
 * fields inherited from ErrorModel.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace ObdaNo
{
    public class FocusSyncStatusModel
    {
        public string id { get; set; }
        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        public DateTime startTime { get; set; }

        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        public DateTime? endTime { get; set; }

        public long duration { get; set; }
        public int status { get; set; }

        public int type { get; set; }

        public string etag { get; set; }

        public bool valid { get; set; }

        public bool exited { get; set; }

        public string firstId { get; set; }

        public int autoPomoLeft { get; set; }
        public int pomoCount { get; set; }

        public FocusBreakModel focusBreak { get; set; }

        public FocusTaskModel[] focusTasks { get; set; }

        public FocusLogModel[] focusOnLogs { get; set; }

        public FocusLogModel[] pauseLogs { get; set; }

        /// <summary>
        /// Logs are sorted by time. Each log whose type is neither null nor 0 adds the seconds
        /// since the log before it, and the first log adds nothing. For example, logs at 10:00
        /// (type 0), 10:05 (type 1) and 10:20 (type 0) give 300 seconds. With getTotal and an
        /// endTime of 10:30, the open interval from the last type-0 log is added, for 900 in all.
        /// </summary>
        public double GetPauseTime(bool getTotal = false){
            if (pauseLogs != null && pauseLogs.Length > 0) {
                var pLogs = pauseLogs.ToList();
                pLogs.Sort((l,r)=>l.time.CompareTo(r.time));
                var prevTime = pLogs[0].time;
                var total = 0d;
                foreach (var pLog in pLogs)
                {
                    if(pLog.type != null && pLog.type != 0){
                        total += (pLog.time - prevTime).TotalSeconds;
                    }
                    prevTime = pLog.time;
                }
                // Extra time is added only when the last log has type 0 and endTime falls after
                // it. An endTime before that log adds nothing.
                if(getTotal){
                    var lastLog = pLogs[pLogs.Count -1];
                    if (lastLog.type == 0) {
                        if (endTime != null) {
                            if (lastLog.time < endTime) {
                                total = total + (endTime.Value - lastLog.time).TotalSeconds;
                            }
                        }
                    }
                }
                return total;
            }else{
                return 0;
            }
        }

        /// <summary>
        /// Returns the time of the latest type-0 log. If the array is null or empty, or has no log
        /// of type 0, it returns local DateTime.Now.
        /// </summary>
        public DateTime GetLastPauseTime(){
            if (pauseLogs != null && pauseLogs.Length > 0) {
                var pLogs = pauseLogs.ToList();
                pLogs.Sort((l,r)=>l.time.CompareTo(r.time));
                var last = pLogs.LastOrDefault(p=>p.type == 0);
                return last?.time ?? DateTime.Now;
            } else {
                return DateTime.Now;
            }
        }


        /// <summary>
        /// Sorts the logs newest first and returns the first. It returns null if the array is null
        /// or empty.
        /// </summary>
        public FocusLogModel GetCurrentFocusOn(){
            if (focusOnLogs != null) {
                var logs =  focusOnLogs.ToList();
                logs.Sort((a,b)=> b.time.CompareTo(a.time));
                return logs.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// With no endTime, duration is multiplied by 60. Otherwise the result is the elapsed
        /// seconds minus the pause seconds, with the pause cut to a whole number. For example,
        /// 10:00 to 10:30 with 300.7 seconds of pause gives 1800 minus 300, which is 1500.
        /// </summary>
        public long GetFocusDuration(){
            if(endTime == null){
                return duration * 60;
            }else{
                return (long)(endTime.Value - startTime).TotalSeconds - (int)this.GetPauseTime();
            }
        }

        public bool IsDropOrExit(){
            return this.exited || this.status == 3;
        }
    }

    public class FocusSaveStatusModel : FocusSyncStatusModel
    {
        public bool needSync {get;set;}
    }

    public class FocusSyncResultBean : ErrorModel
    {
        public FocusSyncStatusModel current { get; set; }

        public long point { get; set; }

        public FocusSyncStatusModel[] updates { get; set; }
    }

    public class FocusBreakModel
    {
        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        public DateTime? startTime { get; set; }

        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        public DateTime? endTime { get; set; }

        public long? duration { get; set; }
    }

    public class FocusTaskModel
    {
        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        public DateTime startTime { get; set; }

        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        public DateTime? endTime { get; set; }

        public int? type { get; set; }

        public string title { get; set; }

        public string id { get; set; }
    }

    public class FocusLogModel
    {
        [JsonConverter(typeof(UtcDateTimeWithMillConverter))]
        public DateTime time { get; set; }

        public int? type { get; set; }

        public string id { get; set; }

        public string title { get; set; }
    }
}
