using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;
using gartaVia.Properties;

namespace gartaVia.Dal
{
    /// <summary>
    /// What the calendar shows: the dated tasks and checklist items of open lists, and the repeating
    /// tasks whose later occurrences it draws. Each takes its list's color; the lists that the
    /// calendar is set to hide (CalendarHiddenProjects) are left out like closed ones.
    /// </summary>
    public partial class TaskDao
    {
        /// <summary>
        /// The tasks (type 0) and checklist items (type 1) with a date in [startDate, endDate): a task
        /// counts when its span from start to due date meets the range. Tasks in the trash and in
        /// closed or deleted lists are left out, and so are their items. An item has no all-day mark
        /// of its own: a date at midnight is a whole day.
        /// </summary>
        public static async Task<List<CalendarDisplayModel>> GetCalendarDisplayModels(DateTime startDate, DateTime endDate)
        {
            var projects = await GetProjectsById();
            var tasks = (await App.Connection.Table<TaskModel>().Where(t => t.deleted == 0).ToListAsync())
                .Where(t => IsInOpenProject(projects, t.projectId))
                .ToList();
            var result = tasks
                .Where(t => t.startDate.HasValue && t.startDate.Value < endDate
                            && (t.dueDate.HasValue ? t.dueDate.Value > startDate : t.startDate.Value >= startDate))
                .Select(t =>
                {
                    var model = CalendarDisplayModel.Build(t);
                    model.color = GetColor(projects, t);
                    return model;
                })
                .ToList();

            var tasksById = tasks.Where(t => t.id != null).GroupBy(t => t.id).ToDictionary(g => g.Key, g => g.First());
            var items = await App.Connection.Table<TaskDetailItemModel>().Where(i => i.startDate != null).ToListAsync();
            foreach (var item in items.Where(i => i.startDate.Value >= startDate && i.startDate.Value < endDate))
            {
                if (item.TaskServerId == null || !tasksById.TryGetValue(item.TaskServerId, out var task)) continue;
                result.Add(new CalendarDisplayModel
                {
                    id = item.id,
                    taskId = task.id,
                    type = 1,
                    title = item.title,
                    startDate = item.startDate,
                    isAllDay = item.startDate.Value.TimeOfDay == TimeSpan.Zero,
                    status = item.status == 0 ? 0 : 2,
                    color = GetColor(projects, task),
                    showItem = task.status == 0
                });
            }
            return result;
        }

        /// <summary>
        /// The open repeating tasks of open lists that start before endDate.
        /// </summary>
        public static async Task<List<RepeatTaskModel>> GetValidRepeatTasks(DateTime endDate)
        {
            var projects = await GetProjectsById();
            var tasks = await App.Connection.Table<TaskModel>()
                .Where(t => t.deleted == 0 && t.status == 0 && t.repeatFlag != null && t.repeatFlag != "")
                .ToListAsync();
            return tasks
                .Where(t => t.startDate.HasValue && t.startDate.Value < endDate && IsInOpenProject(projects, t.projectId))
                .Select(t => new RepeatTaskModel
                {
                    TaskId = t.id,
                    Title = t.title,
                    StartDate = t.startDate,
                    DueDate = t.dueDate,
                    IsAllDay = t.isAllDay,
                    Color = GetColor(projects, t),
                    RepeatFlag = t.repeatFlag,
                    RepeatFrom = t.repeatFrom
                })
                .ToList();
        }

        private static async Task<Dictionary<string, ProjectModel>> GetProjectsById()
        {
            return (await App.Connection.Table<ProjectModel>().ToListAsync())
                .Where(p => p.id != null)
                .GroupBy(p => p.id)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// A task of a list that is not stored (the inbox before its first sync) counts as open.
        /// </summary>
        private static bool IsInOpenProject(Dictionary<string, ProjectModel> projects, string projectId)
        {
            if (projectId == null) return true;
            if (GetHiddenProjects().Contains(projectId)) return false;
            return !projects.TryGetValue(projectId, out var project) || !(project.delete_status || project.closed == true);
        }

        public static HashSet<string> GetHiddenProjects()
        {
            return new HashSet<string>((Settings.Default.CalendarHiddenProjects ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static string GetColor(Dictionary<string, ProjectModel> projects, TaskModel task)
        {
            return task.projectId != null && projects.TryGetValue(task.projectId, out var project) ? project.color : task.Color;
        }
    }
}
