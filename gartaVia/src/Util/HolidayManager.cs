using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Util.LunarUtils;

namespace gartaVia.Util
{
    public enum HolidayRegion
    {
        cn,
        jp
    }

    /// <summary>
    /// A public holiday: a day off in its region.
    /// </summary>
    public class HolidayModel
    {
        public DateTime date { get; set; }
        public string name { get; set; }
        public HolidayRegion region { get; set; }
    }

    /// <summary>
    /// The public holidays of China and Japan, each year worked out by their rules the first time it
    /// is asked for and kept. The days that China moves to make a longer holiday are announced each
    /// year and follow no rule, so they are not among them.
    /// </summary>
    public static class HolidayManager
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<int, List<HolidayModel>> Years = new Dictionary<int, List<HolidayModel>>();

        /// <summary>
        /// The holidays of the years from start's to end's.
        /// </summary>
        public static List<HolidayModel> GetCacheHolidays(DateTime start, DateTime end)
        {
            lock (Lock)
            {
                var holidays = new List<HolidayModel>();
                for (var year = start.Year; year <= end.Year; year++)
                {
                    if (!Years.TryGetValue(year, out var ofYear))
                    {
                        Years[year] = ofYear = GetChinaHolidays(year).Concat(GetJapanHolidays(year)).ToList();
                    }
                    holidays.AddRange(ofYear);
                }
                return holidays;
            }
        }

        public static Task<List<HolidayModel>> GetRecentHolidays(DateTime start, DateTime end)
        {
            return Task.Run(() => GetCacheHolidays(start, end));
        }

        private static List<HolidayModel> GetChinaHolidays(int year)
        {
            var result = new List<HolidayModel>();
            void Add(DateTime date, string name) =>
                result.Add(new HolidayModel { date = date, name = name, region = HolidayRegion.cn });

            Add(new DateTime(year, 1, 1), "元旦");
            for (var day = new DateTime(year, 1, 1); day.Year == year; day = day.AddDays(1))
            {
                var lunar = new ChineseCalendar(day);
                var festival = lunar.ChineseCalendarHoliday;
                if (festival == "除夕" || festival == "端午节" || festival == "中秋节")
                {
                    Add(day, festival);
                }
                else if (lunar.ChineseMonth == 1 && !lunar.IsLeapMonth && lunar.ChineseDay <= 3)
                {
                    Add(day, "春节");
                }
                else if (lunar.ChineseTwentyFourDay == "清明")
                {
                    Add(day, "清明节");
                }
            }
            Add(new DateTime(year, 5, 1), "劳动节");
            Add(new DateTime(year, 5, 2), "劳动节");
            for (var day = 1; day <= 3; day++)
            {
                Add(new DateTime(year, 10, day), "国庆节");
            }
            return result.OrderBy(h => h.date).ToList();
        }

        private static List<HolidayModel> GetJapanHolidays(int year)
        {
            var days = new SortedDictionary<DateTime, string>
            {
                [new DateTime(year, 1, 1)] = "元日",
                [NthWeekday(year, 1, DayOfWeek.Monday, 2)] = "成人の日",
                [new DateTime(year, 2, 11)] = "建国記念の日",
                [new DateTime(year, 2, 23)] = "天皇誕生日",
                [EquinoxDay(year, 3, 0)] = "春分の日",
                [new DateTime(year, 4, 29)] = "昭和の日",
                [new DateTime(year, 5, 3)] = "憲法記念日",
                [new DateTime(year, 5, 4)] = "みどりの日",
                [new DateTime(year, 5, 5)] = "こどもの日",
                [NthWeekday(year, 7, DayOfWeek.Monday, 3)] = "海の日",
                [new DateTime(year, 8, 11)] = "山の日",
                [NthWeekday(year, 9, DayOfWeek.Monday, 3)] = "敬老の日",
                [EquinoxDay(year, 9, 12)] = "秋分の日",
                [NthWeekday(year, 10, DayOfWeek.Monday, 2)] = "スポーツの日",
                [new DateTime(year, 11, 3)] = "文化の日",
                [new DateTime(year, 11, 23)] = "勤労感謝の日"
            };
            var extra = new Dictionary<DateTime, string>();
            foreach (var day in days.Keys)
            {
                // A holiday on a Sunday moves its day off to the next day that is no holiday.
                if (day.DayOfWeek == DayOfWeek.Sunday)
                {
                    var substitute = day.AddDays(1);
                    while (days.ContainsKey(substitute)) substitute = substitute.AddDays(1);
                    extra[substitute] = "振替休日";
                }
                // A day between two holidays is a holiday too.
                var between = day.AddDays(1);
                if (!days.ContainsKey(between) && days.ContainsKey(between.AddDays(1)) && between.DayOfWeek != DayOfWeek.Sunday)
                {
                    extra[between] = "国民の休日";
                }
            }
            foreach (var pair in extra)
            {
                if (!days.ContainsKey(pair.Key)) days[pair.Key] = pair.Value;
            }
            return days.Select(d => new HolidayModel { date = d.Key, name = d.Value, region = HolidayRegion.jp }).ToList();
        }

        private static DateTime NthWeekday(int year, int month, DayOfWeek dayOfWeek, int nth)
        {
            var first = new DateTime(year, month, 1);
            var offset = ((int)dayOfWeek - (int)first.DayOfWeek + 7) % 7;
            return first.AddDays(offset + (nth - 1) * 7);
        }

        /// <summary>
        /// The day in Japan on which the sun reaches the equinox's longitude (term 0 in spring, 12 in
        /// autumn).
        /// </summary>
        private static DateTime EquinoxDay(int year, int month, int term)
        {
            for (var day = new DateTime(year, month, 15); day.Month == month; day = day.AddDays(1))
            {
                if (ChineseCalendar.SolarTermOf(day, 9) == term) return day;
            }
            return new DateTime(year, month, 21);
        }
    }
}
