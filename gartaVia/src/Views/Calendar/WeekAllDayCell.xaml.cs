/*
 * Shows one day of a week view's all-day row: it keeps a list of display models (span bars, point
 * tasks and padding placeholders) and renders up to five of them as bars, or four bars plus a
 * "more" bar. Callers fill the list with AddSpanModel or AddPointModel and then call Load, and a
 * size change redraws the cell too. A mouse press, drag and release is sent to the owner as a
 * date-range selection. On release the owner hands back the start date, and an all-day task detail
 * popup opens for that range. PopupStateManager decides whether each popup may open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.Detail;
using System.Windows.Input;

namespace gartaVia.Views.Calendar
{
    public partial class WeekAllDayCell : UserControl, IDayCell
    {
        /// <summary>
        /// Set on left press. At its default of (0,0), OnCellMouseMove never starts a selection.
        /// </summary>
        private Point _mouseStartPoint;
        private const int MaxAllDayCount = 5;

		public event EventHandler<DateTime> SelectStart;

        public event EventHandler<DateTime> SelectEnd;

        /// <summary>
        /// The owner returns the selection's start date. With no handler the result is null and no
        /// popup opens.
        /// </summary>
        public event Func<DateTime> GetSelectStart; 

		public event EventHandler SelectFinished;

        public event EventHandler<TaskBar> TaskBarAdd;

		public event Func<bool> CanOpenDetail;

        public WeekAllDayCell(DayCellViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        /// <summary>
        /// Pads the list with Stuff placeholders so the span lands at row index. For example, with
        /// 1 model and index 3, two placeholders are added and the span ends up at position 3. If
        /// index is at or below the count, the span is simply appended.
        /// </summary>
        public void AddSpanModel(CalendarDisplayViewModel model, int index)
        {
            var stuffCount = index - Model.Models.Count;
            model.IsWeekSpanModel = true;

            if (stuffCount > 0)
            {
                for (int i = 0; i < stuffCount; i++)
                {
                    Model.Models.Add(new CalendarDisplayViewModel{DateSpan = DateSpanType.Stuff});
                }
            }

            Model.Models.Add(model);
        }

        /// <summary>
        /// With the cell on the 10th and a start of the 8th, StartDate is the 8th and DueDate is
        /// the 11th, the day after the last selected day. If the start comes after this cell's
        /// date, the range runs from this cell to the start. An equal date sets only StartDate.
        /// </summary>
        private void ShowAddTaskPopup(MouseEventArgs e, DateTime startDate)
        {
            if (!PopupStateManager.CanShowAddPopup())
            {
                return;
            }

            var taskModel = TaskDetailViewModel.BuildInitModel();
            if (startDate == Date)
            {
                taskModel.StartDate = startDate;
            }
            else if (startDate > Date)
            {
                taskModel.StartDate = Date;
                taskModel.DueDate = startDate.Date.AddDays(1);
            }
            else
            {
                taskModel.StartDate = startDate;
                taskModel.DueDate = Date.Date.AddDays(1);
            }

            taskModel.IsAllDay = true;

            var window = new TaskDetailWindow();
            // Each handler is removed before it is added, so it is attached only once.
            window.TaskAdded -= OnTaskAdded;
            window.TaskAdded += OnTaskAdded;
            window.Disappear -= OnDetailClosed;
            window.Disappear += OnDetailClosed;
            window.Show(Utils.GetPopupMargin(e, this), taskModel, string.Empty);
            PopupStateManager.OnAddPopupOpened();
            // The cell stays Selected while the popup is open, and OnDetailClosed sets it back to
            // Normal.
            Model.State = MonthCellState.Selected;
        }

        private void OnDetailClosed(object sender, EventArgs e)
        {
            PopupStateManager.OnAddPopupClosed();
            SelectFinished?.Invoke(sender, e);
            Model.State = MonthCellState.Normal;
        }

		/// <summary>
		/// Static, so it uses nothing from the cell and only passes the task to CalendarHelper.
		/// </summary>
		private static async void OnTaskAdded(object sender, TaskModel task)
		{
		    CalendarHelper.NotifyTaskAdd(task);
		}

	    List<CalendarDisplayViewModel> IDayCell.Models()
	    {
	        return Model.Models;
	    }

	    public void AddPointModel(CalendarDisplayViewModel model)
        {
            Model.Models.Add(model);
        }

        public void Load()
        {
            DrawTasks();
        }

        public DateTime Date => Model.Date;

	    public bool CanDrop => Model.State == MonthCellState.Drop;

        /// <summary>
        /// Casts DataContext. If DataContext is null, Model is null, which DrawTasks checks for.
        /// </summary>
        private DayCellViewModel Model => (DayCellViewModel)DataContext;

		private void DrawTasks()
		{
			if (Model?.Models == null)
			{
				return;
			}

            DrawDayCells();
        }

        /// <summary>
        /// With 7 models, moreCount is 2 and adding is 5. The loop renders indexes 0 to 3, and the
        /// fifth slot becomes a "+3" more bar. With exactly 5 models, the loop renders 4 and the
        /// fifth is drawn as the last bar. Stuff placeholders are rendered and counted like any
        /// other model.
        /// </summary>
        private void DrawDayCells()
        {
            TaskPanel.Children.Clear();

            TaskPanel.Children.Clear();
            if (Model.Models.Count == 0)
            {
                return;
            }

            bool needLoading = false;
            var moreCount = Model.Models.Count - MaxAllDayCount;
            if (moreCount > 0)
            {
                needLoading = true;
            }

            var adding = Math.Max(0, Math.Min(MaxAllDayCount, Model.Models.Count));
            for (int i = 0; i < adding - 1; i++)
            {
                var task = new TaskBar(Model.Models[i], false);
                AddTaskBar(task);
            }

            if (!needLoading)
            {
                var lastTask = new TaskBar(Model.Models[adding - 1], false);
                AddTaskBar(lastTask);
                return;
            }

            var more = new CalendarDisplayViewModel
            {
                StartDate = Model.Date,
                Title = "+" + (moreCount + 1) + " " + Utils.GetString("More")
            };

            var loadMore = new LoadMoreBar(more, false);
            loadMore.LoadMore -= OnLoadMore;
            loadMore.LoadMore += OnLoadMore;
            TaskPanel.Children.Add(loadMore);
        }

        private void OnLoadMore(object sender, MouseEventArgs e)
        {
            if (!PopupStateManager.CanShowLoadMorePopup())
            {
                return;
            }

            // The window gets the whole model list, not just the hidden ones.
            var more = new LoadMoreWindow(Model.Date, Utils.GetPopupMargin(e, this), Model.Models, false, true)
            {
                Width = ActualWidth + 32
            };
            more.TaskBarAdd -= OnLoadMoreTaskAdd;
            more.TaskBarAdd += OnLoadMoreTaskAdd;
            more.Disappear -= OnLoadMoreClosed;
            more.Disappear += OnLoadMoreClosed;
            PopupStateManager.OnLoadMorePopupOpened();
            CalendarHelper.GetCalendar()?.RegisterLoadMore(more);
            more.ShowPopup();
        }

        private static void OnLoadMoreClosed(object sender, EventArgs e)
        {
            PopupStateManager.OnLoadMorePopupClosed();
        }

        /// <summary>
        /// Forwards bars created in the load-more window, using this cell as the sender.
        /// </summary>
        private void OnLoadMoreTaskAdd(object sender, TaskBar e)
        {
            TaskBarAdd?.Invoke(this, e);
        }

        /// <summary>
        /// Raises TaskBarAdd for every rendered bar so the owner can hook into it.
        /// </summary>
        private void AddTaskBar(TaskBar task)
        {
            TaskPanel.Children.Add(task);
            TaskBarAdd?.Invoke(this, task);
        }

		/// <summary>
		/// A redraw rebuilds every bar, so TaskBarAdd fires again for each one.
		/// </summary>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Load();
        }

        public void ClearDropTarget()
        {
            Model.State = MonthCellState.Normal;
        }

        public void SetDropTarget()
        {
            Model.State = MonthCellState.Drop;
        }

        /// <summary>
        /// The bounds are strict, so a point exactly on an edge counts as outside.
        /// </summary>
        public bool IsDragHover(MouseEventArgs e)
        {
            var point = e.GetPosition(this);
            var x = point.X;
            var y = point.Y;

            return x > 0 && x < ActualWidth && y > 0 && y < ActualHeight;
        }

        public void ClearModels()
        {
            Model.Models.Clear();
        }

        public void ClearSelection()
        {
            Model.State = MonthCellState.Normal;
        }

        private void OnCellMouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            // A drag that enters with the left button held extends the selection to this date.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SelectEnd?.Invoke(this, Date);
            }
        }

        private void OnCellLeftDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            SelectStart?.Invoke(this, Date);
            _mouseStartPoint = e.GetPosition(this);
        }

        private void OnCellLeftUp(object sender, MouseButtonEventArgs e)
        {
            // Selection is stopped before the start date is read. Releasing on a different cell
            // from the press gives a multi-day range.
            PopupStateManager.StopSelection();
            e.Handled = true;
            var startDate = GetSelectStart?.Invoke();
            if (startDate != null)
            {
                ShowAddTaskPopup(e, startDate.Value);
            }
        }

        private void OnCellMouseMove(object sender, MouseEventArgs e)
        {
            // A selection starts only once the pointer moves more than 1 pixel from the press
            // point.
            if (e.LeftButton == MouseButtonState.Pressed && _mouseStartPoint.X > 0 && _mouseStartPoint.Y > 0)
            {
                var now = e.GetPosition(this);
                var xDif = Math.Abs(now.X - _mouseStartPoint.X);
                var yDif = Math.Abs(now.Y - _mouseStartPoint.Y);
                if (xDif > 1 || yDif > 1)
                {
                    PopupStateManager.StartSelection();
                }
            }
        }

	    int IDayCell.ModelCount()
	    {
	        return Model.Models.Count;
	    }

	    DateTime IDayCell.Date()
	    {
	        return Date;
	    }
	}
}
