using gartaVia.Properties;
using gartaVia.Views.Widget;

namespace gartaVia
{
    public partial class App
    {
        /// <summary>
        /// The desktop widgets while shown (Settings.ShowProjectWidget, Settings.ShowGridWidget); the
        /// calendar finds the grid widget's month through App.GetGridWidgetCalendar (App.Calendar.cs).
        /// </summary>
        public static ProjectWidget ProjectWidget { get; private set; }

        public static GridWidget GridWidget { get; private set; }

        static partial void OpenWidgets()
        {
            if (Settings.Default.ShowProjectWidget)
            {
                ToggleWidget(false);
            }
            if (Settings.Default.ShowGridWidget)
            {
                ToggleWidget(true);
            }
        }

        static partial void ToggleWidget(bool grid)
        {
            var shown = grid ? (System.Windows.Window)GridWidget : ProjectWidget;
            if (shown != null)
            {
                shown.Close();
            }
            else if (grid)
            {
                GridWidget = new GridWidget();
                GridWidget.Closed += (sender, e) => GridWidget = null;
                GridWidget.Show();
            }
            else
            {
                ProjectWidget = new ProjectWidget();
                ProjectWidget.Closed += (sender, e) => ProjectWidget = null;
                ProjectWidget.Show();
            }
            if (grid)
            {
                Settings.Default.ShowGridWidget = GridWidget != null;
            }
            else
            {
                Settings.Default.ShowProjectWidget = ProjectWidget != null;
            }
            Settings.Default.Save();
        }
    }
}
