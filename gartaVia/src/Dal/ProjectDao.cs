using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;
using gartaVia.Resource;

namespace gartaVia.Dal
{
    /// <summary>
    /// Lists, looked up by their server id. The inbox is a stored list too (Isinbox); a list
    /// marked delete_status stays stored until the deletion is synced and is left out here.
    /// </summary>
    public class ProjectDao : BaseDao<ProjectModel>
    {
        public static async Task<ProjectModel> QueryProjectListDbByIdAsync(string id)
        {
            return await App.Connection.Table<ProjectModel>().Where(p => p.id == id).FirstOrDefaultAsync();
        }

        public static Task<ProjectModel> QueryProjectListDBByIdAsync(string id)
        {
            return QueryProjectListDbByIdAsync(id);
        }

        public static Task<ProjectModel> GetProjectById(string id)
        {
            return QueryProjectListDbByIdAsync(id);
        }

        /// <summary>
        /// Updates the row with the list's server id, or inserts the list when there is none.
        /// </summary>
        public static async Task<int> UpdateOrInsertProjectListDbAsync(ProjectModel project)
        {
            var stored = await QueryProjectListDbByIdAsync(project.id);
            if (stored != null)
            {
                project._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(project);
        }

        public static Task<int> UpdateOrInsertProjectListDBAsync(ProjectModel project)
        {
            return UpdateOrInsertProjectListDbAsync(project);
        }

        /// <summary>
        /// The lists of the folder, in sort order.
        /// </summary>
        public static async Task<List<ProjectModel>> QueryProjectListDbByGroupIdAsync(string groupId)
        {
            return (await GetProjects(true, true)).Where(p => p.groupId == groupId).ToList();
        }

        public static Task<List<ProjectModel>> QueryProjectListDBByGroupIDAsync(string groupId)
        {
            return QueryProjectListDbByGroupIdAsync(groupId);
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListDbAsync()
        {
            return GetProjects(false, true);
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListDBAsync()
        {
            return GetProjectListDbAsync();
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListWithoutInboxDbAsync()
        {
            return GetProjectListDbAsync();
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListWithInboxDbAsync()
        {
            return GetProjects(true, true);
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListWithInboxDBAsync()
        {
            return GetProjectListWithInboxDbAsync();
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListDbWithoutClosedAsync()
        {
            return GetProjects(false, false);
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListDBWithoutClosedAsync()
        {
            return GetProjectListDbWithoutClosedAsync();
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectListDbWithoutClosedAsyncWithInbox()
        {
            return GetProjects(true, false);
        }

        public static Task<ObservableCollection<ProjectModel>> GetProjectsWithoutClosed(bool withInbox)
        {
            return GetProjects(withInbox, false);
        }

        public static async Task<List<ProjectModel>> GetProjectsInIdsOrGroupIds(List<string> ids, List<string> groupIds)
        {
            return (await GetProjects(true, true))
                .Where(p => (ids != null && ids.Contains(p.id)) || (groupIds != null && groupIds.Contains(p.groupId)))
                .ToList();
        }

        /// <summary>
        /// The lists with a change not yet sent to the server (SYNC_NEW or SYNC_UPDATE), deleted ones too.
        /// </summary>
        public static Task<List<ProjectModel>> GetNeedPostProjects()
        {
            var added = Constants.SyncStatus.SYNC_NEW.ToString();
            var updated = Constants.SyncStatus.SYNC_UPDATE.ToString();
            return App.Connection.Table<ProjectModel>().Where(p => p.sync_status == added || p.sync_status == updated).ToListAsync();
        }

        /// <summary>
        /// The smallest sort order of the lists, 0 when there is none.
        /// </summary>
        public static async Task<long> GetMinProjectSortOrder()
        {
            var projects = await GetProjects(false, true);
            return projects.Count == 0 ? 0 : projects.Min(p => p.sortOrder);
        }

        /// <summary>
        /// The lists not marked deleted, in sort order; closed means closed == true.
        /// </summary>
        private static async Task<ObservableCollection<ProjectModel>> GetProjects(bool withInbox, bool withClosed)
        {
            var projects = await App.Connection.Table<ProjectModel>().Where(p => !p.delete_status).ToListAsync();
            return new ObservableCollection<ProjectModel>(projects
                .Where(p => (withInbox || !p.Isinbox) && (withClosed || p.closed != true))
                .OrderBy(p => p.sortOrder));
        }
    }
}
