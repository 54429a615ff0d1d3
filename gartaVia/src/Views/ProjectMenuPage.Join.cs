using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;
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
            if (!await projectViewModel.SaveAsync())
            {
                return false;
            }
            OnProjectSaved(this, projectViewModel);
            return true;
        }
    }
}
