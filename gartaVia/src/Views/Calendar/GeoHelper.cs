using System;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The geometry of the calendar: the week view's columns right of its 62 px time line, a day
    /// 2112 px high (88 px an hour) in steps of 15 minutes, and the month grid's six weeks.
    /// </summary>
    public static class GeoHelper
    {
        public const double TimeLineWidth = 62;
        public const double DayHeight = 2112;
        public const int MinuteStep = 15;
        public const int MonthDays = 42;

        public static double GetWeekColumnWidth(double totalWidth, int days)
        {
            return Math.Max(0, totalWidth - TimeLineWidth) / days;
        }

        /// <summary>
        /// The left edge of the day column under x.
        /// </summary>
        public static double CalHorizontalOffset(double x, double columnWidth)
        {
            if (columnWidth <= 0) return TimeLineWidth;
            var column = Math.Min(6, Math.Max(0, Math.Floor((x - TimeLineWidth) / columnWidth)));
            return TimeLineWidth + column * columnWidth;
        }

        /// <summary>
        /// The day of the column whose left edge is at offset (as CalHorizontalOffset gives it, less
        /// the 2 px the sections take off); null left or right of the seven days.
        /// </summary>
        public static DateTime? TranslateDate(double offset, DateTime startDate, double columnWidth)
        {
            if (columnWidth <= 0) return null;
            var column = (int)Math.Round((offset + 2 - TimeLineWidth) / columnWidth);
            if (column < 0 || column > 6) return null;
            return startDate.Date.AddDays(column);
        }

        /// <summary>
        /// The minute of the day at y px down the day, to the 15 minutes before it, within the day.
        /// </summary>
        public static int TranslateMinute(double y)
        {
            var minute = (int)Math.Floor(y / DayHeight * 1440 / MinuteStep) * MinuteStep;
            return Math.Min(1440 - MinuteStep, Math.Max(0, minute));
        }

        public static double MinuteToY(double minutes)
        {
            return minutes / 1440 * DayHeight;
        }

        /// <summary>
        /// The first day of the month grid that shows the month of date: the week's first day (the
        /// Sunday moved by weekFromDiff days) on or before the 1st.
        /// </summary>
        public static DateTime GetMonthStartDate(DateTime date, int weekFromDiff)
        {
            var first = new DateTime(date.Year, date.Month, 1);
            var daysBack = (((int)first.DayOfWeek - weekFromDiff) % 7 + 7) % 7;
            return first.AddDays(-daysBack);
        }
    }
}
