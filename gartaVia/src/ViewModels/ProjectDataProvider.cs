using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Views;
using gartaVia.Views.Tag;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// Builds the rows of the lists menu (ProjectMenuPage): the smart lists and the inbox, the row
    /// that switches between lists, tags and filters, the rows of the chosen tab, then completed and
    /// trash. A folder keeps its lists (and its "all" row) in Children, shown while it is open.
    /// </summary>
    public static class ProjectDataProvider
    {
        private const string ClosedGroupId = "_special_id_closed";

        public static async Task<ObservableCollection<ListItemViewModel>> GetProjectListData(ProjectMenuPage.TabType tab)
        {
            var list = new ObservableCollection<ListItemViewModel>();
            var projects = await ProjectDao.GetProjectListWithInboxDbAsync();
            var tasks = await TaskDao.GetAllTaskWithoutDeleted();
            var today = DateTime.Today;
            var hidden = new HashSet<string>(projects.Where(p => !p.inAll).Select(p => p.id));
            var settings = Settings.Default;

            AddSmartProject(list, new TodayProject { Count = tasks.Count(t => SmartProjectRules.InToday(t, today)) }, settings.SmartListToday);
            AddSmartProject(list, new TomorrowProject { Count = tasks.Count(t => SmartProjectRules.InTomorrow(t, today)) }, settings.SmartListTomorrow);
            AddSmartProject(list, new WeekProject { Count = tasks.Count(t => SmartProjectRules.InWeek(t, today)) }, settings.SmartList7Day);
            AddSmartProject(list, new AllProject { Count = tasks.Count(t => SmartProjectRules.InAll(t, hidden)) }, settings.SmartListAll);
            AddSmartProject(list, new AssignProject { Count = tasks.Count(t => SmartProjectRules.InAssignedToMe(t, settings.LoginUserId)) }, settings.SmartListForMe);
            if ((ShowStatus)settings.SmartListForCalendar != ShowStatus.Hide)
            {
                var calendar = new CalendarProject();
                list.Add(new ListItemViewModel
                {
                    id = calendar.Id, Type = ListItemType.SpecialProject, Entity = calendar,
                    Icon = calendar.Icon.ToString(), DisplayName = calendar.Name
                });
            }
            var inbox = new InboxProject();
            inbox.Count = tasks.Count(t => SmartProjectRules.IsOpen(t) && t.projectId == inbox.Id);
            list.Add(ListItemViewModel.BuildInboxProject(inbox));

            var showTag = (ShowStatus)settings.SmartListTag != ShowStatus.Hide;
            var showFilter = (ShowStatus)settings.ShowCustomSmartList != ShowStatus.Hide;
            list.Add(ListItemViewModel.BuildSpecialButton(new SwitchItem(), showTag && showFilter, showTag, showFilter));
            foreach (var item in await BuildTab(tab, projects, tasks))
            {
                list.Add(item);
            }

            list.Add(ListItemViewModel.BuildLineSection());
            AddSmartProject(list, new CompletedProject { Count = tasks.Count(SmartProjectRules.InCompleted) }, settings.SmartListComplete);
            list.Add(ListItemViewModel.BuildSpecialProject(new TrashProject()));
            return list;
        }

        /// <summary>
        /// A smart list set to Auto shows only while it holds tasks.
        /// </summary>
        private static void AddSmartProject(ObservableCollection<ListItemViewModel> list, ISpecialProject project, int showStatus)
        {
            var status = (ShowStatus)showStatus;
            if (status == ShowStatus.Show || (status == ShowStatus.Auto && project.Count > 0))
            {
                var item = ListItemViewModel.BuildSpecialProject(project);
                if (project is CompletedProject)
                {
                    item.NumVisibility = ListItemViewModel.Collapsed;
                }
                list.Add(item);
            }
        }

        private static async Task<List<ListItemViewModel>> BuildTab(ProjectMenuPage.TabType tab, IList<ProjectModel> projects, List<TaskModel> tasks)
        {
            switch (tab)
            {
                case ProjectMenuPage.TabType.Tag:
                    return await BuildTags(tasks);
                case ProjectMenuPage.TabType.Filter:
                    return await BuildFilters(projects, tasks);
                default:
                    return await BuildProjects(projects);
            }
        }

        private static async Task<List<ListItemViewModel>> BuildProjects(IList<ProjectModel> projects)
        {
            var result = new List<ListItemViewModel>();
            var groups = await ProjectGroupDao.GetProjectGroupListDbAsync();
            var openProjects = projects.Where(p => !p.Isinbox && p.closed != true).ToList();
            foreach (var entry in ProjectMoveListViewModel.GetProjectUseToOrderList(openProjects, groups))
            {
                if (entry.type == ProjectOrderType.Group)
                {
                    var group = groups.First(g => g.id == entry.id);
                    var groupItem = ListItemViewModel.BuildProjectGroup(group);
                    foreach (var project in openProjects.Where(p => p.groupId == group.id))
                    {
                        groupItem.Children.Add(await ListItemViewModel.BuildSubProject(project));
                    }
                    var groupAll = ListItemViewModel.BuildGroupAllProject(group);
                    groupAll.Num = groupItem.Children.Sum(c => c.Num);
                    groupItem.Children.Add(groupAll);
                    AddGroup(result, groupItem);
                }
                else
                {
                    result.Add(await ListItemViewModel.BuildProject(openProjects.First(p => p.id == entry.id)));
                }
            }

            var closedProjects = projects.Where(p => !p.Isinbox && p.closed == true).ToList();
            if (closedProjects.Count > 0)
            {
                var closedGroup = ListItemViewModel.BuildProjectGroup(new ProjectGroupModel
                {
                    id = ClosedGroupId,
                    name = Utils.GetString("Closed_Lists"),
                    open = Settings.Default.closedSectionStatus == "True"
                });
                foreach (var project in closedProjects)
                {
                    closedGroup.Children.Add(await ListItemViewModel.BuildSubProject(project));
                }
                AddGroup(result, closedGroup);
            }
            result.Add(ListItemViewModel.BuildAddProject());
            return result;
        }

        private static void AddGroup(List<ListItemViewModel> result, ListItemViewModel groupItem)
        {
            result.Add(groupItem);
            if (((ProjectGroupModel)groupItem.Entity).open)
            {
                result.AddRange(groupItem.Children);
            }
        }

        /// <summary>
        /// The tags that tasks carry and the table lacks are added each time, before the table, when still
        /// empty, is filled from the tasks' text. Each tag counts the open tasks that its list shows, as
        /// the import left them.
        /// </summary>
        private static async Task<List<ListItemViewModel>> BuildTags(List<TaskModel> tasks)
        {
            await TagDao.BatchAddTags(tasks.SelectMany(Util.Provider.ProjectTaskDataProvider.TagsOf).ToList());
            await ImportHelper.ImportLocalTags();
            tasks = await TaskDao.GetAllTaskWithoutDeleted();
            App.TagList = await TaskDao.GetTagListAsync();
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var task in tasks.Where(SmartProjectRules.IsOpen))
            {
                foreach (var tag in Util.Provider.ProjectTaskDataProvider.TagsOf(task).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    counts.TryGetValue("#" + tag, out var count);
                    counts["#" + tag] = count + 1;
                }
            }
            App.TagDictionary = counts;
            if (App.TagList.Count == 0)
            {
                return new List<ListItemViewModel> { ListItemViewModel.BuildSpecialButton(new EmptyTagItem(), false, false, false) };
            }
            return App.TagList.Select(ListItemViewModel.BuildTagItem).ToList();
        }

        private static async Task<List<ListItemViewModel>> BuildFilters(IList<ProjectModel> projects, List<TaskModel> tasks)
        {
            var groupOf = projects.ToDictionary(p => p.id, p => p.groupId);
            var result = new List<ListItemViewModel>();
            foreach (var filter in (await FilterDao.GetAllFilters()).Where(f => f.deleted == 0).OrderBy(f => f.sortOrder))
            {
                var rule = FilterRule.Parse(filter.rule);
                var count = tasks.Count(t => rule.Matches(t, t.projectId != null && groupOf.TryGetValue(t.projectId, out var g) ? g : null,
                    TagSerializer.FromJsonContent(t.tag)));
                result.Add(ListItemViewModel.BuildFilterItem(filter, count));
            }
            result.Add(ListItemViewModel.BuildAddFilter());
            return result;
        }

        /// <summary>
        /// The menu is rebuilt when its rows are no longer the same rows in the same order;
        /// otherwise only their names and counts are taken over, keeping what is highlighted.
        /// </summary>
        public static bool NeedReload(IList<ListItemViewModel> current, IList<ListItemViewModel> loaded)
        {
            if (current.Count != loaded.Count) return true;
            for (var i = 0; i < current.Count; i++)
            {
                if (current[i].id != loaded[i].id || current[i].Type != loaded[i].Type) return true;
            }
            return false;
        }

        public static void Merge(IList<ListItemViewModel> current, IList<ListItemViewModel> loaded)
        {
            for (var i = 0; i < current.Count && i < loaded.Count; i++)
            {
                current[i].DisplayName = loaded[i].DisplayName;
                current[i].Num = loaded[i].Num;
                current[i].NumVisibility = loaded[i].NumVisibility;
                current[i].Icon = loaded[i].Icon;
            }
        }

        /// <summary>
        /// Shows or hides the rows of a folder below it, after it was opened or closed (for a
        /// folder row, Isclose is true while it is open). The selected list among them is
        /// highlighted again.
        /// </summary>
        public static void NotifyProjectGroupFoldStatusChanged(ObservableCollection<ListItemViewModel> list, ListItemViewModel group, string selectedProjectId)
        {
            var index = list.IndexOf(group);
            if (index < 0) return;
            foreach (var child in group.Children)
            {
                list.Remove(child);
            }
            if (group.Isclose)
            {
                foreach (var child in group.Children)
                {
                    child.BackgroundColor = child.id == selectedProjectId
                        ? ThemeUtil.FindColorInResource("primary_blue_normal_project_press").ToString()
                        : ThemeUtil.FindColorInResource("primary_blue_infolder").ToString();
                    list.Insert(++index, child);
                }
            }
        }

        /// <summary>
        /// Puts the rows of the new tab in place of the old tab's, between the switch row and the
        /// line above completed and trash.
        /// </summary>
        public static async Task NotifyTabChanged(ObservableCollection<ListItemViewModel> list, ProjectMenuPage.TabType tab)
        {
            var start = list.IndexOf(list.FirstOrDefault(i => i.Type == ListItemType.SwitchButton)) + 1;
            var end = list.IndexOf(list.LastOrDefault(i => i.Type == ListItemType.Line));
            if (start <= 0 || end < start) return;
            for (var i = end - 1; i >= start; i--)
            {
                list.RemoveAt(i);
            }
            var rows = await BuildTab(tab, await ProjectDao.GetProjectListWithInboxDbAsync(), await TaskDao.GetAllTaskWithoutDeleted());
            foreach (var row in rows)
            {
                list.Insert(start++, row);
            }
        }
    }
}
