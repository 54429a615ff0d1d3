using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util.Provider;
using gartaVia.Util.Sync;
using Xunit;
using static gartaVia.Resource.Constants;

namespace ValvoNix.Tests
{
    public class TaskListTests
    {
        private static readonly DateTime Now = new DateTime(2024, 3, 15, 10, 0, 0);

        private static TaskModel Task(string id, DateTime? start = null, int status = 0, int priority = 0, long sortOrder = 0,
            string projectId = "p1", string title = null, string assignee = null, DateTime? completed = null)
        {
            return new TaskModel { id = id, startDate = start, status = status, priority = priority, sortOrder = sortOrder,
                projectId = projectId, title = title ?? id, assignee = assignee, completedTime = completed };
        }

        private static List<string> Ids(TaskGroup group) => group.Tasks.Select(t => t.id).ToList();

        [Fact]
        public void DateOrderPutsOpenTasksUnderTheirDateHeadingsAndCompletedLast()
        {
            var tasks = new List<TaskModel>
            {
                Task("none"), Task("later", Now.AddDays(20)), Task("week", Now.AddDays(3)), Task("tomorrow", Now.AddDays(1)),
                Task("today", Now.Date), Task("old", Now.AddDays(-2)), Task("done", Now, status: 2)
            };

            var groups = TaskSorter.Group(tasks, SortType.dueDate, Now, true);

            Assert.Equal(new[] { TaskSorter.Outdated, TaskSorter.Today, TaskSorter.Tomorrow, TaskSorter.Week, TaskSorter.Later, TaskSorter.NoDate, -1 },
                groups.Select(g => g.Ordinal));
            Assert.Equal(new[] { "old", "today", "tomorrow", "week", "later", "none", "done" }, groups.Select(g => g.Tasks.Single().id));
            Assert.True(groups.Last().Completed);
            Assert.DoesNotContain(TaskSorter.Group(tasks, SortType.dueDate, Now, false), g => g.Completed);
        }

        [Fact]
        public void OverdueAtTheBottomComesAfterTheOtherDateHeadingsAndBeforeCompleted()
        {
            var tasks = new List<TaskModel> { Task("none"), Task("today", Now.Date), Task("old", Now.AddDays(-2)), Task("done", Now, status: 2) };

            var groups = TaskSorter.Group(tasks, SortType.dueDate, Now, true, overdueAtBottom: true);

            Assert.Equal(new[] { "today", "none", "old", "done" }, groups.Select(g => g.Tasks.Single().id));
        }

        [Theory]
        [InlineData(-1, TaskSorter.Outdated)]
        [InlineData(0, TaskSorter.Today)]
        [InlineData(1, TaskSorter.Tomorrow)]
        [InlineData(2, TaskSorter.Week)]
        [InlineData(7, TaskSorter.Week)]
        [InlineData(8, TaskSorter.Later)]
        public void DateHeadingsStartAtTheirDays(int days, int ordinal)
        {
            Assert.Equal(ordinal, TaskSorter.DueDateOrdinal(Now.Date.AddDays(days).AddHours(23), Now));
        }

        [Fact]
        public void NoDateAndTheEmptyDateHaveNoDateHeading()
        {
            Assert.Equal(TaskSorter.NoDate, TaskSorter.DueDateOrdinal(null, Now));
            Assert.Equal(TaskSorter.NoDate, TaskSorter.DueDateOrdinal(new DateTime(1, 1, 1), Now));
        }

        [Fact]
        public void UnderADateHeadingPlacesSetByDraggingComeFirstThenTime()
        {
            var tasks = new List<TaskModel> { Task("a", Now.Date.AddHours(9)), Task("b", Now.Date.AddHours(8)), Task("c", Now.Date.AddHours(12)) };
            var places = new Dictionary<string, long> { ["c"] = 1, ["a"] = 2 };

            var groups = TaskSorter.Group(tasks, SortType.dueDate, Now, false, null,
                (task, ordinal) => places.TryGetValue(task.id, out var place) ? place : (long?)null);

            Assert.Equal(new[] { "c", "a", "b" }, Ids(groups.Single()));
        }

        [Fact]
        public void PriorityOrderGroupsHighToNoneAndUnknownPrioritiesUnderNone()
        {
            var tasks = new List<TaskModel>
            {
                Task("odd", priority: 2), Task("low", priority: 1), Task("high2", Now.AddDays(2), priority: 5),
                Task("high1", Now.AddDays(1), priority: 5), Task("none", priority: 0)
            };

            var groups = TaskSorter.Group(tasks, SortType.priority, Now, false);

            Assert.Equal(new[] { 5, 1, 0 }, groups.Select(g => g.Ordinal));
            Assert.Equal(new[] { "high1", "high2" }, Ids(groups[0]));
            Assert.Equal(new[] { "odd", "none" }, Ids(groups[2]));
        }

        [Fact]
        public void ProjectOrderFollowsTheMenuAndListsOutsideItComeLast()
        {
            var tasks = new List<TaskModel> { Task("x", projectId: "other"), Task("b2", sortOrder: 2, projectId: "b"), Task("a", projectId: "a"), Task("b1", sortOrder: 1, projectId: "b") };

            var groups = TaskSorter.Group(tasks, SortType.project, Now, false, new List<string> { "b", "a" });

            Assert.Equal(new[] { "b", "a", "other" }, groups.Select(g => g.Key));
            Assert.Equal(new[] { "b1", "b2" }, Ids(groups[0]));
        }

        [Fact]
        public void AssigneeOrderPutsTasksOfNoAssigneeLast()
        {
            var tasks = new List<TaskModel> { Task("free"), Task("u2", assignee: "2"), Task("u1", assignee: "1") };

            var groups = TaskSorter.Group(tasks, SortType.assignee, Now, false);

            Assert.Equal(new[] { "1", "2", "" }, groups.Select(g => g.Key));
        }

        [Fact]
        public void TitleAndCustomOrdersKeepOneHeading()
        {
            var tasks = new List<TaskModel> { Task("1", title: "beta", sortOrder: 1), Task("2", title: "Alpha", sortOrder: 3), Task("3", title: "gamma", sortOrder: 2) };

            Assert.Equal(new[] { "2", "1", "3" }, Ids(TaskSorter.Group(tasks, SortType.title, Now, false).Single()));
            Assert.Equal(new[] { "1", "3", "2" }, Ids(TaskSorter.Group(tasks, SortType.sortOrder, Now, false).Single()));
        }

        [Fact]
        public void CompletedTasksShowTheLatestFirstAndAPageAtATime()
        {
            var tasks = Enumerable.Range(0, 5).Select(i => Task("d" + i, status: 2, completed: Now.AddMinutes(i))).ToList();
            var groups = TaskSorter.Group(tasks, SortType.sortOrder, Now, true);

            Assert.False(TaskSorter.LimitCompleted(groups, 3));
            Assert.Equal(new[] { "d4", "d3", "d2" }, Ids(groups.Single()));
            Assert.True(TaskSorter.LimitCompleted(groups, 3));
        }

        [Fact]
        public void CompletedPagesGrowByAPageAfterTheFirstLoadAndStartOver()
        {
            var key = Guid.NewGuid().ToString();

            Assert.True(CompletedListSyncService.IsFirstLoad(key));
            Assert.Equal(CompletedListSyncService.PageSize, CompletedListSyncService.GetLimit(key));
            Assert.Equal(CompletedListSyncService.PageSize, CompletedListSyncService.LoadPage(key));
            Assert.False(CompletedListSyncService.IsFirstLoad(key));
            Assert.Equal(2 * CompletedListSyncService.PageSize, CompletedListSyncService.LoadPage(key));

            CompletedListSyncService.ResetLimit(key);

            Assert.True(CompletedListSyncService.IsFirstLoad(key));
            Assert.Equal(CompletedListSyncService.PageSize, CompletedListSyncService.GetLimit(key));
        }

        [Fact]
        public void SyncMakesTheShownListEqualKeepingTheRowsItHas()
        {
            var current = new List<string> { "a", "b", "c", "d", "e" };
            var kept = current[3];

            TaskListDiffer.Sync(current, new List<string> { "d", "x", "a", "e" }, s => s);

            Assert.Equal(new[] { "d", "x", "a", "e" }, current);
            Assert.Same(kept, current[0]);
        }

        [Fact]
        public void AChangedTaskReplacesItsRowAddsOrLeavesTheList()
        {
            var tasks = new List<TaskModel> { Task("a"), Task("b") };
            Func<TaskModel, bool> inList = t => t.projectId == "p1";

            var changed = Task("a", title: "new");
            Assert.True(TaskListDiffer.ApplyTask(tasks, changed, ModifyType.Modify, inList));
            Assert.Same(changed, tasks[0]);

            Assert.True(TaskListDiffer.ApplyTask(tasks, Task("c"), ModifyType.Add, inList));
            Assert.Equal(3, tasks.Count);

            Assert.True(TaskListDiffer.ApplyTask(tasks, Task("b", projectId: "p2"), ModifyType.Modify, inList));
            Assert.True(TaskListDiffer.ApplyTask(tasks, new TaskModel { id = "c", projectId = "p1", deleted = 1 }, ModifyType.Modify, inList));
            Assert.True(TaskListDiffer.ApplyTask(tasks, Task("a"), ModifyType.Delete, inList));
            Assert.Empty(tasks);
            Assert.False(TaskListDiffer.ApplyTask(tasks, Task("z", projectId: "p2"), ModifyType.Modify, inList));
        }
    }
}
