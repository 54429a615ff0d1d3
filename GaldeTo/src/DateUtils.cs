/*
 * Small calendar helpers: a Saturday/Sunday check and an integer of the form year·10000 +
 * month·100 + day, which sorts in date order.
 */
using System;

namespace GaldeTo
{
    public class DateUtils
    {
        public static bool IsWeekends(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Sunday || date.DayOfWeek == DayOfWeek.Saturday;
        }

        public static int GetDateNum(DateTime date)
        {
            return date.Year * 10000 + date.Month * 100 + date.Day;
        }
    }
}
