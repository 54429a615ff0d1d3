using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Folders of lists, looked up by their server id.
    /// </summary>
    public class ProjectGroupDao : BaseDao<ProjectGroupModel>
    {
        public static async Task<ObservableCollection<ProjectGroupModel>> GetProjectGroupListDbAsync()
        {
            return new ObservableCollection<ProjectGroupModel>(await App.Connection.Table<ProjectGroupModel>()
                .OrderBy(g => g.sortOrder).ToListAsync());
        }

        public static Task<ObservableCollection<ProjectGroupModel>> GetProjectGroupListDBAsync()
        {
            return GetProjectGroupListDbAsync();
        }

        public static Task<ObservableCollection<ProjectGroupModel>> GetProjectGroups()
        {
            return GetProjectGroupListDbAsync();
        }

        public static async Task<ProjectGroupModel> GetProjectGroupListDBByidAsync(string id)
        {
            return await App.Connection.Table<ProjectGroupModel>().Where(g => g.id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Updates the row with the folder's server id, or inserts the folder when there is none.
        /// With <paramref name="onlyOpenStatus"/> a stored folder gets only its open flag written.
        /// </summary>
        public static async Task<int> UpdateOrInsertProjectGroupByIdListDbAsync(ProjectGroupModel group, bool onlyOpenStatus)
        {
            var stored = await GetProjectGroupListDBByidAsync(group.id);
            if (stored == null)
            {
                return await UpdateOrInsertModelListDbAsync(group);
            }
            group._Id = stored._Id;
            if (onlyOpenStatus)
            {
                return await App.Connection.ExecuteAsync("update ProjectGroupModel set open = ? where _Id = ?",
                    group.open, stored._Id);
            }
            return await App.Connection.UpdateAsync(group);
        }

        /// <summary>
        /// Saves like UpdateOrInsertProjectGroupByIdListDbAsync; a failure is dropped.
        /// </summary>
        public static async void TrySaveProjectGroup(ProjectGroupModel group, bool onlyOpenStatus)
        {
            try
            {
                await UpdateOrInsertProjectGroupByIdListDbAsync(group, onlyOpenStatus);
            }
            catch (Exception)
            {
            }
        }

        public static async Task<int> UpdateProjectGroup(ProjectGroupModel group)
        {
            return await App.Connection.UpdateAsync(group);
        }

        public static async Task<int> DeleteProjectGroupListDBByidAsync(string id)
        {
            return await App.Connection.ExecuteAsync("delete from ProjectGroupModel where id = ?", id);
        }

        /// <summary>
        /// The smallest sort order of the folders, 0 when there is none.
        /// </summary>
        public static async Task<long> GetMinProjectGroupSortOrder()
        {
            var groups = await App.Connection.Table<ProjectGroupModel>().ToListAsync();
            return groups.Count == 0 ? 0 : groups.Min(g => g.sortOrder);
        }
    }
}
