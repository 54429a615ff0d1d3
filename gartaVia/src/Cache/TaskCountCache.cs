using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Cache
{
    /// <summary>
    /// The number of open tasks of a list of the menu, counted afresh on each call and kept by the
    /// list's id; a list that cannot be counted (a search, the calendar) keeps its last count, 0 at
    /// first.
    /// </summary>
    public static class TaskCountCache
    {
        private static readonly ConcurrentDictionary<string, int> Counts = new ConcurrentDictionary<string, int>();

        public static async Task<int> TryGetCount(ProjectIdentity identity)
        {
            var key = identity.GroupId ?? identity.FilterId ?? identity.Id;
            var count = await Count(identity);
            if (count.HasValue)
            {
                Counts[key] = count.Value;
            }
            return Counts.TryGetValue(key, out var known) ? known : 0;
        }

        private static async Task<int?> Count(ProjectIdentity identity)
        {
            var id = identity.Id;
            if (identity.IsNormal || id == "inbox" + Properties.Settings.Default.LoginUserId)
            {
                return await TaskDao.GetProjectTaskCount(id);
            }
            var tasks = await TaskDao.GetAllTaskWithoutDeleted();
            var today = DateTime.Today;
            if (SpecialListUtils.IsTagProject(id))
            {
                var tag = identity.Tag.Substring(1);
                return tasks.Count(t => SmartProjectRules.IsOpen(t) && TagSerializer.FromJsonContent(t.tag).Contains(tag));
            }
            var projects = await ProjectDao.GetProjectListWithInboxDbAsync();
            if (SpecialListUtils.IsGroupAllProject(id))
            {
                var ids = projects.Where(p => p.groupId == identity.GroupId).Select(p => p.id).ToList();
                return tasks.Count(t => SmartProjectRules.IsOpen(t) && ids.Contains(t.projectId));
            }
            if (SpecialListUtils.IsFilterProject(id))
            {
                var filter = await FilterDao.GetFilterById(identity.FilterId);
                if (filter == null) return null;
                var rule = FilterRule.Parse(filter.rule);
                var groupOf = projects.ToDictionary(p => p.id, p => p.groupId);
                return tasks.Count(t => rule.Matches(t, t.projectId != null && groupOf.TryGetValue(t.projectId, out var g) ? g : null,
                    TagSerializer.FromJsonContent(t.tag)));
            }
            if (SpecialListUtils.IsTodayProject(id)) return tasks.Count(t => SmartProjectRules.InToday(t, today));
            if (SpecialListUtils.IsTomorrowProject(id)) return tasks.Count(t => SmartProjectRules.InTomorrow(t, today));
            if (SpecialListUtils.IsWeekProject(id)) return tasks.Count(t => SmartProjectRules.InWeek(t, today));
            if (SpecialListUtils.IsAssignToMeProject(id)) return tasks.Count(t => SmartProjectRules.InAssignedToMe(t, Properties.Settings.Default.LoginUserId));
            if (SpecialListUtils.IsListAll(id))
            {
                var hidden = projects.Where(p => !p.inAll).Select(p => p.id).ToList();
                return tasks.Count(t => SmartProjectRules.InAll(t, hidden));
            }
            return null;
        }
    }
}
