using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaldeTo;
using Ical.Net;
using Ical.Net.DataTypes;

namespace gartaVia.Util
{
    /// <summary>
    /// Writes a task's repeat rule ("RRULE:…" or "LUNAR:…") as the words the program shows for it,
    /// such as "Every 2 weeks (Mon, Fri)" or "Monthly (last day), until 5/31/2026".
    /// </summary>
    public class RRuleUtils
    {
        private readonly string _rrule;
        private readonly string _repeatFrom;
        private readonly DateTime? _startDate;

        public RRuleUtils(string rrule, string repeatFrom, DateTime? startDate)
        {
            _rrule = rrule;
            _repeatFrom = repeatFrom;
            _startDate = startDate;
        }

        /// <summary>The text of a rule for a task that starts on startDate (a date string; date when it is none).</summary>
        public static string RRule2String(string startDate, string repeatFlag, DateTime date)
        {
            var start = DateTime.TryParse(startDate, GlobalSettings.Ci, DateTimeStyles.None, out var parsed) ? parsed : date;
            return new RRuleUtils(repeatFlag, null, start).RRule2String();
        }

        /// <summary>Empty for no rule, or for a rule that repeats never.</summary>
        public string RRule2String()
        {
            if (string.IsNullOrWhiteSpace(_rrule))
            {
                return string.Empty;
            }
            if (_rrule.StartsWith("LUNAR:", StringComparison.OrdinalIgnoreCase))
            {
                return Utils.GetString("Repeat_Lunar_Yearly");
            }
            var pattern = new RecurrencePattern(_rrule);
            if (pattern.Frequency == FrequencyType.None)
            {
                return string.Empty;
            }
            var text = Interval(pattern);
            var detail = Detail(pattern);
            if (!string.IsNullOrEmpty(detail))
            {
                text += " (" + detail + ")";
            }
            if (pattern.Until != default(DateTime))
            {
                text += ", " + Utils.GetString("Center_Until") + (pattern.Until.Kind == DateTimeKind.Utc ? pattern.Until.ToLocalTime() : pattern.Until).ToString("d", GlobalSettings.Ci);
            }
            if (_repeatFrom == "1")
            {
                text += ", " + Utils.GetString("Repeat_From_Completion");
            }
            return text;
        }

        private static string Interval(RecurrencePattern pattern)
        {
            if (pattern.Frequency == FrequencyType.Weekly && pattern.Interval <= 1 && IsWeekdays(pattern.ByDay.Select(d => d.DayOfWeek)))
            {
                return Utils.GetString("Repeat_Weekdays");
            }
            if (pattern.Interval <= 1 && pattern.Frequency >= FrequencyType.Daily)
            {
                return Utils.GetString("Repeat_" + pattern.Frequency);
            }
            var unit = pattern.Frequency switch
            {
                FrequencyType.Secondly => "Public_Seconds",
                FrequencyType.Minutely => "Public_Minutes",
                FrequencyType.Hourly => "Public_Hours",
                FrequencyType.Daily => "Public_Days",
                FrequencyType.Weekly => "Public_Weeks",
                FrequencyType.Monthly => "Public_Months",
                _ => "Public_Years"
            };
            return string.Format(Utils.GetString("Repeat_Every"), pattern.Interval, Utils.GetString(unit));
        }

        private string Detail(RecurrencePattern pattern)
        {
            var format = GlobalSettings.Ci.DateTimeFormat;
            switch (pattern.Frequency)
            {
                case FrequencyType.Weekly:
                    return IsWeekdays(pattern.ByDay.Select(d => d.DayOfWeek)) && pattern.Interval <= 1
                        ? string.Empty
                        : string.Join(", ", pattern.ByDay.Select(d => format.GetAbbreviatedDayName(d.DayOfWeek)));
                case FrequencyType.Monthly:
                    if (pattern.ByDay.Count > 0)
                    {
                        return string.Join(", ", pattern.ByDay.Select(d =>
                            (d.Offset == -1 ? Utils.GetString("Center_Custom_Choose_Repeat_Unit_Month_By_Week_Popup_Grid_ListViewItem_Last") : Ordinal(d.Offset))
                            + " " + format.GetAbbreviatedDayName(d.DayOfWeek)));
                    }
                    return string.Join(", ", pattern.ByMonthDay.Select(d => d == -1 ? Utils.GetString("Repeat_Last_Day") : d.ToString(CultureInfo.InvariantCulture)));
                case FrequencyType.Yearly:
                    return _startDate.HasValue ? _startDate.Value.ToString(format.MonthDayPattern, GlobalSettings.Ci) : string.Empty;
                default:
                    return string.Empty;
            }
        }

        private static bool IsWeekdays(IEnumerable<DayOfWeek> days)
        {
            var set = new HashSet<DayOfWeek>(days);
            return set.Count == 5 && !set.Contains(DayOfWeek.Saturday) && !set.Contains(DayOfWeek.Sunday);
        }

        private static string Ordinal(int n)
        {
            return string.Format(Utils.GetString("Repeat_Ordinal"), n);
        }
    }
}
