/*
 * Shows one week of tasks. AllDaySection receives the whole _models list, and TaskScrollSection
 * receives per-day timed cells that BuildPointData builds from it. LoadTasks fills _models from
 * TaskDao, then adds generated repeat instances and subscribed-calendar events. Each later edit
 * (drops, handle resizes, title or status changes, deletes) patches _models in place and calls
 * ReloadData, which filters the list and pushes it to both sections. A drag runs through
 * CellDragPopup: StartDrag opens it with a snapshot of the dates, mouse moves retarget its date
 * and time, and OnCellDrop merges snapshot and preview by move type before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    public partial class WeekView : INavigate, IArrangeTask, ICalendarView
    {
        /// <summary>
        /// True from a cell's CellHandleDrag until its CellHandleDrop, so Dragging, and through it
        /// CheckIsDragging, OnCanDragCell and CheckCanDrag, blocks new drags while a time handle is
        /// being pulled.
        /// </summary>
        private bool _handleDragging;
        /// <summary>
        /// Height of the cell being dragged, kept by StartDrag so SetDateOnPopMove can restore it
        /// when the pointer leaves the all-day band; 44 matches the height OnTaskBarDrag gives bar
        /// previews.
        /// </summary>
        private double _dragCellHeight = 44;
        /// <summary>
        /// Popup offset from the previous MovePopup; 0 or less means none yet, and the first move
        /// then takes the current offset so nothing is animated from the left edge.
        /// </summary>
        private double _dragHorizontalOffset;
        /// <summary>
        /// Any day of the shown week; GetDisplayStartDate derives the week's first day from it, and
        /// every navigation call replaces it.
        /// </summary>
        private DateTime _pivotDate = DateTime.Today;
        private LoadMoreWindow _loadMoreWindow;
        /// <summary>
        /// Cell of a task being added, whose title TitleChanged updates live; ReloadData clears the
        /// reference when it rebuilds the sections.
        /// </summary>
        private TaskCell _addCell;
        /// <summary>
        /// Reused for each horizontal jump of the drag preview; OnJumpCompleted empties it again.
        /// </summary>
        private readonly Storyboard _scrollStoryboard = new Storyboard();
        private Timer _reloadTimer;
        /// <summary>
        /// The week's models, shared by every handler: loaded tasks, subtasks (type 1), generated
        /// repeat instances (derivative) and subscribed events. Edits patch it in place and
        /// ReloadData redraws from it.
        /// </summary>
        private List<CalendarDisplayModel> _models;

        /// <summary>
        /// Asked before a drag starts; with no handler CanShowDrag allows the drag.
        /// </summary>
        public event Func<bool> CanDrag;
        /// <summary>
        /// Raised after every drop, whether it landed inside the view or not.
        /// </summary>
        public event EventHandler TaskDrop;
        /// <summary>
        /// When subscribed, replaces ActualWidth as the horizontal bound in CheckPopupValid; with
        /// several handlers the last one's value counts.
        /// </summary>
        public event Func<double> GetDraggableWidth;

        /// <summary>
        /// A drag is in progress when the preview popup is open or a cell's time handle is being
        /// pulled.
        /// </summary>
        private bool Dragging => CellDragPopup.IsOpen || _handleDragging;

        public WeekView()
        {
            InitializeComponent();
            InitEvents();
        }

        /// <summary>
        /// Each Init method removes a handler before adding it, so running them again never
        /// subscribes the same handler twice.
        /// </summary>
        private void InitEvents()
        {
            InitAllDayEvents();
            InitTaskEvents();
            DelayBindSizeChangedEvent();
            InitReloadTimer();
        }

        /// <summary>
        /// The SizeChanged handler is attached only after 300 ms, so size changes during that first
        /// stretch schedule no reload; the constructor is not held up because this async void
        /// method returns at the await.
        /// </summary>
        private async void DelayBindSizeChangedEvent()
        {
            await Task.Delay(300);
            SizeChanged += OnSizeChanged;
        }

        private void InitReloadTimer()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread. Each SizeChanged
            // restarts it, so a burst of resizes 40 ms apart gives one reload 100 ms after the
            // last.
            _reloadTimer = new Timer(100);
            _reloadTimer.Elapsed -= ReloadOnSizeChanged;
            _reloadTimer.Elapsed += ReloadOnSizeChanged;
        }

        private void ReloadOnSizeChanged(object sender, ElapsedEventArgs e)
        {
            // Stopping here makes the timer fire once per burst; Reload touches UI elements, hence
            // the hop to the dispatcher.
            _reloadTimer.Stop();
            Utils.RunOnUiThread(Dispatcher, Reload);
        }

        /// <summary>
        /// All-day bars announce themselves through TaskAdded so RegisterTask can wire their drag
        /// events; IsDragging lets the section ask whether a drag is already running.
        /// </summary>
        private void InitAllDayEvents()
        {
            AllDaySection.TaskAdded -= RegisterTask;
            AllDaySection.TaskAdded += RegisterTask;
            AllDaySection.IsDragging -= CheckIsDragging;
            AllDaySection.IsDragging += CheckIsDragging;
        }

        /// <summary>
        /// Timed cells ask OnCanDragCell before dragging, start a move through CellDrag, and start
        /// and end a time-handle resize through CellHandleDrag and CellHandleDrop.
        /// </summary>
        private void InitTaskEvents()
        {
            TaskScrollSection.CanDragCell -= OnCanDragCell;
            TaskScrollSection.CanDragCell += OnCanDragCell;
            TaskScrollSection.CellDrag -= OnTaskCellDrag;
            TaskScrollSection.CellDrag += OnTaskCellDrag;
            TaskScrollSection.CellHandleDrag -= OnTaskCellHandleDrag;
            TaskScrollSection.CellHandleDrag += OnTaskCellHandleDrag;
            TaskScrollSection.CellHandleDrop -= OnTaskCellHandleDrop;
            TaskScrollSection.CellHandleDrop += OnTaskCellHandleDrop;
        }

        private bool CheckIsDragging()
        {
            return Dragging;
        }

        private bool OnCanDragCell()
        {
            return !Dragging;
        }

        /// <summary>
        /// Applies a handle resize: the matching model takes the new start, due, all-day and repeat
        /// values, then NotifyDateChanged rebuilds repeat instances and redraws. When no model
        /// matches, null goes on and only the redraw happens.
        /// </summary>
        private void OnTaskChanged(TimeDataModel timeModel)
        {
            var taskModel = _models.FirstOrDefault(task => task.id == timeModel.TaskId);
            if (taskModel != null)
            {
                taskModel.startDate = timeModel.StartDate;
                taskModel.dueDate = timeModel.DueDate;
                taskModel.isAllDay = timeModel.IsAllDay;
                taskModel.repeatFlag = timeModel.RepeatFlag;
                taskModel.repeatFrom = timeModel.RepeatFrom;
            }

            NotifyDateChanged(taskModel);
        }


        /// <summary>
        /// 日期发生了变化
        /// </summary>
        private void NotifyDateChanged(CalendarDisplayModel revised)
        {
            // A model with a start date is kept or added; one whose start became null is dropped
            // from the week. Null input leaves the list alone and only redraws.
            if (revised != null)
            {
                var item = _models.FirstOrDefault(task => task.id == revised.id);
                if (item != null)
                {
                    if (revised.startDate.HasValue)
                    {
                        ModifyModel(revised, item);
                    }
                    else
                    {
                        _models.Remove(item);
                    }
                }
                else if (revised.startDate.HasValue)
                {
                    _models.Add(revised);
                }
            }

            RepeatChanged(revised);

            ReloadData();
        }

        /// <summary>
        /// 得到展示时间的开始时间
        /// </summary>
        private DateTime GetDisplayStartDate()
        {
            // DayOfWeek counts Sunday as 0, so the subtraction lands on Sunday: a Wednesday pivot
            // goes back 3 days. Utils.GetWeekFromDiff then shifts that Sunday by its own day
            // count, and every range here is [start, start + 7 days).
            return _pivotDate.AddDays((int)_pivotDate.DayOfWeek * -1).AddDays(Utils.GetWeekFromDiff());
        }

        /// <summary>
        /// 重复设置改编后的处理
        /// </summary>
        private void RepeatChanged(CalendarDisplayModel revised)
        {
            // Generated instances exist only while ShowRepeatCircles is on; otherwise nothing here
            // is removed or regenerated.
            if (!Settings.Default.ShowRepeatCircles)
                return;
            if (revised == null) return;

            // Old instances of this task go first so a changed rule or date never leaves stale
            // copies next to the new ones; a task with an empty repeat flag ends with none.
            _models.RemoveAll(task => task.id == revised.id && task.derivative);
            if (!Utils.IsEmptyRepeatFlag(revised.repeatFlag))
            {
                var start = GetDisplayStartDate();
                var end = start.AddDays(7);

                // Instances are generated only for the shown week, from a snapshot of the revised
                // values.
                _models.AddRange(TaskDao.GetDerivativeTasks(start, end, new RepeatTaskModel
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
        }

        /// <summary>
        /// Keeps the instance already in _models and changes only its dates, color, status, title
        /// and repeat settings; id, type and flags such as derivative stay as they were.
        /// </summary>
        private static void ModifyModel(CalendarDisplayModel revised, CalendarDisplayModel model)
        {
            model.startDate = revised.startDate;
            model.dueDate = revised.dueDate;
            model.isAllDay = revised.isAllDay;
            model.color = revised.color;
            model.status = revised.status;
            model.title = revised.title;
            model.repeatFlag = revised.repeatFlag;
            model.repeatFrom = revised.repeatFrom;
        }

        /// <summary>
        /// 删除重复任务
        /// </summary>
        private void HandleRepeatDeleted(string taskId)
        {
            // With ShowRepeatCircles off no generated instances were loaded, so there are none to
            // drop.
            if (!Settings.Default.ShowRepeatCircles)
                return;

            _models.RemoveAll(task => task.id == taskId && task.derivative);
        }

        /// <summary>
        /// LoadTasks sets _pivotDate before its first await, so the value Today, Next and Last
        /// return is already the new pivot even though loading goes on afterwards.
        /// </summary>
        public DateTime Today()
        {
            LoadTasks(DateTime.Today);
            return DateTime.Today;
        }

        public DateTime Next()
        {
            // Moves a week forward: a pivot on the 10th becomes the 17th, and Last goes back the
            // same way.
            LoadTasks(_pivotDate.AddDays(7));
            return _pivotDate;
        }

        public DateTime Last()
        {
            LoadTasks(_pivotDate.AddDays(-7));
            return _pivotDate;
        }

        public void GoTo(DateTime dateTime)
        {
            _pivotDate = dateTime;
            LoadTasks(_pivotDate);
        }

        /// <summary>
        /// Loads the same week again from storage, which also brings back models that ReloadData's
        /// filters removed.
        /// </summary>
        public void Reload()
        {
            LoadTasks(_pivotDate);
        }

        /// <summary>
        /// The two filters remove models from _models itself, not only from the display, so hidden
        /// subtasks (type 1) or completed tasks (type 0 with nonzero status) stay out until the
        /// next LoadTasks.
        /// </summary>
        private async void ReloadData()
        {
            _addCell = null;
            var startDate = GetDisplayStartDate();
            if (!Settings.Default.ShowSubtasks)
            {
                _models.RemoveAll(model => model.type == 1);
            }

            if (Settings.Default.HideComplete)
            {
                _models.RemoveAll(model => model.type == 0 && model.status != 0);
            }

            AllDaySection.Reload(_models);
            TaskScrollSection.Reload(BuildPointData(_models, startDate));

            // An open load-more window is refreshed last, after AllDaySection holds the data it
            // reads from.
            ReloadLoadMore();
        }

        /// <summary>
        /// The window shows the models AllDaySection holds for the window's date; with no window,
        /// or no cell data for that date, nothing changes.
        /// </summary>
        public void ReloadLoadMore()
        {
            if (_loadMoreWindow != null)
            {
                var date = _loadMoreWindow.Date;
                var cellData = AllDaySection.GetDisplayModelsByDate(date);

                if (cellData != null)
                {
                    _loadMoreWindow.LoadTasks(cellData.Models());
                }
            }
        }

        /// <summary>
        /// Loads one week in order: stored tasks, repeat instances, the sections' first setup, the
        /// filtering redraw, then subscribed events.
        /// </summary>
        private async void LoadTasks(DateTime pivotDate)
        {
            // Popup state from the previous week is reset before the week changes.
            PopupStateManager.Reset();
            _pivotDate = pivotDate;
            var startDate = GetDisplayStartDate();
            var endDate = startDate.AddDays(7);

            // This load's list: a later load sets another, and this one's events then stay out of it.
            var models = _models = await TaskDao.GetCalendarDisplayModels(startDate, endDate);
            // Repeat instances are appended before either section sees the list.
            await LoadRepeatTasks(startDate, endDate);

            // The sections receive the week through LoadTasks and Setup, with the pivot and the
            // still unfiltered list.
            AllDaySection.LoadTasks(pivotDate, _models);
            LoadPointTasks(_models, startDate);
            // The settings for checklist items and completed tasks apply to what was just loaded.
            ReloadData();
            // The events of subscribed calendars follow, so that a slow address holds up no task.
            var events = await SubscribedCalendars.GetEvents(startDate, endDate);
            // Events are dropped when another load replaced _models in the meantime or none came
            // back; otherwise they join this load's list and the week is redrawn again.
            if (_models != models || events.Count == 0) return;
            models.AddRange(events);
            ReloadData();
        }
        /// <summary>
        /// 需要加载有重复设置的任务
        /// </summary>
        private async Task LoadRepeatTasks(DateTime startDate, DateTime endDate)
        {
            // Fetches the repeating tasks valid up to the week's end and the holidays in the week,
            // expands them into instances for [startDate, endDate) and appends them to _models.
            if (Settings.Default.ShowRepeatCircles)
            {
                var repeatTasks = await TaskDao.GetValidRepeatTasks(endDate);
                var holidays = await HolidayManager.GetRecentHolidays(startDate, endDate);
                var repeatTaskModels = TaskDao.GetDerivativeTasks(startDate, endDate, repeatTasks, holidays);

                if (repeatTaskModels.Count > 0)
                {
                    _models.AddRange(repeatTaskModels);
                }
            }
        }

        /// <summary>
        /// 设置日程安排中有明确时间点的任务
        /// </summary>
        private void LoadPointTasks(IReadOnlyCollection<CalendarDisplayModel> tasks, DateTime startDate)
        {
            var dayModels = BuildPointData(tasks, startDate);

            TaskScrollSection.Setup(dayModels);
        }

        /// <summary>
        /// Builds the seven day columns of the timed grid from startDate on. A null task list gives
        /// an empty list, not seven empty days; an empty one gives seven days with no cells.
        /// </summary>
        private static List<WeekDayCellViewModel> BuildPointData(IReadOnlyCollection<CalendarDisplayModel> tasks,
            DateTime startDate)
        {
            var dayModels = new List<WeekDayCellViewModel>();

            if (tasks != null)
            {
                for (int i = 0; i < 7; i++)
                {
                    var currentDate = startDate.AddDays(i);
                    var dayTasks = new List<CalendarDisplayModel>();
                    if (tasks.Count > 0)
                    {
                        // Subtasks (type 1) show only when showItem is set and their status is 0;
                        // every other model only has to fall on the day per IsTaskInDay. A task
                        // covering two days gets one cell per day, each built with its own date.
                        dayTasks = tasks.Where(task =>
                            ((task.type != 1) || (task.type == 1 && task.showItem && task.status == 0))
                            && IsTaskInDay(currentDate, task.startDate, task.dueDate, task.isAllDay)).ToList();
                    }

                    var taskCells = new List<TaskCellViewModel>();
                    if (dayTasks.Count > 0)
                    {
                        taskCells.AddRange(dayTasks.Select(task => TaskCellViewModel.Build(task, currentDate)));
                    }

                    var dayModel = new WeekDayCellViewModel
                    {
                        Date = currentDate,
                        Cells = taskCells
                    };
                    dayModels.Add(dayModel);
                }
            }

            return dayModels;
        }

        /// <summary>
        /// Decides whether a model gets a cell in the timed grid on targetDate. All-day models
        /// never do. With no due date the start day alone counts. With one, the span must be at
        /// most 24 hours and the due time after targetDate's midnight, and then the start day or
        /// the due day counts.
        /// </summary>
        private static bool IsTaskInDay(DateTime targetDate, DateTime? startDate, DateTime? dueDate, bool? isAllDay)
        {
            if (isAllDay.HasValue && isAllDay.Value) return false;

            if (startDate.HasValue)
            {
                if (!dueDate.HasValue)
                {
                    return startDate.Value.Date == targetDate.Date;
                }

                // Example: start Mon 22:00 and due Tue 02:00 span 4 h. For Mon, the due time is 26
                // h after Mon 00:00 and the start is Mon; for Tue it is 2 h after and the due is
                // Tue, so both days show it. A due time of exactly Tue 00:00 gives 0 h and no cell
                // on Tue.
                var span = (dueDate.Value - startDate.Value).TotalHours;
                var spanToTarget = (dueDate.Value - targetDate.Date).TotalHours;
                if (span <= 24 && spanToTarget > 0)
                {
                    return startDate.Value.Date == targetDate.Date || dueDate.Value.Date == targetDate.Date;
                }
            }

            // Spans over 24 hours and models without a start date get no timed cell.
            return false;
        }

        /// <summary>
        /// 时间点任务的拖拽开始
        /// </summary>
        private void OnTaskCellDrag(TaskCellViewModel model, MouseEventArgs arg)
        {
            // The preview is a new model, so moving it leaves the grid's cell untouched; its dates
            // are the cell's DisplayStartDate and DisplayDueDate, and its width follows the grid's
            // current column width.
            if (CanShowDrag())
            {
                var taskModel = new TaskCellViewModel
                {
                    TaskId = model.TaskId,
                    ItemId = model.ItemId,
                    Title = model.Title,
                    Color = model.Color,
                    Height = model.Height,
                    StartDate = model.DisplayStartDate,
                    DueDate = model.DisplayDueDate,
                    IsAllDay = model.IsAllDay,
                    RepeatFlag = model.RepeatFlag,
                    RepeatFrom = model.RepeatFrom,
                    Status = model.Status,
                    Width = TaskScrollSection.GetCellWidth()
                };

                StartDrag(arg, taskModel);
            }
        }

        /// <summary>
        /// 注册全天任务的拖放事件
        /// </summary>
        public void RegisterTask(object sender, TaskBar taskBar)
        {
            // Bars register when AllDaySection adds them; the -=/+= pair keeps a re-added bar from
            // starting two drags.
            taskBar.StartDrag -= OnTaskBarDrag;
            taskBar.StartDrag += OnTaskBarDrag;
            taskBar.CanDrag -= CheckCanDrag;
            taskBar.CanDrag += CheckCanDrag;
        }

        /// <summary>
        /// 时间点任务的手动拖拽操作完成
        /// </summary>
        private async void OnTaskCellHandleDrop(object sender, TimeDataModel model)
        {
            // The handle drag ends first, so new drags are allowed again while the model is
            // updated.
            _handleDragging = false;
            OnTaskChanged(model);
            // The new due time is saved (WeekDayCell): it goes to the server as a drag's does.
            CalendarHelper.NotifySync();
        }

        /// <summary>
        /// 时间点任务的手动拖拽操作开始
        /// </summary>
        private void OnTaskCellHandleDrag(object sender, EventArgs e)
        {
            _handleDragging = true;
        }

        /// <summary>
        /// No new drag starts while the preview popup is open; otherwise the host decides through
        /// CanDrag, defaulting to yes.
        /// </summary>
        private bool CanShowDrag()
        {
            if (!CellDragPopup.IsOpen)
            {
                return CanDrag?.Invoke() ?? true;
            }

            return false;
        }

        /// <summary>
        /// Unlike CanShowDrag, also refuses during a handle resize and does not ask CanDrag.
        /// </summary>
        private bool CheckCanDrag()
        {
            return !Dragging;
        }

        /// <summary>
        /// 任务栏上的任务拖放已开始
        /// </summary>
        private void OnTaskBarDrag(TaskBar taskBar, DateTime? date, MouseEventArgs arg)
        {
            if (CanShowDrag())
            {
                // All-day bars carry a CalendarDisplayViewModel as DataContext; the preview takes
                // its dates and the fixed timed-cell height of 44.
                var barModel = (CalendarDisplayViewModel)taskBar.DataContext;
                var model = new TaskCellViewModel
                {
                    TaskId = barModel.TaskId,
                    ItemId = barModel.ItemId,
                    Title = barModel.Title,
                    Color = barModel.Color,
                    Width = TaskScrollSection.GetCellWidth(),
                    Height = 44,
                    StartDate = barModel.StartDate,
                    DueDate = barModel.DueDate,
                    IsAllDay = barModel.IsAllDay,
                    Status = barModel.Status,
                    RepeatFlag = barModel.RepeatFlag,
                    RepeatFrom = barModel.RepeatFrom
                };

                StartDrag(arg, model);
            }
        }

        /// <summary>
        /// Opens the drag preview. The copy in TaskDragCell.DataContext is rewritten on every move,
        /// while Tag keeps a TimeDataModel of the dates at drag start; OnCellDrop compares the two
        /// to choose the move type.
        /// </summary>
        private void StartDrag(MouseEventArgs arg, TaskCellViewModel cellModel)
        {
            CalendarHelper.SetCellDragging();
            _dragCellHeight = cellModel.Height;
            TaskDragCell.DataContext = cellModel;
            CellDragPopup.IsOpen = true;
            CellDragPopup.Width = cellModel.Width;
            CellDragPopup.Height = cellModel.Height;
            CellDragPopup.HorizontalOffset = TaskScrollSection.GetHorizontalOffset(this, arg);
            // The 12-pixel lift matches the offset SetDateOnPopMove and CheckPopupValid subtract,
            // so preview position and computed time agree.
            CellDragPopup.VerticalOffset = arg.GetPosition(this).Y - 12;
            var tagModel = new TimeDataModel
            {
                TaskId = cellModel.TaskId,
                ItemId = cellModel.ItemId,
                StartDate = cellModel.StartDate,
                DueDate = cellModel.DueDate,
                IsAllDay = cellModel.IsAllDay,
                RepeatFlag = cellModel.RepeatFlag,
                RepeatFrom = cellModel.RepeatFrom
            };
            TaskDragCell.Tag = tagModel;
            // Rewiring CellDrop on every drag keeps exactly one handler on the shared drag cell.
            TaskDragCell.CellDrop -= OnCellDrop;
            TaskDragCell.CellDrop += OnCellDrop;

            // Positions the preview and sets its dates at once, before the first mouse move.
            MovePopup(arg);
        }

        private async void OnCellDrop(object sender, MouseEventArgs e)
        {
            // The popup closes and selection stops on every drop, before the outcome is decided.
            CalendarHelper.CancelCellDragging();
            CellDragPopup.IsOpen = false;
            PopupStateManager.StopSelection();
            if (!(TaskDragCell.DataContext is TaskCellViewModel model)) return;

            // Inside the view the preview's current dates are saved; outside it
            // NotifyDateChanged(null) changes no model and only redraws, leaving the task where it
            // was.
            if (Utils.IsMouseOver(e, this))
            {
                // The all-day flag comes from AllDayMode, the band the pointer was last over, not
                // from the task's original flag.
                var delta = new TimeDataModel
                {
                    TaskId = model.TaskId,
                    ItemId = model.ItemId,
                    IsAllDay = model.AllDayMode,
                    StartDate = model.StartDate,
                    DueDate = model.DueDate,
                    RepeatFlag = model.RepeatFlag,
                    RepeatFrom = model.RepeatFrom
                };

                var original = (TimeDataModel)TaskDragCell.Tag;

                // A non-empty ItemId marks a subtask, which is saved through its own path; a task
                // goes through GetMergedData.
                if (!string.IsNullOrEmpty(original.ItemId))
                {
                    await NotifyCheckItemDrop(delta, model);
                }
                else
                {
                    await NotifyTaskDrop(original, delta, model);
                }
            }
            else
            {
                NotifyDateChanged(null);
            }

            TaskDrop?.Invoke(this, null);
        }

        /// <summary>
        /// Nothing is saved when the drop gave no start date. Otherwise the merged dates go into a
        /// type 0 model that ModelChanged applies locally and redraws before TaskHelper.SetDateTime
        /// stores them.
        /// </summary>
        private async Task NotifyTaskDrop(TimeDataModel original, TimeDataModel delta, TaskCellViewModel model)
        {
            if (delta != null && delta.StartDate.HasValue)
            {
                var dateModel = GetMergedData(original, delta);

                var tModel = new CalendarDisplayModel
                {
                    id = original.TaskId,
                    taskId = original.TaskId,
                    type = 0,
                    startDate = dateModel.StartDate,
                    dueDate = dateModel.DueDate,
                    isAllDay = dateModel.IsAllDay,
                    title = model.Title,
                    status = model.Status,
                    color = model.Color,
                    repeatFlag = original.RepeatFlag,
                    repeatFrom = original.RepeatFrom
                };
                ModelChanged(tModel);

                if (tModel.startDate != null)
                {
                    await TaskHelper.SetDateTime(dateModel);
                }
            }
        }

        /// <summary>
        /// Builds the dates to save from the dates at drag start (original) and at the drop
        /// (delta), keeping the original's ids and repeat settings; the move type fixes the all-day
        /// flag, the due date and the reminder handling.
        /// </summary>
        private static TimeDataModel GetMergedData(TimeDataModel original, TimeDataModel delta)
        {
            var dateModel = new TimeDataModel
            {
                TaskId = original.TaskId,
                ItemId = original.ItemId,
                RepeatFlag = original.RepeatFlag,
                RepeatFrom = original.RepeatFrom
            };
            var type = GetMoveType(original, delta);
            switch (type)
            {
                case MoveType.Arrange:
                    // Arrange, Day2Point, Point2Day and OverPoint2Point keep only a start date;
                    // the first two set the reminder to OnTime, Point2Day clears it, and the rest
                    // leave it alone.
                    dateModel.IsAllDay = delta.IsAllDay;
                    dateModel.StartDate = delta.StartDate;
                    dateModel.DueDate = null;
                    dateModel.HandleReminderMode = ReminderMode.OnTime;
                    break;
                case MoveType.Day2Point:
                    dateModel.IsAllDay = false;
                    dateModel.StartDate = delta.StartDate;
                    dateModel.DueDate = null;
                    dateModel.HandleReminderMode = ReminderMode.OnTime;
                    break;
                case MoveType.Point2Day:
                    dateModel.IsAllDay = true;
                    dateModel.StartDate = delta.StartDate;
                    dateModel.DueDate = null;
                    dateModel.HandleReminderMode = ReminderMode.Clear;
                    break;
                case MoveType.Day2Day:
                    dateModel.IsAllDay = true;
                    dateModel.StartDate = delta.StartDate;
                    if (original.DueDate != null && original.StartDate != null && delta.StartDate != null)
                    {
                        // Day2Day keeps the length in days: Mon to Wed (2 days) dropped on Fri
                        // ends on Sun. Without an original due date the due date stays null.
                        var offsetDays = (original.DueDate.Value - original.StartDate.Value).TotalDays;
                        dateModel.DueDate = delta.StartDate.Value.AddDays(offsetDays);
                    }

                    dateModel.HandleReminderMode = ReminderMode.None;
                    break;
                case MoveType.Point2Point:
                    dateModel.IsAllDay = false;
                    if (original.StartDate != null && delta.StartDate != null)
                    {
                        dateModel.StartDate = delta.StartDate.Value;
                        if (original.DueDate != null && original.StartDate != null && delta.StartDate != null)
                        {
                            // Point2Point keeps the length in minutes: 09:00 to 10:30 dropped at
                            // 14:00 becomes 14:00 to 15:30.
                            var minutes = (original.DueDate.Value - original.StartDate.Value).TotalMinutes;
                            dateModel.DueDate = dateModel.StartDate.Value.AddMinutes(minutes);
                        }
                    }

                    dateModel.HandleReminderMode = ReminderMode.None;
                    break;
                case MoveType.OverPoint2OverPoint:
                    dateModel.IsAllDay = false;
                    if (original.StartDate != null && delta.StartDate != null)
                    {
                        // For a timed task of 24 hours or more dropped on the all-day band, the
                        // start comes from DateUtils.SetDateOnly of the original start and the
                        // drop start, and the due date again keeps the original minutes.
                        dateModel.StartDate = DateUtils.SetDateOnly(original.StartDate.Value, delta.StartDate.Value);
                        if (original.DueDate != null && original.StartDate != null && delta.StartDate != null)
                        {
                            var minutes = (original.DueDate.Value - original.StartDate.Value).TotalMinutes;
                            dateModel.DueDate = dateModel.StartDate.Value.AddMinutes(minutes);
                        }
                    }

                    dateModel.HandleReminderMode = ReminderMode.None;
                    break;
                case MoveType.OverPoint2Point:
                    dateModel.IsAllDay = false;
                    dateModel.StartDate = delta.StartDate;
                    dateModel.DueDate = null;
                    dateModel.HandleReminderMode = ReminderMode.None;
                    break;
            }

            return dateModel;
        }

        /// <summary>
        /// 根据原来的开始结束时间，判断是怎样的一种移动方式
        /// 分别为: Arrange       从无到有ø
        ///         Day2point    全天  -> 定时
        ///         Point2Day    定时  -> 全天
        ///         Day2Day      全天  -> 全天
        ///         Point2Point  定时  -> 定时
        ///         OverPoint2OverPoint 跨天定时 -> 跨天定时
        ///         OverPoint2Point        跨天定时 -> 定时
        /// </summary>
        private static MoveType GetMoveType(TimeDataModel original, TimeDataModel delta)
        {
            // A task with no start date is being scheduled for the first time.
            if (original.StartDate == null)
            {
                return MoveType.Arrange;
            }

            // A missing IsAllDay counts as all-day on both sides.
            var originAllDay = original.IsAllDay ?? true;
            var targetAllDay = delta.IsAllDay ?? true;
            // Timed tasks lasting 24 hours or more split on the target: the all-day band gives
            // OverPoint2OverPoint and the grid OverPoint2Point, so Mon 20:00 to Tue 21:00 (25 h)
            // dropped on the grid is OverPoint2Point. All-day tasks of that length fall through.
            if (original.StartDate != null && original.DueDate != null &&
                (original.DueDate.Value - original.StartDate.Value).TotalHours >= 24)
            {
                if (!originAllDay && targetAllDay)
                {
                    return MoveType.OverPoint2OverPoint;
                }

                if (!originAllDay)
                {
                    return MoveType.OverPoint2Point;
                }
            }

            // The remaining cases follow the two flags alone: all-day to timed, timed to all-day,
            // all-day to all-day, and timed to timed last.
            if (originAllDay && !targetAllDay)
            {
                return MoveType.Day2Point;
            }

            if (!originAllDay && targetAllDay)
            {
                return MoveType.Point2Day;
            }

            if (originAllDay)
            {
                return MoveType.Day2Day;
            }

            return MoveType.Point2Point;
        }

        /// <summary>
        /// 时间点任务或子任务的拖放
        /// </summary>
        private async Task NotifyCheckItemDrop(TimeDataModel date, TaskCellViewModel model)
        {
            // Saves a dropped subtask: only a start date and the all-day flag are kept, with no
            // due date, and ModelChanged redraws before TaskHelper.SetCheckItemDate stores them.
            if (date != null && date.StartDate != null)
            {
                var startDate = date.StartDate.Value;
                if (date.StartDate != null)
                {
                    startDate = DateUtils.SetDateOnly(date.StartDate.Value, date.StartDate.Value);
                }

                var showModel = new CalendarDisplayModel
                {
                    id = date.ItemId,
                    taskId = date.TaskId,
                    type = 1,
                    startDate = startDate,
                    isAllDay = date.IsAllDay,
                    title = model.Title,
                    status = model.Status,
                    color = model.Color,
                    repeatFlag = date.RepeatFlag,
                    repeatFrom = date.RepeatFrom
                };

                ModelChanged(showModel);
                await TaskHelper.SetCheckItemDate(model.TaskId, model.ItemId, date);
            }
        }

        /// <summary>
        /// 移动时间点任务的拖拽预览位置
        /// </summary>
        public void MovePopup(MouseEventArgs arg)
        {
            // While no drag is open, or while the preview would leave the draggable area, nothing
            // moves, so the preview keeps its last valid place and dates.
            if (!CellDragPopup.IsOpen || !CheckPopupValid(arg)) return;

            var offset = TaskScrollSection.GetHorizontalOffset(this, arg);
            if (_dragHorizontalOffset <= 0)
            {
                _dragHorizontalOffset = offset;
            }

            CellDragPopup.VerticalOffset = arg.GetPosition(this).Y - 12;
            SetDateOnPopMove(arg);


            // A changed offset is animated over 60 ms; an unchanged one is simply set again.
            if (Math.Abs(_dragHorizontalOffset - offset) > 0)
            {
                JumpDragCell(_dragHorizontalOffset, offset);
            }
            else
            {
                CellDragPopup.HorizontalOffset = offset;
            }

            _dragHorizontalOffset = offset;
        }

        /// <summary>
        /// 在列宽不同的情况下暂时简单处理水平方向的拖拽预览位置
        /// </summary>
        private void JumpDragCell(double start, double end)
        {
            // Animates HorizontalOffset from start to end in 60 ms on the shared storyboard; its
            // children are cleared first so only one animation runs, and the Completed handler is
            // rewired so it stays single.
            var da = new DoubleAnimation
            {
                From = start,
                To = end,
                Duration = new Duration(TimeSpan.FromMilliseconds(60))
            };
            _scrollStoryboard.Children.Clear();
            _scrollStoryboard.Children.Add(da);
            Storyboard.SetTarget(da, CellDragPopup);
            Storyboard.SetTargetProperty(da, new PropertyPath(Popup.HorizontalOffsetProperty));
            _scrollStoryboard.Completed -= OnJumpCompleted;
            _scrollStoryboard.Completed += OnJumpCompleted;
            _scrollStoryboard.Begin();
        }

        /// <summary>
        /// 跳跃拖动完成
        /// </summary>
        private void OnJumpCompleted(object sender, EventArgs e)
        {
            // Removing the storyboard from the popup releases the animation's hold on
            // HorizontalOffset, which would otherwise keep the end value and override the direct
            // assignments in MovePopup and StartDrag.
            _scrollStoryboard.Children.Clear();
            _scrollStoryboard.Remove(CellDragPopup);
        }

        /// <summary>
        /// 在拖动的过程中移动拖拽Cell
        /// </summary>
        private void SetDateOnPopMove(MouseEventArgs arg)
        {
            // Turns the pointer into dates for the preview: the column under it gives the day, the
            // vertical position plus the grid's scroll offset gives the minutes, and a due date
            // moves along with the original length.
            if (!(TaskDragCell.DataContext is TaskCellViewModel model)) return;
            var min = 0;
            if (model.DueDate != null && model.StartDate != null)
            {
                // Length in whole minutes, never below zero.
                min = Math.Max((int)(model.DueDate.Value - model.StartDate.Value).TotalMinutes, 0);
            }

            var startDate = GetDisplayStartDate();
            var columnWidth = GeoHelper.GetWeekColumnWidth(ActualWidth, 7);
            var dateForX = GeoHelper.TranslateDate(TaskScrollSection.GetHorizontalOffset(this, arg), startDate,
                columnWidth);
            var minInY = GeoHelper.TranslateMinute(arg.GetPosition(TaskScrollSection).Y - 12 +
                                                   TaskScrollSection.ScrollOffset);
            var dateTime = dateForX?.AddMinutes(minInY);
            // The pointer is over the all-day band when its Y within AllDaySection is at most the
            // section's height: with a height of 60, Y 50 gives 50 - 12 - 60 = -22 and all-day
            // mode, while Y 61 gives -11 and the timed grid.
            var allDayInY = arg.GetPosition(AllDaySection).Y - 12 - AllDaySection.ActualHeight;
            model.AllDayMode = allDayInY <= -12;
            // When the column gives no date, the dates stay as they were.
            if (dateTime != null)
            {
                model.StartDate = dateTime;
                if (model.StartDate != null)
                {
                    if (model.DueDate != null) model.DueDate = model.StartDate.Value.AddMinutes(min);
                }
            }

            // In the all-day band only the day counts, the due date is dropped and the cell takes
            // the all-day height; back in the grid it returns to the height saved by StartDrag.
            if (model.AllDayMode)
            {
                model.StartDate = dateForX;
                model.DueDate = null;
                model.IsAllDay = true;
                model.SetAllDayHeight();
            }
            else
            {
                model.Height = _dragCellHeight;
            }

            CellDragPopup.Height = model.Height;
        }

        /// <summary>
        /// 检查当前Popup是否可见
        /// </summary>
        private bool CheckPopupValid(MouseEventArgs arg)
        {
            // The preview is valid only when its top-left and bottom-right corners, placed as
            // MovePopup would place them, lie inside the draggable width and the view's height,
            // and its top is more than 22 pixels down.
            var offset = TaskScrollSection.GetHorizontalOffset(this, arg);
            var verticalOffset = arg.GetPosition(this).Y - 12;
            var popLeft = new Point((int)offset, (int)verticalOffset);
            var popRight = new Point(offset + (int)CellDragPopup.Width, verticalOffset + (int)CellDragPopup.Height);
            var actualWidth = ActualWidth;
            if (GetDraggableWidth != null)
            {
                actualWidth = GetDraggableWidth.Invoke();
            }

            if (popLeft.Y <= 22 ||
                !Utils.IsPointInRect(popLeft, actualWidth, ActualHeight) ||
                !Utils.IsPointInRect(popRight, actualWidth, ActualHeight))
            {
                return false;
            }

            return true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Scrolls the grid near its edges first, then moves the preview.
            TryScrollOnEdge(e);
            MovePopup(e);
        }

        private void TryScrollOnEdge(MouseEventArgs e)
        {
            // Edge scrolling happens only while the preview popup is open.
            if (CellDragPopup.IsOpen)
            {
                TaskScrollSection.TryScrollOnEdge(e);
            }
        }

        /// <summary>
        /// Task修改后的处理
        /// </summary>
        public void ModelChanged(CalendarDisplayModel revised)
        {
            // Models match on id and type. A model not in the list is added only with a start
            // date; then subtasks follow the task, repeat instances are rebuilt, the week is
            // redrawn and a sync is requested.
            var model = _models.FirstOrDefault(task => task.id == revised.id && task.type == revised.type);
            if (model != null)
            {
                ModifyModel(revised, model);
            }
            else
            {
                if (revised?.startDate != null)
                {
                    _models.Add(revised);
                }
            }

            // Except for newly added tasks, a delayed check removes the task if it no longer loads
            // for this week.
            if (revised != null && !revised.newAdd)
            {
                CheckIfTaskInClosedProject(revised.taskId);
            }

            HandleItemOnTaskChanged(revised);
            RepeatChanged(revised);
            ReloadData();
            CalendarHelper.NotifySync();
        }

        /// <summary>
        /// 公用的删除操作
        /// </summary>
        public void ModelDelete(CalendarDisplayModel item)
        {
            // The model is looked up first, then the task's repeat instances and, for a task, its
            // subtasks are removed; the redraw happens only when the model itself was in the list.
            var model = _models.FirstOrDefault(task => task.id == item.id && task.type == item.type);
            HandleRepeatDeleted(item.taskId);
            HandleItemOnTaskDeleted(item);
            if (model != null)
            {
                _models.Remove(model);
                ReloadData();
            }
        }

        /// <summary>
        /// 删除Task时删除子任务
        /// </summary>
        private void HandleItemOnTaskDeleted(CalendarDisplayModel item)
        {
            // Only deleting a task (type 0) removes subtasks, matched on their taskId.
            if (item.type == 0)
            {
                _models.RemoveAll(checkItem => checkItem.type == 1 && checkItem.taskId == item.id);
            }
        }

        public void ModelAdded(CalendarDisplayModel task)
        {
            // The model is added unless some model's taskId already equals its id; for a model
            // marked newAdd the repeat rebuild and the redraw are skipped.
            var cache = _models.FirstOrDefault(t => t.taskId == task.id);
            if (cache == null)
            {
                _models.Add(task);
            }

            if (!task.newAdd)
            {
                RepeatChanged(task);
                ReloadData();
            }
        }

        /// <summary>
        /// Renames without a redraw: the pending add cell, the matching models (a task by id with
        /// type 0, or a subtask by id with type 1 when itemId is given) and both sections directly.
        /// </summary>
        public void TitleChanged(string taskId, string itemId, string title)
        {
            if (_addCell != null)
            {
                ((TaskCellViewModel)_addCell.DataContext).Title = title;
            }

            foreach (var model in _models)
            {
                if (string.IsNullOrEmpty(itemId))
                {
                    if (model.id == taskId && model.type == 0)
                    {
                        model.title = title;
                    }
                }
                else // 修改子任务
                {
                    if (model.id == itemId && model.type == 1)
                    {
                        model.title = title;
                    }
                }
            }

            AllDaySection.OnTitleChanged(taskId, itemId, title);
            TaskScrollSection.OnTitleChanged(taskId, itemId, title);
        }

        public void ItemStatsChanged(string taskId, string itemId, bool completed)
        {
            var model = _models.FirstOrDefault(task => task.type == 1 && task.id == itemId);
            if (model != null)
            {
                // Status 2 marks a completed subtask and 0 an open one; clearing showItem hides it
                // in the timed grid through BuildPointData's filter.
                model.status = completed ? 2 : 0;
                model.showItem = !completed;
            }

            ReloadData();
        }


        /// <summary>
        /// Task改变回来后处理Item
        /// </summary>
        private void HandleItemOnTaskChanged(CalendarDisplayModel revised)
        {
            // After a task edit its subtasks take its color and are shown only while the task's
            // status is 0.
            if (revised.type == 0)
            {
                var tasks = _models.Where(task => task.type == 1 && task.taskId == revised.id);
                // Materialised once, so Any and the loop do not each rerun the query over _models.
                var itemModels = tasks as CalendarDisplayModel[] ?? tasks.ToArray();
                if (itemModels.Any())
                {
                    foreach (var model in itemModels)
                    {
                        model.showItem = revised.status == 0;
                        model.color = revised.color;
                    }
                }
            }
        }

        public void RepeatTaskCompleted(TaskCompleteExtra extra)
        {
            // The completed repeating task takes back the values in OriginalTask, and RepeatTask,
            // when present, is added as its own model. RepeatChanged gets null when the task was
            // not in this week and then changes nothing.
            var model = _models.FirstOrDefault(task => task.id == extra.OriginalTask.id && task.type == 0);
            if (model != null)
            {
                model.status = extra.OriginalTask.status;
                model.startDate = extra.OriginalTask.startDate;
                model.dueDate = extra.OriginalTask.dueDate;
                model.repeatFlag = extra.OriginalTask.repeatFlag;
                model.repeatFrom = extra.OriginalTask.repeatFrom;
                model.color = extra.OriginalTask.Color;
            }

            if (extra.RepeatTask != null)
            {
                var repeatModel = CalendarDisplayModel.Build(extra.RepeatTask);
                _models.Add(repeatModel);
            }

            RepeatChanged(model);
            ReloadData();
        }

        public void RegisterLoadMore(LoadMoreWindow window)
        {
            // ReloadLoadMore refreshes this window on each redraw.
            _loadMoreWindow = window;
        }

        public void RegisterAddCell(TaskCell cell)
        {
            _addCell = cell;
        }

        private async void CheckIfTaskInClosedProject(string taskId)
        {
            // Waits 500 ms and reloads the week from TaskDao. If no model has this taskId, it
            // shows a toast and deletes the task locally with a type 0 stub, which also drops its
            // subtasks and repeat instances.
            await Task.Delay(500);
            var startDate = GetDisplayStartDate();
            var endDate = startDate.AddDays(7);
            var models = await TaskDao.GetCalendarDisplayModels(startDate, endDate);
            var model = models.FirstOrDefault(item => item.taskId == taskId);
            if (model == null)
            {
                Utils.Toast(Utils.GetString("InvalidTaskMessage"));
                ModelDelete(new CalendarDisplayModel
                {
                    type = 0,
                    id = taskId,
                    taskId = taskId
                });
            }
        }

        public void TaskToText(string taskId)
        {
            // Drops the task's subtasks from the week and redraws.
            _models.RemoveAll(checkItem => checkItem.type == 1 && checkItem.taskId == taskId);
            ReloadData();
        }

        /// <summary>
        /// 尺寸发生变化后重新刷新
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // While Utils.IsEmptyDate holds for _pivotDate no reload is scheduled; otherwise the
            // timer restarts, so only the last change of a burst reloads.
            if (Utils.IsEmptyDate(_pivotDate)) return;

            _reloadTimer.Stop();
            _reloadTimer.Start();
        }

        /// <summary>
        /// Kinds of drop that GetMoveType tells apart; GetMergedData derives the saved dates from
        /// them.
        /// </summary>
        private enum MoveType
        {
            Arrange = 0,
            Day2Point = 1,
            Point2Day = 2,
            Day2Day = 3,
            Point2Point = 4,
            OverPoint2OverPoint = 5,
            OverPoint2Point = 6
        }
    }
}
