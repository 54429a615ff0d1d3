using System;
using gartaVia.Models;
using gartaVia.ViewModels;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// A task or checklist item as a bar in one day cell. A task over several days has a bar in each
    /// of them (Head, Body, Tail); Stuff is an empty bar that keeps the rows of such tasks level.
    /// </summary>
    public class CalendarDisplayViewModel : BaseViewModel
    {
        private string _title;
        private bool _isSelected;

        public string TaskId { get; set; }
        public string ItemId { get; set; }
        public string Color { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public bool? IsAllDay { get; set; }
        public int Status { get; set; }
        public string RepeatFlag { get; set; }
        public string RepeatFrom { get; set; }
        public bool IsDerivative { get; set; }
        public DateSpanType DateSpan { get; set; }
        public bool IsWeekSpanModel { get; set; }

        /// <summary>
        /// The day of the cell the bar is in; null in the arrange panel.
        /// </summary>
        public DateTime? DisplayDate { get; set; }

        /// <summary>
        /// The title is written on a task's first bar and on the first bar of each row.
        /// </summary>
        public bool ShowTitle { get; set; } = true;

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The bar whose task is open in the detail popup.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(); }
        }

        public bool IsStuff => DateSpan == DateSpanType.Stuff;

        /// <summary>
        /// The last day a task covers: its due date is the end, so a due date at midnight ends the
        /// day before.
        /// </summary>
        public static DateTime GetLastDay(CalendarDisplayModel model)
        {
            var start = model.startDate ?? DateTime.MinValue;
            if (!model.dueDate.HasValue || model.dueDate.Value <= start) return start.Date;
            return model.dueDate.Value.AddTicks(-1).Date;
        }

        /// <summary>
        /// The bar of model in the cell of day, in a row of days that starts on rowStart.
        /// </summary>
        public static CalendarDisplayViewModel Build(CalendarDisplayModel model, DateTime day, DateTime rowStart)
        {
            var first = (model.startDate ?? day).Date;
            var last = GetLastDay(model);
            day = day.Date;
            var span = DateSpanType.Full;
            if (first != last)
            {
                span = day <= first ? DateSpanType.Head : day >= last ? DateSpanType.Tail : DateSpanType.Body;
            }
            return new CalendarDisplayViewModel
            {
                TaskId = model.taskId,
                ItemId = model.type == 1 ? model.id : string.Empty,
                Title = model.title,
                Color = model.color,
                StartDate = model.startDate,
                DueDate = model.dueDate,
                IsAllDay = model.isAllDay,
                Status = model.status,
                RepeatFlag = model.repeatFlag,
                RepeatFrom = model.repeatFrom,
                IsDerivative = model.derivative,
                DateSpan = span,
                DisplayDate = day,
                ShowTitle = day <= first || day == rowStart.Date
            };
        }
    }
}
