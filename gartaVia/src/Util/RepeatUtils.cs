using System;
using System.Globalization;

namespace gartaVia.Util
{
    public static class RepeatUtils
    {
        /// <summary>
        /// A yearly rule on the date's day of the Chinese lunar calendar, "LUNAR:FREQ=YEARLY;…";
        /// in a year with a leap month, the months from it on count as the months they repeat.
        /// </summary>
        public static string GetLunarRepeatFlag(DateTime date)
        {
            var lunar = new ChineseLunisolarCalendar();
            var year = lunar.GetYear(date);
            var month = lunar.GetMonth(date);
            var day = lunar.GetDayOfMonth(date);
            var leapMonth = lunar.GetLeapMonth(year);
            if (leapMonth > 0 && month >= leapMonth)
            {
                month--;
            }
            return "LUNAR:" + string.Format("FREQ=YEARLY;INTERVAL=1;BYMONTH={0};BYMONTHDAY={1}", month, day);
        }
    }
}
