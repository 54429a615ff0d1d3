using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Dal
{
    /// <summary>
    /// The later occurrences of repeating tasks that the calendar draws beside the tasks themselves.
    /// </summary>
    public partial class TaskDao
    {
        /// <summary>
        /// The occurrences are stepped through from the task's own date, so an old daily task takes
        /// one step a day up to the range; this ends the walk in any case.
        /// </summary>
        private const int MaxOccurrences = 100000;

        public static List<CalendarDisplayModel> GetDerivativeTasks(DateTime startDate, DateTime endDate, RepeatTaskModel task)
        {
            return GetDerivativeTasks(startDate, endDate, new List<RepeatTaskModel> { task }, HolidayManager.GetCacheHolidays(startDate, endDate));
        }

        /// <summary>
        /// Every occurrence after a task's own start that meets [startDate, endDate), keeping the
        /// task's time of day and length, no more than the rule's COUNT. A rule with TT_SKIP leaves out
        /// the occurrences on Chinese public holidays (HOLIDAY) and on Saturdays and Sundays (WEEKEND).
        /// </summary>
        public static List<CalendarDisplayModel> GetDerivativeTasks(DateTime startDate, DateTime endDate,
            List<RepeatTaskModel> tasks, List<HolidayModel> holidays)
        {
            var result = new List<CalendarDisplayModel>();
            foreach (var task in tasks ?? new List<RepeatTaskModel>())
            {
                if (!task.StartDate.HasValue || string.IsNullOrEmpty(task.RepeatFlag)) continue;
                var parts = task.RepeatFlag.Split(';');
                // COUNT counts the task's own date too.
                var count = int.TryParse(parts.FirstOrDefault(p => p.StartsWith("COUNT="))?.Substring(6), out var c)
                    ? c - 1
                    : MaxOccurrences;
                var length = task.DueDate - task.StartDate;
                var date = task.StartDate.Value;
                for (var i = 0; i < Math.Min(count, MaxOccurrences); i++)
                {
                    var next = Utils.RRule2NextDateTime(task.RepeatFlag, date);
                    if (next <= date || next >= endDate) break;
                    date = next;
                    if (IsSkipped(parts, date, holidays)) continue;
                    var dueDate = date + length;
                    if (dueDate.HasValue ? dueDate.Value <= startDate : date < startDate) continue;
                    result.Add(new CalendarDisplayModel
                    {
                        id = task.TaskId,
                        taskId = task.TaskId,
                        type = 0,
                        title = task.Title,
                        startDate = date,
                        dueDate = dueDate,
                        isAllDay = task.IsAllDay,
                        color = task.Color,
                        repeatFlag = task.RepeatFlag,
                        repeatFrom = task.RepeatFrom,
                        derivative = true
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The most dates that GetNextDate steps past; a rule that skips more, such as a weekly rule on
        /// Saturday that skips weekends, has no next date.
        /// </summary>
        private const int MaxSkippedDates = 366;

        /// <summary>
        /// The repeat's next date after the date, as the calendar shows it: past the days that TT_SKIP
        /// leaves out. It is where a completed task moves to; none (DateTime.MinValue) ends the repeat.
        /// </summary>
        public static DateTime GetNextDate(string repeatFlag, DateTime? date)
        {
            var next = Utils.RRule2NextDateTime(repeatFlag, date);
            for (var skipped = 0; !Utils.IsEmptyDate(next) && IsSkipped(repeatFlag.Split(';'), next, HolidayManager.GetCacheHolidays(next, next)); skipped++)
            {
                next = skipped < MaxSkippedDates ? Utils.RRule2NextDateTime(repeatFlag, next) : DateTime.MinValue;
            }
            return next;
        }

        /// <summary>
        /// Whether the rule's TT_SKIP leaves the date out: HOLIDAY a Chinese public holiday, WEEKEND a
        /// Saturday or Sunday.
        /// </summary>
        private static bool IsSkipped(string[] parts, DateTime date, List<HolidayModel> holidays)
        {
            var skip = parts.FirstOrDefault(p => p.StartsWith("TT_SKIP=")) ?? string.Empty;
            return skip.Contains("HOLIDAY") && holidays?.Any(h => h.region == HolidayRegion.cn && h.date.Date == date.Date) == true
                   || skip.Contains("WEEKEND") && (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday);
        }
    }
}
