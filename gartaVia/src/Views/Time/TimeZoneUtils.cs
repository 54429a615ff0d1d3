using System;
using gartaVia.ViewModels;

namespace gartaVia.Views.Time
{
    /// <summary>
    /// Moves times between this machine's zone and a task's zone. An empty or unknown zone name
    /// leaves a time as it is.
    /// </summary>
    public static class TimeZoneUtils
    {
        public static TimeZoneInfo Find(string timeZoneName)
        {
            if (string.IsNullOrEmpty(timeZoneName))
            {
                return null;
            }
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(timeZoneName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The wall-clock time in the named zone at the given local time.</summary>
        public static DateTime ToTargetTzTime(DateTime localTime, string timeZoneName)
        {
            var zone = Find(timeZoneName);
            if (zone == null)
            {
                return localTime;
            }
            var local = DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(local, TimeZoneInfo.Local, zone);
        }

        /// <summary>The local time at the given wall-clock time of the named zone.</summary>
        public static DateTime ToLocalTime(DateTime zoneTime, string timeZoneName)
        {
            var zone = Find(timeZoneName);
            if (zone == null)
            {
                return zoneTime;
            }
            var time = DateTime.SpecifyKind(zoneTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(time, zone, TimeZoneInfo.Local);
        }

        /// <summary>A copy whose dates, held in local time, are put in the data's own zone.</summary>
        public static TimeData TransferToSelectedTimeZoneTime(TimeData timeData)
        {
            var data = TimeData.Clone(timeData);
            var zone = data.TimeZone?.TimeZoneName;
            data.StartDate = data.StartDate.HasValue ? ToTargetTzTime(data.StartDate.Value, zone) : (DateTime?)null;
            data.DueDate = data.DueDate.HasValue ? ToTargetTzTime(data.DueDate.Value, zone) : (DateTime?)null;
            return data;
        }

        /// <summary>A copy whose dates, held in the data's own zone, are put in local time.</summary>
        public static TimeData TransferToLocalTime(TimeData timeData)
        {
            var data = TimeData.Clone(timeData);
            var zone = data.TimeZone?.TimeZoneName;
            data.StartDate = data.StartDate.HasValue ? ToLocalTime(data.StartDate.Value, zone) : (DateTime?)null;
            data.DueDate = data.DueDate.HasValue ? ToLocalTime(data.DueDate.Value, zone) : (DateTime?)null;
            return data;
        }
    }
}
