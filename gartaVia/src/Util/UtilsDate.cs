using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using gartaVia.Models;
using gartaVia.Resource;

namespace gartaVia.Util
{
    /// <summary>
    /// Dates, reminders (iCalendar TRIGGER durations) and repeats (iCalendar RRULEs).
    /// </summary>
    public static partial class Utils
    {
        #region dates

        /// <summary>
        /// The due date to store with a task. When only the start moved, the due date moves by as
        /// much, so that the task keeps its length; an empty date is stored as none.
        /// </summary>
        public static DateTime? UpdateDueDate(TaskModel originalTask, TaskModel newTask, DateTime startDate)
        {
            if (IsEmptyDate(newTask.dueDate) || IsEmptyDate(startDate))
            {
                return null;
            }
            if (originalTask != null && !IsEmptyDate(originalTask.startDate) && originalTask.dueDate == newTask.dueDate
                && originalTask.startDate != startDate)
            {
                return startDate + (newTask.dueDate.Value - originalTask.startDate.Value);
            }
            return newTask.dueDate;
        }

        /// <summary>
        /// Today, Tomorrow, or the date in the program's culture (with the year when it is not this year).
        /// </summary>
        public static string GetDueDateDayString(DateTime date)
        {
            switch ((date.Date - DateTime.Today).Days)
            {
                case 0:
                    return GetString("Public_Today");
                case 1:
                    return GetString("Public_Tomorrow");
                default:
                    return date.ToString(date.Year == DateTime.Today.Year ? "M" : "d", App.Ci);
            }
        }

        /// <summary>
        /// The day, and the time in the chosen 12- or 24-hour format unless the date is all day.
        /// </summary>
        public static string GetDueDateString(DateTime date, bool? isAllDay)
        {
            var day = GetDueDateDayString(date);
            return isAllDay == true
                ? day
                : day + " " + date.ToString(LocalSettings.Settings.TimeFormat == "24Hour" ? "HH:mm" : "h:mm tt", App.Ci);
        }

        /// <summary>
        /// The date as a TaskSortOrderInDateModel keeps it: yyyyMMdd.
        /// </summary>
        public static string DateToSortOrderDate(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Days from Sunday to the first day of the week that the user chose (Settings: WeekStartFrom).
        /// </summary>
        public static int GetWeekFromDiff()
        {
            switch (LocalSettings.Settings.WeekStartFrom)
            {
                case nameof(DayOfWeek.Monday):
                    return 1;
                case nameof(DayOfWeek.Saturday):
                    return -1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The titles of the next 7 days: Today, Tomorrow, then the names of the days of the week.
        /// </summary>
        public static string[] GetDateIn7DayTaskList()
        {
            var titles = new string[7];
            titles[0] = GetString("Public_Today");
            titles[1] = GetString("Public_Tomorrow");
            for (var i = 2; i < titles.Length; i++)
            {
                titles[i] = App.Ci.DateTimeFormat.GetDayName(DateTime.Today.AddDays(i).DayOfWeek);
            }
            return titles;
        }

        public static long GetTotalSecond(DateTime start, DateTime end)
        {
            return (long)(end - start).TotalSeconds;
        }

        #endregion

        #region reminders

        /// <summary>
        /// "{count} {unit} early" followed by the suffix, such as a time of day.
        /// </summary>
        public static string BuildReminderString(object count, string unit, string suffix)
        {
            return string.Format(GetString("Reminder_Before"), count, unit) + suffix;
        }

        /// <summary>
        /// The trigger of a reminder that many units before the task: M minutes, H hours, D days, W weeks.
        /// </summary>
        public static string GetTriggerValue(int value, string unit)
        {
            return unit == "M" || unit == "H" ? $"TRIGGER:-PT{value}{unit}" : $"TRIGGER:-P{value}{unit}";
        }

        /// <summary>
        /// How long before the task's date a trigger such as "TRIGGER:-PT15M" or "TRIGGER:P0DT9H0M0S"
        /// fires: positive before it, negative after it, zero for an unreadable trigger.
        /// </summary>
        public static TimeSpan TRIGGER2TimeSpan(string trigger)
        {
            var match = Regex.Match(trigger ?? string.Empty,
                @"^(?:TRIGGER:)?([+-]?)P(?:(\d+)W)?(?:(\d+)D)?(?:T(?:(\d+)H)?(?:(\d+)M)?(?:(\d+)S)?)?$");
            if (!match.Success)
            {
                return TimeSpan.Zero;
            }
            int Number(int group) => match.Groups[group].Success ? int.Parse(match.Groups[group].Value) : 0;
            var span = new TimeSpan(Number(2) * 7 + Number(3), Number(4), Number(5), Number(6));
            return match.Groups[1].Value == "-" ? span : -span;
        }

        #endregion

        #region repeats

        public static bool IsEmptyRepeatFlag(string repeatFlag)
        {
            return string.IsNullOrWhiteSpace(repeatFlag) || repeatFlag == "FREQ=NONE" || repeatFlag == "RRULE:FREQ=NONE";
        }

        /// <summary>
        /// The first date of the repeat after the start, at the start's time of day, or DateTime.MinValue
        /// when the repeat has none. The start is the rule's first date. A repeat is an RRULE with FREQ
        /// DAILY, WEEKLY, MONTHLY or YEARLY, INTERVAL, BYDAY (MO, 1MO, -1FR), BYMONTHDAY, BYMONTH,
        /// WKST, COUNT and UNTIL, or, after "LUNAR:", a yearly date of the Chinese calendar.
        /// </summary>
        public static DateTime RRule2NextDateTime(string repeatFlag, DateTime? startDate)
        {
            if (IsEmptyRepeatFlag(repeatFlag) || IsEmptyDate(startDate))
            {
                return DateTime.MinValue;
            }

            var start = startDate.Value;
            var isLunar = repeatFlag.StartsWith("LUNAR:");
            var rule = isLunar || repeatFlag.StartsWith("RRULE:") ? repeatFlag.Substring(6) : repeatFlag;
            var parts = rule.Split(';').Select(part => part.Split('=')).Where(part => part.Length == 2)
                .GroupBy(part => part[0].Trim().ToUpperInvariant()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
            string Part(string name) => parts.TryGetValue(name, out var value) ? value : null;
            int[] Numbers(string name) => (Part(name) ?? string.Empty).Split(',')
                .Select(n => int.TryParse(n, out var number) ? number : 0).Where(n => n != 0).ToArray();

            var interval = int.TryParse(Part("INTERVAL"), out var i) && i > 1 ? i : 1;
            if (int.TryParse(Part("COUNT"), out var count) && count < 2)
            {
                return DateTime.MinValue;
            }
            var until = ParseUntil(Part("UNTIL"));
            var byMonth = Numbers("BYMONTH");
            var byMonthDay = Numbers("BYMONTHDAY");
            var byDay = (Part("BYDAY") ?? string.Empty).Split(',').Select(ParseWeekDay).Where(d => d.HasValue).Select(d => d.Value).ToList();
            var weekStart = ParseWeekDay(Part("WKST") ?? "MO")?.Day ?? DayOfWeek.Monday;

            try
            {
                if (isLunar)
                {
                    return NextLunarDate(start, interval, byMonth, byMonthDay, until);
                }
                for (var period = 0; period < 1000; period++)
                {
                    var days = GetPeriodDays(Part("FREQ"), start, period * interval, weekStart, byMonth, byMonthDay, byDay);
                    if (days == null)
                    {
                        return DateTime.MinValue;
                    }
                    foreach (var day in days.OrderBy(d => d))
                    {
                        var next = day + start.TimeOfDay;
                        if (next > start)
                        {
                            return until.HasValue && next.Date > until.Value.Date ? DateTime.MinValue : next;
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Past the calendar's last date.
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The days of the rule in the period that lies offset periods after the start's; null for an
        /// unknown frequency.
        /// </summary>
        private static IEnumerable<DateTime> GetPeriodDays(string freq, DateTime start, int offset, DayOfWeek weekStart,
            int[] byMonth, int[] byMonthDay, List<(int Ordinal, DayOfWeek Day)> byDay)
        {
            switch (freq)
            {
                case "DAILY":
                    var day = start.Date.AddDays(offset);
                    return new[] { day }.Where(d => (byMonth.Length == 0 || byMonth.Contains(d.Month))
                                                    && (byMonthDay.Length == 0 || IsMonthDay(d, byMonthDay))
                                                    && (byDay.Count == 0 || byDay.Any(w => w.Day == d.DayOfWeek)));
                case "WEEKLY":
                    var first = start.Date.AddDays(-((7 + start.DayOfWeek - weekStart) % 7) + 7 * offset);
                    return Enumerable.Range(0, 7).Select(n => first.AddDays(n))
                        .Where(d => byDay.Count == 0 ? d.DayOfWeek == start.DayOfWeek : byDay.Any(w => w.Day == d.DayOfWeek));
                case "MONTHLY":
                    return GetMonthDays(new DateTime(start.Year, start.Month, 1).AddMonths(offset), start, byMonthDay, byDay);
                case "YEARLY":
                    var year = start.Year + offset;
                    return (byMonth.Length == 0 ? new[] { start.Month } : byMonth).Where(m => m >= 1 && m <= 12)
                        .SelectMany(m => GetMonthDays(new DateTime(year, m, 1), start, byMonthDay, byDay));
                default:
                    return null;
            }
        }

        /// <summary>
        /// The days of the month that BYMONTHDAY and BYDAY (an ordinal counts that weekday in the
        /// month, from the end when negative) both allow; without either, the start's day of the month.
        /// </summary>
        private static IEnumerable<DateTime> GetMonthDays(DateTime first, DateTime start, int[] byMonthDay,
            List<(int Ordinal, DayOfWeek Day)> byDay)
        {
            var days = Enumerable.Range(0, DateTime.DaysInMonth(first.Year, first.Month)).Select(n => first.AddDays(n)).ToList();
            if (byMonthDay.Length == 0 && byDay.Count == 0)
            {
                return days.Where(d => d.Day == start.Day);
            }
            return days.Where(d => (byMonthDay.Length == 0 || IsMonthDay(d, byMonthDay)) && (byDay.Count == 0 || byDay.Any(w =>
            {
                var sameDays = days.Where(x => x.DayOfWeek == w.Day).ToList();
                var position = sameDays.IndexOf(d);
                return position >= 0 && (w.Ordinal == 0 || position == (w.Ordinal > 0 ? w.Ordinal - 1 : sameDays.Count + w.Ordinal));
            })));
        }

        private static bool IsMonthDay(DateTime date, int[] byMonthDay)
        {
            var daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
            return byMonthDay.Any(n => date.Day == (n > 0 ? n : daysInMonth + n + 1));
        }

        /// <summary>
        /// "MO", "1MO" or "-1FR" as its ordinal (0 for none) and day.
        /// </summary>
        private static (int Ordinal, DayOfWeek Day)? ParseWeekDay(string text)
        {
            var match = Regex.Match(text.Trim().ToUpperInvariant(), @"^([+-]?\d+)?(SU|MO|TU|WE|TH|FR|SA)$");
            if (!match.Success)
            {
                return null;
            }
            var ordinal = match.Groups[1].Success ? int.Parse(match.Groups[1].Value) : 0;
            return (ordinal, (DayOfWeek)Array.IndexOf(new[] { "SU", "MO", "TU", "WE", "TH", "FR", "SA" }, match.Groups[2].Value));
        }

        /// <summary>
        /// UNTIL as a local date: yyyyMMdd, or yyyyMMddTHHmmss with a Z when it is in UTC.
        /// </summary>
        private static DateTime? ParseUntil(string until)
        {
            if (string.IsNullOrEmpty(until)
                || !DateTime.TryParseExact(until.TrimEnd('Z'), new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return null;
            }
            return until.EndsWith("Z") ? DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime() : date;
        }

        /// <summary>
        /// The next yearly date on the Chinese calendar's month BYMONTH (a leap month counted as the
        /// month it repeats) and day BYMONTHDAY, the day kept within the month.
        /// </summary>
        private static DateTime NextLunarDate(DateTime start, int interval, int[] byMonth, int[] byMonthDay, DateTime? until)
        {
            if (byMonth.Length == 0 || byMonthDay.Length == 0)
            {
                return DateTime.MinValue;
            }
            var lunar = new ChineseLunisolarCalendar();
            foreach (var year in new[] { lunar.GetYear(start), lunar.GetYear(start) + interval })
            {
                var leapMonth = lunar.GetLeapMonth(year);
                var month = leapMonth > 0 && byMonth[0] >= leapMonth ? byMonth[0] + 1 : byMonth[0];
                var day = Math.Min(byMonthDay[0], lunar.GetDaysInMonth(year, month));
                var next = lunar.ToDateTime(year, month, day, start.Hour, start.Minute, start.Second, 0);
                if (next > start)
                {
                    return until.HasValue && next.Date > until.Value.Date ? DateTime.MinValue : next;
                }
            }
            return DateTime.MinValue;
        }

        #endregion
    }
}
