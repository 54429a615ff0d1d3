/*
 * Renders one day of a month calendar from a DayCellViewModel. Load turns the cell height into a
 * number of rows, and DrawDayCells fills TaskPanel with task bars; when items overflow, it adds a
 * LoadMoreBar that opens a LoadMoreWindow listing the cell's models. Mouse down, enter and up
 * report a date range through the SelectStart, SelectEnd and GetSelectStart events, and the
 * release opens a TaskDetailWindow prefilled as an all-day task over that range. PopupStateManager
 * is checked before each popup and told when popups open or close, and State switches between
 * Normal, Selected and Drop for highlight feedback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using gartaVia.ViewModels;
using gartaVia.Util;
using gartaVia.Views.Detail;
using gartaVia.Models;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// MonthDayCell.xaml 的交互逻辑
    /// </summary>
    public partial class MonthDayCell : UserControl, IDayCell
    {
        /// <summary>
        /// Raised for each TaskBar placed in the panel, and raised again for bars that the
        /// load-more window reports.
        /// </summary>
        public event System.EventHandler<TaskBar> TaskBarAdd;

        public event System.Func<bool> CanOpenDetail;

        public event System.EventHandler LoadMoreOpen;

        public event System.EventHandler LoadMoreClose;

        public event System.EventHandler<DateTime> SelectStart;

        public event System.EventHandler<DateTime> SelectEnd;

        public event System.EventHandler SelectFinished;

        /// <summary>
        /// Asked on mouse release for the day where the selection began; with no subscriber the
        /// result is null and no popup opens.
        /// </summary>
        public event System.Func<DateTime> GetSelectStart;

        /// <summary>
        /// Null when DataContext is null; a DataContext of any other type throws on the cast.
        /// </summary>
        private DayCellViewModel Model => (DayCellViewModel)DataContext;

        public List<CalendarDisplayViewModel> TaskModels => Model.Models;

        private readonly bool _isLastRow;

        public bool WidgetMode
        {
            get => (bool)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        private static void OnViewModeChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Registered under the name WidgetMode with a default of false. Setting it does not redraw
        /// the cell; the new value is used at the next Load.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
       DependencyProperty.Register("WidgetMode", typeof(bool),
           typeof(MonthDayCell), new PropertyMetadata(false, OnViewModeChangeCallback));


        public MonthDayCell(DayCellViewModel model, bool isLastRow, bool widgetMode)
        {
            InitializeComponent();
            DataContext = model;
            _isLastRow = isLastRow;
            WidgetMode = widgetMode;
            InitLoadMoreEvents();
        }

        private void InitLoadMoreEvents()
        {
            // Removing each handler before adding it leaves exactly one subscription, even if this
            // method runs more than once.
            this.LoadMorePopup.Closed -= new System.EventHandler(this.OnLoadMoreClosed);
            this.LoadMorePopup.Closed += new System.EventHandler(this.OnLoadMoreClosed);
            this.LoadMorePopup.Opened -= new System.EventHandler(this.OnLoadMoreOpened);
            this.LoadMorePopup.Opened += new System.EventHandler(this.OnLoadMoreOpened);
        }

        private void OnLoadMoreClosed(object sender, EventArgs e)
        {
            LoadMoreClose?.Invoke(this, e);
            PopupStateManager.OnLoadMorePopupClosed();
        }

        private void OnLoadMoreOpened(object sender, EventArgs e)
        {
            LoadMoreOpen?.Invoke(this, e);
            PopupStateManager.OnLoadMorePopupOpened();
        }

        /// <summary>
        /// Puts a spanning item at list position index by first padding the list with Stuff-typed
        /// filler entries. For example, with 1 model and index 3, two fillers are added and the
        /// item lands at position 3. If the list already holds index or more entries, the item is
        /// simply appended.
        /// </summary>
        public void AddSpanModel(CalendarDisplayViewModel model, int index)
        {
            // fill at lease to index
            var diff = index - Model.Models.Count;
            if (diff > 0)
            {
                for (var i = 0; i < diff; i++)
                {
                    Model.Models.Add(new CalendarDisplayViewModel
                    {
                        DateSpan = ViewModels.DateSpanType.Stuff
                    });
                }
            }

            Model.Models.Add(model);
        }

        List<CalendarDisplayViewModel> IDayCell.Models()
        {
            return Model.Models;
        }

        /// <summary>
        /// Point items are appended after whatever is already in the list, with no padding.
        /// </summary>
        public void AddPointModel(CalendarDisplayViewModel model)
        {
            Model.Models.Add(model);
        }

        /// <summary>
        /// Each row is treated as 24 units tall, and one row is subtracted; widget mode first adds
        /// 10 to the height. For example, height 100 gives round(4.17) - 1 = 3 rows normally, while
        /// widget mode gives round(110/24 = 4.58) - 1 = 4. Math.Round rounds halves to the even
        /// number.
        /// </summary>
        public void Load()
        {
            if (WidgetMode)
            {
                var taskLimit = (int)(Math.Round((ActualHeight + 10) / 24) - 1);
                DrawTasks(taskLimit);
                return;
            }

            // 计算可用的 task 展示数量(根据单元格大小)
            var availableCount = (int)(Math.Round(ActualHeight / 24) - 1);
            DrawTasks(availableCount);
        }

        public DateTime Date => Model.Date;

        public bool CanDrop => Model.State == MonthCellState.Drop;

        /// <summary>
        /// Redraws on every resize so the number of rows follows the cell height.
        /// </summary>
        private void OnCellSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Load();
        }

        private void DrawTasks(int taskCount)
        {
            // With no model or no list there is nothing to draw, and the panel keeps its current
            // children.
            if (Model?.Models == null)
            {
                return;
            }

            DrawDayCells(taskCount);
        }

        // given total task count, calculate how many tasks can be shown in day cell panel
        private void DrawDayCells(int avaiCount)
        {
            // A negative count, such as height 0 before layout (round(0) - 1 = -1), leaves the
            // panel untouched and does not even clear it.
            if (avaiCount < 0)
            {
                return;
            }

            // The panel is cleared before the empty check, so a cell whose models were removed
            // shows nothing.
            TaskPanel.Children.Clear();

            if (Model.Models.Count == 0)
            {
                return;
            }

            // With room for only one row, the first item is shown alone and no load-more bar
            // appears, even if more items exist.
            if (avaiCount == 1 && Model.Models.Count >= 1)
            {
                var singleTask = new TaskBar(Model.Models[0], WidgetMode);
                AddTaskBar(singleTask);
                return;
            }

            bool showLoadMore;
            int remainCount;

            showLoadMore = false;
            remainCount = Model.Models.Count - avaiCount;
            if (remainCount > 0)
            {
                showLoadMore = true;
            }

            // The last available slot is reserved: it holds the final visible item when everything
            // fits, and the load-more bar otherwise. For example, 6 items and 4 slots give 3 task
            // bars and then a bar titled +3.
            var actualShow = Math.Max(0, Math.Min(avaiCount, Model.Models.Count));
            for (var i = 0; i < actualShow - 1; i++)
            {
                var task = new TaskBar(Model.Models[i], WidgetMode);

                AddTaskBar(task);
            }

            if (!showLoadMore)
            {
                var lastTask = new TaskBar(Model.Models[actualShow - 1], WidgetMode);
                AddTaskBar(lastTask);
            }
            else
            {
                // The count is remainCount + 1 because the bar itself takes the place of one item;
                // its model carries only the date and the title.
                var loadMoreBar = new LoadMoreBar(
                    new CalendarDisplayViewModel
                    {
                        StartDate = Model.Date, Title = $"+{remainCount + 1} {Utils.GetString("More")}"
                    }, WidgetMode);
                loadMoreBar.LoadMore += this.OnLoadMore;
                TaskPanel.Children.Add(loadMoreBar);
            }
        }

        private void OnLoadMore(object sender, MouseEventArgs e)
        {
            // Nothing opens when PopupStateManager refuses the load-more popup.
            if (!PopupStateManager.CanShowLoadMorePopup()) return;

            // The window receives the full model list, filler entries included, and is made 32
            // units wider than the cell.
            var detail = new LoadMoreWindow(Model.Date, Utils.GetPopupMargin(e, this), Model.Models, _isLastRow, false)
            {
                Width = this.ActualWidth + 32
            };
            detail.TaskBarAdd += this.OnLoadMoreTaskAdd;
            // Closing the window runs the same handler as the XAML popup's Closed event, so
            // LoadMoreClose fires and the shared popup state is cleared.
            detail.Disappear += this.OnLoadMoreClosed;
            PopupStateManager.OnLoadMorePopupOpened();
            CalendarHelper.GetCalendar()?.RegisterLoadMore(detail);
            detail.ShowPopup();
        }

        private void OnLoadMoreTaskAdd(object sender, TaskBar taskBar)
        {
            this.TaskBarAdd?.Invoke(this, taskBar);
        }

        /// <summary>
        /// The bar is added to the panel before the event fires, so subscribers see it already
        /// placed.
        /// </summary>
        private void AddTaskBar(TaskBar task)
        {
            TaskPanel.Children.Add(task);
            this.TaskBarAdd?.Invoke(this, task);
        }

        /// <summary>
        /// Orders the range so that StartDate is the earlier day and DueDate is the day after the
        /// later one; when both are the same DateTime, only StartDate is set. For example, a
        /// selection begun on the 5th and released on the 3rd's cell gives StartDate = 3rd and
        /// DueDate = 6th.
        /// </summary>
        private void ShowAddTaskPopup(MouseEventArgs e, DateTime startDate)
        {
            if (!PopupStateManager.CanShowAddPopup()) return;

            // The cell stays Selected until the detail window disappears and OnDetailClosed sets
            // it back to Normal.
            Model.State = MonthCellState.Selected;

            // 弹出详情窗口
            var initModel = TaskDetailViewModel.BuildInitModel();
            if (startDate == Date)
            {
                initModel.StartDate = startDate;
            }
            else if (startDate > Date)
            {
                initModel.StartDate = Date;
                initModel.DueDate = startDate.Date.AddDays(1);
            }
            else
            {
                initModel.StartDate = startDate;
                initModel.DueDate = Date.Date.AddDays(1);
            }

            initModel.IsAllDay = true;

            var detail = new TaskDetailWindow();
            // Removing before adding keeps one subscription per handler on this window.
            detail.TaskAdded -= OnTaskAdded;
            detail.TaskAdded += OnTaskAdded;
            detail.Disappear -= this.OnDetailClosed;
            detail.Disappear += this.OnDetailClosed;
            detail.Show(Utils.GetPopupMargin(e, this), initModel, string.Empty);
            PopupStateManager.OnAddPopupOpened();
        }

        private async void OnDetailClosed(object sender, EventArgs e)
        {
            // Clears the highlight, tells listeners the selection has ended, and then releases the
            // add-popup state.
            this.Model.State = MonthCellState.Normal;
            this.SelectFinished?.Invoke(sender, e);
            PopupStateManager.OnAddPopupClosed();
        }

        private static async void OnTaskAdded(object sender, TaskModel taskModel)
        {
            // Static because it uses no cell state; it only passes the new task on to
            // CalendarHelper.
            CalendarHelper.NotifyTaskAdd(taskModel);
        }

        public void ClearDropTarget()
        {
            Model.State = MonthCellState.Normal;
        }

        public void SetDropTarget()
        {
            // The Drop state is what CanDrop reports.
            Model.State = MonthCellState.Drop;
        }

        public bool IsDragHover(MouseEventArgs e)
        {
            var x = e.GetPosition(this).X;
            var y = e.GetPosition(this).Y;
            // The inequalities are strict, so a pointer exactly on an edge counts as outside.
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

        int IDayCell.ModelCount()
        {
            return Model.Models.Count;
        }

        DateTime IDayCell.Date()
        {
            return Date;
        }

        private void OnCellMouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            // Entering the cell with the left button held extends the selection to this day.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.SelectEnd?.Invoke(this, Date);
            }
        }

        /// <summary>
        /// A value of (0,0) means no press has been recorded; OnCellMouseMove requires both
        /// coordinates to be positive before it treats movement as a drag.
        /// </summary>
        private Point _mouseStartPoint = new Point(0, 0);
        private void OnCellLeftDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // start on mouse down
            this.SelectStart?.Invoke(this, Date);
            // The press point is kept so that OnCellMouseMove can measure how far the pointer has
            // moved.
            _mouseStartPoint = e.GetPosition(this);
        }

        private void OnCellLeftUp(object sender, MouseButtonEventArgs e)
        {
            // Selection tracking stops before the popup opens, and the add popup then spans from
            // the reported start day to this cell.
            PopupStateManager.StopSelection();
            e.Handled = true;
            var selectStart = this.GetSelectStart?.Invoke();
            if (selectStart != null)
            {
                ShowAddTaskPopup(e, selectStart.Value);
            }
        }

        private void OnCellMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _mouseStartPoint.X > 0 && _mouseStartPoint.Y > 0)
            {
                var nowPoint = e.GetPosition(this);
                var xMargin = Math.Abs(nowPoint.X - _mouseStartPoint.X);
                var yMargin = Math.Abs(nowPoint.Y - _mouseStartPoint.Y);
                // Movement of more than one unit on either axis from the press point starts a drag
                // selection.
                if (xMargin > 1 || yMargin > 1)
                {
                    PopupStateManager.StartSelection();
                }
            }
        }
    }
}
