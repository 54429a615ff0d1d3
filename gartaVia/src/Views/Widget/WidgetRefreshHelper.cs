/*
 * Forwards reload and title-change requests to the application's project and grid widgets. A
 * widget is reached only when its show setting is on and its App instance is not null. Reload does
 * the project widget first, then the grid.
 */
using gartaVia.Properties;

namespace gartaVia.Views.Widget
{
    public class WidgetRefreshHelper
    {
       public static void Reload()
        {
            ReloadProject();
            ReloadGrid();
        }

        public static void ReloadProject()
        {
            if (IsProjectWidgetOpen())
            {
                App.ProjectWidget.Reload();
            }
        }

        public static void ReloadGrid()
        {
            if (IsGridWidgetOpen())
            {
                App.GridWidget.Reload();
            }
        }
        /// <summary>
        /// Title changes go only to the project widget; the grid widget is not notified.
        /// </summary>
        public static void NotifyTitleChange(string taskId, string itemId, string title)
        {
            if (IsProjectWidgetOpen())
            {
                App.ProjectWidget.NotifyTitleChange(taskId, itemId, title);
            }
        }

        private static bool IsProjectWidgetOpen()
        {
            return Settings.Default.ShowProjectWidget && App.ProjectWidget != null;
        }
        private static bool IsGridWidgetOpen()
        {
            return Settings.Default.ShowGridWidget && App.GridWidget != null;
        }
    }
}
