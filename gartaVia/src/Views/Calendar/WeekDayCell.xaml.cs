using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.Detail;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// One day of the week view's time grid: its timed tasks side by side where they overlap, and
    /// a selection of times made by pressing and dragging on the free grid, which the release (see
    /// TryAddSpanTask) turns into the form of a new task at those times.
    /// </summary>
    public partial class WeekDayCell : UserControl
    {
        private bool _selecting;
        private int _selectStartMinute;
        private int _selectEndMinute;
        private TaskCell _addCell;

        public event DragCellDelegate CellDrag;

        public event Func<bool> CanDragCell;

        public event EventHandler HandleDrag;

        public event EventHandler<TimeDataModel> HandleDrop;

        public WeekDayCell(WeekDayCellViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        private WeekDayCellViewModel Model => (WeekDayCellViewModel)DataContext;

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged) Reload();
        }

        public void Reload()
        {
            CellCanvas.Children.Clear();
            _addCell = null;
            if (Model == null) return;
            Model.Layout();
            foreach (var cellModel in Model.Cells)
            {
                var columnWidth = ActualWidth / Math.Max(1, cellModel.ColumnCount);
                cellModel.Width = Math.Max(0, columnWidth - 2);
                var cell = new TaskCell(cellModel, Model.Date);
                cell.SetBinding(WidthProperty, new Binding(nameof(TaskCellViewModel.Width)));
                cell.SetBinding(HeightProperty, new Binding(nameof(TaskCellViewModel.Height)));
                Canvas.SetLeft(cell, cellModel.Column * columnWidth);
                Canvas.SetTop(cell, cellModel.Top);
                cell.CellDrag += OnCellDrag;
                cell.HandleDrag += OnHandleDrag;
                cell.HandleDrop += OnHandleDrop;
                CellCanvas.Children.Add(cell);
            }
        }

        private bool CanDrag()
        {
            return CanDragCell?.Invoke() ?? true;
        }

        private void OnCellDrag(TaskCellViewModel model, MouseEventArgs e)
        {
            if (CanDrag()) CellDrag?.Invoke(model, e);
        }

        private void OnHandleDrag(object sender, EventArgs e)
        {
            HandleDrag?.Invoke(this, e);
        }

        /// <summary>
        /// The new due time is saved, then handed on so that the view redraws.
        /// </summary>
        private async void OnHandleDrop(object sender, TimeDataModel model)
        {
            model.HandleReminderMode = ReminderMode.None;
            await TaskHelper.SetDateTime(model);
            HandleDrop?.Invoke(this, model);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!PopupStateManager.CanShowAddPopup()) return;
            _selecting = true;
            _selectStartMinute = GeoHelper.TranslateMinute(e.GetPosition(this).Y);
            _selectEndMinute = _selectStartMinute;
            ShowSelection();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_selecting || e.LeftButton != MouseButtonState.Pressed) return;
            var minute = GeoHelper.TranslateMinute(e.GetPosition(this).Y);
            if (minute == _selectEndMinute) return;
            _selectEndMinute = minute;
            PopupStateManager.StartSelection();
            ShowSelection();
        }

        private void ShowSelection()
        {
            var from = Math.Min(_selectStartMinute, _selectEndMinute);
            var to = Math.Max(_selectStartMinute, _selectEndMinute) + GeoHelper.MinuteStep;
            SelectionBorder.Margin = new Thickness(1, GeoHelper.MinuteToY(from), 1, 0);
            SelectionBorder.Height = GeoHelper.MinuteToY(to - from);
            SelectionBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Ends a selection made in this day: a click gives a new task at that time, a drag one from
        /// the first to the end of the last quarter of an hour selected.
        /// </summary>
        public void TryAddSpanTask(MouseEventArgs e)
        {
            if (!_selecting) return;
            _selecting = false;
            PopupStateManager.StopSelection();
            if (!PopupStateManager.CanShowAddPopup())
            {
                SelectionBorder.Visibility = Visibility.Collapsed;
                return;
            }
            var from = Math.Min(_selectStartMinute, _selectEndMinute);
            var to = Math.Max(_selectStartMinute, _selectEndMinute) + GeoHelper.MinuteStep;
            var initModel = TaskDetailViewModel.BuildInitModel();
            initModel.StartDate = Model.Date.Date.AddMinutes(from);
            initModel.DueDate = _selectStartMinute == _selectEndMinute ? (DateTime?)null : Model.Date.Date.AddMinutes(to);
            initModel.IsAllDay = false;
            ShowAddCell(initModel);

            var window = new TaskDetailWindow();
            window.TaskAdded += OnTaskAdded;
            window.Disappear += OnAddClosed;
            window.Show(Utils.GetPopupMargin(e, this), initModel, string.Empty);
            PopupStateManager.OnAddPopupOpened();
        }

        /// <summary>
        /// The new task is drawn in the selection while its form is open; the view writes the
        /// title typed there into it.
        /// </summary>
        private void ShowAddCell(TaskDetailViewModel initModel)
        {
            var cellModel = TaskCellViewModel.Build(new CalendarDisplayModel
            {
                startDate = initModel.StartDate,
                dueDate = initModel.DueDate,
                isAllDay = false,
                title = string.Empty
            }, Model.Date);
            cellModel.Width = Math.Max(0, ActualWidth - 2);
            _addCell = new TaskCell(cellModel, Model.Date) { Width = cellModel.Width, Height = cellModel.Height, IsHitTestVisible = false };
            Canvas.SetTop(_addCell, cellModel.Top);
            CellCanvas.Children.Add(_addCell);
            SelectionBorder.Visibility = Visibility.Collapsed;
            CalendarHelper.GetCalendar()?.RegisterAddCell(_addCell);
        }

        private static void OnTaskAdded(object sender, TaskModel task)
        {
            CalendarHelper.NotifyTaskAdd(task);
        }

        private void OnAddClosed(object sender, EventArgs e)
        {
            PopupStateManager.OnAddPopupClosed();
            SelectionBorder.Visibility = Visibility.Collapsed;
            if (_addCell != null)
            {
                CellCanvas.Children.Remove(_addCell);
                _addCell = null;
            }
        }
    }
}
