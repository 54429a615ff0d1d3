using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The month: six weeks of day cells from the week that holds the 1st, with every task as a bar
    /// on the days it covers. Bars are dragged to other days; pressing on a day and releasing on
    /// another opens the form of a new task over them; the wheel turns the months. In the desktop
    /// widget (WidgetMode) the same view is drawn on the desktop.
    /// </summary>
    public partial class MonthView : UserControl, INavigate, IArrangeTask, ICalendarView
    {
        public static readonly DependencyProperty WidgetModeProperty =
            DependencyProperty.Register(nameof(WidgetMode), typeof(bool), typeof(MonthView), new PropertyMetadata(false));

        private readonly List<MonthDayCell> _cells = new List<MonthDayCell>();
        private readonly DayCellSelection _selection;
        private List<CalendarDisplayModel> _models = new List<CalendarDisplayModel>();
        private DateTime _pivotDate = DateTime.Today;
        private DateTime _startDate;
        private LoadMoreWindow _loadMoreWindow;
        private TaskCell _addCell;
        private CalendarDisplayViewModel _dragModel;
        private DateTime? _dragDate;

        public event Func<bool> CanDrag;
        public event EventHandler TaskDrop;
        public event Func<double> GetDraggableWidth;
        public event EventHandler<DateTime> PivotDateChanged;

        public MonthView()
        {
            InitializeComponent();
            _selection = new DayCellSelection(() => _cells.Select(cell => (DayCellViewModel)cell.DataContext), () => CellDragPopup.IsOpen);
        }

        public bool WidgetMode
        {
            get => (bool)GetValue(WidgetModeProperty);
            set => SetValue(WidgetModeProperty, value);
        }

        /// <summary>
        /// A day of the month shown.
        /// </summary>
        public DateTime PivotDate => _pivotDate;

        #region navigate

        public DateTime Today()
        {
            GoTo(DateTime.Today);
            return _pivotDate;
        }

        public DateTime Next()
        {
            GoTo(new DateTime(_pivotDate.Year, _pivotDate.Month, 1).AddMonths(1));
            return _pivotDate;
        }

        public DateTime Last()
        {
            GoTo(new DateTime(_pivotDate.Year, _pivotDate.Month, 1).AddMonths(-1));
            return _pivotDate;
        }

        public void GoTo(DateTime dateTime)
        {
            _pivotDate = dateTime.Date;
            PivotDateChanged?.Invoke(this, _pivotDate);
            LoadTasks();
        }

        public void Reload()
        {
            LoadTasks();
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (CellDragPopup.IsOpen) return;
            e.Handled = true;
            if (e.Delta < 0) Next();
            else Last();
        }

        #endregion

        #region load

        private async void LoadTasks()
        {
            PopupStateManager.Reset();
            var pivotDate = _pivotDate;
            var startDate = GeoHelper.GetMonthStartDate(pivotDate, Utils.GetWeekFromDiff());
            var endDate = startDate.AddDays(GeoHelper.MonthDays);
            var models = await TaskDao.GetCalendarDisplayModels(startDate, endDate);
            if (Settings.Default.ShowRepeatCircles)
            {
                var repeatTasks = await TaskDao.GetValidRepeatTasks(endDate);
                var holidays = await HolidayManager.GetRecentHolidays(startDate, endDate);
                models.AddRange(TaskDao.GetDerivativeTasks(startDate, endDate, repeatTasks, holidays));
            }
            // A later navigation has already asked for other dates.
            if (pivotDate != _pivotDate) return;
            // Built anew each time, so that changed settings (holidays, weekends) show.
            BuildCells(startDate, pivotDate);
            _models = models;
            ReloadData();
            // The events of subscribed calendars follow, so that a slow address holds up no task.
            var events = await SubscribedCalendars.GetEvents(startDate, endDate);
            if (_models != models || events.Count == 0) return;
            models.AddRange(events);
            ReloadData();
        }

        /// <summary>
        /// The titles of the week days and the 42 cells from startDate; the days off of the user's
        /// region are marked when holidays are on, and the weekend columns go when the settings
        /// hide the weekend.
        /// </summary>
        private void BuildCells(DateTime startDate, DateTime pivotDate)
        {
            _startDate = startDate;
            _cells.Clear();
            CellGrid.Children.Clear();
            CellGrid.RowDefinitions.Clear();
            CellGrid.ColumnDefinitions.Clear();
            WeekTitleGrid.Children.Clear();
            WeekTitleGrid.ColumnDefinitions.Clear();
            var region = Utils.IsJp() ? HolidayRegion.jp : HolidayRegion.cn;
            var restDays = LocalSettings.Settings.EnableHoliday
                ? new HashSet<DateTime>(HolidayManager.GetCacheHolidays(startDate, startDate.AddDays(GeoHelper.MonthDays)).Where(h => h.region == region).Select(h => h.date.Date))
                : new HashSet<DateTime>();
            for (var column = 0; column < 7; column++)
            {
                var day = startDate.AddDays(column);
                var weekend = day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday;
                var width = weekend && !LocalSettings.Settings.ShowCalWeekend ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
                CellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
                WeekTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
                var title = new TextBlock
                {
                    Text = day.ToString("ddd"),
                    Margin = new Thickness(6, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                title.SetResourceReference(TextBlock.ForegroundProperty, "text_foreground_black_36");
                Grid.SetColumn(title, column);
                WeekTitleGrid.Children.Add(title);
            }
            for (var row = 0; row < 6; row++)
            {
                CellGrid.RowDefinitions.Add(new RowDefinition());
                for (var column = 0; column < 7; column++)
                {
                    var date = startDate.AddDays(row * 7 + column);
                    var cell = new MonthDayCell(new DayCellViewModel
                    {
                        Date = date,
                        PivotDate = pivotDate,
                        IsRestDay = restDays.Contains(date)
                    }, row == 5, WidgetMode);
                    // The days of the months before and after are dimmed.
                    cell.DayText.Opacity = date.Month == pivotDate.Month ? 1 : 0.4;
                    cell.TaskBarAdd += RegisterTask;
                    cell.SelectStart += _selection.OnSelectStart;
                    cell.SelectEnd += _selection.OnSelectEnd;
                    cell.GetSelectStart += _selection.GetSelectStart;
                    cell.SelectFinished += _selection.OnSelectFinished;
                    // The press that opened a cell's load-more list also started a selection.
                    cell.LoadMoreClose += _selection.OnSelectFinished;
                    Grid.SetRow(cell, row);
                    Grid.SetColumn(cell, column);
                    CellGrid.Children.Add(cell);
                    _cells.Add(cell);
                }
            }
        }

        /// <summary>
        /// Draws the cached models: checklist items only while shown, and subtasks and completed
        /// tasks as the settings ask.
        /// </summary>
        private void ReloadData()
        {
            var models = _models.Where(model =>
                (model.type != 1 || (Settings.Default.ShowSubtasks && model.showItem))
                && !(Settings.Default.HideComplete && model.type == 0 && model.status != 0)).ToList();
            for (var row = 0; row < 6 && _cells.Count == GeoHelper.MonthDays; row++)
            {
                CalendarHelper.FillDayCells(_cells.Skip(row * 7).Take(7).Cast<IDayCell>().ToList(), models);
            }
            foreach (var cell in _cells)
            {
                cell.Load();
            }
            ReloadLoadMore();
        }

        private void ReloadLoadMore()
        {
            if (_loadMoreWindow == null) return;
            var cell = _cells.FirstOrDefault(c => c.Date.Date == _loadMoreWindow.Date.Date);
            if (cell != null) _loadMoreWindow.LoadTasks(cell.TaskModels);
        }

        private DateTime GetEndDate()
        {
            return _startDate.AddDays(GeoHelper.MonthDays);
        }

        #endregion

        #region drag

        public void RegisterTask(object sender, TaskBar taskBar)
        {
            taskBar.StartDrag -= OnTaskBarDrag;
            taskBar.StartDrag += OnTaskBarDrag;
            taskBar.CanDrag -= CheckCanDrag;
            taskBar.CanDrag += CheckCanDrag;
        }

        private bool CheckCanDrag()
        {
            return !CellDragPopup.IsOpen;
        }

        /// <summary>
        /// Only the visible view takes a drag (CanDrag); with no one to ask, it does.
        /// </summary>
        private void OnTaskBarDrag(TaskBar taskBar, DateTime? date, MouseEventArgs e)
        {
            if (CellDragPopup.IsOpen || !(CanDrag?.Invoke() ?? true)) return;
            _dragModel = (CalendarDisplayViewModel)taskBar.DataContext;
            _dragDate = date;
            CalendarHelper.SetCellDragging();
            TaskDragCell.DataContext = new TaskCellViewModel
            {
                TaskId = _dragModel.TaskId,
                ItemId = _dragModel.ItemId,
                Title = _dragModel.Title,
                Color = _dragModel.Color,
                Status = _dragModel.Status,
                StartDate = _dragModel.StartDate,
                DueDate = _dragModel.DueDate,
                IsAllDay = _dragModel.IsAllDay,
                RepeatFlag = _dragModel.RepeatFlag,
                RepeatFrom = _dragModel.RepeatFrom,
                AllDayMode = true,
                Height = TaskCellViewModel.AllDayHeight
            };
            CellDragPopup.Width = Math.Max(80, _cells.Count > 0 ? _cells[0].ActualWidth : 80);
            CellDragPopup.Height = TaskCellViewModel.AllDayHeight;
            CellDragPopup.IsOpen = true;
            TaskDragCell.CellDrop -= OnCellDrop;
            TaskDragCell.CellDrop += OnCellDrop;
            MovePopup(e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            MovePopup(e);
        }

        /// <summary>
        /// The dragged bar follows the mouse within the draggable width, and the day under it is
        /// the drop target.
        /// </summary>
        public void MovePopup(MouseEventArgs e)
        {
            if (!CellDragPopup.IsOpen) return;
            var point = e.GetPosition(this);
            var width = GetDraggableWidth?.Invoke() ?? ActualWidth;
            CellDragPopup.HorizontalOffset = Math.Max(0, Math.Min(point.X - CellDragPopup.Width / 2, width - CellDragPopup.Width));
            CellDragPopup.VerticalOffset = point.Y - 12;
            foreach (var cell in _cells)
            {
                if (cell.IsDragHover(e)) cell.SetDropTarget();
                else cell.ClearDropTarget();
            }
        }

        private async void OnCellDrop(object sender, MouseEventArgs e)
        {
            CalendarHelper.CancelCellDragging();
            CellDragPopup.IsOpen = false;
            PopupStateManager.StopSelection();
            var target = _cells.FirstOrDefault(cell => cell.CanDrop);
            foreach (var cell in _cells)
            {
                cell.ClearDropTarget();
            }
            if (target != null && _dragModel != null && Utils.IsMouseOver(e, this))
            {
                await DropTask(_dragModel, _dragDate, target.Date);
            }
            _dragModel = null;
            TaskDrop?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A task moves by the days between the cell it was taken from and the one it is dropped
        /// on, keeping its times and length; one from the arrange panel becomes an all-day task of
        /// that day.
        /// </summary>
        private async Task DropTask(CalendarDisplayViewModel model, DateTime? fromDate, DateTime toDate)
        {
            TimeDataModel time;
            if (model.StartDate == null || fromDate == null)
            {
                time = new TimeDataModel
                {
                    TaskId = model.TaskId,
                    ItemId = model.ItemId,
                    StartDate = toDate.Date,
                    IsAllDay = true,
                    RepeatFlag = model.RepeatFlag,
                    RepeatFrom = model.RepeatFrom,
                    HandleReminderMode = ReminderMode.OnTime
                };
            }
            else
            {
                var days = (toDate.Date - fromDate.Value.Date).Days;
                if (days == 0) return;
                time = new TimeDataModel
                {
                    TaskId = model.TaskId,
                    ItemId = model.ItemId,
                    StartDate = model.StartDate.Value.AddDays(days),
                    DueDate = model.DueDate?.AddDays(days),
                    IsAllDay = model.IsAllDay,
                    RepeatFlag = model.RepeatFlag,
                    RepeatFrom = model.RepeatFrom,
                    HandleReminderMode = ReminderMode.None
                };
            }

            var isItem = !string.IsNullOrEmpty(model.ItemId);
            ModelChanged(new CalendarDisplayModel
            {
                id = isItem ? model.ItemId : model.TaskId,
                taskId = model.TaskId,
                type = isItem ? 1 : 0,
                title = model.Title,
                startDate = time.StartDate,
                dueDate = time.DueDate,
                isAllDay = time.IsAllDay,
                status = model.Status,
                color = model.Color,
                repeatFlag = model.RepeatFlag,
                repeatFrom = model.RepeatFrom
            });
            if (isItem)
            {
                await TaskHelper.SetCheckItemDate(model.TaskId, model.ItemId, time);
            }
            else
            {
                await TaskHelper.SetDateTime(time);
            }
        }

        #endregion

        #region ICalendarView

        public void ModelChanged(CalendarDisplayModel revised)
        {
            if (revised == null) return;
            var model = _models.FirstOrDefault(m => m.id == revised.id && m.type == revised.type && !m.derivative);
            if (model != null)
            {
                model.startDate = revised.startDate;
                model.dueDate = revised.dueDate;
                model.isAllDay = revised.isAllDay;
                model.color = revised.color ?? model.color;
                model.status = revised.status;
                model.title = revised.title;
                model.repeatFlag = revised.repeatFlag;
                model.repeatFrom = revised.repeatFrom;
            }
            else if (revised.startDate != null)
            {
                _models.Add(revised);
            }

            if (revised.type == 0)
            {
                foreach (var item in _models.Where(m => m.type == 1 && m.taskId == revised.id))
                {
                    item.showItem = revised.status == 0;
                    item.color = revised.color ?? item.color;
                }
            }
            RepeatChanged(revised);
            ReloadData();
            CalendarHelper.NotifySync();
        }

        /// <summary>
        /// The drawn occurrences of a repeating task follow its new dates and rule.
        /// </summary>
        private void RepeatChanged(CalendarDisplayModel revised)
        {
            if (!Settings.Default.ShowRepeatCircles || revised.type != 0) return;
            _models.RemoveAll(m => m.id == revised.id && m.derivative);
            if (string.IsNullOrEmpty(revised.repeatFlag) || revised.status != 0) return;
            _models.AddRange(TaskDao.GetDerivativeTasks(_startDate, GetEndDate(), new RepeatTaskModel
            {
                TaskId = revised.id,
                Title = revised.title,
                StartDate = revised.startDate,
                DueDate = revised.dueDate,
                IsAllDay = revised.isAllDay,
                Color = revised.color,
                RepeatFlag = revised.repeatFlag,
                RepeatFrom = revised.repeatFrom
            }));
        }

        public void ModelDelete(CalendarDisplayModel model)
        {
            _models.RemoveAll(m => m.id == model.id && m.type == model.type);
            if (model.type == 0)
            {
                _models.RemoveAll(m => m.type == 1 && m.taskId == model.id);
            }
            ReloadData();
        }

        public void ModelAdded(CalendarDisplayModel model)
        {
            if (!_models.Any(m => m.id == model.id && m.type == model.type && !m.derivative))
            {
                _models.Add(model);
            }
            if (!model.newAdd)
            {
                RepeatChanged(model);
                ReloadData();
            }
        }

        public void TitleChanged(string taskId, string itemId, string title)
        {
            if (_addCell != null)
            {
                ((TaskCellViewModel)_addCell.DataContext).Title = title;
            }
            var isItem = !string.IsNullOrEmpty(itemId);
            foreach (var model in _models.Where(m => isItem ? m.type == 1 && m.id == itemId : m.type == 0 && m.id == taskId))
            {
                model.title = title;
            }
            foreach (var model in _cells.SelectMany(cell => cell.TaskModels))
            {
                if (model.TaskId == taskId && (model.ItemId ?? string.Empty) == (itemId ?? string.Empty))
                {
                    model.Title = title;
                }
            }
            ReloadLoadMore();
        }

        /// <summary>
        /// A completed checklist item is hidden; one opened again shows again.
        /// </summary>
        public void ItemStatsChanged(string taskId, string itemId, bool completed)
        {
            var model = _models.FirstOrDefault(m => m.type == 1 && m.id == itemId);
            if (model != null)
            {
                model.status = completed ? 2 : 0;
                model.showItem = !completed;
            }
            ReloadData();
        }

        public void TaskToText(string taskId)
        {
            _models.RemoveAll(m => m.type == 1 && m.taskId == taskId);
            ReloadData();
        }

        public void RepeatTaskCompleted(TaskCompleteExtra extra)
        {
            var model = _models.FirstOrDefault(m => m.id == extra.OriginalTask.id && m.type == 0 && !m.derivative);
            if (model != null)
            {
                model.status = extra.OriginalTask.status;
                model.startDate = extra.OriginalTask.startDate;
                model.dueDate = extra.OriginalTask.dueDate;
                model.repeatFlag = extra.OriginalTask.repeatFlag;
                model.repeatFrom = extra.OriginalTask.repeatFrom;
                model.color = extra.OriginalTask.Color ?? model.color;
                RepeatChanged(model);
            }
            if (extra.RepeatTask != null)
            {
                var repeat = CalendarDisplayModel.Build(extra.RepeatTask);
                repeat.color ??= model?.color;
                _models.Add(repeat);
            }
            ReloadData();
        }

        public void RegisterLoadMore(LoadMoreWindow window)
        {
            _loadMoreWindow = window;
        }

        public void RegisterAddCell(TaskCell cell)
        {
            _addCell = cell;
        }

        #endregion
    }
}
