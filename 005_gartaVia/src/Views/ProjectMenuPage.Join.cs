using System;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    /// <summary>
    /// What the rest of the program calls on the lists menu.
    /// </summary>
    public partial class ProjectMenuPage : SaveAddCallback
    {
        /// <summary>
        /// Whether the selected list is a list of notes, whose new tasks are notes.
        /// </summary>
        public bool IsNoteProjectSelected()
        {
            if (_selectedProject == null || !_selectedProject.IsNormal) return false;
            var id = _selectedProject.Id;
            return App.Connection.Table<ProjectModel>().Where(p => p.id == id).FirstOrDefaultAsync().Result?.kind == "NOTE";
        }

        /// <summary>
        /// Selects a list of the user's own (the inbox when it is unknown) and shows it.
        /// </summary>
        public async void NavigateNormalProject(string projectId)
        {
            await SwitchTab(TabType.Project);
            ClearLastSelectedProject();
            await OnNormalProjectClick(new ListItemViewModel { id = projectId });
            HighlightSelectedProject();
            ProjectSelected?.Invoke(this, _selectedProject);
            HideCalendar();
        }

        /// <summary>
        /// Saves the list added or edited in AddListDialog; false when another list has its name.
        /// </summary>
        public async Task<bool> onListChange(ProjectViewModel projectViewModel)
        {
            var projects = await ProjectDao.GetProjectListWithInboxDbAsync();
            if (projects.Any(p => p.id != projectViewModel.id && p.name == projectViewModel.Name))
            {
                return false;
            }
            var project = string.IsNullOrEmpty(projectViewModel.id) ? null : await ProjectDao.QueryProjectListDbByIdAsync(projectViewModel.id);
            if (project == null)
            {
                project = new ProjectModel
                {
                    id = Utils.GetGuid(),
                    userid = Settings.Default.LoginUserId,
                    isOwner = true,
                    userCount = 1,
                    sortType = Constants.SortType.sortOrder.ToString(),
                    sync_status = Constants.SyncStatus.SYNC_NEW.ToString()
                };
            }
            else if (project.sync_status != Constants.SyncStatus.SYNC_NEW.ToString())
            {
                project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
            }
            project.name = projectViewModel.Name;
            project.color = projectViewModel.Color;
            project.Colorindex = projectViewModel.Colorindex;
            project.inAll = projectViewModel.InAll;
            project.groupId = projectViewModel.groupId;
            project.sortOrder = projectViewModel.sortOrder;
            project.modifiedTime = DateTime.UtcNow;
            await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
            projectViewModel.id = project.id;
            projectViewModel.closed = project.closed;
            OnProjectSaved(this, projectViewModel);
            return true;
        }
    }
}
