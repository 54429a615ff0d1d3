using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Views;

namespace gartaVia
{
    public partial class MainWindow
    {
        /// <summary>
        /// The lists menu on the left; the task list takes its ProjectSelected.
        /// </summary>
        public ProjectMenuPage ProjectMenu { get; private set; }

        partial void InitMenu()
        {
            ProjectMenu = new ProjectMenuPage();
            MenuFrame.Navigate(ProjectMenu);
            ProjectMenu.ProjectSelected += (sender, project) => EndSearch();
        }

        /// <summary>
        /// Whether the list shows the results of the search box, in place of the menu's selection.
        /// </summary>
        private bool _searching;

        /// <summary>
        /// Enter in the search box searches the tasks for its text: the menu keeps its selection
        /// aside, the list shows the results and the detail hides.
        /// </summary>
        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            var key = SearchBox.Text.Trim();
            if (e.Key != Key.Enter || key.Length == 0)
            {
                return;
            }
            _searching = true;
            ProjectMenu.OnSearch(this, key);
            TaskList.OnSearch(this, key);
            TaskDetail.Page.OnSearch(this, key);
        }

        /// <summary>
        /// Emptying the search box ends the search: the menu selects and shows the list it kept aside.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_searching && SearchBox.Text.Length == 0)
            {
                _searching = false;
                ProjectMenu.RestoreOnSearchClose();
            }
        }

        /// <summary>
        /// A list selected in the menu ends the search without going back to the list kept aside.
        /// </summary>
        private void EndSearch()
        {
            if (_searching)
            {
                _searching = false;
                SearchBox.Clear();
            }
        }

        /// <summary>
        /// Shows a list of the user's own, selected in the menu.
        /// </summary>
        public void NavigateNormalProject(string projectId)
        {
            ProjectMenu.NavigateNormalProject(projectId);
        }
    }
}
