/*
 * Declares a callback contract nested in the partial page class, through which an implementer is
 * told of navigation to a task, a changed title and a request to clear the trash, plus two small
 * mutable data holders: one with an X and Y position, one with a task id.
 */
using EventBus;
using EventBus.Events;
using NHotkey;
using NHotkey.Wpf;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.Sync;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Windows.Media.Color;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Timers.Timer;

namespace gartaVia.Views
{
    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback, RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback
    {
        /// <summary>
        /// Implementers must supply all three methods, and none of them returns a value.
        /// </summary>
        public interface TaskItemNavigateCallback
        {
            void onNavigate(TaskModel task);

            void onTaskTitleChanged(string title);
            void onClearTrash();
        }
    }

    public class DragMouseEvent
    {
        public DragMouseEvent(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class DropEvent
    {
        public string TaskId { get; set; }
        /// <summary>
        /// The id is stored exactly as given, with no null or empty check.
        /// </summary>
        public DropEvent(string taskId)
        {
            TaskId = taskId;
        }
    }


}
