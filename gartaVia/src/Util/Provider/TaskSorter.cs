using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using static gartaVia.Resource.Constants;

namespace gartaVia.Util.Provider
{
    /// <summary>
    /// One heading of a sorted list and the tasks under it, in display order. Key is the list id
    /// (project order) or the assignee's id (assignee order); Ordinal is the date heading
    /// (DuedateSection's numbers), the priority, or the place of the heading.
    /// </summary>
    public class TaskGroup
    {
        public string Key { get; set; } = "";
        public int Ordinal { get; set; }
        public bool Completed { get; set; }
        public List<TaskModel> Tasks { get; } = new List<TaskModel>();
    }

    /// <summary>
    /// The rules that put a list's tasks under their headings and in order, for every sort type.
    /// Open tasks (status 0) are grouped by the sort; completed ones (status above 0) come last in
    /// one group, the latest first, and only when shown. Empty headings are left out.
    /// </summary>
    public static class TaskSorter
    {
        public const int Outdated = 5;
        public const int Today = 4;
        public const int Tomorrow = 3;
        public const int Week = 2;
        public const int Later = 1;
        public const int NoDate = 0;

        private static readonly int[] Priorities = { 5, 3, 1, 0 };

        /// <summary>
        /// The date heading of a start date: before today is outdated, then today, tomorrow, the
        /// rest of the next seven days, later; no date (or year 1) has none.
        /// </summary>
        public static int DueDateOrdinal(DateTime? startDate, DateTime now)
        {
            if (startDate == null || startDate.Value.Year <= 1) return NoDate;
            var day = startDate.Value.Date;
            var today = now.Date;
            if (day < today) return Outdated;
            if (day == today) return Today;
            if (day == today.AddDays(1)) return Tomorrow;
            return day < today.AddDays(8) ? Week : Later;
        }

        /// <summary>
        /// Groups and orders <paramref name="tasks"/>. projectOrder gives the lists in their menu
        /// order (project sort); orderInSection gives a task's own place under a date heading when
        /// one was set by dragging (date sort), tasks without one follow by time. overdueAtBottom
        /// (LocalSettings.PosOfOverdue 1) puts the overdue heading after the other date headings.
        /// </summary>
        public static List<TaskGroup> Group(IEnumerable<TaskModel> tasks, SortType sortType, DateTime now, bool showCompleted,
            IList<string> projectOrder = null, Func<TaskModel, int, long?> orderInSection = null, bool overdueAtBottom = false)
        {
            var open = tasks.Where(t => t.status == 0).ToList();
            var groups = new List<TaskGroup>();
            switch (sortType)
            {
                case SortType.dueDate:
                    foreach (var g in open.GroupBy(t => DueDateOrdinal(t.startDate, now)).OrderByDescending(g => overdueAtBottom && g.Key == Outdated ? -1 : g.Key))
                    {
                        var ordinal = g.Key;
                        groups.Add(Make("", ordinal, g.OrderBy(t => orderInSection?.Invoke(t, ordinal) ?? long.MaxValue)
                            .ThenBy(t => t.startDate ?? DateTime.MaxValue).ThenByDescending(t => t.priority).ThenBy(t => t.sortOrder)));
                    }
                    break;
                case SortType.priority:
                    foreach (var priority in Priorities)
                    {
                        groups.Add(Make("", priority, ByDate(open.Where(t => t.priority == priority || priority == 0 && !Priorities.Contains(t.priority)))));
                    }
                    break;
                case SortType.project:
                    var order = projectOrder ?? new List<string>();
                    foreach (var g in open.GroupBy(t => t.projectId ?? "")
                                 .OrderBy(g => order.IndexOf(g.Key) < 0 ? int.MaxValue : order.IndexOf(g.Key)).ThenBy(g => g.Key, StringComparer.Ordinal))
                    {
                        groups.Add(Make(g.Key, groups.Count, g.OrderBy(t => t.sortOrder)));
                    }
                    break;
                case SortType.assignee:
                    foreach (var g in open.GroupBy(t => t.assignee ?? "").OrderBy(g => g.Key.Length == 0).ThenBy(g => g.Key, StringComparer.Ordinal))
                    {
                        groups.Add(Make(g.Key, groups.Count, g.OrderBy(t => t.sortOrder)));
                    }
                    break;
                case SortType.title:
                    groups.Add(Make("", 0, open.OrderBy(t => t.title ?? "", StringComparer.CurrentCultureIgnoreCase).ThenBy(t => t.sortOrder)));
                    break;
                case SortType.sortOrder:
                    groups.Add(Make("", 0, open.OrderBy(t => t.sortOrder)));
                    break;
                default:
                    groups.Add(Make("", 0, open));
                    break;
            }
            if (showCompleted)
            {
                var completed = Make("", -1, tasks.Where(t => t.status != 0)
                    .OrderByDescending(t => t.completedTime ?? DateTime.MinValue).ThenBy(t => t.sortOrder));
                completed.Completed = true;
                groups.Add(completed);
            }
            groups.RemoveAll(g => g.Tasks.Count == 0);
            return groups;
        }

        private static IEnumerable<TaskModel> ByDate(IEnumerable<TaskModel> tasks)
        {
            return tasks.OrderBy(t => t.startDate == null || t.startDate.Value.Year <= 1 ? DateTime.MaxValue : t.startDate.Value)
                .ThenBy(t => t.sortOrder);
        }

        private static TaskGroup Make(string key, int ordinal, IEnumerable<TaskModel> tasks)
        {
            var group = new TaskGroup { Key = key, Ordinal = ordinal };
            group.Tasks.AddRange(tasks);
            return group;
        }

        /// <summary>
        /// The first <paramref name="limit"/> completed tasks of a group list and whether that shows
        /// them all (drained): later completed tasks wait for the next page.
        /// </summary>
        public static bool LimitCompleted(List<TaskGroup> groups, int limit)
        {
            var completed = groups.FirstOrDefault(g => g.Completed);
            if (completed == null || completed.Tasks.Count <= limit) return true;
            completed.Tasks.RemoveRange(limit, completed.Tasks.Count - limit);
            return false;
        }
    }
}
