using System;
using gartaVia.Models;
using gartaVia.ViewModels;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// A timed task or checklist item in a day column of the week view. Display dates are the part
    /// of the task within that day; Top and Height place it in the column, Column and ColumnCount
    /// share the column's width among the tasks that overlap it.
    /// </summary>
    public class TaskCellViewModel : BaseViewModel
    {
        /// <summary>
        /// A task with no due date is drawn half an hour long.
        /// </summary>
        public const int PointMinutes = 30;
        public const double AllDayHeight = 24;
        public const double MinHeight = 22;

        private string _title;
        private DateTime? _startDate;
        private DateTime? _dueDate;
        private bool? _isAllDay;
        private bool _allDayMode;
        private double _width;
        private double _height;
        private double _top;
        private int _column;
        private int _columnCount = 1;

        public string TaskId { get; set; }
        public string ItemId { get; set; }
        public string Color { get; set; }
        public int Status { get; set; }
        public string RepeatFlag { get; set; }
        public string RepeatFrom { get; set; }
        public bool IsDerivative { get; set; }
        public DateTime? DisplayStartDate { get; set; }
        public DateTime? DisplayDueDate { get; set; }

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        public DateTime? StartDate
        {
            get => _startDate;
            set { _startDate = value; OnPropertyChanged(); }
        }

        public DateTime? DueDate
        {
            get => _dueDate;
            set { _dueDate = value; OnPropertyChanged(); }
        }

        public bool? IsAllDay
        {
            get => _isAllDay;
            set { _isAllDay = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// While dragged, whether it would be dropped in the all-day section.
        /// </summary>
        public bool AllDayMode
        {
            get => _allDayMode;
            set { _allDayMode = value; OnPropertyChanged(); }
        }

        public double Width
        {
            get => _width;
            set { _width = value; OnPropertyChanged(); }
        }

        public double Height
        {
            get => _height;
            set { _height = value; OnPropertyChanged(); }
        }

        public double Top
        {
            get => _top;
            set { _top = value; OnPropertyChanged(); }
        }

        public int Column
        {
            get => _column;
            set { _column = value; OnPropertyChanged(); }
        }

        public int ColumnCount
        {
            get => _columnCount;
            set { _columnCount = value; OnPropertyChanged(); }
        }

        public void SetAllDayHeight()
        {
            Height = AllDayHeight;
        }

        /// <summary>
        /// The cell of a timed task on the day date; the task is cut at the day's start and end.
        /// </summary>
        public static TaskCellViewModel Build(CalendarDisplayModel task, DateTime date)
        {
            var dayStart = date.Date;
            var dayEnd = dayStart.AddDays(1);
            var start = task.startDate ?? dayStart;
            var displayStart = start < dayStart ? dayStart : start;
            DateTime? displayDue = null;
            if (task.dueDate.HasValue)
            {
                displayDue = task.dueDate.Value > dayEnd ? dayEnd : task.dueDate.Value;
            }
            var minutes = displayDue.HasValue ? (displayDue.Value - displayStart).TotalMinutes : PointMinutes;
            return new TaskCellViewModel
            {
                TaskId = task.taskId,
                ItemId = task.type == 1 ? task.id : string.Empty,
                Title = task.title,
                Color = task.color,
                StartDate = task.startDate,
                DueDate = task.dueDate,
                IsAllDay = task.isAllDay,
                Status = task.status,
                RepeatFlag = task.repeatFlag,
                RepeatFrom = task.repeatFrom,
                IsDerivative = task.derivative,
                DisplayStartDate = displayStart,
                DisplayDueDate = displayDue,
                Top = GeoHelper.MinuteToY((displayStart - dayStart).TotalMinutes),
                Height = Math.Max(MinHeight, GeoHelper.MinuteToY(minutes))
            };
        }
    }
}
