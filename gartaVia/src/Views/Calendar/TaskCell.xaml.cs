using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Converter;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// A timed task in a day column of the week view. A click opens it in the detail popup, a drag
    /// moves it (CellDrag) and its bottom edge sets its due time (HandleDrag, then HandleDrop with
    /// the new dates). A later occurrence of a repeating task is only drawn: it neither moves nor
    /// resizes.
    /// </summary>
    public partial class TaskCell : UserControl
    {
        private const double DragDistance = 4;

        private Point _pressPoint;
        private bool _pressed;
        private bool _resizing;
        private DateTime _day;

        public event DragCellDelegate CellDrag;

        public event EventHandler HandleDrag;

        public event EventHandler<TimeDataModel> HandleDrop;

        public TaskCell(TaskCellViewModel model, DateTime day)
        {
            InitializeComponent();
            DataContext = model;
            _day = day.Date;
            CellBorder.Background = (Brush)TaskColorProvider.CalendarProjectBackgroundColor(false, model.Color, model.Status, false);
            CellBorder.BorderBrush = (Brush)TaskColorProvider.CalendarProjectBackgroundColor(true, model.Color, model.Status, false);
            // Only a task with a due date has a length to change.
            ResizeHandle.Visibility = model.IsDerivative || !model.DueDate.HasValue || !string.IsNullOrEmpty(model.ItemId)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private TaskCellViewModel Model => (TaskCellViewModel)DataContext;

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            _pressed = true;
            _pressPoint = e.GetPosition(this);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_pressed || _resizing || e.LeftButton != MouseButtonState.Pressed) return;
            var point = e.GetPosition(this);
            if (Math.Abs(point.X - _pressPoint.X) < DragDistance && Math.Abs(point.Y - _pressPoint.Y) < DragDistance) return;
            _pressed = false;
            if (!Model.IsDerivative) CellDrag?.Invoke(Model, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_pressed) return;
            _pressed = false;
            e.Handled = true;
            if (string.IsNullOrEmpty(Model.TaskId) || CalendarHelper.IsCellDragging()) return;
            CalendarHelper.ShowTaskDetail(Model.TaskId, Model.ItemId, e, this);
        }

        private void OnHandleDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            _resizing = true;
            ResizeHandle.CaptureMouse();
            HandleDrag?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The bottom follows the mouse in steps of 15 minutes, at least 15 minutes below the start.
        /// </summary>
        private void OnHandleMove(object sender, MouseEventArgs e)
        {
            if (!_resizing) return;
            var top = Model.Top;
            var bottom = Math.Max(top + GeoHelper.MinuteToY(GeoHelper.MinuteStep),
                top + e.GetPosition(this).Y);
            var minute = Math.Min(1440, GeoHelper.TranslateMinute(bottom) + GeoHelper.MinuteStep);
            Model.DisplayDueDate = _day.AddMinutes(minute);
            Model.Height = GeoHelper.MinuteToY(minute) - top;
        }

        private void OnHandleUp(object sender, MouseButtonEventArgs e)
        {
            if (!_resizing) return;
            e.Handled = true;
            _resizing = false;
            ResizeHandle.ReleaseMouseCapture();
            HandleDrop?.Invoke(this, new TimeDataModel
            {
                TaskId = Model.TaskId,
                StartDate = Model.StartDate,
                DueDate = Model.DisplayDueDate,
                IsAllDay = false,
                RepeatFlag = Model.RepeatFlag,
                RepeatFrom = Model.RepeatFrom
            });
        }
    }
}
