using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using gartaVia.Models;

namespace gartaVia.ViewModels
{
    public enum ProjectOrderType
    {
        Project,
        Group
    }

    /// <summary>
    /// An entry of the top level of the lists, where a task can be moved: a list outside any folder,
    /// or a folder (whose lists the caller puts under it).
    /// </summary>
    public class ProjectMoveListViewModel
    {
        public int _Id { get; set; }
        public string id { get; set; }
        public string Name { get; set; }
        public int userCount { get; set; }
        public long sortOrder { get; set; }
        public ProjectOrderType type { get; set; }

        /// <summary>
        /// The folders and the lists that are in no known folder, in one sort order; a list whose
        /// folder is missing stands at the top level.
        /// </summary>
        public static ObservableCollection<ProjectMoveListViewModel> GetProjectUseToOrderList(
            IEnumerable<ProjectModel> projects, IEnumerable<ProjectGroupModel> groups)
        {
            var groupList = groups?.ToList() ?? new List<ProjectGroupModel>();
            var groupIds = new HashSet<string>(groupList.Select(g => g.id));
            var entries = groupList.Select(g => new ProjectMoveListViewModel
            {
                _Id = g._Id, id = g.id, Name = g.name, sortOrder = g.sortOrder, type = ProjectOrderType.Group
            }).Concat((projects ?? Enumerable.Empty<ProjectModel>())
                .Where(p => !p.Isinbox && (string.IsNullOrEmpty(p.groupId) || !groupIds.Contains(p.groupId)))
                .Select(p => new ProjectMoveListViewModel
                {
                    _Id = p._Id, id = p.id, Name = p.name, userCount = p.userCount, sortOrder = p.sortOrder,
                    type = ProjectOrderType.Project
                }));
            return new ObservableCollection<ProjectMoveListViewModel>(entries.OrderBy(e => e.sortOrder));
        }
    }
}
