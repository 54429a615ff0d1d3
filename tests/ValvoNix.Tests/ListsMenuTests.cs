using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using SQLite;
using Xunit;

namespace ValvoNix.Tests
{
    public class ListsMenuTests
    {
        private static readonly DateTime Today = new DateTime(2024, 3, 15);

        private static TaskModel Task(DateTime? start = null, int status = 0, int deleted = 0, string projectId = "p1",
            string assignee = null, string tag = null)
        {
            return new TaskModel { id = Guid.NewGuid().ToString(), startDate = start, status = status, deleted = deleted,
                projectId = projectId, assignee = assignee, tag = tag };
        }

        [Fact]
        public void DatedSmartListsCountOpenTasksByTheirLocalDate()
        {
            var overdue = Task(Today.AddDays(-3));
            var today = Task(Today.AddHours(23));
            var tomorrow = Task(Today.AddDays(1));
            var sixDays = Task(Today.AddDays(6));
            var sevenDays = Task(Today.AddDays(7));
            var undated = Task();
            var done = Task(Today, status: 2);
            var trashed = Task(Today, deleted: 1);
            var all = new[] { overdue, today, tomorrow, sixDays, sevenDays, undated, done, trashed };

            Assert.Equal(new[] { overdue, today }, all.Where(t => SmartProjectRules.InToday(t, Today)));
            Assert.Equal(new[] { tomorrow }, all.Where(t => SmartProjectRules.InTomorrow(t, Today)));
            Assert.Equal(new[] { overdue, today, tomorrow, sixDays }, all.Where(t => SmartProjectRules.InWeek(t, Today)));

            var utcTomorrow = Task(DateTime.SpecifyKind(Today.AddDays(1).AddHours(12), DateTimeKind.Local).ToUniversalTime());
            Assert.True(SmartProjectRules.InTomorrow(utcTomorrow, Today));
        }

        [Fact]
        public void UndatedSmartListsFollowListsAssigneeAndState()
        {
            var shown = Task(projectId: "p1", assignee: "42");
            var hidden = Task(projectId: "hidden");
            var done = Task(status: 2);
            var trashed = Task(deleted: 1);
            var all = new[] { shown, hidden, done, trashed };

            Assert.Equal(new[] { shown }, all.Where(t => SmartProjectRules.InAll(t, new HashSet<string> { "hidden" })));
            Assert.Equal(new[] { shown }, all.Where(t => SmartProjectRules.InAssignedToMe(t, "42")));
            Assert.DoesNotContain(all, t => SmartProjectRules.InAssignedToMe(t, null));
            Assert.Equal(new[] { done }, all.Where(SmartProjectRules.InCompleted));
            Assert.Equal(new[] { trashed }, all.Where(SmartProjectRules.InTrash));
        }

        [Fact]
        public void TopLevelOrderMixesFoldersAndListsOutsideThem()
        {
            var groups = new[] { new ProjectGroupModel { id = "g1", name = "Folder", sortOrder = 20 } };
            var projects = new[]
            {
                new ProjectModel { id = "inbox1", Isinbox = true, sortOrder = 0 },
                new ProjectModel { id = "a", name = "A", sortOrder = 30 },
                new ProjectModel { id = "b", name = "B", sortOrder = 10 },
                new ProjectModel { id = "inFolder", sortOrder = 5, groupId = "g1" },
                new ProjectModel { id = "lostFolder", sortOrder = 25, groupId = "gone" },
                new ProjectModel { id = "none", sortOrder = 40, groupId = "NONE" }
            };

            var order = ProjectMoveListViewModel.GetProjectUseToOrderList(projects, groups);

            Assert.Equal(new[] { "b", "g1", "lostFolder", "a", "none" }, order.Select(e => e.id));
            Assert.Equal(ProjectOrderType.Group, order[1].type);
            Assert.Equal("Folder", order[1].Name);
        }

        [Fact]
        public void TagsAreReadFromTextAndKeptAsJson()
        {
            Assert.Equal(new[] { "work", "home", "ｆｕｌｌ" }, TagParser.ParseTags("#work call mom #home x#no ＃ｆｕｌｌ #work"));
            Assert.Empty(TagParser.ParseTags("no tags # here"));
            Assert.Empty(TagParser.ParseTags(null));

            var json = TagSerializer.ToJsonContent(new List<string> { "a", "b c" });
            Assert.Equal(new[] { "a", "b c" }, TagSerializer.FromJsonContent(json));
            Assert.Empty(TagSerializer.FromJsonContent("#old #form"));
            Assert.Empty(TagSerializer.FromJsonContent(null));
        }

        [Fact]
        public void QuickAddTakesTagsOutOfTheTitleWhileTheTaskStillCarriesThem()
        {
            const string title = "#work call mom #home ＃ｆｕｌｌ x#no";

            Assert.Equal("call mom x#no", TagParser.RemoveTags(title));
            Assert.Equal(new[] { "work", "home", "ｆｕｌｌ" }, TagParser.ParseTags(title));
        }

        [Fact]
        public void FilterRuleNarrowsByListFolderAndTag()
        {
            var rule = FilterRule.Parse(new FilterRule { projectIds = { "p1" }, groupIds = { "g1" }, tags = { "work" } }.ToJson());
            var work = new[] { "work" };

            Assert.True(rule.Matches(Task(projectId: "p1"), null, work));
            Assert.True(rule.Matches(Task(projectId: "p2"), "g1", work));
            Assert.False(rule.Matches(Task(projectId: "p2"), "g2", work));
            Assert.False(rule.Matches(Task(projectId: "p1"), null, new[] { "home" }));
            Assert.False(rule.Matches(Task(projectId: "p1", status: 2), null, work));

            var empty = FilterRule.Parse(null);
            Assert.True(empty.Matches(Task(projectId: "any"), null, new string[0]));
        }
    }

    /// <summary>
    /// The Tags tab's table on a SQLite file, as App.Connection.
    /// </summary>
    public class TagTableTests
    {
        [Fact]
        public async Task ATagIsStoredOnceWhateverTheCaseAsItsListMatchesIt()
        {
            var file = Path.GetTempFileName();
            var db = new SQLiteAsyncConnection(file);
            await db.CreateTableAsync<TagModel>();
            gartaVia.App.Connection = db;
            await TagDao.BatchAddTags(new List<string> { "home" });
            await TagDao.BatchAddTags(new List<string> { "Home", "idea", "IDEA", "" });
            Assert.Equal(new[] { "home", "idea" }, (await TagDao.GetAllTags()).Select(t => t.name));
            await db.CloseAsync();
            File.Delete(file);
        }

        [Fact]
        public async Task ATagOnlyInATasksContentIsWrittenIntoItsTagsForTheFirstCount()
        {
            var file = Path.GetTempFileName();
            var db = new SQLiteAsyncConnection(file);
            await db.CreateTableAsync<TagModel>();
            await db.CreateTableAsync<TaskModel>();
            gartaVia.App.Connection = db;
            await db.InsertAsync(new TaskModel { id = "t1", title = "Shelf", content = "sand it #diy" });
            await gartaVia.Views.Tag.ImportHelper.ImportLocalTags();
            Assert.Equal(new[] { "#diy" }, await TaskDao.GetTagListAsync());
            Assert.Equal(new[] { "diy" }, TagSerializer.FromJsonContent((await TaskDao.GetAllTaskWithoutDeleted()).Single().tag));
            await db.CloseAsync();
            File.Delete(file);
        }
    }
}
