using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.ViewModels;
using gartaVia.Views.Time;
using Ical.Net;
using Ical.Net.DataTypes;
using Xunit;

namespace ValvoNix.Tests
{
    public class DatesTests
    {
        private static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);

        // Quick add: a typed title becomes the dates of the new task.
        [Fact]
        public void QuickAddReadsDateTimeAndRepeatFromTitle()
        {
            var parsed = DateParser.Parse("Pay rent tomorrow 3pm every week");
            var timeData = ParseDueDate.ToTimeData(parsed, false);

            Assert.Equal(Tomorrow.AddHours(15), timeData.StartDate);
            Assert.False(timeData.IsAllDay);
            Assert.Equal("RRULE:FREQ=WEEKLY;INTERVAL=1", timeData.RepeatFlag);
            Assert.Equal(new[] { ValvoNixDuration.ON_TIME }, timeData.Reminders.Select(r => r.trigger));
            Assert.Equal("EN", parsed.lang);
            Assert.Equal(new[] { "every week", "3pm", "tomorrow" }, parsed.RecognizeStrings.Select(s => s.Trim()));
        }

        [Fact]
        public void TitleWithoutDateGivesNoDate()
        {
            var parsed = DateParser.Parse("Buy milk");

            Assert.True(Utils.IsEmptyDate(parsed.DueDate));
            Assert.Empty(parsed.RecognizeStrings);
            Assert.Null(parsed.getRepeatFlag());
            Assert.Null(DateParser.Parse("   "));
            Assert.Null(TitleParser.parse("tomorrow", new List<string> { "tomorrow" }));

            // Every long number is taken out before dates are read, and 每个 with no unit names no repeat.
            var numbers = DateParser.Parse("Order 12345 67890 12 25");
            Assert.True(Utils.IsEmptyDate(numbers.DueDate));
            Assert.Empty(numbers.RecognizeStrings);
            var everyone = DateParser.Parse("每个人都要来");
            Assert.Null(everyone.getRepeatFlag());
            Assert.True(Utils.IsEmptyDate(everyone.DueDate));
        }

        [Fact]
        public void IgnoredWordsAreNotRead()
        {
            var parsed = TitleParser.parse("Read Friday tomorrow", new List<string> { "Friday" });

            Assert.Equal(Tomorrow, parsed.dueDate);
            Assert.DoesNotContain(parsed.RecognizeStrings, s => s.Contains("Friday"));
        }

        [Fact]
        public void DateAloneIsAllDayWithoutReminderUnlessTitleAsksForOne()
        {
            var parsed = DateParser.Parse("Renew passport tomorrow");

            var plain = ParseDueDate.ToTimeData(parsed, false);
            Assert.Equal(Tomorrow, plain.StartDate);
            Assert.True(plain.IsAllDay);
            Assert.Empty(plain.Reminders);

            var reminded = ParseDueDate.ToTimeData(parsed, true);
            Assert.Equal(new[] { ValvoNixDuration.ON_TIME }, reminded.Reminders.Select(r => r.trigger));
        }

        [Fact]
        public void SpanAfterNowBecomesTimedDate()
        {
            var before = DateTime.Now;
            var parsed = DateParser.Parse("Check the oven in 3 hours");
            var timeData = ParseDueDate.ToTimeData(parsed, false);

            Assert.InRange(timeData.StartDate.Value, before.AddHours(3), DateTime.Now.AddHours(3));
            Assert.False(timeData.IsAllDay);
            Assert.Equal(new[] { "in 3 hours" }, parsed.RecognizeStrings);

            // Weeks count as days when the span is added to now.
            var weeks = DateParser.Parse("Follow up in 2 weeks");
            Assert.Equal(DateTime.Today.AddDays(14), weeks.dueDate.Date);
        }

        [Fact]
        public void ReminderAheadOfTimeAddsItsTrigger()
        {
            var parsed = DateParser.Parse("Call mom tomorrow 9am remind me 30 minutes early");
            var timeData = ParseDueDate.ToTimeData(parsed, false);

            Assert.Equal(Tomorrow.AddHours(9), timeData.StartDate);
            Assert.Equal(new[] { ValvoNixDuration.ON_TIME, "TRIGGER:-PT30M" }, timeData.Reminders.Select(r => r.trigger));
        }

        [Fact]
        public void ChineseTitleIsReadInChinese()
        {
            var parsed = DateParser.Parse("明天下午3点开会");

            Assert.Equal("CN", parsed.lang);
            Assert.Equal(Tomorrow.AddHours(15), parsed.dueDate);
            Assert.Equal(ValvoNixDuration.ON_TIME, parsed.reminder);

            // A Chinese title whose date is written in English is read in English.
            var english = DateParser.Parse("开会 tomorrow 3pm");
            Assert.Equal(("EN", Tomorrow.AddHours(15)), (english.lang, english.dueDate));
        }

        [Theory]
        [InlineData("Water plants every 2 days", FrequencyType.Daily, 2)]
        [InlineData("Team sync every other week", FrequencyType.Weekly, 2)]
        [InlineData("Backup monthly", FrequencyType.Monthly, 1)]
        [InlineData("Taxes every year", FrequencyType.Yearly, 1)]
        public void RepeatWordsGiveRuleThatReadsBack(string title, FrequencyType frequency, int interval)
        {
            var parsed = DateParser.Parse(title);
            var rule = new RecurrencePattern(parsed.getRepeatFlag());

            Assert.StartsWith("RRULE:", parsed.getRepeatFlag());
            Assert.Equal(frequency, rule.Frequency);
            Assert.Equal(interval, rule.Interval);
            Assert.Equal(DateTime.Today, parsed.dueDate);
        }

        // A rule from the server or another device may repeat by any RRULE frequency.
        [Fact]
        public void RuleOfEveryFrequencyIsReadAndWrittenBack()
        {
            foreach (var freq in new[] { "SECONDLY", "MINUTELY", "HOURLY", "DAILY", "WEEKLY", "MONTHLY", "YEARLY" })
            {
                var rule = new RecurrencePattern("RRULE:FREQ=" + freq + ";INTERVAL=2");
                Assert.Equal(2, rule.Interval);
                Assert.Equal("FREQ=" + freq + ";INTERVAL=2", rule.ToString());
            }
        }

        [Fact]
        public void WeekdayAndMonthEndRepeatsNameTheirDays()
        {
            var weekdays = DateParser.Parse("Standup every weekday");
            var rule = new RecurrencePattern(weekdays.getRepeatFlag());
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday },
                rule.ByDay.Select(d => d.DayOfWeek));
            Assert.Equal(DayOfWeek.Monday, rule.FirstDayOfWeek);
            Assert.NotEqual(DayOfWeek.Saturday, weekdays.dueDate.DayOfWeek);
            Assert.NotEqual(DayOfWeek.Sunday, weekdays.dueDate.DayOfWeek);

            var monthEnd = DateParser.Parse("Pay bills last day of every month");
            Assert.Equal(new[] { -1 }, new RecurrencePattern(monthEnd.getRepeatFlag()).ByMonthDay);
            Assert.Equal(DateTime.Today.Month, monthEnd.dueDate.Month);
            Assert.NotEqual(DateTime.Today.Month, monthEnd.dueDate.AddDays(1).Month);

            var fifth = DateParser.Parse("Pay rent 5th every month");
            Assert.Equal(new[] { 5 }, new RecurrencePattern(fifth.getRepeatFlag()).ByMonthDay);
            Assert.Equal(5, fifth.dueDate.Day);
        }

        [Fact]
        public void LunarRepeatCountsLeapMonthAsTheMonthItRepeats()
        {
            // 2024-02-10 is the first day of the first lunar month; 2023 has a leap second month, so
            // 2023-05-01 (the 12th of the fourth month in that year's count) is in the third month.
            Assert.Equal("LUNAR:FREQ=YEARLY;INTERVAL=1;BYMONTH=1;BYMONTHDAY=1", RepeatUtils.GetLunarRepeatFlag(new DateTime(2024, 2, 10)));
            Assert.Equal("LUNAR:FREQ=YEARLY;INTERVAL=1;BYMONTH=3;BYMONTHDAY=12", RepeatUtils.GetLunarRepeatFlag(new DateTime(2023, 5, 1)));
        }

        [Theory]
        [InlineData(0, 0, 0, 0, 0, 30, 0, false, "TRIGGER:-PT30M")]
        [InlineData(0, 0, 0, 1, 0, 0, 0, false, "TRIGGER:-P1D")]
        [InlineData(0, 0, 2, 0, 0, 0, 0, false, "TRIGGER:-P2W")]
        [InlineData(0, 0, 0, 0, 1, 30, 0, false, "TRIGGER:-PT1H30M")]
        [InlineData(0, 0, 0, 0, 0, 0, 0, true, "TRIGGER:PT0S")]
        [InlineData(0, 0, 0, 0, 0, 0, 30, true, "TRIGGER:PT30S")]
        public void DurationIsWrittenAsTrigger(int years, int months, int weeks, int days, int hours, int minutes, int seconds, bool positive, string trigger)
        {
            var duration = new ValvoNixDuration(years, months, weeks, days, hours, minutes, seconds);
            duration.setIsPositive(positive);

            Assert.Equal(trigger, duration.ToString());
        }

        [Fact]
        public void QuickAddReturnsToItsStartingValuesAfterEachTask()
        {
            var model = new AddTaskViewModel { ProjectId = "inbox", Priority = 1, TimeData = new TimeData { StartDate = DateTime.Today } };
            model.Init();
            model.TimeData = ParseDueDate.ToTimeData(DateParser.Parse("Report tomorrow 9am"), false);
            model.ProjectId = "work";
            model.Priority = 5;
            model.DateTemplate = "*Tomorrow ";

            model.Reset();

            Assert.Equal(("inbox", 1, string.Empty), (model.ProjectId, model.Priority, model.DateTemplate));
            Assert.Equal(DateTime.Today, model.TimeData.StartDate);
            Assert.True(model.TimeData.IsDefault);
            model.TimeData.StartDate = Tomorrow;
            Assert.Equal(DateTime.Today, model.OriginalTimeData.StartDate);
        }

        [Fact]
        public void ZoneTimesGoThereAndBackAndUnknownZonesLeaveThem()
        {
            var time = new DateTime(2024, 7, 1, 9, 30, 0);
            var zone = TimeZoneInfo.GetSystemTimeZones().First(z => z.BaseUtcOffset != TimeZoneInfo.Local.BaseUtcOffset).Id;
            var data = new TimeData { StartDate = time, TimeZone = new TimeZoneViewModel(zone) };

            var there = TimeZoneUtils.TransferToSelectedTimeZoneTime(data);
            Assert.NotEqual(time, there.StartDate);
            Assert.Equal(time, data.StartDate);
            Assert.Equal(time, TimeZoneUtils.TransferToLocalTime(there).StartDate);
            Assert.Equal(time, TimeZoneUtils.ToLocalTime(time, "No/Such_Zone"));
        }
    }
}
