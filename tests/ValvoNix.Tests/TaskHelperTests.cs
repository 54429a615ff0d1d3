using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using SQLite;
using Xunit;

namespace ValvoNix.Tests
{
    /// <summary>
    /// TaskHelper's rules on the models (TaskHelper.Rules.cs): completing, repeating, dates and
    /// progress; adding a task through the DAOs on a SQLite file, as App.Connection.
    /// </summary>
    public class TaskHelperTests
    {
        private static readonly DateTime Now = new DateTime(2024, 5, 20, 18, 30, 0);
        private static readonly DateTime Start = new DateTime(2024, 5, 20, 9, 0, 0);

        private static TaskModel Task(Action<TaskModel> change = null)
        {
            var task = new TaskModel
            {
                _Id = 7, id = "t1", etag = "e1", title = "Water plants", status = 0, startDate = Start,
                dueDate = Start.AddMinutes(90), isAllDay = false, remindTime = Start.AddMinutes(-5)
            };
            change?.Invoke(task);
            return task;
        }

        [Fact]
        public void CompletingAPlainTaskClosesItAndCompletingAgainOpensIt()
        {
            var task = Task();
            var extra = TaskHelper.ToggleComplete(task, DateTime.MinValue, "copy", Now);
            Assert.Same(task, extra.OriginalTask);
            Assert.Null(extra.RepeatTask);
            Assert.Equal(2, task.status);
            Assert.Equal(Now, task.completedTime);
            Assert.Null(task.remindTime);

            TaskHelper.ToggleComplete(task, DateTime.MinValue, "copy", Now);
            Assert.Equal(0, task.status);
            Assert.Null(task.completedTime);
        }

        [Fact]
        public void CompletingARepeatingTaskMovesItOnAndKeepsACompletedCopy()
        {
            var task = Task(t => t.repeatFlag = "RRULE:FREQ=DAILY");
            var next = Start.AddDays(1);
            var extra = TaskHelper.ToggleComplete(task, next, "copy", Now);

            Assert.Equal(0, task.status);
            Assert.Equal(next, task.startDate);
            Assert.Equal(next.AddMinutes(90), task.dueDate);
            Assert.Equal("RRULE:FREQ=DAILY", task.repeatFlag);

            var copy = extra.RepeatTask;
            Assert.Equal("copy", copy.id);
            Assert.Equal(0, copy._Id);
            Assert.Null(copy.etag);
            Assert.Equal(2, copy.status);
            Assert.Equal("", copy.repeatFlag);
            Assert.Equal(Now, copy.completedTime);
            Assert.Equal(Start, copy.startDate);
            Assert.Equal("Water plants", copy.title);
        }

        [Fact]
        public void ACompletedRepeatMovesPastTheDaysThatTheCalendarSkipsAndEndsWhereItSkipsThemAll()
        {
            // Done on Friday 2029-09-28: past the weekend and the national days, October 1 to 3.
            var workDays = Task(t => { t.startDate = new DateTime(2029, 9, 28, 9, 0, 0); t.repeatFlag = "RRULE:FREQ=DAILY;INTERVAL=1;TT_SKIP=HOLIDAY,WEEKEND"; });
            Assert.Equal(new DateTime(2029, 10, 4, 9, 0, 0), gartaVia.Dal.TaskDao.GetNextDate(workDays.repeatFlag, TaskHelper.GetRepeatBaseDate(workDays, Now)));
            // Done 2029-02-11: past New Year's Eve and the Spring Festival's three days.
            Assert.Equal(new DateTime(2029, 2, 16), gartaVia.Dal.TaskDao.GetNextDate("RRULE:FREQ=DAILY;TT_SKIP=HOLIDAY", new DateTime(2029, 2, 11)));
            // A rule whose every date is skipped has no next date, so completing its task ends it.
            Assert.Equal(DateTime.MinValue, gartaVia.Dal.TaskDao.GetNextDate("RRULE:FREQ=WEEKLY;BYDAY=SA;TT_SKIP=WEEKEND", new DateTime(2026, 12, 19)));
            Assert.Equal(DateTime.MinValue, gartaVia.Dal.TaskDao.GetNextDate("RRULE:FREQ=YEARLY;BYMONTH=10;BYMONTHDAY=1;TT_SKIP=HOLIDAY", new DateTime(2026, 10, 1)));
        }

        [Fact]
        public void ARepeatThatHasEndedCompletesTheTask()
        {
            var task = Task(t => t.repeatFlag = "RRULE:FREQ=DAILY;COUNT=1");
            var extra = TaskHelper.ToggleComplete(task, DateTime.MinValue, "copy", Now);
            Assert.Null(extra.RepeatTask);
            Assert.Equal(2, task.status);
            Assert.Equal(Start, task.startDate);
        }

        [Fact]
        public void ARepeatFromCompletionGoesOnFromTodayAtTheTasksTime()
        {
            var early = new DateTime(2024, 5, 1, 9, 15, 0);
            Assert.Equal(new DateTime(2024, 5, 20, 9, 15, 0),
                TaskHelper.GetRepeatBaseDate(Task(t => { t.startDate = early; t.repeatFrom = "1"; }), Now));
            Assert.Equal(Now, TaskHelper.GetRepeatBaseDate(Task(t => { t.startDate = null; t.repeatFrom = "1"; }), Now));
            Assert.Equal(early, TaskHelper.GetRepeatBaseDate(Task(t => t.startDate = early), Now));
        }

        [Fact]
        public void ProgressIsThePercentOfCheckedItems()
        {
            var items = new List<TaskDetailItemModel>
            {
                new TaskDetailItemModel { status = 1 }, new TaskDetailItemModel { status = 0 },
                new TaskDetailItemModel { status = 1 }
            };
            Assert.Equal(66, TaskHelper.CalculateProgress(items));
            Assert.Equal(0, TaskHelper.CalculateProgress(new List<TaskDetailItemModel>()));
        }

        [Fact]
        public void EachTaskOfABatchGetsRemindersOfItsOwn()
        {
            var own = new TaskReminderModel { id = "r1", trigger = "TRIGGER:PT0S", taskserverid = "t1" };
            var other = new TaskReminderModel { id = "r2", trigger = "TRIGGER:-PT5M", taskserverid = "t1" };

            var forT1 = TaskHelper.GetRemindersFor("t1", new[] { own });
            Assert.Same(own, Assert.Single(forT1));

            var forT2 = Assert.Single(TaskHelper.GetRemindersFor("t2", new[] { other }));
            Assert.Null(forT2.id);
            Assert.Equal("t2", forT2.taskserverid);
            Assert.Equal("TRIGGER:-PT5M", forT2.trigger);
            Assert.Equal("t1", other.taskserverid);
        }

        [Fact]
        public void SettingDatesDropsTheSnooze()
        {
            var task = Task();
            var day = new DateTime(2024, 6, 1);
            TaskHelper.SetDates(task, day, null, true, "RRULE:FREQ=WEEKLY", "2");
            Assert.Equal(day, task.startDate);
            Assert.Null(task.remindTime);
        }

        [Fact]
        public void AQuickDateKeepsATimedTasksTimeAndSpan()
        {
            var task = Task();
            TaskHelper.MoveToDay(task, new DateTime(2024, 6, 3));
            Assert.Equal(new DateTime(2024, 6, 3, 9, 0, 0), task.startDate);
            Assert.Equal(new DateTime(2024, 6, 3, 10, 30, 0), task.dueDate);
            Assert.False(task.isAllDay);

            var undated = Task(t => { t.startDate = null; t.dueDate = null; t.isAllDay = null; });
            TaskHelper.MoveToDay(undated, new DateTime(2024, 6, 3, 14, 0, 0));
            Assert.Equal(new DateTime(2024, 6, 3), undated.startDate);
            Assert.Null(undated.dueDate);
            Assert.True(undated.isAllDay);
        }

        [Fact]
        public async System.Threading.Tasks.Task AddingKeepsTheCallersSortOrderAndQuickAddsOrderGoesOnTop()
        {
            var path = Path.GetTempFileName();
            gartaVia.App.Connection = new SQLiteAsyncConnection(path);
            await gartaVia.App.Connection.CreateTablesAsync(CreateFlags.None, typeof(TaskModel), typeof(SyncStatusModel));
            await TaskHelper.AddTask(new TaskModel { id = "row", projectId = "p", sortOrder = 0 });
            await TaskHelper.AddTask(new TaskModel { id = "below", projectId = "p", sortOrder = 65536 });
            await TaskHelper.AddTask(new TaskModel { id = "quick", projectId = "p", sortOrder = await TaskDao.GetNewTaskSortOrderInProject("p") });

            var stored = await gartaVia.App.Connection.Table<TaskModel>().OrderBy(t => t.sortOrder).ToListAsync();
            Assert.Equal(new[] { "quick", "row", "below" }, stored.Select(t => t.id));
            Assert.Equal(3, (await gartaVia.App.Connection.Table<SyncStatusModel>().Where(s => s.Type == 4).ToListAsync()).Count);
            await gartaVia.App.Connection.CloseAsync();
            File.Delete(path);
        }
    }
}
