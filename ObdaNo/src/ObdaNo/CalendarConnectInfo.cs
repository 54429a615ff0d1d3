/*
 * Holds a calendar connection and its calendar and project lists. Each list has two forms: a JSON
 * string column saved to SQLite, and a List property that SQLite skips. After a record is read
 * from the database, GetItems must be called to turn the strings back into lists.
 * CalendarContentProject has a shallow copy and a comparison used for bound-project settings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using SQLite;

namespace ObdaNo
{
    public class CalendarConnectInfo : BaseModel
    {

        public string id { get; set; }
        public string account { get; set; }
        /// <summary>
        /// SQLite does not store this list; it is rebuilt from calendarString, which JSON skips, so
        /// each form reaches only one destination.
        /// </summary>
        [Ignore]
        public List<CalendarContentCalendar> calendars { get; set; }
        [JsonIgnore]
        public string calendarString { get; set; }
        [Ignore]
        public List<CalendarContentProject> relProjects { get; set; }
        [JsonIgnore]
        public string relProjectsString { get; set; }
        public string site { get; set; }
        public int status { get; set; }
        public string userId { get; set; }
        public string workspaceName { get; set; }

        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime? createdTime { get; set; }

        /// <summary>
        /// A null or empty string leaves the matching list as it was, so a list that was never
        /// saved stays null rather than empty.
        /// </summary>
        public void GetItems()
        {
            if(!string.IsNullOrEmpty(relProjectsString)){
                relProjects = JsonConvert.DeserializeObject<List<CalendarContentProject>>(relProjectsString);
            }
            if(!string.IsNullOrEmpty(calendarString)){
                calendars = JsonConvert.DeserializeObject<List<CalendarContentCalendar>>(calendarString);
            }
        }
    }

    public class CalendarContentCalendar
    {
        public string id { get; set; }
        public string outId { get; set; }
        public string accessRole { get; set; }
        public string name { get; set; }
    }

    public class CalendarContentProject
    {
        public string id { get; set; }
        public string calendarId { get; set; }
        public string syncProjectId { get; set; }
        public string syncProjectScope { get; set; }

        public List<string> defaultTags{get;set;}

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone and the original share the same
        /// defaultTags list.
        /// </summary>
        public CalendarContentProject Copy()
        {
            return (CalendarContentProject)this.MemberwiseClone();
        }

        /// <summary>
        /// Returns true when the two differ in syncProjectId or in their tag sets. For example,
        /// {a,b} and {b,c} have equal counts, but their union has 3 items against 2, so the result
        /// is true. If this side's tags are null, the counts compare as null on both sides, and the
        /// tags count as equal.
        /// </summary>
        public bool IsEquals(CalendarContentProject modelProject)
        {
            return !(this.syncProjectId == modelProject.syncProjectId &&
                this.defaultTags?.Count == modelProject.defaultTags?.Count &&
                this.defaultTags?.Count == this.defaultTags?.Union(modelProject.defaultTags)?.Count());
        }
    }

    public class ProjectBindCalendarModel
    {
        public string calendarId { get; set; }
        public string syncProjectId { get; set; }
        public string syncProjectScope { get; set; }
        public List<string> defaultTags{get;set;}
    }

    public class ModifyBindProjectCalendarModel
    {
        public string id { get; set; }
        public string syncProjectId { get; set; }
        public List<string> defaultTags{get;set;}
    }
}
