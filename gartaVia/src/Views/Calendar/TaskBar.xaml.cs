using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Converter;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// Tells that a bar is being dragged: the bar, the day of the cell it was taken from (null in
    /// the arrange panel) and the mouse.
    /// </summary>
    public delegate void TaskBarDragDelegate(TaskBar taskBar, DateTime? date, MouseEventArgs e);

    /// <summary>
    /// A task or checklist item as a bar in a day cell, the load-more list or the arrange panel.
    /// A click opens it in the detail popup; a drag moves it (the view it was registered with
    /// handles the drag). Stuff bars are empty and take no clicks.
    /// </summary>
    public partial class TaskBar : UserControl
    {
        private const double DragDistance = 4;

        private readonly bool _widgetMode;
        private Point _pressPoint;
        private bool _pressed;

        public event TaskBarDragDelegate StartDrag;

        public event Func<bool> CanDrag;

        public TaskBar(CalendarDisplayViewModel model, bool widgetMode)
        {
            InitializeComponent();
            _widgetMode = widgetMode;
            DataContext = model;
            if (model.IsStuff)
            {
                Visibility = Visibility.Hidden;
                IsHitTestVisible = false;
                return;
            }
            // Only the first bar of a task in a row shows its time and title.
            TextPanel.Visibility = model.ShowTitle ? Visibility.Visible : Visibility.Hidden;
            TimeText.Visibility = model.IsAllDay == true || model.StartDate == null ? Visibility.Collapsed : Visibility.Visible;
            if (widgetMode)
            {
                TimeText.Foreground = Brushes.White;
                TitleText.Foreground = Brushes.White;
            }
            model.PropertyChanged += OnModelChanged;
            SetBackground();
        }

        private CalendarDisplayViewModel Model => (CalendarDisplayViewModel)DataContext;

        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CalendarDisplayViewModel.IsSelected)) SetBackground();
        }

        private void SetBackground()
        {
            BarBorder.Background = (Brush)(_widgetMode
                ? TaskColorProvider.WidgetCalendarProjectBackgroundColor(Model.IsSelected, Model.Color, Model.Status, false)
                : TaskColorProvider.CalendarProjectBackgroundColor(Model.IsSelected, Model.Color, Model.Status, false));
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            _pressed = true;
            _pressPoint = e.GetPosition(this);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_pressed || e.LeftButton != MouseButtonState.Pressed) return;
            var point = e.GetPosition(this);
            if (Math.Abs(point.X - _pressPoint.X) < DragDistance && Math.Abs(point.Y - _pressPoint.Y) < DragDistance) return;
            _pressed = false;
            // A later occurrence of a repeating task is drawn, not stored: it does not move.
            if (Model.IsDerivative || !(CanDrag?.Invoke() ?? false)) return;
            StartDrag?.Invoke(this, Model.DisplayDate, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_pressed) return;
            _pressed = false;
            e.Handled = true;
            // An event of a subscribed calendar has no task to open.
            if (string.IsNullOrEmpty(Model.TaskId) || PopupStateManager.IsSelecting() || CalendarHelper.IsCellDragging()) return;
            ShowDetail(e);
        }

        private void ShowDetail(MouseEventArgs e)
        {
            var window = CalendarHelper.ShowTaskDetail(Model.TaskId, Model.ItemId, e, this);
            window.Disappear += (o, args) => Model.IsSelected = false;
            Model.IsSelected = true;
        }
    }
}
