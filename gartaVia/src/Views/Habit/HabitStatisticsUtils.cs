using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using gartaVia.Models;

namespace gartaVia.Views.Habit
{
    /// <summary>
    /// The days a span plans for a habit, up to today.
    /// </summary>
    public class HabitPlanInfo
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// A habit's completion figures from its repeat rule (RRULE: FREQ=DAILY with INTERVAL, or
    /// FREQ=WEEKLY with BYDAY; a weekly rule without BYDAY plans every day) and its check-ins.
    /// </summary>
    public static class HabitStatisticsUtils
    {
        /// <summary>
        /// The planned days from <paramref name="startDate"/> to <paramref name="endDate"/>, the
        /// days after today left out.
        /// </summary>
        public static HabitPlanInfo GetPlanDaysInMonth(string repeatRule, DateTime startDate, DateTime endDate)
        {
            var info = new HabitPlanInfo { StartDate = startDate.Date, EndDate = (endDate.Date < DateTime.Today ? endDate : DateTime.Today).Date };
            info.Count = PlannedDays(repeatRule, info.StartDate, info.EndDate).Count();
            return info;
        }

        /// <summary>
        /// The longest run of planned days each done (Value at least Goal); days the rule does not
        /// plan neither add to a run nor break it. The check-ins are those of the span, in order.
        /// </summary>
        public static int GetBestStreakDays(string repeatRule, List<HabitCheckInModel> checkIns)
        {
            var done = new HashSet<DateTime>(checkIns.Where(c => c.Value >= c.Goal).Select(c => Day(c.CheckinStamp)));
            if (done.Count == 0)
            {
                return 0;
            }
            int best = 0, run = 0;
            foreach (var day in PlannedDays(repeatRule, done.Min(), done.Max()))
            {
                run = done.Contains(day) ? run + 1 : 0;
                best = Math.Max(best, run);
            }
            return best;
        }

        private static IEnumerable<DateTime> PlannedDays(string repeatRule, DateTime start, DateTime end)
        {
            var parts = (repeatRule ?? "").Replace("RRULE:", "").Split(';')
                .Select(p => p.Split('='))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim().ToUpperInvariant(), p => p[1].Trim().ToUpperInvariant());
            parts.TryGetValue("FREQ", out var freq);
            var interval = parts.TryGetValue("INTERVAL", out var i) && int.TryParse(i, out var n) && n > 0 ? n : 1;
            var byDay = parts.TryGetValue("BYDAY", out var days) ? days.Split(',').Select(d => d.Length >= 2 ? d.Substring(d.Length - 2) : d).ToList() : null;
            for (var day = start; day <= end; day = day.AddDays(1))
            {
                var planned = freq == "WEEKLY" && byDay != null
                    ? byDay.Contains(day.DayOfWeek.ToString().Substring(0, 2).ToUpperInvariant())
                    : freq != "DAILY" || (day - start).Days % interval == 0;
                if (planned)
                {
                    yield return day;
                }
            }
        }

        private static DateTime Day(string stamp)
        {
            return DateTime.ParseExact(stamp, "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
