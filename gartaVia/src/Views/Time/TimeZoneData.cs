using System;
using System.Collections.Generic;
using System.Linq;

namespace gartaVia.Views.Time
{
    public static class TimeZoneData
    {
        /// <summary>This machine's zone.</summary>
        public static TimeZoneViewModel LocalTimeZoneModel { get; } = new TimeZoneViewModel(TimeZoneInfo.Local.Id);

        /// <summary>Every zone the system knows, for the zone picker.</summary>
        public static List<TimeZoneViewModel> GetTimeZones()
        {
            return TimeZoneInfo.GetSystemTimeZones().Select(zone => new TimeZoneViewModel(zone.Id)).ToList();
        }
    }
}
