using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util.Sync;

namespace gartaVia.Util.Provider
{
    /// <summary>
    /// Reads the stored tasks of a list (any kind of list the menu selects) into a SortProjectData,
    /// with the list's closed headings, the places set by dragging under date headings and, for
    /// lists whose completed tasks come in pages, the page reached so far. The calendar and habits
    /// have no task list: they give null.
    /// </summary>
    public class ProjectTaskDataProvider
    {
        public Task<SortProjectData> GetProjectDataWithCompleted(ProjectIdentity identity)
        {
            return Load(identity);
        }

        /// <summary>
        /// The list again, with as many completed tasks as CompletedListSyncService has loaded.
        /// </summary>
        public Task<SortProjectData> GetDisplayTaskNextLimit(ProjectIdentity identity)
        {
            return Load(identity);
        }

        /// <summary>
        /// The open checklist items that have a date, each with its task, where the task is open.
        /// </summary>
        public async Task<List<(TaskDetailItemModel Item, TaskModel Task)>> GetDatedItems()
        {
            var items = await App.Connection.Table<TaskDetailItemModel>().Where(i => i.startDate != null && i.status == 0).ToListAsync();
            var tasks = (await TaskDao.GetTasksInTaskIds(items.Select(i => i.TaskServerId).Distinct().ToList()))
                .Where(t => t.deleted == 0 && t.status == 0).GroupBy(t => t.id).ToDictionary(g => g.Key, g => g.First());
            return items.Where(i => i.TaskServerId != null && tasks.ContainsKey(i.TaskServerId)).Select(i => (i, tasks[i.TaskServerId])).ToList();
        }

        private static async Task<SortProjectData> Load(ProjectIdentity identity)
        {
            if (identity == null || SpecialListUtils.IsCalendarProject(identity.Id) || identity.Id == "_special_id_habit")
            {
                return null;
            }
            var projects = (await ProjectDao.GetProjectListWithInboxDbAsync())
                .OrderBy(p => p.Isinbox ? 0 : 1).ThenBy(p => p.sortOrder).ToList();
            var data = await Build(identity, projects);
            if (data == null)
            {
                return null;
            }
            data.Projects = projects;
            var tasks = identity.Id == "_special_id_trash"
                ? await App.Connection.Table<TaskModel>().Where(t => t.deleted != 0).ToListAsync()
                : await TaskDao.GetAllTaskWithoutDeleted();
            data.Tasks.AddRange(tasks.Where(data.Contains));
            data.ClosedSections = new HashSet<string>(await SectionStatusDao.GetClosedSections(identity.GroupOpenStatusId));
            data.OrderInDate = (await TaskSortOrderInDateDao.GetTaskSortOrderInDates(data.SortOrderId))
                .GroupBy(m => m.date + "/" + m.taskid).ToDictionary(g => g.Key, g => g.Last().sortOrder);
            if (data is NormalListData || data is ProjectGroupData || data is AllListData)
            {
                data.CompletedLimit = CompletedListSyncService.GetLimit(identity.LoadMoreIdentity);
            }
            var trash = identity.Id == "_special_id_trash";
            data.EmptyTitle = Utils.GetString(trash ? "Center_NoTask_TextBox_Title_NoTrash" : "Center_NoTask_TextBox_Title");
            data.EmptyContent = Utils.GetString(trash ? "Center_NoTask_TextBox_Content_NoTrash" : "Center_NoTask_TextBox_Content");
            data.EmptyImage = Utils.GetImageSource("empty_list");
            return data;
        }

        private static async Task<SortProjectData> Build(ProjectIdentity identity, List<ProjectModel> projects)
        {
            var id = identity.Id;
            var today = DateTime.Today;
            var userId = Settings.Default.LoginUserId;
            var inbox = projects.FirstOrDefault(p => p.Isinbox) ?? new ProjectModel
            {
                id = Utils.GetInboxId(),
                name = Utils.GetString("Left_Menu_Project_Inbox"),
                Isinbox = true
            };
            var hidden = new HashSet<string>(projects.Where(p => !p.inAll).Select(p => p.id));
            SortProjectData data;
            if (id == "inbox" + userId)
            {
                return new NormalListData(identity, inbox);
            }
            if (SpecialListUtils.IsGroupAllProject(id))
            {
                var group = await ProjectGroupDao.GetProjectGroupListDBByidAsync(identity.GroupId);
                if (group == null) return null;
                var members = projects.Where(p => p.groupId == group.id).ToList();
                data = new ProjectGroupData(identity, group, new HashSet<string>(members.Select(p => p.id)));
                var first = members.FirstOrDefault(p => p.closed != true);
                if (first != null)
                {
                    data.DefaultProjectModel = first;
                    data.TitleInProjectGroup = first.name;
                    data.AddTaskHint = string.Format(Utils.GetString("Center_Add_Task_TextBox_Preview_Text"), first.name);
                }
                else
                {
                    data.AddTaskHint = "";
                }
                return data;
            }
            if (SpecialListUtils.IsTagProject(id))
            {
                var tag = id.Substring(1);
                data = new TagListData(identity, tag, task => task.deleted == 0 && TagsOf(task).Contains(tag, StringComparer.OrdinalIgnoreCase));
            }
            else if (SpecialListUtils.IsFilterProject(id))
            {
                var filter = await FilterDao.GetFilterById(identity.FilterId);
                if (filter == null) return null;
                var rule = FilterRule.Parse(filter.rule);
                var groupOf = projects.ToDictionary(p => p.id, p => p.groupId);
                data = new FilterListData(identity, filter,
                    task => rule.Matches(task, task.projectId != null && groupOf.TryGetValue(task.projectId, out var g) ? g : null, TagsOf(task)));
                data.DefaultProjectModel = projects.FirstOrDefault(p => rule.projectIds.Contains(p.id) && p.closed != true);
            }
            else if (id == "_special_id_search")
            {
                var key = identity.SearchKey ?? "";
                var projectId = identity.SearchFilter?.ProjectId;
                data = new SearchListData(identity, key, task => task.deleted == 0 && key.Length > 0
                    && (string.IsNullOrEmpty(projectId) || task.projectId == projectId)
                    && ((task.title ?? "").IndexOf(key, StringComparison.CurrentCultureIgnoreCase) >= 0
                        || (task.content ?? "").IndexOf(key, StringComparison.CurrentCultureIgnoreCase) >= 0));
            }
            else if (SpecialListUtils.IsListAll(id))
            {
                data = new AllListData(identity, Utils.GetString("Left_Menu_Project_All"),
                    task => SmartProjectRules.InAll(task, hidden) || SmartProjectRules.InCompleted(task) && !hidden.Contains(task.projectId));
            }
            else if (SpecialListUtils.IsTodayProject(id))
            {
                data = new SortProjectData(identity, Utils.GetString("Public_Today"),
                    task => SmartProjectRules.InToday(task, today) || SmartProjectRules.InCompleted(task) && task.startDate?.Date == today);
                data.DefaultTaskDate = today;
                data.ShowProjectSort = true;
                data.ShowCustomSort = false;
            }
            else if (SpecialListUtils.IsTomorrowProject(id))
            {
                data = new TomorrowListData(identity, Utils.GetString("Public_Tomorrow"),
                    task => SmartProjectRules.InTomorrow(task, today) || SmartProjectRules.InCompleted(task) && task.startDate?.Date == today.AddDays(1));
            }
            else if (SpecialListUtils.IsWeekProject(id))
            {
                data = new WeekListData(identity, Utils.GetString("Left_Menu_Project_7day"),
                    task => SmartProjectRules.InWeek(task, today) || SmartProjectRules.InCompleted(task) && task.startDate?.Date >= today && task.startDate?.Date < today.AddDays(7));
            }
            else if (SpecialListUtils.IsAssignToMeProject(id))
            {
                data = new SortProjectData(identity, Utils.GetString("Left_Menu_Project_Assigned"),
                    task => SmartProjectRules.InAssignedToMe(task, userId) || SmartProjectRules.InCompleted(task) && task.assignee == userId);
                data.ShowProjectSort = true;
                data.ShowCustomSort = false;
            }
            else if (SpecialListUtils.IsCompleteProject(id))
            {
                data = new SortProjectData(identity, Utils.GetString("Public_Completed"), SmartProjectRules.InCompleted)
                {
                    IsCompleted = true,
                    AddTaskHint = ""
                };
            }
            else if (id == "_special_id_trash")
            {
                data = new SortProjectData(identity, Utils.GetString("Left_Menu_Project_Trash"), SmartProjectRules.InTrash)
                {
                    AddTaskHint = ""
                };
            }
            else
            {
                var project = projects.FirstOrDefault(p => p.id == id) ?? await ProjectDao.GetProjectById(id);
                return project == null ? null : new NormalListData(identity, project);
            }
            data.DefaultProjectModel ??= inbox;
            return data;
        }

        /// <summary>
        /// A task's tags: those kept on it and those written in its title.
        /// </summary>
        internal static IEnumerable<string> TagsOf(TaskModel task)
        {
            return TagSerializer.FromJsonContent(task.tag).Concat(TagParser.ParseTags(task.title));
        }
    }
}
