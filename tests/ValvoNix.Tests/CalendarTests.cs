using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.LunarUtils;
using gartaVia.ViewModels;
using gartaVia.Views.Calendar;
using Xunit;

namespace ValvoNix.Tests
{
    public class CalendarGridTests
    {
        [Theory]
        [InlineData("2024-09-15", 0, "2024-09-01")] // the 1st is the week's first day
        [InlineData("2024-09-15", 1, "2024-08-26")] // weeks from Monday: back to the Monday before
        [InlineData("2025-10-31", 0, "2025-09-28")]
        [InlineData("2025-10-31", 1, "2025-09-29")]
        [InlineData("2025-10-31", -1, "2025-09-27")] // weeks from Saturday
        [InlineData("2025-10-31", 6, "2025-09-27")]
        public void TheMonthGridStartsOnTheWeeksFirstDayOnOrBeforeThe1st(string date, int weekFromDiff, string expected)
        {
            var start = GeoHelper.GetMonthStartDate(DateTime.Parse(date), weekFromDiff);

            Assert.Equal(DateTime.Parse(expected), start);
            var first = new DateTime(DateTime.Parse(date).Year, DateTime.Parse(date).Month, 1);
            Assert.True(start.AddDays(GeoHelper.MonthDays) > first.AddMonths(1).AddDays(-1));
        }

        [Fact]
        public void AWeekPositionTurnsIntoItsDayAndQuarterOfAnHour()
        {
            var monday = new DateTime(2025, 10, 27);
            const double width = 100;

            // x 330 is in the fourth column; the sections hand on its left edge less 2 px.
            var left = GeoHelper.CalHorizontalOffset(330, width);
            Assert.Equal(GeoHelper.TimeLineWidth + 200, left);
            Assert.Equal(monday.AddDays(2), GeoHelper.TranslateDate(left - 2, monday, width));
            Assert.Equal(monday.AddDays(6), GeoHelper.TranslateDate(GeoHelper.CalHorizontalOffset(5000, width) - 2, monday, width));
            Assert.Null(GeoHelper.TranslateDate(GeoHelper.TimeLineWidth + 700, monday, width));

            // 88 px an hour: 10:20 is drawn at 909 px and snaps back to 10:15; the day ends at 23:45.
            Assert.Equal(615, GeoHelper.TranslateMinute(GeoHelper.MinuteToY(620)));
            Assert.Equal(0, GeoHelper.TranslateMinute(-40));
            Assert.Equal(1425, GeoHelper.TranslateMinute(GeoHelper.DayHeight + 100));
        }
    }

    public class CalendarWeekLayoutTests
    {
        private static CalendarDisplayModel Timed(string id, DateTime start, DateTime? due)
        {
            return new CalendarDisplayModel { id = id, taskId = id, startDate = start, dueDate = due, isAllDay = false };
        }

        [Fact]
        public void ATimedTaskIsCutToTheDayAndOneWithoutDueDateIsHalfAnHour()
        {
            var day = new DateTime(2025, 10, 28);

            var overnight = TaskCellViewModel.Build(Timed("a", day.AddHours(-2), day.AddHours(1)), day);
            Assert.Equal(day, overnight.DisplayStartDate);
            Assert.Equal(0, overnight.Top);
            Assert.Equal(88, overnight.Height, 3);
            Assert.Equal(string.Empty, overnight.ItemId);

            var point = TaskCellViewModel.Build(Timed("b", day.AddHours(9), null), day);
            Assert.Equal(GeoHelper.MinuteToY(540), point.Top, 3);
            Assert.Equal(44, point.Height, 3);

            var item = TaskCellViewModel.Build(new CalendarDisplayModel { id = "i", taskId = "t", type = 1, startDate = day.AddHours(23).AddMinutes(50) }, day);
            Assert.Equal("i", item.ItemId);
            Assert.Equal("t", item.TaskId);
        }

        [Fact]
        public void OverlappingTasksShareTheColumnAndOthersKeepItWhole()
        {
            var day = new DateTime(2025, 10, 28);
            var first = TaskCellViewModel.Build(Timed("a", day.AddHours(9), day.AddHours(11)), day);
            var second = TaskCellViewModel.Build(Timed("b", day.AddHours(10), day.AddHours(12)), day);
            var third = TaskCellViewModel.Build(Timed("c", day.AddHours(11), day.AddHours(13)), day);
            var alone = TaskCellViewModel.Build(Timed("d", day.AddHours(15), null), day);
            var model = new WeekDayCellViewModel { Date = day, Cells = new List<TaskCellViewModel> { alone, third, second, first } };

            model.Layout();

            // The third starts as the first ends, so it takes the first's column again.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { first.Column, second.Column, third.Column });
            Assert.All(new[] { first, second, third }, cell => Assert.Equal(2, cell.ColumnCount));
            Assert.Equal(0, alone.Column);
            Assert.Equal(1, alone.ColumnCount);
        }

        [Fact]
        public void ATaskOverSeveralDaysHasAHeadBodyAndTailAndTitlesOnEachRow()
        {
            var task = new CalendarDisplayModel
            {
                id = "a", taskId = "a", title = "trip", isAllDay = true,
                startDate = new DateTime(2025, 10, 25), dueDate = new DateTime(2025, 10, 28)
            };
            var rowStart = new DateTime(2025, 10, 26);

            // An all-day due date is the midnight after the last day.
            Assert.Equal(new DateTime(2025, 10, 27), CalendarDisplayViewModel.GetLastDay(task));
            var head = CalendarDisplayViewModel.Build(task, new DateTime(2025, 10, 25), rowStart.AddDays(-7));
            var body = CalendarDisplayViewModel.Build(task, rowStart, rowStart);
            var tail = CalendarDisplayViewModel.Build(task, new DateTime(2025, 10, 27), rowStart);
            Assert.Equal(new[] { DateSpanType.Head, DateSpanType.Body, DateSpanType.Tail }, new[] { head.DateSpan, body.DateSpan, tail.DateSpan });
            Assert.True(head.ShowTitle && body.ShowTitle);
            Assert.False(tail.ShowTitle);

            var single = new CalendarDisplayModel { id = "b", startDate = new DateTime(2025, 10, 27, 9, 0, 0), dueDate = new DateTime(2025, 10, 27, 10, 0, 0) };
            Assert.Equal(DateSpanType.Full, CalendarDisplayViewModel.Build(single, new DateTime(2025, 10, 27), rowStart).DateSpan);
        }
    }

    public class LunarAndHolidayTests
    {
        [Fact]
        public void TheLunarDateItsFestivalsAndTheSolarTermsAreFound()
        {
            var newYear = new ChineseCalendar(new DateTime(2025, 1, 29));
            Assert.Equal(1, newYear.ChineseDay);
            Assert.Equal("正月", newYear.ChineseMonthString);
            Assert.Equal("初一", newYear.ChineseDayString);
            Assert.Equal("春节", newYear.ChineseCalendarHoliday);
            Assert.Equal("除夕", new ChineseCalendar(new DateTime(2025, 1, 28)).ChineseCalendarHoliday);
            Assert.Equal("中秋节", new ChineseCalendar(new DateTime(2024, 9, 17)).ChineseCalendarHoliday);

            // 2023 had a second second month.
            var leap = new ChineseCalendar(new DateTime(2023, 3, 22));
            Assert.True(leap.IsLeapMonth);
            Assert.Equal("闰二月", leap.ChineseMonthString);
            Assert.Equal(string.Empty, new ChineseCalendar(new DateTime(2023, 4, 4)).ChineseCalendarHoliday);
            Assert.Equal("二十", new ChineseCalendar(new DateTime(2023, 4, 10)).ChineseDayString);

            Assert.Equal("清明", new ChineseCalendar(new DateTime(2025, 4, 4)).ChineseTwentyFourDay);
            Assert.Equal("冬至", new ChineseCalendar(new DateTime(2024, 12, 21)).ChineseTwentyFourDay);
            Assert.Equal(string.Empty, new ChineseCalendar(new DateTime(2024, 12, 22)).ChineseTwentyFourDay);
            Assert.Equal("国庆节", new ChineseCalendar(new DateTime(2025, 10, 1)).DateHoliday);
            Assert.Equal("母亲节", new ChineseCalendar(new DateTime(2025, 5, 11)).WeekDayHoliday);
        }

        [Fact]
        public void ADayOutsideTheLunarCalendarHasNothingToShow()
        {
            var calendar = new ChineseCalendar(new DateTime(1800, 1, 1));

            Assert.Equal(default, calendar.Date);
            Assert.Equal(string.Empty, calendar.ChineseMonthString + calendar.ChineseDayString + calendar.ChineseCalendarHoliday
                                       + calendar.DateHoliday + calendar.WeekDayHoliday + calendar.ChineseTwentyFourDay);
        }

        [Fact]
        public void TheHolidaysOfChinaAndJapanFollowTheirRules()
        {
            var year = DateTime.Today.Year;
            var holidays = HolidayManager.GetCacheHolidays(new DateTime(year, 1, 1), new DateTime(year, 12, 31));
            List<DateTime> Days(HolidayRegion region, string name) =>
                holidays.Where(h => h.region == region && h.name == name).Select(h => h.date).ToList();

            Assert.Equal(Enumerable.Range(1, 3).Select(day => new DateTime(year, 10, day)), Days(HolidayRegion.cn, "国庆节").Where(d => d.Year == year));
            var springFestival = Days(HolidayRegion.cn, "春节").Where(d => d.Year == year).ToList();
            Assert.Equal(3, springFestival.Count);
            Assert.Equal("春节", new ChineseCalendar(springFestival[0]).ChineseCalendarHoliday);
            Assert.Equal("除夕", new ChineseCalendar(springFestival[0].AddDays(-1)).ChineseCalendarHoliday);
            Assert.Contains(springFestival[0].AddDays(-1), Days(HolidayRegion.cn, "除夕"));

            var comingOfAge = Days(HolidayRegion.jp, "成人の日").Single(d => d.Year == year);
            Assert.Equal(DayOfWeek.Monday, comingOfAge.DayOfWeek);
            Assert.InRange(comingOfAge.Day, 8, 14);
            Assert.Contains(Days(HolidayRegion.jp, "春分の日").Single(d => d.Year == year).Day, new[] { 20, 21 });
            // A holiday on a Sunday gives the next free day off.
            foreach (var sunday in holidays.Where(h => h.region == HolidayRegion.jp && h.date.DayOfWeek == DayOfWeek.Sunday))
            {
                var next = sunday.date.AddDays(1);
                while (holidays.Any(h => h.region == HolidayRegion.jp && h.date == next && h.name != "振替休日")) next = next.AddDays(1);
                Assert.Contains(holidays, h => h.region == HolidayRegion.jp && h.date == next && h.name == "振替休日");
            }
        }
    }
}

namespace ValvoNix.Tests
{
    public class CalendarRepeatTests
    {
        private static RepeatTaskModel Task(string flag, DateTime start, DateTime? due, bool allDay = false)
        {
            return new RepeatTaskModel { TaskId = "t", Title = "repeat", StartDate = start, DueDate = due, IsAllDay = allDay, Color = "#FF4CA1FF", RepeatFlag = flag };
        }

        private static List<DateTime> Starts(IEnumerable<CalendarDisplayModel> models)
        {
            return models.Select(m => m.startDate.Value).ToList();
        }

        [Fact]
        public void TheOccurrencesInTheRangeKeepTheTasksTimeAndLength()
        {
            var task = Task("RRULE:FREQ=DAILY;INTERVAL=1", new DateTime(2025, 10, 1, 9, 0, 0), new DateTime(2025, 10, 1, 10, 0, 0));

            var models = gartaVia.Dal.TaskDao.GetDerivativeTasks(new DateTime(2025, 10, 6), new DateTime(2025, 10, 13),
                new List<RepeatTaskModel> { task }, new List<HolidayModel>());

            Assert.Equal(Enumerable.Range(6, 7).Select(day => new DateTime(2025, 10, day, 9, 0, 0)), Starts(models));
            Assert.All(models, m =>
            {
                Assert.True(m.derivative);
                Assert.Equal("t", m.id);
                Assert.Equal(0, m.type);
                Assert.Equal(TimeSpan.FromHours(1), m.dueDate - m.startDate);
                Assert.Equal("#FF4CA1FF", m.color);
            });
        }

        [Fact]
        public void CountSkipsAndSpansDecideWhichOccurrencesShow()
        {
            var range = (from: new DateTime(2025, 9, 29), to: new DateTime(2025, 10, 13));

            // COUNT includes the task's own date: two more.
            var counted = Task("RRULE:FREQ=WEEKLY;BYDAY=MO,WE;COUNT=3", new DateTime(2025, 9, 29), null, true);
            Assert.Equal(new[] { new DateTime(2025, 10, 1), new DateTime(2025, 10, 6) },
                Starts(gartaVia.Dal.TaskDao.GetDerivativeTasks(range.from, range.to, new List<RepeatTaskModel> { counted }, null)));

            // Work days only: no weekends and no Chinese public holidays (a Japanese one does not count).
            var holidays = new[] { 1, 2, 3, 6 }.Select(day => new HolidayModel { date = new DateTime(2025, 10, day), region = HolidayRegion.cn })
                .Append(new HolidayModel { date = new DateTime(2025, 10, 8), region = HolidayRegion.jp }).ToList();
            var workDays = Task("RRULE:FREQ=DAILY;INTERVAL=1;TT_SKIP=HOLIDAY,WEEKEND", new DateTime(2025, 9, 29), null, true);
            Assert.Equal(new[] { 30 }.Select(day => new DateTime(2025, 9, day)).Concat(new[] { 7, 8, 9, 10 }.Select(day => new DateTime(2025, 10, day))),
                Starts(gartaVia.Dal.TaskDao.GetDerivativeTasks(range.from, range.to, new List<RepeatTaskModel> { workDays }, holidays)));

            // A yearly three-day task shows from the occurrence that began before the range and ends in it.
            var trip = Task("RRULE:FREQ=YEARLY", new DateTime(2024, 12, 30), new DateTime(2025, 1, 2), true);
            var models = gartaVia.Dal.TaskDao.GetDerivativeTasks(new DateTime(2026, 1, 1), new DateTime(2026, 2, 1), new List<RepeatTaskModel> { trip }, null);
            Assert.Equal(new[] { new DateTime(2025, 12, 30) }, Starts(models));
            Assert.Equal(new DateTime(2026, 1, 2), models[0].dueDate);

            // A rule that has ended gives nothing.
            var ended = Task("RRULE:FREQ=DAILY;UNTIL=20251001T000000Z", new DateTime(2025, 9, 29), null, true);
            Assert.Equal(new[] { new DateTime(2025, 9, 30), new DateTime(2025, 10, 1) },
                Starts(gartaVia.Dal.TaskDao.GetDerivativeTasks(range.from, range.to, new List<RepeatTaskModel> { ended }, null)));
        }

        [Fact]
        public async System.Threading.Tasks.Task AYearBeyondNextHasItsHolidaysToSkip()
        {
            // As the month and week views ask: the holidays of the range, then the occurrences.
            var october = new DateTime(DateTime.Today.Year + 3, 10, 1);
            var holidays = await HolidayManager.GetRecentHolidays(october, october.AddDays(7));
            var daily = Task("RRULE:FREQ=DAILY;INTERVAL=1;TT_SKIP=HOLIDAY", october.AddDays(-1), null, true);
            var starts = Starts(gartaVia.Dal.TaskDao.GetDerivativeTasks(october, october.AddDays(7), new List<RepeatTaskModel> { daily }, holidays));

            Assert.DoesNotContain(starts, day => day.Day <= 3);
            // The 4th to the 7th, less the mid-autumn day if it falls among them.
            Assert.InRange(starts.Count, 3, 4);
        }
    }
}

namespace ValvoNix.Tests
{
    [Collection("Db")]
    public class CalendarSubscriptionTests : IAsyncLifetime
    {
        private readonly string _path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vn-" + Guid.NewGuid().ToString("N") + ".db");

        private const string Feed = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\n"
            + "BEGIN:VEVENT\r\nUID:a\r\nSUMMARY:Holiday\\, all \r\n day\r\nDTSTART;VALUE=DATE:20250310\r\nDTEND;VALUE=DATE:20250312\r\nEND:VEVENT\r\n"
            + "BEGIN:VEVENT\r\nSUMMARY:Call\r\nDTSTART;TZID=Asia/Tokyo:20250311T180000\r\nDTEND:20250311T100000Z\r\nEND:VEVENT\r\n"
            + "BEGIN:VEVENT\r\nSUMMARY:Broken\r\nDTSTART:2025-03-11 nine\r\nEND:VEVENT\r\n"
            + "BEGIN:VEVENT\r\nSUMMARY:Clock change\r\nDTSTART;TZID=Europe/Berlin:20250330T023000\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

        public async System.Threading.Tasks.Task InitializeAsync()
        {
            CalleBex.Connection.DbConnection = new SQLite.SQLiteAsyncConnection(_path);
            await CalleBex.Connection.DbConnection.CreateTableAsync<ObdaNo.CalendarConnectInfo>();
            GaldeTo.GlobalSettings.UserId = "me";
        }

        public async System.Threading.Tasks.Task DisposeAsync()
        {
            await CalleBex.Connection.DbConnection.CloseAsync();
            System.IO.File.Delete(_path);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheEventsOfEachAddressShowReadOnlyAndGoWithIt()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                // The feed, and nothing at any other path; the five requests that the test makes.
                for (var i = 0; i < 5; i++)
                {
                    var context = await listener.GetContextAsync();
                    var found = context.Request.Url.AbsolutePath == "/feed.ics";
                    context.Response.StatusCode = found ? 200 : 404;
                    var body = System.Text.Encoding.UTF8.GetBytes(found ? Feed : "");
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
            try
            {
                var feed = new ObdaNo.CalendarConnectInfo { id = "feed", account = address + "feed.ics", userId = "me" };
                await CalleBex.Connection.DbConnection.InsertAllAsync(new[] { feed, new ObdaNo.CalendarConnectInfo { id = "gone", account = address + "gone.ics", userId = "me" } });
                var march = new DateTime(2025, 3, 1);

                // The address that can't be fetched gives nothing, and the broken event is left out.
                var events = (await SubscribedCalendars.GetEvents(march, march.AddMonths(1))).OrderBy(e => e.startDate).ToList();
                Assert.Equal(new[] { "Holiday, all day", "Call", "Clock change" }, events.Select(e => e.title));
                Assert.Equal((new DateTime(2025, 3, 10), new DateTime(2025, 3, 12), true), (events[0].startDate.Value, events[0].dueDate.Value, events[0].isAllDay.Value));
                var nineUtc = new DateTime(2025, 3, 11, 9, 0, 0, DateTimeKind.Utc).ToLocalTime();
                Assert.Equal((nineUtc, nineUtc.AddHours(1), false), (events[1].startDate.Value, events[1].dueDate.Value, events[1].isAllDay.Value));
                // Berlin skips 02:00 to 03:00 that day: 02:30 is read at the winter offset, 01:30 UTC.
                Assert.Equal(new DateTime(2025, 3, 30, 1, 30, 0, DateTimeKind.Utc).ToLocalTime(), events[2].startDate);
                // Drawn only: no task to open, and like a repeat's occurrence it neither moves nor resizes.
                Assert.All(events.Select(e => CalendarDisplayViewModel.Build(e, e.startDate.Value, march)), bar => Assert.True(bar.IsDerivative && bar.TaskId == null));
                Assert.Empty(await SubscribedCalendars.GetEvents(march.AddMonths(1), march.AddMonths(2)));

                await CalleBex.CalendarConnectInfoDao.DeleteConnectsAsync(new List<ObdaNo.CalendarConnectInfo> { feed });
                Assert.Empty(await SubscribedCalendars.GetEvents(march, march.AddMonths(1)));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
