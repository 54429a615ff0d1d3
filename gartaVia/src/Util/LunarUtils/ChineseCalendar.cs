using System;
using System.Globalization;

namespace gartaVia.Util.LunarUtils
{
    /// <summary>
    /// The Chinese (lunar) calendar of one day: its lunar month and day, the solar term that starts
    /// on it, and the festivals that fall on it. The lunar date comes from .NET's
    /// ChineseLunisolarCalendar; outside its range Date stays empty and every text is empty.
    /// </summary>
    public class ChineseCalendar
    {
        private static readonly ChineseLunisolarCalendar Lunisolar = new ChineseLunisolarCalendar();

        private static readonly string[] MonthNames =
            { "正月", "二月", "三月", "四月", "五月", "六月", "七月", "八月", "九月", "十月", "冬月", "腊月" };

        private static readonly string[] DayTens = { "初", "十", "廿", "三" };

        private static readonly string[] Digits = { "", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };

        /// <summary>
        /// The solar terms by the sun's longitude in steps of 15 degrees, from 0 (the spring equinox).
        /// </summary>
        private static readonly string[] SolarTerms =
        {
            "春分", "清明", "谷雨", "立夏", "小满", "芒种", "夏至", "小暑", "大暑", "立秋", "处暑", "白露",
            "秋分", "寒露", "霜降", "立冬", "小雪", "大雪", "冬至", "小寒", "大寒", "立春", "雨水", "惊蛰"
        };

        private const double ChinaUtcOffset = 8;

        public ChineseCalendar(DateTime date)
        {
            date = date.Date;
            if (date < Lunisolar.MinSupportedDateTime || date > Lunisolar.MaxSupportedDateTime) return;
            var year = Lunisolar.GetYear(date);
            var month = Lunisolar.GetMonth(date);
            var leapMonth = Lunisolar.GetLeapMonth(year);
            Date = date;
            ChineseDay = Lunisolar.GetDayOfMonth(date);
            IsLeapMonth = leapMonth > 0 && month == leapMonth;
            ChineseMonth = leapMonth > 0 && month >= leapMonth ? month - 1 : month;
            IsLastDayOfYear = month == Lunisolar.GetMonthsInYear(year) && ChineseDay == Lunisolar.GetDaysInMonth(year, month);
        }

        /// <summary>
        /// The solar date; empty when the lunar calendar does not reach it.
        /// </summary>
        public DateTime Date { get; }

        public int ChineseMonth { get; }

        public int ChineseDay { get; }

        public bool IsLeapMonth { get; }

        private bool IsLastDayOfYear { get; }

        public string ChineseMonthString =>
            Date == default ? string.Empty : (IsLeapMonth ? "闰" : string.Empty) + MonthNames[ChineseMonth - 1];

        public string ChineseDayString
        {
            get
            {
                if (Date == default) return string.Empty;
                if (ChineseDay == 10) return "初十";
                if (ChineseDay == 20) return "二十";
                if (ChineseDay == 30) return "三十";
                return DayTens[ChineseDay / 10] + Digits[ChineseDay % 10];
            }
        }

        /// <summary>
        /// The festival of the lunar calendar on this day.
        /// </summary>
        public string ChineseCalendarHoliday
        {
            get
            {
                if (Date == default) return string.Empty;
                if (IsLastDayOfYear) return "除夕";
                if (IsLeapMonth) return string.Empty;
                switch (ChineseMonth * 100 + ChineseDay)
                {
                    case 101: return "春节";
                    case 115: return "元宵节";
                    case 202: return "龙抬头";
                    case 505: return "端午节";
                    case 707: return "七夕";
                    case 715: return "中元节";
                    case 815: return "中秋节";
                    case 909: return "重阳节";
                    case 1208: return "腊八节";
                    case 1223: return "小年";
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// The festival on a fixed day of the solar year.
        /// </summary>
        public string DateHoliday
        {
            get
            {
                if (Date == default) return string.Empty;
                switch (Date.Month * 100 + Date.Day)
                {
                    case 101: return "元旦";
                    case 214: return "情人节";
                    case 308: return "妇女节";
                    case 312: return "植树节";
                    case 401: return "愚人节";
                    case 501: return "劳动节";
                    case 504: return "青年节";
                    case 601: return "儿童节";
                    case 701: return "建党节";
                    case 801: return "建军节";
                    case 910: return "教师节";
                    case 1001: return "国庆节";
                    case 1224: return "平安夜";
                    case 1225: return "圣诞节";
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// The festival on the n-th weekday of a month.
        /// </summary>
        public string WeekDayHoliday
        {
            get
            {
                if (Date == default) return string.Empty;
                var nth = (Date.Day - 1) / 7 + 1;
                if (Date.Month == 5 && nth == 2 && Date.DayOfWeek == DayOfWeek.Sunday) return "母亲节";
                if (Date.Month == 6 && nth == 3 && Date.DayOfWeek == DayOfWeek.Sunday) return "父亲节";
                if (Date.Month == 11 && nth == 4 && Date.DayOfWeek == DayOfWeek.Thursday) return "感恩节";
                return string.Empty;
            }
        }

        /// <summary>
        /// The solar term that starts on this day (China time).
        /// </summary>
        public string ChineseTwentyFourDay
        {
            get
            {
                if (Date == default) return string.Empty;
                var term = SolarTermOf(Date, ChinaUtcOffset);
                return term < 0 ? string.Empty : SolarTerms[term];
            }
        }

        /// <summary>
        /// The index (longitude / 15, 0 for the spring equinox) of the solar term that starts on the
        /// day, in the time zone of the offset; -1 when none does.
        /// </summary>
        public static int SolarTermOf(DateTime date, double utcOffsetHours)
        {
            var start = date.Date.AddHours(-utcOffsetHours);
            var from = (int)Math.Floor(SunLongitude(start) / 15);
            var to = (int)Math.Floor(SunLongitude(start.AddDays(1)) / 15);
            return from == to ? -1 : to;
        }

        /// <summary>
        /// The sun's apparent longitude in degrees at a UTC time, by the low-precision formulas of
        /// the sun's mean longitude and equation of centre (good to about 0.01 degree).
        /// </summary>
        private static double SunLongitude(DateTime utc)
        {
            var t = ((utc - new DateTime(2000, 1, 1, 12, 0, 0)).TotalDays) / 36525;
            var l0 = 280.46646 + 36000.76983 * t + 0.0003032 * t * t;
            var m = ToRadians(357.52911 + 35999.05029 * t - 0.0001537 * t * t);
            var c = (1.914602 - 0.004817 * t - 0.000014 * t * t) * Math.Sin(m)
                    + (0.019993 - 0.000101 * t) * Math.Sin(2 * m) + 0.000289 * Math.Sin(3 * m);
            var omega = ToRadians(125.04 - 1934.136 * t);
            var longitude = l0 + c - 0.00569 - 0.00478 * Math.Sin(omega);
            longitude %= 360;
            return longitude < 0 ? longitude + 360 : longitude;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
