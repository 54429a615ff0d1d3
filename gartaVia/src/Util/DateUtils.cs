using System;
using System.Globalization;
using GaldeTo;
using gartaVia.Resource;
using gartaVia.Views.Time;

namespace gartaVia.Util
{
    /// <summary>
    /// The program's date helpers: moving the date or the time of a DateTime, the next whole hour,
    /// and dates and times written as the settings ask (12 or 24 hours, first day of the week).
    /// GaldeTo's DateUtils holds the helpers that the lower parts use.
    /// </summary>
    public static class DateUtils
    {
        public static DateTime CropHourAndMinute(this DateTime date)
        {
            return date.Date;
        }

        public static DateTime SetHourAndMinuteOnly(this DateTime date, int hour, int minute = 0)
        {
            return date.Date.AddHours(hour).AddMinutes(minute);
        }

        /// <summary>The day of <paramref name="date"/> at the time of day of <paramref name="time"/>.</summary>
        public static DateTime SetDateOnly(this DateTime time, DateTime date)
        {
            return date.Date + time.TimeOfDay;
        }

        /// <summary>The given day at the whole hour after the current one.</summary>
        public static DateTime GetNextHour(DateTime date)
        {
            return date.Date.AddHours(DateTime.Now.Hour + 1);
        }

        /// <summary>The whole hour after now, as the clock of the named zone shows it (this machine's for "").</summary>
        public static DateTime GetNextHour(string timeZoneName)
        {
            var now = TimeZoneUtils.ToTargetTzTime(DateTime.Now, timeZoneName);
            return now.Date.AddHours(now.Hour + 1);
        }

        public static string GetTimeFormatString()
        {
            return LocalSettings.Settings.TimeFormat == "24Hour" ? "HH:mm" : "h:mm tt";
        }

        public static string FormatHourMinute(DateTime date)
        {
            return date.ToString(GetTimeFormatString(), GlobalSettings.Ci);
        }

        /// <summary>Month and day in digits, with no space in it (quick add splits its date items at the first space).</summary>
        public static string FormatShortDate(DateTime date)
        {
            return date.ToString("M/d", GlobalSettings.Ci);
        }

        public static string FormatYearMonth(DateTime date)
        {
            return date.ToString(GlobalSettings.Ci.DateTimeFormat.YearMonthPattern, GlobalSettings.Ci);
        }

        /// <summary>The week of the year of the date, weeks starting on the day the settings name.</summary>
        public static string GetWeekNumStrOfYear(DateTime date)
        {
            if (!Enum.TryParse(LocalSettings.Settings.WeekStartFrom, out DayOfWeek firstDay))
            {
                firstDay = DayOfWeek.Sunday;
            }
            var week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, firstDay);
            return week.ToString(CultureInfo.InvariantCulture);
        }
    }
}
