/*
 * Holds the project menu's list state: the bound project items, the selected project, and a flag
 * that item rows set after a click.
 */
using System.Collections.ObjectModel;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    public partial class ProjectMenuControl
    {
        /// <summary>
        /// Falls back to a new empty collection on each read when ItemsSource is not an
        /// ObservableCollection, so edits to that fallback are not kept.
        /// </summary>
        private ObservableCollection<ProjectItemViewModel> ProjectItems => ProjectListView.ItemsSource as ObservableCollection<ProjectItemViewModel> ?? new ObservableCollection<ProjectItemViewModel>();

        public bool CanUpDownSwitch { get; set; }

        private ProjectIdentity _saveSelectedProject;

        private ProjectIdentity _selectedProject;
        public ProjectIdentity SelectedProject
        {
            get { return _selectedProject; } set { _selectedProject = value; }
        }

        public ProjectMenuControl()
        {
            InitializeComponent();
        }
    }
}
