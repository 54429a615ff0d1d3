/*
 * Turns a free-text task title into a due date, a repeat rule and a reminder offset by running
 * English and Chinese regular-expression recognizers over it. The public parse overloads remove
 * caller-listed phrases. The private parse removes long digit runs, tries the language that
 * Utils.IsChinese suggests first, and tries the other only if the first finds nothing. Every
 * recognizer writes into the static parserDueDate and anchors dates on the static mDefaultDate;
 * both are reset at the start of each private parse, so every helper depends on that call having
 * run first. Within each language, several matchers each return a candidate with its start
 * position; the earliest supplies the date, and a separately matched time of day is merged onto
 * it. Repeat rules are stored as "RRULE:" followed by the string form of an Ical.Net
 * RecurrencePattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Chronic;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;
using gartaVia.Views;
using FrequencyType = Ical.Net.FrequencyType;

namespace gartaVia.Util.DateParser
{
    public class TitleParser
    {
        /// <summary>
        /// Result of the current parse. It is replaced with a fresh instance at the start of each
        /// private parse and filled in directly by every recognizer below, which is why those
        /// helpers report only a bool or a candidate rather than the full result.
        /// </summary>
        private static ParseDueDate parserDueDate;

        /// <summary>
        /// Anchor day for the current parse. Whenever Utils.IsEmptyDate reports it as set,
        /// setCalendarToDefaultTime uses its day instead of the day it is given, so most matchers
        /// build their dates on it rather than on today.
        /// </summary>
        private static DateTime mDefaultDate;

        /// <summary>
        /// Any exception from recognition is caught and turned into an empty ParseDueDate. One
        /// example is a DateTime built from an impossible day such as "Feb. 30", which the month
        /// pattern lets through. default(DateTime) is passed as the anchor date.
        /// </summary>
        public static ParseDueDate parse(string text, List<string> notNeedRecognizeStrings)
        {
            try
            {
                return parse(text, notNeedRecognizeStrings, default(DateTime));
            }
            catch (Exception)
            {
                return new ParseDueDate();
            }
        }

        /// <summary>
        /// Removes each string in notNeedRecognizeStrings from text before recognition, so those
        /// phrases can never be read as dates. Unlike the two-argument overload, this one lets
        /// exceptions escape. It returns null rather than an empty result when only whitespace is
        /// left. For example, "Call 5pm team tomorrow" with ["Call 5pm team"] leaves " tomorrow",
        /// so no time is seen.
        /// </summary>
        public static ParseDueDate parse(string text, List<string> notNeedRecognizeStrings, DateTime defaultDate)
        {
            var handleString = text;

            if (notNeedRecognizeStrings != null && notNeedRecognizeStrings.Count != 0)
            {
                // Replacements run in list order on the running result, and each removes every
                // occurrence. With ["buy milk", "milk"] the whole phrase goes. With ["milk", "buy
                // milk"] the first removal leaves "buy ", and the second finds nothing.
                handleString = notNeedRecognizeStrings.Aggregate(handleString, (current, s) => current.Replace(s, ""));
            }

            return !string.IsNullOrWhiteSpace(handleString) ? parse(handleString, defaultDate) : null;
        }

        /// <summary>
        /// Runs one full recognition pass. It resets the shared state, chooses which language to
        /// try first, and records in lang the recognizer that succeeded. lang is left untouched
        /// when neither succeeds.
        /// </summary>
        private static ParseDueDate parse(string content, DateTime defaultDate)
        {
            // Only the CR-LF pair is removed, and a lone "\n" stays. The removal joins the
            // surrounding text, so "Fri\r\n3pm" becomes "Fri3pm" before any pattern sees it.
            content = content.Replace("\r\n", "");
            // Must be set before any matcher runs, because setCalendarToDefaultTime reads this
            // field rather than taking the anchor as a parameter.
            mDefaultDate = defaultDate;


            var handleString = content;
            // delete useless number
            handleString = deleteNumber(handleString);
            parserDueDate = new ParseDueDate();

            // Chinese text is tried with the Chinese recognizer first and English text with the
            // English one first. The fallback runs on the same parserDueDate, so whatever the
            // failed first pass already wrote stays unless the second pass overwrites it. For
            // example, chineseDateRecognition calls setDueDate even when it returns false.
            if (Utils.IsChinese(content))
            { // parse Chinese English ignore case
                var contentFlag = chineseDateRecognition(handleString, defaultDate);
                if (!contentFlag)
                {
                    contentFlag = englishDateRecognition(handleString, defaultDate) || contentFlag;
                    if (contentFlag)
                    {
                        parserDueDate.lang = "EN";
                    }
                }
                else
                {
                    parserDueDate.lang = "CN";
                }
            }
            else
            { // parse English Chinese ignore case
                var contentFlag = englishDateRecognition(handleString, defaultDate);
                if (!contentFlag)
                {
                    contentFlag = chineseDateRecognition(handleString, defaultDate) || contentFlag;
                    if (contentFlag)
                    {
                        parserDueDate.lang = "CN";
                    }
                }
                else
                {
                    parserDueDate.lang = "EN";
                }
            }
            return parserDueDate;
        }

        /// <summary>
        /// Example: "ticket 1234567 at 5pm" becomes "ticket  at 5pm". A four-digit year such as
        /// "2024" is kept, because it is too short to match.
        /// </summary>
        private static string deleteNumber(string content)
        {
            var deleteNumberPattern = new Regex("[0-9]{5,}");
            return deleteStringByPattern(content, deleteNumberPattern);
        }

        /// <summary>
        /// Removes the text of every match of regex, and of each of its capture groups, from
        /// content. Matches are found on the original content, but each removal is a global Replace
        /// on the running copy, so identical text elsewhere in the string disappears too.
        /// </summary>
        private static string deleteStringByPattern(string content, Regex regex)
        {
            var newContent = content;
            var deleteStringMatch = regex.Match(content);
            while (deleteStringMatch.Success)
            {
                // Group 0 is the whole match. The digit pattern passed in by deleteNumber has no
                // other groups.
                foreach (var matchStr in deleteStringMatch.Groups)
                {
                    newContent = newContent.Replace(matchStr.ToString(), "");
                }
                deleteStringMatch = deleteStringMatch.NextMatch();
            }
            return newContent;
        }

        /// <summary>
        /// Both helpers always run, because each call sits to the left of its ||. dayHelper
        /// therefore runs after repeatHelper and may replace the due date that repeatHelper set.
        /// The returned flag is true if either recognized something.
        /// </summary>
        private static bool englishDateRecognition(string content, DateTime defaultDate)
        {

            var resultFlag = false;
            resultFlag = repeatHelper(content) || resultFlag;
            resultFlag = dayHelper(content, defaultDate) || resultFlag;
            return resultFlag;
        }

        /// <summary>
        /// Recognizes English repetition phrases in three stages: the "every/each …" patterns
        /// first, then single adverbs such as "daily", then a bare "weekend" that gives a one-off
        /// date. The first success stores its rule, the first due date and the recognized text, and
        /// returns true at once.
        /// </summary>
        private static bool repeatHelper(string content)
        {
            // handle every
            var handleString = content;
            // Keys are tried as the dictionary enumerates them, and the first match wins. Overlaps
            // therefore depend on that order: "every monday night" matches both the nights pattern
            // (Daily) and the weekday pattern (Weekly). Up to six word characters may sit between
            // "every" and the unit, and findInterval reads the count from there.
            var repeatPatternMap = new Dictionary<string, FrequencyType>();
            repeatPatternMap.Add(@"(?i)\b(every|each) ?\w{0,6} days?\b", FrequencyType.Daily);
            repeatPatternMap.Add(@"(?i)\b(every|each) ?\w{0,6} ?nights?\b", FrequencyType.Daily);
            repeatPatternMap.Add(@"(?i)\b(every|each) ?\w{0,6} ?mornings?\b", FrequencyType.Daily);
            repeatPatternMap.Add(@"(?i)\b(every|each) ?\w{0,6} ?evenings?\b", FrequencyType.Daily);
            repeatPatternMap.Add(@"(?i)\b(every|each) ?\w{0,6} ?afternoons?\b", FrequencyType.Daily);
            repeatPatternMap.Add(@"(?i)\b(every|each) \w{0,6} ?weeks?\b", FrequencyType.Weekly);
            repeatPatternMap.Add(@"(?i)\b(every|each) \w{0,6} ?weekend(s)?\b", FrequencyType.Weekly);
            repeatPatternMap.Add(@"(?i)\b(every|each) \w{0,6} ?weekday(s)?\b", FrequencyType.Weekly);
            repeatPatternMap.Add(@"(?i)\b(every|each) \w{0,6} ?(mon|tues|tue|wednes|wed|thurs|thu|fri|satur|sat|sun)(day)?(s)?\b", FrequencyType.Weekly);
            // Capture groups used below: group 1 is a day number and group 3 is "last". "15th day
            // of each month" gives group 1 "15", and "last day of every month" gives group 3
            // "last". Without "day of" right before "every", the digits are not captured, and the
            // start stays on the anchor day.
            repeatPatternMap.Add(@"(?i)\b(\d{1,2})?(st|nd|rd|th|)?(last)? ?(day of)? ?(every|each) \w{0,6} ?months?\b", FrequencyType.Monthly);
            repeatPatternMap.Add(@"(?i)\b(every|each) \w{0,6} ?years?\b", FrequencyType.Yearly);

            var shortRepeatPatternMap = new Dictionary<string, FrequencyType>();
            shortRepeatPatternMap.Add(@"(?i)\bdaily\b", FrequencyType.Daily);
            shortRepeatPatternMap.Add(@"(?i)\beveryday\b", FrequencyType.Daily);
            shortRepeatPatternMap.Add(@"(?i)\bweekly\b", FrequencyType.Weekly);
            shortRepeatPatternMap.Add(@"(?i)\bmonthly\b", FrequencyType.Monthly);
            shortRepeatPatternMap.Add(@"(?i)\byearly\b", FrequencyType.Yearly);

            foreach (var pattern in repeatPatternMap.Keys)
            {
                var repeatPattern = new Regex(pattern);
                var repeatMatcher = repeatPattern.Match(handleString);
                if (repeatMatcher.Success)
                {
                    // The start date is midnight of the anchor day: mDefaultDate if set, otherwise
                    // today. The branches below move it to the first day that fits the rule.
                    var cal = DateTime.Now.Date;
                    cal = setCalendarToDefaultTime(cal);
                    var frequencyType = repeatPatternMap[pattern];
                    // The interval comes from findInterval over the whole title, e.g. 2 for "every
                    // other week" or 3 for "every 3 days".
                    var recurrencePattern = new RecurrencePattern { Frequency = frequencyType, Interval = findInterval(handleString) };
                    // These substring checks are case-sensitive and look at the whole title, not
                    // just the match. Any matched pattern plus a lowercase "weekday" therefore
                    // yields a Monday–Friday rule, with the start moved off a weekend: a Saturday
                    // anchor becomes the following Monday.
                    if (handleString.Length != 0 && handleString.Contains("weekday"))
                    {
                        var weekDayList = new List<IWeekDay>();
                        recurrencePattern.FirstDayOfWeek = DayOfWeek.Monday;
                        weekDayList.Add(new WeekDay(DayOfWeek.Monday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Tuesday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Wednesday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Thursday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Friday));
                        recurrencePattern.ByDay = weekDayList;
                        while (DayOfWeek.Saturday == cal.DayOfWeek || DayOfWeek.Sunday == cal.DayOfWeek)
                        {
                            cal = cal.AddDays(1);
                        }
                    }
                    else if (handleString.Length != 0 && handleString.Contains("weekend"))
                    {
                        recurrencePattern.FirstDayOfWeek = DayOfWeek.Monday;
                        var weekDayList = new List<IWeekDay>();
                        weekDayList.Add(new WeekDay(DayOfWeek.Saturday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Sunday));
                        recurrencePattern.ByDay = weekDayList;
                        while (DayOfWeek.Saturday != cal.DayOfWeek && DayOfWeek.Sunday != cal.DayOfWeek)
                        {
                            cal = cal.AddDays(1);
                        }
                    }
                    if (frequencyType == FrequencyType.Monthly)
                    { // match xx st or xx last day of every month
                        // "last" takes precedence over a number. ByMonthDay −1 is the iCalendar
                        // way to name a month's last day. The start walks from the 28th one day at
                        // a time until the month changes, then steps back once: in a non-leap
                        // February, 28 → March 1 → February 28. This uses DateTime.Now, not the
                        // anchor day.
                        if (!string.IsNullOrWhiteSpace(repeatMatcher.Groups[3].Value))
                        {
                            recurrencePattern.ByMonthDay = new List<int>(new[] { -1 });
                            cal = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 28);
                            var currentMonth = DateTime.Now.Month;
                            do
                            {
                                cal = cal.AddDays(1);
                            } while (cal.Month == currentMonth);
                            cal = cal.AddDays(-1);
                        }
                        else if (!string.IsNullOrWhiteSpace(repeatMatcher.Groups[1].Value))
                        {
                            // Example: on January 20, "15th day of every month" builds January 15,
                            // which has passed, so it becomes February 15. On April 5, a 31 is
                            // moved by DayOfMonthOrNext to May 31. On January 31, a 30 gives
                            // January 30, which has passed; AddMonths(1) clamps it to the last day
                            // of February.
                            var monthDay = translateNum(repeatMatcher.Groups[1].Value);
                            recurrencePattern.ByMonthDay = new List<int>(new[] { monthDay });
                            cal = DayOfMonthOrNext(DateTime.Now, monthDay);
                            if (cal < DateTime.Now.Date)
                            { // if cal is before today, repeat start adding next month
                                cal = cal.AddMonths(1);
                            }
                        }
                    }
                    // The rule is stored as "RRULE:" plus the pattern's string form. The matched
                    // groups are recorded as recognized text, so chineseDateRecognition removes
                    // them from its input if it runs afterwards.
                    parserDueDate.repeatFlag = "RRULE:" + recurrencePattern;
                    parserDueDate.addRecognizeString(repeatMatcher.Groups);
                    parserDueDate.setDueDate(cal);
                    return true;
                }
            }

            // no scene like ": every xx"
            foreach (var pattern in shortRepeatPatternMap.Keys)
            {
                var repeatPattern = new Regex(pattern);
                var repeatMatcher = repeatPattern.Match(handleString);
                if (repeatMatcher.Success)
                {
                    var frequencyType = shortRepeatPatternMap[pattern];
                    var recurrencePattern = new RecurrencePattern { Frequency = frequencyType, Interval = 1 };
                    parserDueDate.repeatFlag = "RRULE:" + recurrencePattern;
                    var cal = DateTime.Now.Date;
                    cal = setCalendarToDefaultTime(cal);
                    parserDueDate.setDueDate(cal);
                    parserDueDate.addRecognizeString(repeatMatcher.Groups);
                    return true;
                }
            }
            // Last resort when no repeat phrase matched. A lowercase "weekend" without "every"
            // sets a one-off date on the next Saturday or Sunday, with no repeat rule. It fires
            // only while parserDueDate still has no due date.
            if (Utils.IsEmptyDate(parserDueDate.dueDate) && !string.IsNullOrWhiteSpace(content) && content.Contains("weekend"))
            {
                var cal = DateTime.Now.Date;
                cal = setCalendarToDefaultTime(cal);

                while (DayOfWeek.Saturday != cal.DayOfWeek && DayOfWeek.Sunday != cal.DayOfWeek)
                {
                    cal = cal.AddDays(1);
                }
                parserDueDate.setDueDate(cal);
                parserDueDate.addRecognizeString("weekend");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds an English "remind … before" phrase and stores its length as the reminder offset.
        /// It returns the matched text so dayHelper can remove it before looking for dates.
        /// Numerizer.numerize first rewrites the text, and if that throws, the raw text is used;
        /// the returned text comes from the rewritten string.
        /// </summary>
        private static string matchEnAdvanceTime(string matchStr)
        {
            var handleString = matchStr;
            try
            {
                handleString = Numerizer.numerize(handleString);
            }
            catch (Exception)
            {
                handleString = matchStr;
            }
            // Group 2 is an optional word such as "me", group 3 the amount, group 4 the unit and
            // group 5 the "before" word. "remind me 10 minutes before" → getDuration("10",
            // "minutes") → a 10-minute offset. "remind me half an hour early" → 30 minutes through
            // isHalf.
            var enAdvanceTimePattern = @"(?i)(remind|reminds)\s+(\S+ )?(\d{1,2}|half a|half an|a|an)\s+(minutes|minute|mins|min|hours|hour|h|days|day|weeks|week)\s+(early|earlier|before|in advance)";
            var enAdvanceTimePattern1 = @"(?i)(remind|reminds)\s+(\S+ ){1,2}(early|earlier)";
            var pattern = new Regex(enAdvanceTimePattern);
            var matcher = pattern.Match(handleString);
            if (matcher.Success)
            {
                var duration = getDuration(matcher.Groups[3].Value, matcher.Groups[4].Value);
                if (duration != null)
                {
                    parserDueDate.setValvoNixDuration(duration);
                }
                return matcher.Groups[0].Value;
            }
            // Fallback for phrases with no amount, such as "remind me earlier": the offset is a
            // fixed 5 minutes.
            pattern = new Regex(enAdvanceTimePattern1);
            matcher = pattern.Match(handleString);
            if (matcher.Success)
            {
                var duration = new ValvoNixDuration(0, 0, 0, 0, 0, 5, 0);
                parserDueDate.setValvoNixDuration(duration);
                return matcher.Groups[0].Value;
            }
            return null;
        }

        /// <summary>
        /// Finds a relative English offset ("in 3 hours", "after a week", "2 days later") and
        /// returns it as a positive duration with its position instead of a date. dayHelper turns
        /// it into the reminder duration when it starts earliest. "in 14 days" gives 2 weeks,
        /// because getDuration turns multiples of 7 days into weeks. Returns null when getDuration
        /// does not map the unit word.
        /// </summary>
        private static RecognizeDate matchEnAfterTime(string matchStr)
        {
            var enAfterTimePattern = @"(?i)(in|after)\s+(\d{1,3}|a|an)\s+(minutes|minute|mins|min|hours|hour|hrs|h|days|day|d|weeks|week|wk|months|month|years|year|yrs|yr)";
            var afterMatch = new Regex(enAfterTimePattern).Match(matchStr);
            if (afterMatch.Success)
            {
                var duration = getDuration(afterMatch.Groups[2].Value, afterMatch.Groups[3].Value, true);
                if (duration != null)
                {
                    return new RecognizeDate(afterMatch.Groups[0].Value, afterMatch.Index, duration);
                }
            }
            var enAfterTimePattern1 = @"(?i)(\d{1,3}|a|an)\s+(minutes|minute|mins|min|hours|hour|hrs|h|days|day|d|weeks|week|wk|months|month|years|year|yrs|yr)\s+later";
            afterMatch = new Regex(enAfterTimePattern1).Match(matchStr);
            if (afterMatch.Success)
            {
                var duration = getDuration(afterMatch.Groups[1].Value, afterMatch.Groups[2].Value, true);
                if (duration != null)
                {
                    return new RecognizeDate(afterMatch.Groups[0].Value, afterMatch.Index, duration);
                }
            }
            return null;
        }

       /// <summary>
       /// Finds an English weekday name, with or without a next/last/this prefix. The date is first
       /// placed in the current Sunday-to-Saturday week and then shifted according to the prefix.
       /// </summary>
       private static RecognizeDate matchEnWeekDay(string inputText)
        {
            var englishWeekdays = new[] {@"(?i)(|next |last |this )sun(day(\)|\b)|(\)|\.|(\b)))(\s)*",
                @"(?i)(|next |last |this )mon(day(\)|\b)|(\)|\.|(\b)))(\s)*",
                @"(?i)(|next |last |this )tue(sday(\)|\b)|(\)|\.|(\b)))(\s)*",
                @"(?i)(|next |last |this )wed(nesday(\)|\b)|(\)|\.|(\b)))(\s)*",
                @"(?i)(|next |last |this )thu(rsday(\)|\b)|(\)|\.|(\b)))(\s)*",
                @"(?i)(|next |last |this )fri(day(\)|\b)|(\)|\.|(\b)))(\s)*",
                @"(?i)(|next |last |this )sat(urday(\)|\b)|(\)|\.|(\b)))(\s)*"};
            RecognizeDate recognizeDate = null;
            // Patterns are tried Sunday through Saturday, so the array index equals the DayOfWeek
            // value. The first weekday in that order wins, not the one earliest in the text:
            // "monday or sunday" gives Sunday.
            for (var i = 0; i < englishWeekdays.Length; i++)
            {
                var pattern = englishWeekdays[i];
                var weekDayMatcher = new Regex(pattern).Match(inputText);
                if (weekDayMatcher.Success)
                {
                    // get cal
                    var cal = DateTime.Now.Date;
                    cal = setCalendarToDefaultTime(cal);
                    var key = i;
                    // adjust day
                    // handle this week
                    while ((int)cal.DayOfWeek <= key)
                    {
                        if ((int)cal.DayOfWeek == key)
                        {
                            break;
                        }
                        cal = cal.AddDays(1);
                    }
                    // handle next week
                    while ((int)cal.DayOfWeek > key)
                    {
                        cal = cal.AddDays(-1);
                    }
                    // if matcher.groupd[1] is empty
                    // default is after today
                    if (!string.IsNullOrWhiteSpace(weekDayMatcher.Groups[1].Value))
                    {

                        if ("next ".Equals(weekDayMatcher.Groups[1].Value.ToLower()))
                        {
                            cal = cal.AddDays(7);
                        }
                        else if ("last ".Equals(weekDayMatcher.Groups[1].Value.ToLower()))
                        {
                            cal = cal.AddDays(-7);
                        }
                    }
                    else
                    {
                        if (isBeforeToday(cal))
                        {
                            cal = cal.AddDays(7);
                        }
                    }
                    recognizeDate = new RecognizeDate(weekDayMatcher.Groups[0].Value, weekDayMatcher.Index, cal);
                    break;
                }

            }
            return recognizeDate;
        }

        /// <summary>
        /// Removes one leading "(" and one trailing ")", if present.
        /// </summary>
        private static string stripParens(String s)
        {
            if (s.StartsWith("("))
            {
                s = s.Substring(1);
            }
            if (s.EndsWith(")"))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }

        /// <summary>
        /// Recognizes "yesterday", "today" and "tomorrow" (also "tom" or "tom.") at indexes 0, 1
        /// and 2. Chronic's Parser is tried first. When it returns null, the index picks an offset
        /// of −1, 0 or +1 day from today, and the first matching index wins.
        /// </summary>
        private static RecognizeDate matchEnSpecialDate(string inputText)
        {
            var englishDatePattern = new[] {@"(?i)(\(|\b)yesterday(\)|\b)(\s)*",
                @"(?i)(\(|\b)today(\)|\b)(\s)*",
                @"(?i)(\(|\b)tom(orrow(\)|\b)|(\)|\.|(\b)))(\s)*"};


            RecognizeDate recognizeDate = null;
            DateTime cal;
            for (var i = 0; i < englishDatePattern.Length; i++)
            {
                var match = new Regex(englishDatePattern[i]).Match(inputText);
                if (match.Success)
                {
                    var chronic = stripParens(match.Groups[0].Value); // remove parentheses that Chronic cannot handle
                    var calSpan = new Parser().Parse(chronic);
                    if (calSpan == null)
                    {
                        cal = DateTime.Now.Date;
                        if (i == 0)
                        {
                            cal = cal.AddDays(-1);
                        }
                        else if (i == 1)
                        {
                            // today
                        }
                        else if (i == 2)
                        {
                            cal = cal.AddDays(1);
                        }
                    }
                    else
                    {
                        cal = (DateTime)calSpan.Start;
                    }
                    // The date is cut to midnight. When mDefaultDate is set, this also replaces
                    // the recognized day with the anchor day, because setCalendarToDefaultTime
                    // ignores its argument in that case.
                    cal = setCalendarToDefaultTime(cal);
                    recognizeDate = new RecognizeDate(match.Groups[0].Value, match.Index, cal);
                    break;
                }
            }
            return recognizeDate;
        }

        /// <summary>
        /// Recognizes an English month name with an optional day and year. A short form needs its
        /// trailing dot ("Jan. 5", "Sept. 5"); full names work without one, and so does "may".
        /// Group 5 holds the day, and group 6 holds the year with its leading space.
        /// </summary>
        private static RecognizeDate matchEnMonth(string inputText)
        {
            var englishMonths = new[] {@"(?i)(\(|\b)(jan(\.|uary))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(feb(\.|ruary))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(mar(\.|ch))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(apr(\.|il))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(may(\.|\b))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(jun(\.|e))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(jul(\.|y))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(aug(\.|ust))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(sep(t\.|\.|tember))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(oct(\.|ober))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(nov(\.|ember))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?",
                @"(?i)(\(|\b)(dec(\.|ember))(\s(3[0-1]|[0-2]?[0-9]))?,?( (\d{4}|\d{2}))?"};

            RecognizeDate recognizeDate = null;
            foreach (var pattern in englishMonths)
            {
                var monthMatcher = new Regex(pattern).Match(inputText);
                if (monthMatcher.Success)
                {
                    // Only the month word goes to Chronic. The day it yields is always replaced
                    // below, and its year is used only when the text has none.
                    var calSpan = new Parser().Parse(monthMatcher.Groups[2].Value);
                    var cal = (DateTime)calSpan.Start;
                    var year = cal.Year;
                    var month = cal.Month;
                    var date = cal.Day;
                    // A missing day means the 1st of the month.
                    if (!string.IsNullOrWhiteSpace(monthMatcher.Groups[5].Value))
                    {
                        date = int.Parse(monthMatcher.Groups[5].Value);
                    }
                    else
                    {
                        date = 1;
                    }
                    // A year of up to three digits is taken as 2000 plus that number, so "Mar. 5,
                    // 24" gives 2024. Without a year, a date already past moves to next year: on
                    // June 10, "March 5" becomes March 5 of next year.
                    if (!string.IsNullOrWhiteSpace(monthMatcher.Groups[6].Value))
                    {
                        var y = monthMatcher.Groups[6].Value.Trim();
                        year = int.Parse(y);
                        if (y.Length <= 3)
                        {
                            // need to adjust year
                            year += 2000;
                        }
                    }
                    else
                    {
                        if (isBeforeToday(new DateTime(year, month, date)))
                        { // add year
                            year++;
                        }
                    }
                    cal = new DateTime(year, month, date);
                    recognizeDate = new RecognizeDate(monthMatcher.Groups[0].Value, monthMatcher.Index, cal);
                    break;
                }
            }
            return recognizeDate;
        }

        /// <summary>
        /// Recognizes a numeric date written month first: "3/15", "3-15-2024", "(12/1/24)". The
        /// year defaults to the anchor day's year and is not rolled forward when the date has
        /// passed. A two-digit year is prefixed with "20".
        /// </summary>
        private static RecognizeDate matchEnDate(string inputText)
        {
            var enDatePattern = @"(?i)(\(|\b)(1[0-2]|0?[1-9])(\/|-)(3[0-1]|[0-2]?[0-9])(\/|-)?(\d{4}|\d{2})?(\)|\b)(\s)*";
            RecognizeDate recognizeDate = null;
            var dateMatcher = new Regex(enDatePattern).Match(inputText);
            if (dateMatcher.Success)
            {
                var cal = DateTime.Now.Date;
                cal = setCalendarToDefaultTime(cal);
                var year = cal.Year;
                var month = cal.Month;
                var day = cal.Day;
                month = int.Parse(dateMatcher.Groups[2].Value.Trim());
                day = int.Parse(dateMatcher.Groups[4].Value);
                if (!string.IsNullOrWhiteSpace(dateMatcher.Groups[6].Value) && !dateMatcher.Groups[6].Value.Trim().Equals(""))
                {
                    var y = dateMatcher.Groups[6].Value;
                    if (dateMatcher.Groups[6].Value.Length == 2)
                    {
                        y = "20" + dateMatcher.Groups[6].Value;
                    }
                    year = int.Parse(y);
                }
                cal = new DateTime(year, month, day);
                recognizeDate = new RecognizeDate(dateMatcher.Groups[0].Value, dateMatcher.Index, cal);
            }
            return recognizeDate;
        }

        /// <summary>
        /// Finds an English clock time and returns it on the anchor day, or today, while recording
        /// the matched text and an on-time reminder. Patterns are tried in order, first match wins:
        /// "5pm" or "5:30 a.m.", a 24-hour "17:30" (ASCII or full-width colon), "5 o'clock [pm]",
        /// and "at 5". Group 2 is the hour and group 3 the minutes. Group 4 is the am/pm mark,
        /// except in the "at" pattern, where it captures the characters after the hour. Returns
        /// default(DateTime) when no time and no meal or day-part word is found.
        /// </summary>
        private static DateTime matchEnTime(string inputText)
        {
            var patternStrings = new[] {@"(?i)(\b)([01]?\d):?([0-5]\d)? ?([ap]\.?m?\.?)\b(\s)*",                @"(?i)\b(([0-2]?[0-9])[:|：]([0-5][0-9]))(\b)(\s)*", @"(?i)\b(([01]?\d)() ?o'? ?clock) ?([ap]\.?m\.?)?\b(\s)*",                @"(?i)(\bat) ([01]?\d)()($|\D($|\D))(\s)*"}; // have "at" ignore exceptional situation


            var enAmorningOrPmNightPattern = @"(?i)(\bmorning|\bmidnight)()";

            var enPnoonOrNightPattern = @"(?i)(\bafternoon|\bevening|\bnight|\btonight|\bnoon)";

            DateTime resultDate;

            resultDate = default(DateTime);

            var hasRecognize = false;

            foreach (var pattern in patternStrings)
            {
                var matcher = new Regex(pattern).Match(inputText);
                if (matcher.Success)
                {
                    hasRecognize = true;
                    parserDueDate.setReminder(ValvoNixDuration.ON_TIME);
                    var now = DateTime.Now;
                    resultDate = DateTime.Now.Date;
                    resultDate = setCalendarToDefaultTime(resultDate);

                    resultDate = resultDate.AddHours(int.Parse(matcher.Groups[2].Value));
                    var hasAdjust = false;
                    if (!string.IsNullOrWhiteSpace(matcher.Groups[3].Value) && !matcher.Groups[3].Value.Trim().Equals(""))
                    {
                        resultDate = resultDate.AddMinutes(int.Parse(matcher.Groups[3].Value));
                    }

                    // For hours up to 12, this decides the half of the day. An am/pm mark adds 0
                    // or 12 through ampmToNumber. Otherwise, morning/midnight words keep the hour,
                    // afternoon/evening/night/noon words add 12, and with no such word a time
                    // already past today gets 12 more hours. Example at 14:00, "call at 3": 03:00
                    // has passed, so it becomes 15:00.
                    if (int.Parse(matcher.Groups[2].Value) <= 12)
                    {

                        if (!string.IsNullOrWhiteSpace(matcher.Groups[4].Value) && !matcher.Groups[4].Value.Trim().Equals(""))
                        {
                            resultDate = resultDate.AddHours(ampmToNumber(matcher.Groups[4].Value));
                            hasAdjust = true;
                        }
                        else
                        {
                            var morningMatcher = new Regex(enAmorningOrPmNightPattern).Match(inputText);
                            if (morningMatcher.Success)
                            {
                                parserDueDate.addRecognizeString(morningMatcher.Groups);
                                hasAdjust = true;
                            }
                            var noonMatcher = new Regex(enPnoonOrNightPattern).Match(inputText);
                            if (noonMatcher.Success)
                            {
                                parserDueDate.addRecognizeString(noonMatcher.Groups);
                                if (resultDate.Hour <= 12)
                                {
                                    resultDate = resultDate.AddHours(12);
                                }
                                hasAdjust = true;
                            }

                            if (!hasAdjust)
                            {
                                if (isBeforeNow(resultDate) && resultDate.Hour <= 12)
                                {
                                    resultDate = resultDate.AddHours(12);
                                }
                            }
                        }
                    }
                    // Second pass. A bare hour up to 12 that is still past gets 12 more hours, and
                    // hasDayset marks this so the step below can take them back after the past
                    // check. Every other case (24-hour or marked times) moves a past time to
                    // tomorrow, and an hour of 0 gets 12 hours. Example at 18:00, "17:30": that
                    // time has passed, so it becomes 17:30 tomorrow.
                    var hasDayset = false;

                    if (int.Parse(matcher.Groups[2].Value) <= 12 && string.IsNullOrWhiteSpace(matcher.Groups[4].Value) && !hasAdjust)
                    {
                        if (isBeforeNow(resultDate))
                        {
                            resultDate = resultDate.AddHours(12); // 在前半天的时间点已过
                            hasDayset = true; // 避免重复调整时间
                        }
                    }
                    else
                    {
                        if (resultDate.Hour != 0 && resultDate < now)
                        {
                            // 12小时制的情况不用再此条件内
                            resultDate = resultDate.AddDays(1);
                        }
                        if (resultDate.Hour == 0)
                        {
                            resultDate = resultDate.AddHours(12);
                        }
                    }

                    if (isBeforeNow(resultDate))
                    {
                        resultDate = resultDate.AddDays(1);
                    }
                    if (hasDayset)
                    { // 调整回原来的时间，防止先调整外面再次调整
                        resultDate = resultDate.AddHours(-12);
                    }


                    parserDueDate.addRecognizeString(matcher.Groups);
                    break;
                }
            }
            if (!Utils.IsEmptyDate(resultDate))
            {
                parserDueDate.setReminder(ValvoNixDuration.ON_TIME);
            }


            // Runs only when no clock time matched. The first meal or day-part word found sets a
            // fixed hour on the anchor day: "lunch" → 12:00, "dinner" → 18:00. No past-time
            // adjustment is made for these.
            if (!hasRecognize)
            {
                var enSpecialHourMap = getEnSpecialHourMap();
                foreach (var pattern in enSpecialHourMap.Keys)
                {
                    var enspecialMatcher = new Regex(pattern).Match(inputText);
                    if (enspecialMatcher.Success)
                    {
                        var hour = enSpecialHourMap[pattern];
                        resultDate = DateTime.Now.Date;
                        resultDate = setCalendarToDefaultTime(resultDate);

                        resultDate = resultDate.AddHours(hour);
                        parserDueDate.setReminder(ValvoNixDuration.ON_TIME);
                        parserDueDate.addRecognizeString(enspecialMatcher.Groups);
                        break;
                    }
                }
            }
            return resultDate;
        }
        /// <summary>
        /// Hours for the word-only fallback, counted from midnight of the anchor day. Word
        /// boundaries keep "night" from matching inside "midnight".
        /// </summary>
        private static Dictionary<string, int> getEnSpecialHourMap()
        {
            return new Dictionary<string, int>
                    {
                        {@"(?i)\bbreakfast\b",8},
                        {@"(?i)\blunch\b",12},
                        {@"(?i)\bsupper\b",18},
                        {@"(?i)\bdinner\b",18},
                        {@"(?i)\bbrunch\b",10},
                        {@"(?i)\bmorning\b",8},
                        {@"(?i)\bafternoon\b",15},
                        {@"(?i)\bevening\b",19},
                        {@"(?i)\bnight\b",19},
                        {@"(?i)\bmidnight\b",0},
                        {@"(?i)\bnoon\b",12},
                    };
        }

        /// <summary>
        /// Returns the hours to add for an am/pm mark. Only "pm", "p.m" and "p", after lowercasing
        /// and trimming, give 12. Every other string, null included, gives 0.
        /// </summary>
        private static int ampmToNumber(string amPmString)
        {
            if (amPmString == null)
            {
                return 0;
            }
            var adjustFlag = amPmString.ToLower().Trim();
            if (adjustFlag.Equals("am") || adjustFlag.Equals("a.m") || adjustFlag.Equals("a"))
            {
                return 0;
            }
            if (adjustFlag.Equals("pm") || adjustFlag.Equals("p.m") || adjustFlag.Equals("p"))
            {
                return 12;
            }
            return 0;
        }

        /// <summary>
        /// Finds one English date and merges a clock time onto it. The reminder-offset phrase is
        /// removed first so its number is not read as a time. Five matchers each return a candidate
        /// with its start position, and the earliest wins. On a tie, the one checked first keeps
        /// the spot, in this order: weekday, special day, month name, numeric date, relative
        /// offset. recycleFlag records the winner as 0–4, or −1 for none.
        /// </summary>
        private static bool dayHelper(string content, DateTime defaultDate)
        {
            var cal = default(DateTime);

            var enAdvanceTime = matchEnAdvanceTime(content);
            if (!string.IsNullOrWhiteSpace(enAdvanceTime))
            {
                content = content.Replace(enAdvanceTime, "");
            }

            var enAfterTime = matchEnAfterTime(content);
            var enWeekdayRecognizeDate = matchEnWeekDay(content);
            var enSpecialDate = matchEnSpecialDate(content);
            var enMonth = matchEnMonth(content);
            var enDate = matchEnDate(content);
            var startPosition = int.MaxValue;
            var recycleFlag = -1;
            if (enWeekdayRecognizeDate != null && startPosition > enWeekdayRecognizeDate.getRecognizeStringStartPosition())
            {
                startPosition = enWeekdayRecognizeDate.getRecognizeStringStartPosition();
                recycleFlag = 0;
            }
            if (enSpecialDate != null && startPosition > enSpecialDate.getRecognizeStringStartPosition())
            {
                startPosition = enSpecialDate.getRecognizeStringStartPosition();
                recycleFlag = 1;
            }
            if (enMonth != null && startPosition > enMonth.getRecognizeStringStartPosition())
            {
                startPosition = enMonth.getRecognizeStringStartPosition();
                recycleFlag = 2;
            }
            if (enDate != null && startPosition > enDate.getRecognizeStringStartPosition())
            {
                startPosition = enDate.getRecognizeStringStartPosition();
                recycleFlag = 3;
            }
            if (enAfterTime != null && startPosition > enAfterTime.getRecognizeStringStartPosition())
            {
                startPosition = enAfterTime.getRecognizeStringStartPosition();
                recycleFlag = 4;
            }


            // Unless a relative offset won, the clock time comes from matchEnTime and lands on the
            // anchor day. If a date candidate won, that time is moved onto the candidate's date,
            // keeping hour and minute; with no candidate, the time alone is used. "meeting next
            // friday at 3pm" → the weekday wins, giving that Friday at 15:00.
            if (recycleFlag != 4)
            {
                if (Utils.IsEmptyDate(cal))
                { // Tom 7:00
                    cal = matchEnTime(content);
                }
                else
                {
                    cal = new DateTime(cal.Year, cal.Month, cal.Day, matchEnTime(content).Hour, matchEnTime(content).Minute, 0);
                    if (isBeforeNow(cal) && matchEnSpecialDate(content) == null && parserDueDate.getRepeatFlag() == null)
                    {
                        // tomorrow
                        cal = cal.AddDays(1);
                    }
                }
            }

            if (recycleFlag == 0)
            {
                parserDueDate.addRecognizeString(enWeekdayRecognizeDate.getRecogString());
                if (Utils.IsEmptyDate(cal))
                {
                    cal = enWeekdayRecognizeDate.getCal();
                }
                else
                {
                    cal = new DateTime(enWeekdayRecognizeDate.getCal().Year, enWeekdayRecognizeDate.getCal().Month, enWeekdayRecognizeDate.getCal().Day, cal.Hour, cal.Minute, 0);
                }
            }
            else if (recycleFlag == 1)
            {
                parserDueDate.addRecognizeString(enSpecialDate.getRecogString());
                if (Utils.IsEmptyDate(cal))
                {
                    cal = enSpecialDate.getCal();
                }
                else
                {
                    cal = new DateTime(enSpecialDate.getCal().Year, enSpecialDate.getCal().Month, enSpecialDate.getCal().Day, cal.Hour, cal.Minute, 0);
                }
            }
            else if (recycleFlag == 2)
            {
                parserDueDate.addRecognizeString(enMonth.getRecogString());
                if (Utils.IsEmptyDate(cal))
                {
                    cal = enMonth.getCal();
                }
                else
                {
                    cal = new DateTime(enMonth.getCal().Year, enMonth.getCal().Month, enMonth.getCal().Day, cal.Hour, cal.Minute, 0);
                }
            }
            else if (recycleFlag == 3)
            {
                parserDueDate.addRecognizeString(enDate.getRecogString());
                if (Utils.IsEmptyDate(cal))
                {
                    cal = enDate.getCal();
                }
                else
                {
                    cal = new DateTime(enDate.getCal().Year, enDate.getCal().Month, enDate.getCal().Day, cal.Hour, cal.Minute, 0);
                }
            }
            else if (recycleFlag == 4)
            {
                parserDueDate.addRecognizeString(enAfterTime.getRecogString());
                parserDueDate.setValvoNixDuration(enAfterTime.getDuration());
                return true;
            }

            copyDefaultTimeToCal(defaultDate, cal, recycleFlag);

            handleSpecialAm(cal, content);
            // A due date is stored, and true returned, only when a date or time was found.
            // Otherwise the method reports that nothing was recognized.
            if (!Utils.IsEmptyDate(cal))
            {
                parserDueDate.setDueDate(cal);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the repeat interval from the word after "every" or "each", after
        /// Numerizer.numerize has rewritten number words where it can. It looks up "one"–"twelve",
        /// "1"–"12" and "other" (which means 2). Any other word goes to int.Parse, and if that
        /// fails the interval stays 1. "every other week" → 2, "every 15 days" → 15, "every week" →
        /// 1.
        /// </summary>
        private static int findInterval(string inputText)
        {
            try
            {
                inputText = Numerizer.numerize(inputText);

            }
            catch (Exception)
            {
            }
            var intervalWithWord = new Dictionary<string, int>();
            var tempArray = new[]
            {
                "one", "two", "three", "four", "five","six", "seven", "eight", "nine", "ten", "eleven", "twelve"
            };
            for (var i = 0; i < tempArray.Length; i++)
            {
                intervalWithWord.Add(tempArray[i], i + 1);
                intervalWithWord.Add((i + 1).ToString(), i + 1);
            }
            intervalWithWord.Add("other", 2);
            var repeatIntervalPattern = new Regex(@"(?i)\b(every|each) (\w*)\b");
            var interval = 1;
            var intervalMatcher = repeatIntervalPattern.Match(inputText);
            if (intervalMatcher.Success && !string.IsNullOrWhiteSpace(intervalMatcher.Groups[2].Value))
            {
                var key = intervalMatcher.Groups[2].Value;
                if (intervalWithWord.ContainsKey(key))
                {
                    interval = intervalWithWord[key];
                }
                else
                {
                    try
                    {
                        interval = int.Parse(key);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return interval;
        }

        /// <summary>
        /// Overload for reminder offsets such as "before" or 提前, which are built with isPositive
        /// false.
        /// </summary>
        private static ValvoNixDuration getDuration(string numStr, string timeUnit)
        {
            return getDuration(numStr, timeUnit, false);
        }

        /// <summary>
        /// Exact, case-sensitive comparison against "a" and "an".
        /// </summary>
        private static bool isAnOrA(string str)
        {
            return "a".Equals(str) || "an".Equals(str);
        }

        /// <summary>
        /// "Half" as an amount, in Chinese or English. getDuration checks it separately for each
        /// unit.
        /// </summary>
        private static bool isHalf(string str)
        {
            return "半".Equals(str) || "half a".Equals(str) || "half an".Equals(str);
        }

        /// <summary>
        /// Converts an amount and an English or Chinese unit word into a duration. "a" and "an"
        /// mean 1, other amounts go through translateNum, and a blank amount means 0. As used
        /// below, the seven constructor arguments are years, months, weeks, days, hours, minutes,
        /// seconds. Unknown units return null, and isPositive is set on any duration built.
        /// </summary>
        private static ValvoNixDuration getDuration(string numStr, string timeUnit, bool isPositive)
        {
            int num;
            if (isAnOrA(numStr))
            {
                num = 1;
            }
            else
            {
                num = !string.IsNullOrWhiteSpace(numStr) ? translateNum(numStr) : 0;
            }

            ValvoNixDuration duration = null;
            // Minute, hour, day and week units return null for an amount of 0 unless a "half" form
            // was given. A "half" checked here yields 30 seconds, 30 minutes, 12 hours or 3 days.
            if ("minute".Equals(timeUnit) || "minutes".Equals(timeUnit) || "min".Equals(timeUnit)
                || "mins".Equals(timeUnit) || "分钟".Equals(timeUnit) || "分".Equals(timeUnit))
            {
                if (isHalf(numStr))
                { // half a minutes
                    duration = new ValvoNixDuration(0, 0, 0, 0, 0, 0, 30);
                }
                else if (num != 0)
                {
                    duration = new ValvoNixDuration(0, 0, 0, 0, 0, num, 0);
                }
            }
            else if ("小时".Equals(timeUnit) || "h".Equals(timeUnit) || "hr".Equals(timeUnit) || "hrs".Equals(timeUnit)
                     || "hour".Equals(timeUnit) || "hours".Equals(timeUnit))
            {
                if (isHalf(numStr))
                { // half an hour
                    duration = new ValvoNixDuration(0, 0, 0, 0, 0, 30, 0);
                }
                else if (num != 0)
                {
                    duration = new ValvoNixDuration(0, 0, 0, 0, num, 0, 0);
                }
            }
            else if ("天".Equals(timeUnit) || "day".Equals(timeUnit) || "d".Equals(timeUnit) || "days".Equals(timeUnit))
            {
                if (isHalf(numStr))
                { // half a day
                    duration = new ValvoNixDuration(0, 0, 0, 0, 12, 0, 0);
                }
                else if (num != 0)
                {
                    // Multiples of 7 days are expressed as weeks: 14 days → 2 weeks, while 10 days
                    // stays 10 days.
                    if (num % 7 == 0)
                    {
                        duration = new ValvoNixDuration(0, 0, num / 7, 0, 0, 0, 0);
                    }
                    else
                    {
                        duration = new ValvoNixDuration(0, 0, 0, num, 0, 0, 0);
                    }
                }
            }
            else if ("周".Equals(timeUnit) || "礼拜".Equals(timeUnit) || "星期".Equals(timeUnit) || "wk".Equals(timeUnit)
                     || "week".Equals(timeUnit) || "weeks".Equals(timeUnit))
            {
                if (isHalf(numStr))
                { // half a week
                    duration = new ValvoNixDuration(0, 0, 0, 3, 0, 0, 0);
                }
                else if (num != 0)
                {
                    duration = new ValvoNixDuration(0, 0, num, 0, 0, 0, 0);
                }
            }
            else if ("月".Equals(timeUnit) || "month".Equals(timeUnit) || "months".Equals(timeUnit))
            {
                duration = new ValvoNixDuration(0, num, 0, 0, 0, 0, 0);
            }
            else if ("年".Equals(timeUnit) || "year".Equals(timeUnit) || "years".Equals(timeUnit)
                     || "yr".Equals(timeUnit) || "yrs".Equals(timeUnit))
            {
                duration = new ValvoNixDuration(num, 0, 0, 0, 0, 0, 0);

            }
            if (duration != null)
            {
                duration.setIsPositive(isPositive);
            }
            return duration;
        }

        /// <summary>
        /// Recognizes a Chinese relative offset: amount, optional 个, unit, then 后, 之后 or 以后. "3天后"
        /// → 3 days, and "两个小时后" → 2 hours, with 两 read by matchNum. Returns the positive duration
        /// with its position, or null.
        /// </summary>
        private static RecognizeDate matchAfterTime(string matchStr)
        {
            var afterPattern = @"(\d{1,3}|两|" + getChinaNumPattern(60) + ")(个)?(分钟|分|小时|天|周|星期|礼拜|月|年)(后|之后|以后)";
            var afterMatch = new Regex(afterPattern).Match(matchStr);
            if (afterMatch.Success)
            {
                var duration = getDuration(afterMatch.Groups[1].Value, afterMatch.Groups[3].Value, true);
                if (duration != null)
                {
                    return new RecognizeDate(afterMatch.Groups[0].Value, afterMatch.Index, duration);
                }
            }
            return null;
        }

        /// <summary>
        /// Recognizes a Chinese weekday phrase. Group 1 is 本/这/这个, group 2 is 下/下个, group 3 the
        /// week word and group 4 the day. matchNum and getCalWeekDay turn the day into a DayOfWeek
        /// number, so 日, 天 and 7 all become Sunday (0). The date is placed in the current
        /// Sunday-to-Saturday week, as in matchEnWeekDay.
        /// </summary>
        private static RecognizeDate matchWeekDay(string matchStr)
        {
            var weekDayPattern = "(本|这|这个)?(下个|下)?(星期|礼拜|周)(一|二|三|四|五|六|日|天|1|2|3|4|5|6|7)";
            DateTime cal;
            RecognizeDate recognizeDate = null;
            var weekMatch = new Regex(weekDayPattern).Match(matchStr);
            if (weekMatch.Success)
            {
                var dayInWeek = getCalWeekDay(matchNum(weekMatch.Groups[4].Value));
                cal = DateTime.Now.Date;
                cal = setCalendarToDefaultTime(cal);
                // handle this week
                while ((int)cal.DayOfWeek <= dayInWeek)
                {
                    if ((int)cal.DayOfWeek == dayInWeek)
                    {
                        break;
                    }
                    cal = cal.AddDays(1);
                }
                // handle next week
                while ((int)cal.DayOfWeek > dayInWeek)
                {
                    cal = cal.AddDays(-1);
                }

                // Without 本/这, 下 adds a week, and Sunday gets a second week because the week used
                // here starts on Sunday. On a Wednesday, "下周日" first lands on the Sunday just
                // gone, then +7 and +7 give the Sunday 11 days ahead. With no prefix, a past day
                // moves a week on. With 本/这 the current-week day is kept, so "这周一" on a Wednesday
                // is two days ago.
                if (string.IsNullOrWhiteSpace(weekMatch.Groups[1].Value))
                { // 不包含'这'一类，比如 周五提醒我买牛奶
                    if (!string.IsNullOrWhiteSpace(weekMatch.Groups[2].Value))
                    { // 包含下一类，比如下周四记得完成任务 要+7天
                        cal = cal.AddDays(7);
                        if (!string.IsNullOrWhiteSpace(weekMatch.Groups[4].Value) && !string.IsNullOrWhiteSpace(weekMatch.Groups[2].Value))
                        {
                            if ("天".Equals(weekMatch.Groups[4].Value) || "日".Equals(weekMatch.Groups[4].Value) || "7".Equals(weekMatch.Groups[4].Value))
                            {
                                cal = cal.AddDays(7);
                            }
                        }
                    }
                    else
                    {
                        if (isBeforeToday(cal))
                        { // 本周的比如周三 计算的是周四 则+7天
                            cal = cal.AddDays(7);
                        }
                    }
                }

                recognizeDate = new RecognizeDate(weekMatch.Groups[0].Value, weekMatch.Index, cal);
            }
            return recognizeDate;
        }

        /// <summary>
        /// Explicit year text goes through matchYear. Otherwise the result is cal's year, plus one
        /// when cal is already before today.
        /// </summary>
        private static int setYear(string year, DateTime cal)
        {
            if (!string.IsNullOrWhiteSpace(year))
            {
                return matchYear(year);
            }
            if (isBeforeToday(cal))
            {
                return cal.Year + 1; // 数据比如10月31号,今天是31号，则年份+1
            }
            return cal.Year;
        }

        /// <summary>
        /// Returns a month number. 下 or 下个 gives the month after cal's, and other text goes through
        /// translateNum. With no text, a cal before today yields the following month: on August 24,
        /// a cal of August 10 gives 9.
        /// </summary>
        private static int setMonth(string month, DateTime cal)
        {
            if (!string.IsNullOrWhiteSpace(month))
            {
                if ("下".Equals(month) || "下个".Equals(month))
                {
                    cal = cal.AddMonths(1);
                }
                else
                {
                    return translateNum(month);
                }
            }
            else
            {
                if (DateTime.Now.Date > cal)
                { // 数据比如8月31号 今天是先写的8月24号，则月份+1,为9月31号
                    cal = cal.AddMonths(1);
                    return cal.Month;
                }
            }
            return cal.Month;
        }

        /// <summary>
        /// The given day in the month of the given date, or in the next month when that one is too short for it.
        /// </summary>
        private static DateTime DayOfMonthOrNext(DateTime month, int day)
        {
            // For any day from 1 to 31, the following month is long enough, because every month
            // shorter than 31 days is followed by one with 31. The time of day of the given date
            // is dropped.
            if (day > DateTime.DaysInMonth(month.Year, month.Month))
            {
                month = month.AddMonths(1);
            }
            return new DateTime(month.Year, month.Month, day);
        }

        /// <summary>
        /// A missing day means the 1st. Otherwise translateNum reads it, mapping 上旬, 中旬 and 下旬 to
        /// 1, 11 and 21.
        /// </summary>
        private static int setDayOfMonth(string day, DateTime cal)
        {
            if (string.IsNullOrWhiteSpace(day))
            {
                return 1; // 默认改月第一天
            }
            return translateNum(day);
        }

        /// <summary>
        /// Expands a year. Values 100–999 give 0, 0–89 give 2000 plus the value ("15" → 2015), and
        /// 90–99 give 1900 plus the value ("95" → 1995). Four-digit years stay as written.
        /// int.Parse throws on text that is not a number.
        /// </summary>
        private static int matchYear(string matchStr)
        {
            var year = int.Parse(matchStr);
            if (year / 1000 == 0 && (year / 100) % 10 != 0)
            {
                return 0; // 小于1000的数字并百位为0的不处理 返回0
            }
            if (year / 100 == 0)
            { // 简写年份如15
                if (year < 90)
                { // 小于90的，年份 20 开头
                    return 2000 + year;
                }                        // 大于90的年份 19开头
                return 1900 + year;
            }
            else
            {
                return year;
            }
        }

        /// <summary>
        /// Recognizes a calendar date with three patterns tried in order, first match wins:
        /// year-month-day, month-day (the month may also be 下 or 下个), and a bare day followed by 日
        /// or 号. Group 1 is the year, group 2 the month and group 3 the day. The later patterns
        /// start with empty groups so this numbering holds for all three. The day may also be 上旬,
        /// 中旬 or 下旬.
        /// </summary>
        private static RecognizeDate matchDate(string matchStr)
        {
            string[] datePatternStrings = {@"(?i)(\d{2,4})[年|\/|\-|\－|\s](\d{1,2}|" + getChinaNumPattern(12)
                                          + ")[月|\\/|\\-|\\－|\\s](\\d{1,2}|" + getChinaNumPattern(31) + "|上旬|中旬|下旬)?[日|号]?",
                                             "(?i)()(\\d{1,2}|下|下个|" + getChinaNumPattern(12) + ")[月|\\/|\\-|\\－](\\d{1,2}|" + getChinaNumPattern(31)
                                          + "|上旬|中旬|下旬)?[日|号]?", "(?i)()()(\\d{1,2}|" + getChinaNumPattern(31) + "|上旬|中旬|下旬)[日|号]"};
            var cal = DateTime.Now.Date;
            RecognizeDate recognizeDate = null;
            foreach (var patternString in datePatternStrings)
            {
                var matcher = new Regex(patternString).Match(matchStr);
                if (matcher.Success)
                {
                    cal = DateTime.Now.Date;
                    cal = setCalendarToDefaultTime(cal);
                    // Full date: year, month and day come from setYear, setMonth and
                    // setDayOfMonth, and a missing day means the 1st.
                    if (!string.IsNullOrWhiteSpace(matcher.Groups[1].Value) && !string.IsNullOrWhiteSpace(matcher.Groups[2].Value))
                    {
                        var year = setYear(matcher.Groups[1].Value, cal);
                        var month = setMonth(matcher.Groups[2].Value, cal);
                        var day = setDayOfMonth(matcher.Groups[3].Value, cal);
                        cal = new DateTime(year, month, day);
                    }
                    else if (!string.IsNullOrWhiteSpace(matcher.Groups[2].Value))
                    {
                        var day = setDayOfMonth(matcher.Groups[3].Value, cal);
                        cal = new DateTime(cal.Year, cal.Month, 1); // 注意这两行的顺序
                        var month = setMonth(matcher.Groups[2].Value, cal);
                        cal = new DateTime(cal.Year, month, day);
                        var year = setYear(null, cal);
                        cal = new DateTime(year, month, day); // 清理时分秒多余数据
                        if (isBeforeToday(cal))
                        {
                            cal = cal.AddYears(1);
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(matcher.Groups[3].Value))
                    {
                        var day = setDayOfMonth(matcher.Groups[3].Value, cal);
                        cal = DayOfMonthOrNext(cal, day); // 必须加，清理后面多余的数据时分秒，否则影响判断是否要+1月
                        var month = setMonth(null, cal);
                        cal = new DateTime(cal.Year, month, day);
                        var year = setYear(null, cal);
                        cal = new DateTime(year, month, day);

                        if (isBeforeToday(cal))
                        { // 8月10号，当前是10月 月份小于，则得下一年
                            cal = cal.AddYears(1);
                        }
                    }

                    recognizeDate = new RecognizeDate(matcher.Groups[0].Value, matcher.Index, cal);
                    break;
                }
            }

            return recognizeDate;
        }

        /// <summary>
        /// Recognizes Chinese relative-day words, each mapped to an offset of −3 to +3 days from
        /// today. Matching starts at the leftmost position, so "大前天" is taken whole rather than as
        /// "前天". 今晚 and 明晚 also set 20:00, and 明早 sets 08:00, each with an on-time reminder. This
        /// counts from the real today and ignores mDefaultDate.
        /// </summary>
        private static RecognizeDate matchTodayAndSoOn(string matchStr)
        {
            var datePattern = @"(大前天|前天|昨天|今天|明天|后天|大后天|今晚|明早|明晚)";
            var matchr = new Regex(datePattern).Match(matchStr);
            if (matchr.Success)
            {
                var cal = DateTime.Now.Date;
                var adjustMap = new Dictionary<string, int> { { "大前天", -3 }, { "前天", -2 }, { "昨天", -1 }, { "今天", 0 }, { "明天", 1 }, { "后天", 2 }, { "大后天", 3 }, { "今晚", 0 }, { "明早", 1 }, { "明晚", 1 } };
                int? adjustDay = adjustMap[matchr.Groups[0].Value];
                if (adjustDay != null)
                {
                    cal = cal.AddDays(adjustDay.Value);
                    if ("今晚".Equals(matchr.Groups[0].Value))
                    {
                        cal = cal.AddHours(20);
                        parserDueDate.setReminder(ValvoNixDuration.ON_TIME);
                    }
                    else if ("明早".Equals(matchr.Groups[0].Value))
                    {
                        cal = cal.AddHours(8);
                        parserDueDate.setReminder(ValvoNixDuration.ON_TIME);
                    }
                    else if ("明晚".Equals(matchr.Groups[0].Value))
                    {
                        cal = cal.AddHours(20);
                        parserDueDate.setReminder(ValvoNixDuration.ON_TIME);
                    }
                }
                return new RecognizeDate(matchr.Groups[0].Value, matchr.Index, cal);
            }
            return null;
        }

        /// <summary>
        /// Recognizes a Chinese or colon-separated clock time on defaultDate, or today when that is
        /// empty, and decides morning or afternoon. Patterns are tried in order, first match wins:
        /// hour 点 minute 分; the same with 点钟; hour with 点 or a colon and optional minutes, 半 or 刻;
        /// and 点钟 with 半 or 刻. Group 1 is the hour and group 3 the minutes, both read by
        /// translateNum (半 → 30, 一刻 → 15, 三刻 → 45). If no clock time matches, a day-part word alone
        /// gives a fixed hour from getSpecialHourMap.
        /// </summary>
        private static RecognizeDate matchTime(string matchStr, DateTime defaultDate)
        {
            bool autoCorrection;
            DateTime cal;
            // autoCorrection is true only when no anchor date was passed. It decides whether an
            // empty result is replaced by the anchor date at the end.
            if (Utils.IsEmptyDate(defaultDate))
            {
                autoCorrection = true;
                defaultDate = DateTime.Now.Date;
                // default is today
                cal = DateTime.Today;
            }
            else
            {
                autoCorrection = false;
                cal = defaultDate;
            }


            RecognizeDate recognizeDate = null;
            var patternString = new[]{@"(\d{1,2}|" + getChinaNumPattern(24) + "|零|两)点((\\d{1,2}|零?两|" + getChinaNumPattern(60)
                                     + ")分)", "(\\d{1,2}|" + getChinaNumPattern(24) + "|零|两)点钟((\\d{1,2}|零?两|" + getChinaNumPattern(60) + ")分)", "(\\d{1,2}|" + getChinaNumPattern(24)
                                      + "|零|两)[点|:|：]((\\d{1,2}|半|1?3?一?三?刻))?", "(\\d{1,2}|" + getChinaNumPattern(24) + "|零|两)点钟((\\d{1,2}|半|1?3?一?三?刻))?"};
            // 有这些词默认为上午
            var morningPatternString = "(早上|上午|中午|凌晨|午夜|半夜|明早)";
            // 有这些词默认为下午
            var afternoonOrEveningPatternString = "(下午|傍晚|晚上|明晚|今晚)";
            // hava match Simple time e.g.  2:00 2点
            var hasRecognize = false;
            foreach (var pattern in patternString)
            {
                var timeMatcher = new Regex(pattern).Match(matchStr); // 有的需要根据前面的数字判断是上午还是下午
                if (timeMatcher.Success)
                {
                    hasRecognize = true;

                    // A set mDefaultDate takes over the day here as well, including a day chosen
                    // by the weekday or date matchers and passed in as defaultDate.
                    cal = setCalendarToDefaultTime(cal);
                    var hour = translateNum(timeMatcher.Groups[1].Value);
                    cal = cal.AddHours(hour);
                    cal = cal.AddMinutes(!string.IsNullOrWhiteSpace(timeMatcher.Groups[3].Value)
                        ? translateNum(timeMatcher.Groups[3].Value) : 0);
                    recognizeDate = new RecognizeDate(timeMatcher.Groups[0].Value, timeMatcher.Index, cal);
                    var matcherMorning = new Regex(morningPatternString).Match(matchStr);
                    var matcherAfternoonOrEvening = new Regex(afternoonOrEveningPatternString).Match(matchStr);
                    // Hours up to 12 are placed in the right half of the day. A word from
                    // morningPatternString keeps the hour, except that with 中午 an hour below 3
                    // moves 12 ahead ("中午1点" → 13:00). An afternoon or evening word adds 12 to any
                    // hour up to 12, so "下午3点" → 15:00 and "晚上12点" → midnight at the start of the
                    // next day. With no word, a time already past gets 12 hours.
                    if (hour <= 12)
                    {
                        if (matcherMorning.Success)
                        { // 上午 12点算中午，不用加
                            if (matchStr.Contains("中午"))
                            {
                                if (hour == 12 || hour < 3)
                                {
                                    if (cal.Hour < 12)
                                    {
                                        cal = cal.AddHours(12);
                                    }
                                }
                            }
                            // The day-part word joins the recognized text, so it is removed from
                            // the title along with the time.
                            recognizeDate.addRecogString(matcherMorning.Groups[0].Value);
                        }
                        else if (matcherAfternoonOrEvening.Success)
                        { // 下午
                            if (cal.Hour <= 12)
                            { // 下午 12点算午夜 不用加
                                cal = cal.AddHours(12);
                            }

                            recognizeDate.addRecogString(matcherAfternoonOrEvening.Groups[0].Value);
                        }
                        else if (isBeforeNow(cal) && cal.Hour <= 12)
                        {
                            // 用户遗漏设置上下午的，但是时间靠后的 设置在下午
                            cal = cal.AddHours(12);
                        }
                    }

                    // If the time is still past, no relative-day word is present and no repeat
                    // rule is set, then: with a day-part word it moves to tomorrow, a bare hour up
                    // to 12 gets another 12 hours, and a larger hour moves to tomorrow. Example at
                    // 14:10, "2点": 02:00 is past, so it becomes 14:00; that is still past, so it
                    // becomes 02:00 tomorrow.
                    if (isBeforeNow(cal) && matchTodayAndSoOn(matchStr) == null && parserDueDate.getRepeatFlag() == null)
                    { // 8月10号没有年份，当前是10月 小于 当月，则得设置下一年
                        if (matcherMorning.Success || matcherAfternoonOrEvening.Success)
                        {
                            cal = cal.AddDays(1);
                        }
                        else if (hour <= 12)
                        { // 处理 2点在 当前时间 2:10的情况 应该设置为14点30
                            cal = cal.AddHours(12);
                        }
                        else
                        {
                            cal = cal.AddDays(1);
                        }
                    }
                    else if (cal.Hour <= 12 && isBeforeNow(cal) && matchTodayAndSoOn(matchStr) == null && parserDueDate.getRepeatFlag() == null)
                    {
                        if (matchStr.Contains("中午") && cal.Hour != 12)
                        {
                            cal = cal.AddHours(12);
                        }
                        else
                        {
                            cal = cal.AddHours(12);
                        }
                    }

                    recognizeDate.SetCal(cal);
                    break;
                }
            }

            // Gives a matched time an on-time reminder. The null-conditional covers the case where
            // no clock pattern matched.
            if (!Utils.IsEmptyDate(cal))
            {
                recognizeDate?.setReminder(ValvoNixDuration.ON_TIME);
            }

            // Word-only fallback: "下午" → 15:00 on the anchor day or today, moved to tomorrow if
            // already past.
            if (!hasRecognize)
            {
                var simpleTimePatternString = "(早上|上午|中午|下午|傍晚|晚上|凌晨|午夜|半夜|明晚)";
                var simpleTimeMatcher = new Regex(simpleTimePatternString).Match(matchStr);
                if (simpleTimeMatcher.Success)
                {
                    cal = DateTime.Now;
                    cal = setCalendarToDefaultTime(cal);
                    var specialHourMap = getSpecialHourMap();
                    var hour = specialHourMap[simpleTimeMatcher.Groups[0].Value];
                    cal = cal.AddHours(hour);
                    if (isBeforeNow(cal))
                    {
                        cal = cal.AddDays(1);
                    }

                    recognizeDate = new RecognizeDate(simpleTimeMatcher.Groups[0].Value, simpleTimeMatcher.Index, cal);
                    recognizeDate.setReminder(ValvoNixDuration.ON_TIME);
                }
            }

            // When nothing matched but an anchor date was given, an otherwise empty RecognizeDate
            // carrying that date is returned. chineseDateRecognition therefore still receives the
            // date chosen by the weekday, date or relative-day matchers.
            if (recognizeDate == null && !autoCorrection)
            {
                recognizeDate = new RecognizeDate();
                recognizeDate.SetCal(defaultDate);
            }

            return recognizeDate;
        }

        /// <summary>
        /// Hours from midnight for each day-part word. Values of 24 or more roll into later days:
        /// 凌晨 and 午夜 give 00:00 of the next day, 半夜 gives 02:00 of the next day, and 明晚 (44) gives
        /// 20:00 tomorrow.
        /// </summary>
        private static Dictionary<string, int> getSpecialHourMap()
        {
            // 12点前一律认为是上午， 中间本来有所交融，但是为了统一就没管了，因为许多用户都没有上下午的概念
            return new Dictionary<string, int>
            {
                {"早上",7},
                {"上午",9},
                {"中午",12},
                {"下午",15},
                {"傍晚",17},
                {"晚上",20},
                {"凌晨",24},
                {"午夜",24},
                {"半夜",26},
                {"明晚",20+24},
            };
        }

        /// <summary>
        /// True only for a moment before today's midnight, so any time today counts as not before.
        /// </summary>
        private static bool isBeforeToday(DateTime d)
        {
            return DateTime.Now.Date > d;
        }

        /// <summary>
        /// True when d is at or before today's midnight, so any time later today counts as after.
        /// </summary>
        private static bool isNotAfterToday(DateTime d)
        {
            return DateTime.Now.Date >= d;
        }

        /// <summary>
        /// Compares against the current moment, including the time of day, unlike the two date-only
        /// checks above.
        /// </summary>
        private static bool isBeforeNow(DateTime d)
        {
            return DateTime.Now > d;
        }

        /// <summary>
        /// Maps 7 to 0 so that Sunday matches DayOfWeek.Sunday. Other values are returned
        /// unchanged.
        /// </summary>
        private static int getCalWeekDay(int d)
        {
            return d != 7 ? d : 0;
        }

        /// <summary>
        /// Finds one Chinese date and time. Repeat phrases are read first, and all text recognized
        /// so far is removed from the content. The offset, weekday, date and relative-day matchers
        /// then run; each later one overrides the date handed to matchTime. As in dayHelper, the
        /// candidate starting earliest decides how the pieces combine: 0 weekday, 1 date, 2
        /// relative day, 3 offset, 4 clock time, −1 none. Returns true if any text was recognized
        /// or a repeat start date was produced.
        /// </summary>
        private static bool chineseDateRecognition(string content, DateTime defaultDate)
        {
            var cal = default(DateTime);

            var repeatCal = matchRepeat(content);
            if (repeatCal != null)
            {
                cal = repeatCal.Value;
            }

            // 删除识别过的字符串
            foreach (var recognizeString in parserDueDate.getRecognizeStrings())
            {
                if (!string.IsNullOrWhiteSpace(recognizeString))
                {
                    content = content.Replace(recognizeString, "");
                }
            }

            var afterTime = matchAfterTime(content);

            // 中国人的时间表达具体日期一般都会比周几优先
            var weekRecognizeDate = matchWeekDay(content);
            if (weekRecognizeDate != null)
            {
                defaultDate = weekRecognizeDate.getCal();
            }
            var chineseDate = matchDate(content);
            if (chineseDate != null)
            {
                defaultDate = chineseDate.getCal();
            }
            var todayAndSoOnDate = matchTodayAndSoOn(content);
            if (todayAndSoOnDate != null)
            {
                defaultDate = todayAndSoOnDate.getCal();
            }

            var timeString = matchTime(content, defaultDate);

            // The earliest start wins. On a tie, the candidate checked first keeps it, because
            // each comparison is strict.
            var startPosition = int.MaxValue;
            var recycleFlag = -1;
            if (weekRecognizeDate != null && startPosition > weekRecognizeDate.getRecognizeStringStartPosition())
            {
                startPosition = weekRecognizeDate.getRecognizeStringStartPosition();
                recycleFlag = 0;
            }
            if (chineseDate != null && startPosition > chineseDate.getRecognizeStringStartPosition())
            {
                startPosition = chineseDate.getRecognizeStringStartPosition();
                recycleFlag = 1;
            }
            if (todayAndSoOnDate != null && startPosition > todayAndSoOnDate.getRecognizeStringStartPosition())
            {
                startPosition = todayAndSoOnDate.getRecognizeStringStartPosition();
                recycleFlag = 2;
            }
            if (afterTime != null && startPosition > afterTime.getRecognizeStringStartPosition())
            {
                startPosition = afterTime.getRecognizeStringStartPosition();
                recycleFlag = 3;
            }
            if (timeString != null && startPosition > timeString.getRecognizeStringStartPosition())
            {
                startPosition = timeString.getRecognizeStringStartPosition();
                recycleFlag = 4;
            }

            // When the offset did not win, the 提前 phrase is removed and its duration stored. The
            // clock time is then merged: onto the repeat start date if there is one, keeping that
            // day and taking hour and minute; otherwise it is used as matchTime built it.
            if (recycleFlag != 3)
            {
                var advanceTime = matchAdvanceTime(content);
                if (!string.IsNullOrWhiteSpace(advanceTime))
                {
                    content = content.Replace(advanceTime, "");
                }
                if (Utils.IsEmptyDate(cal) && timeString != null)
                {
                    cal = timeString.getCal();
                }
                else if (timeString != null)
                {
                    cal = new DateTime(cal.Year, cal.Month, cal.Day, timeString.getCal().Hour, timeString.getCal().Minute, 0);
                }
                if (timeString != null)
                {
                    parserDueDate.addRecognizeString(timeString.getRecogString());
                    if (!string.IsNullOrWhiteSpace(timeString.getReminder()))
                    {
                        parserDueDate.setReminder(timeString.getReminder());
                    }
                }
            }
            else if (recycleFlag == 3 && timeString != null)
            {
                var advanceTime = matchAdvanceTime(content);
                if (!string.IsNullOrWhiteSpace(advanceTime))
                {
                    content = content.Replace(advanceTime, "");
                }
                if (Utils.IsEmptyDate(cal))
                { // 开启提醒功能前的版本，这个字段为空，认为是今天开始 2015.1.9
                    cal = timeString.getCal();
                }
                else
                { // 避免date被time覆盖
                    cal = new DateTime(cal.Year, cal.Month, cal.Day, timeString.getCal().Hour, timeString.getCal().Minute, 0);
                }
                parserDueDate.addRecognizeString(timeString.getRecogString());
                if (!string.IsNullOrWhiteSpace(timeString.getReminder()))
                {
                    parserDueDate.setReminder(timeString.getReminder());
                }
                cal = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, cal.Hour, cal.Minute, 0);
                parserDueDate.setDueDate(cal);
            }

            // The winning candidate supplies the day, and a time already held keeps its hour and
            // minute. With flag 4 (time first) or −1, no date branch runs, and cal stays as built
            // above.
            if (recycleFlag == 0)
            {
                parserDueDate.addRecognizeString(weekRecognizeDate.getRecogString());
                if (Utils.IsEmptyDate(cal))
                {
                    cal = weekRecognizeDate.getCal();
                }
                else
                {
                    cal = new DateTime(weekRecognizeDate.getCal().Year, weekRecognizeDate.getCal().Month, weekRecognizeDate.getCal().Day,
                                                         cal.Hour, cal.Minute, 0);
                }
            }
            else if (recycleFlag == 1)
            {
                parserDueDate.addRecognizeString(chineseDate.getRecogString());
                if (Utils.IsEmptyDate(cal))
                {
                    cal = chineseDate.getCal();
                }
                else
                {
                    cal = new DateTime(chineseDate.getCal().Year, chineseDate.getCal().Month, chineseDate.getCal().Day,
                                                         cal.Hour, cal.Minute, 0);
                }
            }
            else if (recycleFlag == 2)
            {
                parserDueDate.addRecognizeString(todayAndSoOnDate.getRecogString());
                if (Utils.IsEmptyDate(cal))
                {
                    cal = todayAndSoOnDate.getCal();
                }
                else
                {
                    cal = new DateTime(todayAndSoOnDate.getCal().Year, todayAndSoOnDate.getCal().Month, todayAndSoOnDate.getCal().Day,
                                                         cal.Hour, cal.Minute, 0);
                }
            }
            else if (recycleFlag == 3)
            {
                parserDueDate.addRecognizeString(afterTime.getRecogString());
                parserDueDate.setValvoNixDuration(afterTime.getDuration());
            }

            // For every case except the offset, an unmatched title takes the anchor date through
            // copyDefaultTimeToCal. The result is stored as the due date even if cal is still
            // empty.
            if (recycleFlag != 3)
            {
                cal = copyDefaultTimeToCal(defaultDate, cal, recycleFlag);
                handleSpecialAm(cal, content);
                parserDueDate.setDueDate(cal);
            }

            return parserDueDate.getRecognizeStrings().Any(s => !string.IsNullOrWhiteSpace(s)) || repeatCal != null;
        }

        /// <summary>
        /// The period pattern covers the English day-part words, a.m./p.m. marks and the Chinese
        /// day-part words from matchTime, so a marker in either language counts. The branches split
        /// on whether cal lies more than a day after the current moment.
        /// </summary>
        private static void handleSpecialAm(DateTime cal, string inputText)
        {
            var specialAmPattern = "(?i)(\\bmorning|\\bmidnight|\\bafternoon|\\bevening|\\bnight|\\btonight|\\bnoon|[ap]\\.?m\\.?|早上|上午|中午|下午|傍晚|晚上|凌晨|午夜|半夜|明晚)";
            var specialAmMatcher = new Regex(specialAmPattern).Match(inputText);
            if (cal > DateTime.Now.AddDays(1))
            { // 超过一天的，不能用12小时制
                if (!specialAmMatcher.Success && cal.Hour < 12 && isBeforeNow(cal) && cal.Hour < 12)
                { // 用户遗漏设置上下午的，但是时间靠后的 设置在下午
                    cal = cal.AddHours(12);
                }
            }
            else if (cal > DateTime.Now && !specialAmMatcher.Success && isBeforeNow(cal) && cal.Hour < 12)
            { // 低于#小时 & 没有指定时间 & 在当前时间之前
                // 用户遗漏设置上下午的，时间顺延到12小时之后
                cal = cal.AddHours(12);
            }
        }

        /// <summary>
        /// Acts only when nothing was recognized (recognizeType −1) and an anchor date exists. The
        /// anchor's day replaces cal's, hour and minute stay, and seconds become 0: anchor March 3
        /// with cal today 09:30 gives March 3 09:30.
        /// </summary>
        private static DateTime copyDefaultTimeToCal(DateTime defaultDate, DateTime cal, int recognizeType)
        {
            if (recognizeType == -1 && !Utils.IsEmptyDate(defaultDate))
            {
                var c = defaultDate;
                cal = new DateTime(c.Year, c.Month, c.Day, cal.Hour, cal.Minute, 0);
            }
            return cal;
        }

        /// <summary>
        /// Chinese counterpart of matchEnAdvanceTime. "提前10分钟" → 10 minutes, "提前半小时" → 30 minutes,
        /// "提前两天" → 2 days, and "提前提醒我" with no amount → a fixed 5 minutes. Returns the matched
        /// text for removal, or null.
        /// </summary>
        private static string matchAdvanceTime(string matchStr)
        {
            var advanceDatePattern = "(提前|提早)(\\d{1,2}|" + getChinaNumPattern(60) + "|半|两)(分钟|小时|天|周|星期|礼拜)";
            var enAdvanceDatePattern = "(提前|提早)(提醒我)";
            var matcher = new Regex(advanceDatePattern).Match(matchStr);
            if (matcher.Success)
            {
                //on duration minute and day
                var duration = getDuration(matcher.Groups[2].Value, matcher.Groups[3].Value);
                if (duration != null)
                {
                    parserDueDate.setValvoNixDuration(duration);
                }
                return matcher.Groups[0].Value;
            }
            else
            {
                matcher = new Regex(enAdvanceDatePattern).Match(matchStr);
                if (matcher.Success)
                {
                    //on duration minute and day
                    ValvoNixDuration duration = new ValvoNixDuration(0, 0, 0, 0, 0, 5, 0);
                    parserDueDate.setValvoNixDuration(duration);
                    return matcher.Groups[0].Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Every matcher that calls this is anchored on mDefaultDate's day when Utils.IsEmptyDate
        /// says it is set, and the day passed in is ignored. Otherwise cal's day is kept. Either
        /// way, the time is cut to midnight.
        /// </summary>
        private static DateTime setCalendarToDefaultTime(DateTime cal)
        {
            return !Utils.IsEmptyDate(mDefaultDate) ? new DateTime(mDefaultDate.Year, mDefaultDate.Month, mDefaultDate.Day, 0, 0, 0) : new DateTime(cal.Year, cal.Month, cal.Day, 0, 0, 0);
        }

        /// <summary>
        /// Reads a Chinese repeat phrase starting with 每. It stores the RRULE and the recognized
        /// text in parserDueDate and returns the first occurrence date, or null. A yearly month-day
        /// form is tried first. Otherwise one general pattern covers daily, weekly, monthly and
        /// yearly forms, with optional interval, workday, weekend, weekday and month-day parts.
        /// </summary>
        private static DateTime? matchRepeat(string matchStr)
        {
            var everythingPattern = string.Empty;
            // for yearly repeat date like 每年9月20号提醒我买票 this is the single continuous pattern to recognize yearly date
            // e.g. 每年9月20号,每年3月1日记得看电影,每年1月7号记得开心, 每年12月12记得买小马上个月的菜
            var everyMonthRepeatYearPattern = "每(\\d{1,2})?年(\\d{1,2}|" + getChinaNumPattern(12) + ")[月|\\/|\\-|\\－|\\s](\\d{1,2}|" + getChinaNumPattern(31) + ")[日|号]";
            // "每年9月20号" → Yearly, interval 1, starting September 20 this year, or next year if
            // that has passed. "每2年3月1日" gives interval 2. The date counts from the real today,
            // not mDefaultDate.
            var everyMonthRepeatYearMatcher = new Regex(everyMonthRepeatYearPattern).Match(matchStr);
            if (everyMonthRepeatYearMatcher.Success)
            {
                var recurrencePattern = new RecurrencePattern();
                if (string.IsNullOrWhiteSpace(everyMonthRepeatYearMatcher.Groups[1].Value))
                {
                    recurrencePattern.Interval = 1;
                }
                else
                {
                    recurrencePattern.Interval = translateNum(everyMonthRepeatYearMatcher.Groups[1].Value);
                }
                recurrencePattern.Frequency = FrequencyType.Yearly;
                parserDueDate.addRecognizeString(everyMonthRepeatYearMatcher.Groups);
                parserDueDate.repeatFlag = "RRULE:" + recurrencePattern;

                var month = translateNum(everyMonthRepeatYearMatcher.Groups[2].Value);
                var day = translateNum(everyMonthRepeatYearMatcher.Groups[3].Value);
                var cal = DateTime.Now;
                var date = new DateTime(cal.Year, month, day);
                if (isBeforeToday(date))
                {
                    date = date.AddYears(1);
                }
                return date;
            }
            else
            {
                // repeat Pattern single continuous Pattern
                // to recognize something like 每两个日|天|礼拜|星期|周|月   every two days...
                var everyRepeatPattern = "每(\\d{1,2}|" + getChinaNumPattern(12) + "|两)?(个)?(日|天|礼拜|星期|周|月|年)?(工作日|末)?(最后一天|第)?(\\d{1,2}|天|日|" + getChinaNumPattern(31) + ")?(天)?";
                var matcher = new Regex(everyRepeatPattern).Match(matchStr);
                DateTime? result = null;
                // 个 with no unit, followed by 工作日 or 末, as in "每个工作日". 工作日 gives a weekly
                // Monday–Friday rule starting on the next weekday; 末 gives a yearly rule with no
                // other parts.
                if (matcher.Success && !string.IsNullOrWhiteSpace(matcher.Groups[2].Value) && string.IsNullOrWhiteSpace(matcher.Groups[3].Value) && !string.IsNullOrWhiteSpace(matcher.Groups[4].Value))
                {
                    //新增每个工作日时间结果计算
                    RecurrencePattern recurrencePattern = new RecurrencePattern();
                    recurrencePattern.Interval = 1;
                    var cal = DateTime.Now;
                    result = cal.Date;
                    result = setCalendarToDefaultTime((DateTime)result);
                    //星期专项特殊处理
                    if ("工作日".Equals(matcher.Groups[4].Value))
                    {
                        //只有周一至周五才符合规则
                        recurrencePattern.Frequency = FrequencyType.Weekly;
                        recurrencePattern.FirstDayOfWeek = DayOfWeek.Monday;
                        List<IWeekDay> weekDayList = new List<IWeekDay>();
                        weekDayList.Add(new WeekDay(DayOfWeek.Monday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Tuesday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Wednesday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Thursday));
                        weekDayList.Add(new WeekDay(DayOfWeek.Friday));
                        recurrencePattern.ByDay = weekDayList;
                        while (DayOfWeek.Saturday == result.Value.DayOfWeek || DayOfWeek.Sunday == result.Value.DayOfWeek)
                        {
                            result = result.Value.AddDays(1);
                        }
                    }
                    else {
                        recurrencePattern.Frequency = FrequencyType.Yearly;
                    }

                    parserDueDate.addRecognizeString(matcher.Groups);
                    parserDueDate.repeatFlag = "RRULE:" + recurrencePattern;
                }
                else if (matcher.Success && !string.IsNullOrWhiteSpace(matcher.Groups[3].Value))
                {
                    var cal = DateTime.Now;
                    result = cal.Date;
                    result = setCalendarToDefaultTime((DateTime)result);
                    var recurrencePattern = new RecurrencePattern();
                    recurrencePattern.Interval = !string.IsNullOrWhiteSpace(matcher.Groups[1].Value) ? translateNum(matcher.Groups[1].Value) : 1;
                    // 处理 日 天
                    if ("日".Equals(matcher.Groups[3].Value) || "天".Equals(matcher.Groups[3].Value))
                    {
                        recurrencePattern.Frequency = FrequencyType.Daily;
                    }
                    else if ("礼拜".Equals(matcher.Groups[3].Value) || "星期".Equals(matcher.Groups[3].Value) || "周".Equals(matcher.Groups[3].Value))
                    { // 处理 周
                        recurrencePattern.Frequency = FrequencyType.Weekly;
                        //星期专项特殊处理
                        if ("工作日".Equals(matcher.Groups[4].Value))
                        {
                            //只有周一至周五才符合规则
                            recurrencePattern.Frequency = FrequencyType.Weekly;
                            recurrencePattern.FirstDayOfWeek = DayOfWeek.Monday;
                            List<IWeekDay> weekDayList = new List<IWeekDay>();
                            weekDayList.Add(new WeekDay(DayOfWeek.Monday));
                            weekDayList.Add(new WeekDay(DayOfWeek.Tuesday));
                            weekDayList.Add(new WeekDay(DayOfWeek.Wednesday));
                            weekDayList.Add(new WeekDay(DayOfWeek.Thursday));
                            weekDayList.Add(new WeekDay(DayOfWeek.Friday));
                            recurrencePattern.ByDay = weekDayList;
                            while (DayOfWeek.Saturday == result.Value.DayOfWeek || DayOfWeek.Sunday == result.Value.DayOfWeek)
                            {
                                result = result.Value.AddDays(1);
                            }
                        }
                        else if ("末".Equals(matcher.Groups[4].Value))
                        {
                            //下周的结果在这种情况下为周六天
                            recurrencePattern.FirstDayOfWeek = DayOfWeek.Monday;
                            List<IWeekDay> weekDayList = new List<IWeekDay>();
                            weekDayList.Add(new WeekDay(DayOfWeek.Saturday));
                            weekDayList.Add(new WeekDay(DayOfWeek.Sunday));
                            recurrencePattern.ByDay = weekDayList;
                            while (DayOfWeek.Saturday != result.Value.DayOfWeek && DayOfWeek.Sunday != result.Value.DayOfWeek)
                            {
                                result = result.Value.AddDays(1);
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(matcher.Groups[6].Value))
                        {
                            //结果为重复特定日期（第几天）
                            var resultDay = translateNum(matcher.Groups[6].Value);
                            if (resultDay > 0 && resultDay < 8)
                            {
                                recurrencePattern.FirstDayOfWeek = DayOfWeek.Monday;
                                List<IWeekDay> weekDayList1 = new List<IWeekDay>();
                                //对应DayOfWeek星期天0，星期一1，实际递归结果为1，2，3…7
                                if (resultDay == 1)
                                {
                                    weekDayList1.Add(new WeekDay(DayOfWeek.Monday));
                                }
                                else if (resultDay == 2)
                                {
                                    weekDayList1.Add(new WeekDay(DayOfWeek.Tuesday));
                                }
                                else if (resultDay == 3)
                                {
                                    weekDayList1.Add(new WeekDay(DayOfWeek.Wednesday));
                                }
                                else if (resultDay == 4)
                                {
                                    weekDayList1.Add(new WeekDay(DayOfWeek.Thursday));
                                }
                                else if (resultDay == 5)
                                {
                                    weekDayList1.Add(new WeekDay(DayOfWeek.Friday));
                                }
                                else if (resultDay == 6)
                                {
                                    weekDayList1.Add(new WeekDay(DayOfWeek.Saturday));
                                }
                                else if (resultDay == 7)
                                {
                                    weekDayList1.Add(new WeekDay(DayOfWeek.Sunday));
                                }
                                recurrencePattern.ByDay = weekDayList1;
                            }
                            else if ("天" == matcher.Groups[6].Value || "日" == matcher.Groups[6].Value)
                            {
                                recurrencePattern.FirstDayOfWeek = DayOfWeek.Monday;
                                List<IWeekDay> weekDayList1 = new List<IWeekDay>();
                                weekDayList1.Add(new WeekDay(DayOfWeek.Sunday));
                                recurrencePattern.ByDay = weekDayList1;
                            }

                            for (int i = 0; i <= 7; i++)
                            {
                                if (resultDay == 7)
                                {
                                    resultDay = 0;
                                }
                                if ((int)result.Value.DayOfWeek == resultDay)
                                {
                                    break;
                                }
                                result = result.Value.AddDays(1);
                            }
                        }

                    }
                    else if ("月" == matcher.Groups[3].Value)
                    { // 处理 月
                            recurrencePattern.Frequency = FrequencyType.Monthly;
                        if ("最后一天".Equals(matcher.Groups[5].Value))
                        { // md 识别为了最后一天
                            recurrencePattern.ByMonthDay = new List<int>(new[] { -1 });
                            result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 28);
                            var currentMonth = DateTime.Now.Month;
                            do
                            {
                                result = result.Value.AddDays(1);
                            } while (result.Value.Month == currentMonth);
                            result = result.Value.AddDays(-1);
                        }
                        else if ("第".Equals(matcher.Groups[5].Value) && !string.IsNullOrWhiteSpace(matcher.Groups[6].Value) && !string.IsNullOrWhiteSpace(matcher.Groups[7].Value))
                        { // 处理 第六天
                            recurrencePattern.ByMonthDay = new List<int>(new[] { translateNum(matcher.Groups[6].Value) });
                            result = DayOfMonthOrNext(DateTime.Now, translateNum(matcher.Groups[6].Value));
                            if (result < DateTime.Now.Date)
                            { // 如果每月6号，而当前时间是7号，则设置下一个月的6号
                                result = result.Value.AddMonths(1);
                            }
                        }
                        else if (!string.IsNullOrEmpty(matcher.Groups[6].Value))
                        {
                            recurrencePattern.ByMonthDay = new List<int>(new[] { translateNum(matcher.Groups[6].Value) });
                            result = DayOfMonthOrNext(DateTime.Now, translateNum(matcher.Groups[6].Value));
                            if (result < DateTime.Now.Date)
                            {
                                result = result.Value.AddMonths(1);
                            }
                        }
                    }
                    else if ("年".Equals(matcher.Groups[3].Value))
                    {// 处理 年
                        recurrencePattern.Frequency = FrequencyType.Yearly;
                        everythingPattern = "每年";
                    }
                    parserDueDate.addRecognizeString(string.IsNullOrEmpty(everythingPattern) ? matcher.Groups[0].Value : everythingPattern);
                    parserDueDate.repeatFlag = "RRULE:" + recurrencePattern;
                }
                // Without any 每, a 周末 in the text gives a one-off date on the next Saturday or
                // Sunday. No rule and no recognized text are recorded.
                if (!matcher.Success && !string.IsNullOrWhiteSpace(matchStr))
                {
                    if (string.IsNullOrWhiteSpace(result.ToString()) && matchStr.Contains("周末"))
                    {
                        result = DateTime.Now.Date;
                        result = setCalendarToDefaultTime((DateTime)result);

                        while (DayOfWeek.Saturday != result.Value.DayOfWeek && DayOfWeek.Sunday != result.Value.DayOfWeek)
                        {
                            result = result.Value.AddDays(1);
                        }
                    }
                }
                return result;

            }
        }

        /// <summary>
        /// Digits are parsed directly. Anything int.Parse rejects goes to matchNum, e.g. "十五" → 15.
        /// </summary>
        private static int translateNum(string n)
        {
            try
            {
                return int.Parse(n);
            }
            catch (Exception)
            {
                return matchNum(n);
            }
        }

        /// <summary>
        /// Reads the Chinese number words the patterns accept. Special words come first: 半 → 30, 刻
        /// forms → 15 or 45, 两 → 2, 上/中/下旬 → 1/11/21, 日/天 → 7, 个 → 1. A leading 零 is skipped. 十
        /// splits tens from units, so "二十三" → 2×10 + 3 = 23, "十五" → 15 and "二十" → 20. A single
        /// digit character, Chinese or ASCII, gives its value, and text with no digit gives 0.
        /// </summary>
        private static int matchNum(string str)
        {
            if ("半".Equals(str))
            {
                return 30; // 半就是半小时
            }
            if ("1刻".Equals(str) || "一刻".Equals(str))
            {
                return 15;
            }
            if ("3刻".Equals(str) || "三刻".Equals(str))
            {
                return 45;
            }
            if ("两".Equals(str) || "零两".Equals(str))
            {
                return 2;
            }
            if ("中旬".Equals(str))
            {
                return 11;
            }
            if ("上旬".Equals(str))
            {
                return 1;
            }
            if ("下旬".Equals(str))
            {
                return 21;
            }
            if ("日".Equals(str) || "天".Equals(str))
            {
                return 7;
            }
            if ("个".Equals(str))
            {
                return 1;
            }
            var strs = new[] { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
            var matchs = new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            if (str.IndexOf("零") == 0)
            {
                if (str.Length == 1)
                {
                    return 0;
                }
                return matchNum(str.Substring(1));
            }
            if (str.IndexOf("十") != -1)
            {
                var index = str.IndexOf("十");
                var first = str.Substring(0, index);
                var second = str.Substring(index + 1);
                if (first.Length == 0)
                {
                    return 10 + matchNum(second);
                }
                return matchNum(first) * 10 + matchNum(second);
            }
            for (var i = 0; i < strs.Length; i++)
            {
                if (str.IndexOf(strs[i]) != -1)
                {
                    return i;
                }
            }
            for (var i = 0; i < matchs.Length; i++)
            {
                if (str.IndexOf(matchs[i]) != -1)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds a regex alternation of Chinese numbers up to num: 6, 12, 24, 31 or 60, and any
        /// other value gives the 60 list. Each tier reuses the one below and lists larger numbers
        /// first, so two-character forms such as "十二" are tried before their prefix "十". The single
        /// digits may carry a leading 零.
        /// </summary>
        private static string getChinaNumPattern(int num)
        {
            var pattern = new Dictionary<int, string>();
            pattern.Add(6, "零?六|零?五|零?四|零?三|零?二|零?一");
            pattern.Add(12, "十二|十一|十|零?九|零?八|零?七|" + pattern[6]);
            pattern.Add(24, "二十四|二十三|二十二|二十一|二十|十九|十八|十七|十六|十五|十四|十三|" + pattern[12]);
            pattern.Add(31, "三十一|三十|二十九|二十八|二十七|二十六|二十五|" + pattern[24]);
            pattern.Add(60, "六十|五十九|五十八|五十七|五十六|五十五|五十四|五十三|五十二|五十一|五十|四十九|四十八|四十七|四十六|四十五|四十四|四十三|四十二|四十一|四十|三十九|三十八|三十七|三十六|三十五|三十四|三十三|三十二|" + pattern[31]);
            return !pattern.ContainsKey(num) ? pattern[60] : pattern[num];
        }

    }
}
