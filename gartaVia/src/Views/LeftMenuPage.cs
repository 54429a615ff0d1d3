using System.Threading.Tasks;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// What the lists menu (ProjectMenuPage) and the page that shows the selected list share.
    /// </summary>
    public static class LeftMenuPage
    {
        /// <summary>
        /// The page that shows the selected list's tasks (CenterListPage) takes each selection of
        /// the menu.
        /// </summary>
        public interface ProjectSelectedCallback
        {
            Task OnProjectSelected(ProjectIdentity selectedProject, bool isNewProject = false, bool hideDetailPage = true);
        }

        /// <summary>
        /// Counts the loads of a selected list's tasks; a load that sees it changed was overtaken by
        /// a newer selection and stops.
        /// </summary>
        public static int _ProjectClickCount;
    }
}
