using System;
using System.Windows.Interop;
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
                ClearOnOwnClose(GridWidget, () => Settings.Default.ShowGridWidget = false);
                GridWidget.Show();
            }
            else
            {
                ProjectWidget = new ProjectWidget();
                ProjectWidget.Closed += (sender, e) => ProjectWidget = null;
                ClearOnOwnClose(ProjectWidget, () => Settings.Default.ShowProjectWidget = false);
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

        /// <summary>
        /// A widget closed by its own title bar (the system close command: its close button or
        /// Alt+F4) clears its Show…Widget setting as the menu's toggle does; one that closes with
        /// the program keeps it, to come back at the next start.
        /// </summary>
        private static void ClearOnOwnClose(System.Windows.Window widget, Action clear)
        {
            widget.SourceInitialized += (sender, e) => HwndSource.FromHwnd(new WindowInteropHelper(widget).Handle)?.AddHook(
                (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // The system command SC_CLOSE
                    if (msg == Util.NativeUtils.WM_SYSCOMMAND && ((int)wParam & 0xFFF0) == 0xF060)
                    {
                        clear();
                        Settings.Default.Save();
                    }
                    return IntPtr.Zero;
                });
        }
    }
}
