using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CalleBex;
using GaldeTo;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util;
using gartaVia.Views.Habit;
using gartaVia.Views.Pomo;
using Newtonsoft.Json.Linq;
using ObdaNo;
using SQLite;
using Xunit;

namespace ValvoNix.Tests
{
    public class FocusPieceTests
    {
        private static readonly DateTime T0 = new DateTime(2026, 3, 2, 9, 0, 0);

        [Fact]
        public void ASessionIsCutIntoPiecesAndItsPausesAreNotFocus()
        {
            var handler = new FocusPieceHandler();
            handler.Start(new FocusPieceModel { Id = "t1" }, T0);
            handler.Pause(T0.AddMinutes(10));
            handler.Resume(T0.AddMinutes(15));
            handler.Switch(new FocusPieceModel { Id = "h1", IsHabit = true }, T0.AddMinutes(20));
            handler.Stop(T0.AddMinutes(30));

            Assert.Equal(new[] { "t1", PomoHelper.StartPause, "t1", "h1" }, handler.Pieces.Select(p => p.Id));
            Assert.Equal(new[] { false, false, false, true }, handler.Pieces.Select(p => p.IsHabit));
            Assert.All(handler.Pieces, p => Assert.NotNull(p.EndTime));
            Assert.Equal(25 * 60, handler.GetFocusSeconds(T0.AddHours(1)));
        }

        [Fact]
        public void AnOpenPieceCountsUpToNowAndAChangeWhilePausedShowsFromTheResume()
        {
            var handler = new FocusPieceHandler();
            handler.Start(null, T0);
            Assert.Equal(300, handler.GetFocusSeconds(T0.AddMinutes(5)));
            handler.Pause(T0.AddMinutes(5));
            handler.Pause(T0.AddMinutes(6));
            handler.Switch(new FocusPieceModel { Id = "t2" }, T0.AddMinutes(7));
            Assert.True(handler.IsPaused);
            handler.Resume(T0.AddMinutes(8));

            Assert.Equal(new string[] { null, PomoHelper.StartPause, "t2" }, handler.Pieces.Select(p => p.Id));
            Assert.Equal(360, handler.GetFocusSeconds(T0.AddMinutes(9)));
            handler.Start(new FocusPieceModel { Id = "t3" }, T0.AddHours(1));
            Assert.Equal("t3", Assert.Single(handler.Pieces).Id);
        }
    }

    public class HabitStatisticsTests
    {
        private static HabitCheckInModel CheckIn(string stamp, double value, double goal = 1)
        {
            return new HabitCheckInModel { CheckinStamp = stamp, Value = value, Goal = goal };
        }

        [Fact]
        public void AWeeklyRulePlansItsWeekdaysUpToToday()
        {
            var info = HabitStatisticsUtils.GetPlanDaysInMonth("RRULE:FREQ=WEEKLY;BYDAY=MO,WE,FR", new DateTime(2025, 9, 1), new DateTime(2025, 9, 30));
            Assert.Equal((new DateTime(2025, 9, 1), new DateTime(2025, 9, 30), 13), (info.StartDate, info.EndDate, info.Count));

            var future = HabitStatisticsUtils.GetPlanDaysInMonth("RRULE:FREQ=DAILY;INTERVAL=1", DateTime.Today.AddDays(-2), DateTime.Today.AddDays(10));
            Assert.Equal((DateTime.Today, 3), (future.EndDate, future.Count));
        }

        [Fact]
        public void ADailyRuleWithAnIntervalPlansEveryNthDayFromTheStart()
        {
            Assert.Equal(5, HabitStatisticsUtils.GetPlanDaysInMonth("RRULE:FREQ=DAILY;INTERVAL=3", new DateTime(2025, 1, 1), new DateTime(2025, 1, 14)).Count);
            Assert.Equal(14, HabitStatisticsUtils.GetPlanDaysInMonth("RRULE:FREQ=WEEKLY;TT_TIMES=3", new DateTime(2025, 1, 1), new DateTime(2025, 1, 14)).Count);
        }

        [Fact]
        public void TheBestStreakSkipsUnplannedDaysAndBreaksOnAMissedOrUnfinishedOne()
        {
            const string rule = "RRULE:FREQ=WEEKLY;BYDAY=MO,WE,FR";
            var checkIns = new List<HabitCheckInModel>
            {
                CheckIn("20250901", 1), CheckIn("20250903", 1), CheckIn("20250905", 1), CheckIn("20250908", 1),
                CheckIn("20250910", 0.5), CheckIn("20250912", 1), CheckIn("20250915", 1)
            };
            Assert.Equal(4, HabitStatisticsUtils.GetBestStreakDays(rule, checkIns));
            Assert.Equal(0, HabitStatisticsUtils.GetBestStreakDays(rule, new List<HabitCheckInModel> { CheckIn("20250901", 0) }));
        }
    }

    [Collection("Db")]
    public class SnoozeTests : IAsyncLifetime
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "vn-" + Guid.NewGuid().ToString("N") + ".db");

        public async Task InitializeAsync()
        {
            Connection.DbConnection = new SQLiteAsyncConnection(_path);
            await Connection.DbConnection.CreateTablesAsync(CreateFlags.None, typeof(ReminderTimeModel), typeof(ReminderDelayModel));
            GlobalSettings.UserId = "me";
        }

        public async Task DisposeAsync()
        {
            await Connection.DbConnection.CloseAsync();
            File.Delete(_path);
        }

        [Fact]
        public async Task ASnoozedReminderFallsDueOnceAtItsMinute()
        {
            var next = new DateTime(2026, 3, 2, 9, 15, 42);
            await TaskDueList.Snooze(new TaskDueModel { id = "t1", dueDate = next });

            var delay = Assert.Single(await ReminderDelayDao.GetDelayModelById("t1", TaskDueList.DelayType));
            Assert.Equal(next, delay.NextTime);
            Assert.Empty(await TaskDueList.TakeDue(next.AddMinutes(-10), new DateTime(2026, 3, 2, 9, 14, 59)));
            var due = Assert.Single(await TaskDueList.TakeDue(new DateTime(2026, 3, 2, 9, 14, 59), next));
            Assert.Equal(("t1", TaskDueList.SnoozeType, new DateTime(2026, 3, 2, 9, 15, 0)), (due.EntityId, due.Type, due.Time));
            Assert.Empty(await TaskDueList.TakeDue(next.AddMinutes(-10), next.AddMinutes(10)));
            Assert.Empty(await ReminderDelayDao.GetDelayModelById("t1", TaskDueList.DelayType));
        }

        [Fact]
        public async Task ASecondSnoozeReplacesTheFirstAndATasksOwnReminderStays()
        {
            var t0 = new DateTime(2026, 3, 2, 9, 0, 0);
            await ReminderTimeDao.AddReminderTimes(new List<ReminderTimeModel> { new ReminderTimeModel("t1", TaskDueList.TaskType, t0.AddMinutes(30).Ticks) });
            await TaskDueList.Snooze(new TaskDueModel { id = "t1", dueDate = t0.AddMinutes(15) });
            await TaskDueList.Snooze(new TaskDueModel { id = "t1", dueDate = t0.AddHours(1) });

            Assert.Single(await ReminderDelayDao.GetDelayModelById("t1", TaskDueList.DelayType));
            Assert.Equal(TaskDueList.TaskType, Assert.Single(await TaskDueList.TakeDue(t0, t0.AddMinutes(45))).Type);
            Assert.Equal(TaskDueList.SnoozeType, Assert.Single(await TaskDueList.TakeDue(t0.AddMinutes(45), t0.AddHours(2))).Type);
        }
    }

    [CollectionDefinition(Name, DisableParallelization = true)]
    public class FocusServerCollection
    {
        public const string Name = "FocusServer";
    }

    /// <summary>
    /// FocusSync against a server of its own (so this collection runs alone: the ServerUrl setting
    /// and CalleBex's connection are one for the whole process).
    /// </summary>
    [Collection(FocusServerCollection.Name)]
    public class FocusSyncTests : IAsyncLifetime
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "vn-" + Guid.NewGuid().ToString("N") + ".db");
        private string _serverUrl;
        private LocalServerFixture _server;

        public async Task InitializeAsync()
        {
            Connection.DbConnection = new SQLiteAsyncConnection(_path);
            await Connection.DbConnection.CreateTablesAsync(CreateFlags.None, typeof(FocusOptionModel), typeof(TimerStatisticsModel));
            _serverUrl = Settings.Default.ServerUrl;
            _server = new LocalServerFixture();
            var user = await NetWork.GetHttpWebRequest("/api/v2/user/signon/third", "{\"mode\":\"login_QQ\",\"openId\":\"focus\"}", null, null, "POST", false, false);
            Settings.Default.LoginUserAuth = (string)JObject.Parse(user)["token"];
        }

        public async Task DisposeAsync()
        {
            _server.Dispose();
            Settings.Default.ServerUrl = _serverUrl;
            await Connection.DbConnection.CloseAsync();
            File.Delete(_path);
        }

        private static Task Op(string session, string op, DateTime time, string focusOn = "t1")
        {
            return FocusSync.AddOption(new FocusOptionModel
            {
                id = Guid.NewGuid().ToString("N"), oId = session, op = op, time = time, duration = 25,
                focusOnId = focusOn, focusOnTitle = "Write <report>"
            });
        }

        [Fact]
        public async Task AFinishedSessionIsSentAndShownOnTheStatisticsPage()
        {
            var start = DateTime.Now.AddMinutes(-40);
            await Op("s1", "start", start);
            await Op("s1", "pause", start.AddMinutes(10));
            await Op("s1", "continue", start.AddMinutes(20));
            await Op("s1", "finish", start.AddMinutes(35));
            await Op("s2", "start", start.AddMinutes(36));

            Assert.True(await FocusSync.Push());
            Assert.Empty(await FocusOptionModelDao.GetAllAsync());
            var point = (await TimerDao.GetStatistics(FocusSync.PointKey)).Value;

            await Op("s2", "exit", start.AddMinutes(38));
            Assert.True(await FocusSync.Push());
            Assert.True(long.Parse((await TimerDao.GetStatistics(FocusSync.PointKey)).Value) > long.Parse(point));

            var token = JToken.Parse(await NetWork.GetHttpWebRequest("/api/v2/user/signOnToken", "", null, Settings.Default.LoginUserAuth, "GET", false, false)).ToString();
            var page = await new HttpClient().GetStringAsync(Settings.Default.ServerUrl + "/sign/autoSignOn?token=" + token + "&dest=/webapp/en_US/");
            Assert.Contains("Today: 1 pomodoros, 25 minutes focused", page);
            Assert.Contains("Write &lt;report&gt;", page);
            var again = await new HttpClient().GetAsync(Settings.Default.ServerUrl + "/sign/autoSignOn?token=" + token);
            Assert.Equal(HttpStatusCode.Unauthorized, again.StatusCode);
        }

        [Fact]
        public async Task OperationsStayWhenTheServerRefusesThem()
        {
            await Op("s3", "start", DateTime.Now);
            var token = Settings.Default.LoginUserAuth;
            Settings.Default.LoginUserAuth = "not-a-token";
            try
            {
                Assert.False(await FocusSync.Push());
            }
            finally
            {
                Settings.Default.LoginUserAuth = token;
            }
            Assert.Single(await FocusOptionModelDao.GetAllAsync());
            Assert.Null(await TimerDao.GetStatistics(FocusSync.PointKey));
        }
    }
}
