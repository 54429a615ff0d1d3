using System;
using gartaVia.Models;
using gartaVia.Util.Sync;
using Xunit;

namespace ValvoNix.Tests
{
    /// <summary>
    /// TaskMergeUtils.MergeTask: the three-way merge of a task changed here (delta) and on the
    /// server (revised) since the version both started from (original).
    /// </summary>
    public class TaskMergeTests
    {
        private static readonly DateTime Day = new DateTime(2024, 5, 1, 9, 0, 0);

        private static TaskModel Task(Action<TaskModel> change = null)
        {
            var task = new TaskModel
            {
                title = "Buy milk", content = "first line\nsecond line", priority = 0, sortOrder = 10,
                startDate = Day, remindTime = Day, repeatFlag = null, status = 0
            };
            change?.Invoke(task);
            return task;
        }

        [Fact]
        public void TextEditsOnBothSidesAreBothKept()
        {
            var revised = Task(t => t.content = "first line\nsecond line, edited there");
            TaskMergeUtils.MergeTask(Task(), Task(t => t.content = "first line, edited here\nsecond line"), revised);
            Assert.Equal("first line, edited here\nsecond line, edited there", revised.content);
        }

        [Fact]
        public void ALocalChangeStandsWhereTheServerKeptTheOriginal()
        {
            var local = Task(t =>
            {
                t.title = "Buy oat milk";
                t.priority = 3;
                t.sortOrder = 5;
                t.startDate = Day.AddDays(1);
                t.repeatFlag = "RRULE:FREQ=DAILY";
                t.completedTime = Day;
            });
            var revised = Task();
            TaskMergeUtils.MergeTask(Task(), local, revised);
            Assert.Equal("Buy oat milk", revised.title);
            Assert.Equal(3, revised.priority);
            Assert.Equal(5, revised.sortOrder);
            Assert.Equal(Day.AddDays(1), revised.startDate);
            Assert.Equal("RRULE:FREQ=DAILY", revised.repeatFlag);
            Assert.Equal(Day, revised.completedTime);
        }

        [Fact]
        public void TheServerWinsWhereBothChanged()
        {
            var local = Task(t =>
            {
                t.priority = 3;
                t.sortOrder = 5;
                t.startDate = Day.AddDays(1);
                t.repeatFlag = "RRULE:FREQ=DAILY";
                t.status = 2;
            });
            var revised = Task(t =>
            {
                t.priority = 1;
                t.sortOrder = 7;
                t.startDate = null;
                t.repeatFlag = "RRULE:FREQ=WEEKLY";
            });
            TaskMergeUtils.MergeTask(Task(), local, revised);
            Assert.Equal(1, revised.priority);
            Assert.Equal(7, revised.sortOrder);
            Assert.Null(revised.startDate);
            Assert.Equal("RRULE:FREQ=WEEKLY", revised.repeatFlag);
            Assert.Equal(0, revised.status);
        }

        [Fact]
        public void TheReminderIsMergedOnlyWhenTheServerMovedTheStart()
        {
            var local = Task(t => t.remindTime = Day.AddHours(-1));
            var kept = Task();
            TaskMergeUtils.MergeTask(Task(), local, kept);
            Assert.Equal(Day, kept.remindTime);

            var moved = Task(t => t.startDate = Day.AddDays(2));
            TaskMergeUtils.MergeTask(Task(), local, moved);
            Assert.Equal(Day.AddHours(-1), moved.remindTime);
        }
    }
}
