/*
 * Relays task and check-item changes to up to two calendar views, the main window's calendar and
 * the grid widget's, and to the arrange-task panel, and lays out rows of day cells. Each Notify
 * method passes one change to both views through getters that may return null, and most then call
 * NotifySync, which waits 200 ms before asking the main window to reload project data and sync.
 * The main window's calendar and the arrange panel are reached only while the calendar is selected
 * there, but the grid widget is asked every time. A static flag records whether a day cell is
 * being dragged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.Detail;

namespace gartaVia.Views.Calendar
{
    public class CalendarHelper
    {
        /// <summary>
        /// Shared by all callers in the process; only SetCellDragging and CancelCellDragging change
        /// it.
        /// </summary>
        private static bool _cellDragging;

        private static MainWindow GetMainWindow()
        {
            return App.Window;
        }

        public static ICalendarView GetCalendar()
        {
            // With no main window IsInCalendar is true, and the null-conditional below then yields
            // null, so callers must cope with a null calendar.
            if (!IsInCalendar())
            {
                return null;
            }
            return GetMainWindow()?.GetCalendarView();
        }

        /// <summary>
        /// Not gated by IsInCalendar, so the grid widget gets every change whether or not the main
        /// window shows the calendar.
        /// </summary>
        public static ICalendarView GetGridWidget()
        {
            return App.GetGridWidgetCalendar();
        }

        private static ArrangeTaskPanel GetArrangeTaskPanel()
        {
            if (!IsInCalendar())
            {
                return null;
            }
            return GetMainWindow()?.GetArrangeTaskPanel();
        }

        private static bool IsInCalendar()
        {
            // True when there is no main window, so callers go on to their own null checks instead
            // of stopping here.
            return GetMainWindow() == null || GetMainWindow().CalendarSelected;
        }

        public static async void NotifySync()
        {
            if (IsInCalendar())
            {
                // The sync starts 200 ms after the call; because the method is async void, callers
                // return at once and cannot await it.
                await Task.Delay(200);
                GetMainWindow()?.LoadProjectDataAndSync(); //修改类型后重绘
            }
        }

        public static async void Reload()
        {
            if (IsInCalendar())
            {
                GetMainWindow()?.GetCalendarView().Reload();
            }
        }

        #region notify changed

        public static void NotifyTaskChanged(TaskDetailViewModel task)
        {
            GetCalendar()?.ModelChanged(CalendarDisplayModel.Build(task));
            GetGridWidget()?.ModelChanged(CalendarDisplayModel.Build(task));
        }

        public static async void NotifyItemChanged(CheckItemViewModel item)
        {
            // The colour of the item's task's project is set before the display models are built,
            // so both views get the item with that colour; it is null when the task or its project
            // is not found.
            var c = await LoadProjectColor(item.TaskServerId);
            item.Color = c;

            GetCalendar()?.ModelChanged(CalendarDisplayModel.Build(item));
            GetGridWidget()?.ModelChanged(CalendarDisplayModel.Build(item));
        }

        private static async Task<string> LoadProjectColor(string taskId)
        {
            // Two lookups: the thin task by id gives its projectId, then the project gives the
            // colour; a null at either step returns null.
            var task = await TaskDao.GetThinTaskById(taskId);
            if (task != null)
            {
                var project = await ProjectDao.GetProjectById(task.projectId);
                if (project != null)
                {
                    return project.color;
                }
            }
            return null;
        }

        public static void NotifyRepeatTaskCompleted(TaskCompleteExtra extra)
        {
            GetCalendar()?.RepeatTaskCompleted(extra);
            GetGridWidget()?.RepeatTaskCompleted(extra);
            NotifySync();
        }

        #region 添加

        public static void NotifyTaskDeleted(string taskId)
        {
            // Type 0 with id and taskId both set to the task id marks a task model for removal;
            // each view gets its own instance.
            GetCalendar()?.ModelDelete(new CalendarDisplayModel()
            {
                id = taskId,
                type = 0,
                taskId = taskId
            });
            GetGridWidget()?.ModelDelete(new CalendarDisplayModel()
            {
                id = taskId,
                type = 0,
                taskId = taskId
            });
            NotifySync();
        }

        public static void NotifyTaskAdd(CalendarDisplayModel task, bool notify = true)
        {
            GetCalendar()?.ModelAdded(task);
            GetGridWidget()?.ModelAdded(task);
            // Passing false adds the model to both views without starting the delayed sync.
            if (notify)
            {
                NotifySync();
            }
        }

        public static void NotifyTaskAdd(TaskModel task)
        {
            // Builds a separate display model for each view from the task, and always syncs.
            GetCalendar()?.ModelAdded(CalendarDisplayModel.Build(task));
            GetGridWidget()?.ModelAdded(CalendarDisplayModel.Build(task));
            NotifySync();
        }

        #endregion

        public static void NotifyTitleChanged(string taskId, string itemId, string title)
        {
            // Title changes, like task and item model changes above, start no sync.
            GetCalendar()?.TitleChanged(taskId, itemId, title);
            GetGridWidget()?.TitleChanged(taskId, itemId, title);
        }

        public static void NotifyItemStatusChanged(string taskId, string itemId, bool completed)
        {
            GetCalendar()?.ItemStatsChanged(taskId, itemId, completed);
            GetGridWidget()?.ItemStatsChanged(taskId, itemId, completed);
            NotifySync();
        }

        public static void NotifyTaskToText(string taskId)
        {
            GetCalendar()?.TaskToText(taskId);
            GetGridWidget()?.TaskToText(taskId);
            NotifySync();
        }

        public static void NotifyItemDeleted(string taskId, string itemId)
        {
            // Type 1 with id set to the item id and taskId to its task marks a check item; unlike
            // task deletion, both views receive this same instance.
            var model = new CalendarDisplayModel()
            {
                type = 1,
                id = itemId,
                taskId = taskId
            };

            GetCalendar()?.ModelDelete(model);
            GetGridWidget()?.ModelDelete(model);
            NotifySync();
        }

        public static void NotifyArrangeTaskTitleChanged(string taskTaskId, string text)
        {
            // Reaches the arrange panel only while the calendar is selected in the main window.
            GetArrangeTaskPanel()?.TaskTitleChanged(taskTaskId, text);
        }

        public static void NotifyReloadArrangeTasks()
        {
            GetArrangeTaskPanel()?.DelayReload();
        }
        #endregion

        /// <summary>
        /// Opens a task of the calendar in the detail popup beside element. A deleted task goes from
        /// the calendar at once; once the popup goes, the calendars and the arrange panel load
        /// again, so that what was changed there shows.
        /// </summary>
        public static TaskDetailWindow ShowTaskDetail(string taskId, string itemId, MouseEventArgs e, FrameworkElement element)
        {
            // Only Left and Right of this margin are used, passed to Show below.
            var margin = Utils.GetPopupMargin(e, element, false, 0d);
            var window = new TaskDetailWindow();
            window.Detail.TaskChanged += (id, item, type) =>
            {
                if (type == Views.TaskModifyType.TaskDelete) NotifyTaskDeleted(id);
            };
            window.Disappear += (sender, args) =>
            {
                Reload();
                GetGridWidget()?.Reload();
                NotifyReloadArrangeTasks();
            };
            window.Show(taskId, itemId, margin.Left, margin.Right);
            return window;
        }

        #region 布局

        /// <summary>
        /// Gives a row of day cells the bars of models: first the tasks over several days, each in
        /// the first row below everything its days already hold, so that its bars line up (Stuff
        /// fills the gaps), longer ones first; then the tasks of one day, all-day ones before timed
        /// ones by time.
        /// </summary>
        public static void FillDayCells(IReadOnlyList<IDayCell> cells, IEnumerable<CalendarDisplayModel> models)
        {
            foreach (var cell in cells)
            {
                cell.ClearModels();
            }
            if (cells.Count == 0) return;
            // Row bounds are compared by date only, so a cell's time of day never affects
            // matching.
            var rowStart = cells[0].Date().Date;
            var rowEnd = cells[cells.Count - 1].Date().Date;
            // A model belongs to the row if it has a start date, starts on or before the row's
            // last day and ends on or after its first; models without a start date are dropped
            // here.
            var inRow = models.Where(m => m.startDate.HasValue && m.startDate.Value.Date <= rowEnd
                                          && CalendarDisplayViewModel.GetLastDay(m) >= rowStart).ToList();
            // Spans are models whose last day is after their start day; sorting by start, then
            // later end first, then title, places the longer of two spans starting the same day in
            // the lower row.
            var spans = inRow.Where(m => CalendarDisplayViewModel.GetLastDay(m) > m.startDate.Value.Date)
                .OrderBy(m => m.startDate.Value.Date)
                .ThenByDescending(CalendarDisplayViewModel.GetLastDay)
                .ThenBy(m => m.title)
                .ToList();
            foreach (var model in spans)
            {
                var last = CalendarDisplayViewModel.GetLastDay(model);
                // Only the cells this span covers in this row; a span that began before the row
                // starts at the first cell.
                var days = cells.Where(c => c.Date().Date >= model.startDate.Value.Date && c.Date().Date <= last).ToList();
                if (days.Count == 0) continue;
                // The row index is the largest ModelCount among the span's days. Example: spans A
                // Mon–Wed and B Tue–Thu; A goes first at index 0; if Tue then counts 1, B takes
                // index 1 on Tue, Wed and Thu, leaving row 0 empty on Thu.
                var index = days.Max(c => c.ModelCount());
                foreach (var cell in days)
                {
                    cell.AddSpanModel(CalendarDisplayViewModel.Build(model, cell.Date(), rowStart), index);
                }
            }
            // Single-day models: all-day ones first (a null isAllDay counts as timed), then by
            // start time, then by title.
            foreach (var model in inRow.Except(spans).OrderBy(m => m.isAllDay == true ? 0 : 1)
                         .ThenBy(m => m.startDate).ThenBy(m => m.title))
            {
                // A model whose start date has no cell in the row is skipped by the
                // null-conditional below.
                var cell = cells.FirstOrDefault(c => c.Date().Date == model.startDate.Value.Date);
                cell?.AddPointModel(CalendarDisplayViewModel.Build(model, cell.Date(), rowStart));
            }
        }

        #endregion

        #region 拖动
        /// <summary>
        /// Set and cleared in pairs around a cell drag; IsCellDragging reports the current state to
        /// any calendar.
        /// </summary>
        public static void SetCellDragging()
        {
            _cellDragging = true;
        }

        public static void CancelCellDragging()
        {
            _cellDragging = false;
        }

        public static bool IsCellDragging()
        {
            return _cellDragging;
        }
        #endregion

    }
}
