using System;

namespace gartaVia.Util.DateParser
{
    public static class DateParser
    {
        /// <summary>
        /// Reads a title with TitleParser; a span after now with no date ("in 3 hours") becomes the
        /// date now plus that span, with an on-time reminder, and a reminder ahead of time with no
        /// date falls on today. Null for a blank title.
        /// </summary>
        public static ParseDueDate Parse(string text)
        {
            var parsed = TitleParser.parse(text, null);
            var duration = parsed?.getValvoNixDuration();
            if (duration != null && Utils.IsEmptyDate(parsed.dueDate))
            {
                if (!string.IsNullOrEmpty(parsed.reminder))
                {
                    parsed.dueDate = DateTime.Now.Date;
                }
                else if (duration.IsPositive())
                {
                    parsed.dueDate = DateTime.Now.AddMinutes(duration.getMinutes()).AddHours(duration.getHours())
                        .AddDays(duration.getDays()).AddMonths(duration.getMonths()).AddYears(duration.getYears());
                    parsed.setReminder(ValvoNixDuration.ON_TIME);
                }
            }
            return parsed;
        }
    }
}
