using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util.Sync;
using gartaVia.ViewModels;
using static gartaVia.Resource.Constants;

namespace gartaVia.Util.Provider
{
    /// <summary>
    /// What a list shows when it has no task.
    /// </summary>
    public class ProjectData
    {
        public string EmptyTitle { get; set; } = "";

        public string EmptyContent { get; set; } = "";

        public ImageSource EmptyImage { get; set; }
    }

    /// <summary>
    /// The tasks of one list (a list of the user's own, a folder, a smart list, a tag, a filter, a
    /// search) and how the list page shows them: Tasks holds the stored tasks, Groups the headings
    /// of the last Sort and DisplayListTask its rows. ProjectTaskDataProvider builds it.
    /// </summary>
    public class SortProjectData : ProjectData
    {
        private readonly Func<TaskModel, bool> _belongs;

        public SortProjectData(ProjectIdentity projectIdentity, string title, Func<TaskModel, bool> belongs)
        {
            ProjectIdentity = projectIdentity;
            SortType = projectIdentity.SortType;
            Title = title;
            _belongs = belongs;
            AddTaskHint = string.Format(Utils.GetString("Center_Add_Task_TextBox_Preview_Text"), title);
        }

        /// <summary>
        /// True while a date order is being built; the page lets no other order be chosen meanwhile.
        /// </summary>
        public static bool IsSortDate { get; private set; }

        public static bool isSortDate => IsSortDate;

        public ProjectIdentity ProjectIdentity { get; set; }

        public SortType SortType { get; set; }

        public List<TaskModel> Tasks { get; } = new List<TaskModel>();

        public List<TaskGroup> Groups { get; private set; } = new List<TaskGroup>();

        /// <summary>
        /// The heading of each of the Groups, in the same order.
        /// </summary>
        public List<Section> Sections { get; private set; } = new List<Section>();

        public ObservableCollection<TaskViewModel> DisplayListTask { get; } = new ObservableCollection<TaskViewModel>();

        /// <summary>
        /// The list a task added here goes to.
        /// </summary>
        public ProjectModel DefaultProjectModel { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The hint of the quick add; empty where no task can be added.
        /// </summary>
        public string AddTaskHint { get; set; }

        /// <summary>
        /// In a folder, the name of the list that a task added here goes to.
        /// </summary>
        public string TitleInProjectGroup { get; set; } = "";

        public DateTime? DefaultTaskDate { get; set; }

        public bool IsProjectClosed { get; set; }

        public bool IsCompleted { get; set; }

        public bool ShowShare { get; set; }

        public bool ShowAssignSort { get; set; }

        public bool ShowProjectSort { get; set; }

        public bool ShowCustomSort { get; set; } = true;

        public bool ShowCompleted { get; set; } = !Settings.Default.HideComplete;

        /// <summary>
        /// How many completed tasks are shown; the rest wait for "load more".
        /// </summary>
        public int CompletedLimit { get; set; } = int.MaxValue;

        /// <summary>
        /// Every completed task is shown: no "load more" row.
        /// </summary>
        public bool DrainOff { get; set; } = true;

        /// <summary>
        /// The lists in menu order, with their names and colours (project order and headings).
        /// </summary>
        public List<ProjectModel> Projects { get; set; } = new List<ProjectModel>();

        /// <summary>
        /// The headings closed in this list, by name.
        /// </summary>
        public HashSet<string> ClosedSections { get; set; } = new HashSet<string>();

        /// <summary>
        /// The places set by dragging under a date heading, by date and task id.
        /// </summary>
        public Dictionary<string, long> OrderInDate { get; set; } = new Dictionary<string, long>();

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Whether a task belongs to this list (for a task changed elsewhere).
        /// </summary>
        public bool Contains(TaskModel task)
        {
            return _belongs(task);
        }

        public TaskModel GetTaskById(string id)
        {
            return Tasks.FirstOrDefault(t => t.id == id);
        }

        /// <summary>
        /// The id of the task shown above the given one, or of the one below when it is the first.
        /// </summary>
        public string GetLastTaskId(string id)
        {
            var rows = DisplayListTask.Where(r => !r.IsLabel && !r.IsLoadMore).ToList();
            var index = rows.FindIndex(r => r.id == id);
            if (index > 0) return rows[index - 1].id;
            return index == 0 && rows.Count > 1 ? rows[1].id : "";
        }

        /// <summary>
        /// Whether places were set by dragging in the date order, so that the default order can be
        /// brought back.
        /// </summary>
        public async Task<bool> GetShowDefaultDuedate()
        {
            if (SortType != SortType.dueDate) return false;
            return (await TaskSortOrderInDateDao.GetTaskSortOrderInDates(SortOrderId)).Count > 0;
        }

        public Task<bool> GetShowDefaultDate()
        {
            return GetShowDefaultDuedate();
        }

        /// <summary>
        /// The id the date order's places are kept under: the filter, the folder or the list.
        /// </summary>
        public string SortOrderId => !string.IsNullOrEmpty(ProjectIdentity.FilterId) ? ProjectIdentity.FilterId
            : !string.IsNullOrEmpty(ProjectIdentity.GroupId) ? ProjectIdentity.GroupId : ProjectIdentity.Id;

        /// <summary>
        /// Keeps the list's order: in the settings for a smart list; a list, folder or filter keeps
        /// it on itself.
        /// </summary>
        public virtual void SaveSortType(SortType sortType)
        {
            var setting = SortTypeSetting(ProjectIdentity.Id);
            if (setting != null)
            {
                Settings.Default[setting] = sortType.ToString();
                Settings.Default.Save();
            }
        }

        private static string SortTypeSetting(string id)
        {
            if (SpecialListUtils.IsListAll(id)) return "sortTypeOfAllProject";
            if (SpecialListUtils.IsTodayProject(id)) return "sortTypeOfToday";
            if (SpecialListUtils.IsTomorrowProject(id)) return "sortTypeOfTomorrow";
            if (SpecialListUtils.IsWeekProject(id)) return "sortTypeOfWeek";
            if (SpecialListUtils.IsAssignToMeProject(id)) return "sortTypeOfAssignMe";
            return id == "inbox" + Settings.Default.LoginUserId ? "sortTypeOfInbox" : null;
        }

        /// <summary>
        /// Puts the tasks under their headings in the given order and brings the rows up to date,
        /// changing only the rows that differ.
        /// </summary>
        public async Task Sort(SortType sortType)
        {
            SortType = sortType;
            var byDate = sortType == SortType.dueDate;
            if (byDate) IsSortDate = true;
            try
            {
                var ds = new DuedateSection();
                Groups = TaskSorter.Group(Tasks, sortType, DateTime.Now, ShowCompleted || IsCompleted,
                    Projects.Select(p => p.id).ToList(),
                    (task, ordinal) => OrderInDate.TryGetValue(Utils.DateToSortOrderDate(DateSection(ds, ordinal).SectionDate) + "/" + task.id, out var order) ? order : (long?)null,
                    Resource.LocalSettings.Settings.PosOfOverdue == 1);
                DrainOff = TaskSorter.LimitCompleted(Groups, CompletedLimit);
                var rows = new List<TaskViewModel>();
                var sections = new List<Section>();
                foreach (var group in Groups)
                {
                    var section = await BuildSection(group, ds);
                    section.Count = group.Tasks.Count;
                    sections.Add(section);
                    var open = !ClosedSections.Contains(section.Name);
                    if (section.Name != Section.Empty)
                    {
                        rows.Add(new TaskViewModel(section, section.Count) { IsClassifyOpen = open });
                    }
                    if (!open) continue;
                    foreach (var task in group.Tasks)
                    {
                        var row = new TaskViewModel(task) { Section = section, IsEnable = !IsProjectClosed };
                        var project = Projects.FirstOrDefault(p => p.id == task.projectId);
                        if (project != null && string.IsNullOrEmpty(task.Color)) row.Color = project.color;
                        rows.Add(row);
                    }
                    if (group.Completed && !DrainOff) rows.Add(TaskViewModel.BuildLoadMore());
                }
                Sections = sections;
                TaskListDiffer.Sync(DisplayListTask, rows, RowKey);
            }
            finally
            {
                if (byDate) IsSortDate = false;
            }
        }

        /// <summary>
        /// A row's key: a row is kept while everything it shows stays the same.
        /// </summary>
        private static string RowKey(TaskViewModel row)
        {
            if (row.IsLoadMore) return "more";
            if (row.IsLabel) return "s|" + row.Title + "|" + row.Num + "|" + row.IsClassifyOpen;
            return string.Join("|", "t", row.id, row.Section?.Name, row.Title, row.Status, row.Priority, row.StartDate.Ticks,
                row.RepeatFlag, row.isAllDay, row.Kind, row.Assignee, row.Content, row.RepertVisibility, row.ReminderVisibility,
                row.AttachmentVisibility, row.Color, row.IsEnable, row.ProjectsId, row.sortOrder);
        }

        private static Section DateSection(DuedateSection ds, int ordinal)
        {
            switch (ordinal)
            {
                case TaskSorter.Outdated: return ds.Outdated;
                case TaskSorter.Today: return ds.Today;
                case TaskSorter.Tomorrow: return ds.Tomorrow;
                case TaskSorter.Week: return ds.Week;
                case TaskSorter.Later: return ds.Later;
                default: return ds.Nodate;
            }
        }

        private async Task<Section> BuildSection(TaskGroup group, DuedateSection ds)
        {
            if (group.Completed) return new Section(Section.Completed.Name, Section.Completed.Ordinal);
            switch (SortType)
            {
                case SortType.dueDate:
                    return DateSection(ds, group.Ordinal);
                case SortType.priority:
                    return new Section(Utils.GetString(group.Ordinal == 5 ? "Center_Choose_Importance_High"
                        : group.Ordinal == 3 ? "Center_Choose_Importance_Medium"
                        : group.Ordinal == 1 ? "Center_Choose_Importance_Low" : "Center_Choose_Importance_Null"), group.Ordinal);
                case SortType.project:
                    var project = Projects.FirstOrDefault(p => p.id == group.Key);
                    return new Section(project?.name ?? group.Key, group.Ordinal, default(DateTime), group.Key, "");
                case SortType.assignee:
                    var name = Utils.GetString("Public_No_Assign");
                    if (long.TryParse(group.Key, out var userId))
                    {
                        var user = await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(userId);
                        name = string.IsNullOrEmpty(user?.displayName) ? user?.username ?? group.Key : user.displayName;
                    }
                    return new Section(name, group.Ordinal, default(DateTime), "", group.Key);
                default:
                    return new Section(Section.Empty, 0);
            }
        }
    }

    /// <summary>
    /// A list of the user's own, the inbox among them.
    /// </summary>
    public class NormalListData : SortProjectData
    {
        public NormalListData(ProjectIdentity identity, ProjectModel project)
            : base(identity, project.name, task => task.deleted == 0 && task.projectId == project.id)
        {
            Project = project;
            DefaultProjectModel = project;
            IsProjectClosed = project.closed == true;
            ShowShare = !project.Isinbox;
            ShowAssignSort = project.userCount > 1;
            if (IsProjectClosed) AddTaskHint = "";
        }

        public ProjectModel Project { get; }

        public override async void SaveSortType(SortType sortType)
        {
            Project.sortType = sortType.ToString();
            await ProjectDao.UpdateOrInsertProjectListDbAsync(Project);
        }
    }

    /// <summary>
    /// The tasks of every list in a folder.
    /// </summary>
    public class ProjectGroupData : SortProjectData
    {
        public ProjectGroupData(ProjectIdentity identity, ProjectGroupModel group, ICollection<string> projectIds)
            : base(identity, group.name, task => task.deleted == 0 && projectIds.Contains(task.projectId))
        {
            projectGroup = group;
            ShowProjectSort = true;
        }

        public ProjectGroupModel projectGroup { get; }

        public ProjectGroupModel ProjectGroup => projectGroup;

        public override async void SaveSortType(SortType sortType)
        {
            projectGroup.sortType = sortType.ToString();
            await ProjectGroupDao.UpdateProjectGroup(projectGroup);
        }
    }

    /// <summary>
    /// The smart list of every open task.
    /// </summary>
    public class AllListData : SortProjectData
    {
        public AllListData(ProjectIdentity identity, string title, Func<TaskModel, bool> belongs) : base(identity, title, belongs)
        {
            ShowProjectSort = true;
            ShowCustomSort = false;
        }
    }

    /// <summary>
    /// The smart list of tomorrow's tasks; a task added here is due tomorrow.
    /// </summary>
    public class TomorrowListData : SortProjectData
    {
        public TomorrowListData(ProjectIdentity identity, string title, Func<TaskModel, bool> belongs) : base(identity, title, belongs)
        {
            ShowProjectSort = true;
            ShowCustomSort = false;
            DefaultTaskDate = DateTime.Today.AddDays(1);
        }
    }

    /// <summary>
    /// The smart list of the next seven days; a task added here is due today.
    /// </summary>
    public class WeekListData : SortProjectData
    {
        public WeekListData(ProjectIdentity identity, string title, Func<TaskModel, bool> belongs) : base(identity, title, belongs)
        {
            ShowProjectSort = true;
            ShowCustomSort = false;
            DefaultTaskDate = DateTime.Today;
        }
    }

    /// <summary>
    /// The tasks of a tag; a task added here gets the tag in its title.
    /// </summary>
    public class TagListData : SortProjectData
    {
        public TagListData(ProjectIdentity identity, string tag, Func<TaskModel, bool> belongs) : base(identity, tag, belongs)
        {
            ShowProjectSort = true;
            ShowCustomSort = false;
            AddTaskHint = "#" + tag + " ";
        }
    }

    /// <summary>
    /// The tasks that match a filter's rule; a task added here goes to the first list of the rule.
    /// </summary>
    public class FilterListData : SortProjectData
    {
        public FilterListData(ProjectIdentity identity, FilterModel filter, Func<TaskModel, bool> belongs)
            : base(identity, filter.name, belongs)
        {
            Filter = filter;
            ShowProjectSort = true;
            ShowCustomSort = false;
        }

        public FilterModel Filter { get; }

        /// <summary>
        /// What a task added here starts with; a filter's rule names no priority, so it has none.
        /// </summary>
        public TaskDefaultValues TaskDefault { get; } = new TaskDefaultValues();

        public override async void SaveSortType(SortType sortType)
        {
            Filter.sortType = sortType.ToString();
            await FilterDao.UpdateFilter(Filter);
        }

        /// <summary>
        /// The values a task added in the filter starts with.
        /// </summary>
        public class TaskDefaultValues
        {
            public int Priority { get; set; }
        }
    }

    /// <summary>
    /// The tasks found by a search; nothing is added here.
    /// </summary>
    public class SearchListData : SortProjectData
    {
        public SearchListData(ProjectIdentity identity, string key, Func<TaskModel, bool> belongs) : base(identity, key, belongs)
        {
            ShowProjectSort = true;
            ShowCustomSort = false;
            AddTaskHint = "";
        }
    }
}
