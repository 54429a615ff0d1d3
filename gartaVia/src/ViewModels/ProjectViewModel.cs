using System;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// A list while it is added or edited in AddListDialog; a new list has no stored row (Project is
    /// null) until it is saved.
    /// </summary>
    public class ProjectViewModel : BaseViewModel
    {
        private string _name;
        private int _colorindex;

        public ProjectViewModel()
        {
        }

        public ProjectViewModel(ProjectModel project)
        {
            Project = project;
            id = project.id;
            _name = project.name;
            Color = project.color;
            _colorindex = project.Colorindex;
            groupId = project.groupId;
            sortOrder = project.sortOrder;
            InAll = project.inAll;
            closed = project.closed;
            userCount = project.userCount;
            TeamId = project.teamId;
        }

        public ProjectModel Project { get; }

        public string id { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int Colorindex
        {
            get => _colorindex;
            set
            {
                _colorindex = value;
                OnPropertyChanged(nameof(Colorindex));
            }
        }

        public string Color { get; set; }

        public string groupId { get; set; }

        public long sortOrder { get; set; }

        public bool InAll { get; set; }

        public bool? closed { get; set; }

        public int userCount { get; set; }

        public string TeamId { get; set; }

        /// <summary>
        /// Stores the list, as a new one when it has no stored row; false when another list has its
        /// name.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            var projects = await ProjectDao.GetProjectListWithInboxDbAsync();
            if (projects.Any(p => p.id != id && p.name == Name))
            {
                return false;
            }
            var project = string.IsNullOrEmpty(id) ? null : await ProjectDao.QueryProjectListDbByIdAsync(id);
            if (project == null)
            {
                project = new ProjectModel
                {
                    id = Utils.GetGuid(),
                    userid = Settings.Default.LoginUserId,
                    isOwner = true,
                    userCount = 1,
                    teamId = TeamId,
                    sortType = Constants.SortType.sortOrder.ToString(),
                    sync_status = Constants.SyncStatus.SYNC_NEW.ToString()
                };
            }
            else if (project.sync_status != Constants.SyncStatus.SYNC_NEW.ToString())
            {
                project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
            }
            project.name = Name;
            project.color = Color;
            project.Colorindex = Colorindex;
            project.inAll = InAll;
            project.groupId = groupId;
            project.sortOrder = sortOrder;
            project.modifiedTime = DateTime.UtcNow;
            await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
            id = project.id;
            closed = project.closed;
            return true;
        }
    }
}
