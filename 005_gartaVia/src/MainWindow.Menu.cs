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
